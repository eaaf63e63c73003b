using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BrareTro.Settings;
using Xunit;
using AssemblyDocument = Inventor.AssemblyDocument;
using ComponentOccurrence = Inventor.ComponentOccurrence;
using PartComponentDefinition = Inventor.PartComponentDefinition;

namespace BrareTro.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own folder.
    /// </summary>
    public class AssemblyToolsPageTests
    {
        private readonly string _folder = AddInSession.NewFolder();

        // ------------------------------------------------------------------ jobs from the host start

        [Fact]
        public void Job1_FlushToOrigin_FlushAndMateFaces_FlushPartPlanes_AddConstraints_NothingSelectedIsSaid()
        {
            using (AddInSession session = StartOnFrame())
            {
                OpenPage(session);
                Click(session, "buttonFlush");
                Assert.Equal("Select a component in the assembly first.", Status(session));

                Select(session, Occurrence(session, "Plate:1"));
                Click(session, "buttonFlush");
                // One flush per origin plane: XY, XZ and YZ.
                Assert.Equal("3 flush constraint(s) added.", Status(session));
                Assert.Equal(new[] { "flush /XY Plane = Plate:1/XY Plane @ 0", "flush /XZ Plane = Plate:1/XZ Plane @ 0",
                    "flush /YZ Plane = Plate:1/YZ Plane @ 0" }, Constraints(session));

                Select(session, Face(session, "Plate:1", 1), Face(session, "Bracket:1", 2));
                Text(session, "textOffset").Text = "5";
                Click(session, "buttonFlushFaces");
                Assert.Equal("1 face(s) flushed to Plate:1 at 5 mm.", Status(session));
                Click(session, "buttonMateFaces");
                Assert.Equal("1 face(s) mated to Plate:1 at 5 mm.", Status(session));
                // The offset is typed in mm and read back in cm: 5 mm becomes 0.5. Skip(3) passes
                // the three origin flushes.
                Assert.Equal(new[] { "flush Plate:1/face 1 = Bracket:1/face 2 @ 0.5", "mate Plate:1/face 1 = Bracket:1/face 2 @ 0.5" },
                    Constraints(session).Skip(3));

                Select(session, Occurrence(session, "Plate:1"), Occurrence(session, "Bracket:1"));
                Click(session, "buttonFlushParts");
                // The first component selected is the reference; the others are moved to it.
                Assert.Equal("1 part(s) flushed to Plate:1 on XY, XZ and YZ (3 constraint(s)).", Status(session));
                Select(session, Occurrence(session, "Plate:2"), Occurrence(session, "Plate:1"));
                Click(session, "buttonFlushXz");
                Assert.Equal("1 part(s) flushed to Plate:2 on XZ (1 constraint(s)).", Status(session));
                // Skip(5) passes 3 origin flushes and 2 face constraints.
                Assert.Equal(new[] { "flush Plate:1/XY Plane = Bracket:1/XY Plane @ 0", "flush Plate:1/XZ Plane = Bracket:1/XZ Plane @ 0",
                    "flush Plate:1/YZ Plane = Bracket:1/YZ Plane @ 0", "flush Plate:2/XZ Plane = Plate:1/XZ Plane @ 0" },
                    Constraints(session).Skip(5));
            }
        }

        [Fact]
        public void Job2_IsolateTheSelection_UnIsolate_TheStateFileIsWrittenAndRestoredInTheNextSession()
        {
            using (AddInSession session = StartOnFrame())
            {
                OpenPage(session);
                Select(session, Occurrence(session, "Plate:1"));
                Click(session, "buttonIsolate");
                Assert.Equal(new[] { "Plate:1" }, Visible(session));
                Assert.Equal("Un-isolate", Named(session, "buttonIsolate").Text);
                // The state file lives beside the settings and exists only while something is
                // isolated.
                Assert.True(File.Exists(StatePath(session)));

                Click(session, "buttonIsolate");
                Assert.Equal(new[] { "Plate:1", "Bracket:1", "Plate:2" }, Visible(session));
                Assert.Equal("Isolate", Named(session, "buttonIsolate").Text);
                Assert.False(File.Exists(StatePath(session)));

                Select(session, Occurrence(session, "Bracket:1"));
                Click(session, "buttonIsolate");
                // Saved while Bracket:1 is isolated, so the next session starts from that state.
                Assembly(session).Save();
            }

            // Same folder and no preparer, so the settings and the state file from the session
            // above are kept.
            using (AddInSession session = new AddInSession(folder: _folder, documents: new[] { Path.Combine(_folder, "Frame.iam") }))
            {
                Assert.Equal(new[] { "Bracket:1" }, Visible(session));
                OpenPage(session);
                Assert.Equal("Un-isolate", Named(session, "buttonIsolate").Text);
                Click(session, "buttonIsolate");
                Assert.Equal(new[] { "Plate:1", "Bracket:1", "Plate:2" }, Visible(session));
                // The two put back are Plate:1 and Plate:2.
                Assert.Equal("2 component(s) put back.", Status(session));
            }
        }

        [Fact]
        public void Job2_IsolateByProperty_TheDialogsRuleIsolatesAndListsTheMatches_AndIsRemembered()
        {
            using (AddInSession session = StartOnFrame())
            {
                OpenPage(session);
                string[] offered = null;
                string[] listed = null;
                // One callback answers both windows: the rule dialog first, then the report
                // listing the matches.
                AddInSession.AnswerEach(() => Click(session, "buttonIsolateByProperty"), modal =>
                {
                    if (modal.Name == "PropertyRuleDialog")
                    {
                        ComboBox property = (ComboBox)AddInSession.Named(modal, "comboProperty");
                        offered = property.Items.Cast<string>().ToArray();
                        property.Text = "Description";
                        ComboBox match = (ComboBox)AddInSession.Named(modal, "comboMatch");
                        // The list shows "contains", but the saved setting reads "Contains".
                        match.SelectedIndex = match.Items.IndexOf("contains");
                        // Upper case on purpose: it still matches "Base plate", as the listed rows
                        // show.
                        AddInSession.Named(modal, "textValue").Text = "PLATE";
                        AddInSession.Press(modal, "Isolate");
                        return;
                    }
                    listed = Rows(modal).Select(r => r[0] + ": " + r[2]).ToArray();
                    AddInSession.Press(modal, "Close");
                });

                Assert.Contains("Description", offered);
                Assert.Contains("Part Number", offered);
                Assert.Equal(new[] { "Plate:1: Description = Base plate", "Plate:2: Description = Base plate" }, listed);
                Assert.Equal(new[] { "Plate:1", "Plate:2" }, Visible(session));
                Assert.Equal("Un-isolate", Named(session, "buttonIsolate").Text);

                ShellSettings saved = ShellSettings.Load(session.SettingsPath);
                Assert.Equal("Description", saved.IsolateRuleProperty);
                Assert.Equal("Contains", saved.IsolateRuleMatch);
                Assert.Equal("PLATE", saved.IsolateRuleValue);
            }
        }

        [Fact]
        public void Job2_IsolateByProperty_ASubAssemblyPlacedTwice_KeepsTheMatchesOfBothPlacements_UnIsolateBringsAllBack()
        {
            Box("Pin.ipt", 5, 5, 20, 1, "prop.Design Tracking Properties.Description=Dowel pin");
            Box("Washer.ipt", 10, 10, 2, 1, "prop.Design Tracking Properties.Description=Flat washer");
            AddInSession.WriteDocument(_folder, "Sub.iam", "kind=assembly", "occ.1.file=Pin.ipt", "occ.1.name=Pin:1",
                "occ.2.file=Pin.ipt", "occ.2.name=Pin:2", "occ.3.file=Washer.ipt", "occ.3.name=Washer:1");
            using (AddInSession session = StartOnFrame(null, "occ.4.file=Sub.iam", "occ.4.name=Sub:1", "occ.5.file=Sub.iam", "occ.5.name=Sub:2"))
            {
                OpenPage(session);
                string[] before = Shown(session);
                AddInSession.AnswerEach(() => Click(session, "buttonIsolateByProperty"), modal =>
                {
                    if (modal.Name == "PropertyRuleDialog")
                    {
                        AddInSession.Named(modal, "comboProperty").Text = "Description";
                        ComboBox match = (ComboBox)AddInSession.Named(modal, "comboMatch");
                        match.SelectedIndex = match.Items.IndexOf("contains");
                        AddInSession.Named(modal, "textValue").Text = "washer";
                        AddInSession.Press(modal, "Isolate");
                        return;
                    }
                    AddInSession.Press(modal, "Close");
                });

                // Only the washers match. Their Sub placements stay shown, and the pins are
                // hidden.
                Assert.Equal(new[] { "Sub:1", "Sub:1/Washer:1", "Sub:2", "Sub:2/Washer:1" }, Shown(session));
                Click(session, "buttonIsolate");
                // 3 frame occurrences + 2 Sub placements + 3 children in each = 11.
                Assert.Equal(11, before.Length);   // everything, at every depth
                Assert.Equal(before, Shown(session));
            }
        }

        [Theory]
        [InlineData("buttonCheckConstraints", "Not constrained", "Loose:1", "Loose:1: Can still move")]
        [InlineData("buttonCheckInterference", "Interference", "Good:1|Touch:1", "Good:1: Overlaps Touch:1")]
        [InlineData("buttonCheckDuplicates", "Same part", "Good:1|Copy:1", "Good:1: Looks identical to Copy.ipt|Copy:1: Looks identical to Good.ipt")]
        [InlineData("buttonCheckSheetMetal", "Sheet metal", "Sheet:1", "Sheet:1: No flat pattern")]
        [InlineData("buttonCheckMachining", "Machining", "Billet:1", "Billet:1: 80% of the billet is cut away")]
        [InlineData("buttonCheckMaterial", "Material", "Bare:1", "Bare:1: No material")]
        [InlineData("buttonCheckDrawings", "Drawings", "Wrong:1", "Wrong:1: Drawing shows another model")]
        [InlineData("buttonCheckOutside", "Outside the project", "Far:1", "Far:1: Outside the project")]
        public void Job3_EachCheck_ShowsProgress_IsolatesAndListsTheOffenders_CopyAsTablePutsThemOnTheClipboard(
            string button, string window, string offenders, string listed)
        {
            // Offenders and listed rows are '|'-separated, in the order the report lists them.
            string[] expected = offenders.Split('|');
            using (AddInSession session = StartOnShop())
            {
                OpenPage(session);
                string progressTitle = null;
                List<string[]> rows = null;
                string clipboard = null;
                // Queued before the click; it runs at the check's first progress report.
                WhileProgressShows(session, progress => progressTitle = progress.Text);
                AddInSession.AnswerEach(() => Click(session, button), modal =>
                {
                    rows = Rows(modal);
                    AddInSession.Press(modal, "Copy as table");
                    clipboard = Clipboard.GetText();
                    AddInSession.Press(modal, "Close");
                });

                Assert.Equal(window, progressTitle);
                // Column 0 is the component, column 2 the issue.
                Assert.Equal(listed.Split('|'), rows.Select(r => r[0] + ": " + r[2]));
                Assert.Equal(expected, Visible(session));
                Assert.Equal("Un-isolate", Named(session, "buttonIsolate").Text);
                // A header line, then one tab-joined line per row. Empty entries are dropped, so a
                // trailing newline does not count.
                Assert.Equal(new[] { "Component\tFile\tIssue\tDetail" }.Concat(rows.Select(r => string.Join("\t", r))),
                    clipboard.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
            }

            // Same folder, but only one grounded steel part, so no check can find anything.
            using (AddInSession session = StartOnShop("occ.1.file=Good.ipt", "occ.1.grounded=true"))
            {
                // A clean assembly: nothing opens, nothing is hidden, the status says so.
                OpenPage(session);
                int modals = 0;
                AddInSession.AnswerEach(() => Click(session, "buttonCheckMaterial"), modal => { modals++; modal.Close(); });
                Assert.Equal(0, modals);
                Assert.Equal("Material: 1 component(s) checked — nothing found.", Status(session));
                Assert.Equal(new[] { "Good:1" }, Visible(session));
            }
        }

        [Fact]
        public void Job4_MirrorPart_TheTwinIsSavedBesideTheSource_PlacedWhereTheSourceSits_AndSelected()
        {
            using (AddInSession session = StartOnFrame())
            {
                OpenPage(session);
                Select(session, Occurrence(session, "Bracket:1"));
                string said = null;
                AddInSession.AnswerEach(() => Click(session, "buttonMirror"), modal =>
                {
                    said = AddInSession.Named(modal, "labelResult").Text;
                    ((RadioButton)AddInSession.Named(modal, "radioXz")).Checked = true;
                    AddInSession.Press(modal, "Mirror");
                });

                string twin = Path.Combine(_folder, "Bracket-1.ipt");
                Assert.Equal("Creates Bracket-1.ipt beside the original, and places it in the assembly where the source sits.", said);
                Assert.True(File.Exists(twin));
                string[] written = File.ReadAllLines(twin);
                // XZ is the plane chosen in the dialog.
                Assert.Contains("derived.1.mirror=XZ", written);
                Assert.Contains(written, l => l.StartsWith("derived.1.file=") && l.EndsWith("Bracket.ipt"));

                ComponentOccurrence placed = Occurrence(session, "Bracket-1:1");
                // SelectSet is 1-based.
                Assert.Same(placed, Assembly(session).SelectSet[1]);
                Assert.Equal(1, Assembly(session).SelectSet.Count);
                Assert.StartsWith("Bracket-1.ipt created — mirrored about XZ", Status(session));
                Assert.EndsWith("Placed as Bracket-1:1 where the source sits, and selected.", Status(session));

                Assembly(session).Save();
                string[] frame = File.ReadAllLines(Path.Combine(_folder, "Frame.iam"));
                // The occurrence id is the number between "occ." and ".name".
                string id = frame.Single(l => l.EndsWith(".name=Bracket-1:1")).Split('.')[1];
                // The same transform as Bracket:1's placement in Frame.iam.
                Assert.Contains("occ." + id + ".transform=20 0 10", frame);
            }
        }

        // ------------------------------------------------------------------ the rules the jobs rest on

        [Fact]
        public void Placement_RefusalsAreSaid_AndAddNothing()
        {
            using (AddInSession session = StartOnFrame())
            {
                OpenPage(session);

                // A second flush to the origin adds nothing; a grounded component is refused.
                Select(session, Occurrence(session, "Plate:1"));
                Click(session, "buttonFlush");
                Click(session, "buttonFlush");
                // The second click finds XY already flushed; nothing new is added.
                Assert.Equal("No constraint could be added. XY: already flushed to the assembly origin.", Status(session));
                Select(session, Occurrence(session, "Plate:2"));
                Click(session, "buttonFlush");
                Assert.Equal("This component is grounded. Unground it first, or it cannot be constrained.", Status(session));
                Select(session, Occurrence(session, "Plate:1"), Occurrence(session, "Bracket:1"));
                Click(session, "buttonFlush");
                Assert.Equal("Select one component. 2 things are selected.", Status(session));
                // Still only the three constraints from the first flush.
                Assert.Equal(3, Constraints(session).Length);

                // Faces: an offset that is no number, a single face, a face of the reference's own component.
                Select(session, Face(session, "Plate:1", 1), Face(session, "Bracket:1", 2));
                Text(session, "textOffset").Text = "five";
                Click(session, "buttonFlushFaces");
                Assert.Equal("Offset must be a number in millimetres — \"five\" is not one.", Status(session));
                // An empty offset counts as 0, as the "@ 0" below shows.
                Text(session, "textOffset").Text = "";
                Select(session, Face(session, "Plate:1", 1));
                Click(session, "buttonMateFaces");
                Assert.Equal("Only one face is selected. Pick the reference face first, then the faces to mate to it.", Status(session));
                // Face 2 belongs to Plate:1, the reference's own component, so it is skipped.
                Select(session, Face(session, "Plate:1", 1), Face(session, "Plate:1", 2), Face(session, "Bracket:1", 3));
                Click(session, "buttonFlushFaces");
                Assert.Equal("1 face(s) flushed to Plate:1. 1 on the same component were skipped.", Status(session));
                Assert.Equal("flush Plate:1/face 1 = Bracket:1/face 3 @ 0", Constraints(session).Last());

                // Part planes: one part is not enough; a grounded one to move is refused.
                Select(session, Occurrence(session, "Bracket:1"));
                Click(session, "buttonFlushXy");
                Assert.Equal("Only one part is selected. Pick the part to line up with, then the part(s) to move.", Status(session));
                Select(session, Occurrence(session, "Bracket:1"), Occurrence(session, "Plate:2"));
                Click(session, "buttonFlushParts");
                Assert.StartsWith("Nothing was constrained. Plate:2: grounded", Status(session));
                // 3 origin flushes + 1 face flush; the refused part added nothing.
                Assert.Equal(4, Constraints(session).Length);

                // Without an assembly in front, nothing is constrained.
                Placed(session, "Plate:1").Activate();
                AddInSession.Pump();
                Click(session, "buttonFlushParts");
                Assert.Equal("Open an assembly first — parts are lined up inside one.", Status(session));
            }
        }

        [Fact]
        public void Isolate_NeedsASelection_ACheckReplacesAnEarlierIsolation_ARuleWithNoMatchIsSaid_ACancelledRuleDoesNothing()
        {
            // The remembered match "Empty" shows as "is empty", and it turns off the value box.
            using (AddInSession session = StartOnFrame(Settings("[Assembly]", "IsolateRuleProperty=Vendor",
                "IsolateRuleMatch=Empty", "IsolateRuleValue=")))
            {
                OpenPage(session);
                Click(session, "buttonIsolate");
                Assert.Equal("Select the components to isolate first.", Status(session));

                // The remembered rule fills the dialog; Cancel changes nothing.
                string property = null, match = null;
                bool valueEnabled = true;
                AddInSession.AnswerEach(() => Click(session, "buttonIsolateByProperty"), modal =>
                {
                    property = AddInSession.Named(modal, "comboProperty").Text;
                    match = AddInSession.Named(modal, "comboMatch").Text;
                    valueEnabled = AddInSession.Named(modal, "textValue").Enabled;
                    AddInSession.Press(modal, "Cancel");
                });
                Assert.Equal("Vendor", property);
                Assert.Equal("is empty", match);
                Assert.False(valueEnabled);
                Assert.Equal(new[] { "Plate:1", "Bracket:1", "Plate:2" }, Visible(session));

                // No match: said, nothing hidden.
                AddInSession.AnswerEach(() => Click(session, "buttonIsolateByProperty"), modal =>
                {
                    ((ComboBox)AddInSession.Named(modal, "comboMatch")).SelectedIndex = 0;
                    // Index 0 is the equality match, as the "=" in the status shows.
                    AddInSession.Named(modal, "comboProperty").Text = "Part Number";
                    AddInSession.Named(modal, "textValue").Text = "nothing-like-it";
                    AddInSession.Press(modal, "Isolate");
                });
                // 3 = the frame's top-level occurrences.
                Assert.Equal("No component where Part Number = \"nothing-like-it\" (3 checked).", Status(session));
                Assert.Equal(new[] { "Plate:1", "Bracket:1", "Plate:2" }, Visible(session));

                // Isolated by hand, then by a check: the check's offenders alone are shown, and Un-isolate
                // brings back what was there before either.
                Select(session, Occurrence(session, "Plate:2"));
                Click(session, "buttonIsolate");
                Assert.Equal(new[] { "Plate:2" }, Visible(session));
                AddInSession.AnswerEach(() => Click(session, "buttonCheckConstraints"), modal => AddInSession.Press(modal, "Close"));
                // Plate:1 and Bracket:1 are neither grounded nor given a dof line, so they can
                // still move. Plate:2 is grounded.
                Assert.Equal(new[] { "Plate:1", "Bracket:1" }, Visible(session));
                Click(session, "buttonIsolate");
                Assert.Equal(new[] { "Plate:1", "Bracket:1", "Plate:2" }, Visible(session));
            }
        }

        [Fact]
        public void Checks_CancelInTheProgressWindowStopsTheCheck_AFailedCheckIsSaid()
        {
            using (AddInSession session = StartOnShop())
            {
                OpenPage(session);
                string progressSaid = null;
                // Cancel is pressed at the first report, before any component past the first is
                // checked.
                WhileProgressShows(session, progress =>
                {
                    progressSaid = AddInSession.Named(progress, "labelWhat").Text;
                    AddInSession.Press(progress, "Cancel");
                });
                int modals = 0;
                AddInSession.AnswerEach(() => Click(session, "buttonCheckConstraints"), modal => { modals++; modal.Close(); });
                Assert.Equal("1 of 10: Good:1", progressSaid);
                Assert.Equal("Not constrained: cancelled.", Status(session));
                Assert.Equal(0, modals);
                // All 10 stay visible: a cancelled check hides nothing.
                Assert.Equal(10, Visible(session).Length);
                Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f.Name == "ProgressWindow");
            }

            // With a single occurrence there is nothing to interfere with.
            using (AddInSession session = StartOnShop("occ.1.file=Good.ipt"))
            {
                OpenPage(session);
                Click(session, "buttonCheckInterference");
                Assert.Equal("Fewer than two visible components — nothing can interfere.", Status(session));
            }
        }

        [Fact]
        public void Mirror_AnExistingTwinIsNotOverwritten_CancelWritesNothing_AnAssemblyOrNoSelectionIsRefused()
        {
            AddInSession.WriteDocument(_folder, "Sub.iam", "kind=assembly", "occ.1.file=Plate.ipt");
            using (AddInSession session = StartOnFrame(null, "occ.4.file=Sub.iam", "occ.4.name=Sub:1"))
            {
                OpenPage(session);
                Click(session, "buttonMirror");
                Assert.Equal("Select a component in the assembly first.", Status(session));

                Select(session, Occurrence(session, "Sub:1"));
                Click(session, "buttonMirror");
                Assert.Equal("Mirror works on a part. That component is an assembly — mirror its parts instead.", Status(session));

                Select(session, Occurrence(session, "Bracket:1"));
                AddInSession.AnswerEach(() => Click(session, "buttonMirror"), modal => AddInSession.Press(modal, "Cancel"));
                Assert.False(File.Exists(Path.Combine(_folder, "Bracket-1.ipt")));
                // 3 frame occurrences + Sub:1; Cancel placed nothing.
                Assert.Equal(4, Assembly(session).ComponentDefinition.Occurrences.Count);

                // A twin already exists under the name the mirror would use.
                string existing = AddInSession.WriteDocument(_folder, "Plate-1.ipt", "kind=part", "# kept");
                Select(session, Occurrence(session, "Plate:1"));
                bool mirrorEnabled = true;
                string said = null;
                AddInSession.AnswerEach(() => Click(session, "buttonMirror"), modal =>
                {
                    mirrorEnabled = modal.AcceptButton is Button ok && ok.Enabled;
                    said = AddInSession.Named(modal, "labelResult").Text;
                    AddInSession.Press(modal, "Cancel");
                });
                Assert.False(mirrorEnabled);
                Assert.StartsWith("Plate-1.ipt already exists — nothing will be overwritten.", said);
                Assert.Equal(new[] { "kind=part", "# kept" }, File.ReadAllLines(existing));
            }
        }

        // ------------------------------------------------------------------ mended faults

        [Fact]
        public void ACheckInAnotherAssembly_KeepsTheEarlierIsolation_SoUnIsolateStillBringsItBack()
        {
            using (AddInSession session = StartOnFrame())
            {
                OpenPage(session);
                Select(session, Occurrence(session, "Plate:2"));
                Click(session, "buttonIsolate");
                string other = AddInSession.WriteDocument(_folder, "Other.iam", "kind=assembly", "occ.1.file=Bracket.ipt");
                // Opening Other.iam makes it the active document, so the check runs there rather
                // than in Frame.iam.
                session.App.Documents.Open(other);
                AddInSession.Pump();

                string summary = null;
                AddInSession.AnswerEach(() => Click(session, "buttonCheckConstraints"), modal =>
                {
                    summary = AddInSession.Named(modal, "labelSummary").Text;
                    AddInSession.Press(modal, "Close");
                });
                Assert.Contains("Could not isolate", summary);

                Assembly(session).Activate();
                AddInSession.Pump();
                Click(session, "buttonIsolate");
                // The isolation made in Frame.iam is still undone in full after the check
                // elsewhere.
                Assert.Equal(new[] { "Plate:1", "Bracket:1", "Plate:2" }, Visible(session));
            }
        }

        // ------------------------------------------------------------------ the program as the host starts it

        /// <summary>Frame.iam: Plate:1 (placed at 0 0 10), Bracket:1 (at 20 0 10), Plate:2 (grounded), and the lines given.</summary>
        private AddInSession StartOnFrame(Action<string> prepareSettings = null, params string[] more)
        {
            // Plate is 100 x 50 x 10 mm and solid; Bracket is 40 x 40 x 40 mm and half filled.
            Box("Plate.ipt", 100, 50, 10, 1, "prop.Design Tracking Properties.Description=Base plate");
            Box("Bracket.ipt", 40, 40, 40, 0.5, "prop.Design Tracking Properties.Description=Angle bracket");
            string frame = AddInSession.WriteDocument(_folder, "Frame.iam", new[]
            {
                "kind=assembly",
                "occ.1.file=Plate.ipt", "occ.1.name=Plate:1", "occ.1.transform=0 0 10",
                "occ.2.file=Bracket.ipt", "occ.2.name=Bracket:1", "occ.2.transform=20 0 10",
                "occ.3.file=Plate.ipt", "occ.3.name=Plate:2", "occ.3.grounded=true"
            }.Concat(more).ToArray());
            // The folder is shared with any files the test wrote before.
            return new AddInSession(prepareSettings: prepareSettings, folder: _folder, documents: new[] { frame });
        }

        /// <summary>
        /// Shop.iam in project/ (the active project's workspace): one offender for each check (or the lines given).
        /// </summary>
        private AddInSession StartOnShop(params string[] lines)
        {
            string project = Path.Combine(_folder, "project");
            Directory.CreateDirectory(project);
            Directory.CreateDirectory(Path.Combine(_folder, "elsewhere"));
            Box("project/Good.ipt", 10, 10, 10, 0.9);
            Box("project/Copy.ipt", 10, 10, 10, 0.9);
            Box("project/Loose.ipt", 20, 10, 10, 0.9);
            Box("project/Touch.ipt", 30, 10, 10, 0.9);
            // Volume 100 x 100 x 100 x 0.2 = 200000 of a 1000000 box, so 80% is cut away.
            Box("project/Billet.ipt", 100, 100, 100, 0.2);
            // Written without Box, so it gets no material line.
            AddInSession.WriteDocument(project, "Bare.ipt", "kind=part", "range.min=0 0 0", "range.max=40 40 40", "volume=57600");
            Box("project/Wrong.ipt", 50, 10, 10, 0.9);
            Box("project/Other.ipt", 60, 10, 10, 0.9);
            // Under elsewhere/, outside the project folder.
            Box("elsewhere/Far.ipt", 70, 10, 10, 0.9);
            AddInSession.WriteDocument(project, "Sheet.ipt", "kind=sheetmetal", "sheetmetal.thickness=2 mm", "material=Steel",
                "range.min=0 0 0", "range.max=100 50 2", "volume=10000");
            AddInSession.WriteDocument(project, "Wrong.idw", "kind=drawing", "view.1.file=Wrong.ipt", "view.2.file=Other.ipt");
            // Workspace "." makes the project folder itself the workspace.
            string ipj = AddInSession.WriteDocument(project, "Shop.ipj", "workspace=.");

            if (lines.Length == 0)
            {
                // Good is grounded and Loose has no dof line, so only Loose can move. Good and
                // Copy are identical boxes. Wrong.idw also shows Other.ipt. The interference line
                // pairs Good with Touch.
                lines = new[]
                {
                    "occ.1.file=Good.ipt", "occ.1.grounded=true",
                    "occ.2.file=Copy.ipt", "occ.2.dof=0 0",
                    "occ.3.file=Loose.ipt",
                    "occ.4.file=Touch.ipt", "occ.4.dof=0 0",
                    "occ.5.file=Billet.ipt", "occ.5.dof=0 0",
                    "occ.6.file=Bare.ipt", "occ.6.dof=0 0",
                    "occ.7.file=Sheet.ipt", "occ.7.dof=0 0",
                    "occ.8.file=Wrong.ipt", "occ.8.dof=0 0",
                    "occ.9.file=Other.ipt", "occ.9.dof=0 0",
                    "occ.10.file=../elsewhere/Far.ipt", "occ.10.dof=0 0",
                    "interference.1=Good:1|Touch:1|250"
                };
            }
            string shop = AddInSession.WriteDocument(project, "Shop.iam", new[] { "kind=assembly" }.Concat(lines).ToArray());
            AddInSession session = new AddInSession(folder: _folder, documents: new[] { shop });
            // The project is activated after the session has started.
            session.App.DesignProjectManager.ActivateFile(ipj);
            return session;
        }

        // A box part of w x d x h mm with six faces, its solid filling the given share of the box, made of steel
        // unless a material line is given.
        private void Box(string name, double w, double d, double h, double filled, params string[] more)
        {
            // Invariant culture writes 0.5, never 0,5.
            Func<double, string> mm = v => v.ToString(CultureInfo.InvariantCulture);
            AddInSession.WriteDocument(_folder, name, new[]
            {
                "kind=part", "range.min=0 0 0", "range.max=" + mm(w) + " " + mm(d) + " " + mm(h),
                "volume=" + mm(w * d * h * filled), "faces=6", "edges=12"
            }.Concat(more.Any(l => l.StartsWith("material=")) ? more : more.Concat(new[] { "material=Steel" })).ToArray());
        }

        private static void OpenPage(AddInSession session)
        {
            session.Shell.OpenPage("assemblytools");
            AddInSession.Pump();
            Assert.Equal("assemblytools", session.Shell.ActivePageId);
        }

        private static AssemblyDocument Assembly(AddInSession session)
        {
            // Found by file name, not by which document is active.
            return session.App.Documents.Cast<Inventor.Document>().OfType<AssemblyDocument>()
                .First(d => Path.GetFileName(d.FullFileName) == "Frame.iam" || Path.GetFileName(d.FullFileName) == "Shop.iam");
        }

        private static ComponentOccurrence Occurrence(AddInSession session, string name)
        {
            return Assembly(session).ComponentDefinition.Occurrences.Cast<ComponentOccurrence>().First(o => o.Name == name);
        }

        private static Inventor.Document Placed(AddInSession session, string name)
        {
            return (Inventor.Document)Occurrence(session, name).Definition.Document;
        }

        /// <summary>Face <paramref name="number"/> of a placed part, as the assembly sees it (its proxy).</summary>
        private static object Face(AddInSession session, string occurrence, int number)
        {
            ComponentOccurrence placed = Occurrence(session, occurrence);
            object proxy;
            // Both SurfaceBodies and Faces are 1-based.
            placed.CreateGeometryProxy(((PartComponentDefinition)placed.Definition).SurfaceBodies[1].Faces[number], out proxy);
            return proxy;
        }

        /// <summary>Selects the way the host does (raising the selection events).</summary>
        private static void Select(AddInSession session, params object[] entities)
        {
            session.App.CommandManager.UserInputEvents.SelectByUser(entities.ToList());
            AddInSession.Pump();
        }

        /// <summary>The active assembly's constraints: "kind one = two @ offset in cm".</summary>
        private static string[] Constraints(AddInSession session)
        {
            Inventor.AssemblyConstraints constraints = Assembly(session).ComponentDefinition.Constraints;
            // Constraints are 1-based, hence Range(1, Count).
            return Enumerable.Range(1, constraints.Count).Select(i => constraints[i])
                .Select(c => c.Kind + " " + c.OneText + " = " + c.TwoText + " @ " + c.OffsetCm.ToString(CultureInfo.InvariantCulture))
                .ToArray();
        }

        /// <summary>The names of the top-level occurrences that are visible, in order.</summary>
        private static string[] Visible(AddInSession session)
        {
            return Assembly(session).ComponentDefinition.Occurrences.Cast<ComponentOccurrence>()
                .Where(o => o.Visible).Select(o => o.Name).ToArray();
        }

        /// <summary>The paths of the occurrences seen, at every depth (a hidden one's children are not seen), in order.</summary>
        private static string[] Shown(AddInSession session)
        {
            // Declared first so the lambda can call itself.
            Func<System.Collections.IEnumerable, string, IEnumerable<string>> shown = null;
            shown = (occurrences, above) => occurrences.Cast<ComponentOccurrence>().Where(o => o.Visible)
                .SelectMany(o => new[] { above + o.Name }.Concat(shown(o.SubOccurrences, above + o.Name + "/")));
            return shown(Assembly(session).ComponentDefinition.Occurrences, "").ToArray();
        }

        private static string StatePath(AddInSession session)
        {
            return Path.Combine(Path.GetDirectoryName(session.SettingsPath), "isolate-state.txt");
        }

        /// <summary>The rows of the AuditReportDialog's list: component, file, issue, detail.</summary>
        private static List<string[]> Rows(Form report)
        {
            ListView list = (ListView)AddInSession.Named(report, "list");
            return list.Items.Cast<ListViewItem>()
                .Select(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()).ToList();
        }

        /// <summary>
        /// Acts on the progress window the next check opens: queued on the UI thread, it runs at the check's first
        /// report, which lets the window's messages through.
        /// </summary>
        private static void WhileProgressShows(AddInSession session, Action<Form> act)
        {
            // When no progress window is visible at that moment, nothing is done.
            session.Shell.BeginInvoke(new Action(() =>
            {
                Form progress = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == "ProgressWindow" && f.Visible);
                if (progress != null) act(progress);
            }));
        }

        private static void Click(AddInSession session, string name)
        {
            ((Button)Named(session, name)).PerformClick();
            AddInSession.Pump();
        }

        private static TextBox Text(AddInSession session, string name)
        {
            return (TextBox)Named(session, name);
        }

        private static Control Named(AddInSession session, string name)
        {
            return AddInSession.Named(session.Shell, name);
        }

        private static string Status(AddInSession session)
        {
            return Named(session, "labelStatus").Text;
        }

        /// <summary>A fresh settings.ini holding these lines (and no licence servers).</summary>
        private static Action<string> Settings(params string[] lines)
        {
            // Unlike Quiet, there is no [Shell] line, so AutoSwitchPanels keeps its default.
            return path => File.WriteAllLines(path, new[] { "[Licence]", "ServerUrl=", "UpdateUrl=" }.Concat(lines));
        }

        // ------------------------------------------------------------------ one part in two placements of a sub-assembly

        [Fact]
        public void FlushFaces_TheSamePartInTwoPlacementsOfASubAssembly_IsNotSkippedAsTheReferencesOwn()
        {
            Box("Pin.ipt", 5, 5, 20, 1);
            AddInSession.WriteDocument(_folder, "Sub.iam", "kind=assembly", "occ.1.file=Pin.ipt", "occ.1.name=Pin:1");
            using (AddInSession session = StartOnFrame(null, "occ.4.file=Sub.iam", "occ.4.name=Sub:1", "occ.5.file=Sub.iam", "occ.5.name=Sub:2"))
            {
                OpenPage(session);
                Func<string, object> pinFace = sub =>
                {
                    ComponentOccurrence pin = Occurrence(session, sub).SubOccurrences.Cast<ComponentOccurrence>().First();
                    object proxy;
                    pin.CreateGeometryProxy(((PartComponentDefinition)pin.Definition).SurfaceBodies[1].Faces[1], out proxy);
                    return proxy;
                };
                // The same Pin part in two different placements. Being one part document does not
                // make them one component.
                Select(session, pinFace("Sub:1"), pinFace("Sub:2"));
                Click(session, "buttonFlushFaces");
                Assert.Equal(new[] { "flush Sub:1/Pin:1/face 1 = Sub:2/Pin:1/face 1 @ 0" }, Constraints(session));
            }
        }
    }
}
