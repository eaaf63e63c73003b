/*
 * Draws a small round status lamp whose look depends on its LampState and the active palette. The
 * constructor hooks Theme.Changed and unhooks it on dispose, so a theme switch repaints the lamp,
 * and setting State to a new value repaints it too. OnPaint fills the circle with Ok when On, with
 * Line for any state other than On and Unknown, leaves it unfilled when Unknown, and always
 * outlines it in Ok or Sub.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace BrareTro.Ui
{
    // A small round lamp: lit, dim or an empty ring.
    public class LampIndicator : Control, IThemed
    {
        private LampState _state = LampState.Unknown;

        public LampIndicator()
        {
            // Double buffering with user painting avoids flicker; ResizeRedraw repaints the whole
            // circle after any resize, and transparent back colour support lets the parent show
            // around it.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
                     | ControlStyles.ResizeRedraw | ControlStyles.UserPaint
                     | ControlStyles.SupportsTransparentBackColor, true);
            // The lamp never takes focus.
            SetStyle(ControlStyles.Selectable, false);
            BackColor = Color.Transparent;
            Size = new Size(UiScale.Scale(14), UiScale.Scale(14));
            // The handler is kept in a variable so the very same delegate can be removed when the
            // lamp is disposed.
            EventHandler follow = delegate { OnThemeChanged(); };
            Theme.Changed += follow;
            Disposed += delegate { Theme.Changed -= follow; };
        }

        public LampState State
        {
            get { return _state; }
            set
            {
                // Setting the same state again skips the repaint.
                if (_state == value)
                {
                    return;
                }
                _state = value;
                Invalidate();
            }
        }

        public void OnThemeChanged()
        {
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            ThemePalette p = Theme.Palette;
            // The circle is the client's smaller side less 3, but at least 4: a 14 by 14 client
            // gives side 11 and a ring at (1, 1).
            int side = Math.Max(4, Math.Min(ClientSize.Width, ClientSize.Height) - 3);
            var ring = new Rectangle((ClientSize.Width - side) / 2, (ClientSize.Height - side) / 2, side, side);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            // An Unknown lamp draws only its outline.
            if (_state != LampState.Unknown)
            {
                using (var fill = new SolidBrush(_state == LampState.On ? p.Ok : p.Line))
                {
                    e.Graphics.FillEllipse(fill, ring);
                }
            }
            using (var pen = new Pen(_state == LampState.On ? p.Ok : p.Sub, 1f))
            {
                e.Graphics.DrawEllipse(pen, ring);
            }
        }
    }
}
