/*
 * Shows the block library part paths kept in the settings' BlockLibraryFiles list and lets the
 * user add or remove one. Both actions change that list, save the settings at once and then call
 * Reload, which clears the list box and refills it from the list so the view follows each change.
 * The parameterless constructor leaves the settings null, and then every action returns early and
 * the list stays empty.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BrareTro.Settings;
using BrareTro.Ui;

namespace BrareTro.Panels.Blocks
{
    /// <summary>
    /// The "Files" sub-page of Blocks: the library part files (ShellSettings.BlockLibraryFiles)
    /// the Library sub-page lists blocks from. Add picks an .ipt, Remove drops the selected one;
    /// each change is saved to settings.ini at once.
    /// </summary>
    public sealed class BlockFilesPanelUc : UserControl
    {
        /// <summary>
        /// Null when the parameterless constructor was used; each method that touches it checks for
        /// that first.
        /// </summary>
        private readonly ShellSettings _settings;

        private System.ComponentModel.IContainer components;
        private Panel panelHeader;
        private Label labelTitle;
        private ThemedListBox listFiles;
        private TableLayoutPanel tableButtons;
        private ThemedButton buttonAdd;
        private ThemedButton buttonRemove;
        private Label labelStatus;

        public BlockFilesPanelUc()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the controls exist before Reload fills them.
        /// </summary>
        public BlockFilesPanelUc(ShellSettings settings) : this()
        {
            _settings = settings;
            Reload();
        }

        private void buttonAdd_Click(object sender, EventArgs e) { AddFile(); }
        private void buttonRemove_Click(object sender, EventArgs e) { Remove(); }

        /// <summary>
        /// The status shows a hint on an empty list and otherwise the count, e.g. three paths give
        /// the "{0} file(s)." text with 3. It also resets the colour a duplicate warning may have
        /// set.
        /// </summary>
        private void Reload()
        {
            if (_settings == null) return;
            listFiles.Items.Clear();
            foreach (string path in _settings.BlockLibraryFiles) listFiles.Items.Add(path);
            labelStatus.ForeColor = Theme.Sub;
            labelStatus.Text = _settings.BlockLibraryFiles.Count == 0
                ? UiLanguage.T("No library files yet. Add a part (.ipt) that holds sketch blocks.")
                : UiLanguage.F("{0} file(s).", _settings.BlockLibraryFiles.Count);
        }

        private void AddFile()
        {
            if (_settings == null) return;
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = UiLanguage.T("Choose a block library part");
                dialog.Filter = UiLanguage.T("Inventor parts (*.ipt)|*.ipt");
                dialog.CheckFileExists = true;

                if (dialog.ShowDialog(this) != DialogResult.OK) return;

                string path = dialog.FileName;
                // A blank name from the dialog adds nothing.
                if (string.IsNullOrWhiteSpace(path)) return;

                // Refuse duplicates rather than listing the same file twice.
                if (_settings.BlockLibraryFiles.Exists(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase)))
                {
                    // The warning colour stays until the next Reload sets it back.
                    labelStatus.ForeColor = Theme.Warn;
                    labelStatus.Text = UiLanguage.T("That file is already in the list.");
                    return;
                }

                // Add, then save, then reload, so the settings and the list box both show the new
                // path.
                _settings.BlockLibraryFiles.Add(path);
                _settings.Save();
                Reload();
            }
        }

        private void Remove()
        {
            if (_settings == null) return;
            // Items are the path strings Reload added; with no selection this is null and nothing
            // is removed.
            string path = listFiles.SelectedItem as string;
            if (path == null) return;

            // The match ignores case, so entries that differ only in letter case go together, e.g.
            // C:\A.ipt and c:\a.ipt are both removed.
            _settings.BlockLibraryFiles.RemoveAll(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase));
            _settings.Save();
            Reload();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Docked controls are laid out from the last added to the first, so the header, added
        /// last, takes the top, the button table the bottom, and the list fills the space left
        /// between them.
        /// </summary>
        private void InitializeComponent()
        {
            panelHeader = new Panel();
            labelTitle = new Label();
            listFiles = new ThemedListBox();
            tableButtons = new TableLayoutPanel();
            buttonAdd = new ThemedButton();
            buttonRemove = new ThemedButton();
            labelStatus = new Label();
            panelHeader.SuspendLayout();
            tableButtons.SuspendLayout();
            SuspendLayout();

            // panelHeader
            panelHeader.BackColor = SystemColors.Control;
            panelHeader.Controls.Add(labelTitle);
            panelHeader.Dock = DockStyle.Top;
            panelHeader.Name = "panelHeader";
            panelHeader.Size = new Size(420, 30);
            panelHeader.TabIndex = 0;

            // labelTitle
            labelTitle.Dock = DockStyle.Fill;
            labelTitle.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            labelTitle.ForeColor = SystemColors.ControlText;
            labelTitle.Name = "labelTitle";
            labelTitle.Padding = new Padding(8, 0, 0, 0);
            labelTitle.TabIndex = 0;
            labelTitle.Text = "Block library files";
            labelTitle.TextAlign = ContentAlignment.MiddleLeft;

            // listFiles
            listFiles.BorderStyle = BorderStyle.FixedSingle;
            listFiles.Dock = DockStyle.Fill;
            listFiles.HorizontalScrollbar = true;
            listFiles.IntegralHeight = false;
            listFiles.Name = "listFiles";
            listFiles.TabIndex = 1;

            // tableButtons
            tableButtons.AutoSize = true;
            tableButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableButtons.BackColor = SystemColors.Control;
            tableButtons.ColumnCount = 2;
            tableButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tableButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tableButtons.Controls.Add(buttonAdd, 0, 0);
            tableButtons.Controls.Add(buttonRemove, 1, 0);
            tableButtons.Controls.Add(labelStatus, 0, 1);
            tableButtons.SetColumnSpan(labelStatus, 2);
            tableButtons.Dock = DockStyle.Bottom;
            tableButtons.Name = "tableButtons";
            tableButtons.Padding = new Padding(8);
            tableButtons.RowCount = 2;
            tableButtons.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableButtons.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableButtons.TabIndex = 2;

            // buttonAdd
            buttonAdd.AutoSize = true;
            buttonAdd.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            buttonAdd.Dock = DockStyle.Fill;
            buttonAdd.Glyph = "\uE710";
            buttonAdd.Margin = new Padding(0, 0, 4, 0);
            buttonAdd.MinimumSize = new Size(0, 28);
            buttonAdd.Name = "buttonAdd";
            buttonAdd.Primary = true;
            buttonAdd.TabIndex = 0;
            buttonAdd.Text = "Add...";
            buttonAdd.UseVisualStyleBackColor = true;
            buttonAdd.Click += new EventHandler(buttonAdd_Click);

            // buttonRemove
            buttonRemove.AutoSize = true;
            buttonRemove.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            buttonRemove.Dock = DockStyle.Fill;
            buttonRemove.Glyph = "\uE74D";
            buttonRemove.Margin = new Padding(4, 0, 0, 0);
            buttonRemove.MinimumSize = new Size(0, 28);
            buttonRemove.Name = "buttonRemove";
            buttonRemove.TabIndex = 1;
            buttonRemove.Text = "Remove";
            buttonRemove.UseVisualStyleBackColor = true;
            buttonRemove.Click += new EventHandler(buttonRemove_Click);

            // labelStatus
            labelStatus.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            labelStatus.AutoSize = true;
            labelStatus.ForeColor = SystemColors.GrayText;
            labelStatus.Margin = new Padding(0, 8, 0, 0);
            labelStatus.Name = "labelStatus";
            labelStatus.TabIndex = 2;

            // BlockFilesPanelUc
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            BackColor = Color.White;
            Controls.Add(listFiles);
            Controls.Add(tableButtons);
            Controls.Add(panelHeader);
            MinimumSize = new Size(300, 240);
            Name = "BlockFilesPanelUc";
            Size = new Size(420, 400);
            panelHeader.ResumeLayout(false);
            tableButtons.ResumeLayout(false);
            tableButtons.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
