using System.Windows.Forms;
using Inventor;
using BrareTro.Settings;
using BrareTro.Shell;

namespace BrareTro.Panels.Bom;

/// <summary>
/// The page the rail opens. It holds two sub-pages of its own:
///
/// - List: the BOM list itself.
/// - Columns: which columns an export writes and what their headings say in Excel.
/// </summary>
public sealed class BomPage : ShellPageBase
{
    private readonly Inventor.Application _application;
    private readonly ShellSettings _settings;

    public BomPage(Inventor.Application application, ShellSettings settings)
        : base("bom", "BOM", "\uE9D5")
    {
        _application = application;
        _settings = settings;

        // Both sub-pages get the application and settings passed in here, so the List and Columns
        // panels work from the same settings.
        AddSubPage(new BomListSubPage(application, settings));
        AddSubPage(new BomColumnsSubPage(settings));
    }

    public override string Description => "List the assembly's bill of materials and export it.";

    public override int PreferredWidth => 460;

    /// <summary>
    /// Each call builds a new panel; the page's own content is the same BOM list panel the List
    /// sub-page creates.
    /// </summary>
    public override UserControl CreateContent()
    {
        return new BomPanelUc(_application, _settings);
    }
}

/// <summary>The BOM list.</summary>
internal sealed class BomListSubPage : ShellPageBase
{
    private readonly Inventor.Application _application;
    private readonly ShellSettings _settings;

    public BomListSubPage(Inventor.Application application, ShellSettings settings)
        : base("bom.list", "List", "\uE9D5")
    {
        _application = application;
        _settings = settings;
    }

    public override UserControl CreateContent()
    {
        return new BomPanelUc(_application, _settings);
    }
}

/// <summary>The column layout an export writes: add, remove, reorder, header text, widths.</summary>
internal sealed class BomColumnsSubPage : ShellPageBase
{
    private readonly ShellSettings _settings;

    public BomColumnsSubPage(ShellSettings settings)
        : base("bom.columns", "Columns", "\uE713")
    {
        _settings = settings;
    }

    public override UserControl CreateContent()
    {
        // The panel reads the layout in its constructor, so each new one shows what is saved at
        // that moment.
        return new BomColumnsPanelUc(_settings);
    }
}
