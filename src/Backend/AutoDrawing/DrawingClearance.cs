using System;
using System.Collections.Generic;
using System.Linq;
using Inventor;

namespace BrareTro.Backend.AutoDrawing
{
    /// <summary>
    /// Keeps a finished sheet legible. Measures where its views and texts run into each other or
    /// past the frame, clears up what the build leaves behind (a dimension given twice, a centre
    /// mark on no view, an isometric standing on something) and adds the isometrics of the
    /// part's mirrored copies.
    ///
    /// CLR-01: a view runs past the frame or onto the title block.
    /// CLR-02: two texts overlap.
    /// CLR-03: a text runs past the frame.
    /// CLR-04: two views overlap, or a text lies on a view it does not belong to; both are cured
    /// by more room on the paper.
    /// </summary>
    public static class DrawingClearance
    {
        // Sheet cm: overlaps smaller than this are touches, not conflicts.
        private const double ToleranceCm = 0.01;
        // Sheet cm: two centre marks this close stand on the same spot.
        private const double SameSpotCm = 0.002;
        // Sheet cm: the step of the search for a free place for the isometric.
        private const double SearchStepCm = 0.5;

        private sealed class SheetText
        {
            public string Owner;
            public string What;
            public SheetFit.Rect Box;
        }

        /// <summary>The clearance conflicts left on the sheet.</summary>
        public static List<ClearanceConflict> Measure(Sheet sheet)
        {
            var found = new List<ClearanceConflict>();
            if (sheet == null) return found;
            SheetFit.Rect frame = Frame(sheet);
            SheetFit.Rect titleBlock = SheetFit.TitleBlockBox(sheet);

            var views = new List<KeyValuePair<DrawingView, SheetFit.Rect>>();
            foreach (DrawingView view in sheet.DrawingViews)
            {
                try { views.Add(new KeyValuePair<DrawingView, SheetFit.Rect>(view, Box(view))); }
                catch { }
            }

            foreach (var v in views)
            {
                if (!Inside(v.Value, frame) || Overlaps(v.Value, titleBlock))
                    found.Add(new ClearanceConflict("CLR-01",
                        "View \"" + v.Key.Name + "\" on sheet \"" + sheet.Name + "\" runs past the frame or onto the title block."));
            }
            for (int i = 0; i < views.Count; i++)
                for (int j = i + 1; j < views.Count; j++)
                    if (Overlaps(views[i].Value, views[j].Value))
                        found.Add(new ClearanceConflict("CLR-04",
                            "Views \"" + views[i].Key.Name + "\" and \"" + views[j].Key.Name + "\" on sheet \"" + sheet.Name + "\" overlap."));

            List<SheetText> texts = Texts(sheet);
            foreach (SheetText text in texts)
            {
                if (!Inside(text.Box, frame))
                    found.Add(new ClearanceConflict("CLR-03",
                        "The " + text.What + " runs past the frame of sheet \"" + sheet.Name + "\"."));
                foreach (var v in views)
                {
                    if (text.Owner == v.Key.Name || !Overlaps(text.Box, v.Value)) continue;
                    found.Add(new ClearanceConflict("CLR-04",
                        "The " + text.What + " lies on view \"" + v.Key.Name + "\" on sheet \"" + sheet.Name + "\"."));
                    break;
                }
            }
            for (int i = 0; i < texts.Count; i++)
                for (int j = i + 1; j < texts.Count; j++)
                    if (Overlaps(texts[i].Box, texts[j].Box))
                        found.Add(new ClearanceConflict("CLR-02",
                            "The " + texts[i].What + " and the " + texts[j].What + " on sheet \"" + sheet.Name + "\" overlap.",
                            false));
            return found;
        }

        /// <summary>
        /// Deletes a dimension that repeats one before it: a linear one of the same view and
        /// direction between the same two places, or a diameter or radius of the same size on
        /// the same view.
        /// </summary>
        public static void RemoveRepeatedDimensions(Sheet sheet)
        {
            if (sheet == null) return;
            var seen = new List<Tuple<string, string, double, double, double>>();
            var repeated = new List<DrawingDimension>();
            foreach (DrawingDimension dim in sheet.DrawingDimensions)
            {
                try
                {
                    string owner = AutoDrawingService.OwningView(dim)?.Name ?? "";
                    string kind;
                    double a = 0, b = 0;
                    if (dim is LinearGeneralDimension linear)
                    {
                        kind = "L" + (int)linear.DimensionType;
                        Point2d p = linear.IntentOne.PointOnSheet, q = linear.IntentTwo.PointOnSheet;
                        bool alongY = linear.DimensionType == DimensionTypeEnum.kVerticalDimensionType;
                        a = Math.Min(alongY ? p.Y : p.X, alongY ? q.Y : q.X);
                        b = Math.Max(alongY ? p.Y : p.X, alongY ? q.Y : q.X);
                    }
                    else if (dim is DiameterGeneralDimension) kind = "D";
                    else if (dim is RadiusGeneralDimension) kind = "R";
                    else continue;
                    double value = Math.Abs(dim.ModelValue);
                    if (seen.Any(s => s.Item1 == owner && s.Item2 == kind && Math.Abs(s.Item3 - value) < 1e-4
                                      && Math.Abs(s.Item4 - a) < ToleranceCm && Math.Abs(s.Item5 - b) < ToleranceCm))
                        repeated.Add(dim);
                    else
                        seen.Add(Tuple.Create(owner, kind, value, a, b));
                }
                catch { }
            }
            foreach (DrawingDimension dim in repeated)
            {
                try { dim.Delete(); } catch (Exception) { }
            }
        }

        /// <summary>
        /// Deletes a centre mark that stands on no view, or on the spot of one kept before it.
        /// </summary>
        public static void RemoveStrayCentermarks(Sheet sheet)
        {
            if (sheet == null) return;
            var boxes = new List<SheetFit.Rect>();
            foreach (DrawingView view in sheet.DrawingViews)
            {
                try { boxes.Add(Box(view)); } catch { }
            }
            var kept = new List<Point2d>();
            var stray = new List<Centermark>();
            foreach (Centermark mark in sheet.Centermarks)
            {
                Point2d p;
                try { p = mark.Position; } catch { continue; }
                if (p == null) continue;
                bool onView = boxes.Any(b => p.X >= b.MinX - ToleranceCm && p.X <= b.MaxX + ToleranceCm
                                          && p.Y >= b.MinY - ToleranceCm && p.Y <= b.MaxY + ToleranceCm);
                bool twice = kept.Any(k => Math.Abs(k.X - p.X) < SameSpotCm && Math.Abs(k.Y - p.Y) < SameSpotCm);
                if (onView && !twice) kept.Add(p);
                else stray.Add(mark);
            }
            foreach (Centermark mark in stray)
            {
                try { mark.Delete(); } catch (Exception) { }
            }
        }

        /// <summary>
        /// Moves each isometric that stands on another view, a text, a hole table or the title
        /// block, or past the frame, to the free place nearest the top right corner; where there
        /// is none, it steps down a preferred scale and looks again.
        /// </summary>
        public static void Tidy(Sheet sheet, TransientGeometry tg)
        {
            if (sheet == null || tg == null) return;
            SheetFit.Rect usable = SheetFit.Usable(sheet);
            var isometrics = new List<DrawingView>();
            var obstacles = new List<SheetFit.Rect>();
            foreach (DrawingView view in sheet.DrawingViews)
            {
                try
                {
                    if (AutoDrawingService.IsIsometric(view)) isometrics.Add(view);
                    else obstacles.Add(Box(view));
                }
                catch { }
            }
            if (isometrics.Count == 0) return;
            obstacles.AddRange(Texts(sheet).Select(t => t.Box));
            foreach (HoleTable table in sheet.HoleTables)
            {
                try
                {
                    Box2d box = table.RangeBox;
                    obstacles.Add(new SheetFit.Rect(box.MinPoint.X, box.MinPoint.Y, box.MaxPoint.X, box.MaxPoint.Y));
                }
                catch { }
            }
            SheetFit.Rect titleBlock = SheetFit.TitleBlockBox(sheet);
            if (titleBlock != null) obstacles.Add(titleBlock);

            foreach (DrawingView iso in isometrics)
            {
                try
                {
                    for (int step = 0; step < 3; step++)
                    {
                        SheetFit.Rect here = Box(iso);
                        if (Inside(here, usable) && !obstacles.Any(o => Overlaps(here, o))) break;
                        if (MoveToFreePlace(iso, tg, usable, obstacles)) break;
                        double smaller = DrawingRules.RungAtOrBelow(iso.Scale * 0.5);
                        if (smaller >= iso.Scale - 1e-9) break;
                        iso.Scale = smaller;
                    }
                    obstacles.Add(Box(iso));
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Adds an isometric of each mirrored copy of the part to the left of the sheet's
        /// isometric, at its scale and orientation, titled as the mirrored part; the part's own
        /// isometric is titled as the normal one.
        /// </summary>
        public static void AddMirroredIsometrics(Application app, Sheet sheet, List<string> mirrors)
        {
            if (app == null || sheet == null || mirrors == null || mirrors.Count == 0) return;
            DrawingView iso = null;
            foreach (DrawingView view in sheet.DrawingViews)
                if (AutoDrawingService.IsIsometric(view)) { iso = view; break; }
            if (iso == null) return;

            TransientGeometry tg = app.TransientGeometry;
            ViewOrientationTypeEnum orientation = ViewOrientationTypeEnum.kIsoTopRightViewOrientation;
            try
            {
                ViewOrientationTypeEnum o = iso.Camera.ViewOrientationType;
                if (o == ViewOrientationTypeEnum.kIsoTopRightViewOrientation || o == ViewOrientationTypeEnum.kIsoTopLeftViewOrientation
                    || o == ViewOrientationTypeEnum.kIsoBottomLeftViewOrientation || o == ViewOrientationTypeEnum.kIsoBottomRightViewOrientation)
                    orientation = o;
            }
            catch { }
            iso.Name = DrawingPreferences.Label(DrawingLabels.Normal);
            iso.ShowLabel = true;

            string label = DrawingPreferences.Label(DrawingLabels.Mirrored);
            double left = iso.Left;
            int count = 0;
            foreach (string path in mirrors)
            {
                try
                {
                    Document part = MirroredParts.OpenOrFind(app, path, out bool _);
                    Point2d at = tg.CreatePoint2d(left - DrawingRules.ViewGapCm - 0.5 * iso.Width, AutoDrawingService.MidY(iso));
                    DrawingView mirror = sheet.DrawingViews.AddBaseView((_Document)part, at, iso.Scale, orientation,
                        DrawingViewStyleEnum.kHiddenLineRemovedDrawingViewStyle, "", Type.Missing, Type.Missing);
                    count++;
                    mirror.Name = mirrors.Count > 1 ? label + " " + count : label;
                    mirror.ShowLabel = true;
                    left = mirror.Left;
                }
                catch (Exception) { /* A mirror Inventor cannot open is left out */ }
            }
            if (count > 0) Tidy(sheet, tg);
        }

        /// <summary>
        /// Puts the view at the first free place, scanning from the top right corner down and
        /// then leftward. False when there is none.
        /// </summary>
        private static bool MoveToFreePlace(DrawingView view, TransientGeometry tg, SheetFit.Rect usable,
                                            List<SheetFit.Rect> obstacles)
        {
            double w = view.Width, h = view.Height;
            for (double x = usable.MaxX - w; x >= usable.MinX; x -= SearchStepCm)
            {
                for (double y = usable.MaxY; y - h >= usable.MinY; y -= SearchStepCm)
                {
                    var place = new SheetFit.Rect(x, y - h, x + w, y);
                    if (obstacles.Any(o => Overlaps(place, o))) continue;
                    AutoDrawingService.CentreViewAt(view, tg, x + 0.5 * w, y - 0.5 * h);
                    return true;
                }
            }
            return false;
        }

        /// <summary>The texts of the sheet: its dimensions, with the view each belongs to, and its notes.</summary>
        private static List<SheetText> Texts(Sheet sheet)
        {
            var texts = new List<SheetText>();
            foreach (DrawingDimension dim in sheet.DrawingDimensions)
            {
                try
                {
                    Box2d box = dim.Text.RangeBox;
                    texts.Add(new SheetText
                    {
                        Owner = AutoDrawingService.OwningView(dim)?.Name,
                        What = "dimension " + dim.Text.Text,
                        Box = new SheetFit.Rect(box.MinPoint.X, box.MinPoint.Y, box.MaxPoint.X, box.MaxPoint.Y)
                    });
                }
                catch { }
            }
            foreach (GeneralNote note in sheet.DrawingNotes.GeneralNotes)
            {
                try
                {
                    Box2d box = note.RangeBox;
                    texts.Add(new SheetText
                    {
                        What = "note \"" + note.Text + "\"",
                        Box = new SheetFit.Rect(box.MinPoint.X, box.MinPoint.Y, box.MaxPoint.X, box.MaxPoint.Y)
                    });
                }
                catch { }
            }
            return texts;
        }

        /// <summary>The area inside the sheet's frame, up to the content top.</summary>
        private static SheetFit.Rect Frame(Sheet sheet)
        {
            double left = AutoDrawingService.FrameLeftCm(sheet);
            return new SheetFit.Rect(left, AutoDrawingService.FrameBottomCm(sheet),
                                     sheet.Width - left, AutoDrawingService.ContentTopCm(sheet));
        }

        private static SheetFit.Rect Box(DrawingView view)
        {
            return new SheetFit.Rect(view.Left, view.Top - view.Height, view.Left + view.Width, view.Top);
        }

        private static bool Inside(SheetFit.Rect r, SheetFit.Rect area)
        {
            return r.MinX >= area.MinX - ToleranceCm && r.MaxX <= area.MaxX + ToleranceCm
                && r.MinY >= area.MinY - ToleranceCm && r.MaxY <= area.MaxY + ToleranceCm;
        }

        private static bool Overlaps(SheetFit.Rect a, SheetFit.Rect b)
        {
            return a != null && b != null
                && a.MinX < b.MaxX - ToleranceCm && a.MaxX > b.MinX + ToleranceCm
                && a.MinY < b.MaxY - ToleranceCm && a.MaxY > b.MinY + ToleranceCm;
        }
    }
}
