/*
 * A group box whose text colour follows the palette's Text colour, reapplied on every theme change
 * and again once its handle is created.
 */
using System;
using System.Windows.Forms;

namespace BrareTro.Ui
{
    // A titled group of controls in the palette's colours.
    public class SectionBox : GroupBox, IThemed
    {
        public SectionBox()
        {
            // The stored handler lets disposal remove the same delegate from Theme.Changed.
            EventHandler follow = delegate { OnThemeChanged(); };
            Theme.Changed += follow;
            Disposed += delegate { Theme.Changed -= follow; };
            OnThemeChanged();
        }

        public void OnThemeChanged()
        {
            ThemePalette p = Theme.Palette;
            ForeColor = p.Text;
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            OnThemeChanged();
        }
    }
}
