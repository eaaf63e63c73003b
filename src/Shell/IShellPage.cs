using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace BrareTro.Shell
{
    /// <summary>
    /// One page of the shell: an icon in the bar, its content, and optional sub-pages
    /// shown as a strip of buttons above the content.
    /// </summary>
    public interface IShellPage
    {
        string PageId { get; }
        string Title { get; }
        string Glyph { get; }
        string Description { get; }
        bool AlwaysAvailable { get; }
        int PreferredWidth { get; }
        IReadOnlyList<IShellPage> SubPages { get; }

        UserControl CreateContent();

        Image CreateIcon(int sizePixels);
    }
}
