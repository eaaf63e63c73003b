/*
 * Edits the report title block stored in a ShellSettings object through a WinForms user control.
 * The settings-taking constructor builds the controls and then copies each stored value into its
 * text box. Every text box's TextChanged event goes to one handler. That handler rebuilds the
 * whole TitleBlockInfo from all the trimmed box values and saves the settings at once. A loading
 * flag, set during the initial fill, stops those programmatic assignments from writing back.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BrareTro.Settings;
using BrareTro.Ui;

namespace BrareTro.Panels.DesignReport
{
    /// <summary>
    /// Settings sub-panel for the ISO 7200 title block printed on engineering
    /// reports.
    /// </summary>
    public sealed class TitleBlockPanelUc : UserControl
    {
        /// <summary>
        /// Null when the control is built through the parameterless constructor, in which case
        /// field_TextChanged never saves.
        /// </summary>
        private readonly ShellSettings _settings;
        /// <summary>
        /// True only while LoadFields assigns text, so field_TextChanged ignores the TextChanged
        /// events those assignments raise.
        /// </summary>
        private bool _loading;

        private IContainer components;
        private Panel panelHeader;
        private Label labelTitle;
        private TableLayoutPanel tableRoot;
        private Label labelHelp;
        private Label labelNote;
        private Label labelOwner;
        private ThemedTextBox textOwner;
        private Label labelDocType;
        private ThemedTextBox textDocType;
        private Label labelStatus;
        private ThemedTextBox textStatus;
        private Label labelCreator;
        private ThemedTextBox textCreator;
        private Label labelApprover;
        private ThemedTextBox textApprover;
        private Label labelIdent;
        private ThemedTextBox textIdent;
        private Label labelDept;
        private ThemedTextBox textDept;
        private Label labelTechRef;
        private ThemedTextBox textTechRef;
        private Label labelLang;
        private ThemedTextBox textLang;
        private Label labelRev;
        private ThemedTextBox textRev;
        private Label labelCopyright;
        private ThemedTextBox textCopyright;

        public TitleBlockPanelUc()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to this() so every control exists before LoadFields writes into it.
        /// </summary>
        public TitleBlockPanelUc(ShellSettings settings) : this()
        {
            _settings = settings;
            LoadFields();
        }

        private void LoadFields()
        {
            // With no stored title block, the boxes show whatever defaults a new TitleBlockInfo
            // carries.
            TitleBlockInfo t = _settings.TitleBlock ?? new TitleBlockInfo();
            _loading = true;
            try
            {
                textOwner.Text = t.LegalOwner;
                textDocType.Text = t.DocumentType;
                textStatus.Text = t.DocumentStatus;
                textCreator.Text = t.Creator;
                textApprover.Text = t.ApprovedBy;
                textIdent.Text = t.IdentificationNumber;
                textDept.Text = t.ResponsibleDepartment;
                textTechRef.Text = t.TechnicalReference;
                textLang.Text = t.LanguageCode;
                textRev.Text = t.Revision;
                textCopyright.Text = t.CopyrightNotice;
            }
            finally
            {
                // Cleared in finally so that later user edits still save even if an assignment
                // threw.
                _loading = false;
            }
        }

        private void field_TextChanged(object sender, EventArgs e)
        {
            if (_loading || _settings == null) return;
            // Replaces the whole object, so editing one box writes all eleven values; typing " A1
            // " as the revision stores "A1" while the box keeps its spaces.
            _settings.TitleBlock = new TitleBlockInfo
            {
                LegalOwner = textOwner.Text.Trim(),
                DocumentType = textDocType.Text.Trim(),
                DocumentStatus = textStatus.Text.Trim(),
                Creator = textCreator.Text.Trim(),
                ApprovedBy = textApprover.Text.Trim(),
                IdentificationNumber = textIdent.Text.Trim(),
                ResponsibleDepartment = textDept.Text.Trim(),
                TechnicalReference = textTechRef.Text.Trim(),
                LanguageCode = textLang.Text.Trim(),
                Revision = textRev.Text.Trim(),
                CopyrightNotice = textCopyright.Text.Trim()
            };
            // Runs on every text change, so each keystroke is persisted.
            _settings.Save();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Rows 1 to 11 pair a label in column 0 with its box in column 1, and the last row absorbs
        /// spare height. Adding tableRoot before panelHeader lets the header take the top edge
        /// while the table fills the rest.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelHeader = new Panel();
            this.labelTitle = new Label();
            this.tableRoot = new TableLayoutPanel();
            this.labelHelp = new Label();
            this.labelNote = new Label();
            this.labelOwner = new Label();
            this.textOwner = new ThemedTextBox();
            this.labelDocType = new Label();
            this.textDocType = new ThemedTextBox();
            this.labelStatus = new Label();
            this.textStatus = new ThemedTextBox();
            this.labelCreator = new Label();
            this.textCreator = new ThemedTextBox();
            this.labelApprover = new Label();
            this.textApprover = new ThemedTextBox();
            this.labelIdent = new Label();
            this.textIdent = new ThemedTextBox();
            this.labelDept = new Label();
            this.textDept = new ThemedTextBox();
            this.labelTechRef = new Label();
            this.textTechRef = new ThemedTextBox();
            this.labelLang = new Label();
            this.textLang = new ThemedTextBox();
            this.labelRev = new Label();
            this.textRev = new ThemedTextBox();
            this.labelCopyright = new Label();
            this.textCopyright = new ThemedTextBox();
            this.panelHeader.SuspendLayout();
            this.tableRoot.SuspendLayout();
            this.SuspendLayout();

            // panelHeader
            this.panelHeader.Dock = DockStyle.Top;
            this.panelHeader.BackColor = SystemColors.Control;
            this.panelHeader.Controls.Add(this.labelTitle);
            this.panelHeader.Name = "panelHeader";
            this.panelHeader.Size = new System.Drawing.Size(420, 28);
            this.panelHeader.TabIndex = 0;

            // labelTitle
            this.labelTitle.Dock = DockStyle.Fill;
            this.labelTitle.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            this.labelTitle.ForeColor = SystemColors.ControlText;
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Padding = new Padding(8, 0, 0, 0);
            this.labelTitle.Size = new System.Drawing.Size(420, 28);
            this.labelTitle.TabIndex = 0;
            this.labelTitle.Text = "ISO 7200 title block";
            this.labelTitle.TextAlign = ContentAlignment.MiddleLeft;

            // labelHelp
            this.labelHelp.ForeColor = SystemColors.GrayText;
            this.labelHelp.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.labelHelp.AutoSize = true;
            this.labelHelp.Margin = new Padding(0, 0, 0, 8);
            this.labelHelp.Name = "labelHelp";
            this.labelHelp.Size = new System.Drawing.Size(400, 38);
            this.labelHelp.TabIndex = 1;
            this.labelHelp.Text = "These fields are printed in the title block on every report page. * marks a field ISO 7200 lists as mandatory.";

            // labelOwner / textOwner
            this.labelOwner.Anchor = AnchorStyles.Left;
            this.labelOwner.AutoSize = true;
            this.labelOwner.Margin = new Padding(0, 0, 8, 8);
            this.labelOwner.Name = "labelOwner";
            this.labelOwner.Size = new System.Drawing.Size(132, 20);
            this.labelOwner.TabIndex = 2;
            this.labelOwner.Text = "Legal owner *";
            this.textOwner.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.textOwner.Margin = new Padding(0, 0, 0, 8);
            this.textOwner.MinimumSize = new System.Drawing.Size(100, 0);
            this.textOwner.Name = "textOwner";
            this.textOwner.Size = new System.Drawing.Size(260, 23);
            this.textOwner.TabIndex = 3;
            this.textOwner.TextChanged += new EventHandler(this.field_TextChanged);

            // labelDocType / textDocType
            this.labelDocType.Anchor = AnchorStyles.Left;
            this.labelDocType.AutoSize = true;
            this.labelDocType.Margin = new Padding(0, 0, 8, 8);
            this.labelDocType.Name = "labelDocType";
            this.labelDocType.Size = new System.Drawing.Size(132, 20);
            this.labelDocType.TabIndex = 4;
            this.labelDocType.Text = "Document type *";
            this.textDocType.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.textDocType.Margin = new Padding(0, 0, 0, 8);
            this.textDocType.MinimumSize = new System.Drawing.Size(100, 0);
            this.textDocType.Name = "textDocType";
            this.textDocType.Size = new System.Drawing.Size(260, 23);
            this.textDocType.TabIndex = 5;
            this.textDocType.TextChanged += new EventHandler(this.field_TextChanged);

            // labelStatus / textStatus
            this.labelStatus.Anchor = AnchorStyles.Left;
            this.labelStatus.AutoSize = true;
            this.labelStatus.Margin = new Padding(0, 0, 8, 8);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(132, 20);
            this.labelStatus.TabIndex = 6;
            this.labelStatus.Text = "Document status *";
            this.textStatus.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.textStatus.Margin = new Padding(0, 0, 0, 8);
            this.textStatus.MinimumSize = new System.Drawing.Size(100, 0);
            this.textStatus.Name = "textStatus";
            this.textStatus.Size = new System.Drawing.Size(260, 23);
            this.textStatus.TabIndex = 7;
            this.textStatus.TextChanged += new EventHandler(this.field_TextChanged);

            // labelCreator / textCreator
            this.labelCreator.Anchor = AnchorStyles.Left;
            this.labelCreator.AutoSize = true;
            this.labelCreator.Margin = new Padding(0, 0, 8, 8);
            this.labelCreator.Name = "labelCreator";
            this.labelCreator.Size = new System.Drawing.Size(132, 20);
            this.labelCreator.TabIndex = 8;
            this.labelCreator.Text = "Creator *";
            this.textCreator.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.textCreator.Margin = new Padding(0, 0, 0, 8);
            this.textCreator.MinimumSize = new System.Drawing.Size(100, 0);
            this.textCreator.Name = "textCreator";
            this.textCreator.Size = new System.Drawing.Size(260, 23);
            this.textCreator.TabIndex = 9;
            this.textCreator.TextChanged += new EventHandler(this.field_TextChanged);

            // labelApprover / textApprover
            this.labelApprover.Anchor = AnchorStyles.Left;
            this.labelApprover.AutoSize = true;
            this.labelApprover.Margin = new Padding(0, 0, 8, 8);
            this.labelApprover.Name = "labelApprover";
            this.labelApprover.Size = new System.Drawing.Size(132, 20);
            this.labelApprover.TabIndex = 10;
            this.labelApprover.Text = "Approval person *";
            this.textApprover.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.textApprover.Margin = new Padding(0, 0, 0, 8);
            this.textApprover.MinimumSize = new System.Drawing.Size(100, 0);
            this.textApprover.Name = "textApprover";
            this.textApprover.Size = new System.Drawing.Size(260, 23);
            this.textApprover.TabIndex = 11;
            this.textApprover.TextChanged += new EventHandler(this.field_TextChanged);

            // labelIdent / textIdent
            this.labelIdent.Anchor = AnchorStyles.Left;
            this.labelIdent.AutoSize = true;
            this.labelIdent.Margin = new Padding(0, 0, 8, 8);
            this.labelIdent.Name = "labelIdent";
            this.labelIdent.Size = new System.Drawing.Size(132, 20);
            this.labelIdent.TabIndex = 12;
            this.labelIdent.Text = "Identification no. *";
            this.textIdent.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.textIdent.Margin = new Padding(0, 0, 0, 8);
            this.textIdent.MinimumSize = new System.Drawing.Size(100, 0);
            this.textIdent.Name = "textIdent";
            this.textIdent.Size = new System.Drawing.Size(260, 23);
            this.textIdent.TabIndex = 13;
            this.textIdent.TextChanged += new EventHandler(this.field_TextChanged);

            // labelDept / textDept
            this.labelDept.Anchor = AnchorStyles.Left;
            this.labelDept.AutoSize = true;
            this.labelDept.Margin = new Padding(0, 0, 8, 8);
            this.labelDept.Name = "labelDept";
            this.labelDept.Size = new System.Drawing.Size(132, 20);
            this.labelDept.TabIndex = 14;
            this.labelDept.Text = "Department";
            this.textDept.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.textDept.Margin = new Padding(0, 0, 0, 8);
            this.textDept.MinimumSize = new System.Drawing.Size(100, 0);
            this.textDept.Name = "textDept";
            this.textDept.Size = new System.Drawing.Size(260, 23);
            this.textDept.TabIndex = 15;
            this.textDept.TextChanged += new EventHandler(this.field_TextChanged);

            // labelTechRef / textTechRef
            this.labelTechRef.Anchor = AnchorStyles.Left;
            this.labelTechRef.AutoSize = true;
            this.labelTechRef.Margin = new Padding(0, 0, 8, 8);
            this.labelTechRef.Name = "labelTechRef";
            this.labelTechRef.Size = new System.Drawing.Size(132, 20);
            this.labelTechRef.TabIndex = 16;
            this.labelTechRef.Text = "Technical reference";
            this.textTechRef.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.textTechRef.Margin = new Padding(0, 0, 0, 8);
            this.textTechRef.MinimumSize = new System.Drawing.Size(100, 0);
            this.textTechRef.Name = "textTechRef";
            this.textTechRef.Size = new System.Drawing.Size(260, 23);
            this.textTechRef.TabIndex = 17;
            this.textTechRef.TextChanged += new EventHandler(this.field_TextChanged);

            // labelLang / textLang
            this.labelLang.Anchor = AnchorStyles.Left;
            this.labelLang.AutoSize = true;
            this.labelLang.Margin = new Padding(0, 0, 8, 8);
            this.labelLang.Name = "labelLang";
            this.labelLang.Size = new System.Drawing.Size(132, 20);
            this.labelLang.TabIndex = 18;
            this.labelLang.Text = "Language code";
            this.textLang.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.textLang.Margin = new Padding(0, 0, 0, 8);
            this.textLang.MinimumSize = new System.Drawing.Size(100, 0);
            this.textLang.Name = "textLang";
            this.textLang.Size = new System.Drawing.Size(260, 23);
            this.textLang.TabIndex = 19;
            this.textLang.TextChanged += new EventHandler(this.field_TextChanged);

            // labelRev / textRev
            this.labelRev.Anchor = AnchorStyles.Left;
            this.labelRev.AutoSize = true;
            this.labelRev.Margin = new Padding(0, 0, 8, 8);
            this.labelRev.Name = "labelRev";
            this.labelRev.Size = new System.Drawing.Size(132, 20);
            this.labelRev.TabIndex = 20;
            this.labelRev.Text = "Revision";
            this.textRev.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.textRev.Margin = new Padding(0, 0, 0, 8);
            this.textRev.MinimumSize = new System.Drawing.Size(100, 0);
            this.textRev.Name = "textRev";
            this.textRev.Size = new System.Drawing.Size(260, 23);
            this.textRev.TabIndex = 21;
            this.textRev.TextChanged += new EventHandler(this.field_TextChanged);

            // labelCopyright / textCopyright
            this.labelCopyright.Anchor = AnchorStyles.Left;
            this.labelCopyright.AutoSize = true;
            this.labelCopyright.Margin = new Padding(0, 0, 8, 0);
            this.labelCopyright.Name = "labelCopyright";
            this.labelCopyright.Size = new System.Drawing.Size(132, 20);
            this.labelCopyright.TabIndex = 22;
            this.labelCopyright.Text = "Copyright notice";
            this.textCopyright.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.textCopyright.Margin = new Padding(0, 0, 0, 0);
            this.textCopyright.MinimumSize = new System.Drawing.Size(100, 0);
            this.textCopyright.Name = "textCopyright";
            this.textCopyright.Size = new System.Drawing.Size(260, 23);
            this.textCopyright.TabIndex = 23;
            this.textCopyright.TextChanged += new EventHandler(this.field_TextChanged);

            // labelNote
            this.labelNote.ForeColor = SystemColors.GrayText;
            this.labelNote.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.labelNote.AutoSize = true;
            this.labelNote.Margin = new Padding(0, 0, 0, 8);
            this.labelNote.Name = "labelNote";
            this.labelNote.Size = new System.Drawing.Size(400, 52);
            this.labelNote.TabIndex = 90;
            this.labelNote.Text = "Leave the identification number blank to have one derived per report from the assembly name and date. Title, date of issue and sheet number come from the report itself.";

            // tableRoot
            this.tableRoot.AutoScroll = true;
            this.tableRoot.ColumnCount = 2;
            this.tableRoot.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            this.tableRoot.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableRoot.Controls.Add(this.labelHelp, 0, 0);
            this.tableRoot.Controls.Add(this.labelOwner, 0, 1);
            this.tableRoot.Controls.Add(this.textOwner, 1, 1);
            this.tableRoot.Controls.Add(this.labelDocType, 0, 2);
            this.tableRoot.Controls.Add(this.textDocType, 1, 2);
            this.tableRoot.Controls.Add(this.labelStatus, 0, 3);
            this.tableRoot.Controls.Add(this.textStatus, 1, 3);
            this.tableRoot.Controls.Add(this.labelCreator, 0, 4);
            this.tableRoot.Controls.Add(this.textCreator, 1, 4);
            this.tableRoot.Controls.Add(this.labelApprover, 0, 5);
            this.tableRoot.Controls.Add(this.textApprover, 1, 5);
            this.tableRoot.Controls.Add(this.labelIdent, 0, 6);
            this.tableRoot.Controls.Add(this.textIdent, 1, 6);
            this.tableRoot.Controls.Add(this.labelDept, 0, 7);
            this.tableRoot.Controls.Add(this.textDept, 1, 7);
            this.tableRoot.Controls.Add(this.labelTechRef, 0, 8);
            this.tableRoot.Controls.Add(this.textTechRef, 1, 8);
            this.tableRoot.Controls.Add(this.labelLang, 0, 9);
            this.tableRoot.Controls.Add(this.textLang, 1, 9);
            this.tableRoot.Controls.Add(this.labelRev, 0, 10);
            this.tableRoot.Controls.Add(this.textRev, 1, 10);
            this.tableRoot.Controls.Add(this.labelCopyright, 0, 11);
            this.tableRoot.Controls.Add(this.textCopyright, 1, 11);
            this.tableRoot.Controls.Add(this.labelNote, 0, 12);
            this.tableRoot.Dock = DockStyle.Fill;
            this.tableRoot.Name = "tableRoot";
            this.tableRoot.Padding = new Padding(8);
            this.tableRoot.RowCount = 14;
            this.tableRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableRoot.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableRoot.SetColumnSpan(this.labelHelp, 2);
            this.tableRoot.SetColumnSpan(this.labelNote, 2);
            this.tableRoot.TabIndex = 1;

            // TitleBlockPanelUc
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.BackColor = Color.White;
            this.Controls.Add(this.tableRoot);
            this.Controls.Add(this.panelHeader);
            this.MinimumSize = new System.Drawing.Size(320, 300);
            this.Name = "TitleBlockPanelUc";
            this.Size = new System.Drawing.Size(420, 452);
            this.panelHeader.ResumeLayout(false);
            this.tableRoot.ResumeLayout(false);
            this.tableRoot.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
