/*
 * Checks two DXF post-passes on files written on the spot from code/value line pairs.
 * DxfLineTypes.Normalize lengthens short line-type patterns, and DxfAnnotator.Rows with Annotate
 * writes text rows under the part outline. Header, LineTypes and Entities build the sections and
 * Write joins them with CRLF in a chosen encoding. Records, Record, Numbers and Value read a
 * written file back as records split at each code 0, so the tests can compare values by group
 * code.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BrareTro.Backend;
using Xunit;

namespace BrareTro.Tests
{
    /// <summary>
    /// Each test writes into its own folder from AddInSession.NewFolder, so the files never clash.
    /// </summary>
    public class DxfPassTests
    {
        /// <summary>
        /// Code page 1254 is the single-byte encoding the tests use for text files older than
        /// R2007.
        /// </summary>
        private static readonly Encoding Ansi = Encoding.GetEncoding(1254);
        /// <summary>
        /// Passing false means UTF-8 without a byte-order mark, so the file begins directly with
        /// its first group code.
        /// </summary>
        private static readonly Encoding Utf8 = new UTF8Encoding(false);

        private static string Write(Encoding encoding, IEnumerable<string> lines)
        {
            string path = Path.Combine(AddInSession.NewFolder(), "part.dxf");
            // A trailing CRLF ends the last value line the way a written DXF does.
            File.WriteAllBytes(path, encoding.GetBytes(string.Join("\r\n", lines) + "\r\n"));
            return path;
        }

        private static IEnumerable<string> Header(string version, int units, params string[] more)
        {
            // Builds the HEADER section with $ACADVER (the file version, e.g. AC1027) and
            // $INSUNITS (4 for millimetres, 1 for inches), then any further code/value pairs.
            return new[] { "0", "SECTION", "2", "HEADER", "9", "$ACADVER", "1", version, "9", "$INSUNITS", "70", units.ToString() }
                .Concat(more).Concat(new[] { "0", "ENDSEC" });
        }

        // An LTYPE table of records: name, description, total length, then the dash lengths.
        private static IEnumerable<string> LineTypes(params object[][] types)
        {
            // Each element of types is one record: name, description, total pattern length, then
            // the dash lengths; negative dashes are gaps. Code 70 in the table holds the record
            // count.
            var lines = new List<string> { "0", "SECTION", "2", "TABLES", "0", "TABLE", "2", "LTYPE", "70", types.Length.ToString() };
            foreach (object[] type in types)
            {
                // Every value after the first three is cast to double, so callers must pass
                // doubles such as 0.25, not ints.
                double[] dashes = type.Skip(3).Select(d => (double)d).ToArray();
                // Code 73 gives the dash count and code 40 the total length. Writing 72 as "65"
                // and 70 as "0" fills the record's remaining fields.
                lines.AddRange(new[] { "0", "LTYPE", "2", (string)type[0], "70", "0", "3", (string)type[1], "72", "65",
                    "73", dashes.Length.ToString(), "40", Num((double)type[2]) });
                // Each dash is written under code 49 followed by a 74 flag of 0, which the tests
                // check stays unscaled.
                foreach (double dash in dashes) lines.AddRange(new[] { "49", Num(dash), "74", "0" });
            }
            lines.AddRange(new[] { "0", "ENDTAB", "0", "ENDSEC" });
            return lines;
        }

        private static IEnumerable<string> Entities(params string[] pairs)
        {
            return new[] { "0", "SECTION", "2", "ENTITIES" }.Concat(pairs).Concat(new[] { "0", "ENDSEC", "0", "EOF" });
        }

        private static string Num(double value)
        {
            // Writes at least one decimal and at most four with a '.' separator, e.g. 1 becomes
            // "1.0" and 0.25 becomes "0.25".
            return value.ToString("0.0###", CultureInfo.InvariantCulture);
        }

        // The file's code/value pairs, split into records at each code 0.
        private static List<List<string[]>> Records(string path, Encoding encoding)
        {
            // The trailing CRLF leaves a final empty string, which the i + 1 < length bound skips
            // along with any unpaired line.
            string[] lines = encoding.GetString(File.ReadAllBytes(path)).Split(new[] { "\r\n" }, System.StringSplitOptions.None);
            var records = new List<List<string[]>>();
            for (int i = 0; i + 1 < lines.Length; i += 2)
            {
                // Codes are trimmed before comparing, so padded codes such as "  0" still open a
                // record; the file must begin with code 0, or Last() has no record to add to.
                if (lines[i].Trim() == "0") records.Add(new List<string[]>());
                records.Last().Add(new[] { lines[i].Trim(), lines[i + 1] });
            }
            return records;
        }

        private static List<string[]> Record(List<List<string[]>> records, string kind, string name)
        {
            // Single throws unless exactly one record has the kind as its first value and code 2
            // equal to name.
            return records.Single(r => r[0][1] == kind && r.Any(p => p[0] == "2" && p[1] == name));
        }

        /// <summary>
        /// Returns the values of every matching code in file order, so for an LTYPE record codes 40
        /// and 49 give the total length followed by the dashes.
        /// </summary>
        private static double[] Numbers(List<string[]> record, params string[] codes)
        {
            return record.Where(p => codes.Contains(p[0])).Select(p => double.Parse(p[1], CultureInfo.InvariantCulture)).ToArray();
        }

        private static string Value(List<string[]> record, string code)
        {
            // Returns the first value for code, or null when the record lacks it.
            return record.Where(p => p[0] == code).Select(p => p[1]).FirstOrDefault();
        }

        [Fact]
        public void Normalize_ScalesPatternsShorterThanAThirdOfTenMillimetresInTheFilesUnit_AndLeavesTheOthers()
        {
            string millimetres = Write(Utf8, Header("AC1027", 4).Concat(LineTypes(
                new object[] { "CONTINUOUS", "Solid", 0.0 },
                new object[] { "DOT", "Dots", 1.0, 0.25, -0.75 },
                new object[] { "LONG", "Long dashes", 4.0, 3.0, -1.0 })).Concat(Entities()));
            string inches = Write(Utf8, Header("AC1027", 1).Concat(LineTypes(
                new object[] { "DOT", "Dots", 1.0, 0.25, -0.75 },
                new object[] { "TINY", "Tiny", 0.1, 0.05, -0.05 })).Concat(Entities()));

            // The count is the number of line types changed: one per file.
            Assert.Equal(1, DxfLineTypes.Normalize(millimetres));
            Assert.Equal(1, DxfLineTypes.Normalize(inches));

            var mm = Records(millimetres, Utf8);
            // With units 4 the limit is 10/3 ≈ 3.33 mm. DOT's total length of 1.0 is below it, so
            // the whole pattern is scaled by 10: 1.0 becomes 10, 0.25 becomes 2.5 and −0.75
            // becomes −7.5.
            Assert.Equal(new[] { 10.0, 2.5, -7.5 }, Numbers(Record(mm, "LTYPE", "DOT"), "40", "49"));
            Assert.Equal(new[] { 4.0, 3.0, -1.0 }, Numbers(Record(mm, "LTYPE", "LONG"), "40", "49")); // over a third
            // A total length of zero is left as it is.
            Assert.Equal(new[] { 0.0 }, Numbers(Record(mm, "LTYPE", "CONTINUOUS"), "40", "49"));
            Assert.Equal("0", Value(Record(mm, "LTYPE", "DOT"), "74")); // flags are not scaled

            var inch = Records(inches, Utf8);
            // In inches the limit is 10/25.4/3 ≈ 0.131, so DOT's 1.0 is kept.
            Assert.Equal(new[] { 1.0, 0.25, -0.75 }, Numbers(Record(inch, "LTYPE", "DOT"), "40", "49")); // 25.4 mm: long
            // TINY's 0.1 is below 0.131, so it is scaled to 10 mm expressed in inches, a factor of
            // about 3.94, which turns each 0.05 dash into 5/25.4.
            double[] tiny = Numbers(Record(inch, "LTYPE", "TINY"), "40", "49");
            Assert.Equal(10 / 25.4, tiny[0], 9);
            Assert.Equal(5 / 25.4, tiny[1], 9);
            Assert.Equal(-5 / 25.4, tiny[2], 9);
        }

        [Fact]
        public void Normalize_KeepsTheBytesOfABinaryFile_AndWritesAnOldTextFileBackInItsOwnCodePage()
        {
            // These bytes mark a binary DXF: the text after them must not be parsed or rewritten.
            byte[] sentinel = Encoding.ASCII.GetBytes("AutoCAD Binary DXF\r\n\u001a\0");
            byte[] binary = sentinel.Concat(Utf8.GetBytes(string.Join("\r\n",
                Header("AC1027", 4).Concat(LineTypes(new object[] { "DOT", "Dots", 1.0, 0.5, -0.5 }))))).ToArray();
            string binaryPath = Path.Combine(AddInSession.NewFolder(), "binary.dxf");
            File.WriteAllBytes(binaryPath, binary);

            // Zero line types changed, and the next assertion checks not a byte moved.
            Assert.Equal(0, DxfLineTypes.Normalize(binaryPath));
            Assert.Equal(binary, File.ReadAllBytes(binaryPath));

            // AC1018 is older than R2007, so the file is written in code page 1254 and its
            // non-ASCII description has to survive a read and rewrite.
            string old = Write(Ansi, Header("AC1018", 4).Concat(LineTypes(
                new object[] { "KESIK", "Kesik çizgi ŞĞİ", 1.0, 0.5, -0.5 })).Concat(Entities()));

            Assert.Equal(1, DxfLineTypes.Normalize(old));
            var type = Record(Records(old, Ansi), "LTYPE", "KESIK");
            // Reading back in code page 1254 gives the same description, proving the file was not
            // rewritten as UTF-8.
            Assert.Equal("Kesik çizgi ŞĞİ", Value(type, "3"));
            Assert.Equal(new[] { 10.0, 5.0, -5.0 }, Numbers(type, "40", "49"));
        }

        /// <summary>
        /// Turns on every text row, giving five rows in the order the Annotate test expects.
        /// </summary>
        private static LaserExportOptions AllText()
        {
            return new LaserExportOptions { TextPartNumber = true, TextMaterial = true, TextThickness = true, TextQuantity = true, TextScale = true };
        }

        [Fact]
        public void Annotate_AddsTheRowsUnderTheOutlineOnLayer0_ContinuingTheHandles_InUtf8FromR2007()
        {
            // $HANDSEED 2A0 is the next free handle. The STYLE table's Standard style starts with
            // font "txt", and the entities are owned by 1F (code 330) on the outline layer.
            string path = Write(Utf8, Header("AC1027", 4, "9", "$HANDSEED", "5", "2A0")
                .Concat(new[] { "0", "SECTION", "2", "TABLES", "0", "TABLE", "2", "STYLE", "70", "1",
                    "0", "STYLE", "2", "Standard", "70", "0", "3", "txt", "0", "ENDTAB", "0", "ENDSEC" })
                .Concat(Entities(
                    "0", "LINE", "5", "1A", "330", "1F", "8", "IV_OUTER_PROFILE", "10", "10.0", "20", "20.0", "11", "110.0", "21", "70.0",
                    "0", "CIRCLE", "5", "1B", "330", "1F", "8", "IV_OUTER_PROFILE", "10", "60.0", "20", "45.0", "40", "40.0")));
            var part = new LaserPartFacts { Name = "Plate", PartNumber = "PL-7", Material = "Çelik S235", ThicknessMm = 2.5, Quantity = 0 };
            LaserExportOptions options = AllText();

            List<string> rows = DxfAnnotator.Rows(part, options, options.Label);
            // Annotate returns the number of TEXT entities it added, one per row.
            Assert.Equal(5, DxfAnnotator.Annotate(path, rows));

            var records = Records(path, Utf8);
            var texts = records.Where(r => r[0][1] == "TEXT").ToList();
            Assert.Equal(new[] { "DRAWING NO: PL-7", "MATERIAL: Çelik S235", "THICKNESS: 2.5 mm", "QTY: 1", "SCALE: 1:1" },
                texts.Select(t => Value(t, "1")));
            // New handles continue from the seed in hexadecimal, one per text.
            Assert.Equal(new[] { "2A0", "2A1", "2A2", "2A3", "2A4" }, texts.Select(t => Value(t, "5")));
            // The value after $HANDSEED in the header record moves past the last handle used.
            Assert.Equal("2A5", records.First()[records.First().FindIndex(p => p[1] == "$HANDSEED") + 1][1]);
            for (int i = 0; i < texts.Count; i++)
            {
                // Rows go on layer 0 rather than on the outline's layer, while taking the owner 1F
                // from the existing entities.
                Assert.Equal("0", Value(texts[i], "8"));
                Assert.Equal("1F", Value(texts[i], "330"));
                // The outline's left is x 10 (the line) and its bottom is y 5 (the circle, 45 −
                // 40). The first row is placed 13 below that bottom at y −8, and each row after
                // steps down 8 more, all with height 5.
                Assert.Equal(new[] { 10.0, 5.0 - 8 - 5 - 8 * i, 5.0 }, Numbers(texts[i], "10", "20", "40")); // circle bottom y = 5
            }
            int circle = records.FindIndex(r => r[0][1] == "CIRCLE");
            // The texts are inserted right after the last entity, the circle, in row order.
            Assert.Equal(Enumerable.Range(circle + 1, 5), texts.Select(t => records.IndexOf(t)));
            Assert.Equal("ENDSEC", records[circle + 6][0][1]);
            // The Standard style's font is set to arial.ttf.
            Assert.Equal("arial.ttf", Value(Record(records, "STYLE", "Standard"), "3"));
        }

        [Fact]
        public void Annotate_MeasuresAnEllipseOutlineByItsAxes_AndSkipsTheDirectionOfMultilineText()
        {
            // An ellipse about (100, 50), 120 wide and 60 high; its 11/21 pairs are vectors, not points.
            string path = Write(Utf8, Header("AC1027", 4).Concat(Entities(
                "0", "ELLIPSE", "8", "0", "10", "100.0", "20", "50.0", "11", "60.0", "21", "0.0", "40", "0.5",
                "0", "MTEXT", "8", "0", "10", "80.0", "20", "55.0", "11", "1.0", "21", "0.0", "1", "A")));

            // Only rows are passed, so Annotate needs no part facts or options.
            Assert.Equal(1, DxfAnnotator.Annotate(path, new[] { "SCALE: 1:1" }));

            List<string[]> text = Records(path, Utf8).Single(r => r[0][1] == "TEXT");
            // The axis vector (60, 0) with ratio 0.5 gives half-sizes 60 by 30: left 100 − 60 =
            // 40, bottom 50 − 30 = 20. The MTEXT direction (1, 0) is not treated as a point, or
            // the left edge would come out at x 1.
            Assert.Equal(new[] { 40.0, 20.0 - 8 - 5 }, Numbers(text, "10", "20")); // ellipse left x = 40, bottom y = 20
        }

        [Fact]
        public void Annotate_BeforeR2007_WritesTheCodePage_ScalesTheTextToInches_AndAddsNoHandlesWithoutASeed()
        {
            // AC1015 and units 1 mean a pre-R2007 file in inches, and its header has no $HANDSEED.
            string path = Write(Ansi, Header("AC1015", 1).Concat(Entities(
                "0", "LINE", "8", "0", "10", "0.0", "20", "1.0", "11", "4.0", "21", "3.0")));
            var part = new LaserPartFacts { Name = "Plate", Material = "Çelik", ThicknessMm = 0, Quantity = 2 };
            var options = new LaserExportOptions { TextMaterial = true, TextThickness = true };

            List<string> rows = DxfAnnotator.Rows(part, options, options.Label);
            // ThicknessMm 0 gives no thickness row, and TextQuantity is off, so only the material
            // row remains.
            Assert.Equal(new[] { "MATERIAL: Çelik" }, rows); // no thickness to tell
            Assert.Equal(1, DxfAnnotator.Annotate(path, rows));

            List<string[]> text = Records(path, Ansi).Single(r => r[0][1] == "TEXT");
            Assert.Equal("MATERIAL: Çelik", Value(text, "1")); // read back in code page 1254
            // Without a $HANDSEED the text gets no handle, code 5.
            Assert.Null(Value(text, "5"));
            double[] placed = Numbers(text, "10", "20", "40");
            Assert.Equal(0.0, placed[0], 9);
            // The outline's bottom is y 1, and the 13 mm drop and 5 mm height are converted to
            // inches as 13/25.4 and 5/25.4.
            Assert.Equal(1.0 - 13 / 25.4, placed[1], 9);
            Assert.Equal(5 / 25.4, placed[2], 9);
        }
    }
}
