/*
 * Hosts the shell as a dockable window that sits on the right, 400 by 720, and can't be closed by
 * the user. When its control is made, a ShellHostControl is built from the page supplier and
 * opened at the landing page.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BrareTro.Docking;

namespace BrareTro.Shell
{
    /// <summary>The dockable window that holds the shell: the icon bar of pages and the open page.</summary>
    public sealed class MainShellPanel : DockablePanelBase
    {
        public const string Id = "braretro.shell.main";

        private readonly Func<IEnumerable<IShellPage>> _pages;
        private readonly string _landingPageId;

        /// <summary>
        /// The page supplier is kept and handed to the host, which asks it again at each rebuild.
        /// </summary>
        public MainShellPanel(Func<IEnumerable<IShellPage>> pages, string landingPageId)
            : base(Id, "BrareTro", "\uE80F")
        {
            _pages = pages;
            _landingPageId = landingPageId;
        }

        /// <summary>The shell's control, once the window has been made.</summary>
        public ShellHostControl Host { get; private set; }

        public override string Description { get { return "BrareTro pages."; } }
        public override PanelDockSide PreferredSide { get { return PanelDockSide.Right; } }
        public override int PreferredWidth { get { return 400; } }
        public override int PreferredHeight { get { return 720; } }
        public override bool AllowUserClose { get { return false; } }

        public override UserControl CreatePanelControl()
        {
            // Host stays null until this runs and is replaced each time it runs.
            Host = new ShellHostControl(_pages);
            // A landing id naming no shown page leaves the host with only its icon bar.
            Host.OpenPage(_landingPageId);
            return Host;
        }
    }
}
