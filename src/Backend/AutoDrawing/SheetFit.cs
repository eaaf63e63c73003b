using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Inventor;
using BrareTro.Ui;

namespace BrareTro.Backend.AutoDrawing
{
    // One view's packing unit: its home cell, its size per rung, and the
    // breathing room its labels and their minimum gaps need.
    internal sealed class FitView
    {
        internal DrawingView View;
        internal double UnitWidth;
        internal double UnitHeight;

        // Larger factors this view may step up to once the sheet's rung is
        // chosen, tried from the largest down.
        internal double[] GrowFactors = new double[0];

        // Cells this view may sit in besides its own, tried when it grows.
        internal (int Column, int Row)[] AltCells = new (int, int)[0];

        internal double Factor;

        // The factor this view settles for when no rung fits it whole;
        // zero when it may not shrink.
        internal double FallbackFactor;
        internal bool ShrinksFreely;
        internal int Column;
        internal int Row;

        // What hangs beside, above or below the view; zero for a side with
        // nothing.
        internal double BandLeft;
        internal double BandRight;
        internal double BandAbove;
        internal double BandBelow;

        // How far anything on this view reaches past its right edge;
        // counted for the last column.
        internal double ReachPastEdge;

        internal double WidthAt(double mainScale) => UnitWidth * DrawingRules.RungAtOrBelow(mainScale * Factor);
        internal double HeightAt(double mainScale) => UnitHeight * DrawingRules.RungAtOrBelow(mainScale * Factor);
    }

    // The sheet-level scale pass: every view about to appear shares one main
    // scale, rises to the biggest rung the blocks and the fixed title
    // corner allow, and centres on the grid cell its layout envelope was
    // packed in.
    internal static class SheetFit
    {
        // Grid rows.
        internal const int UpperRow = 0;
        internal const int LowerRow = 1;

        // Largest scale allowed; zero or less means no cap.
        internal static double MaxScale;

        // Margin added to a band on the side of a view.
        private const double BandToBlockCm = 0.30000000000000004;

        // What a block at each rung gets: nothing, a gentle settle while
        // any rung still fits, or whatever its floor allows.
        private const int ShrinkNone = 0;
        private const int ShrinkGently = 1;
        private const int ShrinkHard = 2;
        private const double GentleFactor = 0.5;

        // Picks the largest rung up to the cap at which the views pack, lets
        // growing views step up, then sets every view's scale and centres it
        // in its cell. Keeps the main scale when nothing fits.
        internal static double Apply(
            Sheet sheet,
            TransientGeometry tg,
            double mainScale,
            List<FitView> views,
            Action<string> log = null,
            double? gutterCm = null,
            IList<Rect> keepClear = null)
        {
            if (sheet == null || tg == null || views == null || views.Count == 0) return mainScale;
            if (mainScale <= 0) return mainScale;

            var usable = Usable(sheet);
            var blocked = new List<Rect>();
            var titleBlock = TitleBlockBox(sheet);
            if (titleBlock != null) blocked.Add(titleBlock);
            if (keepClear != null) blocked.AddRange(keepClear.Where(r => r != null));

            // Default gutter of 2.7 cm around the view groups.
            double gutter = gutterCm ?? 2.7;

            double chosen = 0;
            Dictionary<FitView, Point> placed = null;
            Trace(string.Format(CultureInfo.InvariantCulture,
                "Apply: usable {0:0.00},{1:0.00}-{2:0.00},{3:0.00} gutter {4:0.00} max 1:{5:0.##}",
                usable.MinX, usable.MinY, usable.MaxX, usable.MaxY, gutter,
                MaxScale > 0 ? 1 / MaxScale : 0));
            foreach (var v in views) Trace(string.Format(CultureInfo.InvariantCulture,
                "  view {0} c{1} r{2} f{3} fb{4} bands L{5:0.00} R{6:0.00} A{7:0.00} B{8:0.00}",
                v.View.Name, v.Column, v.Row, v.Factor, v.FallbackFactor,
                v.BandLeft, v.BandRight, v.BandAbove, v.BandBelow));
            foreach (var b in blocked) Trace(string.Format(CultureInfo.InvariantCulture,
                "  blocked {0:0.00},{1:0.00}-{2:0.00},{3:0.00}", b.MinX, b.MinY, b.MaxX, b.MaxY));
            chosen = PickRung(views, usable, blocked, gutter, out var pickedShrink);
            Trace(string.Format(CultureInfo.InvariantCulture, "  chose 1:{0:0.##} mode {1}",
                chosen > 0 ? 1 / chosen : 0, pickedShrink));
            if (chosen > 0)
            {
                SetShrink(views, pickedShrink);
                placed = Pack(views, chosen, usable, blocked, 0.8, gutter);
            }

            if (placed == null)
            {
                log?.Invoke(UiLanguage.F(
                    "No preferred scale fits this part on the sheet; kept {0}.",
                    DrawingRules.FormatScale(mainScale)));
                return mainScale;
            }

            // Views with larger factors step up while the sheet still packs,
            // in their own cell or a free alternative one.
            var grown = views.Where(v => v.GrowFactors.Length > 0).ToList();
            using (var it = grown.GetEnumerator())
                while (it.MoveNext())
                {
                    var g = it.Current;
                    var was = g.Factor;
                    var homeCol = g.Column;
                    var homeRow = g.Row;
                    foreach (var step in g.GrowFactors.Where(f => f > was).OrderByDescending(f => f))
                    {
                        g.Factor = step;
                        Dictionary<FitView, Point> regrown = null;
                        foreach (var own in new[] { (homeCol, homeRow) }.Concat(g.AltCells))
                        {
                            if (!(own.Item1 == homeCol && own.Item2 == homeRow) &&
                                views.Any(u => !ReferenceEquals(u, g) && u.Column == own.Item1 && u.Row == own.Item2))
                                continue;
                            g.Column = own.Item1;
                            g.Row = own.Item2;
                            regrown = Pack(views, chosen, usable, blocked, 0.8, gutter);
                            if (regrown != null) break;

                            // Still no room: try moving another view with
                            // alternative cells into a free one.
                            using (var nt = views
                                .Where(m => !ReferenceEquals(m, g) && m.AltCells.Length > 0).GetEnumerator())
                                while (nt.MoveNext())
                                {
                                    var m = nt.Current;
                                    var mC = m.Column;
                                    var mR = m.Row;
                                    foreach (var cell in m.AltCells)
                                    {
                                        if (views.Any(u => !ReferenceEquals(u, m) && u.Column == cell.Column && u.Row == cell.Row))
                                            continue;
                                        m.Column = cell.Column;
                                        m.Row = cell.Row;
                                        regrown = Pack(views, chosen, usable, blocked, 0.8, gutter);
                                        if (regrown != null) break;
                                        m.Column = mC;
                                        m.Row = mR;
                                    }
                                    if (regrown != null) break;
                                }
                            if (regrown != null) break;
                        }
                        if (regrown != null)
                        {
                            placed = regrown;
                            break;
                        }
                        // Too big for the room there is: settle back
                        // (home cell, original factor).
                        g.Factor = was;
                        g.Column = homeCol;
                        g.Row = homeRow;
                    }
                }

            foreach (var kv in placed)
            {
                try
                {
                    var rung = DrawingRules.RungAtOrBelow(chosen * kv.Key.Factor);
                    if (Math.Abs(kv.Key.View.Scale - rung) > 1e-9)
                        try { kv.Key.View.Scale = rung; } catch { /* nothing to be done here */ }
                }
                catch { }
            }
            // Packed once more with the final factors; the earlier packing
            // stands in if this one fails.
            var finalPack = Pack(views, chosen, usable, blocked, 0.8, gutter) ?? placed;
            foreach (var kv in finalPack)
            {
                try
                {
                    var p = kv.Value;
                    AutoDrawingService.CentreViewAt(kv.Key.View, tg, p.X, p.Y);
                }
                catch { }
            }
            return chosen;
        }

        // The rung these views would get on the sheet, without moving or
        // scaling anything; zero when none fits.
        internal static double BestScale(Sheet sheet, List<FitView> views, double gutterCm, IList<Rect> keepClear)
        {
            if (sheet == null || views == null || views.Count == 0) return 0;
            var usable = Usable(sheet);
            var blocked = new List<Rect>();
            var titleBlock = TitleBlockBox(sheet);
            if (titleBlock != null) blocked.Add(titleBlock);
            if (keepClear != null) blocked.AddRange(keepClear.Where(r => r != null));
            return PickRung(views, usable, blocked, gutterCm, out _);
        }

        // Trace file for the fit, taken from the environment; unset traces
        // nothing.
        private static readonly string TracePath =
            Environment.GetEnvironmentVariable("BRARETRO_FIT_TRACE");

        private static void Trace(string line)
        {
            if (string.IsNullOrEmpty(TracePath)) return;
            try
            {
                System.IO.File.AppendAllText(TracePath, line + Environment.NewLine);
            }
            catch { }
        }

        // Applies a shrink mode to the strategies that allow it.
        private static void SetShrink(List<FitView> views, int mode)
        {
            if (mode == ShrinkNone) return;
            foreach (var v in views.Where(v => v.FallbackFactor > 0))
            {
                if (mode == ShrinkHard || v.ShrinksFreely)
                    v.Factor = v.FallbackFactor;
                else
                    v.Factor = Math.Min(v.Factor, GentleFactor);
            }
        }

        // The rung used for the whole sheet: the largest preferred scale up
        // to the cap where the views pack unshrunk, or else gently shrunk.
        // The first rung where a hard shrink fits is remembered; it wins
        // when the whole rung lies more than one step below it. Factors are
        // restored before returning.
        private static double PickRung(List<FitView> views, Rect usable, IList<Rect> blocked, double gutter, out int mode)
        {
            mode = ShrinkNone;
            var rungs = DrawingRules.PreferredScales.Where(s => MaxScale <= 0 || s <= MaxScale + 1e-9).OrderByDescending(s => s).ToArray();
            int wholeRung = -1;
            int roughRung = 0;
            int roughFailed = -1; // first rung where a hard shrink packs
            var saved = views.ToDictionary(v => v, v => v.Factor);
            bool hasShrink = views.Any(v => v.FallbackFactor > 0);

            void Reset()
            {
                foreach (var kv in saved) kv.Key.Factor = kv.Value;
            }

            try
            {
                for (int i = 0; i < rungs.Length && wholeRung < 0; i++)
                {
                    Reset();
                    if (Pack(views, rungs[i], usable, blocked, 0.8, gutter) != null)
                    {
                        wholeRung = i;
                        roughRung = ShrinkNone;
                        break;
                    }
                    if (hasShrink)
                    {
                        SetShrink(views, ShrinkGently);
                        if (Pack(views, rungs[i], usable, blocked, 0.8, gutter) != null)
                        {
                            wholeRung = i;
                            roughRung = ShrinkGently;
                            break;
                        }
                        if (roughFailed < 0)
                        {
                            Reset();
                            SetShrink(views, ShrinkHard);
                            if (Pack(views, rungs[i], usable, blocked, 0.8, gutter) != null)
                                roughFailed = i;
                        }
                    }
                }
            }
            finally
            {
                Reset();
            }

            // The whole rung is kept unless a hard-shrink rung lies more
            // than one step above it.
            if (wholeRung >= 0)
            {
                if (roughFailed < 0 || wholeRung - roughFailed <= 1)
                {
                    mode = roughRung;
                    return rungs[wholeRung];
                }
            }

            if (roughFailed < 0) return 0;

            mode = ShrinkHard;
            return rungs[roughFailed];
        }

        // Packs the views into their grid cells at a scale; null when the
        // block doesn't fit the usable area or a view can't keep clear of
        // the blocked areas.
        private static Dictionary<FitView, Point> Pack(List<FitView> views, double scale, Rect usable, IList<Rect> blocked, double gap, double gutter)
        {
            var colWidth = new SortedDictionary<int, double>();
            var rows = new SortedDictionary<int, double>();
            foreach (var v in views)
            {
                var w = v.WidthAt(scale);
                var h = v.HeightAt(scale);
                if (w <= 0 || h <= 0) return null; // a part the strategies could not measure
                colWidth[v.Column] = Math.Max(colWidth.TryGetValue(v.Column, out var cw) ? cw : 0, w);
                rows[v.Row] = Math.Max(rows.TryGetValue(v.Row, out var rh) ? rh : 0, h);
            }
            var keys = colWidth.Keys.ToList();
            // Gap between a column and the one before it: the base gap plus
            // the widest bands facing each other across it.
            double BoundaryGap(int col)
            {
                int prev = keys[keys.IndexOf(col) - 1];
                double leftPad = views.Where(v => v.Column == prev).Select(v => v.BandRight).DefaultIfEmpty(0).Max();
                double rightPad = views.Where(v => v.Column == col).Select(v => v.BandLeft).DefaultIfEmpty(0).Max();
                return gap + leftPad + rightPad;
            }
            var rowKeys = rows.Keys.ToList();
            // Clearance a view keeps on a side against blocked areas: its
            // band plus a margin, or the plain gap without a band.
            double BlockGap(double band)
                => band > 0 ? band + BandToBlockCm : gap;
            // Gap between a row and the next: the base gap plus the tallest
            // bands facing each other across it.
            double RowGap(int row)
            {
                int next = rowKeys[rowKeys.IndexOf(row) + 1];
                double down = views.Where(v => v.Row == row).Select(v => v.BandBelow).DefaultIfEmpty(0).Max();
                double up = views.Where(v => v.Row == next).Select(v => v.BandAbove).DefaultIfEmpty(0).Max();
                return gap + down + up;
            }
            // How far a view reaches past its right edge.
            double BarReach(FitView v) => v.ReachPastEdge;
            // Whole block size: the gutter on the left and the last column's
            // reach on the right; the first row's top bands and the last
            // row's bottom bands.
            double needW = colWidth.Values.Sum() + keys.Skip(1).Sum(BoundaryGap) + gutter + views.Where(v => v.Column == keys.Last()).Select(BarReach).DefaultIfEmpty(0).Max();
            double needH = rows.Values.Sum() + rowKeys.Take(rowKeys.Count - 1).Sum(RowGap) + views.Where(v => v.Row == rowKeys.Last()).Select(v => v.BandBelow).DefaultIfEmpty(0).Max() + views.Where(v => v.Row == rowKeys.First()).Select(v => v.BandAbove).DefaultIfEmpty(0).Max();
            if (needW > usable.Width || needH > usable.Height)
            {
                Trace(string.Format(CultureInfo.InvariantCulture,
                    "  1:{0:0.##} block {1:0.00}x{2:0.00} > usable {3:0.00}x{4:0.00}",
                    1 / scale, needW, needH, usable.Width, usable.Height));
                return null;
            }

            var col = usable.MinX + gutter;
            var centreX = new Dictionary<int, double>();
            bool firstCol = true;
            foreach (var kv in colWidth)
            {
                if (!firstCol) col += BoundaryGap(kv.Key);
                firstCol = false;
                centreX[kv.Key] = col + kv.Value / 2;
                col += kv.Value;
            }
            var bottom = usable.MaxY - views.Where(v => v.Row == rowKeys.First()).Select(v => v.BandAbove).DefaultIfEmpty(0).Max();
            var centreY = new Dictionary<int, double>();
            var topY = new Dictionary<int, double>();
            foreach (var kv in rows)
            {
                topY[kv.Key] = bottom;
                centreY[kv.Key] = bottom - kv.Value / 2;
                bottom -= kv.Value;
                if (kv.Key != rowKeys.Last()) bottom -= RowGap(kv.Key);
            }

            var result = new Dictionary<FitView, Point>();
            foreach (var v in views)
            {
                double cy = v.Row == rowKeys.First()
                    ? topY[v.Row] - v.HeightAt(scale) / 2 // top-aligned: above band kept clear
                    : centreY[v.Row];
                var c = new Point(centreX[v.Column], cy);
                // A view that hits a blocked area fails the rung, except a
                // freely shrinking view with no bands and nothing below it in
                // its column: that one moves down in 1 mm steps until it
                // clears every blocked area or reaches the bottom.
                if (blocked.Count > 0)
                {
                    var box = new Rect(c.X - v.WidthAt(scale) / 2 - BlockGap(v.BandLeft),
                        c.Y - v.HeightAt(scale) / 2 - BlockGap(v.BandBelow),
                        c.X + v.WidthAt(scale) / 2 + BlockGap(v.BandRight),
                        c.Y + v.HeightAt(scale) / 2 + BlockGap(v.BandAbove));
                    var hit = blocked.FirstOrDefault(b => box.Intersects(b));
                    if (hit != null && v.ShrinksFreely &&
                        v.BandLeft + v.BandRight + v.BandAbove + v.BandBelow <= 0 &&
                        !views.Any(u => !ReferenceEquals(u, v) && u.Column == v.Column && u.Row > v.Row))
                    {
                        double h = v.HeightAt(scale);
                        double top = c.Y - 0.1;
                        while (top - h / 2 - gap >= usable.MinY - 1e-9)
                        {
                            var lifted = new Rect(box.MinX,
                                top - h / 2 - gap, box.MaxX, top + h / 2 + gap);
                            if (!blocked.Any(b => lifted.Intersects(b)))
                            {
                                c = new Point(c.X, top);
                                hit = null;
                                break;
                            }
                            top -= 0.1;
                        }
                    }
                    if (hit != null)
                    {
                        Trace(string.Format(CultureInfo.InvariantCulture,
                            "  1:{0:0.##} view c{1} r{2} box {3:0.00},{4:0.00}-{5:0.00},{6:0.00} hits {7:0.00},{8:0.00}-{9:0.00},{10:0.00}",
                            1 / scale, v.Column, v.Row, box.MinX, box.MinY, box.MaxX, box.MaxY,
                            hit.MinX, hit.MinY, hit.MaxX, hit.MaxY));
                        return null;
                    }
                }
                result[v] = c;
            }
            return result;
        }

        // Sheet rectangle minus its frame edge and a small clearance.
        internal static Rect Usable(Sheet sheet)
        {
            double left = AutoDrawingService.FrameLeftCm(sheet);
            double bottom = AutoDrawingService.FrameBottomCm(sheet);
            const double margin = 0.8;
            return new Rect(left + margin, bottom + margin,
                sheet.Width - left - margin,
                AutoDrawingService.ContentTopCm(sheet) - margin);
        }

        internal static Rect TitleBlockBox(Sheet sheet)
        {
            try
            {
                var box = sheet.TitleBlock.RangeBox;
                return new Rect(box.MinPoint.X, box.MinPoint.Y, box.MaxPoint.X, box.MaxPoint.Y);
            }
            catch
            {
                return null;
            }
        }

        // A packing unit for a placed view in its home cell with the given
        // factor; null when the view has no measurable size.
        internal static FitView Measure(DrawingView view, int column, int row, double factor)
        {
            if (view == null) return null;
            try
            {
                double scale = view.Scale;
                if (scale <= 0) return null;
                var uw = view.Width / scale;
                var uh = view.Height / scale;
                if (uw <= 0 || uh <= 0) return null;
                return new FitView { View = view, UnitWidth = uw, UnitHeight = uh, Column = column, Row = row, Factor = factor };
            }
            catch
            {
                return null;
            }
        }

        internal sealed class Point
        {
            internal Point(double x, double y) { X = x; Y = y; }
            internal double X { get; private set; }
            internal double Y { get; private set; }
        }

        internal sealed class Rect
        {
            internal Rect(double minX, double minY, double maxX, double maxY)
            {
                MinX = minX; MinY = minY; MaxX = maxX; MaxY = maxY;
            }
            internal double MinX { get; private set; }
            internal double MinY { get; private set; }
            internal double MaxX { get; private set; }
            internal double MaxY { get; private set; }
            internal double Width { get { return MaxX - MinX; } }
            internal double Height { get { return MaxY - MinY; } }

            internal bool Intersects(Rect other)
            {
                return other != null &&
                    MinX < other.MaxX && MaxX > other.MinX &&
                    MinY < other.MaxY && MaxY > other.MinY;
            }
        }
    }
}
