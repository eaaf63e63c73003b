/*
 * Shows tables of standard parts, loaded from a folder, in a list that is filtered as the user
 * types. Control runs from LoadTables, which fills the drop-down, to ShowSelected, which rebuilds
 * the columns, note and sketch for the chosen table, to FillRows, which lists the matching rows
 * and reports the count. Changing the table, editing the filter and Reload each re-enter that
 * chain at their own step. Warnings are logged as well as shown in the status line, while
 * information is only shown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using BrareTro.Diagnostics;
using BrareTro.Engineering;
using BrareTro.Ui;

namespace BrareTro.Panels.EngTools
{
    public sealed class TablesPanelUc : UserControl
    {
        private System.ComponentModel.IContainer components;
        private Panel panelHeader;
        private Label labelTitle;
        private TableLayoutPanel tableTop;
        private ThemedComboBox comboTable;
        private Label labelNote;
        private TableLayoutPanel tableFilter;
        private Label labelFilterCaption;
        private ThemedTextBox textFilter;
        private ThemedButton buttonReload;
        private ThemedButton buttonOpenFolder;
        private ThemedListView listRows;
        private TableSketchBox sketchBox;
        private TableLayoutPanel tableStatus;
        private Label labelStatus;

        /// <summary>
        /// Starts as an empty list so it is not null before the first load, and it is replaced
        /// whole on each reload.
        /// </summary>
        private IReadOnlyList<StandardTable> _tables = new List<StandardTable>();

        public TablesPanelUc()
        {
            InitializeComponent();
            // The note wraps at the column's width, so the top panel grows to hold it and the filter row below.
            tableTop.SizeChanged += delegate { labelNote.MaximumSize = new Size(tableTop.ClientSize.Width - tableTop.Padding.Horizontal, 0); };
            LoadTables();
        }

        private void LoadTables()
        {
            // The selection is remembered by its display text and looked up again with
            // FindStringExact once the drop-down is refilled.
            object current = comboTable.SelectedItem;
            Cursor old = Cursor;
            // The cursor is put back in finally, so an exception from LoadAll still restores it on
            // its way to the caller.
            Cursor = Cursors.WaitCursor;
            try
            {
                _tables = StandardTableLibrary.LoadAll(null);
            }
            finally
            {
                Cursor = old;
            }

            comboTable.BeginUpdate();
            comboTable.Items.Clear();
            foreach (StandardTable table in _tables)
                comboTable.Items.Add(table);
            comboTable.EndUpdate();

            if (comboTable.Items.Count == 0)
            {
                ClearRows();
                labelNote.Text = string.Empty;
                Warn(UiLanguage.F("No tables found in {0}. Use Open folder and drop a .csv there.",
                                  StandardTableLibrary.DefaultFolder));
                return;
            }

            // For example, if "Hex nuts" was selected and is still listed after a reload, it is
            // reselected; if it is gone or nothing was selected, index 0 is used. Setting the
            // index raises SelectedIndexChanged, so ShowSelected can run twice here, but it
            // rebuilds from scratch each time.
            int index = current != null ? comboTable.FindStringExact(current.ToString()) : -1;
            comboTable.SelectedIndex = index >= 0 ? index : 0;
            ShowSelected();
        }

        private void comboTable_SelectedIndexChanged(object sender, EventArgs e)
        {
            ShowSelected();
        }

        private void textFilter_TextChanged(object sender, EventArgs e)
        {
            FillRows();
        }

        private void buttonReload_Click(object sender, EventArgs e)
        {
            LoadTables();
        }

        private void buttonOpenFolder_Click(object sender, EventArgs e)
        {
            OpenFolder();
        }

        /// <summary>
        /// This is null when nothing is selected or the item is not a StandardTable, and both
        /// ShowSelected and FillRows then just clear the rows.
        /// </summary>
        private StandardTable Selected
        {
            get { return comboTable.SelectedItem as StandardTable; }
        }

        private void ShowSelected()
        {
            StandardTable table = Selected;
            if (table == null)
            {
                ClearRows();
                sketchBox.Visible = false;
                return;
            }

            listRows.BeginUpdate();
            try
            {
                listRows.Items.Clear();
                listRows.Columns.Clear();
                for (int c = 0; c < table.Columns.Count; c++)
                {
                    ColumnHeader column = listRows.Columns.Add(table.Columns[c]);
                    // measure the header and pad it so the text is not clipped
                    int needed = TextRenderer.MeasureText(table.Columns[c], listRows.Font).Width + 20;
                    // The width is the header text width plus 20, but at least 110 for the first
                    // column and 90 for the others. A header measuring 100 gives 120, while one
                    // measuring 50 gives 110 in the first column or 90 elsewhere.
                    column.Width = Math.Max(c == 0 ? 110 : 90, needed);
                    if (c > 0)
                        column.TextAlign = HorizontalAlignment.Right;
                }
            }
            finally
            {
                listRows.EndUpdate();
            }

            labelNote.Text = table.NoteText;

            // A table with a blank Sketch falls back to its Key as the sketch id. The box is
            // hidden when TableSketchBox does not know that id.
            string sketchId = !string.IsNullOrWhiteSpace(table.Sketch) ? table.Sketch : table.Key;
            sketchBox.SketchId = sketchId;
            sketchBox.Visible = TableSketchBox.Known(sketchId);

            FillRows();
        }

        private void FillRows()
        {
            StandardTable table = Selected;
            if (table == null)
            {
                ClearRows();
                return;
            }

            string filter = textFilter.Text;
            int matched = 0;
            listRows.BeginUpdate();
            try
            {
                listRows.Items.Clear();
                foreach (string[] row in table.Search(filter))
                {
                    // The first cell becomes the item text and the rest become subitems. An empty
                    // row still adds a blank item and counts as a match.
                    ListViewItem item = new ListViewItem(row.Length != 0 ? row[0] : string.Empty);
                    for (int c = 1; c < row.Length; c++)
                        item.SubItems.Add(row[c]);
                    listRows.Items.Add(item);
                    matched++;
                }
            }
            finally
            {
                listRows.EndUpdate();
            }

            if (matched == 0)
            {
                Warn(UiLanguage.F("Nothing matches '{0}' in this table.", filter.Trim()));
                return;
            }

            // The status reads like "12 of 40 row(s)" when 12 of 40 rows match. When FilePath is
            // null, "the file" has no directory part, so GetFileName passes it through unchanged.
            Inform(UiLanguage.F(
                "{0} of {1} row(s). Seed values - check against the standard before manufacturing. Edit {2} to correct them.",
                matched, table.Rows.Count, System.IO.Path.GetFileName(table.FilePath ?? "the file")));
        }

        private void ClearRows()
        {
            listRows.Items.Clear();
        }

        private void OpenFolder()
        {
            string folder = StandardTableLibrary.DefaultFolder;
            try
            {
                // make sure the folder exists so Explorer shows the seeded documentation rather
                // than reporting a path it cannot open
                StandardTableLibrary.SeedMissing(folder);
                // The path is quoted so a folder name with spaces reaches Explorer as one
                // argument. A failure in seeding or in starting Explorer is shown as a warning
                // rather than thrown.
                Process.Start("explorer.exe", "\"" + folder + "\"");
            }
            catch (Exception ex)
            {
                Warn(UiLanguage.F("Could not open {0}: {1}", folder, ex.Message));
            }
        }

        private void Inform(string message)
        {
            labelStatus.ForeColor = Theme.Sub;
            labelStatus.Text = message;
        }

        private void Warn(string message)
        {
            ErrorLog.Activity("warn", message);
            labelStatus.ForeColor = Theme.Warn;
            labelStatus.Text = message;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Docking follows the reverse of the final Controls.Add order: panelHeader docks at the
        /// top first, then tableTop under it, tableStatus at the bottom, and sketchBox above the
        /// status. listRows fills what is left, so reordering those adds moves the panels.
        /// </summary>
        private void InitializeComponent()
        {
            panelHeader = new Panel();
            labelTitle = new Label();
            tableTop = new TableLayoutPanel();
            comboTable = new ThemedComboBox();
            labelNote = new Label();
            tableFilter = new TableLayoutPanel();
            labelFilterCaption = new Label();
            textFilter = new ThemedTextBox();
            buttonReload = new ThemedButton();
            buttonOpenFolder = new ThemedButton();
            listRows = new ThemedListView();
            sketchBox = new TableSketchBox();
            tableStatus = new TableLayoutPanel();
            labelStatus = new Label();
            panelHeader.SuspendLayout();
            tableTop.SuspendLayout();
            tableFilter.SuspendLayout();
            tableStatus.SuspendLayout();
            SuspendLayout();

            // panelHeader
            panelHeader.BackColor = SystemColors.Control;
            panelHeader.Controls.Add(labelTitle);
            panelHeader.Dock = DockStyle.Top;
            panelHeader.Name = "panelHeader";
            panelHeader.Size = new Size(440, 30);
            panelHeader.TabIndex = 0;

            // labelTitle
            labelTitle.Dock = DockStyle.Fill;
            labelTitle.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            labelTitle.ForeColor = SystemColors.ControlText;
            labelTitle.Name = "labelTitle";
            labelTitle.Padding = new Padding(8, 0, 0, 0);
            labelTitle.TabIndex = 0;
            labelTitle.Text = "Standard part tables";
            labelTitle.TextAlign = ContentAlignment.MiddleLeft;

            // tableTop
            tableTop.AutoSize = true;
            tableTop.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableTop.ColumnCount = 1;
            tableTop.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableTop.Controls.Add(comboTable, 0, 0);
            tableTop.Controls.Add(labelNote, 0, 1);
            tableTop.Controls.Add(tableFilter, 0, 2);
            tableTop.Dock = DockStyle.Top;
            tableTop.Name = "tableTop";
            tableTop.Padding = new Padding(8);
            tableTop.RowCount = 3;
            tableTop.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableTop.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableTop.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableTop.TabIndex = 1;

            // comboTable
            comboTable.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            comboTable.DropDownStyle = ComboBoxStyle.DropDownList;
            comboTable.Margin = new Padding(0, 0, 0, 8);
            comboTable.Name = "comboTable";
            comboTable.Size = new Size(420, 23);
            comboTable.TabIndex = 0;
            comboTable.SelectedIndexChanged += new EventHandler(comboTable_SelectedIndexChanged);

            // labelNote
            labelNote.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            labelNote.AutoSize = true;
            labelNote.ForeColor = SystemColors.GrayText;
            labelNote.Margin = new Padding(0, 0, 0, 8);
            labelNote.Name = "labelNote";
            labelNote.TabIndex = 1;

            // tableFilter
            tableFilter.AutoSize = true;
            tableFilter.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableFilter.ColumnCount = 4;
            tableFilter.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableFilter.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableFilter.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableFilter.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableFilter.Controls.Add(labelFilterCaption, 0, 0);
            tableFilter.Controls.Add(textFilter, 1, 0);
            tableFilter.Controls.Add(buttonReload, 2, 0);
            tableFilter.Controls.Add(buttonOpenFolder, 3, 0);
            tableFilter.Dock = DockStyle.Fill;
            tableFilter.Margin = new Padding(0);
            tableFilter.Name = "tableFilter";
            tableFilter.RowCount = 1;
            tableFilter.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableFilter.TabIndex = 2;

            // labelFilterCaption
            labelFilterCaption.Anchor = AnchorStyles.Left;
            labelFilterCaption.AutoSize = true;
            labelFilterCaption.Margin = new Padding(0, 0, 8, 0);
            labelFilterCaption.Name = "labelFilterCaption";
            labelFilterCaption.TabIndex = 0;
            labelFilterCaption.Text = "Filter";

            // textFilter
            textFilter.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            textFilter.Margin = new Padding(0, 0, 8, 0);
            textFilter.MinimumSize = new Size(80, 0);
            textFilter.Name = "textFilter";
            textFilter.Size = new Size(180, 23);
            textFilter.TabIndex = 1;
            textFilter.TextChanged += new EventHandler(textFilter_TextChanged);

            // buttonReload
            buttonReload.Anchor = AnchorStyles.Left;
            buttonReload.AutoSize = true;
            buttonReload.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            buttonReload.Margin = new Padding(0, 0, 8, 0);
            buttonReload.MinimumSize = new Size(70, 25);
            buttonReload.Name = "buttonReload";
            buttonReload.TabIndex = 2;
            buttonReload.Text = "Reload";
            buttonReload.UseVisualStyleBackColor = true;
            buttonReload.Click += new EventHandler(buttonReload_Click);

            // buttonOpenFolder
            buttonOpenFolder.Anchor = AnchorStyles.Left;
            buttonOpenFolder.AutoSize = true;
            buttonOpenFolder.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            buttonOpenFolder.Margin = new Padding(0);
            buttonOpenFolder.MinimumSize = new Size(90, 25);
            buttonOpenFolder.Name = "buttonOpenFolder";
            buttonOpenFolder.TabIndex = 3;
            buttonOpenFolder.Text = "Open folder";
            buttonOpenFolder.UseVisualStyleBackColor = true;
            buttonOpenFolder.Click += new EventHandler(buttonOpenFolder_Click);

            // listRows
            listRows.BorderStyle = BorderStyle.FixedSingle;
            listRows.Dock = DockStyle.Fill;
            listRows.FullRowSelect = true;
            listRows.GridLines = true;
            listRows.MultiSelect = false;
            listRows.Name = "listRows";
            listRows.TabIndex = 2;
            listRows.UseCompatibleStateImageBehavior = false;
            listRows.View = View.Details;

            // sketchBox
            sketchBox.Dock = DockStyle.Bottom;
            sketchBox.Name = "sketchBox";
            sketchBox.Size = new Size(440, 160);
            sketchBox.TabIndex = 4;
            sketchBox.TabStop = false;

            // tableStatus
            tableStatus.AutoSize = true;
            tableStatus.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableStatus.BackColor = SystemColors.Control;
            tableStatus.ColumnCount = 1;
            tableStatus.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableStatus.Controls.Add(labelStatus, 0, 0);
            tableStatus.Dock = DockStyle.Bottom;
            tableStatus.Name = "tableStatus";
            tableStatus.RowCount = 1;
            tableStatus.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableStatus.TabIndex = 3;

            // labelStatus
            labelStatus.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            labelStatus.AutoSize = true;
            labelStatus.ForeColor = SystemColors.GrayText;
            labelStatus.Margin = new Padding(0);
            labelStatus.Name = "labelStatus";
            labelStatus.Padding = new Padding(8, 4, 8, 4);
            labelStatus.TabIndex = 0;

            // TablesPanelUc
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            BackColor = Color.White;
            Controls.Add(listRows);
            Controls.Add(sketchBox);
            Controls.Add(tableStatus);
            Controls.Add(tableTop);
            Controls.Add(panelHeader);
            Name = "TablesPanelUc";
            Size = new Size(440, 520);
            panelHeader.ResumeLayout(false);
            tableTop.ResumeLayout(false);
            tableTop.PerformLayout();
            tableFilter.ResumeLayout(false);
            tableFilter.PerformLayout();
            tableStatus.ResumeLayout(false);
            tableStatus.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
