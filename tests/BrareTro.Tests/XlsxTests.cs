/*
 * Checks that a bill of materials read from a simulated assembly exports to an .xlsx package with
 * the expected content. ReadBom builds the part and assembly documents and a settings file, then
 * reads the BOM through BomOperations. Each test passes those rows and the configured columns to
 * BomExportOperations.Export. It then opens the result as a zip archive and inspects the raw XML
 * parts directly. The helpers Part, Bytes and Cells turn archive entries into XML, byte arrays or
 * a flat map of cells.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using BrareTro.Backend;
using BrareTro.Settings;
using Xunit;

namespace BrareTro.Tests
{
    public class XlsxTests
    {
        /// <summary>
        /// SpreadsheetML main namespace used for worksheet, workbook and styles lookups; it is
        /// internal so other tests in the assembly can use it.
        /// </summary>
        internal static readonly XNamespace Sheet = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        private static readonly XNamespace Xdr = "http://schemas.openxmlformats.org/drawingml/2006/spreadsheetDrawing";
        private static readonly XNamespace Rel = "http://schemas.openxmlformats.org/package/2006/relationships";

        internal static XDocument Part(ZipArchive zip, string name)
        {
            // GetEntry returns null for a missing name, so an absent part fails the test with an
            // exception rather than an assertion.
            using (Stream stream = zip.GetEntry(name).Open()) return XDocument.Load(stream);
        }

        internal static byte[] Bytes(ZipArchive zip, string name)
        {
            // Copies the entry into memory so the bytes can still be compared and decoded after
            // the entry stream is closed.
            using (Stream stream = zip.GetEntry(name).Open())
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }

        // Cell reference to (type, text): "n" for a number, "s" for text.
        internal static Dictionary<string, Tuple<string, string>> Cells(XDocument sheet)
        {
            // Inline strings join every t descendant, so rich-text runs read as one string; other
            // cells use their t attribute, defaulting to "n", with the v value as text. A
            // duplicate r reference would make ToDictionary throw.
            return sheet.Descendants(Sheet + "c").ToDictionary(c => (string)c.Attribute("r"), c => (string)c.Attribute("t") == "inlineStr"
                ? Tuple.Create("s", string.Concat(c.Descendants(Sheet + "t").Select(t => t.Value)))
                : Tuple.Create((string)c.Attribute("t") ?? "n", (string)c.Element(Sheet + "v")));
        }

        // The BOM the page reads from the active assembly, with the columns settings.ini lists.
        private static List<BomRow> ReadBom(string folder, out ShellSettings settings)
        {
            // Set before any files are written or settings loaded, so anything resolved under
            // XDG_CONFIG_HOME stays inside this test's folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(folder, "config"));
            // The part number "0042" looks numeric, and the description holds <, > and &, so text
            // typing and XML escaping are both exercised.
            AddInSession.WriteDocument(folder, "Plate.ipt", "kind=part", "range.min=0 0 0", "range.max=100 50 5", "mass=1.25",
                "prop.Design Tracking Properties.Part Number=0042",
                "prop.Design Tracking Properties.Description=Plate <5 mm> & co", "material=Steel");
            AddInSession.WriteDocument(folder, "Bolt.ipt", "kind=part", "range.min=0 0 0", "range.max=8 8 30", "mass=0.015");
            // Two Plate occurrences and one Bolt should give two BOM rows: Plate with quantity 2
            // and Bolt with quantity 1.
            string frame = AddInSession.WriteDocument(folder, "Frame.iam", "kind=assembly",
                "occ.1.file=Plate.ipt", "occ.2.file=Plate.ipt", "occ.3.file=Bolt.ipt");
            // The last field of each column line is the visibility flag, so only Material (0) is
            // hidden. Description has an empty header, yet the export test expects "Description"
            // in C1. The widths of the visible columns reappear as the col widths 12, 20, 42, 8,
            // 12, 12.
            string ini = AddInSession.WriteDocument(folder, "settings.ini", "[Bom]", "MassColumnsSeeded=true", "[Bom.Columns]",
                "1=Thumbnail|Preview|12|0|1", "2=PartNumber|Part Number|20|0|1", "3=Description||42|0|1",
                "4=Material|Material|22|0|0", "5=Quantity|Qty|8|1|1", "6=Mass|Mass (kg)|12|1|1", "7=TotalMass|Total (kg)|12|1|1");
            settings = ShellSettings.Load(ini);
            var app = new Inventor.Application();
            app.Documents.Open(frame);
            // The read message is passed to the assertion, so a failed read reports its reason.
            OperationResult<List<BomRow>> read = new BomOperations(app).Read(settings);
            Assert.True(read.Ok, read.Message);
            return read.Value;
        }

        [Fact]
        public void Export_WritesTheVisibleColumnsInOrder_TextAsText_NumbersAsNumbers_UnderABoldHeader()
        {
            string folder = AddInSession.NewFolder();
            ShellSettings settings;
            List<BomRow> rows = ReadBom(folder, out settings);
            string path = Path.Combine(folder, "out", "bom.xlsx");

            // The target sits in an "out" subfolder below the test folder.
            OperationResult<string> export = new BomExportOperations().Export(rows, settings.BomColumns, path);

            Assert.True(export.Ok, export.Message);
            // The message counts the rows and names only the file, not the full path.
            Assert.Equal("2 BOM row(s) written to bom.xlsx", export.Message);
            using (ZipArchive zip = ZipFile.OpenRead(path))
            {
                XDocument sheet = Part(zip, "xl/worksheets/sheet1.xml");
                var cells = Cells(sheet);
                // Because Material is dropped, later columns shift left; for example, Qty lands in
                // D instead of E.
                Assert.Equal(new[] { "Preview", "Part Number", "Description", "Qty", "Mass (kg)", "Total (kg)" },
                    new[] { "A1", "B1", "C1", "D1", "E1", "F1" }.Select(c => cells[c].Item2));
                Assert.False(cells.ContainsKey("G1")); // Material is switched off
                Assert.All(sheet.Descendants(Sheet + "row").First().Elements(Sheet + "c"), c => Assert.Equal("1", (string)c.Attribute("s")));
                // The second font in the stylesheet carries exactly one b element, which makes it
                // bold.
                Assert.Single(Part(zip, "xl/styles.xml").Descendants(Sheet + "font").ElementAt(1).Elements(Sheet + "b"));
                Assert.Equal(new[] { "12", "20", "42", "8", "12", "12" },
                    sheet.Descendants(Sheet + "col").Select(c => (string)c.Attribute("width")));

                Assert.Equal(Tuple.Create("s", "0042"), cells["B2"]); // a number-like part number stays text
                Assert.Equal(Tuple.Create("s", "Plate <5 mm> & co"), cells["C2"]);
                Assert.Equal(Tuple.Create("n", "2"), cells["D2"]);
                Assert.Equal(Tuple.Create("n", "1.25"), cells["E2"]);
                // Total mass is quantity times unit mass: 2 × 1.25 = 2.5.
                Assert.Equal(Tuple.Create("n", "2.5"), cells["F2"]);
                // Bolt has no Part Number property, and the cell holds its file name without the
                // extension.
                Assert.Equal(Tuple.Create("s", "Bolt"), cells["B3"]);
                Assert.Equal(Tuple.Create("n", "1"), cells["D3"]);
                Assert.Equal(Tuple.Create("n", "0.015"), cells["E3"]);
                Assert.False(cells.ContainsKey("C3")); // no description: no cell
                Assert.Equal("BOM", (string)Part(zip, "xl/workbook.xml").Descendants(Sheet + "sheet").Single().Attribute("name"));
            }
        }

        [Fact]
        public void Export_AnchorsEachRowsPictureInThePictureColumn_ThroughTheDrawingPart()
        {
            string folder = AddInSession.NewFolder();
            ShellSettings settings;
            List<BomRow> rows = ReadBom(folder, out settings);
            string path = Path.Combine(folder, "bom.xlsx");

            Assert.True(new BomExportOperations().Export(rows, settings.BomColumns, path).Ok);

            using (ZipArchive zip = ZipFile.OpenRead(path))
            {
                XDocument sheet = Part(zip, "xl/worksheets/sheet1.xml");
                Assert.False(Cells(sheet).ContainsKey("A2")); // the picture column holds no text
                // The drawing element's only attribute is its relationship id, which is resolved
                // through the sheet's rels part.
                string drawingId = sheet.Root.Element(Sheet + "drawing").Attributes().Single().Value;
                Assert.Equal("../drawings/drawing1.xml", Part(zip, "xl/worksheets/_rels/sheet1.xml.rels")
                    .Descendants(Rel + "Relationship").Single(r => (string)r.Attribute("Id") == drawingId).Attribute("Target").Value);

                var anchors = Part(zip, "xl/drawings/drawing1.xml").Descendants(Xdr + "oneCellAnchor").ToList();
                // Anchor rows are zero-based, so 1 and 2 are the first two data rows below the
                // header, both in column 0 (A).
                Assert.Equal(new[] { "0:1", "0:2" }, anchors.Select(a => a.Descendants(Xdr + "col").Single().Value + ":" + a.Descendants(Xdr + "row").Single().Value));
                var media = Part(zip, "xl/drawings/_rels/drawing1.xml.rels").Descendants(Rel + "Relationship")
                    .ToDictionary(r => (string)r.Attribute("Id"), r => (string)r.Attribute("Target"));
                for (int i = 0; i < rows.Count; i++)
                {
                    // The embed attribute lives in the office relationships namespace, not the
                    // drawing namespace.
                    XNamespace r = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
                    string embed = (string)anchors[i].Descendants().Single(e => e.Name.LocalName == "blip").Attribute(r + "embed");
                    // Media targets are relative to xl/drawings; stripping "../" and prefixing
                    // "xl/" gives the zip entry name.
                    byte[] png = Bytes(zip, "xl/" + media[embed].Replace("../", ""));
                    Assert.Equal(rows[i].Thumbnail.PngBytes, png);
                    // Each embedded picture must match the row's thumbnail bytes exactly and
                    // decode to an image 64 pixels high.
                    using (var image = Image.FromStream(new MemoryStream(png))) Assert.Equal(64, image.Height);
                }
                // Every data row is marked with a custom height; only the header row is skipped.
                Assert.All(sheet.Descendants(Sheet + "row").Skip(1), row => Assert.Equal("1", (string)row.Attribute("customHeight")));
                // The package must declare a content type for the png extension.
                Assert.Contains(Part(zip, "[Content_Types].xml").Root.Elements(), e => (string)e.Attribute("Extension") == "png");
            }
        }

        [Fact]
        public void Export_RefusesAnEmptyBomOrNoVisibleColumn_AndWritesNoFile()
        {
            string path = Path.Combine(AddInSession.NewFolder(), "bom.xlsx");
            var row = new BomRow { PartNumber = "P-1", Quantity = 1 };
            BomColumn hidden = new BomColumn { Field = "PartNumber", Visible = false };

            // An empty row list is refused even with the default columns.
            Assert.False(new BomExportOperations().Export(new List<BomRow>(), BomColumn.CreateDefaults(), path).Ok);
            // A BOM with rows but no visible column is refused too.
            Assert.False(new BomExportOperations().Export(new[] { row }, new[] { hidden }, path).Ok);
            // Neither refused call may leave a file behind.
            Assert.False(File.Exists(path));
        }
    }
}
