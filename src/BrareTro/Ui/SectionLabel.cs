/*
 * A label drawn in the palette's Sub colour, reapplied on every theme change and again once its
 * handle is created.
 */
using System;
using System.Windows.Forms;

namespace BrareTro.Ui
{
    // The caption over a section of a page.
    public class SectionLabel : Label, IThemed
    {
        public SectionLabel()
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
            ForeColor = p.Sub;
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            OnThemeChanged();
        }
    }
}
