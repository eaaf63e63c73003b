/*
 * Shows a list of audit findings in a four-column report window and lets the user copy them to the
 * clipboard as tab-separated text. The constructor fills one row per entry in
 * AuditResult.Findings, puts the result's summary and an optional note in the footer label, and
 * wires the copy button. CopyAsTable rebuilds the text from the same findings, so the table and
 * the clipboard text keep the same column order. After a copy, the footer label reports success or
 * failure in place of the summary.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using BrareTro.Backend;
using BrareTro.Ui;

namespace BrareTro.Panels.AssemblyTools
{
    internal sealed class AuditReportDialog : Form
    {
        /// <summary>
        /// Kept so CopyAsTable can read the findings again when the user clicks the copy button.
        /// </summary>
        private readonly AuditResult _result;

        private System.ComponentModel.IContainer components;
        private ThemedListView list;
        private ColumnHeader columnComponent;
        private ColumnHeader columnFile;
        private ColumnHeader columnIssue;
        private ColumnHeader columnDetail;
        private TableLayoutPanel footer;
        private Label labelSummary;
        private FlowLayoutPanel flowButtons;
        private ThemedButton buttonCopy;
        private ThemedButton buttonClose;

        public AuditReportDialog(AuditResult result, string isolateNote)
        {
            _result = result;
            InitializeComponent();
            Text = result.Title;

            // BeginUpdate and EndUpdate hold off repainting, so a long findings list is drawn once
            // after all rows are added.
            list.BeginUpdate();
            foreach (AuditFinding finding in result.Findings)
            {
                // Null fields become empty strings, so every row has four cells in column order.
                ListViewItem row = new ListViewItem(finding.Component ?? string.Empty);
                row.SubItems.Add(finding.File ?? string.Empty);
                row.SubItems.Add(finding.Issue ?? string.Empty);
                row.SubItems.Add(finding.Detail ?? string.Empty);
                list.Items.Add(row);
            }

            list.EndUpdate();

            // The note is added with a leading space only when it is non-empty, e.g. summary "3
            // issues" and note "N" give "3 issues N".
            labelSummary.Text = result.Summarize()
                + (string.IsNullOrEmpty(isolateNote) ? string.Empty : " " + isolateNote);

            buttonCopy.Click += (s, e) => CopyAsTable();
            UiScale.Apply(this);
        }

        /// <summary>Tab-separated text — pastes straight into Excel.</summary>
        private void CopyAsTable()
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine("Component\tFile\tIssue\tDetail");

            foreach (AuditFinding finding in _result.Findings)
            {
                text.AppendLine(string.Join("\t",
                    finding.Component ?? string.Empty,
                    finding.File ?? string.Empty,
                    finding.Issue ?? string.Empty,
                    finding.Detail ?? string.Empty));
            }

            // A failed clipboard write is shown in the summary label instead of escaping the click
            // handler.
            try
            {
                System.Windows.Forms.Clipboard.SetText(text.ToString());
                // The count is the number of findings; the header line is not counted.
                labelSummary.Text = UiLanguage.F("{0} row(s) copied.", _result.Findings.Count);
            }
            catch (Exception ex)
            {
                labelSummary.Text = UiLanguage.F("Could not copy: {0}", ex.Message);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.list = new ThemedListView();
            this.columnComponent = new ColumnHeader();
            this.columnFile = new ColumnHeader();
            this.columnIssue = new ColumnHeader();
            this.columnDetail = new ColumnHeader();
            this.footer = new TableLayoutPanel();
            this.labelSummary = new Label();
            this.flowButtons = new FlowLayoutPanel();
            this.buttonCopy = new ThemedButton();
            this.buttonClose = new ThemedButton();
            this.footer.SuspendLayout();
            this.flowButtons.SuspendLayout();
            this.SuspendLayout();
            //
            // list
            //
            this.list.Columns.AddRange(new ColumnHeader[]
            {
                this.columnComponent,
                this.columnFile,
                this.columnIssue,
                this.columnDetail
            });
            this.list.Dock = DockStyle.Fill;
            this.list.FullRowSelect = true;
            this.list.GridLines = true;
            this.list.HideSelection = false;
            this.list.MultiSelect = true;
            this.list.Name = "list";
            this.list.TabIndex = 0;
            this.list.UseCompatibleStateImageBehavior = false;
            this.list.View = View.Details;
            //
            // columnComponent
            //
            this.columnComponent.Text = "Component";
            this.columnComponent.Width = 220;
            //
            // columnFile
            //
            this.columnFile.Text = "File";
            this.columnFile.Width = 200;
            //
            // columnIssue
            //
            this.columnIssue.Text = "Issue";
            this.columnIssue.Width = 230;
            //
            // columnDetail
            //
            this.columnDetail.Text = "Detail";
            this.columnDetail.Width = 240;
            //
            // footer
            //
            this.footer.AutoSize = true;
            this.footer.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.footer.ColumnCount = 2;
            this.footer.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.footer.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            this.footer.Controls.Add(this.labelSummary, 0, 0);
            this.footer.Controls.Add(this.flowButtons, 1, 0);
            this.footer.Dock = DockStyle.Bottom;
            this.footer.Name = "footer";
            this.footer.Padding = new Padding(8);
            this.footer.RowCount = 1;
            this.footer.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.footer.TabIndex = 1;
            //
            // labelSummary
            //
            this.labelSummary.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.labelSummary.AutoSize = true;
            this.labelSummary.ForeColor = SystemColors.GrayText;
            this.labelSummary.Margin = new Padding(0, 4, 8, 0);
            this.labelSummary.Name = "labelSummary";
            this.labelSummary.TabIndex = 0;
            //
            // flowButtons
            //
            this.flowButtons.AutoSize = true;
            this.flowButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.flowButtons.Controls.Add(this.buttonCopy);
            this.flowButtons.Controls.Add(this.buttonClose);
            this.flowButtons.Margin = new Padding(0);
            this.flowButtons.Name = "flowButtons";
            this.flowButtons.TabIndex = 1;
            this.flowButtons.WrapContents = false;
            //
            // buttonCopy
            //
            this.buttonCopy.AutoSize = true;
            this.buttonCopy.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.buttonCopy.Margin = new Padding(0, 0, 8, 0);
            this.buttonCopy.MinimumSize = new Size(110, 26);
            this.buttonCopy.Name = "buttonCopy";
            this.buttonCopy.Glyph = "\uE8C8";
            this.buttonCopy.TabIndex = 0;
            this.buttonCopy.Text = "Copy as table";
            this.buttonCopy.UseVisualStyleBackColor = true;
            //
            // buttonClose
            //
            this.buttonClose.AutoSize = true;
            this.buttonClose.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.buttonClose.DialogResult = DialogResult.OK;
            this.buttonClose.Margin = new Padding(0);
            this.buttonClose.MinimumSize = new Size(80, 26);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.TabIndex = 1;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            //
            // AuditReportDialog
            //
            this.AcceptButton = this.buttonClose;
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.ClientSize = new Size(920, 480);
            this.Controls.Add(this.list);
            this.Controls.Add(this.footer);
            this.MinimumSize = new Size(560, 320);
            this.Name = "AuditReportDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Assembly check";
            this.TopMost = true;
            this.footer.ResumeLayout(false);
            this.footer.PerformLayout();
            this.flowButtons.ResumeLayout(false);
            this.flowButtons.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

}
