/*
 * A flat button that takes all its colours from the active palette and its own Kind, Primary and
 * Active settings. OnThemeChanged recomputes the fill, text, border, hover and pressed colours and
 * re-renders the glyph image; it runs at construction, on each theme change, on handle creation
 * and whenever Kind, Glyph, Primary or Active is set. Description and Needs are combined into the
 * shared hover tip, and the badge is painted over the normal rendering in OnPaint. Dispose removes
 * the tip and frees the rendered glyph.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BrareTro.Ui
{
    // A flat button in the palette's colours, with an optional glyph, a description and a
    // "Needs" line shown as its hover tip, and an optional corner badge.
    public class ThemedButton : Button, IThemed
    {
        private ButtonKind _kind = ButtonKind.Standard;
        private string _glyph = string.Empty;
        private string _description = string.Empty;
        private string _needs = string.Empty;
        private string _badge = string.Empty;
        private bool _primary;
        private bool _active;
        /// <summary>
        /// The glyph rendered as an image; this button owns it and disposes it when it is replaced
        /// or when the button is disposed.
        /// </summary>
        private Image _glyphImage;

        public ThemedButton()
        {
            FlatStyle = FlatStyle.Flat;
            TextImageRelation = TextImageRelation.ImageBeforeText;
            // The stored handler lets disposal remove the same delegate from Theme.Changed.
            EventHandler follow = delegate { OnThemeChanged(); };
            Theme.Changed += follow;
            Disposed += delegate { Theme.Changed -= follow; };
            OnThemeChanged();
        }

        public ButtonKind Kind
        {
            get { return _kind; }
            set
            {
                // Choosing Tile also resets the size to 96 by 62 every time; Row and Standard
                // leave the size as it is.
                _kind = value;
                switch (value)
                {
                    case ButtonKind.Tile:
                        TextImageRelation = TextImageRelation.ImageAboveText;
                        TextAlign = ContentAlignment.MiddleCenter;
                        ImageAlign = ContentAlignment.MiddleCenter;
                        Size = new Size(96, 62);
                        break;
                    case ButtonKind.Row:
                        TextImageRelation = TextImageRelation.ImageBeforeText;
                        TextAlign = ContentAlignment.MiddleLeft;
                        ImageAlign = ContentAlignment.MiddleLeft;
                        break;
                    default:
                        TextImageRelation = TextImageRelation.ImageBeforeText;
                        TextAlign = ContentAlignment.MiddleCenter;
                        ImageAlign = ContentAlignment.MiddleCenter;
                        break;
                }
                // Restyling is needed because the glyph is rendered at a size that depends on
                // Kind.
                OnThemeChanged();
            }
        }

        // A Segoe MDL2 Assets code point drawn beside (or, on a tile, above) the caption.
        public string Glyph
        {
            get { return _glyph; }
            set
            {
                // Null becomes empty so the Length checks in OnThemeChanged and OnPaint never see
                // null.
                _glyph = value ?? string.Empty;
                OnThemeChanged();
            }
        }

        // The action filled with the accent colour: the one to press.
        public bool Primary
        {
            get { return _primary; }
            set
            {
                _primary = value;
                OnThemeChanged();
            }
        }

        // Shown as switched on, such as a toggle that is in force.
        public bool Active
        {
            get { return _active; }
            set
            {
                _active = value;
                OnThemeChanged();
            }
        }

        // A short word in the top-right corner; empty for none.
        public string Badge
        {
            get { return _badge; }
            set
            {
                _badge = value ?? string.Empty;
                // The badge only affects painting, so a repaint is enough and no restyle is
                // needed.
                Invalidate();
            }
        }

        // What the button does, shown on hover.
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value ?? string.Empty;
                // The tip is rebuilt from both Description and Needs each time either changes.
                UpdateTip();
            }
        }

        // What it needs to work ("Needs: an assembly open"), shown under the description.
        public string Needs
        {
            get { return _needs; }
            set
            {
                _needs = value ?? string.Empty;
                UpdateTip();
            }
        }

        public void OnThemeChanged()
        {
            ThemePalette p = Theme.Palette;
            // Primary wins over Active: a button that is both gets the accent fill and on-accent
            // text.
            Color back = _primary ? p.Accent : _active ? p.Hover : p.Tile;
            Color fore = _primary ? OnAccent(p) : p.Text;

            // Turning off the visual-style background makes the button paint with BackColor.
            UseVisualStyleBackColor = false;
            BackColor = back;
            ForeColor = fore;
            FlatAppearance.BorderColor = _primary || _active ? p.Accent : p.FieldLine;
            // Hover blends 12% of the accent into the fill (20% when primary): on the light theme
            // a standard button goes from (248, 248, 248) to (218, 231, 241).
            FlatAppearance.MouseOverBackColor = Blend(back, p.Accent, _primary ? 0.2 : 0.12);
            FlatAppearance.MouseDownBackColor = Blend(back, p.Accent, _primary ? 0.35 : 0.25);
            FlatAppearance.CheckedBackColor = p.Hover;

            // The old image stays assigned until the new one replaces it and is disposed only
            // afterwards, so the button never holds a disposed image.
            Image old = _glyphImage;
            // The glyph is drawn in the text colour at 22 scaled pixels on a tile and 16
            // otherwise; an empty glyph gives no image.
            _glyphImage = _glyph.Length == 0
                ? null
                : GlyphIcons.Render(_glyph, UiScale.Scale(_kind == ButtonKind.Tile ? 22 : 16), fore);
            Image = _glyphImage;
            if (old != null)
            {
                old.Dispose();
            }
            Invalidate();
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            // The designer may have set UseVisualStyleBackColor after construction.
            OnThemeChanged();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Without a badge the base rendering is all there is.
            if (_badge.Length == 0)
            {
                return;
            }
            ThemePalette p = Theme.Palette;
            // The badge font is three quarters of the button's size but never under 6 points: a
            // 9-point button gives 6.75.
            using (var font = new Font(Font.FontFamily, Math.Max(6f, Font.SizeInPoints * 0.75f), FontStyle.Bold))
            {
                Size text = TextRenderer.MeasureText(e.Graphics, _badge, font, Size.Empty, TextFormatFlags.NoPadding);
                int pad = UiScale.Scale(3);
                // The badge box sits 3 scaled pixels in from the top and right edges, with 3
                // scaled pixels of padding either side of the text and 2 extra pixels of height.
                var box = new Rectangle(Width - text.Width - 2 * pad - UiScale.Scale(3), UiScale.Scale(3),
                                        text.Width + 2 * pad, text.Height + 2);
                using (var brush = new SolidBrush(p.Accent))
                {
                    e.Graphics.FillRectangle(brush, box);
                }
                TextRenderer.DrawText(e.Graphics, _badge, font, box, OnAccent(p),
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clearing the tip removes this button from the shared tooltip.
                RichToolTip.SetText(this, null);
                // Image is cleared before the glyph is disposed so the base button no longer holds
                // it.
                Image = null;
                if (_glyphImage != null)
                {
                    _glyphImage.Dispose();
                    _glyphImage = null;
                }
            }
            base.Dispose(disposing);
        }

        private void UpdateTip()
        {
            string tip = _description;
            if (_needs.Length > 0)
            {
                // Both parts are separated by a blank line, as "Exports" NewLine NewLine "Needs:
                // an assembly open"; an empty description leaves only the Needs line, and both
                // empty remove the tip.
                tip = tip.Length > 0 ? tip + Environment.NewLine + Environment.NewLine + _needs : _needs;
            }
            RichToolTip.SetText(this, tip);
        }

        // Text on an accent fill: white on the light theme's deep blue, dark on the dark theme's light blue.
        private static Color OnAccent(ThemePalette p)
        {
            return p.Dark ? p.Field : Color.White;
        }

        private static Color Blend(Color a, Color b, double amount)
        {
            // Each channel moves linearly from a toward b and is rounded; amount 0 gives a, 1
            // gives b, and the result is always opaque.
            return Color.FromArgb(
                (int)Math.Round(a.R + (b.R - a.R) * amount),
                (int)Math.Round(a.G + (b.G - a.G) * amount),
                (int)Math.Round(a.B + (b.B - a.B) * amount));
        }
    }
}
