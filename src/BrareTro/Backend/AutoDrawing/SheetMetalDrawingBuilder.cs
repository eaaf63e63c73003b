using System;
using System.Collections.Generic;
using System.Linq;
using Inventor;
using BrareTro.Ui;

namespace BrareTro.Backend.AutoDrawing
{
    public static partial class SheetMetalDrawingBuilder
    {
        // Extends each line across the real edge pieces lying on it, then keeps only one of several lines covering the same span.
        private static List<ProfileLine> JoinBrokenLines(List<ProfileLine> lines, List<Tuple<DrawingCurve, Point2d, PointIntentEnum>> ends, double eps, TransientGeometry tg)
        {
            var reals = new List<Tuple<Point2d, Point2d>>();
            for (int i = 0; i + 1 < ends.Count; i += 2)
                if (ends[i].Item1 == ends[i + 1].Item1) reals.Add(Tuple.Create(ends[i].Item2, ends[i + 1].Item2));
            var res = new List<ProfileLine>();
            foreach (var l in lines)
            {
                double dx = l.Dx, dy = l.Dy;
                double t0 = 0, t1 = l.Length;
                Func<Point2d, double> par = p => (p.X - l.A.X) * dx + (p.Y - l.A.Y) * dy;
                Func<Point2d, bool> on = p => PerpDistance(l, p) < eps;
                for (int it = 0; it < 64; it++)
                {
                    bool g = false;
                    foreach (var r in reals)
                    {
                        if (!on(r.Item1) || !on(r.Item2)) continue;
                        double pa = par(r.Item1), pb = par(r.Item2);
                        double lo = Math.Min(pa, pb), hi = Math.Max(pa, pb);
                        if (hi > t1 + eps && lo <= t1 + eps) { t1 = hi; g = true; }
                        if (lo < t0 - eps && hi >= t0 - eps) { t0 = lo; g = true; }
                    }
                    if (!g) break;
                }
                res.Add(new ProfileLine
                {
                    Curve = l.Curve,
                    A = tg.CreatePoint2d(l.A.X + t0*dx, l.A.Y + t0*dy),
                    B = tg.CreatePoint2d(l.A.X + t1*dx, l.A.Y + t1*dy),
                    Pieces = l.Length
                });
            }
            // Two parallel pieces are clamped to the exact same line; we leave only one.
            var uni = new List<ProfileLine>();
            foreach (var l in res.OrderByDescending(x => x.Pieces))
                if (uni.FirstOrDefault(k => Math.Abs(k.Dx * l.Dy - k.Dy * l.Dx) < 0.001 && PerpDistance(k, l.A) < eps && PerpDistance(k, l.B) < eps
                    && Math.Abs(Math.Min(Dist(k.A, l.A), Dist(k.A, l.B))) < eps && Math.Abs(Math.Min(Dist(k.B, l.A), Dist(k.B, l.B))) < eps) == null) uni.Add(l);
            return uni;
        }
        private static double PerpDistance(ProfileLine l, Point2d p)
        {
            return Math.Abs((p.X - l.A.X) * (-l.Dy) + (p.Y - l.A.Y) * l.Dx);
        }

        // The farthest end of a leg from the other leg.
        private static Point2d FarthestEnd(ProfileLeg leg, ProfileLeg other)
        {
            return leg.Ends.OrderByDescending(e => other.Ends.Min(f => Dist(e, f))).First();
        }

        // Outer surface: the line of the leg lying farther from the other leg's far end.
        private static ProfileLine Outer(ProfileLeg leg, Point2d otherFarEnd)
        {
            return PerpDistance(leg.L1, otherFarEnd) >= PerpDistance(leg.L2, otherFarEnd) ? leg.L1 : leg.L2;
        }

        private static Point2d Intersect(TransientGeometry tg, ProfileLine p, ProfileLine q)
        {
            double d = p.Dx * q.Dy - p.Dy * q.Dx;
            if (Math.Abs(d) < 1e-9) return null;
            double t = ((q.A.X - p.A.X) * q.Dy - (q.A.Y - p.A.Y) * q.Dx) / d;
            return tg.CreatePoint2d(p.A.X + t * p.Dx, p.A.Y + t * p.Dy);
        }

        private static void AddSheetMetalNotes(DrawingContext ctx, PartDocument pdoc, bool hasBends, DrawingView flat, List<string> unnotedBends)
        {
            TransientGeometry tg = ctx.App.TransientGeometry;
            GeneralNotes gn = ctx.Sheet.DrawingNotes.GeneralNotes;

            // Separate bend notes, stacked upward from the bottom left of the frame in 0.7 cm steps.
            if (unnotedBends != null)
            {
                double y = AutoDrawingService.FrameBottomCm(ctx.Sheet) + ThicknessNoteBottomCm;
                foreach (string desc in unnotedBends)
                {
                    y += 0.7;
                    GeneralNote n = gn.AddFitted(tg.CreatePoint2d(4, 1.5), "<StyleOverride FontSize='0,35'>" + desc + "</StyleOverride>");
                    MoveNoteBox(tg, n, AutoDrawingService.FrameLeftCm(ctx.Sheet) + ThicknessNoteLeftCm, y);
                }
            }

            if (hasBends && flat != null)
            {
                flat.Name = DrawingPreferences.Label("FlatPattern");
                flat.ShowLabel = true;
            }

            if (!ThicknessIsReal(pdoc, pdoc.ComponentDefinition as SheetMetalComponentDefinition))
            {
                ctx.Log?.Invoke(UiLanguage.F("{0}: the sheet metal thickness parameter does not match the part, so no thickness note was written.\r\n", pdoc.DisplayName));
                return;
            }

            // The thickness note always goes at the bottom left of the sheet.
            string formatted = "<StyleOverride FontSize='0,35'>" + DrawingPreferences.LabelXml("Thickness") + " </StyleOverride>" +
                "<StyleOverride FontSize='0,35'><Parameter Resolved='True' ComponentIdentifier='" + pdoc.FullFileName +
                "' Name='Thickness' Precision='" + DrawingPreferences.PrecisionOr(2) + "'></Parameter></StyleOverride>" +
                "<StyleOverride FontSize='0,35'> mm </StyleOverride> ";
            // The note is created with a placeholder text; the formatted text is assigned afterwards.
            GeneralNote note = gn.AddFitted(tg.CreatePoint2d(4, 1.5), " ");
            note.FormattedText = formatted;

            // Put the lower left corner of the note box on the thickness note margin.
            MoveNoteBox(tg, note, AutoDrawingService.FrameLeftCm(ctx.Sheet) + ThicknessNoteLeftCm, AutoDrawingService.FrameBottomCm(ctx.Sheet) + ThicknessNoteBottomCm);
        }

        // Shifts the note so that the left and bottom edges of its range box are at (x, y).
        private static void MoveNoteBox(TransientGeometry tg, GeneralNote note, double x, double y)
        {
            Box2d box = note.RangeBox;
            Point2d pos = note.Position;
            note.Position = tg.CreatePoint2d(pos.X + (x - box.MinPoint.X), pos.Y + (y - box.MinPoint.Y));
        }

        // diameterOffset — offset of the diameter text from the circle, added to the radius.
        // skipDimensioning: whether hole and slot dimensioning should be skipped; center marks are still added.
        private static void ProcessHoleAnnotations(Application app, Sheet sheet, double diameterOffset = 0.6, bool skipDimensioning = false, params DrawingView[] views)
        {
            if (app == null || sheet == null || views == null) throw new ArgumentNullException();
            TransientGeometry tg = app.TransientGeometry;
            HoleThreadNotes htn = sheet.DrawingNotes.HoleThreadNotes;
            foreach (DrawingView view in views)
            {
                if (view == null) continue;

                HashSet<string> holeNoted = new HashSet<string>();
                HashSet<double> dimDone = new HashSet<double>();
                // Free positions of diameter texts — when several texts would land on the same spot,
                // the text is moved down by the row spacing until a free point is found.
                List<Point2d> diameterTexts = new List<Point2d>();
                Point2d FreeTextSpot(double ox, double oy)
                {
                    while (diameterTexts.Any(sc => Math.Abs(sc.X - ox) < 1.2 && Math.Abs(sc.Y - oy) < DiameterTextRowCm)) oy += DiameterTextRowCm;
                    Point2d sp = tg.CreatePoint2d(ox, oy);
                    diameterTexts.Add(sp);
                    return sp;
                }
                List<Point2d> holeCenters = new List<Point2d>();
                foreach (DrawingCurve dc in view.get_DrawingCurves())
                {
                    if (dc.EdgeType == DrawingEdgeTypeEnum.kUnknownEdge && !skipDimensioning)
                    {
                        try
                        {
                            if (dc.Segments.Count == 0) continue;
                            Point2d txtPos = dc.Segments[1].EndPoint;
                            double sOffset = 1.0;
                            Point2d newTxtPos = tg.CreatePoint2d(txtPos.X + sOffset, txtPos.Y + sOffset);
                            HoleThreadNote hnote = htn.Add(newTxtPos, dc, false);
                            // Same text in the same view (e.g. both halves of a split hole circle) — only one note.
                            if (!holeNoted.Add(hnote.Text.FormattedText)) hnote.Delete();

                            // The center is only available directly for circles. For the rest
                            // we take the center of the projected edge's range box.
                            try
                            {
                                if (dc.ProjectedCurveType == Curve2dTypeEnum.kCircleCurve2d)
                                {
                                    holeCenters.Add(dc.CenterPoint);
                                }
                                else
                                {
                                    Box2d b = dc.Evaluator2D.RangeBox;
                                    // Rounded, so that floating point noise does not yield slightly different centers for the same hole.
                                    double ocx = Math.Round((b.MinPoint.X + b.MaxPoint.X) / 2, 3);
                                    double ocy = Math.Round((b.MinPoint.Y + b.MaxPoint.Y) / 2, 3);
                                    holeCenters.Add(tg.CreatePoint2d(ocx, ocy));
                                }
                            }
                            catch { /* geometry without a center → skipped */ }
                        }
                        catch (Exception) { /* Note placement cannot be found — continue */ }
                    }
                }

                foreach (DrawingCurve arc in view.get_DrawingCurves())
                {
                    if (arc.ProjectedCurveType != Curve2dTypeEnum.kCircleCurve2d) continue;
                    Point2d center = arc.CenterPoint;
                    if (center == null) continue;
                    bool onSlotArc = holeCenters != null && holeCenters.Any(c2 => Math.Abs(c2.X - center.X) < SlotRadiusTolerance && Math.Abs(c2.Y - center.Y) < SlotRadiusTolerance);
                    if (!skipDimensioning && !onSlotArc)
                    {
                        try
                        {
                            Point2d arcSheetStart = sheet.CreateGeometryIntent(arc, PointIntentEnum.kCircularBottomPointIntent)?.PointOnSheet;
                            if (arcSheetStart != null)
                            {
                                double r = Math.Sqrt(Math.Pow(arcSheetStart.X - center.X, 2) + Math.Pow(arcSheetStart.Y - center.Y, 2));
                                double d = Math.Round(r * 2, 2);
                                if (dimDone.Add(d))
                                {
                                    GeometryIntent gi = sheet.CreateGeometryIntent(arc, PointIntentEnum.kCircularLeftPointIntent);
                                    // Text placed at 45° outside the circle, diameterOffset beyond the radius.
                                    double off = Math.Sqrt(0.5) * (r + diameterOffset);
                                    Point2d sp = FreeTextSpot(center.X + off, center.Y + off);
                                    DiameterGeneralDimension dd = sheet.DrawingDimensions.GeneralDimensions
                                        .AddDiameter(sp, gi, false, false, true);
                                    dd.Precision = DrawingPreferences.PrecisionOr(1);
                                }
                            }
                        }
                        catch (Exception) { /* Dimension cannot be placed — ignore */ }
                    }
                    // Center mark at the circle center, unless one already exists at the same point.
                    try
                    {
                        if (!HasCentermarkAt(sheet, arc.CenterPoint))
                        {
                            GeometryIntent ci = sheet.CreateGeometryIntent(arc, PointIntentEnum.kCenterPointIntent);
                            sheet.Centermarks.Add(ci, true, true);
                        }
                    }
                    catch (Exception) { /* Could not determine the center — ignore */ }
                }

                // Slot ends: half-circle arcs and splines, matched into slot pairs.
                List<DrawingCurve> arcs = view.get_DrawingCurves().Cast<DrawingCurve>().Where(c => c.ProjectedCurveType == Curve2dTypeEnum.kCircularArcCurve2d && !IsBendCurve(c)).ToList();
                HashSet<DrawingCurve> notPaired = new HashSet<DrawingCurve>();
                List<SlotEnd> sedges = new List<SlotEnd>();
                sedges.AddRange(arcs.Where(c => IsHalfCircleArc(c, 0.0001)).Select(BuildSlotEndFromArc));
                sedges.AddRange(BuildAllSplineSlotEnds(view, SlotRadiusTolerance).Where(e => e.SourceCurves == null || !e.SourceCurves.Any(IsBendCurve)));
                bool[] pairedEdge = new bool[sedges.Count];
                HashSet<string> slotDone = new HashSet<string>();
                double aCx = AutoDrawingService.MidX(view), aCy = AutoDrawingService.MidY(view), aHw = view.Width / 2, aHh = view.Height / 2;
                for (int i = 0; i < sedges.Count; i++)
                {
                    if (pairedEdge[i]) continue;
                    for (int j = i + 1; j < sedges.Count; j++)
                    {
                        List<DrawingCurve> pairSides;
                        if (pairedEdge[j] || !TryMatchSlotEnds(view, sedges[i], sedges[j], out pairSides)) continue;
                        pairedEdge[i] = pairedEdge[j] = true;
                        SlotEnd a = sedges[i], b = sedges[j];
                        foreach (DrawingCurve dc in a.SourceCurves) notPaired.Add(dc);
                        foreach (DrawingCurve dc in b.SourceCurves) notPaired.Add(dc);
                        foreach (DrawingCurve dc in pairSides) _slotSideLines.Add(dc);
                        double dist = Dist(a.Center, b.Center), d = Math.Round(a.Radius * 2, 2);
                        string key = $"{Math.Round(dist, 2)}_{d}";
                        if (!skipDimensioning && slotDone.Add(key))
                        {
                            try
                            {
                                // A spline-born slot end gets no diameter dimension.
                                if (!a.IsSynthetic)
                                {
                                    GeometryIntent gi = sheet.CreateGeometryIntent(a.SourceCurves[0], PointIntentEnum.kCircularLeftPointIntent);
                                    Point2d sp = FreeTextSpot(a.Center.X + 1.2, a.Center.Y + 1.2);
                                    DiameterGeneralDimension dd = sheet.DrawingDimensions.GeneralDimensions.AddDiameter(sp, gi, false, false, true);
                                    dd.Precision = DrawingPreferences.PrecisionOr(1);
                                }
                            }
                            catch (Exception) { /* Diameter dimension cannot be placed in slot — ignore */ }
                        }
                        AddCentermarkForSlotEnd(sheet, a);
                        AddCentermarkForSlotEnd(sheet, b);
                        break;
                    }
                }

                // Corner radius: radius dimension for half-circle arcs that are not part of a slot pair and not a hole.
                HashSet<double> cornerRadDone = new HashSet<double>();
                for (int i = 0; i < arcs.Count; i++)
                {
                    if (notPaired.Contains(arcs[i]) || !IsHalfCircleArc(arcs[i], 0.0001)) continue;
                    DrawingCurve arc = arcs[i];
                    Point2d center = arc.CenterPoint, start = arc.StartPoint;
                    if (center == null || start == null || holeCenters.Any(c2 => Math.Abs(c2.X - center.X) < SlotRadiusTolerance && Math.Abs(c2.Y - center.Y) < SlotRadiusTolerance) || skipDimensioning) continue;
                    try
                    {
                        double r = Math.Round(Dist(center, start), 2);
                        if (cornerRadDone.Add(r))
                        {
                            GeometryIntent gi;
                            try { gi = sheet.CreateGeometryIntent(arc, PointIntentEnum.kCircularLeftPointIntent); }
                            catch { gi = sheet.CreateGeometryIntent(arc); }
                            Point2d tp = tg.CreatePoint2d(center.X + SlotTextOffsetCm, center.Y + SlotTextOffsetCm);
                            RadiusGeneralDimension rd = sheet.DrawingDimensions.GeneralDimensions.AddRadius(tp, gi, false, false, true);
                            rd.Precision = DrawingPreferences.PrecisionOr(1);
                        }
                    }
                    catch (Exception) { /* Radius dimension cannot be placed — ignore */ }
                }

                // Unpaired slot ends with adjoining lines: the lines are recorded as slot sides and the end gets a center mark.
                for (int i = 0; i < sedges.Count; i++)
                    if (!pairedEdge[i]) { List<DrawingCurve> gsides = FindAdjacentLines(view, sedges[i]); if (gsides.Count > 0) { foreach (DrawingCurve dc in gsides) _slotSideLines.Add(dc); AddCentermarkForSlotEnd(sheet, sedges[i]); } }
            }
        }

        private static List<DrawingCurve> FindAdjacentLines(DrawingView view, SlotEnd end, double tol = 0.01)
        {
            List<DrawingCurve> result = new List<DrawingCurve>();
            Point2d[] ends = { end.FreeEnd1, end.FreeEnd2 };
            foreach (DrawingCurve c in view.get_DrawingCurves())
            {
                if (c.ProjectedCurveType != Curve2dTypeEnum.kLineSegmentCurve2d && c.ProjectedCurveType != Curve2dTypeEnum.kLineCurve2d) continue;
                Point2d sp = c.StartPoint, ep = c.EndPoint;
                if (sp == null || ep == null) continue;
                bool matches = ends.Any(p => Dist(p, sp) < tol) || ends.Any(p => Dist(p, ep) < tol);
                if (matches) result.Add(c);
            }
            return result;
        }

        /// <summary>
        /// Collects slot ends formed by splines: two splines joined at one end form one slot end,
        /// and a single half-circle spline forms one on its own.
        /// </summary>
        public static List<SlotEnd> BuildAllSplineSlotEnds(DrawingView view, double tol = 0.01)
        {
            List<DrawingCurve> splines = view.get_DrawingCurves().Cast<DrawingCurve>().Where(c => c.ProjectedCurveType == Curve2dTypeEnum.kBSplineCurve2d).ToList();
            bool[] used = new bool[splines.Count];
            List<SlotEnd> result = new List<SlotEnd>();
            TransientGeometry tg = DrawingApp.Current.TransientGeometry;
            // pass 1: two splines sharing an endpoint.
            for (int a = 0; a < splines.Count; a++)
            {
                if (used[a]) continue;
                for (int b = a + 1; b < splines.Count; b++)
                {
                    if (used[b] || !TryGetSplineJoint(splines[a], splines[b], tol, out Point2d so, out Point2d joint, out Point2d eo,
                        out PointIntentEnum jit, out DrawingCurve jic)) continue;
                    used[a] = used[b] = true;
                    Point2d center = tg.CreatePoint2d((so.X + eo.X) / 2, (so.Y + eo.Y) / 2);
                    double radius = Dist(so, eo) / 2;
                    result.Add(new SlotEnd { Center = center, Radius = radius, FreeEnd1 = so, FreeEnd2 = eo, OutwardRefPoint = joint, SourceCurves = new List<DrawingCurve> { splines[a], splines[b] }, CenterIntentCurve = jic, CenterIntentType = jit, IsSynthetic = true });
                    break;
                }
            }
            // pass 2: a single half-circle spline.
            for (int i = 0; i < splines.Count; i++)
            {
                if (used[i] || !IsHalfCircleSpline(splines[i], SlotRadiusTolerance)) continue;
                DrawingCurve spline = splines[i];
                Point2d freeEnd1 = spline.StartPoint, freeEnd2 = spline.EndPoint, midPoint = spline.MidPoint;
                if (freeEnd1 == null || freeEnd2 == null || midPoint == null) continue;
                used[i] = true;
                Point2d arcCenter = tg.CreatePoint2d((freeEnd1.X + freeEnd2.X) / 2, (freeEnd1.Y + freeEnd2.Y) / 2);
                double arcRadius = Dist(freeEnd1, freeEnd2) / 2;
                result.Add(new SlotEnd
                {
                    Center = arcCenter,
                    Radius = arcRadius,
                    FreeEnd1 = freeEnd1,
                    FreeEnd2 = freeEnd2,
                    OutwardRefPoint = midPoint,
                    SourceCurves = new List<DrawingCurve> { spline },
                    CenterIntentCurve = spline,
                    CenterIntentType = PointIntentEnum.kMidPointIntent,
                    IsSynthetic = true
                });
            }
            return result;
        }

        /// <summary>
        /// Finds the lines that run from a free end of one slot end to a free end of the other.
        /// </summary>
        private static List<DrawingCurve> FindSlotSideLinesGeneric(DrawingView view, SlotEnd end1, SlotEnd end2, double tol = 0.01)
        {
            List<DrawingCurve> result = new List<DrawingCurve>();
            Point2d[] ends1 = { end1.FreeEnd1, end1.FreeEnd2 }, ends2 = { end2.FreeEnd1, end2.FreeEnd2 };
            foreach (DrawingCurve c in view.get_DrawingCurves())
            {
                if (c.ProjectedCurveType != Curve2dTypeEnum.kLineSegmentCurve2d && c.ProjectedCurveType != Curve2dTypeEnum.kLineCurve2d) continue;
                Point2d sp = c.StartPoint, ep = c.EndPoint;
                if (sp == null || ep == null) continue;
                bool s1s = ends1.Any(p => Dist(p, sp) < tol), s1e = ends1.Any(p => Dist(p, ep) < tol), s2s = ends2.Any(p => Dist(p, sp) < tol), s2e = ends2.Any(p => Dist(p, ep) < tol);
                if ((s1s && s2e) || (s1e && s2s)) result.Add(c);
            }
            return result;
        }

        // Two splines joined at a common endpoint: returns the joint, the two outer ends,
        // and the curve and point intent that address the joint.
        private static bool TryGetSplineJoint(DrawingCurve s1, DrawingCurve s2, double tol, out Point2d outerStart, out Point2d joint, out Point2d outerEnd, out PointIntentEnum jointIntentType, out DrawingCurve jointIntentCurve)
        {
            outerStart = joint = outerEnd = null; jointIntentType = default(PointIntentEnum); jointIntentCurve = null;
            if (Dist(s1.EndPoint, s2.StartPoint) < tol) { joint = s1.EndPoint; outerStart = s1.StartPoint; outerEnd = s2.EndPoint; jointIntentCurve = s1; jointIntentType = PointIntentEnum.kEndPointIntent; return true; }
            if (Dist(s1.StartPoint, s2.StartPoint) < tol) { joint = s1.StartPoint; outerStart = s1.EndPoint; outerEnd = s2.EndPoint; jointIntentCurve = s1; jointIntentType = PointIntentEnum.kStartPointIntent; return true; }
            if (Dist(s1.EndPoint, s2.EndPoint) < tol) { joint = s1.EndPoint; outerStart = s1.StartPoint; outerEnd = s2.StartPoint; jointIntentCurve = s1; jointIntentType = PointIntentEnum.kEndPointIntent; return true; }
            if (Dist(s1.StartPoint, s2.EndPoint) < tol) { joint = s1.StartPoint; outerStart = s1.EndPoint; outerEnd = s2.StartPoint; jointIntentCurve = s1; jointIntentType = PointIntentEnum.kStartPointIntent; return true; }
            return false;
        }

        // Two slot ends form a slot when their radii are equal, their centers differ, they open toward each other,
        // and exactly two parallel side lines of about the same length connect their free ends.
        private static bool TryMatchSlotEnds(DrawingView view, SlotEnd a, SlotEnd b, out List<DrawingCurve> sideLines, double radiusTol = SlotRadiusTolerance)
        {
            sideLines = null;
            if (Math.Abs(a.Radius - b.Radius) > radiusTol) return false;
            if (Dist(a.Center, b.Center) < radiusTol) return false;
            // The outward reference point must lie away from the other end's center.
            if ((a.OutwardRefPoint.X - a.Center.X) * (b.Center.X - a.Center.X) + (a.OutwardRefPoint.Y - a.Center.Y) * (b.Center.Y - a.Center.Y) > 0) return false;
            List<DrawingCurve> sides = FindSlotSideLinesGeneric(view, a, b, SlotRadiusTolerance);
            if (sides.Count != 2) return false;
            var da = LineDirectionAndLength(sides[0]);
            var db = LineDirectionAndLength(sides[1]);
            if (Math.Abs(da.Item2 - db.Item2) > radiusTol * 3) return false;
            if (Math.Abs(da.Item1.X * db.Item1.Y - da.Item1.Y * db.Item1.X) > SlotChordTolerance) return false;
            sideLines = sides;
            return true;
        }
    }
}
