/*
 * Lets the user pick the coordinate plane that a mirrored copy of a part is reflected about, and
 * shows beforehand the file name the copy will get. The constructor stores the source path and
 * suffix, and ShowTarget then gets the target path from AssemblyBonusOperations.TwinPath and
 * checks whether that file already exists. If it exists, a warning replaces the description and
 * the Mirror button is disabled. Plane turns the checked radio button into a MirrorPlaneChoice for
 * the caller.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BrareTro.Backend;
using BrareTro.Diagnostics;
using BrareTro.Ui;

namespace BrareTro.Panels.AssemblyTools
{
    /// <summary>
    /// Chooses the coordinate plane a "_mirror" twin is reflected about.
    /// </summary>
    internal sealed class MirrorPlaneDialog : Form
    {
        private readonly string _sourcePath;
        private readonly string _suffix;

        private System.ComponentModel.IContainer components;
        private TableLayoutPanel body;
        private Label labelWhat;
        private SectionBox groupPlane;
        private TableLayoutPanel planeRows;
        private ThemedRadio radioXy;
        private ThemedRadio radioXz;
        private ThemedRadio radioYz;
        private Label labelResult;
        private FlowLayoutPanel footer;
        private ThemedButton buttonCancel;
        private ThemedButton buttonOk;

        public MirrorPlaneDialog(string sourcePath, string suffix)
        {
            // A null path becomes empty, so GetFileName and TwinPath always receive a string; the
            // suffix is passed on as given.
            _sourcePath = sourcePath ?? string.Empty;
            _suffix = suffix;
            InitializeComponent();

            labelWhat.Text = UiLanguage.F("Mirroring {0}.", System.IO.Path.GetFileName(_sourcePath));
            // Must follow InitializeComponent, because it writes to labelResult and buttonOk.
            ShowTarget();
            UiScale.Apply(this);
        }

        public MirrorPlaneChoice Plane
        {
            get
            {
                // XZ and YZ are tested first and anything else counts as XY, which is also checked
                // by default, so the getter always yields a value.
                if (radioXz.Checked) return MirrorPlaneChoice.Xz;
                if (radioYz.Checked) return MirrorPlaneChoice.Yz;
                return MirrorPlaneChoice.Xy;
            }
        }

        /// <summary>Says exactly what will be written, and refuses to overwrite — a
        /// "_mirror" twin that already exists from a previous run is left alone, and
        /// naming that up front beats rebuilding it into an error afterwards.</summary>
        private void ShowTarget()
        {
            string target = AssemblyBonusOperations.TwinPath(_sourcePath, _suffix);
            bool exists = false;

            // If the existence check throws, the error is logged and exists stays false, so the
            // create message is shown and Mirror stays enabled.
            try
            {
                exists = System.IO.File.Exists(target);
            }
            catch (Exception ex)
            {
                ErrorLog.Write(ex, "checking whether the mirrored twin already exists");
            }

            if (exists)
            {
                labelResult.ForeColor = Ui.Theme.Bad;
                labelResult.Text = UiLanguage.F("{0} already exists — nothing will be overwritten. "
                    + "Change the mirror suffix in Home → Settings.", System.IO.Path.GetFileName(target));
                // With Mirror disabled, Cancel is the button left for closing the dialog.
                buttonOk.Enabled = false;
            }
            else
            {
                labelResult.ForeColor = Ui.Theme.Sub;
                labelResult.Text = UiLanguage.F("Creates {0} beside the original, and places it in the "
                    + "assembly where the source sits.", System.IO.Path.GetFileName(target));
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
            this.body = new TableLayoutPanel();
            this.labelWhat = new Label();
            this.groupPlane = new SectionBox();
            this.planeRows = new TableLayoutPanel();
            this.radioXy = new ThemedRadio();
            this.radioXz = new ThemedRadio();
            this.radioYz = new ThemedRadio();
            this.labelResult = new Label();
            this.footer = new FlowLayoutPanel();
            this.buttonCancel = new ThemedButton();
            this.buttonOk = new ThemedButton();
            this.body.SuspendLayout();
            this.groupPlane.SuspendLayout();
            this.planeRows.SuspendLayout();
            this.footer.SuspendLayout();
            this.SuspendLayout();
            //
            // body
            //
            this.body.ColumnCount = 1;
            this.body.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.body.Controls.Add(this.labelWhat, 0, 0);
            this.body.Controls.Add(this.groupPlane, 0, 1);
            this.body.Controls.Add(this.labelResult, 0, 2);
            this.body.Dock = DockStyle.Fill;
            this.body.Name = "body";
            this.body.Padding = new Padding(12, 10, 12, 4);
            this.body.RowCount = 4;
            this.body.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.body.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.body.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.body.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.body.TabIndex = 0;
            //
            // labelWhat
            //
            this.labelWhat.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.labelWhat.AutoSize = true;
            this.labelWhat.Margin = new Padding(0, 0, 0, 8);
            this.labelWhat.Name = "labelWhat";
            this.labelWhat.TabIndex = 0;
            //
            // groupPlane
            //
            this.groupPlane.Controls.Add(this.planeRows);
            this.groupPlane.Dock = DockStyle.Fill;
            this.groupPlane.Margin = new Padding(0, 0, 0, 8);
            this.groupPlane.Name = "groupPlane";
            this.groupPlane.Padding = new Padding(10, 4, 10, 8);
            this.groupPlane.Size = new Size(320, 110);
            this.groupPlane.TabIndex = 1;
            this.groupPlane.TabStop = false;
            this.groupPlane.Text = "Mirror about";
            //
            // planeRows
            //
            this.planeRows.ColumnCount = 1;
            this.planeRows.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.planeRows.Controls.Add(this.radioXy, 0, 0);
            this.planeRows.Controls.Add(this.radioXz, 0, 1);
            this.planeRows.Controls.Add(this.radioYz, 0, 2);
            this.planeRows.Dock = DockStyle.Fill;
            this.planeRows.Margin = new Padding(0, 4, 0, 0);
            this.planeRows.Name = "planeRows";
            this.planeRows.RowCount = 3;
            this.planeRows.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.planeRows.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.planeRows.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.planeRows.TabIndex = 0;
            //
            // radioXy
            //
            this.radioXy.AutoSize = true;
            this.radioXy.Checked = true;
            this.radioXy.Margin = new Padding(0, 2, 0, 2);
            this.radioXy.Name = "radioXy";
            this.radioXy.TabIndex = 0;
            this.radioXy.TabStop = true;
            this.radioXy.Text = "XY plane";
            this.radioXy.UseVisualStyleBackColor = true;
            //
            // radioXz
            //
            this.radioXz.AutoSize = true;
            this.radioXz.Margin = new Padding(0, 2, 0, 2);
            this.radioXz.Name = "radioXz";
            this.radioXz.TabIndex = 1;
            this.radioXz.Text = "XZ plane";
            this.radioXz.UseVisualStyleBackColor = true;
            //
            // radioYz
            //
            this.radioYz.AutoSize = true;
            this.radioYz.Margin = new Padding(0, 2, 0, 2);
            this.radioYz.Name = "radioYz";
            this.radioYz.TabIndex = 2;
            this.radioYz.Text = "YZ plane";
            this.radioYz.UseVisualStyleBackColor = true;
            //
            // labelResult
            //
            this.labelResult.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.labelResult.AutoSize = true;
            this.labelResult.ForeColor = SystemColors.GrayText;
            this.labelResult.Margin = new Padding(0);
            this.labelResult.Name = "labelResult";
            this.labelResult.TabIndex = 2;
            //
            // footer
            //
            this.footer.AutoSize = true;
            this.footer.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.footer.Controls.Add(this.buttonCancel);
            this.footer.Controls.Add(this.buttonOk);
            this.footer.Dock = DockStyle.Bottom;
            this.footer.FlowDirection = FlowDirection.RightToLeft;
            this.footer.Name = "footer";
            this.footer.Padding = new Padding(12, 6, 12, 10);
            this.footer.TabIndex = 1;
            this.footer.WrapContents = false;
            //
            // buttonCancel
            //
            this.buttonCancel.AutoSize = true;
            this.buttonCancel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Margin = new Padding(8, 0, 0, 0);
            this.buttonCancel.MinimumSize = new Size(90, 26);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            //
            // buttonOk
            //
            this.buttonOk.AutoSize = true;
            this.buttonOk.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.buttonOk.DialogResult = DialogResult.OK;
            this.buttonOk.Margin = new Padding(0);
            this.buttonOk.MinimumSize = new Size(90, 26);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Primary = true;
            this.buttonOk.TabIndex = 0;
            this.buttonOk.Text = "Mirror";
            this.buttonOk.UseVisualStyleBackColor = true;
            //
            // MirrorPlaneDialog
            //
            this.AcceptButton = this.buttonOk;
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(380, 260);
            this.Controls.Add(this.body);
            this.Controls.Add(this.footer);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MirrorPlaneDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Mirror part";
            this.TopMost = true;
            this.body.ResumeLayout(false);
            this.body.PerformLayout();
            this.groupPlane.ResumeLayout(false);
            this.groupPlane.PerformLayout();
            this.planeRows.ResumeLayout(false);
            this.planeRows.PerformLayout();
            this.footer.ResumeLayout(false);
            this.footer.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
