/*
 * Holds the Inventor application and shell settings for a shell page and hands both to a new panel
 * control when the shell asks for the page's content.
 */
using System.Windows.Forms;
using BrareTro.Settings;
using BrareTro.Shell;
using BrareTro.Ui;

namespace BrareTro.Panels.AssemblyTools
{
    public sealed class AssemblyToolsPage : ShellPageBase
    {
        private readonly Inventor.Application _application;
        private readonly ShellSettings _settings;

        /// <summary>
        /// Passes the page key, title and icon glyph to the base page.
        /// </summary>
        public AssemblyToolsPage(Inventor.Application application, ShellSettings settings)
            : base("assemblytools", "Assembly Tools", "\uE9D9")
        {
            _application = application;
            _settings = settings;
        }

        public override string Description { get { return "Placement and part tools for the selected component."; } }

        public override int PreferredWidth { get { return 360; } }

        /// <summary>
        /// Each call builds a separate control sharing the same application and settings.
        /// </summary>
        public override UserControl CreateContent()
        {
            return new AssemblyToolsPanelUc(_application, _settings);
        }
    }
}
