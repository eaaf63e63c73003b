/*
 * Shows the current licence state and the installed and latest versions, and lets the user copy
 * the machine code, check the licence online, check for or download an update, or open a prepared
 * e-mail. The constructor wires the buttons and subscribes to the static LicenceGate.Changed and
 * UpdateCheck.Changed events, unsubscribing on Disposed. Those handlers move onto the UI thread
 * and redraw through Display and DisplayVersion. All short feedback goes through ShowResult into
 * one footer label. The check buttons are disabled when clicked and are enabled again only when a
 * redraw reads the matching Checking flag.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using BrareTro.Ui;

namespace BrareTro.Licensing
{
    public sealed class LicencePanelUc : UserControl
    {
        private IContainer components;
        private TableLayoutPanel body;
        private Label labelHeadline;
        private Label labelBody;
        private Label labelCodeCaption;
        private TableLayoutPanel tableCode;
        private ThemedTextBox textMachineCode;
        private ThemedButton buttonCopy;
        private Label labelCompanyCaption;
        private Label labelCompany;
        private Label labelStateCaption;
        private Label labelState;
        private Label labelCheckedCaption;
        private Label labelChecked;
        private Label labelVersionCaption;
        private TableLayoutPanel tableVersion;
        private Label labelVersion;
        private ThemedButton buttonUpdate;
        private Label labelUpdateNotes;
        private TableLayoutPanel footer;
        private Label labelCheckResult;
        private FlowLayoutPanel flowButtons;
        private ThemedButton buttonCheck;
        private ThemedButton buttonEmail;

        /// <inheritdoc />
        public LicencePanelUc()
        {
            InitializeComponent();
            // Visibility follows the text, so an empty string hides the result line and any
            // message shows it.
            labelCheckResult.TextChanged += (s, e) => labelCheckResult.Visible = labelCheckResult.Text.Length > 0;

            buttonCopy.Click += (s, e) => CopyCode();
            buttonEmail.Click += (s, e) => PrepareEmail();

            // ConfigureAwait(true) resumes on the UI thread, so the labels can be written after
            // the await. This handler does not enable the button again; Display does that from
            // LicenceGate.Checking.
            buttonCheck.Click += async (s, e) =>
            {
                buttonCheck.Enabled = false;
                ShowResult(UiLanguage.T("Checking with braretro.example..."), Theme.Sub);
                string error = await LicenceGate.CheckOnlineAsync().ConfigureAwait(true);
                // The panel can be closed while the request is pending, so a disposed control is
                // left untouched.
                if (IsDisposed) return;
                if (error == null) ShowResult(UiLanguage.T("Checked just now."), Theme.Ok);
                else ShowResult(error, Theme.Bad);
            };

            buttonUpdate.Click += async (s, e) =>
            {
                // Once an update is known, the same button opens the download and makes no new
                // network request.
                if (UpdateCheck.Available) { OpenDownload(UpdateCheck.Latest); return; }

                buttonUpdate.Enabled = false;
                ShowResult(UiLanguage.T("Checking for updates..."), Theme.Sub);
                string error = await UpdateCheck.CheckAsync().ConfigureAwait(true);
                if (IsDisposed) return;
                if (error != null) ShowResult(error, Theme.Bad);
                else if (UpdateCheck.Available)
                    ShowResult(UiLanguage.F("BrareTro {0} is available.", UpdateCheck.Latest.Display), Theme.Warn);
                else ShowResult(UiLanguage.T("BrareTro is up to date."), Theme.Ok);
            };

            // Both events are static, so without the unsubscribe in Disposed they would keep this
            // control alive and keep calling into it after it closes.
            LicenceGate.Changed += OnLicenceChanged;
            UpdateCheck.Changed += OnUpdateChanged;
            Disposed += (s, e) =>
            {
                LicenceGate.Changed -= OnLicenceChanged;
                UpdateCheck.Changed -= OnUpdateChanged;
            };

            Display(LicenceGate.Current);
            DisplayVersion();
        }

        private void OnUpdateChanged(object sender, EventArgs e)
        {
            if (IsDisposed) return;
            // Changes may be raised on a background thread. BeginInvoke posts the same handler to
            // the UI thread, where InvokeRequired is false and the redraw runs.
            if (InvokeRequired) { BeginInvoke(new Action(() => OnUpdateChanged(sender, e))); return; }
            DisplayVersion();
        }

        private void DisplayVersion()
        {
            string installed = UpdateCheck.InstalledDisplay;
            UpdateInfo latest = UpdateCheck.Latest;

            // For example, with 1.2.0 installed and 1.3.0 offered, the label reads "1.2.0 - 1.3.0
            // is available" in the warning colour, and the button offers the download.
            if (UpdateCheck.Available)
            {
                labelVersion.Text = UiLanguage.F("{0} - {1} is available", installed, latest.Display);
                labelVersion.ForeColor = Theme.Warn;
                buttonUpdate.Text = UiLanguage.F("Download {0}", latest.Display);
                StringBuilder message = new StringBuilder();
                if (latest.Notes.Length > 0) message.AppendLine(latest.Notes).AppendLine();
                message.Append("Close Inventor, then run the downloaded BrareTro-Setup. Your settings and licence stay.");
                labelUpdateNotes.Text = message.ToString();
                labelUpdateNotes.Visible = true;
            }
            else
            {
                DateTime? checkedAt = UpdateCheck.LastCheckedUtc;
                // With no latest info, only the installed version and the optional check day
                // appear. A known latest adds " - up to date", for example "1.2.0 - up to date
                // (checked <day>)".
                labelVersion.Text = installed
                    + (latest != null ? " - up to date" : string.Empty)
                    + (checkedAt.HasValue ? " (checked " + LicenceStatus.Day(checkedAt) + ")" : string.Empty);
                labelVersion.ForeColor = Theme.Text;
                buttonUpdate.Text = UiLanguage.T("Check for updates");
                labelUpdateNotes.Visible = false;
            }
            // Runs on both branches, so the button stays off while an update check is running.
            buttonUpdate.Enabled = !UpdateCheck.Checking;
        }

        private void OpenDownload(UpdateInfo latest)
        {
            try
            {
                // UseShellExecute lets the operating system open the URL in the default browser
                // rather than treating it as an executable.
                Process.Start(new ProcessStartInfo(latest.Url) { UseShellExecute = true });
                ShowResult(UiLanguage.T("Downloading in your browser. Close Inventor before you run the setup."), Theme.Sub);
            }
            catch (Exception ex)
            {
                Diagnostics.ErrorLog.Write(ex, "opening the update download");
                // The URL is shown so the user can still download by hand.
                ShowResult(UiLanguage.F("No browser opened. Download the setup from {0}", latest.Url), Theme.Bad);
            }
        }

        private void OnLicenceChanged(object sender, EventArgs e)
        {
            if (IsDisposed) return;
            if (InvokeRequired) { BeginInvoke(new Action(() => OnLicenceChanged(sender, e))); return; }
            Display(LicenceGate.Current);
        }

        private void Display(LicenceStatus status)
        {
            labelHeadline.Text = status.Headline;
            // Locked maps to the bad colour and Notice to the warning colour. Any other severity
            // counts as fine.
            labelHeadline.ForeColor = status.Severity == LicenceSeverity.Locked ? Theme.Bad
                : status.Severity == LicenceSeverity.Notice ? Theme.Warn : Theme.Ok;
            labelBody.Text = status.Body;
            textMachineCode.Text = status.MachineCode;

            LicenceEnvelope env = status.Envelope;
            // A dash stands in for both a missing envelope and an empty company name.
            labelCompany.Text = env != null && env.Company.Length > 0 ? env.Company : "-";
            labelState.Text = env == null ? "-" : Describe(env, status);
            labelChecked.Text = env == null ? UiLanguage.T("Never") : LicenceStatus.Day(env.IssuedUtc);
            buttonCheck.Enabled = !LicenceGate.Checking;
        }

        /// <summary>
        /// Maps the envelope status string to a label. Any plan other than "monthly" reads as
        /// yearly, and an unrecognised status reads as "Not registered". For example, active,
        /// monthly, an end date, usable and DaysLeft 1 gives "Monthly licence, ends &lt;day&gt; (1
        /// day left)".
        /// </summary>
        private static string Describe(LicenceEnvelope env, LicenceStatus status)
        {
            string kind;
            switch (env.Status)
            {
                case "trial": kind = UiLanguage.T("Trial"); break;
                case "active":
                    kind = env.Plan == "monthly" ? UiLanguage.T("Monthly licence") : UiLanguage.T("Yearly licence");
                    break;
                case "trialExpired": kind = UiLanguage.T("Trial (ended)"); break;
                case "expired":
                    kind = env.Plan == "monthly" ? UiLanguage.T("Monthly licence (ended)") : UiLanguage.T("Yearly licence (ended)");
                    break;
                case "revoked": kind = UiLanguage.T("Revoked"); break;
                default: kind = UiLanguage.T("Not registered"); break;
            }
            // Without an end date only the kind is shown.
            if (!env.NotAfterUtc.HasValue) return kind;

            string text = UiLanguage.F("{0}, ends {1}", kind, LicenceStatus.Day(env.NotAfterUtc));
            // The remaining days appear only while the licence is usable, so an ended licence
            // shows just its end day.
            if (status.Usable && status.DaysLeft.HasValue)
                text += status.DaysLeft.Value == 1 ? UiLanguage.T(" (1 day left)") : UiLanguage.F(" ({0} days left)", status.DaysLeft);
            return text;
        }

        private void ShowResult(string text, Color colour)
        {
            labelCheckResult.ForeColor = colour;
            labelCheckResult.Text = text;
        }

        private void CopyCode()
        {
            try
            {
                // The control boundary: the clipboard's own failure says nothing about the licence.
                Clipboard.SetText(textMachineCode.Text);
                ShowResult(UiLanguage.T("Machine code copied."), Theme.Ok);
            }
            catch (Exception ex) { ShowResult(UiLanguage.F("Could not copy: {0}", ex.Message), Theme.Bad); }
        }

        private void PrepareEmail()
        {
            LicenceStatus status = LicenceGate.Current;
            // Without an envelope the Company line of the mail stays blank.
            string company = status.Envelope != null ? status.Envelope.Company : string.Empty;

            StringBuilder body = new StringBuilder();
            body.AppendLine("Machine code: " + status.MachineCode);
            body.AppendLine("Company: " + company);
            body.AppendLine("BrareTro version: " + UpdateCheck.WithStage(LicenceGate.Version, UpdateCheck.InstalledStage));
            body.AppendLine("Licence: " + status.Headline);
            body.AppendLine();
            body.AppendLine("Company details for the invoice (name, address, tax office and number):");
            body.AppendLine();
            body.AppendLine("Please attach the payment receipt.");

            // EscapeDataString percent-encodes spaces and line breaks so the subject and
            // multi-line body survive inside the mailto URI.
            string uri = "mailto:info@braretro.example"
                + "?subject=" + Uri.EscapeDataString("BrareTro licence " + status.MachineCode)
                + "&body=" + Uri.EscapeDataString(body.ToString());

            try { Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true }); }
            catch (Exception ex)
            {
                // The failure is logged, and the user gets the address to write to by hand.
                Diagnostics.ErrorLog.Write(ex, "opening the mail program");
                ShowResult(UiLanguage.F("No mail program opened. Write to {0} with your machine code.", "info@braretro.example"), Theme.Bad);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout is suspended while the controls are built. The body has 14 rows, and its last
        /// percent row takes up spare height. The body is added before the footer, so the fill
        /// takes whatever the bottom-docked footer leaves. With RightToLeft flow, buttonCheck ends
        /// up rightmost.
        /// </summary>
        private void InitializeComponent()
        {
            body = new TableLayoutPanel();
            labelHeadline = new Label();
            labelBody = new Label();
            labelCodeCaption = new Label();
            tableCode = new TableLayoutPanel();
            textMachineCode = new ThemedTextBox();
            buttonCopy = new ThemedButton();
            labelCompanyCaption = new Label();
            labelCompany = new Label();
            labelStateCaption = new Label();
            labelState = new Label();
            labelCheckedCaption = new Label();
            labelChecked = new Label();
            labelVersionCaption = new Label();
            tableVersion = new TableLayoutPanel();
            labelVersion = new Label();
            buttonUpdate = new ThemedButton();
            labelUpdateNotes = new Label();
            footer = new TableLayoutPanel();
            labelCheckResult = new Label();
            flowButtons = new FlowLayoutPanel();
            buttonCheck = new ThemedButton();
            buttonEmail = new ThemedButton();
            body.SuspendLayout();
            tableCode.SuspendLayout();
            tableVersion.SuspendLayout();
            footer.SuspendLayout();
            flowButtons.SuspendLayout();
            SuspendLayout();

            // body
            body.AutoScroll = true;
            body.BackColor = Color.White;
            body.ColumnCount = 1;
            body.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            body.Controls.Add(labelHeadline, 0, 0);
            body.Controls.Add(labelBody, 0, 1);
            body.Controls.Add(labelCodeCaption, 0, 2);
            body.Controls.Add(tableCode, 0, 3);
            body.Controls.Add(labelCompanyCaption, 0, 4);
            body.Controls.Add(labelCompany, 0, 5);
            body.Controls.Add(labelStateCaption, 0, 6);
            body.Controls.Add(labelState, 0, 7);
            body.Controls.Add(labelCheckedCaption, 0, 8);
            body.Controls.Add(labelChecked, 0, 9);
            body.Controls.Add(labelVersionCaption, 0, 10);
            body.Controls.Add(tableVersion, 0, 11);
            body.Controls.Add(labelUpdateNotes, 0, 12);
            body.Dock = DockStyle.Fill;
            body.Name = "body";
            body.Padding = new Padding(16, 16, 16, 8);
            body.RowCount = 14;
            body.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            body.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            body.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            body.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            body.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            body.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            body.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            body.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            body.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            body.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            body.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            body.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            body.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            body.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            body.TabIndex = 0;

            // labelHeadline
            labelHeadline.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            labelHeadline.AutoSize = true;
            labelHeadline.Font = new Font("Segoe UI", 12F, FontStyle.Bold);
            labelHeadline.Margin = new Padding(0, 0, 0, 8);
            labelHeadline.Name = "labelHeadline";
            labelHeadline.TabIndex = 0;
            labelHeadline.Text = "Trial: 15 days left.";

            // labelBody
            labelBody.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            labelBody.AutoSize = true;
            labelBody.Margin = new Padding(0, 0, 0, 24);
            labelBody.Name = "labelBody";
            labelBody.TabIndex = 1;
            labelBody.Text = "Payment is awaited to switch to the full version.";

            // labelCodeCaption
            labelCodeCaption.AutoSize = true;
            labelCodeCaption.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            labelCodeCaption.ForeColor = SystemColors.GrayText;
            labelCodeCaption.Margin = new Padding(0, 0, 0, 4);
            labelCodeCaption.Name = "labelCodeCaption";
            labelCodeCaption.TabIndex = 2;
            labelCodeCaption.Text = "Machine code";

            // tableCode
            tableCode.AutoSize = true;
            tableCode.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableCode.ColumnCount = 2;
            tableCode.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableCode.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableCode.Controls.Add(textMachineCode, 0, 0);
            tableCode.Controls.Add(buttonCopy, 1, 0);
            tableCode.Dock = DockStyle.Fill;
            tableCode.Margin = new Padding(0, 0, 0, 16);
            tableCode.Name = "tableCode";
            tableCode.RowCount = 1;
            tableCode.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableCode.TabIndex = 3;

            // textMachineCode
            textMachineCode.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            textMachineCode.Font = new Font("Segoe UI", 10F, FontStyle.Bold);
            textMachineCode.Margin = new Padding(0, 0, 8, 0);
            textMachineCode.MinimumSize = new Size(120, 0);
            textMachineCode.Name = "textMachineCode";
            textMachineCode.ReadOnly = true;
            textMachineCode.TabIndex = 0;
            textMachineCode.Text = "INV-XXXX-XXXX-XXXX";

            // buttonCopy
            buttonCopy.Anchor = AnchorStyles.Right;
            buttonCopy.AutoSize = true;
            buttonCopy.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            buttonCopy.Margin = new Padding(0);
            buttonCopy.MinimumSize = new Size(64, 26);
            buttonCopy.Name = "buttonCopy";
            buttonCopy.Glyph = "\uE8C8";
            buttonCopy.TabIndex = 1;
            buttonCopy.Text = "Copy";
            buttonCopy.UseVisualStyleBackColor = true;

            // labelCompanyCaption
            labelCompanyCaption.AutoSize = true;
            labelCompanyCaption.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            labelCompanyCaption.ForeColor = SystemColors.GrayText;
            labelCompanyCaption.Margin = new Padding(0, 0, 0, 4);
            labelCompanyCaption.Name = "labelCompanyCaption";
            labelCompanyCaption.TabIndex = 4;
            labelCompanyCaption.Text = "Company";

            // labelCompany
            labelCompany.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            labelCompany.AutoSize = true;
            labelCompany.Margin = new Padding(0, 0, 0, 16);
            labelCompany.Name = "labelCompany";
            labelCompany.TabIndex = 5;
            labelCompany.Text = "-";

            // labelStateCaption
            labelStateCaption.AutoSize = true;
            labelStateCaption.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            labelStateCaption.ForeColor = SystemColors.GrayText;
            labelStateCaption.Margin = new Padding(0, 0, 0, 4);
            labelStateCaption.Name = "labelStateCaption";
            labelStateCaption.TabIndex = 6;
            labelStateCaption.Text = "Licence";

            // labelState
            labelState.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            labelState.AutoSize = true;
            labelState.Margin = new Padding(0, 0, 0, 16);
            labelState.Name = "labelState";
            labelState.TabIndex = 7;
            labelState.Text = "-";

            // labelCheckedCaption
            labelCheckedCaption.AutoSize = true;
            labelCheckedCaption.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            labelCheckedCaption.ForeColor = SystemColors.GrayText;
            labelCheckedCaption.Margin = new Padding(0, 0, 0, 4);
            labelCheckedCaption.Name = "labelCheckedCaption";
            labelCheckedCaption.TabIndex = 8;
            labelCheckedCaption.Text = "Last checked";

            // labelChecked
            labelChecked.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            labelChecked.AutoSize = true;
            labelChecked.Margin = new Padding(0, 0, 0, 16);
            labelChecked.Name = "labelChecked";
            labelChecked.TabIndex = 9;
            labelChecked.Text = "-";

            // labelVersionCaption
            labelVersionCaption.AutoSize = true;
            labelVersionCaption.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            labelVersionCaption.ForeColor = SystemColors.GrayText;
            labelVersionCaption.Margin = new Padding(0, 0, 0, 4);
            labelVersionCaption.Name = "labelVersionCaption";
            labelVersionCaption.TabIndex = 10;
            labelVersionCaption.Text = "Version";

            // tableVersion
            tableVersion.AutoSize = true;
            tableVersion.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableVersion.ColumnCount = 2;
            tableVersion.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableVersion.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableVersion.Controls.Add(labelVersion, 0, 0);
            tableVersion.Controls.Add(buttonUpdate, 1, 0);
            tableVersion.Dock = DockStyle.Fill;
            tableVersion.Margin = new Padding(0, 0, 0, 8);
            tableVersion.Name = "tableVersion";
            tableVersion.RowCount = 1;
            tableVersion.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableVersion.TabIndex = 11;

            // labelVersion
            labelVersion.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            labelVersion.AutoSize = true;
            labelVersion.Margin = new Padding(0, 0, 8, 0);
            labelVersion.Name = "labelVersion";
            labelVersion.TabIndex = 0;
            labelVersion.Text = "1.0.0";

            // buttonUpdate
            buttonUpdate.Anchor = AnchorStyles.Right;
            buttonUpdate.AutoSize = true;
            buttonUpdate.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            buttonUpdate.Margin = new Padding(0);
            buttonUpdate.MinimumSize = new Size(64, 26);
            buttonUpdate.Name = "buttonUpdate";
            buttonUpdate.Glyph = "\uE896";
            buttonUpdate.TabIndex = 1;
            buttonUpdate.Text = "Check for updates";
            buttonUpdate.UseVisualStyleBackColor = true;

            // labelUpdateNotes
            labelUpdateNotes.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            labelUpdateNotes.AutoSize = true;
            labelUpdateNotes.ForeColor = SystemColors.GrayText;
            labelUpdateNotes.Margin = new Padding(0);
            labelUpdateNotes.Name = "labelUpdateNotes";
            labelUpdateNotes.TabIndex = 12;
            labelUpdateNotes.Visible = false;

            // footer
            footer.AutoSize = true;
            footer.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            footer.BackColor = SystemColors.Control;
            footer.ColumnCount = 1;
            footer.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            footer.Controls.Add(labelCheckResult, 0, 0);
            footer.Controls.Add(flowButtons, 0, 1);
            footer.Dock = DockStyle.Bottom;
            footer.Name = "footer";
            footer.Padding = new Padding(16, 8, 16, 8);
            footer.RowCount = 2;
            footer.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            footer.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            footer.TabIndex = 1;

            // labelCheckResult
            labelCheckResult.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            labelCheckResult.AutoSize = true;
            labelCheckResult.Margin = new Padding(0, 0, 0, 8);
            labelCheckResult.Name = "labelCheckResult";
            labelCheckResult.TabIndex = 0;
            labelCheckResult.Visible = false;

            // flowButtons
            flowButtons.AutoSize = true;
            flowButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            flowButtons.Controls.Add(buttonCheck);
            flowButtons.Controls.Add(buttonEmail);
            flowButtons.Dock = DockStyle.Fill;
            flowButtons.FlowDirection = FlowDirection.RightToLeft;
            flowButtons.Margin = new Padding(0);
            flowButtons.Name = "flowButtons";
            flowButtons.TabIndex = 1;

            // buttonCheck
            buttonCheck.AutoSize = true;
            buttonCheck.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            buttonCheck.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            buttonCheck.Margin = new Padding(0);
            buttonCheck.MinimumSize = new Size(112, 32);
            buttonCheck.Name = "buttonCheck";
            buttonCheck.Glyph = "\uE72C";
            buttonCheck.Primary = true;
            buttonCheck.TabIndex = 1;
            buttonCheck.Text = "Check licence";
            buttonCheck.UseVisualStyleBackColor = true;

            // buttonEmail
            buttonEmail.AutoSize = true;
            buttonEmail.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            buttonEmail.Margin = new Padding(0, 0, 8, 0);
            buttonEmail.MinimumSize = new Size(112, 32);
            buttonEmail.Name = "buttonEmail";
            buttonEmail.TabIndex = 0;
            buttonEmail.Text = "Prepare e-mail";
            buttonEmail.UseVisualStyleBackColor = true;

            // LicencePanelUc
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            BackColor = Color.White;
            Controls.Add(body);
            Controls.Add(footer);
            Dock = DockStyle.Fill;
            Name = "LicencePanelUc";
            Size = new Size(340, 560);
            body.ResumeLayout(false);
            body.PerformLayout();
            tableCode.ResumeLayout(false);
            tableCode.PerformLayout();
            tableVersion.ResumeLayout(false);
            tableVersion.PerformLayout();
            footer.ResumeLayout(false);
            footer.PerformLayout();
            flowButtons.ResumeLayout(false);
            flowButtons.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
