/*
 * Drives the design report page through AddInSession much as a user would, and also tests
 * DesignReportEngine, DesignReportPdf and SimplePdfWriter directly. Most tests write Frame.iam
 * with its parts through WriteFrame and start a session on it, optionally with a settings.ini
 * prepared by Settings. They open the "designreport" page and press buttons by control name,
 * pumping messages after each step. Then they read back the issue tree, the status label, the
 * settings file and written PDFs through PdfText. Settings typed on the settings and title block
 * sub-pages land in the settings file. An ignored issue holds for the rest of that session only.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using BrareTro.Report;
using BrareTro.Settings;
using BrareTro.Ui;
using Xunit;
using AssemblyDocument = Inventor.AssemblyDocument;
using ComponentOccurrence = Inventor.ComponentOccurrence;

namespace BrareTro.Tests
{
    public class DesignReportPageTests
    {
        /// <summary>
        /// A fresh folder for each test instance; it holds the written models and is passed to each
        /// session as its folder.
        /// </summary>
        private readonly string _folder = AddInSession.NewFolder();

        // ------------------------------------------------------------------ jobs from the host start

        [Fact]
        public void Job1_Run_ListsTheIssuesByCategoryWithAStatusLine_ASwitchedOffCategoryIsSkipped()
        {
            // The first session uses default settings, so every category that has issues appears.
            using (AddInSession session = StartOnFrame())
            {
                OpenReport(session);
                Run(session);

                Dictionary<string, string[]> tree = Tree(session);
                // Only categories that have issues appear in the tree, in this alphabetical order;
                // the settings page lists ten categories in all.
                Assert.Equal(new[] { "Constraints", "Metadata", "Naming", "Physical", "Suppression" }, tree.Keys.ToArray());
                // Odd.ipt carries Part Number XX-9, which differs from its file name "Odd".
                Assert.Equal(new[] { "File name ≠ Part Number: Odd" }, tree["Naming"]);
                // Odd.ipt has no Material property, unlike Plate.ipt.
                Assert.Equal(new[] { "No material: Odd:1" }, tree["Physical"]);
                // Spare:1 is the third occurrence, written with suppressed=true.
                Assert.Equal(new[] { "Suppressed: Spare:1" }, tree["Suppression"]);
                Assert.Contains("Odd:1", string.Join(" ", tree["Constraints"]));
                // A top node reads "Category (count)"; Tree strips the part from the last " (" to
                // give its key.
                Assert.Equal("Naming (1)", TopNodes(session).Single(n => n.Text.StartsWith("Naming")).Text);
                // The count is the sum of every category's issue titles. "2 unique parts" are
                // Plate and Odd, because Spare:1 uses Plate.ipt again.
                Assert.StartsWith(tree.Values.Sum(v => v.Length) + " issue(s) across 5 category(ies). Frame.iam — 2 unique parts",
                    Status(session));
            }

            // A second session turns two categories off in the [DesignReport.Categories] section,
            // and they vanish from the tree.
            using (AddInSession session = StartOnFrame(Settings("[DesignReport.Categories]", "Naming=false", "Constraints=false")))
            {
                OpenReport(session);
                Run(session);
                Assert.Equal(new[] { "Metadata", "Physical", "Suppression" }, Tree(session).Keys.ToArray());
            }
        }

        [Fact]
        public void Job2_DoubleClickZooms_IsolateHidesTheRest_UndoRestores_IgnoreHidesForTheSessionAndFromThePdf()
        {
            // With OutputFolder already set, the export writes into it without asking for a
            // folder.
            using (AddInSession session = StartOnFrame(Settings("[DesignReport]", "OutputFolder=" + _folder)))
            {
                OpenReport(session);
                Run(session);

                SelectIssue(session, "No material: Odd:1");
                // OnDoubleClick is protected, so Raise calls it through reflection.
                Raise(Named(session, "treeIssues"), "OnDoubleClick");
                Inventor.Point target = session.App.ActiveView.Camera.Target;
                // Odd's range centre (10,10,10), moved by its transform 200 0 0, gives
                // (210,10,10), a tenth of which is the expected target. Rounding to six places
                // absorbs floating-point noise.
                Assert.Equal(new[] { 21.0, 1.0, 1.0 }, new[] { target.X, target.Y, target.Z }.Select(v => Math.Round(v, 6)));
                Assert.Equal("Zoomed to: No material: Odd:1", Status(session));

                Click(session, "buttonIsolate");
                // Isolate leaves only the selected issue's component visible. Undo isolate brings
                // back all three, including the suppressed Spare:1.
                Assert.Equal(new[] { "Odd:1" }, VisibleOccurrences(session));
                Assert.Equal("Isolated 1 component(s). Use Undo isolate to restore.", Status(session));
                Click(session, "buttonUndoIsolate");
                Assert.Equal(new[] { "Odd:1", "Plate:1", "Spare:1" }, VisibleOccurrences(session));

                SelectIssue(session, "File name ≠ Part Number: Odd");
                Click(session, "buttonIgnore");
                // The ignored issue leaves the tree; this passes whether the Naming node is gone
                // or left empty.
                Assert.False(Tree(session).ContainsKey("Naming") && Tree(session)["Naming"].Length > 0);
                Assert.Equal("Ignored: File name ≠ Part Number: Odd", Status(session));
                // The export runs inside AddInSession.WithoutShellHandlers, given the test folder.
                AddInSession.WithoutShellHandlers(_folder, () => Click(session, "buttonExportPdf"));
                // Pages holds each page's text lines, and the ignored title is in none of them.
                Assert.DoesNotContain("File name ≠ Part Number: Odd", new PdfText(Directory.GetFiles(_folder, "*.pdf").Single()).Pages.SelectMany(p => p));
                // Running again in the same session keeps the issue ignored, and its now-empty
                // category drops out.
                Run(session);
                Assert.False(Tree(session).ContainsKey("Naming"));
            }

            // A new session on the same frame shows the Naming issue again, so ignoring does not
            // outlive the session.
            using (AddInSession session = StartOnFrame())
            {
                OpenReport(session);
                Run(session);
                Assert.True(Tree(session).ContainsKey("Naming"));
            }
        }

        [Fact]
        public void Job3_ExportPdf_AsksForAFolderWhenNoneIsSet_WritesCoverIssuesAndTitleBlockOnEveryPage()
        {
            string output = Path.Combine(_folder, "reports");
            Directory.CreateDirectory(output);
            using (AddInSession session = StartOnFrame())
            {
                OpenReport(session);
                Run(session);
                // No output folder is set, so the export raises a modal folder question, which
                // Choose answers with the reports folder.
                AddInSession.WithoutShellHandlers(_folder, () => AddInSession.AnsweringModals(() => Click(session, "buttonExportPdf"),
                    modal => Choose(modal, output)));

                string pdf = Directory.GetFiles(output).Single();
                // The name is the document's base name, "_DesignReport_", then two groups of six
                // digits.
                Assert.Matches(@"^Frame_DesignReport_\d{6}_\d{6}\.pdf$", Path.GetFileName(pdf));
                Assert.Equal("PDF written: " + Path.GetFileName(pdf), Status(session));
                // The chosen folder is saved to the settings file, which makes it the folder for
                // later exports.
                Assert.Equal(output, ShellSettings.Load(session.SettingsPath).ReportOutputFolder);

                PdfText read = new PdfText(pdf);
                Assert.Equal(2, read.Pages.Count);
                // With no logo set, the PDF holds one image, 1600 by 1200.
                Assert.Single(read.Images);
                Assert.Contains("/Width 1600 /Height 1200", read.Images[0]);
                Assert.Contains("Frame.iam", read.Pages[0]);
                Assert.Contains("MACHINE SUMMARY", read.Pages[0]);
                Assert.Contains("NAMING", read.Pages[1]);
                Assert.Contains("File name ≠ Part Number: Odd", read.Pages[1]);
                Assert.Contains("File 'Odd' has Part Number 'XX-9'.", read.Pages[1]);
                // Every page carries the title block: the identification label, "n / total" and a
                // number built from the upper-case document name and today's date.
                for (int page = 0; page < 2; page++)
                {
                    Assert.Contains("IDENTIFICATION No.", read.Pages[page]);
                    Assert.Contains((page + 1) + " / 2", read.Pages[page]);
                    Assert.Contains("FRAME-DRR-" + DateTime.Now.ToString("yyyyMMdd"), read.Pages[page]);
                }
                // After the export, the temp folder "braretro_report" holds no files starting
                // "Frame_cover_".
                Assert.Empty(Directory.GetFiles(Path.Combine(Path.GetTempPath(), "braretro_report"), "Frame_cover_*"));
            }
        }

        [Fact]
        public void Job4_ReportSettings_SaveCategoriesLogoAndFolder_AndTheReportFollows()
        {
            string logo = WritePng(Path.Combine(_folder, "logo.png"));
            using (AddInSession session = StartOnFrame())
            {
                OpenReport(session);
                session.OpenSubPage("designreport.settings");
                CheckedListBox categories = Control<CheckedListBox>(session, "checkedListCategories");
                // The settings page lists all ten categories alphabetically, and each is checked
                // by default.
                Assert.Equal(new[] { "Constraints", "Duplicate parts", "Interference", "Machining", "Metadata", "Naming",
                    "Physical", "References", "Sheet metal", "Suppression" }, categories.Items.Cast<string>());
                Assert.True(Enumerable.Range(0, categories.Items.Count).All(categories.GetItemChecked));

                categories.SetItemChecked(categories.Items.IndexOf("Metadata"), false);
                Control<TextBox>(session, "textLogo").Text = logo;
                Control<TextBox>(session, "textFolder").Text = _folder;

                // The settings file already holds the new values here, after only setting the
                // controls; no save button is pressed.
                ShellSettings written = ShellSettings.Load(session.SettingsPath);
                Assert.False(written.IsReportCategoryEnabled("Metadata"));
                Assert.True(written.IsReportCategoryEnabled("Naming"));
                Assert.Equal(logo, written.ReportLogoPath);
                Assert.Equal(_folder, written.ReportOutputFolder);

                // Back on the main page, a run follows the switched-off category at once.
                session.OpenSubPage("designreport.main");
                Run(session);
                Assert.DoesNotContain("Metadata", Tree(session).Keys);
            }

            // A second session reads the saved values back into the settings controls.
            using (AddInSession again = StartOnFrame())
            {
                OpenReport(again);
                again.OpenSubPage("designreport.settings");
                CheckedListBox categories = Control<CheckedListBox>(again, "checkedListCategories");
                Assert.False(categories.GetItemChecked(categories.Items.IndexOf("Metadata")));
                Assert.Equal(logo, Control<TextBox>(again, "textLogo").Text);
                Assert.Equal(_folder, Control<TextBox>(again, "textFolder").Text);
            }
        }

        [Fact]
        public void Job5_TitleBlockFields_AreSavedAsTyped_AndPrintedInThePdfsTitleBlock()
        {
            string output = Path.Combine(_folder, "out");
            Directory.CreateDirectory(output);
            string logo = WritePng(Path.Combine(_folder, "logo.png"));
            using (AddInSession session = StartOnFrame(Settings("[DesignReport]", "OutputFolder=" + output, "LogoPath=" + logo)))
            {
                OpenReport(session);
                session.OpenSubPage("designreport.titleblock");
                // Non-ASCII text checks that each field is saved and printed exactly as typed.
                Control<TextBox>(session, "textOwner").Text = "Ağaç Makina A.Ş.";
                Control<TextBox>(session, "textCreator").Text = "Ayşe Yılmaz";
                Control<TextBox>(session, "textApprover").Text = "İsmail Öztürk";
                Control<TextBox>(session, "textIdent").Text = "BRT-2024-0042";
                Control<TextBox>(session, "textStatus").Text = "RELEASED";
                Control<TextBox>(session, "textRev").Text = "C";
                Control<TextBox>(session, "textCopyright").Text = "© Ağaç Makina — confidential";

                TitleBlockInfo saved = ShellSettings.Load(session.SettingsPath).TitleBlock;
                Assert.Equal("Ağaç Makina A.Ş.", saved.LegalOwner);
                Assert.Equal("Ayşe Yılmaz", saved.Creator);
                Assert.Equal("İsmail Öztürk", saved.ApprovedBy);
                Assert.Equal("BRT-2024-0042", saved.IdentificationNumber);
                Assert.Equal("RELEASED", saved.DocumentStatus);
                Assert.Equal("C", saved.Revision);

                session.OpenSubPage("designreport.main");
                Run(session);
                AddInSession.WithoutShellHandlers(_folder, () => Click(session, "buttonExportPdf"));
                Assert.StartsWith("PDF written: Frame_DesignReport_", Status(session));

                PdfText read = new PdfText(Directory.GetFiles(output, "*.pdf").Single());
                // The logo adds a second image, and its transparent pixel gives that image a soft
                // mask.
                Assert.Equal(2, read.Images.Count);
                Assert.Contains("/SMask", read.Images[1]);
                foreach (List<string> page in read.Pages)
                {
                    Assert.Contains("Ağaç Makina A.Ş.", page);
                    Assert.Contains("Ayşe Yılmaz", page);
                    Assert.Contains("İsmail Öztürk", page);
                    Assert.Contains("BRT-2024-0042", page);
                    Assert.Contains("RELEASED", page);
                    Assert.Contains("C", page);
                    Assert.Contains("© Ağaç Makina — confidential", page);
                }
            }
        }

        // ------------------------------------------------------------------ the rules those jobs rest on

        [Fact]
        public void Run_WithAPartActive_SaysToOpenAnAssembly_AndExportBeforeARun_AsksForOne()
        {
            // The only document is a part, so the session starts with a part active.
            string part = AddInSession.WriteDocument(_folder, "Lone.ipt", "kind=part");
            using (AddInSession session = new AddInSession(folder: _folder, documents: new[] { part }))
            {
                OpenReport(session);
                Run(session);
                Assert.Equal("Open an assembly to run the design report.", Status(session));
                Assert.Empty(TopNodes(session));

                // No report has been run yet, so the export has nothing to write.
                Click(session, "buttonExportPdf");
                Assert.Equal("Run the report first.", Status(session));

                // With nothing selected, isolate and ignore each only report a status.
                Click(session, "buttonIsolate");
                Assert.Equal("Select an issue that has components.", Status(session));
                Click(session, "buttonIgnore");
                Assert.Equal("Select an issue to ignore.", Status(session));
            }
        }

        [Fact]
        public void Export_WhenTheFolderQuestionIsCancelled_WritesNothing_AndKeepsNoFolder()
        {
            using (AddInSession session = StartOnFrame())
            {
                OpenReport(session);
                Run(session);
                string status = Status(session);
                // Cancelling the folder question leaves the status unchanged, saves no folder and
                // writes no PDF anywhere under the test folder.
                AddInSession.AnsweringModals(() => Click(session, "buttonExportPdf"),
                    modal => modal.DialogResult = DialogResult.Cancel);

                Assert.Equal(status, Status(session));
                Assert.Equal(string.Empty, ShellSettings.Load(session.SettingsPath).ReportOutputFolder);
                Assert.Empty(Directory.GetFiles(_folder, "*.pdf", SearchOption.AllDirectories));
            }
        }

        [Fact]
        public void Engine_ACheckThatFailsWhileItsFindingsAreRead_DoesNotStopTheOthers()
        {
            // This uses the engine directly on a new application with the frame open, without a
            // session or page.
            string frame = WriteFrame();
            var app = new Inventor.Application();
            app.Documents.Open(frame);
            var engine = new DesignReportEngine(app);
            // The checks are held in the private _checks field. Inserting at index 0 makes the
            // broken check run first.
            var checks = (List<IDesignCheck>)typeof(DesignReportEngine)
                .GetField("_checks", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(engine);
            checks.Insert(0, new BrokenCheck());

            // BrokenCheck yields one issue and then throws. Its issue is absent from the result
            // while the other checks' issues remain, so a failing check's findings are dropped and
            // the run still succeeds.
            var result = engine.Run(c => true, k => false);

            Assert.True(result.Ok, result.Message);
            Assert.Contains(result.Value.Issues, i => i.Category == "Naming");
            Assert.DoesNotContain(result.Value.Issues, i => i.Category == "Broken");
        }

        [Fact]
        public void Pdf_ManyIssuesContinueOnMorePages_EachWithItsFrameAndSheetNumber_LongTextIsWrappedOrCut()
        {
            var issues = new List<DesignIssue>();
            // Odd i gives Metadata and even i gives Naming, 35 each. Each detail repeats a long
            // phrase twelve times so that it runs past three lines.
            for (int i = 1; i <= 70; i++)
                issues.Add(new DesignIssue(i % 2 == 0 ? "Naming" : "Metadata", IssueSeverity.Warning, "Şase parçası " + i,
                    "Ayrıntı: " + string.Join(" ", Enumerable.Repeat("uzun açıklama", 12))));
            var result = new DesignReportResult(new MachineSummary { DocumentName = "Şase.iam" }, issues);
            string pdf = Path.Combine(_folder, "many.pdf");

            // The two nulls are the writer's optional arguments; only the legal owner is filled in
            // the title block.
            DesignReportPdf.Write(result, pdf, null, null, new TitleBlockInfo { LegalOwner = "Ağaç" });

            PdfText read = new PdfText(pdf);
            int count = read.Pages.Count;
            // Seventy issues with long details need at least four pages, and each page must show
            // its own "n / count" and the owner.
            Assert.True(count >= 4, count + " pages");
            for (int page = 0; page < count; page++)
            {
                Assert.Contains((page + 1) + " / " + count, read.Pages[page]);
                Assert.Contains("Ağaç", read.Pages[page]);
            }
            string all = string.Join("\n", read.Pages.SelectMany(p => p));
            for (int i = 1; i <= 70; i++) Assert.Contains("Şase parçası " + i, read.Pages.SelectMany(p => p));
            // A category that runs onto another page is headed again with "(continued)".
            Assert.Contains("METADATA (continued)", all);
            Assert.Contains("…", all);   // the detail, past three lines, ends cut

            var writer = new SimplePdfWriter();
            // Fit shortens the text to 60 wide at size 9, ending it with an ellipsis, and the
            // result's measured width stays within that limit.
            string cut = writer.Fit("İstanbul — Ağaç Makina Sanayi ve Ticaret", 60, 9, false);
            Assert.EndsWith("…", cut);
            Assert.True(writer.TextWidth(cut, 9, false) <= 60);
            // Wrap breaks at spaces, and a word wider than 50 is split over further lines. Joining
            // those lines restores the word.
            List<string> lines = writer.Wrap("Kısa söz ÇokÇokÇokÇokÇokUzunBirSözcük", 50, 9, false, 0);
            Assert.True(lines.Count >= 3);
            Assert.All(lines, l => Assert.True(writer.TextWidth(l, 9, false) <= 50, l));
            Assert.Equal("Kısa söz", lines[0]);
            Assert.Equal("ÇokÇokÇokÇokÇokUzunBirSözcük", string.Concat(lines.Skip(1)));
            // Empty text still yields one empty line.
            Assert.Equal(new[] { string.Empty }, writer.Wrap(string.Empty, 50, 9, false, 3));
        }

        // ------------------------------------------------------------------ mended faults

        [Fact]
        public void Pdf_TextCutBetweenTheHalvesOfAPair_IsWrittenWithAQuestionMark()
        {
            string pdf = Path.Combine(_folder, "cut.pdf");
            var writer = new SimplePdfWriter();
            writer.Text(50, 800, "Plate \uD83D", 9, false, 0);
            writer.Save(pdf);
            Assert.Contains("Plate ?", new PdfText(pdf).Pages[0]);
        }

        // ------------------------------------------------------------------ the program as the host starts it

        private sealed class BrokenCheck : IDesignCheck
        {
            public string Category { get { return "Broken"; } }
            public string Description { get { return "Fails half way."; } }

            public IEnumerable<DesignIssue> Run(Inventor.Document document)
            {
                yield return new DesignIssue(Category, IssueSeverity.Error, "first", "");
                throw new InvalidOperationException("broken check");
            }
        }

        /// <summary>
        /// Plate.ipt has a part number, description, material, range, volume and mass. Odd.ipt
        /// lacks description and material and has a mismatched part number. Frame.iam places Plate,
        /// Odd moved along x, and Spare, a suppressed second use of Plate.ipt. Each call rewrites
        /// the same files in _folder.
        /// </summary>
        private string WriteFrame()
        {
            AddInSession.WriteDocument(_folder, "Plate.ipt", "kind=part",
                "prop.Design Tracking Properties.Part Number=Plate",
                "prop.Design Tracking Properties.Description=Base plate",
                "prop.Design Tracking Properties.Material=Steel", "range.min=0 0 0", "range.max=100 50 10", "volume=50000", "mass=0.39");
            AddInSession.WriteDocument(_folder, "Odd.ipt", "kind=part",
                "prop.Design Tracking Properties.Part Number=XX-9",
                "range.min=0 0 0", "range.max=20 20 20", "volume=8000", "mass=0.06");
            return AddInSession.WriteDocument(_folder, "Frame.iam", "kind=assembly",
                "prop.Design Tracking Properties.Description=Frame",
                "occ.1.file=Plate.ipt", "occ.1.name=Plate:1", "occ.1.grounded=true",
                "occ.2.file=Odd.ipt", "occ.2.name=Odd:1", "occ.2.transform=200 0 0",
                "occ.3.file=Plate.ipt", "occ.3.name=Spare:1", "occ.3.grounded=true", "occ.3.suppressed=true",
                "occ.3.transform=0 0 100");
        }

        private AddInSession StartOnFrame(Action<string> prepareSettings = null)
        {
            // The session opens the frame written just before it.
            return new AddInSession(prepareSettings: prepareSettings, folder: _folder, documents: new[] { WriteFrame() });
        }

        /// <summary>A fresh settings.ini holding these lines (and no licence servers).</summary>
        private static Action<string> Settings(params string[] lines)
        {
            // The action receives the settings path. It writes a [Licence] section with empty
            // server and update URLs, then the given lines.
            return path => File.WriteAllLines(path, new[] { "[Licence]", "ServerUrl=", "UpdateUrl=" }.Concat(lines));
        }

        private static void OpenReport(AddInSession session)
        {
            session.Shell.OpenPage("designreport");
            // Pump lets the page handle its pending messages before the assertion reads the active
            // page.
            AddInSession.Pump();
            Assert.Equal("designreport", session.Shell.ActivePageId);
        }

        private static void Run(AddInSession session)
        {
            Click(session, "buttonRun");
        }

        private static void Click(AddInSession session, string name)
        {
            ((Button)Named(session, name)).PerformClick();
            AddInSession.Pump();
        }

        private static TreeNode[] TopNodes(AddInSession session)
        {
            return Control<TreeView>(session, "treeIssues").Nodes.Cast<TreeNode>().ToArray();
        }

        /// <summary>The tree as category -> issue titles.</summary>
        private static Dictionary<string, string[]> Tree(AddInSession session)
        {
            // Keys lose their " (count)" suffix. ToDictionary throws if two top nodes give the
            // same key.
            return TopNodes(session).ToDictionary(n => n.Text.Substring(0, n.Text.LastIndexOf(" (", StringComparison.Ordinal)),
                n => n.Nodes.Cast<TreeNode>().Select(i => i.Text).ToArray());
        }

        private static void SelectIssue(AddInSession session, string title)
        {
            TreeView tree = Control<TreeView>(session, "treeIssues");
            // First throws when no issue has this title, which fails the test.
            tree.SelectedNode = TopNodes(session).SelectMany(n => n.Nodes.Cast<TreeNode>()).First(n => n.Text == title);
            AddInSession.Pump();
        }

        private static string[] VisibleOccurrences(AddInSession session)
        {
            var assembly = (AssemblyDocument)session.App.ActiveDocument;
            return assembly.ComponentDefinition.Occurrences.Cast<ComponentOccurrence>()
                .Where(o => o.Visible).Select(o => o.Name).OrderBy(n => n).ToArray();
        }

        private static string Status(AddInSession session)
        {
            return Named(session, "labelStatus").Text;
        }

        /// <summary>Answers a folder question: the folder chosen, then OK.</summary>
        private static void Choose(Form modal, string folder)
        {
            // The dialog is found by Owner and cast to FolderBrowserDialog before its path is set.
            CommonDialog dialog = Owner(modal);
            ((FolderBrowserDialog)dialog).SelectedPath = folder;
            modal.DialogResult = DialogResult.OK;
        }

        /// <summary>The common dialog a modal window shows (Mono shows a FolderBrowserDialog in a form that holds it).</summary>
        private static CommonDialog Owner(Form modal)
        {
            // Walks up the type chain because GetFields on a type does not return the private
            // fields declared by its base types.
            for (Type type = modal.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                    .FirstOrDefault(f => typeof(CommonDialog).IsAssignableFrom(f.FieldType));
                if (field != null) return (CommonDialog)field.GetValue(modal);
            }
            throw new InvalidOperationException("No dialog behind " + modal.GetType());
        }

        /// <summary>What a mouse gesture on a control raises (the On... methods are protected).</summary>
        private static void Raise(Control control, string method)
        {
            // GetMethod asks for the overload taking a single EventArgs and throws when none
            // exists, since Invoke is called on its result.
            control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(EventArgs) }, null)
                .Invoke(control, new object[] { EventArgs.Empty });
            AddInSession.Pump();
        }

        private static Control Named(AddInSession session, string name)
        {
            return AddInSession.Named(session.Shell, name);
        }

        private static T Control<T>(AddInSession session, string name) where T : Control
        {
            return (T)Named(session, name);
        }

        /// <summary>A small PNG logo with a transparent corner.</summary>
        private static string WritePng(string path)
        {
            // A 40 by 20 image with alpha is filled with one opaque colour, then its top-left
            // pixel is made transparent.
            using (var bitmap = new Bitmap(40, 20, PixelFormat.Format32bppArgb))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                    graphics.Clear(Color.FromArgb(255, 20, 60, 160));
                bitmap.SetPixel(0, 0, Color.Transparent);
                bitmap.Save(path, ImageFormat.Png);
            }
            return path;
        }
    }
}
