using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BrareTro.Ui
{
    // Central theme authority. Every control restyles through Apply().
    public static class Theme
    {
        // What the user can ask for. Automatic follows Inventor's active theme.
        public const string Automatic = "";
        public const string LightId = "light";
        public const string DarkId = "dark";

        private static Inventor.Application _inventor;
        private static bool _inventorDark;
        private static System.Windows.Forms.Timer _watch;

        /// <summary>
        /// Light until Initialize or another resolve runs.
        /// </summary>
        private static ThemePalette _palette = ThemePalette.Light;
        private static string _preference = Automatic;

        // Fires whenever the resolved palette changes.
        public static event EventHandler Changed;

        public static ThemePalette Palette
        {
            get { return _palette; }
        }

        public static bool IsDark
        {
            get { return _palette.Dark; }
        }

        // For surfaces that paint their own colours and never set BackColor.
        public static Color Ok
        {
            get { return _palette.Ok; }
        }

        public static Color Warn
        {
            get { return _palette.Warn; }
        }

        public static Color Bad
        {
            get { return _palette.Bad; }
        }

        // For a surface that draws its own glyphs and never sets ForeColor.
        public static Color Text
        {
            get { return _palette.Text; }
        }

        public static Color Sub
        {
            get { return _palette.Sub; }
        }

        // Colour the eye sees behind a surface: the first opaque parent's back
        // colour, or the window surface when there is none.
        public static Color ResolveBackColor(Control c)
        {
            // The search starts at the parent, never the control itself.
            for (Control p = c == null ? null : c.Parent; p != null; p = p.Parent)
            {
                Color bg = p.BackColor;
                // Parents with any transparency are skipped, as their colour is not what shows.
                if (bg != Color.Transparent && !bg.IsEmpty && bg.A == 255)
                {
                    return bg;
                }
            }
            return _palette.Bg;
        }

        public static string Preference
        {
            get { return _preference; }
            set
            {
                // Input is trimmed and lower-cased, so " Dark " becomes dark. Anything not light
                // or dark, null included, becomes Automatic.
                string p = (value ?? string.Empty).Trim().ToLowerInvariant();
                _preference = p == LightId || p == DarkId ? p : Automatic;
                Resolve();
            }
        }

        public static void Initialize(Inventor.Application inventor, string preference)
        {
            _inventor = inventor;
            _preference = (preference ?? string.Empty).Trim().ToLowerInvariant();
            if (_preference != LightId && _preference != DarkId)
            {
                _preference = Automatic;
            }
            // Read before Resolve so an Automatic preference starts from Inventor's current theme.
            _inventorDark = ReadInventorDark();
            Resolve();
        }

        // Inventor's active theme is polled.
        public static void StartWatching()
        {
            // Calling this again does nothing. Without an Inventor instance there is nothing to
            // poll.
            if (_watch != null || _inventor == null)
            {
                return;
            }
            // A Forms timer ticks on the UI thread, so Resolve and the Changed handlers run there,
            // at most once every 2 seconds.
            _watch = new System.Windows.Forms.Timer { Interval = 2000 };
            _watch.Tick += delegate
            {
                bool dark = ReadInventorDark();
                if (dark == _inventorDark)
                {
                    return;
                }
                _inventorDark = dark;
                Resolve();
            };
            _watch.Start();
        }

        public static void Shutdown()
        {
            if (_watch != null)
            {
                _watch.Stop();
                _watch.Dispose();
                _watch = null;
            }
            // The palette and preference stay as they are. Later reads of Inventor's theme return
            // light.
            _inventor = null;
        }

        private static bool ReadInventorDark()
        {
            if (_inventor == null)
            {
                return false;
            }
            try
            {
                // Any theme whose name contains "dark" in any case counts as dark. A null name, or
                // any failure reading it, counts as light.
                return (_inventor.ThemeManager.ActiveTheme.Name ?? string.Empty)
                    .IndexOf(DarkId, StringComparison.OrdinalIgnoreCase) >= 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static void Resolve()
        {
            // An explicit light or dark preference overrides Inventor. Only Automatic follows it.
            bool dark = _preference == DarkId
                        || (_preference == Automatic && _inventorDark);
            ThemePalette next = dark ? ThemePalette.DarkMode : ThemePalette.Light;
            // Changed fires only when the resolved palette differs. Re-setting the same preference
            // restyles nothing.
            if (next == _palette)
            {
                return;
            }
            _palette = next;
            if (Changed != null)
            {
                Changed(null, EventArgs.Empty);
            }
        }

        public static void ForceForTesting(bool dark)
        {
            // Dropping Inventor and fixing the preference makes the result independent of
            // Inventor's theme.
            _inventor = null;
            _preference = dark ? DarkId : LightId;
            Resolve();
        }

        // What a semantic colour becomes in the active theme.
        public static Color Semantic(Color c)
        {
            switch (ForeRole(c))
            {
                case Role.Ok:   return _palette.Ok;
                case Role.Warn: return _palette.Warn;
                case Role.Bad:  return _palette.Bad;
                // Colours with no recognised role pass through unchanged.
                default:        return c;
            }
        }

        public static void Apply(Control root)
        {
            if (root == null)
            {
                return;
            }
            try
            {
                root.SuspendLayout();
                // The root is styled before its children, so a child's OnThemeChanged that calls
                // ResolveBackColor sees the parent's new colour.
                ApplyTo(root);
                foreach (Control child in root.Controls)
                {
                    Apply(child);
                }
            }
            finally
            {
                // In finally, so a throwing child does not leave the root with layout suspended.
                // Each child suspends and resumes itself through the recursion.
                root.ResumeLayout(true);
            }
        }

        private static void ApplyTo(Control c)
        {
            ThemePalette p = _palette;
            // Weakly keyed, so this per-control state does not keep disposed controls alive.
            Applied a = State.GetOrCreateValue(c);

            // A control that paints itself reads the theme through IThemed.
            IThemed themed = c as IThemed;
            if (themed != null)
            {
                themed.OnThemeChanged();
            }

            if (c is TextBox || c is ComboBox || c is NumericUpDown || c is ListBox
                || c is TreeView || c is ListView)
            {
                // ReadOnly means a status line, not an editor.
                TextBoxBase box = c as TextBoxBase;
                bool readOnly = box != null && box.ReadOnly;
                // A read-only text box takes the Tile colour. The other listed types always take
                // Field.
                Set(c, readOnly ? p.Tile : p.Field, p.Text, a);

                TreeView tree = c as TreeView;
                if (tree != null) { tree.LineColor = p.FieldLine; }
                if (c is TextBox tb && tb.BorderStyle == BorderStyle.Fixed3D)
                {
                    tb.BorderStyle = BorderStyle.FixedSingle;
                }
                if (c is ListBox lb && lb.BorderStyle == BorderStyle.Fixed3D)
                {
                    lb.BorderStyle = BorderStyle.FixedSingle;
                }
                if (c is ListView lv && lv.BorderStyle == BorderStyle.Fixed3D)
                {
                    lv.BorderStyle = BorderStyle.FixedSingle;
                }
                if (tree != null && tree.BorderStyle == BorderStyle.Fixed3D)
                {
                    tree.BorderStyle = BorderStyle.FixedSingle;
                }
                if (c is NumericUpDown nu && nu.BorderStyle == BorderStyle.Fixed3D)
                {
                    nu.BorderStyle = BorderStyle.FixedSingle;
                }

                // TextBox and ComboBox keep their native theme; only their colours are set.
                if (!(c is TextBox) && !(c is ComboBox))
                {
                    Native(c, p.Dark, "DarkMode_Explorer", a);
                }
                return;
            }

            if (c is PropertyGrid pg)
            {
                pg.BackColor = p.Bg;
                pg.ViewBackColor = p.Field;
                pg.ViewForeColor = p.Text;
                pg.HelpBackColor = p.Tile;
                pg.HelpForeColor = p.Sub;
                pg.LineColor = p.Line;
                pg.CategoryForeColor = p.Sub;
                pg.CommandsBackColor = p.Tile;
                pg.CommandsForeColor = p.Text;
                // The newer members are touched only inside a separate, non-inlined method, so a
                // runtime without them throws at this call, inside the try.
                try { ApplyNewerGridColours(pg, p); }
                catch (MissingMethodException) { /* Mono's PropertyGrid lacks these three colours */ }
                Native(pg, p.Dark, "DarkMode_Explorer", a);
                return;
            }

            if (c is DataGridView g)
            {
                ApplyGrid(g, p);
                Native(c, p.Dark, "DarkMode_Explorer", a);
                return;
            }

            if (c is LinkLabel l)
            {
                l.LinkColor = p.Accent;
                l.ActiveLinkColor = p.Accent;
                l.VisitedLinkColor = p.Accent;
                l.DisabledLinkColor = p.Sub;
                return;
            }

            if (c is Button || c is CheckBox || c is RadioButton)
            {
                // BackColor is ignored while UseVisualStyleBackColor is set.
                ButtonBase b = c as ButtonBase;
                // A self-painting button gets only its ForeColor remapped. Its background is left
                // to OnThemeChanged.
                if (b == null || c is IThemed)
                {
                    Fore(c, p, a);
                }
                else
                {
                    b.UseVisualStyleBackColor = false;
                    if (c is Button btn)
                    {
                        // FlatAppearance.BorderColor takes effect only with the flat style.
                        btn.FlatStyle = FlatStyle.Flat;
                        btn.FlatAppearance.BorderColor = p.FieldLine;
                        Set(c, p.Tile, p.Text, a);
                    }
                    else
                    {
                        // CheckBox and RadioButton take a transparent back so the parent surface
                        // shows behind them.
                        Set(c, Color.Transparent, p.Text, a);
                    }
                }
                return;
            }

            if (c is Label || c is PictureBox)
            {
                Fore(c, p, a);
                Back(c, p, a);
                return;
            }

            // This branch does not return, so the panel still gets container colours below.
            if (c is TableLayoutPanel tab && tab.AutoScroll)
            {
                // The scroll range is refitted to the visible rows after each layout.
                KeepScrollRange(tab, a);
            }

            // Specific types return earlier, because several of them, such as PropertyGrid, also
            // match these container tests. A control that matches no branch keeps its colours.
            if (c is Form || c is ContainerControl || c is Panel
                || c is TableLayoutPanel || c is FlowLayoutPanel || c is GroupBox
                || c is SplitContainer || c is TabPage || c is ScrollableControl)
            {
                Back(c, p, a);
                Fore(c, p, a);
                // The splitter bar shows the container's BackColor, so it draws as a line. The two
                // panels are children and get their own colours.
                if (c is SplitContainer sc) { sc.BackColor = p.Line; }
                return;
            }
        }

        // Apart, so that a runtime without these members fails here and not in ApplyTo.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ApplyNewerGridColours(PropertyGrid pg, ThemePalette p)
        {
            pg.CategorySplitterColor = p.Line;
            pg.DisabledItemForeColor = p.Sub;
            pg.CommandsBorderColor = p.Line;
        }

        private static void Set(Control c, Color back, Color fore, Applied a)
        {
            c.BackColor = back;
            c.ForeColor = fore;
            a.Back = back;
            a.Fore = fore;
            // The roles are cleared because these colours come from the control type on every
            // Apply and are never remapped.
            a.BackRole = Role.None;
            a.ForeRole = Role.None;
        }

        private static void Back(Control c, ThemePalette p, Applied a)
        {
            Color cur = c.BackColor;
            // Transparent or unset backgrounds are left alone so the parent keeps showing through.
            if (cur == Color.Transparent || cur.IsEmpty)
            {
                return;
            }
            // The stored role is reused only while the control still shows the colour Apply last
            // gave it. If other code has changed BackColor since then, the colour is classified
            // afresh, so that code's choice wins.
            Role r = a.BackRole != Role.None && cur == a.Back ? a.BackRole : BackRole(cur);
            if (r == Role.None)
            {
                return;
            }
            Color next = r == Role.Head ? p.Head : p.Bg;
            c.BackColor = next;
            a.Back = next;
            a.BackRole = r;
        }

        private static void Fore(Control c, ThemePalette p, Applied a)
        {
            Color cur = c.ForeColor;
            // Same rule as Back: a Label classed as Sub keeps Sub across theme switches, even if a
            // palette's Sub colour also matches another role. A ForeColor set by other code is
            // classified again.
            Role r = a.ForeRole != Role.None && cur == a.Fore ? a.ForeRole : ForeRole(cur);
            if (r == Role.None)
            {
                return;
            }
            Color next;
            switch (r)
            {
                case Role.Sub:    next = p.Sub;    break;
                case Role.Ok:     next = p.Ok;     break;
                case Role.Warn:   next = p.Warn;   break;
                case Role.Bad:    next = p.Bad;    break;
                case Role.Accent: next = p.Accent; break;
                default:          next = p.Text;   break;
            }
            c.ForeColor = next;
            a.Fore = next;
            a.ForeRole = r;
        }

        private static Role BackRole(Color c)
        {
            if (c == Color.White || c == SystemColors.Window || c == SystemColors.ControlLightLight)
            {
                return Role.Bg;
            }
            if (c == SystemColors.Control || c == SystemColors.ControlLight
                || c == SystemColors.Menu)
            {
                return Role.Head;
            }
            // Near-white greys between Window and Control are treated as surfaces.
            if (c.A == 255 && c.R >= 225 && c.R <= 252
                && Math.Abs(c.R - c.G) <= 4 && Math.Abs(c.G - c.B) <= 6)
            {
                return Role.Head;
            }
            // Both palettes' colours are recognised, so a surface styled dark maps back to its
            // role when switching to light.
            if (c == ThemePalette.DarkMode.Bg || c == ThemePalette.Light.Bg)
            {
                return Role.Bg;
            }
            if (c == ThemePalette.DarkMode.Head || c == ThemePalette.Light.Head)
            {
                return Role.Head;
            }
            return Role.None;
        }

        private static Role ForeRole(Color c)
        {
            // Each palette's own colour is listed so a re-apply after a switch finds the role
            // again. The first matching group wins.
            if (c == SystemColors.ControlText || c == SystemColors.WindowText || c == Color.Black
                || c == Color.FromArgb(32, 32, 32) || c == Color.FromArgb(60, 60, 60)
                || c == Color.FromArgb(70, 70, 70) || c == Color.FromArgb(30, 30, 30)
                || c == ThemePalette.Light.Text || c == ThemePalette.DarkMode.Text)
            {
                return Role.Text;
            }
            if (c == SystemColors.GrayText || c == Color.Gray || c == Color.DimGray
                || c == Color.FromArgb(110, 110, 110) || c == Color.FromArgb(100, 100, 100)
                || c == ThemePalette.Light.Sub || c == ThemePalette.DarkMode.Sub)
            {
                return Role.Sub;
            }
            if (c == Color.Green || c == Color.FromArgb(0, 128, 0) || c == Color.FromArgb(30, 110, 50)
                || c == ThemePalette.Light.Ok || c == ThemePalette.DarkMode.Ok)
            {
                return Role.Ok;
            }
            if (c == Color.Red || c == Color.DarkRed || c == Color.FromArgb(160, 40, 40)
                || c == ThemePalette.Light.Bad || c == ThemePalette.DarkMode.Bad)
            {
                return Role.Bad;
            }
            if (c == Color.DarkOrange || c == Color.Orange || c == Color.FromArgb(178, 106, 0)
                || c == ThemePalette.Light.Warn || c == ThemePalette.DarkMode.Warn)
            {
                return Role.Warn;
            }
            if (c == Color.FromArgb(0, 90, 158) || c == Color.FromArgb(0, 120, 212)
                || c == ThemePalette.Light.Accent || c == ThemePalette.DarkMode.Accent)
            {
                return Role.Accent;
            }
            return Role.None;
        }

        // After each layout the scroll range is refitted, posted rather than run
        // inline so that setting the range does not re-enter layout.
        private static void KeepScrollRange(TableLayoutPanel table, Applied a)
        {
            if (a.ScrollHooked)
            {
                return;
            }
            a.ScrollHooked = true;
            table.Layout += delegate
            {
                if (table.IsHandleCreated)
                {
                    // BeginInvoke needs a handle, so layouts before handle creation schedule no
                    // refit.
                    table.BeginInvoke((MethodInvoker)(() => FitScrollRange(table)));
                }
            };
        }

        private static void FitScrollRange(TableLayoutPanel table)
        {
            // The posted call can run after the panel has been disposed.
            if (table.IsDisposed)
            {
                return;
            }
            int bottom = 0;
            foreach (Control c in table.Controls)
            {
                if (c.Visible)
                {
                    // When the panel is scrolled, DisplayRectangle.Top is negative, so subtracting
                    // it gives content coordinates. Example: scrolled 100 down (Top = -100), a
                    // child with Bottom 50 and margin 3 gives 153.
                    bottom = Math.Max(bottom, c.Bottom - table.DisplayRectangle.Top + c.Margin.Bottom);
                }
            }
            bottom += table.Padding.Bottom;
            // Zero height when the content fits, which removes the vertical scroll range. Width is
            // always zero, so no horizontal range is set.
            Size range = new Size(0, bottom > table.ClientSize.Height ? bottom : 0);
            // Assigning only on change means a refit that finds the range already right leaves the
            // panel alone.
            if (table.AutoScrollMinSize != range)
            {
                table.AutoScrollMinSize = range;
            }
        }

        private static void ApplyGrid(DataGridView g, ThemePalette p)
        {
            g.BackgroundColor = p.Bg;
            g.GridColor = p.Line;
            g.BorderStyle = BorderStyle.None;
            // Without this, the header cell styles below are ignored in favour of visual styles.
            g.EnableHeadersVisualStyles = false;
            g.DefaultCellStyle.BackColor = p.Field;
            g.DefaultCellStyle.ForeColor = p.Text;
            g.DefaultCellStyle.SelectionBackColor = p.Hover;
            // The selection foreground stays Text so selected rows remain readable on the Hover
            // background.
            g.DefaultCellStyle.SelectionForeColor = p.Text;
            g.ColumnHeadersDefaultCellStyle.BackColor = p.Tile;
            g.ColumnHeadersDefaultCellStyle.ForeColor = p.Sub;
            g.ColumnHeadersDefaultCellStyle.SelectionBackColor = p.Tile;
            g.ColumnHeadersDefaultCellStyle.SelectionForeColor = p.Sub;
            g.RowHeadersDefaultCellStyle.BackColor = p.Tile;
            g.RowHeadersDefaultCellStyle.ForeColor = p.Sub;
            g.RowHeadersDefaultCellStyle.SelectionBackColor = p.Tile;
            g.RowHeadersDefaultCellStyle.SelectionForeColor = p.Sub;
        }

        private static void Native(Control c, bool dark, string darkClass, Applied a)
        {
            if (!c.IsHandleCreated)
            {
                if (!a.NativeHooked)
                {
                    a.NativeHooked = true;
                    // The hook reads _palette.Dark when the handle appears, not the captured
                    // value, so a theme change before handle creation still applies. NativeHooked
                    // keeps it to one handler, which also runs again on every handle re-creation.
                    c.HandleCreated += delegate { NativeNow(c, _palette.Dark, darkClass); };
                }
                return;
            }
            NativeNow(c, dark, darkClass);
        }

        private static void NativeNow(Control c, bool dark, string darkClass)
        {
            try
            {
                // Dark passes the class name; light passes null.
                SetWindowTheme(c.Handle, dark ? darkClass : null, null);
            }
            catch (Exception)
            {
                // Native class themes are optional; the colours set above still hold.
            }
        }

        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
        private static extern int SetWindowTheme(IntPtr hwnd, string subAppName, string subIdList);

        // What Apply last forced on a control, and which role each colour stood for.
        private sealed class Applied
        {
            public Color Back;
            public Color Fore;
            public Role BackRole;
            public Role ForeRole;
            public bool NativeHooked;
            public bool ScrollHooked;
        }

        private enum Role { None, Bg, Head, Field, Text, Sub, Ok, Warn, Bad, Accent }

        private static readonly ConditionalWeakTable<Control, Applied> State
            = new ConditionalWeakTable<Control, Applied>();
    }
}
