// Stand-in for Autodesk Inventor's API: the curves a drawing view shows, and the model edges behind them.
// Nothing is projected by a modelling kernel: a model file lists its edges (curve.<id>=, flat.curve.<id>= for the
// flat pattern) and a view draws each of them plainly along its line of sight, at its scale and turn. A line is
// drawn as a line (seen end-on: not at all); a circle or arc as a circle or arc where it faces the view, as a line
// where it stands edge-on, and not at all at a slant. Nothing is hidden.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Inventor
{
    /// <summary>The kind of a curve drawn on a sheet.</summary>
    public enum Curve2dTypeEnum
    {
        kLineCurve2d,
        kLineSegmentCurve2d,
        kCircleCurve2d,
        kCircularArcCurve2d,
        kBSplineCurve2d
    }

    /// <summary>The kind of a model edge's curve.</summary>
    public enum CurveTypeEnum
    {
        kLineSegmentCurve,
        kCircleCurve,
        kCircularArcCurve
    }

    /// <summary>What a drawn curve stands for; a plain model edge is kUnknownEdge.</summary>
    public enum DrawingEdgeTypeEnum
    {
        kUnknownEdge,
        kBendUpEdge,
        kBendDownEdge,
        kThreadEdge
    }

    internal enum ModelCurveKind
    {
        Line,
        Circle,
        Arc
    }

    /// <summary>
    /// One edge a model file lists, in cm: a line from A to B, or a circle or arc about A in the plane through A
    /// across Normal, its angles (radians) counted from U towards V.
    /// </summary>
    internal sealed partial class ModelCurve
    {
        internal string Id { get; set; }

        /// <summary>The value as the file wrote it (written back unchanged).</summary>
        internal string Text { get; set; }

        internal ModelCurveKind Kind { get; set; }
        internal double[] A { get; set; }
        internal double[] B { get; set; }
        internal double Radius { get; set; }
        internal double Start { get; set; }
        internal double End { get; set; }
        internal double[] Normal { get; set; }
        internal double[] U { get; private set; }
        internal double[] V { get; private set; }

        internal DrawingEdgeTypeEnum Edge { get; set; }

        /// <summary>The edge of a hole feature (the "hole" mark): a hole table lists it.</summary>
        internal bool Hole { get; set; }

        /// <summary>A thread's designation ("thread M10x1.5"), empty for a plain thread mark, null for no thread.</summary>
        internal string Thread { get; set; }

        /// <summary>The model edge behind the curve, made once.</summary>
        internal Edge ModelEdge { get; set; }

        /// <summary>Sets the in-plane axes of a circle or arc: U is world X laid into the plane (world Y when X stands across it).</summary>
        internal void SetPlane(double[] normal)
        {
            Normal = Vec.Unit(normal);
            double[] along = Math.Abs(Normal[0]) < 0.9 ? new double[] { 1, 0, 0 } : new double[] { 0, 1, 0 };
            U = Vec.Unit(Vec.Sub(along, Vec.Scale(Normal, Vec.Dot(along, Normal))));
            V = Vec.Cross(Normal, U);
        }

        /// <summary>The point at an angle of a circle or arc.</summary>
        internal double[] At(double angle)
        {
            return Vec.Add(A, Vec.Add(Vec.Scale(U, Radius * Math.Cos(angle)), Vec.Scale(V, Radius * Math.Sin(angle))));
        }

        /// <summary>The end angle of an arc, past its start.</summary>
        internal double Stop
        {
            get
            {
                double stop = End;
                while (stop <= Start)
                {
                    stop += 2 * Math.PI;
                }
                return stop;
            }
        }

        internal double[] StartPoint
        {
            get { return Kind == ModelCurveKind.Line ? A : Kind == ModelCurveKind.Arc ? At(Start) : null; }
        }

        internal double[] EndPoint
        {
            get { return Kind == ModelCurveKind.Line ? B : Kind == ModelCurveKind.Arc ? At(Stop) : null; }
        }

        internal CurveTypeEnum CurveType
        {
            get
            {
                return Kind == ModelCurveKind.Line ? CurveTypeEnum.kLineSegmentCurve
                    : Kind == ModelCurveKind.Circle ? CurveTypeEnum.kCircleCurve
                    : CurveTypeEnum.kCircularArcCurve;
            }
        }
    }

    /// <summary>Plain vector arithmetic on double[3].</summary>
    internal static partial class Vec
    {
        internal static double[] Add(double[] a, double[] b)
        {
            return new[] { a[0] + b[0], a[1] + b[1], a[2] + b[2] };
        }

        internal static double[] Sub(double[] a, double[] b)
        {
            return new[] { a[0] - b[0], a[1] - b[1], a[2] - b[2] };
        }

        internal static double[] Scale(double[] a, double k)
        {
            return new[] { a[0] * k, a[1] * k, a[2] * k };
        }

        internal static double Dot(double[] a, double[] b)
        {
            return a[0] * b[0] + a[1] * b[1] + a[2] * b[2];
        }

        internal static double[] Cross(double[] a, double[] b)
        {
            return new[] { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] };
        }

        internal static double Length(double[] a)
        {
            return Math.Sqrt(Dot(a, a));
        }

        internal static double[] Unit(double[] a)
        {
            double length = Length(a);
            if (length == 0)
            {
                throw new ArgumentException("A direction needs a length.");
            }
            return Scale(a, 1 / length);
        }
    }

    /// <summary>
    /// One model edge as a view draws it. The curve stays the same object while the view lives; where it lies on
    /// the sheet follows the view's position, scale and turn.
    /// </summary>
    public partial class DrawingCurve
    {
        private readonly ModelCurve _curve;
        private readonly Matrix _placement;
        private DrawingCurveSegment _segment;

        internal DrawingCurve(DrawingView view, ModelCurve curve, Matrix placement, object modelGeometry, string key)
        {
            Parent = view;
            _curve = curve;
            _placement = placement;
            ModelGeometry = modelGeometry;
            Key = key;
        }

        /// <summary>The view the curve is drawn in.</summary>
        public DrawingView Parent { get; }

        /// <summary>The model edge (an Edge; an EdgeProxy in a view of an assembly).</summary>
        public object ModelGeometry { get; }

        /// <summary>The curve's name in the file: its id, behind the occurrence path in a view of an assembly.</summary>
        internal string Key { get; }

        internal ModelCurve Curve
        {
            get { return _curve; }
        }

        public DrawingEdgeTypeEnum EdgeType
        {
            get { return _curve.Edge; }
        }

        public Curve2dTypeEnum ProjectedCurveType
        {
            get
            {
                Shape2d shape = Shape();
                return shape.Kind == ModelCurveKind.Circle ? Curve2dTypeEnum.kCircleCurve2d
                    : shape.Kind == ModelCurveKind.Arc ? Curve2dTypeEnum.kCircularArcCurve2d
                    : Curve2dTypeEnum.kLineSegmentCurve2d;
            }
        }

        /// <summary>Where the curve starts on the sheet; null for a full circle.</summary>
        public Point2d StartPoint
        {
            get { return Shape().StartPoint; }
        }

        /// <summary>Where the curve ends on the sheet; null for a full circle.</summary>
        public Point2d EndPoint
        {
            get { return Shape().EndPoint; }
        }

        /// <summary>The point halfway along the curve (on a full circle: opposite its start, at 180°).</summary>
        public Point2d MidPoint
        {
            get { return Shape().Mid(); }
        }

        /// <summary>The centre of a circle or arc; null for a line.</summary>
        public Point2d CenterPoint
        {
            get
            {
                Shape2d shape = Shape();
                return shape.Kind == ModelCurveKind.Line ? null : new Point2d(shape.N[0], shape.N[1]);
            }
        }

        public Curve2dEvaluator Evaluator2D
        {
            get { return Shape().Geometry().Evaluator(); }
        }

        /// <summary>The pieces the curve is drawn in: one, as nothing is hidden.</summary>
        public DrawingCurveSegments Segments
        {
            get
            {
                if (_segment == null)
                {
                    _segment = new DrawingCurveSegment(this);
                }
                return new DrawingCurveSegments(_segment);
            }
        }

        /// <summary>False once the curve's segment was made invisible.</summary>
        internal bool Visible
        {
            get { return _segment == null || _segment.Visible; }
        }

        /// <summary>The curve on the sheet now; null when the view does not draw it.</summary>
        internal Shape2d TryShape()
        {
            return Shape2d.Project(_curve, _placement, Parent);
        }

        internal Shape2d Shape()
        {
            Shape2d shape = TryShape();
            if (shape == null)
            {
                throw new InvalidOperationException("The view no longer draws this curve.");
            }
            return shape;
        }
    }

    /// <summary>
    /// A curve on the sheet, cm: a line (N = x1 y1 x2 y2), a circle (N = cx cy r) or an arc (N = cx cy r start sweep,
    /// radians; sweep negative when it runs clockwise).
    /// </summary>
    internal sealed partial class Shape2d
    {
        internal ModelCurveKind Kind;
        internal double[] N;

        internal Point2d StartPoint
        {
            get
            {
                switch (Kind)
                {
                    case ModelCurveKind.Line: return new Point2d(N[0], N[1]);
                    case ModelCurveKind.Arc: return Polar(N[3]);
                    default: return null;
                }
            }
        }

        internal Point2d EndPoint
        {
            get
            {
                switch (Kind)
                {
                    case ModelCurveKind.Line: return new Point2d(N[2], N[3]);
                    case ModelCurveKind.Arc: return Polar(N[3] + N[4]);
                    default: return null;
                }
            }
        }

        internal Point2d Mid()
        {
            switch (Kind)
            {
                case ModelCurveKind.Line: return new Point2d((N[0] + N[2]) / 2, (N[1] + N[3]) / 2);
                case ModelCurveKind.Arc: return Polar(N[3] + N[4] / 2);
                default: return Polar(Math.PI);
            }
        }

        internal Point2d Polar(double angle)
        {
            return new Point2d(N[0] + N[2] * Math.Cos(angle), N[1] + N[2] * Math.Sin(angle));
        }

        /// <summary>The curve as a LineSegment2d, Circle2d or Arc2d.</summary>
        internal Geometry2d Geometry()
        {
            switch (Kind)
            {
                case ModelCurveKind.Line: return new Geometry2d(new LineSegment2d(N[0], N[1], N[2], N[3]));
                case ModelCurveKind.Circle: return new Geometry2d(new Circle2d(N[0], N[1], N[2]));
                default: return new Geometry2d(new Arc2d(N[0], N[1], N[2], N[3], N[4], true));
            }
        }

        /// <summary>
        /// Draws a model curve in a view: its points placed (by the occurrence's matrix), seen along the view's line of
        /// sight, measured from the middle of the model's box, turned and scaled, moved to the view's centre.
        /// </summary>
        internal static Shape2d Project(ModelCurve curve, Matrix placement, DrawingView view)
        {
            ViewFrame frame = view.Frame;
            Func<double[], double[]> place = p => placement == null ? p : placement.Apply(p[0], p[1], p[2], 1);
            Func<double[], double[]> turn = d => placement == null ? d : placement.Apply(d[0], d[1], d[2], 0);
            if (curve.Kind == ModelCurveKind.Line)
            {
                double[] a = frame.ToSheet(place(curve.A)), b = frame.ToSheet(place(curve.B));
                if (Math.Abs(a[0] - b[0]) < 1e-9 && Math.Abs(a[1] - b[1]) < 1e-9)
                {
                    return null;   // seen end-on
                }
                return new Shape2d { Kind = ModelCurveKind.Line, N = new[] { a[0], a[1], b[0], b[1] } };
            }

            double[] normal = Vec.Unit(turn(curve.Normal));
            double facing = Vec.Dot(normal, frame.Toward);
            double[] centre = frame.ToSheet(place(curve.A));
            double radius = curve.Radius * frame.Scale;
            // Where the in-plane axes U and V point on the sheet, each as long as the radius there.
            double[] u = frame.ToSheet(Vec.Scale(turn(curve.U), curve.Radius), false);
            double[] v = frame.ToSheet(Vec.Scale(turn(curve.V), curve.Radius), false);
            bool full = curve.Kind == ModelCurveKind.Circle;
            double start = full ? 0 : curve.Start, stop = full ? 2 * Math.PI : curve.Stop;

            if (Math.Abs(Math.Abs(facing) - 1) < 1e-6)
            {
                if (full)
                {
                    return new Shape2d { Kind = ModelCurveKind.Circle, N = new[] { centre[0], centre[1], radius } };
                }
                double startAngle = Math.Atan2(u[1] * Math.Cos(start) + v[1] * Math.Sin(start), u[0] * Math.Cos(start) + v[0] * Math.Sin(start));
                double sweep = (stop - start) * (facing > 0 ? 1 : -1);
                return new Shape2d { Kind = ModelCurveKind.Arc, N = new[] { centre[0], centre[1], radius, startAngle, sweep } };
            }
            if (Math.Abs(facing) < 1e-6)
            {
                // Edge-on: a line along the one direction the plane still shows.
                double[] along = u[0] * u[0] + u[1] * u[1] >= v[0] * v[0] + v[1] * v[1] ? u : v;
                double length = Math.Sqrt(along[0] * along[0] + along[1] * along[1]);
                double wx = along[0] / length, wy = along[1] / length;
                // Distance along w at angle t: cos t (u.w) + sin t (v.w), a cosine of t less its phase.
                double cu = u[0] * wx + u[1] * wy, cv = v[0] * wx + v[1] * wy;
                double phase = Math.Atan2(cv, cu);
                var candidates = new List<double> { start, stop };
                for (int k = -4; k <= 4; k++)
                {
                    double t = phase + k * Math.PI;
                    if (t > start && t < stop)
                    {
                        candidates.Add(t);
                    }
                }
                double low = double.MaxValue, high = double.MinValue;
                foreach (double t in candidates)
                {
                    double s = cu * Math.Cos(t) + cv * Math.Sin(t);
                    low = Math.Min(low, s);
                    high = Math.Max(high, s);
                }
                if (high - low < 1e-9)
                {
                    return null;
                }
                return new Shape2d
                {
                    Kind = ModelCurveKind.Line,
                    N = new[] { centre[0] + wx * low, centre[1] + wy * low, centre[0] + wx * high, centre[1] + wy * high }
                };
            }
            return null;   // at a slant: not drawn by the stand-in
        }
    }

    /// <summary>A 2D curve of any of the three kinds, with its evaluator.</summary>
    internal sealed partial class Geometry2d
    {
        internal Geometry2d(object curve)
        {
            Curve = curve;
        }

        internal object Curve { get; }

        internal Curve2dEvaluator Evaluator()
        {
            var line = Curve as LineSegment2d;
            if (line != null)
            {
                return line.Evaluator;
            }
            var circle = Curve as Circle2d;
            return circle != null ? circle.Evaluator : ((Arc2d)Curve).Evaluator;
        }
    }

    /// <summary>The curves of a view, 1-based.</summary>
    public partial class DrawingCurvesEnumerator : IEnumerable
    {
        private readonly List<DrawingCurve> _curves;

        internal DrawingCurvesEnumerator(List<DrawingCurve> curves)
        {
            _curves = curves;
        }

        public int Count
        {
            get { return _curves.Count; }
        }

        public DrawingCurve this[int index]
        {
            get { return Lists.Item(_curves, index, "curve"); }
        }

        public IEnumerator GetEnumerator()
        {
            return _curves.GetEnumerator();
        }
    }

    /// <summary>DrawingCurves[ViewModelObject]: the view's curves, all of them or those of one occurrence or edge.</summary>
    public partial class DrawingCurvesSelector
    {
        private readonly DrawingView _view;

        internal DrawingCurvesSelector(DrawingView view)
        {
            _view = view;
        }

        public DrawingCurvesEnumerator this[object ViewModelObject]
        {
            get { return _view.get_DrawingCurves(ViewModelObject); }
        }
    }

    /// <summary>The pieces a curve is drawn in, 1-based.</summary>
    public partial class DrawingCurveSegments : IEnumerable
    {
        private readonly List<DrawingCurveSegment> _segments;

        internal DrawingCurveSegments(DrawingCurveSegment segment)
        {
            _segments = new List<DrawingCurveSegment> { segment };
        }

        public int Count
        {
            get { return _segments.Count; }
        }

        public DrawingCurveSegment this[int index]
        {
            get { return Lists.Item(_segments, index, "segment"); }
        }

        public IEnumerator GetEnumerator()
        {
            return _segments.GetEnumerator();
        }
    }

    /// <summary>A drawn piece of a curve (the whole curve); making it invisible hides the curve on the sheet.</summary>
    public partial class DrawingCurveSegment
    {
        private readonly DrawingCurve _curve;
        private bool _visible = true;

        internal DrawingCurveSegment(DrawingCurve curve)
        {
            _curve = curve;
        }

        /// <summary>A LineSegment2d, Circle2d or Arc2d, on the sheet.</summary>
        public object Geometry
        {
            get { return _curve.Shape().Geometry().Curve; }
        }

        public Point2d StartPoint
        {
            get { return _curve.StartPoint; }
        }

        public Point2d EndPoint
        {
            get { return _curve.EndPoint; }
        }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                if (_visible != value)
                {
                    _visible = value;
                    _curve.Parent.Sheet.Drawing.MarkDirty();
                }
            }
        }
    }

    /// <summary>An edge of a part: a curve the part file lists (or one of the edges= count, which has no curve).</summary>
    public partial class Edge
    {
        internal Edge(ModelCurve curve, ComponentDefinition definition)
        {
            Curve = curve;
            Definition = definition;
        }

        internal ModelCurve Curve { get; }

        /// <summary>The part (or flat pattern's part) whose file lists the curve.</summary>
        internal ComponentDefinition Definition { get; }

        public CurveTypeEnum GeometryType
        {
            get
            {
                if (Curve == null)
                {
                    throw new InvalidOperationException("The file gives this edge by count only: it has no curve.");
                }
                return Curve.CurveType;
            }
        }

        /// <summary>The vertex at the start; null for a full circle.</summary>
        public Vertex StartVertex
        {
            get { return Curve == null || Curve.StartPoint == null ? null : new Vertex(Curve.StartPoint); }
        }

        /// <summary>The vertex at the end; null for a full circle.</summary>
        public Vertex StopVertex
        {
            get { return Curve == null || Curve.EndPoint == null ? null : new Vertex(Curve.EndPoint); }
        }

        /// <summary>The faces that meet at the edge, of those the stand-in knows: the bend's face an arc of a bend bounds.</summary>
        public Faces Faces
        {
            get
            {
                var faces = new List<Face>();
                var sheetMetal = Definition as SheetMetalComponentDefinition;
                if (sheetMetal != null && Curve != null)
                {
                    foreach (Bend bend in sheetMetal.Bends)
                    {
                        Face face = bend.FaceAt(Curve);
                        if (face != null)
                        {
                            faces.Add(face);
                        }
                    }
                }
                return new Faces(faces);
            }
        }
    }

    /// <summary>An edge of a part seen through an occurrence, in assembly space.</summary>
    public partial class EdgeProxy : Edge
    {
        internal EdgeProxy(Edge native, ComponentOccurrence occurrence)
            : base(native.Curve, native.Definition)
        {
            NativeObject = native;
            ContainingOccurrence = occurrence;
        }

        public Edge NativeObject { get; }

        public ComponentOccurrence ContainingOccurrence { get; }
    }

    /// <summary>A corner of a body: an end of an edge.</summary>
    public partial class Vertex
    {
        private readonly double[] _point;

        internal Vertex(double[] point)
        {
            _point = point;
        }

        public Point Point
        {
            get { return new Point(_point[0], _point[1], _point[2]); }
        }
    }

    /// <summary>A body's corners, 1-based.</summary>
    public partial class Vertices : IEnumerable
    {
        private readonly List<Vertex> _vertices;

        internal Vertices(List<Vertex> vertices)
        {
            _vertices = vertices;
        }

        public int Count
        {
            get { return _vertices.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return _vertices.GetEnumerator();
        }
    }

    /// <summary>The sizes of text on a sheet: 3.5 mm high unless a StyleOverride gives a FontSize, 0.6 of that a character.</summary>
    internal static partial class TextMetrics
    {
        internal const double Height = 0.35;

        /// <summary>The text without its tags (a Br tag is a line break).</summary>
        internal static string Plain(string formatted)
        {
            if (string.IsNullOrEmpty(formatted))
            {
                return string.Empty;
            }
            var text = new System.Text.StringBuilder();
            int i = 0;
            while (i < formatted.Length)
            {
                if (formatted[i] == '<')
                {
                    int close = formatted.IndexOf('>', i);
                    if (close < 0)
                    {
                        text.Append(formatted.Substring(i));
                        break;
                    }
                    string tag = formatted.Substring(i + 1, close - i - 1).Trim().TrimEnd('/').Trim();
                    if (string.Equals(tag, "Br", StringComparison.OrdinalIgnoreCase))
                    {
                        text.Append('\n');
                    }
                    i = close + 1;
                    continue;
                }
                text.Append(formatted[i]);
                i++;
            }
            return System.Net.WebUtility.HtmlDecode(text.ToString());
        }

        /// <summary>Width and height (cm) of a text.</summary>
        internal static double[] Size(string formatted)
        {
            double height = FontSize(formatted);
            string[] lines = Plain(formatted).Split('\n');
            int longest = 0;
            foreach (string line in lines)
            {
                longest = Math.Max(longest, line.Length);
            }
            return new[] { Math.Max(1, longest) * 0.6 * height, lines.Length * height };
        }

        /// <summary>The box of a text centred on a point.</summary>
        internal static Box2d Around(double x, double y, string formatted)
        {
            double[] size = Size(formatted);
            return new Box2d(x - size[0] / 2, y - size[1] / 2, x + size[0] / 2, y + size[1] / 2);
        }

        private static double FontSize(string formatted)
        {
            const string key = "FontSize='";
            int at = (formatted ?? string.Empty).IndexOf(key, StringComparison.OrdinalIgnoreCase);
            if (at >= 0)
            {
                int end = formatted.IndexOf('\'', at + key.Length);
                double size;
                if (end > at && double.TryParse(formatted.Substring(at + key.Length, end - at - key.Length).Replace(',', '.'),
                        NumberStyles.Float, CultureInfo.InvariantCulture, out size) && size > 0)
                {
                    return size;
                }
            }
            return Height;
        }
    }
}
