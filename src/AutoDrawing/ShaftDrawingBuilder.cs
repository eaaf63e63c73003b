/*
 * Builds an automated drawing of a round shaft on an Inventor sheet. BuildShaftDrawing places a
 * main view with the shaft axis horizontal, then end, isometric and axial section views. It fits
 * them to the sheet, annotates the main view, and adds keyway centre marks and keyway sections.
 * Steps run in a fixed order: views must exist before Fit measures them, and the axial cut line is
 * repositioned only after Fit has changed scale and position. Most helpers read the main view's
 * projected curves and treat the view centre's Y as the axis line. Individual annotation failures
 * are swallowed, so the counts they return reflect only what was actually added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Inv = Inventor;
using Inventor;
using BrareTro.Ui;

namespace BrareTro.Backend.AutoDrawing
{
    // Shaft drawing: one main view with the axis horizontal, end view, isometric,
    // axial section and keyway sections, dimensioned from the parsed profile.
    public static class ShaftDrawingBuilder
    {
        const double CurveTol = 0.002;
        const double CutLinePastEndCm = 0.4;
        const double RightFirstCm = 1.0;

        static readonly double[] StdScales = { 10, 5, 2, 1, 0.5, 0.2, 0.1 };

        /// <summary>
        /// Returns the largest standard scale at which the shaft length fits the sheet width less 8
        /// cm and its diameter fits half the sheet height less 6 cm (at least 2 cm). Example: 42 x
        /// 29.7 sheet, length 30, diameter 4 gives maxW 34 and maxH 8.85; scales 10, 5 and 2
        /// overflow the width, so 1 is returned. If nothing fits, the smallest scale 0.1 is used.
        /// </summary>
        static double ChooseScale(double lenCm, double diaCm, double sheetW, double sheetH)
        {
            double maxW = sheetW - 8, maxH = Math.Max(2, sheetH * 0.5 - 6);
            foreach (double s in StdScales)
                if (lenCm * s <= maxW && diaCm * s <= maxH) return s;
            return StdScales[StdScales.Length - 1];
        }

        // Places the main view and annotates it. Returns false with a message when no view fits.
        public static bool TryBuildShaftMainView(Inv.Application app, Inv.Sheet sheet,
            ShaftProfile prof, Inv.Point2d center,
            Func<Inv.ViewOrientationTypeEnum, double, Inv.DrawingView> createBaseView,
            out Inv.DrawingView view, out string message)
        {
            view = null; message = "";
            // A null or non-round profile is rejected before any view is created, and the
            // profile's own reason becomes the message.
            if (prof == null || !prof.IsRoundShaft)
            { message = prof == null ? "Profil yok." : prof.Reason; return false; }
            view = ShaftViewSelector.AddShaftMainView(sheet, prof, center, createBaseView);
            if (view == null) { message = "No view direction leaves the axis horizontal."; return false; }
            view.DisplayThreadFeatures = true;
            // On success the message is the annotation summary, and the method returns true even
            // when every count is zero.
            message = AnnotateMainView(app, sheet, view, prof);
            return true;
        }

        static string AnnotateMainView(Inv.Application app, Inv.Sheet sheet,
            Inv.DrawingView view, ShaftProfile prof)
        {
            // The centerline is drawn first; its boolean result is ignored, so annotation goes on
            // even if the settings could not be applied.
            AddAxisCenterline(sheet, view);
            int threads = AddThreadNotes(app, sheet, view);
            int dims = AddDiameterDimensions(app, sheet, view, prof);
            int lengths = ShaftDimensioning.AddDatumLengthDimensions(app, sheet, view, prof);
            ShaftDimensioning.AddChamferFilletNotes(app, sheet, view, prof, null);
            return dims + " diameter(s), " + threads + " thread note(s), " + lengths + " length dimension(s).";
        }

        // Tries the orientations in turn and keeps the first whose extent matches the shaft length and diameter.
        public static Inv.DrawingView AddShaftMainView(Inv.Sheet sheet, ShaftProfile prof,
            Inv.Point2d center, Func<Inv.ViewOrientationTypeEnum, double, Inv.DrawingView> createBaseView)
        {
            // The expected sheet extent is the shaft length and full diameter multiplied by the
            // chosen scale; each candidate view is checked against it.
            double scale = ChooseScale(prof.Length, 2 * prof.MaxRadius, sheet.Width, sheet.Height);
            double wantW = prof.Length * scale, wantH = 2 * prof.MaxRadius * scale;
            Inv.ViewOrientationTypeEnum[] oris =
            {
                Inv.ViewOrientationTypeEnum.kFrontViewOrientation,
                Inv.ViewOrientationTypeEnum.kBackViewOrientation,
                Inv.ViewOrientationTypeEnum.kBottomViewOrientation,
            };
            Inv.DrawingView main = null;
            foreach (Inv.ViewOrientationTypeEnum ori in oris)
            {
                Inv.DrawingView v = createBaseView(ori, scale);
                if (v == null) continue;
                double gotW = v.Width, gotH = v.Height;
                // Width and height are compared as longer and shorter sides, so a view that comes
                // out with the axis vertical still matches and is rotated below.
                double axis = Math.Max(gotW, gotH), across = Math.Min(gotW, gotH);
                // Tolerances are 2% on the axial extent and 5% plus 0.05 cm across it. Example:
                // length 30 at scale 1 accepts an axial extent between 29.4 and 30.6.
                if (Math.Abs(axis - wantW) <= 0.02 * wantW
                    && Math.Abs(across - wantH) <= 0.05 * wantH + 0.05) { main = v; break; }
                // Each rejected candidate is deleted before the next one is created, so at most
                // one trial view stays on the sheet.
                try { v.Delete(); } catch { }
            }
            if (main == null) return null;
            // A matching view that is taller than wide is turned a quarter turn so the axis lies
            // horizontal. A failed rotation is ignored and the view is kept as it is.
            if (main.Height > main.Width) { try { main.Rotation = Math.PI / 2; } catch (Exception) { } }
            main.Position = center;
            return main;
        }

        // Automated centerlines on cylinders and revolutions only, parallel to the axis.
        public static bool AddAxisCenterline(Inv.Sheet sheet, Inv.DrawingView view)
        {
            // Returns false if any read or write of the settings throws. Disabling every other
            // feature type and projecting only parallel to the axis limits the result to the
            // shaft's axis line.
            try
            {
                Inv.AutomatedCenterlineSettings settings;
                view.GetAutomatedCenterlineSettings(out settings);
                settings.ApplyToCylinders = true;
                settings.ApplyToRevolutions = true;
                settings.ApplyToHoles = false;
                settings.ApplyToFillets = false;
                settings.ApplyToPunches = false;
                settings.ApplyToBends = false;
                settings.ApplyToCircularPatterns = false;
                settings.ApplyToRectangularPatterns = false;
                settings.ApplyToSketches = false;
                settings.ApplyToWorkFeatures = false;
                settings.ProjectionParallelAxis = true;
                settings.ProjectionNormalAxis = false;
                view.SetAutomatedCenterlineSettings(settings);
                return true;
            }
            catch (Exception) { return false; }
        }

        public static void DumpCurves(Inv.DrawingView view)
        {
            string text = "";
            try
            {
                text += string.Format("VIEW pos=({0:0.###},{1:0.###}) L={2:0.###} T={3:0.###} W={4:0.###} H={5:0.###} scale={6} rot={7:0.###}",
                    view.Position.X, view.Position.Y, view.Left, view.Top, view.Width, view.Height, view.Scale, view.Rotation);
            }
            catch (Exception ex) { text += "Could not read the view: " + ex.Message; }
            int index = 0;
            // Each curve is formatted on its own, so one curve whose type or end points cannot be
            // read does not stop the loop.
            foreach (Inv.DrawingCurve c in view.get_DrawingCurves(Type.Missing))
            {
                string type = "?";
                string span;
                try
                {
                    type = c.ProjectedCurveType.ToString();
                    Inv.Point2d s = c.StartPoint, e = c.EndPoint;
                    span = string.Format("({0:0.###},{1:0.###}) -> ({2:0.###},{3:0.###})", s.X, s.Y, e.X, e.Y);
                }
                catch (Exception ex) { span = "hata: " + ex.Message; }
                text += string.Format("  #{0} {1} {2}", index++, type, span);
            }
        }

        // Thread notes on the horizontal thread edges above the axis.
        public static int AddThreadNotes(Inv.Application app, Inv.Sheet sheet, Inv.DrawingView view)
        {
            Inv.TransientGeometry tg = app.TransientGeometry;
            // The view centre's Y is taken as the axis line, which holds for the centred main view
            // placed by this class.
            double axisY = view.Position.Y;
            int added = 0;
            foreach (Inv.DrawingCurve c in view.get_DrawingCurves(Type.Missing))
            {
                if (c.EdgeType != Inv.DrawingEdgeTypeEnum.kThreadEdge) continue;
                Inv.Point2d s = null, e = null;
                try { s = c.StartPoint; e = c.EndPoint; } catch { }
                if (s == null || e == null) continue;
                // Thread edges count as horizontal when their end Y values differ by less than
                // CurveTol; angled and vertical thread edges are skipped.
                if (Math.Abs(s.Y - e.Y) >= CurveTol) continue;   // horizontal only
                if (s.Y <= axisY + 0.1) continue;                // above the axis only
                double midX = 0.5 * (s.X + e.X);
                // Alternate heights so neighbouring notes don't stack.
                double above = 1.0 + 0.8 * (added % 2);
                // Offsets alternate by the number of notes already added: 1.0 cm for the first,
                // 1.8 cm for the second, 1.0 cm again for the third. A failed note does not
                // advance the pattern.
                Inv.Point2d pos = tg.CreatePoint2d(midX, s.Y + above);
                try
                {
                    Inv.GeometryIntent g = sheet.CreateGeometryIntent(c);
                    Inv.HoleThreadNote n = sheet.DrawingNotes.HoleThreadNotes.Add(pos, g, false);
                    // After creation the note text is lifted clear of the view outline, and only
                    // then is the note counted.
                    ShaftDimensioning.LiftClearOfOutline(n.Text, view);
                    added++;
                }
                catch (Exception) { }
            }
            return added;
        }

        // One diameter dimension per distinct, not fully threaded diameter, between the
        // outline lines above and below the axis. Lanes alternate left and right of the view.
        public static int AddDiameterDimensions(Inv.Application app, Inv.Sheet sheet,
            Inv.DrawingView view, ShaftProfile prof)
        {
            Inv.TransientGeometry tg = app.TransientGeometry;
            double viewScale = view.Scale;
            double axisY = view.Position.Y;

            // Horizontal outline lines are collected once with X1 <= X2, so each diameter below
            // only searches this list.
            var horizontals = new List<HLine>();
            foreach (Inv.DrawingCurve c in view.get_DrawingCurves(Type.Missing))
            {
                if (!TryGetLine(c, out Inv.Point2d s, out Inv.Point2d e)) continue;
                if (Math.Abs(s.Y - e.Y) > CurveTol) continue;
                horizontals.Add(new HLine { Curve = c, Y = s.Y,
                                            X1 = Math.Min(s.X, e.X), X2 = Math.Max(s.X, e.X) });
            }

            int added = 0;
            int lane = 0;
            foreach (double d in DimensionedDiametersMm(prof))
            {
                // The diameter in millimetres becomes a radius in centimetres (divide by 20) and
                // then a sheet offset via the view scale. Example: 20 mm at scale 2 gives 2 cm
                // above and below the axis.
                double offCm = d / 20.0 * viewScale;
                HLine up = Longest(horizontals, axisY + offCm);
                HLine dn = Longest(horizontals, axisY - offCm);
                // A diameter with no outline line at either offset is skipped without using a
                // lane.
                if (up == null || dn == null) continue;
                bool left = (lane % 2 == 0);
                // Even lanes go left of the view, starting 0.6 cm out; odd lanes go right,
                // starting RightFirstCm out; each further pair adds 0.7 cm. Example: lanes 0, 1, 2
                // and 3 sit at 0.6 left, 1.0 right, 1.3 left and 1.7 right.
                double lineDist = (left ? 0.6 : RightFirstCm) + (lane / 2) * 0.7;
                double gx = left ? view.Left - lineDist : view.Left + view.Width + lineDist;
                double gy = axisY;
                try
                {
                    GeometryIntent gUp = sheet.CreateGeometryIntent(up.Curve);
                    GeometryIntent gDn = sheet.CreateGeometryIntent(dn.Curve);
                    Inv.LinearGeneralDimension dim = sheet.DrawingDimensions.GeneralDimensions
                        .AddLinear(tg.CreatePoint2d(gx, gy), gUp, gDn,
                                   Inv.DimensionTypeEnum.kVerticalDimensionType, true);
                    // The Ø prefix is added through formatted text; if that fails the plain
                    // dimension is still kept and counted.
                    try { dim.Text.FormattedText = "Ø<DimensionValue/>"; } catch { }
                    added++;
                }
                catch (Exception) { }
                // The lane advances even when AddLinear throws, so a failed dimension leaves its
                // lane empty.
                lane++;
            }
            return added;
        }

        // Distinct cylinder diameters that are not fully threaded, smallest first.
        static List<double> DimensionedDiametersMm(ShaftProfile prof)
        {
            // Ascending order gives the smallest diameter lane 0, the one nearest the view on the
            // left.
            return prof.DistinctCylinderDiametersMm()
                .Where(d => !prof.IsDiameterFullyThreaded(d))
                .OrderBy(d => d)
                .ToList();
        }

        /// <summary>
        /// Picks the longest line within CurveTol of y; on equal lengths the first one found is
        /// kept. Returns null if none lies at that height.
        /// </summary>
        static HLine Longest(List<HLine> lines, double y)
        {
            HLine best = null;
            foreach (HLine l in lines)
            {
                if (Math.Abs(l.Y - y) > CurveTol) continue;
                if (best == null || l.Len > best.Len) best = l;
            }
            return best;
        }

        internal static bool TryGetLine(Inv.DrawingCurve c, out Inv.Point2d a, out Inv.Point2d b)
        {
            a = null; b = null;
            try
            {
                if (c.ProjectedCurveType != Inv.Curve2dTypeEnum.kLineSegmentCurve2d) return false;
                // End points first; fall back to the first segment's geometry.
                try { a = c.StartPoint; b = c.EndPoint; } catch { a = null; b = null; }
                if (a != null && b != null) return true;
                if (c.Segments.Count >= 1)
                {
                    // Segments is a 1-based COM collection, so index 1 is the first segment.
                    var seg = c.Segments[1].Geometry as Inv.LineSegment2d;
                    if (seg != null) { a = seg.StartPoint; b = seg.EndPoint; }
                }
                return a != null && b != null;
            }
            catch { return false; }
        }

        // Builds the full shaft drawing: main, end, isometric and axial section views,
        // fits them to the sheet, annotates, and adds keyway sections.
        public static bool BuildShaftDrawing(DrawingContext ctx, Inv.PartDocument pdoc, ShaftProfile prof)
        {
            // Profiles that DiscDrawingBuilder accepts are drawn entirely by it, and none of the
            // steps below run.
            if (DiscDrawingBuilder.Applies(prof))
                return DiscDrawingBuilder.Build(ctx, pdoc, prof);

            Inv.Sheet sheet = ctx.Sheet;
            // All base view trials share this point at mid-width and 60% of sheet height; the
            // lambda captures it.
            Inv.Point2d pos = ctx.App.TransientGeometry.CreatePoint2d(sheet.Width * 0.5, sheet.Height * 0.6);
            Func<Inv.ViewOrientationTypeEnum, double, Inv.DrawingView> createBaseView =
                (orient, scale) => sheet.DrawingViews.AddBaseView((Inv._Document)pdoc, pos, scale, orient,
                    Inv.DrawingViewStyleEnum.kHiddenLineRemovedDrawingViewStyle, "");

            Inv.DrawingView view = null;
            string reason = "";
            try
            {
                view = ShaftViewSelector.AddShaftMainView(sheet, prof, pos, createBaseView);
                if (view == null) reason = "No view direction leaves the axis horizontal.";
                else view.DisplayThreadFeatures = true;
            }
            catch (Exception e2) { view = null; reason = e2.Message; }
            // Without a main view the drawing is aborted and logged. No other view can be
            // projected or sectioned.
            if (view == null)
            {
                ctx.Log?.Invoke(UiLanguage.F("{0} shaft drawing failed: {1}\r\n", ctx.Name, reason));
                AutoDrawingService.AbortDrawing(ctx);
                return false;
            }
            Inv.TransientGeometry tg0 = ctx.App.TransientGeometry;
            double scale = view.Scale;
            Inv.DrawingView end = null, iso = null;
            // The end view is placed to the right of the main view, one full scaled diameter past
            // its right edge, at the main view's height.
            AutoDrawingService.RunStep(ctx, UiLanguage.T("Could not add the end view"), () =>
                end = sheet.DrawingViews.AddProjectedView(view,
                    tg0.CreatePoint2d(view.Left + view.Width + 2.0 * prof.MaxRadius * scale, pos.Y),
                    Inv.DrawingViewStyleEnum.kHiddenLineRemovedDrawingViewStyle));
            AutoDrawingService.RunStep(ctx, UiLanguage.T("Could not add the isometric view"), () =>
            {
                iso = sheet.DrawingViews.AddProjectedView(view,
                    AutoDrawingService.OutsideParent(tg0, view, tg0.CreatePoint2d(sheet.Width * 0.8, sheet.Height * 0.3), true, true),
                    Inv.DrawingViewStyleEnum.kHiddenLineRemovedDrawingViewStyle);
                // The isometric starts at the standard scale at or below half the main scale; if
                // setting it fails, the projected scale stays.
                try { iso.Scale = DrawingRules.RungAtOrBelow(scale * 0.5); } catch { }
            });
            Inv.DrawingView section = null; Inv.DrawingSketch cutSketch = null; Inv.SketchLine cutLine = null;
            AutoDrawingService.RunStep(ctx, UiLanguage.T("Could not add the axial section"), () =>
                section = AddAxialSection(tg0, sheet, view, out cutSketch, out cutLine));
            // The document is updated before fitting so the views' extents reflect the new section
            // view.
            ctx.Doc.Update();
            AutoDrawingService.RunStep(ctx, UiLanguage.T("Could not fit the views to the sheet"), () =>
                scale = Fit(ctx, view, end, section, prof, scale));
            // Fit changes scale and position, so the cut line is re-fitted afterwards.
            AutoDrawingService.RunStep(ctx, UiLanguage.T("Could not add the axial section"), () =>
                FitCutLine(tg0, view, cutSketch, cutLine));

            string threadInfo = AnnotateMainView(ctx.App, sheet, view, prof);

            // With a single diameter the end view carries the diameter dimension.
            if (end != null && DimensionedDiametersMm(prof).Count == 1)
                AutoDrawingService.RunStep(ctx, UiLanguage.T("Could not add the end view"),
                    () => MarkEndView(ctx.App, sheet, end));
            Func<Inv.DrawingView, Inv.Point2d, Inv.Point2d, Inv.Point2d, double, KeywayAnchor, Inv.DrawingView> addSection =
                (parent, p1, p2, pos2, viewScale, anchor) =>
                {
                    Inv.TransientGeometry tg = ctx.App.TransientGeometry;
                    // Sheet points are converted to sketch coordinates by subtracting the view
                    // centre and dividing by the view scale. Example: sheet X 15, centre X 10,
                    // scale 2 gives sketch X 2.5.
                    double c = 1.0 / parent.Scale;
                    Func<Inv.Point2d, Inv.Point2d> toSketch = p =>
                        tg.CreatePoint2d((p.X - parent.Position.X) * c, (p.Y - parent.Position.Y) * c);

                    // Vertical cut line in a sketch on the parent view, constrained to the keyway anchors.
                    Inv.DrawingSketch sketch = parent.Sketches.Add();
                    sketch.Edit();
                    Inv.SketchLine line = sketch.SketchLines.AddByTwoPoints(toSketch(p1), toSketch(p2));
                    sketch.GeometricConstraints.AddVertical((Inv.SketchEntity)line);
                    KeywaySketchConstraints.Constrain(tg, sketch, line, anchor);
                    sketch.ExitEdit();
                    Inv.SectionDrawingView sec = sheet.DrawingViews.AddSectionView(parent, sketch, pos2,
                        Inv.DrawingViewStyleEnum.kHiddenLineRemovedDrawingViewStyle,
                        viewScale, true, "", true, true);
                    sec.Aligned = false;
                    // A section depth of 2.0 replaces a full-depth cut; if the view rejects it,
                    // the full-depth section is kept.
                    try { sec.FullSectionDepth = false; sec.SectionDepth = 2.0; } catch (Exception) { }
                    // The position is set again after the alignment and depth changes.
                    sec.Position = pos2;
                    return sec as Inv.DrawingView;
                };
            // Centre marks come before the sections so the sections can anchor to them.
            var keywayAnchors = AddKeywayCentermarks(sheet, view, prof);
            ShaftKeywaySections.AddKeywaySections(ctx.App, sheet, view, prof, addSection, keywayAnchors);
            AutoDrawingService.RunStep(ctx, UiLanguage.T("Could not align the views to the frame"),
                () => AutoDrawingService.AlignGroupToFrameLeft(sheet, view, false));
            if (iso != null)
                AutoDrawingService.RunStep(ctx, UiLanguage.T("Could not grow the isometric"),
                    () => SheetMetalDrawingBuilder.GrowIsometric(ctx.App, sheet, iso, scale, true));
            AutoDrawingService.FinishDrawing(ctx);
            return true;
        }

        // Centre mark and diameter dimension on the round outline of the end view.
        static void MarkEndView(Inv.Application app, Inv.Sheet sheet, Inv.DrawingView end)
        {
            // Returns without adding anything if the end view has no round outline curve.
            Inv.DrawingCurve outline = DrawingCompleteness.RoundOutline(end);
            if (outline == null) return;
            sheet.Centermarks.Add(sheet.CreateGeometryIntent(outline, Inv.PointIntentEnum.kCenterPointIntent),
                                  true, true);
            double center = 0.5 * end.Width;
            // Half the view width is taken as the circle radius. Adding 0.6 cm and multiplying by
            // √0.5 gives equal X and Y offsets, so the text sits on the 45° line. Example: width 4
            // gives 2.6 × 0.707 ≈ 1.84 cm each way.
            double lineDist = Math.Sqrt(0.5) * (center + 0.6);   // on the 45° line outside the circle
            sheet.DrawingDimensions.GeneralDimensions.AddDiameter(
                app.TransientGeometry.CreatePoint2d(AutoDrawingService.MidX(end) + lineDist, AutoDrawingService.MidY(end) + lineDist),
                sheet.CreateGeometryIntent(outline), false, false, true);
        }

        // Reserves dimension bands around each view and fits the group to the sheet.
        static double Fit(DrawingContext ctx, Inv.DrawingView main, Inv.DrawingView end,
                          Inv.DrawingView section, ShaftProfile prof, double scale)
        {
            int nDia = DimensionedDiametersMm(prof).Count;
            // Length dimension rows are capped at three: one more than the shoulder count, but
            // never more than 3.
            int nLen = Math.Min(prof.ShoulderPositions().Count + 1, 3);
            // Any thread edge in the main view means thread notes will sit above it, so a band
            // above is reserved.
            bool tolerate = System.Linq.Enumerable.Any(System.Linq.Enumerable.Cast<Inv.DrawingCurve>(main.get_DrawingCurves(Type.Missing)),
                c => { try { return c.EdgeType == Inv.DrawingEdgeTypeEnum.kThreadEdge; } catch { return false; } });
            var views = new List<FitView>();
            FitView f = SheetFit.Measure(main, 0, 0, 1.0);
            // If the main view cannot be measured, nothing is moved and the incoming scale is
            // returned.
            if (f == null) return scale;
            // Right-hand lanes are the odd ones, nDia / 2 of them. Their band adds the 0.4 cm by
            // which the first right lane starts further out than the first left lane. Example:
            // three diameters give one right lane.
            f.BandRight = nDia >= 2 ? DrawingRules.DimBandCm(nDia / 2) + RightFirstCm - 0.6 : 0.0;
            f.BandBelow = DrawingRules.DimBandCm(nLen);
            bool hasCf = System.Linq.Enumerable.Any(prof.ChamferSegments()) || System.Linq.Enumerable.Any(prof.FilletSegments());
            f.BandAbove = (tolerate || hasCf) ? 1.75 : 0.0;
            if (prof.Keyways.Count > 0)
                f.BandBelow += ShaftKeywaySections.BandCm(prof, scale);
            views.Add(f);
            FitView e = SheetFit.Measure(end, 1, 0, 1.0);
            if (e != null) views.Add(e);
            FitView s = SheetFit.Measure(section, 0, 1, 1.0);
            if (s != null) { s.BandAbove = DrawingRules.DimBandCm(1); views.Add(s); }

            // (nDia + 1) / 2 is the number of even, left-hand lanes. Example: three diameters give
            // two.
            double topBandCm = DrawingRules.DimBandCm((nDia + 1) / 2);
            double after = SheetFit.Apply(ctx.Sheet, ctx.App.TransientGeometry, scale, views, ctx.Log,
                topBandCm, null);
            ctx.Doc.Update();
            return after;
        }

        // Axial section along the axis, placed below the parent view.
        static Inv.DrawingView AddAxialSection(Inv.TransientGeometry tg, Inv.Sheet sheet, Inv.DrawingView parent,
            out Inv.DrawingSketch sk, out Inv.SketchLine ln)
        {
            sk = parent.Sketches.Add();
            sk.Edit();
            // The cut line spans the view horizontally through sketch Y 0, the view centre, and is
            // then held horizontal by a constraint.
            ln = sk.SketchLines.AddByTwoPoints(CutLineEnd(tg, parent, true), CutLineEnd(tg, parent, false));
            sk.GeometricConstraints.AddHorizontal((Inv.SketchEntity)ln);
            sk.ExitEdit();
            // The section's centre is placed two view heights plus 2 cm below the parent's top
            // edge. That leaves half a view height plus 2 cm between the two views.
            var pos = tg.CreatePoint2d(parent.Position.X, parent.Top - parent.Height - parent.Height - 2);
            Inv.SectionDrawingView sec = sheet.DrawingViews.AddSectionView(parent, sk, pos,
                Inv.DrawingViewStyleEnum.kHiddenLineRemovedDrawingViewStyle, parent.Scale, true, "", true, true);
            // A failed direction reversal leaves the section viewing from the default side.
            try { sec.ReverseDirection(); } catch (Exception) { }
            return sec as Inv.DrawingView;
        }

        // Moves the cut line ends back just past the parent view after it was rescaled or moved.
        static void FitCutLine(Inv.TransientGeometry tg, Inv.DrawingView parent,
                               Inv.DrawingSketch sketch, Inv.SketchLine line)
        {
            if (sketch == null || line == null) return;
            // ExitEdit runs in finally, so the sketch leaves edit mode even if moving a point
            // throws.
            sketch.Edit();
            try
            {
                line.StartSketchPoint.MoveTo(CutLineEnd(tg, parent, true));
                line.EndSketchPoint.MoveTo(CutLineEnd(tg, parent, false));
            }
            finally { sketch.ExitEdit(); }
        }

        static Inv.Point2d CutLineEnd(Inv.TransientGeometry tg, Inv.DrawingView parent, bool atRight)
        {
            // The ends are CutLinePastEndCm outside the view's left and right edges, converted to
            // sketch units. Example: Left 5, Width 30, centre X 20, scale 1 gives sketch X 15.4
            // and -15.4.
            double x = atRight ? parent.Left + parent.Width + CutLinePastEndCm : parent.Left - CutLinePastEndCm;
            return tg.CreatePoint2d((x - parent.Position.X) / parent.Scale, 0.0);
        }

        // Centre marks on the rounded ends of each keyway. Returns keyway -> anchor marks
        // for the keyway sections.
        public static Dictionary<ShaftKeyway, KeywayAnchor> AddKeywayCentermarks(
            Inv.Sheet sheet, Inv.DrawingView view, ShaftProfile prof)
        {
            var anchors = new Dictionary<ShaftKeyway, KeywayAnchor>();
            // Without keyways the empty map is returned before any curves are collected.
            if (prof.Keyways.Count == 0) return anchors;
            var curves = ViewCurves.Collect(view);
            ViewCurves.AxisMap map = ViewCurves.BuildMap(view, prof, curves);
            double s = view.Scale;
            double axisY = view.Position.Y;
            // Slot ends from half-circle arcs and from spline outlines.
            var ends = new List<SheetMetalDrawingBuilder.SlotEnd>();
            // Slot ends come both from half-circle arcs and from spline outlines, so either kind
            // of keyway end can be matched.
            ends.AddRange(view.get_DrawingCurves(Type.Missing).Cast<Inv.DrawingCurve>()
                .Where(c => c.ProjectedCurveType == Inv.Curve2dTypeEnum.kCircularArcCurve2d
                            && SheetMetalDrawingBuilder.IsHalfCircleArc(c, 0.0001))
                .Select(SheetMetalDrawingBuilder.BuildSlotEndFromArc));
            ends.AddRange(SheetMetalDrawingBuilder.BuildAllSplineSlotEnds(view, 0.01));
            foreach (ShaftKeyway k in prof.Keyways)
            {
                // The keyway half-width scaled to the sheet is the expected slot-end radius; map.X
                // converts each axial position to a sheet X.
                double r = 0.5 * k.Width * s;
                double cx = map.X(k.AxialStart), ex = map.X(k.AxialEnd);
                SheetMetalDrawingBuilder.SlotEnd e1 = FindShaftSlotEnd(ends, cx, axisY, r);
                SheetMetalDrawingBuilder.SlotEnd e2 = FindShaftSlotEnd(ends, ex, axisY, r);
                if (e1 == null && e2 == null) continue;              // keyway outside the frame, or not a slot
                // When a short keyway's two ends match the same slot end, only one centre mark is
                // made.
                if (e1 != null && e2 != null && object.ReferenceEquals(e1, e2)) e2 = null;
                Inv.Centermark m1 = e1 != null ? AddCenterMarkTracked(sheet, e1) : null;
                Inv.Centermark m2 = e2 != null ? AddCenterMarkTracked(sheet, e2) : null;
                // Mark1 always holds the first mark that exists, and Mark2 is set only when both
                // exist.
                anchors[k] = new KeywayAnchor { Mark1 = m1 != null ? m1 : m2, Mark2 = m1 != null ? m2 : null };
            }
            return anchors;
        }

        static SheetMetalDrawingBuilder.SlotEnd FindShaftSlotEnd(
            List<SheetMetalDrawingBuilder.SlotEnd> ends, double x, double y, double r)
        {
            SheetMetalDrawingBuilder.SlotEnd best = null;
            double bestDist = double.MaxValue;
            foreach (SheetMetalDrawingBuilder.SlotEnd e in ends)
            {
                if (e.Center == null) continue;
                // Radius tolerance is 0.05 cm plus 15% of r, and the centre must lie within 0.08
                // cm of the expected point. Example: r 0.4 accepts radii from 0.29 to 0.51. The
                // nearest passing candidate wins.
                if (Math.Abs(e.Radius - r) > 0.05 + 0.15 * r) continue;
                double d = Math.Sqrt(Math.Pow(e.Center.X - x, 2) + Math.Pow(e.Center.Y - y, 2));
                if (d >= 0.08) continue;
                if (d < bestDist) { best = e; bestDist = d; }
            }
            return best;
        }

        static Inv.Centermark AddCenterMarkTracked(Inv.Sheet sheet, SheetMetalDrawingBuilder.SlotEnd end)
        {
            // The new mark is found by comparing counts. If the count did not grow, null is
            // returned; otherwise the last item is taken.
            int before = sheet.Centermarks.Count;
            SheetMetalDrawingBuilder.AddCentermarkForSlotEnd(sheet, end);
            int after = sheet.Centermarks.Count;
            if (after <= before) return null;
            return sheet.Centermarks[after];              // collection is 1-based
        }

        /// <summary>
        /// A horizontal outline line with its sheet Y and X span kept ordered, so Len is never
        /// negative.
        /// </summary>
        sealed class HLine
        {
            public Inv.DrawingCurve Curve;
            public double Y;
            public double X1;
            public double X2;
            public double Len { get { return X2 - X1; } }
        }
    }
}
