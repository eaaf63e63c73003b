using Inventor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BrareTro.Backend.AutoDrawing
{
    public static partial class SheetMetalDrawingBuilder
    {
        // hole table of the view; when it lists fewer rows than expected holes, circular cuts
        // and then centremarks are taken in as well
        static HoleTable AddHoleTable(Application app, Sheet sheet, DrawingView view,
                                      bool circularCuts, int expectedHoles, out bool fromMarks)
        {
            fromMarks = false;
            // Without the origin indicator no table is added and null is returned.
            if (!AddViewOriginIndicator(app, sheet, view)) return null;
            var tg  = app.TransientGeometry;
            // This position is provisional; the table is moved once its rows, and so its size, are
            // known.
            var ht  = sheet.HoleTables.Add(view, tg.CreatePoint2d(sheet.Width - 1, sheet.Height - 2), System.Type.Missing, System.Type.Missing);
            ht.IncludeCircularCuts         = circularCuts;
            ht.IncludeRecoveredPunchCenters = false;
            // HoleTableRows is reread after each include setting changes, so this test sees the
            // rows the current settings produce.
            if (!circularCuts && ht.HoleTableRows.Count < expectedHoles)
                ht.IncludeCircularCuts = true;
            // The row count is read again after circular cuts were switched on, so centremarks are
            // only added when the cuts still leave the table short of the expected holes.
            if (!circularCuts && ht.HoleTableRows.Count < expectedHoles)
            {
                // holes still missing: give them centremarks and list those too
                try
                {
                    AddHoleCentermarks(sheet, view);
                    ht.IncludeCentermarks = true;
                    fromMarks = true;
                }
                catch (Exception) { }
            }
            if (ht.HoleTableRows.Count == 0)
            {
                // The origin indicator added for this table goes as well, and null tells the
                // caller that no table exists.
                ht.Delete();          // nothing to list
                try
                {
                    if (view.HasOriginIndicator)
                        view.OriginIndicator.Delete();   // and no origin indicator either
                }
                catch { }
                return null;
            }
            // match the drawing's length units with two decimals
            try
            {
                var units = ((DrawingDocument)sheet.Parent).UnitsOfMeasure.LengthUnits;
                foreach (HoleTableColumn col in ht.HoleTableColumns)
                    if (col.PropertyType == default(HolePropertyEnum)
                        && col.UnitsFormatting.Units != units)
                    {
                        col.UnitsFormatting.Units     = units;
                        col.UnitsFormatting.Precision = CustomPropertyPrecisionEnum.kTwoDecimalPlacesPrecision;
                    }
            }
            catch { }
            // top right corner of the drawing area
            var range = ht.RangeBox;
            double right = sheet.Width - AutoDrawingService.FrameLeftCm(sheet) - LazerRowSpacing;
            double top = AutoDrawingService.ContentTopCm(sheet) - LazerRowSpacing;
            var pos = ht.Position;
            // Position and RangeBox are not the same point, so the table is moved by the gap
            // between its box corner and the target. For example, a target right of 40 and a box
            // right of 38 shift it 2 to the right.
            ht.Position = tg.CreatePoint2d(pos.X + (right - range.MaxPoint.X),
                                            pos.Y + (top - range.MaxPoint.Y));
            return ht;
        }

        /// <summary>Removes a hole table whose content is rejected.</summary>
        static void DeleteTable(HoleTable table, DrawingView view)
        {
            try { table.Delete(); } catch (Exception) { }
            try { if (view.HasOriginIndicator) view.OriginIndicator.Delete(); } catch { }
        }

        /// <summary>Puts a further table below the previous one, or to its left when it would
        /// run into the title block or the bottom of the usable area.</summary>
        static void PlaceTableBeside(Application app, Sheet sheet, HoleTable table,
                                      HoleTable previous)
        {
            if (previous == null) return;
            var tg = app.TransientGeometry;
            var prev = previous.RangeBox;
            var mine = table.RangeBox;
            double width  = mine.MaxPoint.X - mine.MinPoint.X;
            double height = mine.MaxPoint.Y - mine.MinPoint.Y;
            double gap    = LazerRowSpacing;

            double targetMaxX = prev.MaxPoint.X;
            double targetMaxY = prev.MinPoint.Y - gap;
            // above the title block when running down would hit it
            var tb = SheetFit.TitleBlockBox(sheet);
            // The title block limits the table only when the table's X span would overlap it.
            // Otherwise the lower edge of the usable area does.
            double bottom = tb != null && targetMaxX - width < tb.MaxX && targetMaxX > tb.MinX
                ? tb.MaxY + gap : SheetFit.Usable(sheet).MinY;
            // When the table cannot fit below, it goes left of the previous one with the tops
            // aligned. That spot is not checked further.
            if (targetMaxY - height < bottom)
            {
                targetMaxX = prev.MinPoint.X - gap;
                targetMaxY = prev.MaxPoint.Y;
            }

            var pos = table.Position;
            table.Position = tg.CreatePoint2d(pos.X + (targetMaxX - mine.MaxPoint.X),
                                               pos.Y + (targetMaxY - mine.MaxPoint.Y));
        }

        /// <summary>Gives every small full circle in the view a centremark, so the hole table
        /// can list it.</summary>
        static void AddHoleCentermarks(Sheet sheet, DrawingView view)
        {
            // circles larger than this are not holes
            double limit = 0.4 * System.Math.Min(view.Width, view.Height);
            foreach (DrawingCurve c in view.get_DrawingCurves(System.Type.Missing))
            {
                try
                {
                    if (c.ProjectedCurveType != Curve2dTypeEnum.kCircleCurve2d) continue;
                    // A closed circle has no end point, so arcs are skipped here.
                    if (c.EndPoint != null) continue;                                       // not closed
                    if (c.EdgeType == DrawingEdgeTypeEnum.kUnknownEdge) continue;
                    var center = c.CenterPoint;
                    // Skipping circles that already carry a mark keeps a second call from doubling
                    // centremarks.
                    if (center == null || HasCentermarkAt(sheet, center)) continue;
                    var box = c.Evaluator2D.RangeBox;
                    // Half the box width is the radius. For example, a 10 by 6 view gives a limit
                    // of 2.4, so a circle 5 wide is skipped.
                    if (0.5 * (box.MaxPoint.X - box.MinPoint.X) > limit) continue;
                    sheet.Centermarks.Add(
                        sheet.CreateGeometryIntent(c, PointIntentEnum.kCenterPointIntent),
                        true, true);
                }
                catch (Exception) { }
            }
        }

        static bool HasCentermarkAt(Sheet sheet, Point2d p)
        {
            foreach (Centermark m in sheet.Centermarks)
                try
                {
                    var q = m.Position;
                    // Positions within 0.002 in both X and Y count as the same mark.
                    if (System.Math.Abs(q.X - p.X) < 0.002 && System.Math.Abs(q.Y - p.Y) < 0.002)
                        return true;
                }
                catch { }
            return false;
        }

        /// <summary>How far a bend reaches: twice the largest bend radius plus the sheet
        /// thickness.</summary>
        static double BendReachCm(SheetMetalComponentDefinition smcd)
        {
            double thickness = 0.0, radius = 0.0;
            try
            {
                thickness = smcd.Thickness.ModelValue;
                foreach (Bend b in smcd.Bends)
                    try { radius = System.Math.Max(radius, ((Cylinder)b.FrontFaces[1].Geometry).Radius); }
                    catch { }
            }
            catch { }
            // A failed read leaves its value at zero. For example, radius 0.2 and thickness 0.1
            // give 0.6. The radius comes from the first front face of each bend, since the
            // collection is indexed from 1.
            return 2.0 * (radius + thickness);
        }

        /// <summary>Dimensions the legs of a sheet metal profile view, the sheet thickness at
        /// the shortest free leg and the overall width and height.</summary>
        static void AddProfileDimensions(Application app, Sheet sheet, DrawingView view, bool thickness = true)
            => PlaceProfileDimensions(app, sheet, view, draw: true, thickness: thickness);

        /// <summary>The side rows the profile dimensioning stacks above, below, left and right
        /// of the view, counted without adding any dimension.</summary>
        static (int above, int below, int left, int right) ProfileRows(Application app, Sheet sheet, DrawingView view)
        {
            // When counting fails, two rows above and one to the right are assumed.
            try { return PlaceProfileDimensions(app, sheet, view, draw: false); }
            catch (Exception) { return (2, 0, 0, 1); }
        }

        static (int above, int below, int left, int right) PlaceProfileDimensions(
            Application app, Sheet sheet, DrawingView view, bool draw, bool thickness = true)
        {
            var tg = app.TransientGeometry;
            var gd = sheet.DrawingDimensions.GeneralDimensions;
            var rows = (above: 0, below: 0, left: 0, right: 0);
            double tS = 0.0, brS = 0.0;
            try
            {
                var smcd = (SheetMetalComponentDefinition)((PartDocument)view.ReferencedDocumentDescriptor.ReferencedDocument)
                                                            .ComponentDefinition;
                tS = smcd.Thickness.ModelValue * view.Scale;                     // sheet thickness, sheet cm
                foreach (Bend b in smcd.Bends)
                    try { brS = System.Math.Max(brS, ((Cylinder)b.FrontFaces[1].Geometry).Radius * view.Scale); }
                    catch { }
            }
            catch (Exception) { }
            // Zero thickness, from a failed read or a part that is not sheet metal, ends here with
            // all counts zero, without the extra overall rows added later.
            if (tS <= 0.0) return rows;

            // straight lines of the profile, and every curve end for the overall dimensions
            var lines = new List<ProfileLine>();
            var ends = new List<Tuple<DrawingCurve, Point2d, PointIntentEnum>>();
            foreach (DrawingCurve item in view.get_DrawingCurves(System.Type.Missing))
            {
                Point2d es = null, ee = null;
                try { es = item.StartPoint; ee = item.EndPoint; } catch { }
                // Full circles have no end point and add no ends, so they never set the overall
                // extent.
                if (es != null && ee != null)
                {
                    ends.Add(Tuple.Create(item, es, PointIntentEnum.kStartPointIntent));
                    ends.Add(Tuple.Create(item, ee, PointIntentEnum.kEndPointIntent));
                }
                // bend lines are not part of the outline
                if (!IsBendCurve(item) && ShaftDrawingBuilder.TryGetLine(item, out var a, out var b))
                    lines.Add(new ProfileLine { Curve = item, A = a, B = b });
            }

            // one straight run can be split over several DrawingCurves; join the pieces
            lines = JoinBrokenLines(lines, ends, System.Math.Max(0.003, ThicknessNoteBottomCm * tS), tg);

            // long runs only; the short faces are leg ends
            var runs = lines.Where(l => l.Length > 1.5 * tS).ToList();

            // the two wide faces of a leg run parallel, one thickness apart; the pair marks a leg
            var legs = new List<ProfileLeg>();
            var used = new HashSet<ProfileLine>();
            // Longest runs claim partners first. Among parallel runs about one thickness away, the
            // one closest in length is taken, and used keeps every line in at most one leg.
            foreach (var a in runs.OrderByDescending(x => x.Length))
            {
                if (used.Contains(a)) continue;
                var b = runs.Where(m => m != a && !used.Contains(m)
                                         && System.Math.Abs(a.Dx * m.Dy - a.Dy * m.Dx) < 0.001
                                         && System.Math.Abs(PerpDistance(a, m.Mid(tg)) - tS) < LazerTextSize * tS)
                            .OrderBy(m => System.Math.Abs(m.Length - a.Length)).FirstOrDefault();
                if (b != null) { used.Add(a); used.Add(b); legs.Add(new ProfileLeg { L1 = a, L2 = b }); }
            }
            // Fewer than two legs also returns all zeros, since no bend can be found between them.
            if (legs.Count < 2) return rows;

            // legs that are not parallel and whose ends lie within a bend's reach of each other
            // are joined by that bend
            double reach = 2.0 * (brS + tS) + SlotChordTolerance;
            // Both orders of each pair are visited, so a neighbour is recorded on both legs.
            foreach (var a in legs)
            foreach (var b in legs)
                if (a != b && System.Math.Abs(a.Dx * b.Dy - a.Dy * b.Dx) > 0.001)
                    if (a.Ends.Min(e => b.Ends.Min(f => Dist(e, f))) < reach)
                        a.Neighbours.Add(b);

            // a leg with a single neighbour ends in a face about one thickness long
            foreach (var a in legs.Where(x => x.Neighbours.Count == 1))
            {
                var b = a.Neighbours[0];
                {
                    var far = FarthestEnd(a, b);
                    // The end face is a short line about one thickness long within 1.5 thicknesses
                    // of the free end. The nearest one wins, and EndFace stays null when none
                    // fits.
                    a.EndFace = lines.Where(l => l.Length < 1.5 * tS                 // short face
                                                  && System.Math.Abs(l.Length - tS) < ChamferNoteOutCm * tS     // about one thickness
                                                  && Dist(l.Mid(tg), far) < 1.5 * tS)
                                     .OrderBy(l => Dist(l.Mid(tg), far)).FirstOrDefault();
                }
            }

            foreach (var a in legs)
            foreach (var b in a.Neighbours)
            {
                // Sharps are stored on both legs, so a pair already found from the other side is
                // skipped.
                if (a.Sharps.ContainsKey(b)) continue;
                // the outer faces of both legs meet in the virtual sharp
                var oa = Outer(a, FarthestEnd(b, a));
                var ob = Outer(b, FarthestEnd(a, b));
                var x = Intersect(tg, oa, ob);
                if (x == null) continue;
                try
                {
                    var gi = sheet.CreateGeometryIntent(oa.Curve, ob.Curve);
                    a.Sharps[b] = gi; b.Sharps[a] = gi;
                    a.SharpPoints[b] = x; b.SharpPoints[a] = x;
                }
                catch (Exception) { }
            }

            double cx = AutoDrawingService.MidX(view), cy = AutoDrawingService.MidY(view);
            var created = new List<LinearGeneralDimension>();   // leg dimensions, checked against the overall ones
            double top = view.Top, bot = view.Top - view.Height;
            double left = view.Left, right = view.Left + view.Width;

            // rows stacked outward from each view edge
            var stacks = new[]
            {
                new SideRows(),                                          // above the top edge
                new SideRows(),                                          // below the bottom edge
                new SideRows(),                                          // left of the left edge
                new SideRows(),                                          // right of the right edge
            };
            // Shortest legs go first, so they take the rows nearest the view and longer dimensions
            // stack outside them.
            foreach (var leg in legs.OrderBy(l => l.L1.Length))
            {
                GeometryIntent p1 = null, p2 = null;
                Point2d bp1 = null, bp2 = null;
                var sh = leg.Sharps.ToList();
                // Two sharps give a dimension between bends, and one sharp plus an end face
                // measures a free leg to its tip. Any other leg is left without a dimension.
                if (sh.Count == 2)
                {
                    p1 = sh[0].Value; bp1 = leg.SharpPoints[sh[0].Key];
                    p2 = sh[1].Value; bp2 = leg.SharpPoints[sh[1].Key];
                }
                else if (sh.Count == 1 && leg.EndFace != null)
                {
                    p1 = sh[0].Value; bp1 = leg.SharpPoints[sh[0].Key];
                    p2 = sheet.CreateGeometryIntent(leg.EndFace.Curve, PointIntentEnum.kMidPointIntent);
                    bp2 = leg.EndFace.Mid(tg);
                }
                if (p1 == null || p2 == null) continue;
                // normal of the leg, turned to point away from the view centre
                double nx = -leg.Dy, ny = leg.Dx;
                double ox = 0.5 * (bp1.X + bp2.X), oy = 0.5 * (bp1.Y + bp2.Y);
                // Flipped so the dimension lands on the side of the leg facing away from the view
                // centre.
                if ((ox - cx) * nx + (oy - cy) * ny < 0.0) { nx = -nx; ny = -ny; }
                bool horz = System.Math.Abs(leg.Dy) < 0.001, vert = System.Math.Abs(leg.Dx) < 0.001;
                DimensionTypeEnum type;
                Point2d tp;
                if (horz)
                {
                    type = DimensionTypeEnum.kHorizontalDimensionType;
                    tp = ny > 0.0 ? tg.CreatePoint2d(ox, top + stacks[0].Take(bp1.X, bp2.X))
                                  : tg.CreatePoint2d(ox, bot - stacks[1].Take(bp1.X, bp2.X));
                }
                else if (vert)
                {
                    type = DimensionTypeEnum.kVerticalDimensionType;
                    tp = nx > 0.0 ? tg.CreatePoint2d(right + stacks[3].Take(bp1.Y, bp2.Y), oy)
                                  : tg.CreatePoint2d(left - stacks[2].Take(bp1.Y, bp2.Y), oy);
                }
                else
                {
                    type = DimensionTypeEnum.kAlignedDimensionType;
                    // Aligned dimensions sit 0.6 off the leg along the outward normal and take no
                    // row.
                    tp   = tg.CreatePoint2d(ox + nx * 0.6, oy + ny * 0.6);
                }
                // The row is taken from the stack before this check, so the counting pass reserves
                // exactly the rows the drawing pass fills, and ProfileRows matches what
                // AddProfileDimensions later places.
                if (!draw) continue;
                try { created.Add(gd.AddLinear(tp, p1, p2, type)); }
                catch (Exception) { }
            }

            // the sheet thickness across the end face of the shortest free leg
            var tip = legs.Where(l => l.EndFace != null && l.Neighbours.Count == 1)
                          .OrderBy(l => l.L1.Length).FirstOrDefault();
            if (tip != null && thickness)
            {
                try
                {
                    // v is the bend side of the leg (its sharp, or else an end of its neighbour)
                    // and far the free end, so (vx, vy) points out along the leg and the text goes
                    // off that end.
                    var far = FarthestEnd(tip, tip.Neighbours[0]);
                    var v   = tip.SharpPoints.Values.FirstOrDefault() ?? tip.Neighbours[0].Ends.First();
                    double vx = far.X - v.X, vy = far.Y - v.Y, vl = System.Math.Sqrt(vx * vx + vy * vy);
                    // the end-face point nearest to the given face line
                    GeometryIntent Pt(ProfileLine ln) => sheet.CreateGeometryIntent(tip.EndFace.Curve,
                        PerpDistance(ln, tip.EndFace.A) <= PerpDistance(ln, tip.EndFace.B)
                            ? PointIntentEnum.kStartPointIntent : PointIntentEnum.kEndPointIntent);
                    // The thickness runs across the leg, so a horizontal leg gets a vertical
                    // dimension and a vertical leg a horizontal one.
                    var type = System.Math.Abs(tip.Dy) < 0.001 ? DimensionTypeEnum.kVerticalDimensionType
                             : System.Math.Abs(tip.Dx) < 0.001 ? DimensionTypeEnum.kHorizontalDimensionType
                             : DimensionTypeEnum.kAlignedDimensionType;
                    var c = tip.EndFace.Mid(tg);
                    if (vl > 1e-9)
                    {
                        // The face ends nearest the free end give the span used to take the row
                        // for the thickness.
                        var a = Dist(tip.L1.A, far) <= Dist(tip.L1.B, far) ? tip.L1.A : tip.L1.B;
                        var b = Dist(tip.L2.A, far) <= Dist(tip.L2.B, far) ? tip.L2.A : tip.L2.B;
                        Point2d tp;
                        if (type == DimensionTypeEnum.kVerticalDimensionType)
                            tp = vx > 0.0 ? tg.CreatePoint2d(right + stacks[3].Take(a.Y, b.Y), c.Y)
                                          : tg.CreatePoint2d(left - stacks[2].Take(a.Y, b.Y), c.Y);
                        else if (type == DimensionTypeEnum.kHorizontalDimensionType)
                            tp = vy > 0.0 ? tg.CreatePoint2d(c.X, top + stacks[0].Take(a.X, b.X))
                                          : tg.CreatePoint2d(c.X, bot - stacks[1].Take(a.X, b.X));
                        else
                            tp   = tg.CreatePoint2d(c.X + vx / vl * 0.6, c.Y + vy / vl * 0.6);
                        if (draw)
                        {
                            var d = gd.AddLinear(tp, Pt(tip.L1), Pt(tip.L2), type);
                            bool inside = type == DimensionTypeEnum.kVerticalDimensionType ? c.Y < cy : c.X < cx;
                            // The text is pushed according to the side of the view centre on which
                            // the end face lies.
                            AutoDrawingService.PushTextOutside(d, inside);
                        }
                    }
                }
                catch (Exception) { }
            }

            // Above and right each get one extra row for the overall width and height, which go at
            // Beyond of those stacks. The counts are the same in both passes because the overall
            // dimensions come only after this point.
            var aboveCount = stacks[0].Count + 1;
            var belowCount = stacks[1].Count;
            var leftCount  = stacks[2].Count;
            var rightCount = stacks[3].Count + 1;

            if (!draw) return (aboveCount, belowCount, leftCount, rightCount);
            if (ends.Count == 0) return (aboveCount, belowCount, leftCount, rightCount);
            // the extreme curve ends in X and Y
            var oH = ends.OrderBy(e => e.Item2.X).First();
            var qH = ends.OrderByDescending(e => e.Item2.X).First();
            var oV = ends.OrderBy(e => e.Item2.Y).First();
            var qV = ends.OrderByDescending(e => e.Item2.Y).First();

            // overall width above the view, dropped when a leg already gives it
            try
            {
                var d = gd.AddLinear(tg.CreatePoint2d(cx, top + stacks[0].Beyond),
                    sheet.CreateGeometryIntent(oH.Item1, oH.Item3),
                    sheet.CreateGeometryIntent(qH.Item1, qH.Item3),
                    DimensionTypeEnum.kHorizontalDimensionType);
                // A leg of the same type within 0.01 of this value counts as a repeat.
                if (RepeatsLeg(created, d.ModelValue, DimensionTypeEnum.kHorizontalDimensionType))
                    d.Delete();
            }
            catch (Exception) { }

            // overall height right of the view, dropped when a leg already gives it
            try
            {
                var d = gd.AddLinear(tg.CreatePoint2d(right + stacks[3].Beyond, cy),
                    sheet.CreateGeometryIntent(oV.Item1, oV.Item3),
                    sheet.CreateGeometryIntent(qV.Item1, qV.Item3),
                    DimensionTypeEnum.kVerticalDimensionType);
                if (RepeatsLeg(created, d.ModelValue, DimensionTypeEnum.kVerticalDimensionType))
                    d.Delete();
            }
            catch (Exception) { }

            return (aboveCount, belowCount, leftCount, rightCount);
        }

        /// <summary>Whether a leg dimension of the same type already shows the same model value.</summary>
        static bool RepeatsLeg(List<LinearGeneralDimension> legs, double modelValue, DimensionTypeEnum type)
        {
            foreach (var o in legs)
                try
                {
                    if (o.DimensionType == type && System.Math.Abs(o.ModelValue - modelValue) < 0.01)
                        return true;
                }
                catch { }
            return false;
        }
    }
}
