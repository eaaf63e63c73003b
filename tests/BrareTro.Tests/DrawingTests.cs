/*
 * Exercises the drawing backend end to end against the host's example models, copied into a fresh
 * temporary folder for every test. Each test opens a model through the host application, asks
 * AutoDrawingOperations or BatchDrawingOperations to build or change a drawing, and then checks
 * the result. The checks read back either the report, the saved drawing's key=value lines (grouped
 * by prefixes such as "view.", "dim." and "note."), or the reopened drawing's sheets, views and
 * balloons. Some models are written on the spot with AddInSession.WriteDocument to reach cases the
 * examples lack.
 */
using System;
using System.IO;
using System.Linq;
using BrareTro.Backend;
using BrareTro.Backend.AutoDrawing;
using BrareTro.Settings;
using Xunit;

namespace BrareTro.Tests
{
    /// <summary>
    /// The drawing backend on the host's example models (a plate, a sheet-metal bracket, the frame
    /// assembly holding them), copied to a temp folder, with the host's drawing template.
    /// </summary>
    public class DrawingTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder and can
        /// freely mutate _options (TemplatePath, Overwrite) without affecting the others.
        /// </summary>
        private readonly string _folder = AddInSession.NewFolder();
        private readonly Inventor.Application _app = new Inventor.Application();
        private readonly AutoDrawingOptions _options;

        public DrawingTests()
        {
            // Points the settings lookup at a config folder inside the temp folder, so the user's
            // real settings never shape the options.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_folder, "config"));
            // Copies the example models so drawings written beside them land in the temp folder
            // rather than in the repository.
            foreach (string example in Directory.GetFiles(Path.Combine(LicenceTests.Repo, "stubs/InventorHost/Examples")))
                File.Copy(example, Path.Combine(_folder, Path.GetFileName(example)));
            // The settings file is looked up inside the temp folder; the template is the
            // repository's standard drawing template.
            _options = AutoDrawingOptions.From(ShellSettings.Load(Path.Combine(_folder, "settings.ini")),
                Path.Combine(LicenceTests.Repo, "stubs/InventorHost/Templates/Standard.idw"));
        }

        private string In(string fileName)
        {
            return Path.Combine(_folder, fileName);
        }

        /// <summary>
        /// Returns the lines of a saved file that start with prefix, compared ordinally; for
        /// example "dim." selects every dimension key. An empty array means the drawing holds none
        /// of that kind.
        /// </summary>
        private static string[] Keys(string file, string prefix)
        {
            return File.ReadAllLines(file).Where(l => l.StartsWith(prefix, StringComparison.Ordinal)).ToArray();
        }

        [Theory]
        [InlineData("Bracket.ipt", DrawingKind.SheetMetal)]
        [InlineData("Plate.ipt", DrawingKind.Plate)]
        [InlineData("Frame.iam", DrawingKind.Assembly)]
        public void Create_WritesTheDrawingBesideTheModel_WithItsViewsAndDimensions(string model, DrawingKind kind)
        {
            // Goes through InventorBackend to check that its AutoDrawing member is wired to a
            // working AutoDrawingOperations.
            AutoDrawingOperations drawings = new InventorBackend(_app).AutoDrawing;
            OperationResult<AutoDrawingReport> result = drawings.Create(_app.Documents.Open(In(model)), _options);

            Assert.True(result.Ok, result.Message);
            string idw = Path.ChangeExtension(In(model), "idw");
            // The drawing is named after the model with the extension changed, e.g. Plate.ipt
            // gives Plate.idw in the same folder.
            Assert.Equal(idw, result.Value.DrawingPath);
            Assert.Equal(kind, result.Value.Kind);
            Assert.NotEmpty(Keys(idw, "sheet."));
            // At least one view line must end in ".file=" plus the model's file name, showing the
            // view references the opened model.
            Assert.Contains(Keys(idw, "view."), l => l.EndsWith(".file=" + model, StringComparison.Ordinal));
            Assert.False(string.IsNullOrWhiteSpace(result.Value.Summarize()));
            Assert.DoesNotContain(result.Value.Findings, f => f.Level == RuleLevel.Error);
            // Dimensions are only required for parts; the assembly drawing may have none.
            if (kind != DrawingKind.Assembly) Assert.NotEmpty(Keys(idw, "dim."));
            // The side view is projected from the main view and keeps its scale when the layout changes the main view's.
            Assert.Equal(Keys(idw, "view.1.scale=").Single().Split('=')[1], Keys(idw, "view.2.scale=").Single().Split('=')[1]);

            // _options.Overwrite is not set, so drawing the same model a second time must fail
            // with a message rather than replace the existing file.
            OperationResult<AutoDrawingReport> again = drawings.Create(_app.Documents.Open(In(model)), _options);
            Assert.False(again.Ok);
            Assert.Contains("already exists", again.Message);
        }

        [Fact]
        public void Create_APartTurnedOnTheSheet_ProjectsItsSideViewFromTheTurnedMainView()
        {
            // Seen along its thickness the plate stands 240 tall: the builder turns the main view a quarter.
            OperationResult<AutoDrawingReport> result = new AutoDrawingOperations(_app).Create(_app.Documents.Open(Plate240()), _options);

            Assert.True(result.Ok, result.Message);
            // The drawing is reopened through the host so the test can read view rotation and
            // height as live properties.
            var views = ((Inventor.DrawingDocument)_app.Documents.Open(In("Plate240.idw"))).Sheets[1].DrawingViews;
            // A quarter turn, π/2, compared to six decimal places.
            Assert.Equal(Math.PI / 2, views[1].Rotation, 6);
            // Equal heights show the side view was projected from the turned main view and lined
            // up with it.
            Assert.Equal(views[1].Height, views[2].Height, 6);

            // A U channel turned so: its side view looks along the bends, and that profile notes their radius.
            Assert.True(new AutoDrawingOperations(_app).Create(_app.Documents.Open(UChannel()), _options).Ok);
            // The radius dimension's key has the form dim.N.text=R4.0; splitting on '.' takes N,
            // which the next line uses to find that dimension's first intent.
            string[] dims = Keys(In("UChannel.idw"), "dim.");
            string radius = dims.Single(l => l.EndsWith(".text=R4.0", StringComparison.Ordinal)).Split('.')[1];
            // The first intent's value must start with "2|", tying the radius dimension to the
            // second view, the side view projected from the turned main view.
            Assert.StartsWith("dim." + radius + ".intent1=2|", dims.Single(l => l.StartsWith("dim." + radius + ".intent1=", StringComparison.Ordinal)));
        }

        [Fact]
        public void Create_APlate_LocatesItsHoles_AndNotesItsThickness_FinishingEveryStep()
        {
            OperationResult<AutoDrawingReport> result = new AutoDrawingOperations(_app).Create(_app.Documents.Open(Plate240()), _options);

            Assert.True(result.Ok, result.Message);
            // DIM-28 is the completeness rule for hole locations; its absence means every hole on
            // Plate240 was located.
            Assert.DoesNotContain(result.Value.Findings, f => f.Id == "DIM-28");
            // A dimension line carrying "|center @" shows a dimension attached at a hole centre.
            Assert.Contains(Keys(In("Plate240.idw"), "dim."), l => l.Contains("|center @"));
            // The thickness note must name 15 mm, the plate's Z extent.
            Assert.Contains(Keys(In("Plate240.idw"), "note."), l => l.Contains(".text=") && l.Contains(" 15 mm"));
            // An empty Notes list means no step of the drawing build reported it could not finish.
            Assert.Empty(result.Value.Notes);
        }

        /// <summary>A 240 x 160 x 15 plate with four Ø12 holes near its corners and a Ø50 one in the middle.</summary>
        private string Plate240()
        {
            // The twelve lines are the box edges at z 0 and z 15 plus the four verticals. The
            // circles lie on the top face (z 15) with radius 6 (Ø12) at the corners and radius 25
            // (Ø50) at (120, 80).
            return AddInSession.WriteDocument(_folder, "Plate240.ipt", "kind=part", "range.min=0 0 0", "range.max=240 160 15",
                "volume=539762", "mass=4.237",
                "curve.1=line 0 0 0 240 0 0", "curve.2=line 240 0 0 240 160 0", "curve.3=line 240 160 0 0 160 0", "curve.4=line 0 160 0 0 0 0",
                "curve.5=line 0 0 15 240 0 15", "curve.6=line 240 0 15 240 160 15", "curve.7=line 240 160 15 0 160 15", "curve.8=line 0 160 15 0 0 15",
                "curve.9=line 0 0 0 0 0 15", "curve.10=line 240 0 0 240 0 15", "curve.11=line 240 160 0 240 160 15", "curve.12=line 0 160 0 0 160 15",
                "curve.13=circle 20 20 15 6|hole", "curve.14=circle 220 20 15 6|hole", "curve.15=circle 20 140 15 6|hole",
                "curve.16=circle 220 140 15 6|hole", "curve.17=circle 120 80 15 25|hole");
        }

        /// <summary>A U channel 200 long, 60 wide and 40 high, bent up from 3 mm sheet about two R4 bends.</summary>
        private string UChannel()
        {
            // Entries already carrying '=' are document keys, and the list starts with 12 of them.
            // The bent edges in the flat pattern lie at y 37.18 and 91.53 across a flat length of
            // 128.71.
            var lines = new System.Collections.Generic.List<string> { "kind=sheetmetal", "sheetmetal.thickness=3 mm",
                "feature.1=Face1|face", "feature.2=Flange1|flange", "range.min=0 0 0", "range.max=200 60 40", "volume=77566", "faces=14",
                "flat.width=200", "flat.length=128.71", "flat.curve.1=line 0 37.18 0 200 37.18 0|bendup", "flat.curve.2=line 0 91.53 0 200 91.53 0|bendup" };
            // The profile (y z) at both ends, its bends' arcs about X, and its corners along X.
            foreach (int x in new[] { 0, 200 })
            {
                // Each entry reads "y1 z1 y2 z2" and becomes a line at constant x. For example, "7
                // 0 53 0" is the outer bottom from y 7 to y 53 at z 0 (inner bottom at z 3), and
                // the walls run from z 7 up to z 40.
                foreach (string[] n in new[] { "7 0 53 0", "7 3 53 3", "0 7 0 40", "3 7 3 40", "0 40 3 40", "60 7 60 40", "57 7 57 40", "57 40 60 40" }.Select(l => l.Split(' ')))
                    lines.Add($"line {x} {n[0]} {n[1]} {x} {n[2]} {n[3]}");
                // Each arc reads "centre y, centre z, radius, start angle, end angle" about axis
                // (1,0,0): an inner R4 and an outer R7 (4 plus the 3 mm thickness) per bend.
                foreach (string arc in new[] { "7 7 4 180 270", "7 7 7 180 270", "53 7 4 270 360", "53 7 7 270 360" })
                    lines.Add($"arc {x} {arc} 1 0 0|bendup");
            }
            // These are the twelve profile corners joined along the channel's 200 mm length.
            foreach (string yz in new[] { "0 7", "3 7", "7 0", "7 3", "53 0", "53 3", "57 7", "60 7", "0 40", "3 40", "57 40", "60 40" })
                lines.Add($"line 0 {yz} 200 {yz}");
            // Key-less lines are numbered by their list index. The first generated curve becomes
            // curve.12, and the 8 lines and 4 arcs at each end plus 12 long edges run up to
            // curve.47.
            return AddInSession.WriteDocument(_folder, "UChannel.ipt", lines.Select((l, i) => l.Contains("=") ? l : "curve." + i + "=" + l).ToArray());
        }

        [Fact]
        public void Create_WithoutATemplate_SaysSo()
        {
            // The template path points at a file that was never created, so Create must stop
            // before writing anything.
            _options.TemplatePath = In("missing.idw");
            OperationResult<AutoDrawingReport> result = new AutoDrawingOperations(_app).Create(_app.Documents.Open(In("Plate.ipt")), _options);

            Assert.False(result.Ok);
            Assert.Equal("The drawing template is missing — choose one first.", result.Message);
            // No drawing file may be left behind when the template is missing.
            Assert.False(File.Exists(In("Plate.idw")));
        }

        [Fact]
        public void Overwrite_SendsTheOldDrawingToTheTrash_AndDrawsAgain()
        {
            // Redirects the user data folder so the trash that receives the replaced drawing sits
            // under the temp folder, at data/Trash/files.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_folder, "data"));
            AutoDrawingOperations drawings = new AutoDrawingOperations(_app);
            Assert.True(drawings.Create(_app.Documents.Open(In("Plate.ipt")), _options).Ok);
            // Create has to run once without Overwrite first, so that a drawing already exists
            // when the second call replaces it.
            _options.Overwrite = true;

            OperationResult<AutoDrawingReport> result = drawings.Create(_app.Documents.Open(In("Plate.ipt")), _options);

            Assert.True(result.Ok, result.Message);
            Assert.True(File.Exists(In("Plate.idw")));
            // The old drawing keeps its file name inside the trash's files folder.
            Assert.True(File.Exists(Path.Combine(_folder, "data", "Trash", "files", "Plate.idw")));
        }

        [Fact]
        public void Batch_DrawsTheAssemblyAndEachPartOnce_ThenKeepsWhatIsDrawn()
        {
            BatchDrawingOperations batch = new InventorBackend(_app).BatchDrawings;
            Inventor.Document frame = _app.Documents.Open(In("Frame.iam"));

            // Survey lists the assembly itself and each distinct part once, with a quantity per
            // part.
            var candidates = batch.Survey(frame);
            Assert.True(candidates.Ok, candidates.Message);
            Assert.Equal(new[] { "Bracket.ipt", "Frame.iam", "Plate.ipt" }, candidates.Value.Select(c => Path.GetFileName(c.ModelPath)).OrderBy(n => n));
            // The frame holds two brackets, so the bracket's candidate has Quantity 2 while the
            // list still names it once.
            Assert.Equal(2, candidates.Value.Single(c => c.ModelPath.EndsWith("Bracket.ipt", StringComparison.Ordinal)).Quantity);

            // Passing false means existing drawings are not overwritten; NoProgress.Instance
            // stands in where a progress sink is needed.
            var first = batch.Run(frame, candidates.Value, _options, false, NoProgress.Instance);
            Assert.True(first.Ok, first.Message);
            Assert.All(first.Value.Results, r => Assert.Equal(BatchDrawingStatus.Created, r.Status));
            Assert.True(File.Exists(In("Plate.idw")) && File.Exists(In("Bracket.idw")) && File.Exists(In("Frame.idw")));

            // A fresh survey is run and every model is asked for again, but with drawings now
            // present and overwriting off, each one comes back Kept.
            var second = batch.Run(frame, batch.Survey(frame).Value, _options, false, NoProgress.Instance);
            Assert.All(second.Value.Results, r => Assert.Equal(BatchDrawingStatus.Kept, r.Status));
        }

        [Fact]
        public void ClearDimensions_RemovesEveryDimensionOfTheDrawing()
        {
            AutoDrawingOperations drawings = new AutoDrawingOperations(_app);
            Assert.True(drawings.Create(_app.Documents.Open(In("Plate.ipt")), _options).Ok);
            Inventor.Document idw = _app.Documents.Open(In("Plate.idw"));

            // The returned value counts the removed dimensions, and on success it must be positive
            // for a freshly drawn plate.
            OperationResult<int> cleared = drawings.ClearDimensions(idw);

            Assert.True(cleared.Ok, cleared.Message);
            Assert.True(cleared.Value > 0);
            // The removal is only visible in the file once the drawing is saved.
            idw.Save();
            Assert.Empty(Keys(In("Plate.idw"), "dim."));
            // A part document is not a drawing, so ClearDimensions must fail on it.
            Assert.False(drawings.ClearDimensions(_app.Documents.Open(In("Plate.ipt"))).Ok);
        }

        [Fact]
        public void Completeness_AHoleDimensionedOnOneAxisOnly_CountsAsNotLocated()
        {
            AutoDrawingOperations drawings = new AutoDrawingOperations(_app);
            Assert.True(drawings.Create(_app.Documents.Open(In("Plate.ipt")), _options).Ok);
            Inventor.Document idw = _app.Documents.Open(In("Plate.idw"));
            // Starts from a drawing with no dimensions, so only the one added below counts.
            Assert.True(drawings.ClearDimensions(idw).Ok);
            var sheet = ((Inventor.DrawingDocument)idw).Sheets[1];
            // Type.Missing asks the view for all of its drawing curves; the first circle found is
            // treated as a hole and the first line segment as an edge.
            var curves = sheet.DrawingViews[1].get_DrawingCurves(Type.Missing).Cast<Inventor.DrawingCurve>().ToList();
            var hole = curves.First(c => c.ProjectedCurveType == Inventor.Curve2dTypeEnum.kCircleCurve2d);
            var edge = curves.First(c => c.ProjectedCurveType == Inventor.Curve2dTypeEnum.kLineSegmentCurve2d);

            // One horizontal dimension from a corner to the first hole's centre: both holes still lack a location.
            sheet.DrawingDimensions.GeneralDimensions.AddLinear(_app.TransientGeometry.CreatePoint2d(hole.CenterPoint.X, hole.CenterPoint.Y + 3),
                sheet.CreateGeometryIntent(edge, Inventor.PointIntentEnum.kStartPointIntent), sheet.CreateGeometryIntent(hole, Inventor.PointIntentEnum.kCenterPointIntent),
                Inventor.DimensionTypeEnum.kHorizontalDimensionType);

            // Measure runs the completeness rules on the sheet directly, outside Create; the
            // DIM-28 finding's message starts with the count of holes still unlocated.
            Assert.StartsWith("2 hole(s)", DrawingCompleteness.Measure(sheet, DrawingKind.Plate).Single(f => f.Rule == "DIM-28").Message);
        }

        // Bent parts whose holes show in another view than the bend profile.

        [Fact]
        public void Create_ABentPartWithHolesInItsWalls_KeepsTheViewThatShowsThem()
        {
            // The U channel with a Ø10 hole across both walls: the side view shows the profile, the top view the hole.
            string model = UChannel();
            // Appends four circles (curve.100 to curve.103) at x 100, z 20 with radius 5 (Ø10),
            // one on each face of both walls at y 0, 3, 57 and 60, with axis (0,1,0) through the
            // walls.
            File.AppendAllLines(model, new[] { 0, 3, 57, 60 }.Select((y, i) => $"curve.{100 + i}=circle 100 {y} 20 5 0 1 0|hole"));

            OperationResult<AutoDrawingReport> result = new AutoDrawingOperations(_app).Create(_app.Documents.Open(model), _options);

            Assert.True(result.Ok, result.Message);
            var views = ((Inventor.DrawingDocument)_app.Documents.Open(In("UChannel.idw"))).Sheets[1].DrawingViews;
            // Passes if any view on the sheet shows a circle, i.e. the layout kept a view in which
            // the holes appear.
            Assert.Contains(views.Cast<Inventor.DrawingView>(), v => v.get_DrawingCurves(Type.Missing).Cast<Inventor.DrawingCurve>()
                .Any(c => c.ProjectedCurveType == Inventor.Curve2dTypeEnum.kCircleCurve2d));
        }

        // --- Balloons beside the parts list ---------------------------------------------

        [Fact]
        public void Create_AnAssemblyWhosePartsListMovesAboveTheTitleBlock_KeepsItsRightBalloonColumnAboveTheList()
        {
            // Twelve 20 mm blocks in two rows 300 mm apart: the parts list moves down beside the isometric.
            var assembly = new System.Collections.Generic.List<string> { "kind=assembly" };
            for (int i = 1; i <= 12; i++)
            {
                AddInSession.WriteDocument(_folder, "B" + i + ".ipt", "kind=part", "range.min=0 0 0", "range.max=20 20 20",
                    "curve.1=line 0 0 0 20 0 0", "curve.2=line 20 0 0 20 20 0", "curve.3=line 20 20 0 0 20 0", "curve.4=line 0 20 0 0 0 0");
                // x alternates as i % 2 × 300, so odd i sits at 300 and even i at 0, while y steps
                // 25 per block. This gives six blocks in each of two rows 300 apart.
                assembly.AddRange(new[] { $"occ.{i}.file=B{i}.ipt", $"occ.{i}.name=B{i}:1", $"occ.{i}.transform={i % 2 * 300} {i * 25} 0" });
            }
            string model = AddInSession.WriteDocument(_folder, "Blocks.iam", assembly.ToArray());

            Assert.True(new AutoDrawingOperations(_app).Create(_app.Documents.Open(model), _options).Ok);
            var sheet = ((Inventor.DrawingDocument)_app.Documents.Open(In("Blocks.idw"))).Sheets[1];
            // The top edge of the parts list's range box is the height the right-hand balloons
            // must stay above.
            double listTop = sheet.PartsLists[1].RangeBox.MaxPoint.Y;
            // The list must have moved into the lower half of the sheet.
            Assert.True(listTop < sheet.Height / 2);
            // Balloons placed to the right of the fourth view's position form the right column.
            var right = sheet.Balloons.Cast<Inventor.Balloon>().Where(b => b.Position.X > sheet.DrawingViews[4].Position.X).ToList();
            // Six is the number of blocks at x 300, the odd-numbered ones.
            Assert.Equal(6, right.Count);
            Assert.All(right, b => Assert.True(b.Position.Y > listTop));
        }
    }
}
