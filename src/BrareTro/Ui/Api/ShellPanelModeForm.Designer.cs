using System.Windows.Forms;
using BrareTro.Ui;

namespace BrareTro.Panels.Selection
{
    public sealed partial class SelectionSettingsForm
    {
        private System.ComponentModel.IContainer components = null;

        private TableLayoutPanel root;
        private SectionBox groupDisplay;
        private FlowLayoutPanel optionLayout;
        private ToggleSwitch checkShowThumbnail;
        private FlowLayoutPanel heightRow;
        private Label labelHeight;
        private NumericUpDown numericThumbnailHeight;
        private ToggleSwitch checkMultiSelect;
        private ToggleSwitch checkShowModeButtons;
        private ToggleSwitch checkDashboardOn;
        private FlowLayoutPanel dashKinds;
        private ToggleSwitch checkDashIdw;
        private ToggleSwitch checkDashPdf;
        private ToggleSwitch checkDashStep;
        private ToggleSwitch checkDashDxf;
        private SectionBox groupProperties;
        private ThemedGrid grid;
        private FlowLayoutPanel flowGridButtons;
        private ThemedButton buttonAdd;
        private ThemedButton buttonRemove;
        private ThemedButton buttonUp;
        private ThemedButton buttonDown;
        private ThemedButton buttonDefaults;
        private FlowLayoutPanel footer;
        private ThemedButton buttonCancel;
        private ThemedButton buttonOk;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.root = new TableLayoutPanel();
            this.groupDisplay = new SectionBox();
            this.optionLayout = new FlowLayoutPanel();
            this.checkShowThumbnail = new ToggleSwitch();
            this.heightRow = new FlowLayoutPanel();
            this.labelHeight = new Label();
            this.numericThumbnailHeight = new NumericUpDown();
            this.checkMultiSelect = new ToggleSwitch();
            this.checkShowModeButtons = new ToggleSwitch();
            this.checkDashboardOn = new ToggleSwitch();
            this.dashKinds = new FlowLayoutPanel();
            this.checkDashIdw = new ToggleSwitch();
            this.checkDashPdf = new ToggleSwitch();
            this.checkDashStep = new ToggleSwitch();
            this.checkDashDxf = new ToggleSwitch();
            this.groupProperties = new SectionBox();
            this.grid = new ThemedGrid();
            this.flowGridButtons = new FlowLayoutPanel();
            this.buttonAdd = new ThemedButton();
            this.buttonRemove = new ThemedButton();
            this.buttonUp = new ThemedButton();
            this.buttonDown = new ThemedButton();
            this.buttonDefaults = new ThemedButton();
            this.footer = new FlowLayoutPanel();
            this.buttonCancel = new ThemedButton();
            this.buttonOk = new ThemedButton();
            this.root.SuspendLayout();
            this.groupDisplay.SuspendLayout();
            this.optionLayout.SuspendLayout();
            this.heightRow.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericThumbnailHeight)).BeginInit();
            this.dashKinds.SuspendLayout();
            this.groupProperties.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            this.flowGridButtons.SuspendLayout();
            this.footer.SuspendLayout();
            this.SuspendLayout();

            // ---- root: 3 rows -------------------------------------
            this.root.ColumnCount = 1;
            this.root.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.root.Controls.Add(this.groupDisplay, 0, 0);
            this.root.Controls.Add(this.groupProperties, 0, 1);
            this.root.Controls.Add(this.footer, 0, 2);
            this.root.Dock = DockStyle.Fill;
            this.root.Name = "root";
            this.root.Padding = new Padding(12);
            this.root.RowCount = 3;
            this.root.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.root.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.root.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.root.TabIndex = 0;

            // ---- groupDisplay -------------------------------------
            this.groupDisplay.AutoSize = true;
            this.groupDisplay.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.groupDisplay.Controls.Add(this.optionLayout);
            this.groupDisplay.Dock = DockStyle.Fill;
            this.groupDisplay.Margin = new Padding(0, 0, 0, 8);
            this.groupDisplay.Name = "groupDisplay";
            this.groupDisplay.Padding = new Padding(8, 8, 8, 8);
            this.groupDisplay.TabIndex = 0;
            this.groupDisplay.TabStop = false;
            this.groupDisplay.Text = "Display";

            // ---- optionLayout -------------------------------------
            this.optionLayout.AutoSize = true;
            this.optionLayout.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.optionLayout.Controls.Add(this.checkShowThumbnail);
            this.optionLayout.Controls.Add(this.heightRow);
            this.optionLayout.Controls.Add(this.checkMultiSelect);
            this.optionLayout.Controls.Add(this.checkShowModeButtons);
            this.optionLayout.Controls.Add(this.checkDashboardOn);
            this.optionLayout.Controls.Add(this.dashKinds);
            this.optionLayout.Dock = DockStyle.Fill;
            this.optionLayout.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.optionLayout.Margin = new Padding(0);
            this.optionLayout.Name = "optionLayout";
            this.optionLayout.TabIndex = 0;
            this.optionLayout.WrapContents = false;

            // checkShowThumbnail
            this.checkShowThumbnail.AutoSize = true;
            this.checkShowThumbnail.Margin = new Padding(0, 2, 0, 2);
            this.checkShowThumbnail.Name = "checkShowThumbnail";
            this.checkShowThumbnail.TabIndex = 0;
            this.checkShowThumbnail.Text = "Show preview image (thumbnail)";
            this.checkShowThumbnail.UseVisualStyleBackColor = true;

            // heightRow
            this.heightRow.AutoSize = true;
            this.heightRow.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.heightRow.Controls.Add(this.labelHeight);
            this.heightRow.Controls.Add(this.numericThumbnailHeight);
            this.heightRow.Margin = new Padding(18, 2, 0, 2);
            this.heightRow.Name = "heightRow";
            this.heightRow.TabIndex = 1;
            this.heightRow.WrapContents = false;

            // labelHeight
            this.labelHeight.Anchor = AnchorStyles.Left;
            this.labelHeight.AutoSize = true;
            this.labelHeight.Margin = new Padding(0, 0, 8, 0);
            this.labelHeight.Name = "labelHeight";
            this.labelHeight.TabIndex = 0;
            this.labelHeight.Text = "Preview height (px):";

            // numericThumbnailHeight
            this.numericThumbnailHeight.Margin = new Padding(0);
            this.numericThumbnailHeight.Maximum = new decimal(new int[] { 400, 0, 0, 0 });
            this.numericThumbnailHeight.Minimum = new decimal(new int[] { 60, 0, 0, 0 });
            this.numericThumbnailHeight.Name = "numericThumbnailHeight";
            this.numericThumbnailHeight.Size = new System.Drawing.Size(70, 23);
            this.numericThumbnailHeight.TabIndex = 1;

            // checkMultiSelect
            this.checkMultiSelect.AutoSize = true;
            this.checkMultiSelect.Margin = new Padding(0, 2, 0, 2);
            this.checkMultiSelect.Name = "checkMultiSelect";
            this.checkMultiSelect.TabIndex = 2;
            this.checkMultiSelect.Text = "Edit all selected components together";
            this.checkMultiSelect.UseVisualStyleBackColor = true;

            // checkShowModeButtons
            this.checkShowModeButtons.AutoSize = true;
            this.checkShowModeButtons.Margin = new Padding(0, 2, 0, 2);
            this.checkShowModeButtons.Name = "checkShowModeButtons";
            this.checkShowModeButtons.TabIndex = 3;
            this.checkShowModeButtons.Text = "Show selection filter buttons";
            this.checkShowModeButtons.UseVisualStyleBackColor = true;

            // checkDashboardOn
            this.checkDashboardOn.AutoSize = true;
            this.checkDashboardOn.Margin = new Padding(0, 2, 0, 2);
            this.checkDashboardOn.Name = "checkDashboardOn";
            this.checkDashboardOn.TabIndex = 4;
            this.checkDashboardOn.Text = "Show file dashboard (IDW / PDF / STEP / DXF lamps)";
            this.checkDashboardOn.UseVisualStyleBackColor = true;

            // dashKinds
            this.dashKinds.AutoSize = true;
            this.dashKinds.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.dashKinds.Controls.Add(this.checkDashIdw);
            this.dashKinds.Controls.Add(this.checkDashPdf);
            this.dashKinds.Controls.Add(this.checkDashStep);
            this.dashKinds.Controls.Add(this.checkDashDxf);
            this.dashKinds.Margin = new Padding(0);
            this.dashKinds.Name = "dashKinds";
            this.dashKinds.TabIndex = 5;
            this.dashKinds.WrapContents = false;

            // checkDashIdw
            this.checkDashIdw.AutoSize = true;
            this.checkDashIdw.Margin = new Padding(18, 2, 8, 2);
            this.checkDashIdw.Name = "checkDashIdw";
            this.checkDashIdw.TabIndex = 0;
            this.checkDashIdw.Text = "IDW";
            this.checkDashIdw.UseVisualStyleBackColor = true;

            // checkDashPdf
            this.checkDashPdf.AutoSize = true;
            this.checkDashPdf.Margin = new Padding(0, 2, 8, 2);
            this.checkDashPdf.Name = "checkDashPdf";
            this.checkDashPdf.TabIndex = 1;
            this.checkDashPdf.Text = "PDF";
            this.checkDashPdf.UseVisualStyleBackColor = true;

            // checkDashStep
            this.checkDashStep.AutoSize = true;
            this.checkDashStep.Margin = new Padding(0, 2, 8, 2);
            this.checkDashStep.Name = "checkDashStep";
            this.checkDashStep.TabIndex = 2;
            this.checkDashStep.Text = "STEP";
            this.checkDashStep.UseVisualStyleBackColor = true;

            // checkDashDxf
            this.checkDashDxf.AutoSize = true;
            this.checkDashDxf.Margin = new Padding(0, 2, 8, 2);
            this.checkDashDxf.Name = "checkDashDxf";
            this.checkDashDxf.TabIndex = 3;
            this.checkDashDxf.Text = "DXF";
            this.checkDashDxf.UseVisualStyleBackColor = true;

            // ---- groupProperties ----------------------------------
            this.groupProperties.Controls.Add(this.grid);
            this.groupProperties.Controls.Add(this.flowGridButtons);
            this.groupProperties.Dock = DockStyle.Fill;
            this.groupProperties.Margin = new Padding(0, 0, 0, 8);
            this.groupProperties.Name = "groupProperties";
            this.groupProperties.Padding = new Padding(8, 4, 8, 8);
            this.groupProperties.TabIndex = 1;
            this.groupProperties.TabStop = false;
            this.groupProperties.Text = "Properties shown in the grid";

            // grid
            this.grid.AllowUserToAddRows = false;
            this.grid.AllowUserToDeleteRows = false;
            this.grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.grid.BackgroundColor = System.Drawing.Color.White;
            this.grid.Dock = DockStyle.Fill;
            this.grid.EditMode = DataGridViewEditMode.EditOnEnter;
            this.grid.Name = "grid";
            this.grid.RowHeadersVisible = false;
            this.grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.grid.TabIndex = 0;

            // flowGridButtons
            this.flowGridButtons.AutoSize = true;
            this.flowGridButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.flowGridButtons.Controls.Add(this.buttonAdd);
            this.flowGridButtons.Controls.Add(this.buttonRemove);
            this.flowGridButtons.Controls.Add(this.buttonUp);
            this.flowGridButtons.Controls.Add(this.buttonDown);
            this.flowGridButtons.Controls.Add(this.buttonDefaults);
            this.flowGridButtons.Dock = DockStyle.Right;
            this.flowGridButtons.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowGridButtons.Name = "flowGridButtons";
            this.flowGridButtons.Padding = new Padding(6, 0, 0, 0);
            this.flowGridButtons.TabIndex = 1;
            this.flowGridButtons.WrapContents = false;

            // buttonAdd
            this.buttonAdd.AutoSize = true;
            this.buttonAdd.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.buttonAdd.Margin = new Padding(0, 0, 0, 6);
            this.buttonAdd.MinimumSize = new System.Drawing.Size(100, 25);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Glyph = "\uE710";
            this.buttonAdd.TabIndex = 0;
            this.buttonAdd.Text = "Add...";
            this.buttonAdd.UseVisualStyleBackColor = true;

            // buttonRemove
            this.buttonRemove.AutoSize = true;
            this.buttonRemove.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.buttonRemove.Margin = new Padding(0, 0, 0, 6);
            this.buttonRemove.MinimumSize = new System.Drawing.Size(100, 25);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Glyph = "\uE74D";
            this.buttonRemove.TabIndex = 1;
            this.buttonRemove.Text = "Remove";
            this.buttonRemove.UseVisualStyleBackColor = true;

            // buttonUp
            this.buttonUp.AutoSize = true;
            this.buttonUp.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.buttonUp.Margin = new Padding(0, 0, 0, 6);
            this.buttonUp.MinimumSize = new System.Drawing.Size(100, 25);
            this.buttonUp.Name = "buttonUp";
            this.buttonUp.TabIndex = 2;
            this.buttonUp.Text = "Move up";
            this.buttonUp.UseVisualStyleBackColor = true;

            // buttonDown
            this.buttonDown.AutoSize = true;
            this.buttonDown.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.buttonDown.Margin = new Padding(0, 0, 0, 6);
            this.buttonDown.MinimumSize = new System.Drawing.Size(100, 25);
            this.buttonDown.Name = "buttonDown";
            this.buttonDown.TabIndex = 3;
            this.buttonDown.Text = "Move down";
            this.buttonDown.UseVisualStyleBackColor = true;

            // buttonDefaults
            this.buttonDefaults.AutoSize = true;
            this.buttonDefaults.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.buttonDefaults.Margin = new Padding(0);
            this.buttonDefaults.MinimumSize = new System.Drawing.Size(100, 25);
            this.buttonDefaults.Name = "buttonDefaults";
            this.buttonDefaults.TabIndex = 4;
            this.buttonDefaults.Text = "Restore defaults";
            this.buttonDefaults.UseVisualStyleBackColor = true;

            // ---- footer -------------------------------------------
            this.footer.AutoSize = true;
            this.footer.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.footer.Controls.Add(this.buttonCancel);
            this.footer.Controls.Add(this.buttonOk);
            this.footer.Dock = DockStyle.Fill;
            this.footer.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.footer.Margin = new Padding(0);
            this.footer.Name = "footer";
            this.footer.Padding = new Padding(0, 8, 0, 0);
            this.footer.TabIndex = 2;
            this.footer.WrapContents = false;

            // buttonCancel
            this.buttonCancel.AutoSize = true;
            this.buttonCancel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Margin = new Padding(8, 0, 0, 0);
            this.buttonCancel.MinimumSize = new System.Drawing.Size(90, 25);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;

            // buttonOk
            this.buttonOk.AutoSize = true;
            this.buttonOk.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOk.Margin = new Padding(0);
            this.buttonOk.MinimumSize = new System.Drawing.Size(90, 25);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Primary = true;
            this.buttonOk.TabIndex = 0;
            this.buttonOk.Text = "OK";
            this.buttonOk.UseVisualStyleBackColor = true;

            // ---- SelectionSettingsForm ----------------------------
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(620, 460);
            this.Controls.Add(this.root);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(520, 420);
            this.Name = "SelectionSettingsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Selection panel settings";

            this.root.ResumeLayout(false);
            this.root.PerformLayout();
            this.groupDisplay.ResumeLayout(false);
            this.groupDisplay.PerformLayout();
            this.optionLayout.ResumeLayout(false);
            this.optionLayout.PerformLayout();
            this.heightRow.ResumeLayout(false);
            this.heightRow.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericThumbnailHeight)).EndInit();
            this.dashKinds.ResumeLayout(false);
            this.dashKinds.PerformLayout();
            this.groupProperties.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            this.flowGridButtons.ResumeLayout(false);
            this.flowGridButtons.PerformLayout();
            this.footer.ResumeLayout(false);
            this.footer.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
