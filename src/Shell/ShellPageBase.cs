/*
 * Supplies the shared parts of a shell page: a checked id and title, a title translated on each
 * read, sub-page registration, and an icon drawn from a glyph in the theme's text colour.
 * Subclasses give their content through CreateContent and may override the description,
 * availability, width and icon colour.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BrareTro.Ui;
using static BrareTro.Ui.Theme;

namespace BrareTro.Shell
{
    /// <summary>
    /// Convenience base for shell pages. Derive from this unless you have a
    /// reason not to: it handles icon rendering and theme recolouring so
    /// subclasses only have to provide content.
    /// </summary>
    public abstract class ShellPageBase : IShellPage
    {
        private readonly string _title;
        private readonly List<IShellPage> _subPages = new List<IShellPage>();

        protected ShellPageBase(string pageId, string title, string glyph)
        {
            // Both checks run before any value is stored, so a page is never built with a blank id
            // or title.
            if (string.IsNullOrWhiteSpace(pageId)) throw new ArgumentException("PageId must not be empty.", nameof(pageId));
            if (string.IsNullOrWhiteSpace(title)) throw new ArgumentException("Title must not be empty.", nameof(title));

            PageId = pageId;
            _title = title;
            Glyph = glyph ?? "\uE946";
        }

        public string PageId { get; private set; }

        /// <summary>
        /// Translated on every read rather than once in the constructor, so a language change shows
        /// the next time the title is read.
        /// </summary>
        public string Title { get { return UiLanguage.T(_title); } }

        public string Glyph { get; private set; }

        public virtual string Description { get { return Title; } }

        public virtual bool AlwaysAvailable { get { return false; } }

        public abstract UserControl CreateContent();

        public virtual int PreferredWidth { get { return 340; } }

        public IReadOnlyList<IShellPage> SubPages { get { return _subPages; } }

        protected void AddSubPage(IShellPage page)
        {
            // Null pages are ignored.
            if (page != null) _subPages.Add(page);
        }

        protected virtual Color IconColor { get { return Palette.Text; } }

        public virtual Image CreateIcon(int sizePixels)
        {
            return GlyphIcons.Render(Glyph, sizePixels, IconColor);
        }
    }
}
