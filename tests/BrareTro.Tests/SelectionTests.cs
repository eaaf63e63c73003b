/*
 * Drives the add-in's Selection page from end to end in an AddInSession: the host shell, an
 * Inventor application, a settings.ini and documents written to a temp folder. Most tests call
 * StartOnFrame to write an assembly placing Plate twice and Bracket once, open the page, and
 * select occurrences through SelectByUser, which raises the host's selection events. Each test
 * then reads what a user would see: the status label, the property grid rows, the thumbnail, the
 * mode strip, the BOM box, the companion lamps and the saved ini. The "Job" tests cover one user
 * task each; the rest check the rules behind them. The helpers reach controls by name and use
 * reflection where WinForms or the events keep members non-public. Every simulated action is
 * followed by AddInSession.Pump before its result is asserted.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BrareTro.Backend;
using BrareTro.Cad;
using BrareTro.Panels.Selection;
using BrareTro.Settings;
using BrareTro.Ui;
using Xunit;
using AssemblyDocument = Inventor.AssemblyDocument;
using BOMStructureEnum = Inventor.BOMStructureEnum;
using ComponentOccurrence = Inventor.ComponentOccurrence;
using Document = Inventor.Document;

namespace BrareTro.Tests
{
    public class SelectionTests
    {
        /// <summary>
        /// Name of the property set that the grid edits are read back from.
        /// </summary>
        private const string Tracking = "Design Tracking Properties";
        /// <summary>
        /// Fully opaque, so comparing ToArgb values is exact; WritePng fills with it and Job2 looks
        /// for it in the thumbnail.
        /// </summary>
        private static readonly Color Red = Color.FromArgb(255, 200, 30, 30);

        private readonly string _folder = AddInSession.NewFolder();

        // ------------------------------------------------------------------ jobs from the host start

        [Fact]
        public void Registered_TheIconIsInTheBar_AndItsTickInHomeSettingsSwitchesItOff()
        {
            using (AddInSession session = new AddInSession())
            {
                // The Selection page is registered and switched on by default.
                Assert.Contains("selection", IconIds(session));

                session.OpenSubPage("home.settings");
                CheckedListBox pages = Control<CheckedListBox>(session, "checkedListPages");
                // Looks the page up by its shown text rather than by position, so the order of the
                // list does not matter.
                int index = pages.Items.Cast<object>().ToList().FindIndex(p => p.ToString() == "Selection");
                Assert.True(pages.GetItemChecked(index));
                pages.SetItemChecked(index, false);
                AddInSession.Pump();

                Assert.DoesNotContain("selection", IconIds(session));
                // Unticking is saved to the ini at once, not only applied to the bar.
                Assert.False(ShellSettings.Load(session.SettingsPath).IsPageEnabled("selection"));
            }
        }

        [Fact]
        public void Job1_ASelectedOccurrence_ShowsItsListedProperties_AnEditIsWritten_TheStatusNamesIt()
        {
            using (AddInSession session = StartOnFrame())
            {
                OpenSelection(session);
                // With nothing selected, the page shows the active document: the status is just
                // its file name.
                Assert.Equal("Frame.iam", Status(session));
                Assert.Equal("Frame assembly", Shown(session)["Description"]);

                Select(session, "Plate:1");
                Dictionary<string, string> shown = Shown(session);
                // Both sides are sorted, so only the set of rows counts: exactly the default
                // display properties, no more and no fewer.
                Assert.Equal(ShellSettings.CreateDefaultProperties().Select(p => p.DisplayName).OrderBy(n => n),
                    shown.Keys.OrderBy(n => n));
                Assert.Equal("Base plate", shown["Description"]);
                Assert.Equal("PL-1", shown["Part Number"]);
                // Comes from the "mass=1.545" line written for Plate.ipt.
                Assert.Equal("1.545 kg", shown["Mass"]);
                // With one selected, the status is the file name, an em dash and the count.
                Assert.Equal("Plate.ipt  —  1 selected", Status(session));

                Edit(session, "Description", "Base plate, milled");
                Document plate = Placed(session, "Plate:1");
                // The edit reaches the placed part's property set and leaves it dirty; nothing is
                // saved to disk here.
                Assert.Equal("Base plate, milled", plate.PropertySets[Tracking]["Description"].Value);
                Assert.True(plate.Dirty);
            }
        }

        [Fact]
        public void Job1_WithMultiSelect_AnEditIsWrittenToEverySelectedDocument()
        {
            using (AddInSession session = StartOnFrame())
            {
                OpenSelection(session);
                Select(session, "Plate:1", "Bracket:1");
                // Two different documents are selected, so multi-select applies the edit to both.
                Assert.Equal("2 documents selected — edits apply to all", Status(session));

                Edit(session, "Designer", "Ayse");
                Assert.Equal("Ayse", Placed(session, "Plate:1").PropertySets[Tracking]["Designer"].Value);
                Assert.Equal("Ayse", Placed(session, "Bracket:1").PropertySets[Tracking]["Designer"].Value);
            }
        }

        [Fact]
        public void Job2_TheStoredThumbnailIsShown_AtTheHeightTheSettingsGive_ElseNothing()
        {
            WritePng(Path.Combine(_folder, "Plate.png"), 64, 48);
            // The ini written before the session starts sets a thumbnail height of 200.
            using (AddInSession session = StartOnFrame(Settings("[Selection]", "Version=2", "ThumbnailHeight=200")))
            {
                OpenSelection(session);
                Control host = Named(session, "thumbnailHost");
                PictureBox picture = Control<PictureBox>(session, "thumbnail");
                Assert.True(host.Visible);
                Assert.Equal(200, host.Height);

                Select(session, "Plate:1");
                Assert.NotNull(picture.Image);
                // The whole PNG is red, so the centre pixel is red whatever scaling the picture
                // box applies.
                Color middle = ((Bitmap)picture.Image).GetPixel(picture.Image.Width / 2, picture.Image.Height / 2);
                Assert.Equal(Red.ToArgb(), middle.ToArgb());

                Select(session, "Bracket:1");
                // Bracket.ipt has no "thumbnail=" line, so selecting it clears the previous image.
                Assert.Null(picture.Image);
            }
        }

        [Fact]
        public void Job3_APriorityButton_RunsInventorsCommand_AndShowsItActive()
        {
            using (AddInSession session = StartOnFrame())
            {
                OpenSelection(session);
                // Modes offered while an assembly is active, in this order; the part case is in
                // Modes_…
                Assert.Equal(new[] { "component", "part", "feature", "body", "annotation" }, ModeButtons(session).Select(b => Mode(b).Id));

                ModeButton(session, "part").PerformClick();
                AddInSession.Pump();
                // The stored priority is the Inventor command name that the button ran.
                Assert.Equal("AppLeafPriorityWrapperCmd", session.App.CommandManager.SelectionPriority);
                // Only the clicked button is drawn as primary.
                Assert.Equal(new[] { "part" }, ModeButtons(session).Where(b => b.Primary).Select(b => Mode(b).Id));
                Assert.Equal("Select mode: Part Priority", Status(session));

                ModeButton(session, "component").PerformClick();
                Assert.Equal("AppComponentPriorityWrapperCmd", session.App.CommandManager.SelectionPriority);
                Assert.Equal(new[] { "component" }, ModeButtons(session).Where(b => b.Primary).Select(b => Mode(b).Id));
            }
        }

        [Fact]
        public void Job4_TheBomBox_ShowsTheCommonStructure_AndApplySetsTheChosenOneOnEach()
        {
            using (AddInSession session = StartOnFrame())
            {
                OpenSelection(session);
                ComboBox combo = Control<ComboBox>(session, "comboBom");
                Select(session, "Plate:1", "Plate:2");
                Assert.True(Named(session, "bomSection").Visible);
                // Both Plate occurrences are "normal", so the box shows that shared structure, in
                // the same text that Describe produces.
                Assert.Equal(Describe(BOMStructureEnum.kNormalBOMStructure), combo.Text);

                Select(session, "Plate:1", "Bracket:1");
                // Plate is normal and Bracket is purchased, so there is no common value and
                // nothing is selected in the box.
                Assert.Equal(-1, combo.SelectedIndex);

                // The item is picked by its description text, the way a user would pick it.
                combo.SelectedIndex = combo.Items.Cast<object>().ToList()
                    .FindIndex(i => i.ToString() == Describe(BOMStructureEnum.kPhantomBOMStructure));
                Control<Button>(session, "buttonBomApply").PerformClick();
                AddInSession.Pump();
                Assert.Equal(BOMStructureEnum.kPhantomBOMStructure, Occurrence(session, "Plate:1").BOMStructure);
                Assert.Equal(BOMStructureEnum.kPhantomBOMStructure, Occurrence(session, "Bracket:1").BOMStructure);
                // BOM structure is set per occurrence: Plate:2 places the same file but was not
                // selected, so it stays normal.
                Assert.Equal(BOMStructureEnum.kNormalBOMStructure, Occurrence(session, "Plate:2").BOMStructure);
                Assert.Equal(Describe(BOMStructureEnum.kPhantomBOMStructure), combo.Text);
                Assert.Contains("2 component(s)", Status(session));
            }
        }

        [Fact]
        public void Job5_TheLampsLightForTheCompanions_TheDrawingOpensInInventor_TheOthersGoToTheShell()
        {
            // Companions sit beside Plate.ipt under the same base name; no STEP or DXF file is
            // written, hence the Off lamps below.
            string drawing = AddInSession.WriteDocument(_folder, "Plate.idw", "kind=drawing");
            string pdf = AddInSession.WriteDocument(_folder, "Plate.pdf", "%PDF-1.4");
            using (AddInSession session = StartOnFrame(DashboardOn))
            {
                OpenSelection(session);
                Select(session, "Plate:1");
                Assert.Equal(LampState.On, Lamp(session, "Drawing").State);
                Assert.Equal(LampState.On, Lamp(session, "PDF").State);
                Assert.Equal(LampState.Off, Lamp(session, "STEP").State);
                Assert.Equal(LampState.Off, Lamp(session, "DXF").State);

                Click(Lamp(session, "Drawing"));
                // The drawing lamp opens Plate.idw inside Inventor and makes it the active
                // document.
                Assert.Equal(drawing, session.App.ActiveDocument.FullFileName);
                Assert.Equal("Opened Plate.idw", Status(session));

                int open = session.App.Documents.Count;
                // The expected text comes from the same OpenWithShell call on the same file,
                // inside the same wrapper, so the assertion holds whatever the shell replies.
                string shellSays = AddInSession.WithoutShellHandlers(_folder, () =>
                {
                    Click(Lamp(session, "PDF"));
                    return CompanionFileLookup.OpenWithShell(pdf).Message;
                });
                // The document count is unchanged, so the PDF was handed to the shell and not
                // opened in Inventor.
                Assert.Equal(open, session.App.Documents.Count);
                Assert.Equal(shellSays, Status(session));
            }
        }

        [Fact]
        public void Job6_TheSettingsDialog_SavesToTheIni_AndThePageFollows()
        {
            using (AddInSession session = StartOnFrame())
            {
                OpenSelection(session);
                // Records the forms already answered; a second call for the same form returns at
                // once.
                var answered = new HashSet<Form>();
                // Declared first and then assigned, so the lambda can pass itself on to the nested
                // AnsweringModals for the picker opened by "Add...".
                Action<Form> answer = null;
                answer = modal =>
                {
                    if (!answered.Add(modal)) return;
                    if (modal.Name == "PropertyPickerForm")
                    {
                        ListView list = AddInSession.AllControls(modal).OfType<ListView>().First();
                        // The picker's second column holds the property name; choosing "Finish"
                        // adds that row.
                        list.Items.Cast<ListViewItem>().First(i => i.SubItems[1].Text == "Finish").Selected = true;
                        AddInSession.Press(modal, "Add");
                        return;
                    }
                    Assert.IsType<SelectionSettingsForm>(modal);
                    Toggle(modal, "checkShowThumbnail").Checked = false;
                    ((NumericUpDown)AddInSession.Named(modal, "numericThumbnailHeight")).Value = 180;
                    Toggle(modal, "checkMultiSelect").Checked = false;
                    Toggle(modal, "checkShowModeButtons").Checked = false;
                    Toggle(modal, "checkDashboardOn").Checked = true;
                    Toggle(modal, "checkDashStep").Checked = false;
                    // The picker opened by "Add..." is answered by this same handler, which
                    // branches on the form's name.
                    AddInSession.AnsweringModals(() => AddInSession.Press(modal, "Add..."), answer);
                    AddInSession.Press(modal, "OK");
                };
                AddInSession.AnsweringModals(() => Control<Button>(session, "buttonSettings").PerformClick(), answer);

                ShellSettings saved = ShellSettings.Load(session.SettingsPath);
                Assert.False(saved.ShowThumbnail);
                Assert.Equal(180, saved.ThumbnailHeight);
                Assert.False(saved.MultiSelect);
                Assert.False(saved.ShowSelectionModeButtons);
                Assert.True(saved.DashboardOn);
                Assert.False(saved.DashboardShowStep);
                // A property added through the picker is appended at the end of the saved list.
                PropertyDisplayEntry finish = saved.DisplayProperties.Last();
                Assert.Equal("Inventor User Defined Properties", finish.PropertySet);
                Assert.Equal("Finish", finish.PropertyName);

                Assert.False(Named(session, "thumbnailHost").Visible);
                Assert.False(Named(session, "modeSection").Visible);
                Assert.True(AddInSession.FindIn<CompanionDashboard>(session.Shell).Visible);
                // STEP was switched off in the dialog, so only three lamps are left.
                Assert.Equal(new[] { "Drawing", "PDF", "DXF" }, LampLabels(session));
                // The new row appears at once with Frame.iam's own Finish value.
                Assert.Equal("Galvanized", Shown(session)["Finish"]);
            }
        }

        // ------------------------------------------------------------------ the rules the jobs rest on

        [Fact]
        public void Grid_FollowsTheSelectionAndTheActiveDocument_MultiSelectRules_ReadOnlyRows()
        {
            // Multi-select is switched off for the first session.
            using (AddInSession session = StartOnFrame(Settings("[Selection]", "Version=2", "MultiSelect=false")))
            {
                OpenSelection(session);

                // Multi-select off: the first picked document only, the status counts the selection.
                Select(session, "Bracket:1", "Plate:1");
                // Only the first picked document is shown, but the status still counts both picks.
                Assert.Equal("Angle bracket", Shown(session)["Description"]);
                Assert.Equal("Bracket.ipt  —  2 selected", Status(session));
                Edit(session, "Description", "Bracket, bent");
                // The edit reaches Bracket only; Plate keeps its value.
                Assert.Equal("Base plate", Placed(session, "Plate:1").PropertySets[Tracking]["Description"].Value);

                // A row the list marks not editable refuses an edit.
                Assert.False(TryEdit(session, "Material", "Steel"));
                // The refused edit leaves the document's property unchanged.
                Assert.NotEqual("Steel", Placed(session, "Bracket:1").PropertySets[Tracking]["Material"].Value);

                // Another document brought to the front is shown.
                Document bracket = Placed(session, "Bracket:1");
                // Bringing a document to the front replaces the shown document even though nothing
                // new was selected.
                bracket.Activate();
                AddInSession.Pump();
                Assert.Equal("Bracket.ipt", Status(session));
                Assert.Equal("Bracket, bent", Shown(session)["Description"]);
            }

            // No extra lines: only the Quiet defaults, under which multi-select is on.
            using (AddInSession session = StartOnFrame(Settings()))
            {
                // Multi-select on: one part placed twice is one document.
                OpenSelection(session);
                Select(session, "Plate:1", "Plate:2");
                // Plate:1 and Plate:2 place one file, so they count as one document.
                Assert.Equal("1 documents selected — edits apply to all", Status(session));
            }
        }

        [Fact]
        public void Events_AreDetachedWhenThePageCloses_AndTheReopenedPageShowsTheCurrentSelection()
        {
            using (AddInSession session = StartOnFrame())
            {
                Inventor.UserInputEvents input = session.App.CommandManager.UserInputEvents;
                // Counts before the page opens, so the checks below only look at what the page
                // itself adds and removes.
                int select = Handlers(input, "OnSelect"), unselect = Handlers(input, "OnUnSelect");
                int activate = Handlers(session.App.ApplicationEvents, "OnActivateDocument");

                OpenSelection(session);
                // Opening the page adds exactly one handler to each event.
                Assert.Equal(select + 1, Handlers(input, "OnSelect"));
                Assert.Equal(unselect + 1, Handlers(input, "OnUnSelect"));
                Assert.Equal(activate + 1, Handlers(session.App.ApplicationEvents, "OnActivateDocument"));

                session.Shell.OpenPage("home");
                AddInSession.Pump();
                // Leaving the page removes its handlers, bringing each count back to where it was.
                Assert.Equal(select, Handlers(input, "OnSelect"));
                Assert.Equal(unselect, Handlers(input, "OnUnSelect"));
                Assert.Equal(activate, Handlers(session.App.ApplicationEvents, "OnActivateDocument"));

                // The selection is made while the page is closed; reopening it must still show
                // that selection.
                Select(session, "Plate:1");
                OpenSelection(session);
                Assert.Equal("Plate.ipt  —  1 selected", Status(session));
            }
        }

        [Fact]
        public void Thumbnail_HiddenWhenSwitchedOff_NoneForAMultiSelection_AtLeast60High()
        {
            WritePng(Path.Combine(_folder, "Plate.png"), 64, 48);
            using (AddInSession session = StartOnFrame(Settings("[Selection]", "Version=2", "ShowThumbnail=false")))
            {
                OpenSelection(session);
                Select(session, "Plate:1");
                Assert.False(Named(session, "thumbnailHost").Visible);
                // Switched off, the picture is also not loaded, not only hidden.
                Assert.Null(Control<PictureBox>(session, "thumbnail").Image);
            }

            using (AddInSession session = StartOnFrame(Settings("[Selection]", "Version=2", "ThumbnailHeight=20")))
            {
                OpenSelection(session);
                // A height of 20 in the ini is raised to the minimum of 60.
                Assert.Equal(60, Named(session, "thumbnailHost").Height);
                Select(session, "Plate:1");
                Assert.NotNull(Control<PictureBox>(session, "thumbnail").Image);
                Select(session, "Plate:1", "Bracket:1");
                // Selecting a second document clears the image instead of showing either one.
                Assert.Null(Control<PictureBox>(session, "thumbnail").Image);
            }
        }

        [Fact]
        public void Modes_APartOffersItsOwn_TheyGoWithIt_ARefusedCommandIsSaid_TheStripCanBeSwitchedOff()
        {
            string plate = AddInSession.WriteDocument(_folder, "Plate.ipt", "kind=part");
            string frame = AddInSession.WriteDocument(_folder, "Frame.iam", "kind=assembly", "occ.1.file=Plate.ipt");
            // The part is opened last and is the active one at the start, so the strip offers the
            // eight part modes.
            using (AddInSession session = new AddInSession(folder: _folder, documents: new[] { frame, plate }))
            {
                OpenSelection(session);
                Assert.Equal(new[] { "component", "part", "feature", "body", "facesedges", "sketch", "groups", "annotation" },
                    ModeButtons(session).Select(b => Mode(b).Id));

                session.App.Documents.Cast<Document>().First(d => d.FullFileName == frame).Activate();
                AddInSession.Pump();
                // Faces and edges is offered only while the part is active.
                Assert.DoesNotContain(ModeButtons(session), b => Mode(b).Id == "facesedges");

                session.App.Documents.Cast<Document>().First(d => d.FullFileName == plate).Activate();
                AddInSession.Pump();
                ModeButton(session, "body").PerformClick();
                // Closes every document. The strip keeps the part's buttons, and the
                // faces-and-edges click below is refused.
                foreach (Document document in session.App.Documents.Cast<Document>().ToList()) document.Close(true);
                AddInSession.Pump();
                ModeButton(session, "facesedges").PerformClick();
                Assert.Equal("Inventor did not accept 'Select Faces and Edges' right now (a command may be running).", Status(session));
                // A refused command leaves the earlier body priority in place, along with its
                // primary button.
                Assert.Equal("AppBodyPriorityWrapperCmd", session.App.CommandManager.SelectionPriority);
                Assert.Equal(new[] { "body" }, ModeButtons(session).Where(b => b.Primary).Select(b => Mode(b).Id));
            }

            using (AddInSession session = StartOnFrame(Settings("[Selection]", "Version=2", "ShowSelectionModeButtons=false")))
            {
                OpenSelection(session);
                Assert.False(Named(session, "modeSection").Visible);
                // Switched off, the strip is hidden and also holds no buttons.
                Assert.Empty(ModeButtons(session));
            }
        }

        [Fact]
        public void Bom_HiddenWithoutSelectedOccurrences_TitledByCount_ApplyWithoutAChoiceChangesNothing()
        {
            using (AddInSession session = StartOnFrame())
            {
                OpenSelection(session);
                // An assembly is active but nothing is selected, so the BOM section stays hidden.
                Assert.False(Named(session, "bomSection").Visible);

                Select(session, "Plate:1");
                Assert.True(Named(session, "bomSection").Visible);
                Assert.Equal("BOM structure", Named(session, "bomSection").Text);
                int height = Named(session, "bomSection").Height;
                for (int i = 0; i < 4; i++) Select(session, i % 2 == 0 ? "Bracket:1" : "Plate:1");
                // Alternating single selections must not make the section grow.
                Assert.Equal(height, Named(session, "bomSection").Height);
                Select(session, "Plate:1", "Bracket:1");
                // With more than one component selected, the count goes into the title.
                Assert.Equal("BOM structure — 2 components", Named(session, "bomSection").Text);

                Control<Button>(session, "buttonBomApply").PerformClick();
                // The mixed selection leaves the box empty, so Apply only asks for a choice and
                // changes neither occurrence.
                Assert.Equal("Pick a BOM structure first.", Status(session));
                Assert.Equal(BOMStructureEnum.kNormalBOMStructure, Occurrence(session, "Plate:1").BOMStructure);
                Assert.Equal(BOMStructureEnum.kPurchasedBOMStructure, Occurrence(session, "Bracket:1").BOMStructure);

                Placed(session, "Plate:1").Activate();
                AddInSession.Pump();
                // With a part document active there are no occurrences to set, so the section
                // hides.
                Assert.False(Named(session, "bomSection").Visible);
            }
        }

        [Fact]
        public void Dashboard_OffByDefault_AMissingCompanionIsSaid_AnUnsavedDocumentHasNone()
        {
            using (AddInSession session = StartOnFrame())
            {
                OpenSelection(session);
                Assert.False(AddInSession.FindIn<CompanionDashboard>(session.Shell).Visible);
            }

            using (AddInSession session = StartOnFrame(Settings("[Dashboard]", "On=true")))
            {
                OpenSelection(session);
                Select(session, "Plate:1");
                // STEP has no file beside Plate.ipt, so clicking its lamp only writes this status.
                Click(Lamp(session, "STEP"));
                Assert.Equal("No STEP found beside this file.", Status(session));

                // A new, never saved part becomes active. With no path there is nothing to look
                // beside, so every lamp is Unknown.
                session.App.Documents.Add(Inventor.DocumentTypeEnum.kPartDocumentObject);
                AddInSession.Pump();
                Assert.Equal("(unsaved)", Status(session));
                Assert.All(new[] { "Drawing", "PDF", "STEP", "DXF" }, kind => Assert.Equal(LampState.Unknown, Lamp(session, kind).State));
            }
        }

        [Fact]
        public void SettingsDialog_CancelKeepsAll_AddWithoutADocumentSaysSo_RemoveAndRestoreDefaults()
        {
            // No documents are opened, so no document is active.
            using (AddInSession session = new AddInSession(folder: _folder))
            {
                OpenSelection(session);
                // Compared as raw text: Cancel must leave the ini byte for byte as it was.
                string before = File.ReadAllText(session.SettingsPath);
                AddInSession.AnsweringModals(() => Control<Button>(session, "buttonSettings").PerformClick(), modal =>
                {
                    Toggle(modal, "checkMultiSelect").Checked = false;
                    AddInSession.Press(modal, "Cancel");
                });
                Assert.Equal(before, File.ReadAllText(session.SettingsPath));

                var said = new List<string>();
                var answered = new HashSet<Form>();
                Action<Form> answer = null;
                answer = modal =>
                {
                    // Any other modal, such as a message box, is recorded by its title and
                    // dismissed with OK.
                    if (!answered.Add(modal)) return;
                    if (!(modal is SelectionSettingsForm))
                    {
                        said.Add(modal.Text);
                        AddInSession.Press(modal, "OK");
                        return;
                    }
                    DataGridView rows = (DataGridView)AddInSession.Named(modal, "grid");
                    // With no active document, "Add..." shows a message and adds nothing, so the
                    // eight default rows remain.
                    AddInSession.AnsweringModals(() => AddInSession.Press(modal, "Add..."), answer);
                    Assert.Equal(8, rows.Rows.Count);

                    rows.ClearSelection();
                    rows.Rows[0].Selected = true;
                    // Row 0 is Part Number, which the check after OK finds gone from the saved
                    // list.
                    AddInSession.Press(modal, "Remove");
                    Assert.Equal(7, rows.Rows.Count);
                    AddInSession.Press(modal, "OK");
                };
                AddInSession.AnsweringModals(() => Control<Button>(session, "buttonSettings").PerformClick(), answer);
                Assert.Equal(new[] { "No active document" }, said);
                Assert.DoesNotContain(ShellSettings.Load(session.SettingsPath).DisplayProperties, p => p.PropertyName == "Part Number");

                // Cleared so that this round starts with no forms marked as answered.
                answered.Clear();
                answer = modal =>
                {
                    if (!answered.Add(modal)) return;
                    if (!(modal is SelectionSettingsForm))
                    {
                        said.Add(modal.Text);
                        AddInSession.Press(modal, "OK");
                        return;
                    }
                    // Restore defaults first asks for confirmation in a modal titled "Restore
                    // defaults", which is answered OK.
                    AddInSession.AnsweringModals(() => AddInSession.Press(modal, "Restore defaults"), answer);
                    AddInSession.Press(modal, "OK");
                };
                AddInSession.AnsweringModals(() => Control<Button>(session, "buttonSettings").PerformClick(), answer);
                Assert.Equal("Restore defaults", said.Last());
                // The defaults come back in their default order.
                Assert.Equal(ShellSettings.CreateDefaultProperties().Select(p => p.PropertyName),
                    ShellSettings.Load(session.SettingsPath).DisplayProperties.Select(p => p.PropertyName));
            }
        }

        // ------------------------------------------------------------------ helpers: the program as the host starts it

        private AddInSession StartOnFrame(Action<string> prepareSettings = null)
        {
            // Plate.ipt has a part number, a thumbnail and a mass; Bracket.ipt has only a
            // description. Frame.iam places Plate twice as normal and Bracket once as purchased,
            // and carries a user-defined Finish.
            AddInSession.WriteDocument(_folder, "Plate.ipt", "kind=part",
                "prop.Design Tracking Properties.Part Number=PL-1",
                "prop.Design Tracking Properties.Description=Base plate",
                "thumbnail=Plate.png", "mass=1.545");
            AddInSession.WriteDocument(_folder, "Bracket.ipt", "kind=part",
                "prop.Design Tracking Properties.Description=Angle bracket");
            string frame = AddInSession.WriteDocument(_folder, "Frame.iam", "kind=assembly",
                "prop.Design Tracking Properties.Description=Frame assembly",
                "prop.Inventor User Defined Properties.Finish=Galvanized",
                "occ.1.file=Plate.ipt", "occ.1.name=Plate:1", "occ.1.bom=normal",
                "occ.2.file=Bracket.ipt", "occ.2.name=Bracket:1", "occ.2.bom=purchased",
                "occ.3.file=Plate.ipt", "occ.3.name=Plate:2", "occ.3.bom=normal");
            // Only Frame.iam is opened, so it is the active document when the page opens.
            return new AddInSession(prepareSettings: prepareSettings, folder: _folder, documents: new[] { frame });
        }

        private static void OpenSelection(AddInSession session)
        {
            session.Shell.OpenPage("selection");
            AddInSession.Pump();
            // Fails early if the shell did not switch to the page.
            Assert.Equal("selection", session.Shell.ActivePageId);
        }

        private static string[] IconIds(AddInSession session)
        {
            // Item1 of each layout entry is the page id.
            return AddInSession.FindIn<VerticalIconBar>(session.Shell).GetItemLayout().Select(i => i.Item1).ToArray();
        }

        private static ComponentOccurrence Occurrence(AddInSession session, string name)
        {
            var assembly = (AssemblyDocument)session.App.ActiveDocument;
            // The cast throws if the active document is not an assembly, and First throws for an
            // unknown occurrence name.
            return assembly.ComponentDefinition.Occurrences.Cast<ComponentOccurrence>().First(o => o.Name == name);
        }

        private static Document Placed(AddInSession session, string name)
        {
            return (Document)Occurrence(session, name).Definition.Document;
        }

        /// <summary>Selects occurrences of the active assembly the way the host's list does (raising the selection events).</summary>
        private static void Select(AddInSession session, params string[] names)
        {
            // Names are passed in order, and the order matters: with multi-select off the first
            // one is the document shown.
            session.App.CommandManager.UserInputEvents.SelectByUser(names.Select(n => (object)Occurrence(session, n)).ToList());
            AddInSession.Pump();
        }

        /// <summary>A fresh settings.ini: the settings tests start with, and these lines.</summary>
        private static Action<string> Settings(params string[] lines)
        {
            // The Quiet lines come first and the test's own lines follow; the action is given the
            // settings file path to write.
            return path => File.WriteAllLines(path, AddInSession.Quiet.Concat(lines));
        }

        private static readonly Action<string> DashboardOn = Settings("[Dashboard]", "On=true");

        private static string Describe(BOMStructureEnum structure)
        {
            // Uses the add-in's own wording, so comparisons with the combo text match exactly.
            return BrareTro.Backend.AutoDrawing.BatchDrawingFilter.Describe(structure);
        }

        private static List<ThemedButton> ModeButtons(AddInSession session)
        {
            return Named(session, "modeStrip").Controls.OfType<ThemedButton>().ToList();
        }

        private static SelectionFilterMode Mode(ThemedButton button)
        {
            // Each strip button carries its SelectionFilterMode in Tag.
            return (SelectionFilterMode)button.Tag;
        }

        private static ThemedButton ModeButton(AddInSession session, string id)
        {
            // Single throws if no button, or more than one, has the id.
            return ModeButtons(session).Single(b => Mode(b).Id == id);
        }

        private static CheckBox Toggle(Form form, string name)
        {
            return (CheckBox)AddInSession.Named(form, name);
        }

        /// <summary>The dashboard's lamp for a companion kind: the lamp after the label naming it.</summary>
        private static LampIndicator Lamp(AddInSession session, string label)
        {
            List<Control> strip = AddInSession.FindIn<CompanionDashboard>(session.Shell).Controls["flowLamps"].Controls.Cast<Control>().ToList();
            int at = strip.FindIndex(c => c is Label && c.Text == label);
            // In the lamp strip each lamp directly follows its label, so the lamp is at index at +
            // 1.
            return (LampIndicator)strip[at + 1];
        }

        private static string[] LampLabels(AddInSession session)
        {
            return AddInSession.FindIn<CompanionDashboard>(session.Shell).Controls["flowLamps"].Controls.OfType<Label>()
                .Select(l => l.Text).ToArray();
        }

        /// <summary>What a mouse click on a control raises (Control.OnClick is protected).</summary>
        private static void Click(Control control)
        {
            // Invokes the protected handler by reflection, raising Click the way a mouse click
            // would.
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic)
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

        private static string Status(AddInSession session)
        {
            return Named(session, "status").Text;
        }

        private static IEnumerable<GridItem> Rows(PropertyGrid grid)
        {
            // Starts from the selected item and climbs to the root; with nothing selected the grid
            // has no rows to read.
            GridItem root = grid.SelectedGridItem;
            if (root == null) yield break;
            while (root.Parent != null) root = root.Parent;
            foreach (GridItem item in Below(root))
                if (item.GridItemType == GridItemType.Property) yield return item;
        }

        private static IEnumerable<GridItem> Below(GridItem item)
        {
            foreach (GridItem child in item.GridItems)
            {
                yield return child;
                // Depth-first: each item comes before its children.
                foreach (GridItem inner in Below(child)) yield return inner;
            }
        }

        /// <summary>The rows the property grid shows: label and value.</summary>
        private static Dictionary<string, string> Shown(AddInSession session)
        {
            PropertyGrid grid = Control<PropertyGrid>(session, "grid");
            var shown = new Dictionary<string, string>();
            // A later row with the same label overwrites an earlier one, and a null value becomes
            // an empty string.
            foreach (GridItem row in Rows(grid)) shown[row.Label] = Convert.ToString(row.Value);
            return shown;
        }

        /// <summary>
        /// What typing a value into a row of the property grid and pressing Enter does: the grid's row takes the value
        /// (Mono's GridEntry.SetValue, which writes it to each object the grid shows).
        /// </summary>
        private static void Edit(AddInSession session, string label, string value)
        {
            Assert.True(TryEdit(session, label, value), "The grid refused the value for " + label + ".");
        }

        private static bool TryEdit(AddInSession session, string label, string value)
        {
            PropertyGrid grid = Control<PropertyGrid>(session, "grid");
            GridItem row = Rows(grid).First(r => r.Label == label);
            // Found by reflection on the row's runtime type; the second parameter is an out string
            // that receives the grid's error text.
            MethodInfo setValue = row.GetType().GetMethod("SetValue", new[] { typeof(object), typeof(string).MakeByRefType() });
            object[] arguments = { value, null };
            // The returned bool tells whether the grid accepted the value; a read-only row returns
            // false.
            bool taken = (bool)setValue.Invoke(row, arguments);
            AddInSession.Pump();
            return taken;
        }

        /// <summary>How many handlers an Inventor event holds now (the stand-in's events keep them in a field of their name).</summary>
        private static int Handlers(object source, string eventName)
        {
            // Reads the non-public delegate field named after the event.
            FieldInfo field = source.GetType().GetField(eventName, BindingFlags.Instance | BindingFlags.NonPublic);
            var handlers = (Delegate)field.GetValue(source);
            // An event with no subscribers holds null, which counts as zero.
            return handlers == null ? 0 : handlers.GetInvocationList().Length;
        }

        private static void WritePng(string path, int width, int height)
        {
            using (var bitmap = new Bitmap(width, height))
            {
                // Fills the whole bitmap, so any pixel sampled later is Red.
                using (Graphics g = Graphics.FromImage(bitmap)) g.Clear(Red);
                bitmap.Save(path, ImageFormat.Png);
            }
        }
    }
}
