namespace BrareTro.Panels.Utilities {
    partial class BatchDrawingForm {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TableLayoutPanel tableRoot;
        private Ui.SectionLabel labelKinds;
        private System.Windows.Forms.FlowLayoutPanel flowKinds;
        private Ui.ToggleSwitch checkParts;
        private Ui.ToggleSwitch checkSheetMetal;
        private Ui.ToggleSwitch checkSubAssemblies;
        private Ui.ToggleSwitch checkTopAssembly;
        private Ui.ToggleSwitch checkStandard;
        private Ui.ToggleSwitch checkPurchased;
        private Ui.ToggleSwitch checkPhantom;
        private Ui.ToggleSwitch checkReference;
        private Ui.SectionLabel labelExisting;
        private System.Windows.Forms.FlowLayoutPanel flowExisting;
        private Ui.ThemedRadio radioKeep;
        private Ui.ThemedRadio radioOverwrite;
        private System.Windows.Forms.Label labelHint;
        private Ui.ThemedGrid grid;
        private System.Windows.Forms.DataGridViewCheckBoxColumn columnDraw;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnName;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnType;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnBom;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnQty;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnFeatures;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnDrawing;
        private System.Windows.Forms.Label labelCount;
        private System.Windows.Forms.FlowLayoutPanel flowButtons;
        private Ui.ThemedButton buttonCreate;
        private Ui.ThemedButton buttonCancel;

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            tableRoot = new System.Windows.Forms.TableLayoutPanel();
            labelKinds = new Ui.SectionLabel();
            flowKinds = new System.Windows.Forms.FlowLayoutPanel();
            checkParts = new Ui.ToggleSwitch();
            checkSheetMetal = new Ui.ToggleSwitch();
            checkSubAssemblies = new Ui.ToggleSwitch();
            checkTopAssembly = new Ui.ToggleSwitch();
            checkStandard = new Ui.ToggleSwitch();
            checkPurchased = new Ui.ToggleSwitch();
            checkPhantom = new Ui.ToggleSwitch();
            checkReference = new Ui.ToggleSwitch();
            labelExisting = new Ui.SectionLabel();
            flowExisting = new System.Windows.Forms.FlowLayoutPanel();
            radioKeep = new Ui.ThemedRadio();
            radioOverwrite = new Ui.ThemedRadio();
            labelHint = new System.Windows.Forms.Label();
            grid = new Ui.ThemedGrid();
            columnDraw = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            columnName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            columnType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            columnBom = new System.Windows.Forms.DataGridViewTextBoxColumn();
            columnQty = new System.Windows.Forms.DataGridViewTextBoxColumn();
            columnFeatures = new System.Windows.Forms.DataGridViewTextBoxColumn();
            columnDrawing = new System.Windows.Forms.DataGridViewTextBoxColumn();
            labelCount = new System.Windows.Forms.Label();
            flowButtons = new System.Windows.Forms.FlowLayoutPanel();
            buttonCreate = new Ui.ThemedButton();
            buttonCancel = new Ui.ThemedButton();
            tableRoot.SuspendLayout();
            flowKinds.SuspendLayout();
            flowExisting.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)grid).BeginInit();
            flowButtons.SuspendLayout();
            SuspendLayout();
            //
            // tableRoot
            //
            tableRoot.ColumnCount = 1;
            tableRoot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableRoot.Controls.Add(labelKinds, 0, 0);
            tableRoot.Controls.Add(flowKinds, 0, 1);
            tableRoot.Controls.Add(labelExisting, 0, 2);
            tableRoot.Controls.Add(flowExisting, 0, 3);
            tableRoot.Controls.Add(labelHint, 0, 4);
            tableRoot.Controls.Add(grid, 0, 5);
            tableRoot.Controls.Add(labelCount, 0, 6);
            tableRoot.Controls.Add(flowButtons, 0, 7);
            tableRoot.Dock = System.Windows.Forms.DockStyle.Fill;
            tableRoot.Name = "tableRoot";
            tableRoot.Padding = new System.Windows.Forms.Padding(8);
            tableRoot.RowCount = 8;
            tableRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            tableRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            tableRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            tableRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            tableRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            tableRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            tableRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            tableRoot.TabIndex = 0;
            //
            // labelKinds
            //
            labelKinds.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            labelKinds.AutoSize = true;
            labelKinds.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
            labelKinds.Name = "labelKinds";
            labelKinds.Text = "Draw these components";
            //
            // flowKinds
            //
            flowKinds.AutoSize = true;
            flowKinds.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            flowKinds.Controls.Add(checkParts);
            flowKinds.Controls.Add(checkSheetMetal);
            flowKinds.Controls.Add(checkSubAssemblies);
            flowKinds.Controls.Add(checkTopAssembly);
            flowKinds.Controls.Add(checkStandard);
            flowKinds.Controls.Add(checkPurchased);
            flowKinds.Controls.Add(checkPhantom);
            flowKinds.Controls.Add(checkReference);
            flowKinds.Dock = System.Windows.Forms.DockStyle.Fill;
            flowKinds.Margin = new System.Windows.Forms.Padding(0, 0, 0, 8);
            flowKinds.Name = "flowKinds";
            flowKinds.TabIndex = 1;
            flowKinds.WrapContents = true;
            //
            // checkParts
            //
            checkParts.AutoSize = true;
            checkParts.Margin = new System.Windows.Forms.Padding(0, 0, 16, 4);
            checkParts.Name = "checkParts";
            checkParts.TabIndex = 0;
            checkParts.Text = "Parts";
            //
            // checkSheetMetal
            //
            checkSheetMetal.AutoSize = true;
            checkSheetMetal.Margin = new System.Windows.Forms.Padding(0, 0, 16, 4);
            checkSheetMetal.Name = "checkSheetMetal";
            checkSheetMetal.TabIndex = 1;
            checkSheetMetal.Text = "Sheet metal";
            //
            // checkSubAssemblies
            //
            checkSubAssemblies.AutoSize = true;
            checkSubAssemblies.Margin = new System.Windows.Forms.Padding(0, 0, 16, 4);
            checkSubAssemblies.Name = "checkSubAssemblies";
            checkSubAssemblies.TabIndex = 2;
            checkSubAssemblies.Text = "Sub-assemblies";
            //
            // checkTopAssembly
            //
            checkTopAssembly.AutoSize = true;
            checkTopAssembly.Margin = new System.Windows.Forms.Padding(0, 0, 16, 4);
            checkTopAssembly.Name = "checkTopAssembly";
            checkTopAssembly.TabIndex = 3;
            checkTopAssembly.Text = "Top assembly";
            //
            // checkStandard
            //
            checkStandard.AutoSize = true;
            checkStandard.Margin = new System.Windows.Forms.Padding(0, 0, 16, 4);
            checkStandard.Name = "checkStandard";
            checkStandard.TabIndex = 4;
            checkStandard.Text = "Standard parts (Content Center)";
            //
            // checkPurchased
            //
            checkPurchased.AutoSize = true;
            checkPurchased.Margin = new System.Windows.Forms.Padding(0, 0, 16, 4);
            checkPurchased.Name = "checkPurchased";
            checkPurchased.TabIndex = 5;
            checkPurchased.Text = "Purchased";
            //
            // checkPhantom
            //
            checkPhantom.AutoSize = true;
            checkPhantom.Margin = new System.Windows.Forms.Padding(0, 0, 16, 4);
            checkPhantom.Name = "checkPhantom";
            checkPhantom.TabIndex = 6;
            checkPhantom.Text = "Phantom";
            //
            // checkReference
            //
            checkReference.AutoSize = true;
            checkReference.Margin = new System.Windows.Forms.Padding(0, 0, 16, 4);
            checkReference.Name = "checkReference";
            checkReference.TabIndex = 7;
            checkReference.Text = "Reference";
            //
            // labelExisting
            //
            labelExisting.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            labelExisting.AutoSize = true;
            labelExisting.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
            labelExisting.Name = "labelExisting";
            labelExisting.Text = "Existing drawings";
            //
            // flowExisting
            //
            flowExisting.AutoSize = true;
            flowExisting.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            flowExisting.Controls.Add(radioKeep);
            flowExisting.Controls.Add(radioOverwrite);
            flowExisting.Dock = System.Windows.Forms.DockStyle.Fill;
            flowExisting.Margin = new System.Windows.Forms.Padding(0, 0, 0, 8);
            flowExisting.Name = "flowExisting";
            flowExisting.TabIndex = 2;
            flowExisting.WrapContents = true;
            //
            // radioKeep
            //
            radioKeep.AutoSize = true;
            radioKeep.Checked = true;
            radioKeep.Margin = new System.Windows.Forms.Padding(0, 0, 4, 4);
            radioKeep.Name = "radioKeep";
            radioKeep.Segment = true;
            radioKeep.TabIndex = 0;
            radioKeep.TabStop = true;
            radioKeep.Text = "Leave them untouched";
            //
            // radioOverwrite
            //
            radioOverwrite.AutoSize = true;
            radioOverwrite.Margin = new System.Windows.Forms.Padding(0, 0, 4, 4);
            radioOverwrite.Name = "radioOverwrite";
            radioOverwrite.Segment = true;
            radioOverwrite.TabIndex = 1;
            radioOverwrite.Text = "Overwrite (old ones to the Recycle Bin)";
            //
            // labelHint
            //
            labelHint.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            labelHint.AutoSize = true;
            labelHint.ForeColor = System.Drawing.SystemColors.GrayText;
            labelHint.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
            labelHint.Name = "labelHint";
            labelHint.Text = "The switches tick the matching rows; untick or tick a row to change it. After the run a report lists the drawings to check first.";
            //
            // grid
            //
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.AllowUserToResizeRows = false;
            grid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            grid.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            grid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            grid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
                columnDraw,
                columnName,
                columnType,
                columnBom,
                columnQty,
                columnFeatures,
                columnDrawing});
            grid.Dock = System.Windows.Forms.DockStyle.Fill;
            grid.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
            grid.MinimumSize = new System.Drawing.Size(0, 120);
            grid.Name = "grid";
            grid.RowHeadersVisible = false;
            grid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            grid.TabIndex = 3;
            //
            // columnDraw
            //
            columnDraw.FillWeight = 22F;
            columnDraw.HeaderText = "Draw";
            columnDraw.Name = "columnDraw";
            //
            // columnName
            //
            columnName.FillWeight = 180F;
            columnName.HeaderText = "Component";
            columnName.Name = "columnName";
            columnName.ReadOnly = true;
            //
            // columnType
            //
            columnType.FillWeight = 70F;
            columnType.HeaderText = "Type";
            columnType.Name = "columnType";
            columnType.ReadOnly = true;
            //
            // columnBom
            //
            columnBom.FillWeight = 60F;
            columnBom.HeaderText = "BOM";
            columnBom.Name = "columnBom";
            columnBom.ReadOnly = true;
            //
            // columnQty
            //
            columnQty.FillWeight = 30F;
            columnQty.HeaderText = "Qty";
            columnQty.Name = "columnQty";
            columnQty.ReadOnly = true;
            //
            // columnFeatures
            //
            columnFeatures.FillWeight = 40F;
            columnFeatures.HeaderText = "Features";
            columnFeatures.Name = "columnFeatures";
            columnFeatures.ReadOnly = true;
            //
            // columnDrawing
            //
            columnDrawing.FillWeight = 40F;
            columnDrawing.HeaderText = "Drawing";
            columnDrawing.Name = "columnDrawing";
            columnDrawing.ReadOnly = true;
            //
            // labelCount
            //
            labelCount.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            labelCount.AutoSize = true;
            labelCount.ForeColor = System.Drawing.SystemColors.GrayText;
            labelCount.Margin = new System.Windows.Forms.Padding(0, 0, 0, 8);
            labelCount.Name = "labelCount";
            labelCount.Text = "—";
            //
            // flowButtons
            //
            flowButtons.Anchor = System.Windows.Forms.AnchorStyles.Right;
            flowButtons.AutoSize = true;
            flowButtons.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            flowButtons.Controls.Add(buttonCancel);
            flowButtons.Controls.Add(buttonCreate);
            flowButtons.Margin = new System.Windows.Forms.Padding(0);
            flowButtons.Name = "flowButtons";
            flowButtons.TabIndex = 4;
            flowButtons.WrapContents = false;
            //
            // buttonCancel
            //
            buttonCancel.AutoSize = true;
            buttonCancel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            buttonCancel.Margin = new System.Windows.Forms.Padding(0, 0, 8, 0);
            buttonCancel.MinimumSize = new System.Drawing.Size(88, 28);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.TabIndex = 1;
            buttonCancel.Text = "Cancel";
            //
            // buttonCreate
            //
            buttonCreate.AutoSize = true;
            buttonCreate.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            buttonCreate.Glyph = "\uE70F";
            buttonCreate.Margin = new System.Windows.Forms.Padding(0);
            buttonCreate.MinimumSize = new System.Drawing.Size(120, 28);
            buttonCreate.Name = "buttonCreate";
            buttonCreate.Primary = true;
            buttonCreate.TabIndex = 0;
            buttonCreate.Text = "Create drawings";
            //
            // BatchDrawingForm
            //
            AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            ClientSize = new System.Drawing.Size(860, 600);
            Controls.Add(tableRoot);
            Font = new System.Drawing.Font("Segoe UI", 9F);
            MinimizeBox = false;
            MinimumSize = new System.Drawing.Size(560, 420);
            Name = "BatchDrawingForm";
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "Batch drawings";
            TopMost = true;
            tableRoot.ResumeLayout(false);
            tableRoot.PerformLayout();
            flowKinds.ResumeLayout(false);
            flowKinds.PerformLayout();
            flowExisting.ResumeLayout(false);
            flowExisting.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)grid).EndInit();
            flowButtons.ResumeLayout(false);
            flowButtons.PerformLayout();
            ResumeLayout(false);
        }
    }
}
