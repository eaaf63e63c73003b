using Inventor;
using BrareTro.Ui;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Numerics;
using System.Reflection;
using System.Runtime.InteropServices;

namespace BrareTro.Backend.AutoDrawing
{
    /// <summary>
    /// Sheet-metal and plate drawing builder: view layout, scaling, hole tables and notes.
    /// </summary>
    public static partial class SheetMetalDrawingBuilder
    {
        /// <summary>Dimension precision in "X.X" format = 1.</summary>
        private const int DimensionPrecision = 1;

        /// <summary>
        /// Distance from sheet corner to bottom of THICKNESS note. Paper cm.
        /// </summary>
        private const double ThicknessNoteLeftCm = 0.18;
        private const double ThicknessNoteBottomCm = 0.15;

        /// <summary>
        /// Smallest rotation read as real (half a degree); a smaller tilt is treated as square.
        /// </summary>
        private const double MinTurnRadians = 0.5 * Math.PI / 180.0;

        /// <summary>Slot text offsets. Paper cm.</summary>
        private const double SlotTextOffsetCm = 0.96;
        private const double SlotWidthTextOffsetCm = 1.2;
        private const double DiameterTextWidthCm = 1.2;
        private const double DiameterTextRowCm = 0.55;

        /// <summary>Slot detection tolerance. radius gap or major-minor imbalance below this is treated as round.</summary>
        private const double SlotRadiusTolerance = 1e-2;
        private const double SlotChordTolerance = 5e-2;

        /// <summary>Name of the laser-cut symbol.</summary>
        private const string LazerSymbolName = "LaserCut_AutoDrawing";

        /// <summary>Text height of the LAZER note, in cm.</summary>
        private const double LazerTextSize = 0.25;
        private const double LazerRowSpacing = 0.8;

        /// <summary>Smallest hole diameter that counts, in cm.</summary>
        private const double MinVisibleHoleDiameterCm = 0.5;

        /// <summary>Bend radius note offset. Paper cm; 0.21 cm = 2.1 mm.</summary>
        private const double BendNoteOffCm = 0.21000000000000002;

        /// <summary>Inventor API transient-object factory.</summary>
        private static TransientGeometry _transGeom;

        /// <summary>Chamfer note distance from chamfer ends. Paper cm.</summary>
        private const double ChamferNoteOutCm = 0.3;

        /// <summary>Chamfer note row height. Paper cm.</summary>
        private const double ChamferNoteRowCm = 0.5;

        /// <summary>Reads bend face TransientKeys of drawn sheet part into <see cref="_bendFaceKeys"/>.</summary>
        private static void CollectBendFaces(SheetMetalComponentDefinition smcd)
        {
            // Clearing comes first, so a null part or a failure leaves no keys from an earlier
            // drawing. Keys read before an exception are kept.
            _bendFaceKeys.Clear();
            if (smcd == null) return;
            try
            {
                foreach (Bend b in smcd.Bends)
                {
                    foreach (Face f in b.FrontFaces) _bendFaceKeys.Add(f.TransientKey);
                    foreach (Face f in b.BackFaces) _bendFaceKeys.Add(f.TransientKey);
                }
            }
            catch (Exception) { }
        }

        /// <summary>True if drawing curve lies on sheet-metal bend profile.</summary>
        internal static bool IsBendCurve(DrawingCurve c)
        {
            // With no bend keys, no curve counts as a bend, so sheets without bends skip the model
            // lookup.
            if (_bendFaceKeys.Count == 0 || c == null) return false;
            try
            {
                object geom = c.ModelGeometry;
                if (geom is Face f) return _bendFaceKeys.Contains(f.TransientKey);
                // An edge counts as a bend curve when any of its faces is a bend face.
                if (geom is Edge e)
                    foreach (Face face in e.Faces)
                        if (_bendFaceKeys.Contains(face.TransientKey)) return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Resets per-drawing state.
        /// </summary>
        public static void ResetDrawingState()
        {
            // These static collections carry state of the drawing being built; they are emptied
            // here and partSinifi goes back to Plaka.
            _slotSideLines.Clear();
            excludedChamferEdges.Clear();
            _bendFaceKeys.Clear();
            _usedChamferCurves.Clear();
            partSinifi = PartSinifi.Plaka;
        }
        /// <summary>
        /// Creates one sheet-metal drawing for the part. Returns false when no drawing was made.
        /// </summary>
        public static bool CreateSheetMetalDrawing(
            Application app,
            PartDocument pdoc,
            SheetMetalComponentDefinition smcd,
            string templatePath,
            bool visible = false,
            Action<string> log = null)
        {
            // Sheet metal without a flat pattern stops before any drawing document is begun.
            bool noFlatPattern = smcd != null && !smcd.HasFlatPattern;
            if (noFlatPattern)
            {
                log?.Invoke(UiLanguage.F(
                    "{0}: model error — the flat pattern cannot be made. Fix the sheet metal features; no drawing was made.\r\n",
                    pdoc.DisplayName));
                return false;
            }

            var ctx = AutoDrawingService.BeginDrawing(app, (Document)pdoc, templatePath, visible, log);
            if (ctx == null) return false;

            string lastStep = "start";
            try
            {
                ViewOrientationTypeEnum bestOrientation = DetermineBestViewOrientation(pdoc);
                Camera camera = null;
                AutoDrawingService.RunStep(ctx, UiLanguage.T("Camera orientation ERROR"),
                    delegate ()
                    {
                        camera = BuildPartCamera(app, pdoc, smcd);
                    });
                bool hasBends = smcd != null && !noFlatPattern && smcd.Bends.Count > 0;
                CollectBendFaces(smcd);
                double scale = AutoDrawingService.CalculateScale(pdoc.ComponentDefinition.RangeBox, ctx.Sheet.Width);

                // For Mil parts without bends, 1.3 is passed to BuildSheetGrid in place of 1.0.
                double sheetSpan = (!hasBends && partSinifi == PartSinifi.Mil) ? 1.3 : 1.0;
                SheetGrid grid = AutoDrawingService.BuildSheetGrid(app.TransientGeometry, ctx.Sheet, sheetSpan);

                var oSheet = ctx.Sheet;
                lastStep = "main view";
                DrawingView oView1;
                DrawingView oView2;
                DrawingView oView3;

                // Some models reject the stored camera: fall back to the best orientation.
                try
                {
                    // Without a camera the catch filter does not apply, so a COMException goes
                    // straight to the outer handler while lastStep is still "main view".
                    oView1 = oSheet.DrawingViews.AddBaseView((_Document)ctx.Model, grid.Front, scale,
                        camera != null ? ViewOrientationTypeEnum.kArbitraryViewOrientation : bestOrientation,
                        DrawingViewStyleEnum.kHiddenLineRemovedDrawingViewStyle, "", camera);
                }
                catch (COMException) when (camera != null)
                {
                    oView1 = oSheet.DrawingViews.AddBaseView((_Document)ctx.Model, grid.Front, scale,
                        bestOrientation,
                        DrawingViewStyleEnum.kHiddenLineRemovedDrawingViewStyle, "");
                }
                // Mil parts are not squared to the sheet; the quarter turn below still applies to
                // them.
                lastStep = "turning the main view";
                if (partSinifi != PartSinifi.Mil)
                    SquareToSheet(ctx.Doc, oView1);
                // Tall thin piece on a wide sheet: turn a quarter so it lays in the long direction.
                QuarterTurnIfTallOnWideSheet(ctx.Doc, oSheet, oView1);
                TransientGeometry tg = app.TransientGeometry;
                lastStep = "side view";
                oView2 = oSheet.DrawingViews.AddProjectedView(oView1,
                    AutoDrawingService.OutsideParent(tg, oView1, grid.Right, true, false),
                    DrawingViewStyleEnum.kHiddenLineRemovedDrawingViewStyle);

                oView3 = null;
                // && binds tighter than ||. The sheet counts as flat when it is sheet metal with
                // no bends, or when it is not sheet metal, is Plaka, and IsThinPlate holds.
                bool flatSheet = smcd != null && !hasBends
                              || (smcd == null && partSinifi == PartSinifi.Plaka
                                  && IsThinPlate(pdoc));
                bool laserOnly = smcd == null && partSinifi == PartSinifi.Plaka
                                 && IsLaserOnlyPlate(pdoc);
                // The edge view exists for every part with sheet-metal data and for Plaka parts
                // without it.
                if ((partSinifi == PartSinifi.Plaka && smcd == null) || smcd != null)
                {
                    lastStep = "edge view";
                    oView3 = oSheet.DrawingViews.AddProjectedView(oView1,
                        AutoDrawingService.OutsideParent(tg, oView1, grid.Top, false, true),
                        DrawingViewStyleEnum.kHiddenLineRemovedDrawingViewStyle);
                }

                lastStep = "isometric";
                DrawingView oIsoView = oSheet.DrawingViews.AddProjectedView(oView1,
                    AutoDrawingService.OutsideParent(tg, oView1, grid.Iso, true, true),
                    DrawingViewStyleEnum.kHiddenLineRemovedDrawingViewStyle);
                // Isometric gets its own, smaller scale.
                try { oIsoView.Scale = DrawingRules.RungAtOrBelow(scale * 0.5); }
                catch (Exception) { }

                // Top view that repeats the side view: drop it and re-centre the main view.
                if (oView3 != null && oView2 != null && !flatSheet
                    && oView1.Width == oView3.Width
                    && oView2.Width == oView3.Height
                    && oView2.get_DrawingCurves(Type.Missing).Count == oView3.get_DrawingCurves(Type.Missing).Count)
                {
                    // The top view is treated as a repeat of the side view when its width equals
                    // the main view's, its height equals the side view's width, and both have the
                    // same curve count. After deletion, the main view moves to the midpoint of its
                    // own Y and the deleted view's Y.
                    Point2d pos = oView3.Position;
                    oView3.Delete();
                    oView3 = null;
                    Point2d p = oView1.Position; p.Y = (p.Y + pos.Y) / 2.0; oView1.Position = p;
                }

                // Flat sheet: the side view is dropped; a countersink section takes its place where there is one.
                if (flatSheet && oView2 != null) { oView2.Delete(); oView2 = null; }
                DrawingView countersinkSection = null;
                if (flatSheet && oView2 == null)
                {
                    lastStep = "countersink section";
                    // TimeLimitException is rethrown so the outer handler still aborts the
                    // drawing. Any other failure only leaves out the countersink section.
                    try
                    {
                        var seatC = PlateBoreSection.FindCountersink(pdoc, oView1);
                        if (seatC != null)
                        {
                            countersinkSection = PlateBoreSection.AddSection(app, oSheet, oView1, seatC,
                                AutoDrawingService.OutsideParent(tg, oView1, grid.Right, true, false));
                            oView2 = countersinkSection;
                        }
                    }
                    catch (AutoDrawingService.TimeLimitException) { throw; }
                    catch (Exception) { }
                }
                // Round flat disc: the edge view is drawn with hidden lines.
                if (flatSheet && oView3 != null && DrawingCompleteness.RoundOutline(oView1) != null)
                    try { oView3.ViewStyle = DrawingViewStyleEnum.kHiddenLineDrawingViewStyle; } catch (Exception) { }
                DrawingView profileView = null;
                DrawingView dimensionedHoleView = null;
                if (hasBends)
                {
                    double reachCm = BendReachCm(smcd);
                    int c2 = BendProfileCurves(oView2, reachCm);
                    int c3 = BendProfileCurves(oView3, reachCm);
                    // The view that looks along the bends wins when only one of them does.
                    bool r2 = LooksAlongBends(oView2, smcd);
                    bool r3 = LooksAlongBends(oView3, smcd);
                    // When exactly one view looks along the bends, it gets at least one profile
                    // curve and the other gets none. For example, c2 = 0 and c3 = 3 with only r2
                    // true become c2 = 1 and c3 = 0.
                    if (r2 != r3)
                    {
                        c2 = r2 ? Math.Max(c2, 1) : 0;
                        c3 = r3 ? Math.Max(c3, 1) : 0;
                    }
                    if (c2 > 0 && c3 == 0 && oView3 != null && SheetCutoutDimensions.ShowsHoles(oView3))
                    {
                        // The other view shows holes: keep it for the hole dimensions.
                        dimensionedHoleView = oView3;
                    }
                    else if (c3 > 0 && c2 == 0 && oView2 != null && SheetCutoutDimensions.ShowsHoles(oView2))
                    {
                        dimensionedHoleView = oView2;
                    }
                    else if (c2 > 0 && c3 == 0 && oView3 != null)
                    {
                        Point2d pos = oView3.Position;
                        oView3.Delete(); oView3 = null;
                        Point2d p = oView1.Position; p.Y = (p.Y + pos.Y) / 2.0; oView1.Position = p;
                    }
                    else if (c3 > 0 && c2 == 0 && oView2 != null)
                    {
                        // Bend profile shows in the top view, so the side view goes.
                        oView2.Delete(); oView2 = null;
                    }
                    // Here both views survived and neither was kept for holes. The top view stays
                    // only when it alone shows the profile. Ties, where both or neither show it,
                    // keep the side view.
                    if (oView2 != null && oView3 != null && dimensionedHoleView == null)
                    {
                        // Both views remain: keep the one with the profile.
                        if (c3 > 0 && c2 == 0) { oView2.Delete(); oView2 = null; }
                        else { oView3.Delete(); oView3 = null; }
                        dimensionedHoleView = null;
                    }
                    // The profile view is taken from the side view first, then the top view, then
                    // the main view if it shows bend curves itself.
                    profileView = c2 > 0 && oView2 != null ? oView2
                                : c3 > 0 && oView3 != null ? oView3 : null;
                    if (profileView == null && BendProfileCurves(oView1, reachCm) > 0)
                        profileView = oView1;
                    foreach (DrawingView dv in new[] { oView1, oView2, oView3 })
                        if (dv != null) { try { dv.DisplayTangentEdges = true; } catch (Exception) { } }
                }
                PlateBoreSection.Bore bore = null;
                DrawingView boreSection = null;
                // A bore section is tried only for parts without sheet-metal data that are not
                // flat, not laser-only and not Mil. It takes the side view's place, and the side
                // view is deleted.
                if (smcd == null && oView2 != null && !flatSheet && !laserOnly && partSinifi != PartSinifi.Mil)
                {
                    lastStep = "bore section";
                    try
                    {
                        bore = PlateBoreSection.Find(pdoc, oView1);
                        if (bore != null)
                        {
                            Point2d pos = oView2.Position;
                            boreSection = PlateBoreSection.AddSection(app, oSheet, oView1, bore, pos);
                            oView2.Delete(); oView2 = boreSection;
                        }
                    }
                    catch (AutoDrawingService.TimeLimitException) { throw; }
                    catch (Exception) { boreSection = null; }
                }

                lastStep = "flat pattern";
                // The flat pattern scale starts from 0.62 of the main scale and goes through
                // RungAtOrBelow; it is squared and turned like the main view.
                DrawingView oFlatView = hasBends
                    ? AddFlatPatternView(app, oSheet, (_Document)ctx.Model, grid.Flat, DrawingRules.RungAtOrBelow(scale * 0.62))
                    : null;
                if (oFlatView != null)
                {
                    SquareToSheet(ctx.Doc, oFlatView);
                    QuarterTurnIfTallOnWideSheet(ctx.Doc, oSheet, oFlatView);
                }

                lastStep = "holes and fit";
                // Holes whose centres lie within 0.0001 of each other count once.
                int holeCount1 = CountUniqueHoles(oView1, 0.0001);
                // Holes count as already dimensioned only for sheet metal that is not flat and
                // where HolesNeedDimensions is false. That clears any view kept for hole
                // dimensions.
                bool holesDimensioned = smcd != null && !flatSheet
                                        && !HolesNeedDimensions(pdoc, smcd, new[] { oView1, oView2, oView3 });
                dimensionedHoleView = holesDimensioned ? null : dimensionedHoleView;
                // A table is wanted only for parts that are not flat or laser-only, whose holes
                // still need describing, and with at least HoleTableMinHoles holes in the main
                // view.
                bool addHoleTable = !flatSheet && !laserOnly
                                    && !holesDimensioned && holeCount1 >= HoleTableMinHoles;
                HoleTable holeTable = null;
                bool tableFromMarks = false;
                if (addHoleTable)
                {
                    ctx.Doc.Update();
                    AutoDrawingService.RunStep(ctx, UiLanguage.T("Could not add the hole table"),
                        delegate ()
                        {
                            holeTable = AddHoleTable(app, oSheet, oView1, false, holeCount1,
                                out tableFromMarks);
                        });
                    // From here on, addHoleTable means a table exists. A failed AddHoleTable makes
                    // later steps fall back to hole dimensions instead of slot-only notes.
                    addHoleTable = holeTable != null;
                    // A table built from centre marks alone on a bare imported body with three or more
                    // hole sizes: the drawing keeps views and centre marks only.
                    if (holeTable != null && tableFromMarks
                        && IsBareImport(pdoc)
                        && PlateBoreSection.DistinctHoleSizes(pdoc, 2.0) >= 3)
                    {
                        // ViewsOnly is set on the context once the table exists; the table itself
                        // is kept.
                        ctx.ViewsOnly = true;
                        ctx.Log?.Invoke(UiLanguage.F(
                            "{0} is an imported body with nothing modelled on it: drawn with views and centre marks only, for the drafter to dimension.\r\n",
                            ctx.Name));
                    }
                }
                // Side and top views with many holes get their own tables.
                Dictionary<DrawingView, HoleTable> viewHoleTables =
                    new Dictionary<DrawingView, HoleTable>();
                if (addHoleTable && smcd == null && !tableFromMarks && partSinifi != PartSinifi.Mil)
                {
                    HoleTable above = holeTable;
                    // The side view is skipped when a bore section replaced it. Each extra table
                    // is placed beside the previous one, starting from the main view's table.
                    foreach (DrawingView v in new[] { boreSection == null ? oView2 : null, oView3 })
                    {
                        // HoleTableMinHoles at int.MaxValue turns the extra tables off. The check
                        // comes first because 2 * int.MaxValue wraps to -2 in unchecked
                        // arithmetic, and then every view would pass. Otherwise a view needs twice
                        // the main threshold; with a threshold of 4, that is 8 unique holes.
                        if (v == null || HoleTableMinHoles == int.MaxValue
                            || CountUniqueHoles(v, 0.0001) < 2 * HoleTableMinHoles) continue;
                        HoleTable t = null;
                        bool marks = false;
                        AutoDrawingService.RunStep(ctx, UiLanguage.T("Could not add the hole table"),
                            delegate ()
                            {
                                t = AddHoleTable(app, oSheet, v, false, CountUniqueHoles(v, 0.0001), out marks);
                            });
                        if (t == null) continue;
                        // On side and top views, a table built only from centre marks is removed
                        // and the view gets no table of its own.
                        if (marks) { DeleteTable(t, v); continue; }
                        PlaceTableBeside(app, oSheet, t, above);
                        viewHoleTables[v] = t;
                        above = t;
                    }
                }
                bool holesInChains = !addHoleTable && !holesDimensioned;

                // A bent part is one with a flat pattern view and a side view, no top view and no
                // main hole table. Only then is LayOutBentPart tried.
                bool bentPart = oFlatView != null && oView2 != null
                                && oView3 == null && holeTable == null;

                (int wider, int taller) bentFit = (0, 0);
                bool bentWider = bentFit.wider > 0;
                bool needsLayout = smcd != null && !flatSheet && !holesDimensioned && !addHoleTable
                                   && !bentWider && holeCount1 > 0;
                // The && short-circuits, so LayOutBentPart runs only for a bent part. When it
                // returns false, FitViewsToSheet sets the scale instead.
                if (!(bentPart && LayOutBentPart(app, ctx.Doc, oSheet, oView1, oView2,
                    oIsoView, oFlatView, profileView, ref scale)))
                    scale = FitViewsToSheet(app, ctx.Doc, oSheet, scale, oView1, oView2, oView3, oIsoView,
                                            oFlatView, log, profileView, addHoleTable, flatSheet,
                                            smcd, bentFit, dimensionedHoleView, holeTable, needsLayout,
                                            viewHoleTables.Values);

                // 0.02 * 30.0 gives a 0.6 cm paper margin for overall dimensions.
                double dimMargin = 0.02 * 30.0;
                double dimMarginViewSide = 0.02 * 30.0;
                ctx.Doc.Update();
                lastStep = "dimensions";

                // PaperFit.Begin and End are paired through the finally, including the early
                // return after the corner notes. The palette return comes before Begin, so no End
                // is owed there.
                ctx.Step(delegate ()
                {
                    bool thinProfile = IsThinPlate(pdoc);
                    bool chained = SlotDimensions.Build(pdoc, oView1) == null;
                    bool checkPages = thinProfile || chained;
                    // A thin plate with user parameters is described only by the palette and gets
                    // none of the notes below.
                    if (thinProfile && TryPlaceThinPalette(ctx.Model, oView1, pdoc)) return;
                    if (checkPages)
                        PaperFit.Begin(ctx.Model, oSheet, "PARAMETER", oView2, oView3);
                    try
                    {
                        ThinPlateNotes.PlaceCorner(app, oSheet, oView1, BeadOnlyEdges(pdoc),
                                                   bentPart && partSinifi == PartSinifi.Plaka);
                        if (thinProfile) return;
                        DrawingView main = oView1;
                        // The side reference is the remaining view that is not the profile view.
                        // It may be null.
                        DrawingView side = profileView == oView2 ? oView3 : oView2;
                        NotePlacement.Place(app, oSheet, main, DrawingMargin(main, dimMargin), side,
                            DrawingMargin(side, dimMarginViewSide), "NOT", new[] { side, oView3, oView2 },
                            partSinifi == PartSinifi.Profil ? profileView : null, excludedChamferEdges);
                    }
                    finally { if (checkPages) PaperFit.End(); }
                });
                ctx.Step(delegate ()
                {
                    // Chamfer notes go first on the side or top view that is not the profile, then
                    // on the profile view, or on the main view when there is none.
                    foreach (DrawingView chamferView in new[] {
                        new[] { oView2, oView3 }.FirstOrDefault(v => v != null && v != profileView),
                        profileView ?? oView1 })
                        if (chamferView != null) AddChamferNotes(chamferView, oSheet);
                });
                ctx.Step(delegate () { SheetMetalDrawingBuilder.RunBendRadiusNotes(ctx, oSheet, pdoc, log, profileView); });
                DrawingView unnotedBends = null;
                List<string> lackingBendNotes = null;
                if (hasBends)
                {
                    ctx.Step(delegate () { lackingBendNotes = AddBendNotes(oSheet, oFlatView); });
                    ctx.Step(delegate () { AddBendDimensions(app, oSheet, oFlatView, dimMargin); });
                    ctx.Step(delegate ()
                    {
                        // An unnoted bend gets guide centrelines through the profile, and the main
                        // hole table is deleted.
                        unnotedBends = SideViewOfUnnotedBend(pdoc, smcd, bestOrientation,
                            new[] { oView1, oView2, oView3 });
                        if (unnotedBends != null)
                            LetGuideCentrelinesThroughProfile(oView1, oView2, oView3);
                        if (unnotedBends != null && holeTable != null)
                            DeleteTable(holeTable, oView1);
                    });
                }
                // The if/else chain below has no braces and belongs to this test, so none of these
                // notes is placed for a part without sheet-metal data.
                if (smcd != null)
                    // Flat notes depend on how the holes are described.
                    if (holesDimensioned)
                    {
                        ctx.Step(delegate () { PlaceFlatFitNotes(ctx, oSheet, pdoc, smcd, oView1); });
                    }
                    else if (addHoleTable)
                    {
                        ctx.Step(delegate () { PlaceFlatPitchNote(ctx, oSheet, pdoc, smcd, oView1); });
                        ctx.Step(delegate () { PlaceOutlineNotes(ctx, oSheet, pdoc, oView1); });
                    }
                    else
                    {
                        ctx.Step(delegate () { PlaceFlatPitchNote(ctx, oSheet, pdoc, smcd, oView1); });
                        if (needsLayout)
                            ctx.Step(delegate () { PlaceFlatChainNote(ctx, oSheet, pdoc, smcd, oView1); });
                    }
                if (smcd == null)
                {
                    if (partSinifi != PartSinifi.Mil)
                        ctx.Step(delegate () { PlaceThicknessNote(ctx, oSheet, pdoc, profileView); });
                    // With a hole table only slot notes are added; otherwise holes are dimensioned.
                    if (addHoleTable)
                        ctx.Step(delegate () { ProcessHoleAnnotations(app, oSheet, 0.6, true, oView1, profileView); });
                    else
                        ctx.Step(delegate () { PlaceHoleDimensions(ctx, oSheet, pdoc, oView1, profileView); });
                    // Each iteration's delegate captures its own v and tabled, because a foreach
                    // variable is new on every pass.
                    foreach (DrawingView v in new[] { oView2, oView3 }.Where(x => x != null))
                    {
                        bool tabled = viewHoleTables.ContainsKey(v);
                        ctx.Step(delegate () { ProcessHoleAnnotations(app, oSheet, 0.6, tabled, v, profileView); });
                    }
                    // A table made from centre marks alone leaves no room for further notes.
                    bool roomForNotes = addHoleTable && tableFromMarks;
                    // roomForNotes is true when the table came from centre marks alone. In that
                    // case the width notes and ordinate dimensions below are skipped.
                    if (partSinifi != PartSinifi.Mil && !flatSheet && !laserOnly && !roomForNotes)
                        ctx.Step(delegate () { PlaceWidthNotes(ctx, oSheet, pdoc, oView3); });
                    if (!flatSheet && !laserOnly && !roomForNotes && boreSection == null)
                    {
                        if (oView2 == null || !viewHoleTables.ContainsKey(oView2))
                            ctx.Step(delegate () { AddOrdinateDimensions(app, oSheet, oView2); });
                    }
                    if (!flatSheet && !laserOnly && !roomForNotes)
                    {
                        if (oView3 == null || !viewHoleTables.ContainsKey(oView3))
                        ctx.Step(delegate () { AddOrdinateDimensions(app, oSheet, oView3); });
                    }
                }
                if (countersinkSection != null)
                    ctx.Step(delegate () { PlaceHoleDimensions(ctx, oSheet, pdoc, countersinkSection, null); });

                AutoDrawingService.RunStep(ctx, UiLanguage.T("Could not align the views to the frame"),
                    delegate ()
                    {
                        // Side, top and profile views are passed to FitViewsToSheetExcept as the
                        // exception list.
                        var movableAnchors = new List<DrawingView>();
                        if (oView2 != null) movableAnchors.Add(oView2);
                        if (oView3 != null) movableAnchors.Add(oView3);
                        if (profileView != null) movableAnchors.Add(profileView);
                        AutoDrawingService.FitViewsToSheetExcept(oSheet, movableAnchors);
                    });
                // Centring runs only when there is no flat pattern view.
                if (oFlatView == null)
                    AutoDrawingService.RunStep(ctx, UiLanguage.T("Could not centre the views"),
                        delegate () { AutoDrawingService.CentreViewsOnSheet(ctx.Model, oSheet); });

                // Sheet-metal notes come last, after the views are in place.
                if (smcd != null)
                    AutoDrawingService.RunStep(ctx, UiLanguage.T("Could not add the sheet metal notes"),
                        delegate () { AddSheetMetalNotes(ctx, pdoc, hasBends, oFlatView, lackingBendNotes); });
                if (oIsoView != null)
                    AutoDrawingService.RunStep(ctx, UiLanguage.T("Could not grow the isometric"),
                        delegate () { GrowIsometric(app, oSheet, oIsoView, oView1.Scale, bentPart); });

                AutoDrawingService.RunStep(ctx, UiLanguage.T("Could not create the LAZER sheet"),
                    delegate ()
                    {
                        // Thickness is formatted in the user's culture with up to two decimals:
                        // 2.5 gives "2.5" or "2,5", and 3.0 gives "3".
                        string thickness = GetPartThicknessMm(pdoc, smcd).ToString("0.##", System.Globalization.CultureInfo.CurrentCulture);
                        if (DrawingPreferences.LaserSheet == LaserSheetPlacement.SeparateIdw)
                            AddLazerDrawing(app, ctx, (_Document)ctx.Model, thickness, smcd != null, bestOrientation, log);
                        else
                            AddLazerSheet(app, ctx.Doc, (_Document)ctx.Model, thickness, smcd != null, bestOrientation, log);
                    });

                lastStep = "finishing";
                AutoDrawingService.FinishDrawing(ctx);
                return true;
            }
            catch (Exception ex)
            {
                // Only Inventor's view placement failure is named directly; other failures keep their own message.
                if (lastStep == "main view"
                    && ex is COMException com && com.HResult == unchecked((int)0x80070057))
                {
                    // Only a COMException with this HRESULT, raised while the main view is being
                    // placed, gets the model/project message. Anything else is logged with the
                    // throwing method and the last step reached.
                    log?.Invoke(UiLanguage.F(
                        "{0}: Inventor would not place a view of this model. Open it with its own project active, or check the model.\r\n",
                        ctx.Name));
                }
                else
                {
                    log?.Invoke(UiLanguage.F("{0} Drawing ERROR in {1}: {2}\r\n", ctx.Name,
                                      ThrowingStep(ex) + " (" + lastStep + ")", ex.Message));
                }
                AutoDrawingService.AbortDrawing(ctx);
                return false;
            }
        }

        /// <summary>Names the program's own method in which the exception was thrown.</summary>
        private static string ThrowingStep(Exception ex)
        {
            try
            {
                // StackTrace frames run from the throw point outward, so the first frame in a
                // BrareTro namespace is the innermost method of this program. GetFrames can return
                // null, hence the empty fallback.
                StackFrame[] frames = new StackTrace(ex, false).GetFrames() ?? Array.Empty<StackFrame>();
                foreach (StackFrame f in frames)
                {
                    MethodBase m = f.GetMethod();
                    var t = m?.DeclaringType;
                    if (t != null && t.Namespace != null
                        && t.Namespace.StartsWith("BrareTro", StringComparison.Ordinal))
                    {
                        return t.Name + "." + m.Name;
                    }
                }
            }
            catch { }
            // Reached when no frame belongs to the program or the trace cannot be read.
            return ex.TargetSite != null ? ex.TargetSite.Name : "?";
        }
        /// <summary>
        /// Turns view 90° where part is tall and sheet is wide: drawing then uses paper length.
        /// </summary>
        private static void QuarterTurnIfTallOnWideSheet(
            DrawingDocument doc, Sheet sheet, DrawingView view)
        {
            // Each early exit and any failure leave the view as it was.
            if (doc == null || sheet == null || view == null) return;
            try
            {
                doc.Update();
                if (sheet.Width <= sheet.Height) return;          // sheet is tall
                // A view 10 cm wide turns only when it is taller than 11.5 cm.
                if (view.Height <= view.Width * 1.15) return;     // part is wide; no need to touch it
                view.Rotation = view.Rotation + Math.PI / 2.0;
                doc.Update();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Turns a view whose main edges lie at a slant so that they run square to the sheet.
        /// </summary>
        private static void SquareToSheet(DrawingDocument doc, DrawingView view)
        {
            if (view == null) return;
            try
            {
                // The document is updated so the angle is read from current view geometry.
                doc.Update();
                double before;
                if (!MainEdgeAngle(view, out before)) return;
                if (Math.Abs(before) < MinTurnRadians) return;
                double oldRot = view.Rotation;
                // A view already within half a degree of square is not turned.
                view.Rotation = oldRot - before;
                doc.Update();
                // Still not square: turn the other way instead.
                if (MainEdgeAngle(view, out double after)
                    && Math.Abs(after) >= MinTurnRadians)
                {
                    // If subtracting the angle still leaves the view off square, adding it to the
                    // original rotation is tried instead. That result is kept whatever it gives.
                    view.Rotation = oldRot + before;
                    doc.Update();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Angle of the view's dominant straight edge direction, folded into ±45°. Returns false
        /// when there are no straight edges or no direction dominates.
        /// </summary>
        private static bool MainEdgeAngle(DrawingView view, out double angle)
        {
            angle = 0;
            // Collects each straight edge's direction with its length, so long edges outweigh
            // short ones.
            var edges = new List<KeyValuePair<double, double>>();
            double total = 0;
            foreach (DrawingCurve cur in view.get_DrawingCurves(Type.Missing))
            {
                try
                {
                    if (cur.ProjectedCurveType != Curve2dTypeEnum.kLineCurve2d
                        && cur.ProjectedCurveType != Curve2dTypeEnum.kLineSegmentCurve2d)
                        continue;
                    if (!AutoDrawingService.TryCurveEnds(cur, out var a, out var b)) continue;
                    double dx = b.X - a.X, dy = b.Y - a.Y;
                    double len = Math.Sqrt(dx * dx + dy * dy);
                    if (len < 1e-6) continue;
                    // Directions are folded into (-45°, 45°], so edges at right angles share one
                    // value: 100° becomes 10°, and -60° becomes 30°.
                    double ang = Math.Atan2(dy, dx);
                    while (ang > Math.PI / 4) ang -= Math.PI / 2;
                    while (ang <= -Math.PI / 4) ang += Math.PI / 2;
                    edges.Add(new KeyValuePair<double, double>(ang, len));
                    total += len;
                }
                catch { }
            }
            if (edges.Count == 0 || total <= 0) return false;
            double best = 0;
            foreach (var e in edges)
            {
                // Edges within half a degree of this one add their lengths to its score; the
                // highest score sets the angle.
                double sum = edges.Where(o => Math.Abs(o.Key - e.Key) < MinTurnRadians)
                                  .Sum(o => o.Value);
                if (sum > best) { best = sum; angle = e.Key; }
            }
            // Already square: leave it as it is.
            if (edges.Where(o => Math.Abs(o.Key) < MinTurnRadians).Sum(o => o.Value)
                >= best - 1e-6)
            {
                // When the square edges weigh at least as much as the best direction, the angle is
                // 0 and the caller leaves the view alone.
                angle = 0;
                return true;
            }
            // The best direction must carry at least LazerTextSize (0.25) of all straight length:
            // 10 cm out of 40 cm qualifies, 9 cm does not.
            return best >= LazerTextSize * total;
        }

        /// <summary>
        /// Notes the bend radius on the profile view: one radius dimension for each distinct
        /// radius, on the inner of the arcs a bend shows, its text set off beyond the arc's middle.
        /// </summary>
        internal static void RunBendRadiusNotes(DrawingContext ctx, Sheet sheet, PartDocument pdoc,
            Action<string> log, DrawingView profile)
        {
            if (profile == null) return;
            TransientGeometry tg = ctx.App.TransientGeometry;

            // The bend arcs of the profile, the smallest at each centre.
            var inner = new List<DrawingCurve>();
            foreach (DrawingCurve arc in profile.get_DrawingCurves(Type.Missing))
            {
                try
                {
                    // Only circular arcs on bend faces are considered.
                    if (arc.ProjectedCurveType != Curve2dTypeEnum.kCircularArcCurve2d || !IsBendCurve(arc)) continue;
                    Point2d c = arc.CenterPoint;
                    if (c == null || arc.StartPoint == null || arc.MidPoint == null) continue;
                    // Arcs with centres within SlotRadiusTolerance share a centre. The one with
                    // the smaller radius, the inner bend face, is kept.
                    int same = inner.FindIndex(o => Dist(o.CenterPoint, c) < SlotRadiusTolerance);
                    if (same < 0) inner.Add(arc);
                    else if (Dist(c, arc.StartPoint) < Dist(inner[same].CenterPoint, inner[same].StartPoint))
                        inner[same] = arc;
                }
                catch (Exception) { }
            }

            var radiiMm = new HashSet<double>();
            foreach (DrawingCurve arc in inner)
            {
                try
                {
                    Point2d c = arc.CenterPoint, m = arc.MidPoint;
                    double r = Dist(c, arc.StartPoint);
                    // Converts the paper radius to model millimetres: 0.3 cm at scale 0.5 gives
                    // 6.0 mm. A radius already noted, to 0.1 mm, is skipped; it enters the set
                    // before placement is tried.
                    if (!radiiMm.Add(Math.Round(r / profile.Scale * 10.0, 1))) continue;
                    double mx = m.X - c.X, my = m.Y - c.Y, ml = Math.Sqrt(mx * mx + my * my);
                    if (ml < 1e-9) continue;
                    // Text stands SlotTextOffsetCm beyond the arc, along the line from the centre
                    // through its midpoint.
                    double reach = r + SlotTextOffsetCm;
                    Point2d tp = tg.CreatePoint2d(c.X + mx / ml * reach, c.Y + my / ml * reach);
                    RadiusGeneralDimension rd = sheet.DrawingDimensions.GeneralDimensions.AddRadius(
                        tp, sheet.CreateGeometryIntent(arc), false, false, true);
                    rd.Precision = DrawingPreferences.PrecisionOr(DimensionPrecision);
                }
                catch (Exception) { /* Radius dimension cannot be placed — ignore */ }
            }
            // Several distinct radii are reported but still each dimensioned.
            if (radiiMm.Count > 1)
                log?.Invoke(UiLanguage.F("{0}: the bends have {1} different radii.\r\n", pdoc.DisplayName, radiiMm.Count));
        }

        /// <summary>
        /// When the sheet carries fewer bend notes than the part has bends, the view that shows
        /// the bends in profile, where an unnoted bend can be read: one looking along the bends
        /// first, else one showing bend arcs. A view in the main orientation faces the plate and
        /// is passed over. Null when every bend is noted or no view shows the profile.
        /// </summary>
        private static DrawingView SideViewOfUnnotedBend(PartDocument pdoc, SheetMetalComponentDefinition smcd,
            ViewOrientationTypeEnum mainOrientation, DrawingView[] views)
        {
            if (pdoc == null || smcd == null || views == null) return null;
            DrawingView first = views.FirstOrDefault(v => v != null);
            if (first == null) return null;
            try
            {
                // Bend notes are counted across the whole sheet, not per view.
                if (((Sheet)first.Parent).DrawingNotes.BendNotes.Count >= smcd.Bends.Count) return null;
            }
            catch (Exception) { return null; }

            double reach = BendReachCm(smcd);
            DrawingView showing = null;
            foreach (DrawingView v in views)
            {
                if (v == null) continue;
                // A view in the main orientation is skipped. If its camera cannot be read, the
                // view is still considered.
                try { if (v.Camera.ViewOrientationType == mainOrientation) continue; }
                catch { }
                // A view looking along the bends wins at once; otherwise the first view with bend
                // profile curves is used.
                if (LooksAlongBends(v, smcd)) return v;
                if (showing == null && BendProfileCurves(v, reach) > 0) showing = v;
            }
            return showing;
        }

        /// <summary>
        /// Runs a centreline through each leg of the bend profile the views show: the bisector of
        /// the leg's two faces, one sheet thickness apart. Where a bend carries no note, the
        /// reader follows these lines to see how the legs meet.
        /// </summary>
        private static void LetGuideCentrelinesThroughProfile(DrawingView main, DrawingView side, DrawingView top)
        {
            TransientGeometry tg = DrawingApp.Current.TransientGeometry;
            foreach (DrawingView view in new[] { main, side, top })
            {
                if (view == null) continue;
                try
                {
                    var part = view.ReferencedDocumentDescriptor.ReferencedDocument as PartDocument;
                    var smcd = part == null ? null : part.ComponentDefinition as SheetMetalComponentDefinition;
                    if (smcd == null || BendProfileCurves(view, BendReachCm(smcd)) == 0) continue;
                    // Thickness in paper cm: 0.3 cm at scale 0.5 is 0.15 cm.
                    double tS = smcd.Thickness.ModelValue * view.Scale;
                    Sheet sheet = (Sheet)view.Parent;

                    var lines = new List<ProfileLine>();
                    foreach (DrawingCurve c in view.get_DrawingCurves(Type.Missing))
                        if (!IsBendCurve(c) && ShaftDrawingBuilder.TryGetLine(c, out Point2d p, out Point2d q))
                            lines.Add(new ProfileLine { Curve = c, A = p, B = q });
                    // Lines shorter than 1.5 thicknesses are dropped, and the longest are paired
                    // first.
                    var runs = lines.Where(l => l.Length > 1.5 * tS).OrderByDescending(l => l.Length).ToList();

                    // The two faces of a leg run parallel, one thickness apart.
                    var used = new HashSet<ProfileLine>();
                    foreach (ProfileLine a in runs)
                    {
                        if (used.Contains(a)) continue;
                        // A partner must be parallel, by the cross product of the directions, and
                        // stand one thickness apart within 25%. Each line is used in at most one
                        // pair.
                        ProfileLine b = runs.FirstOrDefault(m => m != a && !used.Contains(m)
                                                             && Math.Abs(a.Dx * m.Dy - a.Dy * m.Dx) < 0.001
                                                             && Math.Abs(PerpDistance(a, m.Mid(tg)) - tS) < LazerTextSize * tS);
                        if (b == null) continue;
                        used.Add(a);
                        used.Add(b);
                        try
                        {
                            sheet.Centerlines.AddBisector(sheet.CreateGeometryIntent(a.Curve), sheet.CreateGeometryIntent(b.Curve));
                        }
                        catch (Exception) { /* Inventor would not bisect the pair — ignore */ }
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// A thin plate made from user parameters is described by them: they are listed in a
        /// palette beside the view, each linked to the model so the note follows it, and the
        /// plate gets no further dimensions. False when the part has no user parameter.
        /// </summary>
        private static bool TryPlaceThinPalette(Document model, DrawingView view, PartDocument pdoc)
        {
            if (model == null || view == null || pdoc == null) return false;
            var rows = new List<string>();
            foreach (UserParameter parameter in pdoc.ComponentDefinition.Parameters.UserParameters)
            {
                // Names and the file path are XML-escaped because FormattedText is parsed as
                // markup.
                rows.Add(System.Security.SecurityElement.Escape(parameter.Name) + " = <Parameter Resolved='True' ComponentIdentifier='"
                         + System.Security.SecurityElement.Escape(model.FullFileName) + "' Name='"
                         + System.Security.SecurityElement.Escape(parameter.Name) + "' Precision='"
                         + DrawingPreferences.PrecisionOr(DimensionPrecision) + "'></Parameter>");
            }
            if (rows.Count == 0) return false;

            Sheet sheet = (Sheet)view.Parent;
            TransientGeometry tg = DrawingApp.Current.TransientGeometry;
            // The note is created with a placeholder and then given its text, so its range box is
            // measured with the real content.
            GeneralNote palette = sheet.DrawingNotes.GeneralNotes.AddFitted(
                tg.CreatePoint2d(view.Left + view.Width, view.Top), " ");
            palette.FormattedText = string.Join("<Br/>", rows);

            // Top left corner of the palette one dimension row right of the view, level with its top.
            Box2d box = palette.RangeBox;
            MoveNoteBox(tg, palette, view.Left + view.Width + DrawingRules.FirstDimensionRowCm,
                        view.Top - (box.MaxPoint.Y - box.MinPoint.Y));
            return true;
        }

        /// <summary>
        /// The edges of the beads pressed into the part: edges lying on emboss faces only. A bead
        /// is formed, not cut, so its arcs are no corners of the outline.
        /// </summary>
        private static HashSet<Edge> BeadOnlyEdges(PartDocument pdoc)
        {
            var beadFaces = new HashSet<int>();
            var faces = new List<Face>();
            try
            {
                foreach (SurfaceBody body in pdoc.ComponentDefinition.SurfaceBodies)
                {
                    foreach (Face face in body.Faces)
                    {
                        try
                        {
                            PartFeature feature = face.CreatedByFeature;
                            if (feature == null || feature.Type != ObjectTypeEnum.kEmbossFeatureObject) continue;
                            beadFaces.Add(face.TransientKey);
                            faces.Add(face);
                        }
                        catch { }
                    }
                }
            }
            catch (Exception) { }

            var edges = new HashSet<Edge>();
            foreach (Face face in faces)
            {
                try
                {
                    foreach (Edge edge in face.Edges)
                    {
                        // An edge is kept only when every face it touches is an emboss face. Edges
                        // where a bead meets the plate are left out.
                        bool beadOnly = true;
                        foreach (Face f in edge.Faces)
                            if (!beadFaces.Contains(f.TransientKey)) { beadOnly = false; break; }
                        if (beadOnly) edges.Add(edge);
                    }
                }
                catch { }
            }
            return edges;
        }

        /// <summary>
        /// How far from a view its overall dimensions stand: the given margin, or further out past
        /// the dimensions the view already carries below and beside it.
        /// </summary>
        private static double DrawingMargin(DrawingView view, double margin)
        {
            if (view == null) return margin;
            try
            {
                Sheet sheet = (Sheet)view.Parent;
                // The margin never falls below the given one, and takes the larger of the margins
                // past the dimensions below and beside the view.
                return Math.Max(margin, Math.Max(
                    AutoDrawingService.MarginPastDimensions(sheet, view, below: true),
                    AutoDrawingService.MarginPastDimensions(sheet, view, below: false)));
            }
            catch (Exception) { return margin; }
        }

        /// <summary>
        /// Holes need no dimension here: each hole size is stated once in a note under the view,
        /// as "count x Ø diameter".
        /// </summary>
        private static void PlaceFlatFitNotes(DrawingContext ctx, Sheet sheet, PartDocument pdoc,
            SheetMetalComponentDefinition smcd, DrawingView view)
        {
            if (view == null) return;
            // One row per diameter, largest first, such as "4 x Ø8".
            var rows = HoleCircles(view).GroupBy(h => h.Value).OrderByDescending(g => g.Key)
                .Select(g => g.Count() + " x Ø" + DrawingStock.Mm(g.Key)).ToList();
            if (rows.Count == 0) return;
            AddNoteBelow(ctx.App, sheet, view, string.Join("<Br/>", rows));
        }

        /// <summary>
        /// A note for each row or column of three or more holes of one size at an even pitch:
        /// "count x Ø diameter, gaps x pitch = length".
        /// </summary>
        private static void PlaceFlatPitchNote(DrawingContext ctx, Sheet sheet, PartDocument pdoc,
            SheetMetalComponentDefinition smcd, DrawingView view)
        {
            if (view == null) return;
            double tol = SlotRadiusTolerance;
            var rows = new List<string>();
            foreach (var size in HoleCircles(view).GroupBy(h => h.Value))
            {
                var centres = size.Select(h => h.Key.CenterPoint).ToList();
                foreach (bool alongX in new[] { true, false })
                {
                    // Centres are grouped into rows or columns by coordinate rounded to the 0.01
                    // cm tolerance. Two centres either side of a rounding boundary land in
                    // different groups.
                    var lines = centres.GroupBy(c => Math.Round((alongX ? c.Y : c.X) / tol));
                    foreach (var line in lines)
                    {
                        var at = line.Select(c => alongX ? c.X : c.Y).OrderBy(x => x).ToList();
                        if (at.Count < 3) continue;
                        // The first gap sets the pitch; every later gap must match it within
                        // tolerance.
                        double pitch = at[1] - at[0];
                        bool even = true;
                        for (int i = 2; i < at.Count; i++)
                            if (Math.Abs(at[i] - at[i - 1] - pitch) > tol) { even = false; break; }
                        if (!even || pitch <= tol) continue;
                        // Paper pitch to model mm: 2 cm at scale 0.5 is 40.0 mm. Four holes then
                        // give "4 x Ø8, 3 x 40 = 120".
                        double pitchMm = Math.Round(pitch / view.Scale * 10.0, 1);
                        rows.Add(at.Count + " x Ø" + DrawingStock.Mm(size.Key) + ", " + (at.Count - 1) + " x "
                                 + DrawingStock.Mm(pitchMm) + " = " + DrawingStock.Mm(pitchMm * (at.Count - 1)));
                    }
                }
            }
            if (rows.Count == 0) return;
            // A line reached both along X and along Y, or repeated for another size, is written
            // once.
            AddNoteBelow(ctx.App, sheet, view, string.Join("<Br/>", rows.Distinct()));
        }

        /// <summary>
        /// The holes sit in chains: from the view's left end to every hole column in a row below
        /// the view, and from its bottom end to every hole row in a column left of it; with pastDimensions
        /// the row and column stand past the dimensions already there.
        /// </summary>
        private static void PlaceFlatChainNote(DrawingContext ctx, Sheet sheet, PartDocument pdoc,
            SheetMetalComponentDefinition smcd, DrawingView view, bool pastDimensions = false)
        {
            if (view == null) return;
            TransientGeometry tg = ctx.App.TransientGeometry;
            var holes = HoleCircles(view);
            if (holes.Count == 0) return;
            foreach (bool alongX in new[] { true, false })
            {
                var stops = new List<KeyValuePair<double, GeometryIntent>>();
                AutoDrawingService.ViewEnd start = AutoDrawingService.EndOf(sheet, view, alongX, false);
                if (start == null) continue;
                stops.Add(new KeyValuePair<double, GeometryIntent>(start.At, start.Intent));
                foreach (var hole in holes)
                {
                    Point2d c = hole.Key.CenterPoint;
                    double at = alongX ? c.X : c.Y;
                    if (stops.Any(s => Math.Abs(s.Key - at) < 0.1)) continue;     // one stop per millimetre
                    try
                    {
                        stops.Add(new KeyValuePair<double, GeometryIntent>(at,
                            sheet.CreateGeometryIntent(hole.Key, PointIntentEnum.kCenterPointIntent)));
                    }
                    catch (Exception) { }
                }
                // A chain needs the view end plus at least one hole stop.
                if (stops.Count < 2) continue;
                stops = stops.OrderBy(s => s.Key).ToList();
                DimensionTypeEnum type = alongX ? DimensionTypeEnum.kHorizontalDimensionType
                                                : DimensionTypeEnum.kVerticalDimensionType;
                double first = pastDimensions ? AutoDrawingService.MarginPastDimensions(sheet, view, below: alongX)
                                              : DrawingRules.FirstDimensionRowCm;
                // Horizontal chains stand below the view, vertical ones to its left, at the first
                // dimension row or past existing dimensions.
                double row = alongX ? view.Top - view.Height - first : view.Left - first;
                var chain = new List<LinearGeneralDimension>();
                for (int i = 0; i + 1 < stops.Count; i++)
                {
                    // Text goes midway between neighbouring stops. Dimensions that fail are left
                    // out of the chain.
                    double along = 0.5 * (stops[i].Key + stops[i + 1].Key);
                    Point2d tp = alongX ? tg.CreatePoint2d(along, row) : tg.CreatePoint2d(row, along);
                    LinearGeneralDimension d = TryAddLinearDimension(sheet, tp, stops[i].Value, stops[i + 1].Value, type);
                    if (d != null) chain.Add(d);
                }
                AutoDrawingService.PushCrowdedChainEnds(chain);
            }
        }

        /// <summary>
        /// With a hole table the holes are located from the table's origin; the outline gets its
        /// overall width below the view and its height beside it, past the dimensions there.
        /// </summary>
        private static void PlaceOutlineNotes(DrawingContext ctx, Sheet sheet, PartDocument pdoc, DrawingView view)
        {
            if (view == null) return;
            AutoDrawingService.AddOverallDimensions(ctx.App, sheet, view,
                AutoDrawingService.MarginPastDimensions(sheet, view, below: true),
                includeHorizontal: true, includeVertical: false);
            AutoDrawingService.AddOverallDimensions(ctx.App, sheet, view,
                AutoDrawingService.MarginPastDimensions(sheet, view, below: false),
                includeHorizontal: false, includeVertical: true);
        }

        /// <summary>
        /// The edge view shows the plate across its thickness: that, its narrow extent, is
        /// dimensioned past what the view already carries.
        /// </summary>
        private static void PlaceWidthNotes(DrawingContext ctx, Sheet sheet, PartDocument pdoc, DrawingView view)
        {
            if (view == null) return;
            AutoDrawingService.DrawnSize(view, out double width, out double height);
            // A view wider than tall gets its height dimensioned beside it; otherwise its width is
            // dimensioned below it. A 20 × 1 edge view gets the vertical dimension.
            bool across = height <= width;
            AutoDrawingService.AddOverallDimensions(ctx.App, sheet, view,
                AutoDrawingService.MarginPastDimensions(sheet, view, below: !across),
                includeHorizontal: !across, includeVertical: across);
        }

        /// <summary>
        /// The holes dimensioned: their diameters and centre marks, then their places, in chains from
        /// the view's ends to every hole column and row.
        /// </summary>
        private static void PlaceHoleDimensions(DrawingContext ctx, Sheet sheet, PartDocument pdoc,
            DrawingView view, DrawingView profile)
        {
            ProcessHoleAnnotations(ctx.App, sheet, 0.6, false, view, profile);
            PlaceFlatChainNote(ctx, sheet, pdoc, null, view, true);
        }

        /// <summary>
        /// A plate's thickness note, where the sheet-metal one goes (bottom left of the sheet): the
        /// part's own thickness, its thinnest side, as the plate has no thickness parameter.
        /// </summary>
        private static void PlaceThicknessNote(DrawingContext ctx, Sheet sheet, PartDocument pdoc, DrawingView profile)
        {
            TransientGeometry tg = ctx.App.TransientGeometry;
            // The note is made at a fixed point, then moved once its size is known.
            GeneralNote note = sheet.DrawingNotes.GeneralNotes.AddFitted(tg.CreatePoint2d(4, 1.5), " ");
            note.FormattedText = "<StyleOverride FontSize='0,35'>" + DrawingPreferences.LabelXml("Thickness") + " "
                + DrawingStock.Mm(GetPartThicknessMm(pdoc, null)) + " mm </StyleOverride>";
            MoveNoteBox(tg, note, AutoDrawingService.FrameLeftCm(sheet) + ThicknessNoteLeftCm,
                AutoDrawingService.FrameBottomCm(sheet) + ThicknessNoteBottomCm);
        }

        /// <summary>
        /// The holes of a view with their diameter in model millimetres: closed circles, one per
        /// centre, leaving out a round outline and the bends.
        /// </summary>
        private static List<KeyValuePair<DrawingCurve, double>> HoleCircles(DrawingView view)
        {
            var holes = new List<KeyValuePair<DrawingCurve, double>>();
            DrawingCurve outline = DrawingCompleteness.RoundOutline(view);
            foreach (DrawingCurve dc in view.get_DrawingCurves(Type.Missing))
            {
                try
                {
                    // Only closed circles count; a round outline and bend arcs are excluded.
                    if (dc.ProjectedCurveType != Curve2dTypeEnum.kCircleCurve2d || dc == outline || IsBendCurve(dc)) continue;
                    Point2d c = dc.CenterPoint;
                    // A full circle has no end point.
                    if (c == null || dc.EndPoint != null) continue;
                    // Circles with centres within 0.002 cm are one hole.
                    if (holes.Any(h => Dist(h.Key.CenterPoint, c) < 0.002)) continue;
                    Box2d box = dc.Evaluator2D.RangeBox;
                    // Diameter from the range box width: 0.4 cm at scale 0.5 is 8.0 mm. A result
                    // of zero is dropped.
                    double diameterMm = Math.Round((box.MaxPoint.X - box.MinPoint.X) / view.Scale * 10.0, 1);
                    if (diameterMm > 0) holes.Add(new KeyValuePair<DrawingCurve, double>(dc, diameterMm));
                }
                catch { }
            }
            return holes;
        }

        /// <summary>
        /// Adds a note left-aligned under a view, past the dimensions below it and under any note
        /// already standing there.
        /// </summary>
        private static GeneralNote AddNoteBelow(Application app, Sheet sheet, DrawingView view, string formattedText)
        {
            TransientGeometry tg = app.TransientGeometry;
            GeneralNotes notes = sheet.DrawingNotes.GeneralNotes;
            GeneralNote note = notes.AddFitted(tg.CreatePoint2d(view.Left, view.Top - view.Height), " ");
            note.FormattedText = formattedText;
            Box2d box = note.RangeBox;
            double width = box.MaxPoint.X - box.MinPoint.X, height = box.MaxPoint.Y - box.MinPoint.Y;
            double top = view.Top - view.Height - AutoDrawingService.MarginPastDimensions(sheet, view, below: true);
            // Each pass lowers the note below any note it overlaps. At most 50 passes are made.
            for (int tries = 0; tries < 50; tries++)
            {
                double lowered = top;
                foreach (GeneralNote other in notes)
                {
                    if (ReferenceEquals(other, note)) continue;
                    try
                    {
                        Box2d o = other.RangeBox;
                        // Overlap is judged over the new note's own width, measured from the
                        // view's left edge.
                        if (o.MaxPoint.X < view.Left || o.MinPoint.X > view.Left + width) continue;
                        if (o.MaxPoint.Y < top - height || o.MinPoint.Y > top) continue;
                        // The note goes below the overlapping one with a ThicknessNoteBottomCm
                        // (0.15 cm) gap.
                        lowered = Math.Min(lowered, o.MinPoint.Y - ThicknessNoteBottomCm);
                    }
                    catch { }
                }
                // Stops once nothing overlaps at the current height.
                if (lowered >= top) break;
                top = lowered;
            }
            MoveNoteBox(tg, note, view.Left, top - height);
            return note;
        }
    }
}
