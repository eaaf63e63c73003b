using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace BrareTro.Ui
{
    // The one user-chosen scale applied to every window and control drawn by this add-in - the
    // Windows "make text bigger" idea, applied to us alone.
    //
    // 100% is the state every window is designed against, and a no-op: the setting defaults to it,
    // so nothing renders differently until it is changed.
    //
    // Scale(int) is for single pixel values; Apply(Control) translates, themes, scales and
    // re-fonts a window's whole control tree.
    public static class UiScale
    {
        // The range offered: 100% up to 200%.
        public const int MinPercent = 100;
        public const int MaxPercent = 200;

        // The offered presets, in order.
        public static readonly int[] Presets = new[] { 100, 110, 125, 150, 175, 200 };

        // 100 until the setting says otherwise.
        private static int _percent = MinPercent;

        public static int Percent
        {
            get { return _percent; }
            // Out-of-range input is clamped, not rejected: 250 becomes 200, and 0 becomes 100.
            set { _percent = Clamp(value); }
        }

        public static float Factor
        {
            // At 150%, this gives 1.5.
            get { return _percent / (float) MinPercent; }
        }

        public static bool IsDefault
        {
            get { return _percent == MinPercent; }
        }

        public static int Scale(int value)
        {
            // Math.Round rounds halves to even: 10 at 125% gives 12.5, which becomes 12, while 13
            // gives 16.25, which becomes 16.
            return IsDefault ? value : (int) Math.Round(value * Factor);
        }

        public static int Clamp(int percent)
        {
            return percent < MinPercent ? MinPercent : percent > MaxPercent ? MaxPercent : percent;
        }

        // Translates, themes and then scales a control - and its whole tree - for the current
        // scale and font.
        public static void Apply(Control root)
        {
            if (root == null)
            {
                return;
            }

            // Translation and theming always run, even when the early return below skips scaling.
            UiLanguage.Apply(root);

            Theme.Apply(root);

            bool scales = !IsDefault;
            // A chosen family has to reach the controls even at the default scale.
            bool fonts = !UiFont.IsDefault;

            if (!scales && !fonts)
            {
                return;
            }

            float factor = Factor;

            root.SuspendLayout();
            try
            {
                // Changing a font on a container that auto-scales by font would rescale its layout
                // again, on top of the explicit scaling, so this has to run before any font is
                // swapped.
                DisableAutoScale(root);

                // Fonts before controls, so the scaling pass measures against the face the
                // controls will actually be drawn in.
                var createdFonts = new List<Font>();
                ScaleFonts(root, factor, createdFonts);

                if (scales)
                {
                    // Control.Scale resizes and moves the tree's controls but leaves fonts alone,
                    // which is why fonts get their own pass.
                    root.Scale(new SizeF(factor, factor));
                }

                if (createdFonts.Count > 0)
                {
                    DisposeFontsWith(root, createdFonts);
                }

            }
            catch (Exception) { }
            finally
            {
                // This runs even after a failure, so layout is never left suspended, and any
                // pending layout is performed once here.
                root.ResumeLayout(true);
            }
        }

        // Turns auto-scaling off on every container in the tree, so the explicit scaling above
        // is the only one applied.
        private static void DisableAutoScale(Control control)
        {
            var container = control as ContainerControl;
            if (container != null)
            {
                container.AutoScaleMode = AutoScaleMode.None;
            }
            foreach (Control child in control.Controls)
            {
                DisableAutoScale(child);
            }
        }

        // Swaps each control's font for one in the chosen family at the scaled size, of equal
        // style.
        private static void ScaleFonts(Control root, float factor, List<Font> created)
        {
            Font scaled = Resize(root.Font, factor);
            if (scaled != null)
            {
                root.Font = scaled;
                created.Add(scaled);
            }
            ScaleChildFonts(root, factor, created);
        }

        // Descends through a control's children.  A child whose font IS the parent's is skipped:
        // it inherits the parent's replacement.
        private static void ScaleChildFonts(Control parent, float factor, List<Font> created)
        {
            foreach (Control child in parent.Controls)
            {
                if (!ReferenceEquals(child.Font, parent.Font))
                {
                    Font scaled = Resize(child.Font, factor);
                    if (scaled != null)
                    {
                        child.Font = scaled;
                        created.Add(scaled);
                    }
                }
                // The descent continues even past a skipped child, because its own children may
                // carry fonts of their own.
                ScaleChildFonts(child, factor, created);
            }
        }

        // The replacement for `font`, or null when none is needed (same family, unscaled) or
        // none can be built.  The family name is tried first, then the font's own family.
        private static Font Resize(Font font, float factor)
        {
            if (font == null)
            {
                return null;
            }

            string family = UiFont.FamilyFor(font);
            // This is in points, so 9pt at 150% becomes 13.5pt whatever unit the original font
            // used.
            float size = font.SizeInPoints * factor;
            // A new font is skipped only when both size and family would stay the same. A chosen
            // family still replaces the font at 100%.
            if (Math.Abs(factor - 1f) < 0.0001f && string.Equals(family, font.FontFamily.Name, StringComparison.Ordinal))
            {
                return null;
            }

            try
            {
                return new Font(family, size, font.Style);
            }
            catch (Exception)
            {
                try
                {
                    return new Font(font.FontFamily, size, font.Style);
                }
                catch (Exception)
                {
                    // Nothing to draw with, so the control keeps the font it asked for.
                    return null;
                }
            }
        }

        // Disposes the replacement fonts when the window is disposed.
        private static void DisposeFontsWith(Control root, List<Font> fonts)
        {
            // The replacement fonts live as long as the window, because its controls keep drawing
            // with them.
            root.Disposed += (sender, e) =>
            {
                foreach (Font font in fonts)
                {
                    font.Dispose();
                }
                fonts.Clear();
            };
        }
    }
}
