// Stand-in for Autodesk Inventor's API: the files the translators write, made from the source document.
// A model is written as the boxes of its solids (range boxes, placed by the occurrences' positions); a drawing as
// its views (outlines of their extents, or of the flat pattern) and notes. DXF is plain R12 text; a DWG is the
// same text after a DWG version tag (no DWG library is at hand); PDF, STEP, IGES, SAT and STL are minimal valid
// files of their kind. Lengths in the files are in mm.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Inventor
{
    internal static partial class Exporters
    {
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        /// <summary>Lines and texts on layers, in mm.</summary>
        internal sealed partial class Drawing2D
        {
            internal readonly List<KeyValuePair<string, double[]>> Lines = new List<KeyValuePair<string, double[]>>();
            internal readonly List<Tuple<string, double, double, double, string>> Texts = new List<Tuple<string, double, double, double, string>>();

            internal void Line(string layer, double x1, double y1, double x2, double y2)
            {
                Lines.Add(new KeyValuePair<string, double[]>(layer, new[] { x1, y1, x2, y2 }));
            }

            internal void Rectangle(string layer, double x1, double y1, double x2, double y2)
            {
                Line(layer, x1, y1, x2, y1);
                Line(layer, x2, y1, x2, y2);
                Line(layer, x2, y2, x1, y2);
                Line(layer, x1, y2, x1, y1);
            }

            internal void Text(string layer, double x, double y, double height, string text)
            {
                Texts.Add(Tuple.Create(layer, x, y, height, (text ?? string.Empty).Replace("\r", " ").Replace("\n", " ")));
            }

            internal void Add(Drawing2D other, double dx, double dy)
            {
                foreach (KeyValuePair<string, double[]> line in other.Lines)
                {
                    Line(line.Key, line.Value[0] + dx, line.Value[1] + dy, line.Value[2] + dx, line.Value[3] + dy);
                }
                foreach (Tuple<string, double, double, double, string> text in other.Texts)
                {
                    Text(text.Item1, text.Item2 + dx, text.Item3 + dy, text.Item4, text.Item5);
                }
            }

            internal double[] Extents()
            {
                double[] e = { double.MaxValue, double.MaxValue, double.MinValue, double.MinValue };
                foreach (KeyValuePair<string, double[]> line in Lines)
                {
                    Grow(e, line.Value[0], line.Value[1]);
                    Grow(e, line.Value[2], line.Value[3]);
                }
                foreach (Tuple<string, double, double, double, string> text in Texts)
                {
                    Grow(e, text.Item2, text.Item3);
                    Grow(e, text.Item2 + text.Item4 * 0.6 * text.Item5.Length, text.Item3 + text.Item4);
                }
                return e[0] > e[2] ? new double[4] : e;
            }

            private static void Grow(double[] e, double x, double y)
            {
                e[0] = Math.Min(e[0], x);
                e[1] = Math.Min(e[1], y);
                e[2] = Math.Max(e[2], x);
                e[3] = Math.Max(e[3], y);
            }
        }

        // ------------------------------------------------------------------ what is drawn

        /// <summary>One sheet: its views' outlines (flat pattern or extents) and its notes, in mm on the sheet.</summary>
        internal static Drawing2D FromSheet(Sheet sheet, bool labels)
        {
            var drawing = new Drawing2D();
            foreach (DrawingView view in sheet.DrawingViews.Items)
            {
                double cx = view.Position.X * 10, cy = view.Position.Y * 10;
                double w = view.Width * 10, h = view.Height * 10;
                // Each view is reduced to one rectangle of its width and height, centred on its
                // position. Inventor's drawing export writes the view's own curves instead, so
                // nothing inside the outline appears in these files.
                drawing.Rectangle(view.IsFlatPatternView ? "IV_OUTER_PROFILE" : "Visible", cx - w / 2, cy - h / 2, cx + w / 2, cy + h / 2);
                if (labels)
                {
                    drawing.Text("Labels", cx - w / 2, cy - h / 2 - 6, 3.5,
                        view.Name + "  " + System.IO.Path.GetFileName(view.Link.FullFileName ?? string.Empty)
                        + "  " + Scale(view.Scale));
                }
            }
            foreach (GeneralNote note in sheet.DrawingNotes.GeneralNotes.Items)
            {
                drawing.Text("Notes", note.Position.X * 10, note.Position.Y * 10, 3.5, note.Text);
            }
            return drawing;
        }

        /// <summary>Every sheet of a drawing, side by side with a gap.</summary>
        internal static Drawing2D FromSheets(DrawingDocument document)
        {
            var all = new Drawing2D();
            double offset = 0;
            foreach (Sheet sheet in document.Sheets.Items)
            {
                all.Add(FromSheet(sheet, false), offset, 0);
                offset += sheet.Width * 10 + 50;
            }
            return all;
        }

        /// <summary>A model seen from above: a sheet metal part's flat pattern, else its solids' boxes (X by Y).</summary>
        internal static Drawing2D FromModel(Document document)
        {
            var drawing = new Drawing2D();
            var part = document as PartDocument;
            var sheetMetal = part == null ? null : part.ComponentDefinition as SheetMetalComponentDefinition;
            if (sheetMetal != null && sheetMetal.HasFlatPattern)
            {
                // A flat pattern is written as one rectangle of its width by its length, with a
                // corner at the origin. Inventor's flat pattern export writes the real outer and
                // interior profiles and the bend lines.
                drawing.Rectangle("IV_OUTER_PROFILE", 0, 0, sheetMetal.FlatPattern.Width * 10, sheetMetal.FlatPattern.Length * 10);
                return drawing;
            }
            foreach (double[][] corners in Boxes(document))
            {
                double[] e = { double.MaxValue, double.MaxValue, double.MinValue, double.MinValue };
                foreach (double[] c in corners)
                {
                    e[0] = Math.Min(e[0], c[0]);
                    e[1] = Math.Min(e[1], c[1]);
                    e[2] = Math.Max(e[2], c[0]);
                    e[3] = Math.Max(e[3], c[1]);
                }
                drawing.Rectangle("Visible", e[0], e[1], e[2], e[3]);
            }
            return drawing;
        }

        /// <summary>The corners (mm, 8 each) of every solid's box, placed where the occurrences put them.</summary>
        internal static List<double[][]> Boxes(Document document)
        {
            var boxes = new List<double[][]>();
            var part = document as PartDocument;
            if (part != null)
            {
                foreach (SolidData solid in part.ComponentDefinition.Solids())
                {
                    if (solid.Min != null)
                    {
                        boxes.Add(Corners(solid.Min, solid.Max, null));
                    }
                }
            }
            var assembly = document as AssemblyDocument;
            if (assembly != null)
            {
                foreach (ComponentOccurrence occurrence in assembly.ComponentDefinition.Occurrences.Walk())
                {
                    var leaf = occurrence.Definition as PartComponentDefinition;
                    if (leaf == null || occurrence.Suppressed || !occurrence.Visible)
                    {
                        continue;
                    }
                    Matrix placement = occurrence.Transformation;
                    foreach (SolidData solid in leaf.Solids())
                    {
                        if (solid.Min != null)
                        {
                            boxes.Add(Corners(solid.Min, solid.Max, placement));
                        }
                    }
                }
            }
            return boxes;
        }

        private static double[][] Corners(double[] min, double[] max, Matrix placement)
        {
            var corners = new double[8][];
            for (int i = 0; i < 8; i++)
            {
                double x = (i & 1) == 0 ? min[0] : max[0];
                double y = (i & 2) == 0 ? min[1] : max[1];
                double z = (i & 4) == 0 ? min[2] : max[2];
                double[] p = placement == null ? new[] { x, y, z } : placement.Apply(x, y, z, 1);
                corners[i] = new[] { p[0] * 10, p[1] * 10, p[2] * 10 };
            }
            return corners;
        }

        // The 12 edges and 12 triangles of a box, by corner number (bit 0: x, bit 1: y, bit 2: z).
        private static readonly int[,] BoxEdges =
        {
            { 0, 1 }, { 2, 3 }, { 4, 5 }, { 6, 7 }, { 0, 2 }, { 1, 3 }, { 4, 6 }, { 5, 7 }, { 0, 4 }, { 1, 5 }, { 2, 6 }, { 3, 7 }
        };

        private static readonly int[,] BoxTriangles =
        {
            { 0, 2, 1 }, { 1, 2, 3 }, { 4, 5, 6 }, { 5, 7, 6 }, { 0, 1, 4 }, { 1, 5, 4 },
            { 2, 6, 3 }, { 3, 6, 7 }, { 0, 4, 2 }, { 2, 4, 6 }, { 1, 3, 5 }, { 3, 7, 5 }
        };

        // ------------------------------------------------------------------ DXF / DWG

        /// <summary>An R12 text DXF in mm; a DWG gets the same text after a DWG version tag.</summary>
        internal static void WriteDxf(string path, Drawing2D drawing, bool dwg)
        {
            var layers = new List<string> { "0" };
            foreach (KeyValuePair<string, double[]> line in drawing.Lines)
            {
                if (!layers.Contains(line.Key)) layers.Add(line.Key);
            }
            foreach (Tuple<string, double, double, double, string> text in drawing.Texts)
            {
                if (!layers.Contains(text.Item1)) layers.Add(text.Item1);
            }
            double[] e = drawing.Extents();

            var s = new StringBuilder();
            Action<int, string> pair = (code, value) => s.Append(code.ToString(Invariant).PadLeft(3)).Append("\r\n").Append(value).Append("\r\n");
            Func<double, string> num = v => v.ToString("0.0#########", Invariant);

            pair(0, "SECTION"); pair(2, "HEADER");
            pair(9, "$ACADVER"); pair(1, "AC1009");
            pair(9, "$INSUNITS"); pair(70, "4");
            pair(9, "$EXTMIN"); pair(10, num(e[0])); pair(20, num(e[1])); pair(30, "0.0");
            pair(9, "$EXTMAX"); pair(10, num(e[2])); pair(20, num(e[3])); pair(30, "0.0");
            pair(0, "ENDSEC");

            pair(0, "SECTION"); pair(2, "TABLES");
            pair(0, "TABLE"); pair(2, "LTYPE"); pair(70, "1");
            pair(0, "LTYPE"); pair(2, "CONTINUOUS"); pair(70, "0"); pair(3, "Solid line"); pair(72, "65"); pair(73, "0"); pair(40, "0.0");
            pair(0, "ENDTAB");
            pair(0, "TABLE"); pair(2, "LAYER"); pair(70, layers.Count.ToString(Invariant));
            foreach (string layer in layers)
            {
                pair(0, "LAYER"); pair(2, layer); pair(70, "0"); pair(62, "7"); pair(6, "CONTINUOUS");
            }
            pair(0, "ENDTAB");
            pair(0, "TABLE"); pair(2, "STYLE"); pair(70, "1");
            pair(0, "STYLE"); pair(2, "STANDARD"); pair(70, "0"); pair(40, "0.0"); pair(41, "1.0"); pair(50, "0.0");
            pair(71, "0"); pair(42, "2.5"); pair(3, "txt"); pair(4, string.Empty);
            pair(0, "ENDTAB");
            pair(0, "ENDSEC");

            pair(0, "SECTION"); pair(2, "ENTITIES");
            foreach (KeyValuePair<string, double[]> line in drawing.Lines)
            {
                pair(0, "LINE"); pair(8, line.Key);
                pair(10, num(line.Value[0])); pair(20, num(line.Value[1])); pair(30, "0.0");
                pair(11, num(line.Value[2])); pair(21, num(line.Value[3])); pair(31, "0.0");
            }
            foreach (Tuple<string, double, double, double, string> text in drawing.Texts)
            {
                pair(0, "TEXT"); pair(8, text.Item1);
                pair(10, num(text.Item2)); pair(20, num(text.Item3)); pair(30, "0.0");
                pair(40, num(text.Item4)); pair(1, text.Item5); pair(7, "STANDARD");
            }
            pair(0, "ENDSEC");
            pair(0, "EOF");

            string content = (dwg ? "AC1032\r\n" : string.Empty) + s;
            System.IO.File.WriteAllBytes(path, Latin1(content));
        }

        // ------------------------------------------------------------------ PDF

        /// <summary>A PDF page per sheet in the range: border, views with their names, notes.</summary>
        internal static void WriteDrawingPdf(string path, DrawingDocument document, int first, int last)
        {
            var pages = new List<Page>();
            for (int i = first; i <= last; i++)
            {
                Sheet sheet = document.Sheets[i];
                var drawing = new Drawing2D();
                double w = sheet.Width * 10, h = sheet.Height * 10;
                drawing.Rectangle("Border", 10, 10, w - 10, h - 10);
                drawing.Add(FromSheet(sheet, true), 0, 0);
                drawing.Text("Title", 15, 15, 3.5, document.DisplayName + "  " + sheet.Name);
                pages.Add(new Page { WidthMm = w, HeightMm = h, Drawing = drawing });
            }
            WritePdf(path, document.DisplayName, pages);
        }

        /// <summary>One A4 page: the model's name and properties, and its outline from above.</summary>
        internal static void WriteModelPdf(string path, Document document)
        {
            var drawing = new Drawing2D();
            double y = 190;
            foreach (string line in Describe(document))
            {
                drawing.Text("Text", 15, y, 4, line);
                y -= 7;
            }
            Drawing2D outline = FromModel(document);
            double[] e = outline.Extents();
            double spanX = Math.Max(e[2] - e[0], 1e-6), spanY = Math.Max(e[3] - e[1], 1e-6);
            double scale = Math.Min(150 / spanX, (y - 20) / spanY);
            if (scale > 0 && outline.Lines.Count > 0)
            {
                var placed = new Drawing2D();
                foreach (KeyValuePair<string, double[]> line in outline.Lines)
                {
                    placed.Line(line.Key, 120 + (line.Value[0] - e[0]) * scale, 15 + (line.Value[1] - e[1]) * scale,
                        120 + (line.Value[2] - e[0]) * scale, 15 + (line.Value[3] - e[1]) * scale);
                }
                drawing.Add(placed, 0, 0);
            }
            WritePdf(path, document.DisplayName, new List<Page> { new Page { WidthMm = 297, HeightMm = 210, Drawing = drawing } });
        }

        private sealed partial class Page
        {
            internal double WidthMm;
            internal double HeightMm;
            internal Drawing2D Drawing;
        }

        private static void WritePdf(string path, string title, List<Page> pages)
        {
            const double pt = 72 / 25.4;
            var objects = new List<string>();
            objects.Add("<< /Type /Catalog /Pages 2 0 R >>");
            var kids = new StringBuilder();
            for (int i = 0; i < pages.Count; i++)
            {
                kids.Append(4 + i * 2).Append(" 0 R ");
            }
            objects.Add("<< /Type /Pages /Kids [" + kids.ToString().Trim() + "] /Count " + pages.Count + " >>");
            objects.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>");
            for (int i = 0; i < pages.Count; i++)
            {
                Page page = pages[i];
                var content = new StringBuilder("0.5 w\n");
                foreach (KeyValuePair<string, double[]> line in page.Drawing.Lines)
                {
                    content.Append(Pdf(line.Value[0] * pt)).Append(' ').Append(Pdf(line.Value[1] * pt)).Append(" m ")
                           .Append(Pdf(line.Value[2] * pt)).Append(' ').Append(Pdf(line.Value[3] * pt)).Append(" l S\n");
                }
                foreach (Tuple<string, double, double, double, string> text in page.Drawing.Texts)
                {
                    content.Append("BT /F1 ").Append(Pdf(text.Item4 * pt)).Append(" Tf ")
                           .Append(Pdf(text.Item2 * pt)).Append(' ').Append(Pdf(text.Item3 * pt)).Append(" Td (")
                           .Append(PdfText(text.Item5)).Append(") Tj ET\n");
                }
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + Pdf(page.WidthMm * pt) + " " + Pdf(page.HeightMm * pt)
                            + "] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + i * 2) + " 0 R >>");
                objects.Add("<< /Length " + Latin1(content.ToString()).Length + " >>\nstream\n" + content + "endstream");
            }
            objects.Add("<< /Title (" + PdfText(title) + ") /Producer (Inventor stand-in) >>");

            var file = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(Latin1(file.ToString()).Length);
                file.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = Latin1(file.ToString()).Length;
            file.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
            {
                file.Append(offset.ToString("D10", Invariant)).Append(" 00000 n \n");
            }
            file.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R /Info ").Append(objects.Count)
                .Append(" 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            System.IO.File.WriteAllBytes(path, Latin1(file.ToString()));
        }

        private static string Pdf(double value)
        {
            return value.ToString("0.###", Invariant);
        }

        private static string PdfText(string text)
        {
            var s = new StringBuilder();
            foreach (char c in text ?? string.Empty)
            {
                if (c == '\\' || c == '(' || c == ')') s.Append('\\').Append(c);
                else if (c < 32) s.Append(' ');
                else if (c > 255) s.Append('?');
                else s.Append(c);
            }
            return s.ToString();
        }

        // ------------------------------------------------------------------ STEP, IGES, SAT, STL

        /// <summary>An ISO 10303-21 file: the product structure (the document and what it places) and the boxes' corners.</summary>
        internal static void WriteStep(string path, Document document)
        {
            var s = new StringBuilder();
            s.Append("ISO-10303-21;\nHEADER;\n");
            s.Append("FILE_DESCRIPTION(('Inventor stand-in export of ").Append(Step(document.DisplayName)).Append("'),'2;1');\n");
            s.Append("FILE_NAME('").Append(Step(System.IO.Path.GetFileName(path))).Append("','")
             .Append(DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", Invariant)).Append("',(''),(''),'Inventor stand-in','BrareTro','');\n");
            s.Append("FILE_SCHEMA(('AUTOMOTIVE_DESIGN { 1 0 10303 214 1 1 1 1 }'));\nENDSEC;\nDATA;\n");
            s.Append("#1=APPLICATION_CONTEXT('automotive design');\n");
            s.Append("#2=PRODUCT_CONTEXT('',#1,'mechanical');\n");
            s.Append("#3=PRODUCT_DEFINITION_CONTEXT('part definition',#1,'design');\n");
            int next = 4;
            var definitions = new Dictionary<Document, int>();
            Func<Document, int> product = null;
            product = d =>
            {
                int id;
                if (definitions.TryGetValue(d, out id)) return id;
                int p = next++, f = next++, pd = next++;
                s.Append('#').Append(p).Append("=PRODUCT('").Append(Step(PartNumber(d))).Append("','")
                 .Append(Step(System.IO.Path.GetFileNameWithoutExtension(d.DisplayName))).Append("','")
                 .Append(Step(Description(d))).Append("',(#2));\n");
                s.Append('#').Append(f).Append("=PRODUCT_DEFINITION_FORMATION('','',#").Append(p).Append(");\n");
                s.Append('#').Append(pd).Append("=PRODUCT_DEFINITION('design','',#").Append(f).Append(",#3);\n");
                definitions[d] = pd;
                return pd;
            };
            int top = product(document);
            var assembly = document as AssemblyDocument;
            if (assembly != null)
            {
                PlaceInStep(s, assembly, top, product, ref next);
            }
            // Only loose corner points follow the product structure, and no shape representation
            // refers to them. A STEP reader therefore finds the assembly tree but no solid,
            // whereas Inventor writes each body's B-rep here.
            foreach (double[][] corners in Boxes(document))
            {
                foreach (double[] c in corners)
                {
                    s.Append('#').Append(next++).Append("=CARTESIAN_POINT('',(").Append(Num(c[0])).Append(',')
                     .Append(Num(c[1])).Append(',').Append(Num(c[2])).Append("));\n");
                }
            }
            s.Append("ENDSEC;\nEND-ISO-10303-21;\n");
            System.IO.File.WriteAllBytes(path, Latin1(s.ToString()));
        }

        private static void PlaceInStep(StringBuilder s, AssemblyDocument assembly, int parent, Func<Document, int> product, ref int next)
        {
            foreach (ComponentOccurrence occurrence in assembly.ComponentDefinition.Occurrences.Natives)
            {
                Document placed = occurrence.Link.Target;
                if (placed == null || occurrence.Suppressed)
                {
                    continue;
                }
                int child = product(placed);
                s.Append('#').Append(next++).Append("=NEXT_ASSEMBLY_USAGE_OCCURRENCE('").Append(Step(occurrence.Name)).Append("','")
                 .Append(Step(occurrence.Name)).Append("','',#").Append(parent).Append(",#").Append(child).Append(",$);\n");
                var sub = placed as AssemblyDocument;
                if (sub != null)
                {
                    PlaceInStep(s, sub, child, product, ref next);
                }
            }
        }

        /// <summary>An IGES file with the boxes' edges as lines (entity 110), in mm.</summary>
        internal static void WriteIges(string path, Document document)
        {
            var lines = new List<double[]>();
            foreach (double[][] corners in Boxes(document))
            {
                for (int i = 0; i < 12; i++)
                {
                    double[] a = corners[BoxEdges[i, 0]], b = corners[BoxEdges[i, 1]];
                    lines.Add(new[] { a[0], a[1], a[2], b[0], b[1], b[2] });
                }
            }

            var file = new StringBuilder();
            int sequence = 0;
            char current = ' ';
            Action<string, char> record = (text, section) =>
            {
                sequence = section == current ? sequence + 1 : 1;
                current = section;
                file.Append(text.PadRight(72).Substring(0, 72)).Append(section).Append(sequence.ToString(Invariant).PadLeft(7)).Append("\r\n");
            };
            int start = 0, global = 0, directory = 0, parameter = 0;

            record("Inventor stand-in IGES export of " + document.DisplayName, 'S');
            start = 1;

            string name = System.IO.Path.GetFileName(path);
            string stamp = DateTime.Now.ToString("yyyyMMdd.HHmmss", Invariant);
            string g = "1H,,1H;," + H(document.DisplayName) + "," + H(name) + "," + H("Inventor stand-in") + "," + H("BrareTro")
                       + ",32,38,6,308,15," + H(document.DisplayName) + ",1.0,2," + H("MM") + ",1,0.01," + H(stamp)
                       + ",0.001,10000.0," + H("none") + "," + H("none") + ",11,0," + H(stamp) + ";";
            // A record ends after a delimiter, so that no parameter is split across records.
            var pending = new StringBuilder();
            int from = 0;
            for (int i = 0; i < g.Length; i++)
            {
                if (g[i] != ',' && g[i] != ';' && i != g.Length - 1)
                {
                    continue;
                }
                string piece = g.Substring(from, i + 1 - from);
                from = i + 1;
                if (pending.Length + piece.Length > 72)
                {
                    record(pending.ToString(), 'G');
                    global++;
                    pending.Clear();
                }
                pending.Append(piece);
            }
            if (pending.Length > 0)
            {
                record(pending.ToString(), 'G');
                global++;
            }

            for (int i = 0; i < lines.Count; i++)
            {
                int line = i + 1;
                record(Field(110) + Field(line) + Field(0) + Field(1) + Field(0) + Field(0) + Field(0) + Field(0) + "00000000", 'D');
                record(Field(110) + Field(0) + Field(0) + Field(1) + Field(0) + "        " + "        " + "    LINE" + Field(0), 'D');
                directory += 2;
            }

            for (int i = 0; i < lines.Count; i++)
            {
                double[] l = lines[i];
                string data = "110," + Num(l[0]) + "," + Num(l[1]) + "," + Num(l[2]) + "," + Num(l[3]) + "," + Num(l[4]) + "," + Num(l[5]) + ";";
                record(data.PadRight(64).Substring(0, 64) + Field(2 * i + 1), 'P');
                parameter++;
            }

            record(("S" + start.ToString(Invariant).PadLeft(7) + "G" + global.ToString(Invariant).PadLeft(7)
                    + "D" + directory.ToString(Invariant).PadLeft(7) + "P" + parameter.ToString(Invariant).PadLeft(7)), 'T');
            System.IO.File.WriteAllBytes(path, Latin1(file.ToString()));
        }

        /// <summary>An ACIS text file: the header and end marker (the stand-in has no B-rep to write).</summary>
        internal static void WriteSat(string path, Document document)
        {
            string product = "Inventor stand-in export of " + document.DisplayName;
            string stamp = DateTime.Now.ToString("ddd MMM dd HH:mm:ss yyyy", Invariant);
            var s = new StringBuilder();
            s.Append("700 0 0 0\n");
            s.Append('@').Append(product.Length).Append(' ').Append(product).Append(" @8 ACIS 7.0 @").Append(stamp.Length).Append(' ').Append(stamp).Append('\n');
            s.Append("10 9.9999999999999995e-007 1e-010\n");
            s.Append("End-of-ACIS-data\n");
            System.IO.File.WriteAllBytes(path, Latin1(s.ToString()));
        }

        /// <summary>An ASCII STL of the boxes (12 triangles each), in mm.</summary>
        internal static void WriteStl(string path, Document document)
        {
            string name = System.IO.Path.GetFileNameWithoutExtension(document.DisplayName).Replace(' ', '_');
            var s = new StringBuilder("solid " + name + "\n");
            foreach (double[][] corners in Boxes(document))
            {
                for (int i = 0; i < 12; i++)
                {
                    double[] a = corners[BoxTriangles[i, 0]], b = corners[BoxTriangles[i, 1]], c = corners[BoxTriangles[i, 2]];
                    double[] u = { b[0] - a[0], b[1] - a[1], b[2] - a[2] }, v = { c[0] - a[0], c[1] - a[1], c[2] - a[2] };
                    double[] n = { u[1] * v[2] - u[2] * v[1], u[2] * v[0] - u[0] * v[2], u[0] * v[1] - u[1] * v[0] };
                    double length = Math.Sqrt(n[0] * n[0] + n[1] * n[1] + n[2] * n[2]);
                    if (length < 1e-12)
                    {
                        continue;
                    }
                    s.Append("  facet normal ").Append(Num(n[0] / length)).Append(' ').Append(Num(n[1] / length)).Append(' ').Append(Num(n[2] / length)).Append('\n');
                    s.Append("    outer loop\n");
                    foreach (double[] p in new[] { a, b, c })
                    {
                        s.Append("      vertex ").Append(Num(p[0])).Append(' ').Append(Num(p[1])).Append(' ').Append(Num(p[2])).Append('\n');
                    }
                    s.Append("    endloop\n  endfacet\n");
                }
            }
            s.Append("endsolid ").Append(name).Append('\n');
            System.IO.File.WriteAllBytes(path, Latin1(s.ToString()));
        }

        // ------------------------------------------------------------------ helpers

        private static IEnumerable<string> Describe(Document document)
        {
            yield return document.DisplayName;
            yield return "Part Number: " + PartNumber(document);
            string description = Description(document);
            if (description.Length > 0) yield return "Description: " + description;
            ComponentDefinition definition = ComponentDefinition.Of(document);
            if (definition != null)
            {
                var part = definition as PartComponentDefinition;
                Material material = part == null ? null : part.Material;
                if (material != null) yield return "Material: " + material.Name;
                Box box = definition.RangeBox;
                yield return "Size: " + Num((box.Max[0] - box.Min[0]) * 10) + " x " + Num((box.Max[1] - box.Min[1]) * 10)
                             + " x " + Num((box.Max[2] - box.Min[2]) * 10) + " mm";
                MassProperties mass = definition.MassProperties;
                yield return "Mass: " + mass.Mass.ToString("0.###", Invariant) + " kg, volume " + (mass.Volume * 1000).ToString("0.#", Invariant) + " mm3";
            }
        }

        private static string PartNumber(Document document)
        {
            return Property(document, "Part Number");
        }

        private static string Description(Document document)
        {
            return Property(document, "Description");
        }

        private static string Property(Document document, string name)
        {
            PropertySet set = document.PropertySets.Find("Design Tracking Properties");
            object value = set == null ? null : set[name].Value;
            return value == null ? string.Empty : Convert.ToString(value, Invariant);
        }

        private static string Scale(double scale)
        {
            return scale >= 1 ? Num(scale) + ":1" : "1:" + Num(1 / scale);
        }

        private static string Num(double value)
        {
            return value.ToString("0.0#####", Invariant);
        }

        private static string Step(string text)
        {
            return (text ?? string.Empty).Replace("'", "''");
        }

        private static string H(string text)
        {
            text = (text ?? string.Empty).Replace(",", " ").Replace(";", " ");
            return text.Length.ToString(Invariant) + "H" + text;
        }

        private static string Field(int value)
        {
            return value.ToString(Invariant).PadLeft(8);
        }

        private static byte[] Latin1(string text)
        {
            return Encoding.GetEncoding(28591).GetBytes(text);
        }
    }
}
