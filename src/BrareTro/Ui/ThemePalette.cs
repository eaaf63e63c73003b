using System.Drawing;

namespace BrareTro.Ui
{
    // The colours of one theme. Theme picks Light or DarkMode; controls read the active one
    // through Theme.Palette.
    public sealed class ThemePalette
    {
        public static readonly ThemePalette Light = new ThemePalette
        {
            Dark = false,
            Bg = Color.FromArgb(255, 255, 255),
            Head = Color.FromArgb(243, 243, 243),
            Tile = Color.FromArgb(248, 248, 248),
            Field = Color.FromArgb(255, 255, 255),
            FieldLine = Color.FromArgb(190, 190, 190),
            Line = Color.FromArgb(225, 225, 225),
            Text = Color.FromArgb(28, 28, 28),
            Sub = Color.FromArgb(96, 96, 96),
            Ok = Color.FromArgb(16, 124, 16),
            Warn = Color.FromArgb(157, 93, 0),
            Bad = Color.FromArgb(196, 43, 28),
            Accent = Color.FromArgb(0, 103, 192),
            Hover = Color.FromArgb(224, 238, 250)
        };

        public static readonly ThemePalette DarkMode = new ThemePalette
        {
            Dark = true,
            Bg = Color.FromArgb(37, 37, 38),
            Head = Color.FromArgb(45, 45, 48),
            Tile = Color.FromArgb(51, 51, 55),
            Field = Color.FromArgb(28, 28, 29),
            FieldLine = Color.FromArgb(90, 90, 94),
            Line = Color.FromArgb(62, 62, 66),
            Text = Color.FromArgb(232, 232, 232),
            Sub = Color.FromArgb(160, 160, 160),
            Ok = Color.FromArgb(108, 203, 95),
            Warn = Color.FromArgb(252, 185, 0),
            Bad = Color.FromArgb(255, 120, 100),
            Accent = Color.FromArgb(76, 160, 255),
            Hover = Color.FromArgb(62, 72, 84)
        };

        private ThemePalette()
        {
        }

        public bool Dark { get; private set; }

        // Window surface.
        public Color Bg { get; private set; }

        // Headers, status bars and other raised strips.
        public Color Head { get; private set; }

        // Buttons, tiles and read-only fields.
        public Color Tile { get; private set; }

        // Editable fields and lists.
        public Color Field { get; private set; }

        // A field's or a button's border.
        public Color FieldLine { get; private set; }

        // Separators and grid lines.
        public Color Line { get; private set; }

        public Color Text { get; private set; }

        // Secondary text: captions, hints.
        public Color Sub { get; private set; }

        public Color Ok { get; private set; }

        public Color Warn { get; private set; }

        public Color Bad { get; private set; }

        public Color Accent { get; private set; }

        // Under the pointer, and a selected row.
        public Color Hover { get; private set; }
    }
}
