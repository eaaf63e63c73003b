// Stand-in for Autodesk Inventor's API: reads and writes the stand-in's document files.
//
// Document format (UTF-8 text; Inventor's own binary files are not read):
// - One key=value a line: the key ends at the first '=', the value runs to the end of the line
//   (\n in a value is a line break, \\ a backslash). Blank lines and lines starting with # are skipped.
// - kind=part | sheetmetal | assembly | weldment | drawing (when missing, taken from .ipt / .iam / .idw / .dwg).
// - Lengths in mm, volumes in mm³, areas in mm², mass in kg, density in g/cm³, angles in degrees; numbers are
//   separated by spaces; booleans are true/false; <id> is a word without a dot (1, 2, 3 ...).
// - prop.<set>.<name>=value: an iProperty, its set named as in Inventor ("Design Tracking Properties",
//   "Inventor Summary Information", "Inventor Document Summary Information", "Inventor User Defined
//   Properties"); the set name holds no dot, the property name may. Part Number defaults to the file name.
// - param.<name>=<expression>|<unit>|<model|user|reference>: a parameter (unit defaults to mm, kind to user).
// - ref.<id>=<path>: another file it reads (an imported STEP ...); interest.<id>=<client id>|<name>: an add-in's
//   mark on a document it made (Frame Generator, Design Accelerator).
// - Part: range.min=x y z, range.max=x y z, volume=, area=, mass=, center=x y z, bodies=, faces=, edges= (its
//   solid; deleting every feature empties it); material=<name> (else the Material iProperty), material.density=;
//   contentmember=true; feature.<id>=, sketch.<id>=, sketch3d.<id>=<name>; workplane.<name>=<normal>|<point>,
//   workaxis.<name>=<direction>|<point>, either with .size=<x1 y1 z1 x2 y2 z2> and .autoresize=false;
//   derived.<id>.file=<path>, .mirror=XY|XZ|YZ, .solids=false, .params=<name>,<name>: a derived component;
//   block.<name>.<id>=line x1 y1 x2 y2 | circle x y r | arc x y r start end | text x1 y1 x2 y2 <text> (a curve
//   may end in " construction"): a sketch block.
// - Sheet metal part: sheetmetal.thickness=<expression>, sheetmetal.style=<name>|<thickness>,
//   sheetmetal.usestylethickness=false; flat.width=, flat.length= (the flat pattern; none without them).
// - Assembly: occ.<id>.file=<path> (relative to this file, or absolute), .name=, .transform=x y z (or the 12
//   numbers of a 3x4 matrix by rows), .visible=, .suppressed=, .grounded=, .bom=normal|phantom|reference|
//   purchased|inseparable, .dof=<translations> <rotations>: an occurrence; constraint.<id>=flush|mate|<entity>|
//   <entity>|<offset> with entities "/XY Plane" (the assembly's own), "Sub:1/Plate:1/XZ Plane", "Plate:1/face 3";
//   posrep.<id>=<name>, posrep.active=<name>; interference.<id>=<occurrence>|<occurrence>|<volume>.
// - Model edges, which drawing views draw: curve.<id>=line x1 y1 z1 x2 y2 z2 | circle cx cy cz r [nx ny nz] |
//   arc cx cy cz r start end [nx ny nz] (counter-clockwise about the normal, default 0 0 1), marked after "|" with
//   bendup, benddown, thread [designation] or hole; flat.curve.<id>= likewise for a flat pattern (in its X-Y plane).
//   Arcs marked bendup or benddown are a bend's edges: the n-th axis they turn about is the n-th flat bend line's.
//   feature.<id>=<name>[|<kind>[|<thread designation>]] (hole, thread, base, face, flange, contourflange, hem, fold,
//   punch, emboss ...; else from the name); bom=normal|phantom|reference|purchased|inseparable (own BOM structure).
// - Drawing (positions on the sheet in mm): sheet.<id>.name=, .size=A0..A4 [landscape|portrait] | <w> x <h>,
//   .attributes=<name>,...; sheetformat.<id>=<name>|<size>; border=<left bottom right top> margins; titleblock=<w h>;
//   view.<id>.sheet=, .file=<model>, .name=, .kind=base|projected|section, .parent=<view id>, .orientation=front|back|
//   top|bottom|left|right|iso-top-right|iso-top-left|iso-bottom-right|iso-bottom-left|<dx dy dz ux uy uz> (towards
//   the viewer, up), .position=x y (centre), .scale=, .rotation=<deg>, .size=w h, .flat=true, .style=hidden,
//   .label=x y, .cut=<sketch id>, .origin=<intent>, .originoffset=x y (model mm), .hidden=<curve>, ...;
//   viewsketch.<id>=<view id>, .<n>=line|point|text as in a block (the view's mm from its centre), .constraint.<n>=;
//   dim.<id>.sheet=, .text=, .attached=false, .type=horizontal|vertical|aligned|diameter|radius|angular|ordinate-x|
//   ordinate-y, .value=<mm|deg>, .position=x y, .formatted=, .precision=, .arrows=outside, .tolerance=<hole>|<shaft>,
//   .intent1=, .intent2=, .set=<ordinate set>, .running=false; dimstyle.precision=0..4; mark.<id>.sheet=, .position=,
//   .intent=; note.<id>.sheet=, .kind=general|leader|bend|chamfer|hole, .text=, .value=, .position=, .attached=,
//   .attached2=; centerline.<id>.sheet=, .kind=bisector|pattern, .points=; holetable.<id>.sheet=, .view=, .position=
//   (top left), .circularcuts=, .centermarks=, .row.<n>=; partslist.<id>.sheet=, .view=, .position= (top right),
//   .style=, .row.<n>=; partsliststyle.<id>=<name>; balloon.<id>.sheet=, .position=, .value=, .intent=;
//   symboldef.<name>.<n>= a block line; symbol.<id>.sheet=, .definition=, .position=, .rotation=, .scale=, .prompt.<n>=.
//   Rows are written for the reader and made again from the model. An intent is "<view id>|<curve>[|start|end|mid|
//   center|circle-left|...|at x y|with <curve>] @ x y" or "mark <id> @ x y" (a curve of an assembly's view is
//   <occurrence path>/<id>); where the curve is gone, the point after @ is kept.
// - A path that leads to no file is looked for by file name among the open documents, then in the active
//   project's folders. A project file (.ipj) uses this format too: workspace=, library.<id>=<name>|<path>,
//   workgroup.<id>=<name>|<path>, contentcenter=.
// - Keys this version does not read are kept and written back by Save.
// Example, Frame.iam:
//   kind=assembly
//   prop.Design Tracking Properties.Part Number=FR-100
//   occ.1.file=Plate.ipt
//   occ.1.name=Plate:1
//   occ.2.file=Bracket.ipt
//   occ.2.transform=0 0 10
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Inventor
{
    /// <summary>The lines of one document file, in order; reads them into a document and writes a document back.</summary>
    internal sealed partial class DocumentFile
    {
        private const string UserDefinedSet = "Inventor User Defined Properties";
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        // Key null: a comment or blank line, written back as it was.
        private readonly List<KeyValuePair<string, string>> _lines = new List<KeyValuePair<string, string>>();

        // The keys the stand-in reads (and writes): one of them that the document no longer produces is removed.
        private readonly HashSet<string> _managed = new HashSet<string>(StringComparer.Ordinal);

        private DocumentFile() { }

        /// <summary>Reads a document file into a new document of the kind it names.</summary>
        internal static Document Read(Application application, string path)
        {
            DocumentFile file = Parse(System.IO.File.ReadAllLines(path, Encoding.UTF8), path);
            string kind = (file.Get("kind") ?? KindFromExtension(path) ?? string.Empty).Trim().ToLowerInvariant();
            Document document = New(application, path, file, kind, path);
            document.PropertySets["Design Tracking Properties"]["Part Number"].Value =
                System.IO.Path.GetFileNameWithoutExtension(path);
            file.Load(document, path);
            return document;
        }

        /// <summary>A new, unsaved document of a kind, holding what its template holds (if any).</summary>
        internal static Document Create(Application application, DocumentTypeEnum type, string template, int number)
        {
            DocumentFile file = template == null
                ? new DocumentFile()
                : Parse(System.IO.File.ReadAllLines(template, Encoding.UTF8), template);
            string kind = (file.Get("kind") ?? string.Empty).Trim().ToLowerInvariant();
            string name;
            switch (type)
            {
                case DocumentTypeEnum.kPartDocumentObject:
                    kind = kind == "sheetmetal" ? kind : "part";
                    name = "Part";
                    break;
                case DocumentTypeEnum.kAssemblyDocumentObject:
                    kind = kind == "weldment" ? kind : "assembly";
                    name = "Assembly";
                    break;
                case DocumentTypeEnum.kDrawingDocumentObject:
                    kind = "drawing";
                    name = "Drawing";
                    break;
                default:
                    throw new ArgumentException("The stand-in makes parts, assemblies and drawings.", "DocumentType");
            }
            Document document = New(application, string.Empty, file, kind, template ?? "new document");
            file.Load(document, template ?? System.IO.Path.Combine(Environment.CurrentDirectory, "new"));
            document.UntitledName = name + number.ToString(Invariant);
            return document;
        }

        private static Document New(Application application, string path, DocumentFile file, string kind, string where)
        {
            switch (kind)
            {
                case "part": return new PartDocument(application, path, file, false);
                case "sheetmetal": return new PartDocument(application, path, file, true);
                case "assembly": return new AssemblyDocument(application, path, file, false);
                case "weldment": return new AssemblyDocument(application, path, file, true);
                case "drawing": return new DrawingDocument(application, path, file);
                default:
                    throw new InvalidDataException(where + ": unknown document kind '" + kind
                                                   + "' (expected kind=part, sheetmetal, assembly, weldment or drawing).");
            }
        }

        /// <summary>The key=value pairs of a file in this format (for the stand-in's project files).</summary>
        internal static List<KeyValuePair<string, string>> ReadPairs(string path)
        {
            var pairs = new List<KeyValuePair<string, string>>();
            foreach (KeyValuePair<string, string> line in Parse(System.IO.File.ReadAllLines(path, Encoding.UTF8), path)._lines)
            {
                if (line.Key != null)
                {
                    pairs.Add(line);
                }
            }
            return pairs;
        }

        /// <summary>A path as written in a file, made full against the folder of that file.</summary>
        internal static string Resolve(string documentPath, string placed)
        {
            if (string.IsNullOrWhiteSpace(placed))
            {
                return string.Empty;
            }
            return System.IO.Path.GetFullPath(System.IO.Path.IsPathRooted(placed)
                ? placed
                : System.IO.Path.Combine(System.IO.Path.GetDirectoryName(documentPath) ?? string.Empty, placed));
        }

        // ------------------------------------------------------------------ reading

        private void Load(Document document, string path)
        {
            document.Loading = true;
            try
            {
                var reader = new Reader(this, document, path);
                foreach (KeyValuePair<string, string> line in _lines)
                {
                    if (line.Key != null && reader.Take(line.Key, line.Value))
                    {
                        _managed.Add(line.Key);
                    }
                }
                reader.Finish();
            }
            finally
            {
                document.Loading = false;
                document.Dirty = false;
            }
        }

        // ------------------------------------------------------------------ writing

        /// <summary>Writes a document: the lines it was read from, with what the document now holds.</summary>
        internal static void Write(Document document, string path)
        {
            DocumentFile file = document.Stored;
            var writer = new Writer(file, document, path);
            writer.Produce();

            var produced = new HashSet<string>(StringComparer.Ordinal);
            foreach (KeyValuePair<string, string> entry in writer.Entries)
            {
                produced.Add(entry.Key);
                file.Set(entry.Key, entry.Value);
            }
            file._lines.RemoveAll(l => l.Key != null && file._managed.Contains(l.Key) && !produced.Contains(l.Key));
            file._managed.Clear();
            file._managed.UnionWith(produced);

            var text = new List<string>();
            foreach (KeyValuePair<string, string> line in file._lines)
            {
                text.Add(line.Key == null ? line.Value : line.Key + "=" + Escape(line.Value));
            }
            string folder = System.IO.Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
            {
                throw new DirectoryNotFoundException("The folder does not exist: " + folder);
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

        internal string Get(string key)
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
        /// Replaces the value of the first line with that key (unless it says the same: "10.0" stays for 10), or adds
        /// a line after the last one of its group (the longest shared "a.b." start: occ.2.name goes after
        /// occ.2.file), else at the end.
        /// </summary>
        private void Set(string key, string value)
        {
            var line = new KeyValuePair<string, string>(key, value);
            int index = _lines.FindIndex(l => l.Key == key);
            if (index >= 0)
            {
                if (!SameMeaning(_lines[index].Value, value))
                {
                    _lines[index] = line;
                }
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

        /// <summary>Equal text, or the same words and numbers (10 and 10.0, True and true).</summary>
        private static bool SameMeaning(string a, string b)
        {
            if (string.Equals(a, b, StringComparison.Ordinal))
            {
                return true;
            }
            char[] separators = { ' ', '\t', '|', ',' };
            string[] x = (a ?? string.Empty).Split(separators, StringSplitOptions.RemoveEmptyEntries);
            string[] y = (b ?? string.Empty).Split(separators, StringSplitOptions.RemoveEmptyEntries);
            if (x.Length != y.Length || (a ?? string.Empty).Split('|').Length != (b ?? string.Empty).Split('|').Length)
            {
                return false;
            }
            for (int i = 0; i < x.Length; i++)
            {
                double p, q;
                if (double.TryParse(x[i], NumberStyles.Float, Invariant, out p) && double.TryParse(y[i], NumberStyles.Float, Invariant, out q))
                {
                    if (Math.Abs(p - q) > 1e-9 * Math.Max(1, Math.Abs(p)))
                    {
                        return false;
                    }
                }
                else if (!string.Equals(x[i], y[i], StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }

        private static string KindFromExtension(string path)
        {
            switch ((System.IO.Path.GetExtension(path) ?? string.Empty).ToLowerInvariant())
            {
                case ".ipt": return "part";
                case ".iam": return "assembly";
                case ".idw": return "drawing";
                case ".dwg": return "drawing";
                default: return null;
            }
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
