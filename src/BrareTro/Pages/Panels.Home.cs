/*
 * Builds the Home shell page and its three sub-pages: Overview, Settings and Environment. Each
 * page hands back a fresh UserControl from CreateContent. The Settings sub-page does not get a
 * page-visibility value at construction. It receives a delegate that reads HomePage's field, so a
 * value passed to AttachPageVisibility later still reaches any settings panel created after that
 * call.
 */
using System;
using System.Windows.Forms;
using BrareTro.Panels.Home;
using BrareTro.Settings;
using BrareTro.Shell;

namespace BrareTro.Panels
{
    /// <summary>
    /// Home groups its three sub-pages. The landing view is the
    /// primary sub-page (Overview).
    /// </summary>
    public sealed class HomePage : ShellPageBase
    {
        private readonly ShellSettings _settings;
        /// <summary>
        /// Stays null until AttachPageVisibility is called. The settings sub-page reads it through
        /// a delegate, not as a copied value.
        /// </summary>
        private PageVisibility _pageVisibility;

        public HomePage(ShellSettings settings, Action onSettingsChanged = null,
            Action onAppearanceChanged = null, Inventor.Application application = null)
            : base("home", "Home", "\uE80F")
        {
            _settings = settings;
            AddSubPage(new OverviewSubPage());
            // The lambda reads _pageVisibility each time it runs, so a settings panel built before
            // AttachPageVisibility gets null and one built after gets the attached value.
            AddSubPage(new HomeSettingsSubPage(settings, onSettingsChanged, onAppearanceChanged,
                () => _pageVisibility));
            AddSubPage(new EnvironmentSubPage(settings, application));
        }

        public void AttachPageVisibility(PageVisibility visibility)
        {
            _pageVisibility = visibility;
        }

        public override string Description { get { return "Overview and environment information."; } }
        public override bool AlwaysAvailable { get { return true; } }
        public override int PreferredWidth { get { return 320; } }

        public override UserControl CreateContent()
        {
            // Home's own content is the same overview panel type that the Overview sub-page
            // produces.
            return new OverviewPanelUc();
        }
    }

    sealed class OverviewSubPage : ShellPageBase
    {
        public OverviewSubPage() : base("home.overview", "Overview", "\uE946") { }

        public override UserControl CreateContent()
        {
            return new OverviewPanelUc();
        }
    }

    sealed class HomeSettingsSubPage : ShellPageBase
    {
        private readonly ShellSettings _settings;
        private readonly Action _onChanged;
        private readonly Action _onAppearanceChanged;
        /// <summary>
        /// Invoked once per CreateContent, so every new settings panel sees the visibility value
        /// current at that moment.
        /// </summary>
        private readonly Func<PageVisibility> _visibility;

        public HomeSettingsSubPage(ShellSettings settings, Action onChanged,
            Action onAppearanceChanged, Func<PageVisibility> visibility)
            : base("home.settings", "Settings", "\uE713")
        {
            _settings = settings;
            _onChanged = onChanged;
            _onAppearanceChanged = onAppearanceChanged;
            _visibility = visibility;
        }

        public override UserControl CreateContent()
        {
            // A missing delegate and a delegate that returns null both pass null to the panel.
            return new HomeSettingsPanelUc(_settings, _onChanged, _onAppearanceChanged,
                _visibility == null ? null : _visibility());
        }
    }

    sealed class EnvironmentSubPage : ShellPageBase
    {
        private readonly ShellSettings _settings;
        private readonly Inventor.Application _application;

        public EnvironmentSubPage(ShellSettings settings, Inventor.Application application)
            : base("home.environment", "Environment", "\uE713")
        {
            _settings = settings;
            _application = application;
        }

        public override UserControl CreateContent()
        {
            // The application object may be null when HomePage was built without one, and it is
            // passed through as given.
            return new EnvironmentPanelUc(_settings, _application);
        }
    }
}
