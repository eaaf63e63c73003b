/*
 * Checks the UI automation bridge exposed through the session's server. The bridge exists only
 * when the session is started with automation on. Its calls return JSON-like text, which the tests
 * search for keys and error wording. Clicks are queued rather than run at once, so the UI must be
 * pumped before their effect can be seen.
 */
using BrareTro.DocCapture;
using BrareTro.Settings;
using Xunit;

namespace BrareTro.Tests
{
    public class AutomationTests
    {
        [Fact]
        public void WithoutTheSwitch_ThereIsNoAutomation()
        {
            // With no automation argument, the server has no automation object at all.
            using (AddInSession session = new AddInSession())
                Assert.Null(session.Server.Automation);
        }

        [Fact]
        public void TheBridge_ListsOpensDescribesSetsAndClicks()
        {
            using (AddInSession session = new AddInSession(automation: true))
            {
                UiBridge bridge = Assert.IsType<UiBridge>(session.Server.Automation);
                Assert.Contains("\"key\":\"shell\"", bridge.ListWindows());

                // The answer names the page that became active, which is "home" even though a
                // sub-page was also requested.
                Assert.Equal("{\"ok\":true,\"activePage\":\"home\"}", bridge.OpenPage("home", "home.settings"));
                Assert.Contains("No page 'nowhere'", bridge.OpenPage("nowhere", null));
                string ui = bridge.DescribeUi("shell");
                Assert.Contains("\"activePage\":\"home\"", ui);
                Assert.Contains("iconbar:home", ui);
                Assert.Contains("subpage:home.environment", ui);
                Assert.Contains("comboTheme", ui);

                // SetValue takes the item's display text "Dark", and the saved theme is "dark". A
                // value that is not one of the combo's items is refused.
                Assert.Contains("\"ok\":true", bridge.SetValue("shell", "comboTheme", "Dark"));
                Assert.Equal("dark", ShellSettings.Load(session.SettingsPath).UiTheme);
                Assert.Contains("not an item", bridge.SetValue("shell", "comboTheme", "Purple"));

                // The click is only queued, so the message loop is pumped before the environment
                // sub-page's controls are looked for.
                Assert.Contains("\"queued\":true", bridge.Click("shell", "subpage:home.environment"));
                AddInSession.Pump();
                Assert.Contains("buttonRefreshState", bridge.DescribeUi("shell"));
                // Clicking a control that is not a button reports an error instead of doing
                // anything.
                Assert.Contains("not a button", bridge.Click("shell", "labelCurrentState"));
            }
        }
    }
}
