/*
 * Moves isometric views on a drawing sheet so they stop overlapping other views and the title
 * block. ResolveViewCollisions builds the usable area from the frame or a plain margin, then
 * snapshots every box into one list. It runs repeated passes that shift each conflicting movable
 * view on that snapshot alone. It writes the new centres back to the sheet only after the passes
 * finish. Boxes are updated in place during a pass, so a view moved earlier in a pass is seen at
 * its new place by views checked later.
 */
using System;
using System.Collections.Generic;
using Inventor;

namespace BrareTro.Backend.AutoDrawing
{
    /// <summary>
    /// Sheet-level collision resolver.  Isometric views are movable; the title block and
    /// all other views stay fixed.  Each movable view that overlaps another box is pushed
    /// away from it, vertically first, then horizontally.  When neither shift lands clear
    /// and inside the usable sheet area, the view is pushed both ways and clamped to that
    /// area.  Changed positions are applied once the passes are done.
    /// </summary>
    public static class SheetLayoutResolver
    {
        /// <summary>
        /// Axis-aligned rectangle in sheet coordinates, in the same units as the frame helpers and
        /// Sheet.Width; the code expects Min not to exceed Max.
        /// </summary>
        public struct BBox
        {
            public double MinX, MinY, MaxX, MaxY;
            public double Width { get { return MaxX - MinX; } }
            public double Height { get { return MaxY - MinY; } }
            /// <summary>
            /// The margin widens this box on every side, and the comparisons are strict. Example:
            /// this MaxX 10, other MinX 10.4, margin 0.5 gives 10.5 &gt; 10.4, so they intersect.
            /// </summary>
            public bool Intersects(BBox o, double margin)
            {
                return MinX - margin < o.MaxX && MaxX + margin > o.MinX
                    && MinY - margin < o.MaxY && MaxY + margin > o.MinY;
            }
            /// <summary>
            /// The margin widens both boxes, so each result is the true overlap plus twice the
            /// margin. Example: X ranges [0,10] and [8,20] with margin 0.5 give 10.5 − 7.5 = 3.
            /// Shifting by that leaves a gap of 1, which clears the margin.
            /// </summary>
            public void GetOverlap(BBox o, double margin, out double ox, out double oy)
            {
                ox = Math.Min(MaxX + margin, o.MaxX + margin) - Math.Max(MinX - margin, o.MinX - margin);
                oy = Math.Min(MaxY + margin, o.MaxY + margin) - Math.Max(MinY - margin, o.MinY - margin);
            }
            /// <summary>
            /// Ignores this box's corners and builds a new box from the centre and size alone.
            /// </summary>
            public BBox MovedTo(Point2d center, double w, double h)
            {
                return new BBox
                {
                    MinX = center.X - w / 2.0, MaxX = center.X + w / 2.0,
                    MinY = center.Y - h / 2.0, MaxY = center.Y + h / 2.0
                };
            }
        }

        /// <summary>
        /// Working copy of one box. The title block entry has no View and zero OrigX/OrigY; it
        /// stays fixed, so neither is used.
        /// </summary>
        private class MovableView
        {
            public DrawingView View;
            public BBox Box;
            public Point2d Center;
            public double OrigX, OrigY;
            public double W, H;
            public bool Fixed;
        }

        public static void ResolveViewCollisions(Sheet sheet, double margin = 0.5, double sheetMargin = 1.0, int maxPasses = 8, Action<string> log = null)
        {
            TransientGeometry tg = DrawingApp.Current.TransientGeometry;

            // 1. Sheet usable bounds (frame inset + safety buffer)
            double frameLeft = AutoDrawingService.FrameLeftCm(sheet);
            double frameBottom = AutoDrawingService.FrameBottomCm(sheet);
            double contentTop = AutoDrawingService.ContentTopCm(sheet);
            double frameBuffer = 0.8; // 8mm buffer to stay 'inside' the frame line

            // Insets by the frame plus the buffer when a frame position is found, otherwise by
            // sheetMargin. The right edge mirrors the left inset. Example: width 42 and frameLeft
            // 2 give X bounds 2.8 to 39.2.
            BBox bounds = new BBox {
                MinX = (frameLeft > 0) ? (frameLeft + frameBuffer) : sheetMargin,
                MinY = (frameBottom > 0) ? (frameBottom + frameBuffer) : sheetMargin,
                MaxX = (frameLeft > 0) ? (sheet.Width - frameLeft - frameBuffer) : (sheet.Width - sheetMargin),
                MaxY = (contentTop < sheet.Height) ? (contentTop - frameBuffer) : (sheet.Height - sheetMargin)
            };

            List<MovableView> views = new List<MovableView>();

            // 2. Title block (Fixed)
            try
            {
                Box2d tbRange = sheet.TitleBlock.RangeBox;
                var tbBox = new BBox { MinX = tbRange.MinPoint.X, MinY = tbRange.MinPoint.Y, MaxX = tbRange.MaxPoint.X, MaxY = tbRange.MaxPoint.Y };
                // If reading the title block fails, the run goes on without it as an obstacle.
                views.Add(new MovableView { Box = tbBox, W = tbBox.Width, H = tbBox.Height, Fixed = true, Center = tg.CreatePoint2d((tbBox.MinX + tbBox.MaxX) / 2.0, (tbBox.MinY + tbBox.MaxY) / 2.0) });
            }
            catch { }

            // 3. Drawing views. Only isometric views may be moved; all others stay fixed.
            foreach (DrawingView v in sheet.DrawingViews)
            {
                var box = GetViewBBox(v);
                bool isPictorial = AutoDrawingService.IsIsometric(v);
                // Centre and original position both come from the view midpoint, so an unmoved
                // view compares equal at the end.
                views.Add(new MovableView {
                    View = v, Box = box,
                    Center = tg.CreatePoint2d(AutoDrawingService.MidX(v), AutoDrawingService.MidY(v)),
                    OrigX = AutoDrawingService.MidX(v), OrigY = AutoDrawingService.MidY(v),
                    W = box.Width, H = box.Height,
                    Fixed = !isPictorial
                });
            }

            // 4. Resolve collisions
            for (int pass = 0; pass < maxPasses; pass++)
            {
                // Stops early after a pass that moved nothing, and runs at most maxPasses times.
                bool movedAny = false;

                for (int i = 0; i < views.Count; i++)
                {
                    if (views[i].Fixed) continue;
                    MovableView vi = views[i];

                    int conflictIdx;
                    // Only the first overlapping box in list order is handled for this view in
                    // this pass; other conflicts wait for later passes.
                    if (FindConflict(views, i, margin, out conflictIdx))
                    {
                        // Push away from the other box on the side the view already lies on.
                        MovableView vj = views[conflictIdx];
                        double ox, oy; vi.Box.GetOverlap(vj.Box, margin, out ox, out oy);
                        // Each push moves the view away from the other box's centre; equal centres
                        // push up or right.
                        double dy = (vi.Center.Y >= vj.Center.Y) ? oy : -oy;
                        double dx = (vi.Center.X >= vj.Center.X) ? ox : -ox;
                        Point2d candY = tg.CreatePoint2d(vi.Center.X, vi.Center.Y + dy);
                        BBox bboxY = vi.Box.MovedTo(candY, vi.W, vi.H);
                        Point2d candX = tg.CreatePoint2d(vi.Center.X + dx, vi.Center.Y);
                        BBox bboxX = vi.Box.MovedTo(candX, vi.W, vi.H);
                        // A candidate must stay inside the bounds and also clear every other box,
                        // not just the one found.
                        bool okY = IsWithinBounds(bboxY, bounds) && !AnyConflict(views, i, bboxY, margin);
                        bool okX = IsWithinBounds(bboxX, bounds) && !AnyConflict(views, i, bboxX, margin);
                        if (okY || okX)
                        {
                            // Prefer the vertical shift; the horizontal one is taken only when
                            // the vertical one does not land clear and inside the bounds.
                            vi.Center = okY ? candY : candX;
                            vi.Box = vi.Box.MovedTo(vi.Center, vi.W, vi.H);
                            movedAny = true;
                            continue;
                        }

                        // Fallback: push both ways and clamp (will stay within bounds)
                        vi.Center = tg.CreatePoint2d(
                            Clamp(vi.Center.X + dx, bounds.MinX + vi.W / 2.0, bounds.MaxX - vi.W / 2.0),
                            Clamp(vi.Center.Y + dy, bounds.MinY + vi.H / 2.0, bounds.MaxY - vi.H / 2.0));
                        vi.Box = vi.Box.MovedTo(vi.Center, vi.W, vi.H);
                        movedAny = true;
                    }
                }

                if (!movedAny) break;
            }

            // 5. Apply position changes
            foreach (var mv in views)
            {
                // Views whose shift is no more than 0.001 in both axes are left untouched.
                if (mv.Fixed) continue;
                if (Math.Abs(mv.Center.X - mv.OrigX) > 0.001 || Math.Abs(mv.Center.Y - mv.OrigY) > 0.001)
                {
                    try
                    {
                        // A failed move leaves that view where it was and goes on to the next.
                        AutoDrawingService.CentreViewAt(mv.View, tg, mv.Center.X, mv.Center.Y);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Top is the upper edge, so the box runs down from Top by Height.
        /// </summary>
        static BBox GetViewBBox(DrawingView v)
        {
            return new BBox {
                MinX = v.Left, MaxX = v.Left + v.Width,
                MinY = v.Top - v.Height, MaxY = v.Top
            };
        }

        /// <summary>
        /// Inclusive test, so a box touching the bounds edge counts as inside.
        /// </summary>
        static bool IsWithinBounds(BBox box, BBox sheetBounds)
        {
            return box.MinX >= sheetBounds.MinX && box.MaxX <= sheetBounds.MaxX &&
                   box.MinY >= sheetBounds.MinY && box.MaxY <= sheetBounds.MaxY;
        }

        /// <summary>
        /// Returns the lowest index that overlaps, or -1 when none does.
        /// </summary>
        static bool FindConflict(List<MovableView> list, int idx, double margin, out int otherIdx)
        {
            var vi = list[idx];
            for (int j = 0; j < list.Count; j++)
            {
                if (j == idx) continue;
                if (vi.Box.Intersects(list[j].Box, margin)) { otherIdx = j; return true; }
            }
            otherIdx = -1;
            return false;
        }

        static bool AnyConflict(List<MovableView> list, int idx, BBox candidate, double margin)
        {
            for (int j = 0; j < list.Count; j++)
            {
                if (j == idx) continue;
                if (candidate.Intersects(list[j].Box, margin)) return true;
            }
            return false;
        }

        static double Clamp(double val, double min, double max)
        {
            return val < min ? min : (val > max ? max : val);
        }
    }
}
