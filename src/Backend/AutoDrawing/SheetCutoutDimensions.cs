using System;
using Inventor;

namespace BrareTro.Backend.AutoDrawing
{
    /// <summary>
    /// The cut-outs of a sheet metal part as one of its views shows them.
    /// </summary>
    internal static class SheetCutoutDimensions
    {
        /// <summary>
        /// True when the view shows a hole: a thread edge, or a circle that is neither the
        /// view's round outline nor part of a bend.
        /// </summary>
        internal static bool ShowsHoles(DrawingView view)
        {
            if (view == null) return false;
            DrawingCurve outline = DrawingCompleteness.RoundOutline(view);
            foreach (DrawingCurve curve in view.get_DrawingCurves(Type.Missing))
            {
                try
                {
                    if (curve.EdgeType == DrawingEdgeTypeEnum.kThreadEdge) return true;
                    if (curve.ProjectedCurveType != Curve2dTypeEnum.kCircleCurve2d) continue;
                    if (curve == outline || SheetMetalDrawingBuilder.IsBendCurve(curve)) continue;
                    return true;
                }
                catch { }
            }
            return false;
        }
    }
}
