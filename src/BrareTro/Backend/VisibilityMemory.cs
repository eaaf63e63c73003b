using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BrareTro.Backend
{
    /// <summary>
    /// Writes the visibility BrareTro changed for a document into a small state file under
    /// %APPDATA%\InvAmp, so a reopened document can be restored to its real visibility.
    /// </summary>
    public sealed class VisibilityMemory
    {
        /// <summary>
        /// There is only one state file, so each save replaces the previous isolate.
        /// </summary>
        private const string FileName = "isolate-state.txt";
        /// <summary>
        /// The marker must be the first line. A file without it is treated as having no state.
        /// </summary>
        private const string Marker = "braretro-isolate-1";

        public VisibilityMemory()
        {
            Hidden = new List<string>();
            Shown = new List<string>();
        }

        /// <summary>The model the visibility was changed on.</summary>
        public string DocumentPath { get; set; }

        /// <summary>The stored isolate count.</summary>
        public int IsolatedCount { get; set; }

        /// <summary>Occurrences BrareTro hid.</summary>
        public List<string> Hidden { get; private set; }

        /// <summary>Occurrences recorded as shown.</summary>
        public List<string> Shown { get; private set; }

        /// <summary>Whether anything changed that needs putting back.</summary>
        public bool Touched
        {
            // IsolatedCount alone does not make the state worth keeping; only recorded hides or
            // shows do.
            get { return Hidden.Count > 0 || Shown.Count > 0; }
        }

        private static string StatePath
        {
            get
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "BrareTro", FileName);
            }
        }

        public void Save()
        {
            try
            {
                string path = StatePath;
                Directory.CreateDirectory(Path.GetDirectoryName(path));

                var builder = new StringBuilder();
                // Format: the marker, then one tab-separated line per field, for example "h", a
                // tab, then Frame:1/Bolt:2. Keys are written verbatim.
                builder.AppendLine(Marker);
                builder.AppendLine("doc\t" + (DocumentPath ?? string.Empty));
                builder.AppendLine("n\t" + IsolatedCount);
                foreach (string key in Hidden) builder.AppendLine("h\t" + key);
                foreach (string key in Shown) builder.AppendLine("s\t" + key);

                File.WriteAllText(path, builder.ToString(), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                // A state file that failed to save is not worth failing the whole operation.
                Diagnostics.ErrorLog.Write(ex, "saving the isolate state");
            }
        }

        /// <summary>
        /// The remembered state, or null when there is none: never written, malformed,
        /// with nothing changed, or aimed at a file that no longer exists.
        /// </summary>
        public static VisibilityMemory Load()
        {
            try
            {
                string path = StatePath;
                if (!File.Exists(path))
                    return null;

                string[] lines = File.ReadAllLines(path);
                if (lines.Length == 0 || lines[0].Trim() != Marker)
                    return null;

                var memory = new VisibilityMemory();
                foreach (string line in lines)
                {
                    // The marker line and any line without a tag are skipped here. Everything
                    // after the first tab is the value, unknown tags are ignored, and a later doc
                    // line overrides an earlier one.
                    int tab = line.IndexOf('\t');
                    if (tab <= 0) continue;

                    string tag = line.Substring(0, tab);
                    string value = line.Substring(tab + 1);

                    if (tag == "doc") memory.DocumentPath = value;
                    else if (tag == "n") { int n; if (int.TryParse(value, out n)) memory.IsolatedCount = n; }
                    else if (tag == "h") memory.Hidden.Add(value);
                    else if (tag == "s") memory.Shown.Add(value);
                }

                if (string.IsNullOrEmpty(memory.DocumentPath) || !memory.Touched)
                    return null;
                // The state for a file that no longer exists is deleted so it is not offered
                // again.
                if (!File.Exists(memory.DocumentPath))
                {
                    Clear();
                    return null;
                }
                return memory;
            }
            catch (Exception ex)
            {
                Diagnostics.ErrorLog.Write(ex, "reading the saved isolate state");
                return null;
            }
        }

        public static void Clear()
        {
            try
            {
                string path = StatePath;
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception ex)
            {
                Diagnostics.ErrorLog.Write(ex, "clearing the saved isolate state");
            }
        }
    }
}
