/*
 * Checks where manufacturing, single and batch exports put their files and how they name them,
 * using documents written as small key=value text files into a fresh folder. The constructor
 * points XDG_CONFIG_HOME into that folder and writes a sheet-metal plate and rib, a bracket part
 * with its drawing, and an assembly holding two plates, one rib and one bracket, so quantities and
 * thicknesses are known. Each test opens Frame.iam or scans the folder through a shared
 * Inventor.Application and compares exported paths with paths built by In from the same folder.
 * Laser options are parsed from a settings.ini written on demand.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BrareTro.Backend;
using BrareTro.Settings;
using Xunit;

namespace BrareTro.Tests
{
    public class ExportNamingTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder and its
        /// own application object.
        /// </summary>
        private readonly string _folder = AddInSession.NewFolder();
        private readonly Inventor.Application _app = new Inventor.Application();

        public ExportNamingTests()
        {
            // Sets XDG_CONFIG_HOME for the whole process to a config folder inside this test's
            // folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_folder, "config"));
            Write("Plate.ipt", "kind=sheetmetal", "sheetmetal.thickness=2 mm", "flat.width=120", "flat.length=80",
                "prop.Design Tracking Properties.Part Number=PL-7", "prop.Design Tracking Properties.Material=S235");
            Write("Rib.ipt", "kind=sheetmetal", "sheetmetal.thickness=1.5 mm", "flat.width=60", "flat.length=40");
            Write("Bracket.ipt", "kind=part", "range.min=0 0 0", "range.max=40 30 20", "prop.Design Tracking Properties.Part Number=BR-1");
            // The drawing's single view references Bracket.ipt, which makes the bracket the only
            // part with a drawing.
            Write("Bracket.idw", "kind=drawing", "sheet.1.name=Sheet", "view.1.file=Bracket.ipt", "view.1.position=150 100");
            // Plate appears twice, giving it quantity 2 in the laser file names and texts; Rib and
            // Bracket appear once.
            Write("Frame.iam", "kind=assembly", "occ.1.file=Plate.ipt", "occ.2.file=Plate.ipt", "occ.3.file=Rib.ipt", "occ.4.file=Bracket.ipt");
        }

        private string Write(string name, params string[] lines)
        {
            // Creates any subfolder in a relative name first, so names such as sub/Deep.ipt or
            // Manufacturing/STEP/Bracket.stp can be written.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(_folder, name)));
            return AddInSession.WriteDocument(_folder, name, lines);
        }

        private string In(params string[] parts)
        {
            return Path.Combine(new[] { _folder }.Concat(parts).ToArray());
        }

        private Inventor.Document OpenFrame()
        {
            return _app.Documents.Open(In("Frame.iam"));
        }

        private LaserExportOptions Laser(params string[] lines)
        {
            // Each call overwrites settings.ini with a [Laser] section followed by the given
            // key=value lines.
            string ini = Write("settings.ini", new[] { "[Laser]" }.Concat(lines).ToArray());
            return LaserExportOptions.From(ShellSettings.Load(ini));
        }

        private static ManufacturingRow Row(ManufacturingReport report, string name)
        {
            // Single throws unless exactly one row has the name, so the tests also check that
            // Plate's two occurrences merge into one row.
            return report.Rows.Single(r => r.Name == name);
        }

        [Fact]
        public void ManufacturingRun_WritesEachJobIntoItsFolderBesideTheAssembly_NamedAfterTheModelFileNotThePartNumber()
        {
            Inventor.Document frame = OpenFrame();
            var manufacturing = new ManufacturingExportOperations(_app);
            // With no output folder configured, the root is a Manufacturing folder beside the
            // assembly file.
            string root = manufacturing.ResolveOutputRoot(frame);
            Assert.Equal(In("Manufacturing"), root);

            // Each job is run separately on the same root, and each returns its own report with
            // the paths written per row.
            OperationResult<ManufacturingReport> step = manufacturing.Run(ManufacturingJob.Step, frame, root);
            OperationResult<ManufacturingReport> pdf = manufacturing.Run(ManufacturingJob.Pdf, frame, root);

            Assert.Equal("STEP: 1 written, 3 not applicable.", step.Message); // the assembly and the two sheet-metal parts
            Assert.Equal(In("Manufacturing", "STEP", "Bracket.stp"), Row(step.Value, "Bracket").Step);
            // Only one file lands in the STEP folder, and it is named after the model file, not
            // after the part number BR-1.
            Assert.Equal(new[] { "Bracket.stp" }, Directory.GetFiles(In("Manufacturing", "STEP")).Select(Path.GetFileName));
            // ISO-10303-21; is the opening line of a STEP Part 21 file.
            Assert.StartsWith("ISO-10303-21;", File.ReadAllText(Row(step.Value, "Bracket").Step));

            Assert.Equal("PDF: 1 written, 3 not applicable.", pdf.Message); // only the part with a drawing
            Assert.Equal(In("Manufacturing", "PDF", "Bracket.pdf"), Row(pdf.Value, "Bracket").Pdf);
            Assert.Contains("Bracket.idw", File.ReadAllText(Row(pdf.Value, "Bracket").Pdf)); // made from the drawing
        }

        [Fact]
        public void LaserRun_PutsEachFlatPatternInItsThicknessFolder_WithTheSuffixes_AndTheTextUnderTheOutline()
        {
            Inventor.Document frame = OpenFrame();
            LaserExportOptions laser = Laser("Method=ThicknessFolders", "SuffixThickness=true", "SuffixQuantity=true",
                "TextPartNumber=true", "TextMaterial=true", "TextThickness=true", "TextQuantity=true");
            string root = In("out");

            // The null argument sits between the root and the laser options; the run uses the
            // options read from settings.ini.
            OperationResult<ManufacturingReport> run = new ManufacturingExportOperations(_app).Run(ManufacturingJob.Dxf, frame, root, null, laser);

            Assert.True(run.Ok, run.Message);
            // Plate's 2 mm thickness names both its folder and its suffix, and its two occurrences
            // give _2pcs.
            string plate = In("out", "DXF", "2mm", "Plate_2mm_2pcs.dxf");
            Assert.Equal(plate, Row(run.Value, "Plate").Dxf);
            Assert.Equal(In("out", "DXF", "1.5mm", "Rib_1.5mm_1pcs.dxf"), Row(run.Value, "Rib").Dxf);
            Assert.Null(Row(run.Value, "Bracket").Dxf);
            // Only the two sheet-metal parts get DXF files; the bracket gets none.
            Assert.Equal(2, Directory.GetFiles(In("out", "DXF"), "*", SearchOption.AllDirectories).Length);

            string[] lines = File.ReadAllLines(plate);
            // Finds each layer code 8 followed by IV_OUTER_PROFILE and parses the values three and
            // seven lines further down as the x values of that outline entity's ends; their
            // minimum and maximum must span 0 to the 120 flat width.
            var outline = Enumerable.Range(0, lines.Length - 1).Where(i => lines[i].Trim() == "8" && lines[i + 1] == "IV_OUTER_PROFILE")
                .SelectMany(i => new[] { 3, 7 }.Select(k => double.Parse(lines[i + k], CultureInfo.InvariantCulture))).ToList();
            Assert.Equal(new[] { 0.0, 120.0 }, new[] { outline.Min(), outline.Max() }); // x of the 120 x 80 flat pattern
            // For each TEXT entity, the first later line that trims to 1 is taken as its group
            // code 1, and the line after it holds the string; the four texts must come out in this
            // order.
            var texts = Enumerable.Range(0, lines.Length - 1).Where(i => lines[i] == "TEXT")
                .Select(i => Array.FindIndex(lines, i, l => l.Trim() == "1")).Select(i => lines[i + 1]).ToList();
            Assert.Equal(new[] { "DRAWING NO: PL-7", "MATERIAL: S235", "THICKNESS: 2 mm", "QTY: 2" }, texts);
        }

        [Fact]
        public void ExistingFiles_AreFoundByTheReportUnderTheirSuffixedNames_AndReplacedByTheNextExport()
        {
            Inventor.Document frame = OpenFrame();
            var manufacturing = new ManufacturingExportOperations(_app);
            string root = In("Manufacturing");
            // Files with stale contents are written before the report to look like an earlier
            // export under the suffixed names.
            string stale = Write(Path.Combine("Manufacturing", "STEP", "Bracket.stp"), "stale");
            string laser = Write(Path.Combine("Manufacturing", "DXF", "2mm", "Plate_2mm_2pcs.dxf"), "stale");
            // Ribbon.dxf begins with Rib's name, so leaving Rib without a DXF requires whole-name
            // matching.
            Write(Path.Combine("Manufacturing", "DXF", "Ribbon.dxf"), "another part's");

            OperationResult<ManufacturingReport> found = manufacturing.BuildReport(frame, root);

            Assert.Equal(stale, Row(found.Value, "Bracket").Step);
            Assert.Equal(laser, Row(found.Value, "Plate").Dxf);
            Assert.Null(Row(found.Value, "Rib").Dxf); // Ribbon.dxf is not Rib's

            Assert.True(manufacturing.Run(ManufacturingJob.Step, frame, root).Ok);
            // The STEP run writes to the same path the report found, so the old file now starts
            // with a STEP header.
            Assert.StartsWith("ISO-10303-21;", File.ReadAllText(stale)); // overwritten in place
        }

        [Fact]
        public void SingleExport_NamesEachFileAfterTheModel_InTheFolderOfItsKind()
        {
            // Adds a drawing with a flat view of Rib.ipt before the frame is opened; the rib's DXF
            // is expected to come from it and to land directly in the DXF folder, with no
            // thickness folder and no suffix.
            Write("Rib_LASER.idw", "kind=drawing", "view.1.file=Rib.ipt", "view.1.flat=true");
            Inventor.Document frame = OpenFrame();
            var single = new SingleExportOperations(_app);
            string output = single.ResolveOutputFolder(frame);
            List<SingleExportItem> items = single.Survey(frame).Value;
            SingleExportItem bracket = items.Single(i => i.Name == "Bracket.ipt");
            SingleExportItem plate = items.Single(i => i.Name == "Plate.ipt");
            SingleExportItem rib = items.Single(i => i.Name == "Rib.ipt");
            // Only the quantity suffix is on, so Plate's file keeps its 2mm folder but gets no
            // thickness suffix.
            LaserExportOptions laser = Laser("Method=ThicknessFolders", "SuffixQuantity=true");

            Assert.Equal(In("Manufacturing", "STEP", "Bracket.stp"), single.ExportStp(bracket, output).Value);
            Assert.Equal(In("Manufacturing", "STL", "Bracket.stl"), single.ExportStl(bracket, output).Value);
            Assert.Equal(In("Manufacturing", "PDF", "Bracket.pdf"), single.ExportPdf(bracket, output).Value);
            // The 3D PDF shares the PDF folder and is told apart from the drawing PDF by its _3D
            // suffix.
            Assert.Equal(In("Manufacturing", "PDF", "Bracket_3D.pdf"), single.Export3dPdf(bracket, output).Value);
            Assert.Equal(In("Manufacturing", "DXF", "2mm", "Plate_2pcs.dxf"), single.ExportDxf(plate, output, laser).Value);
            Assert.Equal(In("Manufacturing", "DXF", "Rib.dxf"), single.ExportDxf(rib, output, laser).Value); // from its laser drawing
            Assert.Contains("Bracket.idw", File.ReadAllText(In("Manufacturing", "PDF", "Bracket.pdf"))); // the drawing, not the model
        }

        [Fact]
        public void BatchExport_WritesOneFileAPieceIntoTheOutputFolder_FromTheKindsTheFormatTakes()
        {
            Write(Path.Combine("sub", "Deep.ipt"), "kind=part", "range.min=0 0 0", "range.max=10 10 10");
            Write(Path.Combine("sub", "Deep.idw"), "kind=drawing", "view.1.file=Deep.ipt");
            var batch = new BatchExportOperations(_app);

            // The last argument decides whether subfolders are included: false leaves sub/Deep.ipt
            // out of the STEP run, and true brings sub/Deep.idw into the DXF run.
            BatchExportReport step = batch.Run(BatchFormat.Step, _folder, In("step"), false);
            BatchExportReport dxf = batch.Run(BatchFormat.Dxf, _folder, In("dxf"), true);

            // Unlike the manufacturing run, every top-level part and the assembly get a STEP file,
            // the sheet-metal parts included.
            Assert.Equal(new[] { "Bracket.ipt", "Frame.iam", "Plate.ipt", "Rib.ipt" }, step.Succeeded);
            Assert.Equal(new[] { "Bracket.stp", "Frame.stp", "Plate.stp", "Rib.stp" },
                Directory.GetFiles(In("step")).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            // DXF output follows the drawings: Bracket.idw and sub/Deep.idw give Bracket.dxf and
            // Deep.dxf, while the models give none.
            Assert.Equal(new[] { "Bracket.dxf", "Deep.dxf" }, Directory.GetFiles(In("dxf")).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            Assert.Equal("2 exported, 0 failed.", dxf.Summarize());
            Assert.Equal(0, _app.Documents.Count); // what the batch opened is closed again
        }

        // ------------------------------------------------------------------ batch export, same names

        [Fact]
        public void BatchExport_TwoSubfoldersHoldingOneName_WritesOneAndReportsTheOther()
        {
            Write(Path.Combine("a", "Same.ipt"), "kind=part", "range.min=0 0 0", "range.max=10 10 10");
            Write(Path.Combine("b", "Same.ipt"), "kind=part", "range.min=0 0 0", "range.max=20 20 20");

            // With subfolders included, a/Same.ipt and b/Same.ipt would both write Same.stp; one
            // is exported and the other is reported as failed, with its message led by the file
            // name and an em dash.
            BatchExportReport report = new BatchExportOperations(_app).Run(BatchFormat.Step, _folder, In("step"), true);

            Assert.Single(report.Succeeded, "Same.ipt");
            Assert.Single(report.Failed, f => f.StartsWith("Same.ipt — ", StringComparison.Ordinal));
            // Five exported are the four top-level models plus one Same.ipt.
            Assert.Equal("5 exported, 1 failed.", report.Summarize());
        }
    }
}
