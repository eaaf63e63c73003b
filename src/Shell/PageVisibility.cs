using System;
using System.Collections.Generic;

namespace BrareTro.Shell
{
    /// <summary>A page the user may switch off in Home › Settings.</summary>
    public sealed class TogglablePage
    {
        private readonly IShellPage _page;

        public TogglablePage(IShellPage page)
        {
            _page = page;
        }

        public string PageId { get { return _page.PageId; } }

        // Read each time, so the list follows a language change.
        public string Title { get { return _page.Title; } }

        public override string ToString() { return Title; }
    }

    /// <summary>
    /// What the host hands the Settings page to switch pages on and off: the pages, how to read and
    /// write a page's flag, and how the shell takes the change.
    /// </summary>
    public sealed class PageVisibility
    {
        public IList<TogglablePage> Pages { get; set; } = new List<TogglablePage>();
        public Func<string, bool> IsEnabled { get; set; }
        public Action<string, bool> SetEnabled { get; set; }
        public Action RefreshShell { get; set; }
    }
}
