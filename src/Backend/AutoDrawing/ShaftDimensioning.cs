/*
 * Places datum-based horizontal length dimensions and chamfer/fillet leader notes on a shaft
 * drawing view by reading the view's projected curves, not by assuming where the shaft lies on the
 * sheet. Each public entry point first gathers the view curves that have both end points
 * (CollectCurves), then builds an AxisMap that turns profile axial coordinates into sheet X,
 * picking the mirror sense by how much horizontal outline matches the cylinder top radii. Length
 * dimensions snap to the lowest outline vertex below the axis at each shoulder X, while notes
 * attach to the outline curve whose ends match a segment's projected ends. Text and notes are
 * lifted when their box overlaps outline curves beneath them. Inventor API failures are swallowed
 * per item, so callers get a count of what was actually placed instead of an exception.
 */
using System;
using System.Collections.Generic;

namespace BrareTro.Backend.AutoDrawing
{
    /// <summary>
    /// Datum-system dimensioning of the auto-drawing shaft view: every
    /// shoulder and the total shaft length are dimensioned from the LEFT
    /// datum. Reads the REAL projected geometry: the straight body outline
    /// gives the axial mapping (carries the projection sense).
    /// </summary>
    public static class ShaftDimensioning
    {
        /// <summary>
        /// Used both for the "is this line horizontal and at the cylinder top" test in Score and
        /// for the "strictly below the axis" test in TryPoint.
        /// </summary>
        private const double CurveTol = 0.002;   // cm, on-axis / vertex test
        /// <summary>
        /// Applied to X when matching a vertex to a target X, and to both X and Y in Near when
        /// matching curve end points.
        /// </summary>
        private const double XTol = 0.005;       // cm, X group match
        // dimension-line ladders, cm below the lower outline
        private const double LenFirstGap = 6 * 0.1;
        private const double LenStep = 7 * 0.1;
        private const double NoteGap = 0.8;      // cm above the segment outline
        /// <summary>
        /// Alternating notes (k odd) get this extra lift, so notes k = 0, 1, 2 sit 0.8, 1.4 and 0.8
        /// cm above their segment's highest end.
        /// </summary>
        private const double NoteStagger = 0.6;
        internal const double NoteBandCm = 1.75;

        /// <summary>
        /// Guarantee a strict gap between the dimension-text bbox and the
        /// view outline.
        /// </summary>
        internal static void LiftClearOfOutline(Inventor.DimensionText text,
                                                Inventor.DrawingView view)
        {
            // Any API failure leaves the text where it was.
            try
            {
                Inventor.Box2d tb = text.RangeBox;
                // cap is the highest top of outline curves overlapping the text's X span, plus 0.2
                // cm, or double.MinValue when nothing overlaps.
                double cap = OutlineTopOver(view, tb.MinPoint.X, tb.MaxPoint.X);
                if (cap == double.MinValue || tb.MinPoint.Y >= cap) return;
                Inventor.Point2d o = text.Origin;
                // Moves the text up by exactly the overlap, so its bottom lands on cap: bottom
                // 10.1 and cap 10.5 shift Origin.Y by 0.4.
                o.Y += cap - tb.MinPoint.Y;
                text.Origin = o;
            }
            catch (Exception) { }
        }

        // top of outline curves under the label X-range + 2 mm, or the
        // sentinel when not hit
        private static double OutlineTopOver(Inventor.DrawingView view,
                                             double x0, double x1)
        {
            double top = double.MinValue;
            // Scans every drawing curve of the view, not just the shaft outline, so any geometry
            // under the label raises the cap.
            foreach (Inventor.DrawingCurve c in view.get_DrawingCurves(Type.Missing))
            {
                try
                {
                    Inventor.Box2d rb = c.Evaluator2D.RangeBox;
                    // Curves whose range box misses [x0, x1] in X are skipped; boxes that only
                    // touch an end still count.
                    if (rb.MaxPoint.X < x0 || rb.MinPoint.X > x1) continue;
                    top = Math.Max(top, rb.MaxPoint.Y);
                }
                catch { }
            }
            // The 0.2 cm margin is added only when a curve was hit, so the sentinel reaches the
            // caller unchanged for its comparison.
            return top == double.MinValue ? top : top + 0.2;
        }

        // -------------------------------------------------------------
        // Datum length-dimension chain
        // -------------------------------------------------------------
        /// <summary>
        /// Dimensions every distinct segment shoulder X and the total length
        /// from the left end. Up to three targets get stacked linear
        /// dimensions; more get an ordinate set plus a closing linear
        /// dimension to the last one. Origin = the profile end that lies on
        /// the view LEFT, independent of projection direction.
        /// </summary>
        public static int AddDatumLengthDimensions(Inventor.Application app,
                                                   Inventor.Sheet sheet,
                                                   Inventor.DrawingView view,
                                                   ShaftProfile prof)
        {
            Inventor.TransientGeometry tg = app.TransientGeometry;
            List<CurveRef> curves = CollectCurves(view);
            AxisMap map = BuildMap(view, prof, curves);
            double s = view.Scale;
            double yAxis = view.Position.Y;
            // Assumes the axis runs through the view centre Y; e.g. centre Y 15, MaxRadius 2 and
            // scale 0.5 give a lower outline at 14.
            double viewBottomY = yAxis - prof.MaxRadius * s;

            // shoulder X targets, datum first
            List<double> shoulderXs = new List<double>();
            foreach (double a in prof.ShoulderPositions())
                shoulderXs.Add(map.X(a));
            // The right end is appended so the total length is dimensioned too.
            shoulderXs.Add(map.XRight);
            // Sorting puts near-duplicate shoulder X values next to each other for the dedupe
            // below and orders the stacked ladder by distance from the datum.
            shoulderXs.Sort();

            // datum: bottom vertex at the left end
            PointRef left = FindBottomPoint(curves, map.XLeft, yAxis);
            // Without a datum vertex at the left end nothing is placed and 0 is returned.
            if (left == null) return 0;
            Inventor.GeometryIntent leftG = sheet.CreateGeometryIntent(
                left.Curve, left.Intent);

            List<PointRef> picks = new List<PointRef>();
            List<double> pickX = new List<double>();
            double lastX = double.MinValue;
            foreach (double x in shoulderXs)
            {
                // Targets within 0.02 cm of the datum would give a near-zero dimension and are
                // skipped.
                if (x - map.XLeft < 0.02) continue;        // = datum, skip near-dups
                if (Math.Abs(x - lastX) < 0.001) continue;
                // lastX is updated before the point search, so a target with no vertex still
                // suppresses a near-duplicate right after it.
                lastX = x;
                PointRef pr = FindBottomPoint(curves, x, yAxis);
                // Targets with no matching vertex are dropped, so picks can hold fewer entries
                // than there are shoulders.
                if (pr == null) continue;
                picks.Add(pr);
                pickX.Add(x);
            }

            int placed = 0;
            // With three or fewer picks, each gets its own linear dimension from the datum, one
            // ladder row further down per index; with none, 0 is returned.
            if (picks.Count <= 3)
            {
                for (int i = 0; i < picks.Count; i++)
                {
                    double x = pickX[i];
                    PointRef pr = picks[i];
                    double yDim = viewBottomY - LenFirstGap - LenStep * i;
                    // The text point is the midpoint between the datum and the target.
                    double mid = 0.5 * (map.XLeft + x);
                    try
                    {
                        Inventor.GeometryIntent g = sheet.CreateGeometryIntent(
                            pr.Curve, pr.Intent);
                        sheet.DrawingDimensions.GeneralDimensions.AddLinear(
                            tg.CreatePoint2d(mid, yDim), leftG, g,
                            Inventor.DimensionTypeEnum.kHorizontalDimensionType,
                            true);
                        placed++;
                    }
                    catch (Exception) { }
                }
                return placed;
            }

            // The ordinate set takes the datum intent first, then every pick except the last,
            // which gets the closing linear dimension instead.
            Inventor.ObjectCollection coll =
                app.TransientObjects.CreateObjectCollection();
            coll.Add(leftG);
            double minY = double.MaxValue;
            // collect all but the last pick into the ordinate set
            for (int i = 0; i < picks.Count - 1; i++)
            {
                Inventor.GeometryIntent g = sheet.CreateGeometryIntent(
                    picks[i].Curve, picks[i].Intent);
                coll.Add(g);
            }
            try
            {
                // The set origin is the datum X on the first ladder row.
                double yOrd = viewBottomY - LenFirstGap;
                double xOrd = map.XLeft;
                Inventor.OrdinateDimensionSet set =
                    sheet.DrawingDimensions.OrdinateDimensionSets.Add(
                        coll, tg.CreatePoint2d(xOrd, yOrd),
                        Inventor.DimensionTypeEnum.kHorizontalDimensionType);
                set.ContinuousRunning = false;
                AutoDrawingService.SpreadLabels(sheet, set, true);

                // lowest label of the set, so the closing dimension stays clear
                foreach (Inventor.OrdinateDimension od in set.Members)
                {
                    try
                    {
                        minY = Math.Min(minY, od.Text.RangeBox.MinPoint.Y);
                    }
                    catch { }
                }
                // Counts all members once the set was added; a failure anywhere in the try skips
                // this count.
                placed += picks.Count - 1;
            }
            catch (Exception) { }

            // Closing dimension: left end to the last (rightmost) shoulder
            try
            {
                PointRef last = picks[picks.Count - 1];
                double xLast = pickX[pickX.Count - 1];
                Inventor.GeometryIntent gLast = sheet.CreateGeometryIntent(
                    last.Curve, last.Intent);
                // The closing dimension starts on the second ladder row and is pushed further down
                // to one text height plus 0.2 cm below the lowest ordinate label, whichever is
                // lower.
                double yDim = viewBottomY - LenFirstGap - LenStep;
                // minY stays MaxValue when the set failed or no label box could be read, leaving
                // the plain ladder row.
                if (minY != double.MaxValue)
                    yDim = Math.Min(yDim, minY - DrawingRules.TextHeightCm - 0.2);
                double mid = 0.5 * (map.XLeft + xLast);
                sheet.DrawingDimensions.GeneralDimensions.AddLinear(
                    tg.CreatePoint2d(mid, yDim), leftG, gLast,
                    Inventor.DimensionTypeEnum.kHorizontalDimensionType, true);
                placed++;
            }
            catch (Exception) { }
            return placed;
        }

        // -------------------------------------------------------------
        // Chamfer / fillet leader notes
        // -------------------------------------------------------------
        /// <summary>
        /// Emits one leader note per chamfer/fillet segment of the profile:
        /// chamfers as CHx45° / CHxDEG°, fillets as Rmm. Identical labels
        /// share one note.
        /// <paramref name="addLeaderNote"/>, when given, places the note
        /// instead and returns false when the note was not placed.
        /// </summary>
        public static int AddChamferFilletNotes(Inventor.Application app,
                                                Inventor.Sheet sheet,
                                                Inventor.DrawingView view,
                                                ShaftProfile prof,
                                                Func<Inventor.Point2d,
                                                     Inventor.GeometryIntent,
                                                     string, bool> addLeaderNote = null)
        {
            Inventor.TransientGeometry tg = app.TransientGeometry;
            List<CurveRef> curves = CollectCurves(view);
            AxisMap map = BuildMap(view, prof, curves);
            double s = view.Scale;
            double yAxis = view.Position.Y;
            // Half the largest radius above the axis in sheet units, e.g. axis 15, MaxRadius 2,
            // scale 0.5 give 15.5.
            double yTop = yAxis + prof.MaxRadius * s / 2.0;
            int placed = 0;
            // k counts placed notes only and drives the stagger in AddOneNote.
            int k = 0;
            HashSet<string> done = new HashSet<string>();

            foreach (ShaftSegment sg in prof.ChamferSegments())
            {
                string text = ChamferText(sg);
                // A label is recorded only after a note was placed, so if the first segment fails,
                // a later segment with the same label still gets a try.
                if (done.Contains(text)) continue;
                if (AddOneNote(app, sheet, view, tg, curves, map, s, yAxis, yTop,
                    sg, text, k, addLeaderNote))
                {
                    done.Add(text);
                    placed++;
                    k++;
                }
            }
            foreach (ShaftSegment sg in prof.FilletSegments())
            {
                // Fillet segments with zero or negative radius get no note.
                if (sg.FilletRadius <= 0) continue;
                // Radius converted from cm to mm, e.g. 0.15 becomes "R1.5"; chamfer and fillet
                // labels share the done set.
                string text = "R" + Fmt(sg.FilletRadius * 10.0);
                if (done.Contains(text)) continue;
                if (AddOneNote(app, sheet, view, tg, curves, map, s, yAxis, yTop,
                    sg, text, k, addLeaderNote))
                {
                    done.Add(text);
                    placed++;
                    k++;
                }
            }
            return placed;
        }

        private static bool AddOneNote(Inventor.Application app,
                                       Inventor.Sheet sheet,
                                       Inventor.DrawingView view,
                                       Inventor.TransientGeometry tg,
                                       List<CurveRef> curves, AxisMap map,
                                       double s, double yAxis, double yTop,
                                       ShaftSegment sg, string text, int k,
                                       Func<Inventor.Point2d,
                                            Inventor.GeometryIntent,
                                            string, bool> addLeaderNote)
        {
            double xa = map.X(sg.AxialStart);
            // Segment ends are projected onto the upper outline: the radius, scaled, above the
            // axis.
            double ya = yAxis + sg.RadiusStart * s;   // outline offset -> Y up
            double xb = map.X(sg.AxialEnd);
            double yb = yAxis + sg.RadiusEnd * s;
            CurveRef cref = FindCurve(curves, xa, ya, xb, yb);
            // No curve matching both ends means no note, and k is not advanced.
            if (cref == null) return false;

            try
            {
                // Straight edges are picked at their midpoint; other curves at their start point.
                Inventor.GeometryIntent gi = sheet.CreateGeometryIntent(
                    cref.Curve,
                    cref.IsLine
                        ? Inventor.PointIntentEnum.kMidPointIntent
                        : Inventor.PointIntentEnum.kStartPointIntent);

                double highest = yAxis + Math.Max(sg.RadiusStart, sg.RadiusEnd) * s;
                // The tail sits above the segment's higher end, at the segment's mid X.
                double yPos = highest + NoteGap + NoteStagger * (k % 2);
                Inventor.Point2d tailPt = tg.CreatePoint2d(
                    0.5 * (xa + xb), yPos);

                // When a delegate is given it places the note itself, and its result decides
                // whether the note counts.
                if (addLeaderNote != null)
                    return addLeaderNote(tailPt, gi, text);

                Inventor.ObjectCollection coll =
                    app.TransientObjects.CreateObjectCollection();
                coll.Add(tailPt);
                coll.Add(gi);
                Inventor.LeaderNote note = sheet.DrawingNotes.LeaderNotes.Add(
                    coll, text, System.Reflection.Missing.Value);
                // Only notes placed here are lifted; delegate-placed notes are left to the
                // delegate.
                LiftNoteClearOfOutline(note, view);
                return true;
            }
            catch (Exception) { return false; }
        }

        // lift a finished leader note's bbox until it clears the view outline
        private static void LiftNoteClearOfOutline(Inventor.LeaderNote note,
                                                   Inventor.DrawingView view)
        {
            try
            {
                Inventor.Box2d tb = note.RangeBox;
                double cap = OutlineTopOver(view, tb.MinPoint.X, tb.MaxPoint.X);
                // Same rule as LiftClearOfOutline: no overlapping curve, or already above cap,
                // means no move.
                if (cap == double.MinValue || tb.MinPoint.Y >= cap) return;
                Inventor.Point2d o = note.Position;
                o.Y += cap - tb.MinPoint.Y;
                note.Position = o;
            }
            catch (Exception) { }
        }

        private static string ChamferText(ShaftSegment sg)
        {
            // Axial length and radial change, both converted from cm to mm.
            double l = sg.Length * 10.0;
            double dr = Math.Abs(sg.RadiusEnd - sg.RadiusStart) * 10.0;
            // Equal legs within 0.02 mm are a 45° chamfer, e.g. l = 1, dr = 1 gives "1x45°".
            if (Math.Abs(l - dr) < 0.02)
                return Fmt(l) + "x45°";
            // Otherwise the angle is atan(dr / l): l = 1, dr = 0.5 gives 26.565°, formatted
            // "1x26.57°".
            double deg = Math.Atan2(dr, l) * 180.0 / Math.PI;
            return Fmt(l) + "x" + Fmt(deg) + "°";
        }

        private static string Fmt(double v)
        {
            // Rounds to two decimals and drops trailing zeros, so 1.50 prints "1.5" and 2.0 prints
            // "2"; the decimal separator follows the current culture.
            return Math.Round(v, 2).ToString("0.##");
        }

        // -------------------------------------------------------------
        // Axis mapping from the ACTUAL projected outline
        // -------------------------------------------------------------
        private sealed class AxisMap
        {
            public double XLeft;      // view X of the shaft's left end
            public double Scale;      // view scale
            public double TMin, TMax; // axial range of the profile
            /// <summary>
            /// Flipped mirrors the profile so that TMax lands at XLeft.
            /// </summary>
            public bool Flipped;

            /// <summary>
            /// Same value in either sense, since the mirror only reverses the direction along the
            /// span.
            /// </summary>
            public double XRight { get { return XLeft + (TMax - TMin) * Scale; } }
            public double X(double t)
            {
                // Example: TMin 0, TMax 10, scale 0.5, XLeft 5 maps t = 2 to 6 unflipped and to 9
                // flipped.
                return Flipped ? XLeft + (TMax - t) * Scale
                               : XLeft + (t - TMin) * Scale;
            }
        }

        /// <summary>
        /// Evaluates both candidate senses of the projection: the sense under
        /// which more straight horizontal outline lies on the segments' top
        /// radius wins. Never trust the sheet layout.
        /// </summary>
        private static AxisMap BuildMap(Inventor.DrawingView view,
                                        ShaftProfile prof,
                                        List<CurveRef> curves)
        {
            double s = view.Scale;
            double yAxis = view.Position.Y;
            // anchor = the view centre minus half the shaft length
            AxisMap map = new AxisMap
            {
                Scale = s,
                TMin = prof.AxialMin,
                TMax = prof.AxialMax,
                XLeft = view.Position.X - 0.5 * prof.Length * s,
            };

            // Score writes map.Flipped as a side effect, so the final value has to be set after
            // both calls.
            double scA = Score(map, false, prof, curves, s, yAxis);
            double scB = Score(map, true, prof, curves, s, yAxis);
            // Ties and near-ties keep the unflipped sense; flipped must win by more than 1e-6.
            map.Flipped = scB > scA + 1e-6;
            return map;
        }

        private static double Score(AxisMap map, bool flipped,
                                    ShaftProfile prof, List<CurveRef> curves,
                                    double s, double yAxis)
        {
            map.Flipped = flipped;
            double score = 0.0;
            foreach (ShaftSegment sg in prof.Segments)
            {
                // Only cylinder segments have a horizontal top edge to match.
                if (sg.Type != ShaftSegmentType.Cylinder) continue;
                double xa = map.X(sg.AxialStart);
                double xb = map.X(sg.AxialEnd);
                double x0 = Math.Min(xa, xb), x1 = Math.Max(xa, xb);
                double yTop = yAxis + sg.MaxRadius * s;
                foreach (CurveRef c in curves)
                {
                    if (!c.IsLine) continue;
                    // Keeps straight curves that are horizontal and lie at this cylinder's top
                    // radius.
                    if (Math.Abs(c.A.Y - c.B.Y) > CurveTol) continue;
                    if (Math.Abs(c.A.Y - yTop) > CurveTol) continue;
                    double lo = Math.Min(c.A.X, c.B.X);
                    // Adds the X overlap of the line with the segment span: a line from 4 to 9
                    // over a span of 5 to 8 adds 3.
                    double ov = Math.Min(Math.Max(c.A.X, c.B.X), x1)
                              - Math.Max(lo, x0);
                    if (ov > 0) score += ov;
                }
            }
            return score;
        }

        // the lowest outline vertex below the axis at the given view X
        private static PointRef FindBottomPoint(List<CurveRef> curves,
                                                double x, double yAxis)
        {
            // First pass: end points within XTol of x and strictly below the axis; the lowest one
            // wins.
            PointRef best = null;
            foreach (CurveRef c in curves)
            {
                TryPoint(c, c.A, Inventor.PointIntentEnum.kStartPointIntent,
                    x, yAxis, ref best);
                TryPoint(c, c.B, Inventor.PointIntentEnum.kEndPointIntent,
                    x, yAxis, ref best);
            }
            // Second pass runs only when no vertex matched.
            if (best != null) return best;
            // non-straight edge with no vertex at X: take its mid-point
            foreach (CurveRef c in curves)
            {
                if (c.IsLine) continue;
                Inventor.Point2d m = null;
                try { m = c.Curve.MidPoint; } catch { }
                if (m == null) continue;
                // Returns the first non-straight curve whose midpoint is near x, with no
                // below-axis test.
                if (Math.Abs(m.X - x) > XTol) continue;
                return new PointRef
                {
                    Curve = c.Curve,
                    Intent = Inventor.PointIntentEnum.kMidPointIntent,
                    X = m.X,
                    Y = m.Y,
                };
            }
            return null;
        }

        private static void TryPoint(CurveRef c, Inventor.Point2d p,
                                     Inventor.PointIntentEnum intent,
                                     double x, double yAxis,
                                     ref PointRef best)
        {
            if (Math.Abs(p.X - x) > XTol) return;
            // Points on or above the axis belong to the top outline and are never used as
            // dimension anchors.
            if (p.Y >= yAxis - CurveTol) return;   // on/above the axis = top
            if (best == null || p.Y < best.Y)
                best = new PointRef
                {
                    Curve = c.Curve, Intent = intent, X = p.X, Y = p.Y,
                };
        }

        private static CurveRef FindCurve(List<CurveRef> curves,
                                          double xa, double ya,
                                          double xb, double yb)
        {
            foreach (CurveRef c in curves)
            {
                // Matches either orientation, since curve direction need not follow the profile;
                // the first match wins.
                bool ab = Near(c.A, xa, ya) && Near(c.B, xb, yb);
                bool ba = Near(c.A, xb, yb) && Near(c.B, xa, ya);
                if (ab || ba) return c;
            }
            return null;
        }

        private static bool Near(Inventor.Point2d p, double x, double y)
        {
            // A square box test with the same tolerance on X and Y.
            return Math.Abs(p.X - x) <= XTol && Math.Abs(p.Y - y) <= XTol;
        }

        // ---- geometry reader ----------------------------------------
        private sealed class CurveRef
        {
            public Inventor.DrawingCurve Curve;
            public Inventor.Point2d A, B;
            /// <summary>
            /// False when the curve type could not be read, not only for real arcs or splines.
            /// </summary>
            public bool IsLine;
        }

        private sealed class PointRef
        {
            public Inventor.DrawingCurve Curve;
            public Inventor.PointIntentEnum Intent;
            public double X, Y;
        }

        /// <summary>
        /// Builds the lookup list of drawing curves with their end points; every search in this
        /// class reads only this list.
        /// </summary>
        private static List<CurveRef> CollectCurves(Inventor.DrawingView view)
        {
            List<CurveRef> list = new List<CurveRef>();
            foreach (Inventor.DrawingCurve c in view.get_DrawingCurves(Type.Missing))
            {
                Inventor.Point2d a = null, b = null;
                bool straight = false;
                // A failed type query leaves the curve treated as non-straight.
                try { straight = (c.ProjectedCurveType ==
                    Inventor.Curve2dTypeEnum.kLineSegmentCurve2d); }
                catch { }

                try { a = c.StartPoint; b = c.EndPoint; }
                catch { a = null; b = null; }

                // straight curve without end points: fall back to the
                // first segment's line geometry
                if ((a == null || b == null) && straight)
                {
                    try
                    {
                        // Inventor collections are 1-based, so Segments[1] is the first segment.
                        if (c.Segments.Count >= 1)
                        {
                            Inventor.LineSegment2d seg =
                                c.Segments[1].Geometry as
                                Inventor.LineSegment2d;
                            if (seg != null)
                            {
                                a = seg.StartPoint;
                                b = seg.EndPoint;
                            }
                        }
                    }
                    catch { a = null; b = null; }
                }
                // Curves without both end points are left out, so no search can find them.
                if (a == null || b == null) continue;
                list.Add(new CurveRef
                {
                    Curve = c,
                    A = a,
                    B = b,
                    IsLine = straight,
                });
            }
            return list;
        }
    }
}
