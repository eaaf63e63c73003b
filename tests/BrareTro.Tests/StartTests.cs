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
                Assert.Contains(Application.OpenForms.Cast<Form>(), f => f.Controls.Cast<Control>()
                    .Any(c => c.GetType().Name == "DataListPanelControl"));

                Shell.ShellHostControl shell = session.Shell;
                Assert.Equal("home", shell.ActivePageId);
                Assert.Equal("home", AddInSession.FindIn<VerticalIconBar>(shell).GetItemLayout().First().Item1);
                Assert.NotNull(AddInSession.FindIn<LicencePanelUc>(AddInSession.FindIn<OverviewPanelUc>(shell)));

                session.OpenSubPage("home.settings");
                Assert.NotNull(AddInSession.FindIn<HomeSettingsPanelUc>(shell));
                Assert.Null(AddInSession.FindIn<OverviewPanelUc>(shell));
                session.OpenSubPage("home.environment");
                Assert.NotNull(AddInSession.FindIn<EnvironmentPanelUc>(shell));
            }
            finally
            {
                session.Dispose();
            }
            Assert.False(session.App.UserInterfaceManager.DockableWindows["braretro.shell.main"].Visible);
        }
    }
}
