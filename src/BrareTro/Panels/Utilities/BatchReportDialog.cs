/*
 * Shows one row per component of a manufacturing report, with a cell for each expected output and
 * rows with gaps in red. Its buttons re-export DXF for selected sheet-metal rows, copy the table,
 * or open the output folder. The constructor stores the report and an optional export callback,
 * builds the controls, sets the caption and fills the list. A successful export replaces the
 * report, rebuilds the list and restores the selection by model path. Fill and CopyToClipboard
 * both use Cell, so the screen and the clipboard agree.
 */
using BrareTro.Ui;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using BrareTro.Backend;

namespace BrareTro.Panels.Utilities
{
    internal sealed class BatchReportDialog : Form
    {
        /// <summary>
        /// Fill detects gaps by comparing cell text with Missing, and CopyToClipboard maps Present
        /// and Missing back to words, so these four markers must stay distinct.
        /// </summary>
        private const string Present = "✓";
        private const string NotApplicable = "–";
        private const string Missing = "MISSING";
        private const string NoDrawing = "NO";

        private IContainer components = null;

        private BrareTro.Backend.ManufacturingReport _report;
        /// <summary>
        /// Gets this dialog as owner and the selected model paths, and returns a fresh report. When
        /// it is null the DXF button stays hidden.
        /// </summary>
        private readonly Func<Control, IList<string>, OperationResult<ManufacturingReport>> _exportDxf;

        private ThemedListView list;
        private ColumnHeader columnComponent;
        private ColumnHeader columnKind;
        private ColumnHeader columnIdw;
        private ColumnHeader columnStep;
        private ColumnHeader columnPdf;
        private ColumnHeader columnDxf;
        private ColumnHeader columnDwg;
        private ColumnHeader columnNote;

        private TableLayoutPanel footer;
        private Label labelFolder;
        private FlowLayoutPanel flowButtons;
        private ThemedButton buttonExportDxf;
        private ThemedButton buttonOpen;
        private ThemedButton buttonCopy;
        private ThemedButton buttonClose;

        public BatchReportDialog(BrareTro.Backend.ManufacturingReport report, Func<Control, IList<string>, OperationResult<ManufacturingReport>> exportDxf = null)
        {
            this._report = report;
            this._exportDxf = exportDxf;

            InitializeComponent();

            // Passing null means the caption has no run-summary suffix.
            this.ShowCaption(null);
            this.labelFolder.Text = report.OutputRoot ?? string.Empty;

            this.buttonExportDxf.Visible = exportDxf != null;
            // The button is enabled only while the selection holds at least one row that expects
            // DXF. The designer starts it disabled.
            this.list.SelectedIndexChanged += (_s, _e) => { this.buttonExportDxf.Enabled = this.SelectedSheetMetal().Count > 0; };
            this.buttonExportDxf.Click += (_s, _e) => this.ExportSelected();
            this.buttonOpen.Click += (_s, _e) => this.OpenOutputFolder();
            this.buttonCopy.Click += (_s, _e) => this.CopyToClipboard();
            this.AcceptButton = this.buttonClose;
            this.CancelButton = this.buttonClose;

            this.Fill();
            this.Shown += (_s, _e) => this.Activate();

            UiScale.Apply(this);
        }

        private void ShowCaption(string lastRun)
        {
            // With 12 rows, 3 gaps and lastRun "x", the caption reads "Batch report — 12
            // component(s), 3 file(s) missing   |   x".
            int gaps = this._report.Gaps();
            this.Text = UiLanguage.F("Batch report — {0} component(s){1}{2}",
                this._report.Rows.Count,
                gaps == 0 ? UiLanguage.T(", nothing missing") : UiLanguage.F(", {0} file(s) missing", gaps),
                string.IsNullOrEmpty(lastRun) ? string.Empty : "   |   " + lastRun);
        }

        /// <summary>Rows that are sheet metal and actually selected — DXF only means something for those.</summary>
        private List<ManufacturingRow> SelectedSheetMetal()
        {
            return this.list.SelectedItems.Cast<ListViewItem>()
                .Select(i => i.Tag as ManufacturingRow)
                .Where(r => r != null && r.Expects(ManufacturingJob.Dxf))
                .ToList();
        }

        private void ExportSelected()
        {
            var selected = this.SelectedSheetMetal();
            if (selected.Count == 0 || _exportDxf == null) return;

            // Keep which rows were selected by path, so the re-filled list can put them back.
            var selectedPaths = new HashSet<string>(selected.Select(r => r.ModelPath), StringComparer.OrdinalIgnoreCase);

            var outcome = _exportDxf(this, selected.Select(r => r.ModelPath).ToList());
            // A null outcome leaves the dialog as it was.
            if (outcome == null) return;

            // On failure the old report and list stay, and the message appears in the caption.
            if (outcome.Failed)
            {
                this.ShowCaption(UiLanguage.F("DXF: {0}", outcome.Message));
                return;
            }

            this._report = outcome.Value;
            // Fill only appends items, so the list must be cleared first or rows would double.
            this.list.Items.Clear();
            this.Fill();

            foreach (ListViewItem item in this.list.Items)
            {
                var row = item.Tag as ManufacturingRow;
                // Matching ignores case, as the set was built. Setting Selected raises
                // SelectedIndexChanged, which re-enables the DXF button.
                if (row != null && selectedPaths.Contains(row.ModelPath ?? string.Empty))
                    item.Selected = true;
            }

            this.ShowCaption(outcome.Value.Summarize());
        }

        private void Fill()
        {
            // EndUpdate sits in finally, so redrawing resumes even if a row throws.
            this.list.BeginUpdate();
            try
            {
                foreach (var row in this._report.Rows)
                {
                    var item = new ListViewItem(row.Name);
                    item.SubItems.Add(Describe(row));
                    item.SubItems.Add(DrawingCell(row));

                    bool missing = false;
                    // The cells line up with the headers only if AllJobs yields jobs in the order
                    // STEP, PDF, DXF, DWG, which follow the IDW cell.
                    foreach (var job in ManufacturingReport.AllJobs)
                    {
                        string cell = Cell(row, job);
                        if (cell == Missing) missing = true;
                        item.SubItems.Add(cell);
                    }

                    item.SubItems.Add(row.Note ?? string.Empty);

                    // One expected but unproduced output colours the whole row.
                    if (missing)
                        item.ForeColor = Theme.Bad;

                    // The Tag lets SelectedSheetMetal and the re-selection after an export map
                    // items back to rows.
                    item.Tag = row;
                    this.list.Items.Add(item);
                }
            }
            finally
            {
                this.list.EndUpdate();
            }
        }

        private static string Describe(ManufacturingRow row)
        {
            // Assembly is checked first, so a row flagged as both assembly and sheet metal shows
            // as Assembly.
            if (row.IsAssembly) return UiLanguage.T("Assembly");
            return row.IsSheetMetal ? UiLanguage.T("Sheet metal") : UiLanguage.T("Part");
        }

        private static string DrawingCell(ManufacturingRow row)
        {
            // Only checks that a drawing path is set, not that the file exists.
            return row.DrawingPath != null ? Present : NoDrawing;
        }

        private static string Cell(ManufacturingRow row, ManufacturingJob job)
        {
            // A row that does not expect DXF shows "–". A row that expects it shows MISSING when
            // Produced returns null, and ✓ otherwise.
            if (!row.Expects(job)) return NotApplicable;
            return row.Produced(job) == null ? Missing : Present;
        }

        /// <summary>Tab-separated, so pasting straight into Excel gives a usable table.</summary>
        private void CopyToClipboard()
        {
            var text = new StringBuilder();
            text.AppendLine("Component\tKind\tIDW\tSTEP\tPDF\tDXF\tDWG\tNote");
            foreach (var row in this._report.Rows)
            {
                text.Append(row.Name).Append('\t')
                    .Append(Describe(row)).Append('\t')
                    .Append(row.DrawingPath != null ? "yes" : "no");
                foreach (var job in ManufacturingReport.AllJobs)
                {
                    string cell = Cell(row, job);
                    // ✓ becomes yes, MISSING stays MISSING, and "–" becomes n/a.
                    text.Append('\t').Append(cell == Present ? "yes" : cell == Missing ? Missing : "n/a");
                }
                text.Append('\t').Append(row.Note ?? string.Empty).AppendLine();
            }

            // Any clipboard exception is swallowed, so the button then does nothing visible.
            try { Clipboard.SetText(text.ToString()); }
            catch (Exception) { }
        }

        private void OpenOutputFolder()
        {
            // Nothing happens for a blank root or a folder that does not exist. The path is quoted
            // so that spaces survive.
            if (string.IsNullOrWhiteSpace(this._report.OutputRoot)) return;
            try
            {
                if (Directory.Exists(this._report.OutputRoot))
                    Process.Start("explorer.exe", "\"" + this._report.OutputRoot + "\"");
            }
            catch (Exception) { }
        }

#region Windows Form Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// The footer is added after the list, so it docks to the bottom first and the list fills
        /// the rest. The DXF button starts hidden and disabled until the constructor decides.
        /// </summary>
        private void InitializeComponent()
        {
            this.list = new BrareTro.Ui.ThemedListView();
            this.columnComponent = new System.Windows.Forms.ColumnHeader();
            this.columnKind = new System.Windows.Forms.ColumnHeader();
            this.columnIdw = new System.Windows.Forms.ColumnHeader();
            this.columnStep = new System.Windows.Forms.ColumnHeader();
            this.columnPdf = new System.Windows.Forms.ColumnHeader();
            this.columnDxf = new System.Windows.Forms.ColumnHeader();
            this.columnDwg = new System.Windows.Forms.ColumnHeader();
            this.columnNote = new System.Windows.Forms.ColumnHeader();
            this.footer = new System.Windows.Forms.TableLayoutPanel();
            this.labelFolder = new System.Windows.Forms.Label();
            this.flowButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.buttonExportDxf = new BrareTro.Ui.ThemedButton();
            this.buttonOpen = new BrareTro.Ui.ThemedButton();
            this.buttonCopy = new BrareTro.Ui.ThemedButton();
            this.buttonClose = new BrareTro.Ui.ThemedButton();
            this.footer.SuspendLayout();
            this.flowButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // list
            // 
            this.list.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnComponent,
            this.columnKind,
            this.columnIdw,
            this.columnStep,
            this.columnPdf,
            this.columnDxf,
            this.columnDwg,
            this.columnNote});
            this.list.Dock = System.Windows.Forms.DockStyle.Fill;
            this.list.FullRowSelect = true;
            this.list.GridLines = true;
            this.list.HideSelection = false;
            this.list.MultiSelect = true;
            this.list.Name = "list";
            this.list.TabIndex = 0;
            this.list.UseCompatibleStateImageBehavior = false;
            this.list.View = System.Windows.Forms.View.Details;
            // 
            // columnComponent
            // 
            this.columnComponent.Text = "Component";
            this.columnComponent.Width = 260;
            // 
            // columnKind
            // 
            this.columnKind.Text = "Kind";
            this.columnKind.Width = 110;
            // 
            // columnIdw
            // 
            this.columnIdw.Text = "IDW";
            this.columnIdw.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnIdw.Width = 70;
            // 
            // columnStep
            // 
            this.columnStep.Text = "STEP";
            this.columnStep.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnStep.Width = 70;
            // 
            // columnPdf
            // 
            this.columnPdf.Text = "PDF";
            this.columnPdf.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnPdf.Width = 70;
            // 
            // columnDxf
            // 
            this.columnDxf.Text = "DXF";
            this.columnDxf.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnDxf.Width = 70;
            // 
            // columnDwg
            // 
            this.columnDwg.Text = "DWG";
            this.columnDwg.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnDwg.Width = 70;
            // 
            // columnNote
            // 
            this.columnNote.Text = "Note";
            this.columnNote.Width = 200;
            // 
            // footer
            // 
            this.footer.AutoSize = true;
            this.footer.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.footer.ColumnCount = 2;
            this.footer.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.footer.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this.footer.Controls.Add(this.labelFolder, 0, 0);
            this.footer.Controls.Add(this.flowButtons, 1, 0);
            this.footer.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.footer.Name = "footer";
            this.footer.Padding = new System.Windows.Forms.Padding(8);
            this.footer.RowCount = 1;
            this.footer.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.footer.TabIndex = 1;
            // 
            // labelFolder
            // 
            this.labelFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.labelFolder.AutoEllipsis = true;
            this.labelFolder.AutoSize = true;
            this.labelFolder.ForeColor = System.Drawing.SystemColors.GrayText;
            this.labelFolder.Margin = new System.Windows.Forms.Padding(0, 4, 8, 0);
            this.labelFolder.Name = "labelFolder";
            this.labelFolder.TabIndex = 0;
            // 
            // flowButtons
            // 
            this.flowButtons.AutoSize = true;
            this.flowButtons.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowButtons.Controls.Add(this.buttonExportDxf);
            this.flowButtons.Controls.Add(this.buttonOpen);
            this.flowButtons.Controls.Add(this.buttonCopy);
            this.flowButtons.Controls.Add(this.buttonClose);
            this.flowButtons.Margin = new System.Windows.Forms.Padding(0);
            this.flowButtons.Name = "flowButtons";
            this.flowButtons.TabIndex = 1;
            this.flowButtons.WrapContents = false;
            // 
            // buttonExportDxf
            // 
            this.buttonExportDxf.AutoSize = true;
            this.buttonExportDxf.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonExportDxf.Enabled = false;
            this.buttonExportDxf.Margin = new System.Windows.Forms.Padding(0, 0, 8, 0);
            this.buttonExportDxf.MinimumSize = new System.Drawing.Size(100, 26);
            this.buttonExportDxf.Name = "buttonExportDxf";
            this.buttonExportDxf.Glyph = "\uE896";
            this.buttonExportDxf.Primary = true;
            this.buttonExportDxf.TabIndex = 0;
            this.buttonExportDxf.Text = "Export DXF from selected";
            this.buttonExportDxf.UseVisualStyleBackColor = true;
            this.buttonExportDxf.Visible = false;
            // 
            // buttonOpen
            // 
            this.buttonOpen.AutoSize = true;
            this.buttonOpen.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonOpen.Margin = new System.Windows.Forms.Padding(0, 0, 8, 0);
            this.buttonOpen.MinimumSize = new System.Drawing.Size(100, 26);
            this.buttonOpen.Name = "buttonOpen";
            this.buttonOpen.Glyph = "\uED25";
            this.buttonOpen.TabIndex = 0;
            this.buttonOpen.Text = "Open folder";
            this.buttonOpen.UseVisualStyleBackColor = true;
            // 
            // buttonCopy
            // 
            this.buttonCopy.AutoSize = true;
            this.buttonCopy.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonCopy.Margin = new System.Windows.Forms.Padding(0, 0, 8, 0);
            this.buttonCopy.MinimumSize = new System.Drawing.Size(110, 26);
            this.buttonCopy.Name = "buttonCopy";
            this.buttonCopy.Glyph = "\uE8C8";
            this.buttonCopy.TabIndex = 1;
            this.buttonCopy.Text = "Copy as table";
            this.buttonCopy.UseVisualStyleBackColor = true;
            // 
            // buttonClose
            // 
            this.buttonClose.AutoSize = true;
            this.buttonClose.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonClose.Margin = new System.Windows.Forms.Padding(0);
            this.buttonClose.MinimumSize = new System.Drawing.Size(80, 26);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.TabIndex = 2;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            // 
            // BatchReportDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(952, 520);
            this.Controls.Add(this.list);
            this.Controls.Add(this.footer);
            this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MinimumSize = new System.Drawing.Size(560, 320);
            this.Name = "BatchReportDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.footer.ResumeLayout(false);
            this.footer.PerformLayout();
            this.flowButtons.ResumeLayout(false);
            this.flowButtons.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
