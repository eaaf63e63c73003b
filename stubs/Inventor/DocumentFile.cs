// Stand-in for Autodesk Inventor's API: reads and writes the stand-in's document files.
//
// Document format (UTF-8 text; Inventor's own binary files are not read):
// - One key=value a line: the key ends at the first '=', the value runs to the end of the line
//   (\n in a value is a line break, \\ a backslash). Blank lines and lines starting with # are skipped.
// - kind=part | assembly | drawing: the document kind (when missing, taken from .ipt / .iam / .idw).
// - prop.<set>.<name>=value: an iProperty, its set named as in Inventor ("Design Tracking Properties",
//   "Inventor Summary Information", "Inventor Document Summary Information", "Inventor User Defined
//   Properties"); the set name holds no dot, the property name may. Part Number defaults to the file name.
// - occ.<id>.file=<path> and occ.<id>.name=<name>: an assembly occurrence, the document it places (relative
//   to this file, or absolute) and its name; <id> is a word without a dot, usually 1, 2, 3 ...
// - Keys this version does not read are kept and written back by Save, so a file can carry what later
//   versions read (parameters, occurrence transforms and flags, sheet metal, drawing sheets ...).
// Example, Frame.iam:
//   kind=assembly
//   prop.Design Tracking Properties.Part Number=FR-100
//   occ.1.file=Plate.ipt
//   occ.1.name=Plate:1
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Inventor
{
    /// <summary>The lines of one document file, in order; reads them into a document and writes a document back.</summary>
    internal sealed class DocumentFile
    {
        private const string UserDefinedSet = "Inventor User Defined Properties";

        // Key null: a comment or blank line, written back as it was.
        private readonly List<KeyValuePair<string, string>> _lines = new List<KeyValuePair<string, string>>();

        private DocumentFile() { }

        /// <summary>Reads a document file into a new document of the kind it names.</summary>
        internal static Document Read(Application application, string path)
        {
            DocumentFile file = Parse(System.IO.File.ReadAllLines(path, Encoding.UTF8), path);
            string kind = (file.Get("kind") ?? KindFromExtension(path) ?? string.Empty).Trim().ToLowerInvariant();
            Document document;
            switch (kind)
            {
                case "part": document = new PartDocument(application, path, file); break;
                case "assembly": document = new AssemblyDocument(application, path, file); break;
                case "drawing": document = new DrawingDocument(application, path, file); break;
                default:
                    throw new InvalidDataException(path + ": unknown document kind '" + kind
                                                   + "' (expected kind=part, assembly or drawing).");
            }

            document.PropertySets["Design Tracking Properties"]["Part Number"].Value =
                System.IO.Path.GetFileNameWithoutExtension(path);

            var occurrences = new List<string>();
            var files = new Dictionary<string, string>();
            var names = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> line in file._lines)
            {
                if (line.Key == null)
                {
                    continue;
                }
                if (line.Key.StartsWith("prop.", StringComparison.Ordinal))
                {
                    string rest = line.Key.Substring(5);
                    int dot = rest.IndexOf('.');
                    if (dot > 0 && dot < rest.Length - 1)
                    {
                        document.PropertySets.FindOrAdd(rest.Substring(0, dot))
                            .FindOrAdd(rest.Substring(dot + 1)).Value = line.Value;
                    }
                }
                else if (line.Key.StartsWith("occ.", StringComparison.Ordinal))
                {
                    string[] parts = line.Key.Split('.');
                    if (parts.Length != 3 || (parts[2] != "file" && parts[2] != "name"))
                    {
                        continue;
                    }
                    if (!occurrences.Contains(parts[1]))
                    {
                        occurrences.Add(parts[1]);
                    }
                    (parts[2] == "file" ? files : names)[parts[1]] = line.Value.Trim();
                }
            }

            var assembly = document as AssemblyDocument;
            if (assembly != null)
            {
                var counts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                foreach (string id in occurrences)
                {
                    string placed;
                    if (!files.TryGetValue(id, out placed) || placed.Length == 0)
                    {
                        throw new InvalidDataException(path + ": occurrence '" + id + "' has no occ." + id + ".file line.");
                    }
                    string stem = System.IO.Path.GetFileNameWithoutExtension(placed);
                    int count;
                    counts[stem] = count = (counts.TryGetValue(stem, out count) ? count : 0) + 1;
                    string name;
                    if (!names.TryGetValue(id, out name) || name.Length == 0)
                    {
                        name = stem + ":" + count.ToString(CultureInfo.InvariantCulture);
                    }
                    assembly.ComponentDefinition.Occurrences.Add(new ComponentOccurrence(id, placed, Resolve(path, placed), name));
                }
            }
            return document;
        }

        /// <summary>Opens (invisibly) the documents an assembly places; a file that cannot be found stays unresolved.</summary>
        internal static void OpenReferences(Document document)
        {
            var assembly = document as AssemblyDocument;
            if (assembly == null)
            {
                return;
            }
            foreach (ComponentOccurrence occurrence in assembly.ComponentDefinition.Occurrences)
            {
                if (System.IO.File.Exists(occurrence.FullPath))
                {
                    occurrence.PlacedDocument = document.Application.Documents.Open(occurrence.FullPath, false);
                }
            }
        }

        /// <summary>Writes a document: the lines it was read from, with what the document now holds.</summary>
        internal static void Write(Document document, string path)
        {
            DocumentFile file = document.Stored;
            string kind = document is AssemblyDocument ? "assembly" : document is DrawingDocument ? "drawing" : "part";
            if (file.Get("kind") == null)
            {
                file._lines.Insert(0, new KeyValuePair<string, string>("kind", kind));
            }
            else
            {
                file.Set("kind", kind);
            }

            foreach (PropertySet set in document.PropertySets)
            {
                foreach (Property property in set)
                {
                    string key = "prop." + set.Name + "." + property.Name;
                    string value = property.Value == null ? string.Empty : Convert.ToString(property.Value, CultureInfo.InvariantCulture);
                    if (value.Length > 0 || set.Name == UserDefinedSet || file.Get(key) != null)
                    {
                        file.Set(key, value);
                    }
                }
            }

            var assembly = document as AssemblyDocument;
            if (assembly != null)
            {
                foreach (ComponentOccurrence occurrence in assembly.ComponentDefinition.Occurrences)
                {
                    // The path as written while it still leads to the placed file from where this one is saved.
                    string placed = string.Equals(Resolve(path, occurrence.FilePath), occurrence.FullPath, StringComparison.OrdinalIgnoreCase)
                        ? occurrence.FilePath
                        : occurrence.FullPath;
                    file.Set("occ." + occurrence.Id + ".file", placed);
                    file.Set("occ." + occurrence.Id + ".name", occurrence.Name);
                }
            }

            var text = new List<string>();
            foreach (KeyValuePair<string, string> line in file._lines)
            {
                text.Add(line.Key == null ? line.Value : line.Key + "=" + Escape(line.Value));
            }
            System.IO.File.WriteAllLines(path, text, new UTF8Encoding(false));
        }

        private static DocumentFile Parse(string[] lines, string path)
        {
            var file = new DocumentFile();
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#", StringComparison.Ordinal))
                {
                    file._lines.Add(new KeyValuePair<string, string>(null, line));
                    continue;
                }
                int equals = line.IndexOf('=');
                if (equals <= 0 || line.Substring(0, equals).Trim().Length == 0)
                {
                    throw new InvalidDataException(path + ", line " + (i + 1) + ": expected key=value, found '" + line + "'.");
                }
                file._lines.Add(new KeyValuePair<string, string>(line.Substring(0, equals).Trim(), Unescape(line.Substring(equals + 1))));
            }
            return file;
        }

        private string Get(string key)
        {
            foreach (KeyValuePair<string, string> line in _lines)
            {
                if (line.Key == key)
                {
                    return line.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces the value of the first line with that key, or adds a line after the last one of its group
        /// (the longest shared "a.b." start: occ.2.name goes after occ.2.file), else at the end.
        /// </summary>
        private void Set(string key, string value)
        {
            var line = new KeyValuePair<string, string>(key, value);
            int index = _lines.FindIndex(l => l.Key == key);
            if (index >= 0)
            {
                _lines[index] = line;
                return;
            }
            for (int dot = key.LastIndexOf('.'); dot > 0; dot = key.LastIndexOf('.', dot - 1))
            {
                string group = key.Substring(0, dot + 1);
                int last = _lines.FindLastIndex(l => l.Key != null && l.Key.StartsWith(group, StringComparison.Ordinal));
                if (last >= 0)
                {
                    _lines.Insert(last + 1, line);
                    return;
                }
            }
            _lines.Add(line);
        }

        private static string KindFromExtension(string path)
        {
            switch ((System.IO.Path.GetExtension(path) ?? string.Empty).ToLowerInvariant())
            {
                case ".ipt": return "part";
                case ".iam": return "assembly";
                case ".idw": return "drawing";
                default: return null;
            }
        }

        private static string Resolve(string documentPath, string placed)
        {
            return System.IO.Path.GetFullPath(System.IO.Path.IsPathRooted(placed)
                ? placed
                : System.IO.Path.Combine(System.IO.Path.GetDirectoryName(documentPath), placed));
        }

        private static string Escape(string value)
        {
            return (value ?? string.Empty).Replace("\\", "\\\\").Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");
        }

        private static string Unescape(string value)
        {
            var text = new StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '\\' && i + 1 < value.Length && (value[i + 1] == 'n' || value[i + 1] == '\\'))
                {
                    text.Append(value[i + 1] == 'n' ? '\n' : '\\');
                    i++;
                }
                else
                {
                    text.Append(value[i]);
                }
            }
            return text.ToString();
        }
    }
}
