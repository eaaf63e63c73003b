/*
 * Drives the environment sub-page of the add-in shell through its named controls. It checks what
 * each action does to the Inventor application object and to the saved settings file. Each test
 * makes a fresh folder holding one part document, opens an AddInSession on it and selects the page
 * before touching any control. Profiles are applied by selecting a list entry and clicking apply.
 * Buttons that raise dialogs are clicked inside AnsweringModals, whose callback fills in and
 * confirms each modal that appears. Profile names are read back from the settings file, not from
 * the list.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BrareTro.Panels.WorkMode;
using BrareTro.Settings;
using ApplicationFrameColorTypeEnum = Inventor.ApplicationFrameColorTypeEnum;
using BackgroundTypeEnum = Inventor.BackgroundTypeEnum;
using DisplayModeEnum = Inventor.DisplayModeEnum;
using DisplayQualityEnum = Inventor.DisplayQualityEnum;
using Xunit;

namespace BrareTro.Tests
{
    public class EnvironmentTests
    {
        /// <summary>
        /// Finds a control by its designer name anywhere under the session's shell and casts it;
        /// the cast throws if the found control is of another type.
        /// </summary>
        private static T Control<T>(AddInSession session, string name) where T : System.Windows.Forms.Control
        {
            return (T)AddInSession.Named(session.Shell, name);
        }

        /// <summary>
        /// Selects by the item's text, so the profile name must match exactly; IndexOf returns -1
        /// for an unknown name, which clears the selection before apply is clicked.
        /// </summary>
        private static void Apply(AddInSession session, string profile)
        {
            ListBox list = Control<ListBox>(session, "listProfiles");
            list.SelectedIndex = list.Items.IndexOf(profile);
            Control<Button>(session, "buttonApply").PerformClick();
        }

        /// <summary>
        /// Reads the names from the settings file at SettingsPath, so an assertion on them passes
        /// only once the page has written its change to disk.
        /// </summary>
        private static string[] ProfileNames(AddInSession session)
        {
            return ShellSettings.Load(session.SettingsPath).WorkProfiles.Select(p => p.Name).ToArray();
        }

        [Fact]
        public void Profiles_ApplyToTheStandIn_AndNewEditCopyDeleteRestoreAreKept()
        {
            string folder = AddInSession.NewFolder();
            string part = AddInSession.WriteDocument(folder, "Plate.ipt", "kind=part");
            using (AddInSession session = new AddInSession(folder: folder, documents: new[] { part }))
            {
                // The controls looked up below belong to this sub-page, so it is opened first.
                session.OpenSubPage("home.environment");
                Inventor.Application app = session.App;

                Apply(session, "Presentation");
                Assert.Equal("Presentation", app.ActiveColorScheme.Name);
                Assert.Equal(BackgroundTypeEnum.kOneColorBackgroundType, app.ColorSchemes.BackgroundType);
                Assert.Equal(DisplayQualityEnum.kSmootherDisplayQuality, app.DisplayOptions.DisplayQuality);
                Assert.True(app.DisplayOptions.AreTexturesOn);
                Assert.Equal(DisplayModeEnum.kShadedRendering, app.ActiveView.DisplayMode);
                Assert.True(app.ActiveView.Camera.Perspective);
                Apply(session, "Night");
                Assert.Equal(ApplicationFrameColorTypeEnum.kDarkSceneApplicationFrameColorTheme, app.ColorSchemes.ApplicationFrameColor);
                // The state label is asserted only after the refresh button has re-read the
                // current state.
                Control<Button>(session, "buttonRefreshState").PerformClick();
                Assert.Contains("Dark", Control<Label>(session, "labelCurrentState").Text);

                // The new-profile dialog gets a name and the Sky scheme; any other modal that
                // appears is confirmed with OK.
                AddInSession.AnsweringModals(() => Control<Button>(session, "buttonNew").PerformClick(), modal =>
                {
                    if (modal is WorkProfileEditorForm)
                    {
                        AddInSession.AllControls(modal).OfType<TextBox>().First().Text = "Mine";
                        // The scheme combo is the first combo that offers Sky, not one found by
                        // name.
                        ComboBox schemes = AddInSession.AllControls(modal).OfType<ComboBox>().First(c => c.Items.Contains("Sky"));
                        schemes.SelectedItem = "Sky";
                    }
                    AddInSession.Press(modal, "OK");
                });
                Assert.Contains("Mine", ProfileNames(session));
                Apply(session, "Mine");
                Assert.Equal("Sky", app.ActiveColorScheme.Name);

                // The selection is still Mine from the apply above, so the copy is expected to
                // carry that name with a " (copy)" suffix.
                Control<Button>(session, "buttonCopy").PerformClick();
                Assert.Contains("Mine (copy)", ProfileNames(session));
                // Delete asks for confirmation, answered with OK; the assertion relies on the copy
                // being the selected entry after copying.
                AddInSession.AnsweringModals(() => Control<Button>(session, "buttonDelete").PerformClick(),
                    modal => AddInSession.Press(modal, "OK"));
                Assert.DoesNotContain("Mine (copy)", ProfileNames(session));

                // Night is applied first so the edit dialog opens on it; the rename to Night shift
                // is what restore must undo.
                Apply(session, "Night");
                AddInSession.AnsweringModals(() => Control<Button>(session, "buttonEdit").PerformClick(), modal =>
                {
                    if (modal is WorkProfileEditorForm)
                        AddInSession.AllControls(modal).OfType<TextBox>().First().Text = "Night shift";
                    AddInSession.Press(modal, "OK");
                });
                Assert.Contains("Night shift", ProfileNames(session));
                // Restore, once confirmed, must bring back the built-in Night and keep the
                // user-made Mine profile.
                AddInSession.AnsweringModals(() => Control<Button>(session, "buttonRestore").PerformClick(),
                    modal => AddInSession.Press(modal, "OK"));
                string[] restored = ProfileNames(session);
                Assert.Contains("Night", restored);
                Assert.DoesNotContain("Night shift", restored);
                Assert.Contains("Mine", restored);
            }
        }

        [Fact]
        public void Screenshots_AreWrittenToTheScreenshotFolder()
        {
            string folder = AddInSession.NewFolder();
            string part = AddInSession.WriteDocument(folder, "Plate.ipt", "kind=part");
            string shots = Path.Combine(folder, "shots");
            using (AddInSession session = new AddInSession(folder: folder, documents: new[] { part }))
            {
                session.OpenSubPage("home.environment");
                // Typing into the folder box is enough to persist it; no save button is pressed
                // before the file is read back.
                Control<TextBox>(session, "textFolder").Text = shots;
                Assert.Equal(shots, ShellSettings.Load(session.SettingsPath).ScreenshotOutputFolder);

                // One click writes one file, whose name starts with the document's base name
                // followed by _SS_.
                Control<Button>(session, "buttonScreenshot").PerformClick();
                string[] one = Directory.GetFiles(shots);
                Assert.Single(one);
                Assert.StartsWith("Plate_SS_", Path.GetFileName(one[0]));

                Control<Button>(session, "buttonIsometric").PerformClick();
                // The isometric button adds four files to the one already there, giving five in
                // total.
                Assert.Equal(5, Directory.GetFiles(shots).Length);
                // The view name may appear in the status label or in a file path, so both are
                // joined before the search.
                Assert.Contains("IsoTopBackLeft", Control<Label>(session, "labelScreenshotStatus").Text
                    + string.Join(" ", Directory.GetFiles(shots)));
            }
        }

        // ------------------------------------------------------------------ mended faults

        [Fact]
        public void DesignControl_SetsShadedWithHiddenEdges()
        {
            string folder = AddInSession.NewFolder();
            string part = AddInSession.WriteDocument(folder, "Plate.ipt", "kind=part");
            using (AddInSession session = new AddInSession(folder: folder, documents: new[] { part }))
            {
                session.OpenSubPage("home.environment");
                // This profile is expected to set shaded rendering with hidden edges, which is
                // distinct from the plain shaded mode set by Presentation.
                Apply(session, "Design Control");
                Assert.Equal(DisplayModeEnum.kShadedWithHiddenEdgesRendering, session.App.ActiveView.DisplayMode);
            }
        }
    }
}
