/*
 * Declares a dockable panel with a fixed identifier, title and glyph that prefers the bottom dock
 * edge at 640 by 220 and supplies a DataListPanelControl as its content.
 */
using System.Windows.Forms;
using BrareTro.Docking;

namespace BrareTro.Panels
{
    public sealed class DataListPanel : DockablePanelBase
    {
        public DataListPanel()
            : base("braretro.shell.list", "Liste", "\uE8FD")
        {
        }

        public override string Description { get { return "Sahte verili örnek tablo."; } }
        public override PanelDockSide PreferredSide { get { return PanelDockSide.Bottom; } }
        public override int PreferredWidth { get { return 640; } }
        public override int PreferredHeight { get { return 220; } }

        public override UserControl CreatePanelControl()
        {
            // Each call builds a new control and passes it this panel.
            return new DataListPanelControl(this);
        }
    }
}
