using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using BrareTro.Shell;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrareTro.Tests
{
    /// <summary>
    /// The add-in started as the host starts it: a fresh settings folder, the Inventor stand-in, the
    /// server activated. Disposing deactivates it and closes its windows.
    /// </summary>
    internal sealed class AddInSession : IDisposable
    {
        /// <summary>
        /// Environment variables are process-wide, so sessions must not overlap; the assembly
        /// attribute above turns off parallel test runs for that reason.
        /// </summary>
        public AddInSession(bool automation = false, Action<string> prepareSettings = null,
            string folder = null, params string[] documents)
        {
            Folder = folder ?? NewFolder();
            // Set before SettingsPath is first read on the lines below.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Folder, "config"));
            // A null value removes the variable, so a session without automation clears what an
            // earlier session set.
            Environment.SetEnvironmentVariable(DocCapture.UiBridge.EnvironmentSwitch, automation ? "1" : null);
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath));
            // A caller's preparer replaces the default settings. A file already in a reused folder
            // is kept, so a second session sees what the first one saved.
            if (prepareSettings != null)
                prepareSettings(SettingsPath);
            else if (!File.Exists(SettingsPath))
                File.WriteAllLines(SettingsPath, Quiet);

            // Documents are opened before activation, so the add-in finds them already open when
            // it starts.
            App = new Inventor.Application();
            foreach (string document in documents)
                App.Documents.Open(document);
            Server = new StandardAddInServer();
            Server.Activate(new Inventor.ApplicationAddInSite(App), true);
            // Lets the messages posted during activation run before the test acts.
            Pump();
        }

        public string Folder { get; private set; }

        /// <summary>
        /// The settings a test starts with: no test asks the real licence and update servers, and the open
        /// page stays open when a document is activated (StartTests checks that following).
        /// </summary>
        public static readonly string[] Quiet = { "[Licence]", "ServerUrl=", "UpdateUrl=", "[Shell]", "AutoSwitchPanels=false" };

        public static string NewFolder()
        {
            // The "N" format gives 32 hex digits with no hyphens. Each call yields a folder no
            // other test shares.
            string folder = Path.Combine(Path.GetTempPath(), "braretro-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Writes a document in the stand-in's text format and returns its path.</summary>
        public static string WriteDocument(string folder, string fileName, params string[] lines)
        {
            string path = Path.Combine(folder, fileName);
            File.WriteAllLines(path, lines);
            return path;
        }

        /// <summary>Pumps messages until <paramref name="done"/> holds, at most <paramref name="seconds"/>.</summary>
        public static bool WaitFor(Func<bool> done, int seconds = 10)
        {
            DateTime until = DateTime.UtcNow.AddSeconds(seconds);
            // The condition is checked before the clock, so one that already holds returns true
            // without pumping. A timeout returns false rather than throwing.
            while (!done())
            {
                if (DateTime.UtcNow > until) return false;
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// Runs <paramref name="act"/>, answering each modal window it opens with <paramref name="answer"/>
        /// (from a timer, which ticks inside the modal loop).
        /// </summary>
        public static void AnsweringModals(Action act, Action<Form> answer)
        {
            // Forms open before the action are never answered; only windows the action opens
            // count.
            Form[] before = Application.OpenForms.Cast<Form>().ToArray();
            // A Windows Forms timer ticks through the message loop, and a modal dialog runs its
            // own loop, so ticks still arrive while act() is blocked in ShowDialog.
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += delegate
                {
                    // The last opened modal is answered first, so a nested dialog is handled
                    // before its owner. The same window is offered again on every tick while it
                    // stays open.
                    Form modal = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && !before.Contains(f));
                    if (modal != null) answer(modal);
                };
                timer.Start();
                act();
            }
            // The timer is disposed by now; this pump lets the closed dialogs finish their
            // messages.
            Pump();
        }

        /// <summary>Presses the button of a modal window whose text is <paramref name="text"/>.</summary>
        public static void Press(Form modal, string text)
        {
            // Ampersands are stripped so a mnemonic caption such as "&Close" matches "Close".
            // First throws when no button has that text.
            AllControls(modal).OfType<Button>().First(b => b.Text.Replace("&", "") == text).PerformClick();
        }

        /// <summary>
        /// Depth first, each parent before its children.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<Control> AllControls(Control root)
        {
            foreach (Control child in root.Controls)
            {
                yield return child;
                foreach (Control inner in AllControls(child)) yield return inner;
            }
        }
        public Inventor.Application App { get; private set; }
        public StandardAddInServer Server { get; private set; }

        public string SettingsPath
        {
            get { return Settings.ShellSettings.DefaultFilePath; }
        }

        /// <summary>The shell as the dockable window shows it.</summary>
        public ShellHostControl Shell
        {
            get { return Find<ShellHostControl>(); }
        }

        public T Find<T>() where T : Control
        {
            // Null when no open form holds a control of that type.
            return Application.OpenForms.Cast<Form>().Select(f => FindIn<T>(f)).FirstOrDefault(c => c != null);
        }

        public static T FindIn<T>(Control root) where T : Control
        {
            // The root itself counts, so a search started at a ShellHostControl returns that
            // control.
            if (root is T found) return found;
            return root.Controls.Cast<Control>().Select(c => FindIn<T>(c)).FirstOrDefault(c => c != null);
        }

        public static Control Named(Control root, string name)
        {
            // Searches all descendants by Name; null when none matches.
            return root.Controls.Find(name, true).FirstOrDefault();
        }

        /// <summary>Clicks the shell's sub-page button for <paramref name="subPageId"/>.</summary>
        public void OpenSubPage(string subPageId)
        {
            // Sub-page buttons sit directly in a Panel of the shell and carry their page id in
            // Tag.
            Button button = Shell.Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<Button>())
                .First(b => (b.Tag as string) == subPageId);
            button.PerformClick();
            Pump();
        }

        public static void Pump()
        {
            // A fixed five rounds, so messages posted while one round runs are handled in a later
            // round.
            for (int i = 0; i < 5; i++) Application.DoEvents();
        }

        /// <summary>
        /// Runs <paramref name="act"/> with a PATH holding no program (an empty folder under <paramref name="folder"/>):
        /// opening a written file then finds no viewer to start (xdg-open, gnome-open ...), and nothing is started.
        /// </summary>
        public static T WithoutShellHandlers<T>(string folder, Func<T> act)
        {
            // The old PATH is restored in finally even when the action throws. PATH is
            // process-wide, so this relies on tests not running in parallel.
            string path = Environment.GetEnvironmentVariable("PATH");
            string empty = Path.Combine(folder, "no-programs");
            Directory.CreateDirectory(empty);
            Environment.SetEnvironmentVariable("PATH", empty);
            try
            {
                return act();
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        public static void WithoutShellHandlers(string folder, Action act)
        {
            WithoutShellHandlers(folder, () => { act(); return true; });
        }

        /// <summary>Answers every modal window the action opens, each once.</summary>
        public static void AnswerEach(Action act, Action<Form> answer)
        {
            // AnsweringModals offers the same open window on every tick. The set lets the answer
            // run once per window.
            var answered = new HashSet<Form>();
            AnsweringModals(act, modal =>
            {
                if (answered.Add(modal)) answer(modal);
            });
        }

        public void Dispose()
        {
            // Deactivation comes first, while the add-in's windows still exist.
            Server.Deactivate();
            // A snapshot is taken because disposing a form removes it from OpenForms during the
            // loop.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) form.Dispose();
            Pump();
            Environment.SetEnvironmentVariable(DocCapture.UiBridge.EnvironmentSwitch, null);
        }
    }

    /// <summary>
    /// Reads back what the report writer puts in a PDF: each page's text runs (decoded through the fonts'
    /// ToUnicode maps) and the image dictionaries.
    /// </summary>
    internal sealed class PdfText
    {
        public readonly List<List<string>> Pages = new List<List<string>>();
        public readonly List<string> Images = new List<string>();

        public PdfText(string path)
        {
            // ISO-8859-1 maps each byte to one char, so binary stream bytes survive and string
            // offsets equal byte offsets.
            string file = Encoding.GetEncoding("ISO-8859-1").GetString(File.ReadAllBytes(path));
            Assert.StartsWith("%PDF-1.4", file);
            // The file must end with exactly "%%EOF\n".
            Assert.EndsWith("%%EOF\n", file);
            var objects = new Dictionary<int, string>();
            // Only generation-0 objects laid out as "n 0 obj\n … \nendobj\n" are read. Singleline
            // lets the body span lines, and the lazy match stops at the first endobj.
            foreach (Match match in Regex.Matches(file, @"(\d+) 0 obj\n(.*?)\nendobj\n", RegexOptions.Singleline))
                objects[int.Parse(match.Groups[1].Value)] = match.Groups[2].Value;

            foreach (string body in objects.Values.Where(b => b.Contains("/Subtype /Image") && b.Contains("/DeviceRGB")))
                Images.Add(body.Substring(0, body.IndexOf(">>", StringComparison.Ordinal)));

            // Single throws unless exactly one Pages object exists.
            string pages = objects.Values.Single(b => b.StartsWith("<< /Type /Pages"));
            // Kids are read from the first '[' on, so references before the array are not taken as
            // pages. Pages keep the order of Kids.
            foreach (Match kid in Regex.Matches(pages.Substring(pages.IndexOf('[')), @"(\d+) 0 R"))
            {
                string page = objects[int.Parse(kid.Groups[1].Value)];
                var fonts = new Dictionary<string, Dictionary<string, string>>();
                // Font resource names are F followed by one digit.
                foreach (Match font in Regex.Matches(page, @"/(F\d) (\d+) 0 R"))
                    fonts[font.Groups[1].Value] = Map(objects, objects[int.Parse(font.Groups[2].Value)]);
                string content = Stream(objects[int.Parse(Regex.Match(page, @"/Contents (\d+) 0 R").Groups[1].Value)]);
                var runs = new List<string>();
                // Without Singleline, "." stops at a newline, so the font selection and its Tj
                // must share one line. Only uppercase hex strings are read.
                foreach (Match run in Regex.Matches(content, @"/(F\d) [\d.]+ Tf .*? <([0-9A-F]*)> Tj"))
                {
                    Dictionary<string, string> map = fonts[run.Groups[1].Value];
                    string hex = run.Groups[2].Value;
                    var text = new StringBuilder();
                    // Four hex digits per glyph code; "00030004" is the codes "0003" and "0004". A
                    // code missing from the map throws.
                    for (int i = 0; i < hex.Length; i += 4) text.Append(map[hex.Substring(i, 4)]);
                    runs.Add(text.ToString());
                }
                Pages.Add(runs);
            }
        }

        private static Dictionary<string, string> Map(Dictionary<int, string> objects, string font)
        {
            string cmap = Stream(objects[int.Parse(Regex.Match(font, @"/ToUnicode (\d+) 0 R").Groups[1].Value)]);
            var map = new Dictionary<string, string>();
            // Each entry maps a 4-digit code to UTF-16 units, four hex digits each. For example,
            // <0003> <00480069> gives "Hi".
            foreach (Match pair in Regex.Matches(cmap, @"<([0-9A-F]{4})> <([0-9A-F]+)>"))
            {
                string units = pair.Groups[2].Value;
                var text = new StringBuilder();
                for (int i = 0; i < units.Length; i += 4) text.Append((char)Convert.ToInt32(units.Substring(i, 4), 16));
                map[pair.Groups[1].Value] = text.ToString();
            }
            return map;
        }

        private static string Stream(string body)
        {
            // 7 is the length of "stream\n". The data ends at the last "\nendstream".
            int start = body.IndexOf("stream\n", StringComparison.Ordinal) + 7;
            return body.Substring(start, body.LastIndexOf("\nendstream", StringComparison.Ordinal) - start);
        }
    }
}
