/*
 * Sets up the Design Report page of the shell as a parent page with three child pages, all built
 * on ShellPageBase. The parent's constructor registers the children, and they share the
 * ShellSettings object passed in. The report and settings children also keep the Application. Each
 * CreateContent call builds a new panel, and the parent's content is the same kind of report panel
 * its Report child shows.
 */
using Inventor;
using BrareTro.Settings;
using BrareTro.Shell;

namespace BrareTro.Panels.DesignReport
{
    public sealed class DesignReportPage : ShellPageBase
    {
        private readonly Application _application;
        private readonly ShellSettings _settings;

        /// <summary>
        /// The child ids use the parent id "designreport" plus a dotted suffix. The children are
        /// registered in the order report, settings, title block. The title block child gets only
        /// the settings, because its panel takes nothing else.
        /// </summary>
        public DesignReportPage(Application application, ShellSettings settings)
            : base("designreport", "Design Report", "\uE9F9")
        {
            _application = application;
            _settings = settings;
            AddSubPage(new ReportMainSubPage(application, settings));
            AddSubPage(new ReportSettingsSubPage(application, settings));
            AddSubPage(new ReportTitleBlockSubPage(settings));
        }

        public override string Description
        {
            get { return "Check an assembly and export a report."; }
        }

        public override int PreferredWidth
        {
            get { return 420; }
        }

        /// <summary>
        /// A new panel is made on every call. It is the same type the Report child creates, so
        /// opening the parent and that child gives two separate panels built from the same
        /// Application and settings.
        /// </summary>
        public override System.Windows.Forms.UserControl CreateContent()
        {
            return new ReportPanelUc(_application, _settings);
        }
    }

    internal sealed class ReportMainSubPage : ShellPageBase
    {
        private readonly Application _application;
        private readonly ShellSettings _settings;

        public ReportMainSubPage(Application application, ShellSettings settings)
            : base("designreport.main", "Report", "\uE9F9")
        {
            _application = application;
            _settings = settings;
        }

        public override System.Windows.Forms.UserControl CreateContent()
        {
            return new ReportPanelUc(_application, _settings);
        }
    }

    internal sealed class ReportSettingsSubPage : ShellPageBase
    {
        private readonly Application _application;
        private readonly ShellSettings _settings;

        public ReportSettingsSubPage(Application application, ShellSettings settings)
            : base("designreport.settings", "Settings", "\uE713")
        {
            _application = application;
            _settings = settings;
        }

        public override System.Windows.Forms.UserControl CreateContent()
        {
            return new ReportSettingsPanelUc(_application, _settings);
        }
    }

    internal sealed class ReportTitleBlockSubPage : ShellPageBase
    {
        private readonly ShellSettings _settings;

        public ReportTitleBlockSubPage(ShellSettings settings)
            : base("designreport.titleblock", "Title block", "\uE946")
        {
            _settings = settings;
        }

        public override System.Windows.Forms.UserControl CreateContent()
        {
            return new TitleBlockPanelUc(_settings);
        }
    }
}
