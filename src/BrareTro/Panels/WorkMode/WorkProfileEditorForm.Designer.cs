namespace BrareTro.Panels.WorkMode
{
    partial class WorkProfileEditorForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TableLayoutPanel layout;
        private System.Windows.Forms.FlowLayoutPanel footer;
        private Ui.ThemedButton buttonCancel;
        private Ui.ThemedButton buttonOk;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            layout = new System.Windows.Forms.TableLayoutPanel();
            footer = new System.Windows.Forms.FlowLayoutPanel();
            buttonCancel = new Ui.ThemedButton();
            buttonOk = new Ui.ThemedButton();
            footer.SuspendLayout();
            SuspendLayout();
            //
            // layout
            //
            layout.Name = "layout";
            layout.ColumnCount = 2;
            layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            layout.Dock = System.Windows.Forms.DockStyle.Fill;
            layout.AutoSize = true;
            layout.AutoScroll = true;
            layout.Padding = new System.Windows.Forms.Padding(12);
            layout.TabIndex = 0;
            //
            // footer
            //
            footer.Name = "footer";
            footer.Dock = System.Windows.Forms.DockStyle.Bottom;
            footer.AutoSize = true;
            footer.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            footer.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            footer.WrapContents = false;
            footer.Padding = new System.Windows.Forms.Padding(12, 6, 12, 10);
            footer.Controls.Add(buttonCancel);
            footer.Controls.Add(buttonOk);
            footer.TabIndex = 1;
            //
            // buttonCancel / buttonOk
            //
            buttonCancel.Name = "buttonCancel";
            buttonCancel.MinimumSize = new System.Drawing.Size(90, 25);
            buttonCancel.AutoSize = true;
            buttonCancel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            buttonCancel.Margin = new System.Windows.Forms.Padding(8, 0, 0, 0);
            buttonCancel.TabIndex = 1;
            buttonOk.Name = "buttonOk";
            buttonOk.MinimumSize = new System.Drawing.Size(90, 25);
            buttonOk.AutoSize = true;
            buttonOk.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            buttonOk.Text = "OK";
            buttonOk.UseVisualStyleBackColor = true;
            buttonOk.Primary = true;
            buttonOk.Margin = new System.Windows.Forms.Padding(0);
            buttonOk.TabIndex = 0;
            //
            // form
            //
            AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            Controls.Add(layout);
            Controls.Add(footer);
            ClientSize = new System.Drawing.Size(430, 400);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Name = "WorkProfileEditorForm";
            Text = "Work profile";
            footer.ResumeLayout(false);
            footer.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
