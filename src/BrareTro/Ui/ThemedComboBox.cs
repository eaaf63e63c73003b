using System;
using System.Windows.Forms;

namespace BrareTro.Ui
{
    // A combo box in the palette's field colours.
    public class ThemedComboBox : ComboBox, IThemed
    {
        public ThemedComboBox()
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
            // Only the flat style honours the back colour of a drop-down list.
            FlatStyle = FlatStyle.Flat;
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            OnThemeChanged();
        }
    }
}
