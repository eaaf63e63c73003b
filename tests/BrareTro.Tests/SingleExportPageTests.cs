/*
 * Tests the Single Export page by driving an AddInSession end to end. Each test writes documents
 * as key=value lines into a new folder and starts a session on them. It then opens the page,
 * points the output folder under the test folder, selects occurrences as a user would and clicks
 * buttons. Finally it checks the status label text and the files written into the PDF, DXF, STEP
 * and STL subfolders. The page must be opened before any control is looked up, and every action is
 * followed by AddInSession.Pump before the page is read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BrareTro.Tests
{
    /// <summary>
    /// The Single Export page from the host start: the list it fills from the active part or the
    /// selected occurrences, its output folder, and the PDF, DXF, STEP, STL, 3D PDF and Export All buttons.
    /// </summary>
    public class SingleExportPageTests
    {
        // ------------------------------------------------------------------ documents

        /// <summary>A plate with its drawing, a sheet-metal bracket and a frame placing one plate and two brackets.</summary>
        private static string Frame(string folder)
        {
            // The plate's range gives a 200 x 100 x 10 box; the STL test looks for its 200, and
            // its part number marks it apart from the bracket.
            AddInSession.WriteDocument(folder, "Plate.ipt", "kind=part",
                "prop.Design Tracking Properties.Part Number=PL-100",
                "range.min=0 0 0", "range.max=200 100 10", "volume=196858", "mass=1.545");
            // The plate's companion drawing: its "Sheet:1" is what the PDF test finds in
            // Plate.pdf, and no other document in this set has a drawing.
            Drawing(folder, "Plate.idw", "Plate.ipt", "Sheet:1", "111 55");
            // The bracket is sheet metal, 5 mm thick with a 50 x 95 flat pattern; the DXF test
            // expects a "5mm" folder and suffix and 95.0 in the output.
            AddInSession.WriteDocument(folder, "Bracket.ipt", "kind=sheetmetal",
                "prop.Design Tracking Properties.Part Number=BR-200",
                "prop.Design Tracking Properties.Material=Aluminium 6061",
                "sheetmetal.thickness=5 mm", "flat.width=50", "flat.length=95",
                "range.min=0 0 0", "range.max=50 50 50");
            // The assembly places Bracket.ipt twice, so three occurrences refer to only two
            // distinct files; only the assembly's path is returned.
            return AddInSession.WriteDocument(folder, "Frame.iam", "kind=assembly",
                "occ.1.file=Plate.ipt", "occ.1.name=Plate:1",
                "occ.2.file=Bracket.ipt", "occ.2.name=Bracket:1",
                "occ.3.file=Bracket.ipt", "occ.3.name=Bracket:2", "occ.3.transform=150 0 10");
        }

        /// <summary>A drawing of one sheet (or a first sheet and a second) holding one view of the model, of a size that tells it apart.</summary>
        private static string Drawing(string folder, string fileName, string model, string sheetName, string viewSize,
            string secondSheetName = null, string secondViewSize = null)
        {
            // Sheet 1 always holds one view of the model at 200,150; the view size alone tells
            // drawings apart in the DXF source test.
            var lines = new List<string> { "kind=drawing",
                "sheet.1.name=" + sheetName, "sheet.1.size=A3",
                "view.1.sheet=1", "view.1.file=" + model, "view.1.position=200 150", "view.1.size=" + viewSize };
            // A second sheet and view are added only when a second sheet name is given;
            // secondViewSize is read only then.
            if (secondSheetName != null)
            {
                lines.AddRange(new[] { "sheet.2.name=" + secondSheetName, "sheet.2.size=A3",
                    "view.2.sheet=2", "view.2.file=" + model, "view.2.position=200 150", "view.2.size=" + secondViewSize });
            }
            // Lines go to WriteDocument in order, so sheet 1 and its view come first.
            return AddInSession.WriteDocument(folder, fileName, lines.ToArray());
        }

        /// <summary>
        /// Returns a callback that writes the settings file at the path it is given: an empty
        /// Licence section first, then any extra lines in the order passed.
        /// </summary>
        private static Action<string> Settings(params string[] more)
        {
            return path => File.WriteAllLines(path, new[] { "[Licence]", "ServerUrl=", "UpdateUrl=" }.Concat(more));
        }

        // With AutoSwitchPanels on, the add-in server opens the Blocks page when a part is activated and the Selection
        // page when an assembly is, so the shell would leave this page (and its list and status line) where a test
        // activates a document, or publishes a 3D PDF (a window opened on the part, the assembly re-activated after).
        private static readonly Action<string> NoAutoSwitch = Settings("[Shell]", "AutoSwitchPanels=false");

        // ------------------------------------------------------------------ the page

        private static void OpenPage(AddInSession session)
        {
            session.Shell.OpenPage("singleexport");
            AddInSession.Pump();
        }

        private static T Control<T>(AddInSession session, string name) where T : Control
        {
            // The cast throws if the control under that name is of another type.
            return (T)AddInSession.Named(session.Shell, name);
        }

        private static void Click(AddInSession session, string button)
        {
            Control<Button>(session, button).PerformClick();
            AddInSession.Pump();
        }

        private static string[] Listed(AddInSession session)
        {
            // Each list item's text is the model's file name, for example "Bracket.ipt", so tests
            // compare file names rather than occurrence names.
            return Control<ListView>(session, "listComponents").Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
        }

        private static string Status(AddInSession session)
        {
            return Control<Label>(session, "labelStatus").Text;
        }

        private static string OutputFolder(AddInSession session, string folder)
        {
            // Replaces the default output (the "Manufacturing" folder beside the document) with
            // Out under the test folder, so every file can be found there.
            string output = Path.Combine(folder, "Out");
            Control<TextBox>(session, "textOutputFolder").Text = output;
            return output;
        }

        /// <summary>Selects occurrences of the active assembly by name as the host does (a user's pick).</summary>
        private static void Select(AddInSession session, params string[] names)
        {
            // Requires an assembly to be the active document; the cast fails otherwise.
            var assembly = (Inventor.AssemblyDocument)session.App.ActiveDocument;
            // First throws if no occurrence has that name, so a misspelt name fails the test here.
            List<object> picked = names.Select(n => (object)assembly.ComponentDefinition.Occurrences.Cast<Inventor.ComponentOccurrence>()
                .First(o => o.Name == n)).ToList();
            // With no names the picked list is empty, which clears the selection.
            session.App.CommandManager.UserInputEvents.SelectByUser(picked);
            AddInSession.Pump();
        }

        private static string Text(string path)
        {
            return File.ReadAllText(path);
        }

        // ------------------------------------------------------------------ the jobs

        [Fact]
        public void TheList_FillsFromEachDistinctSelectedOccurrence_FollowsTheSelection_AndTheActivePart()
        {
            // Plate.ipt is opened as well so the test can activate it later without opening a
            // file.
            string folder = AddInSession.NewFolder();
            string frame = Frame(folder);
            string plate = Path.Combine(folder, "Plate.ipt");
            using (AddInSession session = new AddInSession(folder: folder, documents: new[] { plate, frame }, prepareSettings: NoAutoSwitch))
            {
                OpenPage(session);
                // Before any pick the active document is the assembly and nothing is selected, so
                // the list is empty and the status asks for a selection.
                Assert.Empty(Listed(session));
                Assert.Equal("Select the components to export in the assembly.", Status(session));

                // Three picks reach two files: both bracket occurrences share Bracket.ipt, so the
                // list holds each file once and the count reads 2.
                Select(session, "Bracket:1", "Bracket:2", "Plate:1");
                Assert.Equal(new[] { "Bracket.ipt", "Plate.ipt" }, Listed(session));
                Assert.Equal("2 component(s) selected.", Status(session));

                // A new pick replaces the list rather than adding to it, and an empty pick empties
                // it.
                Select(session, "Plate:1");
                Assert.Equal(new[] { "Plate.ipt" }, Listed(session));
                Select(session);
                Assert.Empty(Listed(session));

                // With the part active, the part itself is listed without any selection;
                // NoAutoSwitch keeps the shell on this page across the activation.
                session.App.Documents.Cast<Inventor.Document>().First(d => d.FullFileName == plate).Activate();
                AddInSession.Pump();
                Assert.Equal(new[] { "Plate.ipt" }, Listed(session));
                Assert.Equal("1 component(s) selected.", Status(session));
            }
        }

        [Fact]
        public void TheOutputFolder_DefaultsBesideTheDocument_BrowsePicksAnother_AndOpenSaysWhenItIsNotThereYet()
        {
            string folder = AddInSession.NewFolder();
            string plate = AddInSession.WriteDocument(folder, "Plate.ipt", "kind=part");
            string chosen = Path.Combine(folder, "Chosen");
            Directory.CreateDirectory(chosen);
            using (AddInSession session = new AddInSession(folder: folder, documents: new[] { plate }))
            {
                OpenPage(session);
                TextBox output = Control<TextBox>(session, "textOutputFolder");
                // The default output folder is "Manufacturing" beside the active document.
                Assert.Equal(Path.Combine(folder, "Manufacturing"), output.Text);

                // AnsweringModals runs the click while the callback answers the folder dialog it
                // opens.
                AddInSession.AnsweringModals(() => Click(session, "buttonBrowse"), modal => PickFolder(modal, chosen));
                Assert.Equal(chosen, output.Text);

                // Cancelling the dialog keeps the folder picked before.
                AddInSession.AnsweringModals(() => Click(session, "buttonBrowse"), modal => AddInSession.Press(modal, "Cancel"));
                Assert.Equal(chosen, output.Text);

                // Emptied, the field takes the default again; that folder is not made until something is exported.
                output.Text = string.Empty;
                Click(session, "buttonOpenFolder");
                Assert.Equal(Path.Combine(folder, "Manufacturing"), output.Text);
                // Open does not create the default folder; it only reports that the folder is
                // missing.
                Assert.Equal("Output folder does not exist yet.", Status(session));
            }
        }

        /// <summary>Walks the folder dialog's tree from My Computer down to <paramref name="path"/>, selects it and presses OK.</summary>
        private static void PickFolder(Form modal, string path)
        {
            // If the dialog has no tree, or the tree has no nodes, nothing is pressed.
            TreeView tree = AddInSession.AllControls(modal).OfType<TreeView>().FirstOrDefault();
            if (tree == null || tree.Nodes.Count == 0) return;
            // My Computer is looked for among the children of the tree's first root node.
            TreeNode node = tree.Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text == "My Computer");
            node.Expand();
            // The path's first segment is then matched among the children of My Computer's first
            // child.
            node = node.Nodes[0];
            // A path such as C:\a\b splits into "C:", "a" and "b"; each is matched by exact node
            // text one level deeper.
            foreach (string part in path.Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries))
            {
                node.Expand();
                // Expanding fills the child nodes; DoEvents lets the dialog process that before
                // the children are searched.
                Application.DoEvents();
                node = node.Nodes.Cast<TreeNode>().First(n => n.Text == part);
            }
            tree.SelectedNode = node;
            AddInSession.Press(modal, "OK");
        }

        [Fact]
        public void Pdf_ExportsTheCompanionDrawing_ElseTheModel_IntoThePdfFolder()
        {
            string folder = AddInSession.NewFolder();
            string frame = Frame(folder);
            using (AddInSession session = new AddInSession(folder: folder, documents: new[] { frame }))
            {
                OpenPage(session);
                string output = OutputFolder(session, folder);
                Select(session, "Plate:1", "Bracket:1");
                Click(session, "buttonPdf");

                // Two file(s), one per selected file: the plate goes through its drawing and the
                // bracket through its model.
                Assert.Equal("PDF export complete: 2 file(s) written.", Status(session));
                string plate = Text(Path.Combine(output, "PDF", "Plate.pdf"));
                Assert.StartsWith("%PDF", plate);
                Assert.Contains("Sheet:1", plate);                 // the drawing's sheet
                string bracket = Text(Path.Combine(output, "PDF", "Bracket.pdf"));
                // The bracket has no drawing, so its PDF comes from the model and carries the
                // model's title instead of a sheet name.
                Assert.Contains("/Title (Bracket", bracket);       // the model: the bracket has no drawing
                Assert.DoesNotContain("Sheet:1", bracket);
            }
        }

        [Fact]
        public void Dxf_OfASheetMetalPart_WritesItsFlatPattern_WithTheLaserSettingsFolderSuffixesAndTexts()
        {
            string folder = AddInSession.NewFolder();
            Frame(folder);
            string bracket = Path.Combine(folder, "Bracket.ipt");
            // The laser settings sort files into thickness folders, add thickness and quantity
            // suffixes, and write part number and material into the DXF.
            using (AddInSession session = new AddInSession(folder: folder, documents: new[] { bracket },
                prepareSettings: Settings("[Laser]", "Method=ThicknessFolders", "SuffixThickness=true", "SuffixQuantity=true",
                    "TextPartNumber=true", "TextMaterial=true")))
            {
                OpenPage(session);
                string output = OutputFolder(session, folder);
                Click(session, "buttonDxf");

                Assert.Equal("DXF export complete: 1 file(s) written.", Status(session));
                // "5mm" comes from the 5 mm sheet thickness; "1pcs" comes from the single bracket
                // being exported as the active part.
                string dxf = Path.Combine(output, "DXF", "5mm", "Bracket_5mm_1pcs.dxf");
                Assert.True(File.Exists(dxf), "no " + dxf);
                string text = Text(dxf);
                Assert.Contains("IV_OUTER_PROFILE", text);
                // 95 is the flat pattern's length, which shows the DXF was cut from the flat
                // pattern rather than from the folded model.
                Assert.Contains("95.0", text);                     // the flat extents
                Assert.Contains("BR-200", text);
                Assert.Contains("Aluminium 6061", text);
            }
        }

        [Fact]
        public void StepAndStl_WriteTheModelIntoTheirFolders()
        {
            string folder = AddInSession.NewFolder();
            Frame(folder);
            string plate = Path.Combine(folder, "Plate.ipt");
            using (AddInSession session = new AddInSession(folder: folder, documents: new[] { plate }))
            {
                OpenPage(session);
                string output = OutputFolder(session, folder);

                // STEP and STL each write into their own subfolder, named after the model file.
                Click(session, "buttonStp");
                Assert.Equal("STP export complete: 1 file(s) written.", Status(session));
                string step = Text(Path.Combine(output, "STEP", "Plate.stp"));
                Assert.StartsWith("ISO-10303-21;", step);
                Assert.Contains("Plate", step);

                Click(session, "buttonStl");
                Assert.Equal("STL export complete: 1 file(s) written.", Status(session));
                string stl = Text(Path.Combine(output, "STL", "Plate.stl"));
                Assert.StartsWith("solid Plate", stl);
                // 200 is the plate's box length along x.
                Assert.Contains("200", stl);                       // the plate's box
            }
        }

        [Fact]
        public void ThreeDPdf_PublishesTheModelBesideThePdfs()
        {
            string folder = AddInSession.NewFolder();
            string frame = Frame(folder);
            // NoAutoSwitch is needed here because publishing opens a window on the part and then
            // re-activates the assembly.
            using (AddInSession session = new AddInSession(folder: folder, documents: new[] { frame }, prepareSettings: NoAutoSwitch))
            {
                OpenPage(session);
                string output = OutputFolder(session, folder);
                Select(session, "Plate:1");
                Click(session, "button3dPdf");

                Assert.Equal("3D PDF export complete: 1 file(s) written.", Status(session));
                // The 3D PDF shares the PDF folder with a "_3D" suffix; no plain Plate.pdf is
                // written beside it.
                string pdf = Text(Path.Combine(output, "PDF", "Plate_3D.pdf"));
                Assert.Contains("/Title (Plate", pdf);
                Assert.DoesNotContain("Sheet:1", pdf);             // the model, not its drawing
                Assert.False(File.Exists(Path.Combine(output, "PDF", "Plate.pdf")));
            }
        }

        [Fact]
        public void ExportAll_WritesEveryFormatForEachItem_AndCountsAnItemWithNothingAsFailed()
        {
            string folder = AddInSession.NewFolder();
            string frame = Frame(folder);
            using (AddInSession session = new AddInSession(folder: folder, documents: new[] { frame }, prepareSettings: NoAutoSwitch))
            {
                OpenPage(session);
                string output = OutputFolder(session, folder);
                Select(session, "Plate:1", "Bracket:1");
                Click(session, "buttonExportAll");

                // Ten files come from two items times five formats: PDF, DXF, STEP, STL and 3D
                // PDF.
                Assert.Equal("Export All complete: 10 file(s) exported, 0 failed.", Status(session));
                // The plate has no flat pattern, so its DXF can only come from its drawing, while
                // the bracket's comes from its flat pattern.
                foreach (string file in new[] { "PDF/Plate.pdf", "DXF/Plate.dxf", "STEP/Plate.stp", "STL/Plate.stl", "PDF/Plate_3D.pdf",
                    "PDF/Bracket.pdf", "DXF/Bracket.dxf", "STEP/Bracket.stp", "STL/Bracket.stl", "PDF/Bracket_3D.pdf" })
                {
                    Assert.True(File.Exists(Path.Combine(output, file)), "no " + file);
                }

                // A part never saved has neither a file nor a drawing to export from.
                session.App.Documents.Add(Inventor.DocumentTypeEnum.kPartDocumentObject);
                AddInSession.Pump();
                Assert.Single(Listed(session));
                Click(session, "buttonExportAll");
                // An item that yields no file in any format counts once as failed, not once per
                // format.
                Assert.Equal("Export All complete: 0 file(s) exported, 1 failed.", Status(session));
            }
        }

        // ------------------------------------------------------------------ the rules they rest on

        [Fact]
        public void DxfSource_LaserDrawing_ThenFlatPattern_ThenTheDrawingsLaserSheet_ThenTheDrawing_ElseItSaysSo()
        {
            string folder = AddInSession.NewFolder();
            // Each part here is paired with exactly one DXF source, so the output shows which rule
            // won.
            AddInSession.WriteDocument(folder, "Cut.ipt", "kind=part", "range.min=0 0 0", "range.max=80 40 3");
            Drawing(folder, "Cut.idw", "Cut.ipt", "Sheet:1", "111 55");
            // A drawing named with the "_LASER" suffix sits beside the plain Cut.idw; its view is
            // 222 wide.
            Drawing(folder, "Cut_LASER.idw", "Cut.ipt", "Sheet:1", "222 66");
            // Flat is sheet metal and also has a drawing, so its DXF shows whether the flat
            // pattern is preferred over the drawing.
            AddInSession.WriteDocument(folder, "Flat.ipt", "kind=sheetmetal", "sheetmetal.thickness=2 mm", "flat.width=40", "flat.length=70");
            Drawing(folder, "Flat.idw", "Flat.ipt", "Sheet:1", "111 55");
            AddInSession.WriteDocument(folder, "Sheeted.ipt", "kind=part", "range.min=0 0 0", "range.max=80 40 3");
            // Sheeted has one drawing whose second sheet is named LASER, with a view 333 wide.
            Drawing(folder, "Sheeted.idw", "Sheeted.ipt", "Sheet:1", "111 55", "LASER", "333 77");
            AddInSession.WriteDocument(folder, "Drawn.ipt", "kind=part", "range.min=0 0 0", "range.max=80 40 3");
            Drawing(folder, "Drawn.idw", "Drawn.ipt", "Sheet:1", "111 55");
            // Bare has neither drawing nor flat pattern.
            AddInSession.WriteDocument(folder, "Bare.ipt", "kind=part", "range.min=0 0 0", "range.max=80 40 3");
            string assembly = AddInSession.WriteDocument(folder, "Set.iam", "kind=assembly",
                "occ.1.file=Cut.ipt", "occ.1.name=Cut:1", "occ.2.file=Flat.ipt", "occ.2.name=Flat:1",
                "occ.3.file=Sheeted.ipt", "occ.3.name=Sheeted:1", "occ.4.file=Drawn.ipt", "occ.4.name=Drawn:1",
                "occ.5.file=Bare.ipt", "occ.5.name=Bare:1");
            using (AddInSession session = new AddInSession(folder: folder, documents: new[] { assembly }))
            {
                OpenPage(session);
                string dxf = Path.Combine(OutputFolder(session, folder), "DXF");
                Select(session, "Cut:1", "Flat:1", "Sheeted:1", "Drawn:1", "Bare:1");
                Click(session, "buttonDxf");

                // A partial result reports exported / selected and only the last error; here Bare
                // is the one failure.
                Assert.Equal("DXF exported 4 / 5 file(s). Last error: No laser drawing, flat pattern, or drawing found for Bare.ipt.",
                    Status(session));
                // A view of 222 x 66 at x 200 runs from 89 to 311; one of 111 from 144.5 to 255.5; of 333 from 33.5 to 366.5.
                Assert.Contains("311.0", Text(Path.Combine(dxf, "Cut.dxf")));
                // The absence of 255.5 shows that Cut.idw lost to Cut_LASER.idw.
                Assert.DoesNotContain("255.5", Text(Path.Combine(dxf, "Cut.dxf")));
                // The outer profile layer shows the flat pattern was used instead of Flat.idw.
                Assert.Contains("IV_OUTER_PROFILE", Text(Path.Combine(dxf, "Flat.dxf")));
                Assert.Contains("366.5", Text(Path.Combine(dxf, "Sheeted.dxf")));
                // For Sheeted, only the LASER sheet is written and Sheet:1 is left out.
                Assert.DoesNotContain("255.5", Text(Path.Combine(dxf, "Sheeted.dxf")));
                // With nothing better available, Drawn falls back to its drawing's view, 111 wide.
                Assert.Contains("255.5", Text(Path.Combine(dxf, "Drawn.dxf")));
                Assert.False(File.Exists(Path.Combine(dxf, "Bare.dxf")));
            }
        }

        [Fact]
        public void TheButtons_WithNothingListed_OrAModelGoneFromDisk_SayWhy_AndWriteNothing()
        {
            string folder = AddInSession.NewFolder();
            string frame = Frame(folder);
            using (AddInSession session = new AddInSession(folder: folder, documents: new[] { frame }))
            {
                OpenPage(session);
                string output = OutputFolder(session, folder);
                // The active document is the assembly and nothing is picked, so each button stops
                // at the selection message.
                foreach (string button in new[] { "buttonPdf", "buttonDxf", "buttonStp", "buttonStl", "button3dPdf", "buttonExportAll" })
                {
                    Click(session, button);
                    Assert.Equal("Select the components to export in the assembly.", Status(session));
                }
                // None of the buttons created the output folder.
                Assert.False(Directory.Exists(output));

                Select(session, "Plate:1", "Bracket:1");
                // The file is removed after it was listed, so the list still holds it when STEP
                // runs.
                File.Delete(Path.Combine(folder, "Bracket.ipt"));
                Click(session, "buttonStp");
                // With two items and one failure, the status uses the "exported n / m" form
                // together with the error.
                Assert.Equal("STP exported 1 / 2 file(s). Last error: Model file not found for Bracket.ipt.", Status(session));
                Assert.True(File.Exists(Path.Combine(output, "STEP", "Plate.stp")));
                Assert.False(File.Exists(Path.Combine(output, "STEP", "Bracket.stp")));

                Select(session, "Bracket:1");
                Click(session, "buttonStl");
                // When every listed item fails, the status switches to the "export failed" form
                // and shows the error alone.
                Assert.Equal("STL export failed: Model file not found for Bracket.ipt.", Status(session));
            }
        }
    }
}
