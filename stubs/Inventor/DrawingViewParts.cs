// Stand-in for Autodesk Inventor's API: what belongs to a drawing view besides its curves: how it maps the model to
// the sheet (its line of sight from a standard orientation or a camera, scale and turn), section views, labels,
// origin indicators and automated centerline settings (kept only).
using System;
using System.Collections.Generic;

namespace Inventor
{
    /// <summary>
    /// How a view maps model points (cm) to the sheet: along its line of sight (Toward points at the viewer), measured
    /// from the middle of the model's box along Right and Up, turned by the rotation, scaled, moved to the view's centre.
    /// </summary>
    internal sealed partial class ViewFrame
    {
        internal ViewFrame(double[] toward, double[] up, double[] centre, double scale, double rotation, double x, double y)
        {
            Toward = toward;
            Up = up;
            Right = Vec.Cross(up, toward);
            Centre = centre;
            Scale = scale;
            Rotation = rotation;
            X = x;
            Y = y;
        }

        internal double[] Toward { get; }
        internal double[] Up { get; }
        internal double[] Right { get; }
        internal double[] Centre { get; }
        internal double Scale { get; }
        internal double Rotation { get; }
        internal double X { get; }
        internal double Y { get; }

        /// <summary>The model direction the view shows to the sheet's right, its turn included.</summary>
        internal double[] ShownRight
        {
            get { return Vec.Sub(Vec.Scale(Right, Math.Cos(Rotation)), Vec.Scale(Up, Math.Sin(Rotation))); }
        }

        /// <summary>The model direction the view shows towards the sheet's top, its turn included.</summary>
        internal double[] ShownUp
        {
            get { return Vec.Add(Vec.Scale(Right, Math.Sin(Rotation)), Vec.Scale(Up, Math.Cos(Rotation))); }
        }

        /// <summary>A model point on the sheet; with point false, a model direction (no move) on the sheet.</summary>
        internal double[] ToSheet(double[] p, bool point = true)
        {
            double[] d = point ? Vec.Sub(p, Centre) : p;
            double x = Vec.Dot(d, Right), y = Vec.Dot(d, Up);
            double c = Math.Cos(Rotation), s = Math.Sin(Rotation);
            double xr = (x * c - y * s) * Scale, yr = (x * s + y * c) * Scale;
            return point ? new[] { X + xr, Y + yr } : new[] { xr, yr };
        }

        /// <summary>A sheet point in the view's own unturned, unscaled terms (cm of model, from the view's centre).</summary>
        internal double[] ToLocal(double sheetX, double sheetY)
        {
            double x = (sheetX - X) / Scale, y = (sheetY - Y) / Scale;
            double c = Math.Cos(-Rotation), s = Math.Sin(-Rotation);
            return new[] { x * c - y * s, x * s + y * c };
        }

        /// <summary>Back from the view's own terms to the sheet.</summary>
        internal Point2d FromLocal(double[] local)
        {
            double c = Math.Cos(Rotation), s = Math.Sin(Rotation);
            return new Point2d(X + (local[0] * c - local[1] * s) * Scale, Y + (local[0] * s + local[1] * c) * Scale);
        }
    }

    /// <summary>A section view: a view across a cut line drawn in a sketch on its parent.</summary>
    public partial class SectionDrawingView : DrawingView
    {
        internal SectionDrawingView(Sheet sheet, string id, FileLink link, string name, DrawingSketch cut)
            : base(sheet, id, link, name, DrawingViewTypeEnum.kSectionDrawingViewType)
        {
            Cut = cut;
            FullSectionDepth = true;
        }

        /// <summary>The sketch holding the cut line.</summary>
        internal DrawingSketch Cut { get; set; }

        /// <summary>Whether the section stays aligned with its parent.</summary>
        public bool Aligned { get; set; } = true;

        public bool FullSectionDepth { get; set; }

        /// <summary>How deep the section looks when not full depth, cm.</summary>
        public double SectionDepth { get; set; }

        /// <summary>Looks at the cut from the other side.</summary>
        public void ReverseDirection()
        {
            LoadOrientation(Vec.Scale(Toward, -1), Up);
            Sheet.Drawing.MarkDirty();
        }
    }

    /// <summary>A view's label: its name, centred on a position below the view unless moved.</summary>
    public partial class DrawingViewLabel
    {
        private readonly DrawingView _view;

        internal DrawingViewLabel(DrawingView view)
        {
            _view = view;
        }

        /// <summary>The label's centre on the sheet, cm (a copy: set it to move the label).</summary>
        public Point2d Position
        {
            get { return _view.LabelPosition; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                _view.LabelPosition = value;
            }
        }

        public Box2d RangeBox
        {
            get
            {
                Point2d p = _view.LabelPosition;
                return TextMetrics.Around(p.X, p.Y, _view.Name);
            }
        }
    }

    /// <summary>The point of a view that hole tables measure from: an intent, moved by RelativeX and RelativeY (model cm).</summary>
    public partial class OriginIndicator
    {
        private readonly DrawingView _view;
        private GeometryIntent _intent;
        private double _x;
        private double _y;

        internal OriginIndicator(DrawingView view, GeometryIntent intent)
        {
            _view = view;
            _intent = intent;
        }

        public GeometryIntent Intent
        {
            get { return _intent; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                _intent = value;
                _view.Sheet.Drawing.MarkDirty();
            }
        }

        public double RelativeX
        {
            get { return _x; }
            set
            {
                _x = value;
                _view.Sheet.Drawing.MarkDirty();
            }
        }

        public double RelativeY
        {
            get { return _y; }
            set
            {
                _y = value;
                _view.Sheet.Drawing.MarkDirty();
            }
        }

        public void Delete()
        {
            if (ReferenceEquals(_view.OriginIndicator, this))
            {
                _view.OriginIndicator = null;
                _view.Sheet.Drawing.MarkDirty();
            }
        }

        /// <summary>The origin on the sheet: the intent's point moved by the relative offset (at the view's scale).</summary>
        internal Point2d OnSheet()
        {
            Point2d p = _intent.ReferencePoint();
            return new Point2d(p.X + _x * _view.Scale, p.Y + _y * _view.Scale);
        }

        internal void Load(double x, double y)
        {
            _x = x;
            _y = y;
        }
    }

    /// <summary>Which features a view's automated centerlines go on (kept; the stand-in draws none from them).</summary>
    public partial class AutomatedCenterlineSettings
    {
        public bool ApplyToCylinders { get; set; }
        public bool ApplyToRevolutions { get; set; }
        public bool ApplyToHoles { get; set; }
        public bool ApplyToFillets { get; set; }
        public bool ApplyToPunches { get; set; }
        public bool ApplyToBends { get; set; }
        public bool ApplyToCircularPatterns { get; set; }
        public bool ApplyToRectangularPatterns { get; set; }
        public bool ApplyToSketches { get; set; }
        public bool ApplyToWorkFeatures { get; set; }
        public bool ProjectionParallelAxis { get; set; }
        public bool ProjectionNormalAxis { get; set; }

        internal AutomatedCenterlineSettings Copy()
        {
            return (AutomatedCenterlineSettings)MemberwiseClone();
        }
    }

    /// <summary>The standard orientations: the direction towards the viewer and up, in model space.</summary>
    internal static partial class Orientations
    {
        private static readonly double Third = 1 / Math.Sqrt(3);

        internal static bool TryGet(ViewOrientationTypeEnum orientation, out double[] toward, out double[] up)
        {
            up = new double[] { 0, 1, 0 };
            switch (orientation)
            {
                case ViewOrientationTypeEnum.kDefaultViewOrientation:
                case ViewOrientationTypeEnum.kFrontViewOrientation: toward = new double[] { 0, 0, 1 }; return true;
                case ViewOrientationTypeEnum.kBackViewOrientation: toward = new double[] { 0, 0, -1 }; return true;
                case ViewOrientationTypeEnum.kRightViewOrientation: toward = new double[] { 1, 0, 0 }; return true;
                case ViewOrientationTypeEnum.kLeftViewOrientation: toward = new double[] { -1, 0, 0 }; return true;
                case ViewOrientationTypeEnum.kTopViewOrientation: toward = new double[] { 0, 1, 0 }; up = new double[] { 0, 0, -1 }; return true;
                case ViewOrientationTypeEnum.kBottomViewOrientation: toward = new double[] { 0, -1, 0 }; up = new double[] { 0, 0, 1 }; return true;
                case ViewOrientationTypeEnum.kIsoTopRightViewOrientation: toward = Iso(1, 1); break;
                case ViewOrientationTypeEnum.kIsoTopLeftViewOrientation: toward = Iso(-1, 1); break;
                case ViewOrientationTypeEnum.kIsoBottomRightViewOrientation: toward = Iso(1, -1); break;
                case ViewOrientationTypeEnum.kIsoBottomLeftViewOrientation: toward = Iso(-1, -1); break;
                default: toward = null; return false;
            }
            up = Vec.Unit(Vec.Sub(up, Vec.Scale(toward, Vec.Dot(up, toward))));
            return true;
        }

        private static double[] Iso(int x, int y)
        {
            return new[] { x * Third, y * Third, Third };
        }

        /// <summary>The standard orientation a frame matches; kArbitraryViewOrientation when none.</summary>
        internal static ViewOrientationTypeEnum NameOf(double[] toward, double[] up)
        {
            foreach (ViewOrientationTypeEnum name in Named)
            {
                double[] t, u;
                TryGet(name, out t, out u);
                if (Vec.Dot(t, toward) > 1 - 1e-9 && Vec.Dot(u, up) > 1 - 1e-9)
                {
                    return name;
                }
            }
            return ViewOrientationTypeEnum.kArbitraryViewOrientation;
        }

        internal static readonly ViewOrientationTypeEnum[] Named =
        {
            ViewOrientationTypeEnum.kFrontViewOrientation, ViewOrientationTypeEnum.kBackViewOrientation,
            ViewOrientationTypeEnum.kTopViewOrientation, ViewOrientationTypeEnum.kBottomViewOrientation,
            ViewOrientationTypeEnum.kLeftViewOrientation, ViewOrientationTypeEnum.kRightViewOrientation,
            ViewOrientationTypeEnum.kIsoTopRightViewOrientation, ViewOrientationTypeEnum.kIsoTopLeftViewOrientation,
            ViewOrientationTypeEnum.kIsoBottomRightViewOrientation, ViewOrientationTypeEnum.kIsoBottomLeftViewOrientation
        };

        /// <summary>The word the file uses for a standard orientation ("front", "iso-top-right" ...).</summary>
        internal static string Word(ViewOrientationTypeEnum orientation)
        {
            string name = orientation.ToString();
            name = name.Substring(1, name.Length - "ViewOrientation".Length - 1);
            var text = new System.Text.StringBuilder();
            foreach (char c in name)
            {
                if (char.IsUpper(c) && text.Length > 0)
                {
                    text.Append('-');
                }
                text.Append(char.ToLowerInvariant(c));
            }
            return text.ToString();
        }

        /// <summary>
        /// The line of sight a camera gives: a Camera, or a NameValueMap with Eye and Target (Points or x y z
        /// arrays) and UpVector (a UnitVector, Vector or x y z array; when missing, model Y laid across the line).
        /// </summary>
        internal static void FromCamera(object camera, out double[] toward, out double[] up)
        {
            double[] eye, target, upward = null;
            var given = camera as Camera;
            var map = camera as NameValueMap;
            if (given != null)
            {
                Point e = given.Eye, t = given.Target;
                UnitVector u = given.UpVector;
                eye = new[] { e.X, e.Y, e.Z };
                target = new[] { t.X, t.Y, t.Z };
                upward = new[] { u.X, u.Y, u.Z };
            }
            else if (map != null && map.Has("Eye") && map.Has("Target"))
            {
                eye = Triple(map.get_Value("Eye"));
                target = Triple(map.get_Value("Target"));
                if (map.Has("UpVector"))
                {
                    upward = Triple(map.get_Value("UpVector"));
                }
            }
            else
            {
                throw new System.Runtime.InteropServices.COMException(
                    "An arbitrary view needs a camera: a Camera, or a NameValueMap with Eye, Target and UpVector.", unchecked((int)0x80070057));
            }
            double[] line = Vec.Sub(eye, target);
            if (eye == null || target == null || Vec.Length(line) < 1e-12)
            {
                throw new System.Runtime.InteropServices.COMException("The camera's eye and target coincide.", unchecked((int)0x80070057));
            }
            toward = Vec.Unit(line);
            upward = upward ?? new double[] { 0, 1, 0 };
            double[] across = Vec.Sub(upward, Vec.Scale(toward, Vec.Dot(upward, toward)));
            if (Vec.Length(across) < 1e-9)
            {
                across = Vec.Sub(new double[] { 0, 0, 1 }, Vec.Scale(toward, toward[2]));
            }
            up = Vec.Unit(across);
        }

        private static double[] Triple(object value)
        {
            var point = value as Point;
            if (point != null) return new[] { point.X, point.Y, point.Z };
            var vector = value as Vector;
            if (vector != null) return new[] { vector.X, vector.Y, vector.Z };
            var unit = value as UnitVector;
            if (unit != null) return new[] { unit.X, unit.Y, unit.Z };
            var numbers = value as double[];
            if (numbers != null && numbers.Length == 3) return (double[])numbers.Clone();
            throw new System.Runtime.InteropServices.COMException("A camera entry is a Point, a vector or three numbers.", unchecked((int)0x80070057));
        }
    }
}
