/*
 * Registers the rename page with the shell under id "rename" and adds two sub-pages, the rename
 * panel and the profile manager. All of them share one Inventor application and one ShellSettings
 * instance. The page's own content is a new rename panel built through a fresh RenameMainSubPage.
 */
using System.Windows.Forms;
using BrareTro.Settings;
using BrareTro.Shell;

namespace BrareTro.Panels.Rename
{
    public sealed class RenamePage : ShellPageBase
    {
        private readonly Inventor.Application _application;
        private readonly ShellSettings _settings;

        public RenamePage(Inventor.Application application, ShellSettings settings)
            : base("rename", "Rename", "\uE8AC")
        {
            _application = application;
            _settings = settings;
            AddSubPage(new RenameMainSubPage(application, settings));
            AddSubPage(new RenameGroupsSubPage(settings));
        }

        public override string Description => "Rename a part and its drawing to a standard name.";

        public override int PreferredWidth => 380;

        public override UserControl CreateContent()
        {
            return new RenameMainSubPage(_application, _settings).CreateContent();
        }
    }

    internal sealed class RenameMainSubPage : ShellPageBase
    {
        private readonly Inventor.Application _application;
        private readonly ShellSettings _settings;

        public RenameMainSubPage(Inventor.Application application, ShellSettings settings)
            : base("rename.main", "Rename", "\uE8AC")
        {
            _application = application;
            _settings = settings;
        }

        public override UserControl CreateContent()
        {
            return new RenamePanelUc(_application, _settings);
        }
    }

    internal sealed class RenameGroupsSubPage : ShellPageBase
    {
        private readonly ShellSettings _settings;

        public RenameGroupsSubPage(ShellSettings settings)
            : base("rename.groups", "Profiles", "\uE713")
        {
            _settings = settings;
        }

        /// <summary>
        /// Each call builds a new panel, which reads the codes and profiles from the shared
        /// settings when it is constructed.
        /// </summary>
        public override UserControl CreateContent()
        {
            return new RenameGroupsPanelUc(_settings);
        }
    }
}
