/*
 * Builds a new modal, resizable form on each call, with a read-only wrapping text box above a
 * Close button in a two-row table, and disposes it once the dialog closes. Load reads the first
 * manifest resource whose name ends in the given suffix, ignoring case, as UTF-8 text with its
 * line endings normalised; if no name matches, the suffix is empty or reading fails, it returns a
 * translated message naming the suffix instead.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace BrareTro.Ui
{
    // A read-only window showing a text document embedded in the add-in, such as the privacy policy.
    public static class TextDocumentDialog
    {
        // Shows the manifest resource whose name ends in `resourceName` (e.g. "privacy.txt").
        public static void Show(IWin32Window owner, string resourceName, string title)
        {
            using (var form = new Form())
            {
                // TabStop is off so tabbing skips the text and leaves the Close button as the
                // focus.
                var text = new ThemedTextBox
                {
                    Dock = DockStyle.Fill,
                    Multiline = true,
                    ReadOnly = true,
                    ScrollBars = ScrollBars.Vertical,
                    WordWrap = true,
                    Text = Load(resourceName),
                    TabStop = false
                };
                // DialogResult OK makes a click on this button close the modal form.
                var close = new ThemedButton
                {
                    Text = UiLanguage.T("Close"),
                    DialogResult = DialogResult.OK,
                    Primary = true,
                    Anchor = AnchorStyles.Right,
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    MinimumSize = new Size(75, 26),
                    Margin = new Padding(0, 8, 0, 0)
                };
                var layout = new TableLayoutPanel
                {
                    Dock = DockStyle.Fill,
                    ColumnCount = 1,
                    RowCount = 2,
                    Padding = new Padding(12)
                };
                layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
                // The percent row gives the text box all spare height; the auto-size row fits the
                // button plus its 8-pixel top margin.
                layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
                layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                layout.Controls.Add(text, 0, 0);
                layout.Controls.Add(close, 0, 1);

                form.Text = title ?? string.Empty;
                form.Font = new Font(UiFont.DesignedFamily, 9F);
                form.BackColor = SystemColors.Window;
                form.ClientSize = new Size(620, 520);
                form.MinimumSize = new Size(360, 260);
                // With an owner the dialog centres on it, otherwise on the screen.
                form.StartPosition = owner == null ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent;
                form.ShowInTaskbar = false;
                form.MinimizeBox = false;
                form.MaximizeBox = true;
                // Close serves as both accept and cancel button, so Enter and Escape both close
                // the dialog.
                form.AcceptButton = close;
                form.CancelButton = close;
                form.Controls.Add(layout);
                UiScale.Apply(form);
                form.Shown += delegate
                {
                    // Once shown, the caret goes to the start with nothing selected and focus
                    // moves to Close.
                    text.SelectionStart = 0;
                    text.SelectionLength = 0;
                    close.Focus();
                };
                // ShowDialog blocks until the form closes; the using block then disposes the form
                // and its controls.
                form.ShowDialog(owner);
            }
        }

        // The resource's text, or a line saying it is missing.
        private static string Load(string resourceName)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            // A null name becomes empty, which the length check below never matches, so the
            // missing-document message is returned.
            string suffix = resourceName ?? string.Empty;
            foreach (string name in assembly.GetManifestResourceNames())
            {
                // Only names ending in the suffix count, so "privacy.txt" matches
                // "X.Docs.PRIVACY.TXT"; the first match in enumeration order is the one read.
                if (suffix.Length == 0 || !name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                try
                {
                    // Collapsing CR LF to LF first and then expanding every LF means mixed endings
                    // come out uniform: "a\r\nb\nc" becomes "a\nb\nc", then "a" NewLine "b"
                    // NewLine "c".
                    using (Stream stream = assembly.GetManifestResourceStream(name))
                    using (var reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        // Shown in a Windows text box, which breaks lines only at CR LF.
                        return reader.ReadToEnd().Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
                    }
                }
                catch (Exception failure)
                {
                    Diagnostics.ErrorLog.Write(failure, "reading the document " + name);
                    // A read failure ends the search, so the missing-document message is shown
                    // even though a matching resource exists.
                    break;
                }
            }
            return UiLanguage.F("The document {0} is not part of this installation.", suffix);
        }
    }
}
