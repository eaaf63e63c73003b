using System;
using System.Collections.Generic;
using Inventor;

namespace BrareTro.Backend.AutoDrawing
{
    /// <summary>
    /// What a plate's main view states beside its overall dimensions.
    /// </summary>
    internal static class ThinPlateNotes
    {
        // Sheet cm: how far a corner radius text stands off the corner.
        private const double CornerTextOffsetCm = 0.6;
        private const double QuarterTolerance = 0.01;

        /// <summary>
        /// The rounded corners of the outline: one radius dimension for each corner radius, its
        /// text set off outside the corner. The arcs of beads are no corners, nor, on a bent part,
        /// the arcs of its bends.
        /// </summary>
        internal static void PlaceCorner(Application app, Sheet sheet, DrawingView view,
                                         ICollection<Edge> beadEdges, bool bentPart)
        {
            if (app == null || sheet == null || view == null) return;
            TransientGeometry tg = app.TransientGeometry;
            double cx = AutoDrawingService.MidX(view), cy = AutoDrawingService.MidY(view);
            var done = new HashSet<double>();
            foreach (DrawingCurve arc in view.get_DrawingCurves(Type.Missing))
            {
                try
                {
                    if (arc.ProjectedCurveType != Curve2dTypeEnum.kCircularArcCurve2d) continue;
                    if (bentPart && SheetMetalDrawingBuilder.IsBendCurve(arc)) continue;
                    if (beadEdges != null && arc.ModelGeometry is Edge edge && beadEdges.Contains(edge)) continue;
                    Point2d c = arc.CenterPoint, s = arc.StartPoint, e = arc.EndPoint, m = arc.MidPoint;
                    if (c == null || s == null || e == null || m == null) continue;
                    double r = Length(s.X - c.X, s.Y - c.Y);
                    // A corner is a quarter arc: its chord is the radius times √2 ...
                    if (r <= 0 || Math.Abs(Length(e.X - s.X, e.Y - s.Y) - r * Math.Sqrt(2)) > QuarterTolerance) continue;
                    // ... bulging away from the middle of the view.
                    double ox = m.X - c.X, oy = m.Y - c.Y;
                    if (ox * (c.X - cx) + oy * (c.Y - cy) <= 0) continue;
                    if (!done.Add(Math.Round(r / view.Scale * 10.0, 1))) continue;
                    double ol = Length(ox, oy);
                    Point2d tp = tg.CreatePoint2d(m.X + ox / ol * CornerTextOffsetCm, m.Y + oy / ol * CornerTextOffsetCm);
                    RadiusGeneralDimension rd = sheet.DrawingDimensions.GeneralDimensions.AddRadius(
                        tp, sheet.CreateGeometryIntent(arc), false, false, true);
                    rd.Precision = DrawingPreferences.PrecisionOr(1);
                }
                catch (Exception) { /* Radius dimension cannot be placed — ignore */ }
            }
        }

        private static double Length(double dx, double dy)
        {
            return Math.Sqrt(dx * dx + dy * dy);
        }
    }
}
