using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Layout;

namespace BrareTro.Ui
{
    // Children stacked top to bottom in the order added, each as wide as the panel. A tile strip
    // or an auto-sized child takes the height it needs at that width; the rest keep theirs.
    public class StackPanel : Panel
    {
        private readonly Engine _engine;

        public StackPanel()
        {
            _engine = new Engine(this);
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

        // Places the visible children for a client `clientWidth` wide (when `apply`) and answers
        // the height they take.
        private int Arrange(int clientWidth, bool apply)
        {
            int width = Math.Max(1, clientWidth - Padding.Horizontal);
            Point origin = AutoScrollPosition;
            int y = Padding.Top;
            // Visible reads through the parents: until the panel shows, every child counts.
            bool shown = Visible;
            foreach (Control c in Controls)
            {
                if (shown && !c.Visible)
                {
                    continue;
                }
                int w = Math.Max(1, width - c.Margin.Horizontal);
                int h = c is TileFlow || c.AutoSize ? c.GetPreferredSize(new Size(w, 0)).Height : c.Height;
                if (apply)
                {
                    c.SetBounds(origin.X + Padding.Left + c.Margin.Left, origin.Y + y + c.Margin.Top, w, h);
                    h = c.Height;
                }
                y += h + c.Margin.Vertical;
            }
            return y + Padding.Bottom;
        }

        private void Arrange()
        {
            int client = ClientSize.Width;
            int bar = SystemInformation.VerticalScrollBarWidth;
            // Content taller than the panel brings the vertical scroll bar: leave it room unless the
            // client area already does (Mono's does not), so no child reaches under it.
            if (AutoScroll && Width - client < bar && Arrange(client, false) > ClientSize.Height)
            {
                client -= bar;
            }
            int height = Arrange(client, true);
            if (AutoScroll)
            {
                var range = new Size(0, height);
                if (AutoScrollMinSize != range)
                {
                    AutoScrollMinSize = range;
                }
            }
        }

        private sealed class Engine : LayoutEngine
        {
            private readonly StackPanel _owner;

            public Engine(StackPanel owner)
            {
                _owner = owner;
            }

            public override bool Layout(object container, LayoutEventArgs layoutEventArgs)
            {
                _owner.Arrange();
                return false;
            }
        }
    }
}
