/*
 * Keeps a TextBox in the palette and follows Theme.Changed until disposal. An editable box uses
 * the field colour and a read-only one the tile colour, so a change to ReadOnly re-themes it.
 */
using System;
using System.Windows.Forms;

namespace BrareTro.Ui
{
    // A text box in the palette's field colours; a read-only one reads as a status line.
    public class ThemedTextBox : TextBox, IThemed
    {
        public ThemedTextBox()
        {
            BorderStyle = BorderStyle.FixedSingle;
            EventHandler follow = delegate { OnThemeChanged(); };
            Theme.Changed += follow;
            Disposed += delegate { Theme.Changed -= follow; };
            OnThemeChanged();
        }

        public void OnThemeChanged()
        {
            ThemePalette p = Theme.Palette;
            BackColor = ReadOnly ? p.Tile : p.Field;
            ForeColor = p.Text;
            // The constructor already sets FixedSingle; this check also converts a Fixed3D border
            // assigned later, the next time the colours are applied.
            if (BorderStyle == BorderStyle.Fixed3D)
            {
                BorderStyle = BorderStyle.FixedSingle;
            }
        }

        protected override void OnReadOnlyChanged(EventArgs e)
        {
            base.OnReadOnlyChanged(e);
            OnThemeChanged();
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            OnThemeChanged();
        }
    }
}
