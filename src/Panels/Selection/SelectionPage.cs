/*
 * Registers the selection shell page under the id "selection" with the caption "Selection", a
 * fixed description and a preferred width. Each call to CreateContent builds a new
 * SelectionPageControl from the stored application and settings, with the page itself passed in.
 */
using System.Windows.Forms;
using BrareTro.Settings;
using BrareTro.Shell;

namespace BrareTro.Panels.Selection
{
    /// <summary>
    /// Shell page showing properties and preview of the current selection.
    /// </summary>
    public sealed class SelectionPage : ShellPageBase
    {
        private readonly Inventor.Application _application;
        private readonly ShellSettings _settings;

        public SelectionPage(Inventor.Application application, ShellSettings settings)
            : base("selection", "Selection", "\uE8B3")
        {
            _application = application;
            _settings = settings;
        }

        public override string Description =>
            "Properties and preview of the current selection.";

        public override int PreferredWidth => 360;

        public override UserControl CreateContent()
        {
            return new SelectionPageControl(_application, _settings, this);
        }
    }
}
