using System;
using System.Collections.Generic;
using System.Linq;
using Inventor;
using BrareTro.Ui;

namespace BrareTro.Backend.AutoDrawing
{
    /// <summary>
    /// Builds a drawing for an assembly: a parts list and numbered balloons for the
    /// structured BOM, plus base/projected views.
    /// </summary>
    public static class AssemblyDrawingBuilder
    {
        /// <summary>
        /// Horizontal distance from the view's left or right edge to a balloon column, before the
        /// column is clamped to the sheet margin.
        /// </summary>
        private const double BalloonGap = 1.5;
        // Consecutive balloons in a column keep at least this much vertical distance.
        private const double BalloonSpacing = 1.2;
        // Clearance around a balloon when checking it against the parts list and title block.
        private const double BalloonRadius = 0.5;
        // The sheet border itself.
        private const double SheetMargin = 1.0;

        // Past this many top-level components only overall dimensions go on the drawing;
        // a weldment always gets its position dimensions.
        private const int MaxComponentsForPositions = 8;

        /// <summary>
        /// One balloon to place: the curve it points at, which column it goes in and its final
        /// sheet position.
        /// </summary>
        private sealed class BalloonTarget
        {
            public DrawingCurve Curve;
            // Midpoint of the curve the balloon points at.
            public Point2d Attach;
            /// <summary>
            /// True for the left column. Set from the attach point, then possibly flipped by
            /// MoveOverflow when a column is full.
            /// </summary>
            public bool Left;
            // Filled by the layout: where the balloon goes.
            public double X;
            public double Y;
        }

        // ---------------------------------------------------------------------
        //  Entry point
        // ---------------------------------------------------------------------

        /// <summary>Creates an assembly drawing with front, right, bottom and isometric views,
        /// a parts list and numbered balloons.</summary>
        public static bool CreateAssemblyDrawing(Application app, AssemblyDocument adoc,
            string templatePath, Action<string> log = null)
        {
            var ctx = AutoDrawingService.BeginDrawing(app, (Document)adoc, templatePath, true, log);
            if (ctx == null) return false;
            // Both fields are static and outlive a call, so they are reset before anything reads
            // them. _hasFramedoc is only set while the balloons are collected, and it decides the
            // cut-list formatting further down.
            _frameDocCache.Clear();
            _hasFramedoc = false;

            DrawingView iso = null, front = null, right = null, bottom = null;
            PartsList bom = null;
            double scale = 0;
            bool positions = false;
            Sheet sheet = null;

            try
            {
                TransientGeometry geo = app.TransientGeometry;
                sheet = ctx.Sheet;
                double sw = sheet.Width;
                double sh = sheet.Height;
                _Document designDoc = (_Document)adoc;

                // Initial positions are fractions of the sheet; on a 42 x 29.7 sheet the front
                // view starts at (9.24, 20.79). FitViews later measures and refits all four views.
                scale = AutoDrawingService.CalculateScale(adoc.ComponentDefinition.RangeBox, sw);
                DrawingViewStyleEnum hlr = DrawingViewStyleEnum.kHiddenLineRemovedDrawingViewStyle;
                front = sheet.DrawingViews.AddBaseView(designDoc,
                    geo.CreatePoint2d(sw * 0.22, sh * 0.70), scale,
                    ViewOrientationTypeEnum.kFrontViewOrientation, hlr);
                right = sheet.DrawingViews.AddProjectedView(front,
                    geo.CreatePoint2d(sw * 0.52, sh * 0.70), hlr);
                bottom = sheet.DrawingViews.AddProjectedView(front,
                    geo.CreatePoint2d(sw * 0.22, sh * 0.30), hlr);
                // The isometric is placed one scale rung below half the front's scale.
                iso = sheet.DrawingViews.AddBaseView(designDoc,
                    geo.CreatePoint2d(sw * 0.74, sh * 0.35),
                    DrawingRules.RungAtOrBelow(scale * 0.5),
                    ViewOrientationTypeEnum.kIsoTopRightViewOrientation, hlr);
                // The sheet is updated before the parts list, the fit and the balloons read the
                // views' geometry.
                ctx.Doc.Update();

                // Each step that fails is logged and skipped rather than failing the whole run.
                AutoDrawingService.RunStep(ctx, UiLanguage.T("Could not add the parts list"),
                    () => bom = AddBom(ctx, adoc, iso));
                // An unreadable occurrence count comes back as int.MaxValue, so that assembly gets
                // only overall dimensions unless it is a weldment. The flag must be known before
                // FitViews, because it sets the dimension bands.
                int topCount = CountTopLevelComponents(adoc);
                bool weldment = adoc.ComponentDefinition is WeldmentComponentDefinition;
                positions = weldment || topCount <= MaxComponentsForPositions;
                // Order matters: FitViews needs the parts list's box to place it, and AddBalloons
                // must run after the fit so the columns follow the final view positions and
                // parts-list location.
                AutoDrawingService.RunStep(ctx, UiLanguage.T("Could not fit the views to the sheet"),
                    () => FitViews(ctx, front, right, bottom, iso, scale, bom, positions));
                AutoDrawingService.RunStep(ctx, UiLanguage.T("Could not add the balloons"),
                    () => AddBalloons(ctx, adoc, iso, bom, front, right, bottom));

                AutoDrawingService.RunStep(ctx, UiLanguage.T("Could not add the overall dimensions"),
                    () => AutoDrawingService.AddOverallDimensions(app, sheet, front, 0.6, true, true));
                AutoDrawingService.RunStep(ctx, UiLanguage.T("Could not add the overall dimensions"),
                    () => AutoDrawingService.AddOverallDimensions(app, sheet, right, 0.6, true, false));
                // Position ordinates go only on the front view.
                if (positions)
                    AutoDrawingService.RunStep(ctx, UiLanguage.T("Could not add the ordinate dimensions"),
                        () => AddAssemblyOrdinateDimensions(
                            app, sheet, front, 0.5, false, false, false));
                else
                    log?.Invoke(UiLanguage.F(
                        "{0}: {1} components — only overall dimensions, positions would not be readable.\r\n",
                        ctx.Name, topCount));
                // Frame drawings get the CUTLIST parts-list style and columns sized to their content.
                if (_hasFramedoc)
                {
                    // Any failure while formatting leaves the parts list as it is, and the drawing
                    // still finishes.
                    try
                    {
                        // This is the first parts list on the sheet (the collection is 1-based),
                        // taken to be the one added by AddBom.
                        PartsList frameBom = ctx.Sheet.PartsLists[1];
                        // A missing style is left at the default.
                        foreach (Style style in ctx.Doc.StylesManager.PartsListStyles)
                            if (style.Name == "CUTLIST")
                            { frameBom.Style = style as PartsListStyle; break; }
                        // Approximate width of one character: font size times width scale.
                        double ch = frameBom.DataTextStyle.FontSize * frameBom.DataTextStyle.WidthScale;
                        // Every column is sized to its widest cell (title included) plus one
                        // blank character on each side.
                        int nCols = frameBom.PartsListColumns.Count;
                        // Sized nCols + 1 so the 1-based column numbers index it directly; slot 0
                        // is unused.
                        int[] widest = new int[nCols + 1];
                        for (int c = 1; c <= nCols; c++)
                            widest[c] = frameBom.PartsListColumns[c].Title?.Length ?? 0;
                        for (int r = 1; r <= frameBom.PartsListRows.Count; r++)
                        {
                            PartsListRow row = frameBom.PartsListRows[r];
                            // Hidden rows do not widen a column.
                            if (!row.Visible) continue;
                            for (int c = 1; c <= nCols; c++)
                            {
                                string cell = row[c].Value;
                                if (cell != null && cell.Length > widest[c])
                                    widest[c] = cell.Length;
                            }
                        }
                        // For a font size of 0.25, width scale 1.0 and a widest cell of 10
                        // characters: 0.25 * 12 / 1.3 ≈ 2.31.
                        for (int c = 1; c <= nCols; c++)
                            frameBom.PartsListColumns[c].Width = ch * (widest[c] + 2) / 1.3;
                    }
                    catch { }
                }

                AutoDrawingService.FinishDrawing(ctx);
                return true;
            }
            catch (Exception ex)
            {
                // Logs the name of the failing method when the exception carries one, then
                // discards the drawing.
                log?.Invoke(UiLanguage.F(
                    "{0} Drawing ERROR in {1}: {2}\r\n", ctx.Name,
                    ex.TargetSite != null ? ex.TargetSite.Name : "?", ex.Message));
                AutoDrawingService.AbortDrawing(ctx);
                return false;
            }
        }

        // Measures the views, gives each its dimension bands, places the parts list and
        // fits everything to the sheet in one pass.
        private static void FitViews(DrawingContext ctx, DrawingView front, DrawingView right, DrawingView bottom,
            DrawingView iso, double scale, PartsList bom, bool positions)
        {
            var views = new List<FitView>();
            // A view that cannot be measured is left out of the fit and gets no bands.
            FitView Take(DrawingView v, int column, int row, double factor)
            {
                FitView fit = SheetFit.Measure(v, column, row, factor);
                if (fit != null) views.Add(fit);
                return fit;
            }

            double dTop = DrawingRules.DimBandCm(1);
            double dSpan = 2.5;                        // 25 mm
            double dRun = DrawingRules.DimBandCm(2);
            // This depth is used for the band left of the front view and as the gutter passed to
            // PlacePartsList and SheetFit.Apply. It is deeper when position ordinates are coming.
            double dAbo = positions ? dRun : dTop;
            FitView vFront = Take(front, 0, 0, 1.0);
            // With positions, the deeper band goes below and a one-rung band above. Without them,
            // a one-rung band goes below and nothing above.
            if (vFront != null) { vFront.BandBelow = positions ? dRun : dTop;
                                  vFront.BandLeft = dAbo; vFront.BandAbove = positions ? dTop : 0; }
            FitView vRight = Take(right, 1, 0, 1.0);
            if (vRight != null) {
                vRight.BandBelow = dTop;
                vRight.BandLeft = dSpan;
            }
            FitView vBottom = Take(bottom, 0, 1, 1.0);
            if (vBottom != null) vBottom.BandLeft = dSpan;
            // Measured with factor 0.5, matching the half scale the isometric was created at. Its
            // single alternative cell (2, 0) makes it the view PlacePartsList may move.
            FitView vIso = Take(iso, 1, 1, 0.5);
            if (vIso != null) {
                vIso.BandLeft = dSpan; vIso.BandRight = dSpan;
                vIso.FallbackFactor = 0.2;
                vIso.GrowFactors = new[] { 1.0, 0.5 };
                vIso.AltCells = new[] { (2, 0) };
            }
            // The parts list is placed first so its area goes to SheetFit.Apply as a fixed region.
            List<SheetFit.Rect> fixedRegions =
                PlacePartsList(ctx, bom, views, dAbo);
            SheetFit.Apply(ctx.Sheet, ctx.App.TransientGeometry, scale, views, ctx.Log,
                dAbo, fixedRegions);
            ctx.Doc.Update();
        }

        // --- Parts list placement ---------------------------------------
        // Tries the parts list where it was placed and just above the title block, together
        // with the alternative cells of a movable view, and keeps the combination that lets
        // the views fit at the largest scale.
        private static List<SheetFit.Rect> PlacePartsList(DrawingContext ctx, PartsList bom, List<FitView> views, double gutter)
        {
            var regions = new List<SheetFit.Rect>();
            // Without a parts list there is no fixed region, and the views may use the whole
            // sheet.
            if (bom == null) return regions;
            try
            {
                Sheet sheet = ctx.Sheet;
                Box2d box = bom.RangeBox;
                double w = box.MaxPoint.X - box.MinPoint.X;
                double h = box.MaxPoint.Y - box.MinPoint.Y;
                Point2d pos = bom.Position;
                // Position is the table's anchor, not its corner: keep its offset to the top-right corner.
                double dx = pos.X - box.MaxPoint.X;   // anchor -> right edge
                double dyTop = pos.Y - box.MaxPoint.Y;

                var cands = new List<SheetFit.Rect> { new SheetFit.Rect(box.MinPoint.X, box.MinPoint.Y, box.MaxPoint.X, box.MaxPoint.Y) };
                try
                {
                    // Second candidate: right-aligned with the title block and 0.4 above its top.
                    // If the title block cannot be read, only the current place is tried.
                    Box2d tb = sheet.TitleBlock.RangeBox;
                    double ty = tb.MaxPoint.Y + 0.4;
                    cands.Add(new SheetFit.Rect(tb.MaxPoint.X - w, ty, tb.MaxPoint.X, ty + h));
                }
                catch { }

                // Only the first view with alternative cells is moved. In this drawing that is the
                // isometric.
                FitView orphan = views.FirstOrDefault(v => v.AltCells.Length > 0);
                var alts = new List<(int Col, int Row)>();
                // Alternative cells come before the view's own cell. Because only a strictly
                // larger scale replaces the best, ties favour the current parts-list place and
                // then the alternative cell.
                if (orphan != null) { alts.AddRange(orphan.AltCells); alts.Add((orphan.Column, orphan.Row)); }
                else alts.Add((-1, -1));

                SheetFit.Rect best = cands[0]; (int, int) bestAlt = alts[0];
                double bestScale = -1;
                foreach (var c in cands)
                    foreach (var a in alts)
                    {
                        // The trial loop leaves the view in the last cell it tried, so the winning
                        // cell is written back afterwards.
                        if (orphan != null) { orphan.Column = a.Col; orphan.Row = a.Row; }
                        double s = SheetFit.BestScale(sheet, views, gutter, new List<SheetFit.Rect> { c });
                        if (s > bestScale) { bestScale = s; best = c; bestAlt = a; }
                    }
                if (orphan != null) { orphan.Column = bestAlt.Item1; orphan.Row = bestAlt.Item2; }

                // The parts list is only repositioned when the title-block candidate won.
                if (!ReferenceEquals(best, cands[0]))
                {
                    bom.Position = ctx.App.TransientGeometry.CreatePoint2d(best.MaxX + dx, best.MaxY + dyTop);
                }
                regions.Add(best);
            }
            catch (Exception ex)
            {
                // On failure no region is returned, and the views are fitted as if the sheet had
                // no parts list.
                ctx.Log?.Invoke(UiLanguage.F(
                    "{0}: the parts list was left where it was ({1})\r\n", ctx.Name, ex.Message));
            }
            return regions;
        }

        // Counts the unsuppressed top-level occurrences; int.MaxValue when they cannot be read.
        private static int CountTopLevelComponents(AssemblyDocument adoc)
        {
            try
            {
                int n = 0;
                foreach (object o in adoc.ComponentDefinition.Occurrences)
                    if (!((ComponentOccurrence)o).Suppressed) n++;
                return n;
            }
            catch { return int.MaxValue; }
        }

        private static PartsList AddBom(DrawingContext ctx, AssemblyDocument adoc, DrawingView view)
        {
            TransientGeometry geo = ctx.App.TransientGeometry;
            // The structured BOM view is switched on before a structured parts list is requested.
            adoc.ComponentDefinition.BOM.StructuredViewEnabled = true;
            // Initial anchor 1 from the right edge and 2 from the top; PlacePartsList may move it.
            Point2d anchor = geo.CreatePoint2d(ctx.Sheet.Width - 1.0, ctx.Sheet.Height - 2.0);
            return ctx.Sheet.PartsLists.Add(view, anchor,
                PartsListLevelEnum.kStructured, Type.Missing, 1, true);
        }

        // Balloons go on the isometric first; whatever it cannot show is placed on the
        // fallback views in turn.
        private static void AddBalloons(DrawingContext ctx, AssemblyDocument adoc, DrawingView isometric, PartsList bom, params DrawingView[] fallbacks)
        {
            var missing = new List<string>();
            // A null filter means every top-level row is tried on the isometric.
            PlaceBalloons(ctx, adoc, isometric, bom, null, missing);
            foreach (DrawingView fb in fallbacks)
            {
                if (missing.Count == 0) break;
                // A null fallback view is skipped, and the missing rows carry on to the next one.
                if (fb == null) continue;
                // Copied before clearing, because the next call refills missing with what that
                // view cannot show either.
                var only = new HashSet<string>(missing, StringComparer.OrdinalIgnoreCase);
                missing.Clear();
                PlaceBalloons(ctx, adoc, fb, bom, only, missing);
            }
            if (missing.Count > 0)
                ctx.Log?.Invoke(UiLanguage.F(
                    "{0} - no balloon placed, not visible in any view: {1}\r\n", ctx.Name,
                    string.Join(", ", missing.Select(System.IO.Path.GetFileNameWithoutExtension))));
        }

        private static void PlaceBalloons(DrawingContext ctx, AssemblyDocument adoc, DrawingView view,
            PartsList bom, HashSet<string> only, List<string> missing)
        {
            Application app = ctx.App;
            TransientGeometry geo = app.TransientGeometry;
            Sheet sheet = ctx.Sheet;

            List<BalloonTarget> targets = CollectBalloonTargets(ctx, adoc, view, only, missing);
            if (targets.Count == 0) return;
            // Columns are computed before any balloon is added. The parts-list box keeps the right
            // column clear of the table.
            LayoutBalloons(targets, view, sheet, bom?.RangeBox);

            foreach (BalloonTarget t in targets.OrderByDescending(x => x.Y))
            {
                try
                {
                    ObjectCollection ptIntent = app.TransientObjects.CreateObjectCollection();
                    ptIntent.Add(geo.CreatePoint2d(t.X, t.Y));
                    ptIntent.Add(sheet.CreateGeometryIntent(t.Curve, PointIntentEnum.kMidPointIntent));
                    // One failed balloon is logged, and the rest are still added.
                    sheet.Balloons.Add(ptIntent);
                }
                catch (Exception ex)
                {
                    ctx.Log?.Invoke(UiLanguage.F(
                        "{0} could not add a balloon: {1}\r\n", ctx.Name, ex.Message));
                }
            }
        }

        // One target per top-level BOM row drawn in the view; frame assemblies get one per
        // child directly under the frame instead. Rows not drawn in the view go to missing.
        private static List<BalloonTarget> CollectBalloonTargets(DrawingContext ctx, AssemblyDocument adoc, DrawingView view,
            HashSet<string> only, List<string> missing)
        {
            Point2d vc = view.Position;
            // Per key, the curve whose midpoint is nearest the view centre wins. Keys ignore case,
            // like the file paths they are built from.
            var targetCurve = new Dictionary<string, (DrawingCurve Curve, Point2d Attach, double Dist)>(StringComparer.OrdinalIgnoreCase);
            var topTargetCurve = new Dictionary<string, (DrawingCurve Curve, Point2d Attach, double Dist)>(StringComparer.OrdinalIgnoreCase);
            foreach (DrawingCurve curve in view.get_DrawingCurves(Type.Missing))
            {
                try
                {
                    ComponentOccurrence leafOccurrence = OccurrenceOf(curve.ModelGeometry);
                    if (leafOccurrence == null) continue;
                    ComponentOccurrence topOccurrence = GetTopLevelOccurrence(leafOccurrence);
                    string topFile = GetOccDocFileName(topOccurrence);
                    if (string.IsNullOrEmpty(topFile)) continue;
                    Point2d attach = curve.MidPoint;
                    double dx = attach.X - vc.X, dy = attach.Y - vc.Y;
                    double dist = Math.Sqrt(dx * dx + dy * dy);
                    if (IsFrameOccurrence(topOccurrence))
                    {
                        // Frame mode: the frame itself gets no balloon; each child directly
                        // under it does, keyed by frame and child document.
                        _hasFramedoc = true;
                        ComponentOccurrence child = GetChildUnder(leafOccurrence, topOccurrence);
                        if (child == null || ReferenceEquals(child, topOccurrence)) continue;
                        string childFile = GetOccDocFileName(child);
                        if (string.IsNullOrEmpty(childFile)) continue;
                        string key = topFile + "|" + childFile;
                        if (!targetCurve.TryGetValue(key, out var best) || dist < best.Dist)
                            targetCurve[key] = (curve, attach, dist);
                    }
                    else
                    {
                        if (!topTargetCurve.TryGetValue(topFile, out var best) || dist < best.Dist)
                            topTargetCurve[topFile] = (curve, attach, dist);
                    }
                }
                catch { }
            }

            var targets = new List<BalloonTarget>();
            foreach (BOMRow topRow in adoc.ComponentDefinition.BOM.BOMViews["Structured"].BOMRows)
            {
                // Rows numbered with a dot are nested rows. Only top-level rows get balloons.
                if (topRow.ItemNumber.Contains(".")) continue;
                Document docObj = (Document)topRow.ComponentDefinitions[1].Document;
                string file = docObj.FullFileName;
                // In fallback passes, only rows still missing are considered.
                if (only != null && !only.Contains(file)) continue;

                // One balloon per top row; a frame assembly gets one per child instead.
                if (IsFrameDoc(docObj))
                {
                    bool any = false;
                    foreach (var kv in targetCurve)
                    {
                        if (!kv.Key.StartsWith(file + "|", StringComparison.OrdinalIgnoreCase)) continue;
                        targets.Add(new BalloonTarget { Curve = kv.Value.Curve, Attach = kv.Value.Attach });
                        any = true;
                    }
                    // A frame with no child drawn in this view is reported by its own file.
                    if (!any) missing.Add(file);
                    continue;
                }

                if (!topTargetCurve.TryGetValue(file, out var target)) { missing.Add(file); continue; }
                targets.Add(new BalloonTarget { Curve = target.Curve, Attach = target.Attach });
            }
            return targets;
        }

        private static void LayoutBalloons(List<BalloonTarget> ts, DrawingView view, Sheet sheet, Box2d bomBox)
        {
            // Left or right border by which side of the view the part attaches to.
            double cx = view.Position.X;
            // The column is chosen by which side of the view centre the attach point lies on.
            foreach (var t in ts) t.Left = t.Attach.X < cx;

            // x of a balloon: just outside the view on either side, kept on the sheet.
            double left = Math.Max(SheetMargin, view.Left - BalloonGap);
            double right = Math.Min(sheet.Width - SheetMargin, view.Left + view.Width + BalloonGap);
            double m = SheetMargin;
            double upper = sheet.Height - m;
            double leftBottom = m;
            double rightBottom = m;
            double rightTop = upper;
            // A column that runs past the title block starts above it.
            try
            {
                Box2d tbb = sheet.TitleBlock.RangeBox;
                // Lowest allowed balloon centre for a column that overlaps the title block: its
                // top plus the radius plus 0.3.
                double rungTop = tbb.MaxPoint.Y + BalloonRadius + 0.3;
                if (left + BalloonRadius >= tbb.MinPoint.X && left - BalloonRadius <= tbb.MaxPoint.X)
                    leftBottom = Math.Max(leftBottom, rungTop);
                if (right + BalloonRadius >= tbb.MinPoint.X && right - BalloonRadius <= tbb.MaxPoint.X)
                    rightBottom = Math.Max(rightBottom, rungTop);
            }
            catch { }
            // When the right column runs past the parts list it keeps to the larger free span,
            // below or above the list.
            if (bomBox != null && right + BalloonRadius >= bomBox.MinPoint.X && right - BalloonRadius <= bomBox.MaxPoint.X)
            {
                double belowTop = bomBox.MinPoint.Y - BalloonRadius - 0.3;
                double aboveBottom = bomBox.MaxPoint.Y + BalloonRadius + 0.3;
                if (belowTop - rightBottom >= rightTop - aboveBottom)
                    rightTop = Math.Min(rightTop, belowTop);
                else
                    rightBottom = Math.Max(rightBottom, aboveBottom);
            }
            // Capacity is the whole spacings that fit, plus one. A span of 27.7 gives 23 + 1 = 24.
            // The left column is trimmed first, then the right.
            MoveOverflow(ts, true, (int)((upper - leftBottom) / BalloonSpacing) + 1, cx);
            MoveOverflow(ts, false, (int)((rightTop - rightBottom) / BalloonSpacing) + 1, cx);
            PlaceColumn(ts.Where(t => t.Left).ToList(), left, leftBottom, upper);
            PlaceColumn(ts.Where(t => !t.Left).ToList(), right, rightBottom, rightTop);
        }

        // While a column holds more balloons than fit, the one attached nearest the view
        // centre moves to the other side.
        private static void MoveOverflow(List<BalloonTarget> ts, bool fromLeft, int cap, double cx)
        {
            // A negative capacity counts as zero, so a column whose top lies below its floor is
            // emptied.
            while (ts.Count(t => t.Left == fromLeft) > Math.Max(cap, 0))
                ts.Where(t => t.Left == fromLeft).OrderBy(t => Math.Abs(t.Attach.X - cx)).First().Left = !fromLeft;
        }

        private static void PlaceColumn(List<BalloonTarget> col, double x, double yMin, double yMax)
        {
            // Highest attach point first: each balloon sits no higher than its part and the
            // column top, and at least BalloonSpacing below the one above; a second pass from
            // the bottom lifts the balloons clear of the column floor.
            col = col.OrderByDescending(t => t.Attach.Y).ToList();
            int n = col.Count;
            if (n == 0) return;

            double prevTop = double.MaxValue;
            foreach (var t in col)
            {
                t.X = x;
                // The first balloon is capped only by its attach point and the column top.
                t.Y = Math.Min(Math.Min(t.Attach.Y, yMax), prevTop - BalloonSpacing);
                prevTop = t.Y;
            }
            double prevFloor = double.MinValue;
            for (int i = n - 1; i >= 0; i--)
            {
                // The bottom balloon is raised to the floor, and each one above to at least
                // BalloonSpacing over the one below it. With floor 1, top 5 and attach points at
                // 0.5, 0.4 and 0.3: the first pass gives 0.5, -0.7, -1.9, and this pass gives 3.4,
                // 2.2, 1.
                col[i].Y = Math.Max(col[i].Y, i == n - 1 ? yMin : prevFloor + BalloonSpacing);
                prevFloor = col[i].Y;
            }
        }

        // ---------------------------------------------------------------------
        //  Helpers
        // ---------------------------------------------------------------------

        // Occurrence that holds an edge or face proxy; null for other geometry.
        private static ComponentOccurrence OccurrenceOf(object modelGeometry)
        {
            try
            {
                if (modelGeometry is EdgeProxy ep) return ep.ContainingOccurrence;
                if (modelGeometry is FaceProxy fp) return fp.ContainingOccurrence;
            }
            catch { }
            return null;
        }
        // Walks a proxy's ContainingOccurrence chain to its top-level occurrence.
        private static ComponentOccurrence GetTopLevelOccurrence(ComponentOccurrence occ)
        {
            while (occ is ComponentOccurrenceProxy occProxy && occProxy.ContainingOccurrence != null)
                occ = occProxy.ContainingOccurrence;
            return occ;
        }

        // ---------------------------------------------------------------------
        //  Assembly ordinate dimensions (positions)
        // ---------------------------------------------------------------------

        // Ordinates along both axes of the view: the outermost straight edges plus, per
        // occurrence, its leftmost vertical and lowest horizontal edge.
        public static void AddAssemblyOrdinateDimensions(Application app, Sheet sheet, DrawingView view,
            double margin = 0.5, bool skipX = false, bool skipY = false, bool leafLevel = false)
        {
            if (view == null) return;

            // Every ordinate is added with Inverse false.
            void AddOrdinate(List<(double X, GeometryIntent Intent, bool Inverse)> list, DrawingCurve curve, double value)
            {
                list.Add((value, sheet.CreateGeometryIntent(curve, Type.Missing), false));
            }

            DrawingCurve minXCurve = null, maxXCurve = null, minYCurve = null, maxYCurve = null;
            double minX = double.MaxValue, maxX = double.MinValue;
            double minY = double.MaxValue, maxY = double.MinValue;
            var xByOccurrence = new Dictionary<string, (double Pos, double Length, DrawingCurve Curve)>();
            var yByOccurrence = new Dictionary<string, (double Pos, double Length, DrawingCurve Curve)>();

            foreach (DrawingCurve curve in view.get_DrawingCurves(Type.Missing))
            {
                try
                {
                    if (curve.ProjectedCurveType != Curve2dTypeEnum.kLineCurve2d
                        && curve.ProjectedCurveType != Curve2dTypeEnum.kLineSegmentCurve2d) continue;
                    Point2d start = curve.StartPoint;
                    Point2d end = curve.EndPoint;
                    if (start == null || end == null) continue;
                    // Tolerance is 0.001 in sheet units. A degenerate segment passes both tests
                    // and is treated as vertical.
                    bool vertical = Math.Abs(end.X - start.X) < 0.001;
                    bool horizontal = Math.Abs(end.Y - start.Y) < 0.001;
                    if (!vertical && !horizontal) continue;

                    double length = Math.Sqrt(Math.Pow(end.X - start.X, 2) + Math.Pow(end.Y - start.Y, 2));
                    // For a vertical edge this is its X and for a horizontal edge its Y, taken at
                    // the midpoint.
                    double pos = vertical ? (start.X + end.X) / 2 : (start.Y + end.Y) / 2;
                    if (vertical)
                    {
                        if (pos < minX) { minX = pos; minXCurve = curve; }
                        if (pos > maxX) { maxX = pos; maxXCurve = curve; }
                    }
                    else
                    {
                        if (pos < minY) { minY = pos; minYCurve = curve; }
                        if (pos > maxY) { maxY = pos; maxYCurve = curve; }
                    }

                    EdgeProxy edge = curve.ModelGeometry as EdgeProxy;
                    if (edge == null) continue;
                    // With leafLevel false, every edge of one top-level occurrence shares a key,
                    // except inside frames, which key by full path.
                    string key = GetOccurrenceKey(edge.ContainingOccurrence, !leafLevel);
                    var byOccurrence = vertical ? xByOccurrence : yByOccurrence;
                    // Lowest position wins; on a tie the longer edge.
                    if (!byOccurrence.TryGetValue(key, out var best) || pos < best.Pos - 0.001
                        || Math.Abs(pos - best.Pos) <= 0.001 && length > best.Length)
                        byOccurrence[key] = (pos, length, curve);
                }
                catch { }
            }

            var xOrdinates = new List<(double X, GeometryIntent Intent, bool Inverse)>();
            var yOrdinates = new List<(double X, GeometryIntent Intent, bool Inverse)>();
            // Each list runs outermost-min, then one entry per occurrence, then outermost-max.
            if (minXCurve != null) AddOrdinate(xOrdinates, minXCurve, minX);
            foreach (var entry in xByOccurrence.Values) AddOrdinate(xOrdinates, entry.Curve, entry.Pos);
            if (maxXCurve != null) AddOrdinate(xOrdinates, maxXCurve, maxX);
            if (minYCurve != null) AddOrdinate(yOrdinates, minYCurve, minY);
            foreach (var entry in yByOccurrence.Values) AddOrdinate(yOrdinates, entry.Curve, entry.Pos);
            if (maxYCurve != null) AddOrdinate(yOrdinates, maxYCurve, maxY);

            var added = AutoDrawingService.AddOrdinateSets(app, sheet, view, xOrdinates, yOrdinates,
                margin, skipX, skipY, 0.05, null);
            // The overall dimensions are pushed outward past the ordinate sets just added.
            AutoDrawingService.MoveOverallsClearOfOrdinates(sheet, view, added.Item1, added.Item2, true);
        }

        // A frame is an assembly document carrying the "FrameDoc" interest. Cached per path.
        private static bool IsFrameDoc(Document doc)
        {
            string path = doc.FullFileName;
            if (_frameDocCache.TryGetValue(path, out bool isFrame)) return isFrame;
            // Only assembly documents can be frames. The result is cached even when false, and the
            // cache is cleared at the start of every drawing.
            isFrame = doc.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject
                && doc.DocumentInterests.HasInterest("FrameDoc");
            _frameDocCache[path] = isFrame;
            return isFrame;
        }

        private static bool IsFrameOccurrence(ComponentOccurrence top)
        {
            try
            {
                // Parts and other non-assembly definitions are never frames. Any read error also
                // counts as not a frame.
                if (top.Definition.Type != ObjectTypeEnum.kAssemblyComponentDefinitionObject) return false;
                return IsFrameDoc((Document)top.Definition.Document);
            }
            catch { return false; }
        }

        // The occurrence in the leaf's chain that sits directly under top; null when the
        // chain does not pass through top.
        private static ComponentOccurrence GetChildUnder(ComponentOccurrence leaf, ComponentOccurrence top)
        {
            ComponentOccurrence child = leaf;
            ComponentOccurrence parent = (leaf as ComponentOccurrenceProxy)?.ContainingOccurrence;
            // Stops at top, or at the root when top is not in the chain. A leaf that is itself top
            // has no parent, so null is returned.
            while (parent != null && !ReferenceEquals(parent, top))
            {
                child = parent;
                parent = (parent as ComponentOccurrenceProxy)?.ContainingOccurrence;
            }
            return ReferenceEquals(parent, top) ? child : null;
        }

        private static string GetOccDocFileName(ComponentOccurrence occ)
        {
            try
            {
                // Null when the definition or its document cannot be read; callers skip such
                // curves.
                return ((Document)occ.Definition.Document).FullFileName;
            }
            catch { return null; }
        }

        // Name of the top-level occurrence, or the full occurrence path when the whole
        // path is wanted or the top level is a frame.
        private static string GetOccurrenceKey(ComponentOccurrence occ, bool topOnly)
        {
            var chain = new List<ComponentOccurrence>();
            // Built from the leaf upward, then reversed, so chain[0] is the top-level occurrence.
            for (ComponentOccurrence o = occ; o != null; o = (o as ComponentOccurrenceProxy)?.ContainingOccurrence)
                chain.Add(o);
            chain.Reverse();
            if (topOnly && !IsFrameOccurrence(chain[0]))
                return chain[0].Name;
            // Names are joined by "/", e.g. "A:1/B:2".
            return string.Join("/", chain.Select(o => o.Name));
        }

        // Set when a balloon target lies in a frame assembly.
        private static bool _hasFramedoc = false;

        // Memoizes the IsFrameDoc interest probe per document path.
        private static readonly Dictionary<string, bool> _frameDocCache = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
    }
}
