/*
 * Shows parameter text in a read-only, monospace, non-wrapping box filling a resizable dialog,
 * with a Close button docked below that returns OK and also answers Enter.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BrareTro.Ui;

namespace BrareTro.Panels.Utilities
{
    internal sealed class ParameterListDialog : Form
    {
        private IContainer components;
        private ThemedTextBox textParameters;
        private ThemedButton buttonClose;

        public ParameterListDialog(string text)
        {
            InitializeComponent();
            // Null or empty text shows a translated placeholder instead of a blank box.
            textParameters.Text = string.IsNullOrEmpty(text) ? UiLanguage.T("(no parameters)") : text;
            UiScale.Apply(this);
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
            this.textParameters = new ThemedTextBox();
            this.buttonClose = new ThemedButton();
            this.SuspendLayout();
            // textParameters
            this.textParameters.Dock = DockStyle.Fill;
            this.textParameters.Font = new Font(FontFamily.GenericMonospace, 9F);
            this.textParameters.Multiline = true;
            this.textParameters.Name = "textParameters";
            this.textParameters.ReadOnly = true;
            this.textParameters.ScrollBars = ScrollBars.Both;
            this.textParameters.TabIndex = 0;
            this.textParameters.WordWrap = false;
            // buttonClose
            this.buttonClose.AutoSize = true;
            this.buttonClose.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.buttonClose.DialogResult = DialogResult.OK;
            this.buttonClose.Dock = DockStyle.Bottom;
            this.buttonClose.MinimumSize = new Size(0, 30);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.TabIndex = 1;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            // ParameterListDialog
            this.AcceptButton = this.buttonClose;
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.ClientSize = new Size(420, 460);
            this.Controls.Add(this.textParameters);
            this.Controls.Add(this.buttonClose);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new Size(320, 240);
            this.Name = "ParameterListDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Parameters";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
