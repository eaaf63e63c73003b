/*
 * Checks the audit operations against small fake documents written as key=value text files into a
 * fresh folder. Each test writes part or drawing files and an assembly whose occ.N lines place
 * them. It opens that assembly as the active document of a new Inventor.Application and hands the
 * application to AssemblyAuditOperations. Results are compared as "Component: Issue (Detail)"
 * lines, so the wording of every finding is part of what is tested.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using BrareTro.Backend;
using Xunit;

namespace BrareTro.Tests
{
    public class AuditTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test writes into its own folder and
        /// no files are shared between tests.
        /// </summary>
        private readonly string _folder = AddInSession.NewFolder();

        public AuditTests()
        {
            // This sets a process-wide environment variable, so it affects anything in the same
            // process that reads XDG_CONFIG_HOME, not only this test.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_folder, "config"));
        }

        private string Write(string name, params string[] lines)
        {
            // The parent folder is created first so names with a subfolder, such as
            // Path.Combine("elsewhere", "source.stp"), have a place to go.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(_folder, name)));
            return AddInSession.WriteDocument(_folder, name, lines);
        }

        // A box part of w x d x h mm, its solid filling the given share of the box.
        private string Box(string name, double w, double d, double h, double filled, params string[] more)
        {
            // The sizes are written with the invariant culture so the decimal point stays a dot on
            // any machine. The volume is the box volume times the filled share: 100 x 50 x 20 at
            // 0.5 gives 50000. Faces and edges are always those of a plain box, and any extra
            // lines follow.
            return Write(name, new[] { "kind=part", "range.min=0 0 0", "range.max=" + string.Join(" ", new[] { w, d, h }.Select(v => v.ToString(CultureInfo.InvariantCulture))),
                "volume=" + (w * d * h * filled).ToString(CultureInfo.InvariantCulture), "faces=6", "edges=12" }.Concat(more).ToArray());
        }

        // Opens the assembly (occ lines given) as the active document, as the page finds it.
        private AssemblyAuditOperations Audit(params string[] lines)
        {
            // The assembly is always Shop.iam in the test folder, with kind=assembly ahead of the
            // given occurrence lines.
            string path = Write("Shop.iam", new[] { "kind=assembly" }.Concat(lines).ToArray());
            var app = new Inventor.Application();
            app.Documents.Open(path);
            return new AssemblyAuditOperations(app);
        }

        private static string[] Found(OperationResult<AuditResult> audit)
        {
            // Ok is asserted before Value is read, so a failed operation reports its own message
            // instead of failing later on the value.
            Assert.True(audit.Ok, audit.Message);
            return audit.Value.Findings.Select(f => f.Component + ": " + f.Issue + " (" + f.Detail + ")").ToArray();
        }

        [Fact]
        public void Placement_FreePartsAndVisibleOverlapsAreFound_GroundedHeldHiddenAndSuppressedOnesAreNot()
        {
            Box("P.ipt", 10, 10, 10, 1);
            // Every occurrence is the same box, so only the placement lines differ. Ground is
            // grounded, Held and Hidden have zero free translations and rotations, Free has no dof
            // line, Slide keeps one translation, and Off is suppressed.
            AssemblyAuditOperations audit = Audit(
                "occ.1.file=P.ipt", "occ.1.name=Ground", "occ.1.grounded=true",
                "occ.2.file=P.ipt", "occ.2.name=Held", "occ.2.dof=0 0",
                "occ.3.file=P.ipt", "occ.3.name=Free",
                "occ.4.file=P.ipt", "occ.4.name=Slide", "occ.4.dof=1 0",
                "occ.5.file=P.ipt", "occ.5.name=Off", "occ.5.suppressed=true",
                "occ.6.file=P.ipt", "occ.6.name=Hidden", "occ.6.visible=false", "occ.6.dof=0 0",
                "interference.1=Ground|Free|250", "interference.2=Ground|Hidden|100", "interference.3=Held|Off|50");

            OperationResult<AuditResult> loose = audit.FindUnconstrained();
            // Free, with no dof line, is reported as fully free with 3 and 3. The detail uses the
            // singular for one, as in "1 translation".
            Assert.Equal(new[] { "Free: Can still move (3 translations, 3 rotations)", "Slide: Can still move (1 translation, 0 rotations)" }, Found(loose));
            // Examined is 5, one fewer than the six occurrences placed.
            Assert.Equal(5, loose.Value.Examined);

            OperationResult<AuditResult> overlaps = audit.FindInterference();
            // Only the first of the three interference lines is reported. The second involves the
            // invisible Hidden and the third the suppressed Off.
            Assert.Equal(new[] { "Ground: Overlaps Free (250 mm³)" }, Found(overlaps));
            // Offenders names both sides of the reported overlap, in the order of the interference
            // line.
            Assert.Equal(new[] { "Ground", "Free" }, overlaps.Value.Offenders.Select(o => o.Name));
        }

        [Fact]
        public void DuplicateGeometry_FlagsEveryFileOfTheSamePart_WhicheverWayItLies_OncePerFile()
        {
            // Base and Copy hold the same volume (50000 mm³) and the same three sizes in a
            // different order. Other has the same size but only 0.4 filled, so its volume is
            // 40000.
            Box("Base.ipt", 100, 50, 20, 0.5);
            Box("Copy.ipt", 20, 100, 50, 0.5);
            Box("Other.ipt", 100, 50, 20, 0.4);
            // Base.ipt is placed twice but must be reported once. An occurrence without a name
            // line shows up as its file name followed by :1.
            AssemblyAuditOperations audit = Audit("occ.1.file=Base.ipt", "occ.2.file=Base.ipt", "occ.3.file=Copy.ipt", "occ.4.file=Other.ipt");

            // The two findings are sorted before comparing, because the test does not fix the
            // order in which they come.
            Assert.Equal(new[] { "Base:1: Looks identical to Copy.ipt (same volume, size, face and edge count)",
                "Copy:1: Looks identical to Base.ipt (same volume, size, face and edge count)" },
                Found(audit.FindDuplicateGeometry()).OrderBy(f => f));
        }

        [Fact]
        public void SheetMetal_StyleThicknessBodiesAndFlatPatternAreChecked_PlainAndSoundPartsPass()
        {
            // Ok differs from its style's thickness (2 mm against 3 mm) but has no
            // usestylethickness line, and it is not reported. Only Style, which sets that line to
            // false, is reported.
            Write("Ok.ipt", "kind=sheetmetal", "sheetmetal.thickness=2 mm", "sheetmetal.style=Steel 3|3 mm", "flat.width=100", "flat.length=50");
            Write("Style.ipt", "kind=sheetmetal", "sheetmetal.thickness=2 mm", "sheetmetal.style=Steel 3|3 mm",
                "sheetmetal.usestylethickness=false", "flat.width=100", "flat.length=50");
            // Unfolded has no flat.width or flat.length lines, which is what the no-flat-pattern
            // finding rests on.
            Write("Unfolded.ipt", "kind=sheetmetal", "sheetmetal.thickness=2 mm");
            Write("Two.ipt", "kind=sheetmetal", "sheetmetal.thickness=2 mm", "bodies=2", "volume=1000", "flat.width=100", "flat.length=50");
            // Plain is an ordinary part with no kind=sheetmetal line, and it is left out of the
            // sheet metal findings.
            Box("Plain.ipt", 10, 10, 10, 1);
            AssemblyAuditOperations audit = Audit("occ.1.file=Ok.ipt", "occ.2.file=Style.ipt", "occ.3.file=Unfolded.ipt",
                "occ.4.file=Two.ipt", "occ.5.file=Plain.ipt");

            Assert.Equal(new[]
            {
                "Style:1: Thickness differs from its style (part 2 mm, style \"Steel 3\" 3 mm; its bends follow the style)",
                "Unfolded:1: No flat pattern (thickness 2 mm; nesting will skip this part)",
                "Two:1: More than one solid body (2 solid bodies; only the sheet metal one unfolds and is cut)"
            }, Found(audit.CheckSheetMetal()));
        }

        [Fact]
        public void MaterialAndMachining_MadePartsWithoutARealMaterialOrMostlyCutAwayAreFound_BoughtAndSheetPartsAreLeftOut()
        {
            Box("Steel.ipt", 100, 50, 20, 0.9, "material=Steel");
            Box("None.ipt", 40, 40, 40, 0.9);
            Box("Generic.ipt", 100, 100, 100, 0.2, "material=Generic");
            Box("Odd.ipt", 30, 20, 10, 0.9, "material=Unobtainium");
            Box("Bolt.ipt", 8, 8, 30, 0.1, "contentmember=true");
            Box("Motor.ipt", 80, 80, 120, 0.1);
            Write("Sheet.ipt", "kind=sheetmetal", "sheetmetal.thickness=2 mm", "material=Steel", "range.min=0 0 0", "range.max=100 50 2",
                "volume=100", "flat.width=100", "flat.length=50");
            AssemblyAuditOperations audit = Audit("occ.1.file=Steel.ipt", "occ.2.file=None.ipt", "occ.3.file=Generic.ipt",
                "occ.4.file=Odd.ipt", "occ.5.file=Bolt.ipt", "occ.6.file=Motor.ipt", "occ.6.bom=purchased", "occ.7.file=Sheet.ipt");

            // The argument is the list of placeholder material names. Generic is on that list,
            // None has no material line at all, and Unobtainium is flagged for having no density.
            Assert.Equal(new[]
            {
                "None:1: No material (nothing is assigned to this part)",
                "Generic:1: Material not chosen (still on \"Generic\" — the template's placeholder)",
                "Odd:1: Material has no density (\"Unobtainium\" — every mass and BOM weight from this part is zero)"
            }, Found(audit.CheckMaterials("Generic, Default")));
            // When Steel itself is named as a placeholder, the Steel part is flagged. The results
            // are filtered to its lines because other parts are reported too.
            Assert.Equal(new[] { "Steel:1: Material not chosen (still on \"Steel\" — the template's placeholder)" },
                Found(audit.CheckMaterials("Steel")).Where(f => f.StartsWith("Steel:")));

            OperationResult<AuditResult> machining = audit.CheckMachining(70);
            // Generic's billet is 100 x 100 x 100 mm, which is 1000 cm³. At 0.2 filled the part is
            // 200 cm³, so 80% is cut away, above the threshold of 70. Parts at 0.9 filled lose
            // only 10%.
            Assert.Equal(new[] { "Generic:1: 80% of the billet is cut away (part 200 cm³ from a 100 x 100 x 100 mm billet of 1000 cm³)" }, Found(machining));
            // Bolt, Motor and Sheet are not counted. Bolt and Motor are only 0.1 filled, so they
            // would exceed 70% if they were examined.
            Assert.Equal(4, machining.Value.Examined); // Steel, None, Generic and Odd are machined
        }

        [Fact]
        public void FindByProperty_MatchesEqualsContainsNotEqualsAndEmpty_IgnoringCase()
        {
            const string Description = "prop.Design Tracking Properties.Description=";
            Box("Base.ipt", 10, 10, 10, 1, Description + "Base plate");
            Box("Block.ipt", 10, 10, 10, 1, Description + "Pocket block");
            Box("Blank.ipt", 10, 10, 10, 1);
            AssemblyAuditOperations audit = Audit("occ.1.file=Base.ipt", "occ.2.file=Block.ipt", "occ.3.file=Blank.ipt");
            Func<PropertyMatch, string, string[]> find = (how, value) =>
                audit.FindByProperty("Description", how, value).Value.Findings.Select(f => f.Component).ToArray();

            // Matching ignores case on both sides: "pocket BLOCK" equals "Pocket block".
            Assert.Equal(new[] { "Block:1" }, find(PropertyMatch.Equals, "pocket BLOCK"));
            Assert.Equal(new[] { "Base:1" }, find(PropertyMatch.Contains, "PLATE"));
            Assert.Equal(new[] { "Block:1" }, find(PropertyMatch.NotEquals, "base plate")); // an empty value is not "different"
            Assert.Equal(new[] { "Blank:1" }, find(PropertyMatch.Empty, null));
            // An Equals search for an empty value is refused outright, not treated as a match on
            // blank properties.
            Assert.False(audit.FindByProperty("Description", PropertyMatch.Equals, "").Ok);
        }

        [Fact]
        public void Drawings_ThatShowAnotherModel_MissAReference_OrHaveLooseDimensionsAreFound_AMirrorIsAllowed()
        {
            Box("Good.ipt", 10, 10, 10, 1);
            Box("Good_MIR.ipt", 10, 10, 10, 1);
            // Good.idw also shows Good_MIR.ipt, which carries the "_MIR" suffix passed to
            // CheckDrawings, and it produces no finding.
            Write("Good.idw", "kind=drawing", "view.1.file=Good.ipt", "view.2.file=Good_MIR.ipt");
            Box("Wrong.ipt", 10, 10, 10, 1);
            Box("Other.ipt", 10, 10, 10, 1);
            Write("Wrong.idw", "kind=drawing", "view.1.file=Wrong.ipt", "view.2.file=Other.ipt");
            Box("Lost.ipt", 10, 10, 10, 1);
            // Gone.ipt is never written, so that view's reference is missing. dim.2 is marked
            // unattached, which gives the count of 1 on sheet Main:1.
            Write("Lost.idw", "kind=drawing", "sheet.1.name=Main", "view.1.file=Lost.ipt", "view.2.file=Gone.ipt",
                "dim.1.text=40", "dim.2.text=20", "dim.2.attached=false");
            Box("Bare.ipt", 10, 10, 10, 1);
            AssemblyAuditOperations audit = Audit("occ.1.file=Good.ipt", "occ.2.file=Wrong.ipt", "occ.3.file=Lost.ipt", "occ.4.file=Bare.ipt");

            OperationResult<AuditResult> drawings = audit.CheckDrawings("_MIR");

            Assert.Equal(new[]
            {
                "Wrong:1: Drawing shows another model (Named after Wrong, shows Other.ipt)",
                "Lost:1: Drawing has a missing reference (Gone.ipt)",
                "Lost:1: Dimensions lost their geometry (1 on sheet Main:1)"
            }, Found(drawings));
            // Drawings are paired with parts by file name. Good, Wrong and Lost each have an .idw
            // and Bare does not, so 3 are examined.
            Assert.Equal(3, drawings.Value.Examined); // Bare has no drawing
        }

        [Fact]
        public void OutsideProject_FlagsModelsAndImportedFilesOutsideTheRoots()
        {
            Write(Path.Combine("elsewhere", "source.stp"), "ISO-10303-21;");
            // Inside.ipt sits within the project root but refers to a file outside it through a
            // relative path.
            Box(Path.Combine("project", "Inside.ipt"), 10, 10, 10, 1, "ref.1=../elsewhere/source.stp");
            Box(Path.Combine("elsewhere", "Outside.ipt"), 10, 10, 10, 1);
            // The occurrence paths are relative to the assembly's folder, so the second one leaves
            // the project folder.
            string path = Write(Path.Combine("project", "Shop.iam"), "kind=assembly", "occ.1.file=Inside.ipt", "occ.2.file=../elsewhere/Outside.ipt");
            var app = new Inventor.Application();
            app.Documents.Open(path);

            // The only root passed is the project folder, so everything under "elsewhere" falls
            // outside it.
            OperationResult<AuditResult> outside = new AssemblyAuditOperations(app).CheckOutsideProject(new[] { Path.Combine(_folder, "project") });

            string elsewhere = Path.Combine(_folder, "elsewhere");
            Assert.Equal(new[] { "Inside:1: Outside the project (" + elsewhere + ")", "Outside:1: Outside the project (" + elsewhere + ")" },
                Found(outside));
            // The File of each finding is the outside file itself. For Inside it is the referenced
            // source.stp, not Inside.ipt.
            Assert.Equal(new[] { "source.stp", "Outside.ipt" }, outside.Value.Findings.Select(f => f.File)); // an import, then a model
        }
    }
}
