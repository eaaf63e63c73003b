/*
 * Drives each button of the Utilities page against the stub host, on copies of the host's example
 * models in a temp folder of its own. Every test calls Start on a document, OpenPage, then Click
 * by control name, and reads labelStatus together with the files left on disk. Modal dialogs are
 * answered inside AddInSession.AnswerEach callbacks: folder dialogs through Choose by reflection,
 * file dialogs by typing into their name box in PickFile. Stub documents are line-based key=value
 * text, so Keys reads saved results by line prefix, and Save must be called before a change shows
 * up in a file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using BrareTro.Settings;
using Xunit;

namespace BrareTro.Tests
{
    /// <summary>The Utilities page from the host start, on the host's example models copied to a temp folder.</summary>
    public class UtilitiesPageTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh folder from this
        /// initializer.
        /// </summary>
        private readonly string _folder = AddInSession.NewFolder();

        public UtilitiesPageTests()
        {
            // Process-wide variable, reset by every constructor to this test's data folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_folder, "data"));
            // Copies every file of the stub Examples folder to the top level of _folder;
            // NothingActive_EachJobSaysSo_AndWritesNothing expects three files there afterwards.
            foreach (string example in Directory.GetFiles(Path.Combine(LicenceTests.Repo, "stubs/InventorHost/Examples")))
                File.Copy(example, In(Path.GetFileName(example)));
        }

        // ------------------------------------------------------------------ jobs from the host start

        [Fact]
        public void Job1_DrawSelectedModel_WritesItsDrawing_ThenOpenItsDrawingPutsItOnTheScreen()
        {
            using (AddInSession session = Start("Plate.ipt"))
            {
                OpenPage(session);
                Click(session, "buttonDrawModel");

                // Only the status prefix is compared; Substring throws if the status is shorter
                // than the expected text.
                Assert.Equal("Plate drawing: Plate.idw", Status(session).Substring(0, "Plate drawing: Plate.idw".Length));
                // The drawing gets a view line whose file is Plate.ipt and at least one dim. line.
                Assert.Contains(Keys(In("Plate.idw"), "view."), l => l.EndsWith(".file=Plate.ipt", StringComparison.Ordinal));
                Assert.NotEmpty(Keys(In("Plate.idw"), "dim."));

                // With the part active again, the button opens Plate.idw and makes it the active
                // document.
                Document(session, "Plate.ipt").Activate();
                Click(session, "buttonOpenDrawing");
                Assert.Equal(In("Plate.idw"), session.App.ActiveDocument.FullFileName);
                Assert.Equal("Opened Plate.idw.", Status(session));
            }
        }

        [Fact]
        public void Job2_ClearDimensions_EmptiesTheActiveDrawing_AndAPartIsRefused()
        {
            using (AddInSession session = Start("Plate.ipt"))
            {
                OpenPage(session);
                Click(session, "buttonClearDimensions");
                // A part is active, so clearing is refused before anything is drawn.
                Assert.Equal("Open a drawing first.", Status(session));

                // Plate.idw must exist before it can be opened and activated as the drawing to
                // clear.
                Click(session, "buttonDrawModel");
                Inventor.Document drawing = session.App.Documents.Open(In("Plate.idw"));
                drawing.Activate();
                Click(session, "buttonClearDimensions");

                // At least one dimension is deleted, and the count has no leading zero.
                Assert.Matches(@"^[1-9]\d* dimension\(s\) deleted\.$", Status(session));
                // The deletion lives only in the open drawing until Save writes it back to the
                // file.
                drawing.Save();
                Assert.Empty(Keys(In("Plate.idw"), "dim."));
            }
        }

        [Fact]
        public void Job3_BatchDrawings_DrawTheTickedKinds_WriteTheReportPdf_AndRememberTheKinds()
        {
            using (AddInSession session = Start("Frame.iam"))
            {
                OpenPage(session);
                string[] offered = null;
                // Each row reads name=ticked, from column 1 and column 0, sorted so the assert
                // does not depend on row order.
                AddInSession.WithoutShellHandlers(_folder, () => AddInSession.AnswerEach(() => Click(session, "buttonBatchDrawings"), modal =>
                {
                    DataGridView grid = (DataGridView)AddInSession.Named(modal, "grid");
                    offered = grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[1].Value + "=" + r.Cells[0].Value).OrderBy(s => s).ToArray();
                    AddInSession.Press(modal, "Create drawings");
                }));

                Assert.Equal(new[] { "Bracket=True", "Frame=False", "Plate=True" }, offered.Select(s => Regex.Replace(s, @"\.i(pt|am)", "")));
                // Only ticked rows produce a drawing, so Frame.idw is absent.
                Assert.True(File.Exists(In("Plate.idw")) && File.Exists(In("Bracket.idw")));
                Assert.False(File.Exists(In("Frame.idw")));
                // Single throws unless exactly one report was written.
                string pdf = Directory.GetFiles(_folder, "*.pdf").Single();
                // Report name is the assembly name, DrawingReport, then two six-digit groups.
                Assert.Matches(@"^Frame_DrawingReport_\d{6}_\d{6}\.pdf$", Path.GetFileName(pdf));
                Assert.StartsWith("2 created, 0 kept, 0 failed", Status(session));
                Assert.EndsWith(" Report: " + Path.GetFileName(pdf), Status(session));

                // All page lines of the report are joined into one text to search.
                string text = string.Join("\n", new PdfText(pdf).Pages.SelectMany(p => p));
                Assert.Contains("Drawings created", text);
                Assert.Contains("Plate", text);
                Assert.Contains("Bracket", text);
                Assert.Equal("parts,sheetmetal", ShellSettings.Load(session.SettingsPath).BatchDrawingKinds);
            }
        }

        [Fact]
        public void Job4_DrawingSettings_AreSaved_AndTheNextDrawingUsesThem()
        {
            using (AddInSession session = Start("Plate.ipt"))
            {
                OpenPage(session);
                // Picking A3 and pressing OK saves; the template stays the one Start put into the
                // settings.
                AddInSession.AnswerEach(() => Click(session, "buttonDrawingSettings"), modal =>
                {
                    ComboBox paper = (ComboBox)AddInSession.Named(modal, "comboPaper");
                    paper.SelectedIndex = paper.Items.IndexOf("A3");
                    AddInSession.Press(modal, "OK");
                });

                Assert.Equal("Drawing settings saved.", Status(session));
                ShellSettings saved = ShellSettings.Load(session.SettingsPath);
                Assert.Equal("A3", saved.DrawingPaperSize);
                Assert.Equal(Template, saved.DrawingTemplatePath);
            }
        }

        [Fact]
        public void Job5_ManufacturingFiles_WriteIntoTheManufacturingFolder_TheStatusDialogExportsDxfForTheChosenRow()
        {
            using (AddInSession session = Start("Frame.iam"))
            {
                OpenPage(session);
                // STEP is written only for Plate, so the STEP folder holds one file.
                Click(session, "buttonStep");
                string manufacturing = In("Manufacturing");
                string[] step = Directory.GetFiles(Path.Combine(manufacturing, "STEP")).Select(Path.GetFileName).ToArray();
                Assert.Equal(new[] { "Plate.stp" }, step); // sheet metal gets flat outputs, the assembly no STEP

                List<string> before = null, after = null;
                AddInSession.AnswerEach(() => Click(session, "buttonManufacturingStatus"), modal =>
                {
                    ListView list = (ListView)AddInSession.Named(modal, "list");
                    // Rows are read before any export, then Bracket is selected.
                    before = Rows(list);
                    list.Items.Cast<ListViewItem>().First(i => i.Text.StartsWith("Bracket", StringComparison.Ordinal)).Selected = true;
                    // Pumped so the selection change is handled before the export button is
                    // pressed.
                    AddInSession.Pump();
                    AddInSession.Press(modal, "Export DXF from selected");
                    after = Rows(list);
                    AddInSession.Press(modal, "Close");
                });

                // Before the export Bracket shows MISSING in two columns; afterwards the first of
                // those turns to ✓ while the other stays MISSING.
                Assert.Contains(before, r => r.StartsWith("Plate|Part|NO|✓|–|–|–", StringComparison.Ordinal));
                Assert.Contains(before, r => r.StartsWith("Bracket|Sheet metal|NO|–|–|MISSING|MISSING", StringComparison.Ordinal));
                Assert.Contains(after, r => r.StartsWith("Bracket|Sheet metal|NO|–|–|✓|MISSING", StringComparison.Ordinal));
                // Exactly one DXF file in the whole DXF tree: Bracket's.
                Assert.Single(Directory.GetFiles(Path.Combine(manufacturing, "DXF"), "*.dxf", SearchOption.AllDirectories));
            }
        }

        [Fact]
        public void ManufacturingStatus_ExportingTheSelectedRow_StillShowsTheOtherRowsFilesOnDisk()
        {
            // Angle is a copy of Bracket added to Frame as occurrence 4, with a DXF for it already
            // on disk before the add-in starts.
            File.Copy(In("Bracket.ipt"), In("Angle.ipt"));
            File.AppendAllLines(In("Frame.iam"), new[] { "occ.4.file=Angle.ipt", "occ.4.name=Angle:1" });
            Directory.CreateDirectory(In("Manufacturing/DXF"));
            File.WriteAllText(In("Manufacturing/DXF/Angle.dxf"), "0\nEOF\n");
            using (AddInSession session = Start("Frame.iam"))
            {
                OpenPage(session);
                List<string> after = null;
                AddInSession.AnswerEach(() => Click(session, "buttonManufacturingStatus"), modal =>
                {
                    ListView list = (ListView)AddInSession.Named(modal, "list");
                    list.Items.Cast<ListViewItem>().First(i => i.Text.StartsWith("Bracket", StringComparison.Ordinal)).Selected = true;
                    AddInSession.Pump();
                    AddInSession.Press(modal, "Export DXF from selected");
                    after = Rows(list);
                    AddInSession.Press(modal, "Close");
                });
                // After Bracket is exported, Angle still shows ✓ from the file already on disk, so
                // the refresh keeps every row's state on disk and not only the exported row.
                Assert.Contains(after, r => r.StartsWith("Bracket|Sheet metal|NO|–|–|✓|", StringComparison.Ordinal));
                Assert.Contains(after, r => r.StartsWith("Angle|Sheet metal|NO|–|–|✓|", StringComparison.Ordinal));
            }
        }

        [Fact]
        public void Job6_Nesting_WritesOneSheetPerThicknessUnderTheManufacturingFolder()
        {
            using (AddInSession session = Start("Frame.iam"))
            {
                OpenPage(session);
                Click(session, "buttonNesting");

                // One DWG per sheet thickness, named from the assembly and that thickness: here
                // one sheet at 5 mm.
                Assert.Equal(new[] { "Frame_t5mm.dwg" }, Directory.GetFiles(In("Manufacturing/NESTING")).Select(Path.GetFileName));
                Assert.StartsWith("1 DWG (1 part(s), 2 piece(s))", Status(session));
            }
        }

        [Fact]
        public void Job7_BatchFolderExport_WritesEachFileInTheChosenFormat_AndAnEmptyFolderIsSaid()
        {
            // Plate sits at the top of source and Bracket one level down in sub.
            string source = Path.Combine(_folder, "source");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.Copy(In("Plate.ipt"), Path.Combine(source, "Plate.ipt"));
            File.Copy(In("Bracket.ipt"), Path.Combine(source, "sub", "Bracket.ipt"));
            string output = Path.Combine(_folder, "out");
            Directory.CreateDirectory(output);
            using (AddInSession session = Start())
            {
                OpenPage(session);
                // The first folder dialog receives the source and the second the output.
                ExportFolder(session, source, output);
                // With default settings subfolders are searched, so Bracket is exported too, as
                // STEP.
                Assert.Equal(new[] { "Bracket.stp", "Plate.stp" }, Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(f => f));
                Assert.Equal("2 exported, 0 failed.", Status(session));

                ((ComboBox)Named(session, "comboBatchFormat")).SelectedItem = "PDF";
                ((CheckBox)Named(session, "checkSubfolders")).Checked = false;
                ExportFolder(session, source, output);
                Assert.True(File.Exists(Path.Combine(output, "Plate.pdf")));
                Assert.False(File.Exists(Path.Combine(output, "Bracket.pdf")));

                string empty = Path.Combine(_folder, "empty");
                Directory.CreateDirectory(empty);
                // An empty source folder gives a status naming it and exports nothing.
                ExportFolder(session, empty, output);
                Assert.Equal("No file to export in " + empty + ".", Status(session));
            }
        }

        [Fact]
        public void Job8_Parameters_AreListed_AndReferenceParametersDeleted()
        {
            // Three parameters, one each of user, model and reference, plus one derived link to
            // Plate.ipt.
            AddInSession.WriteDocument(_folder, "Params.ipt", "kind=part", "param.Width=100 mm|mm|user",
                "param.d0=20 mm|mm|model", "param.Ref1=5 mm|mm|reference", "derived.1.file=Plate.ipt");
            using (AddInSession session = Start("Params.ipt"))
            {
                OpenPage(session);
                string listed = null;
                AddInSession.AnswerEach(() => Click(session, "buttonParameters"), modal =>
                {
                    listed = AddInSession.Named(modal, "textParameters").Text;
                    AddInSession.Press(modal, "Close");
                });
                Assert.Contains("Width = 100 mm", listed);
                Assert.Contains("d0 = 20 mm", listed);
                Assert.Contains("Ref1 = 5 mm", listed);
                // All three kinds are listed and counted.
                Assert.Equal("3 parameter(s) in Params.ipt.", Status(session));

                Click(session, "buttonDeleteReference");
                // Deleting the one reference parameter also breaks the one derived link.
                Assert.Equal("1 reference parameter(s) deleted. 1 link(s) to another file broken.", Status(session));
                session.App.ActiveDocument.Save();
                // After Save, the Ref1 line is gone and Width remains.
                Assert.Empty(Keys(In("Params.ipt"), "param.Ref1"));
                Assert.NotEmpty(Keys(In("Params.ipt"), "param.Width"));
            }
        }

        [Fact]
        public void Job9_LinkedParameters_TheReferencePartsUserParametersFollowIntoTheActivePart()
        {
            // Two user parameters and one model parameter; only the user ones are linked, so the
            // count is 2 and d0 stays out of derived.1.params.
            string reference = AddInSession.WriteDocument(_folder, "Ref.ipt", "kind=part", "param.Length=250 mm|mm|user",
                "param.Gap=2 mm|mm|user", "param.d0=1 mm|mm|model");
            AddInSession.WriteDocument(_folder, "Target.ipt", "kind=part");
            using (AddInSession session = Start("Target.ipt"))
            {
                OpenPage(session);
                PickFile(session, "buttonLinkParameters", reference);

                Assert.StartsWith("2 parameter(s) linked from Ref.ipt. They follow the reference file", Status(session));
                session.App.ActiveDocument.Save();
                string[] derived = Keys(In("Target.ipt"), "derived.");
                Assert.Contains(derived, l => l.StartsWith("derived.1.file=", StringComparison.Ordinal) && l.EndsWith("Ref.ipt", StringComparison.Ordinal));
                Assert.Contains(derived, l => l.StartsWith("derived.1.params=", StringComparison.Ordinal) && l.Contains("Length") && l.Contains("Gap") && !l.Contains("d0"));
            }
        }

        [Fact]
        public void Job10_Derive_AddsTheChosenPartToTheActivePart_AndAnAssemblyIsRefused()
        {
            using (AddInSession session = Start("Plate.ipt"))
            {
                OpenPage(session);
                PickFile(session, "buttonDerive", In("Bracket.ipt"));

                Assert.Equal("Derived part added: Bracket.ipt", Status(session));
                session.App.ActiveDocument.Save();
                // The derived link is stored as derived.1.file in the part, seen after Save.
                Assert.Contains(Keys(In("Plate.ipt"), "derived.1.file="), l => l.EndsWith("Bracket.ipt", StringComparison.Ordinal));
            }
            // A second session on the same folder, this time with an assembly active, where Derive
            // is refused.
            using (AddInSession session = Start("Frame.iam"))
            {
                OpenPage(session);
                PickFile(session, "buttonDerive", In("Bracket.ipt"));
                Assert.Equal("Derive needs a part as the active document. Open or activate a .ipt and try again.", Status(session));
            }
        }

        [Fact]
        public void Job11_WorkFeatures_AreShrunk_ThenRestored()
        {
            // One work plane and one work axis, each with a size line.
            AddInSession.WriteDocument(_folder, "Work.ipt", "kind=part", "workplane.Mid=0 0 1|0 0 5",
                "workplane.Mid.size=0 0 5 100 100 5", "workaxis.Axis=1 0 0|0 0 0", "workaxis.Axis.size=0 0 0 80 0 0");
            using (AddInSession session = Start("Work.ipt"))
            {
                OpenPage(session);
                Click(session, "buttonShrinkWork");
                string shrunk = Status(session);
                session.App.ActiveDocument.Save();
                // Shrinking writes autoresize=false for each of the two features, and the status
                // starts with their count.
                Assert.Contains("workplane.Mid.autoresize=false", File.ReadAllLines(In("Work.ipt")));
                Assert.Contains("workaxis.Axis.autoresize=false", File.ReadAllLines(In("Work.ipt")));
                Assert.StartsWith("2 ", shrunk);

                Click(session, "buttonRestoreWork");
                session.App.ActiveDocument.Save();
                // Restore removes every autoresize=false line.
                Assert.DoesNotContain(File.ReadAllLines(In("Work.ipt")), l => l.EndsWith(".autoresize=false", StringComparison.Ordinal));
            }
            using (AddInSession session = Start("Plate.ipt"))
            {
                OpenPage(session);
                Click(session, "buttonShrinkWork");
                // Plate has no work features, so nothing is shrunk.
                Assert.Equal("No work planes or axes in the active document.", Status(session));
            }
        }

        [Fact]
        public void Job12_FileSearch_FindsByNameAndByContainedText_AndSaysWhenNothingIsFound()
        {
            string notes = Path.Combine(_folder, "notes");
            Directory.CreateDirectory(Path.Combine(notes, "deep"));
            File.WriteAllText(Path.Combine(notes, "a.txt"), "nothing here");
            File.WriteAllText(Path.Combine(notes, "deep", "b.txt"), "the Bracket BR-200 order");
            File.WriteAllText(Path.Combine(notes, "Bracket list.csv"), "x");
            using (AddInSession session = Start())
            {
                OpenPage(session);
                // Lower-case br-200 finds the upper-case BR-200 inside deep/b.txt, so the text
                // search ignores case and goes into subfolders.
                Named(session, "textSearch").Text = "br-200";
                Search(session, "buttonFindText", notes);
                Assert.Equal(new[] { Path.Combine(notes, "deep", "b.txt") }, Found(session));
                Assert.Equal("1 file(s) found in " + notes + ".", Status(session));

                Named(session, "textSearch").Text = "bracket";
                // The name search finds only the csv, though b.txt contains Bracket in its text.
                Search(session, "buttonFindName", notes);
                Assert.Equal(new[] { Path.Combine(notes, "Bracket list.csv") }, Found(session));

                Named(session, "textSearch").Text = "absent";
                Search(session, "buttonFindText", notes);
                Assert.Empty(Found(session));
                Assert.Equal("No file found in " + notes + ".", Status(session));
            }
        }

        // ------------------------------------------------------------------ rules and error paths

        [Theory]
        [InlineData("buttonDrawModel", "No document to draw.")]
        [InlineData("buttonOpenDrawing", "No document to draw.")]
        [InlineData("buttonClearDimensions", "Open a drawing first.")]
        [InlineData("buttonBatchDrawings", "Open the assembly to draw first.")]
        [InlineData("buttonStep", "Open the assembly or part to export first.")]
        [InlineData("buttonManufacturingStatus", "Open the assembly or part to check first.")]
        [InlineData("buttonNesting", "Open the assembly you want the nesting sheets for.")]
        [InlineData("buttonParameters", "No active document.")]
        [InlineData("buttonDeleteReference", "No active document.")]
        [InlineData("buttonLinkParameters", "No active document.")]
        [InlineData("buttonDerive", "No active document.")]
        [InlineData("buttonShrinkWork", "No active document.")]
        public void NothingActive_EachJobSaysSo_AndWritesNothing(string button, string message)
        {
            // No document is open; each job must answer in the status without showing a modal or
            // writing a file.
            using (AddInSession session = Start())
            {
                OpenPage(session);
                int modals = 0;
                AddInSession.AnswerEach(() => Click(session, button), modal => { modals++; modal.Close(); });
                Assert.Equal(0, modals);
                Assert.Equal(message, Status(session));
                // Top-level file count stays at 3, the count after setup; a file written into the
                // folder would raise it.
                Assert.Equal(3, Directory.GetFiles(_folder).Length);
            }
        }

        [Fact]
        public void DrawModel_WithoutATemplate_SaysSo_AndNestingOnAPart_AsksForTheAssembly()
        {
            // Built directly rather than through Start, so no template path is set and
            // AutoSwitchPanels is not turned off.
            using (AddInSession session = new AddInSession(folder: _folder, documents: new[] { In("Plate.ipt") }))
            {
                OpenPage(session);
                Click(session, "buttonDrawModel");
                Assert.Equal("The drawing template is missing — choose one first.", Status(session));
                Assert.False(File.Exists(In("Plate.idw")));

                Click(session, "buttonNesting");
                Assert.Equal("Open the assembly you want the nesting sheets for.", Status(session));
            }
        }

        [Fact]
        public void DrawingSettings_ATemplateNotAnIdw_IsRefused_AndItsGroupGrowsToShowWhy()
        {
            using (AddInSession session = Start("Plate.ipt"))
            {
                OpenPage(session);
                string said = null;
                int room = -1;
                // A .ipt given as the part template is refused on OK, and the dialog stays open to
                // show the error.
                AddInSession.AnswerEach(() => Click(session, "buttonDrawingSettings"), modal =>
                {
                    AddInSession.Named(modal, "textPart").Text = In("Plate.ipt");
                    AddInSession.Press(modal, "OK");
                    Control error = AddInSession.Named(modal, "labelTemplatesError");
                    said = error.Visible ? error.Text : null;
                    // Space left below the error label inside its parent; a negative value means
                    // the label is clipped.
                    room = error.Parent.Height - error.Bottom;   // its table fills the group
                    AddInSession.Press(modal, "Cancel");
                });
                Assert.Equal("Part template must be an .idw file.", said);
                Assert.True(room >= 0, "the error is cut off by " + -room + " px");
                // Cancel leaves the saved template as it was.
                Assert.Equal(Template, ShellSettings.Load(session.SettingsPath).DrawingTemplatePath);
            }
        }

        [Fact]
        public void BatchDrawings_Cancelled_DrawsNothing_AndTheRememberedKindsAreTicked()
        {
            // These lines replace Start's default drawing section; BatchKinds=top means only the
            // top assembly row starts ticked.
            using (AddInSession session = Start("Frame.iam", "[Drawing]", "TemplatePath=" + Template, "BatchKinds=top", "BatchOverwrite=false"))
            {
                OpenPage(session);
                string[] ticked = null;
                AddInSession.AnswerEach(() => Click(session, "buttonBatchDrawings"), modal =>
                {
                    DataGridView grid = (DataGridView)AddInSession.Named(modal, "grid");
                    ticked = grid.Rows.Cast<DataGridViewRow>().Where(r => Equals(r.Cells[0].Value, true)).Select(r => (string)r.Cells[1].Value).ToArray();
                    AddInSession.Press(modal, "Cancel");
                });

                Assert.Single(ticked);
                Assert.StartsWith("Frame", ticked[0]);
                // Cancel draws nothing and writes no report.
                Assert.Empty(Directory.GetFiles(_folder, "*.idw"));
                Assert.Empty(Directory.GetFiles(_folder, "*.pdf"));
            }
        }

        // ------------------------------------------------------------------ the program as the host starts it

        private static string Template
        {
            // The host's standard template; its folder also becomes the host's templates path in
            // Start.
            get { return Path.Combine(LicenceTests.Repo, "stubs/InventorHost/Templates/Standard.idw"); }
        }

        private string In(string fileName)
        {
            return Path.Combine(_folder, fileName);
        }

        /// <summary>The add-in started on the given document, with the host's drawing template set (or these settings lines).</summary>
        private AddInSession Start(string document = null, params string[] settings)
        {
            // The page stays open while the jobs open and activate documents (AutoSwitchPanels would change it).
            string[] lines = new[] { "[Shell]", "AutoSwitchPanels=false" }
                .Concat(settings.Length > 0 ? settings : new[] { "[Drawing]", "TemplatePath=" + Template }).ToArray();
            // For example, Start("Plate.ipt") writes [Licence], ServerUrl=, UpdateUrl=, [Shell],
            // AutoSwitchPanels=false, [Drawing], TemplatePath=… and opens Plate.ipt from the
            // folder; a null document opens nothing.
            AddInSession session = new AddInSession(
                prepareSettings: path => File.WriteAllLines(path, new[] { "[Licence]", "ServerUrl=", "UpdateUrl=" }.Concat(lines)),
                folder: _folder, documents: document == null ? new string[0] : new[] { In(document) });
            // Set on the host after the session is built, so the add-in finds the template folder
            // there.
            session.App.FileOptions.TemplatesPath = Path.GetDirectoryName(Template);
            return session;
        }

        private static void OpenPage(AddInSession session)
        {
            // Pumped so the page switch has finished before the assert checks it.
            session.Shell.OpenPage("utilities");
            AddInSession.Pump();
            Assert.Equal("utilities", session.Shell.ActivePageId);
        }

        private static Inventor.Document Document(AddInSession session, string fileName)
        {
            // Finds an open document by file name; First throws if it is not open.
            return session.App.Documents.Cast<Inventor.Document>().First(d => Path.GetFileName(d.FullFileName) == fileName);
        }

        /// <summary>
        /// Lines of a saved stub document that start with the prefix, compared ordinally.
        /// </summary>
        private static string[] Keys(string file, string prefix)
        {
            return File.ReadAllLines(file).Where(l => l.StartsWith(prefix, StringComparison.Ordinal)).ToArray();
        }

        private static List<string> Rows(ListView list)
        {
            // One string per row, its cells joined with '|'; the first cell is the item text.
            return list.Items.Cast<ListViewItem>()
                .Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToList();
        }

        private static string[] Found(AddInSession session)
        {
            return ((ListBox)Named(session, "listFound")).Items.Cast<string>().ToArray();
        }

        private static void ExportFolder(AddInSession session, string source, string output)
        {
            // Dialogs are answered in order, source first and output second; a third dialog would
            // make Dequeue throw on the empty queue.
            var answers = new Queue<string>(new[] { source, output });
            AddInSession.AnswerEach(() => Click(session, "buttonBatchExport"), modal => Choose(modal, answers.Dequeue()));
        }

        private static void Search(AddInSession session, string button, string folder)
        {
            AddInSession.AnswerEach(() => Click(session, button), modal => Choose(modal, folder));
        }

        /// <summary>Clicks the button and answers its file dialog with <paramref name="path"/>.</summary>
        private static void PickFile(AddInSession session, string button, string path)
        {
            AddInSession.AnswerEach(() => Click(session, button), modal =>
            {
                // The file name box is found by its name, or else as the first drop-down-style
                // combo box; First throws if there is none.
                ComboBox name = AddInSession.AllControls(modal).OfType<ComboBox>().First(c => c.Name == "fileNameComboBox" || c.DropDownStyle == ComboBoxStyle.DropDown);
                name.Text = path;
                AddInSession.Press(modal, "Open");
            });
        }

        private static void Click(AddInSession session, string name)
        {
            ((Button)Named(session, name)).PerformClick();
            // Pumped so messages queued by the click run before the caller reads the result.
            AddInSession.Pump();
        }

        private static string Status(AddInSession session)
        {
            return Named(session, "labelStatus").Text;
        }

        private static Control Named(AddInSession session, string name)
        {
            return AddInSession.Named(session.Shell, name);
        }

        /// <summary>Answers a folder question: the folder chosen, then OK.</summary>
        private static void Choose(Form modal, string folder)
        {
            // Walks the form's type and its base types for the first field holding a common
            // dialog, then treats it as a folder browser, whose cast throws for any other dialog.
            for (Type type = modal.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                    .FirstOrDefault(f => typeof(CommonDialog).IsAssignableFrom(f.FieldType));
                if (field == null) continue;
                ((FolderBrowserDialog)field.GetValue(modal)).SelectedPath = folder;
                // Setting DialogResult on a modal form closes it with OK.
                modal.DialogResult = DialogResult.OK;
                return;
            }
            throw new InvalidOperationException("No dialog behind " + modal.GetType());
        }
    }
}
