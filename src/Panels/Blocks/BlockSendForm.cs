/*
 * A modal dialog lets the user tick sketch blocks found in one part and send them to a single
 * registered library file. OnLoad fills the checklist from the block operations object and the
 * target list from the settings, leaving out the active part's own file. Send gathers the ticked
 * names and the selected target, calls the backend once, and reports the outcome in the status
 * label. AnythingSent stays readable after the dialog closes. Every status message is also written
 * to the activity log.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BrareTro.Backend;
using BrareTro.Diagnostics;
using BrareTro.Settings;
using BrareTro.Ui;
using Inventor;
using File = System.IO.File;

namespace BrareTro.Panels.Blocks
{
    // Sends several chosen blocks of one part into a library file, with
    // explicit checkboxes and ONE target chosen from the registered files.
    public sealed class BlockSendForm : Form
    {
        private readonly BlockLibraryOperations _blocks;
        private readonly ShellSettings _settings;
        private readonly PartDocument _source;
        private IContainer components;
        private TableLayoutPanel tableRoot;
        private Label labelSource;
        private SectionBox groupBlocks;
        private TableLayoutPanel tableBlocks;
        private ThemedCheckedList checkedBlocks;
        private FlowLayoutPanel flowSelect;
        private ThemedButton buttonAll;
        private ThemedButton buttonNone;
        private SectionBox groupTarget;
        private TableLayoutPanel tableTarget;
        private ThemedListBox listLibraries;
        private Label labelTargetPath;
        private Label labelStatus;
        private FlowLayoutPanel flowActions;
        private ThemedButton buttonSend;
        private ThemedButton buttonClose;

        public BlockSendForm()
        {
            InitializeComponent();
            UiScale.Apply(this);
            GroupFit.Attach(tableRoot, groupTarget);
        }

        /// <summary>
        /// Chains to the parameterless constructor, so controls are built and scaled before the
        /// three fields are set.
        /// </summary>
        public BlockSendForm(BlockLibraryOperations blocks, ShellSettings settings, PartDocument source) : this()
        {
            _blocks = blocks;
            _settings = settings;
            _source = source;
        }

        public bool AnythingSent { get; private set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The parameterless constructor leaves _blocks null, so the controls then keep their
            // designer text.
            if (_blocks == null) { return; }

            labelSource.Text = UiLanguage.F("Active part: {0}", SafeName());
            LoadBlocks();
            LoadLibraries();
        }

        private void LoadBlocks()
        {
            checkedBlocks.Items.Clear();
            OperationResult<System.Collections.Generic.IReadOnlyList<string>> result = _blocks.ListBlocksIn(_source);
            // A failed listing shows its message and leaves the checklist empty.
            if (result.Failed) { Warn(result.Message); return; }

            foreach (string name in result.Value) { checkedBlocks.Items.Add(name); }
            // With no blocks there is nothing to send, so the Send button is turned off.
            if (result.Value.Count == 0)
            {
                Warn(UiLanguage.T("This part defines no sketch blocks. Draw a block first, or open the part that has them."));
                buttonSend.Enabled = false;
            }
        }

        private void LoadLibraries()
        {
            listLibraries.Items.Clear();
            if (_settings == null) { return; }

            // The active part itself is not a target.
            string active = SafeFullFileName();
            foreach (string path in _settings.BlockLibraryFiles)
            {
                if (string.IsNullOrWhiteSpace(path)) { continue; }
                // The match ignores case, so C:\Lib\A.ipt skips a registered c:\lib\a.ipt. An
                // empty active path, returned when FullFileName throws, turns this filter off.
                if (!string.IsNullOrEmpty(active) && string.Equals(path, active, StringComparison.OrdinalIgnoreCase)) { continue; }
                listLibraries.Items.Add(new LibraryItem(path));
            }

            if (listLibraries.Items.Count == 0)
            {
                // This tells apart two empty cases: non-blank entries existed but all matched the
                // active part, or nothing was registered.
                Warn(_settings.BlockLibraryFiles.Any(p => !string.IsNullOrWhiteSpace(p))
                    ? UiLanguage.T("The only registered library file is the active part itself. Add another one in Blocks -> Files.")
                    : UiLanguage.T("No library files are registered. Add one in Blocks -> Files first."));
                buttonSend.Enabled = false;
                return;
            }

            // Selecting the first entry raises SelectedIndexChanged, which fills labelTargetPath.
            listLibraries.SelectedIndex = 0;
        }

        private void buttonAll_Click(object sender, EventArgs e) { SetAllChecked(true); }

        private void buttonNone_Click(object sender, EventArgs e) { SetAllChecked(false); }

        private void SetAllChecked(bool value)
        {
            for (int i = 0; i < checkedBlocks.Items.Count; i++) { checkedBlocks.SetItemChecked(i, value); }
        }

        private void listLibraries_SelectedIndexChanged(object sender, EventArgs e)
        {
            LibraryItem item = listLibraries.SelectedItem as LibraryItem;
            if (item == null) { labelTargetPath.Text = UiLanguage.T("No file selected."); return; }
            // A file that does not exist is still listed and selectable; only the label marks it
            // as missing.
            labelTargetPath.Text = File.Exists(item.Path) ? item.Path : UiLanguage.F("{0}  (missing)", item.Path);
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            // Closing always returns OK; whether anything was sent is carried by AnythingSent.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void buttonSend_Click(object sender, EventArgs e)
        {
            if (_blocks == null) { return; }

            LibraryItem target = listLibraries.SelectedItem as LibraryItem;
            if (target == null) { Warn(UiLanguage.T("Select a library file.")); return; }

            // The checked items are the names added in LoadBlocks, and ToString turns them back
            // into strings.
            System.Collections.Generic.List<string> picked = checkedBlocks.CheckedItems.Cast<object>().Select(o => o.ToString()).ToList();
            if (picked.Count == 0) { Warn(UiLanguage.T("Tick at least one block to send.")); return; }

            // The finally block restores the cursor even on the early return after a failed
            // result.
            Cursor previous = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                OperationResult<int> result = _blocks.SendToLibrary(_source, picked, target.Path);
                if (result.Failed) { Warn(result.Message); return; }
                // A result that did not fail but reports zero is shown as a warning. Once
                // AnythingSent is true, later sends do not reset it.
                if (result.Value > 0)
                {
                    AnythingSent = true;
                    Ok(result.Message);
                }
                else
                {
                    Warn(result.Message);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and shown, so the dialog stays open for another try.
                ErrorLog.Write(ex, "sending blocks to the library");
                Warn(UiLanguage.F("Error: {0}", ex.Message));
            }
            finally
            {
                Cursor.Current = previous;
            }
        }

        private string SafeName()
        {
            // Reading this property of the part may throw; the fallback keeps the heading usable.
            try { return _source.DisplayName; } catch (Exception) { return "(unnamed part)"; }
        }

        private string SafeFullFileName()
        {
            // An empty string here disables the self-exclusion in LoadLibraries.
            try { return _source.FullFileName; } catch (Exception) { return string.Empty; }
        }

        private void Ok(string message)
        {
            ErrorLog.Activity("ok", message);
            labelStatus.ForeColor = Theme.Ok;
            labelStatus.Text = message;
        }

        /// <summary>
        /// Ok and Warn share labelStatus, so the latest message replaces the previous one.
        /// </summary>
        private void Warn(string message)
        {
            ErrorLog.Activity("warn", message);
            labelStatus.ForeColor = Theme.Bad;
            labelStatus.Text = message;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) { components.Dispose(); }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Root row 1 (blocks) takes the remaining height and the other rows auto-size. flowActions
        /// runs right to left, so Close, added first, sits rightmost. Enter triggers Send and
        /// Escape triggers Close.
        /// </summary>
        private void InitializeComponent()
        {
            tableRoot = new TableLayoutPanel();
            labelSource = new Label();
            groupBlocks = new SectionBox();
            tableBlocks = new TableLayoutPanel();
            checkedBlocks = new ThemedCheckedList();
            flowSelect = new FlowLayoutPanel();
            buttonAll = new ThemedButton();
            buttonNone = new ThemedButton();
            groupTarget = new SectionBox();
            tableTarget = new TableLayoutPanel();
            listLibraries = new ThemedListBox();
            labelTargetPath = new Label();
            labelStatus = new Label();
            flowActions = new FlowLayoutPanel();
            buttonSend = new ThemedButton();
            buttonClose = new ThemedButton();
            tableRoot.SuspendLayout();
            groupBlocks.SuspendLayout();
            tableBlocks.SuspendLayout();
            flowSelect.SuspendLayout();
            groupTarget.SuspendLayout();
            tableTarget.SuspendLayout();
            flowActions.SuspendLayout();
            SuspendLayout();
            // 
            // tableRoot
            // 
            tableRoot.ColumnCount = 1;
            tableRoot.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableRoot.Controls.Add(labelSource, 0, 0);
            tableRoot.Controls.Add(groupBlocks, 0, 1);
            tableRoot.Controls.Add(groupTarget, 0, 2);
            tableRoot.Controls.Add(labelStatus, 0, 3);
            tableRoot.Controls.Add(flowActions, 0, 4);
            tableRoot.Dock = DockStyle.Fill;
            tableRoot.Name = "tableRoot";
            tableRoot.Padding = new Padding(8);
            tableRoot.RowCount = 5;
            tableRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableRoot.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableRoot.TabIndex = 0;
            // 
            // labelSource
            // 
            labelSource.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            labelSource.AutoEllipsis = true;
            labelSource.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            labelSource.ForeColor = SystemColors.ControlText;
            labelSource.Margin = new Padding(0, 0, 0, 8);
            labelSource.Name = "labelSource";
            labelSource.Size = new Size(480, 20);
            labelSource.TabIndex = 0;
            labelSource.Text = "Active part";
            // 
            // groupBlocks
            // 
            groupBlocks.Controls.Add(tableBlocks);
            groupBlocks.Dock = DockStyle.Fill;
            groupBlocks.Margin = new Padding(0, 0, 0, 8);
            groupBlocks.Name = "groupBlocks";
            groupBlocks.Padding = new Padding(8);
            groupBlocks.TabIndex = 1;
            groupBlocks.TabStop = false;
            groupBlocks.Text = "Blocks in the active part";
            // 
            // tableBlocks
            // 
            tableBlocks.ColumnCount = 1;
            tableBlocks.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableBlocks.Controls.Add(checkedBlocks, 0, 0);
            tableBlocks.Controls.Add(flowSelect, 0, 1);
            tableBlocks.Dock = DockStyle.Fill;
            tableBlocks.Margin = new Padding(0);
            tableBlocks.Name = "tableBlocks";
            tableBlocks.RowCount = 2;
            tableBlocks.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableBlocks.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableBlocks.TabIndex = 0;
            // 
            // checkedBlocks
            // 
            checkedBlocks.BorderStyle = BorderStyle.FixedSingle;
            checkedBlocks.CheckOnClick = true;
            checkedBlocks.Dock = DockStyle.Fill;
            checkedBlocks.IntegralHeight = false;
            checkedBlocks.Margin = new Padding(0, 0, 0, 8);
            checkedBlocks.Name = "checkedBlocks";
            checkedBlocks.TabIndex = 0;
            // 
            // flowSelect
            // 
            flowSelect.AutoSize = true;
            flowSelect.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            flowSelect.Controls.Add(buttonAll);
            flowSelect.Controls.Add(buttonNone);
            flowSelect.Dock = DockStyle.Fill;
            flowSelect.Margin = new Padding(0);
            flowSelect.Name = "flowSelect";
            flowSelect.TabIndex = 1;
            flowSelect.WrapContents = false;
            // 
            // buttonAll
            // 
            buttonAll.AutoSize = true;
            buttonAll.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            buttonAll.Margin = new Padding(0, 0, 8, 0);
            buttonAll.MinimumSize = new Size(75, 23);
            buttonAll.Name = "buttonAll";
            buttonAll.TabIndex = 0;
            buttonAll.Text = "Select all";
            buttonAll.UseVisualStyleBackColor = true;
            buttonAll.Click += buttonAll_Click;
            // 
            // buttonNone
            // 
            buttonNone.AutoSize = true;
            buttonNone.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            buttonNone.Margin = new Padding(0);
            buttonNone.MinimumSize = new Size(75, 23);
            buttonNone.Name = "buttonNone";
            buttonNone.TabIndex = 1;
            buttonNone.Text = "Clear";
            buttonNone.UseVisualStyleBackColor = true;
            buttonNone.Click += buttonNone_Click;
            // 
            // groupTarget
            // 
            groupTarget.Controls.Add(tableTarget);
            groupTarget.Dock = DockStyle.Fill;
            groupTarget.Margin = new Padding(0, 0, 0, 8);
            groupTarget.Name = "groupTarget";
            groupTarget.Padding = new Padding(8);
            groupTarget.TabIndex = 2;
            groupTarget.TabStop = false;
            groupTarget.Text = "Send to which library file";
            // 
            // tableTarget
            // 
            tableTarget.ColumnCount = 1;
            tableTarget.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableTarget.Controls.Add(listLibraries, 0, 0);
            tableTarget.Controls.Add(labelTargetPath, 0, 1);
            tableTarget.Dock = DockStyle.Fill;
            tableTarget.Margin = new Padding(0);
            tableTarget.Name = "tableTarget";
            tableTarget.RowCount = 2;
            tableTarget.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableTarget.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableTarget.TabIndex = 0;
            // 
            // listLibraries
            // 
            listLibraries.BorderStyle = BorderStyle.FixedSingle;
            listLibraries.Dock = DockStyle.Fill;
            listLibraries.IntegralHeight = false;
            listLibraries.Margin = new Padding(0, 0, 0, 8);
            listLibraries.MinimumSize = new Size(0, 80);
            listLibraries.Name = "listLibraries";
            listLibraries.TabIndex = 0;
            listLibraries.SelectedIndexChanged += listLibraries_SelectedIndexChanged;
            // 
            // labelTargetPath
            // 
            labelTargetPath.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            labelTargetPath.AutoEllipsis = true;
            labelTargetPath.ForeColor = SystemColors.GrayText;
            labelTargetPath.Margin = new Padding(0);
            labelTargetPath.Name = "labelTargetPath";
            labelTargetPath.Size = new Size(460, 20);
            labelTargetPath.TabIndex = 1;
            labelTargetPath.Text = "No file selected.";
            // 
            // labelStatus
            // 
            labelStatus.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            labelStatus.AutoSize = true;
            labelStatus.BackColor = SystemColors.Control;
            labelStatus.ForeColor = SystemColors.GrayText;
            labelStatus.Margin = new Padding(0, 0, 0, 8);
            labelStatus.Name = "labelStatus";
            labelStatus.Padding = new Padding(6, 4, 6, 4);
            labelStatus.TabIndex = 3;
            labelStatus.Text = "Tick the blocks to keep, pick a library file, then Send.";
            // 
            // flowActions
            // 
            flowActions.AutoSize = true;
            flowActions.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            flowActions.Controls.Add(buttonClose);
            flowActions.Controls.Add(buttonSend);
            flowActions.Dock = DockStyle.Fill;
            flowActions.FlowDirection = FlowDirection.RightToLeft;
            flowActions.Margin = new Padding(0);
            flowActions.Name = "flowActions";
            flowActions.TabIndex = 4;
            flowActions.WrapContents = false;
            // 
            // buttonSend
            // 
            buttonSend.AutoSize = true;
            buttonSend.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            buttonSend.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            buttonSend.Margin = new Padding(0);
            buttonSend.MinimumSize = new Size(135, 28);
            buttonSend.Name = "buttonSend";
            buttonSend.Glyph = "\uE898";
            buttonSend.Primary = true;
            buttonSend.TabIndex = 0;
            buttonSend.Text = "Send to library";
            buttonSend.UseVisualStyleBackColor = true;
            buttonSend.Click += buttonSend_Click;
            // 
            // buttonClose
            // 
            buttonClose.AutoSize = true;
            buttonClose.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            buttonClose.Margin = new Padding(8, 0, 0, 0);
            buttonClose.MinimumSize = new Size(75, 28);
            buttonClose.Name = "buttonClose";
            buttonClose.TabIndex = 1;
            buttonClose.Text = "Close";
            buttonClose.UseVisualStyleBackColor = true;
            buttonClose.Click += buttonClose_Click;
            // 
            // BlockSendForm
            // 
            AcceptButton = buttonSend;
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            CancelButton = buttonClose;
            ClientSize = new Size(520, 518);
            Controls.Add(tableRoot);
            Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            MaximizeBox = false;
            MinimizeBox = false;
            MinimumSize = new Size(440, 460);
            Name = "BlockSendForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Send blocks to library";
            tableRoot.ResumeLayout(false);
            tableRoot.PerformLayout();
            groupBlocks.ResumeLayout(false);
            tableBlocks.ResumeLayout(false);
            tableBlocks.PerformLayout();
            flowSelect.ResumeLayout(false);
            flowSelect.PerformLayout();
            groupTarget.ResumeLayout(false);
            tableTarget.ResumeLayout(false);
            tableTarget.PerformLayout();
            flowActions.ResumeLayout(false);
            flowActions.PerformLayout();
            ResumeLayout(false);
        }

        /// <summary>
        /// The list shows only the file name, so C:\Libs\Frames.ipt appears as Frames.ipt while
        /// Path keeps the full path for sending. Two files with the same name in different folders
        /// look alike in the list.
        /// </summary>
        private sealed class LibraryItem
        {
            public LibraryItem(string path) { Path = path; }

            public string Path { get; }

            public override string ToString() { return System.IO.Path.GetFileName(Path); }
        }
    }
}
