/*
 * Keeps a check box in the palette's text colour on a transparent background, following
 * Theme.Changed until disposal and re-applying the colours when the handle is created.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BrareTro.Ui
{
    // An on/off option: a check box in the palette's text colour.
    public class ToggleSwitch : CheckBox, IThemed
    {
        public ToggleSwitch()
        {
            EventHandler follow = delegate { OnThemeChanged(); };
            Theme.Changed += follow;
            Disposed += delegate { Theme.Changed -= follow; };
            OnThemeChanged();
        }

        public void OnThemeChanged()
        {
            ThemePalette p = Theme.Palette;
            // Turning off the visual-style back colour lets the transparent BackColor below take
            // effect.
            UseVisualStyleBackColor = false;
            BackColor = Color.Transparent;
            ForeColor = p.Text;
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            OnThemeChanged();
        }
    }
}
