/*
 * Keeps a radio button in the palette. With Segment on, it is a flat push-style button whose
 * colours depend on whether it is checked, so OnCheckedChanged re-themes it on every toggle. With
 * Segment off, it is a plain radio on a transparent background in the text colour.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BrareTro.Ui
{
    // A radio button in the palette's colours. As a segment it is drawn as one flat button of a
    // row, filled with the accent colour while chosen.
    public class ThemedRadio : RadioButton, IThemed
    {
        private bool _segment;

        public ThemedRadio()
        {
            EventHandler follow = delegate { OnThemeChanged(); };
            Theme.Changed += follow;
            Disposed += delegate { Theme.Changed -= follow; };
            OnThemeChanged();
        }

        public bool Segment
        {
            get { return _segment; }
            set
            {
                _segment = value;
                Appearance = value ? Appearance.Button : Appearance.Normal;
                FlatStyle = value ? FlatStyle.Flat : FlatStyle.Standard;
                TextAlign = value ? ContentAlignment.MiddleCenter : ContentAlignment.MiddleLeft;
                if (value)
                {
                    Padding = new Padding(6, 2, 6, 2);
                }
                OnThemeChanged();
            }
        }

        public void OnThemeChanged()
        {
            ThemePalette p = Theme.Palette;
            UseVisualStyleBackColor = false;
            // A plain radio returns here without touching FlatAppearance, which only a flat button
            // uses.
            if (!_segment)
            {
                BackColor = Color.Transparent;
                ForeColor = p.Text;
                return;
            }
            BackColor = p.Tile;
            // Chosen text has to read on the accent fill, so it uses the field colour on a dark
            // palette and white otherwise; unchosen segments keep the text colour.
            ForeColor = Checked ? (p.Dark ? p.Field : Color.White) : p.Text;
            FlatAppearance.BorderColor = Checked ? p.Accent : p.FieldLine;
            FlatAppearance.CheckedBackColor = p.Accent;
            // While the segment is chosen, hovering keeps the accent fill instead of switching to
            // the hover colour.
            FlatAppearance.MouseOverBackColor = Checked ? p.Accent : p.Hover;
            FlatAppearance.MouseDownBackColor = p.Hover;
        }

        protected override void OnCheckedChanged(EventArgs e)
        {
            // Colours are set before base raises CheckedChanged, so handlers already see the
            // segment recoloured.
            if (_segment)
            {
                OnThemeChanged();
            }
            base.OnCheckedChanged(e);
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            OnThemeChanged();
        }
    }
}
