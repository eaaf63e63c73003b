using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Layout;

namespace BrareTro.Ui
{
    // Tiles laid out left to right, wrapping onto new rows. With Columns set, each row holds that
    // many tiles stretched to share the width; with 0 the tiles keep their width. A button of kind
    // Row, and any child that is not a button (a row of fields, say), takes a whole row. Unless it
    // fills its parent, the strip is as tall as its rows.
    public class TileFlow : Panel
    {
        private readonly Engine _engine;
        private int _columns;

        public TileFlow()
        {
            _engine = new Engine(this);
        }

        // Tiles per row; 0 for as many as fit.
        public int Columns
        {
            get { return _columns; }
            set
            {
                _columns = Math.Max(0, value);
                PerformLayout();
            }
        }

        public override LayoutEngine LayoutEngine
        {
            get { return _engine; }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible)
            {
                PerformLayout();
            }
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            int width = proposedSize.Width > 0 && proposedSize.Width < int.MaxValue / 2 ? proposedSize.Width : Width;
            return new Size(width, Arrange(width, false));
        }

        // Places the visible tiles for a strip `width` wide (when `apply`) and answers the height used.
        private int Arrange(int width, bool apply)
        {
            int left = Padding.Left;
            int inner = Math.Max(1, width - Padding.Horizontal);
            int cell = _columns > 0 ? inner / _columns : 0;
            int x = left;
            int y = Padding.Top;
            int row = 0;
            int count = 0;
            bool breakNext = false;
            // Visible reads through the parents: until the strip shows, every tile counts.
            bool shown = Visible;
            foreach (Control c in Controls)
            {
                if (shown && !c.Visible)
                {
                    continue;
                }
                // A row button, and anything that is not a button, takes a full row of its own.
                bool wide = !(c is ButtonBase) || (c is ThemedButton && ((ThemedButton)c).Kind == ButtonKind.Row);
                int w = wide ? Math.Max(1, inner - c.Margin.Horizontal)
                      : _columns > 0 ? Math.Max(1, cell - c.Margin.Horizontal) : c.Width;
                int h = wide && c.AutoSize ? c.GetPreferredSize(new Size(w, 0)).Height : c.Height;
                bool full = wide || breakNext
                            || (_columns > 0 ? count == _columns : x + c.Margin.Horizontal + w > left + inner);
                if (count > 0 && full)
                {
                    x = left;
                    y += row;
                    row = 0;
                    count = 0;
                }
                if (apply)
                {
                    c.SetBounds(x + c.Margin.Left, y + c.Margin.Top, w, h);
                    h = c.Height;
                }
                x += w + c.Margin.Horizontal;
                row = Math.Max(row, h + c.Margin.Vertical);
                count++;
                breakNext = wide;
            }
            return y + row + Padding.Bottom;
        }

        private sealed class Engine : LayoutEngine
        {
            private readonly TileFlow _owner;

            public Engine(TileFlow owner)
            {
                _owner = owner;
            }

            public override bool Layout(object container, LayoutEventArgs layoutEventArgs)
            {
                int height = _owner.Arrange(_owner.ClientSize.Width, true) + (_owner.Height - _owner.ClientSize.Height);
                if (_owner.Dock != DockStyle.Fill && _owner.Height != height)
                {
                    _owner.Height = height;
                }
                return false;
            }
        }
    }
}
