/*
 * Keeps a DataGridView in the current palette: it applies the colours at construction, follows
 * Theme.Changed until the grid is disposed, and applies them again when the handle is created.
 * Cells and alternating rows share the field colour, headers use the tile colour, and a selected
 * cell keeps the text colour on the hover background.
 */
using System;
using System.Windows.Forms;

namespace BrareTro.Ui
{
    // A data grid in the palette's colours: field cells, tile headers, hover-coloured selection.
    public class ThemedGrid : DataGridView, IThemed
    {
        public ThemedGrid()
        {
            EventHandler follow = delegate { OnThemeChanged(); };
            Theme.Changed += follow;
            Disposed += delegate { Theme.Changed -= follow; };
            OnThemeChanged();
        }

        public void OnThemeChanged()
        {
            ThemePalette p = Theme.Palette;
            BackgroundColor = p.Bg;
            GridColor = p.Line;
            // Without this, the header styles set below are ignored in favour of the system's
            // visual style.
            EnableHeadersVisualStyles = false;
            DefaultCellStyle.BackColor = p.Field;
            DefaultCellStyle.ForeColor = p.Text;
            DefaultCellStyle.SelectionBackColor = p.Hover;
            DefaultCellStyle.SelectionForeColor = p.Text;
            AlternatingRowsDefaultCellStyle.BackColor = p.Field;
            foreach (DataGridViewCellStyle head in new[] { ColumnHeadersDefaultCellStyle, RowHeadersDefaultCellStyle })
            {
                head.BackColor = p.Tile;
                head.ForeColor = p.Sub;
                // Header selection colours equal the plain ones, so selecting cells never
                // highlights their headers.
                head.SelectionBackColor = p.Tile;
                head.SelectionForeColor = p.Sub;
            }
            if (BorderStyle == BorderStyle.Fixed3D)
            {
                BorderStyle = BorderStyle.FixedSingle;
            }
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            OnThemeChanged();
        }
    }
}
