namespace BrareTro.Ui
{
    // How a ThemedButton lays out its glyph and caption.
    public enum ButtonKind
    {
        // A plain push button; the glyph, if any, sits before the caption.
        Standard,

        // A square tile: the glyph above a short caption.
        Tile,

        // A full-width row: the glyph, then the caption, both left-aligned.
        Row
    }
}
