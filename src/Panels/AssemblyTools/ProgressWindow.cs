/*
 * Shows an always-on-top progress window for a long check that runs on the UI thread, and passes
 * the user's Cancel back through the Cancelled flag. The constructor displays the window at once.
 * The check then calls Report for each step, which updates the bar and text and pumps pending
 * messages so the window repaints and the Cancel click is handled. Nothing here stops the work:
 * the check must read Cancelled between reports and end itself.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BrareTro.Backend;
using BrareTro.Ui;

namespace BrareTro.Panels.AssemblyTools
{
    /// <summary>
    /// A small window beside the page while an assembly check runs: how far it is, what it is on,
    /// and Cancel. The checks run on the UI thread, so each report lets the window's messages
    /// through; that is what makes Cancel answer.
    /// </summary>
    internal sealed class ProgressWindow : Form, IProgressSink
    {
        private readonly Label _labelWhat;
        private readonly ProgressBar _bar;
        private readonly ThemedButton _buttonCancel;

        public ProgressWindow(Control owner, string title)
        {
            Name = "ProgressWindow";
            Text = title ?? string.Empty;
            Font = new Font(UiFont.DesignedFamily, 9F);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            // With no control box there is no close button, so Cancel is the only control the user
            // gets.
            ControlBox = false;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(400, 112);

            _labelWhat = new Label
            {
                Name = "labelWhat",
                Text = UiLanguage.T("Starting..."),
                Anchor = AnchorStyles.Left | AnchorStyles.Right,
                AutoEllipsis = true,
                Height = 20,
                Margin = new Padding(0, 0, 0, 8)
            };
            // Starts as a marquee until the first Report with a positive total gives a real count.
            _bar = new ProgressBar
            {
                Name = "progressBar",
                Anchor = AnchorStyles.Left | AnchorStyles.Right,
                Height = 18,
                Margin = new Padding(0, 0, 0, 10),
                Style = ProgressBarStyle.Marquee,
                MarqueeAnimationSpeed = 30
            };
            _buttonCancel = new ThemedButton
            {
                Name = "buttonCancel",
                Text = UiLanguage.T("Cancel"),
                Anchor = AnchorStyles.Right,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                MinimumSize = new Size(90, 26),
                Margin = new Padding(0)
            };
            _buttonCancel.Click += (s, e) => Cancel();

            var layout = new TableLayoutPanel
            {
                ColumnCount = 1,
                RowCount = 3,
                Dock = DockStyle.Fill,
                Padding = new Padding(12)
            };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.Controls.Add(_labelWhat, 0, 0);
            layout.Controls.Add(_bar, 0, 1);
            layout.Controls.Add(_buttonCancel, 0, 2);
            Controls.Add(layout);
            // As the form's CancelButton, Cancel is also clicked by pressing Escape.
            CancelButton = _buttonCancel;

            Theme.Apply(this);
            UiScale.Apply(this);

            // The window is shown modeless and owned by the owner's form when there is one, so it
            // stays with that window; otherwise it is shown unowned.
            Form parent = owner == null ? null : owner.FindForm();
            if (parent != null)
            {
                Show(parent);
            }
            else
            {
                Show();
            }
            // Paints the window now, before the caller keeps the UI thread busy with the check.
            Update();
        }

        /// <summary>Whether the user pressed Cancel.</summary>
        public bool Cancelled { get; private set; }

        public void Report(int done, int total, string what)
        {
            // Reports that arrive after the window has been disposed are ignored.
            if (IsDisposed)
            {
                return;
            }

            if (total > 0)
            {
                _bar.Style = ProgressBarStyle.Continuous;
                // Maximum is set before Value, and Value is clamped into 0..total so the bar never
                // rejects it: done 7 of total 5 shows full, and done -1 shows empty.
                _bar.Maximum = total;
                _bar.Value = Math.Max(0, Math.Min(done, total));
                _labelWhat.Text = UiLanguage.F("{0} of {1}: {2}", done, total, what ?? string.Empty);
            }
            else
            {
                // A total of zero or less means the count is unknown, so the bar goes back to
                // marquee and only the text is shown.
                _bar.Style = ProgressBarStyle.Marquee;
                _labelWhat.Text = what ?? string.Empty;
            }

            // The check holds the UI thread: without this the window would not paint, and Cancel
            // would never be pressed.
            Application.DoEvents();
        }

        private void Cancel()
        {
            // Only records the request and disables the button so further presses do nothing; the
            // running check decides when to stop.
            Cancelled = true;
            _buttonCancel.Enabled = false;
            _labelWhat.Text = UiLanguage.T("Cancelling...");
        }
    }
}
