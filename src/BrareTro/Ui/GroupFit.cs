using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace BrareTro.Ui
{
    // Keeps each group box in a table exactly as tall as its content needs at the width the table
    // gives it. An auto-sized group measures its content unwrapped, so wrapping labels would be
    // cut off or leave gaps.
    public static class GroupFit
    {
        // Fits `groups` (by default every group box directly in `table`) now and whenever the
        // table or a group lays out again.
        public static void Attach(TableLayoutPanel table, params Control[] groups)
        {
            if (table == null)
            {
                return;
            }
            var fitted = new List<Control>();
            if (groups != null && groups.Length > 0)
            {
                fitted.AddRange(groups);
            }
            else
            {
                foreach (Control c in table.Controls)
                {
                    if (c is GroupBox)
                    {
                        fitted.Add(c);
                    }
                }
            }

            bool busy = false;
            Action fitAll = delegate
            {
                if (busy)
                {
                    return;
                }
                busy = true;
                try
                {
                    foreach (Control group in fitted)
                    {
                        Fit(table, group);
                    }
                }
                finally
                {
                    busy = false;
                }
            };

            foreach (Control group in fitted)
            {
                if (group != null)
                {
                    // The table sizes a row to an auto-sized group's own unwrapped measure.
                    group.AutoSize = false;
                    group.Layout += delegate { fitAll(); };
                }
            }
            table.Layout += delegate { fitAll(); };
            table.SizeChanged += delegate { fitAll(); };
            // Visibility reads through the parents, so nothing is measured until the table shows.
            table.VisibleChanged += delegate { fitAll(); };
            fitAll();
        }

        private static void Fit(TableLayoutPanel table, Control group)
        {
            if (group == null || group.IsDisposed || group.Parent != table || !table.Visible || !group.Visible)
            {
                return;
            }
            int column = ColumnWidth(table, group) - group.Margin.Horizontal;
            if (column <= 0)
            {
                return;
            }
            Rectangle inner = group.DisplayRectangle;
            int chromeWidth = group.Width - inner.Width;
            int chromeHeight = group.Height - inner.Height;
            int width = Math.Max(1, column - chromeWidth);

            int stacked = 0;
            int tallest = 0;
            foreach (Control c in group.Controls)
            {
                if (!c.Visible)
                {
                    continue;
                }
                int h = c.GetPreferredSize(new Size(Math.Max(1, width - c.Margin.Horizontal), 0)).Height
                        + c.Margin.Vertical + PercentRowsMinimum(c as TableLayoutPanel);
                if (c.Dock == DockStyle.Top || c.Dock == DockStyle.Bottom)
                {
                    stacked += h;
                }
                else
                {
                    tallest = Math.Max(tallest, c.Dock == DockStyle.Fill ? h : h + c.Top - inner.Top);
                }
            }
            int height = stacked + tallest + chromeHeight;
            if (height > chromeHeight && group.Height != height)
            {
                group.Height = height;
            }
        }

        // A table measures its percent rows as empty; each needs at least the MinimumSize of what it holds.
        private static int PercentRowsMinimum(TableLayoutPanel table)
        {
            int sum = 0;
            for (int row = 0; table != null && row < table.RowStyles.Count; row++)
            {
                if (table.RowStyles[row].SizeType != SizeType.Percent)
                {
                    continue;
                }
                int tallest = 0;
                foreach (Control c in table.Controls)
                {
                    if (c.Visible && table.GetRow(c) == row)
                    {
                        tallest = Math.Max(tallest, c.MinimumSize.Height + c.Margin.Vertical);
                    }
                }
                sum += tallest;
            }
            return sum;
        }

        private static int ColumnWidth(TableLayoutPanel table, Control group)
        {
            if (table.ColumnCount <= 1)
            {
                return table.ClientSize.Width - table.Padding.Horizontal;
            }
            int[] widths = table.GetColumnWidths();
            int col = table.GetColumn(group);
            if (widths != null && col >= 0 && col < widths.Length && widths[col] > 0)
            {
                int span = Math.Max(1, table.GetColumnSpan(group));
                int sum = 0;
                for (int i = col; i < Math.Min(widths.Length, col + span); i++)
                {
                    sum += widths[i];
                }
                return sum;
            }
            return table.ClientSize.Width - table.Padding.Horizontal;
        }
    }
}
