using System;
using System.Collections.Generic;
using System.Linq;
using Inventor;

namespace BrareTro.Backend.AutoDrawing
{
    /// <summary>
    /// The slots of a view, each given its length: the distance between the centres of its two
    /// round ends. A slot of the same width and length as one already dimensioned is not
    /// dimensioned again.
    /// </summary>
    internal static class SlotDimensions
    {
        // Sheet cm: the gap of a slot's text beyond its round end.
        private const double TextGapCm = 0.6;

        /// <summary>
        /// Dimensions the slots of the part's view and returns the dimensions placed; null when
        /// the view shows no slot of two round ends, so that its cut-outs go in chains.
        /// </summary>
        internal static List<LinearGeneralDimension> Build(PartDocument pdoc, DrawingView view)
        {
            if (pdoc == null || view == null) return null;
            Sheet sheet = (Sheet)view.Parent;
            TransientGeometry tg = DrawingApp.Current.TransientGeometry;

            // The slot ends: half-circle arcs; ends made of splines name no centre to measure from.
            List<DrawingCurve> arcs = view.get_DrawingCurves(Type.Missing).Cast<DrawingCurve>()
                .Where(c => c.ProjectedCurveType == Curve2dTypeEnum.kCircularArcCurve2d
                            && !SheetMetalDrawingBuilder.IsBendCurve(c)
                            && SheetMetalDrawingBuilder.IsHalfCircleArc(c, 0.0001))
                .ToList();

            var placed = new List<LinearGeneralDimension>();
            var done = new HashSet<string>();
            var paired = new bool[arcs.Count];
            for (int i = 0; i < arcs.Count; i++)
            {
                if (paired[i]) continue;
                for (int j = i + 1; j < arcs.Count; j++)
                {
                    // Two ends of one slot, joined by its two straight sides.
                    if (paired[j]) continue;
                    if (!SheetMetalDrawingBuilder.TryMatchSlotArcs(arcs[i], arcs[j], out Point2d a, out Point2d b, out double radius))
                        continue;
                    if (SheetMetalDrawingBuilder.FindSlotSideLines(view, arcs[i], arcs[j]).Count != 2) continue;
                    paired[i] = paired[j] = true;
                    double dx = b.X - a.X, dy = b.Y - a.Y;
                    double length = Math.Sqrt(dx * dx + dy * dy);
                    if (!done.Add(Math.Round(length / view.Scale, 3) + "_" + Math.Round(radius / view.Scale, 3))) break;
                    try
                    {
                        DimensionTypeEnum type;
                        Point2d tp;
                        double reach = radius + TextGapCm;
                        if (Math.Abs(dy) < 0.001)
                        {
                            type = DimensionTypeEnum.kHorizontalDimensionType;
                            tp = tg.CreatePoint2d(0.5 * (a.X + b.X), Math.Max(a.Y, b.Y) + reach);
                        }
                        else if (Math.Abs(dx) < 0.001)
                        {
                            type = DimensionTypeEnum.kVerticalDimensionType;
                            tp = tg.CreatePoint2d(Math.Max(a.X, b.X) + reach, 0.5 * (a.Y + b.Y));
                        }
                        else
                        {
                            // Beside the slot, square to it.
                            type = DimensionTypeEnum.kAlignedDimensionType;
                            tp = tg.CreatePoint2d(0.5 * (a.X + b.X) - dy / length * reach,
                                                  0.5 * (a.Y + b.Y) + dx / length * reach);
                        }
                        LinearGeneralDimension d = sheet.DrawingDimensions.GeneralDimensions.AddLinear(tp,
                            sheet.CreateGeometryIntent(arcs[i], PointIntentEnum.kCenterPointIntent),
                            sheet.CreateGeometryIntent(arcs[j], PointIntentEnum.kCenterPointIntent), type);
                        d.Precision = DrawingPreferences.PrecisionOr(1);
                        placed.Add(d);
                    }
                    catch (Exception) { /* Slot length cannot be placed — ignore */ }
                    break;
                }
            }
            return placed.Count > 0 ? placed : null;
        }
    }
}
