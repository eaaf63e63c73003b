/*
 * Drives the Workspace page of the add-in shell through its WinForms controls, looked up by name,
 * against a temporary library folder and job folder. The constructor builds the library: a plate
 * with a stored PNG thumbnail, a bolt, a frame assembly placing both, drawings of the frame and
 * plate, a part in a sub-folder and a text file that is not a model. The job folder gets its own
 * Bolt.ipt and Job.iam. Start writes a settings file listing the library and opens the given
 * documents. Modal dialogs are answered by helpers: AddFolder fills the folder browser and
 * Answering types names into the name prompt. Reference resolves the relative reference keys of
 * saved documents to full paths, so the tests can check how copies were repointed.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BrareTro.Settings;
using Xunit;

namespace BrareTro.Tests
{
    /// <summary>
    /// The Workspace page from the host start: its Folders sub-page, the library's list and preview, taking a copy
    /// into this project and sending the active document to the library.
    /// </summary>
    public class WorkspacePageTests
    {
        private readonly string _folder = AddInSession.NewFolder();
        private readonly string _library;
        private readonly string _job;

        // A library of a plate (with a stored thumbnail), a bolt, the frame assembly of both and their drawings, a part
        // in a sub-folder; a job folder with its assembly and a Bolt.ipt of its own.
        public WorkspacePageTests()
        {
            _library = Path.Combine(_folder, "Library");
            _job = Path.Combine(_folder, "Job");
            Directory.CreateDirectory(Path.Combine(_library, "Sub"));
            Directory.CreateDirectory(_job);

            using (Bitmap thumbnail = new Bitmap(40, 30))
            {
                // The red fill is checked later at pixel (20, 10) to show the stored thumbnail is
                // used as-is.
                using (Graphics graphics = Graphics.FromImage(thumbnail)) graphics.Clear(Color.Red);
                thumbnail.Save(Path.Combine(_library, "Plate.png"), ImageFormat.Png);
            }
            AddInSession.WriteDocument(_library, "Plate.ipt", "kind=part", "thumbnail=Plate.png");
            AddInSession.WriteDocument(_library, "Bolt.ipt", "kind=part");
            AddInSession.WriteDocument(_library, "Frame.iam", "kind=assembly",
                "occ.1.file=Plate.ipt", "occ.1.name=Plate:1", "occ.2.file=Bolt.ipt", "occ.2.name=Bolt:1");
            AddInSession.WriteDocument(_library, "Frame.idw", "kind=drawing", "view.1.sheet=1", "view.1.file=Frame.iam");
            AddInSession.WriteDocument(_library, "Plate.idw", "kind=drawing", "view.1.sheet=1", "view.1.file=Plate.ipt");
            AddInSession.WriteDocument(Path.Combine(_library, "Sub"), "Deep.ipt", "kind=part");
            // notes.txt is not a model and never appears in the file list.
            File.WriteAllText(Path.Combine(_library, "notes.txt"), "not a model");

            // The job's own Bolt.ipt makes a copied library Bolt.ipt clash, which is why copies
            // come out as Bolt_1.ipt.
            AddInSession.WriteDocument(_job, "Bolt.ipt", "kind=part");
            AddInSession.WriteDocument(_job, "Job.iam", "kind=assembly");
        }

        private string Library(string name) { return Path.Combine(_library, name); }

        private string Job(string name) { return Path.Combine(_job, name); }

        // A session whose settings list the library folder, with the documents open (the last one active).
        private AddInSession Start(params string[] documents)
        {
            string settings = Path.Combine(_folder, "config", "BrareTro", "settings.ini");
            Directory.CreateDirectory(Path.GetDirectoryName(settings));
            // The Quiet lines come first, then a Workspace.Folders section whose Folder01 entry is
            // the library, so the page's folder list starts with it.
            File.WriteAllLines(settings, AddInSession.Quiet.Concat(new[] { "[Workspace.Folders]", "Folder01=" + _library }));
            return new AddInSession(folder: _folder, documents: documents);
        }

        private static T Control<T>(AddInSession session, string name) where T : Control
        {
            return (T)AddInSession.Named(session.Shell, name);
        }

        private static string Status(AddInSession session)
        {
            return Control<Label>(session, "labelStatus").Text;
        }

        // The library page, with the first folder of the list chosen.
        private static void OpenLibrary(AddInSession session)
        {
            session.Shell.OpenPage("workspace");
            session.OpenSubPage("workspace.main");
            // Choosing the first folder fills the file list; Pump lets the queued UI work finish
            // before the test reads controls.
            Control<ListBox>(session, "listFolders").SelectedIndex = 0;
            AddInSession.Pump();
        }

        private static ListView Files(AddInSession session)
        {
            return Control<ListView>(session, "listFiles");
        }

        private static void SelectFile(AddInSession session, string name)
        {
            ListView files = Files(session);
            // Every other item is deselected, so the chosen file is the only selection.
            foreach (ListViewItem item in files.Items) item.Selected = item.Text == name;
            AddInSession.Pump();
        }

        // Answers the folder browser with a folder, as a user picking it does (Mono's browser is a form whose owner
        // field holds the dialog).
        private static void ChooseFolder(Form modal, string folder)
        {
            // Reaches the browser's private owner field by reflection to set the path a user would
            // have picked.
            FieldInfo owner = modal.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic);
            ((FolderBrowserDialog)owner.GetValue(modal)).SelectedPath = folder;
            AddInSession.Press(modal, "OK");
        }

        private static void AddFolder(AddInSession session, string folder)
        {
            // Clicking Add opens the folder browser as a modal; the callback answers it.
            AddInSession.AnsweringModals(() => Control<Button>(session, "buttonAdd").PerformClick(),
                modal => ChooseFolder(modal, folder));
        }

        // Answers the name prompt with each name in turn, then Cancel when more prompts come than names; returns the
        // refusals the prompt showed (on .NET a refused name keeps the prompt open; Mono closes it, as cancelled).
        private static string[] Answering(Action act, params string[] names)
        {
            var refusals = new System.Collections.Generic.List<string>();
            int next = 0;
            AddInSession.AnsweringModals(act, modal =>
            {
                // Once every name has been used, a further prompt means the previous name was
                // refused and not retried, so Cancel ends the loop.
                if (next >= names.Length)
                {
                    AddInSession.Press(modal, "Cancel");
                    return;
                }
                AddInSession.AllControls(modal).OfType<TextBox>().First().Text = names[next++];
                AddInSession.Press(modal, "OK");
                // A DialogResult of None after pressing OK means the prompt stayed open. Its
                // second label then holds the refusal text.
                if (modal.DialogResult == DialogResult.None)
                    refusals.Add(AddInSession.AllControls(modal).OfType<Label>().ElementAt(1).Text);
            });
            return refusals.ToArray();
        }

        /// <summary>The file a reference key of a saved document leads to.</summary>
        private static string Reference(string file, string key)
        {
            // Single needs exactly one line starting with the key. For "occ.1.file=Plate.ipt" in
            // Job/FR-2.iam, the written value "Plate.ipt" is joined to the file's folder, giving
            // Job/Plate.ipt.
            string written = File.ReadAllLines(file).Single(l => l.StartsWith(key + "=", StringComparison.Ordinal)).Substring(key.Length + 1);
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), written));
        }

        private static string[] Placed(Inventor.AssemblyDocument assembly)
        {
            // Full document names of every occurrence placed in the assembly, in occurrence order.
            return assembly.ComponentDefinition.Occurrences.Cast<Inventor.ComponentOccurrence>()
                .Select(o => o.ReferencedDocumentDescriptor.FullDocumentName).ToArray();
        }

        // ---------------------------------------------------------------- the jobs

        [Fact]
        public void Folders_AddRefusesADuplicate_RemoveAndOpen_AndTheListIsReadBackOnTheNextStart()
        {
            string second = Path.Combine(_folder, "Second");
            string gone = Path.Combine(_folder, "Gone");
            Directory.CreateDirectory(second);
            Directory.CreateDirectory(gone);
            using (AddInSession session = new AddInSession(folder: _folder))
            {
                session.Shell.OpenPage("workspace");
                session.OpenSubPage("workspace.folders");
                ListBox list = Control<ListBox>(session, "listFolders");

                AddFolder(session, _library);
                AddFolder(session, second);
                AddFolder(session, gone);
                // The folders are listed in the order they were added.
                Assert.Equal(new[] { _library, second, gone }, list.Items.Cast<string>());

                // Adding the library a second time is refused with a status message and the count
                // stays at 3.
                AddFolder(session, _library);
                Assert.Equal("That folder is already in the list.", Status(session));
                Assert.Equal(3, list.Items.Count);

                list.SelectedItem = second;
                Control<Button>(session, "buttonRemove").PerformClick();
                Assert.Equal(new[] { _library, gone }, list.Items.Cast<string>());
                // Removal is written to the settings at once, as reading them back from
                // SettingsPath shows.
                Assert.Equal(new[] { _library, gone }, ShellSettings.Load(session.SettingsPath).WorkspaceFolders);

                // The folder is deleted after it was listed, so Open reports it as missing instead
                // of opening it.
                Directory.Delete(gone);
                list.SelectedItem = gone;
                Control<Button>(session, "buttonOpen").PerformClick();
                Assert.Equal("Folder not found: " + gone, Status(session));
            }

            // A new session on the same folder reads back the saved list, still holding the
            // deleted folder, and reports it as unreachable.
            using (AddInSession again = new AddInSession(folder: _folder))
            {
                again.Shell.OpenPage("workspace");
                again.OpenSubPage("workspace.folders");
                Assert.Equal(new[] { _library, gone }, Control<ListBox>(again, "listFolders").Items.Cast<string>());
                Assert.StartsWith("1 folder(s) cannot be reached right now: Gone", Status(again));
            }
        }

        [Fact]
        public void Library_ListsTheFolderWithItsSubFolders_PreviewsAndNamesThisProject()
        {
            using (AddInSession session = Start(Job("Job.iam")))
            {
                OpenLibrary(session);
                ListView files = Files(session);
                // Only parts and assemblies directly in the library are listed, sorted by name.
                // The drawings, notes.txt and Sub/Deep.ipt are left out.
                Assert.Equal(new[] { "Bolt.ipt", "Frame.iam", "Plate.ipt" }, files.Items.Cast<ListViewItem>().Select(i => i.Text));
                ListViewItem frame = files.Items[1];
                FileInfo info = new FileInfo(Library("Frame.iam"));
                // Columns are name, kind, size in bytes and last-write date as yyyy-MM-dd.
                Assert.Equal(new[] { "Frame.iam", "Assembly", info.Length + " B", info.LastWriteTime.ToString("yyyy-MM-dd") },
                    frame.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
                Assert.Equal("3 component(s) in Library.", Status(session));

                // Checking the box lists Sub/Deep.ipt too and saves the choice in the settings.
                Control<CheckBox>(session, "checkSubfolders").Checked = true;
                Assert.Equal(new[] { "Bolt.ipt", "Deep.ipt", "Frame.iam", "Plate.ipt" }, files.Items.Cast<ListViewItem>().Select(i => i.Text));
                Assert.True(ShellSettings.Load(session.SettingsPath).WorkspaceIncludeSubfolders);

                PictureBox preview = Control<PictureBox>(session, "picturePreview");
                SelectFile(session, "Plate.ipt");
                // Plate.ipt names a stored thumbnail, so the preview is that 40×30 red image.
                Bitmap stored = (Bitmap)preview.Image;
                Assert.Equal(new Size(40, 30), stored.Size);
                Assert.Equal(Color.Red.ToArgb(), stored.GetPixel(20, 10).ToArgb());

                SelectFile(session, "Bolt.ipt");
                // Bolt.ipt has no stored thumbnail, so the preview image is as wide as the picture
                // box and has the colour 236, 240, 244 at the sampled point.
                Bitmap rendered = (Bitmap)preview.Image;
                Assert.Equal(preview.Width, rendered.Width);
                Assert.Equal(Color.FromArgb(236, 240, 244).ToArgb(), rendered.GetPixel(rendered.Width / 2, rendered.Height / 4 - 2).ToArgb());

                // The project folder shown is the job folder that holds the active Job.iam.
                Assert.Equal("This project: " + _job, Control<Label>(session, "labelProjectFolder").Text);
            }
        }

        [Fact]
        public void Duplicate_CopiesTheTreeAndDrawings_RepointsThem_LogsIt_AndPlacesItInTheActiveAssembly()
        {
            using (AddInSession session = Start(Job("Job.iam")))
            {
                OpenLibrary(session);
                SelectFile(session, "Frame.iam");
                // Duplicating Frame.iam as FR-2 copies its parts and drawings into the job folder.
                // Plate.ipt keeps its name, Bolt.ipt becomes Bolt_1.ipt because the job already
                // has one, and Frame.idw becomes FR-2.idw.
                string[] refused = Answering(() => Control<Button>(session, "buttonDuplicate").PerformClick(), "FR-2");

                Assert.Empty(refused);
                Assert.Equal(Job("Plate.ipt"), Reference(Job("FR-2.iam"), "occ.1.file"));
                Assert.Equal(Job("Bolt_1.ipt"), Reference(Job("FR-2.iam"), "occ.2.file"));
                Assert.Equal(Job("FR-2.iam"), Reference(Job("FR-2.idw"), "view.1.file"));
                Assert.Equal(Job("Plate.ipt"), Reference(Job("Plate.idw"), "view.1.file"));
                Assert.Contains("Copy:   " + Job("FR-2.iam"), File.ReadAllLines(Job("FR-2 - BrareTro copy log.txt")));
                // The library's Frame.iam still points at the library's Plate.ipt, so the copy did
                // not alter the source.
                Assert.Equal(Library("Plate.ipt"), Reference(Library("Frame.iam"), "occ.1.file"));

                Inventor.AssemblyDocument job = (Inventor.AssemblyDocument)session.App.ActiveDocument;
                Assert.Equal(new[] { Job("FR-2.iam") }, Placed(job));
                // The copied assembly is placed once in the active Job.iam, which had no
                // occurrences before.
                Assert.Contains("Placed in the open assembly at the origin.", Status(session));
            }
        }

        [Fact]
        public void DoubleClick_TakesTheFileLikeTheButton()
        {
            using (AddInSession session = Start(Job("Job.iam")))
            {
                OpenLibrary(session);
                SelectFile(session, "Plate.ipt");
                // OnDoubleClick is protected, so it is called by reflection to act like a user's
                // double-click.
                MethodInfo onDoubleClick = typeof(Control).GetMethod("OnDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic);
                Answering(() => onDoubleClick.Invoke(Files(session), new object[] { EventArgs.Empty }), "PL-7");

                Assert.True(File.Exists(Job("PL-7.ipt")));
                Assert.Equal(Job("PL-7.ipt"), Reference(Job("PL-7.idw"), "view.1.file"));
                Assert.True(File.Exists(Job("PL-7 - BrareTro copy log.txt")));
                Assert.Equal(new[] { Job("PL-7.ipt") }, Placed((Inventor.AssemblyDocument)session.App.ActiveDocument));
            }
        }

        [Fact]
        public void SendToLibrary_CopiesTheActiveDocumentIntoTheChosenFolder_WithoutPlacingIt()
        {
            // Job.iam is rewritten to place the job's Bolt.ipt and given a drawing, so sending it
            // has a reference and a drawing to copy.
            AddInSession.WriteDocument(_job, "Job.iam", "kind=assembly", "occ.1.file=Bolt.ipt", "occ.1.name=Bolt:1");
            AddInSession.WriteDocument(_job, "Job.idw", "kind=drawing", "view.1.sheet=1", "view.1.file=Job.iam");
            using (AddInSession session = Start(Job("Job.iam")))
            {
                OpenLibrary(session);
                Answering(() => Control<Button>(session, "buttonSendToLibrary").PerformClick(), "Station");

                // The library already has Bolt.ipt, so the sent copy of the job's bolt becomes
                // Bolt_1.ipt, and Station.iam points to it.
                Assert.Equal(Library("Bolt_1.ipt"), Reference(Library("Station.iam"), "occ.1.file"));
                Assert.Equal(Library("Station.iam"), Reference(Library("Station.idw"), "view.1.file"));
                Assert.True(File.Exists(Library("Station - BrareTro copy log.txt")));
                // Job.iam still places only its own Bolt.ipt: sending copies without placing
                // anything.
                Assert.Equal(new[] { Job("Bolt.ipt") }, Placed((Inventor.AssemblyDocument)session.App.ActiveDocument));
                Assert.StartsWith("Copied Station.iam to " + _library, Status(session));
                // The file list is refreshed and now shows the new Station.iam.
                Assert.Contains("Station.iam", Files(session).Items.Cast<ListViewItem>().Select(i => i.Text));
            }
        }

        // ---------------------------------------------------------------- the rules they rest on

        [Fact]
        public void Names_ATakenOrEmptyNameIsRefusedInThePrompt_AndCancelCopiesNothing()
        {
            using (AddInSession session = Start(Job("Job.iam")))
            {
                OpenLibrary(session);
                SelectFile(session, "Bolt.ipt");
                // "Bolt" clashes with the job's Bolt.ipt and is refused. There are no names left,
                // so the prompt is cancelled.
                Assert.Equal(new[] { "The project folder already has a Bolt.ipt." },
                    Answering(() => Control<Button>(session, "buttonDuplicate").PerformClick(), "Bolt"));
                Assert.Equal("Cancelled — nothing was copied.", Status(session));

                SelectFile(session, "Bolt.ipt");
                // A name of only spaces counts as empty and is refused the same way.
                Assert.Equal(new[] { "Type a name." },
                    Answering(() => Control<Button>(session, "buttonDuplicate").PerformClick(), "  "));
                Assert.Equal("Cancelled — nothing was copied.", Status(session));
                // After both cancels, the job folder holds only its two starting files and nothing
                // is placed.
                Assert.Equal(new[] { Job("Bolt.ipt"), Job("Job.iam") }, Directory.GetFiles(_job).OrderBy(f => f));
                Assert.Empty(Placed((Inventor.AssemblyDocument)session.App.ActiveDocument));
            }
        }

        [Fact]
        public void ThisProject_IsTheProjectWorkspaceWithoutADocument_AndNothingIsTakenWithoutEither()
        {
            string workspace = Path.Combine(_folder, "Workspace");
            Directory.CreateDirectory(workspace);
            // The project file names Workspace relative to its own folder. Start() is called with
            // no documents, so no project folder can be found at first.
            string project = AddInSession.WriteDocument(_folder, "Job.ipj", "workspace=Workspace");
            using (AddInSession session = Start())
            {
                OpenLibrary(session);
                Assert.Equal("This project: (unknown - open and save a document first)", Control<Label>(session, "labelProjectFolder").Text);
                SelectFile(session, "Plate.ipt");
                Control<Button>(session, "buttonDuplicate").PerformClick();
                Assert.StartsWith("No project folder could be worked out.", Status(session));

                // Activating the project file makes its workspace folder the target, even with no
                // document open.
                session.App.DesignProjectManager.ActivateFile(project);
                SelectFile(session, "Bolt.ipt");
                Assert.Equal("This project: " + workspace, Control<Label>(session, "labelProjectFolder").Text);
                Answering(() => Control<Button>(session, "buttonDuplicate").PerformClick(), "B-1");
                Assert.True(File.Exists(Path.Combine(workspace, "B-1.ipt")));
                Assert.StartsWith("Copied B-1.ipt to " + workspace + ".", Status(session));
            }
        }

        [Fact]
        public void SendToLibrary_IsRefusedForAnUnsavedOrChangedDocumentOrADrawing()
        {
            using (AddInSession session = Start(Job("Job.iam")))
            {
                OpenLibrary(session);
                Button send = Control<Button>(session, "buttonSendToLibrary");

                Inventor.Document job = session.App.ActiveDocument;
                // Changing a property leaves the active document with unsaved changes, so sending
                // it is refused.
                job.PropertySets["Design Tracking Properties"]["Description"].Value = "Changed, not saved";
                send.PerformClick();
                Assert.StartsWith("The document has unsaved changes", Status(session));

                // A newly added part has never been saved, so it is refused with a different
                // message.
                session.App.Documents.Add(Inventor.DocumentTypeEnum.kPartDocumentObject);
                send.PerformClick();
                Assert.StartsWith("Save the document first", Status(session));

                // A drawing is refused because only parts and assemblies may go in the library.
                session.App.Documents.Open(Library("Plate.idw"));
                send.PerformClick();
                Assert.StartsWith("Only parts and assemblies go in the library.", Status(session));

                // None of the refusals added anything to the library listing.
                Assert.Equal(new[] { "Bolt.ipt", "Frame.iam", "Plate.ipt" }, Files(session).Items.Cast<ListViewItem>().Select(i => i.Text));
            }
        }
    }
}
