/*
 * Describes the single-export page to the shell: its key, title and fixed preferred width of 380.
 * It also stores the Inventor application and settings, and builds a SingleExportPanelUc from them
 * whenever CreateContent is called.
 */
using System.Windows.Forms;
using Inventor;
using BrareTro.Shell;
using BrareTro.Settings;

namespace BrareTro.Panels.SingleExport
{
    public sealed class SingleExportPage : ShellPageBase
    {
        private readonly Inventor.Application _application;
        private readonly ShellSettings _settings;

        public SingleExportPage(Inventor.Application application, ShellSettings settings)
            : base("singleexport", "Single Export", "\uEDE1")
        {
            _application = application;
            _settings = settings;
        }

        public override string Description
        {
            get { return "Export PDF, DXF, STP, STL and 3D PDF for individual components."; }
        }

        public override int PreferredWidth
        {
            get { return 380; }
        }

        /// <summary>
        /// No control is cached here, so every call constructs a separate panel from the same
        /// stored application and settings.
        /// </summary>
        public override UserControl CreateContent()
        {
            return new SingleExportPanelUc(_application, _settings);
        }
    }
}
