using System.Windows.Forms;
using BrareTro.Licensing;

namespace BrareTro.Panels.Home
{
    /// <summary>
    /// Home's landing view: the licence panel, filling the page. This is the one
    /// place <see cref="LicencePanelUc"/> is joined to the shell.
    /// </summary>
    public sealed class OverviewPanelUc : UserControl
    {
        private LicencePanelUc panelLicence;

        public OverviewPanelUc()
        {
            InitializeComponent();
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.panelLicence = new BrareTro.Licensing.LicencePanelUc();
            this.SuspendLayout();
            // 
            // panelLicence (keeps its own Name, "LicencePanelUc")
            // 
            this.panelLicence.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelLicence.TabIndex = 0;
            // 
            // OverviewPanelUc
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.panelLicence);
            this.Name = "OverviewPanelUc";
            this.Size = new System.Drawing.Size(320, 560);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
