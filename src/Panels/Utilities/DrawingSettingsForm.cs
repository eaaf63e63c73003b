/*
 * A modal dialog that edits a clone of the shell settings for drawing templates, sheet format,
 * laser export, the manufacturing pack and printed labels. The constructor fills the combo boxes
 * and grid columns, then LoadFromWorking copies the clone into the controls. OK runs Accept, which
 * checks the three template paths, copies every control back into the clone, and closes with
 * DialogResult.OK; the caller then reads Result. FitGroups and FitHeight size the group boxes and
 * the window, and they run again on resize, tab change, load and first show. Combo item order must
 * stay aligned with PaperValues and PrecisionValues.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using BrareTro.Backend;
using BrareTro.Backend.AutoDrawing;
using BrareTro.Settings;
using BrareTro.Ui;

namespace BrareTro.Panels.Utilities
{
    /// <summary>
    /// Everything the Drawing button needs to know: the three IDW templates, the sheet format, how many decimals the
    /// dimensions are written with, whether a view becomes a hole table, the laser export, and the words it prints.
    /// </summary>
    public sealed class DrawingSettingsForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// The clone every edit lands in; only Accept writes to it, so the caller's object is left
        /// alone when the dialog is cancelled.
        /// </summary>
        private readonly ShellSettings _working;
        /// <summary>
        /// Start folder for Browse when the text box has no existing file; null becomes empty,
        /// which Directory.Exists rejects, so the dialog opens in its own default folder.
        /// </summary>
        private readonly string _templatesFolder;

        private System.ComponentModel.IContainer components = null;
        private TableLayoutPanel tableRoot;
        private TabControl tabs;
        private TabPage tabDrawing;
        private TableLayoutPanel tableDrawing;
        private SectionBox groupTemplates;
        private TableLayoutPanel tableTemplates;
        private Label labelPart;
        private ThemedTextBox textPart;
        private ThemedButton buttonPart;
        private Label labelAssembly;
        private ThemedTextBox textAssembly;
        private ThemedButton buttonAssembly;
        private Label labelLaserTemplate;
        private ThemedTextBox textLaser;
        private ThemedButton buttonLaser;
        private Label labelTemplatesHint;
        private Label labelTemplatesError;
        private SectionBox groupSheet;
        private TableLayoutPanel tableSheet;
        private Label labelPaper;
        private ThemedComboBox comboPaper;
        private Label labelPrecision;
        private ThemedComboBox comboPrecision;
        private Label labelHoleTable;
        private NumericUpDown numericHoleTable;
        private Label labelSheetHint;
        private ToggleSwitch checkDrawBoughtIn;
        private SectionBox groupLaserSheet;
        private TableLayoutPanel tableLaserSheet;
        private ThemedRadio radioSecondSheet;
        private ThemedRadio radioSeparateIdw;
        private FlowLayoutPanel flowStock;
        private Label labelStock;
        private NumericUpDown numericStockWidth;
        private Label labelBy;
        private NumericUpDown numericStockHeight;
        private Label labelMm;
        private Label labelStockHint;
        private TabPage tabLabels;
        private TabPage tabLaser;
        private TableLayoutPanel tableLaser;
        private SectionBox groupLaserFiles;
        private TableLayoutPanel tableLaserFiles;
        private SectionBox groupLaserName;
        private TableLayoutPanel tableLaserName;
        private SectionBox groupLaserText;
        private TableLayoutPanel tableLaserText;
        private SectionBox groupLaserLines;
        private SectionBox groupPack;
        private TableLayoutPanel tablePack;
        private ToggleSwitch checkPackSkipStandard;
        private TableLayoutPanel tableLaserLines;
        private ThemedRadio radioOneFolder;
        private ThemedRadio radioThicknessFolders;
        private ThemedRadio radioNestingDwg;
        private ToggleSwitch checkSuffixThickness;
        private ToggleSwitch checkSuffixQuantity;
        private ToggleSwitch checkTextPartNumber;
        private ToggleSwitch checkTextMaterial;
        private ToggleSwitch checkTextThickness;
        private ToggleSwitch checkTextQuantity;
        private ToggleSwitch checkTextScale;
        private ToggleSwitch checkBendLines;
        private Label labelLaserFilesHint;
        private Label labelLaserTextHint;
        private TableLayoutPanel tableLabels;
        private Label labelLabelsHint;
        private ThemedGrid gridLabels;
        private ThemedButton buttonLabelDefaults;
        private FlowLayoutPanel flowButtons;
        private ThemedButton buttonOk;
        private ThemedButton buttonCancel;

        public DrawingSettingsForm(BrareTro.Settings.ShellSettings settings, string templatesFolder)
        {
            if (settings == null) throw new ArgumentNullException("settings");
            _working = settings.Clone();
            _templatesFolder = templatesFolder ?? string.Empty;
            InitializeComponent();
            // The error label hides itself when its text is empty, and the groups are re-fitted
            // because showing or hiding it changes the table's height.
            labelTemplatesError.TextChanged += delegate
            {
                labelTemplatesError.Visible = labelTemplatesError.Text.Length > 0;
                FitGroups();
            };

            // Item order matches PaperValues: index 0, the template's own sheet, stores an empty
            // string.
            comboPaper.Items.AddRange(new object[]
            {
                UiLanguage.T("Template's own sheet"), "A4", "A3", "A2", "A1", "A0"
            });
            // Item order matches PrecisionValues: index 0 stores -1 and index k stores k-1
            // decimals, so "2  (12.50)" at index 3 stores 2.
            comboPrecision.Items.AddRange(new object[]
            {
                UiLanguage.T("As generated"), "0  (12)", "1  (12.5)", "2  (12.50)", "3  (12.500)", "4  (12.5000)"
            });

            // The columns must exist and the combos must be filled before LoadFromWorking adds
            // rows of three values and sets SelectedIndex.
            BuildLabelColumns();
            LoadFromWorking();

            buttonPart.Click += delegate { Browse(textPart, UiLanguage.T("Part drawing template")); };
            buttonAssembly.Click += delegate { Browse(textAssembly, UiLanguage.T("Assembly drawing template")); };
            buttonLaser.Click += delegate { Browse(textLaser, UiLanguage.T("Laser drawing template")); };
            buttonLabelDefaults.Click += delegate
            {
                // Only blanks the Your text cells; Accept drops blank cells, so every label falls
                // back to its default once OK is pressed.
                foreach (DataGridViewRow row in gridLabels.Rows) row.Cells["text"].Value = string.Empty;
            };
            // buttonOk has DialogResult None, so a click or Enter does not close the form by
            // itself; Accept closes it only when the paths pass.
            buttonOk.Click += delegate { Accept(); };
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;

            // Page width changes the wrapped hint labels' height, so the boxes are re-fitted on
            // resize and on tab switch.
            tableDrawing.SizeChanged += delegate { FitGroups(); };
            tableLaser.SizeChanged += delegate { FitGroups(); };
            tabs.SelectedIndexChanged += delegate { FitGroups(); };

            UiScale.Apply(this);
            // Runs after UiScale.Apply so the heights are measured on the controls as they stand
            // after that call.
            FitGroups();
        }

        // Each group box is made as tall as its table needs at the width the page gives it.
        private void FitGroups()
        {
            foreach (KeyValuePair<GroupBox, TableLayoutPanel> g in new[]
            {
                new KeyValuePair<GroupBox, TableLayoutPanel>(groupTemplates, tableTemplates),
                new KeyValuePair<GroupBox, TableLayoutPanel>(groupSheet, tableSheet),
                new KeyValuePair<GroupBox, TableLayoutPanel>(groupLaserSheet, tableLaserSheet),
                new KeyValuePair<GroupBox, TableLayoutPanel>(groupLaserFiles, tableLaserFiles),
                new KeyValuePair<GroupBox, TableLayoutPanel>(groupLaserName, tableLaserName),
                new KeyValuePair<GroupBox, TableLayoutPanel>(groupLaserText, tableLaserText),
                new KeyValuePair<GroupBox, TableLayoutPanel>(groupLaserLines, tableLaserLines),
                new KeyValuePair<GroupBox, TableLayoutPanel>(groupPack, tablePack)
            })
            {
                GroupBox box = g.Key;
                // The hidden tab page can report a smaller client width, so the wider of the two
                // pages is used for every box.
                int width = Math.Max(tableDrawing.ClientSize.Width, tableLaser.ClientSize.Width);
                // Border and padding the box spends horizontally; for example a box 500 wide with
                // a 484-wide display area gives 16, and a page 520 wide with no margin leaves a
                // 504 column for the table.
                int chrome = box.Width - box.DisplayRectangle.Width;
                int column = Math.Max(1, width - box.Margin.Horizontal - chrome);
                int overhead = box.Height - box.DisplayRectangle.Height;
                // The table's preferred height at that column width, including wrapped label
                // lines, plus the box's vertical border and padding.
                int height = g.Value.GetPreferredSize(new Size(column, 0)).Height + overhead;
                if (box.Height != height) box.Height = height;
            }
        }

        // The window grows so the tallest page fits, but no taller than the screen; the page scrolls for the rest.
        private void FitHeight()
        {
            int content = 0;
            foreach (TableLayoutPanel t in new[] { tableDrawing, tableLaser })
            {
                // Adds each child's height and vertical margin to the page padding; the tallest of
                // the two pages is kept.
                int h = t.Padding.Vertical;
                foreach (Control c in t.Controls) h += c.Height + c.Margin.Vertical;
                content = Math.Max(content, h);
            }
            // Before the first real layout the client width is still tiny, so measuring now would
            // grow the window for nothing.
            if (tableDrawing.ClientSize.Width < 200) return;       // not laid out yet
            int missing = content - tableDrawing.ClientSize.Height;
            if (missing <= 0) return;
            int screen = Screen.FromControl(this).WorkingArea.Height;
            // Grows by the shortfall but not past the screen's working-area height; for example
            // Height 560 with 200 missing gives 760 on a 1040 screen and 700 on a 700 screen.
            // Math.Max keeps an already taller window from shrinking.
            Height = Math.Min(Height + missing, Math.Max(Height, screen));
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Forces layout so the client sizes are real before fitting; OnShown repeats the fit
            // once the window is on screen.
            PerformLayout();
            tableRoot.PerformLayout();
            FitGroups();
            FitHeight();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            FitGroups();
            FitHeight();
        }

        /// <summary>
        /// The edited clone; its fields hold the dialog's choices only after DialogResult.OK, since
        /// a cancelled dialog never reaches the writes in Accept.
        /// </summary>
        public ShellSettings Result { get { return _working; } }

        // One row per place BrareTro writes a word. The text box is blank when the default stands.
        private void BuildLabelColumns()
        {
            // The column names "where", "default" and "text" are looked up by name in the Restore
            // defaults handler and in Accept; "text" caps input at 60 characters.
            gridLabels.Columns.Add(new System.Windows.Forms.DataGridViewTextBoxColumn
            {
                Name = "where",
                HeaderText = UiLanguage.T("Where"),
                ReadOnly = true,
                FillWeight = 150
            });
            gridLabels.Columns.Add(new System.Windows.Forms.DataGridViewTextBoxColumn
            {
                Name = "default",
                HeaderText = UiLanguage.T("Default"),
                ReadOnly = true,
                FillWeight = 80
            });
            gridLabels.Columns.Add(new System.Windows.Forms.DataGridViewTextBoxColumn
            {
                Name = "text",
                HeaderText = UiLanguage.T("Your text"),
                FillWeight = 100,
                MaxInputLength = 60
            });
        }

        private void LoadFromWorking()
        {
            textPart.Text = _working.DrawingTemplatePath ?? string.Empty;
            textAssembly.Text = _working.DrawingAssemblyTemplatePath ?? string.Empty;
            textLaser.Text = _working.DrawingLaserTemplatePath ?? string.Empty;

            // Case-insensitive match; a null, empty or unknown paper size matches index 0 or gives
            // -1, which Math.Max turns into index 0, the template's own sheet.
            int paper = Array.FindIndex(PaperValues, v => string.Equals(v, _working.DrawingPaperSize ?? string.Empty,
                StringComparison.OrdinalIgnoreCase));
            comboPaper.SelectedIndex = Math.Max(0, paper);

            // A stored precision outside -1..4, such as 7, gives -1 and falls back to "As
            // generated".
            int precision = Array.IndexOf(PrecisionValues, _working.DrawingPrecision);
            comboPrecision.SelectedIndex = Math.Max(0, precision);

            // NumericUpDown.Value throws when given a value outside Minimum..Maximum, so stored
            // numbers are clamped first; a stock width of 50 shows as 100 and 9000 as 6000.
            numericHoleTable.Value = Clamp(_working.DrawingHoleTableMinHoles, numericHoleTable);

            checkDrawBoughtIn.Checked = _working.DrawingDrawBoughtInParts;
            // Both radios are set explicitly so exactly one of the pair is on.
            radioSeparateIdw.Checked = _working.DrawingLaserSheetSeparate;
            radioSecondSheet.Checked = !_working.DrawingLaserSheetSeparate;
            numericStockWidth.Value = Clamp(_working.DrawingStockWidthMm, numericStockWidth);
            numericStockHeight.Value = Clamp(_working.DrawingStockHeightMm, numericStockHeight);

            LaserExportOptions laser = LaserExportOptions.From(_working);
            // Each radio is checked by comparing the stored method; Accept turns a state with no
            // radio checked into OneFolder.
            radioOneFolder.Checked = laser.Method == LaserFileMethod.OneFolder;
            radioThicknessFolders.Checked = laser.Method == LaserFileMethod.ThicknessFolders;
            radioNestingDwg.Checked = laser.Method == LaserFileMethod.NestingDwg;
            checkSuffixThickness.Checked = laser.SuffixThickness;
            checkSuffixQuantity.Checked = laser.SuffixQuantity;
            checkTextPartNumber.Checked = laser.TextPartNumber;
            checkTextMaterial.Checked = laser.TextMaterial;
            checkTextThickness.Checked = laser.TextThickness;
            checkTextQuantity.Checked = laser.TextQuantity;
            checkTextScale.Checked = laser.TextScale;
            checkBendLines.Checked = laser.BendLines;

            checkPackSkipStandard.Checked = _working.PackSkipStandard;

            // Rows are rebuilt from DrawingLabels.All, and each row's Tag carries the label key
            // that Accept writes back under.
            gridLabels.Rows.Clear();
            foreach (DrawingLabel label in DrawingLabels.All)
            {
                string own;
                // TryGetValue leaves own null when the user has no override, and the cell then
                // shows empty.
                _working.DrawingLabels.TryGetValue(label.Key, out own);
                int row = gridLabels.Rows.Add(label.Description, label.DefaultText, own ?? string.Empty);
                gridLabels.Rows[row].Tag = label.Key;
            }
        }

        private static decimal Clamp(int value, NumericUpDown box)
        {
            return Math.Max(box.Minimum, Math.Min(box.Maximum, value));
        }

        /// <summary>
        /// Starts in the folder of the current file when it exists, otherwise in the templates
        /// folder; cancelling the file dialog leaves the text unchanged.
        /// </summary>
        private void Browse(TextBox target, string title)
        {
            using (var dlg = new OpenFileDialog())
            {
                dlg.Title = title;
                dlg.Filter = UiLanguage.T("Inventor drawing template (*.idw)|*.idw");
                dlg.CheckFileExists = true;
                string current = target.Text.Trim();
                if (current.Length > 0 && File.Exists(current))
                {
                    dlg.InitialDirectory = Path.GetDirectoryName(current);
                    dlg.FileName = Path.GetFileName(current);
                }
                else if (Directory.Exists(_templatesFolder))
                {
                    dlg.InitialDirectory = _templatesFolder;
                }
                if (dlg.ShowDialog(this) == DialogResult.OK) target.Text = dlg.FileName;
            }
        }

        /// <summary>
        /// Returns null when the path is acceptable: empty counts as unset; otherwise it must end
        /// in .idw and exist. "plate.dwg" yields "Part template must be an .idw file.".
        /// </summary>
        private static string Problem(string label, string path)
        {
            path = (path ?? string.Empty).Trim();
            if (path.Length == 0) return null;
            if (!path.EndsWith(".idw", StringComparison.OrdinalIgnoreCase))
                return label + " template must be an .idw file.";
            return File.Exists(path) ? null : label + " template not found: " + path;
        }

        private void Accept()
        {
            // The ?? chain reports only the first failing template, checked in Part, Assembly,
            // Laser order.
            string error = Problem("Part", textPart.Text)
                ?? Problem("Assembly", textAssembly.Text)
                ?? Problem("Laser", textLaser.Text);
            if (error != null)
            {
                // Shows the Drawing tab so the message is visible, and returns before anything is
                // written to the clone.
                tabs.SelectedTab = tabDrawing;
                labelTemplatesError.Text = error;
                return;
            }
            // Clearing the text hides the label through the TextChanged handler set in the
            // constructor.
            labelTemplatesError.Text = string.Empty;

            // Commits the cell still being edited, so text typed into the active cell is part of
            // the loop below.
            gridLabels.EndEdit();

            _working.DrawingTemplatePath = textPart.Text.Trim();
            _working.DrawingAssemblyTemplatePath = textAssembly.Text.Trim();
            _working.DrawingLaserTemplatePath = textLaser.Text.Trim();
            // Maps the combo index back through the parallel array; Math.Max guards against no
            // selection (-1).
            _working.DrawingPaperSize = PaperValues[Math.Max(0, comboPaper.SelectedIndex)];
            _working.DrawingPrecision = PrecisionValues[Math.Max(0, comboPrecision.SelectedIndex)];
            _working.DrawingHoleTableMinHoles = (int)numericHoleTable.Value;
            _working.DrawingDrawBoughtInParts = checkDrawBoughtIn.Checked;
            _working.DrawingLaserSheetSeparate = radioSeparateIdw.Checked;
            _working.DrawingStockWidthMm = (int)numericStockWidth.Value;
            _working.DrawingStockHeightMm = (int)numericStockHeight.Value;

            // Stored as the enum name; NestingDwg wins over ThicknessFolders, and no checked radio
            // becomes OneFolder.
            _working.LaserMethod = (radioNestingDwg.Checked ? LaserFileMethod.NestingDwg
                : radioThicknessFolders.Checked ? LaserFileMethod.ThicknessFolders
                : LaserFileMethod.OneFolder).ToString();
            _working.LaserSuffixThickness = checkSuffixThickness.Checked;
            _working.LaserSuffixQuantity = checkSuffixQuantity.Checked;
            _working.LaserTextPartNumber = checkTextPartNumber.Checked;
            _working.LaserTextMaterial = checkTextMaterial.Checked;
            _working.LaserTextThickness = checkTextThickness.Checked;
            _working.LaserTextQuantity = checkTextQuantity.Checked;
            _working.LaserTextScale = checkTextScale.Checked;
            _working.LaserBendLines = checkBendLines.Checked;

            _working.PackSkipStandard = checkPackSkipStandard.Checked;

            // Only non-empty trimmed overrides are kept, so a blank cell restores that label's
            // default.
            _working.DrawingLabels.Clear();
            foreach (DataGridViewRow row in gridLabels.Rows)
            {
                string text = Convert.ToString(row.Cells["text"].Value ?? string.Empty).Trim();
                if (text.Length > 0) _working.DrawingLabels[(string)row.Tag] = text;
            }

            // Closes only on this successful path, after every field has been written.
            DialogResult = DialogResult.OK;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the component container when one was created, then the base form's
            // resources.
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the control tree with layout suspended and resumes it at the end; the group boxes
        /// get their heights later from FitGroups.
        /// </summary>
        private void InitializeComponent()
        {
            tableRoot = new TableLayoutPanel();
            tabs = new TabControl();
            tabDrawing = new TabPage();
            tableDrawing = new TableLayoutPanel();
            groupTemplates = new SectionBox();
            tableTemplates = new TableLayoutPanel();
            labelPart = new Label();
            textPart = new ThemedTextBox();
            buttonPart = new ThemedButton();
            labelAssembly = new Label();
            textAssembly = new ThemedTextBox();
            buttonAssembly = new ThemedButton();
            labelLaserTemplate = new Label();
            textLaser = new ThemedTextBox();
            buttonLaser = new ThemedButton();
            labelTemplatesHint = new Label();
            labelTemplatesError = new Label();
            groupSheet = new SectionBox();
            tableSheet = new TableLayoutPanel();
            labelPaper = new Label();
            comboPaper = new ThemedComboBox();
            labelPrecision = new Label();
            comboPrecision = new ThemedComboBox();
            labelHoleTable = new Label();
            numericHoleTable = new NumericUpDown();
            labelSheetHint = new Label();
            checkDrawBoughtIn = new ToggleSwitch();
            groupLaserSheet = new SectionBox();
            tableLaserSheet = new TableLayoutPanel();
            radioSecondSheet = new ThemedRadio();
            radioSeparateIdw = new ThemedRadio();
            flowStock = new FlowLayoutPanel();
            labelStock = new Label();
            numericStockWidth = new NumericUpDown();
            labelBy = new Label();
            numericStockHeight = new NumericUpDown();
            labelMm = new Label();
            labelStockHint = new Label();
            tabLabels = new TabPage();
            tabLaser = new TabPage();
            tableLaser = new TableLayoutPanel();
            groupLaserFiles = new SectionBox();
            tableLaserFiles = new TableLayoutPanel();
            groupLaserName = new SectionBox();
            tableLaserName = new TableLayoutPanel();
            groupLaserText = new SectionBox();
            tableLaserText = new TableLayoutPanel();
            groupLaserLines = new SectionBox();
            groupPack = new SectionBox();
            tablePack = new TableLayoutPanel();
            checkPackSkipStandard = new ToggleSwitch();
            tableLaserLines = new TableLayoutPanel();
            radioOneFolder = new ThemedRadio();
            radioThicknessFolders = new ThemedRadio();
            radioNestingDwg = new ThemedRadio();
            checkSuffixThickness = new ToggleSwitch();
            checkSuffixQuantity = new ToggleSwitch();
            checkTextPartNumber = new ToggleSwitch();
            checkTextMaterial = new ToggleSwitch();
            checkTextThickness = new ToggleSwitch();
            checkTextQuantity = new ToggleSwitch();
            checkTextScale = new ToggleSwitch();
            checkBendLines = new ToggleSwitch();
            labelLaserFilesHint = new Label();
            labelLaserTextHint = new Label();
            tableLabels = new TableLayoutPanel();
            labelLabelsHint = new Label();
            gridLabels = new ThemedGrid();
            buttonLabelDefaults = new ThemedButton();
            flowButtons = new FlowLayoutPanel();
            buttonOk = new ThemedButton();
            buttonCancel = new ThemedButton();
            tableRoot.SuspendLayout();
            tabs.SuspendLayout();
            tabDrawing.SuspendLayout();
            tableDrawing.SuspendLayout();
            groupTemplates.SuspendLayout();
            tableTemplates.SuspendLayout();
            groupSheet.SuspendLayout();
            tableSheet.SuspendLayout();
            groupLaserSheet.SuspendLayout();
            tableLaserSheet.SuspendLayout();
            flowStock.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)numericStockWidth).BeginInit();
            ((System.ComponentModel.ISupportInitialize)numericStockHeight).BeginInit();
            tabLabels.SuspendLayout();
            tableLabels.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)gridLabels).BeginInit();
            flowButtons.SuspendLayout();
            SuspendLayout();
            //
            // tableRoot
            //
            tableRoot.ColumnCount = 1;
            tableRoot.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableRoot.Controls.Add(tabs, 0, 0);
            tableRoot.Controls.Add(flowButtons, 0, 1);
            tableRoot.Dock = DockStyle.Fill;
            tableRoot.Name = "tableRoot";
            tableRoot.Padding = new Padding(8);
            tableRoot.RowCount = 2;
            tableRoot.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableRoot.TabIndex = 0;
            //
            // tabs
            //
            tabs.Controls.Add(tabDrawing);
            tabs.Controls.Add(tabLabels);
            tabs.Controls.Add(tabLaser);
            tabs.Dock = DockStyle.Fill;
            tabs.Margin = new Padding(0, 0, 0, 8);
            tabs.Name = "tabs";
            tabs.SelectedIndex = 0;
            tabs.TabIndex = 0;
            //
            // tabDrawing
            //
            tabDrawing.Controls.Add(tableDrawing);
            tabDrawing.Name = "tabDrawing";
            tabDrawing.Padding = new Padding(8);
            tabDrawing.TabIndex = 0;
            tabDrawing.Text = "Drawing";
            tabDrawing.UseVisualStyleBackColor = true;
            //
            // tableDrawing
            //
            tableDrawing.AutoScroll = true;
            tableDrawing.ColumnCount = 1;
            tableDrawing.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableDrawing.Controls.Add(groupTemplates, 0, 0);
            tableDrawing.Controls.Add(groupSheet, 0, 1);
            tableDrawing.Controls.Add(groupLaserSheet, 0, 2);
            tableDrawing.Dock = DockStyle.Fill;
            tableDrawing.Margin = new Padding(0);
            tableDrawing.Name = "tableDrawing";
            tableDrawing.RowCount = 4;
            tableDrawing.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableDrawing.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableDrawing.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableDrawing.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableDrawing.TabIndex = 0;
            //
            // groupTemplates
            //
            groupTemplates.Controls.Add(tableTemplates);
            groupTemplates.Dock = DockStyle.Fill;
            groupTemplates.Margin = new Padding(0, 0, 0, 8);
            groupTemplates.Name = "groupTemplates";
            groupTemplates.Padding = new Padding(8);
            groupTemplates.TabIndex = 0;
            groupTemplates.TabStop = false;
            groupTemplates.Text = "Templates";
            //
            // tableTemplates
            //
            tableTemplates.AutoSize = true;
            tableTemplates.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableTemplates.ColumnCount = 3;
            tableTemplates.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableTemplates.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableTemplates.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableTemplates.Controls.Add(labelPart, 0, 0);
            tableTemplates.Controls.Add(textPart, 1, 0);
            tableTemplates.Controls.Add(buttonPart, 2, 0);
            tableTemplates.Controls.Add(labelAssembly, 0, 1);
            tableTemplates.Controls.Add(textAssembly, 1, 1);
            tableTemplates.Controls.Add(buttonAssembly, 2, 1);
            tableTemplates.Controls.Add(labelLaserTemplate, 0, 2);
            tableTemplates.Controls.Add(textLaser, 1, 2);
            tableTemplates.Controls.Add(buttonLaser, 2, 2);
            tableTemplates.Controls.Add(labelTemplatesHint, 0, 3);
            tableTemplates.SetColumnSpan(labelTemplatesHint, 3);
            tableTemplates.Controls.Add(labelTemplatesError, 0, 4);
            tableTemplates.SetColumnSpan(labelTemplatesError, 3);
            tableTemplates.Dock = DockStyle.Fill;
            tableTemplates.Name = "tableTemplates";
            tableTemplates.RowCount = 5;
            for (int i = 0; i < 5; i++) tableTemplates.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableTemplates.TabIndex = 0;
            //
            // labelPart
            //
            labelPart.Anchor = AnchorStyles.Left;
            labelPart.AutoSize = true;
            labelPart.Margin = new Padding(0, 4, 8, 4);
            labelPart.Name = "labelPart";
            labelPart.Text = "Part";
            //
            // textPart
            //
            textPart.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            textPart.Margin = new Padding(0, 4, 8, 4);
            textPart.MinimumSize = new Size(160, 0);
            textPart.Name = "textPart";
            textPart.TabIndex = 0;
            //
            // buttonPart
            //
            buttonPart.AutoSize = true;
            buttonPart.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            buttonPart.Margin = new Padding(0, 4, 0, 4);
            buttonPart.MinimumSize = new Size(32, 24);
            buttonPart.Name = "buttonPart";
            buttonPart.TabIndex = 1;
            buttonPart.Text = "...";
            buttonPart.UseVisualStyleBackColor = true;
            //
            // labelAssembly
            //
            labelAssembly.Anchor = AnchorStyles.Left;
            labelAssembly.AutoSize = true;
            labelAssembly.Margin = new Padding(0, 4, 8, 4);
            labelAssembly.Name = "labelAssembly";
            labelAssembly.Text = "Assembly";
            //
            // textAssembly
            //
            textAssembly.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            textAssembly.Margin = new Padding(0, 4, 8, 4);
            textAssembly.MinimumSize = new Size(160, 0);
            textAssembly.Name = "textAssembly";
            textAssembly.TabIndex = 2;
            //
            // buttonAssembly
            //
            buttonAssembly.AutoSize = true;
            buttonAssembly.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            buttonAssembly.Margin = new Padding(0, 4, 0, 4);
            buttonAssembly.MinimumSize = new Size(32, 24);
            buttonAssembly.Name = "buttonAssembly";
            buttonAssembly.TabIndex = 3;
            buttonAssembly.Text = "...";
            buttonAssembly.UseVisualStyleBackColor = true;
            //
            // labelLaserTemplate
            //
            labelLaserTemplate.Anchor = AnchorStyles.Left;
            labelLaserTemplate.AutoSize = true;
            labelLaserTemplate.Margin = new Padding(0, 4, 8, 4);
            labelLaserTemplate.Name = "labelLaserTemplate";
            labelLaserTemplate.Text = "Laser";
            //
            // textLaser
            //
            textLaser.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            textLaser.Margin = new Padding(0, 4, 8, 4);
            textLaser.MinimumSize = new Size(160, 0);
            textLaser.Name = "textLaser";
            textLaser.TabIndex = 4;
            //
            // buttonLaser
            //
            buttonLaser.AutoSize = true;
            buttonLaser.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            buttonLaser.Margin = new Padding(0, 4, 0, 4);
            buttonLaser.MinimumSize = new Size(32, 24);
            buttonLaser.Name = "buttonLaser";
            buttonLaser.TabIndex = 5;
            buttonLaser.Text = "...";
            buttonLaser.UseVisualStyleBackColor = true;
            //
            // labelTemplatesHint
            //
            labelTemplatesHint.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            labelTemplatesHint.AutoSize = true;
            labelTemplatesHint.ForeColor = SystemColors.GrayText;
            labelTemplatesHint.Margin = new Padding(0, 4, 0, 0);
            labelTemplatesHint.Name = "labelTemplatesHint";
            labelTemplatesHint.Text = "Leave Assembly empty to use the part template for assemblies too. Laser is optional: a separate laser drawing starts from it, otherwise from the part template.";
            //
            // labelTemplatesError
            //
            labelTemplatesError.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            labelTemplatesError.AutoSize = true;
            labelTemplatesError.ForeColor = Color.Red;
            labelTemplatesError.Margin = new Padding(0, 4, 0, 0);
            labelTemplatesError.Name = "labelTemplatesError";
            labelTemplatesError.Visible = false;
            //
            // groupSheet
            //
            groupSheet.Controls.Add(tableSheet);
            groupSheet.Dock = DockStyle.Fill;
            groupSheet.Margin = new Padding(0, 0, 0, 8);
            groupSheet.Name = "groupSheet";
            groupSheet.Padding = new Padding(8);
            groupSheet.TabIndex = 1;
            groupSheet.TabStop = false;
            groupSheet.Text = "Sheet";
            //
            // tableSheet
            //
            tableSheet.AutoSize = true;
            tableSheet.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableSheet.ColumnCount = 2;
            tableSheet.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableSheet.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableSheet.Controls.Add(labelPaper, 0, 0);
            tableSheet.Controls.Add(comboPaper, 1, 0);
            tableSheet.Controls.Add(labelPrecision, 0, 1);
            tableSheet.Controls.Add(comboPrecision, 1, 1);
            tableSheet.Controls.Add(labelHoleTable, 0, 2);
            tableSheet.Controls.Add(numericHoleTable, 1, 2);
            tableSheet.Controls.Add(checkDrawBoughtIn, 0, 3);
            tableSheet.SetColumnSpan(checkDrawBoughtIn, 2);
            tableSheet.Controls.Add(labelSheetHint, 0, 4);
            tableSheet.SetColumnSpan(labelSheetHint, 2);
            tableSheet.Dock = DockStyle.Fill;
            tableSheet.Name = "tableSheet";
            tableSheet.RowCount = 5;
            for (int i = 0; i < 5; i++) tableSheet.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableSheet.TabIndex = 0;
            //
            // labelPaper
            //
            labelPaper.Anchor = AnchorStyles.Left;
            labelPaper.AutoSize = true;
            labelPaper.Margin = new Padding(0, 4, 8, 4);
            labelPaper.Name = "labelPaper";
            labelPaper.Text = "Paper size";
            //
            // comboPaper
            //
            comboPaper.Anchor = AnchorStyles.Left;
            comboPaper.DropDownStyle = ComboBoxStyle.DropDownList;
            comboPaper.Margin = new Padding(0, 4, 0, 4);
            comboPaper.MinimumSize = new Size(176, 0);
            comboPaper.Name = "comboPaper";
            comboPaper.TabIndex = 0;
            //
            // labelPrecision
            //
            labelPrecision.Anchor = AnchorStyles.Left;
            labelPrecision.AutoSize = true;
            labelPrecision.Margin = new Padding(0, 4, 8, 4);
            labelPrecision.Name = "labelPrecision";
            labelPrecision.Text = "Decimal places";
            //
            // comboPrecision
            //
            comboPrecision.Anchor = AnchorStyles.Left;
            comboPrecision.DropDownStyle = ComboBoxStyle.DropDownList;
            comboPrecision.Margin = new Padding(0, 4, 0, 4);
            comboPrecision.MinimumSize = new Size(176, 0);
            comboPrecision.Name = "comboPrecision";
            comboPrecision.TabIndex = 1;
            //
            // labelHoleTable
            //
            labelHoleTable.Anchor = AnchorStyles.Left;
            labelHoleTable.AutoSize = true;
            labelHoleTable.Margin = new Padding(0, 4, 8, 4);
            labelHoleTable.Name = "labelHoleTable";
            labelHoleTable.Text = "Hole table from (holes)";
            //
            // numericHoleTable
            //
            numericHoleTable.Anchor = AnchorStyles.Left;
            numericHoleTable.Margin = new Padding(0, 4, 0, 4);
            numericHoleTable.Maximum = new decimal(new int[] { 99, 0, 0, 0 });
            numericHoleTable.Minimum = new decimal(new int[] { 0, 0, 0, 0 });
            numericHoleTable.MinimumSize = new Size(72, 0);
            numericHoleTable.Name = "numericHoleTable";
            numericHoleTable.Size = new Size(72, 23);
            numericHoleTable.TabIndex = 2;
            numericHoleTable.Value = new decimal(new int[] { 5, 0, 0, 0 });
            //
            // checkDrawBoughtIn
            //
            checkDrawBoughtIn.AutoSize = true;
            checkDrawBoughtIn.Margin = new Padding(0, 8, 0, 4);
            checkDrawBoughtIn.Name = "checkDrawBoughtIn";
            checkDrawBoughtIn.TabIndex = 3;
            checkDrawBoughtIn.Text = "Also draw parts that look standard or moulded (motors, gearboxes, bearings)";
            checkDrawBoughtIn.UseVisualStyleBackColor = true;
            //
            // labelSheetHint
            //
            labelSheetHint.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            labelSheetHint.AutoSize = true;
            labelSheetHint.ForeColor = SystemColors.GrayText;
            labelSheetHint.Margin = new Padding(0, 4, 0, 0);
            labelSheetHint.Name = "labelSheetHint";
            labelSheetHint.Text = "A paper size uses the template's sheet format of that size (such as DETAY_A3) when it has one. Decimal places apply to dimensions and the thickness note. A view with at least the given number of holes gets a hole table instead of hole dimensions; 0 = never.";
            //
            // groupLaserSheet
            //
            groupLaserSheet.Controls.Add(tableLaserSheet);
            groupLaserSheet.Dock = DockStyle.Fill;
            groupLaserSheet.Margin = new Padding(0);
            groupLaserSheet.Name = "groupLaserSheet";
            groupLaserSheet.Padding = new Padding(8);
            groupLaserSheet.TabIndex = 2;
            groupLaserSheet.TabStop = false;
            groupLaserSheet.Text = "Laser sheet";
            //
            // tableLaserSheet
            //
            tableLaserSheet.AutoSize = true;
            tableLaserSheet.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableLaserSheet.ColumnCount = 1;
            tableLaserSheet.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLaserSheet.Controls.Add(radioSecondSheet, 0, 0);
            tableLaserSheet.Controls.Add(radioSeparateIdw, 0, 1);
            tableLaserSheet.Controls.Add(flowStock, 0, 2);
            tableLaserSheet.Controls.Add(labelStockHint, 0, 3);
            tableLaserSheet.Dock = DockStyle.Fill;
            tableLaserSheet.Name = "tableLaserSheet";
            tableLaserSheet.RowCount = 4;
            for (int i = 0; i < 4; i++) tableLaserSheet.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableLaserSheet.TabIndex = 0;
            //
            // radioSecondSheet
            //
            radioSecondSheet.AutoSize = true;
            radioSecondSheet.Margin = new Padding(0, 4, 0, 0);
            radioSecondSheet.Name = "radioSecondSheet";
            radioSecondSheet.TabIndex = 0;
            radioSecondSheet.TabStop = true;
            radioSecondSheet.Text = "Second sheet in the drawing's IDW";
            radioSecondSheet.UseVisualStyleBackColor = true;
            //
            // radioSeparateIdw
            //
            radioSeparateIdw.AutoSize = true;
            radioSeparateIdw.Margin = new Padding(0, 4, 0, 4);
            radioSeparateIdw.Name = "radioSeparateIdw";
            radioSeparateIdw.TabIndex = 1;
            radioSeparateIdw.Text = "Separate IDW  (<part>_LASER.idw)";
            radioSeparateIdw.UseVisualStyleBackColor = true;
            //
            // flowStock
            //
            flowStock.AutoSize = true;
            flowStock.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            flowStock.Controls.Add(labelStock);
            flowStock.Controls.Add(numericStockWidth);
            flowStock.Controls.Add(labelBy);
            flowStock.Controls.Add(numericStockHeight);
            flowStock.Controls.Add(labelMm);
            flowStock.Margin = new Padding(0, 4, 0, 0);
            flowStock.Name = "flowStock";
            flowStock.TabIndex = 2;
            flowStock.WrapContents = false;
            //
            // labelStock
            //
            labelStock.Anchor = AnchorStyles.Left;
            labelStock.AutoSize = true;
            labelStock.Margin = new Padding(0, 4, 8, 4);
            labelStock.Name = "labelStock";
            labelStock.Text = "Stock plate";
            //
            // numericStockWidth
            //
            numericStockWidth.Increment = new decimal(new int[] { 100, 0, 0, 0 });
            numericStockWidth.Margin = new Padding(0, 2, 4, 2);
            numericStockWidth.Maximum = new decimal(new int[] { 6000, 0, 0, 0 });
            numericStockWidth.Minimum = new decimal(new int[] { 100, 0, 0, 0 });
            numericStockWidth.MinimumSize = new Size(72, 0);
            numericStockWidth.Name = "numericStockWidth";
            numericStockWidth.Size = new Size(72, 23);
            numericStockWidth.TabIndex = 0;
            numericStockWidth.Value = new decimal(new int[] { 2000, 0, 0, 0 });
            //
            // labelBy
            //
            labelBy.Anchor = AnchorStyles.Left;
            labelBy.AutoSize = true;
            labelBy.Margin = new Padding(0, 4, 4, 4);
            labelBy.Name = "labelBy";
            labelBy.Text = "x";
            //
            // numericStockHeight
            //
            numericStockHeight.Increment = new decimal(new int[] { 100, 0, 0, 0 });
            numericStockHeight.Margin = new Padding(0, 2, 4, 2);
            numericStockHeight.Maximum = new decimal(new int[] { 6000, 0, 0, 0 });
            numericStockHeight.Minimum = new decimal(new int[] { 100, 0, 0, 0 });
            numericStockHeight.MinimumSize = new Size(72, 0);
            numericStockHeight.Name = "numericStockHeight";
            numericStockHeight.Size = new Size(72, 23);
            numericStockHeight.TabIndex = 1;
            numericStockHeight.Value = new decimal(new int[] { 1000, 0, 0, 0 });
            //
            // labelMm
            //
            labelMm.Anchor = AnchorStyles.Left;
            labelMm.AutoSize = true;
            labelMm.Margin = new Padding(0, 4, 0, 4);
            labelMm.Name = "labelMm";
            labelMm.Text = "mm";
            //
            // labelStockHint
            //
            labelStockHint.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            labelStockHint.AutoSize = true;
            labelStockHint.ForeColor = SystemColors.GrayText;
            labelStockHint.Margin = new Padding(0, 4, 0, 0);
            labelStockHint.Name = "labelStockHint";
            labelStockHint.Text = "The raw plate the shop cuts from. The laser sheet is made this size and the part is laid on it at 1:1.";
            //
            // tabLaser
            //
            tabLaser.Controls.Add(tableLaser);
            tabLaser.Name = "tabLaser";
            tabLaser.Padding = new Padding(8);
            tabLaser.TabIndex = 2;
            tabLaser.Text = "Laser export";
            tabLaser.UseVisualStyleBackColor = true;
            //
            // tableLaser
            //
            tableLaser.AutoScroll = true;
            tableLaser.ColumnCount = 1;
            tableLaser.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLaser.Controls.Add(groupLaserFiles, 0, 0);
            tableLaser.Controls.Add(groupLaserName, 0, 1);
            tableLaser.Controls.Add(groupLaserText, 0, 2);
            tableLaser.Controls.Add(groupLaserLines, 0, 3);
            tableLaser.Controls.Add(groupPack, 0, 4);
            tableLaser.Dock = DockStyle.Fill;
            tableLaser.Margin = new Padding(0);
            tableLaser.Name = "tableLaser";
            tableLaser.RowCount = 6;
            for (int i = 0; i < 5; i++) tableLaser.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableLaser.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLaser.TabIndex = 0;
            //
            // groupLaserFiles
            //
            groupLaserFiles.Controls.Add(tableLaserFiles);
            groupLaserFiles.Dock = DockStyle.Fill;
            groupLaserFiles.Margin = new Padding(0, 0, 0, 8);
            groupLaserFiles.Name = "groupLaserFiles";
            groupLaserFiles.Padding = new Padding(8);
            groupLaserFiles.TabIndex = 0;
            groupLaserFiles.TabStop = false;
            groupLaserFiles.Text = "Laser files";
            //
            // tableLaserFiles
            //
            tableLaserFiles.AutoSize = true;
            tableLaserFiles.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableLaserFiles.ColumnCount = 1;
            tableLaserFiles.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLaserFiles.Dock = DockStyle.Fill;
            tableLaserFiles.Name = "tableLaserFiles";
            tableLaserFiles.RowCount = 4;
            for (int i = 0; i < 4; i++) tableLaserFiles.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableLaserFiles.TabIndex = 0;
            tableLaserFiles.Controls.Add(radioOneFolder, 0, 0);
            tableLaserFiles.Controls.Add(radioThicknessFolders, 0, 1);
            tableLaserFiles.Controls.Add(radioNestingDwg, 0, 2);
            tableLaserFiles.Controls.Add(labelLaserFilesHint, 0, 3);
            //
            // groupLaserName
            //
            groupLaserName.Controls.Add(tableLaserName);
            groupLaserName.Dock = DockStyle.Fill;
            groupLaserName.Margin = new Padding(0, 0, 0, 8);
            groupLaserName.Name = "groupLaserName";
            groupLaserName.Padding = new Padding(8);
            groupLaserName.TabIndex = 1;
            groupLaserName.TabStop = false;
            groupLaserName.Text = "File name";
            //
            // tableLaserName
            //
            tableLaserName.AutoSize = true;
            tableLaserName.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableLaserName.ColumnCount = 1;
            tableLaserName.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLaserName.Dock = DockStyle.Fill;
            tableLaserName.Name = "tableLaserName";
            tableLaserName.RowCount = 2;
            for (int i = 0; i < 2; i++) tableLaserName.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableLaserName.TabIndex = 0;
            tableLaserName.Controls.Add(checkSuffixThickness, 0, 0);
            tableLaserName.Controls.Add(checkSuffixQuantity, 0, 1);
            //
            // groupLaserText
            //
            groupLaserText.Controls.Add(tableLaserText);
            groupLaserText.Dock = DockStyle.Fill;
            groupLaserText.Margin = new Padding(0, 0, 0, 8);
            groupLaserText.Name = "groupLaserText";
            groupLaserText.Padding = new Padding(8);
            groupLaserText.TabIndex = 2;
            groupLaserText.TabStop = false;
            groupLaserText.Text = "Text in the DXF";
            //
            // tableLaserText
            //
            tableLaserText.AutoSize = true;
            tableLaserText.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableLaserText.ColumnCount = 1;
            tableLaserText.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLaserText.Dock = DockStyle.Fill;
            tableLaserText.Name = "tableLaserText";
            tableLaserText.RowCount = 6;
            for (int i = 0; i < 6; i++) tableLaserText.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableLaserText.TabIndex = 0;
            tableLaserText.Controls.Add(checkTextPartNumber, 0, 0);
            tableLaserText.Controls.Add(checkTextMaterial, 0, 1);
            tableLaserText.Controls.Add(checkTextThickness, 0, 2);
            tableLaserText.Controls.Add(checkTextQuantity, 0, 3);
            tableLaserText.Controls.Add(checkTextScale, 0, 4);
            tableLaserText.Controls.Add(labelLaserTextHint, 0, 5);
            //
            // groupLaserLines
            //
            groupLaserLines.Controls.Add(tableLaserLines);
            groupLaserLines.Dock = DockStyle.Fill;
            groupLaserLines.Margin = new Padding(0, 0, 0, 8);
            groupLaserLines.Name = "groupLaserLines";
            groupLaserLines.Padding = new Padding(8);
            groupLaserLines.TabIndex = 3;
            groupLaserLines.TabStop = false;
            groupLaserLines.Text = "Bend lines";
            //
            // tableLaserLines
            //
            tableLaserLines.AutoSize = true;
            tableLaserLines.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableLaserLines.ColumnCount = 1;
            tableLaserLines.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLaserLines.Dock = DockStyle.Fill;
            tableLaserLines.Name = "tableLaserLines";
            tableLaserLines.RowCount = 1;
            tableLaserLines.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableLaserLines.TabIndex = 0;
            tableLaserLines.Controls.Add(checkBendLines, 0, 0);
            //
            // groupPack
            //
            groupPack.Controls.Add(tablePack);
            groupPack.Dock = DockStyle.Fill;
            groupPack.Margin = new Padding(0);
            groupPack.Name = "groupPack";
            groupPack.Padding = new Padding(8);
            groupPack.TabIndex = 4;
            groupPack.TabStop = false;
            groupPack.Text = "Manufacturing pack";
            //
            // tablePack
            //
            tablePack.AutoSize = true;
            tablePack.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tablePack.ColumnCount = 1;
            tablePack.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tablePack.Dock = DockStyle.Fill;
            tablePack.Name = "tablePack";
            tablePack.RowCount = 1;
            tablePack.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tablePack.TabIndex = 0;
            tablePack.Controls.Add(checkPackSkipStandard, 0, 0);
            //
            // checkPackSkipStandard
            //
            checkPackSkipStandard.AutoSize = true;
            checkPackSkipStandard.Margin = new Padding(0, 4, 0, 0);
            checkPackSkipStandard.Name = "checkPackSkipStandard";
            checkPackSkipStandard.Text = "Leave out standard and purchased parts";
            checkPackSkipStandard.UseVisualStyleBackColor = true;
            //
            // radioOneFolder
            //
            radioOneFolder.AutoSize = true;
            radioOneFolder.Margin = new Padding(0, 4, 0, 0);
            radioOneFolder.Name = "radioOneFolder";
            radioOneFolder.Text = "One DXF per part, in one folder";
            radioOneFolder.UseVisualStyleBackColor = true;
            //
            // radioThicknessFolders
            //
            radioThicknessFolders.AutoSize = true;
            radioThicknessFolders.Margin = new Padding(0, 4, 0, 0);
            radioThicknessFolders.Name = "radioThicknessFolders";
            radioThicknessFolders.Text = "One DXF per part, in a folder per thickness  (DXF\\2mm)";
            radioThicknessFolders.UseVisualStyleBackColor = true;
            //
            // radioNestingDwg
            //
            radioNestingDwg.AutoSize = true;
            radioNestingDwg.Margin = new Padding(0, 4, 0, 0);
            radioNestingDwg.Name = "radioNestingDwg";
            radioNestingDwg.Text = "One DWG per thickness, parts nested on it  (Nesting DWG)";
            radioNestingDwg.UseVisualStyleBackColor = true;
            //
            // checkSuffixThickness
            //
            checkSuffixThickness.AutoSize = true;
            checkSuffixThickness.Margin = new Padding(0, 4, 0, 0);
            checkSuffixThickness.Name = "checkSuffixThickness";
            checkSuffixThickness.Text = "Add the thickness  (PART_2mm.dxf)";
            checkSuffixThickness.UseVisualStyleBackColor = true;
            //
            // checkSuffixQuantity
            //
            checkSuffixQuantity.AutoSize = true;
            checkSuffixQuantity.Margin = new Padding(0, 4, 0, 0);
            checkSuffixQuantity.Name = "checkSuffixQuantity";
            checkSuffixQuantity.Text = "Add the quantity  (PART_4pcs.dxf)";
            checkSuffixQuantity.UseVisualStyleBackColor = true;
            //
            // checkTextPartNumber
            //
            checkTextPartNumber.AutoSize = true;
            checkTextPartNumber.Margin = new Padding(0, 4, 0, 0);
            checkTextPartNumber.Name = "checkTextPartNumber";
            checkTextPartNumber.Text = "Part number";
            checkTextPartNumber.UseVisualStyleBackColor = true;
            //
            // checkTextMaterial
            //
            checkTextMaterial.AutoSize = true;
            checkTextMaterial.Margin = new Padding(0, 4, 0, 0);
            checkTextMaterial.Name = "checkTextMaterial";
            checkTextMaterial.Text = "Material";
            checkTextMaterial.UseVisualStyleBackColor = true;
            //
            // checkTextThickness
            //
            checkTextThickness.AutoSize = true;
            checkTextThickness.Margin = new Padding(0, 4, 0, 0);
            checkTextThickness.Name = "checkTextThickness";
            checkTextThickness.Text = "Thickness";
            checkTextThickness.UseVisualStyleBackColor = true;
            //
            // checkTextQuantity
            //
            checkTextQuantity.AutoSize = true;
            checkTextQuantity.Margin = new Padding(0, 4, 0, 0);
            checkTextQuantity.Name = "checkTextQuantity";
            checkTextQuantity.Text = "Quantity";
            checkTextQuantity.UseVisualStyleBackColor = true;
            //
            // checkTextScale
            //
            checkTextScale.AutoSize = true;
            checkTextScale.Margin = new Padding(0, 4, 0, 0);
            checkTextScale.Name = "checkTextScale";
            checkTextScale.Text = "Scale  (1:1)";
            checkTextScale.UseVisualStyleBackColor = true;
            //
            // checkBendLines
            //
            checkBendLines.AutoSize = true;
            checkBendLines.Margin = new Padding(0, 4, 0, 0);
            checkBendLines.Name = "checkBendLines";
            checkBendLines.Text = "Draw the bend lines";
            checkBendLines.UseVisualStyleBackColor = true;
            //
            // labelLaserFilesHint
            //
            labelLaserFilesHint.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            labelLaserFilesHint.AutoSize = true;
            labelLaserFilesHint.ForeColor = SystemColors.GrayText;
            labelLaserFilesHint.Margin = new Padding(0, 8, 0, 0);
            labelLaserFilesHint.Name = "labelLaserFilesHint";
            labelLaserFilesHint.Text = "Utilities › Batch DXF writes the files this way, and so does Batch report › Export DXF from selected. Everything goes into the Manufacturing folder beside the assembly.";
            //
            // labelLaserTextHint
            //
            labelLaserTextHint.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            labelLaserTextHint.AutoSize = true;
            labelLaserTextHint.ForeColor = SystemColors.GrayText;
            labelLaserTextHint.Margin = new Padding(0, 8, 0, 0);
            labelLaserTextHint.Name = "labelLaserTextHint";
            labelLaserTextHint.Text = "Written under the flat pattern, 5 mm high, in the words of the Labels tab.";
            //
            // tabLabels
            //
            tabLabels.Controls.Add(tableLabels);
            tabLabels.Name = "tabLabels";
            tabLabels.Padding = new Padding(8);
            tabLabels.TabIndex = 1;
            tabLabels.Text = "Labels";
            tabLabels.UseVisualStyleBackColor = true;
            //
            // tableLabels
            //
            tableLabels.ColumnCount = 1;
            tableLabels.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLabels.Controls.Add(labelLabelsHint, 0, 0);
            tableLabels.Controls.Add(gridLabels, 0, 1);
            tableLabels.Controls.Add(buttonLabelDefaults, 0, 2);
            tableLabels.Dock = DockStyle.Fill;
            tableLabels.Margin = new Padding(0);
            tableLabels.Name = "tableLabels";
            tableLabels.RowCount = 3;
            tableLabels.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableLabels.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLabels.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableLabels.TabIndex = 0;
            //
            // labelLabelsHint
            //
            labelLabelsHint.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            labelLabelsHint.AutoSize = true;
            labelLabelsHint.ForeColor = SystemColors.GrayText;
            labelLabelsHint.Margin = new Padding(0, 0, 0, 8);
            labelLabelsHint.Name = "labelLabelsHint";
            labelLabelsHint.Text = "The words BrareTro prints on the drawing. Write your own in Your text; an empty cell keeps the default.";
            //
            // gridLabels
            //
            gridLabels.AllowUserToAddRows = false;
            gridLabels.AllowUserToDeleteRows = false;
            gridLabels.AllowUserToResizeRows = false;
            gridLabels.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            gridLabels.BackgroundColor = SystemColors.Window;
            gridLabels.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            gridLabels.Dock = DockStyle.Fill;
            gridLabels.Margin = new Padding(0, 0, 0, 8);
            gridLabels.MultiSelect = false;
            gridLabels.Name = "gridLabels";
            gridLabels.RowHeadersVisible = false;
            gridLabels.SelectionMode = DataGridViewSelectionMode.CellSelect;
            gridLabels.TabIndex = 0;
            //
            // buttonLabelDefaults
            //
            buttonLabelDefaults.Anchor = AnchorStyles.Right;
            buttonLabelDefaults.AutoSize = true;
            buttonLabelDefaults.Margin = new Padding(0);
            buttonLabelDefaults.MinimumSize = new Size(112, 25);
            buttonLabelDefaults.Name = "buttonLabelDefaults";
            buttonLabelDefaults.TabIndex = 1;
            buttonLabelDefaults.Text = "Restore defaults";
            buttonLabelDefaults.UseVisualStyleBackColor = true;
            //
            // flowButtons
            //
            flowButtons.AutoSize = true;
            flowButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            flowButtons.Controls.Add(buttonOk);
            flowButtons.Controls.Add(buttonCancel);
            flowButtons.Dock = DockStyle.Fill;
            flowButtons.FlowDirection = FlowDirection.RightToLeft;
            flowButtons.Margin = new Padding(0);
            flowButtons.Name = "flowButtons";
            flowButtons.TabIndex = 1;
            //
            // buttonOk
            //
            buttonOk.AutoSize = true;
            buttonOk.DialogResult = DialogResult.None;
            buttonOk.Margin = new Padding(0);
            buttonOk.MinimumSize = new Size(90, 25);
            buttonOk.Name = "buttonOk";
            buttonOk.Primary = true;
            buttonOk.TabIndex = 0;
            buttonOk.Text = "OK";
            buttonOk.UseVisualStyleBackColor = true;
            //
            // buttonCancel
            //
            buttonCancel.AutoSize = true;
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Margin = new Padding(0, 0, 8, 0);
            buttonCancel.MinimumSize = new Size(90, 25);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.TabIndex = 1;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            //
            // DrawingSettingsForm
            //
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            ClientSize = new Size(560, 560);
            Controls.Add(tableRoot);
            MaximizeBox = false;
            MinimizeBox = false;
            MinimumSize = new Size(480, 480);
            Name = "DrawingSettingsForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Drawing settings";
            tableRoot.ResumeLayout(false);
            tableRoot.PerformLayout();
            tabs.ResumeLayout(false);
            tabDrawing.ResumeLayout(false);
            tableDrawing.ResumeLayout(false);
            tableDrawing.PerformLayout();
            groupTemplates.ResumeLayout(false);
            groupTemplates.PerformLayout();
            tableTemplates.ResumeLayout(false);
            tableTemplates.PerformLayout();
            groupSheet.ResumeLayout(false);
            groupSheet.PerformLayout();
            tableSheet.ResumeLayout(false);
            tableSheet.PerformLayout();
            groupLaserSheet.ResumeLayout(false);
            groupLaserSheet.PerformLayout();
            tableLaserSheet.ResumeLayout(false);
            tableLaserSheet.PerformLayout();
            flowStock.ResumeLayout(false);
            flowStock.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)numericStockWidth).EndInit();
            ((System.ComponentModel.ISupportInitialize)numericStockHeight).EndInit();
            tabLabels.ResumeLayout(false);
            tableLabels.ResumeLayout(false);
            tableLabels.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)gridLabels).EndInit();
            flowButtons.ResumeLayout(false);
            flowButtons.PerformLayout();
            ResumeLayout(false);
        }

        /// <summary>
        /// Parallel to the combo items: "" means the template's own sheet and -1 means "As
        /// generated"; adding an item requires adding the matching value here at the same index.
        /// </summary>
        private static readonly string[] PaperValues = { "", "A4", "A3", "A2", "A1", "A0" };
        private static readonly int[] PrecisionValues = { -1, 0, 1, 2, 3, 4 };
    }
}
