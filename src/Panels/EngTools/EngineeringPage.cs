/*
 * Builds the Engineering page of the shell: a Tables sub-page followed by one CalculatorSubPage
 * per tool from EngineeringTools.Calculators, in the order that list gives. The top page and the
 * Tables sub-page both create a TablesPanelUc. Each calculator sub-page wraps one IEngineeringTool
 * and asks it for its panel, title and description. Calculator page ids are numbered from 1 by
 * list position.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BrareTro.Engineering;
using BrareTro.Shell;
using BrareTro.Ui;

namespace BrareTro.Panels.EngTools
{
    /// <summary>
    /// Engineering: the standard part tables, then one sub-page for each calculator
    /// that <see cref="EngineeringTools.Calculators"/> lists.
    /// </summary>
    public sealed class EngineeringPage : ShellPageBase
    {
        public EngineeringPage()
            : base("engineering", "Engineering", "\uE8EF")
        {
            AddSubPage(new TablesSubPage());
            IReadOnlyList<IEngineeringTool> tools = EngineeringTools.Calculators();
            for (int index = 0; index < tools.Count; index++)
            {
                // Ids are positional: the third tool becomes "engineering.calculator3", so
                // reordering the list changes which tool an id points to.
                AddSubPage(new CalculatorSubPage("engineering.calculator" + (index + 1), tools[index]));
            }
        }

        public override string Description => "Standard part tables and cylinder calculators.";
        public override int PreferredWidth => 440;

        public override UserControl CreateContent()
        {
            return new TablesPanelUc();
        }
    }

    sealed class TablesSubPage : ShellPageBase
    {
        public TablesSubPage() : base("engineering.tables", "Tables", "\uE8A5") { }

        public override UserControl CreateContent()
        {
            return new TablesPanelUc();
        }
    }

    /// <summary>One calculator as a sub-page: its title and description come from the tool, in the current language.</summary>
    sealed class CalculatorSubPage : IShellPage
    {
        /// <summary>
        /// One shared empty array serves every calculator page, since none has sub-pages.
        /// </summary>
        private static readonly IShellPage[] NoSubPages = new IShellPage[0];
        private readonly IEngineeringTool _tool;

        public CalculatorSubPage(string pageId, IEngineeringTool tool)
        {
            PageId = pageId;
            _tool = tool;
        }

        public string PageId { get; private set; }
        /// <summary>
        /// Title and Description are read from the tool on each get, not stored.
        /// </summary>
        public string Title => _tool.Title;
        public string Glyph => "\uE8EF";
        public string Description => _tool.Description;
        public bool AlwaysAvailable => false;
        public int PreferredWidth => 420;
        public IReadOnlyList<IShellPage> SubPages => NoSubPages;

        public UserControl CreateContent()
        {
            return _tool.CreatePanel();
        }

        public Image CreateIcon(int sizePixels)
        {
            // The icon is drawn from the glyph at the requested size in the current palette's text
            // colour.
            return GlyphIcons.Render(Glyph, sizePixels, Theme.Palette.Text);
        }
    }
}
