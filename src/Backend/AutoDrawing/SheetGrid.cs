using Inventor;

namespace BrareTro.Backend.AutoDrawing
{
    /// <summary>
    /// Where the views of a part drawing start out on the sheet, before the sheet fit moves
    /// them: the main view, the side view to its right, the view below it, the isometric and
    /// the flat pattern. Sheet centimetres.
    /// </summary>
    public sealed class SheetGrid
    {
        public Point2d Front { get; set; }
        public Point2d Right { get; set; }
        public Point2d Top { get; set; }
        public Point2d Iso { get; set; }
        public Point2d Flat { get; set; }
    }
}
