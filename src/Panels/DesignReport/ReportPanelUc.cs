/*
 * Runs design checks on the open model and lists the findings in a tree, one branch per category.
 * It can zoom to or isolate the components of a selected finding, and it writes the latest result
 * to a PDF. RunReport stores that result in _lastResult, which IgnoreSelected and ExportPdf both
 * read, so a run must come before an export. Ignored issue keys build up in _ignored and go to the
 * engine on every later run. Info and Warn log each message and show it in the status label.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BrareTro.Backend;
using BrareTro.Cad;
using BrareTro.Diagnostics;
using BrareTro.Report;
using BrareTro.Settings;
using BrareTro.Ui;

namespace BrareTro.Panels.DesignReport
{
    /// <summary>
    /// Design report panel: runs model checks, lists the findings, isolates/zooms to them, and exports a PDF.
    /// </summary>
    public sealed class ReportPanelUc : UserControl
    {
        private readonly ShellSettings _settings;
        private readonly DesignReportEngine _engine;                  // null when no Inventor
        private readonly ViewFocus _focus;                            // null when no Inventor
        private readonly WorkspaceEnvironment _environment;           // null when no Inventor
        /// <summary>
        /// Latest result shown in the tree. It is replaced on each successful run and rebuilt
        /// without an issue when that issue is ignored. ExportPdf refuses to run while it is null.
        /// </summary>
        private DesignReportResult _lastResult;
        /// <summary>
        /// Keys of issues ignored in this panel, compared with ordinal (exact-case) matching.
        /// Nothing ever removes keys, so an ignored key stays hidden on every later run.
        /// </summary>
        private readonly HashSet<string> _ignored = new HashSet<string>(StringComparer.Ordinal);

        private IContainer components;
        private Panel panelHeader;
        private Label labelTitle;
        private TileFlow flowActions;
        private ThemedButton buttonRun;
        private ThemedButton buttonIsolate;
        private ThemedButton buttonUndoIsolate;
        private ThemedButton buttonIgnore;
        private ThemedButton buttonExportPdf;
        private ThemedTreeView treeIssues;
        private TableLayoutPanel tableStatus;
        private Label labelStatus;

        public ReportPanelUc()
        {
            // Only builds the controls. The engine, focus and environment stay null here, which is
            // why RunReport and the undo handler check for null.
            InitializeComponent();
        }

        public ReportPanelUc(Inventor.Application application, ShellSettings settings) : this()
        {
            _settings = settings;
            // The waste percentage is read from settings once, here, when the engine is built.
            _engine = new DesignReportEngine(application, _settings.MachiningWastePercent);
            _focus = new ViewFocus(application);
            _environment = new WorkspaceEnvironment(application);
        }

        private void buttonRun_Click(object sender, EventArgs e)
        {
            RunReport();
        }

        private void buttonIsolate_Click(object sender, EventArgs e)
        {
            IsolateSelected();
        }

        private void buttonUndoIsolate_Click(object sender, EventArgs e)
        {
            if (_focus == null) return;
            _focus.RestoreIsolation();
            Info(UiLanguage.T("Isolation undone."));
        }

        private void buttonIgnore_Click(object sender, EventArgs e)
        {
            IgnoreSelected();
        }

        private void buttonExportPdf_Click(object sender, EventArgs e)
        {
            ExportPdf();
        }

        private void treeIssues_DoubleClick(object sender, EventArgs e)
        {
            ZoomToSelected();
        }

        /// <summary>Runs the check against the model and shows the visible findings.</summary>
        private void RunReport()
        {
            // With no engine, Run does nothing, and the tree and status keep what they showed
            // before.
            if (_engine == null) return;

            // The previous cursor is restored in the finally block, so the wait cursor also goes
            // away after a failed or throwing run.
            Cursor previous = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // The engine gets two lookups: whether a category key is enabled in settings, and
                // whether an issue key was ignored in this panel.
                OperationResult<DesignReportResult> result = _engine.Run(
                    key => _settings.IsReportCategoryEnabled(key),
                    key => _ignored.Contains(key));

                // On failure the tree and _lastResult keep the previous result, so Export still
                // writes that earlier result.
                if (result.Failed)
                {
                    Warn(result.Message);
                    return;
                }

                _lastResult = result.Value;
                Populate(result.Value);
                // For example, 5 issues in 2 categories shows "5 issue(s) across 2 category(ies).
                // " followed by the summary text.
                Info(UiLanguage.F("{0} issue(s) across {1} category(ies). {2}",
                    result.Value.Issues.Count,
                    result.Value.ByCategory().Count(),
                    result.Value.Summary));
            }
            finally
            {
                Cursor.Current = previous;
            }
        }

        private void Populate(DesignReportResult result)
        {
            // BeginUpdate and EndUpdate stop the tree from repainting after each added node. Clear
            // drops the nodes from the previous run.
            treeIssues.BeginUpdate();
            treeIssues.Nodes.Clear();

            foreach (var group in result.ByCategory())
            {
                // A category node reads like "Holes (3)" and has no Tag. Only the child issue
                // nodes carry a DesignIssue.
                var node = new TreeNode(group.Key + " (" + group.Count() + ")");
                foreach (DesignIssue issue in group)
                {
                    node.Nodes.Add(new TreeNode(issue.Title) { Tag = issue });
                }
                treeIssues.Nodes.Add(node);
            }

            treeIssues.ExpandAll();
            treeIssues.EndUpdate();
        }

        private DesignIssue SelectedIssue
        {
            // Category nodes have no DesignIssue tag, so selecting one yields null.
            get { return treeIssues.SelectedNode == null ? null : treeIssues.SelectedNode.Tag as DesignIssue; }
        }

        private void ZoomToSelected()
        {
            DesignIssue issue = SelectedIssue;
            // Double-clicking a category, or an issue without components, silently does nothing.
            if (issue == null || issue.Occurrences.Count == 0) return;

            _focus.ZoomTo(issue.Occurrences);
            Info(UiLanguage.F("Zoomed to: {0}", issue.Title));
        }

        private void IsolateSelected()
        {
            DesignIssue issue = SelectedIssue;
            if (issue == null || issue.Occurrences.Count == 0)
            {
                Warn(UiLanguage.T("Select an issue that has components."));
                return;
            }

            // The Undo isolate button reverses this through RestoreIsolation.
            _focus.Isolate(issue.Occurrences);
            Info(UiLanguage.F("Isolated {0} component(s). Use Undo isolate to restore.", issue.Occurrences.Count));
        }

        /// <summary>Hides an issue for the current session so the result reads cleanly.</summary>
        private void IgnoreSelected()
        {
            DesignIssue issue = SelectedIssue;
            if (issue == null)
            {
                Warn(UiLanguage.T("Select an issue to ignore."));
                return;
            }

            // The key is remembered so later runs skip the issue.
            _ignored.Add(issue.Key);
            // The current result is rebuilt without this issue instance, so the PDF leaves it out.
            // The Where filter compares by reference, so only this object is dropped.
            _lastResult = new DesignReportResult(_lastResult.Summary, _lastResult.Issues.Where(i => i != issue).ToList());
            TreeNode node = treeIssues.SelectedNode;
            // Only issue nodes have a parent. The category node stays in the tree even when its
            // last issue is removed.
            if (node != null && node.Parent != null) node.Parent.Nodes.Remove(node);
            Info(UiLanguage.F("Ignored: {0}", issue.Title));
        }

        private void ExportPdf()
        {
            if (_lastResult == null)
            {
                Warn(UiLanguage.T("Run the report first."));
                return;
            }

            // The folder is asked for only once and then saved to settings, so later exports reuse
            // it. Cancelling the dialog ends the export without writing anything.
            string folder = _settings.ReportOutputFolder;
            if (string.IsNullOrWhiteSpace(folder))
            {
                using (var dialog = new FolderBrowserDialog { Description = UiLanguage.T("Where to save the report PDF") })
                {
                    if (dialog.ShowDialog(this) != DialogResult.OK) return;
                    folder = dialog.SelectedPath;
                    _settings.ReportOutputFolder = folder;
                    _settings.Save();
                }
            }

            // "Frame.iam" becomes "Frame_DesignReport_<yyMMdd_HHmmss>.pdf". The stamp goes down to
            // the second, so files from different seconds get different names.
            string documentName = _lastResult.Summary.DocumentName ?? "Report";
            string file = Path.GetFileNameWithoutExtension(documentName)
                + "_DesignReport_" + DateTime.Now.ToString("yyMMdd_HHmmss") + ".pdf";
            string output = Path.Combine(folder, file);

            // Try to capture a cover view; the PDF is still written when capture fails.
            string coverFile = null;
            try
            {
                // The cover is captured at 1600x1200 under a temp path. Any exception is
                // swallowed, so coverFile stays null and the PDF is written without a cover.
                coverFile = _environment.CaptureCoverView(
                    Path.Combine(Path.GetTempPath(), "braretro_report"), 1600, 1200);
            }
            catch (Exception)
            {
            }

            try
            {
                DesignReportPdf.Write(_lastResult, output, _settings.ReportLogoPath, coverFile,
                    _settings.TitleBlock);
                Info(UiLanguage.F("PDF written: {0}", Path.GetFileName(output)));

                // If the viewer fails to open, the error is only logged. The PDF is already
                // written and the status already says so.
                try
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(output)
                    {
                        UseShellExecute = true
                    });
                }
                catch (Exception openError)
                {
                    ErrorLog.Write(openError, "opening the written PDF in the default viewer");
                }
            }
            catch (Exception error)
            {
                Warn(UiLanguage.F("PDF failed: {0}", error.Message));
            }
            finally
            {
                // The temporary cover is deleted whether or not the PDF was written, and any
                // delete error is ignored.
                if (coverFile != null)
                {
                    try { File.Delete(coverFile); }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Info and Warn differ only in the log level and the label colour.
        /// </summary>
        private void Info(string message)
        {
            ErrorLog.Activity("info", message);
            labelStatus.ForeColor = Theme.Sub;
            labelStatus.Text = message;
        }

        private void Warn(string message)
        {
            ErrorLog.Activity("warn", message);
            labelStatus.ForeColor = Theme.Bad;
            labelStatus.Text = message;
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
        /// Builds the layout: the header and action tiles dock at the top, the status row docks at
        /// the bottom, and the tree fills the rest. WinForms docks controls from the end of the
        /// Controls collection backward, so the Fill tree is added first to get the space left
        /// over.
        /// </summary>
        private void InitializeComponent()
        {
            panelHeader = new Panel();
            labelTitle = new Label();
            flowActions = new TileFlow();
            buttonRun = new ThemedButton();
            buttonIsolate = new ThemedButton();
            buttonUndoIsolate = new ThemedButton();
            buttonIgnore = new ThemedButton();
            buttonExportPdf = new ThemedButton();
            treeIssues = new ThemedTreeView();
            tableStatus = new TableLayoutPanel();
            labelStatus = new Label();
            panelHeader.SuspendLayout();
            flowActions.SuspendLayout();
            tableStatus.SuspendLayout();
            SuspendLayout();

            // panelHeader
            panelHeader.Dock = DockStyle.Top;
            panelHeader.BackColor = SystemColors.Control;
            panelHeader.Controls.Add(labelTitle);
            panelHeader.Name = "panelHeader";
            panelHeader.Size = new Size(420, 30);
            panelHeader.TabIndex = 0;

            // labelTitle
            labelTitle.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            labelTitle.ForeColor = SystemColors.ControlText;
            labelTitle.Dock = DockStyle.Fill;
            labelTitle.Name = "labelTitle";
            labelTitle.Padding = new Padding(8, 0, 0, 0);
            labelTitle.Size = new Size(420, 30);
            labelTitle.TabIndex = 0;
            labelTitle.Text = "Design Report";
            labelTitle.TextAlign = ContentAlignment.MiddleLeft;

            // flowActions
            flowActions.Dock = DockStyle.Top;
            flowActions.BackColor = SystemColors.Control;
            flowActions.Controls.Add(buttonRun);
            flowActions.Controls.Add(buttonIsolate);
            flowActions.Controls.Add(buttonUndoIsolate);
            flowActions.Controls.Add(buttonIgnore);
            flowActions.Controls.Add(buttonExportPdf);
            flowActions.Name = "flowActions";
            flowActions.Columns = 0;
            flowActions.Padding = new Padding(8, 8, 8, 4);
            flowActions.Size = new Size(420, 68);
            flowActions.TabIndex = 1;

            // buttonRun
            buttonRun.Name = "buttonRun";
            buttonRun.Kind = ButtonKind.Tile;
            buttonRun.Margin = new Padding(0);
            buttonRun.Glyph = "\uE768";
            buttonRun.Primary = true;
            buttonRun.Size = new Size(96, 62);
            buttonRun.TabIndex = 0;
            buttonRun.Text = "Run";
            buttonRun.UseVisualStyleBackColor = true;
            buttonRun.Click += buttonRun_Click;

            // buttonIsolate
            buttonIsolate.Name = "buttonIsolate";
            buttonIsolate.Kind = ButtonKind.Tile;
            buttonIsolate.Margin = new Padding(0);
            buttonIsolate.Glyph = "\uE9A9";
            buttonIsolate.Size = new Size(96, 62);
            buttonIsolate.TabIndex = 1;
            buttonIsolate.Text = "Isolate";
            buttonIsolate.UseVisualStyleBackColor = true;
            buttonIsolate.Click += buttonIsolate_Click;

            // buttonUndoIsolate
            buttonUndoIsolate.Name = "buttonUndoIsolate";
            buttonUndoIsolate.Kind = ButtonKind.Tile;
            buttonUndoIsolate.Margin = new Padding(0);
            buttonUndoIsolate.Glyph = "\uE7A7";
            buttonUndoIsolate.Size = new Size(96, 62);
            buttonUndoIsolate.TabIndex = 2;
            buttonUndoIsolate.Text = "Undo isolate";
            buttonUndoIsolate.UseVisualStyleBackColor = true;
            buttonUndoIsolate.Click += buttonUndoIsolate_Click;

            // buttonIgnore
            buttonIgnore.Name = "buttonIgnore";
            buttonIgnore.Kind = ButtonKind.Tile;
            buttonIgnore.Margin = new Padding(0);
            buttonIgnore.Glyph = "\uE711";
            buttonIgnore.Size = new Size(96, 62);
            buttonIgnore.TabIndex = 3;
            buttonIgnore.Text = "Ignore";
            buttonIgnore.UseVisualStyleBackColor = true;
            buttonIgnore.Click += buttonIgnore_Click;

            // buttonExportPdf
            buttonExportPdf.Name = "buttonExportPdf";
            buttonExportPdf.Kind = ButtonKind.Tile;
            buttonExportPdf.Margin = new Padding(0);
            buttonExportPdf.Badge = "PDF";
            buttonExportPdf.Glyph = "\uE8A5";
            buttonExportPdf.Size = new Size(96, 62);
            buttonExportPdf.TabIndex = 4;
            buttonExportPdf.Text = "Export PDF";
            buttonExportPdf.UseVisualStyleBackColor = true;
            buttonExportPdf.Click += buttonExportPdf_Click;

            // treeIssues
            treeIssues.Dock = DockStyle.Fill;
            treeIssues.BorderStyle = BorderStyle.FixedSingle;
            treeIssues.HideSelection = false;
            treeIssues.Name = "treeIssues";
            treeIssues.Size = new Size(420, 344);
            treeIssues.TabIndex = 2;
            treeIssues.DoubleClick += treeIssues_DoubleClick;

            // labelStatus
            labelStatus.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            labelStatus.AutoSize = true;
            labelStatus.BackColor = SystemColors.Control;
            labelStatus.Margin = new Padding(0);
            labelStatus.ForeColor = SystemColors.GrayText;
            labelStatus.Name = "labelStatus";
            labelStatus.Padding = new Padding(8, 6, 8, 6);
            labelStatus.Size = new Size(420, 38);
            labelStatus.TabIndex = 3;
            labelStatus.Text = "Open an assembly and press Run.";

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

            // ReportPanelUc
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            BackColor = Color.White;
            Controls.Add(treeIssues);
            Controls.Add(tableStatus);
            Controls.Add(flowActions);
            Controls.Add(panelHeader);
            MinimumSize = new Size(340, 300);
            Name = "ReportPanelUc";
            Size = new Size(420, 480);
            panelHeader.ResumeLayout(false);
            flowActions.ResumeLayout(false);
            tableStatus.ResumeLayout(false);
            tableStatus.PerformLayout();
            ResumeLayout(false);
        }
    }
}
