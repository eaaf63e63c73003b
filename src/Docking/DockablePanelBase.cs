/*
 * Provides a base for dockable panels. The constructor checks and fixes the panel's identity, and
 * virtual properties supply layout defaults that a subclass can override. The icon is drawn from
 * the glyph and IconColor, so a subclass only has to supply its control.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BrareTro.Ui;

namespace BrareTro.Docking
{
    public abstract class DockablePanelBase : IDockablePanel
    {
        protected DockablePanelBase(string panelId, string displayName, string glyph)
        {
            if (string.IsNullOrWhiteSpace(panelId))
                throw new ArgumentException("PanelId must not be empty.", "panelId");
            if (string.IsNullOrWhiteSpace(displayName))
                throw new ArgumentException("DisplayName must not be empty.", "displayName");

            PanelId = panelId;
            DisplayName = displayName;
            // Only a null glyph is replaced by the default; an empty or whitespace glyph is kept
            // as given.
            Glyph = glyph ?? "\uE946";
        }

        public string PanelId { get; private set; }
        public string DisplayName { get; private set; }
        protected string Glyph { get; private set; }

        /// <summary>
        /// With no override, the description is the same text as the display name.
        /// </summary>
        public virtual string Description { get { return DisplayName; } }
        public virtual PanelDockSide PreferredSide { get { return PanelDockSide.Right; } }
        public virtual int PreferredWidth { get { return 320; } }
        public virtual int PreferredHeight { get { return 480; } }
        public virtual int MinimumWidth { get { return 180; } }
        public virtual bool VisibleByDefault { get { return true; } }
        public virtual bool AllowUserClose { get { return true; } }

        protected virtual Color IconColor { get { return Color.FromArgb(60, 60, 60); } }

        public virtual Image CreateIcon(int sizePixels)
        {
            return GlyphIcons.Render(Glyph, sizePixels, IconColor);
        }

        /// <summary>
        /// DockableWindowManager.CreateOne calls this and treats a null result as a failure for
        /// that panel.
        /// </summary>
        public abstract UserControl CreatePanelControl();
    }
}
