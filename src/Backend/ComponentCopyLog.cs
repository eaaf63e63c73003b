using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BrareTro.Diagnostics;

namespace BrareTro.Backend
{
    /// <summary>
    /// What a copy of a component moved, and what it did not.
    /// </summary>
    public sealed class ComponentCopyLog
    {
        private readonly List<string> _copied = new List<string>();
        private readonly List<string> _drawings = new List<string>();
        private readonly List<string> _notCopied = new List<string>();
        private readonly List<string> _notes = new List<string>();

        public string Source { get; set; }

        public string Target { get; set; }

        public void Copied(string from, string to)
        {
            _copied.Add(from + "  ->  " + to);
        }

        public void DrawingCopied(string from, string to)
        {
            _drawings.Add(from + "  ->  " + to);
        }

        /// <summary>
        /// What the copy left behind, and why.
        /// </summary>
        public void NotCopied(string path, string why)
        {
            _notCopied.Add(path + "  —  " + why);
        }

        public void Note(string text)
        {
            _notes.Add(text);
        }

        public bool HasNotCopied
        {
            get { return _notCopied.Count > 0; }
        }

        /// <summary>
        /// Writes the list next to the copy. Returns the path it
        /// wrote, or null when nothing could be written and swallows
        /// the reason, because a copy that worked must not be
        /// reported as failed because its log would not save.
        /// </summary>
        public string WriteTo(string folder, string baseName)
        {
            try
            {
                var name = baseName + " - BrareTro copy log.txt";
                var path = Path.Combine(folder, name);
                if (File.Exists(path))
                {
                    path = Path.Combine(folder, baseName + " - BrareTro copy log " + DateTime.Now.ToString("yyyy-MM-dd HHmmss") + ".txt");
                }

                var text = new StringBuilder();
                text.AppendLine("BrareTro component copy  " + DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
                text.AppendLine("Source: " + Source);
                text.AppendLine("Copy:   " + Target);

                Section(text, "Copied files (source  ->  copy)", _copied);
                Section(text, "Drawings copied", _drawings);
                Section(text, "NOT copied", _notCopied);
                Section(text, "Notes", _notes);

                File.WriteAllText(path, text.ToString(), new UTF8Encoding(true));
                return path;
            }
            catch (Exception ex)
            {
                ErrorLog.Write(ex, "writing the component copy log");
                return null;
            }
        }

        private static void Section(StringBuilder text, string title, List<string> lines)
        {
            if (lines.Count == 0)
            {
                return;
            }

            text.AppendLine();
            text.AppendLine(title + " (" + lines.Count + ")");
            foreach (var line in lines)
            {
                text.AppendLine("  " + line);
            }
        }
    }
}
