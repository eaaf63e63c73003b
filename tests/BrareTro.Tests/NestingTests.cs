/*
 * Tests the layout and export of flat patterns onto sheets. NestingArranger.AlignToBaseline is
 * given part widths and heights in cm, with the gap and label band, and its placements are checked
 * for order, spacing and bounds. NestingReport.Summarize is checked on a report built by hand. Run
 * is driven end to end on part and assembly files written to a temp folder. The DWG files it
 * writes are parsed back by Outlines to measure the laid-out views in mm.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BrareTro.Backend;
using Xunit;

namespace BrareTro.Tests
{
    public class NestingTests
    {
        /// <summary>
        /// Gap and band come from the production constants, so the expected geometry follows any
        /// change to them.
        /// </summary>
        private const double Gap = NestingExportOperations.GapCm;
        private const double Band = NestingExportOperations.LabelBandCm;

        /// <summary>
        /// A placement holds a centre and a width, so its edges are derived. A 30 cm part centred
        /// at 20 spans 5 to 35.
        /// </summary>
        private static double Left(NestingPlacement p) { return p.CentreXCm - p.WidthCm / 2; }
        private static double Right(NestingPlacement p) { return p.CentreXCm + p.WidthCm / 2; }

        [Fact]
        public void AlignToBaseline_PutsThePartsInOrderOnOneBaseLine_GapApart_InsideTheSheet()
        {
            // Widths and heights are paired by position, and the third part has zero height.
            NestingLayout layout = NestingArranger.AlignToBaseline(new[] { 30.0, 30.0, 4.0 }, new[] { 10.0, 25.0, 0.0 }, Gap, Band);

            Assert.Equal(new[] { 0, 1, 2 }, layout.Placements.Select(p => p.Index));
            Assert.Equal(Gap + Band, layout.BaselineCm, 9); // the label band lies under the line, above the margin
            foreach (NestingPlacement p in layout.Placements)
            {
                Assert.Equal(layout.BaselineCm, p.LabelTopCm, 9); // every part stands on the line
                // The 1e-9 tolerances absorb floating-point rounding in the sums of gaps and
                // sizes.
                Assert.True(p.CentreYCm + p.HeightCm / 2 <= layout.TotalHeightCm - Gap + 1e-9);
            }
            Assert.Equal(0.1, layout.Placements[2].HeightCm, 9); // a part with no height still takes room
            Assert.True(Left(layout.Placements[0]) >= Gap);
            for (int i = 1; i < layout.Placements.Count; i++)
                Assert.True(Left(layout.Placements[i]) - Right(layout.Placements[i - 1]) >= Gap - 1e-9);
            Assert.True(Right(layout.Placements.Last()) <= layout.TotalWidthCm);
            // The tallest part, 25 cm, sets the sheet height: the bottom gap, the label band, the
            // part, then the top gap.
            Assert.Equal(25.0 + Gap + Band + Gap, layout.TotalHeightCm, 9);
            // Empty input gives an empty layout rather than an exception.
            Assert.Empty(NestingArranger.AlignToBaseline(new double[0], new double[0], Gap, Band).Placements);
        }

        [Fact]
        public void AlignToBaseline_KeepsTheGapToTheRightEdgeOfTheSheet()
        {
            NestingLayout layout = NestingArranger.AlignToBaseline(new[] { 20.0, 20.0 }, new[] { 5.0, 5.0 }, Gap, Band);

            Assert.True(layout.TotalWidthCm - Right(layout.Placements.Last()) >= Gap - 1e-9);
        }

        [Fact]
        public void Summarize_CountsTheWrittenSheets_PartsAndPieces_AndNamesSkipsAndProblemsOnlyWhenThereAreAny()
        {
            var report = new NestingReport();
            report.Sheets.Add(new NestedSheet { TargetPath = "/out/F_t2mm.dwg", PartCount = 2, TotalPieces = 5 });
            report.Sheets.Add(new NestedSheet { PartCount = 1, TotalPieces = 2 }); // not written
            // Only a sheet with a TargetPath counts as a written DWG, yet the parts and pieces of
            // both sheets add up: 1 DWG, 2 + 1 = 3 parts, 5 + 2 = 7 pieces.
            Assert.Equal("1 DWG (3 part(s), 7 piece(s))", report.Summarize());

            // The skip and problem clauses appear only once their counts are above zero.
            report.SkippedNotSheetMetal = 2;
            report.Problems.Add("a");
            Assert.Equal("1 DWG (3 part(s), 7 piece(s)), 2 non-sheet-metal component(s) skipped, 1 problem(s)", report.Summarize());
        }

        // The outlines (mm) of the flat views in a stand-in DWG: four LINEs on IV_OUTER_PROFILE each.
        private static List<double[]> Outlines(string dwg, out List<string> texts)
        {
            string[] lines = File.ReadAllLines(dwg).Skip(1).ToArray(); // the DWG version tag
            var points = new List<double[]>();
            texts = new List<string>();
            string entity = null;
            // The file is read as alternating code and value lines. entity keeps the type named
            // after the last "0" code, so the pairs that follow are attributed to it.
            for (int i = 0; i + 1 < lines.Length; i += 2)
            {
                if (lines[i].Trim() == "0") entity = lines[i + 1];
                // For a LINE on the outer-profile layer, fixed offsets from its "0" line pick out
                // the layer name and four coordinates. The coordinates are used below as x1, y1,
                // x2, y2.
                if (entity == "LINE" && lines[i].Trim() == "0" && lines[i + 3] == "IV_OUTER_PROFILE")
                    points.Add(new[] { 5, 7, 11, 13 }.Select(k => double.Parse(lines[i + k], CultureInfo.InvariantCulture)).ToArray());
                // Each text value of a TEXT entity is collected in file order.
                if (entity == "TEXT" && lines[i].Trim() == "1") texts.Add(lines[i + 1]);
            }
            // Each run of four consecutive lines is taken as one view and reduced to its left,
            // bottom and right edges. Views are sorted left to right, and leftover lines beyond a
            // multiple of four are dropped.
            return Enumerable.Range(0, points.Count / 4).Select(r => points.Skip(4 * r).Take(4).ToList())
                .Select(s => new[] { s.Min(p => Math.Min(p[0], p[2])), s.Min(p => Math.Min(p[1], p[3])), s.Max(p => Math.Max(p[0], p[2])) })
                .OrderBy(r => r[0]).ToList();
        }

        [Fact]
        public void Run_WritesOneSheetPerThickness_SkipsWhatIsNotSheetMetal_AndLaysTheFlatPatternsGapApart()
        {
            string folder = AddInSession.NewFolder();
            // Settings for the run are looked up under the test's own folder rather than the
            // user's configuration.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(folder, "config"));
            // A is 2 mm thick with a stored flat size of 300 by 100.
            AddInSession.WriteDocument(folder, "A.ipt", "kind=sheetmetal", "sheetmetal.thickness=2 mm", "flat.width=300", "flat.length=100");
            // B has no stored flat size, only a range box of 125 × 250 × 2. The test expects its
            // flat pattern to be created during the run and reported as a problem.
            AddInSession.WriteDocument(folder, "B.ipt", "kind=sheetmetal", "sheetmetal.thickness=2 mm", "range.min=0 0 0", "range.max=125 250 2");
            AddInSession.WriteDocument(folder, "C.ipt", "kind=sheetmetal", "sheetmetal.thickness=3 mm", "flat.width=40", "flat.length=50",
                "prop.Design Tracking Properties.Part Number=C-300");
            // D is a plain part, so it is counted as skipped.
            AddInSession.WriteDocument(folder, "D.ipt", "kind=part", "range.min=0 0 0", "range.max=10 10 10");
            AddInSession.WriteDocument(folder, "E.ipt", "kind=sheetmetal", "sheetmetal.thickness=5 mm", "flat.width=40", "flat.length=50");
            // A is placed twice, giving 2 pieces. Occurrence 6 is suppressed and 7 is reference
            // only, so E must not give a 5 mm sheet.
            string frame = AddInSession.WriteDocument(folder, "Frame.iam", "kind=assembly",
                "occ.1.file=A.ipt", "occ.2.file=A.ipt", "occ.3.file=B.ipt", "occ.4.file=C.ipt", "occ.5.file=D.ipt",
                "occ.6.file=E.ipt", "occ.6.suppressed=true", "occ.7.file=E.ipt", "occ.7.bom=reference");
            var app = new Inventor.Application();
            Inventor.Document assembly = app.Documents.Open(frame);
            string output = Path.Combine(folder, "out");

            OperationResult<NestingReport> run = new NestingExportOperations(app).Run(assembly, output);

            Assert.True(run.Ok, run.Message);
            NestingReport report = run.Value;
            string nesting = Path.Combine(output, "NESTING");
            Assert.Equal(nesting, report.OutputFolder);
            // Sheets come in order of thickness. The 2 mm sheet holds A and B (2 parts, 2 + 1 = 3
            // pieces), and the 3 mm sheet holds C.
            Assert.Equal(new[] { 2.0, 3.0 }, report.Sheets.Select(s => s.ThicknessMm));
            Assert.Equal(new[] { 2, 1 }, report.Sheets.Select(s => s.PartCount));
            Assert.Equal(new[] { 3, 1 }, report.Sheets.Select(s => s.TotalPieces));
            // Each file is named from the assembly name and the thickness, inside the NESTING
            // folder.
            Assert.Equal(new[] { Path.Combine(nesting, "Frame_t2mm.dwg"), Path.Combine(nesting, "Frame_t3mm.dwg") },
                report.Sheets.Select(s => s.TargetPath));
            Assert.Equal(1, report.SkippedNotSheetMetal);
            Assert.Equal(new[] { "B: flat pattern created — the open part is now modified" }, report.Problems);
            Assert.Equal("2 DWG (3 part(s), 4 piece(s)), 1 non-sheet-metal component(s) skipped, 1 problem(s)", run.Message);

            List<string> texts;
            List<double[]> outlines = Outlines(report.Sheets[0].TargetPath, out texts);
            Assert.Equal(2, outlines.Count);
            Assert.Equal(300.0, outlines[0][2] - outlines[0][0], 6); // A, the widest, first
            Assert.Equal(250.0, outlines[1][2] - outlines[1][0], 6); // B, unfolded from its range box
            // Gap and band are in cm but the DWG is in mm, hence the factor of 10.
            Assert.True(outlines[0][0] >= Gap * 10);
            Assert.True(outlines[1][0] - outlines[0][2] >= Gap * 10);
            Assert.All(outlines, o => Assert.Equal((Gap + Band) * 10, o[1], 6)); // on the base line
            // Each view is labelled with its name and then its piece count. C below is labelled by
            // its Part Number property, not its file name.
            Assert.Equal(new[] { "A", "2 pcs", "B", "1 pcs" }, texts);
            Outlines(report.Sheets[1].TargetPath, out texts);
            Assert.Equal(new[] { "C-300", "1 pcs" }, texts);
        }
    }
}
