/*
 * Keeps a ListView in the palette's field and text colours, following Theme.Changed until disposal
 * and re-applying them when the handle is created, so a Fixed3D border set after construction
 * still becomes FixedSingle.
 */
using System;
using System.Windows.Forms;

namespace BrareTro.Ui
{
    // A list view in the palette's field colours.
    public class ThemedListView : ListView, IThemed
    {
        public ThemedListView()
        {
            EventHandler follow = delegate { OnThemeChanged(); };
            Theme.Changed += follow;
            Disposed += delegate { Theme.Changed -= follow; };
            OnThemeChanged();
        }

        public void OnThemeChanged()
        {
            ThemePalette p = Theme.Palette;
            BackColor = p.Field;
            ForeColor = p.Text;
            if (BorderStyle == BorderStyle.Fixed3D)
            {
                BorderStyle = BorderStyle.FixedSingle;
            }
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            OnThemeChanged();
        }
    }
}
