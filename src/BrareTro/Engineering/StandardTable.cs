using System;
using System.Collections.Generic;
using System.Linq;

namespace BrareTro.Engineering
{
    /// <summary>
    /// A standards table held in a plain, `;` separated, `#` commented text
    /// file. The first line that is not a comment is the header row.
    /// </summary>
    public sealed class StandardTable
    {
        public const char Separator = ';';

        public StandardTable()
        {
            Columns = new List<string>();
            Rows = new List<string[]>();
            Notes = new List<string>();
        }

        /// <summary>The key the table was parsed under.</summary>
        public string Key { get; set; }

        /// <summary>A readable title. Taken from "#!title", else from Key.</summary>
        public string Title { get; set; }

        /// <summary>The standard the table follows.</summary>
        public string Standard { get; set; }

        /// <summary>A sketch of the thing being sized.</summary>
        public string Sketch { get; set; }

        /// <summary>Note lines to show under the table. A note is any "#" line that does not start with "!".</summary>
        public List<string> Notes { get; private set; }

        /// <summary>The header row, one entry per column.</summary>
        public List<string> Columns { get; private set; }

        /// <summary>The data rows, cells in the same order as Columns.</summary>
        public List<string[]> Rows { get; private set; }

        /// <summary>Where the table was read from.</summary>
        public string FilePath { get; set; }

        /// <summary>The text shown to the user who picks a table.</summary>
        public string DisplayName
        {
            get
            {
                string name = string.IsNullOrWhiteSpace(Title) ? Key : Title;
                if (!string.IsNullOrWhiteSpace(Standard)) return Standard + " - " + name;
                return name;
            }
        }

        public override string ToString()
        {
            return DisplayName;
        }

        /// <summary>
        /// The rows whose cells contain the given text, for the search box that
        /// filters a standards table. An empty or blank text gives every row.
        /// </summary>
        public IEnumerable<string[]> Search(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return Rows;
            string needle = text.Trim();
            return Rows.Where(row => row.Any(cell =>
                cell != null && cell.IndexOf(needle, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        public static StandardTable Parse(string key, IEnumerable<string> lines)
        {
            var table = new StandardTable { Key = key, Title = key };
            if (lines == null) return table;

            foreach (string raw in lines)
            {
                string line = (raw ?? string.Empty).Trim();
                if (line.Length == 0) continue;

                if (line[0] == '#')
                {
                    ReadDirective(table, line);
                    continue;
                }

                string[] cells = line.Split(Separator).Select(c => c.Trim()).ToArray();
                if (table.Columns.Count == 0)
                {
                    table.Columns.AddRange(cells);
                    continue;
                }

                // Pad or cut each row to the width of the header.
                var row = new string[table.Columns.Count];
                for (int i = 0; i < row.Length; i++)
                    row[i] = i < cells.Length ? cells[i] : string.Empty;
                table.Rows.Add(row);
            }
            return table;
        }

        private static void ReadDirective(StandardTable table, string line)
        {
            // "#!title:", "#!standard:" and "#!sketch:" set the table's
            // details. Any other "#" line that does not start with "!" is a
            // note, shown as it stands.
            string rest = line.TrimStart('#').Trim();
            if (rest.StartsWith("!title:", StringComparison.OrdinalIgnoreCase))
                table.Title = rest.Substring("!title:".Length).Trim();
            else if (rest.StartsWith("!standard:", StringComparison.OrdinalIgnoreCase))
                table.Standard = rest.Substring("!standard:".Length).Trim();
            else if (rest.StartsWith("!sketch:", StringComparison.OrdinalIgnoreCase))
                table.Sketch = rest.Substring("!sketch:".Length).Trim();
            else if (rest.Length > 0 && !rest.StartsWith("!"))
                table.Notes.Add(rest);
        }

        /// <summary>Every note, joined for display under the table.</summary>
        public string NoteText
        {
            get { return string.Join(" ", Notes.ToArray()); }
        }
    }
}
