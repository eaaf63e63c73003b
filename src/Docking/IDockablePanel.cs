using System.Drawing;
using System.Windows.Forms;

namespace BrareTro.Docking
{
    /// <summary>Where a dockable panel asks to sit the first time it is opened.</summary>
    public enum PanelDockSide
    {
        Right,
        Left,
        Top,
        Bottom,
        Floating
    }

    /// <summary>
    /// One dockable window of the add-in: what <see cref="DockableWindowManager"/> needs to open it.
    /// </summary>
    public interface IDockablePanel
    {
        string PanelId { get; }
        string DisplayName { get; }
        string Description { get; }
        /// <summary>
        /// Per PanelDockSide, this is the side the panel asks for when it is first opened; Floating
        /// asks for no edge at all.
        /// </summary>
        PanelDockSide PreferredSide { get; }
        int PreferredWidth { get; }
        int PreferredHeight { get; }
        int MinimumWidth { get; }
        bool VisibleByDefault { get; }
        bool AllowUserClose { get; }

        Image CreateIcon(int sizePixels);

        UserControl CreatePanelControl();
    }
}
