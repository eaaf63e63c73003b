/*
 * A WinForms panel that reads bore, rod diameter, working pressure and efficiency from four text
 * boxes, gets piston and rod-side areas and extend and retract forces from CylinderForce, and
 * lists them in a two-column results list. The constructor fills in defaults and calculates once,
 * and the button or Enter in any input box recalculates. Calculate clears the list first, then
 * either stops with a warning in the status line or fills the list and shows a neutral note.
 * NumberInput parses and formats the numbers, trying the current culture before the invariant one.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BrareTro.Diagnostics;
using BrareTro.Engineering;
using BrareTro.Ui;

namespace BrareTro.Panels.EngTools
{
    public sealed class PneumaticForcePanelUc : UserControl
    {
        private IContainer components;
        private TableLayoutPanel tableRoot;
        private SectionBox groupInputs;
        private TableLayoutPanel tableInputs;
        private Label labelBore;
        private ThemedTextBox textBore;
        private Label labelRod;
        private ThemedTextBox textRod;
        private Label labelPressure;
        private ThemedTextBox textPressure;
        private Label labelEfficiency;
        private ThemedTextBox textEfficiency;
        private ThemedButton buttonCalculate;
        private ThemedListView listResults;
        private ColumnHeader columnQuantity;
        private ColumnHeader columnValue;
        private TableLayoutPanel tableStatus;
        private Label labelStatus;

        public PneumaticForcePanelUc()
        {
            InitializeComponent();
            textBore.Text = "50";
            textRod.Text = "20";
            textPressure.Text = "6";
            textEfficiency.Text = "100";
            // Runs once here so the panel opens showing results for the default inputs instead of
            // an empty list.
            Calculate();
        }

        private void buttonCalculate_Click(object sender, EventArgs e) { Calculate(); }

        private void input_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter triggers a calculation; every other key reaches the text box as usual.
            if (e.KeyCode != Keys.Return) return;
            Calculate();
            e.Handled = true;
            // Suppressing the key press keeps Enter from going on to the text box after the
            // calculation has run.
            e.SuppressKeyPress = true;
        }

        private void Calculate()
        {
            // Clearing before any checks means failed input leaves an empty list rather than
            // results from earlier values.
            listResults.Items.Clear();
            double bore, rod, pressure, efficiency;
            // Reading stops at the first box that fails, and the same message is shown whichever
            // box it was.
            if (!NumberInput.TryRead(textBore, out bore) || !NumberInput.TryRead(textRod, out rod) || !NumberInput.TryRead(textPressure, out pressure)
                || !NumberInput.TryRead(textEfficiency, out efficiency))
            { Warn(UiLanguage.T("Every box needs a number.")); return; }
            // A non-null result is a message to show; null means the four values passed
            // validation.
            string problem = CylinderForce.Validate(bore, rod, pressure, efficiency);
            if (problem != null) { Warn(problem); return; }

            double area = CylinderForce.PistonArea(bore), annulus = CylinderForce.AnnulusArea(bore, rod);
            double extend = CylinderForce.Force(area, pressure, efficiency), retract = CylinderForce.Force(annulus, pressure, efficiency);
            Add(UiLanguage.T("Piston area"), UiLanguage.F("{0} mm2", NumberInput.Format(area, 1)));
            Add(UiLanguage.T("Annulus area (rod side)"), UiLanguage.F("{0} mm2", NumberInput.Format(annulus, 1)));
            Add(UiLanguage.T("Extend force"), UiLanguage.F("{0} N", NumberInput.Format(extend, 0)));
            Add(UiLanguage.T("Extend force"), UiLanguage.F("{0} kgf", NumberInput.Format(CylinderForce.ToKilogramForce(extend), 1)));
            Add(UiLanguage.T("Retract force"), UiLanguage.F("{0} N", NumberInput.Format(retract, 0)));
            Add(UiLanguage.T("Retract force"), UiLanguage.F("{0} kgf", NumberInput.Format(CylinderForce.ToKilogramForce(retract), 1)));
            // Guards against division by zero by showing 0 when the piston area is not positive;
            // for example, an area of 100 and an annulus of 80 give "80.0 %".
            Add(UiLanguage.T("Retract / extend"), NumberInput.Format(area > 0 ? annulus / area * 100 : 0, 1) + " %");
            // The efficiency phrase is added only below 100%, so at 100 the note names just the
            // pressure.
            Inform(UiLanguage.F("Theoretical force at {0} bar{1}. No safety factor, buckling or dynamic allowance is included.",
                NumberInput.Format(pressure, 1), efficiency < 100 ? UiLanguage.F(" with {0}% efficiency", NumberInput.Format(efficiency, 0)) : ""));
        }

        private void Add(string quantity, string value)
        {
            ListViewItem item = new ListViewItem(quantity); item.SubItems.Add(value); listResults.Items.Add(item);
        }

        /// <summary>Neutral status line: this is a guide, not a fault.</summary>
        private void Inform(string message)
        {
            labelStatus.ForeColor = Theme.Sub;
            labelStatus.Text = message;
        }

        private void Warn(string message)
        {
            // Every warning is logged before it is shown, so each failed calculation leaves a log
            // entry.
            ErrorLog.Activity("warn", message);
            labelStatus.ForeColor = Theme.Bad;
            labelStatus.Text = message;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.tableRoot = new TableLayoutPanel();
            this.groupInputs = new SectionBox();
            this.tableInputs = new TableLayoutPanel();
            this.labelBore = new Label();
            this.textBore = new ThemedTextBox();
            this.labelRod = new Label();
            this.textRod = new ThemedTextBox();
            this.labelPressure = new Label();
            this.textPressure = new ThemedTextBox();
            this.labelEfficiency = new Label();
            this.textEfficiency = new ThemedTextBox();
            this.buttonCalculate = new ThemedButton();
            this.listResults = new ThemedListView();
            this.columnQuantity = new ColumnHeader();
            this.columnValue = new ColumnHeader();
            this.tableStatus = new TableLayoutPanel();
            this.labelStatus = new Label();
            this.tableRoot.SuspendLayout();
            this.groupInputs.SuspendLayout();
            this.tableInputs.SuspendLayout();
            this.tableStatus.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableRoot
            // 
            this.tableRoot.ColumnCount = 1;
            this.tableRoot.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableRoot.Controls.Add(this.groupInputs, 0, 0);
            this.tableRoot.Controls.Add(this.buttonCalculate, 0, 1);
            this.tableRoot.Controls.Add(this.listResults, 0, 2);
            this.tableRoot.Dock = DockStyle.Fill;
            this.tableRoot.Name = "tableRoot";
            this.tableRoot.Padding = new Padding(8);
            this.tableRoot.RowCount = 3;
            this.tableRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableRoot.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableRoot.TabIndex = 0;
            // 
            // groupInputs
            // 
            this.groupInputs.AutoSize = true;
            this.groupInputs.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.groupInputs.Controls.Add(this.tableInputs);
            this.groupInputs.Dock = DockStyle.Fill;
            this.groupInputs.Margin = new Padding(0, 0, 0, 8);
            this.groupInputs.Name = "groupInputs";
            this.groupInputs.Padding = new Padding(8);
            this.groupInputs.TabIndex = 0;
            this.groupInputs.TabStop = false;
            this.groupInputs.Text = "Cylinder";
            // 
            // tableInputs
            // 
            this.tableInputs.AutoSize = true;
            this.tableInputs.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableInputs.ColumnCount = 2;
            this.tableInputs.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            this.tableInputs.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableInputs.Controls.Add(this.labelBore, 0, 0);
            this.tableInputs.Controls.Add(this.textBore, 1, 0);
            this.tableInputs.Controls.Add(this.labelRod, 0, 1);
            this.tableInputs.Controls.Add(this.textRod, 1, 1);
            this.tableInputs.Controls.Add(this.labelPressure, 0, 2);
            this.tableInputs.Controls.Add(this.textPressure, 1, 2);
            this.tableInputs.Controls.Add(this.labelEfficiency, 0, 3);
            this.tableInputs.Controls.Add(this.textEfficiency, 1, 3);
            this.tableInputs.Dock = DockStyle.Fill;
            this.tableInputs.Margin = new Padding(0);
            this.tableInputs.Name = "tableInputs";
            this.tableInputs.RowCount = 4;
            this.tableInputs.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableInputs.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableInputs.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableInputs.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableInputs.TabIndex = 0;
            // 
            // labelBore
            // 
            this.labelBore.Anchor = AnchorStyles.Left;
            this.labelBore.AutoSize = true;
            this.labelBore.Margin = new Padding(0, 0, 8, 8);
            this.labelBore.Name = "labelBore";
            this.labelBore.TabIndex = 0;
            this.labelBore.Text = "Bore diameter (mm)";
            // 
            // textBore
            // 
            this.textBore.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.textBore.Margin = new Padding(0, 0, 0, 8);
            this.textBore.MinimumSize = new Size(80, 0);
            this.textBore.Name = "textBore";
            this.textBore.Size = new Size(100, 23);
            this.textBore.TabIndex = 1;
            this.textBore.KeyDown += new KeyEventHandler(this.input_KeyDown);
            // 
            // labelRod
            // 
            this.labelRod.Anchor = AnchorStyles.Left;
            this.labelRod.AutoSize = true;
            this.labelRod.Margin = new Padding(0, 0, 8, 8);
            this.labelRod.Name = "labelRod";
            this.labelRod.TabIndex = 2;
            this.labelRod.Text = "Rod diameter (mm)";
            // 
            // textRod
            // 
            this.textRod.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.textRod.Margin = new Padding(0, 0, 0, 8);
            this.textRod.MinimumSize = new Size(80, 0);
            this.textRod.Name = "textRod";
            this.textRod.Size = new Size(100, 23);
            this.textRod.TabIndex = 3;
            this.textRod.KeyDown += new KeyEventHandler(this.input_KeyDown);
            // 
            // labelPressure
            // 
            this.labelPressure.Anchor = AnchorStyles.Left;
            this.labelPressure.AutoSize = true;
            this.labelPressure.Margin = new Padding(0, 0, 8, 8);
            this.labelPressure.Name = "labelPressure";
            this.labelPressure.TabIndex = 4;
            this.labelPressure.Text = "Working pressure (bar)";
            // 
            // textPressure
            // 
            this.textPressure.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.textPressure.Margin = new Padding(0, 0, 0, 8);
            this.textPressure.MinimumSize = new Size(80, 0);
            this.textPressure.Name = "textPressure";
            this.textPressure.Size = new Size(100, 23);
            this.textPressure.TabIndex = 5;
            this.textPressure.KeyDown += new KeyEventHandler(this.input_KeyDown);
            // 
            // labelEfficiency
            // 
            this.labelEfficiency.Anchor = AnchorStyles.Left;
            this.labelEfficiency.AutoSize = true;
            this.labelEfficiency.Margin = new Padding(0, 0, 8, 0);
            this.labelEfficiency.Name = "labelEfficiency";
            this.labelEfficiency.TabIndex = 6;
            this.labelEfficiency.Text = "Efficiency (%)";
            // 
            // textEfficiency
            // 
            this.textEfficiency.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.textEfficiency.Margin = new Padding(0);
            this.textEfficiency.MinimumSize = new Size(80, 0);
            this.textEfficiency.Name = "textEfficiency";
            this.textEfficiency.Size = new Size(100, 23);
            this.textEfficiency.TabIndex = 7;
            this.textEfficiency.KeyDown += new KeyEventHandler(this.input_KeyDown);
            // 
            // buttonCalculate
            // 
            this.buttonCalculate.AutoSize = true;
            this.buttonCalculate.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.buttonCalculate.Dock = DockStyle.Fill;
            this.buttonCalculate.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            this.buttonCalculate.Margin = new Padding(0, 0, 0, 8);
            this.buttonCalculate.MinimumSize = new Size(0, 28);
            this.buttonCalculate.Name = "buttonCalculate";
            this.buttonCalculate.Glyph = "\uE8EF";
            this.buttonCalculate.Primary = true;
            this.buttonCalculate.TabIndex = 1;
            this.buttonCalculate.Text = "Calculate";
            this.buttonCalculate.UseVisualStyleBackColor = true;
            this.buttonCalculate.Click += new EventHandler(this.buttonCalculate_Click);
            // 
            // listResults
            // 
            this.listResults.BorderStyle = BorderStyle.FixedSingle;
            this.listResults.Columns.AddRange(new ColumnHeader[] { this.columnQuantity, this.columnValue });
            this.listResults.Dock = DockStyle.Fill;
            this.listResults.FullRowSelect = true;
            this.listResults.Margin = new Padding(0);
            this.listResults.MultiSelect = false;
            this.listResults.Name = "listResults";
            this.listResults.TabIndex = 2;
            this.listResults.UseCompatibleStateImageBehavior = false;
            this.listResults.View = View.Details;
            // 
            // columnQuantity
            // 
            this.columnQuantity.Text = "Quantity";
            this.columnQuantity.Width = 220;
            // 
            // columnValue
            // 
            this.columnValue.Text = "Value";
            this.columnValue.TextAlign = HorizontalAlignment.Right;
            this.columnValue.Width = 160;
            // 
            // tableStatus
            // 
            this.tableStatus.AutoSize = true;
            this.tableStatus.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableStatus.BackColor = SystemColors.Control;
            this.tableStatus.ColumnCount = 1;
            this.tableStatus.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableStatus.Controls.Add(this.labelStatus, 0, 0);
            this.tableStatus.Dock = DockStyle.Bottom;
            this.tableStatus.Name = "tableStatus";
            this.tableStatus.RowCount = 1;
            this.tableStatus.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableStatus.TabIndex = 1;
            // 
            // labelStatus
            // 
            this.labelStatus.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.labelStatus.AutoSize = true;
            this.labelStatus.ForeColor = SystemColors.GrayText;
            this.labelStatus.Margin = new Padding(0);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Padding = new Padding(8, 4, 8, 4);
            this.labelStatus.TabIndex = 0;
            // 
            // PneumaticForcePanelUc
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.BackColor = Color.White;
            this.Controls.Add(this.tableRoot);
            this.Controls.Add(this.tableStatus);
            this.MinimumSize = new Size(300, 300);
            this.Name = "PneumaticForcePanelUc";
            this.Size = new Size(420, 400);
            this.tableRoot.ResumeLayout(false);
            this.tableRoot.PerformLayout();
            this.groupInputs.ResumeLayout(false);
            this.groupInputs.PerformLayout();
            this.tableInputs.ResumeLayout(false);
            this.tableInputs.PerformLayout();
            this.tableStatus.ResumeLayout(false);
            this.tableStatus.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

    internal static class NumberInput
    {
        /// <summary>
        /// A null box counts as empty text, so it reads as false with value 0.
        /// </summary>
        public static bool TryRead(TextBox box, out double value) { return TryParse(box == null ? null : box.Text, out value); }

        /// <summary>Reads a number, accepting the active culture or invariant point.</summary>
        public static bool TryParse(string text, out double value)
        {
            value = 0;
            if (string.IsNullOrWhiteSpace(text)) return false;
            string trimmed = text.Trim();
            // NumberStyles.Float has no thousands separator, so in a comma-decimal culture "6.5"
            // fails here and is then read as 6.5 by the invariant fallback.
            if (double.TryParse(trimmed, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out value)) return true;
            return double.TryParse(trimmed, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);
        }

        public static string Format(double value, int decimals)
        {
            // The "N" format adds group separators; 1963.5 with one decimal becomes "1,963.5" in
            // an English culture.
            return value.ToString("N" + decimals, System.Globalization.CultureInfo.CurrentCulture);
        }
    }
}
