using System;
using System.Drawing;

namespace BrareTro.Ui
{
    // One entry of the icon bar: a glyph with a caption under it.  `Id` is what decides what a
    // click means to the owning form.
    public sealed class IconBarItem
    {
        public string Id { get; set; }

        public string Label { get; set; }

        // The tooltip; null keeps the label.
        public string ToolTip { get; set; }

        // The glyph.
        public Image Icon { get; set; }

        // Set when the entry sits at the bottom of the bar.
        public bool AlignBottom { get; set; }
    }

    /// <summary>The id of the bar entry a press concerned.</summary>
    public sealed class IconBarItemEventArgs : EventArgs
    {
        public IconBarItemEventArgs(string id)
        {
            Id = id;
        }

        public string Id { get; private set; }
    }
}
