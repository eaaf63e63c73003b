/*
 * Checks that the home settings page writes each change to the settings file as it is made, and
 * that the shell's static UI state (theme, scale, tooltip delay and activity logging) follows at
 * once. It also checks that a later session on the same folder reads all of it back, while a
 * session without a folder starts from defaults. Further tests cover the automatic theme following
 * Inventor's theme, and loading a settings file that another handle holds open.
 */
using System.Linq;
using System.Windows.Forms;
using BrareTro.Diagnostics;
using BrareTro.Settings;
using BrareTro.Ui;
using Xunit;

namespace BrareTro.Tests
{
    public class HomeSettingsTests
    {
        private static T Control<T>(AddInSession session, string name) where T : Control
        {
            return (T)AddInSession.Named(session.Shell, name);
        }

        [Fact]
        public void EachChange_IsWritten_TheShellFollows_AndTheNextStartReadsItBack()
        {
            string folder = AddInSession.NewFolder();
            using (AddInSession session = new AddInSession(folder: folder))
            {
                session.OpenSubPage("home.settings");
                Assert.False(Theme.IsDark);

                // Index 2 of the theme combo is the entry expected to switch the shell to dark
                // mode.
                Control<ComboBox>(session, "comboTheme").SelectedIndex = 2;
                Assert.True(Theme.IsDark);
                Assert.Equal(ThemePalette.DarkMode.Head, session.Shell.BackColor);
                // The data list grid is found across all open forms by its parent's name; its cell
                // must pick up the dark field colour through style inheritance.
                DataGridView list = Application.OpenForms.Cast<Form>().SelectMany(AddInSession.AllControls)
                    .OfType<DataGridView>().Single(g => g.Parent.Name == "DataListPanelControl");
                Assert.Equal(ThemePalette.DarkMode.Field, list.Rows[1].Cells[0].InheritedStyle.BackColor);

                Control<NumericUpDown>(session, "numericTooltipDelay").Value = 800;
                Assert.Equal(800, RichToolTip.HoverDelayMs);
                Control<CheckBox>(session, "checkOn").Checked = true;
                Control<NumericUpDown>(session, "numericMinutes").Value = 25;
                Control<CheckBox>(session, "checkLogActivity").Checked = false;
                Assert.False(ErrorLog.RecordActivity);
                Control<TextBox>(session, "textMirrorSuffix").Text = "_M";
                Control<NumericUpDown>(session, "numericWaste").Value = 40;

                // The scale is chosen by its display text, and Pump runs before the scale, the
                // icon bar's 80-pixel width and the still-active home page are asserted.
                ComboBox scale = Control<ComboBox>(session, "comboUiScale");
                scale.SelectedIndex = scale.Items.IndexOf("125 %");
                AddInSession.Pump();
                Assert.Equal(125, UiScale.Percent);
                Assert.Equal(80, AddInSession.FindIn<VerticalIconBar>(session.Shell).Width);
                Assert.Equal("home", session.Shell.ActivePageId);

                // Each value is read from disk with a fresh Load, so every setter above must have
                // saved on its own.
                ShellSettings written = ShellSettings.Load(session.SettingsPath);
                Assert.Equal("dark", written.UiTheme);
                Assert.Equal(125, written.UiScalePercent);
                Assert.Equal(800, written.TooltipDelayMs);
                Assert.True(written.AutoSaveReminderOn);
                Assert.Equal(25, written.AutoSaveIntervalMinutes);
                Assert.False(written.LogActivity);
                Assert.Equal("_M", written.MirrorSuffix);
                Assert.Equal(40, written.MachiningWastePercent);
            }

            // A second session on the same folder must apply the stored theme, scale and delay at
            // start, before any page is opened.
            using (AddInSession again = new AddInSession(folder: folder))
            {
                Assert.True(Theme.IsDark);
                Assert.Equal(125, UiScale.Percent);
                Assert.Equal(800, RichToolTip.HoverDelayMs);
                again.OpenSubPage("home.settings");
                Assert.Equal("_M", Control<TextBox>(again, "textMirrorSuffix").Text);
            }

            // A session built without a folder is expected to be back at the light theme and 100
            // %.
            using (new AddInSession())
            {
                Assert.False(Theme.IsDark);
                Assert.Equal(100, UiScale.Percent);
            }
        }

        [Fact]
        public void AutomaticTheme_FollowsInventorsThemeChoice()
        {
            using (AddInSession session = new AddInSession())
            {
                Assert.False(Theme.IsDark);
                // The theme change is picked up later rather than at once, so WaitFor polls for it
                // instead of asserting immediately.
                session.App.ThemeManager.ActiveTheme = new Inventor.InterfaceTheme("DarkTheme");
                Assert.True(AddInSession.WaitFor(() => Theme.IsDark));
                Assert.Equal(ThemePalette.DarkMode.Head, session.Shell.BackColor);
            }
        }

        // ------------------------------------------------------------------ a settings file that cannot be read

        [Fact]
        public void ASettingsFileThatCannotBeRead_GivesTheDefaultProfilesAndBomColumns()
        {
            string path = System.IO.Path.Combine(AddInSession.NewFolder(), "settings.ini");
            // The file holds a valid UiScalePercent but none of the profile or column sections.
            System.IO.File.WriteAllText(path, "[Shell]\nUiScalePercent=125\n");
            ShellSettings settings;
            // FileShare.None keeps the file opened exclusively while Load runs, so Load cannot
            // read it and must fall back to the defaults without throwing.
            using (new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None))
            {
                settings = ShellSettings.Load(path);
            }
            Assert.Equal(NamingProfile.CreateDefaultProfiles().Select(p => p.Id), settings.NamingProfiles.Select(p => p.Id));
            Assert.Equal(WorkProfile.CreateBuiltIns().Select(p => p.Name), settings.WorkProfiles.Select(p => p.Name));
            Assert.Equal(BomColumn.CreateDefaults().Select(c => c.Field), settings.BomColumns.Select(c => c.Field));
        }
    }
}
