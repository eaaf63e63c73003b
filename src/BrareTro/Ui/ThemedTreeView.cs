/*
 * Keeps a TreeView in the palette's field and text colours, with connecting lines in the
 * field-line colour. It follows Theme.Changed until disposal and re-applies the colours when the
 * handle is created.
 */
using System;
using System.Windows.Forms;

namespace BrareTro.Ui
{
    // A tree view in the palette's field colours.
    public class ThemedTreeView : TreeView, IThemed
    {
        public ThemedTreeView()
        {
            EventHandler follow = delegate { OnThemeChanged(); };
            Theme.Changed += follow;
            Disposed += delegate { Theme.Changed -= follow; };
            OnThemeChanged();
        }

        public void OnThemeChanged()
        {
            ThemePalette p = Theme.Palette;
            BackColor = p.Field;
            ForeColor = p.Text;
            LineColor = p.FieldLine;
            // A Fixed3D border becomes FixedSingle; other border styles, including None, are left
            // as they are.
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
