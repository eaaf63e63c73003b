/*
 * Shows and edits the design report options held in ShellSettings. The settings constructor fills
 * the category list from DesignReportEngine, with each item checked as the settings say, and fills
 * the logo and folder boxes. It raises _loading meanwhile so the change handlers skip writing.
 * After that, each check or text change goes through a handler that sets one ShellSettings
 * property and calls Save. The Browse buttons only set the box text, so the TextChanged handler
 * does the saving. Built with the parameterless constructor, _settings stays null and every
 * handler returns early.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BrareTro.Diagnostics;
using BrareTro.Report;
using BrareTro.Settings;
using BrareTro.Ui;

namespace BrareTro.Panels.DesignReport
{
    /// <summary>
    /// Design report settings: which check categories the report runs, the logo printed in the title block,
    /// and the folder the report PDF is written to. Every change is saved to settings.ini at once.
    /// </summary>
    public sealed class ReportSettingsPanelUc : UserControl
    {
        private readonly ShellSettings _settings;
        /// <summary>
        /// True only while the settings constructor fills the controls; the handlers test it so
        /// that loading values does not save them straight back.
        /// </summary>
        private bool _loading;

        private IContainer components;
        private Panel panelHeader;
        private Label labelTitle;
        private TableLayoutPanel tableRoot;
        private Label labelCategories;
        private ThemedCheckedList checkedListCategories;
        private Label labelLogo;
        private ThemedTextBox textLogo;
        private ThemedButton buttonLogo;
        private Label labelFolder;
        private ThemedTextBox textFolder;
        private ThemedButton buttonFolder;
        private Label labelHint;

        public ReportSettingsPanelUc()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chaining to this() runs InitializeComponent first, so the controls exist before they are
        /// filled; the finally clears _loading even when listing the categories throws.
        /// </summary>
        public ReportSettingsPanelUc(Inventor.Application application, ShellSettings settings) : this()
        {
            _settings = settings;
            _loading = true;
            try
            {
                checkedListCategories.Items.Clear();
                // The engine is built here only to ask for its category names.
                foreach (string category in new DesignReportEngine(application, _settings.MachiningWastePercent).AllCategories())
                    checkedListCategories.Items.Add(category, _settings.IsReportCategoryEnabled(category));
                textLogo.Text = _settings.ReportLogoPath ?? string.Empty;
                textFolder.Text = _settings.ReportOutputFolder ?? string.Empty;
            }
            finally
            {
                _loading = false;
            }
        }

        private void checkedListCategories_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (_loading || _settings == null) return;
            string category = checkedListCategories.Items[e.Index] as string;
            // ItemCheck is raised before the item's state changes, so the new state comes from
            // e.NewValue rather than from the list.
            bool on = e.NewValue == CheckState.Checked;
            _settings.SetReportCategoryEnabled(category, on);
            _settings.Save();
            ErrorLog.Activity("info", UiLanguage.F(on ? "Report category on: {0}" : "Report category off: {0}", category));
        }

        private void textLogo_TextChanged(object sender, EventArgs e)
        {
            if (_loading || _settings == null) return;
            // Runs on every keystroke, so each character typed saves the file; the stored path is
            // trimmed while the box keeps what was typed.
            _settings.ReportLogoPath = textLogo.Text.Trim();
            _settings.Save();
        }

        private void textFolder_TextChanged(object sender, EventArgs e)
        {
            if (_loading || _settings == null) return;
            _settings.ReportOutputFolder = textFolder.Text.Trim();
            _settings.Save();
        }

        private void buttonLogo_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog
            {
                Title = UiLanguage.T("Logo for the report's title block"),
                Filter = UiLanguage.T("Pictures") + " (*.png;*.jpg;*.jpeg)|*.png;*.jpg;*.jpeg"
            })
            {
                if (!string.IsNullOrWhiteSpace(textLogo.Text)) dialog.FileName = textLogo.Text;
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                // Setting Text raises textLogo_TextChanged, which stores and saves the path; on
                // Cancel nothing changes.
                textLogo.Text = dialog.FileName;
            }
        }

        private void buttonFolder_Click(object sender, EventArgs e)
        {
            using (var dialog = new FolderBrowserDialog { Description = UiLanguage.T("Where to save the report PDF") })
            {
                if (!string.IsNullOrWhiteSpace(textFolder.Text)) dialog.SelectedPath = textFolder.Text;
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                textFolder.Text = dialog.SelectedPath;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// tableRoot is added before panelHeader, so the header docks first at the top and the Fill
        /// table takes the rest. Column 0 stretches while column 1 sizes to the Browse buttons, and
        /// the eighth row takes the height left below the seven auto-sized rows.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelHeader = new Panel();
            this.labelTitle = new Label();
            this.tableRoot = new TableLayoutPanel();
            this.labelCategories = new Label();
            this.checkedListCategories = new ThemedCheckedList();
            this.labelLogo = new Label();
            this.textLogo = new ThemedTextBox();
            this.buttonLogo = new ThemedButton();
            this.labelFolder = new Label();
            this.textFolder = new ThemedTextBox();
            this.buttonFolder = new ThemedButton();
            this.labelHint = new Label();
            this.panelHeader.SuspendLayout();
            this.tableRoot.SuspendLayout();
            this.SuspendLayout();

            // panelHeader
            this.panelHeader.Dock = DockStyle.Top;
            this.panelHeader.BackColor = SystemColors.Control;
            this.panelHeader.Controls.Add(this.labelTitle);
            this.panelHeader.Name = "panelHeader";
            this.panelHeader.Size = new Size(420, 30);
            this.panelHeader.TabIndex = 0;

            // labelTitle
            this.labelTitle.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            this.labelTitle.ForeColor = SystemColors.ControlText;
            this.labelTitle.Dock = DockStyle.Fill;
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Padding = new Padding(8, 0, 0, 0);
            this.labelTitle.Size = new Size(420, 30);
            this.labelTitle.TabIndex = 0;
            this.labelTitle.Text = "Report settings";
            this.labelTitle.TextAlign = ContentAlignment.MiddleLeft;

            // labelCategories / checkedListCategories
            this.labelCategories.Anchor = AnchorStyles.Left;
            this.labelCategories.AutoSize = true;
            this.labelCategories.Margin = new Padding(0, 0, 0, 4);
            this.labelCategories.Name = "labelCategories";
            this.labelCategories.TabIndex = 1;
            this.labelCategories.Text = "Checks the report runs";
            this.checkedListCategories.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.checkedListCategories.CheckOnClick = true;
            this.checkedListCategories.IntegralHeight = false;
            this.checkedListCategories.Margin = new Padding(0, 0, 0, 12);
            this.checkedListCategories.Name = "checkedListCategories";
            this.checkedListCategories.Size = new Size(400, 190);
            this.checkedListCategories.TabIndex = 2;
            this.checkedListCategories.ItemCheck += new ItemCheckEventHandler(this.checkedListCategories_ItemCheck);

            // labelLogo / textLogo / buttonLogo
            this.labelLogo.Anchor = AnchorStyles.Left;
            this.labelLogo.AutoSize = true;
            this.labelLogo.Margin = new Padding(0, 0, 0, 4);
            this.labelLogo.Name = "labelLogo";
            this.labelLogo.TabIndex = 3;
            this.labelLogo.Text = "Logo (PNG or JPEG)";
            this.textLogo.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.textLogo.Margin = new Padding(0, 0, 8, 12);
            this.textLogo.Name = "textLogo";
            this.textLogo.Size = new Size(300, 23);
            this.textLogo.TabIndex = 4;
            this.textLogo.TextChanged += new EventHandler(this.textLogo_TextChanged);
            this.buttonLogo.AutoSize = true;
            this.buttonLogo.Margin = new Padding(0, 0, 0, 12);
            this.buttonLogo.Name = "buttonLogo";
            this.buttonLogo.TabIndex = 5;
            this.buttonLogo.Text = "Browse…";
            this.buttonLogo.UseVisualStyleBackColor = true;
            this.buttonLogo.Click += new EventHandler(this.buttonLogo_Click);

            // labelFolder / textFolder / buttonFolder
            this.labelFolder.Anchor = AnchorStyles.Left;
            this.labelFolder.AutoSize = true;
            this.labelFolder.Margin = new Padding(0, 0, 0, 4);
            this.labelFolder.Name = "labelFolder";
            this.labelFolder.TabIndex = 6;
            this.labelFolder.Text = "Output folder";
            this.textFolder.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.textFolder.Margin = new Padding(0, 0, 8, 12);
            this.textFolder.Name = "textFolder";
            this.textFolder.Size = new Size(300, 23);
            this.textFolder.TabIndex = 7;
            this.textFolder.TextChanged += new EventHandler(this.textFolder_TextChanged);
            this.buttonFolder.AutoSize = true;
            this.buttonFolder.Margin = new Padding(0, 0, 0, 12);
            this.buttonFolder.Name = "buttonFolder";
            this.buttonFolder.TabIndex = 8;
            this.buttonFolder.Text = "Browse…";
            this.buttonFolder.UseVisualStyleBackColor = true;
            this.buttonFolder.Click += new EventHandler(this.buttonFolder_Click);

            // labelHint
            this.labelHint.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.labelHint.AutoSize = true;
            this.labelHint.ForeColor = SystemColors.GrayText;
            this.labelHint.Margin = new Padding(0);
            this.labelHint.Name = "labelHint";
            this.labelHint.TabIndex = 9;
            this.labelHint.Text = "With no output folder, Export PDF asks where to save the report.";

            // tableRoot
            this.tableRoot.ColumnCount = 2;
            this.tableRoot.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableRoot.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            this.tableRoot.Controls.Add(this.labelCategories, 0, 0);
            this.tableRoot.Controls.Add(this.checkedListCategories, 0, 1);
            this.tableRoot.Controls.Add(this.labelLogo, 0, 2);
            this.tableRoot.Controls.Add(this.textLogo, 0, 3);
            this.tableRoot.Controls.Add(this.buttonLogo, 1, 3);
            this.tableRoot.Controls.Add(this.labelFolder, 0, 4);
            this.tableRoot.Controls.Add(this.textFolder, 0, 5);
            this.tableRoot.Controls.Add(this.buttonFolder, 1, 5);
            this.tableRoot.Controls.Add(this.labelHint, 0, 6);
            this.tableRoot.SetColumnSpan(this.labelCategories, 2);
            this.tableRoot.SetColumnSpan(this.checkedListCategories, 2);
            this.tableRoot.SetColumnSpan(this.labelLogo, 2);
            this.tableRoot.SetColumnSpan(this.labelFolder, 2);
            this.tableRoot.SetColumnSpan(this.labelHint, 2);
            this.tableRoot.Dock = DockStyle.Fill;
            this.tableRoot.Name = "tableRoot";
            this.tableRoot.Padding = new Padding(8);
            this.tableRoot.RowCount = 8;
            for (int row = 0; row < 7; row++)
                this.tableRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableRoot.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableRoot.TabIndex = 1;

            // ReportSettingsPanelUc
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.BackColor = Color.White;
            this.Controls.Add(this.tableRoot);
            this.Controls.Add(this.panelHeader);
            this.MinimumSize = new Size(320, 300);
            this.Name = "ReportSettingsPanelUc";
            this.Size = new Size(420, 452);
            this.panelHeader.ResumeLayout(false);
            this.tableRoot.ResumeLayout(false);
            this.tableRoot.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
