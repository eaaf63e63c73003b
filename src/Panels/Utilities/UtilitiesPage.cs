/*
 * Registers the utilities panel as a shell page with an id, title and icon glyph, and builds its
 * content by passing the stored application and settings to a new panel control.
 */
using BrareTro.Settings;
using BrareTro.Shell;
using Inventor;

namespace BrareTro.Panels.Utilities
{
    public sealed class UtilitiesPage : ShellPageBase
    {
        private readonly Application _application;
        private readonly ShellSettings _settings;

        public UtilitiesPage(Application application, ShellSettings settings)
            : base("utilities", "Utilities", "\uE90F")
        {
            _application = application;
            _settings = settings;
        }

        public override string Description => "Batch export, drawings, parameters and more.";
        public override int PreferredWidth => 360;

        /// <summary>
        /// Each call creates a new control, and the page keeps no reference to it.
        /// </summary>
        public override System.Windows.Forms.UserControl CreateContent()
        {
            return new UtilitiesPanelUc(_application, _settings);
        }
    }
}
