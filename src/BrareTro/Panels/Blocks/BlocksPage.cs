/*
 * Defines the Blocks shell page and its two sub-pages, Library and Files, whose ids sit under
 * "blocks". The top page and the Library sub-page keep the same Inventor application and settings
 * and each builds a new library panel in CreateContent. Files keeps only the settings and shows
 * the panel that edits their list of block library files.
 */
using System.Windows.Forms;
using BrareTro.Settings;
using BrareTro.Shell;

namespace BrareTro.Panels.Blocks
{
    /// <summary>Blocks: the block library (check out, send to library) and the list of its files.</summary>
    public sealed class BlocksPage : ShellPageBase
    {
        private readonly Inventor.Application _application;
        private readonly ShellSettings _settings;

        /// <summary>
        /// The sub-pages are added in the constructor, Library first, then Files, and both share
        /// the settings object the top page holds.
        /// </summary>
        public BlocksPage(Inventor.Application application, ShellSettings settings)
            : base("blocks", "Blocks", "\uE8A1")
        {
            _application = application;
            _settings = settings;
            AddSubPage(new BlockLibrarySubPage(application, settings));
            AddSubPage(new BlockFilesSubPage(settings));
        }

        public override string Description => "Sketch block library: check out, send to library, bearings.";
        public override int PreferredWidth => 420;

        /// <summary>
        /// Opening the top page shows the same kind of panel as its Library sub-page, a new
        /// instance on each call.
        /// </summary>
        public override UserControl CreateContent()
        {
            return new BlockLibraryPanelUc(_application, _settings);
        }
    }

    sealed class BlockLibrarySubPage : ShellPageBase
    {
        private readonly Inventor.Application _application;
        private readonly ShellSettings _settings;

        public BlockLibrarySubPage(Inventor.Application application, ShellSettings settings)
            : base("blocks.library", "Library", "\uE8A1")
        {
            _application = application;
            _settings = settings;
        }

        public override UserControl CreateContent()
        {
            return new BlockLibraryPanelUc(_application, _settings);
        }
    }

    sealed class BlockFilesSubPage : ShellPageBase
    {
        private readonly ShellSettings _settings;

        public BlockFilesSubPage(ShellSettings settings)
            : base("blocks.files", "Files", "\uE713")
        {
            _settings = settings;
        }

        /// <summary>
        /// The files panel gets only the settings; it needs no Inventor application.
        /// </summary>
        public override UserControl CreateContent()
        {
            return new BlockFilesPanelUc(_settings);
        }
    }
}
