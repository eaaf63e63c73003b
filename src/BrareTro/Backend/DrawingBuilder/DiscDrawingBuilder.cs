using System;
using System.Collections.Generic;
using System.Linq;
using Inv = Inventor;

namespace BrareTro.Backend.AutoDrawing
{
    /// <summary>
    /// Drawing of a round part that is shorter than it is wide (a disc, a washer, a spacer). The end view looks
    /// along the axis and carries the outer diameter and a centre mark on every hole; the section through the
    /// axis carries the diameters, the bore steps, the groove angles, the fillet radii and the thread and chamfer
    /// notes; the edge view carries the thickness and the shoulder steps; an isometric completes the sheet.
    /// </summary>
    public static class DiscDrawingBuilder
    {
        const double LineTol = 0.002;                      // cm, collinear/contiguous line ends
        const double RowY = 0.58;                          // the views' row, as a fraction of the sheet height
        const double GapCm = 3.6;                          // between the end view and the section
        const double IsoX = 0.793, IsoY = 0.32;

        // how far the section's cut line runs past the disc's rim on the sheet
        const double CutOvershootCm = 0.3;
        // room kept above and below the end view for the cut line's labels
        const double CutLabelBandCm = 0.825;

        const double ChamferNoteBandCm = 2;
        const double ChamferNoteDx = 0.7;
        const double ChamferNoteDy = 0.3;
        const double ChamferNoteLeftDx = 0.3;
        const double ChamferNoteLeftDy = 0.55;
        const double HoleCentreTol = 0.01;

        public static bool Applies(ShaftProfile prof) =>
            prof != null && prof.IsRoundShaft && prof.Length < 2 * prof.MaxRadius;

        public static bool Build(DrawingContext ctx, Inv.PartDocument pdoc, ShaftProfile prof)
        {
            var sheet = ctx.Sheet; var tg = ctx.App.TransientGeometry;
            double dCm = 2 * prof.MaxRadius, lenCm = prof.Length;

            double leftEdge = LeftEdge(sheet);
            double scale = ChooseScale(dCm, lenCm, leftEdge, sheet.Width, sheet.Height);
            double endX = leftEdge + 0.5 * dCm * scale;
            double rowY = sheet.Height * RowY;
            var endPos = tg.CreatePoint2d(endX, rowY);
            var secPos = tg.CreatePoint2d(endX + 0.5 * dCm * scale + GapCm + 0.5 * lenCm * scale, rowY);

            Inv.DrawingView end;
            try { end = AddEndView(sheet, pdoc, endPos, scale, dCm); }
            catch (Exception) { end = null; }
            if (end == null)
            {
                ctx.Log?.Invoke(BrareTro.Ui.UiLanguage.F("{0} disc drawing failed: no view direction looks down the axis.\r\n", ctx.Name));
                AutoDrawingService.AbortDrawing(ctx);
                return false;
            }
            try { end.ShowLabel = false; } catch { }

            Inv.Centermark mark = null; Inv.DrawingCurve rim = null;
            AutoDrawingService.RunStep(ctx, BrareTro.Ui.UiLanguage.T("Could not add the centre mark"), () => { mark = AddCentreMark(sheet, end, dCm, out rim); });
            if (rim != null)
                AutoDrawingService.RunStep(ctx, BrareTro.Ui.UiLanguage.T("Could not mark the holes"), () => { AddHoleMarks(sheet, end, rim); });

            Inv.DrawingView section = null;
            AutoDrawingService.RunStep(ctx, BrareTro.Ui.UiLanguage.T("Could not add the section A-A"), () => { section = AddSection(tg, sheet, end, secPos, dCm, mark); });
            Inv.DrawingView edge = null;
            AutoDrawingService.RunStep(ctx, BrareTro.Ui.UiLanguage.T("Could not add the edge view"), () =>
                edge = sheet.DrawingViews.AddProjectedView(end, tg.CreatePoint2d(endX, rowY - 0.5 * (dCm + lenCm) * scale - 0.8),
                                                           Inv.DrawingViewStyleEnum.kHiddenLineRemovedDrawingViewStyle, Type.Missing));
            Inv.DrawingView iso = null;
            AutoDrawingService.RunStep(ctx, BrareTro.Ui.UiLanguage.T("Could not add the isometric view"), () =>
            {
                iso = sheet.DrawingViews.AddProjectedView(end, AutoDrawingService.OutsideParent(tg, end, tg.CreatePoint2d(sheet.Width * IsoX, sheet.Height * IsoY), true, true),
                                                          Inv.DrawingViewStyleEnum.kHiddenLineRemovedDrawingViewStyle, Type.Missing);
                try { iso.Scale = DrawingRules.RungAtOrBelow(scale * 0.5); } catch { }
            });
            ctx.Doc.Update();

            // the section's diameter column carries one dimension per diameter and one per thread
            int rows = DiameterRows(pdoc, prof);
            AutoDrawingService.RunStep(ctx, BrareTro.Ui.UiLanguage.T("Could not fit the views to the sheet"), () =>
                scale = Fit(ctx, end, section, edge, iso, scale, rows, BoreDiametersMm(pdoc, prof).Count() >= 2));

            if (section != null)
            {
                AutoDrawingService.RunStep(ctx, BrareTro.Ui.UiLanguage.T("Could not add the section centre line"), () => AddSectionAxis(sheet, section));
                AutoDrawingService.RunStep(ctx, BrareTro.Ui.UiLanguage.T("Could not dimension the section"), () => DimensionSection(ctx.App, sheet, section, pdoc, prof));
                AutoDrawingService.RunStep(ctx, BrareTro.Ui.UiLanguage.T("Could not dimension the section"), () => DimensionBoreSteps(tg, sheet, section, pdoc, prof));
                AutoDrawingService.RunStep(ctx, BrareTro.Ui.UiLanguage.T("Could not note the threads"), () => AddBoreThreadNotes(tg, sheet, section));
                AutoDrawingService.RunStep(ctx, BrareTro.Ui.UiLanguage.T("Could not note the bore chamfers"), () => AddChamferNotes(sheet, section, bore: true));
            }
            if (rim != null)
                AutoDrawingService.RunStep(ctx, BrareTro.Ui.UiLanguage.T("Could not dimension the end view"), () => DimensionEndView(tg, sheet, end, rim));
            if (edge != null)
            {
                AutoDrawingService.RunStep(ctx, BrareTro.Ui.UiLanguage.T("Could not dimension the edge view"), () => DimensionThickness(tg, sheet, edge));
                AutoDrawingService.RunStep(ctx, BrareTro.Ui.UiLanguage.T("Could not dimension the edge view"), () => DimensionSteps(tg, sheet, edge, prof));
                AutoDrawingService.RunStep(ctx, BrareTro.Ui.UiLanguage.T("Could not note the rim chamfers"), () => AddChamferNotes(sheet, edge, bore: false));
            }

            AutoDrawingService.RunStep(ctx, BrareTro.Ui.UiLanguage.T("Could not align the views to the frame"), () => AutoDrawingService.AlignGroupToFrameLeft(sheet, end, onlyInward: false));
            if (iso != null)
                AutoDrawingService.RunStep(ctx, BrareTro.Ui.UiLanguage.T("Could not grow the isometric"), () => SheetMetalDrawingBuilder.GrowIsometric(ctx.App, sheet, iso, scale, false));
            AutoDrawingService.FinishDrawing(ctx);
            return true;
        }

        /// Measures the four views and fits them to the sheet, keeping room around each for its dimensions.
        static double Fit(DrawingContext ctx, Inv.DrawingView end, Inv.DrawingView section, Inv.DrawingView edge,
                          Inv.DrawingView iso, double scale, int diameterRows, bool boreSteps)
        {
            var views = new List<FitView>();
            FitView Take(Inv.DrawingView v, int column, int row, double factor)
            { var f = SheetFit.Measure(v, column, row, factor); if (f != null) views.Add(f); return f; }

            var e = Take(end, 0, 0, 1);
            if (e != null && section != null) { e.BandAbove = CutLabelBandCm; e.BandBelow = CutLabelBandCm; }
            var s = Take(section, 1, 0, 1);
            if (s != null)
            {
                s.BandLeft = DrawingRules.DimBandCm(diameterRows);
                s.BandAbove = DrawingRules.DimBandCm(1);
                s.BandRight = HasFortyFive(section) ? 2 : 0;
                if (boreSteps) s.BandBelow = DrawingRules.DimBandCm(1);   // the bore steps' chain below the section
            }
            var t = Take(edge, 0, 1, 1);
            if (t != null) { t.BandBelow = HasFortyFive(edge) ? DrawingRules.DimBandCm(1) : 0; t.BandRight = DrawingRules.DimBandCm(1); }
            var i = Take(iso, 2, 1, 0.5);
            if (i != null) { i.FallbackFactor = 0.2; i.ShrinksFreely = true; i.GrowFactors = new[] { 1.0, 0.5 }; }

            double fitted = SheetFit.Apply(ctx.Sheet, ctx.App.TransientGeometry, scale, views, ctx.Log, null, null);
            ctx.Doc.Update();
            return fitted;
        }

        /// How many diameter dimensions the section's column holds: every distinct cylinder and bore diameter,
        /// plus one per threaded bore.
        static int DiameterRows(Inv.PartDocument pdoc, ShaftProfile prof)
        {
            try
            {
                int threads = ThreadedBoreDiametersMm(pdoc).Count;
                return Math.Max(1, prof.DistinctCylinderDiametersMm().Concat(BoreDiametersMm(pdoc, prof)).Distinct().Count() + threads);
            }
            catch { return 2; }
        }

        // ------------------------------------------------------------- dimensions

        static void DimensionEndView(Inv.TransientGeometry tg, Inv.Sheet sheet, Inv.DrawingView end, Inv.DrawingCurve rim)
        {
            var position = tg.CreatePoint2d(end.Left - 0.6, end.Top - 0.35);
            sheet.DrawingDimensions.GeneralDimensions.AddDiameter(position, sheet.CreateGeometryIntent(rim), false, false, true,
                                                                  Type.Missing, Type.Missing);
        }

        // =========================================================================
        // The EDGE view
        // =========================================================================

        /// The thickness: between the topmost and the bottommost horizontal, the longest at each level.
        static void DimensionThickness(Inv.TransientGeometry tg, Inv.Sheet sheet, Inv.DrawingView edge)
        {
            var lines = AllLines(edge).Where(l => l.Horizontal).ToList();
            if (lines.Count < 2) return;
            var top = lines.OrderByDescending(l => l.A.Y).ThenByDescending(l => l.MaxX - l.MinX).First();
            var bottom = lines.OrderBy(l => l.A.Y).ThenByDescending(l => l.MaxX - l.MinX).First();
            if (top.A.Y - bottom.A.Y <= LineTol) return;

            double x = edge.Left - 0.6;
            sheet.DrawingDimensions.GeneralDimensions.AddLinear(tg.CreatePoint2d(x, edge.Position.Y),
                                                                sheet.CreateGeometryIntent(top.Curve),
                                                                sheet.CreateGeometryIntent(bottom.Curve),
                                                                Inv.DimensionTypeEnum.kVerticalDimensionType, true,
                                                                Type.Missing, Type.Missing);
        }

        /// <summary>
        /// Every shoulder as a chain of vertical distances on the right of the edge view. The shoulders' axial
        /// positions are laid off from the bottom and from the top; whichever direction lands on more horizontals
        /// is used, and each level is dimensioned against its neighbour.
        /// </summary>
        static void DimensionSteps(Inv.TransientGeometry tg, Inv.Sheet sheet, Inv.DrawingView edge, ShaftProfile prof)
        {
            var shoulders = prof.ShoulderPositions();
            if (shoulders.Count == 0) return;
            var horizontals = AllLines(edge).Where(l => l.Horizontal).ToList();
            if (horizontals.Count < 2) return;
            double top = horizontals.Max(l => l.A.Y), bottom = horizontals.Min(l => l.A.Y);
            double s = edge.Scale;

            Seg LineAt(double y) =>
                horizontals.Where(l => Math.Abs(l.A.Y - y) <= HoleCentreTol).OrderByDescending(l => l.MaxX - l.MinX).FirstOrDefault();

            var fromBottom = shoulders.Select(t => bottom + (t - prof.AxialMin) * s).ToList();
            var fromTop = shoulders.Select(t => top - (t - prof.AxialMin) * s).ToList();
            var chosen = fromBottom.Count(y => LineAt(y) != null) >= fromTop.Count(y => LineAt(y) != null) ? fromBottom : fromTop;

            var levels = new List<double> { bottom, top };
            foreach (double y in chosen)
                if (LineAt(y) != null && !levels.Any(l => Math.Abs(l - y) <= HoleCentreTol)) levels.Add(y);
            if (levels.Count < 3) return;                               // no step between the faces at all
            levels.Sort();

            double x = edge.Left + edge.Width + 0.6;
            for (int i = 0; i + 1 < levels.Count; i++)
            {
                var lo = LineAt(levels[i]);
                var hi = LineAt(levels[i + 1]);
                if (lo == null || hi == null) continue;
                double mid = 0.5 * (levels[i] + levels[i + 1]);
                Try("step", () => sheet.DrawingDimensions.GeneralDimensions.AddLinear(
                    tg.CreatePoint2d(x, mid), sheet.CreateGeometryIntent(hi.Curve), sheet.CreateGeometryIntent(lo.Curve),
                    Inv.DimensionTypeEnum.kVerticalDimensionType, true, Type.Missing, Type.Missing));
            }
        }

        /// <summary>
        /// One chamfer note per distinct 45° chamfer: in the section the bore's chamfers (above the axis, below
        /// the outer rim), in the edge view the ones on the right-hand end. A chamfer needs a vertical face it
        /// meets to be noted against.
        /// </summary>
        static void AddChamferNotes(Inv.Sheet sheet, Inv.DrawingView view, bool bore)
        {
            var tg = DrawingApp.Current.TransientGeometry;
            var lines = AllLines(view);
            if (lines.Count == 0) return;
            double topY = lines.Max(l => l.MaxY);
            double rightX = lines.Max(l => l.MaxX);
            double yAxis = view.Position.Y;
            var noted = new HashSet<string>();
            double xAxis = view.Position.X;

            foreach (var ch in lines.OrderByDescending(l => l.MaxX))
            {
                if (!IsFortyFive(ch)) continue;
                double leg = Math.Abs(ch.B.X - ch.A.X);
                double minY = Math.Min(ch.A.Y, ch.B.Y);
                double maxY = ch.MaxY;
                if (bore)
                {
                    if (minY < yAxis - LineTol) continue;
                    if (maxY >= topY - LineTol) continue;
                }
                else if (ch.MaxX < rightX - LineTol) continue;

                var side = lines.FirstOrDefault(l => l != ch && l.Vertical && (Touches(l, ch.A) || Touches(l, ch.B)));
                if (side == null) continue;
                var low = LowEnd(ch);
                var high = HighEnd(ch);
                bool onFloor = lines.Any(l => l != ch && l.Horizontal && Touches(l, low));
                string key = (onFloor ? "b" : "o") + (int)Math.Round(leg / view.Scale * 1000);
                if (!noted.Add(key)) continue;

                bool onTop = !bore && maxY >= topY - LineTol;
                Inv.Point2d position;
                if (bore && !onFloor && ch.MaxX < xAxis)
                    position = tg.CreatePoint2d(ch.MinX - ChamferNoteLeftDx, high.Y + ChamferNoteLeftDy);
                else
                    position = tg.CreatePoint2d(ch.MaxX + ChamferNoteDx, onTop ? maxY + ChamferNoteDy : minY - ChamferNoteDy);
                try { sheet.DrawingNotes.ChamferNotes.Add(position, ch.Curve, side.Curve); }
                catch (Exception) { }
            }
        }

        static bool Touches(Seg l, Inv.Point2d p) =>
            (Math.Abs(l.A.X - p.X) <= LineTol && Math.Abs(l.A.Y - p.Y) <= LineTol) ||
            (Math.Abs(l.B.X - p.X) <= LineTol && Math.Abs(l.B.Y - p.Y) <= LineTol);

        // -------------------------------------------------------------- layout

        /// The largest preferred scale at which the end view and the section fit side by side and the disc fits
        /// the sheet's height.
        internal static double ChooseScale(double dCm, double lenCm, double leftEdge, double sheetW, double sheetH)
        {
            double width = sheetW - leftEdge - GapCm - 5;
            double height = sheetH * 0.55;
            double best = DrawingRules.PreferredScales[0];
            foreach (double f in DrawingRules.PreferredScales)
                if ((dCm + lenCm) * f <= width && dCm * f <= height && f > best) best = f;
            return best;
        }

        static double LeftEdge(Inv.Sheet sheet) => AutoDrawingService.FrameLeftCm(sheet) + 0.8;

        /// Tries the standard directions until one shows the disc end on: a square of the disc's diameter.
        static Inv.DrawingView AddEndView(Inv.Sheet sheet, Inv.PartDocument pdoc, Inv.Point2d pos, double scale, double dCm)
        {
            var orientations = new[]
            {
                Inv.ViewOrientationTypeEnum.kFrontViewOrientation, Inv.ViewOrientationTypeEnum.kTopViewOrientation,
                Inv.ViewOrientationTypeEnum.kRightViewOrientation, Inv.ViewOrientationTypeEnum.kBackViewOrientation,
                Inv.ViewOrientationTypeEnum.kBottomViewOrientation, Inv.ViewOrientationTypeEnum.kLeftViewOrientation
            };
            double size = dCm * scale;
            double tol = 0.02 * size + 0.02;
            foreach (var orientation in orientations)
            {
                var view = sheet.DrawingViews.AddBaseView((Inv._Document)pdoc, pos, scale, orientation,
                                                          Inv.DrawingViewStyleEnum.kHiddenLineRemovedDrawingViewStyle, "", Type.Missing, Type.Missing);
                if (Math.Abs(view.Width - size) <= tol && Math.Abs(view.Height - size) <= tol) return view;
                ViewCurves.TryDelete(view);
            }
            return null;
        }

        /// The centre mark on the disc's outer circle, which is returned as the rim.
        static Inv.Centermark AddCentreMark(Inv.Sheet sheet, Inv.DrawingView view, double dCm, out Inv.DrawingCurve rim)
        {
            double radius = 0.5 * dCm * view.Scale;
            Inv.DrawingCurve found = null;
            rim = null;
            foreach (Inv.DrawingCurve curve in view.get_DrawingCurves(Type.Missing))
            {
                if (curve.ProjectedCurveType != Inv.Curve2dTypeEnum.kCircleCurve2d) continue;
                try
                {
                    if (Math.Abs(((Inv.Circle2d)curve.Segments[1].Geometry).Radius - radius) <= 0.02 * radius)
                    {
                        found = curve;
                        break;
                    }
                }
                catch { }
            }
            if (found == null) return null;
            rim = found;
            return sheet.Centermarks.Add(sheet.CreateGeometryIntent(found), true, true, Type.Missing, Type.Missing);
        }

        // -------------------------------------------------------------- one per hole

        /// <summary>
        /// A centre mark on every hole's circle in the end view, the rim excepted. Concentric circles count as
        /// one hole, marked on the smallest. Three or more holes at one distance from the centre get one centred
        /// pattern around the rim instead of a mark apiece.
        /// </summary>
        static void AddHoleMarks(Inv.Sheet sheet, Inv.DrawingView view, Inv.DrawingCurve rim)
        {
            double cx = view.Position.X, cy = view.Position.Y;
            var circles = new List<KeyValuePair<Inv.DrawingCurve, Inv.Circle2d>>();
            foreach (Inv.DrawingCurve curve in view.get_DrawingCurves(Type.Missing))
            {
                if (curve.ProjectedCurveType != Inv.Curve2dTypeEnum.kCircleCurve2d) continue;
                Inv.Circle2d circle;
                try { circle = (Inv.Circle2d)curve.Segments[1].Geometry; }
                catch { continue; }
                if (Math.Sqrt(Sq(circle.Center.X - cx) + Sq(circle.Center.Y - cy)) <= HoleCentreTol) continue;   // the rim
                int existing = circles.FindIndex(h => Math.Abs(h.Value.Center.X - circle.Center.X) <= HoleCentreTol &&
                                                      Math.Abs(h.Value.Center.Y - circle.Center.Y) <= HoleCentreTol);
                if (existing < 0) circles.Add(new KeyValuePair<Inv.DrawingCurve, Inv.Circle2d>(curve, circle));
                else if (circle.Radius < circles[existing].Value.Radius)
                    circles[existing] = new KeyValuePair<Inv.DrawingCurve, Inv.Circle2d>(curve, circle);
            }
            if (circles.Count == 0) return;

            var patterned = new HashSet<Inv.DrawingCurve>();
            foreach (var set in circles.GroupBy(h => Math.Round(Math.Sqrt(Sq(h.Value.Center.X - cx) + Sq(h.Value.Center.Y - cy)) / HoleCentreTol)))
            {
                if (set.Count() < 3) continue;
                var objects = DrawingApp.Current.TransientObjects.CreateObjectCollection();
                foreach (var h in set) objects.Add(sheet.CreateGeometryIntent(h.Key));
                try
                {
                    int before = sheet.Centermarks.Count;
                    sheet.Centerlines.AddCenteredPattern(sheet.CreateGeometryIntent(rim), objects, Type.Missing, Type.Missing, false);
                    foreach (var h in set) patterned.Add(h.Key);
                    // a centre mark the pattern left at the view's centre is removed
                    for (int i = sheet.Centermarks.Count; i > before; i--)
                    {
                        var mark = sheet.Centermarks[i];
                        var p = mark.Position;
                        if (Math.Abs(p.X - cx) <= HoleCentreTol && Math.Abs(p.Y - cy) <= HoleCentreTol) mark.Delete();
                    }
                }
                catch (Exception) { }
            }
            foreach (var h in circles)
            {
                if (patterned.Contains(h.Key)) continue;
                try { sheet.Centermarks.Add(sheet.CreateGeometryIntent(h.Key), true, true, Type.Missing, Type.Missing); }
                catch (Exception) { }
            }
        }

        static double Sq(double v) => v * v;

        /// <summary>
        /// A hole thread note per thread designation in the section, on the piece of outline farther from the
        /// axis, in a column right of the view. Each pair of outline pieces that is not centred on the axis
        /// also gets a bisector centre line.
        /// </summary>
        static void AddBoreThreadNotes(Inv.TransientGeometry tg, Inv.Sheet sheet, Inv.DrawingView view)
        {
            var notes = new Dictionary<string, List<Seg>>();          // designation → its outline pieces
            foreach (Inv.DrawingCurve curve in view.get_DrawingCurves(Type.Missing))
            {
                try
                {
                    if (curve.EdgeType != Inv.DrawingEdgeTypeEnum.kUnknownEdge) continue;
                    var start = curve.StartPoint; var stop = curve.EndPoint;
                    if (start == null || stop == null || Math.Abs(start.Y - stop.Y) > LineTol) continue;
                    string designation = ThreadDesignation(curve);
                    if (string.IsNullOrEmpty(designation)) continue;
                    if (!notes.TryGetValue(designation, out var pieces)) notes[designation] = pieces = new List<Seg>();
                    if (!pieces.Any(l => Math.Abs(l.A.Y - start.Y) < LineTol)) pieces.Add(new Seg { Curve = curve, A = start, B = stop });
                }
                catch (Exception) { }
            }

            // the pieces of one designation, bottom up, taken two at a time
            var threads = new List<Tuple<string, Seg, Seg>>();
            foreach (var g in notes)
            {
                var pieces = g.Value.OrderBy(l => l.A.Y).ToList();
                if (pieces.Count < 2) continue;
                for (int i = 0; i + 1 < pieces.Count; i += 2)
                {
                    threads.Add(Tuple.Create(g.Key, pieces[i], pieces[i + 1]));
                    if (Math.Abs(0.5 * (pieces[i].A.Y + pieces[i + 1].A.Y) - view.Position.Y) > HoleCentreTol)
                    {
                        try
                        {
                            sheet.Centerlines.AddBisector(sheet.CreateGeometryIntent(pieces[i].Curve),
                                                          sheet.CreateGeometryIntent(pieces[i + 1].Curve));
                        }
                        catch (Exception) { }
                    }
                }
            }

            int row = 0;
            double right = view.Left + view.Width;
            foreach (var t in threads.GroupBy(h => h.Item1)
                                     .Select(g => g.OrderByDescending(h => h.Item3.A.Y).First())
                                     .OrderBy(h => h.Item3.A.Y - h.Item2.A.Y))
            {
                double x = right + 0.6 + row * 0.7;
                try
                {
                    var position = tg.CreatePoint2d(x, 0.5 * (t.Item2.A.Y + t.Item3.A.Y));
                    Inv.HoleThreadNote note;
                    note = sheet.DrawingNotes.HoleThreadNotes.Add(position, sheet.CreateGeometryIntent(t.Item3.Curve), false);
                    try { note.FormattedHoleThreadNote = t.Item1; } catch (Exception) { }
                    row++;
                }
                catch (Exception) { }
            }
        }

        /// The thread designation of the face behind a drawing curve, or null if the face has no thread.
        static string ThreadDesignation(Inv.DrawingCurve boundary)
        {
            try
            {
                var face = boundary.ModelGeometry as Inv.Face;
                if (face == null) return null;
                var infos = face.ThreadInfos;
                if (infos == null || infos.Count == 0) return null;
                return ((Inv.ThreadInfo)infos[1]).ThreadDesignation;
            }
            catch (Exception) { return null; }
        }

        /// The distinct diameters, in millimetres, of the part's threaded cylindrical faces.
        static List<double> ThreadedBoreDiametersMm(Inv.PartDocument pdoc)
        {
            var ds = new List<double>();
            foreach (Inv.SurfaceBody body in pdoc.ComponentDefinition.SurfaceBodies)
                foreach (Inv.Face face in body.Faces)
                {
                    {
                        if (face.SurfaceType != Inv.SurfaceTypeEnum.kCylinderSurface) continue;
                        try { var t = face.ThreadInfos; if (t == null || t.Count == 0) continue; } catch { continue; }
                        double d = Math.Round(((Inv.Cylinder)face.Geometry).Radius * 20, 2);
                        if (!ds.Any(o => Math.Abs(o - d) < 0.05)) ds.Add(d);
                    }
                }
            return ds;
        }

        // -------------------------------------------------------- the section

        /// The section through the axis: a vertical cut line across the end view, a little longer than the
        /// diameter, tied to the centre mark where there is one.
        static Inv.DrawingView AddSection(Inv.TransientGeometry tg, Inv.Sheet sheet, Inv.DrawingView parent, Inv.Point2d pos,
                                          double dCm, Inv.Centermark mark)
        {
            double half = 0.5 * dCm + CutOvershootCm / parent.Scale;
            var sketch = parent.Sketches.Add();
            sketch.Edit();
            var cut = sketch.SketchLines.AddByTwoPoints(tg.CreatePoint2d(0, half), tg.CreatePoint2d(0, -half));
            sketch.GeometricConstraints.AddVertical((Inv.SketchEntity)cut, true);
            if (mark != null)
                KeywaySketchConstraints.Constrain(tg, sketch, cut, new KeywayAnchor { Mark1 = mark });
            sketch.ExitEdit();
            var section = sheet.DrawingViews.AddSectionView(parent, sketch, pos, Inv.DrawingViewStyleEnum.kHiddenLineRemovedDrawingViewStyle,
                                                            parent.Scale, true, "", true, true, Type.Missing);
            try { section.ReverseDirection(); } catch (Exception) { }
            return section as Inv.DrawingView;
        }

        /// The section's centre line: a bisector between the longest horizontal above the axis and its mirror
        /// image below it.
        static void AddSectionAxis(Inv.Sheet sheet, Inv.DrawingView view)
        {
            double yAxis = view.Position.Y;
            var lines = AllLines(view);
            foreach (var upper in lines.Where(l => l.Horizontal && l.A.Y > yAxis + LineTol).OrderByDescending(l => l.MaxX - l.MinX))
            {
                var lower = LeftmostAt(lines, 2 * yAxis - upper.A.Y);
                if (lower != null)
                {
                    sheet.Centerlines.AddBisector(sheet.CreateGeometryIntent(upper.Curve), sheet.CreateGeometryIntent(lower.Curve));
                    return;
                }
            }
        }

        static List<Seg> AllLines(Inv.DrawingView view)
        {
            var lines = new List<Seg>();
            foreach (Inv.DrawingCurve curve in view.get_DrawingCurves(Type.Missing))
                if (ShaftDrawingBuilder.TryGetLine(curve, out var start, out var stop))
                    lines.Add(new Seg { Curve = curve, A = start, B = stop });
            return lines;
        }

        /// <summary>
        /// The section's diameters (groove floors and threaded bores excepted, the threads get notes of their
        /// own) as a column of vertical dimensions left of the view, one angle per distinct groove flank angle,
        /// and one radius per distinct fillet radius, on the highest arc of that radius.
        /// </summary>
        static void DimensionSection(Inv.Application app, Inv.Sheet sheet, Inv.DrawingView view, Inv.PartDocument pdoc, ShaftProfile prof)
        {
            var tg = app.TransientGeometry;
            var dims = sheet.DrawingDimensions.GeneralDimensions;
            double s = view.Scale;
            double yAxis = view.Position.Y;
            double left = view.Left;
            var lines = new List<Seg>();
            var arcs = new List<Inv.DrawingCurve>();
            foreach (Inv.DrawingCurve curve in view.get_DrawingCurves(Type.Missing))
            {
                if (curve.ProjectedCurveType == Inv.Curve2dTypeEnum.kCircularArcCurve2d) arcs.Add(curve);
                else if (ShaftDrawingBuilder.TryGetLine(curve, out var start, out var stop))
                    lines.Add(new Seg { Curve = curve, A = start, B = stop });
            }

            var grooves = FindGrooves(lines, yAxis);
            var grooveFloors = grooves.Select(g => 20 * (g.Floor.A.Y - yAxis) / s).ToList();
            var threaded = ThreadedBoreDiametersMm(pdoc);
            var diameters = prof.DistinctCylinderDiametersMm()
                                .Where(x => !grooveFloors.Any(g => Math.Abs(g - x) < 0.5))
                                .Concat(BoreDiametersMm(pdoc, prof))
                                .Where(x => !threaded.Any(t => Math.Abs(t - x) < 0.05))
                                .Distinct()
                                .OrderBy(x => x)
                                .ToList();

            int column = 0;
            foreach (double dMm in diameters)
            {
                double r = dMm / 20 * s;
                var up = LeftmostAt(lines, yAxis + r);
                var lo = LeftmostAt(lines, yAxis - r);
                if (up == null || lo == null) continue;
                double x = left - 0.6 - column * 0.7;
                Try("Ø" + dMm, () =>
                    dims.AddLinear(tg.CreatePoint2d(x, yAxis), sheet.CreateGeometryIntent(up.Curve), sheet.CreateGeometryIntent(lo.Curve),
                                   Inv.DimensionTypeEnum.kVerticalDimensionType, true, Type.Missing, Type.Missing).Text.FormattedText = "Ø<DimensionValue/>");
                column++;
            }

            var angles = new HashSet<int>();
            foreach (var g in grooves)
            {
                double angle = Math.Atan2(Math.Abs(g.Right.B.Y - g.Right.A.Y), Math.Abs(g.Right.B.X - g.Right.A.X));
                if (!angles.Add((int)Math.Round(angle * 180 / Math.PI))) continue;
                var textPos = tg.CreatePoint2d(g.Right.MinX - 0.6, g.Floor.A.Y + 0.5 * (g.Right.MaxY - g.Floor.A.Y));
                Try("groove angle", () =>
                    dims.AddAngular(textPos, sheet.CreateGeometryIntent(g.Floor.Curve), sheet.CreateGeometryIntent(g.Right.Curve),
                                    Type.Missing, true, true, false, Type.Missing, Type.Missing));
            }

            foreach (double radius in prof.FilletSegments().Select(f => Math.Round(f.FilletRadius, 4)).Distinct())
            {
                double r = radius * s;
                Inv.DrawingCurve best = null;
                Inv.Arc2d bestArc = null;
                foreach (var curve in arcs)
                {
                    Inv.Arc2d arc;
                    try { arc = (Inv.Arc2d)curve.Segments[1].Geometry; }
                    catch { continue; }
                    if (Math.Abs(arc.Radius - r) > 0.05 * r + LineTol) continue;
                    if (bestArc == null || arc.Center.Y > bestArc.Center.Y + LineTol ||
                        (Math.Abs(arc.Center.Y - bestArc.Center.Y) <= LineTol && arc.Center.X < bestArc.Center.X))
                    {
                        best = curve;
                        bestArc = arc;
                    }
                }
                if (best == null) continue;
                double mid = bestArc.StartAngle + 0.5 * bestArc.SweepAngle;
                double reach = r + 0.6;
                var textPos = tg.CreatePoint2d(bestArc.Center.X + reach * Math.Cos(mid) - 0.6,
                                               bestArc.Center.Y + reach * Math.Sin(mid) + 0.6);
                var arcCurve = best;
                Try("R" + radius * 10, () =>
                    dims.AddRadius(textPos, sheet.CreateGeometryIntent(arcCurve), false, false, false, Type.Missing, Type.Missing));
            }
        }

        /// The grooves above the axis: a horizontal floor with a sloping, not 45°, flank at each end, the left
        /// one falling towards the floor from the left and the right one rising from it to the right.
        static List<Groove> FindGrooves(List<Seg> lines, double yAxis)
        {
            var flanks = lines.Where(l => !l.Horizontal && !l.Vertical && Math.Min(l.A.Y, l.B.Y) > yAxis && !IsFortyFive(l)).ToList();
            var grooves = new List<Groove>();
            foreach (var floor in lines.Where(l => l.Horizontal && l.A.Y > yAxis + LineTol))
            {
                double y = floor.A.Y;
                var left = flanks.Where(l => Math.Min(l.A.Y, l.B.Y) >= y - LineTol &&
                                             Math.Abs(l.MaxX - floor.MinX) <= 0.3 && l.MidX < floor.MinX + 0.3)
                                 .FirstOrDefault(l => LowEnd(l).X >= HighEnd(l).X);
                var right = flanks.Where(l => Math.Min(l.A.Y, l.B.Y) >= y - LineTol &&
                                              Math.Abs(l.MinX - floor.MaxX) <= 0.3 && l.MidX > floor.MaxX - 0.3)
                                  .FirstOrDefault(l => LowEnd(l).X <= HighEnd(l).X);
                if (left != null && right != null)
                    grooves.Add(new Groove { Floor = floor, Left = left, Right = right });
            }
            return grooves;
        }

        /// A line at 45° to the sheet's axes.
        static bool IsFortyFive(Seg l)
        {
            double dx = Math.Abs(l.B.X - l.A.X), dy = Math.Abs(l.B.Y - l.A.Y);
            return dx > LineTol && Math.Abs(dx - dy) <= 0.02 * dx + LineTol;
        }

        /// The low and high ends of a line.
        static Inv.Point2d LowEnd(Seg l) => l.A.Y <= l.B.Y ? l.A : l.B;
        static Inv.Point2d HighEnd(Seg l) => l.A.Y <= l.B.Y ? l.B : l.A;

        // -------------------------------------------------------- the model's bores

        /// <summary>
        /// Every diameter, in millimetres, of the part's cylindrical faces along the axis that is not one of the
        /// profile's own cylinder diameters.
        /// </summary>
        static IEnumerable<double> BoreDiametersMm(Inv.PartDocument pdoc, ShaftProfile prof)
        {
            var seen = prof.Segments.Where(x => x.Type == ShaftSegmentType.Cylinder).Select(x => x.DiameterMm).ToList();
            var bores = new List<double>();
            foreach (Inv.SurfaceBody body in pdoc.ComponentDefinition.SurfaceBodies)
                foreach (Inv.Face face in body.Faces)
                {
                    {
                        if (face.SurfaceType != Inv.SurfaceTypeEnum.kCylinderSurface) continue;
                        var cyl = (Inv.Cylinder)face.Geometry;
                        if (Math.Abs(cyl.AxisVector.X * prof.Axis[0] + cyl.AxisVector.Y * prof.Axis[1] + cyl.AxisVector.Z * prof.Axis[2]) < 0.9999) continue;  // not along the axis
                        double dMm = Math.Round(cyl.Radius * 20, 2);
                        if (seen.Any(o => Math.Abs(o - dMm) < 0.05) || bores.Any(o => Math.Abs(o - dMm) < 0.05)) continue;
                        bores.Add(dMm);
                    }
                }
            return bores;
        }

        /// <summary>
        /// The bore's steps as a chain of horizontal dimensions below the section: between the vertical lines
        /// that reach from above the axis into the widest bore's band, one per position, leaving out the ends
        /// that run on into a sloping line (other than at the section's left and right edges).
        /// </summary>
        static void DimensionBoreSteps(Inv.TransientGeometry tg, Inv.Sheet sheet, Inv.DrawingView section,
                                       Inv.PartDocument pdoc, ShaftProfile prof)
        {
            var widest = BoreDiametersMm(pdoc, prof).ToList();
            if (widest.Count < 2) return;                               // no step in a bore that has none

            double s = section.Scale;
            double yAxis = section.Position.Y;
            double band = widest.Max() / 20 * s;                        // the widest bore's radius on the sheet
            double left = section.Left, right = section.Left + section.Width, bottom = section.Top - section.Height;

            var lines = AllLines(section);
            var slanted = lines.Where(l => !l.Horizontal && !l.Vertical).ToList();
            var bounds = new List<Seg>();
            foreach (var l in lines.Where(l => l.Vertical && l.MaxY > yAxis + LineTol && Math.Min(l.A.Y, l.B.Y) < yAxis + band - LineTol)
                                   .OrderBy(l => l.A.X))
            {
                bool atEdge = Math.Abs(l.A.X - left) <= LineTol || Math.Abs(l.A.X - right) <= LineTol;
                if (!atEdge)
                {
                    var hi = l.A.Y > l.B.Y ? l.A : l.B;                  // the upper end
                    if (slanted.Any(f => (Math.Abs(f.A.X - hi.X) <= LineTol && Math.Abs(f.A.Y - hi.Y) <= LineTol) ||
                                         (Math.Abs(f.B.X - hi.X) <= LineTol && Math.Abs(f.B.Y - hi.Y) <= LineTol)))
                        continue;
                }
                if (!bounds.Any(f => Math.Abs(f.A.X - l.A.X) <= LineTol)) bounds.Add(l);
            }
            if (bounds.Count < 3) return;                               // nothing between the two edges

            double y = bottom - 0.6;                                    // one line under the section
            for (int i = 0; i + 1 < bounds.Count; i++)
            {
                int j = i;
                Try("bore step", () => sheet.DrawingDimensions.GeneralDimensions.AddLinear(
                    tg.CreatePoint2d(0.5 * (bounds[j].A.X + bounds[j + 1].A.X), y),
                    sheet.CreateGeometryIntent(bounds[j].Curve),
                    sheet.CreateGeometryIntent(bounds[j + 1].Curve),
                    Inv.DimensionTypeEnum.kHorizontalDimensionType, true, Type.Missing, Type.Missing));
            }
        }

        // -------------------------------------------------------- helpers

        static bool HasFortyFive(Inv.DrawingView view)
        {
            try { return view != null && AllLines(view).Any(IsFortyFive); }
            catch { return true; }
        }

        /// The leftmost horizontal at an ordinate.
        static Seg LeftmostAt(List<Seg> lines, double y) =>
            lines.Where(l => l.Horizontal && Math.Abs(l.A.Y - y) <= LineTol)
                 .OrderBy(l => l.MinX).FirstOrDefault();

        static void Try(string what, Action a) { try { a(); } catch (Exception) { } }

        sealed class Seg
        {
            public Inv.DrawingCurve Curve;
            public Inv.Point2d A, B;
            public bool Horizontal => Math.Abs(A.Y - B.Y) <= LineTol;
            public bool Vertical => Math.Abs(A.X - B.X) <= LineTol;
            public double MinX => Math.Min(A.X, B.X);
            public double MaxX => Math.Max(A.X, B.X);
            public double MaxY => Math.Max(A.Y, B.Y);
            public double MidX => 0.5 * (A.X + B.X);
        }

        /// A groove's floor (its bottom, a horizontal) and its two flanks, as found in the section.
        sealed class Groove { public Seg Floor, Left, Right; }
    }
}
