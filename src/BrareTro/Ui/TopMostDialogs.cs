/*
 * Shows message boxes, a text prompt, a button-list picker and a wait dialog with no Cancel, for
 * code that has no window to own them. The first three helpers get a 1x1, fully transparent,
 * topmost form from CreateOwner. It is centred on the working area of the screen that holds the
 * current process's main window, or on the cursor's screen. The helper shows it, passes it as the
 * owner of the modal call, and hides it in a finally block before the using disposes it. WaitFor
 * instead runs the work on a background thread while a WaitForm is shown modally on the calling
 * thread, and the worker's finally closes that form through Done.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

namespace BrareTro.Ui
{
    // Modal dialogs and pickers for callers that have no Form of their own.  Each helper parks a
    // tiny, invisible, topmost form in the middle of the screen Inventor runs on and lets it own
    // the dialog, so the dialog opens above Inventor on that screen.
    public static class TopMostDialogs
    {
        // ---- Message box ----------------------------------------------------------------------

        public static DialogResult Show(string text, string caption,
                                        MessageBoxButtons buttons = MessageBoxButtons.OK,
                                        MessageBoxIcon icon = MessageBoxIcon.Information)
        {
            // The owner has to be shown before it is passed as the owner. With Opacity 0 and a 1x1
            // size it stays invisible and serves only to place the message box and keep it above
            // other windows.
            using (var owner = CreateOwner())
            {
                try
                {
                    owner.Show();
                    return MessageBox.Show(owner, text, caption, buttons, icon);
                }
                finally
                {
                    // Hide the owner before it is disposed.
                    try { owner.Hide(); } catch (Exception) { }
                }
            }
        }

        // ---- Text prompt ----------------------------------------------------------------------

        // A single-line text prompt shown above Inventor, or null when the user cancels.
        // `validate` returns an error message for bad input (keeping the prompt open), or null to
        // accept.
        public static string AskForText(string caption, string prompt, string initialValue,
                                        Func<string, string> validate = null)
        {
            using (var owner = CreateOwner())
            using (var dialog = new TextPromptForm(caption, prompt, initialValue, validate))
            {
                owner.Show();
                try
                {
                    // Cancel, Esc and closing the window all give a result other than OK, and so
                    // return null. An OK that the validator rejects never ends the dialog, so any
                    // returned string has passed validation and been trimmed by Value.
                    return dialog.ShowDialog(owner) == DialogResult.OK ? dialog.Value : null;
                }
                finally
                {
                    try { owner.Hide(); } catch (Exception) { }
                }
            }
        }

        // ---- Choice picker --------------------------------------------------------------------

        // A vertical list of stacked buttons above Inventor - one click picks and closes - or -1
        // when the user cancels.
        public static int AskForChoice(string caption, string prompt,
                                       string[] options, int preselected = 0)
        {
            // Null or empty options return -1 at once, the same answer as a cancel, and no window
            // is created.
            if (options == null || options.Length == 0)
            {
                return -1;
            }
            using (var owner = CreateOwner())
            using (var dialog = new ChoiceForm(caption, prompt, options, preselected))
            {
                owner.Show();
                try
                {
                    // Chosen is set by the clicked button before the form's DialogResult becomes
                    // OK, so an OK result carries an index from 0 to options.Length - 1.
                    return dialog.ShowDialog(owner) == DialogResult.OK ? dialog.Chosen : -1;
                }
                finally
                {
                    try { owner.Hide(); } catch (Exception) { }
                }
            }
        }

        // ---- Wait with no Cancel --------------------------------------------------------------

        // A small modal progress dialog with no Cancel for work that cannot be stopped.  work()
        // runs on a background thread while the dialog is shown on the caller's thread.
        //
        // Returns work()'s value and re-throws its exceptions here, on the caller's thread.
        public static T WaitFor<T>(string caption, string message, Func<T> work)
        {
            // The null check comes first, so the exception is raised on the caller's thread before
            // any window or thread exists.
            if (work == null) throw new ArgumentNullException("work");

            // value and failure are captured by the lambda and written only on the worker. Reading
            // them after the Join below ensures those writes have finished.
            var value = default(T);
            ExceptionDispatchInfo failure = null;

            using (var dialog = new WaitForm(caption, message))
            {
                // The worker's finally calls dialog.Done whether work returns or throws. Apart
                // from OnShown after an early finish, this is how the dialog closes, because
                // WaitForm has no control box.
                var thread = new Thread(() =>
                {
                    try { value = work(); }
                    catch (Exception ex) { failure = ExceptionDispatchInfo.Capture(ex); }
                    finally { dialog.Done(); }
                })
                {
                    // A background thread does not keep the process alive if the process shuts
                    // down while work is still running.
                    IsBackground = true
                };

                thread.Start();
                // ShowDialog blocks here, pumping messages, until Done or OnShown closes the form.
                // No owner is passed here, unlike the other helpers.
                dialog.ShowDialog();
                // Done runs inside the worker's finally, so the thread may still be finishing when
                // the dialog closes. Join waits for it before its results are read.
                thread.Join();
            }

            if (failure != null)
            {
                // ExceptionDispatchInfo.Throw rethrows the worker's original exception with its
                // original stack trace instead of wrapping it.
                failure.Throw();
            }
            return value;
        }

        // ---- Shared bits ----------------------------------------------------------------------

        // An invisible, topmost owner form for a synchronous modal call, parked at the centre of
        // the screen Inventor is running on.
        private static Form CreateOwner()
        {
            // Worked example: a working area at (0, 0) sized 1920x1040 puts the 1x1 owner at (960,
            // 520), inside the screen InventorScreen picked.
            var bounds = InventorScreen().WorkingArea;
            return new Form
            {
                StartPosition = FormStartPosition.Manual,
                Location = new Point(bounds.Left + bounds.Width / 2, bounds.Top + bounds.Height / 2),
                Size = new Size(1, 1),
                FormBorderStyle = FormBorderStyle.None,
                ShowInTaskbar = false,
                TopMost = true,
                Opacity = 0
            };
        }

        // The screen Inventor is running on, where a dialog it spawns should open; the cursor's
        // screen when Inventor cannot be found.
        private static Screen InventorScreen()
        {
            try
            {
                // MainWindowHandle belongs to the current process. It is IntPtr.Zero when that
                // process has no main window, and the cursor's screen is used then.
                var window = Process.GetCurrentProcess().MainWindowHandle;
                if (window != IntPtr.Zero)
                {
                    return Screen.FromHandle(window);
                }
            }
            catch (Exception) { }

            // Reached both when the handle is zero and when reading it throws.
            return Screen.FromPoint(Cursor.Position);
        }

        private sealed class WaitForm : Form
        {
            /// <summary>
            /// _lock guards _done together with the handle check in Done, so Done and OnShown
            /// cannot both miss closing the form.
            /// </summary>
            private readonly object _lock = new object();
            private bool _done;

            public WaitForm(string caption, string message)
            {
                Text = caption;
                FormBorderStyle = FormBorderStyle.FixedDialog;
                StartPosition = FormStartPosition.CenterScreen;
                // With no control box the user has no close button, so the form stays up until the
                // work finishes.
                ControlBox = false;
                MinimizeBox = false;
                MaximizeBox = false;
                ShowInTaskbar = false;
                TopMost = true;
                Font = new Font("Segoe UI", 9F);
                ClientSize = new Size(400, 104);

                var layout = new TableLayoutPanel
                {
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    ColumnCount = 1,
                    Dock = DockStyle.Fill,
                    Padding = new Padding(12),
                    RowCount = 2
                };
                layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
                layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

                layout.Controls.Add(new Label
                {
                    Text = message,
                    Anchor = AnchorStyles.Left | AnchorStyles.Right,
                    AutoSize = true,
                    Margin = new Padding(0, 0, 0, 12)
                }, 0, 0);

                // A marquee bar animates with no percentage, since work() reports no progress.
                layout.Controls.Add(new ProgressBar
                {
                    Anchor = AnchorStyles.Left | AnchorStyles.Right,
                    Height = 18,
                    Margin = new Padding(0),
                    Style = ProgressBarStyle.Marquee,
                    MarqueeAnimationSpeed = 30
                }, 0, 1);

                Controls.Add(layout);
                Theme.Apply(this);
            }

            // Thread-safe: the work flag and the Shown handshake decide between them who closes
            // the form, whichever of Done() and display finishes last.
            public void Done()
            {
                lock (_lock)
                {
                    _done = true;
                    // Before the handle exists BeginInvoke cannot be used. Setting _done is
                    // enough, because OnShown checks it once the form appears.
                    if (!IsHandleCreated)
                    {
                        return;
                    }
                    try
                    {
                        // BeginInvoke posts Close to the form's UI thread instead of closing it
                        // from the worker. Any exception it throws is swallowed so the worker's
                        // finally still completes.
                        BeginInvoke(new Action(Close));
                    }
                    catch (Exception) { }
                }
            }

            protected override void OnShown(EventArgs e)
            {
                base.OnShown(e);
                // Work may finish on its own before the form ever shows; in that case there is
                // nothing to wait for.
                lock (_lock)
                {
                    if (_done)
                    {
                        Close();
                    }
                }
            }
        }

        private sealed class ChoiceForm : Form
        {
            public int Chosen { get; private set; }

            public ChoiceForm(string caption, string prompt, string[] options, int preselected)
            {
                Chosen = -1;

                Text = caption;
                FormBorderStyle = FormBorderStyle.FixedDialog;
                StartPosition = FormStartPosition.CenterScreen;
                MinimizeBox = false;
                MaximizeBox = false;
                ShowInTaskbar = false;
                TopMost = true;
                Font = new Font("Segoe UI", 9F);

                var layout = new TableLayoutPanel
                {
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    ColumnCount = 1,
                    Dock = DockStyle.Fill,
                    Padding = new Padding(12)
                };
                layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
                layout.Controls.Add(new Label
                {
                    Text = prompt,
                    Anchor = AnchorStyles.Left | AnchorStyles.Right,
                    AutoSize = true,
                    Margin = new Padding(0, 0, 0, 8)
                });

                Button first = null;

                for (int i = 0; i < options.Length; i++)
                {
                    // This is a per-iteration copy, so each click handler records its own index
                    // rather than the loop's final value of i.
                    int index = i;
                    var choice = new ThemedButton
                    {
                        Text = options[i],
                        AutoSize = true,
                        AutoSizeMode = AutoSizeMode.GrowAndShrink,
                        Dock = DockStyle.Fill,
                        Margin = new Padding(0, 0, 0, 6),
                        MinimumSize = new Size(0, 34),
                        TextAlign = ContentAlignment.MiddleLeft,
                        Padding = new Padding(10, 0, 0, 0)
                    };
                    choice.Click += (s, e) =>
                    {
                        Chosen = index;
                        // Setting the form's DialogResult ends ShowDialog with OK.
                        DialogResult = DialogResult.OK;
                    };
                    layout.Controls.Add(choice);

                    // A preselected index outside 0..options.Length-1 matches no button. first
                    // then stays null and the Shown handler focuses nothing.
                    if (i == preselected)
                    {
                        first = choice;
                    }
                }

                // Its DialogResult of Cancel closes the form on click and leaves Chosen at -1.
                var cancel = new ThemedButton
                {
                    Text = UiLanguage.T("Cancel"),
                    DialogResult = DialogResult.Cancel,
                    Anchor = AnchorStyles.Right,
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    Margin = new Padding(0, 4, 0, 0),
                    MinimumSize = new Size(75, 26)
                };
                layout.Controls.Add(cancel);

                // Adds an AutoSize row style for each row the layout reports, so the prompt, each
                // option and the cancel row take their content height.
                for (int i = 0; i < layout.RowCount; i++)
                {
                    layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                }

                Controls.Add(layout);
                Theme.Apply(this);
                // The width is fixed at 400. The height comes from the layout's preferred size,
                // measured after all rows and the theme are in place.
                ClientSize = new Size(400, layout.PreferredSize.Height);
                // Esc presses the cancel button, which gives DialogResult.Cancel.
                CancelButton = cancel;

                Shown += (s, e) =>
                {
                    // Activate brings the dialog forward, and focusing the preselected option lets
                    // Space or Enter pick it straight away.
                    Activate();
                    if (first != null)
                    {
                        first.Focus();
                    }
                };
            }
        }

        private sealed class TextPromptForm : Form
        {
            private readonly TextBox _input;
            private readonly Label _error;
            private readonly Func<string, string> _validate;

            public string Value
            {
                // The value is trimmed, so leading and trailing blanks never reach validate or the
                // caller. The null guard covers a Text that reads as null.
                get { return (_input.Text ?? string.Empty).Trim(); }
            }

            public TextPromptForm(string caption, string prompt, string initialValue,
                                  Func<string, string> validate)
            {
                _validate = validate;

                Text = caption;
                FormBorderStyle = FormBorderStyle.FixedDialog;
                StartPosition = FormStartPosition.CenterScreen;
                MinimizeBox = false;
                MaximizeBox = false;
                ShowInTaskbar = false;
                TopMost = true;
                ClientSize = new Size(420, 152);
                Font = new Font("Segoe UI", 9F);

                var layout = new TableLayoutPanel
                {
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    ColumnCount = 1,
                    Dock = DockStyle.Fill,
                    Padding = new Padding(12),
                    RowCount = 4
                };
                layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
                for (int i = 0; i < 4; i++)
                {
                    layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                }

                var label = new Label
                {
                    Text = prompt,
                    Anchor = AnchorStyles.Left | AnchorStyles.Right,
                    AutoSize = true,
                    Margin = new Padding(0, 0, 0, 8)
                };
                _input = new ThemedTextBox
                {
                    Text = initialValue ?? string.Empty,
                    Anchor = AnchorStyles.Left | AnchorStyles.Right,
                    Margin = new Padding(0, 0, 0, 8)
                };
                _error = new Label
                {
                    Anchor = AnchorStyles.Left | AnchorStyles.Right,
                    AutoSize = true,
                    ForeColor = Color.Firebrick,
                    Margin = new Padding(0, 0, 0, 8)
                };

                var buttons = new FlowLayoutPanel
                {
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    Anchor = AnchorStyles.Right,
                    FlowDirection = FlowDirection.RightToLeft,
                    Margin = new Padding(0),
                    WrapContents = false
                };
                var ok = new ThemedButton
                {
                    Text = UiLanguage.T("OK"),
                    DialogResult = DialogResult.OK,
                    Primary = true,
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    Margin = new Padding(8, 0, 0, 0),
                    MinimumSize = new Size(75, 25)
                };
                var cancel = new ThemedButton
                {
                    Text = UiLanguage.T("Cancel"),
                    DialogResult = DialogResult.Cancel,
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    Margin = new Padding(0),
                    MinimumSize = new Size(75, 25)
                };
                // With RightToLeft flow the first control added sits rightmost, so Cancel ends up
                // on the right and OK to its left.
                buttons.Controls.AddRange(new Control[] { cancel, ok });

                // WinForms sets the form's DialogResult from ok's DialogResult before raising
                // Click. This handler therefore runs with OK already set and can veto it.
                ok.Click += (s, e) =>
                {
                    // A null validator accepts anything. The input is trimmed first, so "  abc "
                    // is validated as "abc".
                    string message = _validate == null ? null : _validate(Value);
                    if (message == null)
                    {
                        return;
                    }
                    _error.Text = message;
                    // Resetting to None cancels the pending close and keeps the prompt open with
                    // the error shown. Pressing Enter takes the same route, because ok is the
                    // AcceptButton.
                    DialogResult = DialogResult.None;
                };

                layout.Controls.Add(label, 0, 0);
                layout.Controls.Add(_input, 0, 1);
                layout.Controls.Add(_error, 0, 2);
                layout.Controls.Add(buttons, 0, 3);
                Controls.Add(layout);
                Theme.Apply(this);

                AcceptButton = ok;
                CancelButton = cancel;
                Theme.Apply(this);
                // On Load the height is fitted to the prompt text and the form is re-centred,
                // since growing it moves its centre.
                Load += (s, e) =>
                {
                    FitHeight(layout);
                    CenterToScreen();
                };
                // A new error message may wrap onto more lines, so the window is refitted each
                // time the error text changes.
                _error.TextChanged += (s, e) => FitHeight(layout);
                Shown += (s, e) =>
                {
                    Activate();
                    // Focusing and selecting all the text after showing lets typing replace the
                    // initial value at once.
                    _input.Focus();
                    _input.SelectAll();
                };
            }

            // Sizes the prompt to the text it actually shows: the window is grown to the layout's
            // preferred height, capped at the screen's working area; it is only ever made larger,
            // so the default size is unchanged.
            private void FitHeight(TableLayoutPanel layout)
            {
                // Grow only for the content; the width never changes.
                int needed = layout.GetPreferredSize(new Size(ClientSize.Width, 0)).Height;

                // Never taller than the screen's working area, less the window's own chrome.
                int screen = Screen.FromControl(this).WorkingArea.Height;
                // Worked example: a 1040-pixel working area with 39 pixels of title bar and
                // borders caps the client height at 1001. With a current height of 152, a needed
                // height of 180 gives 180, while a needed height of 120 keeps 152.
                int chrome = Height - ClientSize.Height;
                int cap = screen - chrome;

                // Only ever grow; never shrink below the dialog's natural size.
                ClientSize = new Size(ClientSize.Width, Math.Min(Math.Max(needed, ClientSize.Height), cap));
            }
        }
    }
}
