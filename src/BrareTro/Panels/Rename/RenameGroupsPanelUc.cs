/*
 * Lists the naming profiles held in ShellSettings in a read-only grid, one row per profile in list
 * order, and shows the selected profile's sample names below it. The company and project code
 * boxes write into the settings, save them and rebuild the grid on every text change. Add and Edit
 * open NamingProfileEditorDialog and reload on OK, while Delete removes the selected profile and
 * saves. Grid row index is used directly as the index into NamingProfiles, so the rows are rebuilt
 * whenever the list changes. The _loading flag mutes the text and selection handlers while fields
 * or rows are filled by code.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using BrareTro.Settings;
using BrareTro.Ui;

namespace BrareTro.Panels.Rename
{
    /// <summary>
    /// Profile manager: each row is a NamingProfile (own segments, suffix and defaults).
    /// </summary>
    public sealed class RenameGroupsPanelUc : UserControl
    {
        private const string ColumnName = "name";
        private const string ColumnMirror = "mirror";
        private const string ColumnRevision = "revision";
        private const string ColumnDrawings = "drawings";
        private const string ColumnStandard = "standard";
        private const string ColumnSegments = "segments";
        private const string ColumnPreview = "preview";

        private readonly ShellSettings _settings;
        /// <summary>
        /// True while the code boxes or grid rows are filled by code, so codes_TextChanged does not
        /// save and reload in a loop and grid_SelectionChanged does not rebuild the preview for
        /// each added row.
        /// </summary>
        private bool _loading;

        private IContainer components;
        private FlowLayoutPanel flowButtons;
        private ThemedButton buttonAdd;
        private ThemedButton buttonDelete;
        private ThemedButton buttonEdit;
        private ThemedGrid grid;
        private SectionBox groupNext;
        private Label labelNextName;
        private TableLayoutPanel tableHelp;
        private Label labelHelp;
        private TableLayoutPanel tableCodes;
        private Label labelCompany;
        private ThemedTextBox textCompany;
        private Label labelProject;
        private ThemedTextBox textProject;

        /// <summary>
        /// Leaves _settings null and builds no columns; in that state Reload returns at once and
        /// the grid stays empty.
        /// </summary>
        public RenameGroupsPanelUc()
        {
            InitializeComponent();
        }

        public RenameGroupsPanelUc(ShellSettings settings) : this()
        {
            _settings = settings;
            // Setting Text raises TextChanged, which without the flag would write the codes back,
            // save and call Reload before any columns exist.
            _loading = true;
            textCompany.Text = _settings.RenameCompanyCode ?? string.Empty;
            textProject.Text = _settings.RenameProjectCode ?? string.Empty;
            _loading = false;
            // Columns must exist before Reload, because Rows.Add maps its values to columns by
            // position.
            BuildGridColumns();
            grid.DoubleClick += (s, e) => EditSelectedProfile();
            Reload();
        }

        private void BuildGridColumns()
        {
            grid.Columns.Clear();
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            grid.Columns.Add(Column(ColumnName, UiLanguage.T("Profile"), 120, readOnly: true));
            grid.Columns.Add(Column(ColumnMirror, UiLanguage.T("Mirror"), 50, readOnly: true));
            grid.Columns.Add(Column(ColumnRevision, UiLanguage.T("Revision"), 50, readOnly: true));
            grid.Columns.Add(Column(ColumnDrawings, UiLanguage.T("Drawings"), 55, readOnly: true));
            grid.Columns.Add(Column(ColumnStandard, UiLanguage.T("Standard"), 55, readOnly: true));
            grid.Columns.Add(Column(ColumnSegments, UiLanguage.T("Segments"), 55, readOnly: true));
            grid.Columns.Add(Column(ColumnPreview, UiLanguage.T("Sample Part Name"), 140, readOnly: true));

            foreach (DataGridViewColumn c in grid.Columns)
            {
                // Only the name and preview columns share spare width, with a scaled minimum of
                // 90; the rest size to their cells, so FillWeight only weighs those two against
                // each other (120 to 140).
                var grow = c.Name == ColumnName || c.Name == ColumnPreview;
                c.AutoSizeMode = grow
                    ? DataGridViewAutoSizeColumnMode.Fill
                    : DataGridViewAutoSizeColumnMode.AllCells;
                if (grow) c.MinimumWidth = UiScale.Scale(90);
            }

            // Moves the sample column to second place on screen only; Rows.Add values still follow
            // the Columns order (name, mirror, revision, ...).
            grid.Columns[ColumnPreview].DisplayIndex = 1;
        }

        private static DataGridViewColumn Column(string name, string header, int weight, bool readOnly)
        {
            var c = new DataGridViewTextBoxColumn
            {
                Name = name,
                HeaderText = header,
                FillWeight = weight,
                ReadOnly = readOnly
            };
            var style = new DataGridViewCellStyle();
            // Read-only columns are drawn in Theme.Sub; every column built here is read-only.
            if (readOnly) style.ForeColor = Theme.Sub;
            c.DefaultCellStyle = style;
            return c;
        }

        public void Reload()
        {
            if (_settings == null) return;

            _loading = true;
            try
            {
                grid.Rows.Clear();
                // Rows are added in list order so that row index equals list index, which
                // SelectedProfile, SelectProfile and buttonDelete_Click rely on.
                foreach (var profile in _settings.NamingProfiles)
                {
                    var sample = profile.GenerateSampleNames(
                        _settings.RenameCompanyCode,
                        _settings.RenameProjectCode);
                    // Uses the sample under the translated "Part" key, or "-" when the profile
                    // yields no such entry.
                    var sampleName = sample.ContainsKey(UiLanguage.T("Part")) ? sample[UiLanguage.T("Part")] : "-";

                    // The revision cell shows the suffix followed by "01", so a suffix of "R"
                    // shows "R01"; a null or empty suffix shows "-".
                    grid.Rows.Add(
                        profile.Name,
                        profile.MirrorSuffix,
                        string.IsNullOrEmpty(profile.RevisionSuffix) ? "-" : profile.RevisionSuffix + "01",
                        profile.IncludeDrawings ? UiLanguage.T("Yes") : UiLanguage.T("No"),
                        profile.AllowStandardParts ? UiLanguage.T("Yes") : UiLanguage.T("No"),
                        profile.Segments.Count.ToString(),
                        sampleName);
                }
            }
            finally
            {
                _loading = false;
            }

            // Runs after _loading is cleared, since the SelectionChanged events raised while rows
            // were added were ignored.
            ShowSelectedPreview();
        }

        private void grid_SelectionChanged(object sender, EventArgs e)
        {
            if (_loading) return;
            ShowSelectedPreview();
        }

        private void codes_TextChanged(object sender, EventArgs e)
        {
            if (_loading || _settings == null) return;

            // Both codes are trimmed, saved and pushed into every row's sample on each keystroke.
            _settings.RenameCompanyCode = textCompany.Text.Trim();
            _settings.RenameProjectCode = textProject.Text.Trim();
            _settings.Save();
            Reload();
        }

        private void grid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
        }

        private void ShowSelectedPreview()
        {
            var profile = SelectedProfile;
            if (profile == null)
            {
                // No selection, or no settings, falls back to the same dash the designer sets.
                labelNextName.Text = "—";
                return;
            }

            var sample = profile.GenerateSampleNames(
                _settings.RenameCompanyCode,
                _settings.RenameProjectCode);
            var sb = new StringBuilder();
            // One "key: value" line per sample entry; TrimEnd drops the line break left by the
            // last AppendLine.
            foreach (var pair in sample) sb.AppendLine(UiLanguage.F("{0}: {1}", pair.Key, pair.Value));
            labelNextName.Text = sb.ToString().TrimEnd();
        }

        private NamingProfile SelectedProfile
        {
            get
            {
                // With FullRowSelect the first selected row stands for the profile; an index
                // outside the list yields null instead of throwing.
                if (_settings == null || grid.SelectedRows.Count == 0) return null;
                var index = grid.SelectedRows[0].Index;
                if (index < 0 || index >= _settings.NamingProfiles.Count) return null;
                return _settings.NamingProfiles[index];
            }
        }

        private void buttonAdd_Click(object sender, EventArgs e)
        {
            // A null id with createNew set; after OK the selection moves to whichever profile
            // ActiveNamingProfileId names.
            using (var dialog = new NamingProfileEditorDialog(_settings, null, createNew: true))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    Reload();
                    SelectProfile(_settings.ActiveNamingProfileId);
                }
            }
        }

        private void buttonEdit_Click(object sender, EventArgs e)
        {
            EditSelectedProfile();
        }

        private void EditSelectedProfile()
        {
            var profile = SelectedProfile;
            // With no selection a null id is passed; after OK the profile is found again by id,
            // because Reload rebuilds every row.
            using (var dialog = new NamingProfileEditorDialog(_settings, profile?.Id, createNew: false))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    Reload();
                    SelectProfile(profile?.Id);
                }
            }
        }

        private void SelectProfile(string id)
        {
            if (string.IsNullOrEmpty(id) || _settings == null) return;
            // Ids match ordinal and case-insensitive; the found index must also exist among the
            // grid rows.
            var index = _settings.NamingProfiles.FindIndex(p =>
                string.Equals(p.Id, id, StringComparison.OrdinalIgnoreCase));
            if (index < 0 || index >= grid.Rows.Count) return;
            grid.ClearSelection();
            grid.Rows[index].Selected = true;
            // Setting CurrentCell moves the grid's current row too, so keyboard navigation starts
            // from the selected profile.
            grid.CurrentCell = grid.Rows[index].Cells[0];
        }

        private void buttonDelete_Click(object sender, EventArgs e)
        {
            // The last remaining profile cannot be deleted; the same message appears when there
            // are no settings.
            if (_settings == null || _settings.NamingProfiles.Count <= 1)
            {
                MessageBox.Show(this, UiLanguage.T("At least one profile must remain."),
                    UiLanguage.T("Naming Profiles"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            var index = grid.SelectedRows.Count > 0
                ? grid.SelectedRows[0].Index
                : -1;
            if (index < 0 || index >= _settings.NamingProfiles.Count) return;

            var name = _settings.NamingProfiles[index].Name;
            if (MessageBox.Show(this, UiLanguage.F("Delete profile \"{0}\"?", name),
                    UiLanguage.T("Confirm Delete"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }

            // Removes by the row index, which equals the list index; Save and Reload then rebuild
            // the rows so later indices stay aligned.
            _settings.NamingProfiles.RemoveAt(index);
            _settings.Save();
            Reload();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Docking follows reverse Controls order: flowButtons and tableCodes stack at the top,
        /// tableHelp and groupNext at the bottom, and the grid fills what is left.
        /// </summary>
        private void InitializeComponent()
        {
            this.flowButtons = new FlowLayoutPanel();
            this.buttonAdd = new ThemedButton();
            this.buttonDelete = new ThemedButton();
            this.buttonEdit = new ThemedButton();
            this.grid = new ThemedGrid();
            this.groupNext = new SectionBox();
            this.labelNextName = new Label();
            this.tableHelp = new TableLayoutPanel();
            this.labelHelp = new Label();
            this.tableCodes = new TableLayoutPanel();
            this.labelCompany = new Label();
            this.textCompany = new ThemedTextBox();
            this.labelProject = new Label();
            this.textProject = new ThemedTextBox();
            this.flowButtons.SuspendLayout();
            this.tableCodes.SuspendLayout();
            this.groupNext.SuspendLayout();
            ((ISupportInitialize)this.grid).BeginInit();
            this.tableHelp.SuspendLayout();
            this.SuspendLayout();
            //
            // flowButtons
            //
            this.flowButtons.AutoSize = true;
            this.flowButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.flowButtons.Dock = DockStyle.Top;
            this.flowButtons.WrapContents = true;
            this.flowButtons.BackColor = SystemColors.Control;
            this.flowButtons.Controls.Add(this.buttonAdd);
            this.flowButtons.Controls.Add(this.buttonEdit);
            this.flowButtons.Controls.Add(this.buttonDelete);
            this.flowButtons.Name = "flowButtons";
            this.flowButtons.Padding = new Padding(8, 8, 8, 4);
            this.flowButtons.Size = new Size(420, 36);
            this.flowButtons.TabIndex = 0;
            //
            // buttonAdd
            //
            this.buttonAdd.AutoSize = true;
            this.buttonAdd.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.buttonAdd.Margin = new Padding(0, 0, 8, 0);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Glyph = "\uE710";
            this.buttonAdd.Primary = true;
            this.buttonAdd.Size = new Size(90, 26);
            this.buttonAdd.TabIndex = 0;
            this.buttonAdd.Text = "Add profile";
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new EventHandler(this.buttonAdd_Click);
            //
            // buttonEdit
            //
            this.buttonEdit.AutoSize = true;
            this.buttonEdit.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.buttonEdit.Margin = new Padding(0, 0, 8, 0);
            this.buttonEdit.Name = "buttonEdit";
            this.buttonEdit.Glyph = "\uE70F";
            this.buttonEdit.Size = new Size(96, 26);
            this.buttonEdit.TabIndex = 2;
            this.buttonEdit.Text = "Edit Profile...";
            this.buttonEdit.UseVisualStyleBackColor = true;
            this.buttonEdit.Click += new EventHandler(this.buttonEdit_Click);
            //
            // buttonDelete
            //
            this.buttonDelete.AutoSize = true;
            this.buttonDelete.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.buttonDelete.Margin = new Padding(0);
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Glyph = "\uE74D";
            this.buttonDelete.Size = new Size(74, 26);
            this.buttonDelete.TabIndex = 1;
            this.buttonDelete.Text = "Delete";
            this.buttonDelete.UseVisualStyleBackColor = true;
            this.buttonDelete.Click += new EventHandler(this.buttonDelete_Click);
            //
            // grid
            //
            this.grid.AllowUserToAddRows = false;
            this.grid.AllowUserToDeleteRows = false;
            this.grid.Dock = DockStyle.Fill;
            this.grid.BorderStyle = BorderStyle.FixedSingle;
            this.grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.grid.EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2;
            this.grid.Name = "grid";
            this.grid.RowHeadersVisible = false;
            this.grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.grid.Size = new Size(408, 268);
            this.grid.TabIndex = 1;
            this.grid.CellEndEdit += new DataGridViewCellEventHandler(this.grid_CellEndEdit);
            this.grid.SelectionChanged += new EventHandler(this.grid_SelectionChanged);
            //
            // groupNext
            //
            this.groupNext.AutoSize = true;
            this.groupNext.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.groupNext.Dock = DockStyle.Bottom;
            this.groupNext.Controls.Add(this.labelNextName);
            this.groupNext.Name = "groupNext";
            this.groupNext.Size = new Size(408, 56);
            this.groupNext.TabIndex = 2;
            this.groupNext.TabStop = false;
            this.groupNext.Text = "Sample names for the selected profile";
            //
            // labelNextName
            //
            this.labelNextName.AutoSize = true;
            this.labelNextName.Dock = DockStyle.Top;
            this.labelNextName.Font = new Font("Segoe UI", 12f, FontStyle.Bold);
            this.labelNextName.Name = "labelNextName";
            this.labelNextName.Size = new Size(388, 28);
            this.labelNextName.TabIndex = 0;
            this.labelNextName.Text = "—";
            //
            // labelHelp
            //
            this.labelHelp.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.labelHelp.AutoSize = true;
            this.labelHelp.Margin = new Padding(0);
            this.labelHelp.ForeColor = SystemColors.GrayText;
            this.labelHelp.Name = "labelHelp";
            this.labelHelp.Size = new Size(408, 46);
            this.labelHelp.TabIndex = 3;
            this.labelHelp.Text = "Company and project codes fill those segments in every profile; left empty, the segment keeps its own value. Double-click a profile to edit its segments and suffixes.";
            //
            // tableHelp
            //
            this.tableHelp.AutoSize = true;
            this.tableHelp.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableHelp.ColumnCount = 1;
            this.tableHelp.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            this.tableHelp.Controls.Add(this.labelHelp, 0, 0);
            this.tableHelp.Dock = DockStyle.Bottom;
            this.tableHelp.Name = "tableHelp";
            this.tableHelp.Padding = new Padding(8, 4, 8, 8);
            this.tableHelp.RowCount = 1;
            this.tableHelp.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableHelp.TabIndex = 3;
            //
            // tableCodes
            //
            this.tableCodes.AutoSize = true;
            this.tableCodes.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableCodes.ColumnCount = 2;
            this.tableCodes.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            this.tableCodes.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            this.tableCodes.Controls.Add(this.labelCompany, 0, 0);
            this.tableCodes.Controls.Add(this.textCompany, 1, 0);
            this.tableCodes.Controls.Add(this.labelProject, 0, 1);
            this.tableCodes.Controls.Add(this.textProject, 1, 1);
            this.tableCodes.Dock = DockStyle.Top;
            this.tableCodes.Name = "tableCodes";
            this.tableCodes.Padding = new Padding(8, 4, 8, 4);
            this.tableCodes.RowCount = 2;
            this.tableCodes.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableCodes.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableCodes.TabIndex = 4;
            //
            // labelCompany
            //
            this.labelCompany.Anchor = AnchorStyles.Left;
            this.labelCompany.AutoSize = true;
            this.labelCompany.Margin = new Padding(0, 0, 8, 4);
            this.labelCompany.Name = "labelCompany";
            this.labelCompany.TabIndex = 0;
            this.labelCompany.Text = "Company code";
            //
            // textCompany
            //
            this.textCompany.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.textCompany.Margin = new Padding(0, 0, 0, 4);
            this.textCompany.MinimumSize = new Size(80, 0);
            this.textCompany.Name = "textCompany";
            this.textCompany.Size = new Size(300, 23);
            this.textCompany.TabIndex = 1;
            this.textCompany.TextChanged += new EventHandler(this.codes_TextChanged);
            //
            // labelProject
            //
            this.labelProject.Anchor = AnchorStyles.Left;
            this.labelProject.AutoSize = true;
            this.labelProject.Margin = new Padding(0, 0, 8, 0);
            this.labelProject.Name = "labelProject";
            this.labelProject.TabIndex = 2;
            this.labelProject.Text = "Project code";
            //
            // textProject
            //
            this.textProject.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.textProject.Margin = new Padding(0);
            this.textProject.MinimumSize = new Size(80, 0);
            this.textProject.Name = "textProject";
            this.textProject.Size = new Size(300, 23);
            this.textProject.TabIndex = 3;
            this.textProject.TextChanged += new EventHandler(this.codes_TextChanged);
            //
            // RenameGroupsPanelUc
            //
            this.AutoScaleDimensions = new SizeF(96f, 96f);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.Font = new Font("Segoe UI", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.BackColor = Color.White;
            this.Controls.Add(this.grid);
            this.Controls.Add(this.groupNext);
            this.Controls.Add(this.tableHelp);
            this.Controls.Add(this.tableCodes);
            this.Controls.Add(this.flowButtons);
            this.MinimumSize = new Size(320, 300);
            this.Name = "RenameGroupsPanelUc";
            this.Size = new Size(420, 426);
            this.flowButtons.ResumeLayout(false);
            this.groupNext.ResumeLayout(false);
            ((ISupportInitialize)this.grid).EndInit();
            this.tableHelp.ResumeLayout(false);
            this.tableHelp.PerformLayout();
            this.tableCodes.ResumeLayout(false);
            this.tableCodes.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
