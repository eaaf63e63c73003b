using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace BrareTro.Ui
{
    // Display strings for the user interface.  Everything written to the log stays English.
    //
    // Translations live as embedded text resources whose names end in ".Lang.<code>.txt", each
    // line an English string and its translation separated by a tab.  A language whose file is
    // absent silently stays English, same as a missing string.
    public static class UiLanguage
    {
        // The languages offered, English first.
        public static readonly Language[] All = new[]
        {
            new Language("en",    "English"),
            new Language("de",    "Deutsch"),
            new Language("fr",    "Français"),
            new Language("it",    "Italiano"),
            new Language("es",    "Español"),
            new Language("pt-BR", "Português (Brasil)"),
            new Language("pl",    "Polski"),
            new Language("cs",    "Čeština"),
            new Language("hu",    "Magyar"),
            new Language("ru",    "Русский"),
            new Language("ja",    "日本語"),
            new Language("ko",    "한국어"),
            new Language("zh-CN", "简体中文"),
            new Language("zh-TW", "繁體中文"),
            new Language("tr",    "Türkçe")
        };

        // The active language's strings, keyed by the English text; empty for English, which IS
        // the key.  Replaced wholesale, never patched, so a language switch cannot mix two.
        private static Dictionary<string, string> _table = new Dictionary<string, string>(StringComparer.Ordinal);

        // The offered language code a setting names, compared case-insensitively; null when it
        // names none.
        public static string Find(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                return null;
            }
            foreach (Language candidate in All)
            {
                if (string.Equals(candidate.Code, code.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return candidate.Code;
                }
            }
            return null;
        }

        // Chooses the setting's language when it names an offered one, otherwise English.
        public static void Select(string setting)
        {
            string chosen = Find(setting) ?? "en";
            Code = chosen;
            // English is the untranslated base, so its table is empty: the text stands as written.
            _table = chosen == "en" ? new Dictionary<string, string>(StringComparer.Ordinal) : Load(chosen);
        }

        // The ISO code the UI is presented in.
        public static string Code { get; private set; } = "en";

        public static bool IsEnglish
        {
            get { return Code == "en"; }
        }

        // The translation of an English string, which doubles as the translation's key.  A string
        // with no translation falls back to the English rather than to nothing.
        public static string T(string english)
        {
            if (string.IsNullOrEmpty(english) || _table.Count == 0)
            {
                return english;
            }
            // Carriage returns are stripped before the lookup.
            string key = english.IndexOf('\r') < 0 ? english : english.Replace("\r", string.Empty);
            string translated;
            return _table.TryGetValue(key, out translated) ? translated : english;
        }

        // A translated format string filled with `args`.  A format that fails - wrong argument
        // count, or the translator's braces - is shown in the English pattern instead.
        public static string F(string englishFormat, params object[] args)
        {
            try
            {
                return string.Format(T(englishFormat), args);
            }
            catch (FormatException)
            {
                return string.Format(englishFormat, args);
            }
        }

        // ---- Live re-labelling ---------------------------------------------------------------

        // Re-reads every caption-bearing control under `root` and swaps its text through T -
        // a themed button's description and "Needs" lines, list and grid column headers and
        // tool strip items too.
        public static void Apply(Control root)
        {
            if (root == null || _table.Count == 0)
            {
                return;
            }
            try
            {
                Walk(root);
            }
            catch (Exception) { }
        }

        private static void Walk(Control control)
        {
            if (Translatable(control))
            {
                control.Text = T(control.Text);
            }

            var button = control as ThemedButton;
            if (button != null)
            {
                if (button.Description.Length > 0)
                {
                    button.Description = T(button.Description);
                }
                if (button.Needs.Length > 0)
                {
                    button.Needs = T(button.Needs);
                }
            }

            var list = control as ListView;
            if (list != null)
            {
                foreach (ColumnHeader column in list.Columns)
                {
                    column.Text = T(column.Text);
                }
            }

            var grid = control as DataGridView;
            if (grid != null)
            {
                foreach (DataGridViewColumn column in grid.Columns)
                {
                    column.HeaderText = T(column.HeaderText);
                }
            }

            var strip = control as ToolStrip;
            if (strip != null)
            {
                foreach (ToolStripItem item in strip.Items)
                {
                    item.Text = T(item.Text);
                    item.ToolTipText = T(item.ToolTipText);
                }
            }

            foreach (Control child in control.Controls)
            {
                Walk(child);
            }
        }

        // What may be translated by reading its .Text: caption-bearing controls.  Editable text
        // boxes hold the USER'S text and list controls hold entries - neither is BrareTro's
        // string to translate.
        private static bool Translatable(Control control)
        {
            if (control is TextBoxBase || control is ComboBox || control is UpDownBase
                || control is ListControl || control is DataGridView || control is PropertyGrid)
            {
                return false;
            }
            return !string.IsNullOrEmpty(control.Text);
        }

        // The code's resource stream, read as text lines: `EnglishText<TAB>Translated`.  `\n` and
        // `\t` in either field stand for a line break and a tab; blank lines and '#' comments
        // pass over.  A missing stream answers an empty table; a malformed line is skipped.
        private static Dictionary<string, string> Load(string code)
        {
            var written = new Dictionary<string, string>(StringComparer.Ordinal);
            Assembly assembly = typeof(UiLanguage).Assembly;
            string suffix = ".Lang." + code + ".txt";
            string resource = null;
            foreach (string name in assembly.GetManifestResourceNames())
            {
                if (name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                {
                    resource = name;
                    break;
                }
            }

            if (resource == null)
            {
                return written;
            }

            try
            {
                using (Stream stream = assembly.GetManifestResourceStream(resource))
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Length == 0 || line[0] == '#')
                        {
                            continue;
                        }
                        int tab = line.IndexOf('\t');
                        if (tab <= 0 || tab == line.Length - 1)
                        {
                            continue;
                        }
                        written[Decode(line.Substring(0, tab))] = Decode(line.Substring(tab + 1));
                    }
                }
            }
            catch (Exception failure)
            {
                Diagnostics.ErrorLog.Write(failure, "reading the " + code + " language pack");
            }
            return written;
        }

        private static string Decode(string text)
        {
            if (text.IndexOf('\\') < 0)
            {
                return text;
            }
            var decoded = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\\' && i + 1 < text.Length)
                {
                    char next = text[++i];
                    decoded.Append(next == 'n' ? '\n' : next == 't' ? '\t' : next);
                    continue;
                }
                decoded.Append(c);
            }
            return decoded.ToString();
        }

        // One offered language, by its two faces.
        public sealed class Language
        {
            public Language(string code, string name)
            {
                Code = code;
                Name = name;
            }

            public string Code { get; }

            public string Name { get; }

            public override string ToString()
            {
                return Name;
            }
        }
    }
}
