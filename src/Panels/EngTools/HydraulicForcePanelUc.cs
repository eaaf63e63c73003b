/*
 * Turns six typed cylinder and pump figures into a list of areas, forces, speeds, oil volumes and
 * stroke times, with a status line beneath. The constructor fills in starting values and runs
 * Calculate once, and the Calculate button or Enter in any input box runs it again. Calculate
 * clears the list and stops with a warning at the first bad input. Otherwise it passes the figures
 * through CylinderForce and writes one row per result. Inform and Warn share the one status label,
 * and each run of Calculate ends in exactly one of them.
 */
using BrareTro.Diagnostics;
using BrareTro.Engineering;
using BrareTro.Ui;
using System;
using System.Windows.Forms;

namespace BrareTro.Panels.EngTools
{
    /// <summary>
    /// Hydraulic cylinder force between the two sides of a piston. The bore
    /// side pushes the rod out, the annulus side brings it back, and the same
    /// pump flow reaches speed and cycle time through the two areas.
    /// </summary>
    public sealed class HydraulicForcePanelUc : UserControl
    {
        private System.ComponentModel.IContainer components;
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
        private Label labelFlow;
        private ThemedTextBox textFlow;
        private Label labelStroke;
        private ThemedTextBox textStroke;
        private ThemedButton buttonCalculate;
        private ThemedListView listResults;
        private ColumnHeader columnQuantity;
        private ColumnHeader columnValue;
        private TableLayoutPanel tableStatus;
        private Label labelStatus;

        /// <summary>
        /// Seeds the boxes before the first Calculate so the list is already filled when the panel
        /// opens.
        /// </summary>
        public HydraulicForcePanelUc()
        {
            InitializeComponent();
            textBore.Text = "63";
            textRod.Text = "36";
            textPressure.Text = "160";
            textEfficiency.Text = "95";
            textFlow.Text = "20";
            textStroke.Text = "300";
            Calculate();
        }

        private void buttonCalculate_Click(object sender, EventArgs e)
        {
            Calculate();
        }

        // Enter drives the calculation, but only from the boxes this calculator
        // owns - it never takes over Enter anywhere else in the palette.
        private void input_KeyDown(object sender, KeyEventArgs e)
        {
            // Other keys fall through untouched; SuppressKeyPress stops the Enter key from also
            // reaching the text box once the calculation has run.
            if (e.KeyCode != Keys.Return) return;
            Calculate();
            e.Handled = true;
            e.SuppressKeyPress = true;
        }

        private void Calculate()
        {
            // Cleared first so that a run stopped by a warning leaves no rows from an earlier run
            // beside its message.
            listResults.Items.Clear();

            // The || chain stops at the first box that fails to parse, so later boxes are not
            // read, and one shared message covers all six.
            if (!NumberInput.TryRead(textBore, out double bore)
                || !NumberInput.TryRead(textRod, out double rod)
                || !NumberInput.TryRead(textPressure, out double pressure)
                || !NumberInput.TryRead(textEfficiency, out double efficiency)
                || !NumberInput.TryRead(textFlow, out double flow)
                || !NumberInput.TryRead(textStroke, out double stroke))
            {
                Warn(UiLanguage.T("Every box needs a number."));
                return;
            }

            // A non-null string from Validate is the message shown; flow and stroke are not passed
            // to that check and are tested on their own below.
            string issue = CylinderForce.Validate(bore, rod, pressure, efficiency);
            if (issue != null)
            {
                Warn(issue);
                return;
            }

            // Zero flow and zero stroke are accepted here; zero flow only removes the stroke-time
            // rows further down.
            if (flow < 0)
            {
                Warn(UiLanguage.T("Flow cannot be negative."));
                return;
            }
            if (stroke < 0)
            {
                Warn(UiLanguage.T("Stroke cannot be negative."));
                return;
            }

            double pistonMm2 = CylinderForce.PistonArea(bore);
            double annulusMm2 = CylinderForce.AnnulusArea(bore, rod);
            // Both directions share pressure and efficiency and differ only in the area passed in.
            double extendN = CylinderForce.Force(pistonMm2, pressure, efficiency);
            double retractN = CylinderForce.Force(annulusMm2, pressure, efficiency);

            Add(UiLanguage.T("Piston area"), UiLanguage.F("{0} mm2", NumberInput.Format(pistonMm2, 1)));
            Add(UiLanguage.T("Annulus area (rod side)"), UiLanguage.F("{0} mm2", NumberInput.Format(annulusMm2, 1)));
            // Each force gets two rows: the kN row divides newtons by 1000, and the kgf row goes
            // through ToKilogramForce.
            Add(UiLanguage.T("Extend force"), UiLanguage.F("{0} kN", NumberInput.Format(extendN / 1000, 2)));
            Add(UiLanguage.T("Extend force"), UiLanguage.F("{0} kgf", NumberInput.Format(CylinderForce.ToKilogramForce(extendN), 0)));
            Add(UiLanguage.T("Retract force"), UiLanguage.F("{0} kN", NumberInput.Format(retractN / 1000, 2)));
            Add(UiLanguage.T("Retract force"), UiLanguage.F("{0} kgf", NumberInput.Format(CylinderForce.ToKilogramForce(retractN), 0)));
            Add(UiLanguage.T("Extend speed"), UiLanguage.F("{0} mm/s", NumberInput.Format(CylinderForce.SpeedFromFlow(flow, pistonMm2), 1)));
            Add(UiLanguage.T("Retract speed"), UiLanguage.F("{0} mm/s", NumberInput.Format(CylinderForce.SpeedFromFlow(flow, annulusMm2), 1)));

            double extendLitres = CylinderForce.SweptVolumeLitres(pistonMm2, stroke);
            double retractLitres = CylinderForce.SweptVolumeLitres(annulusMm2, stroke);
            Add(UiLanguage.T("Oil per extend stroke"), UiLanguage.F("{0} L", NumberInput.Format(extendLitres, 3)));
            Add(UiLanguage.T("Oil per retract stroke"), UiLanguage.F("{0} L", NumberInput.Format(retractLitres, 3)));
            // Litres divided by litres per minute gives minutes, and times 60 gives seconds, e.g.
            // 0.935 L at 20 L/min is 0.935 / 20 * 60 = 2.81 s; with zero flow these rows are left
            // out rather than dividing by zero.
            if (flow > 0)
            {
                Add(UiLanguage.T("Extend stroke time"), UiLanguage.F("{0} s", NumberInput.Format(extendLitres / flow * 60, 2)));
                Add(UiLanguage.T("Retract stroke time"), UiLanguage.F("{0} s", NumberInput.Format(retractLitres / flow * 60, 2)));
            }

            // The efficiency phrase is added only below 100 %, so at 100 or more the message
            // states the pressure alone.
            Inform(UiLanguage.F(
                "Theoretical values at {0} bar{1}. Pressure drop, rod buckling and any safety factor are not included.",
                NumberInput.Format(pressure, 0),
                efficiency < 100 ? UiLanguage.F(" with {0}% efficiency", NumberInput.Format(efficiency, 0)) : ""));
        }

        private void Add(string quantity, string value)
        {
            var item = new ListViewItem(quantity);
            item.SubItems.Add(value);
            listResults.Items.Add(item);
        }

        private void Inform(string message)
        {
            labelStatus.ForeColor = Theme.Sub;
            labelStatus.Text = message;
        }

        private void Warn(string message)
        {
            // Every warning is also passed to ErrorLog.Activity, tagged "warn", before the label
            // takes the Theme.Bad colour.
            ErrorLog.Activity("warn", message, "D:\\BrareTro_Tt\\BrareTro\\Panels\\EngTools\\HydraulicForcePanelUc.cs");
            labelStatus.ForeColor = Theme.Bad;
            labelStatus.Text = message;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// tableStatus is docked to the bottom and tableRoot fills the rest; all six text boxes
        /// wire KeyDown to input_KeyDown, so Enter calculates from any of them.
        /// </summary>
        private void InitializeComponent()
        {
            tableRoot = new TableLayoutPanel();
            groupInputs = new SectionBox();
            tableInputs = new TableLayoutPanel();
            labelBore = new Label();
            textBore = new ThemedTextBox();
            labelRod = new Label();
            textRod = new ThemedTextBox();
            labelPressure = new Label();
            textPressure = new ThemedTextBox();
            labelEfficiency = new Label();
            textEfficiency = new ThemedTextBox();
            labelFlow = new Label();
            textFlow = new ThemedTextBox();
            labelStroke = new Label();
            textStroke = new ThemedTextBox();
            buttonCalculate = new ThemedButton();
            listResults = new ThemedListView();
            columnQuantity = new ColumnHeader();
            columnValue = new ColumnHeader();
            tableStatus = new TableLayoutPanel();
            labelStatus = new Label();
            tableRoot.SuspendLayout();
            groupInputs.SuspendLayout();
            tableInputs.SuspendLayout();
            tableStatus.SuspendLayout();
            SuspendLayout();

            tableRoot.ColumnCount = 1;
            tableRoot.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableRoot.Controls.Add(groupInputs, 0, 0);
            tableRoot.Controls.Add(buttonCalculate, 0, 1);
            tableRoot.Controls.Add(listResults, 0, 2);
            tableRoot.Dock = DockStyle.Fill;
            tableRoot.Name = "tableRoot";
            tableRoot.Padding = new Padding(8);
            tableRoot.RowCount = 3;
            tableRoot.RowStyles.Add(new RowStyle());
            tableRoot.RowStyles.Add(new RowStyle());
            tableRoot.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableRoot.TabIndex = 0;

            groupInputs.AutoSize = true;
            groupInputs.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            groupInputs.Controls.Add(tableInputs);
            groupInputs.Dock = DockStyle.Fill;
            groupInputs.Margin = new Padding(0, 0, 0, 8);
            groupInputs.Name = "groupInputs";
            groupInputs.Padding = new Padding(8);
            groupInputs.TabIndex = 0;
            groupInputs.TabStop = false;
            groupInputs.Text = "Cylinder and power pack";

            tableInputs.AutoSize = true;
            tableInputs.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableInputs.ColumnCount = 2;
            tableInputs.ColumnStyles.Add(new ColumnStyle());
            tableInputs.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableInputs.Controls.Add(labelBore, 0, 0);
            tableInputs.Controls.Add(textBore, 1, 0);
            tableInputs.Controls.Add(labelRod, 0, 1);
            tableInputs.Controls.Add(textRod, 1, 1);
            tableInputs.Controls.Add(labelPressure, 0, 2);
            tableInputs.Controls.Add(textPressure, 1, 2);
            tableInputs.Controls.Add(labelEfficiency, 0, 3);
            tableInputs.Controls.Add(textEfficiency, 1, 3);
            tableInputs.Controls.Add(labelFlow, 0, 4);
            tableInputs.Controls.Add(textFlow, 1, 4);
            tableInputs.Controls.Add(labelStroke, 0, 5);
            tableInputs.Controls.Add(textStroke, 1, 5);
            tableInputs.Dock = DockStyle.Fill;
            tableInputs.Margin = new Padding(0);
            tableInputs.Name = "tableInputs";
            tableInputs.RowCount = 6;
            tableInputs.RowStyles.Add(new RowStyle());
            tableInputs.RowStyles.Add(new RowStyle());
            tableInputs.RowStyles.Add(new RowStyle());
            tableInputs.RowStyles.Add(new RowStyle());
            tableInputs.RowStyles.Add(new RowStyle());
            tableInputs.RowStyles.Add(new RowStyle());
            tableInputs.TabIndex = 0;

            labelBore.Anchor = AnchorStyles.Left;
            labelBore.AutoSize = true;
            labelBore.Margin = new Padding(0, 0, 8, 8);
            labelBore.Name = "labelBore";
            labelBore.TabIndex = 0;
            labelBore.Text = "Bore diameter (mm)";

            textBore.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            textBore.Margin = new Padding(0, 0, 0, 8);
            textBore.MinimumSize = new System.Drawing.Size(80, 0);
            textBore.Name = "textBore";
            textBore.Size = new System.Drawing.Size(100, 23);
            textBore.TabIndex = 1;
            textBore.KeyDown += input_KeyDown;

            labelRod.Anchor = AnchorStyles.Left;
            labelRod.AutoSize = true;
            labelRod.Margin = new Padding(0, 0, 8, 8);
            labelRod.Name = "labelRod";
            labelRod.TabIndex = 2;
            labelRod.Text = "Rod diameter (mm)";

            textRod.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            textRod.Margin = new Padding(0, 0, 0, 8);
            textRod.MinimumSize = new System.Drawing.Size(80, 0);
            textRod.Name = "textRod";
            textRod.Size = new System.Drawing.Size(100, 23);
            textRod.TabIndex = 3;
            textRod.KeyDown += input_KeyDown;

            labelPressure.Anchor = AnchorStyles.Left;
            labelPressure.AutoSize = true;
            labelPressure.Margin = new Padding(0, 0, 8, 8);
            labelPressure.Name = "labelPressure";
            labelPressure.TabIndex = 4;
            labelPressure.Text = "Working pressure (bar)";

            textPressure.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            textPressure.Margin = new Padding(0, 0, 0, 8);
            textPressure.MinimumSize = new System.Drawing.Size(80, 0);
            textPressure.Name = "textPressure";
            textPressure.Size = new System.Drawing.Size(100, 23);
            textPressure.TabIndex = 5;
            textPressure.KeyDown += input_KeyDown;

            labelEfficiency.Anchor = AnchorStyles.Left;
            labelEfficiency.AutoSize = true;
            labelEfficiency.Margin = new Padding(0, 0, 8, 8);
            labelEfficiency.Name = "labelEfficiency";
            labelEfficiency.TabIndex = 6;
            labelEfficiency.Text = "Efficiency (%)";

            textEfficiency.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            textEfficiency.Margin = new Padding(0, 0, 0, 8);
            textEfficiency.MinimumSize = new System.Drawing.Size(80, 0);
            textEfficiency.Name = "textEfficiency";
            textEfficiency.Size = new System.Drawing.Size(100, 23);
            textEfficiency.TabIndex = 7;
            textEfficiency.KeyDown += input_KeyDown;

            labelFlow.Anchor = AnchorStyles.Left;
            labelFlow.AutoSize = true;
            labelFlow.Margin = new Padding(0, 0, 8, 8);
            labelFlow.Name = "labelFlow";
            labelFlow.TabIndex = 8;
            labelFlow.Text = "Pump flow (L/min)";

            textFlow.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            textFlow.Margin = new Padding(0, 0, 0, 8);
            textFlow.MinimumSize = new System.Drawing.Size(80, 0);
            textFlow.Name = "textFlow";
            textFlow.Size = new System.Drawing.Size(100, 23);
            textFlow.TabIndex = 9;
            textFlow.KeyDown += input_KeyDown;

            labelStroke.Anchor = AnchorStyles.Left;
            labelStroke.AutoSize = true;
            labelStroke.Margin = new Padding(0, 0, 8, 0);
            labelStroke.Name = "labelStroke";
            labelStroke.TabIndex = 10;
            labelStroke.Text = "Stroke (mm)";

            textStroke.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            textStroke.Margin = new Padding(0, 0, 0, 0);
            textStroke.MinimumSize = new System.Drawing.Size(80, 0);
            textStroke.Name = "textStroke";
            textStroke.Size = new System.Drawing.Size(100, 23);
            textStroke.TabIndex = 11;
            textStroke.KeyDown += input_KeyDown;

            buttonCalculate.AutoSize = true;
            buttonCalculate.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            buttonCalculate.Dock = DockStyle.Fill;
            buttonCalculate.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            buttonCalculate.Margin = new Padding(0, 0, 0, 8);
            buttonCalculate.MinimumSize = new System.Drawing.Size(0, 28);
            buttonCalculate.Name = "buttonCalculate";
            buttonCalculate.Glyph = "\uE8EF";
            buttonCalculate.Primary = true;
            buttonCalculate.TabIndex = 1;
            buttonCalculate.Text = "Calculate";
            buttonCalculate.UseVisualStyleBackColor = true;
            buttonCalculate.Click += buttonCalculate_Click;

            listResults.BorderStyle = BorderStyle.FixedSingle;
            listResults.Columns.AddRange(new ColumnHeader[] { columnQuantity, columnValue });
            listResults.Dock = DockStyle.Fill;
            listResults.FullRowSelect = true;
            listResults.Margin = new Padding(0);
            listResults.MultiSelect = false;
            listResults.Name = "listResults";
            listResults.TabIndex = 2;
            listResults.UseCompatibleStateImageBehavior = false;
            listResults.View = View.Details;

            columnQuantity.Text = "Quantity";
            columnQuantity.Width = 220;

            columnValue.Text = "Value";
            columnValue.TextAlign = HorizontalAlignment.Right;
            columnValue.Width = 160;

            tableStatus.AutoSize = true;
            tableStatus.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableStatus.BackColor = System.Drawing.SystemColors.Control;
            tableStatus.ColumnCount = 1;
            tableStatus.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableStatus.Controls.Add(labelStatus, 0, 0);
            tableStatus.Dock = DockStyle.Bottom;
            tableStatus.Name = "tableStatus";
            tableStatus.RowCount = 1;
            tableStatus.RowStyles.Add(new RowStyle());
            tableStatus.TabIndex = 1;

            labelStatus.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            labelStatus.AutoSize = true;
            labelStatus.ForeColor = System.Drawing.SystemColors.GrayText;
            labelStatus.Margin = new Padding(0);
            labelStatus.Name = "labelStatus";
            labelStatus.Padding = new Padding(8, 4, 8, 4);
            labelStatus.TabIndex = 0;

            AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            BackColor = System.Drawing.Color.White;
            Controls.Add(tableRoot);
            Controls.Add(tableStatus);
            MinimumSize = new System.Drawing.Size(300, 340);
            Name = "HydraulicForcePanelUc";
            Size = new System.Drawing.Size(420, 450);
            tableRoot.ResumeLayout(false);
            tableRoot.PerformLayout();
            groupInputs.ResumeLayout(false);
            groupInputs.PerformLayout();
            tableInputs.ResumeLayout(false);
            tableInputs.PerformLayout();
            tableStatus.ResumeLayout(false);
            tableStatus.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
