// Stand-in for Autodesk Inventor's API: what is placed on a sheet against the views' curves: geometry intents,
// dimensions (linear, diameter, radius, angular, ordinate sets), centre marks and centerlines (notes: DrawingNotes.cs).
// A dimension measures its intents as the view draws them now, divided by the view's scale; its text is a plain box,
// 3.5 mm high, 0.6 of that a character. Everything is kept in the drawing and written by Save (dim.*, mark.*,
// centerline.*).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Inventor
{
    public enum PointIntentEnum
    {
        kStartPointIntent,
        kEndPointIntent,
        kMidPointIntent,
        kCenterPointIntent,
        kCircleLeftPointIntent,
        kCircleRightPointIntent,
        kCircleTopPointIntent,
        kCircleBottomPointIntent,
        kCircularLeftPointIntent,
        kCircularBottomPointIntent
    }

    public enum DimensionTypeEnum
    {
        kAlignedDimensionType,
        kHorizontalDimensionType,
        kVerticalDimensionType
    }

    public enum ToleranceTypeEnum
    {
        kDefaultTolerance,
        kLimitsFitsShowTolerance
    }

    /// <summary>
    /// Where an annotation attaches: a view's curve (as a whole, at a point of it, at a sheet point on it, or where
    /// it crosses another line), or a centre mark. The point follows the view.
    /// </summary>
    public partial class GeometryIntent
    {
        private readonly DrawingCurve _curve;
        private readonly PointIntentEnum? _where;
        private readonly double[] _local;
        private readonly DrawingCurve _other;
        private readonly Centermark _mark;
        private readonly Point2d _fixed;

        private GeometryIntent(DrawingCurve curve, PointIntentEnum? where, double[] local, DrawingCurve other, Centermark mark, Point2d fixedPoint)
        {
            _curve = curve;
            _where = where;
            _local = local;
            _other = other;
            _mark = mark;
            _fixed = fixedPoint;
        }

        /// <summary>The curve or centre mark attached to (null for a point read back from a file whose curve is gone).</summary>
        public object Geometry
        {
            get { return (object)_curve ?? _mark; }
        }

        /// <summary>The point intent (a PointIntentEnum), the sheet point, the other curve, or null for a whole curve.</summary>
        public object Intent
        {
            get
            {
                if (_where.HasValue) return _where.Value;
                if (_local != null) return _curve.Parent.Frame.FromLocal(_local);
                return _other;
            }
        }

        /// <summary>The point on the sheet, cm; null when the intent is a whole curve.</summary>
        public Point2d PointOnSheet
        {
            get
            {
                if (_mark != null) return _mark.Position;
                if (_fixed != null) return _fixed.Copy();
                if (_local != null) return _curve.Parent.Frame.FromLocal(_local);
                if (_other != null) return Crossing(_curve, _other);
                if (_where.HasValue) return PointOf(_curve, _where.Value);
                return null;
            }
        }

        /// <summary>The view the intent lies in; null for a centre mark of no view or a point read back loose.</summary>
        internal DrawingView View
        {
            get { return _curve != null ? _curve.Parent : _mark != null ? _mark.View : null; }
        }

        /// <summary>The point to measure from: the intent's point, else the middle of a line or the centre of a circle or arc.</summary>
        internal Point2d ReferencePoint()
        {
            Point2d point = PointOnSheet;
            if (point != null)
            {
                return point;
            }
            Shape2d shape = _curve.Shape();
            return shape.Kind == ModelCurveKind.Line ? shape.Mid() : new Point2d(shape.N[0], shape.N[1]);
        }

        /// <summary>The whole line curve of the intent, or null.</summary>
        internal DrawingCurve WholeLine
        {
            get
            {
                return _curve != null && !_where.HasValue && _local == null && _other == null
                       && _curve.TryShape() != null && _curve.Shape().Kind == ModelCurveKind.Line ? _curve : null;
            }
        }

        internal DrawingCurve Curve
        {
            get { return _curve; }
        }

        /// <summary>A point read back from a file whose curve or mark could not be found again.</summary>
        internal bool IsLoose
        {
            get { return _fixed != null; }
        }

        /// <summary>True while what it attaches to is still drawn (or was a loose point to begin with).</summary>
        internal bool Resolves
        {
            get
            {
                if (_fixed != null) return true;
                if (_mark != null) return !_mark.Deleted;
                if (_curve.Parent.Deleted || _curve.TryShape() == null) return false;
                return _other == null || (!_other.Parent.Deleted && _other.TryShape() != null);
            }
        }

        internal static GeometryIntent Create(object geometry, object intent)
        {
            var mark = geometry as Centermark;
            if (mark != null)
            {
                if (mark.Deleted)
                {
                    throw new ArgumentException("The centre mark was deleted.", "Geometry");
                }
                return new GeometryIntent(null, null, null, null, mark, null);
            }
            var curve = geometry as DrawingCurve;
            if (curve == null)
            {
                throw new ArgumentException("The stand-in makes intents on a view's curves and on centre marks.", "Geometry");
            }
            if (curve.Parent.Deleted || curve.TryShape() == null)
            {
                throw new ArgumentException("The curve is not drawn.", "Geometry");
            }
            if (intent == null || intent == Type.Missing || intent is System.Reflection.Missing)
            {
                return new GeometryIntent(curve, null, null, null, null, null);
            }
            if (intent is PointIntentEnum)
            {
                var where = (PointIntentEnum)intent;
                if (PointOf(curve, where) == null)
                {
                    throw new ArgumentException("The curve has no " + where + ".", "Intent");
                }
                return new GeometryIntent(curve, where, null, null, null, null);
            }
            var point = intent as Point2d;
            if (point != null)
            {
                return new GeometryIntent(curve, null, curve.Parent.Frame.ToLocal(point.X, point.Y), null, null, null);
            }
            var other = intent as DrawingCurve;
            if (other != null)
            {
                if (Crossing(curve, other) == null)
                {
                    throw new ArgumentException("The two curves are not lines that cross.", "Intent");
                }
                return new GeometryIntent(curve, null, null, other, null, null);
            }
            throw new ArgumentException("An intent is a PointIntentEnum, a Point2d or another curve.", "Intent");
        }

        /// <summary>A loose point (read back from a file when its curve is no longer drawn), keeping what it was written as.</summary>
        internal static GeometryIntent Loose(Point2d point, string written = null)
        {
            return new GeometryIntent(null, null, null, null, null, point) { _written = written };
        }

        // What a loose point was written as, to be written back the same (its curve may be found another time).
        private string _written;

        /// <summary>
        /// The intent as the file writes it: "&lt;view id&gt;|&lt;curve&gt;[|&lt;point&gt;]" (point: start, end, mid,
        /// center, circle-left ..., "at x y" in the view's own mm, "with &lt;curve&gt;"), "mark &lt;id&gt;" or "sheet x y".
        /// </summary>
        internal string ToText()
        {
            if (_mark != null) return "mark " + _mark.Id;
            if (_fixed != null) return _written ?? "sheet " + Num(_fixed.X * 10) + " " + Num(_fixed.Y * 10);
            string text = _curve.Parent.Id + "|" + _curve.Key;
            if (_where.HasValue) return text + "|" + Word(_where.Value);
            if (_local != null) return text + "|at " + Num(_local[0] * 10) + " " + Num(_local[1] * 10);
            if (_other != null) return text + "|with " + _other.Key;
            return text;
        }

        /// <summary>Reads an intent back; a loose point at the fallback when its curve or mark cannot be found.</summary>
        internal static GeometryIntent FromText(Sheet sheet, string text, Point2d fallback)
        {
            string value = (text ?? string.Empty).Trim();
            try
            {
                if (value.StartsWith("mark ", StringComparison.Ordinal))
                {
                    Centermark mark = sheet.Centermarks.Items.Find(m => m.Id == value.Substring(5).Trim());
                    if (mark != null) return Create(mark, null);
                }
                else if (value.StartsWith("sheet ", StringComparison.Ordinal))
                {
                    double[] n = Numbers(value.Substring(6));
                    return Loose(new Point2d(n[0] / 10, n[1] / 10));
                }
                else
                {
                    string[] parts = value.Split('|');
                    DrawingView view = sheet.DrawingViews.Items.Find(v => v.Id == parts[0].Trim());
                    DrawingCurve curve = view == null || parts.Length < 2 ? null : view.FindCurve(parts[1].Trim());
                    if (curve != null && curve.TryShape() != null)
                    {
                        string where = parts.Length > 2 ? parts[2].Trim() : string.Empty;
                        if (where.Length == 0) return Create(curve, null);
                        if (where.StartsWith("at ", StringComparison.Ordinal))
                        {
                            double[] n = Numbers(where.Substring(3));
                            return new GeometryIntent(curve, null, new[] { n[0] / 10, n[1] / 10 }, null, null, null);
                        }
                        if (where.StartsWith("with ", StringComparison.Ordinal))
                        {
                            DrawingCurve other = view.FindCurve(where.Substring(5).Trim());
                            if (other != null) return Create(curve, other);
                        }
                        foreach (PointIntentEnum kind in Enum.GetValues(typeof(PointIntentEnum)))
                        {
                            if (Word(kind) == where) return Create(curve, kind);
                        }
                    }
                }
            }
            catch (ArgumentException)
            {
                // Not there any more: kept as the point it was.
            }
            return fallback == null ? null : Loose(fallback, value.StartsWith("sheet ", StringComparison.Ordinal) ? null : value);
        }

        private static string Word(PointIntentEnum kind)
        {
            string name = kind.ToString();
            name = name.Substring(1, name.Length - "PointIntent".Length - 1);
            var text = new System.Text.StringBuilder();
            foreach (char c in name)
            {
                if (char.IsUpper(c) && text.Length > 0) text.Append('-');
                text.Append(char.ToLowerInvariant(c));
            }
            return text.ToString();
        }

        private static double[] Numbers(string text)
        {
            return text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(w => double.Parse(w, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
        }

        internal static string Num(double value)
        {
            return Math.Round(value, 6).ToString("0.######", CultureInfo.InvariantCulture);
        }

        /// <summary>A point of a curve; null where the curve has no such point.</summary>
        internal static Point2d PointOf(DrawingCurve curve, PointIntentEnum where)
        {
            Shape2d shape = curve.TryShape();
            if (shape == null)
            {
                return null;
            }
            switch (where)
            {
                case PointIntentEnum.kStartPointIntent: return shape.StartPoint;
                case PointIntentEnum.kEndPointIntent: return shape.EndPoint;
                case PointIntentEnum.kMidPointIntent: return shape.Mid();
                case PointIntentEnum.kCenterPointIntent:
                    return shape.Kind == ModelCurveKind.Line ? null : new Point2d(shape.N[0], shape.N[1]);
                case PointIntentEnum.kCircleLeftPointIntent:
                case PointIntentEnum.kCircularLeftPointIntent: return Quadrant(shape, Math.PI);
                case PointIntentEnum.kCircleRightPointIntent: return Quadrant(shape, 0);
                case PointIntentEnum.kCircleTopPointIntent: return Quadrant(shape, Math.PI / 2);
                default: return Quadrant(shape, -Math.PI / 2);
            }
        }

        private static Point2d Quadrant(Shape2d shape, double angle)
        {
            if (shape.Kind == ModelCurveKind.Line)
            {
                return null;
            }
            if (shape.Kind == ModelCurveKind.Arc)
            {
                double low = Math.Min(shape.N[3], shape.N[3] + shape.N[4]), high = Math.Max(shape.N[3], shape.N[3] + shape.N[4]);
                double a = angle;
                while (a < low - 1e-9) a += 2 * Math.PI;
                while (a > high + 1e-9) a -= 2 * Math.PI;
                if (a < low - 1e-9)
                {
                    return null;
                }
            }
            return shape.Polar(angle);
        }

        /// <summary>Where two lines (extended) cross; null when either is not a line or they run parallel.</summary>
        internal static Point2d Crossing(DrawingCurve one, DrawingCurve two)
        {
            Shape2d a = one.TryShape(), b = two.TryShape();
            if (a == null || b == null || a.Kind != ModelCurveKind.Line || b.Kind != ModelCurveKind.Line)
            {
                return null;
            }
            double dx1 = a.N[2] - a.N[0], dy1 = a.N[3] - a.N[1], dx2 = b.N[2] - b.N[0], dy2 = b.N[3] - b.N[1];
            double cross = dx1 * dy2 - dy1 * dx2;
            if (Math.Abs(cross) < 1e-12 * Math.Max(1, Math.Abs(dx1 * dx2 + dy1 * dy2)))
            {
                return null;
            }
            double t = ((b.N[0] - a.N[0]) * dy2 - (b.N[1] - a.N[1]) * dx2) / cross;
            return new Point2d(a.N[0] + t * dx1, a.N[1] + t * dy1);
        }
    }

    public partial class Sheet
    {
        /// <summary>An intent on a view's curve (whole, at a PointIntentEnum, at a Point2d, or where it crosses another line) or on a centre mark.</summary>
        public GeometryIntent CreateGeometryIntent(object Geometry, object Intent = null)
        {
            return GeometryIntent.Create(Geometry, Intent);
        }
    }

    /// <summary>A text on the sheet that shows a value: its formatted text (with &lt;DimensionValue/&gt;) and its centre.</summary>
    internal sealed partial class TextPlacement
    {
        internal TextPlacement(Sheet sheet, double x, double y, Func<string> value)
        {
            Sheet = sheet;
            X = x;
            Y = y;
            Value = value;
        }

        internal Sheet Sheet { get; }
        internal double X { get; set; }
        internal double Y { get; set; }
        internal Func<string> Value { get; set; }
        internal string Formatted { get; set; } = "<DimensionValue/>";

        internal string Shown
        {
            get { return TextMetrics.Plain(Formatted.Replace("<DimensionValue/>", Value())); }
        }

        internal Box2d Box
        {
            get { return TextMetrics.Around(X, Y, Shown); }
        }
    }

    /// <summary>The text of a dimension or a hole/thread note.</summary>
    public partial class DimensionText
    {
        private readonly TextPlacement _text;
        private readonly NoteData _note;

        internal DimensionText(TextPlacement text)
        {
            _text = text;
        }

        internal DimensionText(NoteData note)
        {
            _note = note;
        }

        /// <summary>The text as shown.</summary>
        public string Text
        {
            get { return _text != null ? _text.Shown : _note.Shown; }
        }

        /// <summary>The text with its tags; &lt;DimensionValue/&gt; stands for the value.</summary>
        public string FormattedText
        {
            get { return _text != null ? _text.Formatted : _note.Formatted; }
            set
            {
                if (_text != null)
                {
                    _text.Formatted = value ?? string.Empty;
                    _text.Sheet.Drawing.MarkDirty();
                }
                else
                {
                    _note.SetFormatted(value);
                }
            }
        }

        /// <summary>The centre of the text on the sheet, cm (a copy: set it to move the text).</summary>
        public Point2d Origin
        {
            get { return _text != null ? new Point2d(_text.X, _text.Y) : _note.Position; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                if (_text != null)
                {
                    _text.X = value.X;
                    _text.Y = value.Y;
                    _text.Sheet.Drawing.MarkDirty();
                }
                else
                {
                    _note.Position = value;
                }
            }
        }

        public Box2d RangeBox
        {
            get { return _text != null ? _text.Box : _note.Box; }
        }
    }

    /// <summary>A dimension's tolerance (a parameter's too): the fit it names.</summary>
    public partial class Tolerance
    {
        private readonly Action _changed;

        internal Tolerance(Action changed)
        {
            _changed = changed;
            ToleranceType = ToleranceTypeEnum.kDefaultTolerance;
            HoleTolerance = string.Empty;
            ShaftTolerance = string.Empty;
        }

        internal ToleranceTypeEnum ToleranceType { get; private set; }

        /// <summary>The hole fit ("H7"), empty when none.</summary>
        public string HoleTolerance { get; private set; }

        internal string ShaftTolerance { get; private set; }

        public void SetToFits(ToleranceTypeEnum ToleranceType, string HoleTolerance, string ShaftTolerance)
        {
            this.ToleranceType = ToleranceType;
            this.HoleTolerance = HoleTolerance ?? string.Empty;
            this.ShaftTolerance = ShaftTolerance ?? string.Empty;
            if (_changed != null)
            {
                _changed();
            }
        }

        internal void Load(string hole, string shaft)
        {
            ToleranceType = ToleranceTypeEnum.kLimitsFitsShowTolerance;
            HoleTolerance = hole ?? string.Empty;
            ShaftTolerance = shaft ?? string.Empty;
        }
    }

    internal enum DimensionKind
    {
        Plain,
        Horizontal,
        Vertical,
        Aligned,
        Diameter,
        Radius,
        Angular,
        OrdinateX,
        OrdinateY
    }

    /// <summary>
    /// A dimension on a sheet. One placed on intents measures them live; one read from a file whose intents are gone
    /// keeps the value and text it was written with.
    /// </summary>
    public partial class DrawingDimension
    {
        private int? _precision;
        private bool _attached = true;

        internal DrawingDimension(Sheet sheet, string id, DimensionKind kind, Point2d origin)
        {
            Sheet = sheet;
            Id = id;
            Kind = kind;
            Label = new TextPlacement(sheet, origin == null ? 0 : origin.X, origin == null ? 0 : origin.Y, ValueText);
            Fit = new Tolerance(() => sheet.Drawing.MarkDirty());
        }

        /// <summary>The dimension's tolerance (a linear dimension offers it as Tolerance).</summary>
        internal Tolerance Fit { get; }

        internal string Id { get; set; }

        internal Sheet Sheet { get; }

        internal DimensionKind Kind { get; }

        internal TextPlacement Label { get; }

        /// <summary>The intents measured (one, two, or an angle's two lines).</summary>
        internal List<GeometryIntent> Intents { get; } = new List<GeometryIntent>();

        /// <summary>The value the file gave (cm or radians), for a dimension whose intents are gone.</summary>
        internal double? StoredValue { get; set; }

        /// <summary>The text the file gave, for a dimension that has no value of its own.</summary>
        internal string StoredText { get; set; }

        internal bool Deleted { get; private set; }

        /// <summary>True while what it measures is still drawn.</summary>
        public bool Attached
        {
            get { return Intents.Count > 0 ? Intents.All(i => i.Resolves && !i.IsLoose) : _attached; }
        }

        public DimensionText Text
        {
            get { return new DimensionText(Label); }
        }

        /// <summary>The value in model units: cm (a length), radians (an angle).</summary>
        public double ModelValue
        {
            get
            {
                double? value = Attached ? Measure() : null;
                if (value.HasValue) return value.Value;
                if (StoredValue.HasValue) return StoredValue.Value;
                throw new InvalidOperationException("The dimension has no value: the file gives only its text.");
            }
        }

        /// <summary>The decimal places of the value (default: the drawing's dimension precision, else 2).</summary>
        public int Precision
        {
            get { return _precision ?? Sheet.Drawing.LinearPrecisionPlaces ?? 2; }
            set
            {
                if (value < 0 || value > 8)
                {
                    throw new ArgumentOutOfRangeException("value", "The precision is 0 to 8 places.");
                }
                _precision = value;
                Sheet.Drawing.MarkDirty();
            }
        }

        internal bool PrecisionSet
        {
            get { return _precision.HasValue; }
        }

        /// <summary>The view that owns the dimension: the one its first intent lies in.</summary>
        internal DrawingView View
        {
            get
            {
                foreach (GeometryIntent intent in Intents)
                {
                    if (intent.View != null) return intent.View;
                }
                return null;
            }
        }

        public void Delete()
        {
            Sheet.DrawingDimensions.Remove(this);
        }

        internal void MarkDeleted()
        {
            Deleted = true;
        }

        internal void LoadAttached(bool attached)
        {
            _attached = attached;
        }

        internal void LoadPrecision(int places)
        {
            _precision = places;
        }

        /// <summary>The value measured now; null when it cannot be.</summary>
        internal virtual double? Measure()
        {
            return null;
        }

        /// <summary>The view scale the dimension's intents are drawn at (1 when none).</summary>
        internal double ViewScale
        {
            get
            {
                DrawingView view = View;
                return view == null ? 1 : view.Scale;
            }
        }

        /// <summary>The value as shown: mm or degrees at the precision, Ø before a diameter, R before a radius.</summary>
        internal string ValueText()
        {
            double value;
            try
            {
                value = ModelValue;
            }
            catch (InvalidOperationException)
            {
                return StoredText ?? string.Empty;
            }
            string number = (Kind == DimensionKind.Angular ? value * 180 / Math.PI : value * 10)
                .ToString("F" + Precision.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            switch (Kind)
            {
                case DimensionKind.Diameter: return "Ø" + number;
                case DimensionKind.Radius: return "R" + number;
                case DimensionKind.Angular: return number + "°";
                default: return number;
            }
        }
    }

    /// <summary>A linear dimension: horizontal, vertical or aligned, between two intents (or along one line).</summary>
    public partial class LinearGeneralDimension : DrawingDimension
    {
        private bool _inside;

        internal LinearGeneralDimension(Sheet sheet, string id, DimensionTypeEnum type, Point2d origin, bool arrowsInside)
            : base(sheet, id, type == DimensionTypeEnum.kHorizontalDimensionType ? DimensionKind.Horizontal
                : type == DimensionTypeEnum.kVerticalDimensionType ? DimensionKind.Vertical : DimensionKind.Aligned, origin)
        {
            DimensionType = type;
            _inside = arrowsInside;
        }

        public DimensionTypeEnum DimensionType { get; }

        public GeometryIntent IntentOne
        {
            get { return Intents.Count > 0 ? Intents[0] : null; }
        }

        public GeometryIntent IntentTwo
        {
            get { return Intents.Count > 1 ? Intents[1] : null; }
        }

        public bool ArrowheadsInside
        {
            get { return _inside; }
            set
            {
                _inside = value;
                Sheet.Drawing.MarkDirty();
            }
        }

        /// <summary>The dimension line on the sheet: between the two measured points, through the text.</summary>
        public object DimensionLine
        {
            get
            {
                Point2d[] ends = Ends();
                if (ends == null)
                {
                    return null;
                }
                Point2d a = ends[0], b = ends[1];
                switch (DimensionType)
                {
                    case DimensionTypeEnum.kHorizontalDimensionType:
                        return new LineSegment2d(a.X, Label.Y, b.X, Label.Y);
                    case DimensionTypeEnum.kVerticalDimensionType:
                        return new LineSegment2d(Label.X, a.Y, Label.X, b.Y);
                    default:
                        double dx = b.X - a.X, dy = b.Y - a.Y, length = Math.Sqrt(dx * dx + dy * dy);
                        if (length < 1e-12)
                        {
                            return new LineSegment2d(a.X, a.Y, b.X, b.Y);
                        }
                        double nx = -dy / length, ny = dx / length;
                        double off = (Label.X - a.X) * nx + (Label.Y - a.Y) * ny;
                        return new LineSegment2d(a.X + nx * off, a.Y + ny * off, b.X + nx * off, b.Y + ny * off);
                }
            }
        }

        public Tolerance Tolerance
        {
            get { return Fit; }
        }

        /// <summary>The two measured points on the sheet; null when they cannot be found.</summary>
        internal Point2d[] Ends()
        {
            if (!Attached || Intents.Count == 0)
            {
                return null;
            }
            if (Intents.Count == 1)
            {
                DrawingCurve line = Intents[0].WholeLine;
                return line == null ? null : new[] { line.StartPoint, line.EndPoint };
            }
            return new[] { Intents[0].ReferencePoint(), Intents[1].ReferencePoint() };
        }

        internal override double? Measure()
        {
            Point2d[] ends = Ends();
            if (ends == null)
            {
                return null;
            }
            double dx = ends[1].X - ends[0].X, dy = ends[1].Y - ends[0].Y;
            switch (DimensionType)
            {
                case DimensionTypeEnum.kHorizontalDimensionType: return Math.Abs(dx) / ViewScale;
                case DimensionTypeEnum.kVerticalDimensionType: return Math.Abs(dy) / ViewScale;
            }
            DrawingCurve one = Intents.Count > 1 ? Intents[0].WholeLine : null, two = Intents.Count > 1 ? Intents[1].WholeLine : null;
            if (one != null && two != null)
            {
                // Two whole lines that run parallel: the distance across them.
                Shape2d a = one.Shape(), b = two.Shape();
                double ax = a.N[2] - a.N[0], ay = a.N[3] - a.N[1], bx = b.N[2] - b.N[0], by = b.N[3] - b.N[1];
                double la = Math.Sqrt(ax * ax + ay * ay), lb = Math.Sqrt(bx * bx + by * by);
                if (la > 0 && lb > 0 && Math.Abs(ax * by - ay * bx) / (la * lb) < 1e-6)
                {
                    return Math.Abs((b.N[0] - a.N[0]) * (-ay / la) + (b.N[1] - a.N[1]) * (ax / la)) / ViewScale;
                }
            }
            return Math.Sqrt(dx * dx + dy * dy) / ViewScale;
        }
    }

    /// <summary>A diameter dimension on a circle or arc.</summary>
    public partial class DiameterGeneralDimension : DrawingDimension
    {
        internal DiameterGeneralDimension(Sheet sheet, string id, Point2d origin)
            : base(sheet, id, DimensionKind.Diameter, origin)
        {
        }

        public GeometryIntent Intent
        {
            get { return Intents.Count > 0 ? Intents[0] : null; }
        }

        internal override double? Measure()
        {
            Shape2d shape = Intents.Count > 0 && Intents[0].Curve != null ? Intents[0].Curve.TryShape() : null;
            return shape == null || shape.Kind == ModelCurveKind.Line ? (double?)null : 2 * shape.N[2] / ViewScale;
        }
    }

    /// <summary>A radius dimension on a circle or arc.</summary>
    public partial class RadiusGeneralDimension : DrawingDimension
    {
        internal RadiusGeneralDimension(Sheet sheet, string id, Point2d origin)
            : base(sheet, id, DimensionKind.Radius, origin)
        {
        }

        public GeometryIntent Intent
        {
            get { return Intents.Count > 0 ? Intents[0] : null; }
        }

        internal override double? Measure()
        {
            Shape2d shape = Intents.Count > 0 && Intents[0].Curve != null ? Intents[0].Curve.TryShape() : null;
            return shape == null || shape.Kind == ModelCurveKind.Line ? (double?)null : shape.N[2] / ViewScale;
        }
    }

    /// <summary>An angle between two lines (radians).</summary>
    public partial class AngularGeneralDimension : DrawingDimension
    {
        internal AngularGeneralDimension(Sheet sheet, string id, Point2d origin)
            : base(sheet, id, DimensionKind.Angular, origin)
        {
        }

        public GeometryIntent IntentOne
        {
            get { return Intents.Count > 0 ? Intents[0] : null; }
        }

        public GeometryIntent IntentTwo
        {
            get { return Intents.Count > 1 ? Intents[1] : null; }
        }

        internal override double? Measure()
        {
            if (Intents.Count < 2 || Intents[0].Curve == null || Intents[1].Curve == null)
            {
                return null;
            }
            Shape2d a = Intents[0].Curve.TryShape(), b = Intents[1].Curve.TryShape();
            if (a == null || b == null || a.Kind != ModelCurveKind.Line || b.Kind != ModelCurveKind.Line)
            {
                return null;
            }
            double angle = Math.Abs(Math.Atan2(a.N[3] - a.N[1], a.N[2] - a.N[0]) - Math.Atan2(b.N[3] - b.N[1], b.N[2] - b.N[0])) % Math.PI;
            return Math.Min(angle, Math.PI - angle);
        }
    }

    /// <summary>One member of an ordinate set: its distance from the set's first member along the set's axis.</summary>
    public partial class OrdinateDimension : DrawingDimension
    {
        internal OrdinateDimension(Sheet sheet, string id, bool alongX, Point2d origin)
            : base(sheet, id, alongX ? DimensionKind.OrdinateX : DimensionKind.OrdinateY, origin)
        {
        }

        public GeometryIntent Intent
        {
            get { return Intents.Count > 0 ? Intents[0] : null; }
        }

        internal OrdinateDimensionSet Set { get; set; }

        internal override double? Measure()
        {
            if (Set == null || Intents.Count == 0 || Set.Members.Count == 0)
            {
                return null;
            }
            OrdinateDimension first = Set.Items[0];
            if (first.Intents.Count == 0 || !first.Intents[0].Resolves)
            {
                return null;
            }
            Point2d origin = first.Intents[0].ReferencePoint(), p = Intents[0].ReferencePoint();
            return Math.Abs(Kind == DimensionKind.OrdinateX ? p.X - origin.X : p.Y - origin.Y) / ViewScale;
        }
    }

    /// <summary>The dimensions on a sheet (dim.&lt;id&gt;.* in the file), ordinate set members among them, 1-based.</summary>
    public partial class DrawingDimensions : OneBasedList<DrawingDimension>
    {
        private readonly Sheet _sheet;

        internal DrawingDimensions(Sheet sheet)
        {
            _sheet = sheet;
            GeneralDimensions = new GeneralDimensions(sheet);
            OrdinateDimensionSets = new OrdinateDimensionSets(sheet);
        }

        public DrawingDimension this[int index]
        {
            get { return Lists.Item(Items, index, "dimension"); }
        }

        public GeneralDimensions GeneralDimensions { get; }

        public OrdinateDimensionSets OrdinateDimensionSets { get; }

        internal void Add(DrawingDimension dimension)
        {
            Items.Add(dimension);
            _sheet.Drawing.MarkDirty();
        }

        internal void Remove(DrawingDimension dimension)
        {
            if (!Items.Remove(dimension))
            {
                return;
            }
            dimension.MarkDeleted();
            var ordinate = dimension as OrdinateDimension;
            if (ordinate != null && ordinate.Set != null)
            {
                ordinate.Set.Items.Remove(ordinate);
                if (ordinate.Set.Items.Count == 0)
                {
                    OrdinateDimensionSets.Items.Remove(ordinate.Set);
                }
            }
            _sheet.Drawing.MarkDirty();
        }

        internal string NewId()
        {
            return _sheet.Drawing.NextId(_sheet.Drawing.Sheets.Items.SelectMany(s => s.DrawingDimensions.Items).Select(d => d.Id));
        }
    }

    /// <summary>Adds linear, diameter, radius and angular dimensions on geometry intents.</summary>
    public partial class GeneralDimensions
    {
        private readonly Sheet _sheet;

        internal GeneralDimensions(Sheet sheet)
        {
            _sheet = sheet;
        }

        /// <summary>
        /// A linear dimension between two intents, or along one line when IntentTwo is missing; horizontal and vertical
        /// measure along the sheet's axes, aligned the straight distance (across two parallel lines: their distance).
        /// </summary>
        public LinearGeneralDimension AddLinear(Point2d TextOrigin, GeometryIntent IntentOne, object IntentTwo = null,
            DimensionTypeEnum DimensionType = DimensionTypeEnum.kAlignedDimensionType, bool ArrowheadsInside = true,
            object DimensionStyle = null, object Layer = null)
        {
            Check(TextOrigin, IntentOne);
            var two = IntentTwo as GeometryIntent;
            if (two == null && IntentTwo != null && IntentTwo != Type.Missing && !(IntentTwo is System.Reflection.Missing))
            {
                throw new ArgumentException("The second intent is a GeometryIntent.", "IntentTwo");
            }
            if (two == null && IntentOne.WholeLine == null)
            {
                throw new ArgumentException("A dimension on one intent measures a whole line.", "IntentOne");
            }
            var dimension = new LinearGeneralDimension(_sheet, _sheet.DrawingDimensions.NewId(), DimensionType, TextOrigin, ArrowheadsInside);
            dimension.Intents.Add(IntentOne);
            if (two != null)
            {
                dimension.Intents.Add(two);
            }
            if (dimension.Measure() == null)
            {
                throw new ArgumentException("The intents give no points to measure between.");
            }
            _sheet.DrawingDimensions.Add(dimension);
            return dimension;
        }

        /// <summary>A diameter dimension on a circle or arc.</summary>
        public DiameterGeneralDimension AddDiameter(Point2d TextOrigin, GeometryIntent Intent, bool ArrowheadsInside = false,
            bool SingleDimensionLine = false, bool Leader = true, object DimensionStyle = null, object Layer = null)
        {
            Check(TextOrigin, Intent);
            var dimension = new DiameterGeneralDimension(_sheet, _sheet.DrawingDimensions.NewId(), TextOrigin);
            dimension.Intents.Add(Intent);
            if (dimension.Measure() == null)
            {
                throw new ArgumentException("A diameter dimension goes on a circle or arc.", "Intent");
            }
            _sheet.DrawingDimensions.Add(dimension);
            return dimension;
        }

        /// <summary>A radius dimension on a circle or arc.</summary>
        public RadiusGeneralDimension AddRadius(Point2d TextOrigin, GeometryIntent Intent, bool ArrowheadsInside = false,
            bool Jogged = false, bool Leader = true, object DimensionStyle = null, object Layer = null)
        {
            Check(TextOrigin, Intent);
            var dimension = new RadiusGeneralDimension(_sheet, _sheet.DrawingDimensions.NewId(), TextOrigin);
            dimension.Intents.Add(Intent);
            if (dimension.Measure() == null)
            {
                throw new ArgumentException("A radius dimension goes on a circle or arc.", "Intent");
            }
            _sheet.DrawingDimensions.Add(dimension);
            return dimension;
        }

        /// <summary>The angle between two lines.</summary>
        public AngularGeneralDimension AddAngular(Point2d TextOrigin, GeometryIntent IntentOne, GeometryIntent IntentTwo,
            object IntentThree = null, bool ArrowheadsInside = true, bool ExtensionLines = true, bool Reflex = false,
            object DimensionStyle = null, object Layer = null)
        {
            Check(TextOrigin, IntentOne);
            if (IntentTwo == null)
            {
                throw new ArgumentNullException("IntentTwo");
            }
            var dimension = new AngularGeneralDimension(_sheet, _sheet.DrawingDimensions.NewId(), TextOrigin);
            dimension.Intents.Add(IntentOne);
            dimension.Intents.Add(IntentTwo);
            if (dimension.Measure() == null)
            {
                throw new ArgumentException("An angular dimension goes between two lines.");
            }
            _sheet.DrawingDimensions.Add(dimension);
            return dimension;
        }

        private static void Check(Point2d origin, GeometryIntent intent)
        {
            if (origin == null)
            {
                throw new ArgumentNullException("TextOrigin");
            }
            if (intent == null)
            {
                throw new ArgumentNullException("Intent");
            }
            if (!intent.Resolves)
            {
                throw new ArgumentException("The intent's curve is no longer drawn.", "Intent");
            }
        }
    }

    /// <summary>A sheet's ordinate dimension sets, 1-based.</summary>
    public partial class OrdinateDimensionSets : OneBasedList<OrdinateDimensionSet>
    {
        private readonly Sheet _sheet;

        internal OrdinateDimensionSets(Sheet sheet)
        {
            _sheet = sheet;
        }

        public OrdinateDimensionSet this[int index]
        {
            get { return Lists.Item(Items, index, "ordinate set"); }
        }

        /// <summary>
        /// A set measuring each intent's distance from the first along the sheet's X (horizontal) or Y (vertical)
        /// axis; the texts stand at the placement point's Y (horizontal) or X (vertical).
        /// </summary>
        public OrdinateDimensionSet Add(ObjectCollection IntentCollection, Point2d PlacementPoint,
            DimensionTypeEnum DimensionType = DimensionTypeEnum.kHorizontalDimensionType, object DimensionStyle = null, object Layer = null)
        {
            if (IntentCollection == null || IntentCollection.Count == 0)
            {
                throw new ArgumentException("An ordinate set needs intents.", "IntentCollection");
            }
            if (PlacementPoint == null)
            {
                throw new ArgumentNullException("PlacementPoint");
            }
            if (DimensionType == DimensionTypeEnum.kAlignedDimensionType)
            {
                throw new ArgumentException("An ordinate set is horizontal or vertical.", "DimensionType");
            }
            var intents = new List<GeometryIntent>();
            foreach (object item in IntentCollection)
            {
                var intent = item as GeometryIntent;
                if (intent == null || !intent.Resolves)
                {
                    throw new ArgumentException("Each member of an ordinate set is a drawn GeometryIntent.", "IntentCollection");
                }
                intents.Add(intent);
            }
            bool alongX = DimensionType == DimensionTypeEnum.kHorizontalDimensionType;
            var set = new OrdinateDimensionSet(_sheet, _sheet.Drawing.NextId(_sheet.Drawing.Sheets.Items
                .SelectMany(s => s.DrawingDimensions.OrdinateDimensionSets.Items).Select(o => o.Id)), alongX);
            foreach (GeometryIntent intent in intents)
            {
                Point2d p = intent.ReferencePoint();
                var member = new OrdinateDimension(_sheet, _sheet.DrawingDimensions.NewId(), alongX,
                    alongX ? new Point2d(p.X, PlacementPoint.Y) : new Point2d(PlacementPoint.X, p.Y));
                member.Intents.Add(intent);
                set.Join(member);
                _sheet.DrawingDimensions.Add(member);
            }
            Items.Add(set);
            return set;
        }
    }

    /// <summary>An ordinate set: its members (the first is the zero), its precision and running style.</summary>
    public partial class OrdinateDimensionSet
    {
        private readonly Sheet _sheet;
        private bool _running = true;

        internal OrdinateDimensionSet(Sheet sheet, string id, bool alongX)
        {
            _sheet = sheet;
            Id = id;
            AlongX = alongX;
        }

        internal string Id { get; set; }

        internal bool AlongX { get; }

        internal List<OrdinateDimension> Items { get; } = new List<OrdinateDimension>();

        public ObjectsEnumerator Members
        {
            get { return new ObjectsEnumerator(Items.Cast<object>()); }
        }

        /// <summary>Decimal places of every member.</summary>
        public int Precision
        {
            get { return Items.Count > 0 ? Items[0].Precision : _sheet.Drawing.LinearPrecisionPlaces ?? 2; }
            set
            {
                foreach (OrdinateDimension member in Items)
                {
                    member.Precision = value;
                }
            }
        }

        /// <summary>Whether the members run on one continuous line.</summary>
        public bool ContinuousRunning
        {
            get { return _running; }
            set
            {
                _running = value;
                _sheet.Drawing.MarkDirty();
            }
        }

        internal void Join(OrdinateDimension member)
        {
            member.Set = this;
            Items.Add(member);
        }

        internal void LoadRunning(bool running)
        {
            _running = running;
        }
    }

    /// <summary>A sheet's centre marks (mark.&lt;id&gt;.* in the file), 1-based.</summary>
    public partial class Centermarks : OneBasedList<Centermark>
    {
        private readonly Sheet _sheet;

        internal Centermarks(Sheet sheet)
        {
            _sheet = sheet;
        }

        public Centermark this[int index]
        {
            get { return Lists.Item(Items, index, "centre mark"); }
        }

        /// <summary>A centre mark at a circle's or arc's centre, or at the point an intent names.</summary>
        public Centermark Add(GeometryIntent Intent, bool HorizontalLine = true, bool VerticalLine = true,
            object CentermarkStyle = null, object Layer = null)
        {
            if (Intent == null)
            {
                throw new ArgumentNullException("Intent");
            }
            if (!Intent.Resolves || Centermark.CentreOf(Intent) == null)
            {
                throw new ArgumentException("A centre mark goes on a circle or arc, or on a point.", "Intent");
            }
            var mark = new Centermark(_sheet, _sheet.Drawing.NextId(_sheet.Drawing.Sheets.Items.SelectMany(s => s.Centermarks.Items).Select(m => m.Id)), Intent, null);
            Items.Add(mark);
            _sheet.Drawing.MarkDirty();
            return mark;
        }
    }

    /// <summary>A centre mark: at the centre of what it is attached to.</summary>
    public partial class Centermark
    {
        private readonly Sheet _sheet;
        private readonly Point2d _fixed;

        internal Centermark(Sheet sheet, string id, GeometryIntent intent, Point2d fixedPoint)
        {
            _sheet = sheet;
            Id = id;
            AttachedEntity = intent;
            _fixed = fixedPoint;
        }

        internal string Id { get; set; }

        internal bool Deleted { get; private set; }

        /// <summary>The GeometryIntent the mark sits on (null for a mark read back whose curve is gone).</summary>
        public object AttachedEntity { get; internal set; }

        /// <summary>The mark's centre on the sheet, cm.</summary>
        public Point2d Position
        {
            get
            {
                var intent = AttachedEntity as GeometryIntent;
                Point2d centre = intent != null && intent.Resolves ? CentreOf(intent) : null;
                return centre ?? (_fixed == null ? null : _fixed.Copy());
            }
        }

        internal DrawingView View
        {
            get
            {
                var intent = AttachedEntity as GeometryIntent;
                return intent == null ? null : intent.View;
            }
        }

        public void Delete()
        {
            if (_sheet.Centermarks.Items.Remove(this))
            {
                Deleted = true;
                _sheet.Drawing.MarkDirty();
            }
        }

        /// <summary>The centre an intent names: a point intent's point, else a circle's or arc's centre.</summary>
        internal static Point2d CentreOf(GeometryIntent intent)
        {
            Point2d point = intent.PointOnSheet;
            if (point != null)
            {
                return point;
            }
            Shape2d shape = intent.Curve == null ? null : intent.Curve.TryShape();
            return shape == null || shape.Kind == ModelCurveKind.Line ? null : new Point2d(shape.N[0], shape.N[1]);
        }
    }

    /// <summary>A sheet's centerlines (centerline.&lt;id&gt;.* in the file), 1-based.</summary>
    public partial class Centerlines : OneBasedList<Centerline>
    {
        private readonly Sheet _sheet;

        internal Centerlines(Sheet sheet)
        {
            _sheet = sheet;
        }

        /// <summary>A circle of centre lines through the members' centres, about the centre intent.</summary>
        public Centerline AddCenteredPattern(GeometryIntent CenterEntity, ObjectCollection PatternEntities,
            object CenterlineStyle = null, object Layer = null, bool ClosedLoop = true)
        {
            if (CenterEntity == null || Centermark.CentreOf(CenterEntity) == null)
            {
                throw new ArgumentException("A pattern centerline needs a centre.", "CenterEntity");
            }
            if (PatternEntities == null || PatternEntities.Count < 2)
            {
                throw new ArgumentException("A pattern centerline runs through at least two members.", "PatternEntities");
            }
            var intents = new List<GeometryIntent> { CenterEntity };
            foreach (object member in PatternEntities)
            {
                var intent = member as GeometryIntent;
                if (intent == null || Centermark.CentreOf(intent) == null)
                {
                    throw new ArgumentException("Each member is a GeometryIntent on a circle or arc.", "PatternEntities");
                }
                intents.Add(intent);
            }
            return Add("pattern", intents);
        }

        /// <summary>The centre line midway between two lines.</summary>
        public Centerline AddBisector(GeometryIntent Entity1, GeometryIntent Entity2, object CenterlineStyle = null, object Layer = null)
        {
            if (Entity1 == null || Entity2 == null || Entity1.WholeLine == null || Entity2.WholeLine == null)
            {
                throw new ArgumentException("A bisector goes between two lines.");
            }
            return Add("bisector", new List<GeometryIntent> { Entity1, Entity2 });
        }

        private Centerline Add(string kind, List<GeometryIntent> intents)
        {
            var line = new Centerline(_sheet.Drawing.NextId(_sheet.Drawing.Sheets.Items.SelectMany(s => s.Centerlines.Items).Select(c => c.Id)), kind, intents, null);
            Items.Add(line);
            _sheet.Drawing.MarkDirty();
            return line;
        }
    }

    /// <summary>A centerline: a bisector between two lines, or a pattern circle through members about a centre.</summary>
    public partial class Centerline
    {
        private readonly double[] _fixed;

        internal Centerline(string id, string kind, List<GeometryIntent> intents, double[] fixedPoints)
        {
            Id = id;
            Kind = kind;
            Intents = intents;
            _fixed = fixedPoints;
        }

        internal string Id { get; set; }

        internal string Kind { get; }

        internal List<GeometryIntent> Intents { get; }

        internal DrawingView View
        {
            get { return Intents.Select(i => i.View).FirstOrDefault(v => v != null); }
        }

        /// <summary>The points it runs through on the sheet (cm, x y pairs): the bisector's two ends, or the centre and members.</summary>
        internal double[] Points()
        {
            if (Intents.Count == 0 || !Intents.All(i => i.Resolves))
            {
                return _fixed ?? new double[0];
            }
            if (Kind == "bisector")
            {
                Shape2d a = Intents[0].Curve.Shape(), b = Intents[1].Curve.Shape();
                bool same = (a.N[0] - b.N[0]) * (a.N[0] - b.N[0]) + (a.N[1] - b.N[1]) * (a.N[1] - b.N[1])
                            <= (a.N[0] - b.N[2]) * (a.N[0] - b.N[2]) + (a.N[1] - b.N[3]) * (a.N[1] - b.N[3]);
                double[] c = same ? b.N : new[] { b.N[2], b.N[3], b.N[0], b.N[1] };
                return new[] { (a.N[0] + c[0]) / 2, (a.N[1] + c[1]) / 2, (a.N[2] + c[2]) / 2, (a.N[3] + c[3]) / 2 };
            }
            var points = new List<double>();
            foreach (GeometryIntent intent in Intents)
            {
                Point2d p = Centermark.CentreOf(intent);
                points.Add(p.X);
                points.Add(p.Y);
            }
            return points.ToArray();
        }
    }
}
