/*
 * Starts the add-in through the AddInSession harness and checks what the host is left with: the
 * two dockable windows, the shell on its home page, sub-page switching, panel positions carried
 * over to a later start, and the open page following the activated document. Each test ends by
 * disposing its session, or by deactivating the server and disposing every open form, so it closes
 * what it started.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BrareTro.Licensing;
using BrareTro.Panels.Home;
using BrareTro.Ui;
using Xunit;

namespace BrareTro.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_OpensTheShellOnOverview_SubPagesSwitch_AndDeactivateTakesTheWindowsDown()
        {
            AddInSession session = new AddInSession();
            try
            {
                Inventor.DockableWindows windows = session.App.UserInterfaceManager.DockableWindows;
                Assert.Equal(2, windows.Count);
                Assert.NotNull(windows["braretro.shell.main"]);
                Assert.NotNull(windows["braretro.shell.list"]);
                // The Liste panel is matched by its type name string on the controls directly
                // inside each open form.
                Assert.Contains(Application.OpenForms.Cast<Form>(), f => f.Controls.Cast<Control>()
                    .Any(c => c.GetType().Name == "DataListPanelControl"));

                Shell.ShellHostControl shell = session.Shell;
                Assert.Equal("home", shell.ActivePageId);
                // Item1 of the first layout entry is the page id, so home is the top icon of the
                // bar.
                Assert.Equal("home", AddInSession.FindIn<VerticalIconBar>(shell).GetItemLayout().First().Item1);
                // The licence panel sits inside the overview panel, which is itself inside the
                // shell.
                Assert.NotNull(AddInSession.FindIn<LicencePanelUc>(AddInSession.FindIn<OverviewPanelUc>(shell)));

                session.OpenSubPage("home.settings");
                Assert.NotNull(AddInSession.FindIn<HomeSettingsPanelUc>(shell));
                // Opening a sub-page replaces the overview panel; it is no longer anywhere under
                // the shell.
                Assert.Null(AddInSession.FindIn<OverviewPanelUc>(shell));
                session.OpenSubPage("home.environment");
                Assert.NotNull(AddInSession.FindIn<EnvironmentPanelUc>(shell));
            }
            finally
            {
                session.Dispose();
            }
            // Runs only when the body passed, after Dispose has hidden the main window.
            Assert.False(session.App.UserInterfaceManager.DockableWindows["braretro.shell.main"].Visible);
        }

        [Fact]
        public void ALaterStart_PutsEachPanelWhereTheFirstStartDockedIt()
        {
            // Bounds from the first start are read while that session is still alive, before the
            // using disposes it.
            Rectangle[] first;
            using (new AddInSession())
                first = PanelBounds();

            // The next start, as the host makes it once the add-in has been activated before (same user folder).
            StandardAddInServer server = new StandardAddInServer();
            // The second argument false tells Activate that this is not the first activation.
            server.Activate(new Inventor.ApplicationAddInSite(new Inventor.Application()), false);
            try
            {
                // Windows are created and placed from queued messages, so they are pumped before
                // the bounds are read.
                AddInSession.Pump();
                Assert.Equal(first, PanelBounds());
            }
            finally
            {
                server.Deactivate();
                // ToList copies the collection first because disposing a form removes it from
                // OpenForms.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) form.Dispose();
            }
        }

        /// <summary>Where the windows holding the shell and the Liste panel stand.</summary>
        private static Rectangle[] PanelBounds()
        {
            // One rectangle per name, in order shell then Liste, taken from the first form whose
            // whole control tree holds that type; First throws if no such form is open.
            return new[] { "ShellHostControl", "DataListPanelControl" }.Select(name => Application.OpenForms.Cast<Form>()
                .First(f => AddInSession.AllControls(f).Any(c => c.GetType().Name == name)).Bounds).ToArray();
        }

        [Fact]
        public void ActivatingADocument_SwitchesTheOpenPage_OnlyWhenFollowingIsOnAndThePanelIsOpen_NotWhileTheAddInWorksSilently()
        {
            // Documents are written as plain key=value lines; the assembly holds one occurrence of
            // Plate.ipt.
            string folder = AddInSession.NewFolder();
            string part = AddInSession.WriteDocument(folder, "Plate.ipt", "kind=part");
            string assembly = AddInSession.WriteDocument(folder, "Frame.iam", "kind=assembly", "occ.1.file=Plate.ipt", "occ.1.name=Plate:1");
            // Unlike UtilitiesPageTests.Start, no [Shell] line turns AutoSwitchPanels off here, so
            // the page is free to follow documents.
            using (AddInSession session = new AddInSession(folder: folder, documents: new[] { assembly, part },
                prepareSettings: path => File.WriteAllLines(path, new[] { "[Licence]", "ServerUrl=", "UpdateUrl=" })))
            {
                Shell.ShellHostControl shell = session.Shell;
                Assert.Equal("home", shell.ActivePageId);

                session.App.Documents.Open(assembly).Activate();
                AddInSession.Pump();
                Assert.Equal("selection", shell.ActivePageId);
                session.App.Documents.Open(part).Activate();
                // No Pump is needed here: the switch to blocks on a part happens inside Activate.
                Assert.Equal("blocks", shell.ActivePageId);
                // While the silent session is in scope, activating the assembly leaves the page on
                // blocks.
                using (Backend.SilentSession.For(session.App))
                    session.App.Documents.Open(assembly).Activate();
                Assert.Equal("blocks", shell.ActivePageId);

                shell.OpenPage("home");
                session.OpenSubPage("home.settings");
                ((CheckBox)AddInSession.Named(shell, "checkAutoSwitch")).Checked = false;
                session.App.Documents.Open(part).Activate();
                session.App.Documents.Open(assembly).Activate();
                Assert.Equal("home", shell.ActivePageId);

                ((CheckBox)AddInSession.Named(shell, "checkAutoSwitch")).Checked = true;
                // Once collapsed, the shell has no open page and activating documents does not
                // open one.
                shell.Collapse();
                session.App.Documents.Open(part).Activate();
                session.App.Documents.Open(assembly).Activate();
                Assert.Null(shell.ActivePageId);
            }
        }
    }
}
