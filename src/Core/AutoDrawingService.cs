/*
 * Lays out the views of an Inventor part drawing on its sheet and classifies parts to decide how
 * they are drawn and dimensioned. FitViewsToSheet places the views in a grid, lets
 * ChooseArrangement try moving the flat pattern and iso view, and hands the grid to SheetFit to
 * pick the scale. LayOutBentPart is a hand-built layout for bent parts that tries preferred scales
 * from the largest down. GrowIsometric later moves the iso view into free space among views,
 * notes, dimensions and hole tables already on the sheet. The shape tests read the part's range
 * box and faces. BuildPartCamera also sets the shared partSinifi field as a side effect.
 */
using Inventor;
using System;
using System.Collections.Generic;
using System.Linq;
using BrareTro.Ui;

namespace BrareTro.Backend.AutoDrawing
{
    public static partial class SheetMetalDrawingBuilder
    {
        /// <summary>
        /// Builds one FitView per view with its grid cell and dimension-band counts, marks the hole
        /// tables as areas to keep clear, and returns the scale SheetFit.Apply chose. If anything
        /// throws, it logs the failure and returns the scale it was given.
        /// </summary>
        private static double FitViewsToSheet(Inventor.Application app, DrawingDocument doc, Sheet sheet,
            double scale, DrawingView front, DrawingView right, DrawingView below, DrawingView iso,
            DrawingView flat, Action<string> log, DrawingView profile = null, bool topRightTaken = false,
            bool flatSheet = false, SheetMetalComponentDefinition smcd = null, (int text, int adds) chainRows = default,
            DrawingView holeView = null, Inventor.HoleTable table = null, bool holeOrdinates = false,
            IEnumerable<Inventor.HoleTable> moreTables = null)
        {
            try
            {
                // Brings the document up to date before any view extent or profile row count is
                // read.
                doc.Update();
                var views = new List<FitView>();

                // True when the profile view sits in the right-hand cell, so the right view takes
                // its band counts from the profile rows.
                var plateSheet = profile != null && profile == right;
                // LayOutBentPart uses Item1 to Item4 of ProfileRows as the bands above, below,
                // left and right of a view. With no profile, all four are zero.
                var p = profile == null ? (0, 0, 0, 0) : ProfileRows(app, sheet, profile);
                var onPlateSheet = front != null && front == profile;
                // When the front view is itself the profile, its bands come from the profile rows.
                // One band count is raised to at least two when hole ordinates are drawn, and
                // another to at least one.
                if (onPlateSheet)
                    Place(front, 0, 0, 1, Math.Max(p.Item3, holeOrdinates ? 2 : 0), p.Item4,
                        p.Item1, 0, Math.Max(p.Item2, 1), views);
                else if (smcd == null || holeOrdinates)
                    Place(front, 0, 0, 1, 2, 0, 1, 0, 1, views);
                else
                    Place(front, 0, 0, 1, 0, chainRows.adds,
                        0, 0, chainRows.text > 0 ? chainRows.text + 1 : 2, views);

                // The right view is the profile, or with holes on it has to make room for their ordinates.
                var holeOrd = right != null && right == holeView;
                // The right view takes the profile rows when it is the profile, or two bands on
                // two sides when it carries the hole view's ordinates. Otherwise a part that is
                // not sheet metal gets one band.
                Place(right, 1, 0, 1, plateSheet ? p.Item3 : (smcd == null ? 1 : 0), plateSheet ? p.Item4 :
                    holeOrd ? 2 : 0, plateSheet ? p.Item1 : 0, 0, plateSheet ? p.Item2 :
                    holeOrd ? 2 : 0, views);
                var profileBelow = below != null && below == profile;
                // When the lower view is not the profile, its last band count is 0 for a flat
                // sheet, 3 for a part that is not sheet metal, and 2 for sheet metal.
                Place(below, 0, 1, 1, 0, profileBelow ? p.Item4 : 0, profileBelow ? p.Item1 : 0, 0,
                    profileBelow ? p.Item2 : flatSheet ? 0 : (smcd == null ? 3 : 2), views);
                // Reports whether the flat pattern's bend chain dimensions go on its left and
                // whether a bend table comes with them. Both values size the flat view's bands
                // below.
                var fl = BendChainSides(flat);
                var tableUnderBend = fl.table ? 3 : 1;
                // The flat view goes in column 2 with 3 bands when a bend table is present, or 1
                // band otherwise.
                Place(flat, 2, 0, 0.62, 1, !fl.left ? 0 : fl.table ? 3 : 2, tableUnderBend,
                    0.2, 1, views);
                // The iso view takes the top cell of column 2 only when there is no flat view and
                // the top right is free. Otherwise it goes one row lower.
                Place(iso, 2, flat == null && !topRightTaken ? 0 : 1, 0.5, 0, 0, 0, 0.2, 0, views);
                var isoView = views.FirstOrDefault(fv => fv.View == iso);
                if (isoView != null)
                {
                    // The iso view may be drawn at full or half of the sheet scale and may shrink
                    // further when space is short.
                    isoView.GrowFactors = new[] { 1d, 0.5 };
                    isoView.ShrinksFreely = true;
                }
                var flatView = views.FirstOrDefault(fv => fv.View == flat);
                if (flatView != null)
                {
                    // This is how far the flat view may reach past the grid edge for its chain
                    // bands. With chains on the left and a table, it is 0.2 + 0.4 + 0.7 = 1.3;
                    // without a table, 0.6; with no left chain, 0.
                    flatView.ReachPastEdge = !fl.left ? 0 : 0.2 + 0.4 + (fl.table ? 0.7 : 0);
                    flatView.GrowFactors = new[] { 1d };
                    // When the flat view stays in column 2, it and the iso view get an alternative
                    // cell (row 1 for the flat, row 1 column 1 for the iso), presumably for when
                    // the preferred cell is occupied.
                    if (flatView.Column == 2)
                        flatView.AltCells = new[] { (taken: 1, alt: 0) };
                    if (isoView != null)
                        isoView.AltCells = new[] { (taken: 1, alt: 1) };
                }

                // No view ended up in the list, so the incoming scale is returned without fitting.
                if (views.Count == 0)
                    return scale;

                // Every placed hole table is an area the views have to keep clear of.
                var keepClear = new List<SheetFit.Rect>();
                // The main table and any extra tables are combined, with nulls dropped. Each
                // table's range box, in sheet coordinates, becomes a keep-clear rectangle.
                foreach (var ht in new[] { table }.Concat(moreTables ?? Enumerable.Empty<Inventor.HoleTable>()).Where(x => x != null))
                {
                    var box = ht.RangeBox;
                    keepClear.Add(new SheetFit.Rect(box.MinPoint.X, box.MinPoint.Y, box.MaxPoint.X, box.MaxPoint.Y));
                }

                // The flat and iso cells may move here, so every scale calculation below sees the
                // final arrangement.
                ChooseArrangement(sheet, views, flatView, isoView, keepClear);

                // When the tables cost the views scale, ask for larger paper.
                if (keepClear.Count > 1)
                {
                    // This uses the same clearance as ChooseArrangement, so both compare scales on
                    // equal terms.
                    var clearance = 2.7;
                    var without = SheetFit.BestScale(sheet, views, clearance, new List<SheetFit.Rect>());
                    var with = SheetFit.BestScale(sheet, views, clearance, keepClear);
                    // The flag is shared state read elsewhere. It is only raised here, and only
                    // when two or more tables are present and they lower the best scale.
                    if (without > with + 1e-9)
                        DrawingPreferences.WantsLargerPaper = true;
                }

                // Applies the chosen scale and positions to the views. The second document update
                // makes the moved views current before the scale is returned.
                var chosen = SheetFit.Apply(sheet, app.TransientGeometry, scale, views, log, null, keepClear);
                doc.Update();
                return chosen;
            }
            catch (Exception ex)
            {
                // On failure the caller keeps its scale. The message is formatted through
                // UiLanguage with the scale in drawing notation.
                log?.Invoke(UiLanguage.F("Fit to sheet failed, kept {0}: {1}\r\n", DrawingRules.FormatScale(scale), ex.Message));
                return scale;
            }
        }

        /// <summary>
        /// A plate the laser cuts complete: plate-shaped, with no countersink, no tapped hole and
        /// no face lying between its two sides.
        /// </summary>
        private static bool IsLaserOnlyPlate(PartDocument part)
        {
            try
            {
                // A part that is not plate-shaped fails at once, before any face is inspected.
                if (!IsLaserPlateShape(part)) return false;
                var box = part.ComponentDefinition.RangeBox;
                var min = new[] { box.MinPoint.X, box.MinPoint.Y, box.MinPoint.Z };
                var max = new[] { box.MaxPoint.X, box.MaxPoint.Y, box.MaxPoint.Z };
                // The thin axis is the box axis with the smallest extent. On a tie, the lower axis
                // index wins, because only a strictly smaller extent replaces it.
                var thinAxis = 0;
                for (var i = 1; i < 3; i++)
                    if (max[i] - min[i] < max[thinAxis] - min[thinAxis]) thinAxis = i;
                foreach (SurfaceBody body in part.ComponentDefinition.SurfaceBodies)
                    foreach (Face face in body.Faces)
                        switch (face.SurfaceType)
                        {
                            // Any cone face ends the test, so one countersink anywhere rules out
                            // laser-only cutting.
                            case SurfaceTypeEnum.kConeSurface:
                                return false;                       // a countersink
                            case SurfaceTypeEnum.kCylinderSurface:
                                // A failing thread query is ignored and the cylinder counts as a
                                // plain hole.
                                try { if (face.ThreadInfos?.Count > 0) return false; } catch { }   // a hole to tap
                                break;
                            case SurfaceTypeEnum.kPlaneSurface:
                            {
                                var plane = (Plane)face.Geometry;
                                var axis = new[] { plane.Normal.X, plane.Normal.Y, plane.Normal.Z };
                                // The plane is treated as a face across the plate when its normal
                                // is within about 2.6 degrees of the thin axis (|component| ≥
                                // 0.999).
                                if (!(Math.Abs(axis[thinAxis]) < 0.999))
                                {
                                    var rootArr = new[] { plane.RootPoint.X, plane.RootPoint.Y, plane.RootPoint.Z };
                                    // A face lying strictly more than 1e-3 cm inside both outer
                                    // faces is a step within the thickness. Faces on the two outer
                                    // sides pass.
                                    if (rootArr[thinAxis] > min[thinAxis] + 1e-3 && rootArr[thinAxis] < max[thinAxis] - 1e-3)
                                        return false;               // a recess
                                }
                                break;
                            }
                        }
                return true;
            }
            catch
            {
                // Any API failure classifies the part as not laser-only.
                return false;
            }
        }

        /// <summary>
        /// A solid imported from another system: it has features, and every one of them is a base feature.
        /// </summary>
        private static bool IsBareImport(PartDocument part)
        {
            try
            {
                var features = part.ComponentDefinition.Features;
                // A part with no features at all is not counted as an import.
                return features.Count > 0 && features.Cast<PartFeature>()
                    .All(f => f.Type == ObjectTypeEnum.kBaseFeatureObject);
            }
            catch { return false; }
        }

        /// <summary>
        /// Plate-shaped: the thinnest extent of the part's box is at most 4 cm and at most a tenth
        /// of the next one.
        /// </summary>
        private static bool IsLaserPlateShape(PartDocument part)
        {
            try
            {
                var box = part.ComponentDefinition.RangeBox;
                var dims = new[]
                {
                    box.MaxPoint.X - box.MinPoint.X,
                    box.MaxPoint.Y - box.MinPoint.Y,
                    box.MaxPoint.Z - box.MinPoint.Z
                };
                // Sorting puts the thinnest extent first. For example, extents 50, 0.5 and 30 cm
                // sort to 0.5, 30, 50, and 0.5 ≤ 4 and 0.5 ≤ 3 make the part plate-shaped.
                Array.Sort(dims);
                return dims[0] <= 4 && dims[0] <= dims[1] * 0.1;
            }
            catch { return false; }
        }

        /// <summary>
        /// True when the thinnest extent of the part's box is at most 1 cm and at most a twentieth
        /// of the next one.
        /// </summary>
        private static bool IsThinPlate(PartDocument part)
        {
            try
            {
                var box = part.ComponentDefinition.RangeBox;
                var dims = new[]
                {
                    box.MaxPoint.X - box.MinPoint.X,
                    box.MaxPoint.Y - box.MinPoint.Y,
                    box.MaxPoint.Z - box.MinPoint.Z
                };
                Array.Sort(dims);
                // With extents 0.8 and 12 cm, 0.8 ≤ 1 holds but 0.8 > 12 × 0.05 = 0.6, so the part
                // is not thin.
                return dims[0] <= 1.0 && dims[0] <= dims[1] * 0.05;
            }
            catch { return false; }
        }

        /// <summary>
        /// Places main and side view along the top, the iso view to their right (or above the title
        /// block when it does not fit there) and the flat pattern below, trying the preferred scales
        /// from the largest down. Returns false when no scale fits.
        /// </summary>
        private static bool LayOutBentPart(Inventor.Application app, DrawingDocument doc, Sheet sheet,
            DrawingView main, DrawingView side, DrawingView iso, DrawingView flat, DrawingView profile,
            ref double scale)
        {
            try
            {
                // Each view's size is measured at unit scale, so widths and heights below are unit
                // sizes multiplied by a candidate scale.
                doc.Update();
                var mainFit = SheetFit.Measure(main, 0, 0, 1);
                var sideFit = SheetFit.Measure(side, 0, 0, 1);
                var flatFit = SheetFit.Measure(flat, 0, 0, 1);
                var isoFit = SheetFit.Measure(iso, 0, 0, 1);
                // If any of the four views cannot be measured, no layout is attempted.
                if (mainFit == null || sideFit == null || flatFit == null || isoFit == null)
                    return false;
                var usable = SheetFit.Usable(sheet);
                var titleBlock = SheetFit.TitleBlockBox(sheet);
                // Only the view that is the profile gets profile row counts. The other gets zeros.
                var sideRows = profile == side ? ProfileRows(app, sheet, profile) : (0, 0, 0, 0);
                var mainRows = profile == main ? ProfileRows(app, sheet, profile) : (0, 0, 0, 0);
                var chain = BendChainSides(flat);
                var gap = LazerRowSpacing;
                // Main and side views get at least one dimension band on the left and below, even
                // with no profile rows.
                var mainLeft = DrawingRules.DimBandCm(Math.Max(1, mainRows.Item3));
                var mainBelow = DrawingRules.DimBandCm(Math.Max(1, mainRows.Item2));
                // The gap between the main and side views holds the side view's left bands plus
                // the main view's right bands.
                var between = DrawingRules.DimBandCm(Math.Max(1, sideRows.Item3)) + DrawingRules.DimBandCm(mainRows.Item4);
                var sideRight = DrawingRules.DimBandCm(sideRows.Item4);
                var sideBelow = DrawingRules.DimBandCm(Math.Max(1, sideRows.Item2));
                var above = DrawingRules.DimBandCm(Math.Max(sideRows.Item1, mainRows.Item1));
                // The flat view reserves two bands above when a bend table accompanies its chain,
                // otherwise one.
                var flatAbove = DrawingRules.DimBandCm(chain.table ? 2 : 1);
                var margin = DrawingRules.DimBandCm(1);
                var flatRight = DrawingRules.DimBandCm(!chain.left ? 0 : chain.table ? 3 : 2);
                // Scales are tried largest first and capped at SheetFit.MaxScale when that cap is
                // positive. The first scale that fits is the one kept.
                var scales = DrawingRules.PreferredScales
                    .Where(x => SheetFit.MaxScale <= 0 || x <= SheetFit.MaxScale + 1e-9)
                    .OrderByDescending(x => x)
                    .ToArray();

                foreach (var sc in scales)
                {
                    var top = usable.MaxY - above;
                    // The top row's bottom is set by whichever of the main and side views reaches
                    // lower once its bands below are added.
                    var bottom = top - Math.Max(mainFit.UnitHeight * sc + mainBelow, sideFit.UnitHeight * sc + sideBelow);
                    var mainX = usable.MinX + mainLeft;
                    var sideX = mainX + mainFit.UnitWidth * sc + gap + between;
                    var rowEnd = sideX + sideFit.UnitWidth * sc + sideRight;
                    // If the top row already overruns the right edge, the next smaller scale is
                    // tried.
                    if (rowEnd > usable.MaxX)
                        continue;

                    // The iso view beside the top row, as large as the row lets it be.
                    var isoBeside = 0d;
                    // The iso view beside the row gets the first rung of 1, 0.5 or 0.2 times the
                    // main scale that fits both the remaining width and the row height. A value of
                    // 0 means it does not fit.
                    foreach (var factor in new[] { 1d, 0.5, 0.2 })
                    {
                        var rung = DrawingRules.RungAtOrBelow(sc * factor);
                        if (rowEnd + gap + isoFit.UnitWidth * rung <= usable.MaxX && isoFit.UnitHeight * rung <= top - bottom)
                        {
                            isoBeside = rung;
                            break;
                        }
                    }

                    // The flat scale may range from 0.4 to 2 times the main scale, rounded to
                    // rungs. For main 0.5, that is 0.2 up to the rung at or below 1. It is tried
                    // largest first.
                    var most = DrawingRules.RungAtOrBelow(sc * 2);
                    foreach (var flatScale in scales.Where(x => x <= most + 1e-9 && x >= sc * 0.4 - 1e-9))
                    {
                        var flatX = usable.MinX + margin;
                        var flatTop = bottom - gap - flatAbove;
                        var flatWidth = flatFit.UnitWidth * flatScale;
                        var flatHeight = flatFit.UnitHeight * flatScale;
                        // The flat view plus its right band and margin must stay inside the usable
                        // area horizontally and above its lower edge.
                        if (flatX + flatWidth + flatRight > usable.MaxX || flatTop - flatHeight - margin < usable.MinY)
                            continue;
                        // The flat view's box includes the margin on the left and below and the
                        // chain band on the right, so the title block test covers its dimensions
                        // too.
                        var flatBox = new SheetFit.Rect(flatX - margin, flatTop - flatHeight - margin, flatX + flatWidth + flatRight, flatTop);
                        if (titleBlock != null && flatBox.Intersects(titleBlock))
                            continue;

                        var isoX = usable.MaxX - isoFit.UnitWidth * isoBeside;
                        var isoTop = top;
                        var isoScale = isoBeside;
                        // When no iso scale fits beside the row, the iso view is anchored to the
                        // right edge just above the title block, or above the usable bottom when
                        // there is none.
                        if (isoScale <= 0)
                        {
                            // No room beside the top row: the iso view goes above the title block.
                            var floor = titleBlock != null ? titleBlock.MaxY + gap : usable.MinY;
                            foreach (var factor in new[] { 0.5, 0.2, 0.1 })
                            {
                                var rung = DrawingRules.RungAtOrBelow(sc * factor);
                                isoX = usable.MaxX - isoFit.UnitWidth * rung;
                                isoTop = floor + isoFit.UnitHeight * rung;
                                // The iso view's box is widened by one gap on the left and above.
                                // It is accepted only when it stays clear of the flat view's box.
                                var isoBox = new SheetFit.Rect(isoX - gap, floor, usable.MaxX, isoTop + gap);
                                if (!isoBox.Intersects(flatBox))
                                {
                                    isoScale = rung;
                                    break;
                                }
                            }
                            // If even 0.1 times the main scale collides with the flat view, the
                            // next flat scale is tried.
                            if (isoScale <= 0)
                                continue;
                        }

                        var tg = app.TransientGeometry;
                        // The side view's scale is not set here, only its position.
                        main.Scale = sc;
                        flat.Scale = flatScale;
                        iso.Scale = isoScale;
                        // The document is updated after scaling so the views are current before
                        // CentreViewAt positions them by their centres.
                        doc.Update();
                        AutoDrawingService.CentreViewAt(main, tg, mainX + mainFit.UnitWidth * sc / 2, top - mainFit.UnitHeight * sc / 2);
                        AutoDrawingService.CentreViewAt(side, tg, sideX + sideFit.UnitWidth * sc / 2, top - sideFit.UnitHeight * sc / 2);
                        AutoDrawingService.CentreViewAt(iso, tg, isoX + isoFit.UnitWidth * isoScale / 2, isoTop - isoFit.UnitHeight * isoScale / 2);
                        AutoDrawingService.CentreViewAt(flat, tg, flatX + flatWidth / 2, flatTop - flatHeight / 2);
                        doc.Update();
                        // The by-ref scale changes only on success. On failure the caller's value
                        // stays as it was.
                        scale = sc;
                        return true;
                    }
                }
            }
            catch (AutoDrawingService.TimeLimitException)
            {
                // A time-limit exception is passed on to the caller. Any other exception ends the
                // layout with false.
                throw;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Tries the flat pattern in the left column and the iso view beside it; keeps that when it
        /// gives a larger scale, otherwise puts both back where they were.
        /// </summary>
        private static void ChooseArrangement(Sheet sheet, List<FitView> views, FitView flat, FitView iso,
            IList<SheetFit.Rect> keepClear)
        {
            if (flat == null)
                return;
            var clearance = 2.7;
            // The clearance of 2.7 matches the one used in FitViewsToSheet's larger-paper check.
            var before = SheetFit.BestScale(sheet, views, clearance, keepClear);
            var was = new
            {
                FlatColumn = flat.Column,
                FlatRow = flat.Row,
                IsoColumn = iso != null ? iso.Column : 0,
                IsoRow = iso != null ? iso.Row : 0
            };
            // The flat view can take row 1 of column 0 only when no other view, apart from the
            // flat and iso views, already sits there. Otherwise it goes to row 2.
            var belowFree = !views.Any(v => v != flat && v != iso && v.Column == 0 && v.Row == 1);
            flat.Column = 0;
            flat.Row = belowFree ? 1 : 2;
            if (iso != null)
            {
                iso.Column = 1;
                iso.Row = 1;
            }
            // The new arrangement is kept only when it is strictly better, by more than 1e-9. An
            // equal scale restores the old cells.
            if (SheetFit.BestScale(sheet, views, clearance, keepClear) > before + 1e-9)
            {
                // Once kept, the iso view's alternative cells are cleared so it stays at column 1,
                // row 1.
                if (iso != null)
                    iso.AltCells = new (int, int)[0];
                return;
            }
            flat.Column = was.FlatColumn;
            flat.Row = was.FlatRow;
            if (iso != null)
            {
                iso.Column = was.IsoColumn;
                iso.Row = was.IsoRow;
            }
        }

        /// <summary>
        /// The camera for the part's base view: sheet metal is seen as a plate, anything else by
        /// what kind of part it is.
        /// </summary>
        private static Camera BuildPartCamera(Inventor.Application app, PartDocument pdoc, SheetMetalComponentDefinition smcd)
        {
            var tg = app.TransientGeometry;
            Vector direction;
            if (smcd == null)
            {
                // This writes the shared partSinifi field. Part types other than Mil use the plate
                // view direction.
                partSinifi = PartTipiniBelirle(pdoc.ComponentDefinition, tg);
                direction = partSinifi == PartSinifi.Mil
                    ? DetermineShaftViewDirection(pdoc, tg)
                    : DetermineBestPlateViewDirection(pdoc, tg);
            }
            else
            {
                partSinifi = PartSinifi.Plaka;
                direction = DetermineBestPlateViewDirection(pdoc, tg);
            }
            return CreateCamera(app, pdoc, direction);
        }

        /// <summary>
        /// Whether the sheet-metal thickness describes the part: it has bends, or its thinnest side
        /// matches the thickness.
        /// </summary>
        private static bool ThicknessIsReal(PartDocument pdoc, SheetMetalComponentDefinition smcd)
        {
            if (smcd == null)
                return false;
            try
            {
                // A part with any bend is real sheet metal without further checks.
                if (smcd.Bends.Count > 0)
                    return true;
                // Otherwise the thinnest box side must match the sheet-metal thickness within
                // SlotRadiusTolerance. For example, 0.3 against 0.3 cm passes, while a 2 cm block
                // with a 0.3 cm thickness fails.
                return Math.Abs(ThinnestSideCm(pdoc) - smcd.Thickness.ModelValue) < SlotRadiusTolerance;
            }
            catch
            {
                // If the API throws, the thickness is taken as real.
                return true;
            }
        }

        /// <summary>
        /// False only for true sheet metal whose holes are all plain drilled holes without fit,
        /// thread or stepped bore; anything else needs its holes dimensioned.
        /// </summary>
        internal static bool HolesNeedDimensions(PartDocument pdoc, SheetMetalComponentDefinition smcd,
            IEnumerable<DrawingView> views)
        {
            try
            {
                // Any part that is not genuine sheet metal needs hole dimensions. The checks that
                // follow only apply to real sheet metal.
                if (smcd == null || !ThicknessIsReal(pdoc, smcd))
                    return true;
                var features = (SheetMetalFeatures)smcd.Features;
                if (features.ThreadFeatures.Count > 0)
                    return true;
                // Suppressed holes are skipped. One tapped, non-drilled or toleranced hole is
                // enough to require dimensions.
                foreach (HoleFeature hole in features.HoleFeatures)
                {
                    if (hole.Suppressed)
                        continue;
                    if (hole.Tapped || hole.HoleType != HoleTypeEnum.kDrilledHole)
                        return true;
                    if (HasFit(hole))
                        return true;
                }
                // Thread edges shown in any view also count, even without a thread feature.
                foreach (DrawingView view in views)
                {
                    if (view == null)
                        continue;
                    foreach (DrawingCurve curve in view.get_DrawingCurves(System.Type.Missing))
                        if (curve.EdgeType == DrawingEdgeTypeEnum.kThreadEdge)
                            return true;
                }
                // The last test looks for coaxial faces of different size in the geometry.
                return HasSteppedBore(smcd);
            }
            catch (Exception)
            {
                // Any failure counts as needing dimensions.
                return true;
            }
        }

        /// <summary>
        /// This overload resolves the part behind a view and checks it against every view on the
        /// sheet. A view that does not show a part, or any failure, counts as needing dimensions.
        /// </summary>
        internal static bool HolesNeedDimensions(Sheet sheet, DrawingView view)
        {
            try
            {
                var part = view.ReferencedDocumentDescriptor.ReferencedDocument as PartDocument;
                if (part == null)
                    return true;
                return HolesNeedDimensions(part, part.ComponentDefinition as SheetMetalComponentDefinition,
                    sheet.DrawingViews.Cast<DrawingView>());
            }
            catch
            {
                return true;
            }
        }

        private static bool HasFit(HoleFeature hole)
        {
            try
            {
                var tolerance = hole.HoleDiameter?.Tolerance;
                // A hole counts as fitted only when its diameter tolerance carries a non-blank
                // hole tolerance string.
                return tolerance != null && !string.IsNullOrWhiteSpace(tolerance.HoleTolerance);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// True when two hole faces of different radius, or a hole and a cone, share one axis:
        /// a counterbore or countersink. Bend faces and outward-facing cylinders are not holes.
        /// </summary>
        private static bool HasSteppedBore(SheetMetalComponentDefinition smcd)
        {
            // Bend faces are collected by transient key so their cylinders are not mistaken for
            // holes.
            var bendFaces = new HashSet<int>();
            foreach (Bend bend in smcd.Bends)
            {
                foreach (Face face in bend.FrontFaces)
                    bendFaces.Add(face.TransientKey);
                foreach (Face face in bend.BackFaces)
                    bendFaces.Add(face.TransientKey);
            }
            var tg = DrawingApp.Current.TransientGeometry;
            var axes = new List<Tuple<Point, UnitVector, double>>();
            foreach (SurfaceBody body in smcd.SurfaceBodies)
            {
                foreach (Face face in body.Faces)
                {
                    try
                    {
                        if (bendFaces.Contains(face.TransientKey))
                            continue;
                        if (face.SurfaceType == SurfaceTypeEnum.kCylinderSurface)
                        {
                            // Cylinders for which YuzeyDisaBakiyorMu returns true are skipped.
                            if (YuzeyDisaBakiyorMu(face, tg))
                                continue;
                            var cylinder = (Cylinder)face.Geometry;
                            axes.Add(Tuple.Create(cylinder.BasePoint, cylinder.AxisVector, cylinder.Radius));
                        }
                        else if (face.SurfaceType == SurfaceTypeEnum.kConeSurface)
                        {
                            var cone = (Cone)face.Geometry;
                            // A cone gets radius double.MaxValue, so it always differs from a
                            // cylinder's radius. Two cones, however, compare equal and are never
                            // paired.
                            axes.Add(Tuple.Create(cone.BasePoint, cone.AxisVector, double.MaxValue));
                        }
                    }
                    catch { }
                }
            }
            for (var i = 0; i < axes.Count; i++)
            {
                for (var k = i + 1; k < axes.Count; k++)
                {
                    // Faces whose radii differ by less than 0.005 cm count as the same bore and
                    // are not a step.
                    if (Math.Abs(axes[i].Item3 - axes[k].Item3) < 0.005)
                        continue;
                    var a = axes[i].Item2;
                    var b = axes[k].Item2;
                    // Axes must be parallel or antiparallel within |dot| ≥ 0.999.
                    if (Math.Abs(a.X * b.X + a.Y * b.Y + a.Z * b.Z) < 0.999)
                        continue;
                    var pa = axes[i].Item1;
                    var pb = axes[k].Item1;
                    var dx = pb.X - pa.X;
                    var dy = pb.Y - pa.Y;
                    var dz = pb.Z - pa.Z;
                    // This is the perpendicular distance from the second base point to the first
                    // axis. For example, radii 0.3 and 0.5 on axis (0,0,1) with base points
                    // (1,1,0) and (1,1,0.2) give along = 0.2 and distance 0, so the result is
                    // true.
                    var along = dx * a.X + dy * a.Y + dz * a.Z;
                    if (Math.Sqrt(Math.Max(0, dx * dx + dy * dy + dz * dz - along * along)) < 0.002)
                        return true;
                }
            }
            return false;
        }

        private static double ThinnestSideCm(PartDocument pdoc)
        {
            // Range box extents are in the API's centimetre units.
            var box = pdoc.ComponentDefinition.RangeBox;
            return Math.Min(box.MaxPoint.X - box.MinPoint.X,
                Math.Min(box.MaxPoint.Y - box.MinPoint.Y, box.MaxPoint.Z - box.MinPoint.Z));
        }

        private static double GetPartThicknessMm(PartDocument pdoc, SheetMetalComponentDefinition smcd)
        {
            if (smcd != null)
            {
                // When the sheet-metal thickness is not real, the thinnest box side is used
                // instead. Both branches convert cm to mm, so 0.2 cm becomes 2 mm.
                if (!ThicknessIsReal(pdoc, smcd))
                    return ThinnestSideCm(pdoc) * 10;
                return smcd.Thickness.ModelValue * 10;
            }
            // A part that is not sheet metal uses its thinnest box extent as its thickness.
            var box = pdoc.ComponentDefinition.RangeBox;
            var x = (box.MaxPoint.X - box.MinPoint.X) * 10;
            var y = (box.MaxPoint.Y - box.MinPoint.Y) * 10;
            var z = (box.MaxPoint.Z - box.MinPoint.Z) * 10;
            return Math.Min(x, Math.Min(y, z));
        }

        /// <summary>
        /// True when the view looks along the axis of every bend of the part.
        /// </summary>
        private static bool LooksAlongBends(DrawingView view, SheetMetalComponentDefinition smcd)
        {
            if (view == null || smcd == null || smcd.Bends.Count == 0) return false;
            try
            {
                var camera = view.Camera;
                double cx = camera.Target.X - camera.Eye.X, cy = camera.Target.Y - camera.Eye.Y,
                    cz = camera.Target.Z - camera.Eye.Z;
                var length = Math.Sqrt(cx * cx + cy * cy + cz * cz);
                // A camera whose eye and target coincide has no direction and fails the test.
                if (length < 1e-9) return false;
                foreach (Bend bend in smcd.Bends)
                {
                    // Each bend's axis is read from its first front face. A face that is not a
                    // cylinder throws, and the catch returns false.
                    var axis = ((Cylinder)bend.FrontFaces[1].Geometry).AxisVector;
                    // The axis vector is a unit vector, so dividing by the camera length gives the
                    // cosine. Below 0.99 (about 8 degrees off) for any one bend fails the whole
                    // test.
                    if (Math.Abs(cx * axis.X + cy * axis.Y + cz * axis.Z) / length < 0.99) return false;
                }
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// How many bend curves the view shows, each no longer than the bend reach (in cm) at the
        /// view's scale. Zero when there are none or any of them is longer.
        /// </summary>
        private static int BendProfileCurves(DrawingView view, double bendReachCm)
        {
            if (view == null) return 0;
            // The reach is scaled to sheet size, with 0.02 cm of slack. A 1 cm reach at scale 0.5
            // allows 0.52 cm.
            var reach = bendReachCm * view.Scale + 0.02;
            var found = 0;
            foreach (DrawingCurve curve in view.get_DrawingCurves(System.Type.Missing))
            {
                try
                {
                    if (!IsBendCurve(curve)) continue;
                    var box = curve.Evaluator2D.RangeBox;
                    // A curve is measured by the diagonal of its 2D box. Box 0.3 × 0.4 gives 0.5,
                    // which is within 0.52, while one longer curve returns 0 for the whole view.
                    if (Math.Sqrt(Math.Pow(box.MaxPoint.X - box.MinPoint.X, 2)
                                  + Math.Pow(box.MaxPoint.Y - box.MinPoint.Y, 2)) > reach)
                        return 0;
                    // Curves whose evaluation throws are skipped and not counted.
                    found++;
                }
                catch { }
            }
            return found;
        }

        /// <summary>
        /// Moves the iso view into the largest free area on the right of the sheet, at the largest
        /// preferred scale up to the main scale that fits there. It only shrinks when allowed to.
        /// </summary>
        internal static void GrowIsometric(Inventor.Application app, Sheet sheet, DrawingView iso, double mainScale,
            bool mayShrink = false)
        {
            // Views are told apart by name, so only the iso view itself is left out of the
            // obstacles.
            var isoName = iso.Name;
            var obstacles = new List<double[]>();
            // Every obstacle is stored as [minX, minY, maxX, maxY] in sheet cm. Views are
            // converted from their left, top, width and height.
            foreach (DrawingView view in sheet.DrawingViews)
            {
                if (view.Name != isoName)
                    obstacles.Add(new[] { view.Left, view.Top - view.Height, view.Left + view.Width, view.Top });
            }
            foreach (GeneralNote note in sheet.DrawingNotes.GeneralNotes)
            {
                try
                {
                    var box = note.RangeBox;
                    if (box != null)
                        obstacles.Add(new[] { box.MinPoint.X, box.MinPoint.Y, box.MaxPoint.X, box.MaxPoint.Y });
                }
                catch { }
            }
            // Each dimension adds its text box and, for linear general dimensions, the box around
            // its dimension line. Either part may fail on its own without dropping the other.
            foreach (DrawingDimension dimension in sheet.DrawingDimensions)
            {
                try
                {
                    var box = dimension.Text.RangeBox;
                    obstacles.Add(new[] { box.MinPoint.X, box.MinPoint.Y, box.MaxPoint.X, box.MaxPoint.Y });
                }
                catch { }
                try
                {
                    var line = (dimension as LinearGeneralDimension)?.DimensionLine as LineSegment2d;
                    if (line != null)
                    {
                        var start = line.StartPoint;
                        var end = line.EndPoint;
                        obstacles.Add(new[]
                        {
                            Math.Min(start.X, end.X), Math.Min(start.Y, end.Y),
                            Math.Max(start.X, end.X), Math.Max(start.Y, end.Y)
                        });
                    }
                }
                catch { }
            }

            var tableGap = 0.4;
            var gap = LazerRowSpacing;
            // The free area's right, top and bottom are the frame edges pulled in by one row
            // spacing.
            var right = sheet.Width - AutoDrawingService.FrameLeftCm(sheet) - LazerRowSpacing;
            var top = AutoDrawingService.ContentTopCm(sheet) - LazerRowSpacing;
            var bottom = AutoDrawingService.FrameBottomCm(sheet) + LazerRowSpacing;
            Box2d titleBlock = null;
            try
            {
                titleBlock = sheet.TitleBlock.RangeBox;
            }
            catch { }

            // Candidate tops: the content top and just below each obstacle.
            var ceilings = new List<double> { top };
            foreach (var rect in obstacles)
                if (rect[1] - gap < top)
                    ceilings.Add(rect[1] - gap);

            // These are the iso view's size per unit scale, read before its scale changes.
            var unitWidth = iso.Width / iso.Scale;
            var unitHeight = iso.Height / iso.Scale;
            double best = 0, bestLeft = 0, bestTop = 0, bestBottom = 0;
            foreach (var ceiling in ceilings)
            {
                var cellTop = ceiling;
                var cellBottom = bottom;
                var cellLeft = 0d;
                // For each candidate ceiling, the cell starts right of every obstacle whose bottom
                // lies below that ceiling, plus one gap.
                foreach (var rect in obstacles)
                    if (rect[1] < cellTop)
                        cellLeft = Math.Max(cellLeft, rect[2]);
                cellLeft += gap;
                // A hole table that overlaps the cell horizontally pushes the cell's top down to
                // 0.4 cm below the table.
                foreach (HoleTable holeTable in sheet.HoleTables)
                {
                    try
                    {
                        if (holeTable.RangeBox.MinPoint.X < right && holeTable.RangeBox.MaxPoint.X > cellLeft)
                            cellTop = Math.Min(cellTop, holeTable.RangeBox.MinPoint.Y - tableGap);
                    }
                    catch { }
                }
                // The title block raises the cell's floor only when it reaches into the cell
                // horizontally.
                if (titleBlock != null && titleBlock.MaxPoint.X > cellLeft)
                    cellBottom = Math.Max(cellBottom, titleBlock.MaxPoint.Y + gap);
                if (right <= cellLeft || cellTop <= cellBottom)
                    continue;

                var fit = 0d;
                // The largest preferred scale at or below the main scale that fits the cell's
                // width and height. A cell only replaces the best one with a strictly larger
                // scale.
                foreach (var s in DrawingRules.PreferredScales)
                {
                    if (s <= mainScale + 1e-9 && unitWidth * s <= right - cellLeft
                        && unitHeight * s <= cellTop - cellBottom && s > fit)
                        fit = s;
                }
                if (fit > best + 1e-9)
                {
                    best = fit;
                    bestLeft = cellLeft;
                    bestTop = cellTop;
                    bestBottom = cellBottom;
                }
            }

            // The view is left alone when nothing fits, or when the best fit is smaller than its
            // current scale and shrinking was not allowed.
            if (best <= 0 || !mayShrink && best < iso.Scale - 1e-9)
                return;
            iso.Scale = best;
            var width = unitWidth * best;
            var height = unitHeight * best;
            // At the main scale or larger, the view is set in the bottom right corner of the cell,
            // on its floor. Smaller views are centred in the cell.
            if (best >= mainScale - 1e-9)
            {
                AutoDrawingService.CentreViewAt(iso, app.TransientGeometry, right - 0.5 * width, bestBottom + 0.5 * height);
                return;
            }
            AutoDrawingService.CentreViewAt(iso, app.TransientGeometry, 0.5 * (bestLeft + right), 0.5 * (bestTop + bestBottom));
        }

        /// <summary>
        /// The fewest holes that call for a hole table; never, when the preference is not set.
        /// </summary>
        private static int HoleTableMinHoles
        {
            get
            {
                // A positive preference is used as it is. Otherwise int.MaxValue makes the
                // threshold unreachable.
                if (DrawingPreferences.HoleTableMinHoles > 0)
                    return DrawingPreferences.HoleTableMinHoles;
                return int.MaxValue;
            }
        }
    }
}
