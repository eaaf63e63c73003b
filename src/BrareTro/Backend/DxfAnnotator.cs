/*
 * Builds caption rows for a laser part and writes them as TEXT entities below the part's outline
 * in a text DXF file. Annotate reads the whole file, picks an encoding from $ACADVER, splits it on
 * the file's own line break and locates the ENTITIES section. It then measures the geometry there
 * and inserts one TEXT entity per row before that section's ENDSEC. New handles start at
 * $HANDSEED, and the seed is advanced past them. The Standard style's txt font is then switched to
 * Arial and the file is rewritten in the same encoding.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BrareTro.Backend
{
    /// <summary>
    /// Writes the laser text into a finished DXF. The bytes are decoded with the encoding the
    /// header's version implies, the lines are appended to ENTITIES and the file is written back
    /// in the encoding it was read in.
    /// </summary>
    public static class DxfAnnotator
    {
        /// <summary>
        /// Rows come in a fixed order: part number, material, thickness, quantity, scale. A blank
        /// material or a thickness of zero or less adds no row. A quantity of 0 prints as 1 because
        /// of Math.Max.
        /// </summary>
        public static List<string> Rows(LaserPartFacts part, LaserExportOptions o, Func<string, string> label)
        {
            var rows = new List<string>();
            // Only a null PartNumber falls back to Name; an empty one is printed as it is.
            if (o.TextPartNumber) rows.Add(label("LaserDrawingNo") + " " + (part.PartNumber ?? part.Name));
            if (o.TextMaterial && !string.IsNullOrWhiteSpace(part.Material)) rows.Add(label("LaserMaterial") + " " + part.Material);
            if (o.TextThickness && part.ThicknessMm > 0) rows.Add(label("LaserThickness") + " " + LaserNaming.Thickness(part.ThicknessMm) + " mm");
            if (o.TextQuantity) rows.Add(label("LaserQuantity") + " " + Math.Max(1, part.Quantity).ToString());
            if (o.TextScale) rows.Add(label("LaserScale") + " 1:1");
            return rows;
        }

        /// <summary>Rows of text under the part outline, at the file's unit scale, on layer 0.</summary>
        public static int Annotate(string path, IList<string> rows)
        {
            // The result is the number of TEXT entities written. Every early return of 0 happens
            // before the file is written, so the file is left untouched.
            if (rows == null || rows.Count == 0) return 0;
            var bytes = File.ReadAllBytes(path);
            // $ACADVER is looked for only in the first 4096 bytes. If it is not found there, the
            // null becomes "", which sorts below AC1021 and selects code page 1254.
            var headBuffer = Encoding.ASCII.GetString(bytes, 0, Math.Min(bytes.Length, 4096));
            // The ordinal comparison orders version codes of the same form. For example, AC1018
            // gives code page 1254 and AC1024 gives UTF-8 without a byte order mark.
            var encoding = string.CompareOrdinal(ReadHeaderValue(headBuffer, "$ACADVER") ?? "", "AC1021") >= 0
                ? (Encoding)new UTF8Encoding(false) : Encoding.GetEncoding(1254); // R13-R2006 predate UTF-8
            var text = encoding.GetString(bytes);
            // The detected separator is reused at the final Join, so the rewritten file keeps its
            // line endings.
            var newline = text.Contains("\r\n") ? "\r\n" : "\n";
            var lines = new List<string>(text.Split(new[] { newline }, StringSplitOptions.None));
            int entitiesStart = IndexOfPair(lines, "2", "ENTITIES", 0);
            if (entitiesStart < 0) return 0;
            int entitiesEnd = IndexOfPair(lines, "0", "ENDSEC", entitiesStart); // first ENDSEC closes ENTITIES
            if (entitiesEnd < 0) return 0;
            int handSeedIdx = IndexOfPair(lines, "9", "$HANDSEED", 0);
            long handle = 0;
            // The seed value sits three lines after the "9" line: the name, group code 5, then the
            // hex value. If it is absent or not hex, no group 5 handles are written.
            bool haveHandles = handSeedIdx >= 0 && handSeedIdx + 3 < lines.Count && long.TryParse(lines[handSeedIdx + 3].Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out handle);
            double minX, minY, maxX, maxY;
            // Without any numeric point in ENTITIES there is nothing to place the text under, so
            // nothing is written.
            if (!Extents(lines, entitiesStart, entitiesEnd, out minX, out minY, out maxX, out maxY)) return 0;
            // A missing or non-integer $INSUNITS reads as 0, which UnitsPerMm treats as
            // millimetres.
            double unit = UnitsPerMm(ReadHeaderInt(lines, "$INSUNITS"));
            // The sizes are 5 mm text height, 8 mm row pitch and an 8 mm gap, each converted to
            // drawing units. In an inch file the height is 5/25.4 ≈ 0.19685.
            double height = 5 * unit, gap = 8 * unit, offset = 8 * unit;
            string owner = ModelSpaceOwner(lines, entitiesStart, entitiesEnd);
            var added = new List<string>();
            for (int i = 0; i < rows.Count; i++)
            {
                // With minY = 0 in a millimetre file, the baselines fall at -13, -21, -29 and so
                // on.
                double y = minY - offset - height - i * gap;
                added.Add("  0"); added.Add("TEXT");
                // The post-increment uses the current seed first, so after the loop handle is one
                // past the last handle used, ready to be written back as the new seed.
                if (haveHandles) { added.Add("  5"); added.Add((handle++).ToString("X", CultureInfo.InvariantCulture)); }
                if (owner != null) { added.Add("330"); added.Add(owner); }
                added.Add("100"); added.Add("AcDbEntity");
                added.Add("  8"); added.Add("0");
                added.Add("100"); added.Add("AcDbText");
                added.Add(" 10"); added.Add(Num(minX));
                added.Add(" 20"); added.Add(Num(y));
                added.Add(" 30"); added.Add("0.0");
                added.Add(" 40"); added.Add(Num(height));
                // Every group value must fit on one line, so a line break in a row would shift all
                // following code/value pairs.
                added.Add("  1"); added.Add(rows[i].Replace("\r", " ").Replace("\n", " "));
                added.Add("100"); added.Add("AcDbText");
            }
            // Inserting at the index of the ENDSEC code line keeps the new entities inside
            // ENTITIES. It also leaves every earlier index, including a header $HANDSEED, valid.
            lines.InsertRange(entitiesEnd, added);
            if (haveHandles) lines[handSeedIdx + 3] = handle.ToString("X", CultureInfo.InvariantCulture);
            UseTrueTypeFont(lines);
            File.WriteAllBytes(path, encoding.GetBytes(string.Join(newline, lines)));
            return rows.Count;
        }

        /// <summary>
        /// Points the Standard text style's font from the "txt" SHX font to Arial TrueType.
        /// </summary>
        private static void UseTrueTypeFont(List<string> lines)
        {
            // tableStart is a group code line, so stepping by two stays aligned on code lines.
            int tableStart = IndexOfPair(lines, "2", "STYLE", 0);
            if (tableStart < 0) return;
            int tableEnd = IndexOfPair(lines, "0", "ENDTAB", tableStart);
            if (tableEnd < 0) return;
            for (int i = tableStart; i + 1 < tableEnd; i += 2)
            {
                if (lines[i].Trim() != "2" || !string.Equals(lines[i + 1].Trim(), "Standard", StringComparison.OrdinalIgnoreCase)) continue;
                // The scan covers the Standard record's pairs up to the next group 0. It stops at
                // the first group 3, whether or not that font was replaced.
                for (int j = i + 2; j + 1 < tableEnd && lines[j].Trim() != "0"; j += 2)
                {
                    if (lines[j].Trim() != "3") continue;
                    var font = lines[j + 1].Trim();
                    if (font.Equals("txt", StringComparison.OrdinalIgnoreCase) || font.Equals("txt.shx", StringComparison.OrdinalIgnoreCase))
                        lines[j + 1] = "arial.ttf";
                    return;
                }
                return; // only the first Standard style is looked at
            }
        }

        /// <summary>
        /// The format keeps at least one decimal and up to twelve, always with '.' as the
        /// separator. For example, 5 becomes "5.0" and 5/25.4 becomes "0.196850393701".
        /// </summary>
        private static string Num(double v) { return v.ToString("0.0###########", CultureInfo.InvariantCulture); }

        /// <summary>
        /// Drawing units per millimetre, for a DXF $INSUNITS code; unitless and unrecognized codes
        /// count as millimetres.
        /// </summary>
        public static double UnitsPerMm(int insunits)
        {
            switch (insunits)
            {
                case 1: return 1.0 / 25.4; // inch
                case 5: return 0.1;          // cm
                case 6: return 0.001;        // m
                default: return 1.0;         // mm, unitless and unrecognized codes alike
            }
        }

        /// <summary>
        /// Every adjacent line pair is tested regardless of alignment. Trimming lets padded codes
        /// such as "  2" match "2". The result is the index of the code line, or -1.
        /// </summary>
        private static int IndexOfPair(List<string> lines, string code, string value, int start)
        {
            for (int i = start; i + 1 < lines.Count; i++)
                if (lines[i].Trim() == code && lines[i + 1].Trim() == value) return i;
            return -1;
        }

        /// <summary>The value two lines after a $NAME header entry.</summary>
        internal static string HeaderValue(string text, string name)
        {
            return ReadHeaderValue(text, name);
        }

        internal static int HeaderInt(List<string> lines, string name)
        {
            return ReadHeaderInt(lines, name);
        }

        /// <summary>The next code/value pair, searching from <paramref name="start"/>.</summary>
        internal static int IndexOf(List<string> lines, string code, string value, int start)
        {
            return IndexOfPair(lines, code, value, start);
        }

        internal static Encoding EncodingFor(string acadVersion)
        {
            // This applies the same rule as Annotate: null counts as "", which sorts below AC1021,
            // so code page 1254 is used.
            return string.CompareOrdinal(acadVersion ?? "", "AC1021") < 0 ? Encoding.GetEncoding(1254) : (Encoding)new UTF8Encoding(false);
        }

        private static string ReadHeaderValue(string text, string name)
        {
            int at = text.IndexOf(name, StringComparison.Ordinal);
            if (at < 0) return null;
            // The value is taken as the third line from the match: the rest of the name line, then
            // the group code, then the value. The split limit of 4 leaves the remainder unsplit,
            // and Trim strips a trailing '\r'.
            var parts = text.Substring(at).Split(new[] { '\n' }, 4);
            return parts.Length < 3 ? null : parts[2].Trim();
        }

        private static int ReadHeaderInt(List<string> lines, string name)
        {
            int at = IndexOfPair(lines, "9", name, 0);
            int n;
            return at >= 0 && at + 3 < lines.Count && int.TryParse(lines[at + 3].Trim(), out n) ? n : 0;
        }

        /// <summary>The first owner handle (group 330) among the existing entities, for the new
        /// entities' 330 owner.</summary>
        private static string ModelSpaceOwner(List<string> lines, int from, int to)
        {
            // The scan starts on ENTITIES' own "2" code line and steps through code/value pairs.
            for (int i = from; i + 1 < to; i += 2)
                if (lines[i].Trim() == "330") return lines[i + 1].Trim();
            return null;
        }

        /// <summary>
        /// Points from groups 10/20 and 11/21 widen the box. A CIRCLE's or ARC's radius widens it
        /// around the last 10/20 point by a full circle, even for an arc.
        /// </summary>
        private static bool Extents(List<string> lines, int from, int to, out double minX, out double minY, out double maxX, out double maxY)
        {
            minX = minY = double.MaxValue;
            maxX = maxY = double.MinValue;
            string entity = null; // group 0 resets the current entity type
            double cx = 0, cy = 0; // the last 10/20 point, a CIRCLE's or ARC's centre when its radius (40) follows
            double ax = 0, ay = 0; // an ELLIPSE's major axis end (11/21), relative to its centre, when its ratio (40) follows
            for (int i = from; i + 1 < to; i += 2)
            {
                var code = lines[i].Trim();
                var value = lines[i + 1].Trim();
                double d;
                bool number = double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
                if (code == "0") { entity = value; }
                else if (!number) { }
                else if ((code == "11" || code == "21") && entity == "MTEXT") { } // direction vector, not a point
                else if (code == "11" && entity == "ELLIPSE") { ax = d; }
                else if (code == "21" && entity == "ELLIPSE") { ay = d; }
                else if (code == "10" || code == "11") { minX = Math.Min(minX, d); maxX = Math.Max(maxX, d); if (code == "10") cx = d; }
                else if (code == "20" || code == "21") { minY = Math.Min(minY, d); maxY = Math.Max(maxY, d); if (code == "20") cy = d; }
                else if (code == "40" && (entity == "CIRCLE" || entity == "ARC"))
                {
                    minX = Math.Min(minX, cx - d); maxX = Math.Max(maxX, cx + d); minY = Math.Min(minY, cy - d); maxY = Math.Max(maxY, cy + d);
                }
                else if (code == "40" && entity == "ELLIPSE")
                {
                    // These are the half extents of an ellipse with major axis (ax, ay) and ratio
                    // d. For centre (0,0), axis end (4,0) and ratio 0.5: hx = 4 and hy =
                    // sqrt(0.25·16) = 2.
                    double hx = Math.Sqrt(ax * ax + d * d * ay * ay), hy = Math.Sqrt(ay * ay + d * d * ax * ax);
                    minX = Math.Min(minX, cx - hx); maxX = Math.Max(maxX, cx + hx); minY = Math.Min(minY, cy - hy); maxY = Math.Max(maxY, cy + hy);
                }
            }
            // If no numeric point was seen, the minimums stay at MaxValue and the result is false.
            return minX <= maxX && minY <= maxY;
        }
    }
}
