namespace BrareTro.Panels.Selection
{
    partial class CompanionDashboard
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.flowLamps = new System.Windows.Forms.FlowLayoutPanel();
            this.SuspendLayout();
            // 
            // flowLamps
            // 
            this.flowLamps.BackColor = System.Drawing.Color.Transparent;
            this.flowLamps.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLamps.FlowDirection = System.Windows.Forms.FlowDirection.LeftToRight;
            this.flowLamps.Margin = new System.Windows.Forms.Padding(0);
            this.flowLamps.Name = "flowLamps";
            this.flowLamps.TabIndex = 0;
            this.flowLamps.WrapContents = false;
            // 
            // CompanionDashboard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.flowLamps);
            this.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.Name = "CompanionDashboard";
            this.Padding = new System.Windows.Forms.Padding(8, 4, 8, 4);
            this.Size = new System.Drawing.Size(320, 26);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.FlowLayoutPanel flowLamps;
    }
}
