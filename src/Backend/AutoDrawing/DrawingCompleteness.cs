using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Inventor;

namespace BrareTro.Backend.AutoDrawing
{
    /// <summary>
    /// Does the finished drawing say enough?
    ///
    /// A drawing carries a part's real shape, and size is what it is for, so a
    /// sheet whose overall size is not stated anywhere is reported as an error.
    ///
    /// A hole must have a diameter and a location. A hole table arrives
    /// dimensioned, so a plate whose holes carry no table and have no location
    /// is a drawing nobody can drill from.
    ///
    /// Both run on the drawn sheet, so the template that made it does not matter.
    ///
    /// Measured on the sheet after a run, not counted during it.
    /// </summary>
    public static class DrawingCompleteness
    {
        /// <summary>
        /// Matches whole numbers and decimals written with a point or a comma, so "12,5" and "12.5"
        /// both give one match.
        /// </summary>
        private static readonly Regex Number = new Regex(@"\d+(?:[.,]\d+)?",
            RegexOptions.CultureInvariant);

        // What the drawn size may differ from a stated one by. The section rules
        // put sizes at whole millimetres, so anything close is the same value.
        private const double SizeToleranceMm = 0.3;

        // Sheet centimetres within which two hole centres, or a centre and a dimension point, coincide.
        private const double CentreTolerance = 0.003;

        /// <summary>What still needs a dimension, and why it cannot be drawn. Measures the sheet the run left and
        /// reports nothing else.</summary>
        public static List<ClearanceConflict> Measure(Sheet sheet, DrawingKind kind)
        {
            var missing = new List<ClearanceConflict>();
            var views = OrthographicViews(sheet);
            // With no orthographic view there is no size to check, so nothing is reported.
            if (views.Count == 0)
                return missing;

            var stated = StatedValues(sheet);
            foreach (double size in RequiredSizes(views))
            {
                // Within 0.3 mm counts as stated, so a drawn 99.8 mm is satisfied by a written
                // 100.
                if (!stated.Any(v => Math.Abs(v - size) <= SizeToleranceMm))
                    missing.Add(new ClearanceConflict("DIM-29",
                        "The part's overall size " + size.ToString("0.#", CultureInfo.InvariantCulture) + " mm is not stated on the sheet.",
                        true));
            }

            if (kind == DrawingKind.Plate)
            {
                // Only the first orthographic view, the main view, is checked for hole locations.
                int undimensioned = HolesWithoutLocation(sheet, views[0]);
                if (undimensioned > 0)
                    missing.Add(new ClearanceConflict("DIM-28",
                        undimensioned + " hole(s) on the main view have a diameter but no location.",
                        true));
            }

            return missing;
        }

        /// <summary>
        /// Adds the overall sizes the main view and the one below it do not
        /// state yet: a diameter on a round outline, otherwise the missing
        /// width and height dimensions.
        /// </summary>
        internal static void AddMissingOverallSizes(Application app, Sheet sheet)
        {
            var views = OrthographicViews(sheet);
            var stated = StatedValues(sheet);
            System.Func<double, bool> isStated = size => stated.Any(v => Math.Abs(v - size) <= SizeToleranceMm);
            foreach (var view in views.Take(2))
            {
                double scale = view.Scale;
                if (scale <= 0) continue;
                double w, h;
                AutoDrawingService.DrawnSize(view, out w, out h);
                // Drawn size is in sheet centimetres. Dividing by the view scale gives model
                // centimetres, and times 10 gives millimetres: 5 cm drawn at scale 0.5 is 100 mm.
                double widthMm = w / scale * 10;
                double heightMm = h / scale * 10;
                bool needsWidth = !isStated(widthMm);
                bool needsHeight = !isStated(heightMm);
                if (!needsWidth && !needsHeight) continue;
                DrawingCurve round = RoundOutline(view);
                if (round != null)
                {
                    // A round outline is the part's overall size: one diameter
                    // states both width and height. A diameter Inventor cannot
                    // place is left out.
                    try
                    {
                        // Puts the diameter text on the 45° diagonal, 1.2 cm outside the outline.
                        // Each axis gets the distance times √0.5: a 4 cm wide view gives 3.2 cm,
                        // about 2.26 cm on each axis.
                        double offset = Math.Sqrt(0.5) * (0.5 * view.Width + 1.2);
                        sheet.DrawingDimensions.GeneralDimensions.AddDiameter(
                            app.TransientGeometry.CreatePoint2d(
                                AutoDrawingService.MidX(view) - offset, AutoDrawingService.MidY(view) + offset),
                            sheet.CreateGeometryIntent(round), false, false, true);
                        // Recording both sizes keeps the view below from dimensioning them again.
                        stated.Add(widthMm);
                        stated.Add(heightMm);
                        continue;
                    }
                    catch (Exception)
                    {
                        // A failed diameter does not fall back to width and height dimensions.
                        continue;
                    }
                }
                // Horizontal dimensions below a wide plate stack into the notes
                // column; the margins past the existing dimensions keep them legible.
                if (needsWidth)
                {
                    AutoDrawingService.AddOverallDimensions(app, sheet, view,
                        AutoDrawingService.MarginPastDimensions(sheet, view, below: true),
                        includeHorizontal: true, includeVertical: false);
                    // Recorded at once so the second view does not repeat a size the first view
                    // now states.
                    stated.Add(widthMm);
                }
                if (needsHeight)
                {
                    AutoDrawingService.AddOverallDimensions(app, sheet, view,
                        AutoDrawingService.MarginPastDimensions(sheet, view, below: false),
                        includeHorizontal: false, includeVertical: true);
                    stated.Add(heightMm);
                    // Runs after every vertical dimension added and always aligns against the main
                    // view, whichever view got the dimension.
                    AutoDrawingService.AlignGroupToFrameLeft(sheet, views[0], onlyInward: true);
                }
            }
        }

        internal static DrawingCurve RoundOutline(DrawingView view)
        {
            foreach (DrawingCurve curve in view.get_DrawingCurves(Type.Missing))
            {
                try
                {
                    if (curve.ProjectedCurveType != Curve2dTypeEnum.kCircleCurve2d) continue;
                    Box2d box = curve.Evaluator2D.RangeBox;
                    // A circle spanning the view's width and height within 0.02 cm is the outline.
                    // HolesWithoutLocation uses the same test, so the two must change together.
                    if (box.MaxPoint.X - box.MinPoint.X >= view.Width - 0.02 &&
                        box.MaxPoint.Y - box.MinPoint.Y >= view.Height - 0.02)
                        return curve;
                }
                catch { }
            }
            return null;
        }

        /// <summary>The views a dimension refers to directly, excluding insets and the isometric.</summary>
        private static List<DrawingView> OrthographicViews(Sheet sheet)
        {
            var views = new List<DrawingView>();
            foreach (DrawingView view in sheet.DrawingViews)
            {
                try
                {
                    if (AutoDrawingService.IsIsometric(view) || view.IsFlatPatternView) continue;
                    if (view.ViewType != DrawingViewTypeEnum.kStandardDrawingViewType &&
                        view.ViewType != DrawingViewTypeEnum.kProjectedDrawingViewType) continue;
                    views.Add(view);
                }
                catch { }
            }
            return views;
        }

        /// <summary>The overall width and height the orthographic views show, in millimetres, with duplicates removed.</summary>
        private static List<double> RequiredSizes(List<DrawingView> views)
        {
            var sizes = new List<double>();
            System.Action<double> add = s =>
            {
                // Sizes within tolerance count once, so a 100 × 100 part reports a single missing
                // size.
                if (s > 0 && !sizes.Any(x => Math.Abs(x - s) <= SizeToleranceMm)) sizes.Add(s);
            };
            // The main view and the first one below it. An inset shows a detail, not the overall size.
            foreach (DrawingView view in views.Take(2))
            {
                try
                {
                    double scale = view.Scale;
                    // A zero or negative scale would divide by zero or flip the sign, so that view
                    // is skipped.
                    if (scale <= 0) continue;
                    double w, h;
                    AutoDrawingService.DrawnSize(view, out w, out h);
                    add(w / scale * 10);
                    add(h / scale * 10);
                }
                catch { }
            }
            return sizes;
        }

        /// <summary>
        /// Every number the sheet states: dimension values, the text drawn on dimensions (an overall size can be
        /// written into a dimension as literal text), hole and thread notes, and the general notes.
        /// </summary>
        private static List<double> StatedValues(Sheet sheet)
        {
            var values = new List<double>();
            foreach (DrawingDimension dim in sheet.DrawingDimensions)
            {
                // ModelValue is in centimetres and may be signed. Reading the text as well lets a
                // size written as literal text count as stated.
                try { values.Add(Math.Abs(dim.ModelValue) * 10); } catch { }
                try { AddNumbers(dim.Text.Text, values); } catch { }
            }
            try
            {
                foreach (HoleThreadNote note in sheet.DrawingNotes.HoleThreadNotes)
                    AddNumbers(note.Text.Text, values);
            }
            catch { }
            try
            {
                foreach (GeneralNote note in sheet.DrawingNotes.GeneralNotes)
                    AddNumbers(note.Text, values);
            }
            catch { }
            return values;
        }

        private static void AddNumbers(string text, List<double> into)
        {
            if (string.IsNullOrEmpty(text)) return;
            foreach (Match m in Number.Matches(text))
            {
                // The comma becomes a point because the invariant culture parses only a point as
                // the decimal separator.
                if (double.TryParse(m.Value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                    into.Add(value);
            }
        }

        /// <summary>
        /// Holes recognised on the main view that carry no location: no ordinate
        /// or linear dimension point on both the horizontal and the vertical axis,
        /// and no hole table stands in for them. Round outlines are not holes.
        /// </summary>
        private static int HolesWithoutLocation(Sheet sheet, DrawingView view)
        {
            int withTable = 0;
            bool hasTable = false;
            // A table present with no rows locates nothing, so the count of rows is kept apart
            // from whether any table exists.
            try { foreach (HoleTable table in sheet.HoleTables) if (table.ParentView == view) { hasTable = true; withTable += table.HoleTableRows.Count; } }
            catch { }

            var centres = new List<Point2d>();
            foreach (DrawingCurve curve in view.get_DrawingCurves(Type.Missing))
            {
                try
                {
                    if (curve.ProjectedCurveType != Curve2dTypeEnum.kCircleCurve2d) continue;
                    Box2d box = curve.Evaluator2D.RangeBox;
                    if (box.MaxPoint.X - box.MinPoint.X >= view.Width - 0.02 &&
                        box.MaxPoint.Y - box.MinPoint.Y >= view.Height - 0.02) continue; // an outline, not a hole
                    Point2d c = curve.CenterPoint;
                    // Circles sharing a centre within tolerance, such as a hole and its thread or
                    // counterbore, count as one hole.
                    if (c != null && !centres.Any(q => Math.Abs(q.X - c.X) < CentreTolerance && Math.Abs(q.Y - c.Y) < CentreTolerance))
                        centres.Add(c);
                }
                catch { }
            }
            if (centres.Count == 0) return 0;
            // A table with rows locates every hole. A table that has none leaves all of them
            // unlocated.
            if (hasTable) return withTable <= 0 ? centres.Count : 0; // a table with rows locates every hole

            // Where the sheet's position dimensions sit: ordinate intents and hole-to-edge general dimensions.
            var positions = new List<Point2d>();
            foreach (DrawingDimension dim in sheet.DrawingDimensions)
            {
                try
                {
                    // An ordinate dimension gives one point and a linear dimension gives two, and
                    // both are matched against hole centres.
                    if (dim is OrdinateDimension ord) positions.Add(ord.Intent.PointOnSheet);
                    else if (dim is LinearGeneralDimension lin)
                    {
                        positions.Add(lin.IntentOne.PointOnSheet);
                        positions.Add(lin.IntentTwo.PointOnSheet);
                    }
                }
                catch { }
            }
            int missing = 0;
            foreach (Point2d h in centres)
            {
                bool onX = positions.Any(q => q != null && Math.Abs(q.X - h.X) < CentreTolerance);
                bool onY = positions.Any(q => q != null && Math.Abs(q.Y - h.Y) < CentreTolerance);
                int hits = positions.Count(q => q != null && (Math.Abs(q.X - h.X) < CentreTolerance || Math.Abs(q.Y - h.Y) < CentreTolerance));
                // A hole needs a dimension point on its X, one on its Y, and at least two points
                // in all. A single point sitting on the centre matches both axes but still counts
                // as missing.
                if (!onX || !onY || hits < 2) missing++;
            }
            return missing;
        }
    }
}
