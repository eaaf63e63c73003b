using System;
using System.Collections.Generic;
using System.Linq;
using Inventor;
using BrareTro.Ui;

namespace BrareTro.Backend.AutoDrawing
{
    // Builds the drawing of a sheet metal part: its views, the hole table,
    // overall and profile dimensions, hole annotations, the flat pattern with
    // its bend dimensions and notes, and the chamfer notes.
    public static partial class SheetMetalDrawingBuilder
    {
        // Where a chamfer note goes: outside the view on the side of the
        // chamfer's midpoint, one row further out per note already standing
        // in that corner.
        private static Point2d ChamferNoteCorner(DrawingView view, Point2d chStart, Point2d chEnd, Point2d viewCenter, Dictionary<int, int> cornerUse)
        {
            double cut_cx = 0.5 * (chStart.X + chEnd.X), cut_cy = 0.5 * (chStart.Y + chEnd.Y);
            bool east = cut_cx >= viewCenter.X, north = cut_cy >= viewCenter.Y;   // y grows upward
            // Corner number from two bits: bit 0 is east and bit 1 is north, so 0 is south-west
            // and 3 is north-east.
            int corner = (east ? 1 : 0) + (north ? 2 : 0);
            // A corner not yet in the map leaves used at 0, so the first note in each corner takes
            // the innermost row.
            cornerUse.TryGetValue(corner, out int used);
            cornerUse[corner] = used + 1;
            double x = east ? view.Left + view.Width + ChamferNoteOutCm : view.Left - ChamferNoteOutCm;
            double row = 0.5 + used * DrawingRules.DimensionRowStepCm;
            // view.Top is the upper edge, so the lower edge is Top - Height and south notes go
            // below it.
            double y = north ? view.Top + row : view.Top - view.Height - row;
            return DrawingApp.Current.TransientGeometry.CreatePoint2d(x, y);
        }

        private static (Point2d dir, double len) LineDirectionAndLength(DrawingCurve line)
        {
            Point2d p1 = line.StartPoint, p2 = line.EndPoint;
            double len = Dist(p1, p2);
            // This is a unit direction. For p1 (0,0) and p2 (3,4), len is 5 and dir is (0.6, 0.8).
            Point2d dir = DrawingApp.Current.TransientGeometry.CreatePoint2d(
                (p2.X - p1.X) / len, (p2.Y - p1.Y) / len);
            return (dir, len);
        }

        // A chain of dimensions along one direction: view corner to the
        // nearest bend, bend to bend, bend to the far corner. Each bend line
        // contributes its start or end point, whichever lies farther right or
        // up. Ends closer than 1 mm merge, and the outermost end always closes
        // the chain. Two short gaps in a row put the second one on a row
        // further out.
        private static void DimensionChain(Application app, Sheet sheet, DrawingView view, List<DrawingCurve> bends, bool vertical, double offset)
        {
            if (bends.Count == 0) return;
            List<KeyValuePair<double, GeometryIntent>> ends = new List<KeyValuePair<double, GeometryIntent>>();
            foreach (bool end in new[] { false, true })
            {
                AutoDrawingService.ViewEnd corner = AutoDrawingService.EndOf(sheet, view, !vertical, end, true);
                if (corner != null) ends.Add(new KeyValuePair<double, GeometryIntent>(corner.At, corner.Intent));
            }
            foreach (DrawingCurve bend in bends)
            {
                try
                {
                    if (!AutoDrawingService.TryCurveEnds(bend, out Point2d p, out Point2d q)) continue;
                    // A vertical chain is keyed by Y, but the end chosen is the one farther right.
                    // A horizontal chain is keyed by X, and the end chosen is the one farther up.
                    bool atEnd = vertical ? p.X >= q.X : p.Y >= q.Y;   // the end farther right or up
                    Point2d hot = atEnd ? p : q;
                    ends.Add(new KeyValuePair<double, GeometryIntent>(
                        vertical ? hot.Y : hot.X,
                        sheet.CreateGeometryIntent(bend, atEnd ? PointIntentEnum.kStartPointIntent : PointIntentEnum.kEndPointIntent)));
                }
                catch (Exception) { /* this bend's end won't name a start/end point */ }
            }
            // Sheet units are centimetres, so 0.1 is 1 mm.
            double joinTol = 0.1;          // ends closer than 1 mm are one corner
            List<KeyValuePair<double, GeometryIntent>> chain = new List<KeyValuePair<double, GeometryIntent>>();
            // Each end is compared with the last end kept, not the one just before it. With keys
            // 0, 0.08 and 0.16, the 0.08 end merges and the 0.16 end starts a new corner.
            foreach (KeyValuePair<double, GeometryIntent> e in ends.OrderBy(s => s.Key))
                if (chain.Count == 0 || e.Key - chain[chain.Count - 1].Key > joinTol) chain.Add(e);
            // Merging keeps the first end of a cluster. Here the last kept end is swapped for the
            // outermost one, so with ends at 10.00 and 10.05 the chain reaches 10.05.
            if (chain.Count >= 2 && ends.Count > 0)
            {
                KeyValuePair<double, GeometryIntent> outermost = ends.OrderBy(s => s.Key).Last();
                // The 0.001 margin keeps an end that is only a rounding step short of the
                // outermost one.
                if (chain[chain.Count - 1].Key < outermost.Key - 0.001)
                    chain[chain.Count - 1] = outermost;
            }
            if (chain.Count < 2) return;
            TransientGeometry tg = app.TransientGeometry;
            DimensionTypeEnum dimType = vertical ? DimensionTypeEnum.kVerticalDimensionType : DimensionTypeEnum.kHorizontalDimensionType;
            // Vertical chains stand right of the view and horizontal chains above it, offset from
            // that edge.
            double baseOffset = vertical ? view.Left + view.Width + offset : view.Top + offset;
            List<LinearGeneralDimension> segments = new List<LinearGeneralDimension>();
            int rows = 0;
            // MaxValue keeps the first gap from ever counting as the second of two short gaps.
            double prevGap = double.MaxValue;
            for (int i = 0; i < chain.Count - 1; i++)
            {
                double along = 0.5 * (chain[i].Key + chain[i + 1].Key);
                double gap = chain[i + 1].Key - chain[i].Key;
                // A crowded chain splits its short gaps across two rows
                // instead of letting the texts pile up sideways.
                int row = (gap < 1.05 && prevGap < 1.05 && rows == 0) ? 1 : 0;
                rows = row; prevGap = gap;
                double p = baseOffset + row * DrawingRules.DimensionRowStepCm;
                Point2d at = vertical ? tg.CreatePoint2d(p, along) : tg.CreatePoint2d(along, p);
                LinearGeneralDimension d = TryAddLinearDimension(sheet, at, chain[i].Value, chain[i + 1].Value, dimType);
                if (d != null) segments.Add(d);
            }
            AutoDrawingService.PushCrowdedChainEnds(segments);
        }

        // One linear dimension between two point intents; null when Inventor
        // refuses the pair or measures it as coincident.
        private static LinearGeneralDimension TryAddLinearDimension(Sheet sheet, Point2d textPos, GeometryIntent intent1, GeometryIntent intent2, DimensionTypeEnum dimType)
        {
            try
            {
                LinearGeneralDimension d = sheet.DrawingDimensions.GeneralDimensions.AddLinear(textPos, intent1, intent2, dimType, true);
                d.Precision = DrawingPreferences.PrecisionOr(1);
                // A zero model value means the two intents meet, so the dimension is removed
                // instead of kept.
                if (d.ModelValue == 0.0) { d.Delete(); return null; }
                return d;
            }
            catch (Exception) { return null; }
        }

        private static bool IsHorizontal(DrawingCurve c)
        {
            // A curve whose ends cannot be read is neither horizontal nor vertical.
            return AutoDrawingService.TryCurveEnds(c, out Point2d a, out Point2d b) && Math.Abs(b.Y - a.Y) < Math.Abs(b.X - a.X);
        }

        private static bool IsVertical(DrawingCurve c)
        {
            // At exactly 45 degrees a curve counts as vertical, never horizontal.
            return AutoDrawingService.TryCurveEnds(c, out Point2d a, out Point2d b) && Math.Abs(b.Y - a.Y) >= Math.Abs(b.X - a.X);
        }

        // Lines along the straight sides of slots.
        static HashSet<DrawingCurve> _slotSideLines = new HashSet<DrawingCurve>();

        static List<object> excludedChamferEdges = new List<object>();
        static PartSinifi partSinifi = PartSinifi.Plaka;

        static HashSet<int> _bendFaceKeys = new HashSet<int>();

        // Candidate spots for a bend note: the side it stands on and its slant.
        private static readonly (int side, double tilt)[] BendNoteSpots = new (int, double)[]
        {
            (+1, 0.00), (-1, 0.00),      // level, on either side
            (+1, -0.25), (+1, +0.25),    // slanted, rising or falling towards the view
            (-1, -0.25), (-1, +0.25),
        };

        static double AxisToleranceDeg = 0.5;
        static double PerpendicularToleranceDeg = 0.5;
        static double ChamferAngleMinDeg = 5.0;
        static double ChamferAngleMaxDeg = 85.0;
        static double EndpointMatchTolerance = 0.001;
        static double MinChamferLineLength = 0.04;

        static readonly HashSet<DrawingCurve> _usedChamferCurves = new HashSet<DrawingCurve>();

        // Measures one view for the sheet layout and adds it to the list, with
        // its fallback factor and the dimension band each side claims.
        private static void Place(DrawingView v, int column, int row, double factor, int left, int rightRows, int aboveRows, double fallback, int belowRows, List<FitView> views)
        {
            // A view that cannot be measured is left out of the layout.
            FitView fit = SheetFit.Measure(v, column, row, factor);
            if (fit == null) return;
            fit.FallbackFactor = fallback;
            // Each dimension row one view side comes to claim reserves its
            // own strip beside that side.
            fit.BandLeft = DrawingRules.DimBandCm(left);
            fit.BandRight = DrawingRules.DimBandCm(rightRows);
            fit.BandAbove = DrawingRules.DimBandCm(aboveRows);
            fit.BandBelow = DrawingRules.DimBandCm(belowRows);
            views.Add(fit);
        }

        // A diameter text's slot: a text placed too close to one already
        // there steps up a row until it is clear.
        private static Point2d ClearDiameterSpot(double x, double y, TransientGeometry tg, List<Point2d> diameterTexts)
        {
            // Texts clash when they are within 1.2 cm sideways and less than one text row
            // vertically apart. The spot only ever moves up.
            while (diameterTexts.Any(t => Math.Abs(t.X - x) < 1.2 && Math.Abs(t.Y - y) < DiameterTextRowCm))
                y += DiameterTextRowCm;
            Point2d created = tg.CreatePoint2d(x, y);
            // The chosen spot is recorded so that later texts step clear of it.
            diameterTexts.Add(created);
            return created;
        }

        // Whether a hole table row already stands at this point.
        private static bool IsHoleTablePosition(Point2d pos, List<Point2d> holeTablePositions)
        {
            foreach (Point2d p in holeTablePositions)
            {
                // The 1e-05 cm tolerance only absorbs rounding, so only the same point matches.
                if (Math.Abs(p.X - pos.X) < 1e-05 && Math.Abs(p.Y - pos.Y) < 1e-05)
                    return true;
            }
            return false;
        }

        sealed class ProfileLine
        {
            public DrawingCurve Curve;
            public Point2d A, B;
            public double Pieces;

            public double Length { get { return Math.Sqrt((B.X - A.X) * (B.X - A.X) + (B.Y - A.Y) * (B.Y - A.Y)); } }
            /// <summary>
            /// Dx and Dy are the unit direction from A to B and need A and B to differ.
            /// </summary>
            public double Dx { get { return (B.X - A.X) / Length; } }
            public double Dy { get { return (B.Y - A.Y) / Length; } }
            public Point2d Mid(TransientGeometry tg) { return tg.CreatePoint2d(0.5 * (A.X + B.X), 0.5 * (A.Y + B.Y)); }
        }

        // One leg of a profile: its two parallel edge lines and its end face.
        sealed class ProfileLeg
        {
            public ProfileLine L1, L2;       // the two edges of the leg
            public ProfileLine EndFace;      // the strip's end edge, or null
            public double Dx { get { return L1.Dx; } }
            public double Dy { get { return L1.Dy; } }
            public IEnumerable<Point2d> Ends { get { yield return L1.A; yield return L1.B; yield return L2.A; yield return L2.B; } }

            // a leg's sharp corner with each neighbour, the crossing's intent
            public List<ProfileLeg> Neighbours = new List<ProfileLeg>();
            public Dictionary<ProfileLeg, GeometryIntent> Sharps = new Dictionary<ProfileLeg, GeometryIntent>();
            // the same corners as sheet points
            public Dictionary<ProfileLeg, Point2d> SharpPoints = new Dictionary<ProfileLeg, Point2d>();
        }

        /// <summary>
        /// Dimension rows along one side of a view, the first row nearest the
        /// view: each span takes the first row it does not overlap, or a new
        /// row further out when none is free.
        /// </summary>
        sealed class SideRows
        {
            internal int Count { get { return _rows.Count; } }

            internal double Take(double a, double b)
            {
                double lo = Math.Min(a, b), hi = Math.Max(a, b);
                // Spans that only touch share a row. With [0,2] already on row 0, [2,5] also goes
                // on row 0, while [1,3] opens row 1.
                int row = _rows.FindIndex(r => r.All(s => s.Value <= lo || s.Key >= hi));
                if (row < 0) { _rows.Add(new List<KeyValuePair<double, double>>()); row = _rows.Count - 1; }
                _rows[row].Add(new KeyValuePair<double, double>(lo, hi));
                // This is the offset of the chosen row from the view edge.
                return DrawingRules.FirstDimensionRowCm + row * DrawingRules.DimensionRowStepCm;
            }

            /// <summary>
            /// This is the offset of the first row not yet used.
            /// </summary>
            internal double Beyond { get { return DrawingRules.FirstDimensionRowCm + _rows.Count * DrawingRules.DimensionRowStepCm; } }

            readonly List<List<KeyValuePair<double, double>>> _rows = new List<List<KeyValuePair<double, double>>>();
        }

        /// <summary>
        /// One semicircular end of a slot, with the curves it was found from.
        /// </summary>
        public class SlotEnd
        {
            public Point2d Center;
            public double Radius;
            public Point2d FreeEnd1, FreeEnd2;          // the two open ends of the slot sides
            public Point2d OutwardRefPoint;             // a reference outside the slot's convex side
            public List<DrawingCurve> SourceCurves;
            public bool IsSynthetic;
            // The curve and intent that name the end's center in Inventor,
            // when there is one.
            public DrawingCurve CenterIntentCurve;
            public PointIntentEnum CenterIntentType;
        }

        // A text's footprint on the sheet: a rectangle around its center,
        // running along (_dx, _dy), with half its length and half its height.
        private sealed class TextStrip
        {
            private double _x, _y, _dx, _dy, _halfLength, _halfHeight;

            // A level strip filling the box.
            internal static TextStrip Level(Box2d box)
            {
                return new TextStrip
                {
                    _x = 0.5 * (box.MinPoint.X + box.MaxPoint.X),
                    _y = 0.5 * (box.MinPoint.Y + box.MaxPoint.Y),
                    _dx = 1.0, _dy = 0.0,
                    _halfLength = 0.5 * (box.MaxPoint.X - box.MinPoint.X),
                    _halfHeight = 0.5 * (box.MaxPoint.Y - box.MinPoint.Y),
                };
            }

            // A strip along the line from a to b, centred in the box and as
            // long as fits inside it; a level strip when a and b coincide.
            internal static TextStrip Along(Box2d box, Point2d a, Point2d b)
            {
                double dx = b.X - a.X, dy = b.Y - a.Y;
                double step = Math.Sqrt(dx * dx + dy * dy);
                if (step < 1e-9) return Level(box);
                dx /= step; dy /= step;
                double w = box.MaxPoint.X - box.MinPoint.X;
                double h = box.MaxPoint.Y - box.MinPoint.Y;
                // A rotated rectangle inscribed in the box, half a dimension row high.
                const double strip = 0.5 * DrawingRules.DimensionRowStepCm;
                // Rotated by (dx, dy), a strip of length L and height s spans L|dx| + s|dy| across
                // the box. Setting this to w gives L = (w - s|dy|) / |dx|, so half holds the full
                // length. A level direction gives L = w.
                double half = Math.Abs(dx) >= Math.Abs(dy)
                    ? (w - strip * Math.Abs(dy)) / Math.Abs(dx)
                    : (h - strip * Math.Abs(dx)) / Math.Abs(dy);
                return new TextStrip
                {
                    _x = 0.5 * (box.MinPoint.X + box.MaxPoint.X),
                    _y = 0.5 * (box.MinPoint.Y + box.MaxPoint.Y),
                    _dx = dx, _dy = dy,
                    _halfLength = 0.5 * Math.Max(0.0, half),
                    _halfHeight = 0.5 * strip,
                };
            }

            // The same strip moved by (dx, dy), centimetres.
            internal TextStrip Moved(double dx, double dy)
            {
                return new TextStrip { _x = _x + dx, _y = _y + dy, _dx = _dx, _dy = _dy, _halfLength = _halfLength, _halfHeight = _halfHeight };
            }

            // Two strips overlap unless one of the four axes — each strip's
            // length and height directions — separates them by more than `gap`.
            internal bool Hits(TextStrip other, double gap)
            {
                // This is the separating-axis test for two rectangles. If any of the four axes
                // separates them, they do not overlap.
                return !Apart(other, _dx, _dy, gap)
                    && !Apart(other, -_dy, _dx, gap)
                    && !Apart(other, other._dx, other._dy, gap)
                    && !Apart(other, -other._dy, other._dx, gap);
            }

            // Whether the centers lie farther apart along (ax, ay) than both
            // strips' reach plus the gap.
            private bool Apart(TextStrip other, double ax, double ay, double gap)
            {
                double span = Math.Abs((_x - other._x) * ax + (_y - other._y) * ay);
                return span > Reach(ax, ay) + other.Reach(ax, ay) + gap;
            }

            // The reach of this strip from its center on one direction.
            private double Reach(double ax, double ay)
            {
                // This projects the half-length and half-height onto the axis. A level strip with
                // half-length 2 and half-height 0.25 reaches 0.25 along (0,1).
                return _halfLength * Math.Abs(_dx * ax + _dy * ay)
                     + _halfHeight * Math.Abs(-_dy * ax + _dx * ay);
            }
        }

    }
}
