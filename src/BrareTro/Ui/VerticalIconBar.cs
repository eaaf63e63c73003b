/*
 * Draws the page bar itself rather than hosting controls. SetItems replaces the entries, and
 * GetItemLayout places them: entries stack from the top, except those marked AlignBottom, which
 * stack at the foot. Painting and hit testing both read that one layout, so what is drawn and what
 * is clicked agree. Mouse movement tracks a hover id and the entry's tooltip, and a click raises
 * ItemClicked.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace BrareTro.Ui
{
    // The shell's bar of page icons, drawn rather than built from controls: each entry is a glyph
    // with its caption under it.  A click raises ItemClicked with the entry's id.
    public sealed class VerticalIconBar : Control, IThemed
    {
        private readonly List<IconBarItem> _items = new List<IconBarItem>();
        private readonly ToolTip _toolTip = new ToolTip();
        private string _selectedId;
        private string _hoverId;

        public VerticalIconBar()
        {
            // User painting with double buffering avoids flicker, and ResizeRedraw repaints on
            // every resize, which the bottom-aligned entries need because their position depends
            // on the height.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
                     | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            Dock = DockStyle.Left;
            Width = UiScale.Scale(64);
            OnThemeChanged();
        }

        public event EventHandler<IconBarItemEventArgs> ItemClicked;

        public string SelectedId
        {
            get { return _selectedId; }
            // Any id is accepted, even one that no entry has; null selects nothing.
            set { _selectedId = value; Invalidate(); }
        }

        public void SetItems(IEnumerable<IconBarItem> items)
        {
            _items.Clear();
            _items.AddRange(items);
            Width = UiScale.Scale(64);
            Invalidate();
        }

        // Id, caption and bounds (client coordinates) of each entry, top to bottom.
        public IEnumerable<Tuple<string, string, Rectangle>> GetItemLayout()
        {
            int size = UiScale.Scale(60);
            int top = UiScale.Scale(4);
            List<IconBarItem> bottom = _items.Where(i => i.AlignBottom).ToList();
            // At scale 1 and height 400 with two bottom entries, bottomTop is 400 - 120 - 4 = 276,
            // so they sit at 276 and 336 and end 4 pixels above the foot, while top entries sit at
            // 4, 64, 124 and so on.
            int bottomTop = ClientSize.Height - bottom.Count * size - UiScale.Scale(4);
            foreach (IconBarItem item in _items)
            {
                // A bottom entry takes its place from its order among the bottom entries; a top
                // entry takes the running top, which only advances past top entries.
                int y = item.AlignBottom ? bottomTop + bottom.IndexOf(item) * size : top;
                if (!item.AlignBottom) top += size;
                yield return Tuple.Create(item.Id, item.Label, new Rectangle(0, y, ClientSize.Width, size));
            }
        }

        public void OnThemeChanged()
        {
            BackColor = Theme.Palette.Head;
            ForeColor = Theme.Palette.Text;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            ThemePalette p = Theme.Palette;
            int icon = UiScale.Scale(24);
            using (Font font = new Font(UiFont.ResolvedFamily, 7.5f * UiScale.Factor))
            {
                foreach (Tuple<string, string, Rectangle> entry in GetItemLayout())
                {
                    Rectangle r = entry.Item3;
                    // Selection matches the id ignoring case, while hover compares it exactly.
                    bool selected = string.Equals(entry.Item1, _selectedId, StringComparison.OrdinalIgnoreCase);
                    if (selected || entry.Item1 == _hoverId)
                    {
                        using (SolidBrush back = new SolidBrush(selected ? p.Tile : p.Hover))
                            e.Graphics.FillRectangle(back, r);
                    }
                    if (selected)
                    {
                        using (SolidBrush accent = new SolidBrush(p.Accent))
                            e.Graphics.FillRectangle(accent, r.Left, r.Top, UiScale.Scale(3), r.Height);
                    }

                    IconBarItem item = _items.First(i => i.Id == entry.Item1);
                    if (item.Icon != null)
                        e.Graphics.DrawImage(item.Icon, r.Left + (r.Width - icon) / 2, r.Top + UiScale.Scale(6), icon, icon);
                    // The caption starts 32 scaled pixels down, below the 24-pixel icon drawn 6
                    // pixels from the entry's top, and is cut with an ellipsis when it is too
                    // wide.
                    Rectangle caption = new Rectangle(r.Left, r.Top + UiScale.Scale(32), r.Width, r.Height - UiScale.Scale(32));
                    TextRenderer.DrawText(e.Graphics, entry.Item2, font, caption, selected ? p.Text : p.Sub,
                        TextFormatFlags.HorizontalCenter | TextFormatFlags.Top | TextFormatFlags.EndEllipsis);
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            string id = ItemAt(e.Location);
            // Returns unless the pointer moved into another entry or off all entries, so the
            // tooltip and the repaint happen only on a change.
            if (id == _hoverId) return;
            _hoverId = id;
            IconBarItem item = _items.FirstOrDefault(i => i.Id == id);
            // The entry's own tooltip wins, otherwise its label; off any entry, null clears the
            // tooltip.
            _toolTip.SetToolTip(this, item == null ? null : item.ToolTip ?? item.Label);
            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            _hoverId = null;
            Invalidate();
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            string id = ItemAt(e.Location);
            // A click between or below the entries finds no id and raises nothing.
            if (id != null && ItemClicked != null) ItemClicked(this, new IconBarItemEventArgs(id));
        }

        private string ItemAt(Point location)
        {
            Tuple<string, string, Rectangle> hit = GetItemLayout().FirstOrDefault(i => i.Item3.Contains(location));
            return hit == null ? null : hit.Item1;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _toolTip.Dispose();
                // The bar disposes each entry's icon along with itself, so an icon passed to
                // SetItems belongs to the bar from then on.
                foreach (IconBarItem item in _items)
                    if (item.Icon != null) item.Icon.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
