namespace BrareTro.Panels.Bom;

public sealed partial class BomColumnsPanelUc
{
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.FlowLayoutPanel flowButtons;
    private BrareTro.Ui.ThemedButton buttonUp;
    private BrareTro.Ui.ThemedButton buttonDown;
    private BrareTro.Ui.ThemedButton buttonRemove;
    private BrareTro.Ui.ThemedButton buttonReset;
    private BrareTro.Ui.SectionBox groupAdd;
    private System.Windows.Forms.TableLayoutPanel tableAdd;
    private BrareTro.Ui.ThemedComboBox comboField;
    private BrareTro.Ui.ThemedButton buttonAdd;
    private BrareTro.Ui.ThemedGrid grid;
    private System.Windows.Forms.TableLayoutPanel tableBottom;
    private BrareTro.Ui.SectionBox groupOutput;
    private BrareTro.Ui.ToggleSwitch checkOpenAfter;
    private System.Windows.Forms.Label labelHelp;

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null)) components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.flowButtons = new System.Windows.Forms.FlowLayoutPanel();
        this.buttonUp = new BrareTro.Ui.ThemedButton();
        this.buttonDown = new BrareTro.Ui.ThemedButton();
        this.buttonRemove = new BrareTro.Ui.ThemedButton();
        this.buttonReset = new BrareTro.Ui.ThemedButton();
        this.groupAdd = new BrareTro.Ui.SectionBox();
        this.tableAdd = new System.Windows.Forms.TableLayoutPanel();
        this.comboField = new BrareTro.Ui.ThemedComboBox();
        this.buttonAdd = new BrareTro.Ui.ThemedButton();
        this.grid = new BrareTro.Ui.ThemedGrid();
        this.tableBottom = new System.Windows.Forms.TableLayoutPanel();
        this.groupOutput = new BrareTro.Ui.SectionBox();
        this.checkOpenAfter = new BrareTro.Ui.ToggleSwitch();
        this.labelHelp = new System.Windows.Forms.Label();
        this.flowButtons.SuspendLayout();
        this.groupAdd.SuspendLayout();
        this.tableAdd.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
        this.tableBottom.SuspendLayout();
        this.groupOutput.SuspendLayout();
        this.SuspendLayout();
        // 
        // flowButtons
        // 
        this.flowButtons.AutoSize = true;
        this.flowButtons.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.flowButtons.BackColor = System.Drawing.SystemColors.Control;
        this.flowButtons.Controls.Add(this.buttonUp);
        this.flowButtons.Controls.Add(this.buttonDown);
        this.flowButtons.Controls.Add(this.buttonRemove);
        this.flowButtons.Controls.Add(this.buttonReset);
        this.flowButtons.Dock = System.Windows.Forms.DockStyle.Top;
        this.flowButtons.Name = "flowButtons";
        this.flowButtons.Padding = new System.Windows.Forms.Padding(8, 8, 8, 4);
        this.flowButtons.TabIndex = 0;
        this.flowButtons.WrapContents = true;
        // 
        // buttonUp
        // 
        this.buttonUp.AutoSize = true;
        this.buttonUp.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.buttonUp.Margin = new System.Windows.Forms.Padding(0, 0, 8, 0);
        this.buttonUp.MinimumSize = new System.Drawing.Size(60, 25);
        this.buttonUp.Name = "buttonUp";
        this.buttonUp.TabIndex = 0;
        this.buttonUp.Text = "Up";
        this.buttonUp.UseVisualStyleBackColor = true;
        this.buttonUp.Click += new System.EventHandler(this.buttonUp_Click);
        // 
        // buttonDown
        // 
        this.buttonDown.AutoSize = true;
        this.buttonDown.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.buttonDown.Margin = new System.Windows.Forms.Padding(0, 0, 8, 0);
        this.buttonDown.MinimumSize = new System.Drawing.Size(60, 25);
        this.buttonDown.Name = "buttonDown";
        this.buttonDown.TabIndex = 1;
        this.buttonDown.Text = "Down";
        this.buttonDown.UseVisualStyleBackColor = true;
        this.buttonDown.Click += new System.EventHandler(this.buttonDown_Click);
        // 
        // buttonRemove
        // 
        this.buttonRemove.AutoSize = true;
        this.buttonRemove.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.buttonRemove.Margin = new System.Windows.Forms.Padding(0, 0, 8, 0);
        this.buttonRemove.MinimumSize = new System.Drawing.Size(70, 25);
        this.buttonRemove.Name = "buttonRemove";
        this.buttonRemove.Glyph = "\uE74D";
        this.buttonRemove.TabIndex = 2;
        this.buttonRemove.Text = "Remove";
        this.buttonRemove.UseVisualStyleBackColor = true;
        this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
        // 
        // buttonReset
        // 
        this.buttonReset.AutoSize = true;
        this.buttonReset.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.buttonReset.Margin = new System.Windows.Forms.Padding(0);
        this.buttonReset.MinimumSize = new System.Drawing.Size(100, 25);
        this.buttonReset.Name = "buttonReset";
        this.buttonReset.Glyph = "\uE72C";
        this.buttonReset.TabIndex = 3;
        this.buttonReset.Text = "Reset defaults";
        this.buttonReset.UseVisualStyleBackColor = true;
        this.buttonReset.Click += new System.EventHandler(this.buttonReset_Click);
        // 
        // groupAdd
        // 
        this.groupAdd.AutoSize = true;
        this.groupAdd.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.groupAdd.Controls.Add(this.tableAdd);
        this.groupAdd.Dock = System.Windows.Forms.DockStyle.Top;
        this.groupAdd.Margin = new System.Windows.Forms.Padding(0);
        this.groupAdd.Name = "groupAdd";
        this.groupAdd.Padding = new System.Windows.Forms.Padding(8);
        this.groupAdd.TabIndex = 1;
        this.groupAdd.TabStop = false;
        this.groupAdd.Text = "Add a column";
        // 
        // tableAdd
        // 
        this.tableAdd.AutoSize = true;
        this.tableAdd.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.tableAdd.ColumnCount = 2;
        this.tableAdd.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
        this.tableAdd.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
        this.tableAdd.Controls.Add(this.comboField, 0, 0);
        this.tableAdd.Controls.Add(this.buttonAdd, 1, 0);
        this.tableAdd.Dock = System.Windows.Forms.DockStyle.Fill;
        this.tableAdd.Margin = new System.Windows.Forms.Padding(0);
        this.tableAdd.Name = "tableAdd";
        this.tableAdd.RowCount = 1;
        this.tableAdd.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
        this.tableAdd.TabIndex = 0;
        // 
        // comboField
        // 
        this.comboField.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.comboField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.comboField.Margin = new System.Windows.Forms.Padding(0, 0, 8, 0);
        this.comboField.MinimumSize = new System.Drawing.Size(120, 0);
        this.comboField.Name = "comboField";
        this.comboField.Size = new System.Drawing.Size(300, 23);
        this.comboField.TabIndex = 0;
        // 
        // buttonAdd
        // 
        this.buttonAdd.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.buttonAdd.AutoSize = true;
        this.buttonAdd.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.buttonAdd.Margin = new System.Windows.Forms.Padding(0);
        this.buttonAdd.MinimumSize = new System.Drawing.Size(80, 25);
        this.buttonAdd.Name = "buttonAdd";
        this.buttonAdd.Glyph = "\uE710";
        this.buttonAdd.Primary = true;
        this.buttonAdd.TabIndex = 1;
        this.buttonAdd.Text = "Add";
        this.buttonAdd.UseVisualStyleBackColor = true;
        this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
        // 
        // grid
        // 
        this.grid.AllowUserToAddRows = false;
        this.grid.AllowUserToDeleteRows = false;
        this.grid.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        this.grid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
        this.grid.Name = "grid";
        this.grid.RowHeadersVisible = false;
        this.grid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
        this.grid.TabIndex = 2;
        this.grid.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.grid_CellValueChanged);
        this.grid.CurrentCellDirtyStateChanged += new System.EventHandler(this.grid_CurrentCellDirtyStateChanged);
        // 
        // tableBottom
        // 
        this.tableBottom.AutoSize = true;
        this.tableBottom.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.tableBottom.ColumnCount = 1;
        this.tableBottom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
        this.tableBottom.Controls.Add(this.groupOutput, 0, 0);
        this.tableBottom.Controls.Add(this.labelHelp, 0, 1);
        this.tableBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.tableBottom.Name = "tableBottom";
        this.tableBottom.Padding = new System.Windows.Forms.Padding(8, 8, 8, 8);
        this.tableBottom.RowCount = 2;
        this.tableBottom.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
        this.tableBottom.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
        this.tableBottom.TabIndex = 3;
        // 
        // groupOutput
        // 
        this.groupOutput.AutoSize = true;
        this.groupOutput.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.groupOutput.Controls.Add(this.checkOpenAfter);
        this.groupOutput.Dock = System.Windows.Forms.DockStyle.Fill;
        this.groupOutput.Margin = new System.Windows.Forms.Padding(0, 0, 0, 8);
        this.groupOutput.Name = "groupOutput";
        this.groupOutput.Padding = new System.Windows.Forms.Padding(8);
        this.groupOutput.TabIndex = 0;
        this.groupOutput.TabStop = false;
        this.groupOutput.Text = "Output";
        // 
        // checkOpenAfter
        // 
        this.checkOpenAfter.AutoSize = true;
        this.checkOpenAfter.Dock = System.Windows.Forms.DockStyle.Top;
        this.checkOpenAfter.Margin = new System.Windows.Forms.Padding(0);
        this.checkOpenAfter.Name = "checkOpenAfter";
        this.checkOpenAfter.TabIndex = 0;
        this.checkOpenAfter.Text = "Open the workbook after export";
        this.checkOpenAfter.UseVisualStyleBackColor = true;
        this.checkOpenAfter.CheckedChanged += new System.EventHandler(this.checkOpenAfter_CheckedChanged);
        // 
        // labelHelp
        // 
        this.labelHelp.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.labelHelp.AutoSize = true;
        this.labelHelp.ForeColor = System.Drawing.SystemColors.GrayText;
        this.labelHelp.Margin = new System.Windows.Forms.Padding(0);
        this.labelHelp.Name = "labelHelp";
        this.labelHelp.TabIndex = 1;
        this.labelHelp.Text = "Edit the heading and width in the table. Untick Export to keep a column configured but leave it out. The BOM grid shows the same columns, in the same order.";
        // 
        // BomColumnsPanelUc
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
        this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
        this.BackColor = System.Drawing.Color.White;
        this.Controls.Add(this.grid);
        this.Controls.Add(this.tableBottom);
        this.Controls.Add(this.groupAdd);
        this.Controls.Add(this.flowButtons);
        this.MinimumSize = new System.Drawing.Size(300, 300);
        this.Name = "BomColumnsPanelUc";
        this.Size = new System.Drawing.Size(460, 570);
        this.flowButtons.ResumeLayout(false);
        this.flowButtons.PerformLayout();
        this.groupAdd.ResumeLayout(false);
        this.groupAdd.PerformLayout();
        this.tableAdd.ResumeLayout(false);
        this.tableAdd.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
        this.tableBottom.ResumeLayout(false);
        this.tableBottom.PerformLayout();
        this.groupOutput.ResumeLayout(false);
        this.groupOutput.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
