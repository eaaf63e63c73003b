using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BrareTro.Ui;

namespace BrareTro.Panels.Workspace
{
    sealed partial class WorkspaceFoldersPanelUc
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        private FlowLayoutPanel flowButtons;
        private ThemedButton buttonAdd;
        private ThemedButton buttonRemove;
        private ThemedButton buttonOpen;
        private ThemedListBox listFolders;
        private TableLayoutPanel tableBottom;
        private Label labelStatus;
        private Label labelHelp;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.flowButtons = new FlowLayoutPanel();
            this.buttonAdd = new ThemedButton();
            this.buttonRemove = new ThemedButton();
            this.buttonOpen = new ThemedButton();
            this.listFolders = new ThemedListBox();
            this.tableBottom = new TableLayoutPanel();
            this.labelStatus = new Label();
            this.labelHelp = new Label();
            this.flowButtons.SuspendLayout();
            this.tableBottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // flowButtons
            // 
            this.flowButtons.AutoSize = true;
            this.flowButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.flowButtons.Dock = DockStyle.Top;
            this.flowButtons.WrapContents = true;
            this.flowButtons.BackColor = SystemColors.Control;
            this.flowButtons.Controls.Add(this.buttonAdd);
            this.flowButtons.Controls.Add(this.buttonRemove);
            this.flowButtons.Controls.Add(this.buttonOpen);
            this.flowButtons.Name = "flowButtons";
            this.flowButtons.Padding = new Padding(8, 8, 8, 4);
            this.flowButtons.Size = new Size(440, 36);
            this.flowButtons.TabIndex = 0;
            // 
            // buttonAdd
            // 
            this.buttonAdd.AutoSize = true;
            this.buttonAdd.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.buttonAdd.Margin = new Padding(0, 0, 8, 4);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Glyph = "\uE710";
            this.buttonAdd.Primary = true;
            this.buttonAdd.Size = new Size(90, 26);
            this.buttonAdd.TabIndex = 0;
            this.buttonAdd.Text = "Add folder";
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new EventHandler(this.buttonAdd_Click);
            // 
            // buttonRemove
            // 
            this.buttonRemove.AutoSize = true;
            this.buttonRemove.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.buttonRemove.Margin = new Padding(0, 0, 8, 4);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Glyph = "\uE74D";
            this.buttonRemove.Size = new Size(74, 26);
            this.buttonRemove.TabIndex = 1;
            this.buttonRemove.Text = "Remove";
            this.buttonRemove.UseVisualStyleBackColor = true;
            this.buttonRemove.Click += new EventHandler(this.buttonRemove_Click);
            // 
            // buttonOpen
            // 
            this.buttonOpen.AutoSize = true;
            this.buttonOpen.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.buttonOpen.Margin = new Padding(0, 0, 0, 4);
            this.buttonOpen.Name = "buttonOpen";
            this.buttonOpen.Glyph = "\uED25";
            this.buttonOpen.Size = new Size(110, 26);
            this.buttonOpen.TabIndex = 2;
            this.buttonOpen.Text = "Open in Explorer";
            this.buttonOpen.UseVisualStyleBackColor = true;
            this.buttonOpen.Click += new EventHandler(this.buttonOpen_Click);
            // 
            // listFolders
            // 
            this.listFolders.Dock = DockStyle.Fill;
            this.listFolders.BorderStyle = BorderStyle.FixedSingle;
            this.listFolders.HorizontalScrollbar = true;
            this.listFolders.IntegralHeight = false;
            this.listFolders.Name = "listFolders";
            this.listFolders.Size = new Size(440, 296);
            this.listFolders.TabIndex = 1;
            // 
            // tableBottom
            // 
            this.tableBottom.AutoSize = true;
            this.tableBottom.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableBottom.ColumnCount = 1;
            this.tableBottom.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableBottom.Controls.Add(this.labelStatus, 0, 0);
            this.tableBottom.Controls.Add(this.labelHelp, 0, 1);
            this.tableBottom.Dock = DockStyle.Bottom;
            this.tableBottom.Name = "tableBottom";
            this.tableBottom.RowCount = 2;
            this.tableBottom.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableBottom.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableBottom.TabIndex = 2;
            // 
            // labelStatus
            // 
            this.labelStatus.Anchor = ((AnchorStyles)((AnchorStyles.Left | AnchorStyles.Right)));
            this.labelStatus.AutoSize = true;
            this.labelStatus.Margin = new Padding(0);
            this.labelStatus.ForeColor = SystemColors.GrayText;
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Padding = new Padding(8, 4, 8, 4);
            this.labelStatus.Size = new Size(440, 34);
            this.labelStatus.TabIndex = 2;
            this.labelStatus.Text = "No folders yet.";
            // 
            // labelHelp
            // 
            this.labelHelp.Anchor = ((AnchorStyles)((AnchorStyles.Left | AnchorStyles.Right)));
            this.labelHelp.AutoSize = true;
            this.labelHelp.Margin = new Padding(0);
            this.labelHelp.BackColor = SystemColors.Control;
            this.labelHelp.ForeColor = SystemColors.GrayText;
            this.labelHelp.Name = "labelHelp";
            this.labelHelp.Padding = new Padding(8, 6, 8, 6);
            this.labelHelp.Size = new Size(440, 54);
            this.labelHelp.TabIndex = 3;
            this.labelHelp.Text = "Put parts you expect to reuse into a folder, add it here, and the Library sub-page lists them. Remove only takes the folder off this list; nothing on disk is deleted.";
            // 
            // WorkspaceFoldersPanelUc
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));
            this.BackColor = Color.White;
            this.Controls.Add(this.listFolders);
            this.Controls.Add(this.tableBottom);
            this.Controls.Add(this.flowButtons);
            this.MinimumSize = new Size(300, 200);
            this.Name = "WorkspaceFoldersPanelUc";
            this.Size = new Size(440, 420);
            this.flowButtons.ResumeLayout(false);
            this.tableBottom.ResumeLayout(false);
            this.tableBottom.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
