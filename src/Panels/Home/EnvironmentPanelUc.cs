/*
 * Builds Home's Environment panel around a WorkspaceEnvironment, made from the Inventor
 * application when there is one. The settings constructor adds a ProfilesControl, loads the
 * screenshot settings into the controls under _loading, and shows the current viewport state. It
 * enables the three Inventor buttons only when the environment exists. Each screenshot control
 * writes its one ShellSettings value and saves when changed. The two capture buttons read those
 * saved values back and run through RunCapture, which puts the result or the error in the status
 * label. The parameterless constructor leaves settings, application and environment null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BrareTro.Cad;
using BrareTro.Diagnostics;
using BrareTro.Panels.WorkMode;
using BrareTro.Settings;
using BrareTro.Ui;

namespace BrareTro.Panels.Home
{
    /// <summary>
    /// Home's Environment sub-page: the live viewport state, the work profiles and
    /// the screenshot settings with their two capture buttons. Without Inventor the
    /// page still opens: it says so and leaves the Inventor buttons disabled.
    /// </summary>
    public sealed class EnvironmentPanelUc : UserControl
    {
        private readonly ShellSettings _settings;
        private readonly Inventor.Application _application;

        // Null without Inventor: WorkspaceEnvironment refuses a null application.
        private readonly WorkspaceEnvironment _environment;

        // Set while the controls are filled from the settings, so the change
        // handlers do not write the file back.
        private bool _loading;

        public EnvironmentPanelUc() { InitializeComponent(); GroupFit.Attach(tableRoot); }

        /// <summary>
        /// Chaining to this() builds the designer controls that the three fill steps below write
        /// to.
        /// </summary>
        public EnvironmentPanelUc(ShellSettings settings, Inventor.Application app) : this()
        {
            _settings = settings;
            _application = app;
            // Built only when an application is given; every Inventor action below checks this
            // field for null.
            if (_application != null) _environment = new WorkspaceEnvironment(_application);

            AddProfiles();
            LoadScreenshot();
            RefreshState();

            buttonRefreshState.Enabled = _environment != null;
            buttonScreenshot.Enabled = _environment != null;
            buttonIsometric.Enabled = _environment != null;
            if (_environment == null) labelScreenshotStatus.Text = UiLanguage.T("(no Inventor)");
        }

        // ProfilesControl applies a profile itself (through WorkspaceEnvironment.Apply)
        // and saves its list edits to the settings; it needs both to exist.
        private void AddProfiles()
        {
            // Without either, labelNoProfiles keeps its designer text, "(no Inventor)".
            if (_application == null || _settings == null)
            {
                labelNoProfiles.Visible = true;
                return;
            }
            try
            {
                var profiles = new ProfilesControl(_application, _settings);
                // The designer leaves row 1 of tableProfiles empty for this control; it is
                // anchored rather than docked, and MinimumSize stops the auto-sizing table from
                // shrinking it below 320 pixels.
                profiles.Dock = DockStyle.None;
                profiles.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                profiles.Height = 320;
                profiles.MinimumSize = new System.Drawing.Size(0, 320);
                profiles.Margin = new Padding(0);
                profiles.Name = "profilesControl";
                profiles.TabIndex = 1;
                tableProfiles.Controls.Add(profiles, 0, 1);
                labelNoProfiles.Visible = false;
            }
            catch (Exception ex)
            {
                ErrorLog.Write(ex, "building the work profiles list");
                labelNoProfiles.Text = UiLanguage.T("Work profiles are unavailable.");
                labelNoProfiles.Visible = true;
            }
        }

        private void RefreshState()
        {
            if (_environment == null)
            {
                labelCurrentState.Text = UiLanguage.T("(no Inventor)");
                return;
            }
            try
            {
                labelCurrentState.Text = _environment.DescribeCurrentState();
            }
            catch (Exception ex)
            {
                // Any exception from reading the state is logged and turned into the
                // "(unavailable)" text, so a Refresh click does not throw out of the handler.
                ErrorLog.Write(ex, "reading the workspace state");
                labelCurrentState.Text = UiLanguage.T("(unavailable)");
            }
        }

        private void LoadScreenshot()
        {
            // Without settings the whole screenshot group is disabled, so the user cannot change
            // its controls.
            if (_settings == null) { groupScreenshot.Enabled = false; return; }
            _loading = true;
            try
            {
                textFolder.Text = _settings.ScreenshotOutputFolder ?? string.Empty;
                // NumericUpDown.Value throws outside Minimum..Maximum, here 16 to 10000, so a
                // stored 0 shows as 16 and 20000 as 10000; the clamped value is not saved back
                // while _loading is set.
                numericWidth.Value = Clamp(_settings.ScreenshotWidth, 16, 10000);
                numericHeight.Value = Clamp(_settings.ScreenshotHeight, 16, 10000);
                checkTransparent.Checked = _settings.ScreenshotTransparent;
            }
            finally { _loading = false; }
        }

        private void buttonRefreshState_Click(object sender, EventArgs e)
        {
            RefreshState();
        }

        private void textFolder_TextChanged(object sender, EventArgs e)
        {
            if (_loading || _settings == null) return;
            // Each keystroke saves the trimmed text; clearing the box stores an empty string.
            _settings.ScreenshotOutputFolder = textFolder.Text.Trim();
            _settings.Save();
        }

        private void numericWidth_ValueChanged(object sender, EventArgs e)
        {
            if (_loading || _settings == null) return;
            _settings.ScreenshotWidth = (int)numericWidth.Value;
            _settings.Save();
        }

        private void numericHeight_ValueChanged(object sender, EventArgs e)
        {
            if (_loading || _settings == null) return;
            _settings.ScreenshotHeight = (int)numericHeight.Value;
            _settings.Save();
        }

        private void checkTransparent_CheckedChanged(object sender, EventArgs e)
        {
            if (_loading || _settings == null) return;
            _settings.ScreenshotTransparent = checkTransparent.Checked;
            _settings.Save();
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            using (var dialog = new FolderBrowserDialog { Description = UiLanguage.T("Where to save screenshots") })
            {
                // Only an existing folder is offered as the dialog's start; setting Text
                // afterwards lets textFolder_TextChanged save it.
                if (System.IO.Directory.Exists(textFolder.Text)) dialog.SelectedPath = textFolder.Text;
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                textFolder.Text = dialog.SelectedPath;
            }
        }

        private void buttonScreenshot_Click(object sender, EventArgs e)
        {
            RunCapture("taking a screenshot", delegate
            {
                // The capture reads the saved settings, not the controls; they agree because every
                // control change is saved at once.
                string path = _environment.CaptureScreenshot(_settings.ScreenshotOutputFolder,
                    _settings.ScreenshotWidth, _settings.ScreenshotHeight, _settings.ScreenshotTransparent);
                return UiLanguage.F("Saved {0}", path);
            });
        }

        private void buttonIsometric_Click(object sender, EventArgs e)
        {
            RunCapture("taking the isometric set", delegate
            {
                IReadOnlyList<string> paths = _environment.CaptureIsometricSet(_settings.ScreenshotOutputFolder,
                    _settings.ScreenshotWidth, _settings.ScreenshotHeight, _settings.ScreenshotTransparent);
                // With three paths the status reads "Saved 3 images:" and then each path on its
                // own line.
                return UiLanguage.F("Saved {0} images:{1}{2}", paths.Count, Environment.NewLine,
                    string.Join(Environment.NewLine, paths));
            });
        }

        // An InvalidOperationException is WorkspaceEnvironment telling the user what
        // is missing (folder, size, view); anything else is a failure and is logged.
        private void RunCapture(string doing, Func<string> capture)
        {
            // A second guard behind the buttons, which the constructor already disables without an
            // environment.
            if (_environment == null || _settings == null) return;
            // The previous cursor is kept and restored in finally, so a throwing capture still
            // resets it.
            Cursor previous = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                labelScreenshotStatus.Text = capture();
                labelScreenshotStatus.ForeColor = Theme.Ok;
            }
            catch (InvalidOperationException ex)
            {
                // The exception message itself is passed to UiLanguage.T as text to translate, and
                // shown in the warning colour without being logged.
                labelScreenshotStatus.Text = UiLanguage.T(ex.Message);
                labelScreenshotStatus.ForeColor = Theme.Warn;
            }
            catch (Exception ex)
            {
                // Only these other failures reach the log; the status shows the raw message in the
                // error colour.
                ErrorLog.Write(ex, doing);
                labelScreenshotStatus.Text = UiLanguage.F("Failed: {0}", ex.Message);
                labelScreenshotStatus.ForeColor = Theme.Bad;
            }
            finally { Cursor.Current = previous; }
        }

        /// <summary>
        /// Math.Min then Math.Max pins the value into [min, max]: Clamp(12, 16, 10000) is Max(16,
        /// Min(10000, 12)) = 16. The int result converts to decimal implicitly for
        /// NumericUpDown.Value.
        /// </summary>
        private static decimal Clamp(int value, int min, int max)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        #region Component Designer generated code

        private System.Windows.Forms.TableLayoutPanel tableRoot;
        private BrareTro.Ui.SectionBox groupEnvironment;
        private System.Windows.Forms.TableLayoutPanel tableEnvironment;
        private System.Windows.Forms.Label labelCurrentState;
        private BrareTro.Ui.ThemedButton buttonRefreshState;
        private BrareTro.Ui.SectionBox groupProfiles;
        private System.Windows.Forms.TableLayoutPanel tableProfiles;
        private System.Windows.Forms.Label labelNoProfiles;
        private BrareTro.Ui.SectionBox groupScreenshot;
        private System.Windows.Forms.TableLayoutPanel tableScreenshot;
        private System.Windows.Forms.Label labelFolder;
        private BrareTro.Ui.ThemedTextBox textFolder;
        private BrareTro.Ui.ThemedButton buttonBrowse;
        private System.Windows.Forms.Label labelSize;
        private System.Windows.Forms.FlowLayoutPanel flowSize;
        private System.Windows.Forms.NumericUpDown numericWidth;
        private System.Windows.Forms.Label labelBy;
        private System.Windows.Forms.NumericUpDown numericHeight;
        private System.Windows.Forms.Label labelPixels;
        private BrareTro.Ui.ToggleSwitch checkTransparent;
        private System.Windows.Forms.FlowLayoutPanel flowCapture;
        private BrareTro.Ui.ThemedButton buttonScreenshot;
        private BrareTro.Ui.ThemedButton buttonIsometric;
        private System.Windows.Forms.Label labelScreenshotStatus;
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// tableRoot is docked to the top and auto-sizes to its three sections, each auto-sized
        /// too, so the page's height follows its content, including the profiles list added later.
        /// The numeric boxes start at 1920 by 1080 and keep those values when there are no settings
        /// to load.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableRoot = new System.Windows.Forms.TableLayoutPanel();
            this.groupEnvironment = new BrareTro.Ui.SectionBox();
            this.tableEnvironment = new System.Windows.Forms.TableLayoutPanel();
            this.labelCurrentState = new System.Windows.Forms.Label();
            this.buttonRefreshState = new BrareTro.Ui.ThemedButton();
            this.groupProfiles = new BrareTro.Ui.SectionBox();
            this.tableProfiles = new System.Windows.Forms.TableLayoutPanel();
            this.labelNoProfiles = new System.Windows.Forms.Label();
            this.groupScreenshot = new BrareTro.Ui.SectionBox();
            this.tableScreenshot = new System.Windows.Forms.TableLayoutPanel();
            this.labelFolder = new System.Windows.Forms.Label();
            this.textFolder = new BrareTro.Ui.ThemedTextBox();
            this.buttonBrowse = new BrareTro.Ui.ThemedButton();
            this.labelSize = new System.Windows.Forms.Label();
            this.flowSize = new System.Windows.Forms.FlowLayoutPanel();
            this.numericWidth = new System.Windows.Forms.NumericUpDown();
            this.labelBy = new System.Windows.Forms.Label();
            this.numericHeight = new System.Windows.Forms.NumericUpDown();
            this.labelPixels = new System.Windows.Forms.Label();
            this.checkTransparent = new BrareTro.Ui.ToggleSwitch();
            this.flowCapture = new System.Windows.Forms.FlowLayoutPanel();
            this.buttonScreenshot = new BrareTro.Ui.ThemedButton();
            this.buttonIsometric = new BrareTro.Ui.ThemedButton();
            this.labelScreenshotStatus = new System.Windows.Forms.Label();

            this.tableRoot.SuspendLayout();
            this.groupEnvironment.SuspendLayout();
            this.tableEnvironment.SuspendLayout();
            this.groupProfiles.SuspendLayout();
            this.tableProfiles.SuspendLayout();
            this.groupScreenshot.SuspendLayout();
            this.tableScreenshot.SuspendLayout();
            this.flowSize.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericWidth)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericHeight)).BeginInit();
            this.flowCapture.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableRoot
            // 
            this.tableRoot.AutoSize = true;
            this.tableRoot.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableRoot.ColumnCount = 1;
            this.tableRoot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableRoot.Controls.Add(this.groupEnvironment, 0, 0);
            this.tableRoot.Controls.Add(this.groupProfiles, 0, 1);
            this.tableRoot.Controls.Add(this.groupScreenshot, 0, 2);
            this.tableRoot.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableRoot.Name = "tableRoot";
            this.tableRoot.Padding = new System.Windows.Forms.Padding(8);
            this.tableRoot.RowCount = 3;
            this.tableRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableRoot.Size = new System.Drawing.Size(320, 440);
            this.tableRoot.TabIndex = 0;
            // 
            // groupEnvironment
            // 
            this.groupEnvironment.AutoSize = true;
            this.groupEnvironment.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.groupEnvironment.Controls.Add(this.tableEnvironment);
            this.groupEnvironment.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupEnvironment.ForeColor = System.Drawing.SystemColors.ControlText;
            this.groupEnvironment.Margin = new System.Windows.Forms.Padding(0, 0, 0, 16);
            this.groupEnvironment.Name = "groupEnvironment";
            this.groupEnvironment.Padding = new System.Windows.Forms.Padding(8);
            this.groupEnvironment.TabIndex = 0;
            this.groupEnvironment.TabStop = false;
            this.groupEnvironment.Text = "Inventor environment";
            // 
            // tableEnvironment
            // 
            this.tableEnvironment.AutoSize = true;
            this.tableEnvironment.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableEnvironment.ColumnCount = 2;
            this.tableEnvironment.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableEnvironment.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableEnvironment.Controls.Add(this.labelCurrentState, 0, 0);
            this.tableEnvironment.Controls.Add(this.buttonRefreshState, 1, 0);
            this.tableEnvironment.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableEnvironment.Margin = new System.Windows.Forms.Padding(0);
            this.tableEnvironment.Name = "tableEnvironment";
            this.tableEnvironment.RowCount = 1;
            this.tableEnvironment.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableEnvironment.TabIndex = 0;
            // 
            // labelCurrentState
            // 
            this.labelCurrentState.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.labelCurrentState.AutoSize = true;
            this.labelCurrentState.Margin = new System.Windows.Forms.Padding(0, 0, 8, 0);
            this.labelCurrentState.Name = "labelCurrentState";
            this.labelCurrentState.TabIndex = 0;
            // 
            // buttonRefreshState
            // 
            this.buttonRefreshState.AutoSize = true;
            this.buttonRefreshState.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonRefreshState.Glyph = "\uE72C";
            this.buttonRefreshState.Margin = new System.Windows.Forms.Padding(0);
            this.buttonRefreshState.MinimumSize = new System.Drawing.Size(0, 24);
            this.buttonRefreshState.Name = "buttonRefreshState";
            this.buttonRefreshState.Padding = new System.Windows.Forms.Padding(8, 0, 8, 0);
            this.buttonRefreshState.TabIndex = 1;
            this.buttonRefreshState.Text = "Refresh";
            this.buttonRefreshState.UseVisualStyleBackColor = true;
            this.buttonRefreshState.Click += new System.EventHandler(this.buttonRefreshState_Click);
            // 
            // groupProfiles
            // 
            this.groupProfiles.AutoSize = true;
            this.groupProfiles.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.groupProfiles.Controls.Add(this.tableProfiles);
            this.groupProfiles.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupProfiles.ForeColor = System.Drawing.SystemColors.ControlText;
            this.groupProfiles.Margin = new System.Windows.Forms.Padding(0, 0, 0, 16);
            this.groupProfiles.Name = "groupProfiles";
            this.groupProfiles.Padding = new System.Windows.Forms.Padding(8);
            this.groupProfiles.TabIndex = 1;
            this.groupProfiles.TabStop = false;
            this.groupProfiles.Text = "Work profiles";
            // 
            // tableProfiles
            // 
            this.tableProfiles.AutoSize = true;
            this.tableProfiles.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableProfiles.ColumnCount = 1;
            this.tableProfiles.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableProfiles.Controls.Add(this.labelNoProfiles, 0, 0);
            this.tableProfiles.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableProfiles.Margin = new System.Windows.Forms.Padding(0);
            this.tableProfiles.Name = "tableProfiles";
            this.tableProfiles.RowCount = 2;
            this.tableProfiles.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableProfiles.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableProfiles.TabIndex = 0;
            // 
            // labelNoProfiles
            // 
            this.labelNoProfiles.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.labelNoProfiles.AutoSize = true;
            this.labelNoProfiles.ForeColor = System.Drawing.SystemColors.GrayText;
            this.labelNoProfiles.Margin = new System.Windows.Forms.Padding(0);
            this.labelNoProfiles.Name = "labelNoProfiles";
            this.labelNoProfiles.TabIndex = 0;
            this.labelNoProfiles.Text = "(no Inventor)";
            // 
            // groupScreenshot
            // 
            this.groupScreenshot.AutoSize = true;
            this.groupScreenshot.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.groupScreenshot.Controls.Add(this.tableScreenshot);
            this.groupScreenshot.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupScreenshot.ForeColor = System.Drawing.SystemColors.ControlText;
            this.groupScreenshot.Margin = new System.Windows.Forms.Padding(0);
            this.groupScreenshot.Name = "groupScreenshot";
            this.groupScreenshot.Padding = new System.Windows.Forms.Padding(8);
            this.groupScreenshot.TabIndex = 2;
            this.groupScreenshot.TabStop = false;
            this.groupScreenshot.Text = "Screenshot";
            // 
            // tableScreenshot
            // 
            this.tableScreenshot.AutoSize = true;
            this.tableScreenshot.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableScreenshot.ColumnCount = 3;
            this.tableScreenshot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableScreenshot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableScreenshot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableScreenshot.Controls.Add(this.labelFolder, 0, 0);
            this.tableScreenshot.Controls.Add(this.textFolder, 1, 0);
            this.tableScreenshot.Controls.Add(this.buttonBrowse, 2, 0);
            this.tableScreenshot.Controls.Add(this.labelSize, 0, 1);
            this.tableScreenshot.Controls.Add(this.flowSize, 1, 1);
            this.tableScreenshot.Controls.Add(this.checkTransparent, 0, 2);
            this.tableScreenshot.Controls.Add(this.flowCapture, 0, 3);
            this.tableScreenshot.Controls.Add(this.labelScreenshotStatus, 0, 4);
            this.tableScreenshot.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableScreenshot.Margin = new System.Windows.Forms.Padding(0);
            this.tableScreenshot.Name = "tableScreenshot";
            this.tableScreenshot.RowCount = 5;
            this.tableScreenshot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableScreenshot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableScreenshot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableScreenshot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableScreenshot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableScreenshot.TabIndex = 0;
            // 
            // labelFolder
            // 
            this.labelFolder.AutoSize = true;
            this.labelFolder.Margin = new System.Windows.Forms.Padding(0, 5, 8, 0);
            this.labelFolder.Name = "labelFolder";
            this.labelFolder.TabIndex = 0;
            this.labelFolder.Text = "Folder";
            // 
            // textFolder
            // 
            this.textFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.textFolder.Margin = new System.Windows.Forms.Padding(0, 0, 8, 4);
            this.textFolder.Name = "textFolder";
            this.textFolder.TabIndex = 1;
            this.textFolder.TextChanged += new System.EventHandler(this.textFolder_TextChanged);
            // 
            // buttonBrowse
            // 
            this.buttonBrowse.AutoSize = true;
            this.buttonBrowse.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonBrowse.Glyph = "\uED25";
            this.buttonBrowse.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
            this.buttonBrowse.MinimumSize = new System.Drawing.Size(0, 24);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Padding = new System.Windows.Forms.Padding(8, 0, 8, 0);
            this.buttonBrowse.TabIndex = 2;
            this.buttonBrowse.Text = "Browse...";
            this.buttonBrowse.UseVisualStyleBackColor = true;
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            // 
            // labelSize
            // 
            this.labelSize.AutoSize = true;
            this.labelSize.Margin = new System.Windows.Forms.Padding(0, 5, 8, 0);
            this.labelSize.Name = "labelSize";
            this.labelSize.TabIndex = 3;
            this.labelSize.Text = "Size";
            // 
            // flowSize
            // 
            this.flowSize.AutoSize = true;
            this.flowSize.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableScreenshot.SetColumnSpan(this.flowSize, 2);
            this.flowSize.Controls.Add(this.numericWidth);
            this.flowSize.Controls.Add(this.labelBy);
            this.flowSize.Controls.Add(this.numericHeight);
            this.flowSize.Controls.Add(this.labelPixels);
            this.flowSize.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
            this.flowSize.Name = "flowSize";
            this.flowSize.TabIndex = 4;
            this.flowSize.WrapContents = false;
            // 
            // numericWidth
            // 
            this.numericWidth.Margin = new System.Windows.Forms.Padding(0, 0, 8, 0);
            this.numericWidth.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            this.numericWidth.Minimum = new decimal(new int[] { 16, 0, 0, 0 });
            this.numericWidth.MinimumSize = new System.Drawing.Size(72, 0);
            this.numericWidth.Name = "numericWidth";
            this.numericWidth.Size = new System.Drawing.Size(72, 23);
            this.numericWidth.TabIndex = 0;
            this.numericWidth.Value = new decimal(new int[] { 1920, 0, 0, 0 });
            this.numericWidth.ValueChanged += new System.EventHandler(this.numericWidth_ValueChanged);
            // 
            // labelBy
            // 
            this.labelBy.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelBy.AutoSize = true;
            this.labelBy.Margin = new System.Windows.Forms.Padding(0, 0, 8, 0);
            this.labelBy.Name = "labelBy";
            this.labelBy.TabIndex = 1;
            this.labelBy.Text = "×";
            // 
            // numericHeight
            // 
            this.numericHeight.Margin = new System.Windows.Forms.Padding(0, 0, 8, 0);
            this.numericHeight.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            this.numericHeight.Minimum = new decimal(new int[] { 16, 0, 0, 0 });
            this.numericHeight.MinimumSize = new System.Drawing.Size(72, 0);
            this.numericHeight.Name = "numericHeight";
            this.numericHeight.Size = new System.Drawing.Size(72, 23);
            this.numericHeight.TabIndex = 2;
            this.numericHeight.Value = new decimal(new int[] { 1080, 0, 0, 0 });
            this.numericHeight.ValueChanged += new System.EventHandler(this.numericHeight_ValueChanged);
            // 
            // labelPixels
            // 
            this.labelPixels.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelPixels.AutoSize = true;
            this.labelPixels.Margin = new System.Windows.Forms.Padding(0);
            this.labelPixels.Name = "labelPixels";
            this.labelPixels.TabIndex = 3;
            this.labelPixels.Text = "px";
            // 
            // checkTransparent
            // 
            this.checkTransparent.AutoSize = true;
            this.tableScreenshot.SetColumnSpan(this.checkTransparent, 3);
            this.checkTransparent.Margin = new System.Windows.Forms.Padding(0, 4, 0, 8);
            this.checkTransparent.Name = "checkTransparent";
            this.checkTransparent.TabIndex = 5;
            this.checkTransparent.Text = "Transparent background (PNG)";
            this.checkTransparent.UseVisualStyleBackColor = true;
            this.checkTransparent.CheckedChanged += new System.EventHandler(this.checkTransparent_CheckedChanged);
            // 
            // flowCapture
            // 
            this.flowCapture.AutoSize = true;
            this.flowCapture.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableScreenshot.SetColumnSpan(this.flowCapture, 3);
            this.flowCapture.Controls.Add(this.buttonScreenshot);
            this.flowCapture.Controls.Add(this.buttonIsometric);
            this.flowCapture.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowCapture.Margin = new System.Windows.Forms.Padding(0, 0, 0, 8);
            this.flowCapture.Name = "flowCapture";
            this.flowCapture.TabIndex = 6;
            this.flowCapture.WrapContents = true;
            // 
            // buttonScreenshot
            // 
            this.buttonScreenshot.AutoSize = true;
            this.buttonScreenshot.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonScreenshot.Glyph = "\uE722";
            this.buttonScreenshot.Margin = new System.Windows.Forms.Padding(0, 0, 8, 0);
            this.buttonScreenshot.MinimumSize = new System.Drawing.Size(0, 24);
            this.buttonScreenshot.Name = "buttonScreenshot";
            this.buttonScreenshot.Padding = new System.Windows.Forms.Padding(8, 0, 8, 0);
            this.buttonScreenshot.Primary = true;
            this.buttonScreenshot.TabIndex = 0;
            this.buttonScreenshot.Text = "Screenshot";
            this.buttonScreenshot.UseVisualStyleBackColor = true;
            this.buttonScreenshot.Click += new System.EventHandler(this.buttonScreenshot_Click);
            // 
            // buttonIsometric
            // 
            this.buttonIsometric.AutoSize = true;
            this.buttonIsometric.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonIsometric.Glyph = "\uE8B9";
            this.buttonIsometric.Margin = new System.Windows.Forms.Padding(0);
            this.buttonIsometric.MinimumSize = new System.Drawing.Size(0, 24);
            this.buttonIsometric.Name = "buttonIsometric";
            this.buttonIsometric.Padding = new System.Windows.Forms.Padding(8, 0, 8, 0);
            this.buttonIsometric.TabIndex = 1;
            this.buttonIsometric.Text = "Isometric set";
            this.buttonIsometric.UseVisualStyleBackColor = true;
            this.buttonIsometric.Click += new System.EventHandler(this.buttonIsometric_Click);
            // 
            // labelScreenshotStatus
            // 
            this.labelScreenshotStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.labelScreenshotStatus.AutoSize = true;
            this.tableScreenshot.SetColumnSpan(this.labelScreenshotStatus, 3);
            this.labelScreenshotStatus.ForeColor = System.Drawing.SystemColors.GrayText;
            this.labelScreenshotStatus.Margin = new System.Windows.Forms.Padding(0);
            this.labelScreenshotStatus.Name = "labelScreenshotStatus";
            this.labelScreenshotStatus.TabIndex = 7;
            // 
            // EnvironmentPanelUc
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.tableRoot);
            this.Name = "EnvironmentPanelUc";
            this.Size = new System.Drawing.Size(320, 440);
            this.tableRoot.ResumeLayout(false);
            this.tableRoot.PerformLayout();
            this.groupEnvironment.ResumeLayout(false);
            this.groupEnvironment.PerformLayout();
            this.tableEnvironment.ResumeLayout(false);
            this.tableEnvironment.PerformLayout();
            this.groupProfiles.ResumeLayout(false);
            this.groupProfiles.PerformLayout();
            this.tableProfiles.ResumeLayout(false);
            this.tableProfiles.PerformLayout();
            this.groupScreenshot.ResumeLayout(false);
            this.groupScreenshot.PerformLayout();
            this.tableScreenshot.ResumeLayout(false);
            this.tableScreenshot.PerformLayout();
            this.flowSize.ResumeLayout(false);
            this.flowSize.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericWidth)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericHeight)).EndInit();
            this.flowCapture.ResumeLayout(false);
            this.flowCapture.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
