/*
 * Lists library folders from settings and the .ipt/.iam files in the selected one, previews a
 * selected file, and copies components in both directions through the workspace library
 * operations. Choosing a folder runs OnFolderSelected, which fills the file list. Choosing files
 * runs OnFileSelectionChanged, which renders a preview of the first one. Both actions ask for a
 * name, call CopyComponentTo, refresh the file list and report in labelStatus, whose colour later
 * steps may downgrade. The toggle switches save to settings at once, and the parameterless
 * constructor leaves settings and backend null, which every guard below relies on.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using BrareTro.Backend;
using BrareTro.Diagnostics;
using BrareTro.Settings;
using BrareTro.Ui;

namespace BrareTro.Panels.Workspace
{
    /// <summary>
    /// WorkspaceLibrary — folders on the PC that hold spare models.
    ///
    /// Every operation here is a copy. Components are taken from a library folder into
    /// the current project as independent copies, or the open document is copied into
    /// a library folder (see WorkspaceLibraryOperations).
    /// </summary>
    public sealed class WorkspacePanelUc : UserControl
    {
        /// <summary>
        /// Logical side of the square preview; the constructor passes it through UiScale.Scale
        /// before sizing the picture box, and ShowPreview asks for images at that scaled size.
        /// </summary>
        private const int PreviewSize = 150;

        /// <summary>
        /// These three stay null when the parameterless constructor is used, so every handler that
        /// touches them checks first and returns early.
        /// </summary>
        private readonly ShellSettings _settings;
        private readonly InventorBackend _backend;
        private readonly WorkspaceLibraryOperations _workspace;

        // The file whose picture is in the preview box.
        private string _previewedPath;

        private System.ComponentModel.IContainer components;
        private Panel panelHeader;
        private Label labelTitle;
        private ToggleSwitch checkSubfolders;
        private SplitContainer split;
        private ThemedListBox listFolders;
        private Label labelFolderTitle;
        private ThemedListView listFiles;
        private ColumnHeader columnName;
        private ColumnHeader columnKind;
        private ColumnHeader columnSize;
        private ColumnHeader columnModified;
        private Label labelFileTitle;
        private Panel panelPreview;
        private PictureBox picturePreview;
        private Label labelFileInfo;
        private TableLayoutPanel tableBottom;
        private TableLayoutPanel tablePreview;
        private TableLayoutPanel tableActions;
        private SectionBox groupActions;
        private ThemedButton buttonDuplicate;
        private ThemedButton buttonSendToLibrary;
        private ToggleSwitch checkWholeTree;
        private ToggleSwitch checkCopyImported;
        private Label labelProjectFolder;
        private Label labelStatus;

        /// <summary>
        /// Builds only the controls; settings, backend and workspace are left null here.
        /// </summary>
        public WorkspacePanelUc()
        {
            InitializeComponent();
            GroupFit.Attach(tableBottom, groupActions);
        }

        public WorkspacePanelUc(Inventor.Application application, ShellSettings settings)
            : this()
        {
            // Settings must be assigned before the toggles below, so any CheckedChanged raised by
            // those assignments finds _settings set instead of returning early.
            _settings = settings;
            _backend = new InventorBackend(application);
            _workspace = _backend.CreateWorkspaceLibrary();

            checkSubfolders.Checked = _settings.WorkspaceIncludeSubfolders;
            checkWholeTree.Checked = _settings.WorkspaceCopyWholeTree;
            checkCopyImported.Checked = _settings.CopyImportedComponents;
            int side = UiScale.Scale(PreviewSize);
            picturePreview.Size = new Size(side, side);

            // Disposing also disposes the image held by the preview box, through ClearPreview.
            Disposed += delegate
            {
                // The Inventor handles must go now, not when the GC gets round to it.
                try { _workspace.Dispose(); } catch (Exception) { }
                ClearPreview();
            };

            // Split the two lists evenly once the pane has its own size (it has none
            // while docked, so do this at load time, not in the constructor).
            Load += delegate
            {
                // SplitterDistance throws when the value falls outside what the current width
                // allows, so a failed split just keeps the designer distance.
                try { split.SplitterDistance = split.Width / 2; }
                catch (Exception) { }
            };

            // Nothing is selected yet, so this only fills the folder list and, if it is empty,
            // shows the hint.
            ReloadFolders();
        }

        // ----- Events -----

        private void listFolders_SelectedIndexChanged(object sender, EventArgs e)
        {
            OnFolderSelected();
            // Sending needs a target folder, so this button follows the folder selection, not the
            // file selection.
            buttonSendToLibrary.Enabled = listFolders.SelectedItem != null;
        }

        private void listFiles_SelectedIndexChanged(object sender, EventArgs e)
        {
            OnFileSelectionChanged();
        }

        private void listFiles_DoubleClick(object sender, EventArgs e)
        {
            // The quickest way to take a part: pick it from the library, get it back
            // as an independent copy for the job.
            DuplicateForProject();
        }

        private void buttonDuplicate_Click(object sender, EventArgs e)
        {
            DuplicateForProject();
        }

        private void buttonSendToLibrary_Click(object sender, EventArgs e)
        {
            SendToLibrary();
        }

        private void checkWholeTree_CheckedChanged(object sender, EventArgs e)
        {
            // Guard for the parameterless constructor, where no settings exist to save to.
            if (_settings == null) return;
            _settings.WorkspaceCopyWholeTree = checkWholeTree.Checked;
            _settings.Save();
        }

        private void checkCopyImported_CheckedChanged(object sender, EventArgs e)
        {
            if (_settings == null) return;
            _settings.CopyImportedComponents = checkCopyImported.Checked;
            _settings.Save();
        }

        private void checkSubfolders_CheckedChanged(object sender, EventArgs e)
        {
            if (_settings == null) return;
            _settings.WorkspaceIncludeSubfolders = checkSubfolders.Checked;
            _settings.Save();
            // Re-lists the current folder so the change of depth shows at once.
            OnFolderSelected();
        }

        // ----- Folders -----

        // Re-read from settings on every show — the Folders sub-page may have added a
        // path in the meantime.
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            // Parent becomes null when the panel is taken off, so reloading happens only when it
            // is put back on.
            if (Parent != null && _settings != null)
            {
                ReloadFolders();
                UpdateProjectFolderLabel();
            }
        }

        private void ReloadFolders()
        {
            if (_settings == null) return;

            // The old selection is found again by value: FolderItem equality compares paths
            // ignoring case, so a new item for "D:\Lib" matches the old one for "d:\lib".
            object selected = listFolders.SelectedItem;
            listFolders.BeginUpdate();
            listFolders.Items.Clear();
            foreach (string folder in _settings.WorkspaceFolders)
                listFolders.Items.Add(new FolderItem(folder));
            listFolders.EndUpdate();

            if (selected != null)
            {
                int index = listFolders.Items.IndexOf(selected);
                if (index >= 0) listFolders.SelectedIndex = index;
            }

            // With no folders the file side is emptied and the user is told where to add one.
            if (listFolders.Items.Count == 0)
            {
                ClearFiles();
                Inform(UiLanguage.T("No folders yet. Add one in the Folders sub-page."));
            }
        }

        // ----- File list -----

        private void OnFolderSelected()
        {
            if (_workspace == null) return;
            // Clearing comes first, so deselecting a folder leaves an empty file list and disabled
            // action.
            ClearFiles();

            FolderItem folder = listFolders.SelectedItem as FolderItem;
            if (folder == null) return;

            // The finally restores the cursor on every exit, including the early return after a
            // failed listing.
            Cursor previous = Cursor;
            Cursor = Cursors.WaitCursor;
            try
            {
                OperationResult<IReadOnlyList<WorkspaceFile>> listed =
                    _workspace.ListFiles(folder.Path, checkSubfolders.Checked);
                if (listed.Failed)
                {
                    Warn(listed.Message);
                    return;
                }

                listFiles.BeginUpdate();
                try
                {
                    foreach (WorkspaceFile file in listed.Value)
                    {
                        // The Tag carries the WorkspaceFile so SelectedFiles can read it back
                        // without parsing the row text.
                        var item = new ListViewItem(file.Name) { Tag = file };
                        item.SubItems.Add(file.IsAssembly ? "Assembly" : "Part");
                        item.SubItems.Add(FormatSize(file.SizeBytes));
                        // Fixed format, so the column reads the same whatever the culture.
                        item.SubItems.Add(file.Modified.ToString("yyyy-MM-dd"));
                        listFiles.Items.Add(item);
                    }
                }
                finally { listFiles.EndUpdate(); }

                // An empty folder suggests including sub-folders only when the switch is off;
                // otherwise the count is shown, e.g. "4 component(s) in Bolts."
                Inform(listed.Value.Count == 0
                    ? UiLanguage.F("No .ipt or .iam files in {0}{1}", folder.Name, (checkSubfolders.Checked ? UiLanguage.T(" or its sub-folders.") : UiLanguage.T(". Try including sub-folders.")))
                    : UiLanguage.F("{0} component(s) in {1}.", listed.Value.Count, folder.Name));
            }
            finally { Cursor = previous; }
        }

        /// <summary>
        /// Returns files in the list's selection order, skipping any row whose Tag is not a
        /// WorkspaceFile.
        /// </summary>
        private List<WorkspaceFile> SelectedFiles()
        {
            var files = new List<WorkspaceFile>();
            foreach (ListViewItem item in listFiles.SelectedItems)
            {
                var file = item.Tag as WorkspaceFile;
                if (file != null) files.Add(file);
            }
            return files;
        }

        private void OnFileSelectionChanged()
        {
            List<WorkspaceFile> files = SelectedFiles();
            UpdateActionButtons(files.Count);
            // The project folder is worked out again on every selection change.
            UpdateProjectFolderLabel();

            if (files.Count == 0)
            {
                ClearPreview();
                labelFileInfo.Text = string.Empty;
                _previewedPath = null;
                return;
            }

            // Only the first selected file is previewed; with several, the info label says which
            // one.
            WorkspaceFile first = files[0];
            labelFileInfo.Text = files.Count == 1
                ? first.Name + Environment.NewLine + first.Path
                : UiLanguage.F("{0} files selected.{1}Preview shows {2}.", files.Count, Environment.NewLine, first.Name);

            ShowPreview(first.Path);
        }

        private void UpdateActionButtons(int selectionCount)
        {
            // Duplicate needs at least one file; the send button is recomputed from the folder
            // selection alone.
            bool onFile = selectionCount > 0;
            buttonDuplicate.Enabled = onFile;
            // Taking something from the library into the open document does not need a
            // library folder to be selected; putting something into one does.
            buttonSendToLibrary.Enabled = listFolders.SelectedItem != null;
        }

        // ----- Preview -----

        private void ShowPreview(string path)
        {
            if (_workspace == null) return;
            // Same path, ignoring case, means the image already shown is kept and nothing is
            // rendered again.
            if (string.Equals(path, _previewedPath, StringComparison.OrdinalIgnoreCase)) return;

            // The old image is disposed before the new path is recorded, so a failed render leaves
            // an empty box.
            ClearPreview();
            _previewedPath = path;

            Cursor previous = Cursor;
            Cursor = Cursors.WaitCursor;
            try
            {
                // Called with the path about to be shown, before its preview is requested.
                _workspace.ReleaseAllExcept(path);

                OperationResult<Image> image = _workspace.Preview(path, picturePreview.Width, picturePreview.Height);
                if (image.Ok)
                    picturePreview.Image = image.Value;
                else
                    Warn(image.Message); // so the user sees why the preview is blank
            }
            finally { Cursor = previous; }
        }

        /// <summary>
        /// The box is emptied before the old image is disposed, so it is never painted after
        /// disposal.
        /// </summary>
        private void ClearPreview()
        {
            if (picturePreview.Image == null) return;
            Image previous = picturePreview.Image;
            picturePreview.Image = null;
            try { previous.Dispose(); } catch (Exception) { }
        }

        /// <summary>
        /// Resets the file side to nothing selected: rows, preview, remembered path, info text and
        /// the duplicate button.
        /// </summary>
        private void ClearFiles()
        {
            listFiles.Items.Clear();
            ClearPreview();
            _previewedPath = null;
            labelFileInfo.Text = string.Empty;
            UpdateActionButtons(0);
        }

        // ----- Actions -----

        private void DuplicateForProject()
        {
            // One target folder serves the whole batch; each file gets its own name prompt and
            // copy, and outcomes are counted for Report.
            if (_workspace == null) return;
            List<WorkspaceFile> files = SelectedFiles();
            if (files.Count == 0)
            {
                Warn(UiLanguage.T("Select at least one component."));
                return;
            }

            // Worked out once before the loop, so every copy in the batch goes to the same folder.
            string target = _workspace.ResolveProjectFolder();
            if (string.IsNullOrEmpty(target))
            {
                Warn(UiLanguage.T("No project folder could be worked out. Open and save a document in the job you are working on, then try again."));
                return;
            }

            int done = 0;
            int skipped = 0;
            string firstFailure = null;
            string lastMessage = null;
            bool leftBehind = false;

            foreach (WorkspaceFile file in files)
            {
                string extension = Path.GetExtension(file.Path);
                // The default name is the source's bare name, e.g. "Bracket" for Bracket.ipt.
                // NameProblem rejects it while the target already has Bracket.ipt, so the user
                // must type another.
                string name = TopMostDialogs.AskForText(UiLanguage.T("Duplicate and take for this project"), UiLanguage.F("New name for the copy of {0}{1}It will be written to: {2}", file.Name, Environment.NewLine, target) + Environment.NewLine + Environment.NewLine + CopyRulesNote,
                    Path.GetFileNameWithoutExtension(file.Name), candidate => NameProblem(candidate, target, extension));

                // A null name means the user cancelled this file only; it is counted as skipped
                // and the loop goes on.
                if (name == null) { skipped++; continue; }

                Cursor previous = Cursor;
                Cursor = Cursors.WaitCursor;
                OperationResult<ProjectDuplicate> result;
                // The finally resets the cursor even if the copy throws; the exception is not
                // caught here.
                try { result = _workspace.CopyComponentTo(file.Path, target, name, checkWholeTree.Checked, checkCopyImported.Checked); }
                finally { Cursor = previous; }

                if (result.Ok)
                {
                    done++;
                    // Each success overwrites the last message, and Report shows it only when
                    // exactly one copy was attempted.
                    lastMessage = result.Message + PlaceIfAssemblyIsOpen(result.Value.NewPath);
                    leftBehind |= result.Value.LeftSomethingBehind;
                }
                else if (firstFailure == null)
                {
                    // Only the first failure is kept for the status line; later failures are
                    // counted only through done.
                    firstFailure = file.Name + ": " + result.Message;
                }
            }

            // Refreshed because the target may be the folder being listed.
            OnFolderSelected();
            // Example: three files, all cancelled, gives done 0, skipped 3 and no failure, so only
            // "Cancelled" is shown.
            if (done == 0 && skipped > 0 && firstFailure == null)
            {
                Inform(UiLanguage.T("Cancelled — nothing was copied."));
            }
            else
            {
                // Attempts exclude cancelled files. Example: three selected, one cancelled, one
                // failed and one copied gives Report("Took", 2, 1, ...), which shows "Took 1 of 2.
                // First problem - ...".
                Report(UiLanguage.T("Took"), files.Count - skipped, done, firstFailure, lastMessage);
                // Only a green result is downgraded; a red or amber status from Report is left as
                // it is.
                if (leftBehind && labelStatus.ForeColor == Theme.Ok)
                    labelStatus.ForeColor = Theme.Warn; // something was left behind
            }
            UpdateProjectFolderLabel();
        }

        private string PlaceIfAssemblyIsOpen(string newPath)
        {
            // No active document, or one that is not an assembly, adds nothing to the message.
            if (!ActiveIsAssembly()) return string.Empty;

            OperationResult<string> placed = _workspace.PlaceIntoAssembly(newPath);
            // The leading spaces separate this note from the copy's own message, to which it is
            // appended.
            return placed.Ok ? "  Placed in the open assembly at the origin." : "  (not placed: " + placed.Message + ")";
        }

        private bool ActiveIsAssembly()
        {
            OperationResult<Inventor.Document> active = _backend.Documents.Active();
            if (active.Failed) return false;
            // Any exception reading the type counts as not an assembly.
            try { return active.Value.DocumentType == Inventor.DocumentTypeEnum.kAssemblyDocumentObject; }
            catch (Exception) { return false; }
        }

        // Send the open document into the selected library folder, so that the next job
        // can take it from there like any other part.
        private void SendToLibrary()
        {
            // The checks run in order: folder, active document, saved path, part or assembly, no
            // unsaved changes. The first that fails warns and stops.
            if (_workspace == null) return;

            FolderItem folder = listFolders.SelectedItem as FolderItem;
            if (folder == null)
            {
                Warn(UiLanguage.T("Select the library folder to send it to."));
                return;
            }

            OperationResult<Inventor.Document> active = _backend.Documents.Active();
            if (active.Failed)
            {
                Warn(active.Message);
                return;
            }

            // Empty both for a never-saved document and when reading the name throws.
            string sourcePath = SafeFullFileName(active.Value);
            if (string.IsNullOrEmpty(sourcePath))
            {
                Warn(UiLanguage.T("Save the document first — the library copy is made from the file on disk."));
                return;
            }
            if (!IsComponent(sourcePath))
            {
                Warn(UiLanguage.T("Only parts and assemblies go in the library. A drawing belongs with its model."));
                return;
            }
            if (_backend.Documents.IsDirty(active.Value))
            {
                Warn(UiLanguage.T("The document has unsaved changes — save it first, or the library would get the older version."));
                return;
            }

            string extension = Path.GetExtension(sourcePath);
            string name = TopMostDialogs.AskForText(UiLanguage.T("Send to library"), UiLanguage.F("Name for the library copy of {0}{1}It will be written to: {2}", Path.GetFileName(sourcePath), Environment.NewLine, folder.Path) + Environment.NewLine + Environment.NewLine + CopyRulesNote,
                Path.GetFileNameWithoutExtension(sourcePath), candidate => NameProblem(candidate, folder.Path, extension));
            if (name == null)
            {
                Inform(UiLanguage.T("Cancelled — nothing was sent."));
                return;
            }

            Cursor previous = Cursor;
            Cursor = Cursors.WaitCursor;
            OperationResult<ProjectDuplicate> result;
            // The same copy call as taking from the library, with the selected library folder as
            // target and the same two switches.
            try { result = _workspace.CopyComponentTo(sourcePath, folder.Path, name, checkWholeTree.Checked, checkCopyImported.Checked); }
            finally { Cursor = previous; }

            if (result.Failed)
            {
                Warn(result.Message);
            }
            else
            {
                // The list is refreshed so the new file shows, and amber marks a copy that left
                // something behind.
                OnFolderSelected();
                labelStatus.ForeColor = result.Value.LeftSomethingBehind ? Theme.Warn : Theme.Ok;
                labelStatus.Text = result.Message;
            }
        }

        /// <summary>
        /// Appended to both name dialogs, after a blank line.
        /// </summary>
        private static string CopyRulesNote
        {
            get { return UiLanguage.T("Drawings come along with their models. A drawing that shows more than one model, or a model it is not named after, is not copied. Design Accelerator parts stay in the library. A log beside the copy lists what was copied from where and what was left behind."); }
        }

        private static bool IsComponent(string path)
        {
            // The null fallback keeps ToLowerInvariant safe, and lower-casing accepts "Frame.IAM"
            // as well as "frame.iam".
            string extension = (Path.GetExtension(path) ?? string.Empty).ToLowerInvariant();
            return extension == ".ipt" || extension == ".iam";
        }

        private static string SafeFullFileName(Inventor.Document document)
        {
            // Any exception reading the name is turned into empty, which SendToLibrary reads as an
            // unsaved document.
            try { return document.FullFileName; }
            catch (Exception) { return string.Empty; }
        }

        // Returns null when the name is acceptable, otherwise why not — the shape
        // TopMostDialogs.AskForText expects for its validate callback.
        private static string NameProblem(string bareName, string targetFolder, string extension)
        {
            // Checks run blank name first, then bad characters, then an existing file; the first
            // problem found is returned.
            if (string.IsNullOrWhiteSpace(bareName)) return UiLanguage.T("Type a name.");
            foreach (char invalid in Path.GetInvalidFileNameChars())
                if (bareName.IndexOf(invalid) >= 0)
                    return char.IsControl(invalid)
                        ? UiLanguage.T("A file name cannot contain control characters.")
                        : UiLanguage.F("A file name cannot contain '{0}'.", invalid);
            // The candidate is checked with the source's extension, e.g. "Bracket" plus ".ipt" in
            // the target folder.
            if (File.Exists(Path.Combine(targetFolder, bareName + extension))) return UiLanguage.F("The project folder already has a {0}{1}.", bareName, extension);
            return null;
        }

        // When nothing was done the first failure is shown. A single success shows its
        // own message; several show a count, or the first problem when some failed.
        private void Report(string verb, int attempted, int done, string firstFailure, string lastMessage)
        {
            if (done == 0)
            {
                Warn(firstFailure ?? UiLanguage.T("Nothing was done."));
                return;
            }

            // A lone successful attempt shows that copy's own message, including any placement
            // note.
            if (attempted == 1 && firstFailure == null) { labelStatus.ForeColor = Theme.Ok; labelStatus.Text = lastMessage; return; }

            // Example: three attempted, all copied, shows "Took 3 component(s)." in green.
            if (firstFailure == null)
            {
                labelStatus.ForeColor = Theme.Ok;
                labelStatus.Text = UiLanguage.F("{0} {1} component(s).", verb, done);
                return;
            }

            labelStatus.ForeColor = Theme.Warn;
            labelStatus.Text = UiLanguage.F("{0} {1} of {2}. First problem - {3}", verb, done, attempted, firstFailure);
        }

        private void UpdateProjectFolderLabel()
        {
            if (_workspace == null) return;

            // Worked out again on each call rather than cached, so it follows whichever document
            // is open now.
            string folder = _workspace.ResolveProjectFolder();
            labelProjectFolder.Text = string.IsNullOrEmpty(folder)
                ? UiLanguage.T("This project: (unknown - open and save a document first)")
                : UiLanguage.F("This project: {0}", folder);
        }

        /// <summary>
        /// Neutral status; unlike Warn, nothing goes to the activity log.
        /// </summary>
        private void Inform(string message)
        {
            labelStatus.ForeColor = Theme.Sub;
            labelStatus.Text = message;
        }

        /// <summary>
        /// Warnings are logged as activity and also shown in red.
        /// </summary>
        private void Warn(string message)
        {
            ErrorLog.Activity("warn", message);
            labelStatus.ForeColor = Theme.Bad;
            labelStatus.Text = message;
        }

        private static string FormatSize(long bytes)
        {
            // Integer division truncates: 1536 bytes shows "1 KB", and 5,500,000 bytes shows "5
            // MB".
            if (bytes < 1024) return bytes + " B";
            if (bytes < 1024L * 1024) return (bytes / 1024) + " KB";
            return (bytes / (1024L * 1024)) + " MB";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The split is added before tableBottom and panelHeader. WinForms docks in reverse
        /// z-order, so the header and the bottom table claim their edges first and the split fills
        /// what is left.
        /// </summary>
        private void InitializeComponent()
        {
            panelHeader = new Panel();
            labelTitle = new Label();
            checkSubfolders = new ToggleSwitch();
            split = new SplitContainer();
            listFolders = new ThemedListBox();
            labelFolderTitle = new Label();
            listFiles = new ThemedListView();
            columnName = new ColumnHeader();
            columnKind = new ColumnHeader();
            columnSize = new ColumnHeader();
            columnModified = new ColumnHeader();
            labelFileTitle = new Label();
            panelPreview = new Panel();
            picturePreview = new PictureBox();
            labelFileInfo = new Label();
            tableBottom = new TableLayoutPanel();
            tablePreview = new TableLayoutPanel();
            tableActions = new TableLayoutPanel();
            groupActions = new SectionBox();
            buttonDuplicate = new ThemedButton();
            buttonSendToLibrary = new ThemedButton();
            checkWholeTree = new ToggleSwitch();
            checkCopyImported = new ToggleSwitch();
            labelProjectFolder = new Label();
            labelStatus = new Label();
            panelHeader.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)split).BeginInit();
            split.Panel1.SuspendLayout();
            split.Panel2.SuspendLayout();
            split.SuspendLayout();
            panelPreview.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)picturePreview).BeginInit();
            groupActions.SuspendLayout();
            tableBottom.SuspendLayout();
            tablePreview.SuspendLayout();
            tableActions.SuspendLayout();
            SuspendLayout();
            //
            // panelHeader
            //
            panelHeader.Dock = DockStyle.Top;
            panelHeader.BackColor = SystemColors.Control;
            panelHeader.Controls.Add(labelTitle);
            panelHeader.Controls.Add(checkSubfolders);
            panelHeader.Padding = new Padding(0, 0, 8, 0);
            panelHeader.Name = "panelHeader";
            panelHeader.Size = new Size(440, 30);
            panelHeader.TabIndex = 0;
            //
            // labelTitle
            //
            labelTitle.Dock = DockStyle.Fill;
            labelTitle.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            labelTitle.ForeColor = SystemColors.ControlText;
            labelTitle.Name = "labelTitle";
            labelTitle.Padding = new Padding(8, 0, 0, 0);
            labelTitle.TabIndex = 0;
            labelTitle.Text = "Workspace Folder";
            labelTitle.TextAlign = ContentAlignment.MiddleLeft;
            //
            // checkSubfolders
            //
            checkSubfolders.AutoSize = true;
            checkSubfolders.Dock = DockStyle.Right;
            checkSubfolders.Name = "checkSubfolders";
            checkSubfolders.TabIndex = 1;
            checkSubfolders.Text = "Include sub-folders";
            checkSubfolders.UseVisualStyleBackColor = true;
            checkSubfolders.CheckedChanged += checkSubfolders_CheckedChanged;
            //
            // split
            //
            split.Dock = DockStyle.Fill;
            split.Name = "split";
            split.Panel1.Controls.Add(listFolders);
            split.Panel1.Controls.Add(labelFolderTitle);
            split.Panel2.Controls.Add(listFiles);
            split.Panel2.Controls.Add(labelFileTitle);
            split.Size = new Size(440, 244);
            split.SplitterDistance = 218;
            split.SplitterWidth = 4;
            split.TabIndex = 1;
            //
            // listFolders
            //
            listFolders.BorderStyle = BorderStyle.FixedSingle;
            listFolders.Dock = DockStyle.Fill;
            listFolders.IntegralHeight = false;
            listFolders.Name = "listFolders";
            listFolders.Size = new Size(218, 222);
            listFolders.TabIndex = 1;
            listFolders.SelectedIndexChanged += listFolders_SelectedIndexChanged;
            //
            // labelFolderTitle
            //
            labelFolderTitle.BackColor = SystemColors.Control;
            labelFolderTitle.Dock = DockStyle.Top;
            labelFolderTitle.ForeColor = SystemColors.GrayText;
            labelFolderTitle.Name = "labelFolderTitle";
            labelFolderTitle.Padding = new Padding(6, 4, 0, 0);
            labelFolderTitle.Size = new Size(218, 22);
            labelFolderTitle.TabIndex = 0;
            labelFolderTitle.Text = "Folders";
            //
            // listFiles
            //
            listFiles.BorderStyle = BorderStyle.FixedSingle;
            listFiles.Columns.AddRange(new ColumnHeader[] { columnName, columnKind, columnSize, columnModified });
            listFiles.Dock = DockStyle.Fill;
            listFiles.FullRowSelect = true;
            listFiles.HideSelection = false;
            listFiles.MultiSelect = true;
            listFiles.Name = "listFiles";
            listFiles.Size = new Size(218, 222);
            listFiles.TabIndex = 1;
            listFiles.UseCompatibleStateImageBehavior = false;
            listFiles.View = View.Details;
            listFiles.SelectedIndexChanged += listFiles_SelectedIndexChanged;
            listFiles.DoubleClick += listFiles_DoubleClick;
            //
            // columns
            //
            columnName.Text = "Name";
            columnName.Width = 150;
            columnKind.Text = "Kind";
            columnKind.Width = 62;
            columnSize.Text = "Size";
            columnSize.TextAlign = HorizontalAlignment.Right;
            columnSize.Width = 60;
            columnModified.Text = "Modified";
            columnModified.Width = 80;
            //
            // labelFileTitle
            //
            labelFileTitle.BackColor = SystemColors.Control;
            labelFileTitle.Dock = DockStyle.Top;
            labelFileTitle.ForeColor = SystemColors.GrayText;
            labelFileTitle.Name = "labelFileTitle";
            labelFileTitle.Padding = new Padding(6, 4, 0, 0);
            labelFileTitle.Size = new Size(218, 22);
            labelFileTitle.TabIndex = 0;
            labelFileTitle.Text = "Components";
            //
            // panelPreview
            //
            panelPreview.AutoSize = true;
            panelPreview.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            panelPreview.BackColor = Color.White;
            panelPreview.Controls.Add(tablePreview);
            panelPreview.Dock = DockStyle.Fill;
            panelPreview.Margin = new Padding(0, 0, 0, 8);
            panelPreview.Name = "panelPreview";
            panelPreview.Padding = new Padding(8, 4, 8, 4);
            panelPreview.Size = new Size(440, 160);
            panelPreview.TabIndex = 2;
            //
            // picturePreview
            //
            picturePreview.BorderStyle = BorderStyle.FixedSingle;
            picturePreview.Name = "picturePreview";
            picturePreview.Size = new Size(150, 150);
            picturePreview.SizeMode = PictureBoxSizeMode.Zoom;
            picturePreview.TabIndex = 0;
            picturePreview.TabStop = false;
            //
            // labelFileInfo
            //
            labelFileInfo.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            labelFileInfo.AutoSize = true;
            labelFileInfo.Margin = new Padding(8, 0, 0, 0);
            labelFileInfo.ForeColor = SystemColors.GrayText;
            labelFileInfo.Name = "labelFileInfo";
            labelFileInfo.Size = new Size(266, 150);
            labelFileInfo.TabIndex = 1;
            //
            // groupActions
            //
            groupActions.AutoSize = true;
            groupActions.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            groupActions.Controls.Add(tableActions);
            groupActions.Dock = DockStyle.Fill;
            groupActions.Margin = new Padding(0);
            groupActions.Padding = new Padding(8);
            groupActions.Name = "groupActions";
            groupActions.Size = new Size(428, 202);
            groupActions.TabIndex = 3;
            groupActions.TabStop = false;
            groupActions.Text = "Move components between the library and this job";
            //
            // buttonDuplicate
            //
            buttonDuplicate.AutoSize = true;
            buttonDuplicate.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            buttonDuplicate.Dock = DockStyle.Fill;
            buttonDuplicate.Margin = new Padding(0, 0, 0, 4);
            buttonDuplicate.MinimumSize = new Size(0, 26);
            buttonDuplicate.Enabled = false;
            buttonDuplicate.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            buttonDuplicate.Name = "buttonDuplicate";
            buttonDuplicate.Glyph = "\uE8C8";
            buttonDuplicate.Primary = true;
            buttonDuplicate.Size = new Size(408, 26);
            buttonDuplicate.TabIndex = 0;
            buttonDuplicate.Text = "Duplicate and take for this project  (independent copy)";
            buttonDuplicate.UseVisualStyleBackColor = true;
            buttonDuplicate.Click += buttonDuplicate_Click;
            //
            // buttonSendToLibrary
            //
            buttonSendToLibrary.AutoSize = true;
            buttonSendToLibrary.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            buttonSendToLibrary.Dock = DockStyle.Fill;
            buttonSendToLibrary.Margin = new Padding(0, 0, 0, 4);
            buttonSendToLibrary.MinimumSize = new Size(0, 26);
            buttonSendToLibrary.Name = "buttonSendToLibrary";
            buttonSendToLibrary.Glyph = "\uE898";
            buttonSendToLibrary.Size = new Size(408, 26);
            buttonSendToLibrary.TabIndex = 1;
            buttonSendToLibrary.Text = "Send active document to this folder  (into the library)";
            buttonSendToLibrary.UseVisualStyleBackColor = true;
            buttonSendToLibrary.Click += buttonSendToLibrary_Click;
            //
            // checkWholeTree
            //
            checkWholeTree.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            checkWholeTree.AutoSize = true;
            checkWholeTree.Margin = new Padding(0, 4, 0, 0);
            checkWholeTree.Checked = true;
            checkWholeTree.CheckState = CheckState.Checked;
            checkWholeTree.Name = "checkWholeTree";
            checkWholeTree.Size = new Size(408, 22);
            checkWholeTree.TabIndex = 4;
            checkWholeTree.Text = "Assemblies: copy the whole tree and re-point it";
            checkWholeTree.UseVisualStyleBackColor = true;
            checkWholeTree.CheckedChanged += checkWholeTree_CheckedChanged;
            //
            // checkCopyImported
            //
            checkCopyImported.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            checkCopyImported.AutoSize = true;
            checkCopyImported.Margin = new Padding(0, 4, 0, 0);
            checkCopyImported.Name = "checkCopyImported";
            checkCopyImported.Size = new Size(408, 22);
            checkCopyImported.TabIndex = 5;
            checkCopyImported.Text = "Copy the files imported components are read from (STEP, IGES ...)";
            checkCopyImported.UseVisualStyleBackColor = true;
            checkCopyImported.CheckedChanged += checkCopyImported_CheckedChanged;
            //
            // labelProjectFolder
            //
            labelProjectFolder.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            labelProjectFolder.AutoSize = true;
            labelProjectFolder.Margin = new Padding(0, 4, 0, 0);
            labelProjectFolder.AutoEllipsis = true;
            labelProjectFolder.ForeColor = SystemColors.GrayText;
            labelProjectFolder.Name = "labelProjectFolder";
            labelProjectFolder.Size = new Size(408, 22);
            labelProjectFolder.TabIndex = 5;
            labelProjectFolder.Text = "This project:";
            //
            // labelStatus
            //
            labelStatus.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            labelStatus.AutoSize = true;
            labelStatus.Margin = new Padding(0);
            labelStatus.BackColor = SystemColors.Control;
            labelStatus.ForeColor = SystemColors.GrayText;
            labelStatus.Name = "labelStatus";
            labelStatus.Padding = new Padding(8, 6, 8, 6);
            labelStatus.Size = new Size(440, 58);
            labelStatus.TabIndex = 4;
            labelStatus.Text = "Pick a folder, then a component.";
            //
            // tablePreview
            //
            tablePreview.AutoSize = true;
            tablePreview.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tablePreview.ColumnCount = 2;
            tablePreview.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tablePreview.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tablePreview.Controls.Add(picturePreview, 0, 0);
            tablePreview.Controls.Add(labelFileInfo, 1, 0);
            tablePreview.Dock = DockStyle.Fill;
            tablePreview.Margin = new Padding(0);
            tablePreview.Name = "tablePreview";
            tablePreview.RowCount = 1;
            tablePreview.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tablePreview.TabIndex = 0;
            //
            // tableActions
            //
            tableActions.AutoSize = true;
            tableActions.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableActions.ColumnCount = 1;
            tableActions.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableActions.Controls.Add(buttonDuplicate, 0, 0);
            tableActions.Controls.Add(buttonSendToLibrary, 0, 1);
            tableActions.Controls.Add(checkWholeTree, 0, 2);
            tableActions.Controls.Add(checkCopyImported, 0, 3);
            tableActions.Controls.Add(labelProjectFolder, 0, 4);
            tableActions.Dock = DockStyle.Fill;
            tableActions.Margin = new Padding(0);
            tableActions.Name = "tableActions";
            tableActions.RowCount = 5;
            tableActions.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableActions.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableActions.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableActions.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableActions.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableActions.TabIndex = 0;
            //
            // tableBottom
            //
            tableBottom.AutoSize = true;
            tableBottom.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableBottom.ColumnCount = 1;
            tableBottom.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableBottom.Controls.Add(panelPreview, 0, 0);
            tableBottom.Controls.Add(groupActions, 0, 1);
            tableBottom.Controls.Add(labelStatus, 0, 2);
            tableBottom.Dock = DockStyle.Bottom;
            tableBottom.Name = "tableBottom";
            tableBottom.Padding = new Padding(8, 4, 8, 8);
            tableBottom.RowCount = 3;
            tableBottom.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableBottom.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableBottom.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableBottom.TabIndex = 2;
            //
            // WorkspacePanelUc
            //
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            AutoScroll = false;
            Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            BackColor = Color.White;
            Controls.Add(split);
            Controls.Add(tableBottom);
            Controls.Add(panelHeader);
            MinimumSize = new Size(360, 420);
            Name = "WorkspacePanelUc";
            Size = new Size(440, 702);
            panelHeader.ResumeLayout(false);
            panelHeader.PerformLayout();
            split.Panel1.ResumeLayout(false);
            split.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)split).EndInit();
            split.ResumeLayout(false);
            panelPreview.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)picturePreview).EndInit();
            groupActions.ResumeLayout(false);
            tableBottom.ResumeLayout(false);
            tableBottom.PerformLayout();
            tablePreview.ResumeLayout(false);
            tablePreview.PerformLayout();
            tableActions.ResumeLayout(false);
            tableActions.PerformLayout();
            ResumeLayout(false);
        }

        // One folder as it sits in the list. ToString is what the list paints.
        private sealed class FolderItem
        {
            /// <summary>
            /// Trailing separators are trimmed first, so "D:\Lib\Bolts\" shows as "Bolts". A root
            /// like "C:\" yields an empty name, and any exception is logged; in both cases the full
            /// path is shown instead.
            /// </summary>
            public FolderItem(string path)
            {
                Path = path;
                string file = null;
                try { file = System.IO.Path.GetFileName(path.TrimEnd('\\', '/')); }
                catch (Exception ex) { ErrorLog.Write(ex, "naming the workspace row for " + path); }
                Name = string.IsNullOrEmpty(file) ? path : file;
            }

            public string Path { get; }
            public string Name { get; }

            public override string ToString() { return Name; }

            /// <summary>
            /// Case-insensitive path equality lets ReloadFolders find the old selection among new
            /// items.
            /// </summary>
            public override bool Equals(object obj)
            {
                var other = obj as FolderItem;
                return other != null && string.Equals(Path, other.Path, StringComparison.OrdinalIgnoreCase);
            }

            public override int GetHashCode()
            {
                // Hashes the lower-cased path, so paths that differ only in case hash alike, in
                // keeping with Equals.
                return Path == null ? 0 : Path.ToLowerInvariant().GetHashCode();
            }
        }
    }
}
