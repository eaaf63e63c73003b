/*
 * Drives the shell's single control: a page supplier fills the icon bar, clicking an icon opens
 * that page, and the open page's sub-pages become a strip of buttons. The open page and sub-page
 * are held in _active and _activeSubPageId. OpenPage resets the sub-page, rebuilds the strip and
 * shows the landing content, while OpenSubPage only swaps the content. Rebuild rereads the pages
 * and collapses the view if the open page is gone. ApplyUiScale keeps the open page and sub-page
 * across a rebuild. Theme changes reapply colours and the strip's highlight.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BrareTro.Diagnostics;
using BrareTro.Ui;

namespace BrareTro.Shell
{
    /// <summary>
    /// The shell's one control: the icon bar of pages on the left, the strip of the open page's
    /// sub-pages at the top, and the open (sub-)page's content filling the rest.
    /// </summary>
    public sealed class ShellHostControl : UserControl
    {
        // Asked anew at each rebuild, so switching a page off takes effect.
        private readonly Func<IEnumerable<IShellPage>> _pages;
        /// <summary>
        /// The pages the bar shows now, in supplier order; Find looks only here.
        /// </summary>
        private readonly List<IShellPage> _shown = new List<IShellPage>();
        private readonly VerticalIconBar _bar;
        private readonly Panel _strip;
        private readonly Panel _content;
        private IShellPage _active;
        /// <summary>
        /// Null means the page's landing content is showing rather than a sub-page.
        /// </summary>
        private string _activeSubPageId;

        public ShellHostControl(Func<IEnumerable<IShellPage>> pages)
        {
            _pages = pages;
            Name = "ShellHostControl";
            Dock = DockStyle.Fill;

            _content = new Panel { Dock = DockStyle.Fill };
            _strip = new Panel { Dock = DockStyle.Top, Visible = false };
            _bar = new VerticalIconBar();
            _bar.ItemClicked += (s, e) => OpenPage(e.Id);
            // The Fill panel is added first, so the docked strip and bar take their edges and the
            // content gets what is left.
            Controls.Add(_content);
            Controls.Add(_strip);
            Controls.Add(_bar);

            Theme.Changed += FollowTheme;
            // Theme.Changed is reached through the type, so the handler is removed on dispose to
            // stop Theme holding this control.
            Disposed += delegate { Theme.Changed -= FollowTheme; };
            Rebuild();
        }

        public string ActivePageId
        {
            get { return _active == null ? null : _active.PageId; }
        }

        public bool HasPage(string pageId)
        {
            return Find(pageId) != null;
        }

        /// <summary>Shows a page's landing content and its sub-page strip.</summary>
        public void OpenPage(string pageId)
        {
            IShellPage page = Find(pageId);
            if (page == null) return;
            _active = page;
            // Opening a page always starts at its landing content, even when the same page was
            // already open.
            _activeSubPageId = null;
            _bar.SelectedId = page.PageId;
            FillStrip();
            Show(page);
        }

        /// <summary>Rebuilds the bar and the open page for the current size, font, language and page set.</summary>
        public void ApplyUiScale()
        {
            // The ids are read before Rebuild, which may collapse the view and clear them.
            string pageId = ActivePageId;
            string subPageId = _activeSubPageId;
            Rebuild();
            if (pageId == null || !HasPage(pageId)) return;
            OpenPage(pageId);
            if (subPageId != null) OpenSubPage(subPageId);
        }

        /// <summary>Closes the open page, leaving the icon bar.</summary>
        public void Collapse()
        {
            _active = null;
            _activeSubPageId = null;
            _bar.SelectedId = null;
            _strip.Visible = false;
            ClearContent();
        }

        private void Rebuild()
        {
            _shown.Clear();
            // Null entries from the supplier are skipped.
            _shown.AddRange(_pages().Where(p => p != null));
            int size = UiScale.Scale(24);
            _bar.SetItems(_shown.Select(p => new IconBarItem
            {
                Id = p.PageId,
                Label = p.Title,
                ToolTip = UiLanguage.T(p.Description),
                Icon = p.CreateIcon(size)
            }).ToList());
            // A page switched off while open closes the view instead of leaving its content.
            if (_active != null && Find(_active.PageId) == null) Collapse();
            Theme.Apply(this);
        }

        private IShellPage Find(string pageId)
        {
            // Ids match case-insensitively, so "Home" finds "home".
            return _shown.FirstOrDefault(p => string.Equals(p.PageId, pageId, StringComparison.OrdinalIgnoreCase));
        }

        private void FillStrip()
        {
            _strip.SuspendLayout();
            // Old buttons are disposed and not only removed, since each holds its own Font.
            foreach (Control old in _strip.Controls.Cast<Control>().ToList()) old.Dispose();
            _strip.Controls.Clear();
            // Pages with no sub-pages hide the strip.
            _strip.Visible = _active.SubPages.Count > 0;
            int x = UiScale.Scale(4);
            foreach (IShellPage sub in _active.SubPages)
            {
                Button button = new Button
                {
                    Text = sub.Title,
                    Tag = sub.PageId,
                    AutoSize = true,
                    Location = new Point(x, UiScale.Scale(4)),
                    Font = new Font(UiFont.ResolvedFamily, 9f * UiScale.Factor)
                };
                string id = sub.PageId;
                button.Click += (s, e) => OpenSubPage(id);
                _strip.Controls.Add(button);
                // Each button starts four scaled pixels after the previous one's preferred width.
                x += button.PreferredSize.Width + UiScale.Scale(4);
            }
            _strip.Height = UiScale.Scale(36);
            _strip.ResumeLayout(true);
            Theme.Apply(_strip);
            MarkSubPage();
        }

        private void OpenSubPage(string subPageId)
        {
            if (_active == null) return;
            IShellPage sub = _active.SubPages.FirstOrDefault(p =>
                string.Equals(p.PageId, subPageId, StringComparison.OrdinalIgnoreCase));
            if (sub == null) return;
            _activeSubPageId = sub.PageId;
            MarkSubPage();
            Show(sub);
        }

        private void MarkSubPage()
        {
            // With no sub-page chosen, the first sub-page's button is marked.
            string current = _activeSubPageId ?? (_active.SubPages.Count > 0 ? _active.SubPages[0].PageId : null);
            foreach (Button button in _strip.Controls.OfType<Button>())
            {
                bool on = string.Equals(button.Tag as string, current, StringComparison.OrdinalIgnoreCase);
                button.FlatAppearance.BorderColor = on ? Theme.Palette.Accent : Theme.Palette.FieldLine;
                button.FlatAppearance.BorderSize = on ? 2 : 1;
            }
        }

        private void Show(IShellPage page)
        {
            ClearContent();
            UserControl control;
            try
            {
                control = page.CreateContent();
            }
            catch (Exception ex)
            {
                // A page that throws is logged and replaced by a label with the error, so the
                // shell stays usable.
                ErrorLog.Write(ex, "opening the page '" + page.PageId + "'");
                control = new UserControl();
                control.Controls.Add(new Label
                {
                    Dock = DockStyle.Fill,
                    Text = UiLanguage.F("The page could not open: {0}", ex.Message),
                    ForeColor = Theme.Bad
                });
            }
            // A page returning null leaves the content area empty.
            if (control == null) return;
            control.Dock = DockStyle.Fill;
            UiScale.Apply(control);
            _content.Controls.Add(control);
        }

        private void ClearContent()
        {
            foreach (Control old in _content.Controls.Cast<Control>().ToList())
            {
                _content.Controls.Remove(old);
                old.Dispose();
            }
        }

        private void FollowTheme(object sender, EventArgs e)
        {
            // Guards against a theme change arriving while the control is being disposed.
            if (IsDisposed) return;
            Theme.Apply(this);
            _bar.OnThemeChanged();
            // MarkSubPage reads _active, so it is skipped while the view is collapsed.
            if (_active != null) MarkSubPage();
        }
    }
}
