/*
 * Drives the Rename page, its profile editor and its project dialog through the shell, against
 * document files written for each test. Each test starts an AddInSession from settings text and a
 * list of documents, sets controls and clicks buttons. The helpers pump the message loop after
 * each step and answer modal forms through AnsweringModals, so a click that opens one does not
 * block the test. Clicks that open a message box or dialog must go through ClickAnswering or
 * WithDialog, because PerformClick returns only after the modal form closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BrareTro.Panels.Rename;
using BrareTro.Settings;
using Xunit;

namespace BrareTro.Tests
{
    /// <summary>
    /// The Rename page driven from the host start: a part with its drawing placed twice in an assembly,
    /// written in a temp folder; the page opened in the shell, its controls clicked, its dialogs answered.
    /// Results are read back from the saved files and settings.ini.
    /// </summary>
    public class RenamePageTests
    {
        /// <summary>
        /// This is the key under which the part number is stored in the written document files,
        /// read back through Value.
        /// </summary>
        private const string PartNumber = "prop.Design Tracking Properties.Part Number";

        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder and its
        /// own freshly written Bracket and Frame files.
        /// </summary>
        private readonly string _folder = AddInSession.NewFolder();

        public RenamePageTests()
        {
            RenameTests.WriteBracketAndFrame(_folder);
        }

        // --- helpers -------------------------------------------------------------------------

        private string In(string fileName)
        {
            return Path.Combine(_folder, fileName);
        }

        private static string Value(string file, string key)
        {
            return RenameTests.Value(file, key);
        }

        private static string Reference(string file, string key)
        {
            return RenameTests.Reference(file, key);
        }

        private AddInSession Start(Action<string> prepareSettings = null, params string[] documents)
        {
            // Relative document names are made full paths in the test folder. The tests expect the
            // last one listed to be the active document.
            return new AddInSession(prepareSettings: prepareSettings, folder: _folder,
                documents: documents.Select(In).ToArray());
        }

        /// <summary>Settings written before the start: the test's lines after the usual licence section.</summary>
        private static Action<string> Settings(params string[] lines)
        {
            // The licence section with empty URLs is written first, and the test's own sections
            // such as [Rename] follow it.
            return path => File.WriteAllLines(path, new[] { "[Licence]", "ServerUrl=", "UpdateUrl=" }.Concat(lines));
        }

        private static T Control<T>(Control root, string name) where T : Control
        {
            // The cast throws if the named control is of another type, which fails the test at the
            // lookup.
            return (T)AddInSession.Named(root, name);
        }

        private static T Control<T>(AddInSession session, string name) where T : Control
        {
            return Control<T>(session.Shell, name);
        }

        private static void Click(AddInSession session, string button)
        {
            Control<Button>(session, button).PerformClick();
            // Pumping lets queued UI updates run before the caller reads the controls.
            AddInSession.Pump();
        }

        /// <summary>Clicks, answering the message boxes it opens with <paramref name="press"/>; returns their captions.</summary>
        private static List<string> ClickAnswering(AddInSession session, string button, string press)
        {
            // An empty list means the click opened no message box, which the refusal tests rely
            // on.
            var asked = new List<string>();
            AddInSession.AnsweringModals(() => Control<Button>(session, button).PerformClick(), modal =>
            {
                asked.Add(modal.Text);
                AddInSession.Press(modal, press);
            });
            return asked;
        }

        /// <summary>The text of a message box (Mono draws it, so it is read from the form's field), else its caption.</summary>
        private static string MessageOf(Form box)
        {
            // The field name is specific to Mono's message box. If the field is absent or null,
            // the caption is returned instead.
            var field = box.GetType().GetField("msgbox_text",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            return (field == null ? null : field.GetValue(box) as string) ?? box.Text;
        }

        /// <summary>
        /// Runs <paramref name="act"/>; the first <typeparamref name="TDialog"/> it opens gets <paramref name="script"/>
        /// (run after the timer's tick, so that the message boxes the script opens are answered too: Yes where
        /// offered, else OK). Returns the message boxes' texts.
        /// </summary>
        private static List<string> WithDialog<TDialog>(Action act, Action<TDialog> script) where TDialog : Form
        {
            var boxes = new List<string>();
            // started and failed are written inside the modal callback and read after
            // AnsweringModals returns.
            bool started = false;
            Exception failed = null;
            AddInSession.AnsweringModals(act, modal =>
            {
                TDialog dialog = modal as TDialog;
                if (dialog != null)
                {
                    // Only the first form of this type gets the script; later ones are not
                    // answered here.
                    if (started) return;
                    started = true;
                    // BeginInvoke defers the script until the dialog's own loop runs it. Message
                    // boxes the script opens then reach this same callback and are answered.
                    dialog.BeginInvoke((Action)(() =>
                    {
                        // A failing script closes the dialog so the modal loop ends, and the
                        // exception is rethrown once act returns.
                        try { script(dialog); }
                        catch (Exception exception) { failed = exception; dialog.Close(); }
                    }));
                    return;
                }
                boxes.Add(MessageOf(modal));
                // The ampersand is stripped because it marks a mnemonic in button text. Yes is
                // pressed where offered, so confirmations go ahead.
                bool yes = AddInSession.AllControls(modal).OfType<Button>().Any(b => b.Text.Replace("&", "") == "Yes");
                AddInSession.Press(modal, yes ? "Yes" : "OK");
            });
            if (failed != null) throw new Exception("In the dialog: " + failed.Message, failed);
            Assert.True(started, "The dialog did not open.");
            return boxes;
        }

        private static void Press(Form dialog, string text)
        {
            AddInSession.Press(dialog, text);
            AddInSession.Pump();
        }

        private static void SelectProfile(AddInSession session, string name)
        {
            ListBox profiles = Control<ListBox>(session, "listGroups");
            // An unknown name gives IndexOf -1, which clears the selection.
            profiles.SelectedIndex = profiles.Items.IndexOf(name);
            AddInSession.Pump();
        }

        /// <summary>Opens the Rename page, with Dynamic off and the Simple Sequential profile picked.</summary>
        private static void OpenWithProfile(AddInSession session)
        {
            session.Shell.OpenPage("rename");
            AddInSession.Pump();
            // Dynamic is turned off so the name box follows the picked profile ("PRJ-0001") rather
            // than the part's own name.
            Control<CheckBox>(session, "checkDynamic").Checked = false;
            SelectProfile(session, "Simple Sequential");
        }

        private static Inventor.ComponentOccurrence Occurrence(AddInSession session, int index)
        {
            // The index matches the occ.N number in the written assembly file: index 2 is the
            // occurrence stored as occ.2.
            return ((Inventor.AssemblyDocument)session.App.ActiveDocument).ComponentDefinition.Occurrences[index];
        }

        /// <summary>Selects as the host does when the user picks an occurrence, raising the selection events.</summary>
        private static void Select(AddInSession session, Inventor.ComponentOccurrence occurrence)
        {
            // An empty list clears the selection, as done further down.
            session.App.CommandManager.UserInputEvents.SelectByUser(new List<object> { occurrence });
            AddInSession.Pump();
        }

        // --- 1. Rename all on ------------------------------------------------------------------

        [Fact]
        public void RenameAll_RenamesTheSelectedPartByTheProfile_WithItsDrawing_ItsUsersAndTheMainAssembly()
        {
            // Main.iam also uses Bracket and is named as the main assembly in the settings, so the
            // rename must reach it as well.
            AddInSession.WriteDocument(_folder, "Main.iam", "kind=assembly", "occ.1.file=Bracket.ipt", "occ.1.name=Bracket:1");
            using (AddInSession session = Start(Settings("[Rename]", "UpdateMainAssembly=true", "MainAssemblyPath=" + In("Main.iam")),
                       "Frame.iam"))
            {
                OpenWithProfile(session);
                Select(session, Occurrence(session, 1));
                Assert.Contains("[selected]", Control<Label>(session, "labelSource").Text);
                Assert.Equal("PRJ-0001", Control<TextBox>(session, "textNewName").Text);

                List<string> asked = ClickAnswering(session, "buttonApply", "OK");

                // Only the Rename confirmation is shown and answered OK.
                Assert.Equal(new[] { "Rename" }, asked);
                string part = In("PRJ-0001.ipt");
                // The part file, its drawing, both Frame occurrences and Main.iam are all expected
                // to move to PRJ-0001.
                Assert.Equal("PRJ-0001", Value(part, PartNumber));
                Assert.Equal(part, Reference(In("PRJ-0001.idw"), "view.1.file"));
                Assert.Equal(part, Reference(In("Frame.iam"), "occ.1.file"));
                Assert.Equal(part, Reference(In("Frame.iam"), "occ.2.file"));
                Assert.Equal(part, Reference(In("Main.iam"), "occ.1.file"));
                Assert.Contains("main assembly Main.iam updated", Control<Label>(session, "labelStatus").Text);
                // The old Bracket.idw is expected to keep its reference to the old part path.
                Assert.Equal(In("Bracket.ipt"), Reference(In("Bracket.idw"), "view.1.file"));
            }
        }

        [Fact]
        public void RenameAll_RenamesTheActivePartIntoTheStandardFolder_AndSavesTheOpenAssemblyOnIt()
        {
            string standard = In("std");
            using (AddInSession session = Start(Settings("[Rename]", "DestinationFolder=" + standard),
                       "Frame.iam", "Bracket.ipt"))
            {
                OpenWithProfile(session);
                // The destination choice is set to the standard folder given in the settings,
                // which is persisted as "Standard" below.
                Control<RadioButton>(session, "radioStandard").Checked = true;
                AddInSession.Pump();
                Assert.Contains("[active]", Control<Label>(session, "labelSource").Text);
                Assert.Equal("PRJ-0001", Control<TextBox>(session, "textNewName").Text);

                ClickAnswering(session, "buttonApply", "OK");

                string part = Path.Combine(standard, "PRJ-0001.ipt");
                // The renamed part is expected to replace Bracket as the open active document, at
                // its new path.
                Assert.Equal(part, session.App.ActiveDocument.FullFileName);
                Assert.Equal("PRJ-0001", Value(part, PartNumber));
                Assert.Equal(part, Reference(Path.Combine(standard, "PRJ-0001.idw"), "view.1.file"));
                Assert.Equal(part, Reference(In("Frame.iam"), "occ.1.file"));
                Assert.Equal("Standard", ShellSettings.Load(session.SettingsPath).RenameDestinationChoice);
            }
        }

        // --- 2. Rename all off: only the selected component -----------------------------------------

        [Fact]
        public void RenameSelected_CopiesUnderTheNextFreeName_WithItsDrawing_AndSwitchesOnlyThatOccurrence()
        {
            using (AddInSession session = Start(null, "Frame.iam"))
            {
                session.Shell.OpenPage("rename");
                AddInSession.Pump();
                // With Rename All off, only the selected occurrence changes, and the choice is
                // persisted.
                Control<CheckBox>(session, "checkRenameAll").Checked = false;
                Select(session, Occurrence(session, 2));
                Assert.Equal("Bracket", Control<TextBox>(session, "textNewName").Text);   // Dynamic: the part's own name

                List<string> asked = ClickAnswering(session, "buttonApply", "OK");

                Assert.Equal(new[] { "Rename" }, asked);
                // Bracket is taken, so the copy gets the next free name with _01 appended, which
                // the name box then shows.
                Assert.Equal("Bracket_01", Control<TextBox>(session, "textNewName").Text);
                string copy = In("Bracket_01.ipt");
                Assert.Equal("Bracket_01", Value(copy, PartNumber));
                Assert.Equal(copy, Reference(In("Bracket_01.idw"), "view.1.file"));
                // Occurrence 1 keeps the original file while occurrence 2 now points at the copy.
                Assert.Equal(In("Bracket.ipt"), Reference(In("Frame.iam"), "occ.1.file"));
                Assert.Equal(copy, Reference(In("Frame.iam"), "occ.2.file"));
                Assert.Equal(copy, Occurrence(session, 2).ReferencedDocumentDescriptor.FullDocumentName);
                // The original part keeps its old part number.
                Assert.Equal("BR-OLD", Value(In("Bracket.ipt"), PartNumber));
                Assert.Contains("now uses the copy", Control<Label>(session, "labelStatus").Text);
                Assert.False(ShellSettings.Load(session.SettingsPath).RenameAll);
            }
        }

        // --- 3. + Revision -----------------------------------------------------------------------------

        [Fact]
        public void Revision_PutsTheProfilesNextRevisionNameInTheNameBox()
        {
            using (AddInSession session = Start(null, "Bracket.ipt"))
            {
                OpenWithProfile(session);
                TextBox name = Control<TextBox>(session, "textNewName");
                Assert.Equal("PRJ-0001", name.Text);

                Click(session, "buttonRevision");
                // Each click counts on from the suffix already in the box: REV01, then REV02.
                Assert.Equal("PRJ-0001-REV01", name.Text);
                Click(session, "buttonRevision");
                Assert.Equal("PRJ-0001-REV02", name.Text);

                // An empty box makes the revision start from the part's name.
                name.Text = string.Empty;
                Click(session, "buttonRevision");
                Assert.Equal("Bracket-REV01", name.Text);   // an empty box starts from the part
            }
        }

        // --- 4. Profiles sub-page ------------------------------------------------------------------

        [Fact]
        public void ProfilesPage_ListsTheProfilesWithSamples_SavesTheCodes_AndAddsEditsAndDeletesThroughTheEditor()
        {
            using (AddInSession session = Start(null, "Bracket.ipt"))
            {
                session.Shell.OpenPage("rename");
                session.OpenSubPage("rename.groups");
                DataGridView grid = Control<DataGridView>(session, "grid");
                // The grid lists the five default profiles.
                Assert.Equal(5, grid.Rows.Count);
                Func<string, string> sample = profile => grid.Rows.Cast<DataGridViewRow>()
                    .First(r => (string)r.Cells["name"].Value == profile).Cells["preview"].Value as string;
                Assert.Equal("PRJ-0304", sample("Simple Sequential"));

                // Typing the codes writes settings.ini at once, with no save button. The samples
                // are recomputed: Simple Sequential turns from PRJ-0304 into 77-0304.
                Control<TextBox>(session, "textCompany").Text = "ACME";
                Control<TextBox>(session, "textProject").Text = "77";
                ShellSettings written = ShellSettings.Load(session.SettingsPath);
                Assert.Equal("ACME", written.RenameCompanyCode);
                Assert.Equal("77", written.RenameProjectCode);
                Assert.Equal("77-0304", sample("Simple Sequential"));
                Assert.Equal("ACME-77-03_25_00_00_304", sample("Hierarchy Standard 7-Digit"));

                // Adding through the editor makes the new profile the sixth row, selects it and
                // makes it the active profile.
                WithDialog<NamingProfileEditorDialog>(() => Control<Button>(session, "buttonAdd").PerformClick(), editor =>
                {
                    Control<TextBox>(editor, "textName").Text = "Mine";
                    Press(editor, "Save and Close");
                });
                Assert.Equal(6, grid.Rows.Count);
                Assert.Equal("Mine", grid.SelectedRows[0].Cells["name"].Value);
                written = ShellSettings.Load(session.SettingsPath);
                Assert.Equal("Mine", written.NamingProfiles.Single(p => p.Id == written.ActiveNamingProfileId).Name);

                WithDialog<NamingProfileEditorDialog>(() => Control<Button>(session, "buttonEdit").PerformClick(), editor =>
                {
                    Assert.Equal("Mine", Control<TextBox>(editor, "textName").Text);
                    Control<TextBox>(editor, "textMirror").Text = "-M";
                    Press(editor, "Save and Close");
                });
                // Rows are indexed from 0, so row 5 is the profile added above.
                Assert.Equal("-M", grid.Rows[5].Cells["mirror"].Value);

                grid.ClearSelection();
                grid.Rows[5].Selected = true;
                // Delete asks for confirmation, answered Yes, and then removes the profile from
                // the grid and from settings.
                Assert.Equal(new[] { "Confirm Delete" }, ClickAnswering(session, "buttonDelete", "Yes"));
                Assert.Equal(5, grid.Rows.Count);
                Assert.DoesNotContain(ShellSettings.Load(session.SettingsPath).NamingProfiles, p => p.Name == "Mine");
            }
        }

        // --- 5. Naming profile editor ------------------------------------------------------------------

        private static void EditProfiles(AddInSession session, int row, Action<NamingProfileEditorDialog> script)
        {
            session.Shell.OpenPage("rename");
            session.OpenSubPage("rename.groups");
            DataGridView grid = Control<DataGridView>(session, "grid");
            // The selected row decides which profile the editor opens on.
            grid.ClearSelection();
            grid.Rows[row].Selected = true;
            WithDialog(() => Control<Button>(session, "buttonEdit").PerformClick(), script);
        }

        [Fact]
        public void Editor_SavesTheFieldsTheSegmentsAndNewDuplicateDelete_ToSettingsIni()
        {
            using (AddInSession session = Start(null, "Bracket.ipt"))
            {
                EditProfiles(session, 3, editor =>   // Simple Sequential
                {
                    Control<TextBox>(editor, "textName").Text = "Sequence";
                    Control<TextBox>(editor, "textDesc").Text = "Numbered";
                    Control<TextBox>(editor, "textMirror").Text = "-M";
                    Control<TextBox>(editor, "textRevision").Text = "-R";
                    Control<CheckBox>(editor, "checkDrawings").Checked = false;
                    Control<CheckBox>(editor, "checkStandard").Checked = true;
                    DataGridView segments = Control<DataGridView>(editor, "gridSegments");
                    // The value in cell 2 of the first segment row is saved as that segment's
                    // ConstantValue, as asserted below.
                    segments.Rows[0].Cells[2].Value = "ZZ";
                    Press(editor, "+ Add Segment");
                    // The preview is expected to reflect the new constant and the segment just
                    // added.
                    Assert.Contains("ZZ-0304304-", Control<TextBox>(editor, "textPreview").Text);

                    // New adds Profile 6 and Duplicate copies it as Profile 6 (Copy). Deleting the
                    // copy leaves 6 profiles.
                    Press(editor, "New");
                    Press(editor, "Duplicate");
                    ListBox list = Control<ListBox>(editor, "listProfiles");
                    Assert.Equal("Profile 6 (Copy)", list.SelectedItem);
                    Press(editor, "Delete");
                    Assert.Equal(6, list.Items.Count);
                    // The profile selected when saving becomes the active one, here the edited
                    // Sequence.
                    list.SelectedIndex = 3;
                    Press(editor, "Save and Close");
                });

                ShellSettings written = ShellSettings.Load(session.SettingsPath);
                // The edited profile keeps its place in the list, and Profile 6 is appended at the
                // end.
                Assert.Equal(new[] { "Hierarchy Standard 7-Digit", "Manufacturing Method Based", "Welded Group Sequence (Letters)",
                    "Sequence", "DIN / ISO Dotted Style", "Profile 6" }, written.NamingProfiles.Select(p => p.Name));
                NamingProfile edited = written.NamingProfiles[3];
                Assert.Equal(edited.Id, written.ActiveNamingProfileId);
                Assert.Equal("Numbered", edited.Description);
                Assert.Equal("-M", edited.MirrorSuffix);
                Assert.Equal("-R", edited.RevisionSuffix);
                Assert.False(edited.IncludeDrawings);
                Assert.True(edited.AllowStandardParts);
                Assert.Equal(3, edited.Segments.Count);
                Assert.Equal("ZZ", edited.Segments[0].ConstantValue);
                Assert.Equal(SegmentKind.PartSequenceNumeric, edited.Segments[2].Kind);
                // With an empty project code and revision 1, the segments read ZZ-0001001- and the
                // revision suffix -R with two digits follows.
                Assert.Equal("ZZ-0001001--R01", edited.DeriveName(new NamingContext { ProjectCode = "", Revision = 1 }));

                // The Rename page picks the saved profile and its suffix up.
                session.OpenSubPage("rename.main");
                Control<CheckBox>(session, "checkDynamic").Checked = false;
                // The main sub-page is expected to show the saved active profile, and the Revision
                // button to use its suffix -R.
                Assert.Equal("Sequence", Control<ListBox>(session, "listGroups").SelectedItem);
                Click(session, "buttonRevision");
                Assert.EndsWith("-R01", Control<TextBox>(session, "textNewName").Text);
            }
        }

        [Fact]
        public void Editor_Defaults_PutsTheStandardProfilesBack_OnlyWhenSaved()
        {
            using (AddInSession session = Start(null, "Bracket.ipt"))
            {
                EditProfiles(session, 0, editor =>
                {
                    Control<TextBox>(editor, "textName").Text = "Renamed";
                    Press(editor, "Save and Close");
                });
                Assert.Equal("Renamed", ShellSettings.Load(session.SettingsPath).NamingProfiles[0].Name);

                EditProfiles(session, 0, editor =>
                {
                    Press(editor, "Defaults");   // answered Yes
                    Assert.Equal("Hierarchy Standard 7-Digit", Control<ListBox>(editor, "listProfiles").Items[0]);
                    // Cancel discards the restored defaults, so the earlier rename survives.
                    Press(editor, "Cancel");
                });
                Assert.Equal("Renamed", ShellSettings.Load(session.SettingsPath).NamingProfiles[0].Name);

                EditProfiles(session, 0, editor =>
                {
                    Press(editor, "Defaults");
                    Press(editor, "Save and Close");
                });
                // Restoring defaults and then saving replaces the whole list with the built-in
                // names.
                Assert.Equal(NamingProfile.CreateDefaultProfiles().Select(p => p.Name),
                    ShellSettings.Load(session.SettingsPath).NamingProfiles.Select(p => p.Name));
            }
        }

        // --- 6. Data Copy and Rename Project -------------------------------------------------------

        private static DataGridView Preview(RenameProjectDialog dialog)
        {
            return Control<DataGridView>(dialog, "gridPreview");
        }

        private static string[] Proposed(RenameProjectDialog dialog)
        {
            // Each row's proposed name is read from the colProposed cell.
            return Preview(dialog).Rows.Cast<DataGridViewRow>().Select(r => r.Cells["colProposed"].Value as string).ToArray();
        }

        private static List<string> InProjectDialog(AddInSession session, Action<RenameProjectDialog> script)
        {
            session.Shell.OpenPage("rename");
            AddInSession.Pump();
            // The script runs, and then Close is pressed, so WithDialog returns once the dialog
            // has shut. The list holds every message box shown meanwhile.
            return WithDialog<RenameProjectDialog>(() => Control<Button>(session, "buttonRenameProject").PerformClick(), dialog =>
            {
                script(dialog);
                Press(dialog, "Close");
            });
        }

        private static void PickProfile(RenameProjectDialog dialog, string name)
        {
            ComboBox profiles = Control<ComboBox>(dialog, "comboProfile");
            // The profile is picked by its shown name; an unknown name clears the choice.
            profiles.SelectedIndex = profiles.Items.IndexOf(name);
        }

        [Fact]
        public void RenameProject_ScansTheTree_TakesRecalculateFindReplaceAndRules_AndRenamesEachFile()
        {
            Directory.CreateDirectory(In("Libraries"));
            AddInSession.WriteDocument(_folder, Path.Combine("Libraries", "Bolt.ipt"), "kind=part");
            // Sub.iam holds Bracket and a part from the Libraries folder, and Frame holds Sub,
            // giving a tree three levels deep.
            AddInSession.WriteDocument(_folder, "Sub.iam", "kind=assembly", "occ.1.file=Bracket.ipt", "occ.1.name=Bracket:1",
                "occ.2.file=Libraries/Bolt.ipt", "occ.2.name=Bolt:1");
            AddInSession.WriteDocument(_folder, "Frame.iam", "kind=assembly", "occ.1.file=Sub.iam", "occ.1.name=Sub:1");
            string[] scanned = null;
            List<string> boxes;
            using (AddInSession session = Start(null, "Frame.iam"))
            {
                boxes = InProjectDialog(session, dialog =>
                {
                    DataGridView grid = Preview(dialog);
                    // Rows are read before any edit, to check the scan order later.
                    scanned = grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["colCurrent"].Value).ToArray();

                    PickProfile(dialog, "Simple Sequential");
                    Control<TextBox>(dialog, "textProject").Text = "P7";
                    Press(dialog, "Recalculate");
                    // In the scan order Frame, Sub, Bracket, Bolt, the top gets 0000, the parts
                    // get 0001 and 0002, and the sub-assembly gets 0003.
                    Assert.Equal(new[] { "P7-0000", "P7-0003", "P7-0001", "P7-0002" }, Proposed(dialog));

                    Control<TextBox>(dialog, "textFind").Text = "P7";
                    Control<TextBox>(dialog, "textReplace").Text = "Q8";
                    // The replace applies to the proposals, so P7-0001 becomes Q8-0001.
                    Press(dialog, "Find and Replace");
                    Assert.Equal("Q8-0001", Proposed(dialog)[2]);

                    Control<ComboBox>(dialog, "comboProperty").SelectedIndex = 0;    // Part Number
                    Control<ComboBox>(dialog, "comboCondition").SelectedIndex = 1;   // Equals
                    Control<TextBox>(dialog, "textRuleValue").Text = "BR-OLD";
                    Control<ComboBox>(dialog, "comboAction").SelectedIndex = 0;      // Append Suffix
                    Control<TextBox>(dialog, "textActionValue").Text = "-X";
                    // Only Bracket's part number is BR-OLD, so only its row gets -X appended.
                    Press(dialog, "Apply Rule");
                    Assert.Equal("Q8-0001-X", Proposed(dialog)[2]);

                    // With this ticked, the library part is expected to move into a STANDART
                    // folder under its own name rather than be renamed.
                    Control<CheckBox>(dialog, "checkMoveStandard").Checked = true;
                    Press(dialog, "Rename Project");
                    Assert.Equal("Renamed", grid.Rows[2].Cells["colStatus"].Value);
                });
            }

            // The scan lists parents before their children: Frame, Sub, Bracket, Bolt.
            Assert.Equal(new[] { "Frame", "Sub", "Bracket", "Bolt" }, scanned);
            Assert.Equal(2, boxes.Count);   // the confirmation, then the summary
            // Three files are renamed: Frame, Sub and Bracket.
            Assert.Contains("3 file(s) renamed", boxes[1]);
            string top = In("Q8-0000.iam"), sub = In("Q8-0003.iam"), part = In("Q8-0001-X.ipt");
            string bolt = Path.Combine(In("STANDART"), "Bolt.ipt");
            Assert.Equal(sub, Reference(top, "occ.1.file"));
            Assert.Equal(part, Reference(sub, "occ.1.file"));
            // Sub's reference follows the moved library part.
            Assert.Equal(bolt, Reference(sub, "occ.2.file"));
            Assert.True(File.Exists(bolt));
            Assert.Equal("Q8-0001-X", Value(part, PartNumber));
            Assert.Equal(part, Reference(In("Q8-0001-X.idw"), "view.1.file"));
        }

        [Fact]
        public void CopyProject_CopiesTheTreeWithDrawingsIntoTheDestination_RepointedAndNumbered()
        {
            List<string> boxes;
            using (AddInSession session = Start(null, "Frame.iam"))
            {
                boxes = InProjectDialog(session, dialog =>
                {
                    // The destination defaults to DataCopy inside the project folder.
                    Assert.Equal(In("DataCopy"), Control<TextBox>(dialog, "textDestination").Text);
                    PickProfile(dialog, "Simple Sequential");
                    Press(dialog, "Copy Project");
                });
            }

            // The two documents of the tree are counted. The drawing of the copied part is written
            // as well, as checked below.
            Assert.Contains("2 file(s) copied", boxes[1]);
            string copy = In("DataCopy");
            string top = Path.Combine(copy, "351-0000.iam"), part = Path.Combine(copy, "351-0001.ipt");
            Assert.Equal(part, Reference(top, "occ.1.file"));
            // Both occurrences of Bracket point at the one copied part.
            Assert.Equal(part, Reference(top, "occ.2.file"));
            Assert.Equal("351-0000", Value(top, PartNumber));
            Assert.Equal("351-0001", Value(part, PartNumber));
            Assert.Equal(part, Reference(Path.Combine(copy, "351-0001.idw"), "view.1.file"));
            // The source assembly is left untouched.
            Assert.Equal(In("Bracket.ipt"), Reference(In("Frame.iam"), "occ.1.file"));
        }

        // --- the rules the jobs rest on ------------------------------------------------------------

        [Fact]
        public void Rename_IsRefused_ForATakenName_ItsOwnName_AndAMissingStandardFolder()
        {
            // An assembly named BR-200 makes that name taken for the part too, although the
            // extensions differ.
            AddInSession.WriteDocument(_folder, "BR-200.iam", "kind=assembly");
            using (AddInSession session = Start(null, "Frame.iam", "Bracket.ipt"))
            {
                session.Shell.OpenPage("rename");
                AddInSession.Pump();
                TextBox name = Control<TextBox>(session, "textNewName");
                Label status = Control<Label>(session, "labelStatus");

                Assert.Equal("Bracket", name.Text);                 // Dynamic: the part's own name
                // Applying the part's own name shows no confirmation; the status explains the
                // refusal instead.
                Assert.Empty(ClickAnswering(session, "buttonApply", "OK"));
                Assert.Contains("already its name", status.Text);

                name.Text = "BR-200";
                ClickAnswering(session, "buttonApply", "OK");
                Assert.Contains("already exists", status.Text);
                Assert.False(File.Exists(In("BR-200.ipt")));
                // The refused rename leaves no new file and keeps the part open at its old path.
                Assert.Equal(In("Bracket.ipt"), session.App.ActiveDocument.FullFileName);

                // A slash is not allowed in a file name, so the apply is refused before any box
                // opens.
                name.Text = "BR/200";
                Assert.Empty(ClickAnswering(session, "buttonApply", "OK"));
                Assert.Contains("cannot contain", status.Text);

                // No standard folder is set in these settings, so choosing it refuses the apply.
                Control<RadioButton>(session, "radioStandard").Checked = true;
                name.Text = "BR-300";
                Assert.Empty(ClickAnswering(session, "buttonApply", "OK"));
                Assert.Contains("Choose a standard folder first", status.Text);

                Control<RadioButton>(session, "radioPartFolder").Checked = true;
                name.Text = "BR-300";
                // Cancel on the confirmation is the only box shown, and nothing is renamed or
                // repointed.
                List<string> cancelled = ClickAnswering(session, "buttonApply", "Cancel");
                Assert.Single(cancelled);
                Assert.False(File.Exists(In("BR-300.ipt")));
                Assert.Equal(In("Bracket.ipt"), Reference(In("Frame.iam"), "occ.1.file"));
            }
        }

        [Fact]
        public void TheSourceLine_FollowsSelectionAndTheActiveDocument_AndRenameSelectedNeedsAComponent()
        {
            AddInSession.WriteDocument(_folder, "Plate.ipt", "kind=part");
            // Frame.iam, opened last, is the active document at first.
            using (AddInSession session = Start(Settings("[Shell]", "AutoSwitchPanels=false"), "Plate.ipt", "Frame.iam"))
            {
                session.Shell.OpenPage("rename");
                AddInSession.Pump();
                Label source = Control<Label>(session, "labelSource");
                Assert.StartsWith("Assembly: Frame", source.Text);

                Select(session, Occurrence(session, 1));
                Assert.StartsWith("Part: Bracket", source.Text);
                Assert.Contains("[selected]", source.Text);
                // Clearing the selection sends the source line back to the active document.
                session.App.CommandManager.UserInputEvents.SelectByUser(new List<object>());
                AddInSession.Pump();
                Assert.StartsWith("Assembly: Frame", source.Text);

                session.App.Documents.Cast<Inventor.Document>().First(d => d.FullFileName == In("Plate.ipt")).Activate();
                AddInSession.Pump();
                Assert.StartsWith("Part: Plate", source.Text);

                // Rename Selected with only the active part and no selected component is refused
                // without a box.
                Control<CheckBox>(session, "checkRenameAll").Checked = false;
                Assert.Empty(ClickAnswering(session, "buttonApply", "OK"));
                Assert.Contains("Select the component", Control<Label>(session, "labelStatus").Text);
            }
        }

        [Fact]
        public void Revision_IsRefused_WhenTheProfileHasNoRevisionSuffix()
        {
            using (AddInSession session = Start(null, "Bracket.ipt"))
            {
                EditProfiles(session, 3, editor =>
                {
                    // Clearing the revision suffix leaves the profile nothing to count on, since
                    // NextRevisionName then returns null.
                    Control<TextBox>(editor, "textRevision").Text = string.Empty;
                    Press(editor, "Save and Close");
                });
                session.OpenSubPage("rename.main");
                Control<CheckBox>(session, "checkDynamic").Checked = false;
                TextBox name = Control<TextBox>(session, "textNewName");
                Assert.Equal("PRJ-0001", name.Text);

                // The name box stays as it was, and the status gives the reason.
                Click(session, "buttonRevision");
                Assert.Equal("PRJ-0001", name.Text);
                Assert.Contains("has no revision suffix", Control<Label>(session, "labelStatus").Text);
            }
        }

        [Fact]
        public void CopyProject_IsRefused_WhileADocumentIsDirty_OrANameIsTakenInTheDestination()
        {
            List<string> dirty, taken;
            using (AddInSession session = Start(null, "Frame.iam"))
            {
                // Setting a property leaves the open assembly unsaved, which must block the copy.
                session.App.ActiveDocument.PropertySets["Design Tracking Properties"]["Description"].Value = "unsaved";
                dirty = InProjectDialog(session, dialog => Press(dialog, "Copy Project"));
            }
            // The first box is the confirmation and the second is the refusal. The destination
            // folder is never created.
            Assert.Contains("Save these first", dirty[1]);
            Assert.False(Directory.Exists(In("DataCopy")));

            Directory.CreateDirectory(In("DataCopy"));
            // A drawing already sits under the name proposed for row 1, so that copy would
            // collide.
            AddInSession.WriteDocument(_folder, Path.Combine("DataCopy", "BrareTro-351-03_01_00_00_001.idw"), "kind=drawing");
            string status = null;
            using (AddInSession session = Start(null, "Frame.iam"))
            {
                taken = InProjectDialog(session, dialog =>
                {
                    Assert.Equal("BrareTro-351-03_01_00_00_001", Proposed(dialog)[1]);
                    Press(dialog, "Copy Project");
                    status = Preview(dialog).Rows[1].Cells["colStatus"].Value as string;
                });
            }
            Assert.Contains("already exist", taken[1]);
            Assert.Contains("already exists", status);
            // Nothing is copied: only the drawing written beforehand is in the folder.
            Assert.Single(Directory.GetFiles(In("DataCopy")));
        }

        // --- the project dialog's profile and grid edits --------------------------------------------

        [Fact]
        public void RenameProject_OpensOnTheActiveProfilesOptions_AndKeepsGridEditsWhenRenameStandardPartsIsTicked()
        {
            decimal locked = -1;
            string kept = null;
            using (AddInSession session = Start(null, "Frame.iam"))
            {
                InProjectDialog(session, dialog =>
                {
                    // The dialog starts on the options of the active profile, read before any
                    // change.
                    locked = Control<NumericUpDown>(dialog, "numericLockDigits").Value;
                    Preview(dialog).Rows[1].Cells["colProposed"].Value = "MINE";
                    // Ticking this box must not recompute over the hand-edited MINE in row 1.
                    Control<CheckBox>(dialog, "checkAllowStandard").Checked = true;
                    kept = Proposed(dialog)[1];
                });
            }
            Assert.Equal(4, locked);   // the active profile, Hierarchy Standard 7-Digit, locks four digits
            Assert.Equal("MINE", kept);
        }
    }
}
