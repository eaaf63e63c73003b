/*
 * Builds Inventor drawing content for sheet-metal parts. It tests drawing curves for half-circle
 * slot ends, pairs slot arcs and finds the straight sides joining them. It writes a separate laser
 * drawing and collects ordinate-dimension targets. AddLazerDrawing copies a template to a new
 * .idw, opens it and calls AddLazerSheet. That method sizes a sheet to the stock plate, places the
 * view and checks it against the stock. It then hides bend lines and some holes, adding
 * centermarks for them, before placing the info symbol. AddOrdinateDimensions reads the class
 * fields excludedChamferEdges and _slotSideLines, so those must be filled before it runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Inventor;
using BrareTro.Ui;

namespace BrareTro.Backend.AutoDrawing
{
    public static partial class SheetMetalDrawingBuilder
    {
        // A half-circle spline: start/mid distance is chord / sqrt(2) and the three points are not
        // on one axis-aligned line.
        private static bool IsHalfCircleSpline(DrawingCurve curve, double tolerance = 0.01)
        {
            // Worked case: start (0,0), end (2,0), mid (1,1) gives chord 2, midToStart 1.4142 and
            // expected 1.41421, so it returns true.
            Point2d start = curve.StartPoint;
            Point2d end = curve.EndPoint;
            Point2d mid = curve.MidPoint;
            if (start == null || end == null || mid == null) return false;
            // Three points sharing one X, or one Y, lie on a vertical or horizontal line and
            // cannot be a half circle, so they are rejected before the distance test.
            if (mid.X == start.X && mid.X == end.X) return false;
            if (mid.Y == start.Y && mid.Y == end.Y) return false;
            double chord = Dist(start, end);
            double midToStart = Dist(mid, start);
            double expected = chord * 0.70710678;
            return Math.Abs(midToStart - expected) < tolerance;
        }

        /// <summary>
        /// Exceptions from creating the intent or the centermark are swallowed, so a slot end that
        /// cannot be marked is skipped without any message.
        /// </summary>
        public static void AddCentermarkForSlotEnd(Sheet sheet, SlotEnd end)
            {
                try
                {
                    GeometryIntent intent = GetCenterIntent(sheet, end);
                    sheet.Centermarks.Add(intent, true, true, Type.Missing, Type.Missing);
                }
                catch (Exception) { }
            }

            private static GeometryIntent GetCenterIntent(Sheet sheet, SlotEnd end)
            {
                // Uses the curve and intent type stored on the SlotEnd. BuildSlotEndFromArc sets
                // them to the arc and its center-point intent.
                return sheet.CreateGeometryIntent(end.CenterIntentCurve, end.CenterIntentType);
            }

        public static SlotEnd BuildSlotEndFromArc(DrawingCurve arc)
        {
            // The radius is measured from the arc center to its start point. The arc's two
            // endpoints become the free ends and its midpoint marks the outward side.
            return new SlotEnd
            {
                Center = arc.CenterPoint,
                Radius = Dist(arc.CenterPoint, arc.StartPoint),
                FreeEnd1 = arc.StartPoint,
                FreeEnd2 = arc.EndPoint,
                OutwardRefPoint = arc.MidPoint,
                SourceCurves = new List<DrawingCurve> { arc },
                IsSynthetic = false,
                CenterIntentCurve = arc,
                CenterIntentType = PointIntentEnum.kCenterPointIntent
            };
        }

        public static SlotEnd BuildSlotEndFromSpline(DrawingCurve curve)
        {
            Point2d mid = curve.MidPoint;
            Point2d start = curve.StartPoint;
            // On a half circle, the distance from an end to the arc midpoint is r·√2, so dividing
            // by √2 recovers r.
            double chordLength = Dist(mid, start);
            // Worked case: start (0,0), end (2,0), mid (1,1) gives a distance of 1.4142, a radius
            // of 1 and a center of (1,0).
            double radius = chordLength / Math.Sqrt(2);
            Point2d end = curve.EndPoint;
            Point2d center = start.Copy();
            // The center is taken as the midpoint of the chord, which is where a true half
            // circle's center lies.
            center.X = (start.X + end.X) / 2.0;
            center.Y = (start.Y + end.Y) / 2.0;

            // Marked synthetic because the center is computed rather than read from the curve. No
            // center intent is set here.
            return new SlotEnd
            {
                Center = center,
                Radius = radius,
                FreeEnd1 = start,
                FreeEnd2 = curve.EndPoint,
                OutwardRefPoint = mid,
                SourceCurves = new List<DrawingCurve> { curve },
                IsSynthetic = true
            };
        }

        // True when the arc's chord (start to end) equals its diameter.
        public static bool IsHalfCircleArc(DrawingCurve arc, double chordTolerance = 0.0001)
        {
            // Worked case: center (0,0), start (1,0), end (-1,0) gives r 1 and chord 2, so true.
            // With end (0,1), the chord is 1.414 and the result is false.
            Point2d c = arc.CenterPoint;
            Point2d s = arc.StartPoint;
            Point2d e = arc.EndPoint;
            if (c == null || s == null || e == null) return false;
            double r = Dist(c, s);
            return Math.Abs(Dist(s, e) - 2 * r) < chordTolerance;
        }

        /// <summary>
        /// Returns every straight line in the view with one end within tol of an endpoint of arc1
        /// and the other end within tol of an endpoint of arc2. A line with both ends on the same
        /// arc is not returned.
        /// </summary>
        internal static List<DrawingCurve> FindSlotSideLines(
            DrawingView view, DrawingCurve arc1, DrawingCurve arc2,
            double tol = 0.01)
        {

            var result = new List<DrawingCurve>();

            var ends1 = new[]
            {
                arc1.StartPoint, arc1.EndPoint
            };
            var ends2 = new[]
            {
                arc2.StartPoint, arc2.EndPoint
            };

            // Scans all curves of the view, so the cost grows with view size. Only line and
            // line-segment types are considered.
            foreach (DrawingCurve curve in view.DrawingCurves[Type.Missing])
            {
                if (curve.ProjectedCurveType != Curve2dTypeEnum.kLineCurve2d &&
                    curve.ProjectedCurveType != Curve2dTypeEnum.kLineSegmentCurve2d)
                    continue;

                Point2d sp = curve.StartPoint;
                Point2d ep = curve.EndPoint;

                if (sp == null || ep == null)
                    continue;

                // Check if one end connects to arc1 and the other to arc2
                bool startMatchesArc1 = ends1.Any(p => Dist(p, sp) < tol);
                bool endMatchesArc2 = ends2.Any(p => Dist(p, ep) < tol);

                // Also tests the reversed pairing, because a line's start and end are not tied to
                // which arc it leaves from.
                bool startMatchesArc2 = ends2.Any(p => Dist(p, sp) < tol);
                bool endMatchesArc1 = ends1.Any(p => Dist(p, ep) < tol);

                if ((startMatchesArc1 && endMatchesArc2) ||
                    (startMatchesArc2 && endMatchesArc1))
                {
                    result.Add(curve);
                }
            }

            return result;
        }
            /// <summary>
            /// Plain Euclidean distance with no null guard. Callers that may meet missing points
            /// check for null before calling it.
            /// </summary>
            private static double Dist(Point2d a, Point2d b)
            {
                return Math.Sqrt(Math.Pow(a.X - b.X, 2) + Math.Pow(a.Y - b.Y, 2));
            }

            internal static bool TryMatchSlotArcs(DrawingCurve arc1, DrawingCurve arc2,
    out Point2d center1, out Point2d center2, out double radius)
            {
                // Outputs are reset first so that they hold defined values on every false return,
                // including the catch path.
                center1 = null;
                center2 = null;
                radius = 0;

                try
                {
                    Point2d c1 = arc1.CenterPoint;
                    Point2d c2 = arc2.CenterPoint;
                    if (c1 == null || c2 == null) return false;

                    Point2d s1 = arc1.StartPoint;
                    Point2d e1 = arc1.EndPoint;
                    Point2d m1 = arc1.MidPoint;

                    Point2d s2 = arc2.StartPoint;
                    Point2d e2 = arc2.EndPoint;
                    Point2d m2 = arc2.MidPoint;

                    // Radius tolerance
                    double r1 = Dist(c1, s1);
                    double r2 = Dist(c2, s2);
                    // Both arcs must have radii within SlotRadiusTolerance of each other to form
                    // the two ends of one slot.
                    if (Math.Abs(r1 - r2) > SlotRadiusTolerance) return false;

                    // Chord tolerance (chord must equal the diameter)
                    double chord1 = Dist(s1, e1);
                    double chord2 = Dist(s2, e2);
                    if (Math.Abs(chord1 - 2 * r1) > SlotChordTolerance) return false;
                    if (Math.Abs(chord2 - 2 * r2) > SlotChordTolerance) return false;

                    // Arcs must be separate
                    if (Dist(c1, c2) < SlotRadiusTolerance) return false;

                    // Arc 1 must bulge away from arc 2
                    if ((m1.X - c1.X) * (c2.X - c1.X) + (m1.Y - c1.Y) * (c2.Y - c1.Y) > 0) return false;

                    center1 = c1;
                    center2 = c2;
                    // The reported radius is arc1's. Arc2's may differ by up to
                    // SlotRadiusTolerance.
                    radius = r1;
                    return true;
                }
                catch { return false; }
            }

        private static DrawingView AddFlatPatternView(Application app, Sheet oSheet,
                                              _Document oPartDoc, Point2d position, double scale)
        {
                NameValueMap mapViewOptions = app.TransientObjects.CreateNameValueMap();
                // Setting SheetMetalFoldedModel to false makes the base view show the sheet-metal
                // flat pattern instead of the folded part.
                mapViewOptions.Add("SheetMetalFoldedModel", false);

                return oSheet.DrawingViews.AddBaseView(oPartDoc, position, scale,
                    ViewOrientationTypeEnum.kDefaultViewOrientation,
                    DrawingViewStyleEnum.kHiddenLineRemovedDrawingViewStyle,
                    "", null, mapViewOptions);
            }

        // LAZER drawing layout: one sheet sized to the stock plate (landscape when the plate is
        // wider than tall) holding the flat pattern or a plain base view, with the part-info
        // block placed below the view.
        private static void AddLazerSheet(Application app, DrawingDocument drawingdoc,
                                          _Document oPartDoc, string thickness, bool isSheetMetal,
                                          ViewOrientationTypeEnum orientation, Action<string> log = null)
        {
                // The sheet starts as A4, oriented landscape when the stock is at least as wide as
                // it is tall. It then tries to resize to the stock dimensions.
                Sheet sheet = drawingdoc.Sheets.Add(
                    DrawingSheetSizeEnum.kA4DrawingSheetSize,
                    DrawingStock.WidthCm >= DrawingStock.HeightCm
                        ? PageOrientationTypeEnum.kLandscapePageOrientation
                        : PageOrientationTypeEnum.kPortraitPageOrientation,
                    DrawingPreferences.Label("LaserSheet"), Type.Missing, Type.Missing);
                try
                {
                    // If the custom size is refused, the failure is only logged and the sheet
                    // stays A4. Everything after this point uses whatever size the sheet ended up
                    // with.
                    sheet.Size = DrawingSheetSizeEnum.kCustomDrawingSheetSize;
                    sheet.Width = DrawingStock.WidthCm;
                    sheet.Height = DrawingStock.HeightCm;
                }
                catch (Exception ex)
                {
                    if (log != null)
                        log.Invoke(UiLanguage.F("LAZER sheet could not be set to the stock plate ({0}): {1}",
                                                DrawingStock.Describe(), ex.Message));
                }

                SketchedSymbolDefinition symbolDef = GetOrCreateLazerSymbolDef(drawingdoc, app);

                // The view is placed at the sheet center at scale 1.0, so the cut geometry appears
                // at true size.
                Point2d viewCenter = app.TransientGeometry.CreatePoint2d(
                    sheet.Width / 2.0, sheet.Height / 2.0);
                DrawingView view = isSheetMetal
                    ? AddFlatPatternView(app, sheet, oPartDoc, viewCenter, 1.0)
                    : sheet.DrawingViews.AddBaseView(oPartDoc, viewCenter, 1.0, orientation,
                        DrawingViewStyleEnum.kHiddenLineRemovedDrawingViewStyle, "", Type.Missing, Type.Missing);
                // Only the flat pattern is given a quarter turn. Plain parts keep the orientation
                // passed in by the caller.
                if (isSheetMetal)
                    QuarterTurnIfTallOnWideSheet(drawingdoc, sheet, view);
                // Updating here, before the size warning and curve processing, lets those steps
                // read the view's current size and curves.
                drawingdoc.Update();
                WarnIfLargerThanStock(view, isSheetMetal, log);
                ProcessLazerSheetHoleVisibility(app, sheet, view);

                // Label just below the view, starting at its horizontal center.
                const double labelMargin = 5.0;
                // Worked case: a view centered at (20,15) with height 10 puts the label at (20, 15
                // − 5 − 5) = (20, 5).
                double left = view.Center.X;
                double top = view.Center.Y - view.Height / 2 - labelMargin;
                // The single prompt value fills the THICKNESS prompt defined in the symbol created
                // by GetOrCreateLazerSymbolDef.
                string[] lines = { thickness };
                Point2d pos = app.TransientGeometry.CreatePoint2d(left, top);
                sheet.SketchedSymbols.Add(symbolDef, pos, 0.0, 1.0, lines);
                drawingdoc.Update();
            }

        // Writes <part name>_<laser sheet label>.idw beside the part file.
        private static void AddLazerDrawing(Application app, DrawingContext ctx, _Document oPartDoc,
                                            string thickness, bool isSheetMetal,
                                            ViewOrientationTypeEnum orientation, Action<string> log)
    {
        // An existing file is never overwritten. The method logs and returns before doing any
        // work.
        string laserPath = LaserDrawingPath(oPartDoc.FullFileName);
        if (System.IO.File.Exists(laserPath))
        {
            if (log != null) log.Invoke(UiLanguage.F("Laser drawing not written: {0} already exists.", System.IO.Path.GetFileName(laserPath)));
            return;
        }

        string laserTemplate = DrawingPreferences.LaserTemplatePath;
        if (string.IsNullOrWhiteSpace(laserTemplate) || !System.IO.File.Exists(laserTemplate))
            laserTemplate = ctx.TemplatePath;    // fallback to the main drawing template
        // Copy with overwrite set to false throws if the target has appeared since the existence
        // check.
        System.IO.File.Copy(laserTemplate, laserPath, false);
        // Resets attributes so that a read-only flag carried over from the template does not block
        // the later save.
        System.IO.File.SetAttributes(laserPath, System.IO.FileAttributes.Normal);

        DrawingDocument laserDoc = null;
        try
        {
            laserDoc = (DrawingDocument)app.Documents.Open(laserPath, false);
            // The template's sheet count is recorded before the laser sheet is added, so the new
            // sheet sits after every template sheet.
            int templateSheetCount = laserDoc.Sheets.Count;
            AddLazerSheet(app, laserDoc, oPartDoc, thickness, isSheetMetal, orientation, log);
            // Deletes from the highest index down so that the remaining indices stay valid. Worked
            // case: with two template sheets, the new sheet is 3; deleting 2 then 1 leaves it as
            // sheet 1.
            for (int i = templateSheetCount; i >= 1; i--) laserDoc.Sheets[i].Delete(false);
            laserDoc.Sheets[1].Activate();
            laserDoc.Save2(false);
            if (log != null) log.Invoke(UiLanguage.F("Laser drawing: {0}", System.IO.Path.GetFileName(laserPath)));
        }
        catch
        {
            // On failure the document is closed without saving and the half-built file is deleted,
            // then the exception is rethrown. Nulling laserDoc keeps the finally block from
            // closing it a second time.
            try { if (laserDoc != null) laserDoc.Close(true); } catch { }
            laserDoc = null;
            try { System.IO.File.Delete(laserPath); } catch { }
            throw;
        }
        finally
        {
            // On success this closes the document after Save2 has written it.
            try { if (laserDoc != null) laserDoc.Close(true); } catch { }
        }
    }

        internal static string LaserDrawingPath(string partPath)
        {
            string sheetName = DrawingPreferences.Label("LaserSheet");
            // Worked case: part bracket.ipt with sheet label Laser gives bracket_Laser.idw in the
            // part's folder.
            return System.IO.Path.Combine(
                System.IO.Path.GetDirectoryName(partPath),
                System.IO.Path.GetFileNameWithoutExtension(partPath) + "_" + SafeFilePart(sheetName) + ".idw");
        }

        private static string SafeFilePart(string text)
        {
            // Each character not allowed in file names becomes '_'. Example: "A/B " becomes "A_B"
            // after trimming.
            foreach (char c in System.IO.Path.GetInvalidFileNameChars()) text = text.Replace(c, '_');
            // A label that is empty after trimming falls back to "LASER", so the file name never
            // ends in a bare underscore.
            return text.Trim().Length > 0 ? text.Trim() : "LASER";
        }

        private static void WarnIfLargerThanStock(DrawingView view, bool isSheetMetal,
                                                  Action<string> log)
        {
            // Stays silent when there is no view or log, when the size cannot be read, or when the
            // size is not positive.
            if (view == null || log == null) return;
            double w, h;
            try { w = view.Width; h = view.Height; }
            catch { return; }
            if (w <= 0 || h <= 0) return;
            if (DrawingStock.Fits(w, h)) return;
            // View sizes are in the same centimetre units as DrawingStock.WidthCm, so multiplying
            // by 10 gives millimetres for the message.
            log(UiLanguage.F("{0} x {1} mm does not fit the stock plate ({2}) — it cannot be cut from this sheet.",
                              (isSheetMetal ? "Flat pattern " : "Part ") + DrawingStock.Mm(w * 10),
                              DrawingStock.Mm(h * 10), DrawingStock.Describe()));
        }

        /// <summary>
        /// Runs two passes whose order matters. The first pass hides bend-down edges and records
        /// their centers. The second pass uses those centers to hide matching circles and to mark
        /// small or H7 holes.
        /// </summary>
        private static void ProcessLazerSheetHoleVisibility(Application app, Sheet sheet, DrawingView view)
        {
            if (app == null || sheet == null || view == null) return;
            TransientGeometry tg = app.TransientGeometry;
            List<Point2d> slotCenters = new List<Point2d>();

            foreach (DrawingCurve dc in view.DrawingCurves[Type.Missing])
            {
                if (dc.EdgeType != DrawingEdgeTypeEnum.kBendDownEdge) continue;
                try
                {
                    Point2d c;
                    if (dc.ProjectedCurveType == Curve2dTypeEnum.kCircleCurve2d)
                    {
                        c = dc.CenterPoint;
                    }
                    else
                    {
                        Box2d bb = dc.Evaluator2D.RangeBox;
                        // A non-circular bend edge uses its bounding-box center, rounded to 3
                        // decimals, as its center point.
                        double cx = System.Math.Round((bb.MinPoint.X + bb.MaxPoint.X) / 2.0, 3);
                        double cy = System.Math.Round((bb.MinPoint.Y + bb.MaxPoint.Y) / 2.0, 3);
                        c = tg.CreatePoint2d(cx, cy);
                    }
                    if (c != null)
                    {
                        slotCenters.Add(c);
                        try
                        {
                            GeometryIntent dimIntent = sheet.CreateGeometryIntent(dc, PointIntentEnum.kCenterPointIntent);
                            sheet.Centermarks.Add(dimIntent, true, true, Type.Missing, Type.Missing);
                        }
                        catch (Exception) { }
                    }
                    // The edge is hidden even when no center was found. Any exception on this
                    // curve skips the rest of its handling.
                    dc.Segments[1].Visible = false;
                }
                catch (Exception) { }
            }

            foreach (DrawingCurve dc in view.DrawingCurves[Type.Missing])
            {
                if (dc.ProjectedCurveType != Curve2dTypeEnum.kCircleCurve2d) continue;

                Point2d cv = dc.CenterPoint;
                if (cv == null) continue;

                // A circle whose center lies within SlotRadiusTolerance of a recorded bend-edge
                // center on both axes is hidden without getting a centermark.
                bool isSlot = slotCenters.Any(c => System.Math.Abs(c.X - cv.X) < SlotRadiusTolerance
                                                && System.Math.Abs(c.Y - cv.Y) < SlotRadiusTolerance);
                if (isSlot)
                {
                    dc.Segments[1].Visible = false;
                    continue;
                }

                try
                {
                    GeometryIntent intent = sheet.CreateGeometryIntent(dc, PointIntentEnum.kCircularBottomPointIntent);
                    Point2d ip = intent?.PointOnSheet;
                    if (ip == null) continue;

                    // The bottom-point intent lies one radius from the center, so twice that
                    // distance, rounded to 2 decimals, is the diameter. Example: a bottom point
                    // 0.2 below the center gives 0.4.
                    double gotBackDia = System.Math.Round(
                        System.Math.Sqrt(System.Math.Pow(ip.X - cv.X, 2) + System.Math.Pow(ip.Y - cv.Y, 2)) * 2.0, 2);
                    bool isSmall = gotBackDia < 0.5;
                    bool isH7 = HoleHasH7Tolerance(dc);

                // Small holes (diameter under 0.5) and H7 holes get a centermark and are hidden.
                // All other circles stay visible as cut contours.
                if (isSmall || isH7)
                {
                    try
                    {
                        GeometryIntent pressCenterIntentLazer = sheet.CreateGeometryIntent(dc, PointIntentEnum.kCenterPointIntent);
                        sheet.Centermarks.Add(pressCenterIntentLazer, true, true, Type.Missing, Type.Missing);
                    }
                    catch (Exception) { }
                    dc.Segments[1].Visible = false;
                }
                }
                catch (Exception) { }
            }
        }

        // True when the hole's ModelGeometry edge belongs to a hole feature whose diameter tolerance
        // string contains "H7".
        private static bool HoleHasH7Tolerance(DrawingCurve curve)
        {
            try
            {
                // Only edge geometry can be traced to a hole feature. Other model geometry returns
                // false.
                if (!(curve.ModelGeometry is Edge edge)) return false;
                PartFeature creator = null;
                // The first adjacent face created by a hole feature decides which feature is
                // checked.
                foreach (object f in edge.Faces)
                {
                    PartFeature pf = ((Face)f).CreatedByFeature;
                    if (pf != null && pf.Type == ObjectTypeEnum.kHoleFeatureObject) { creator = pf; break; }
                }
                if (!(creator is HoleFeature hole)) return false;
                Parameter d = hole.HoleDiameter;
                if (d == null || d.Tolerance == null) return false;
                string tolerance = d.Tolerance.HoleTolerance;
                // The match is case-sensitive, so "H7" passes and "h7" does not. Any exception on
                // the way also yields false.
                return !string.IsNullOrEmpty(tolerance) && tolerance.Trim().Contains("H7");
            }
            catch (Exception) { return false; }
        }

        private static SketchedSymbolDefinition GetOrCreateLazerSymbolDef(DrawingDocument drawingdoc,
                                                                          Application app)
        {
            // An existing definition is matched by name ignoring case and reused, so repeated runs
            // add no duplicate definitions.
            foreach (SketchedSymbolDefinition def in drawingdoc.SketchedSymbolDefinitions)
                if (string.Equals(def.Name, LazerSymbolName, StringComparison.OrdinalIgnoreCase))
                    return def;
            SketchedSymbolDefinition symbolDef = drawingdoc.SketchedSymbolDefinitions.Add(LazerSymbolName);
            // ExitEdit in the finally block takes the definition out of edit mode even when adding
            // text fails.
            symbolDef.Edit(out DrawingSketch sketch);
            try
            {
                // These tokens link the text to the model's part-number and material properties,
                // so each placed symbol shows the values of the referenced part.
                string propPart = "<Property Document='model' PropertySet='Design Tracking Properties' Property='"
                                  + "Part Number" + "' FormatID='{32853F0F-3444-11D1-9E93-0060B03C1CA6}' PropertyID='5'>"
                                  + "PART NUMBER" + "</Property>";
                string propMat = "<Property Document='model' PropertySet='Design Tracking Properties' Property='"
                                  + "Material" + "' FormatID='{32853F0F-3444-11D1-9E93-0060B03C1CA6}' PropertyID='20'>"
                                  + "MATERIAL" + "</Property>";
                string scaleToken = "<DerivedProperty DerivedID='29707'>Initial View Scale</DerivedProperty>";

                string[] rows = {
                    DrawingPreferences.LabelXml("LaserDrawingNo") + " " + propPart,
                    DrawingPreferences.LabelXml("LaserMaterial") + " " + propMat,
                    DrawingPreferences.LabelXml("LaserThickness") + " <Prompt>THICKNESS</Prompt> mm",
                    DrawingPreferences.LabelXml("LaserScale") + " " + scaleToken
                };
                for (int i = 0; i < rows.Length; i++)
                {
                    // Row i sits at y = −i × LazerRowSpacing, so the four rows stack downward from
                    // the symbol origin.
                    Point2d pos = app.TransientGeometry.CreatePoint2d(0.0, -i * LazerRowSpacing);
                    string text = "<StyleOverride Font='Arial' FontSize='"
                                  + LazerTextSize.ToString(System.Globalization.CultureInfo.CurrentCulture) + "'>"
                                  + rows[i] + "</StyleOverride>";
                    sketch.TextBoxes.AddFitted(pos, text, Type.Missing);
                }
            }
            finally { symbolDef.ExitEdit(true); }
            return symbolDef;
        }
        /// <summary>
        /// Compares each axis separately against the tolerance rather than using Euclidean
        /// distance. A null point never matches.
        /// </summary>
        private static bool SamePoint(Point2d p1, Point2d p2, double tolerance)
        {
            if (p1 == null || p2 == null) return false;
            return Math.Abs(p1.X - p2.X) < tolerance && Math.Abs(p1.Y - p2.Y) < tolerance;
        }

        // Collects ordinate targets (straight edges, edges touching excluded chamfers, centermarks)
        // and hands them to AutoDrawingService.AddOrdinateSets.
        private static (bool xAdded, bool yAdded) AddOrdinateDimensions(Application app, Sheet sheet, DrawingView view,
                                                     double margin = 0.5,
                                                     bool skipCentermarks = false,
                                                     bool skipYOrdinateSet = false,
                                                     bool holesOnly = false)
            {
                if (view == null) return (false, false);

                // Each entry holds the coordinate, the intent to dimension and a flag passed on as
                // IsRadial. For lines, the flag is set when the line touches an excluded chamfer.
                var xOrd = new List<(double Value, GeometryIntent Intent, bool IsRadial)>();
                var yOrd = new List<(double Value, GeometryIntent Intent, bool IsRadial)>();

                var chamferCurves = new HashSet<DrawingCurve>();
                var chamferParallelEdges = new HashSet<DrawingCurve>();

                // Excluded chamfer geometry is matched to drawing curves by comparing
                // ModelGeometry with ==. Curves that throw while being read are skipped.
                foreach (var chamferGeom in excludedChamferEdges)
                {
                    foreach (DrawingCurve curve in view.DrawingCurves[Type.Missing])
                    {
                        try
                        {
                            if (curve.ModelGeometry == chamferGeom)
                            {
                                chamferCurves.Add(curve);
                            }
                        }
                        catch { }
                    }
                }

                foreach (var chamferCurve in chamferCurves)
                {
                    Point2d sp = chamferCurve.StartPoint;
                    Point2d ep = chamferCurve.EndPoint;
                    if (sp == null || ep == null) continue;

                    // These names stand as written: chamferIsVertical means the Y change is under
                    // 0.001, and chamferIsHorizontal means the X change is under 0.001.
                    bool chamferIsVertical = Math.Abs(ep.Y - sp.Y) < 0.001;
                    bool chamferIsHorizontal = Math.Abs(ep.X - sp.X) < 0.001;

                    foreach (DrawingCurve other in view.DrawingCurves[Type.Missing])
                    {
                        if (other == chamferCurve) continue;
                        Point2d os = other.StartPoint;
                        Point2d oe = other.EndPoint;
                        if (os == null || oe == null) continue;

                        bool otherIsVertical = Math.Abs(oe.Y - os.Y) < 0.001;
                        bool otherIsHorizontal = Math.Abs(oe.X - os.X) < 0.001;

                        // One edge runs along X, the other along Y
                        bool isParallel = (chamferIsVertical && otherIsHorizontal) ||
                                          (chamferIsHorizontal && otherIsVertical);
                        if (!isParallel) continue;

                        // Connected: at least one endpoint shared between the two edges
                        bool shares = SamePoint(sp, os, 0.001) || SamePoint(sp, oe, 0.001)
                                    || SamePoint(ep, os, 0.001) || SamePoint(ep, oe, 0.001);
                        if (!shares) continue;

                        if (!chamferParallelEdges.Contains(other))
                            chamferParallelEdges.Add(other);
                    }
                }

                // Ordinates for straight lines that are neither sketched nor slot sides

                foreach (DrawingCurve curve in view.DrawingCurves[Type.Missing])
                {
                    if (curve.ProjectedCurveType != Curve2dTypeEnum.kLineCurve2d &&
                        curve.ProjectedCurveType != Curve2dTypeEnum.kLineSegmentCurve2d)
                        continue;

                    bool isParallelChamfer = false;

                    // Sketched lines and lines in _slotSideLines are never dimensioned, so slot
                    // sides must already be collected before this runs.
                    if (AutoDrawingService.IsSketched(curve) || _slotSideLines.Contains(curve)) continue;

                    if (chamferParallelEdges.Contains(curve))
                        isParallelChamfer = true;

                    if (!AutoDrawingService.TryCurveEnds(curve, out Point2d s, out Point2d e)) continue;

                    // Lines that are neither constant in X nor constant in Y (diagonals) produce
                    // no ordinate. A zero-length line matches the constant-X test first.
                    bool isVertical = Math.Abs(e.Y - s.Y) < 0.001;
                    bool isHorizontal = Math.Abs(e.X - s.X) < 0.001;

                    try
                    {
                        if (isHorizontal)
                        {
                            // Line at constant X → X ordinate
                            {
                                // Worked case: a line from (3,1) to (3,4) is constant in X and
                                // adds the value 3 to xOrd.
                                double xCoord = (s.X + e.X) / 2.0;
                                xOrd.Add((xCoord, sheet.CreateGeometryIntent(curve), isParallelChamfer));
                            }
                        }
                        else if (isVertical)
                        {
                            // Line at constant Y → Y ordinate
                            {
                                double yCoord = (s.Y + e.Y) / 2.0;
                                yOrd.Add((yCoord, sheet.CreateGeometryIntent(curve), isParallelChamfer));
                            }
                        }
                    }
                    catch (Exception) { /* skip bad geometry */ }
                }

                // In holes-only mode only the lowest and highest edge ordinates are kept on each
                // axis. Example: 1, 4 and 7 keep 1 and 7. This trim runs before centermarks are
                // added, so centermarks are never trimmed.
                if (holesOnly)
                {
                    xOrd = xOrd.OrderBy(t => t.Value).ToList();
                    yOrd = yOrd.OrderBy(t => t.Value).ToList();
                    if (xOrd.Count > 2) xOrd = new[] { xOrd.First(), xOrd.Last() }.ToList();
                    if (yOrd.Count > 2) yOrd = new[] { yOrd.First(), yOrd.Last() }.ToList();
                }

                var centermarkIntents = new List<GeometryIntent>();
                if (!skipCentermarks)
                {
                    // Collects centers of holes already listed in hole tables for this view, so
                    // that their centermarks are left out.
                    System.Collections.Generic.List<Point2d> holeTablePositions = new System.Collections.Generic.List<Point2d>();
                    bool IsInHoleTable(Point2d ev) { foreach (Point2d ic in holeTablePositions) { if (System.Math.Abs(ic.X-ev.X)<1e-5 && System.Math.Abs(ic.Y-ev.Y)<1e-5) return true; } return false; }
                    foreach (object htRaw in sheet.HoleTables)
                    {
                        HoleTable ht = (HoleTable)htRaw;
                        if (ht.ParentView != view) continue;
                        foreach (object hrRaw in ht.HoleTableRows)
                        {
                            HoleTableRow hr = (HoleTableRow)hrRaw;
                            if (hr.ReferencedHole is DrawingCurve circ)
                            {
                                if (circ.CenterPoint != null) holeTablePositions.Add(circ.CenterPoint);
                            }
                        }
                    }

                    double vcx = AutoDrawingService.MidX(view);
                    double vcy = AutoDrawingService.MidY(view);
                    double hw = view.Width / 2;
                    double hh = view.Height / 2;
                    // The view's box is widened by 0.001 on every side so that centermarks exactly
                    // on its border still count as inside.
                    double left = vcx - hw - 0.001;
                    double right = vcx + hw + 0.001;
                    double bottom = vcy - hh - 0.001;
                    double top = vcy + hh + 0.001;

                    // Reads every centermark on the sheet, including those added earlier by the
                    // hole-visibility pass, and keeps those inside this view's box.
                    foreach (Centermark cm in sheet.Centermarks)
                    {
                        if (cm.Position == null) continue;
                        Point2d pos = cm.Position;
                        if (IsInHoleTable(pos)) continue;
                        if (pos.X < left || pos.X > right || pos.Y < bottom || pos.Y > top) continue;

                        // An X value is added only if none exists within 0.001. Example: a
                        // centermark at x 5 is skipped on X when an edge already gave 5.0004, yet
                        // its Y may still be added.
                        if (!xOrd.Any(t => Math.Abs(t.Value - pos.X) < 0.001))
                        {
                            var intent = sheet.CreateGeometryIntent(cm);
                            xOrd.Add((pos.X, intent, false));
                            centermarkIntents.Add(intent);
                        }

                        if (!yOrd.Any(t => Math.Abs(t.Value - pos.Y) < 0.001))
                        {
                            // The X and Y ordinates get separate intents, and each intent added is
                            // also recorded in centermarkIntents.
                            var intent = sheet.CreateGeometryIntent(cm);
                            yOrd.Add((pos.Y, intent, false));
                            centermarkIntents.Add(intent);
                        }
                    }
                }

                // Both lists are passed on together with SlotChordTolerance and the centermark
                // intents. The returned pair reports whether an X set and a Y set were added.
                return AutoDrawingService.AddOrdinateSets(app, sheet, view, xOrd, yOrd,
                                                          margin, false, skipYOrdinateSet,
                                                          SlotChordTolerance, centermarkIntents);
            }
        }
}
