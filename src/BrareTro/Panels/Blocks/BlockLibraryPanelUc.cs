/*
 * Shows block library files as a list of references, loads previews of the blocks in the selected
 * file, filters them by name, and passes Check Out and Send actions to BlockLibraryOperations. The
 * settings' BlockLibraryFiles list is the source for the left list, and ReloadReferences rebuilds
 * it on construction, on load and whenever the control gets a parent. Choosing a reference runs
 * OnReferenceSelected, which fills _allBlockItems and the ImageList. FilterBlocks then copies the
 * matching subset into listBlocks and writes the count to the status line. Every operation result
 * ends up in labelStatus, and warnings are also logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using BrareTro.Backend;
using BrareTro.Diagnostics;
using BrareTro.Settings;
using BrareTro.Ui;

namespace BrareTro.Panels.Blocks
{
    /// <summary>
    /// The "Blocks" page. At the top left, the library reference files - the
    /// ShellSettings.BlockLibraryFiles list; on the right, previews of the blocks
    /// in the selected library with a search box; at the bottom, the status line
    /// and the Check Out / Send to library buttons.
    ///
    /// Everything that talks to Inventor lives in BlockLibraryOperations; this
    /// file only turns its string results into labels, images into previews,
    /// and button clicks into operation calls.
    /// </summary>
    public sealed class BlockLibraryPanelUc : UserControl
    {
        // LargeIcon size for the block previews, scaled through UiScale.Scale()
        // in the constructor.
        private const int PreviewSize = 64;

        // The add-in's persisted settings - the reference list below is its
        // BlockLibraryFiles list.
        private readonly ShellSettings _settings;

        // The shared backend the block library operations are created from
        private readonly InventorBackend _backend;

        // The worker behind every Inventor call below
        private readonly BlockLibraryOperations _blocks;

        private System.ComponentModel.IContainer components;
        private Panel panelHeader;
        private Label labelTitle;
        private SplitContainer split;
        private ThemedListBox listReferences;
        private Label labelRefTitle;
        private ThemedListView listBlocks;
        private ImageList imagesBlocks;
        private Label labelBlockTitle;
        private Label labelStatus;
        private TableLayoutPanel tableBottom;
        private TableLayoutPanel panelCheckout;
        private ThemedButton buttonCheckOut;
        private ThemedButton buttonSendToLibrary;
        private TableLayoutPanel tableBlockSearch;
        private Label labelSearchBlocks;
        private ThemedTextBox textSearchBlocks;

        // Full item list for the selected reference; the search box renders
        // only the filtered subset into listBlocks.
        private readonly List<ListViewItem> _allBlockItems = new List<ListViewItem>();

        /// <summary>
        /// Designer-only path: the settings, backend and operations fields stay null, which is why
        /// most methods below return early on null.
        /// </summary>
        public BlockLibraryPanelUc()
        {
            InitializeComponent();
        }

        /// <summary>
        /// this() runs InitializeComponent first, so imagesBlocks exists before its size is changed
        /// below.
        /// </summary>
        public BlockLibraryPanelUc(Inventor.Application application, ShellSettings settings) : this()
        {
            _settings = settings;
            _backend = new InventorBackend(application);
            _blocks = _backend.CreateBlockLibrary();
            // The same scaled width is later passed to ListBlockPreviews, so the rendered previews
            // match the list's icon size.
            var previewPx = UiScale.Scale(PreviewSize);
            imagesBlocks.ImageSize = new System.Drawing.Size(previewPx, previewPx);
            // Exceptions are swallowed so that a failing release of the operations object cannot
            // interrupt the control's own disposal.
            Disposed += delegate
            {
                try { _blocks.Dispose(); }
                catch (Exception) { }
            };
            // SplitContainer rejects a distance that breaks its panel minimums, which can happen
            // on a very narrow control, so a failure just keeps the designer's 208.
            Load += delegate
            {
                try { split.SplitterDistance = split.Width / 2; }
                catch (Exception) { }
            };
            // Registered after the splitter handler, so the bearing library check runs second on
            // Load.
            Load += delegate { EnsureBearingLibrary(); };

            ReloadReferences();
        }

        private void listReferences_SelectedIndexChanged(object sender, EventArgs e)
        {
            OnReferenceSelected();
        }

        private void listBlocks_DoubleClick(object sender, EventArgs e)
        {
            CheckOut();
        }

        private void buttonCheckOut_Click(object sender, EventArgs e)
        {
            CheckOut();
        }

        private void buttonSendToLibrary_Click(object sender, EventArgs e)
        {
            SendToLibrary();
        }

        private void textSearchBlocks_TextChanged(object sender, EventArgs e)
        {
            FilterBlocks();
        }

        // Shows the blocks whose name contains the search text (all of them when
        // the box is empty) and reports the count in the status line.
        private void FilterBlocks()
        {
            // Whitespace-only input trims to empty and therefore shows every block.
            var filter = (textSearchBlocks.Text ?? string.Empty).Trim();
            listBlocks.BeginUpdate();
            try
            {
                // Items come from _allBlockItems and are re-added each time, so clearing the view
                // loses nothing. For example, 12 blocks and the filter "bolt" matching 3 shows "3
                // / 12 block(s) matching "bolt"".
                listBlocks.Items.Clear();
                foreach (var item in _allBlockItems)
                {
                    if (filter.Length == 0 || item.Text.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        listBlocks.Items.Add(item);
                    }
                }
            }
            finally
            {
                listBlocks.EndUpdate();
            }
            if (filter.Length > 0)
            {
                labelStatus.ForeColor = Ui.Theme.Sub;
                labelStatus.Text = UiLanguage.F("{0} / {1} block(s) matching \"{2}\"", listBlocks.Items.Count, _allBlockItems.Count, filter);
                return;
            }
            labelStatus.ForeColor = Ui.Theme.Sub;
            labelStatus.Text = UiLanguage.F("{0} block(s)", _allBlockItems.Count);
        }

        // Opens the send dialog for the active part - the inverse of Check Out -
        // and re-reads the selected reference when anything was sent.
        private void SendToLibrary()
        {
            // Null only on the designer constructor.
            if (_blocks == null)
            {
                return;
            }
            var active = _blocks.ActivePart();
            if (active.Failed)
            {
                Warn(active.Message);
                return;
            }
            using (var form = new BlockSendForm(_blocks, _settings, active.Value))
            {
                form.ShowDialog(this);
                if (!form.AnythingSent)
                {
                    return;
                }
                // The reload ends in FilterBlocks, which overwrites the status line, so the
                // success message has to be written after it.
                OnReferenceSelected();
                labelStatus.ForeColor = Ui.Theme.Ok;
                labelStatus.Text = UiLanguage.T("Library updated. The new blocks are ready to check out.");
            }
        }

        // Seeds the standard bearing library: when the file is referenced (or has
        // never been offered) and missing on disk, it is installed; a newly
        // installed file is added to the front of the reference list once. A
        // user-removed reference is never silently re-added - the offer is
        // remembered in settings. Runs when the control is loaded.
        private void EnsureBearingLibrary()
        {
            if (_settings == null || _backend == null)
            {
                return;
            }
            // Three cases: referenced means install if missing and add nothing; unreferenced but
            // already offered means stop; unreferenced and never offered means install if missing,
            // then add and mark it offered.
            var path = BearingLibraryOperations.DefaultPath;
            var referenced = _settings.BlockLibraryFiles.Exists(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase));
            if (!referenced && _settings.BearingLibraryOffered)
            {
                return;
            }
            if (!File.Exists(path))
            {
                // On failure the offered flag stays unset, so the install is tried again on the
                // next load.
                var result = BearingLibraryOperations.Install(path);
                if (result.Failed)
                {
                    Warn(result.Message);
                    return;
                }
                ErrorLog.Activity("blocks", result.Message);
            }
            // BearingLibraryOffered is set only here, when the reference is actually added, and
            // Save persists it.
            if (File.Exists(path) && !referenced)
            {
                _settings.BlockLibraryFiles.Insert(0, path);
                _settings.BearingLibraryOffered = true;
                _settings.Save();
            }
            ReloadReferences();
        }

        // Called whenever the control is parented: the reference list is re-read
        // so a file added or removed elsewhere shows up without any cross-page
        // event plumbing.
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            // The _settings check keeps the designer-constructed control from touching settings.
            if (Parent != null && _settings != null)
            {
                ReloadReferences();
            }
        }

        // Repopulates the reference list from the settings and keeps the selection
        // (by path) when that reference still exists after the re-read.
        private void ReloadReferences()
        {
            if (_settings == null)
            {
                return;
            }
            // previous is a ReferenceItem from the old list; IndexOf finds its replacement through
            // ReferenceItem.Equals, which compares paths without regard to case.
            var previous = listReferences.SelectedItem;
            listReferences.BeginUpdate();
            listReferences.Items.Clear();
            foreach (var path in _settings.BlockLibraryFiles)
            {
                listReferences.Items.Add(new ReferenceItem(path));
            }
            listReferences.EndUpdate();

            if (previous != null)
            {
                var indexPrevious = listReferences.Items.IndexOf(previous);
                if (indexPrevious >= 0)
                {
                    // Setting SelectedIndex raises SelectedIndexChanged, so a restored selection
                    // also reloads its blocks.
                    listReferences.SelectedIndex = indexPrevious;
                }
            }
            if (listReferences.Items.Count == 0)
            {
                // The block area is empty once the library list goes empty
                ClearBlocks();
                labelStatus.Text = UiLanguage.T("No reference files yet. Add some in the Files sub-page.");
            }
            else if (listReferences.SelectedItem == null)
            {
                labelStatus.Text = UiLanguage.T("Select a reference file, then a block, then Check Out.");
            }
        }

        private void OnReferenceSelected()
        {
            if (_blocks == null)
            {
                return;
            }
            // Cleared before any check, so a missing or unreadable file never leaves the previous
            // library's previews on screen.
            ClearBlocks();
            var reference = listReferences.SelectedItem as ReferenceItem;
            if (reference == null)
            {
                return;
            }
            // Called with the selected path before the existence check, so it runs even when the
            // file turns out to be missing.
            _blocks.ReleaseAllExcept(reference.Path);
            if (!File.Exists(reference.Path))
            {
                labelStatus.ForeColor = Ui.Theme.Bad;
                labelStatus.Text = UiLanguage.F("File not found: {0}", reference.Path);
                return;
            }
            var cursor = Cursor;
            // The previous cursor is saved and restored in the finally, even if listing throws.
            Cursor = Cursors.WaitCursor;
            try
            {
                // The previews are requested at the ImageList's current (scaled) width.
                var list = _blocks.ListBlockPreviews(reference.Path, imagesBlocks.ImageSize.Width);
                if (list.Failed)
                {
                    labelStatus.ForeColor = Ui.Theme.Bad;
                    labelStatus.Text = list.Message;
                    return;
                }
                var missing = 0;
                // Cleared again here because the list could not be refilled if the earlier
                // ClearBlocks were the only reset.
                _allBlockItems.Clear();
                try
                {
                    foreach (var preview in list.Value)
                    {
                        var item = new ListViewItem(preview.Name);
                        if (preview.Preview != null)
                        {
                            // the ListViewItem only keeps an index into the
                            // ImageList; the previews are disposed below
                            imagesBlocks.Images.Add(new System.Drawing.Bitmap(preview.Preview));
                            // Images are only appended, and ClearBlocks empties the ImageList with
                            // the items, so Count - 1 is the index of the image just added.
                            item.ImageIndex = imagesBlocks.Images.Count - 1;
                        }
                        else
                        {
                            missing++;
                        }
                        _allBlockItems.Add(item);
                    }
                }
                finally
                {
                    // Every preview is disposed, even if building the items fails partway, because
                    // the ImageList holds its own Bitmap copies.
                    foreach (var preview in list.Value)
                    {
                        preview.Dispose();
                    }
                }
                // Applies any search text still in the box to the new library and writes the block
                // count to the status line.
                FilterBlocks();
            }
            finally
            {
                Cursor = cursor;
            }
        }

        /// <summary>
        /// The ImageList is emptied together with the items so that image indices start again at 0
        /// for the next library.
        /// </summary>
        private void ClearBlocks()
        {
            _allBlockItems.Clear();
            listBlocks.Items.Clear();
            imagesBlocks.Images.Clear();
        }

        // The display name of the block row currently selected (null when none)
        private string SelectedBlockName()
        {
            // MultiSelect is off, so there is at most one selected row.
            if (listBlocks.SelectedItems.Count > 0)
            {
                return listBlocks.SelectedItems[0].Text;
            }
            return null;
        }

        /// <summary>
        /// Reached from both the button and a double-click on a block. The checks run in this
        /// order: reference, block, active part, and only then the operation.
        /// </summary>
        private void CheckOut()
        {
            if (_blocks == null)
            {
                return;
            }
            var reference = listReferences.SelectedItem as ReferenceItem;
            var blockName = SelectedBlockName();
            if (reference == null)
            {
                Warn(UiLanguage.T("Select a reference file."));
                return;
            }
            if (string.IsNullOrEmpty(blockName))
            {
                Warn(UiLanguage.T("Select a block."));
                return;
            }
            var active = _blocks.ActivePart();
            if (active.Failed)
            {
                Warn(active.Message);
                return;
            }
            var result = _blocks.CheckOut(reference.Path, blockName, active.Value);
            if (result.Failed)
            {
                Warn(result.Message);
                return;
            }
            labelStatus.ForeColor = Ui.Theme.Ok;
            labelStatus.Text = result.Message;
        }

        /// <summary>
        /// Failures are logged under "warn" as well as shown, so they remain after the status line
        /// changes.
        /// </summary>
        private void Warn(string message)
        {
            ErrorLog.Activity("warn", message);
            labelStatus.ForeColor = Ui.Theme.Bad;
            labelStatus.Text = message;
        }

        /// <summary>
        /// components owns imagesBlocks, which was created with it, so the ImageList is disposed
        /// here; _blocks is released by the Disposed handler in the constructor.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// imagesBlocks gets the unscaled PreviewSize here, and the full constructor replaces it.
        /// split is added before tableBottom and panelHeader so that its Fill docking takes
        /// whatever space the header and bottom table leave.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panelHeader = new System.Windows.Forms.Panel();
            this.labelTitle = new System.Windows.Forms.Label();
            this.split = new System.Windows.Forms.SplitContainer();
            this.listReferences = new BrareTro.Ui.ThemedListBox();
            this.labelRefTitle = new System.Windows.Forms.Label();
            this.listBlocks = new BrareTro.Ui.ThemedListView();
            this.tableBlockSearch = new System.Windows.Forms.TableLayoutPanel();
            this.labelSearchBlocks = new System.Windows.Forms.Label();
            this.textSearchBlocks = new BrareTro.Ui.ThemedTextBox();
            this.imagesBlocks = new System.Windows.Forms.ImageList(this.components);
            this.labelBlockTitle = new System.Windows.Forms.Label();
            this.labelStatus = new System.Windows.Forms.Label();
            this.tableBottom = new System.Windows.Forms.TableLayoutPanel();
            this.panelCheckout = new System.Windows.Forms.TableLayoutPanel();
            this.buttonCheckOut = new BrareTro.Ui.ThemedButton();
            this.buttonSendToLibrary = new BrareTro.Ui.ThemedButton();
            this.panelHeader.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.split)).BeginInit();
            this.split.Panel1.SuspendLayout();
            this.split.Panel2.SuspendLayout();
            this.tableBlockSearch.SuspendLayout();
            this.split.SuspendLayout();
            this.panelCheckout.SuspendLayout();
            this.tableBottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelHeader
            // 
            this.panelHeader.Controls.Add(this.labelTitle);
            this.panelHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelHeader.BackColor = System.Drawing.SystemColors.Control;
            this.panelHeader.Name = "panelHeader";
            this.panelHeader.Size = new System.Drawing.Size(420, 30);
            this.panelHeader.TabIndex = 0;
            // 
            // labelTitle
            // 
            this.labelTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelTitle.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.labelTitle.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(420, 30);
            this.labelTitle.Padding = new System.Windows.Forms.Padding(8, 0, 0, 0);
            this.labelTitle.TabIndex = 0;
            this.labelTitle.Text = "Block Library";
            this.labelTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // split - reference files on the left, the selected one's blocks on the right
            //
            this.split.Dock = System.Windows.Forms.DockStyle.Fill;
            this.split.Name = "split";
            this.split.Panel1.Controls.Add(this.listReferences);
            this.split.Panel1.Controls.Add(this.labelRefTitle);
            this.split.Panel2.Controls.Add(this.listBlocks);
            this.split.Panel2.Controls.Add(this.tableBlockSearch);
            this.split.Panel2.Controls.Add(this.labelBlockTitle);
            this.split.Size = new System.Drawing.Size(420, 340);
            this.split.SplitterDistance = 208;
            this.split.SplitterWidth = 4;
            this.split.TabIndex = 1;
            // 
            // listReferences
            // 
            this.listReferences.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.listReferences.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listReferences.IntegralHeight = false;
            this.listReferences.Name = "listReferences";
            this.listReferences.Size = new System.Drawing.Size(208, 318);
            this.listReferences.TabIndex = 1;
            this.listReferences.SelectedIndexChanged += new System.EventHandler(this.listReferences_SelectedIndexChanged);
            // 
            // labelRefTitle
            // 
            this.labelRefTitle.BackColor = System.Drawing.SystemColors.Control;
            this.labelRefTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelRefTitle.ForeColor = System.Drawing.SystemColors.GrayText;
            this.labelRefTitle.Padding = new System.Windows.Forms.Padding(6, 4, 0, 0);
            this.labelRefTitle.Name = "labelRefTitle";
            this.labelRefTitle.Size = new System.Drawing.Size(208, 22);
            this.labelRefTitle.TabIndex = 0;
            this.labelRefTitle.Text = "Reference files";
            //
            // listBlocks - checkout source
            //
            this.listBlocks.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.listBlocks.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBlocks.HideSelection = false;
            this.listBlocks.LargeImageList = this.imagesBlocks;
            this.listBlocks.MultiSelect = false;
            this.listBlocks.Name = "listBlocks";
            this.listBlocks.Size = new System.Drawing.Size(208, 318);
            this.listBlocks.TabIndex = 2;
            this.listBlocks.UseCompatibleStateImageBehavior = false;
            this.listBlocks.View = System.Windows.Forms.View.LargeIcon;
            this.listBlocks.DoubleClick += new System.EventHandler(this.listBlocks_DoubleClick);
            // 
            // tableBlockSearch - under the "Blocks" title, above listBlocks
            //
            this.tableBlockSearch.AutoSize = true;
            this.tableBlockSearch.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableBlockSearch.ColumnCount = 2;
            this.tableBlockSearch.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableBlockSearch.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableBlockSearch.Controls.Add(this.labelSearchBlocks, 0, 0);
            this.tableBlockSearch.Controls.Add(this.textSearchBlocks, 1, 0);
            this.tableBlockSearch.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableBlockSearch.Name = "tableBlockSearch";
            this.tableBlockSearch.Padding = new System.Windows.Forms.Padding(4, 2, 4, 4);
            this.tableBlockSearch.RowCount = 1;
            this.tableBlockSearch.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableBlockSearch.TabIndex = 1;
            //
            // labelSearchBlocks
            //
            this.labelSearchBlocks.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelSearchBlocks.AutoSize = true;
            this.labelSearchBlocks.ForeColor = System.Drawing.SystemColors.GrayText;
            this.labelSearchBlocks.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
            this.labelSearchBlocks.Name = "labelSearchBlocks";
            this.labelSearchBlocks.Size = new System.Drawing.Size(42, 15);
            this.labelSearchBlocks.TabIndex = 0;
            this.labelSearchBlocks.Text = "Search";
            //
            // textSearchBlocks
            //
            this.textSearchBlocks.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.textSearchBlocks.Margin = new System.Windows.Forms.Padding(0);
            this.textSearchBlocks.MinimumSize = new System.Drawing.Size(50, 0);
            this.textSearchBlocks.Name = "textSearchBlocks";
            this.textSearchBlocks.Size = new System.Drawing.Size(150, 23);
            this.textSearchBlocks.TabIndex = 1;
            this.textSearchBlocks.TextChanged += new System.EventHandler(this.textSearchBlocks_TextChanged);
            // 
            // imagesBlocks
            // 
            this.imagesBlocks.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imagesBlocks.ImageSize = new System.Drawing.Size(PreviewSize, PreviewSize);
            this.imagesBlocks.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // labelBlockTitle
            // 
            this.labelBlockTitle.BackColor = System.Drawing.SystemColors.Control;
            this.labelBlockTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelBlockTitle.ForeColor = System.Drawing.SystemColors.GrayText;
            this.labelBlockTitle.Padding = new System.Windows.Forms.Padding(6, 4, 0, 0);
            this.labelBlockTitle.Name = "labelBlockTitle";
            this.labelBlockTitle.Size = new System.Drawing.Size(208, 22);
            this.labelBlockTitle.TabIndex = 0;
            this.labelBlockTitle.Text = "Blocks";
            // 
            // labelStatus - last operation result and the block count
            //
            this.labelStatus.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.labelStatus.AutoSize = true;
            this.labelStatus.BackColor = System.Drawing.SystemColors.Control;
            this.labelStatus.ForeColor = System.Drawing.SystemColors.GrayText;
            this.labelStatus.Margin = new System.Windows.Forms.Padding(0);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Padding = new System.Windows.Forms.Padding(8, 6, 8, 6);
            this.labelStatus.Size = new System.Drawing.Size(420, 38);
            this.labelStatus.TabIndex = 2;
            this.labelStatus.Text = "Select a reference file, then a block, then Check Out.";
            //
            // panelCheckout - its own grey strip, status label directly above it
            //
            this.panelCheckout.AutoSize = true;
            this.panelCheckout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panelCheckout.BackColor = System.Drawing.SystemColors.Control;
            this.panelCheckout.ColumnCount = 1;
            this.panelCheckout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.panelCheckout.Controls.Add(this.buttonCheckOut, 0, 0);
            this.panelCheckout.Controls.Add(this.buttonSendToLibrary, 0, 1);
            this.panelCheckout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelCheckout.Margin = new System.Windows.Forms.Padding(0);
            this.panelCheckout.Name = "panelCheckout";
            this.panelCheckout.Padding = new System.Windows.Forms.Padding(8);
            this.panelCheckout.RowCount = 2;
            this.panelCheckout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.panelCheckout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.panelCheckout.Size = new System.Drawing.Size(420, 72);
            this.panelCheckout.TabIndex = 3;
            //
            // buttonCheckOut
            //
            this.buttonCheckOut.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonCheckOut.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.buttonCheckOut.MinimumSize = new System.Drawing.Size(0, 28);
            this.buttonCheckOut.AutoSize = true;
            this.buttonCheckOut.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonCheckOut.Glyph = "\uE896";
            this.buttonCheckOut.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
            this.buttonCheckOut.Name = "buttonCheckOut";
            this.buttonCheckOut.Primary = true;
            this.buttonCheckOut.Size = new System.Drawing.Size(400, 28);
            this.buttonCheckOut.TabIndex = 0;
            this.buttonCheckOut.Text = "Check Out block into active part";
            this.buttonCheckOut.UseVisualStyleBackColor = true;
            this.buttonCheckOut.Click += new System.EventHandler(this.buttonCheckOut_Click);
            //
            // buttonSendToLibrary
            //
            this.buttonSendToLibrary.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonSendToLibrary.MinimumSize = new System.Drawing.Size(0, 26);
            this.buttonSendToLibrary.AutoSize = true;
            this.buttonSendToLibrary.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonSendToLibrary.Glyph = "\uE898";
            this.buttonSendToLibrary.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.buttonSendToLibrary.Name = "buttonSendToLibrary";
            this.buttonSendToLibrary.Size = new System.Drawing.Size(400, 26);
            this.buttonSendToLibrary.TabIndex = 1;
            this.buttonSendToLibrary.Text = "Send blocks from active part to library...";
            this.buttonSendToLibrary.UseVisualStyleBackColor = true;
            this.buttonSendToLibrary.Click += new System.EventHandler(this.buttonSendToLibrary_Click);

            //
            // tableBottom - checkout block + status stacked at the control's bottom
            //
            this.tableBottom.AutoSize = true;
            this.tableBottom.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableBottom.ColumnCount = 1;
            this.tableBottom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
            this.tableBottom.Controls.Add(this.labelStatus, 0, 0);
            this.tableBottom.Controls.Add(this.panelCheckout, 0, 1);
            this.tableBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.tableBottom.Name = "tableBottom";
            this.tableBottom.RowCount = 2;
            this.tableBottom.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableBottom.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableBottom.TabIndex = 2;

            // 
            // this
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.split);
            this.Controls.Add(this.tableBottom);
            this.Controls.Add(this.panelHeader);
            this.MinimumSize = new System.Drawing.Size(340, 300);
            this.Name = "BlockLibraryPanelUc";
            this.Size = new System.Drawing.Size(420, 480);
            this.panelHeader.ResumeLayout(false);
            this.split.Panel1.ResumeLayout(false);
            this.tableBlockSearch.ResumeLayout(false);
            this.tableBlockSearch.PerformLayout();
            this.split.Panel2.ResumeLayout(false);
            this.split.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.split)).EndInit();
            this.split.ResumeLayout(false);
            this.panelCheckout.ResumeLayout(false);
            this.panelCheckout.PerformLayout();
            this.tableBottom.ResumeLayout(false);
            this.tableBottom.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        // ListBox display: just the library's file name (the path lives on the
        // payload, Equals compares it so the selection survives a re-read)
        private sealed class ReferenceItem
        {
            public ReferenceItem(string path)
            {
                Path = path;
            }

            public string Path { get; }

            /// <summary>
            /// The ListBox shows ToString, so only the file name appears, and two libraries with
            /// the same name in different folders look identical.
            /// </summary>
            public override string ToString()
            {
                return System.IO.Path.GetFileName(Path);
            }

            /// <summary>
            /// Comparing the path without case lets a new item built from the same setting match
            /// the old selection after a re-read. For example, "C:\Lib\A.ipt" equals
            /// "c:\lib\a.ipt".
            /// </summary>
            public override bool Equals(object obj)
            {
                var other = obj as ReferenceItem;
                return other != null && string.Equals(Path, other.Path, StringComparison.OrdinalIgnoreCase);
            }

            public override int GetHashCode()
            {
                // The path is lower-cased before hashing so that items Equals treats as equal also
                // hash the same; a null path hashes to 0.
                return Path != null ? Path.ToLowerInvariant().GetHashCode() : 0;
            }
        }
    }
}
