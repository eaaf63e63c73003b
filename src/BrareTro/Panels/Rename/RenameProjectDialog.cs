/*
 * A WinForms dialog that previews and applies renaming or copying of every component of the active
 * Inventor assembly. On Load it takes the active document and defaults the destination to a
 * DataCopy folder beside it. It then has ProjectRenameOperations scan the assembly into a list of
 * ProjectRenameItem, which is shown one per grid row with the item kept in the row's Tag. Each
 * bulk tool (profile change, Recalculate, mirror suffix, find and replace, property rule,
 * standard-parts toggle) lets the operations object change those items and then rebuilds the grid
 * from them. Most tools first copy the grid's edits back with SaveGridEdits. Rename and Copy hand
 * the items to the operations object and report a file count plus any detail message; company,
 * project, mirror suffix and the copy-imported choice persist in ShellSettings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BrareTro.Ui;
using BrareTro.Backend;
using BrareTro.Settings;
using Inventor;

namespace BrareTro.Panels.Rename
{
    public sealed class RenameProjectDialog : Form
    {
        private readonly Inventor.Application _application;
        private readonly ShellSettings _settings;
        private readonly ProjectRenameOperations _operations;
        /// <summary>
        /// Set only in InitializeFromAssembly on Load; while null, ScanAndPopulate does nothing and
        /// the Rename and Copy buttons are disabled.
        /// </summary>
        private AssemblyDocument _assembly;

        /// <summary>
        /// The model behind the grid: each row's Tag holds one of these same objects, so
        /// SaveGridEdits writes into them; a successful scan replaces the whole list.
        /// </summary>
        private List<ProjectRenameItem> _items = new List<ProjectRenameItem>();
        /// <summary>
        /// Raised while the code itself refills the profile list or the grid, so
        /// comboProfile_SelectedIndexChanged and ApplyMirrorSuffix return at once instead of
        /// recalculating halfway through.
        /// </summary>
        private bool _suppressEvents;

        /// <summary>
        /// Builds and sizes the controls only; _settings and _operations stay null here, so the
        /// two-argument constructor is the one that gives working handlers.
        /// </summary>
        public RenameProjectDialog()
        {
            InitializeComponent();
            UiScale.Apply(this);
            // Runs after UiScale.Apply so every width it measures and compares is already in
            // scaled pixels.
            FitWidth();
        }

        // Shrink the stretching cells so each table reports what it really needs, give the
        // condition dropdown room for its longest entry, and widen the window to the widest row.
        private void FitWidth()
        {
            // Dock-filled cells are first shrunk to 60 scaled pixels so each table's PreferredSize
            // reflects labels and fixed cells rather than the widths they are currently stretched
            // to.
            foreach (TableLayoutPanel row in new TableLayoutPanel[] { tableConfig, tableTools })
            {
                foreach (Control cell in row.Controls)
                {
                    if (cell.Dock == DockStyle.Fill) cell.Width = UiScale.Scale(60);
                }
            }

            int conditionTextWidth = 0;
            foreach (object item in comboCondition.Items)
            {
                // Finds the widest entry text in the condition list's font; with a 90 px widest
                // entry and scale 1 the minimum width becomes 122 px.
                conditionTextWidth = Math.Max(conditionTextWidth,
                    TextRenderer.MeasureText(item.ToString(), comboCondition.Font).Width);
            }
            comboCondition.MinimumSize =
                new Size(conditionTextWidth + UiScale.Scale(32), 0);

            // Width minus the table's width is what the form adds around the table; for a 1016 px
            // form holding an 864 px table that is 152, so a table preferring 900 px asks for
            // 1052.
            int wanted = Math.Max(
                tableConfig.PreferredSize.Width + (Width - tableConfig.Width),
                tableTools.PreferredSize.Width + (Width - tableTools.Width));
            int working = Screen.FromControl(this).WorkingArea.Width;
            // The window only grows, never shrinks, and never beyond the working area of the
            // screen it is on.
            if (wanted > Width) Width = Math.Min(wanted, working);
            // Raises the minimum width to the new width, capped to the screen, so the user cannot
            // drag the window narrower than its rows; it is never lowered.
            if (MinimumSize.Width < Width) MinimumSize = new Size(Math.Min(Width, working), MinimumSize.Height);
        }

        /// <summary>
        /// Chains to the parameterless constructor so every control exists before settings are read
        /// into them.
        /// </summary>
        public RenameProjectDialog(Inventor.Application application, ShellSettings settings) : this()
        {
            _application = application;
            _settings = settings;
            _operations = new ProjectRenameOperations(application);

            // Empty stored codes leave the designer's texts in place.
            if (!String.IsNullOrEmpty(_settings.RenameCompanyCode)) textCompany.Text = _settings.RenameCompanyCode;
            if (!String.IsNullOrEmpty(_settings.RenameProjectCode)) textProject.Text = _settings.RenameProjectCode;
            // Only a missing value falls back to "_MIR"; a stored empty string stays empty.
            textMirrorFind.Text = _settings.RenameMirrorFindSuffix ?? "_MIR";
            checkCopyImported.Checked = _settings.CopyImportedComponents;

            comboProperty.Items.Clear();
            // Order matters: the index chosen here is mapped to PropertyNames in
            // buttonApplyRule_Click, so index 1 is Description.
            comboProperty.Items.AddRange(new object[] { UiLanguage.T("Part Number"), UiLanguage.T("Description"), UiLanguage.T("Material"), UiLanguage.T("Category"), UiLanguage.T("Vendor"), UiLanguage.T("Title") });
            comboProperty.SelectedIndex = 1; // Description

            comboCondition.Items.Clear();
            // Order must match ConditionCodes, which buttonApplyRule_Click indexes by the selected
            // position.
            comboCondition.Items.AddRange(new object[] { UiLanguage.T("Contains"), UiLanguage.T("Equals"), UiLanguage.T("Starts with"), UiLanguage.T("Is empty") });
            comboCondition.SelectedIndex = 0;

            comboAction.Items.Clear();
            // Order must match ActionCodes.
            comboAction.Items.AddRange(new object[] { UiLanguage.T("Append Suffix"), UiLanguage.T("Prepend Prefix"), UiLanguage.T("Replace Name") });
            comboAction.SelectedIndex = 0;

            // Measures again because the lists now hold translated texts that may be wider than
            // the designer's.
            FitWidth();

            // Ends by running the profile handler once, which copies the profile's values into the
            // controls and recalculates the still-empty item list.
            LoadProfiles();
            WireTooltips();

            // The scan waits for Load, so it runs when the dialog is shown rather than at
            // construction.
            Load += (s, e) => InitializeFromAssembly();
            FormClosed += (s, e) => SaveCodes();
        }

        // Keep what was typed as the default for the next project, saved with the other settings.
        private void SaveCodes()
        {
            // Codes are trimmed, and a null stored code counts as empty, so the settings are saved
            // only when a code really changed.
            string company = (textCompany.Text ?? String.Empty).Trim();
            string project = (textProject.Text ?? String.Empty).Trim();
            if (company == (_settings.RenameCompanyCode ?? String.Empty) &&
                project == (_settings.RenameProjectCode ?? String.Empty)) return;

            _settings.RenameCompanyCode = company;
            _settings.RenameProjectCode = project;
            _settings.Save();
        }

        private void WireTooltips()
        {
            buttonRenameAll.Description = UiLanguage.T(
                "Saves each file under its new name and points the assemblies and drawings at it. " +
                "The old files stay on disk.");
            buttonDataCopy.Description = UiLanguage.T(
                "Duplicates all selected files under new names into the destination folder, repoints " +
                "drawings, and updates assembly references.");
            buttonApplyReplace.Description = UiLanguage.T(
                "Replaces the text in Find with the text in Replace in the New name of every ticked " +
                "row, for example an old project code with a new one. Only the proposed names change; " +
                "nothing is written until Rename Project or Copy Project. Upper and lower case must match.");
            buttonRecalculate.Description = UiLanguage.T("Recalculates all proposed names according to the selected profile and project settings.");
            _tips.SetToolTip(textMirrorFind, UiLanguage.T(
                "Files whose name carries this ending are taken for mirrored parts, and the profile's " +
                "mirror suffix goes into their new name. Leave it empty when the project has none."));
            _tips.SetToolTip(checkCopyImported, UiLanguage.T(
                "A STEP, IGES or SAT file placed by reference is read from its own file. Ticked, Data Copy " +
                "copies that file too and points the copy at it; unticked, the copy keeps reading the " +
                "original."));
            _tips.SetToolTip(checkMoveStandard, UiLanguage.T(
                "Saves standard (Content Center, library) and purchased parts into the job's STANDART, " +
                "STANDARD or STD folder (made beside the top assembly when there is none) and points " +
                "everything at them. The old files stay where they are."));
        }

        /// <summary>
        /// One ToolTip serves the plain controls given tips in WireTooltips; themed buttons carry
        /// their text in Description instead.
        /// </summary>
        private readonly ToolTip _tips = new ToolTip();

        private void LoadProfiles()
        {
            // Suppressed so clearing and refilling the list cannot fire the selection handler
            // part-way; the explicit call after finally is the single recalculation.
            _suppressEvents = true;
            try
            {
                comboProfile.Items.Clear();
                foreach (NamingProfile profile in _settings.NamingProfiles)
                {
                    comboProfile.Items.Add(profile.Name);
                }
                int selectIndex = 0;
                if (!String.IsNullOrEmpty(_settings.ActiveNamingProfileId))
                {
                    // The Id match ignores case; with no match or no active Id the first profile
                    // is chosen. Combo positions equal list positions because the combo is filled
                    // in list order.
                    int idx = _settings.NamingProfiles.FindIndex(p => String.Equals(p.Id, _settings.ActiveNamingProfileId, StringComparison.OrdinalIgnoreCase));
                    if (idx >= 0) selectIndex = idx;
                }
                // With no profiles nothing is selected, and GetCurrentProfile then returns null.
                if (comboProfile.Items.Count > selectIndex)
                {
                    comboProfile.SelectedIndex = selectIndex;
                }
            }
            finally
            {
                _suppressEvents = false;
            }
            comboProfile_SelectedIndexChanged(comboProfile, EventArgs.Empty);
        }

        private NamingProfile GetCurrentProfile()
        {
            int idx = comboProfile.SelectedIndex;
            // Relies on the combo's order matching NamingProfiles; with no selection it falls back
            // to the first profile, and returns null only when the list is empty.
            if (idx >= 0 && idx < _settings.NamingProfiles.Count)
                return _settings.NamingProfiles[idx];
            return _settings.NamingProfiles.Count > 0 ? _settings.NamingProfiles[0] : null;
        }

        private void InitializeFromAssembly()
        {
            try
            {
                // Any exception while reading the active document is swallowed and treated as
                // having no assembly.
                _assembly = _application?.ActiveDocument as AssemblyDocument;
            }
            catch { }

            // Without an assembly both actions are disabled and no scan runs, so the grid stays
            // empty.
            if (_assembly == null)
            {
                MessageBox.Show(this, UiLanguage.T("Please open an assembly document first."), UiLanguage.T("Rename Project"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                buttonRenameAll.Enabled = false;
                buttonDataCopy.Enabled = false;
                return;
            }

            try
            {
                string path = _assembly.FullFileName;
                // An assembly never saved has no file name, so the destination field is left
                // empty.
                if (!String.IsNullOrEmpty(path))
                {
                    string dir = System.IO.Path.GetDirectoryName(path);
                    textDestination.Text = System.IO.Path.Combine(dir, "DataCopy");
                }
            }
            catch { }

            ScanAndPopulate();
        }

        private void ScanAndPopulate()
        {
            // No assembly or no profile leaves the current items and grid untouched.
            if (_assembly == null) return;

            NamingProfile profile = GetCurrentProfile();
            if (profile == null) return;

            string company = (textCompany.Text ?? String.Empty).Trim();
            string project = (textProject.Text ?? String.Empty).Trim();

            Cursor oldCursor = Cursor;
            Cursor = Cursors.WaitCursor;
            try
            {
                var result = _operations.ScanAssembly(_assembly, profile, company, project, MirrorSuffix);
                // A failed scan keeps the previous items and grid.
                if (result.Failed) { MessageBox.Show(this, result.Message, UiLanguage.T("Rename Project"), MessageBoxButtons.OK, MessageBoxIcon.Error); return; }
                _items = result.Value;
                RefreshGrid();
            }
            finally
            {
                // The cursor is restored even when the scan throws.
                Cursor = oldCursor;
            }
        }

        private void RefreshGrid()
        {
            // Rebuilds every row from _items, so grid edits not yet copied back by SaveGridEdits
            // are lost.
            _suppressEvents = true;
            try
            {
                gridPreview.Rows.Clear();
                foreach (ProjectRenameItem item in _items)
                {
                    // First match wins: assembly (weldment when welded), then standard or
                    // purchased, then sheet metal, otherwise part.
                    string type = item.IsAssembly ? (item.IsWelded ? UiLanguage.T("Weldment") : UiLanguage.T("Assembly")) :
                                  (item.IsStandard || item.IsPurchased ? UiLanguage.T("Standard") :
                                   (item.IsSheetMetal ? UiLanguage.T("Sheet Metal") : UiLanguage.T("Part")));
                    // Shows only the drawing's extension, upper-cased: a drawing at "A.idw" shows
                    // as IDW.
                    string drawing = !String.IsNullOrEmpty(item.DrawingPath) ? System.IO.Path.GetExtension(item.DrawingPath).TrimStart('.').ToUpperInvariant() : UiLanguage.T("None");

                    // Cell order must follow the column order, since SaveGridEdits reads the
                    // Include value from cell 0 and the proposed name from cell 4.
                    int idx = gridPreview.Rows.Add(
                        item.Included,
                        item.Hierarchy,
                        item.CurrentName,
                        type,
                        item.ProposedName,
                        drawing,
                        item.Status
                    );
                    gridPreview.Rows[idx].Tag = item;

                    // Standard and purchased rows are greyed only while renaming standard parts is
                    // off.
                    if (item.IsStandard || item.IsPurchased)
                    {
                        if (!checkAllowStandard.Checked)
                        {
                            gridPreview.Rows[idx].DefaultCellStyle.ForeColor = Theme.Sub;
                        }
                    }
                }
            }
            finally
            {
                _suppressEvents = false;
            }
        }

        private void SaveGridEdits()
        {
            for (int i = 0; i < gridPreview.Rows.Count; i++)
            {
                DataGridViewRow row = gridPreview.Rows[i];
                if (row.Tag is ProjectRenameItem item)
                {
                    // An empty check cell converts to false, and an empty name cell yields null.
                    item.Included = Convert.ToBoolean(row.Cells[0].Value);
                    item.ProposedName = row.Cells[4].Value?.ToString();
                }
            }
        }

        private void comboProfile_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Ignored while the code itself is filling the profile list.
            if (_suppressEvents) return;
            NamingProfile profile = GetCurrentProfile();
            if (profile != null)
            {
                // Clamped to the box's range of 0 to 10, so a profile value of 15 shows as 10.
                numericLockDigits.Value = Math.Max(0, Math.Min(numericLockDigits.Maximum, (decimal)profile.LockFirstNDigits));
                checkIncludeDrawings.Checked = profile.IncludeDrawings;
                // A change here fires checkAllowStandard_CheckedChanged, which re-ticks or unticks
                // the standard rows before the recalculation below.
                checkAllowStandard.Checked = profile.AllowStandardParts;
            }
            RecalculateNames();
        }

        private void buttonEditProfiles_Click(object sender, EventArgs e)
        {
            using (var dialog = new NamingProfileEditorDialog(_settings))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // Reloads so the list shows the edited profiles and reselects the active one.
                    LoadProfiles();
                    RecalculateNames();
                }
            }
        }

        private void checkAllowStandard_CheckedChanged(object sender, EventArgs e)
        {
            // Edits are saved first so rows other than standard ones keep their ticks and names
            // across the rebuild.
            SaveGridEdits();
            foreach (ProjectRenameItem item in _items)
            {
                if (item.IsStandard || item.IsPurchased)
                {
                    // Ticking includes every standard and purchased item; unticking excludes them
                    // all.
                    item.Included = checkAllowStandard.Checked;
                }
            }
            RefreshGrid();
        }

        // The ending that marks a file as a mirrored part, as typed.
        private string MirrorSuffix => (textMirrorFind.Text ?? String.Empty).Trim();

        /// <summary>
        /// Leaving the box and pressing Enter both apply the suffix.
        /// </summary>
        private void textMirrorFind_Leave(object sender, EventArgs e) => ApplyMirrorSuffix();

        private void textMirrorFind_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return) return;
            // Marks the key handled so Enter goes no further than this box.
            e.SuppressKeyPress = true;
            ApplyMirrorSuffix();
        }

        // Remembers the suffix for the next project and lays the profile's mirror suffix on
        // whichever rows now carry it, as the scan does on the way in.
        private void ApplyMirrorSuffix()
        {
            // Also returns when the parameterless constructor left _settings null.
            if (_suppressEvents || _settings == null) return;
            string suffix = MirrorSuffix;
            if (suffix != (_settings.RenameMirrorFindSuffix ?? String.Empty))
            {
                _settings.RenameMirrorFindSuffix = suffix;
                _settings.Save();
            }

            // Order matters: grid edits are saved, the items are marked by the suffix, and the
            // names are then recomputed from those marks.
            SaveGridEdits();
            _operations.ApplyMirrorSuffix(_items, suffix);
            RecalculateNames();
        }

        private void buttonRecalculate_Click(object sender, EventArgs e)
        {
            RecalculateNames();
        }

        private void RecalculateNames()
        {
            NamingProfile profile = GetCurrentProfile();
            if (profile == null) return;

            string company = (textCompany.Text ?? String.Empty).Trim();
            string project = (textProject.Text ?? String.Empty).Trim();
            // The lock-digit count comes from the box, not from the profile, so the user's change
            // there overrides the profile's value.
            int lockDigits = (int)numericLockDigits.Value;

            _operations.Recalculate(_items, profile, company, project, lockDigits);
            RefreshGrid();
        }

        private void buttonApplyReplace_Click(object sender, EventArgs e)
        {
            SaveGridEdits();

            string findText = textFind.Text;
            string replaceText = textReplace.Text;

            // The replacement may be empty, which passes an empty string to ApplyFindReplace; only
            // an empty Find stops here.
            if (String.IsNullOrEmpty(findText))
            {
                MessageBox.Show(this, UiLanguage.T("Enter text to find."), UiLanguage.T("Find and Replace"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            _operations.ApplyFindReplace(_items, findText, replaceText);
            RefreshGrid();
        }

        /// <summary>
        /// Parallel to the combo lists by position, giving fixed keys that do not depend on the
        /// translated texts.
        /// </summary>
        private static readonly string[] ConditionCodes = { "contains", "equals", "startswith", "isempty" };
        private static readonly string[] ActionCodes = { "suffix", "prefix", "replace" };
        private static readonly string[] PropertyNames = { "Part Number", "Description", "Material", "Category", "Vendor", "Title" };

        private void buttonApplyRule_Click(object sender, EventArgs e)
        {
            SaveGridEdits();

            string property = (comboProperty.Text ?? String.Empty).Trim();
            // The property box accepts typed text: a listed entry maps to its untranslated name,
            // so a translated Description at position 1 becomes "Description", while typed text
            // not in the list is passed as it stands.
            int propIndex = comboProperty.Items.IndexOf(comboProperty.Text);
            if (propIndex >= 0 && propIndex < PropertyNames.Length)
                property = PropertyNames[propIndex];

            string ruleValue = textRuleValue.Text;
            string actionValue = textActionValue.Text;

            // Clamping turns a missing selection (-1) into position 0, "contains"; the action
            // works the same way and defaults to "suffix".
            string conditionKey = ConditionCodes[Math.Max(0, Math.Min(ConditionCodes.Length - 1, comboCondition.SelectedIndex))];
            string actionKey = ActionCodes[Math.Max(0, Math.Min(ActionCodes.Length - 1, comboAction.SelectedIndex))];

            _operations.ApplyPropertyRule(_items, property, conditionKey, ruleValue, actionKey, actionValue);
            RefreshGrid();
        }

        private void buttonBrowseDest_Click(object sender, EventArgs e)
        {
            using (var fbd = new FolderBrowserDialog())
            {
                fbd.Description = UiLanguage.T("Select destination folder for copied project files");
                if (fbd.ShowDialog(this) == DialogResult.OK)
                {
                    textDestination.Text = fbd.SelectedPath;
                }
            }
        }

        private void buttonRenameAll_Click(object sender, EventArgs e)
        {
            SaveGridEdits();

            int selectedCount = 0;
            // Counts included items after the grid's ticks were copied back.
            foreach (var item in _items) { if (item.Included) selectedCount++; }

            if (selectedCount == 0)
            {
                MessageBox.Show(this, UiLanguage.T("No components selected to rename."), UiLanguage.T("Rename Project"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            string confirm = UiLanguage.F("Rename {0} component(s) and their drawings?\r\n" +
                "Each is saved under its new name and the assembly is pointed at it. The old files stay on disk.", selectedCount);
            if (MessageBox.Show(this, confirm, UiLanguage.T("Confirm Project Rename"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            {
                return;
            }

            Cursor oldCursor = Cursor;
            Cursor = Cursors.WaitCursor;
            try
            {
                var resultRen = _operations.ExecuteRename(_assembly, _items, checkIncludeDrawings.Checked, null, checkMoveStandard.Checked);
                // The grid is rebuilt before the failure check, so the status column reflects the
                // run even when it failed.
                RefreshGrid();
                if (resultRen.Failed)
                {
                    MessageBox.Show(this, resultRen.Message, UiLanguage.T("Rename Project"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                string renameSummary = UiLanguage.F("Project rename completed! {0} file(s) renamed.", resultRen.Value);
                bool renameHasDetail = !String.IsNullOrEmpty(resultRen.Message);
                // Any detail message is appended to the summary and turns the icon into a warning.
                MessageBox.Show(this, renameHasDetail ? renameSummary + "\r\n\r\n" + resultRen.Message : renameSummary,
                    UiLanguage.T("Rename Project"), MessageBoxButtons.OK, renameHasDetail ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
            }
            finally
            {
                Cursor = oldCursor;
            }
        }

        private void buttonDataCopy_Click(object sender, EventArgs e)
        {
            SaveGridEdits();

            string destFolder = (textDestination.Text ?? String.Empty).Trim();
            // Only the trimmed text is checked for emptiness; the folder itself is passed on as
            // typed.
            if (String.IsNullOrEmpty(destFolder))
            {
                MessageBox.Show(this, UiLanguage.T("Please specify a destination folder for the copy."), UiLanguage.T("Copy Project"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            int selectedCount = 0;
            foreach (var item in _items) { if (item.Included) selectedCount++; }
            if (selectedCount == 0)
            {
                MessageBox.Show(this, UiLanguage.T("No components selected to copy."), UiLanguage.T("Copy Project"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            string confirm = UiLanguage.F("Copy {0} component(s) to:\r\n{1}\r\n\r\nOriginal files will remain untouched.", selectedCount, destFolder);
            if (MessageBox.Show(this, confirm, UiLanguage.T("Confirm Project Copy"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }

            Cursor oldCursor = Cursor;
            Cursor = Cursors.WaitCursor;
            try
            {
                // The choice is stored only when it differs, before the copy runs.
                if (_settings.CopyImportedComponents != checkCopyImported.Checked)
                {
                    _settings.CopyImportedComponents = checkCopyImported.Checked;
                    _settings.Save();
                }
                // Passes the lock-digit count from the box, as RecalculateNames does.
                var resultCopy = _operations.ExecuteDataCopy(_assembly, _items, destFolder, checkIncludeDrawings.Checked, (int)numericLockDigits.Value, null, checkCopyImported.Checked);
                RefreshGrid();
                if (resultCopy.Failed)
                {
                    MessageBox.Show(this, resultCopy.Message, UiLanguage.T("Copy Project"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                string copySummary = UiLanguage.F("Data copy completed! {0} file(s) copied into {1}.", resultCopy.Value, destFolder);
                bool copyHasDetail = !String.IsNullOrEmpty(resultCopy.Message);
                MessageBox.Show(this, copyHasDetail ? copySummary + "\r\n\r\n" + resultCopy.Message : copySummary,
                    UiLanguage.T("Copy Project"), MessageBoxButtons.OK, copyHasDetail ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
            }
            finally
            {
                Cursor = oldCursor;
            }
        }

        // The designer's part of the class: every control the event handlers above
        // touch, laid out the way the form is drawn.
        protected override void Dispose(bool disposing)
        {
            // The components container is disposed only on explicit disposal and only when it
            // exists; base.Dispose handles the form and its controls.
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out four stacked rows: settings, bulk tools, the grid taking the remaining height,
        /// and the destination with the action buttons. The company, project and list texts set
        /// here are defaults that the two-argument constructor replaces.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayout = new System.Windows.Forms.TableLayoutPanel();
            groupConfig = new System.Windows.Forms.GroupBox();
            tableConfig = new System.Windows.Forms.TableLayoutPanel();
            labelProfile = new System.Windows.Forms.Label();
            comboProfile = new ThemedComboBox();
            buttonEditProfiles = new ThemedButton();
            labelCompany = new System.Windows.Forms.Label();
            textCompany = new ThemedTextBox();
            labelProject = new System.Windows.Forms.Label();
            textProject = new ThemedTextBox();
            checkIncludeDrawings = new System.Windows.Forms.CheckBox();
            checkAllowStandard = new System.Windows.Forms.CheckBox();
            checkMoveStandard = new System.Windows.Forms.CheckBox();
            labelMirrorFind = new System.Windows.Forms.Label();
            textMirrorFind = new ThemedTextBox();
            checkCopyImported = new System.Windows.Forms.CheckBox();
            labelLock = new System.Windows.Forms.Label();
            numericLockDigits = new System.Windows.Forms.NumericUpDown();
            buttonRecalculate = new ThemedButton();
            groupTools = new System.Windows.Forms.GroupBox();
            tableTools = new System.Windows.Forms.TableLayoutPanel();
            labelFind = new System.Windows.Forms.Label();
            textFind = new ThemedTextBox();
            labelReplace = new System.Windows.Forms.Label();
            textReplace = new ThemedTextBox();
            buttonApplyReplace = new ThemedButton();
            labelProp = new System.Windows.Forms.Label();
            comboProperty = new ThemedComboBox();
            comboCondition = new ThemedComboBox();
            textRuleValue = new ThemedTextBox();
            comboAction = new ThemedComboBox();
            textActionValue = new ThemedTextBox();
            buttonApplyRule = new ThemedButton();
            gridPreview = new System.Windows.Forms.DataGridView();
            colInclude = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            colHierarchy = new System.Windows.Forms.DataGridViewTextBoxColumn();
            colCurrent = new System.Windows.Forms.DataGridViewTextBoxColumn();
            colType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            colProposed = new System.Windows.Forms.DataGridViewTextBoxColumn();
            colDrawing = new System.Windows.Forms.DataGridViewTextBoxColumn();
            colStatus = new System.Windows.Forms.DataGridViewTextBoxColumn();
            tableBottom = new System.Windows.Forms.TableLayoutPanel();
            labelDest = new System.Windows.Forms.Label();
            textDestination = new ThemedTextBox();
            buttonBrowseDest = new ThemedButton();
            panelActions = new System.Windows.Forms.FlowLayoutPanel();
            buttonRenameAll = new ThemedButton();
            buttonDataCopy = new ThemedButton();
            buttonClose = new ThemedButton();

            tableLayout.SuspendLayout();
            groupConfig.SuspendLayout();
            tableConfig.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(numericLockDigits)).BeginInit();
            groupTools.SuspendLayout();
            tableTools.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(gridPreview)).BeginInit();
            tableBottom.SuspendLayout();
            panelActions.SuspendLayout();
            SuspendLayout();

            // tableLayout
            tableLayout.ColumnCount = 1;
            tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableLayout.Controls.Add(groupConfig, 0, 0);
            tableLayout.Controls.Add(groupTools, 0, 1);
            tableLayout.Controls.Add(gridPreview, 0, 2);
            tableLayout.Controls.Add(tableBottom, 0, 3);
            tableLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            tableLayout.Location = new System.Drawing.Point(8, 8);
            tableLayout.Margin = new System.Windows.Forms.Padding(0);
            tableLayout.Name = "tableLayout";
            tableLayout.RowCount = 4;
            tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayout.Size = new System.Drawing.Size(864, 564);
            tableLayout.TabIndex = 0;

            // groupConfig
            groupConfig.AutoSize = true;
            groupConfig.Controls.Add(tableConfig);
            groupConfig.Dock = System.Windows.Forms.DockStyle.Top;
            groupConfig.Location = new System.Drawing.Point(0, 0);
            groupConfig.Margin = new System.Windows.Forms.Padding(0, 0, 0, 6);
            groupConfig.Name = "groupConfig";
            groupConfig.Padding = new System.Windows.Forms.Padding(6, 4, 6, 6);
            groupConfig.Size = new System.Drawing.Size(864, 91);
            groupConfig.TabIndex = 0;
            groupConfig.TabStop = false;
            groupConfig.Text = "Naming Profile and Settings";

            // tableConfig
            tableConfig.AutoSize = true;
            tableConfig.ColumnCount = 7;
            tableConfig.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tableConfig.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 35F));
            tableConfig.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tableConfig.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tableConfig.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            tableConfig.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tableConfig.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            tableConfig.Controls.Add(labelProfile, 0, 0);
            tableConfig.Controls.Add(comboProfile, 1, 0);
            tableConfig.Controls.Add(buttonEditProfiles, 2, 0);
            tableConfig.Controls.Add(labelCompany, 3, 0);
            tableConfig.Controls.Add(textCompany, 4, 0);
            tableConfig.Controls.Add(labelProject, 5, 0);
            tableConfig.Controls.Add(textProject, 6, 0);
            tableConfig.Controls.Add(checkIncludeDrawings, 0, 1);
            tableConfig.Controls.Add(checkAllowStandard, 1, 1);
            tableConfig.Controls.Add(checkMoveStandard, 0, 2);
            tableConfig.SetColumnSpan(checkMoveStandard, 3);
            tableConfig.Controls.Add(labelMirrorFind, 3, 2);
            tableConfig.Controls.Add(textMirrorFind, 4, 2);
            tableConfig.Controls.Add(labelLock, 3, 1);
            tableConfig.Controls.Add(numericLockDigits, 4, 1);
            tableConfig.Controls.Add(buttonRecalculate, 6, 1);
            tableConfig.Dock = System.Windows.Forms.DockStyle.Top;
            tableConfig.Location = new System.Drawing.Point(6, 20);
            tableConfig.Margin = new System.Windows.Forms.Padding(0);
            tableConfig.Name = "tableConfig";
            tableConfig.RowCount = 3;
            tableConfig.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableConfig.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableConfig.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableConfig.Size = new System.Drawing.Size(852, 65);
            tableConfig.TabIndex = 0;

            // labelProfile
            labelProfile.Anchor = System.Windows.Forms.AnchorStyles.Left;
            labelProfile.AutoSize = true;
            labelProfile.Location = new System.Drawing.Point(0, 8);
            labelProfile.Margin = new System.Windows.Forms.Padding(0, 0, 6, 0);
            labelProfile.Name = "labelProfile";
            labelProfile.Size = new System.Drawing.Size(89, 15);
            labelProfile.TabIndex = 0;
            labelProfile.Text = "Naming Profile:";

            // comboProfile
            comboProfile.Dock = System.Windows.Forms.DockStyle.Fill;
            comboProfile.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboProfile.FormattingEnabled = true;
            comboProfile.Location = new System.Drawing.Point(95, 4);
            comboProfile.Margin = new System.Windows.Forms.Padding(0, 4, 6, 4);
            comboProfile.Name = "comboProfile";
            comboProfile.Size = new System.Drawing.Size(183, 23);
            comboProfile.TabIndex = 1;
            comboProfile.SelectedIndexChanged += new System.EventHandler(comboProfile_SelectedIndexChanged);

            // buttonEditProfiles
            buttonEditProfiles.Anchor = System.Windows.Forms.AnchorStyles.Left;
            buttonEditProfiles.AutoSize = true;
            buttonEditProfiles.Height = 26;
            buttonEditProfiles.Location = new System.Drawing.Point(284, 2);
            buttonEditProfiles.Margin = new System.Windows.Forms.Padding(0, 2, 8, 2);
            buttonEditProfiles.Name = "buttonEditProfiles";
            buttonEditProfiles.Size = new System.Drawing.Size(100, 26);
            buttonEditProfiles.TabIndex = 2;
            buttonEditProfiles.Text = "Edit Profiles...";
            buttonEditProfiles.UseVisualStyleBackColor = true;
            buttonEditProfiles.Click += new System.EventHandler(buttonEditProfiles_Click);

            // labelCompany
            labelCompany.Anchor = System.Windows.Forms.AnchorStyles.Left;
            labelCompany.AutoSize = true;
            labelCompany.Location = new System.Drawing.Point(392, 8);
            labelCompany.Margin = new System.Windows.Forms.Padding(0, 0, 6, 0);
            labelCompany.Name = "labelCompany";
            labelCompany.Size = new System.Drawing.Size(61, 15);
            labelCompany.TabIndex = 3;
            labelCompany.Text = "Company:";

            // textCompany
            textCompany.Dock = System.Windows.Forms.DockStyle.Fill;
            textCompany.Location = new System.Drawing.Point(459, 4);
            textCompany.Margin = new System.Windows.Forms.Padding(0, 4, 8, 4);
            textCompany.Name = "textCompany";
            textCompany.Size = new System.Drawing.Size(127, 23);
            textCompany.TabIndex = 4;
            textCompany.Text = "BrareTro";

            // labelProject
            labelProject.Anchor = System.Windows.Forms.AnchorStyles.Left;
            labelProject.AutoSize = true;
            labelProject.Location = new System.Drawing.Point(594, 8);
            labelProject.Margin = new System.Windows.Forms.Padding(0, 0, 6, 0);
            labelProject.Name = "labelProject";
            labelProject.Size = new System.Drawing.Size(77, 15);
            labelProject.TabIndex = 5;
            labelProject.Text = "Project Code:";

            // textProject
            textProject.Dock = System.Windows.Forms.DockStyle.Fill;
            textProject.Location = new System.Drawing.Point(677, 4);
            textProject.Margin = new System.Windows.Forms.Padding(0, 4, 0, 4);
            textProject.Name = "textProject";
            textProject.Size = new System.Drawing.Size(175, 23);
            textProject.TabIndex = 6;
            textProject.Text = "351";

            // checkIncludeDrawings
            checkIncludeDrawings.Anchor = System.Windows.Forms.AnchorStyles.Left;
            checkIncludeDrawings.AutoSize = true;
            checkIncludeDrawings.Checked = true;
            checkIncludeDrawings.CheckState = System.Windows.Forms.CheckState.Checked;
            checkIncludeDrawings.Location = new System.Drawing.Point(0, 39);
            checkIncludeDrawings.Margin = new System.Windows.Forms.Padding(0, 4, 6, 4);
            checkIncludeDrawings.Name = "checkIncludeDrawings";
            checkIncludeDrawings.Size = new System.Drawing.Size(188, 19);
            checkIncludeDrawings.TabIndex = 7;
            checkIncludeDrawings.Text = "Include drawings (.idw / .dwg)";
            checkIncludeDrawings.UseVisualStyleBackColor = true;

            // checkAllowStandard
            checkAllowStandard.Anchor = System.Windows.Forms.AnchorStyles.Left;
            checkAllowStandard.AutoSize = true;
            checkAllowStandard.Location = new System.Drawing.Point(95, 39);
            checkAllowStandard.Margin = new System.Windows.Forms.Padding(0, 4, 6, 4);
            checkAllowStandard.Name = "checkAllowStandard";
            checkAllowStandard.Size = new System.Drawing.Size(155, 19);
            checkAllowStandard.TabIndex = 8;
            checkAllowStandard.Text = "Rename standard parts";
            checkAllowStandard.UseVisualStyleBackColor = true;
            checkAllowStandard.CheckedChanged += new System.EventHandler(checkAllowStandard_CheckedChanged);

            // checkMoveStandard
            checkMoveStandard.Anchor = System.Windows.Forms.AnchorStyles.Left;
            checkMoveStandard.AutoSize = true;
            checkMoveStandard.Margin = new System.Windows.Forms.Padding(0, 4, 6, 4);
            checkMoveStandard.Name = "checkMoveStandard";
            checkMoveStandard.TabIndex = 9;
            checkMoveStandard.Text = "Move standard and purchased parts into the STANDART folder";
            checkMoveStandard.UseVisualStyleBackColor = true;

            // labelMirrorFind
            labelMirrorFind.Anchor = System.Windows.Forms.AnchorStyles.Left;
            labelMirrorFind.AutoSize = true;
            labelMirrorFind.Margin = new System.Windows.Forms.Padding(0, 0, 6, 0);
            labelMirrorFind.Name = "labelMirrorFind";
            labelMirrorFind.TabIndex = 10;
            labelMirrorFind.Text = "Mirrored parts end with:";

            // textMirrorFind
            textMirrorFind.Dock = System.Windows.Forms.DockStyle.Fill;
            textMirrorFind.Margin = new System.Windows.Forms.Padding(0, 3, 6, 3);
            textMirrorFind.MinimumSize = new System.Drawing.Size(64, 0);
            textMirrorFind.Name = "textMirrorFind";
            textMirrorFind.TabIndex = 11;
            textMirrorFind.Leave += new System.EventHandler(textMirrorFind_Leave);
            textMirrorFind.KeyDown += new System.Windows.Forms.KeyEventHandler(textMirrorFind_KeyDown);

            // checkCopyImported
            checkCopyImported.Anchor = System.Windows.Forms.AnchorStyles.Left;
            checkCopyImported.AutoSize = true;
            checkCopyImported.Margin = new System.Windows.Forms.Padding(0, 2, 6, 2);
            checkCopyImported.Name = "checkCopyImported";
            checkCopyImported.TabIndex = 3;
            checkCopyImported.Text = "Copy the files imported components are read from (STEP, IGES ...)";
            checkCopyImported.UseVisualStyleBackColor = true;

            // labelLock
            labelLock.Anchor = System.Windows.Forms.AnchorStyles.Left;
            labelLock.AutoSize = true;
            labelLock.Location = new System.Drawing.Point(392, 41);
            labelLock.Margin = new System.Windows.Forms.Padding(0, 0, 6, 0);
            labelLock.Name = "labelLock";
            labelLock.Size = new System.Drawing.Size(61, 15);
            labelLock.TabIndex = 9;
            labelLock.Text = "Lock Digits:";

            // numericLockDigits
            numericLockDigits.Dock = System.Windows.Forms.DockStyle.Fill;
            numericLockDigits.Location = new System.Drawing.Point(459, 37);
            numericLockDigits.Margin = new System.Windows.Forms.Padding(0, 4, 8, 4);
            numericLockDigits.Maximum = new decimal(new int[] { 10, 0, 0, 0 });
            numericLockDigits.Name = "numericLockDigits";
            numericLockDigits.Size = new System.Drawing.Size(127, 23);
            numericLockDigits.TabIndex = 10;

            // buttonRecalculate
            buttonRecalculate.Anchor = System.Windows.Forms.AnchorStyles.Right;
            buttonRecalculate.AutoSize = true;
            buttonRecalculate.Height = 26;
            buttonRecalculate.Location = new System.Drawing.Point(742, 35);
            buttonRecalculate.Margin = new System.Windows.Forms.Padding(0);
            buttonRecalculate.Name = "buttonRecalculate";
            buttonRecalculate.Size = new System.Drawing.Size(110, 26);
            buttonRecalculate.TabIndex = 11;
            buttonRecalculate.Text = "Recalculate";
            buttonRecalculate.UseVisualStyleBackColor = true;
            buttonRecalculate.Click += new System.EventHandler(buttonRecalculate_Click);

            // groupTools
            groupTools.AutoSize = true;
            groupTools.Controls.Add(tableTools);
            groupTools.Dock = System.Windows.Forms.DockStyle.Top;
            groupTools.Location = new System.Drawing.Point(0, 97);
            groupTools.Margin = new System.Windows.Forms.Padding(0, 0, 0, 6);
            groupTools.Name = "groupTools";
            groupTools.Padding = new System.Windows.Forms.Padding(6, 4, 6, 6);
            groupTools.Size = new System.Drawing.Size(864, 89);
            groupTools.TabIndex = 1;
            groupTools.TabStop = false;
            groupTools.Text = "Bulk Adjustments: Find and Replace / Property Rules";

            // tableTools
            tableTools.AutoSize = true;
            tableTools.ColumnCount = 7;
            tableTools.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tableTools.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            tableTools.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tableTools.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            tableTools.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            tableTools.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            tableTools.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tableTools.Controls.Add(labelFind, 0, 0);
            tableTools.Controls.Add(textFind, 1, 0);
            tableTools.Controls.Add(labelReplace, 2, 0);
            tableTools.Controls.Add(textReplace, 3, 0);
            tableTools.Controls.Add(buttonApplyReplace, 6, 0);
            tableTools.Controls.Add(labelProp, 0, 1);
            tableTools.Controls.Add(comboProperty, 1, 1);
            tableTools.Controls.Add(comboCondition, 2, 1);
            tableTools.Controls.Add(textRuleValue, 3, 1);
            tableTools.Controls.Add(comboAction, 4, 1);
            tableTools.Controls.Add(textActionValue, 5, 1);
            tableTools.Controls.Add(buttonApplyRule, 6, 1);
            tableTools.Dock = System.Windows.Forms.DockStyle.Top;
            tableTools.Location = new System.Drawing.Point(6, 20);
            tableTools.Margin = new System.Windows.Forms.Padding(0);
            tableTools.Name = "tableTools";
            tableTools.RowCount = 2;
            tableTools.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableTools.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableTools.Size = new System.Drawing.Size(852, 63);
            tableTools.TabIndex = 0;

            // labelFind
            labelFind.Anchor = System.Windows.Forms.AnchorStyles.Left;
            labelFind.AutoSize = true;
            labelFind.Location = new System.Drawing.Point(0, 8);
            labelFind.Margin = new System.Windows.Forms.Padding(0, 0, 6, 0);
            labelFind.Name = "labelFind";
            labelFind.Size = new System.Drawing.Size(33, 15);
            labelFind.TabIndex = 0;
            labelFind.Text = "Find:";

            // textFind
            textFind.Dock = System.Windows.Forms.DockStyle.Fill;
            textFind.Location = new System.Drawing.Point(82, 4);
            textFind.Margin = new System.Windows.Forms.Padding(0, 4, 6, 4);
            textFind.Name = "textFind";
            textFind.Size = new System.Drawing.Size(155, 23);
            textFind.TabIndex = 1;

            // labelReplace
            labelReplace.Anchor = System.Windows.Forms.AnchorStyles.Left;
            labelReplace.AutoSize = true;
            labelReplace.Location = new System.Drawing.Point(243, 8);
            labelReplace.Margin = new System.Windows.Forms.Padding(0, 0, 6, 0);
            labelReplace.Name = "labelReplace";
            labelReplace.Size = new System.Drawing.Size(51, 15);
            labelReplace.TabIndex = 2;
            labelReplace.Text = "Replace:";

            // textReplace
            textReplace.Dock = System.Windows.Forms.DockStyle.Fill;
            textReplace.Location = new System.Drawing.Point(313, 4);
            textReplace.Margin = new System.Windows.Forms.Padding(0, 4, 6, 4);
            textReplace.Name = "textReplace";
            textReplace.Size = new System.Drawing.Size(155, 23);
            textReplace.TabIndex = 3;

            // buttonApplyReplace
            buttonApplyReplace.Anchor = System.Windows.Forms.AnchorStyles.Right;
            buttonApplyReplace.AutoSize = true;
            buttonApplyReplace.Height = 26;
            buttonApplyReplace.Location = new System.Drawing.Point(756, 2);
            buttonApplyReplace.Margin = new System.Windows.Forms.Padding(0, 2, 0, 2);
            buttonApplyReplace.Name = "buttonApplyReplace";
            buttonApplyReplace.Size = new System.Drawing.Size(96, 26);
            buttonApplyReplace.TabIndex = 4;
            buttonApplyReplace.Text = "Find and Replace";
            buttonApplyReplace.UseVisualStyleBackColor = true;
            buttonApplyReplace.Click += new System.EventHandler(buttonApplyReplace_Click);

            // labelProp
            labelProp.Anchor = System.Windows.Forms.AnchorStyles.Left;
            labelProp.AutoSize = true;
            labelProp.Location = new System.Drawing.Point(0, 39);
            labelProp.Margin = new System.Windows.Forms.Padding(0, 0, 6, 0);
            labelProp.Name = "labelProp";
            labelProp.Size = new System.Drawing.Size(76, 15);
            labelProp.TabIndex = 5;
            labelProp.Text = "If Property:";

            // comboProperty
            comboProperty.Dock = System.Windows.Forms.DockStyle.Fill;
            comboProperty.FormattingEnabled = true;
            comboProperty.Items.AddRange(new object[] { "Part Number", "Description", "Material", "Category", "Vendor", "Title" });
            comboProperty.Location = new System.Drawing.Point(82, 35);
            comboProperty.Margin = new System.Windows.Forms.Padding(0, 4, 6, 4);
            comboProperty.Name = "comboProperty";
            comboProperty.Size = new System.Drawing.Size(155, 23);
            comboProperty.TabIndex = 6;
            comboProperty.Text = "Description";

            // comboCondition
            comboCondition.Dock = System.Windows.Forms.DockStyle.Fill;
            comboCondition.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboCondition.FormattingEnabled = true;
            comboCondition.Items.AddRange(new object[] { "Contains", "Equals", "StartsWith", "IsEmpty" });
            comboCondition.Location = new System.Drawing.Point(243, 35);
            comboCondition.Margin = new System.Windows.Forms.Padding(0, 4, 6, 4);
            comboCondition.Name = "comboCondition";
            comboCondition.Size = new System.Drawing.Size(64, 23);
            comboCondition.TabIndex = 7;

            // textRuleValue
            textRuleValue.Dock = System.Windows.Forms.DockStyle.Fill;
            textRuleValue.Location = new System.Drawing.Point(313, 35);
            textRuleValue.Margin = new System.Windows.Forms.Padding(0, 4, 6, 4);
            textRuleValue.Name = "textRuleValue";
            textRuleValue.Size = new System.Drawing.Size(155, 23);
            textRuleValue.TabIndex = 8;

            // comboAction
            comboAction.Dock = System.Windows.Forms.DockStyle.Fill;
            comboAction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboAction.FormattingEnabled = true;
            comboAction.Items.AddRange(new object[] { "Append Suffix", "Prepend Prefix", "Replace Name" });
            comboAction.Location = new System.Drawing.Point(474, 35);
            comboAction.Margin = new System.Windows.Forms.Padding(0, 4, 6, 4);
            comboAction.Name = "comboAction";
            comboAction.Size = new System.Drawing.Size(155, 23);
            comboAction.TabIndex = 9;

            // textActionValue
            textActionValue.Dock = System.Windows.Forms.DockStyle.Fill;
            textActionValue.Location = new System.Drawing.Point(635, 35);
            textActionValue.Margin = new System.Windows.Forms.Padding(0, 4, 6, 4);
            textActionValue.Name = "textActionValue";
            textActionValue.Size = new System.Drawing.Size(115, 23);
            textActionValue.TabIndex = 10;

            // buttonApplyRule
            buttonApplyRule.Anchor = System.Windows.Forms.AnchorStyles.Right;
            buttonApplyRule.AutoSize = true;
            buttonApplyRule.Height = 26;
            buttonApplyRule.Location = new System.Drawing.Point(756, 33);
            buttonApplyRule.Margin = new System.Windows.Forms.Padding(0, 2, 0, 2);
            buttonApplyRule.Name = "buttonApplyRule";
            buttonApplyRule.Size = new System.Drawing.Size(96, 26);
            buttonApplyRule.TabIndex = 11;
            buttonApplyRule.Text = "Apply Rule";
            buttonApplyRule.UseVisualStyleBackColor = true;
            buttonApplyRule.Click += new System.EventHandler(buttonApplyRule_Click);

            // gridPreview
            gridPreview.AllowUserToAddRows = false;
            gridPreview.AllowUserToDeleteRows = false;
            gridPreview.AllowUserToResizeRows = false;
            gridPreview.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            gridPreview.BackgroundColor = System.Drawing.SystemColors.Window;
            gridPreview.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            gridPreview.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            gridPreview.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { colInclude, colHierarchy, colCurrent, colType, colProposed, colDrawing, colStatus });
            gridPreview.Dock = System.Windows.Forms.DockStyle.Fill;
            gridPreview.Location = new System.Drawing.Point(0, 192);
            gridPreview.Margin = new System.Windows.Forms.Padding(0, 0, 0, 6);
            gridPreview.Name = "gridPreview";
            gridPreview.RowHeadersVisible = false;
            gridPreview.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            gridPreview.Size = new System.Drawing.Size(864, 306);
            gridPreview.TabIndex = 2;

            colInclude.FillWeight = 25F;
            colInclude.HeaderText = "Include";
            colInclude.Name = "colInclude";
            colHierarchy.FillWeight = 40F;
            colHierarchy.HeaderText = "Hierarchy";
            colHierarchy.Name = "colHierarchy";
            colHierarchy.ReadOnly = true;
            colCurrent.FillWeight = 110F;
            colCurrent.HeaderText = "Current Name";
            colCurrent.Name = "colCurrent";
            colCurrent.ReadOnly = true;
            colType.FillWeight = 50F;
            colType.HeaderText = "Type";
            colType.Name = "colType";
            colType.ReadOnly = true;
            colProposed.FillWeight = 140F;
            colProposed.HeaderText = "Proposed New Name";
            colProposed.Name = "colProposed";
            colDrawing.FillWeight = 45F;
            colDrawing.HeaderText = "Drawing";
            colDrawing.Name = "colDrawing";
            colDrawing.ReadOnly = true;
            colStatus.FillWeight = 60F;
            colStatus.HeaderText = "Status";
            colStatus.Name = "colStatus";
            colStatus.ReadOnly = true;

            // tableBottom
            tableBottom.AutoSize = true;
            tableBottom.ColumnCount = 3;
            tableBottom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tableBottom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableBottom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tableBottom.Controls.Add(labelDest, 0, 0);
            tableBottom.Controls.Add(textDestination, 1, 0);
            tableBottom.Controls.Add(buttonBrowseDest, 2, 0);
            tableBottom.Controls.Add(checkCopyImported, 1, 1);
            tableBottom.Controls.Add(panelActions, 0, 2);
            tableBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            tableBottom.Location = new System.Drawing.Point(0, 504);
            tableBottom.Margin = new System.Windows.Forms.Padding(0);
            tableBottom.Name = "tableBottom";
            tableBottom.RowCount = 3;
            tableBottom.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableBottom.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableBottom.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableBottom.Size = new System.Drawing.Size(864, 60);
            tableBottom.TabIndex = 3;

            // labelDest
            labelDest.Anchor = System.Windows.Forms.AnchorStyles.Left;
            labelDest.AutoSize = true;
            labelDest.Location = new System.Drawing.Point(0, 7);
            labelDest.Margin = new System.Windows.Forms.Padding(0, 0, 6, 0);
            labelDest.Name = "labelDest";
            labelDest.Size = new System.Drawing.Size(155, 15);
            labelDest.TabIndex = 0;
            labelDest.Text = "Destination folder:";

            // textDestination
            textDestination.Dock = System.Windows.Forms.DockStyle.Fill;
            textDestination.Location = new System.Drawing.Point(161, 3);
            textDestination.Margin = new System.Windows.Forms.Padding(0, 3, 6, 3);
            textDestination.Name = "textDestination";
            textDestination.Size = new System.Drawing.Size(619, 23);
            textDestination.TabIndex = 1;

            // buttonBrowseDest
            buttonBrowseDest.Anchor = System.Windows.Forms.AnchorStyles.Right;
            buttonBrowseDest.AutoSize = true;
            buttonBrowseDest.Height = 26;
            buttonBrowseDest.Location = new System.Drawing.Point(786, 2);
            buttonBrowseDest.Margin = new System.Windows.Forms.Padding(0);
            buttonBrowseDest.Name = "buttonBrowseDest";
            buttonBrowseDest.Size = new System.Drawing.Size(78, 26);
            buttonBrowseDest.TabIndex = 2;
            buttonBrowseDest.Text = "Browse...";
            buttonBrowseDest.UseVisualStyleBackColor = true;
            buttonBrowseDest.Click += new System.EventHandler(buttonBrowseDest_Click);

            // panelActions
            panelActions.AutoSize = true;
            tableBottom.SetColumnSpan(panelActions, 3);
            panelActions.Controls.Add(buttonRenameAll);
            panelActions.Controls.Add(buttonDataCopy);
            panelActions.Controls.Add(buttonClose);
            panelActions.Dock = System.Windows.Forms.DockStyle.Right;
            panelActions.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            panelActions.Location = new System.Drawing.Point(344, 28);
            panelActions.Margin = new System.Windows.Forms.Padding(0);
            panelActions.Name = "panelActions";
            panelActions.Size = new System.Drawing.Size(520, 32);
            panelActions.TabIndex = 3;

            // buttonRenameAll
            buttonRenameAll.AutoSize = true;
            buttonRenameAll.Height = 32;
            buttonRenameAll.Location = new System.Drawing.Point(365, 0);
            buttonRenameAll.Margin = new System.Windows.Forms.Padding(4, 0, 0, 0);
            buttonRenameAll.Name = "buttonRenameAll";
            buttonRenameAll.Size = new System.Drawing.Size(155, 32);
            buttonRenameAll.TabIndex = 0;
            buttonRenameAll.Text = "Rename Project";
            buttonRenameAll.UseVisualStyleBackColor = true;
            buttonRenameAll.Click += new System.EventHandler(buttonRenameAll_Click);

            // buttonDataCopy
            buttonDataCopy.AutoSize = true;
            buttonDataCopy.Height = 32;
            buttonDataCopy.Location = new System.Drawing.Point(176, 0);
            buttonDataCopy.Margin = new System.Windows.Forms.Padding(4, 0, 0, 0);
            buttonDataCopy.Name = "buttonDataCopy";
            buttonDataCopy.Size = new System.Drawing.Size(185, 32);
            buttonDataCopy.TabIndex = 1;
            buttonDataCopy.Text = "Copy Project";
            buttonDataCopy.UseVisualStyleBackColor = true;
            buttonDataCopy.Click += new System.EventHandler(buttonDataCopy_Click);

            // buttonClose
            buttonClose.AutoSize = true;
            buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            buttonClose.Height = 32;
            buttonClose.Location = new System.Drawing.Point(82, 0);
            buttonClose.Margin = new System.Windows.Forms.Padding(0);
            buttonClose.Name = "buttonClose";
            buttonClose.Size = new System.Drawing.Size(90, 32);
            buttonClose.TabIndex = 2;
            buttonClose.Text = "Close";
            buttonClose.UseVisualStyleBackColor = true;

            // RenameProjectDialog
            AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            BackColor = System.Drawing.Color.White;
            CancelButton = buttonClose;
            ClientSize = new System.Drawing.Size(1000, 600);
            Controls.Add(tableLayout);
            Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            MinimumSize = new System.Drawing.Size(700, 500);
            Name = "RenameProjectDialog";
            Padding = new System.Windows.Forms.Padding(8);
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Rename Project and Data Copy";

            tableLayout.ResumeLayout(false);
            tableLayout.PerformLayout();
            groupConfig.ResumeLayout(false);
            groupConfig.PerformLayout();
            tableConfig.ResumeLayout(false);
            tableConfig.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(numericLockDigits)).EndInit();
            groupTools.ResumeLayout(false);
            groupTools.PerformLayout();
            tableTools.ResumeLayout(false);
            tableTools.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(gridPreview)).EndInit();
            tableBottom.ResumeLayout(false);
            tableBottom.PerformLayout();
            panelActions.ResumeLayout(false);
            panelActions.PerformLayout();
            ResumeLayout(false);
        }

        /// <summary>
        /// The container the Dispose override releases; while null, that step is skipped.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private TableLayoutPanel tableLayout;
        private GroupBox groupConfig;
        private TableLayoutPanel tableConfig;
        private Label labelProfile;
        private ThemedComboBox comboProfile;
        private ThemedButton buttonEditProfiles;
        private Label labelCompany;
        private ThemedTextBox textCompany;
        private Label labelProject;
        private ThemedTextBox textProject;
        private CheckBox checkIncludeDrawings;
        private CheckBox checkAllowStandard;
        private CheckBox checkMoveStandard;
        private Label labelMirrorFind;
        private ThemedTextBox textMirrorFind;
        private CheckBox checkCopyImported;
        private Label labelLock;
        /// <summary>
        /// Its range is 0 to 10 from the designer's Maximum, and comboProfile_SelectedIndexChanged
        /// clamps profile values into it.
        /// </summary>
        private NumericUpDown numericLockDigits;
        private ThemedButton buttonRecalculate;
        private GroupBox groupTools;
        private TableLayoutPanel tableTools;
        private Label labelFind;
        private ThemedTextBox textFind;
        private Label labelReplace;
        private ThemedTextBox textReplace;
        private ThemedButton buttonApplyReplace;
        private Label labelProp;
        private ThemedComboBox comboProperty;
        private ThemedComboBox comboCondition;
        private ThemedTextBox textRuleValue;
        private ThemedComboBox comboAction;
        private ThemedTextBox textActionValue;
        private ThemedButton buttonApplyRule;
        /// <summary>
        /// Column positions are fixed: 0 is Include and 4 is the proposed name, as SaveGridEdits
        /// expects.
        /// </summary>
        private DataGridView gridPreview;
        private DataGridViewCheckBoxColumn colInclude;
        private DataGridViewTextBoxColumn colHierarchy;
        private DataGridViewTextBoxColumn colCurrent;
        private DataGridViewTextBoxColumn colType;
        private DataGridViewTextBoxColumn colProposed;
        private DataGridViewTextBoxColumn colDrawing;
        private DataGridViewTextBoxColumn colStatus;
        private TableLayoutPanel tableBottom;
        private Label labelDest;
        private ThemedTextBox textDestination;
        private ThemedButton buttonBrowseDest;
        private FlowLayoutPanel panelActions;
        /// <summary>
        /// Disabled, like the copy button, when no assembly was open at Load.
        /// </summary>
        private ThemedButton buttonRenameAll;
        private ThemedButton buttonDataCopy;
        private ThemedButton buttonClose;
    }
}
