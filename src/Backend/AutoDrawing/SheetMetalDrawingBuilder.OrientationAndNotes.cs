/*
 * Handles the layout details of automatic part drawings: it counts holes, places a view's origin
 * indicator, adds bend dimensions, bend notes and chamfer notes, and picks the view direction and
 * camera for a part. Most helpers read a view's DrawingCurves and work in sheet coordinates,
 * swallowing per-curve failures so one odd curve does not stop the pass. Origin placement tries a
 * symmetric centre first and falls back to a line corner. The chamfer pass shares state across
 * calls through the class's static fields `_usedChamferCurves` and `excludedChamferEdges`, which
 * are not cleared here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Inventor;

namespace BrareTro.Backend.AutoDrawing
{
    public static partial class SheetMetalDrawingBuilder
    {
        /// <summary>
        /// Counts distinct hole centres in a view; thread edges and plain full circles feed the
        /// same centre list. For example, a thread edge centred at (1.000, 2.000) and a hole circle
        /// at (1.001, 2.000) are 0.001 apart, under 0.002, so they count as one hole.
        /// </summary>
        private static int CountUniqueHoles(Inventor.DrawingView view, double tolerance = 0.0001)
        {
            if (view == null) return 0;
            List<Point2d> uniqueCenters = new List<Point2d>();
            int holeCount = 0;
            Inventor.TransientGeometry tg = DrawingApp.Current.TransientGeometry;

            foreach (Inventor.DrawingCurve dc in view.get_DrawingCurves(System.Type.Missing))
            {
                // Thread edges: the circle's centre, or else the middle of the range box.
                if (dc.EdgeType == Inventor.DrawingEdgeTypeEnum.kThreadEdge)
                {
                    try
                    {
                        Inventor.Box2d rb = dc.Evaluator2D.RangeBox;
                        // Non-circular thread edges use the rounded middle of their range box as
                        // the centre.
                        Inventor.Point2d threadCentre = dc.ProjectedCurveType == Inventor.Curve2dTypeEnum.kCircleCurve2d
                            ? dc.CenterPoint
                            : tg.CreatePoint2d(Math.Round((rb.MinPoint.X + rb.MaxPoint.X) / 2.0, 3),
                                               Math.Round((rb.MinPoint.Y + rb.MaxPoint.Y) / 2.0, 3));
                        if (!uniqueCenters.Any(p => Math.Abs(p.X - threadCentre.X) < 0.002 && Math.Abs(p.Y - threadCentre.Y) < 0.002))
                        {
                            uniqueCenters.Add(threadCentre);
                            holeCount++;
                        }
                        // Skips the circle test below so a thread edge that worked is never
                        // counted twice; if anything above threw, the curve falls through to the
                        // circle test instead.
                        continue;
                    }
                    catch { }
                }
                if (dc.ProjectedCurveType != Inventor.Curve2dTypeEnum.kCircleCurve2d) continue;
                Inventor.Point2d center = dc.CenterPoint;
                // A full circle has no end point.
                if (center == null || dc.EndPoint != null) continue;
                // The match radius is never below 0.002, so the default tolerance of 0.0001 has no
                // effect and only larger values widen it.
                if (uniqueCenters.Any(p => Math.Abs(p.X - center.X) < Math.Max(tolerance, 0.002) && Math.Abs(p.Y - center.Y) < Math.Max(tolerance, 0.002))) continue;
                uniqueCenters.Add(center);
                holeCount++;
            }
            return holeCount;
        }

        /// <summary>
        /// Returns false when no vertical or no horizontal line is found, or when the corner cannot
        /// be computed; true once the indicator is created or moved.
        /// </summary>
        private static bool AddViewOriginIndicator(Inventor.Application app, Inventor.Sheet sheet, Inventor.DrawingView view)
        {
            double lowestX = double.MaxValue;
            double lowestYatX = double.MaxValue;
            Inventor.DrawingCurve verticalLine = null;
            Inventor.DrawingCurve horizontalLine = null;

            // Leftmost vertical and lowest horizontal line of the view, sketched curves excluded.
            foreach (Inventor.DrawingCurve curve in view.get_DrawingCurves(System.Type.Missing))
            {
                Inventor.Curve2dTypeEnum curveType = curve.ProjectedCurveType;
                if (AutoDrawingService.IsSketched(curve)) continue;
                if (curveType != Inventor.Curve2dTypeEnum.kLineSegmentCurve2d
                    && curveType != Inventor.Curve2dTypeEnum.kLineCurve2d)
                    continue;

                if (!AutoDrawingService.TryCurveEnds(curve, out Inventor.Point2d start, out Inventor.Point2d end)) continue;
                bool isVerticalLine = Math.Abs(end.X - start.X) < 0.001;
                bool isHorizontalLine = Math.Abs(end.Y - start.Y) < 0.001;

                // The vertical line with the smallest mid X and the horizontal line with the
                // smallest mid Y win, giving the left edge and the bottom edge; a line counted as
                // vertical is never also tested as horizontal.
                if (isVerticalLine)
                {
                    double midX = (start.X + end.X) / 2.0;
                    if (midX < lowestX)
                    {
                        lowestX = midX;
                        verticalLine = curve;
                    }
                }
                else if (isHorizontalLine)
                {
                    double midY = (start.Y + end.Y) / 2.0;
                    if (midY < lowestYatX)
                    {
                        lowestYatX = midY;
                        horizontalLine = curve;
                    }
                }
            }

            if (verticalLine == null || horizontalLine == null)
                return false;

            // A symmetric part gets its origin on the symmetry centre, and that placement takes
            // priority over the corner.
            if (TryOriginOnSymmetryAxis(sheet, view, horizontalLine))
                return true;

            try
            {
                // The indicator is attached to an end point of the left vertical line and then
                // shifted to the corner by relative offsets.
                Inventor.GeometryIntent originXAlong = sheet.CreateGeometryIntent(verticalLine, Inventor.PointIntentEnum.kEndPointIntent);
                Inventor.Point2d originPoint = originXAlong.PointOnSheet;
                
                // Segments is a 1-based collection, so [1] is the first segment; the cast throws
                // for non-segment geometry, and the catch turns that into false.
                Inventor.LineSegment2d vertLineSeg = (Inventor.LineSegment2d)verticalLine.Segments[1].Geometry;
                Inventor.LineSegment2d horzLineSeg = (Inventor.LineSegment2d)horizontalLine.Segments[1].Geometry;
                
                Inventor.Line2d vertLine = app.TransientGeometry.CreateLine2d(vertLineSeg.StartPoint, vertLineSeg.Direction);
                Inventor.Line2d horzLine = app.TransientGeometry.CreateLine2d(horzLineSeg.StartPoint, horzLineSeg.Direction);
                // Intersecting the unbounded lines through both segments finds the corner even
                // when the two edges do not actually touch.
                Inventor.ObjectsEnumerator intersect = vertLine.IntersectWithCurve(horzLine, 0.001);
                
                if (intersect == null || intersect.Count == 0)
                    return false;
                
                Inventor.Point2d intersectionPoint = (Inventor.Point2d)intersect[1];
                Inventor.Vector2d displacement = originPoint.VectorTo(intersectionPoint);
                
                if (!view.HasOriginIndicator)
                {
                    view.CreateOriginIndicator(originXAlong);
                }
                else
                {
                    view.OriginIndicator.Intent = originXAlong;
                }
                // Relative offsets are divided by the view scale to turn sheet distances into
                // model distances; for example, a 2 cm offset on the sheet at scale 0.5 becomes 4.
                view.OriginIndicator.RelativeX = displacement.X / view.Scale;
                view.OriginIndicator.RelativeY = displacement.Y / view.Scale;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Tests mirror symmetry of the view's curve points about the centre of their bounding box
        /// and, when either symmetry holds, puts the origin there.
        /// </summary>
        private static bool TryOriginOnSymmetryAxis(
            Inventor.Sheet sheet,
            Inventor.DrawingView view,
            Inventor.DrawingCurve bottomCurve)
        {
            try
            {
                List<Inventor.Point2d> pts = new List<Inventor.Point2d>();
                double lowestX = double.MaxValue;
                double largestX = double.MinValue;
                double lowestY = double.MaxValue;
                double largestY = double.MinValue;

                foreach (Inventor.DrawingCurve curve in view.get_DrawingCurves(System.Type.Missing))
                {
                    try
                    {
                        // Circle centres join the point set but do not widen the bounds, which
                        // come only from curves that have both end points.
                        if (curve.ProjectedCurveType == Inventor.Curve2dTypeEnum.kCircleCurve2d)
                        {
                            pts.Add(curve.CenterPoint);
                            continue;
                        }

                        Inventor.Point2d a = curve.StartPoint;
                        Inventor.Point2d b = curve.EndPoint;
                        if (a == null || b == null)
                            continue;

                        pts.Add(a);
                        pts.Add(b);
                        lowestX = Math.Min(lowestX, Math.Min(a.X, b.X));
                        largestX = Math.Max(largestX, Math.Max(a.X, b.X));
                        lowestY = Math.Min(lowestY, Math.Min(a.Y, b.Y));
                        largestY = Math.Max(largestY, Math.Max(a.Y, b.Y));
                    }
                    catch { }
                }

                // Requires at least four points and a nonzero extent in both X and Y, otherwise
                // the centre is meaningless.
                if (pts.Count < 4 || lowestX >= largestX || lowestY >= largestY)
                    return false;

                double xc = 0.5 * (lowestX + largestX);
                double yc = 0.5 * (lowestY + largestY);
                // Every point needs a partner mirrored across x = xc; for example, with X bounds 0
                // to 10, xc is 5 and the point (2, 1) needs a point near (8, 1). This check takes
                // time proportional to the square of the point count.
                bool lrSymmetrical = pts.All(p => pts.Any(q =>
                    Math.Abs(q.X - (2 * xc - p.X)) < SlotRadiusTolerance &&
                    Math.Abs(q.Y - p.Y) < SlotRadiusTolerance));
                bool udSymmetrical = pts.All(p => pts.Any(q =>
                    Math.Abs(q.Y - (2 * yc - p.Y)) < SlotRadiusTolerance &&
                    Math.Abs(q.X - p.X) < SlotRadiusTolerance));
                if (!lrSymmetrical && !udSymmetrical)
                    return false;

                Inventor.GeometryIntent originXAlong = sheet.CreateGeometryIntent(
                    bottomCurve, Inventor.PointIntentEnum.kEndPointIntent);
                Inventor.Point2d originPoint = originXAlong.PointOnSheet;
                if (!view.HasOriginIndicator)
                    view.CreateOriginIndicator(originXAlong);
                else
                    view.OriginIndicator.Intent = originXAlong;
                // On a symmetric axis the origin goes to the centre, and on the other axis to the
                // minimum bound; the offsets are measured from the intent point and scaled to
                // model units.
                view.OriginIndicator.RelativeX = ((lrSymmetrical ? xc : lowestX) - originPoint.X) / view.Scale;
                view.OriginIndicator.RelativeY = ((udSymmetrical ? yc : lowestY) - originPoint.Y) / view.Scale;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Whether the flat pattern has bend lines running horizontally and/or vertically.
        /// </summary>
        private static (bool left, bool table) BendChainSides(Inventor.DrawingView flat)
        {
            // The first tuple item reports horizontal bend lines and the second reports vertical
            // ones; a null view gives (false, false).
            bool horizontal = false, vertical = false;
            if (flat == null) return (false, false);
            foreach (Inventor.DrawingCurve c in flat.get_DrawingCurves(System.Type.Missing))
            {
                try
                {
                    if (c.EdgeType != Inventor.DrawingEdgeTypeEnum.kBendDownEdge &&
                        c.EdgeType != Inventor.DrawingEdgeTypeEnum.kBendUpEdge)
                        continue;
                    // A bend already counted as horizontal is not also tested as vertical.
                    if (IsHorizontal(c)) { horizontal = true; continue; }
                    if (IsVertical(c)) { vertical = true; }
                }
                catch { }
            }
            return (horizontal, vertical);
        }

        /// <summary>
        /// Dimensions only bend-up and bend-down edges, in one chain per direction.
        /// </summary>
        private static void AddBendDimensions(Inventor.Application app, Inventor.Sheet sheet, Inventor.DrawingView view, double offset)
        {
            List<DrawingCurve> curves = view.get_DrawingCurves(System.Type.Missing).Cast<DrawingCurve>().ToList()
                .Where(c => c.EdgeType == DrawingEdgeTypeEnum.kBendDownEdge ||
                            c.EdgeType == DrawingEdgeTypeEnum.kBendUpEdge).ToList();
            if (curves.Count == 0) return;
            List<DrawingCurve> horizontal = curves.Where(IsHorizontal).ToList();
            List<DrawingCurve> vertical = curves.Where(IsVertical).ToList();
            // When vertical bends also exist, the horizontal chain is placed 0.7 further out than
            // the vertical one.
            DimensionChain(app, sheet, view, horizontal, true, vertical.Count > 0 ? offset + 0.7 : offset);
            DimensionChain(app, sheet, view, vertical, false, offset);
        }

        /// <summary>
        /// Adds one note per bend to <paramref name="sheet"/>. A note is tried at each
        /// offset of <see cref="BendNoteSpots"/> until it overlaps no text already on
        /// the sheet; a note without a free spot is deleted. Returns the deleted notes
        /// as "count x text".
        /// </summary>
        private static List<string> AddBendNotes(Inventor.Sheet sheet, Inventor.DrawingView view)
        {
            // Longest bends first.
            List<KeyValuePair<double, Inventor.DrawingCurve>> bends = new List<KeyValuePair<double, Inventor.DrawingCurve>>();
            foreach (Inventor.DrawingCurve c in view.get_DrawingCurves(System.Type.Missing))
            {
                try
                {
                    if (c.EdgeType != DrawingEdgeTypeEnum.kBendDownEdge &&
                        c.EdgeType != DrawingEdgeTypeEnum.kBendUpEdge)
                        continue;
                    // A bend whose ends cannot be read is kept with length 0, so it sorts last.
                    bends.Add(new KeyValuePair<double, Inventor.DrawingCurve>(
                        AutoDrawingService.TryCurveEnds(c, out Inventor.Point2d s, out Inventor.Point2d e) ? Dist(s, e) : 0, c));
                }
                catch { }
            }

            // Dimension texts already on the sheet that a note must not cover.
            List<TextStrip> used = new List<TextStrip>();
            foreach (Inventor.DrawingDimension d in sheet.DrawingDimensions)
            {
                // TextStrip.Level is used on each dimension's text range box; dimensions that
                // throw are left out of the obstacle list.
                try { used.Add(TextStrip.Level(d.Text.RangeBox)); }
                catch { }
            }
            const double gap = 0.1;                // cm of clearance required between notes and other text
            Dictionary<string, int> left = new Dictionary<string, int>();
            List<string> lacking = new List<string>();
            // Longest bends go first, so they claim free spots before shorter ones.
            foreach (KeyValuePair<double, Inventor.DrawingCurve> bend in bends.OrderByDescending(b => b.Key))
            {
                Inventor.DrawingCurve curve = bend.Value;
                try
                {
                    Inventor.BendNote bn = sheet.DrawingNotes.BendNotes.Add(curve);
                    // When the end points cannot be read, the note just added stays at its default
                    // position and is not recorded as an obstacle.
                    if (!AutoDrawingService.TryCurveEnds(curve, out Inventor.Point2d a1, out Inventor.Point2d a2)) continue;
                    double dist = Dist(a1, a2);
                    TextStrip mount = null;
                    if (dist > 0)
                    {
                        // Unit normal of the line, oriented consistently.
                        double nx = -(a2.Y - a1.Y) / dist;
                        double ny = (a2.X - a1.X) / dist;
                        // The normal is flipped so it points downward, or to the left for vertical
                        // lines, giving the same side of every line the same sign.
                        if (ny > 1e-6 || (Math.Abs(ny) <= 1e-6 && nx > 0))
                        { nx = -nx; ny = -ny; }
                        // Unit direction of the line.
                        double ax = (a2.X - a1.X) / dist, ay = (a2.Y - a1.Y) / dist;
                        Inventor.Point2d p0 = bn.Position;
                        double ox = p0.X, oy = p0.Y;
                        TextStrip native = TextStrip.Along(bn.RangeBox, a1, a2);
                        // Each spot is an offset from the note's original position, not from the
                        // last spot tried. For example, a line from (0,0) to (4,0) has dist 4 and
                        // normal (0,-1), so spot (1, 0.25) gives dx = 1 and dy = -BendNoteOffCm.
                        foreach ((int side, double t) in BendNoteSpots)
                        {
                            double dx = side * nx * BendNoteOffCm + t * ax * dist;
                            double dy = side * ny * BendNoteOffCm + t * ay * dist;
                            TextStrip c = native.Moved(dx, dy);
                            // Spots that come within gap of any dimension text or of a note
                            // already placed are skipped; the first free spot wins.
                            if (used.Any(u => u.Hits(c, gap))) continue;
                            Inventor.Point2d p = bn.Position;
                            p.X = ox + dx;
                            p.Y = oy + dy;
                            bn.Position = p;
                            mount = c;
                            break;
                        }
                    }
                    else
                    {
                        // A zero-length bend has no direction, so only its native position is
                        // tested.
                        TextStrip native = TextStrip.Along(bn.RangeBox, a1, a2);
                        if (!used.Any(u => u.Hits(native, gap)))
                            mount = native;
                    }
                    if (mount == null)
                    {
                        string key = bn.Text;
                        bn.Delete();
                        // Counts deleted notes per text, and `lacking` keeps the order in which
                        // each text first failed; for example, two failures of the same text give
                        // "2 x text".
                        if (!left.ContainsKey(key)) { left[key] = 0; lacking.Add(key); }
                        left[key]++;
                    }
                    else
                        used.Add(mount);
                }
                catch (Exception) { }
            }
            return lacking.Select(t => left[t].ToString() + " x " + t).ToList();
        }

        /// <summary>
        /// Picks the view that faces the largest face of the part's bounding box. For example, a
        /// 10×5×1 box gives XY=50, YZ=5 and XZ=10, so the result is front.
        /// </summary>
        private static Inventor.ViewOrientationTypeEnum DetermineBestViewOrientation(Inventor.PartDocument occ)
        {
            Inventor.Box rangeBox = occ.ComponentDefinition.RangeBox;
            
            double dimX = Math.Abs(rangeBox.MaxPoint.X - rangeBox.MinPoint.X);
            double dimY = Math.Abs(rangeBox.MaxPoint.Y - rangeBox.MinPoint.Y);
            double dimZ = Math.Abs(rangeBox.MaxPoint.Z - rangeBox.MinPoint.Z);

            double areaXY = dimX * dimY;
            double areaYZ = dimY * dimZ;
            double areaXZ = dimX * dimZ;
            double maxArea = Math.Max(areaXY, Math.Max(areaYZ, areaXZ));

            double tolerance = 0.000001;

            // Ties within the absolute tolerance favour XY, then YZ, then XZ.
            if (Math.Abs(maxArea - areaXY) < tolerance) return Inventor.ViewOrientationTypeEnum.kFrontViewOrientation;
            else if (Math.Abs(maxArea - areaYZ) < tolerance) return Inventor.ViewOrientationTypeEnum.kRightViewOrientation;
            else return Inventor.ViewOrientationTypeEnum.kTopViewOrientation;
        }

        /// <summary>
        /// Mil when an outward cylindrical face is coaxial with the body centre and its
        /// diameter reaches <see cref="LazerRowSpacing"/> of both dimensions across its
        /// axis; otherwise Plaka.
        /// </summary>
        private static PartSinifi PartTipiniBelirle(Inventor.PartComponentDefinition oPartDef, Inventor.TransientGeometry oTG)
        {
            // Only outward-facing cylinder faces from every body are considered; with none, the
            // part is Plaka.
            List<Inventor.Face> cylFaces = new List<Inventor.Face>();
            foreach (Inventor.SurfaceBody body in oPartDef.SurfaceBodies)
            {
                foreach (Inventor.Face yuz in body.Faces)
                {
                    if (yuz.SurfaceType != Inventor.SurfaceTypeEnum.kCylinderSurface) continue;
                    if (!YuzeyDisaBakiyorMu(yuz, oTG)) continue;
                    cylFaces.Add(yuz);
                }
            }
            if (cylFaces.Count == 0) return PartSinifi.Plaka;
            // Largest faces are tested first, and the first one that passes returns Mil.
            cylFaces = cylFaces.OrderByDescending(f => f.Evaluator.Area).ToList();

            Inventor.Box bb = oPartDef.RangeBox;
            Inventor.Point pBody = oTG.CreatePoint((bb.MinPoint.X + bb.MaxPoint.X) / 2, (bb.MinPoint.Y + bb.MaxPoint.Y) / 2, (bb.MinPoint.Z + bb.MaxPoint.Z) / 2);
            double dx = bb.MaxPoint.X - bb.MinPoint.X, dy = bb.MaxPoint.Y - bb.MinPoint.Y, dz = bb.MaxPoint.Z - bb.MinPoint.Z;
            double coaxialTol = SlotChordTolerance;

            foreach (Inventor.Face lateral in cylFaces)
            {
                Inventor.Cylinder cyl = (Inventor.Cylinder)lateral.Geometry;
                Inventor.UnitVector cylAxis = cyl.AxisVector;
                // Distance of the body centre from the cylinder axis.
                double crossLen = oTG.CreateVector(pBody.X - cyl.BasePoint.X, pBody.Y - cyl.BasePoint.Y, pBody.Z - cyl.BasePoint.Z).CrossProduct(cylAxis.AsVector()).Length;
                if (crossLen > coaxialTol) continue;

                double diameter = cyl.Radius * 2.0;
                // The two dimensions across the axis.
                double absX = Math.Abs(cylAxis.X), absY = Math.Abs(cylAxis.Y), absZ = Math.Abs(cylAxis.Z);
                double crossMin, crossMax;
                // The largest axis component picks the box dimension along the axis, and the other
                // two lie across it. For example, axis (0,0,1) gives dx and dy.
                if (absX >= absY && absX >= absZ) { crossMin = dy; crossMax = dz; }
                else if (absY >= absX && absY >= absZ) { crossMin = dx; crossMax = dz; }
                else { crossMin = dx; crossMax = dy; }
                if (diameter < crossMin * LazerRowSpacing || diameter < crossMax * LazerRowSpacing) continue;

                return PartSinifi.Mil;
            }
            return PartSinifi.Plaka;
        }

        /// <summary>
        /// True when the normal of the cylindrical face points away from its axis,
        /// i.e. the face is an outer face.
        /// </summary>
        private static bool YuzeyDisaBakiyorMu(Inventor.Face oFace, Inventor.TransientGeometry oTG)
        {
            Inventor.Cylinder cyl = (Inventor.Cylinder)oFace.Geometry;
            // Evaluates the face at parameter (0.5, 0.5) for a surface point and its normal.
            double[] param2d = { 0.5, 0.5 };
            double[] point2d = new double[3];
            oFace.Evaluator.GetPointAtParam(ref param2d, ref point2d);
            Inventor.Point pSurface = oTG.CreatePoint(point2d[0], point2d[1], point2d[2]);

            double[] normal2d = new double[3];
            oFace.Evaluator.GetNormal(ref param2d, ref normal2d);
            Inventor.Vector radialVector = oTG.CreateVector(normal2d[0], normal2d[1], normal2d[2]);
            radialVector.ScaleBy(cyl.Radius);

            Inventor.Point pCylEdge = pSurface.Copy();
            // Moving one radius along the normal carries an outward face's point to 2r from the
            // axis, but carries an inward face's point onto the axis, where the parallel line
            // becomes colinear with it.
            pCylEdge.TranslateBy(radialVector);

            Inventor.Line cylAxis = oTG.CreateLine(cyl.BasePoint, cyl.AxisVector.AsVector());
            Inventor.Line parallelLine = oTG.CreateLine(pCylEdge, cyl.AxisVector.AsVector());

            return !parallelLine.get_IsColinearTo(cylAxis, 0.0);
        }

        /// <summary>
        /// The axis of the largest cylindrical face of the first body; Z when there is none.
        /// </summary>
        private static Inventor.Vector DetermineShaftViewDirection(Inventor.PartDocument pdoc, Inventor.TransientGeometry tg)
        {
            // SurfaceBodies is 1-based, so this is the first body.
            Inventor.SurfaceBody mainBody = pdoc.ComponentDefinition.SurfaceBodies[1];

            Inventor.Face largestCylindricalFace = null;
            double maxCylindricalArea = 0.0;

            foreach (Inventor.Face face in mainBody.Faces)
            {
                if (face.SurfaceType == Inventor.SurfaceTypeEnum.kCylinderSurface)
                {
                    double faceArea = face.Evaluator.Area;
                    // The strict comparison keeps the first of equal-area faces, and faces with
                    // zero area are never chosen.
                    if (faceArea > maxCylindricalArea)
                    {
                        maxCylindricalArea = faceArea;
                        largestCylindricalFace = face;
                    }
                }
            }

            if (largestCylindricalFace == null)
            {
                return tg.CreateVector(0.0, 0.0, 1.0);
            }

            Inventor.Cylinder cylinder = largestCylindricalFace.Geometry as Inventor.Cylinder;
            if (cylinder == null)
            {
                return tg.CreateVector(0.0, 0.0, 1.0);
            }

            // A new vector is built from the axis components rather than returning the axis
            // object.
            return tg.CreateVector(cylinder.AxisVector.X, cylinder.AxisVector.Y, cylinder.AxisVector.Z);
        }

        /// <summary>
        /// For non-shaft parts: the view direction along the smallest dimension (largest projected area).
        /// </summary>
        private static Inventor.Vector DetermineBestPlateViewDirection(Inventor.PartDocument occ, Inventor.TransientGeometry tg)
        {
            Inventor.Box rangeBox = occ.ComponentDefinition.RangeBox;
            
            double dimX = Math.Abs(rangeBox.MaxPoint.X - rangeBox.MinPoint.X);
            double dimY = Math.Abs(rangeBox.MaxPoint.Y - rangeBox.MinPoint.Y);
            double dimZ = Math.Abs(rangeBox.MaxPoint.Z - rangeBox.MinPoint.Z);

            double areaXY = dimX * dimY;
            double areaYZ = dimY * dimZ;
            double areaXZ = dimX * dimZ;

            double maxArea = Math.Max(areaXY, Math.Max(areaYZ, areaXZ));
            double tolerance = 0.000001;

            // The mapping and tie order match DetermineBestViewOrientation: XY gives Z, YZ gives
            // X, and otherwise Y.
            if (Math.Abs(maxArea - areaXY) < tolerance)
            {
                return tg.CreateVector(0.0, 0.0, 1.0);
            }
            else if (Math.Abs(maxArea - areaYZ) < tolerance)
            {
                return tg.CreateVector(1.0, 0.0, 0.0);
            }
            else
            {
                return tg.CreateVector(0.0, 1.0, 0.0);
            }
        }

        /// <summary>
        /// Builds an up vector perpendicular to the view direction by taking the world axis least
        /// aligned with the view and removing its component along the view.
        /// </summary>
        private static Inventor.UnitVector CreateStableUpVector(Inventor.TransientGeometry tg, Inventor.Vector viewDirection)
        {
            // This normalizes the caller's vector in place.
            viewDirection.Normalize();
            double absX = Math.Abs(viewDirection.X);
            double absY = Math.Abs(viewDirection.Y);
            double absZ = Math.Abs(viewDirection.Z);

            Inventor.Vector candidateUp;
            // Choosing the smallest component keeps the candidate far from parallel, so the
            // subtraction never shrinks to nearly zero. For example, view (0,0,1) picks (1,0,0),
            // the dot product is 0, and up stays (1,0,0).
            if (absX <= absY && absX <= absZ)
                candidateUp = tg.CreateVector(1.0, 0.0, 0.0);
            else if (absY <= absX && absY <= absZ)
                candidateUp = tg.CreateVector(0.0, 1.0, 0.0);
            else
                candidateUp = tg.CreateVector(0.0, 0.0, 1.0);

            double dot = candidateUp.DotProduct(viewDirection);
            Inventor.Vector projection = tg.CreateVector(viewDirection.X, viewDirection.Y, viewDirection.Z);
            projection.ScaleBy(dot);

            Inventor.Vector stableUp = candidateUp;
            stableUp.SubtractVector(projection);
            stableUp.Normalize();

            return tg.CreateUnitVector(stableUp.X, stableUp.Y, stableUp.Z);
        }

        /// <summary>
        /// Aims a camera at the centre of the first body's bounding box, looking along the view
        /// direction.
        /// </summary>
        private static Inventor.Camera CreateCamera(Inventor.Application app, Inventor.PartDocument pdoc, Inventor.Vector viewDirection)
        {
            Inventor.TransientGeometry tg = app.TransientGeometry;
            Inventor.Box bounds = pdoc.ComponentDefinition.SurfaceBodies[1].RangeBox;

            Inventor.Point center = tg.CreatePoint(
                (bounds.MinPoint.X + bounds.MaxPoint.X) * 0.5,
                (bounds.MinPoint.Y + bounds.MaxPoint.Y) * 0.5,
                (bounds.MinPoint.Z + bounds.MaxPoint.Z) * 0.5);

            double dimX = bounds.MaxPoint.X - bounds.MinPoint.X;
            double dimY = bounds.MaxPoint.Y - bounds.MinPoint.Y;
            double dimZ = bounds.MaxPoint.Z - bounds.MinPoint.Z;
            double largestExtent = Math.Max(dimX, Math.Max(dimY, dimZ));
            // The eye is placed twice the largest box extent behind the centre. For example, an
            // extent of 10 with direction (0,0,1) puts the eye at the centre minus (0,0,20).
            double distance = largestExtent * 2.0;

            // Normalizes the caller's vector in place before scaling.
            viewDirection.Normalize();
            Inventor.Vector cameraOffset = tg.CreateVector(-viewDirection.X, -viewDirection.Y, -viewDirection.Z);
            cameraOffset.ScaleBy(distance);

            Inventor.Point eye = tg.CreatePoint(center.X + cameraOffset.X, center.Y + cameraOffset.Y, center.Z + cameraOffset.Z);

            Inventor.Camera camera = app.TransientObjects.CreateCamera();
            camera.Eye = eye;
            camera.Target = center;
            camera.UpVector = CreateStableUpVector(tg, viewDirection);

            return camera;
        }

        /// <summary>
        /// Finds chamfer edges in the shape line, chamfer line, line, where the first and last
        /// lines are perpendicular, and adds a chamfer note for each distinct size.
        /// </summary>
        public static void AddChamferNotes(Inventor.DrawingView oView, Inventor.Sheet oSheet)
        {
            _transGeom = DrawingApp.Current.TransientGeometry;

            List<Inventor.DrawingCurve> straightCurves = CollectStraightCurves(oView);
            HashSet<(double, double)> addedKeys = new HashSet<(double, double)>();
            Inventor.Point2d viewCenter = GetViewCenter(oView);

            // Shared with ChamferNoteCorner for the notes placed so far.
            Dictionary<int, int> notesPerSpot = new Dictionary<int, int>();

            // Curves used by earlier chamfers, including ones from earlier calls, are skipped.
            foreach (Inventor.DrawingCurve refCurve in straightCurves)
            {
                if (_usedChamferCurves.Contains(refCurve)) continue;

                if (!TryGetLineEndpoints(refCurve, out Inventor.Point2d refStart, out Inventor.Point2d refEnd))
                    continue;

                if (!IsAxisAligned(refStart, refEnd))
                    continue;

                Inventor.Point2d[] endpoints = { refStart, refEnd };
                foreach (Inventor.Point2d refEndpoint in endpoints)
                {
                    // Takes the first straight curve touching this end point, in the order the
                    // curves were collected.
                    Inventor.DrawingCurve perpCurve = FindConnectedCurve(straightCurves, refCurve, refEndpoint, EndpointMatchTolerance);
                    if (perpCurve == null || _usedChamferCurves.Contains(perpCurve)) continue;

                    if (!TryGetLineEndpoints(perpCurve, out Inventor.Point2d perpStart, out Inventor.Point2d perpEnd))
                        continue;

                    if (GetDistance(perpStart, perpEnd) < MinChamferLineLength)
                        continue;

                    double angleDeg = AngleBetweenLines(refStart, refEnd, perpStart, perpEnd);

                    if (angleDeg < ChamferAngleMinDeg || angleDeg > ChamferAngleMaxDeg)
                        continue;

                    // The chamfer line's other end must connect to a third line that is
                    // perpendicular to the reference line.
                    Inventor.Point2d perpFar = GetFarEndpoint(perpStart, perpEnd, refEndpoint, EndpointMatchTolerance);
                    Inventor.DrawingCurve refFarCurve = FindConnectedCurve(straightCurves, perpCurve, perpFar, EndpointMatchTolerance);
                    if (refFarCurve == null || refFarCurve == refCurve || _usedChamferCurves.Contains(refFarCurve)) continue;

                    if (!TryGetLineEndpoints(refFarCurve, out Inventor.Point2d refFarStart, out Inventor.Point2d refFarEnd))
                        continue;

                    double perpendicularityDeg = Math.Abs(AngleBetweenLines(refStart, refEnd, refFarStart, refFarEnd) - 90.0);
                    if (perpendicularityDeg > PerpendicularToleranceDeg)
                        continue;

                    // The distance runs from the reference end point to where the reference and
                    // far lines would meet. For example, reference (0,0)-(4,0), chamfer
                    // (4,0)-(5,1) and far line (5,1)-(5,3) meet at (5,0), giving distance 1 at
                    // 45°.
                    if (!TryComputeChamferDistance(refStart, refEnd, refFarStart, refFarEnd, refEndpoint, out double viewDistance))
                        continue;

                    double combinedAngle = angleDeg;
                    // Chamfers with the same distance, rounded to 0.01, and angle, rounded to
                    // 0.1°, get only one note.
                    var key = (Math.Round(viewDistance, 2), Math.Round(combinedAngle, 1));
                    bool isNew = addedKeys.Add(key);

                    // The chamfer curve is marked used and its model edge excluded even when it
                    // duplicates an earlier size, so later passes and other views ignore it.
                    _usedChamferCurves.Add(perpCurve);
                    excludedChamferEdges.Add(perpCurve.ModelGeometry);

                    if (!isNew) continue;

                    try
                    {
                        // ChamferNoteCorner receives the shared per-spot counter so notes placed
                        // in this call are taken into account.
                        Inventor.Point2d cornerPos = ChamferNoteCorner(oView, perpStart, perpEnd, viewCenter, notesPerSpot);
                        oSheet.DrawingNotes.ChamferNotes.Add(cornerPos, perpCurve, refCurve);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Keeps only line and line-segment curves, in the view's order.
        /// </summary>
        private static List<Inventor.DrawingCurve> CollectStraightCurves(Inventor.DrawingView oView)
        {
            List<Inventor.DrawingCurve> result = new List<Inventor.DrawingCurve>();
            foreach (Inventor.DrawingCurve dc in oView.get_DrawingCurves(System.Type.Missing))
            {
                if (dc.ProjectedCurveType == Inventor.Curve2dTypeEnum.kLineSegmentCurve2d ||
                    dc.ProjectedCurveType == Inventor.Curve2dTypeEnum.kLineCurve2d)
                    result.Add(dc);
            }
            return result;
        }

        private static bool TryGetLineEndpoints(Inventor.DrawingCurve curve, out Inventor.Point2d start, out Inventor.Point2d end)
        {
            return AutoDrawingService.TryCurveEnds(curve, out start, out end);
        }

        private static double GetDistance(Inventor.Point2d a, Inventor.Point2d b)
        {
            return Math.Sqrt(Math.Pow(b.X - a.X, 2) + Math.Pow(b.Y - a.Y, 2));
        }

        private static bool IsAxisAligned(Inventor.Point2d start, Inventor.Point2d end)
        {
            double dx = end.X - start.X;
            // Atan2 gives -180° to 180°, so its absolute value lies in 0° to 180°: near 0° or 180°
            // counts as horizontal and near 90° as vertical.
            double angleDeg = Math.Abs(Math.Atan2(end.Y - start.Y, dx) * 180.0 / Math.PI);
            bool horizontal = angleDeg < AxisToleranceDeg || angleDeg > (180.0 - AxisToleranceDeg);
            bool vertical = Math.Abs(angleDeg - 90.0) < AxisToleranceDeg;
            return horizontal || vertical;
        }

        /// <summary>
        /// Returns the acute angle, from 0° to 90°, between two lines whatever their direction; a
        /// line shorter than 1e-9 gives 0.
        /// </summary>
        private static double AngleBetweenLines(Inventor.Point2d a1, Inventor.Point2d a2, Inventor.Point2d b1, Inventor.Point2d b2)
        {
            double ax = a2.X - a1.X, ay = a2.Y - a1.Y;
            double bx = b2.X - b1.X, by = b2.Y - b1.Y;
            double dot = ax * bx + ay * by;
            double magA = Math.Sqrt(ax * ax + ay * ay);
            double magB = Math.Sqrt(bx * bx + by * by);
            if (magA < 1e-9 || magB < 1e-9) return 0;
            double cos = dot / (magA * magB);
            // The cosine is clamped because rounding can push it slightly outside -1 to 1, where
            // Acos returns NaN.
            double angle = Math.Acos(Math.Max(-1.0, Math.Min(1.0, cos))) * 180.0 / Math.PI;
            return angle > 90 ? 180.0 - angle : angle;
        }

        private static Inventor.DrawingCurve FindConnectedCurve(
            List<Inventor.DrawingCurve> straightCurves,
            Inventor.DrawingCurve currentCurve,
            Inventor.Point2d atPoint,
            double tolerance)
        {
            foreach (Inventor.DrawingCurve candidate in straightCurves)
            {
                if (candidate == currentCurve) continue;
                if (!TryGetLineEndpoints(candidate, out Inventor.Point2d cStart, out Inventor.Point2d cEnd)) continue;
                if (GetDistance(cStart, atPoint) < tolerance || GetDistance(cEnd, atPoint) < tolerance)
                    return candidate;
            }
            return null;
        }

        private static Inventor.Point2d GetFarEndpoint(
            Inventor.Point2d start, Inventor.Point2d end,
            Inventor.Point2d nearPoint, double tolerance)
        {
            // Returns end when start is near the point, and otherwise start, even if neither end
            // is near.
            return GetDistance(start, nearPoint) < tolerance ? end : start;
        }

        private static bool TryComputeChamferDistance(
            Inventor.Point2d refStart, Inventor.Point2d refEnd,
            Inventor.Point2d perpStart, Inventor.Point2d perpEnd,
            Inventor.Point2d refEndpoint,
            out double distance)
        {
            distance = 0;
            double x1 = refStart.X, y1 = refStart.Y;
            double x2 = refEnd.X, y2 = refEnd.Y;
            double x3 = perpStart.X, y3 = perpStart.Y;
            double x4 = perpEnd.X, y4 = perpEnd.Y;

            // Intersects the infinite lines through two point pairs using determinants;
            // near-parallel lines (denominator under 1e-9) give false.
            double denom = (x1 - x2) * (y3 - y4) - (y1 - y2) * (x3 - x4);
            if (Math.Abs(denom) < 1e-9) return false;

            double px = ((x1 * y2 - y1 * x2) * (x3 - x4) - (x1 - x2) * (x3 * y4 - y3 * x4)) / denom;
            double py = ((x1 * y2 - y1 * x2) * (y3 - y4) - (y1 - y2) * (x3 * y4 - y3 * x4)) / denom;

            distance = Math.Sqrt(Math.Pow(refEndpoint.X - px, 2) + Math.Pow(refEndpoint.Y - py, 2));
            return true;
        }

        private static Inventor.Point2d GetViewCenter(Inventor.DrawingView oView)
        {
            // The Point2d from Position only serves as a holder; its coordinates are replaced by
            // the view's mid X and mid Y.
            Inventor.Point2d center = oView.Position;
            center.X = AutoDrawingService.MidX(oView);
            center.Y = AutoDrawingService.MidY(oView);
            return center;
        }
    }
}
