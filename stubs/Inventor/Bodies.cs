// Stand-in for Autodesk Inventor's API: boxes, solid bodies, faces, mass properties, materials, work planes
// and axes. Nothing is modelled: a body holds what the document file lists (volume, face and edge counts, its
// range box), work planes are the three origin planes and the ones the file lists. Lengths are in cm.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Inventor
{
    /// <summary>An axis-aligned box, in cm.</summary>
    public partial class Box
    {
        internal Box(double[] min, double[] max)
        {
            Min = (double[])min.Clone();
            Max = (double[])max.Clone();
        }

        internal double[] Min { get; }
        internal double[] Max { get; }

        public Point MinPoint
        {
            get { return new Point(Min[0], Min[1], Min[2]); }
        }

        public Point MaxPoint
        {
            get { return new Point(Max[0], Max[1], Max[2]); }
        }

        internal Box Union(double[] min, double[] max)
        {
            var low = new double[3];
            var high = new double[3];
            for (int i = 0; i < 3; i++)
            {
                low[i] = Math.Min(Min[i], min[i]);
                high[i] = Math.Max(Max[i], max[i]);
            }
            return new Box(low, high);
        }

        /// <summary>The box around this box's corners moved by the matrix.</summary>
        internal Box Transformed(Matrix matrix)
        {
            double[] low = { double.MaxValue, double.MaxValue, double.MaxValue };
            double[] high = { double.MinValue, double.MinValue, double.MinValue };
            for (int corner = 0; corner < 8; corner++)
            {
                double[] p = matrix.Apply(
                    (corner & 1) == 0 ? Min[0] : Max[0],
                    (corner & 2) == 0 ? Min[1] : Max[1],
                    (corner & 4) == 0 ? Min[2] : Max[2], 1);
                for (int i = 0; i < 3; i++)
                {
                    low[i] = Math.Min(low[i], p[i]);
                    high[i] = Math.Max(high[i], p[i]);
                }
            }
            return new Box(low, high);
        }
    }

    /// <summary>A box of any orientation: a corner and three edge vectors (the stand-in gives the range box's).</summary>
    public partial class OrientedBox
    {
        internal OrientedBox(Box box)
        {
            CornerPoint = box.MinPoint;
            DirectionOne = new Vector(box.Max[0] - box.Min[0], 0, 0);
            DirectionTwo = new Vector(0, box.Max[1] - box.Min[1], 0);
            DirectionThree = new Vector(0, 0, box.Max[2] - box.Min[2]);
        }

        public Point CornerPoint { get; }
        public Vector DirectionOne { get; }
        public Vector DirectionTwo { get; }
        public Vector DirectionThree { get; }
    }

    /// <summary>A box in a 2D space (a sketch), in cm.</summary>
    public partial class Box2d
    {
        internal Box2d(double minX, double minY, double maxX, double maxY)
        {
            MinPoint = new Point2d(Math.Min(minX, maxX), Math.Min(minY, maxY));
            MaxPoint = new Point2d(Math.Max(minX, maxX), Math.Max(minY, maxY));
        }

        public Point2d MinPoint { get; }
        public Point2d MaxPoint { get; }
    }

    /// <summary>What the file says about a part's solid: range (cm), volume (cm³), area (cm²), mass, counts.</summary>
    internal sealed partial class SolidData
    {
        internal double[] Min { get; set; }
        internal double[] Max { get; set; }
        internal double VolumeCm3 { get; set; }
        internal double AreaCm2 { get; set; }
        internal double? MassKg { get; set; }
        internal double[] Centre { get; set; }
        internal int Bodies { get; set; } = 1;
        internal int Faces { get; set; }
        internal int Edges { get; set; }

        internal double[] CentreOfMass()
        {
            if (Centre != null)
            {
                return (double[])Centre.Clone();
            }
            if (Min != null)
            {
                return new[] { (Min[0] + Max[0]) / 2, (Min[1] + Max[1]) / 2, (Min[2] + Max[2]) / 2 };
            }
            return new double[3];
        }

        /// <summary>The solid mirrored about an origin plane (axis 0: YZ, 1: XZ, 2: XY), or a plain copy for axis -1.</summary>
        internal SolidData Mirrored(int axis)
        {
            var copy = (SolidData)MemberwiseClone();
            copy.Min = Min == null ? null : (double[])Min.Clone();
            copy.Max = Max == null ? null : (double[])Max.Clone();
            copy.Centre = Centre == null ? null : (double[])Centre.Clone();
            if (axis >= 0)
            {
                if (copy.Min != null)
                {
                    double low = -Max[axis];
                    copy.Max[axis] = -Min[axis];
                    copy.Min[axis] = low;
                }
                if (copy.Centre != null)
                {
                    copy.Centre[axis] = -Centre[axis];
                }
            }
            return copy;
        }
    }

    /// <summary>A part's solid bodies, 1-based.</summary>
    public partial class SurfaceBodies : IEnumerable
    {
        private readonly List<SurfaceBody> _bodies;

        internal SurfaceBodies(List<SurfaceBody> bodies)
        {
            _bodies = bodies;
        }

        public int Count
        {
            get { return _bodies.Count; }
        }

        public SurfaceBody this[int index]
        {
            get { return Lists.Item(_bodies, index, "body"); }
        }

        public IEnumerator GetEnumerator()
        {
            return _bodies.GetEnumerator();
        }
    }

    /// <summary>One solid body. The first body of a solid carries its volume, faces and edges; further ones (bodies=) are empty.</summary>
    public partial class SurfaceBody
    {
        private readonly SolidData _solid;
        private readonly bool _primary;

        internal SurfaceBody(ComponentDefinition definition, SolidData solid, bool primary)
        {
            _solid = solid;
            _primary = primary;
            Volume = new BodyVolume(primary ? solid.VolumeCm3 : 0);
            var faces = new List<Face>();
            var edges = new List<Edge>();
            if (primary)
            {
                for (int i = 1; i <= solid.Faces; i++)
                {
                    faces.Add(new Face(definition, i));
                }
                for (int i = 1; i <= solid.Edges; i++)
                {
                    edges.Add(new Edge());
                }
            }
            Faces = new Faces(faces);
            Edges = new Edges(edges);
        }

        /// <summary>The volume in cm³: Volume[tolerance].</summary>
        public BodyVolume Volume { get; }

        public Faces Faces { get; }

        public Edges Edges { get; }

        public bool IsSolid
        {
            get { return true; }
        }

        /// <summary>The box around the body, cm (the solid's range box; a further body of a solid has none).</summary>
        public Box RangeBox
        {
            get
            {
                return _primary && _solid.Min != null ? new Box(_solid.Min, _solid.Max) : new Box(new double[3], new double[3]);
            }
        }

        /// <summary>The body's corners: none, as the stand-in keeps no topology.</summary>
        public Vertices Vertices
        {
            get { return new Vertices(new List<Vertex>()); }
        }

        /// <summary>Whether a point (x y z, cm) lies in the body: the stand-in answers by the body's range box.</summary>
        public PointContainmentEnum get_IsPointInside(ref double[] Point, bool Tolerant = true)
        {
            if (Point == null || Point.Length < 3)
            {
                throw new ArgumentException("A point is three numbers.", "Point");
            }
            Box box = RangeBox;
            for (int i = 0; i < 3; i++)
            {
                if (Point[i] < box.Min[i] || Point[i] > box.Max[i])
                {
                    return PointContainmentEnum.kPointOutside;
                }
            }
            return PointContainmentEnum.kPointInside;
        }
    }

    public enum PointContainmentEnum
    {
        kPointInside,
        kPointOutside
    }

    /// <summary>A body's volume, read with a tolerance argument: Volume[tolerance] (cm³).</summary>
    public partial class BodyVolume
    {
        private readonly double _cubicCentimetres;

        internal BodyVolume(double cubicCentimetres)
        {
            _cubicCentimetres = cubicCentimetres;
        }

        public double this[double Tolerance]
        {
            get { return _cubicCentimetres; }
        }
    }

    /// <summary>A body's faces, 1-based.</summary>
    public partial class Faces : IEnumerable
    {
        private readonly List<Face> _faces;

        internal Faces(List<Face> faces)
        {
            _faces = faces;
        }

        public int Count
        {
            get { return _faces.Count; }
        }

        public Face this[int index]
        {
            get { return Lists.Item(_faces, index, "face"); }
        }

        public IEnumerator GetEnumerator()
        {
            return _faces.GetEnumerator();
        }
    }

    /// <summary>One face of a part's first body, known only by its number (the file gives the count).</summary>
    public partial class Face
    {
        internal Face(ComponentDefinition definition, int index)
        {
            Definition = definition;
            Index = index;
        }

        internal ComponentDefinition Definition { get; }

        internal int Index { get; }
    }

    /// <summary>A face seen through an occurrence, in assembly space.</summary>
    public partial class FaceProxy : Face
    {
        internal FaceProxy(Face native, ComponentOccurrence occurrence)
            : base(native.Definition, native.Index)
        {
            NativeObject = native;
            ContainingOccurrence = occurrence;
        }

        public Face NativeObject { get; }

        public ComponentOccurrence ContainingOccurrence { get; }
    }

    /// <summary>A body's edges, 1-based.</summary>
    public partial class Edges : IEnumerable
    {
        private readonly List<Edge> _edges;

        internal Edges(List<Edge> edges)
        {
            _edges = edges;
        }

        public int Count
        {
            get { return _edges.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return _edges.GetEnumerator();
        }
    }

    public partial class Edge
    {
        internal Edge() { }
    }

    public enum MassPropertiesAccuracyEnum
    {
        kMediumMassPropertiesAccuracy,
        kVeryHighMassPropertiesAccuracy
    }

    /// <summary>Mass (kg), volume (cm³), area (cm²) and centre of mass (cm) of a part or an assembly.</summary>
    public partial class MassProperties
    {
        private readonly double[] _centre;

        internal MassProperties(double mass, double volume, double area, double[] centre)
        {
            Mass = mass;
            Volume = volume;
            Area = area;
            _centre = centre;
            Accuracy = MassPropertiesAccuracyEnum.kMediumMassPropertiesAccuracy;
        }

        public double Mass { get; }
        public double Volume { get; }
        public double Area { get; }

        public Point CenterOfMass
        {
            get { return new Point(_centre[0], _centre[1], _centre[2]); }
        }

        /// <summary>The numbers come from the file, so the accuracy changes nothing.</summary>
        public MassPropertiesAccuracyEnum Accuracy { get; set; }
    }

    /// <summary>A part's material: its name and density.</summary>
    public partial class Material
    {
        internal Material(string name, double densityGramsPerCm3)
        {
            Name = name;
            DensityGramsPerCm3 = densityGramsPerCm3;
        }

        public string Name { get; }

        public string InternalName
        {
            get { return Name; }
        }

        /// <summary>Density in Inventor's internal unit, kg/cm³ (0 when the file gives none and the name is not a common one).</summary>
        public double Density
        {
            get { return DensityGramsPerCm3 / 1000.0; }
        }

        internal double DensityGramsPerCm3 { get; }

        /// <summary>The density (g/cm³) of a few common materials, 0 for any other name.</summary>
        internal static double KnownDensity(string name)
        {
            string lower = (name ?? string.Empty).ToLowerInvariant();
            if (lower.Contains("stainless")) return 8.0;
            if (lower.Contains("steel")) return 7.85;
            if (lower.Contains("alumin")) return 2.7;
            if (lower.Contains("copper")) return 8.96;
            if (lower.Contains("brass")) return 8.47;
            if (lower.Contains("generic")) return 1.0;
            return 0;
        }
    }

    /// <summary>One overlap the assembly file lists.</summary>
    internal sealed partial class InterferenceEntry
    {
        internal string Id { get; set; }
        internal string One { get; set; }
        internal string Two { get; set; }
        internal double VolumeCm3 { get; set; }
    }

    public partial class InterferenceResults : IEnumerable
    {
        private readonly List<InterferenceResult> _results;

        internal InterferenceResults(List<InterferenceResult> results)
        {
            _results = results;
        }

        public int Count
        {
            get { return _results.Count; }
        }

        public InterferenceResult this[int index]
        {
            get { return Lists.Item(_results, index, "interference"); }
        }

        public IEnumerator GetEnumerator()
        {
            return _results.GetEnumerator();
        }
    }

    public partial class InterferenceResult
    {
        internal InterferenceResult(ComponentOccurrence one, ComponentOccurrence two, double volume)
        {
            OccurrenceOne = one;
            OccurrenceTwo = two;
            Volume = volume;
        }

        public ComponentOccurrence OccurrenceOne { get; }
        public ComponentOccurrence OccurrenceTwo { get; }

        /// <summary>The overlapping volume, cm³.</summary>
        public double Volume { get; }
    }

    /// <summary>An infinite plane: a point on it and its normal.</summary>
    public partial class Plane
    {
        internal Plane(Point rootPoint, UnitVector normal)
        {
            RootPoint = rootPoint;
            Normal = normal;
        }

        public Point RootPoint { get; }
        public UnitVector Normal { get; }
    }

    /// <summary>A definition's work planes, 1-based, found by position or name: YZ, XZ and XY Plane first.</summary>
    public partial class WorkPlanes : OneBasedList<WorkPlane>
    {
        internal WorkPlanes(ComponentDefinition definition)
        {
            Items.Add(new WorkPlane(definition, "YZ Plane", new double[] { 1, 0, 0 }, new double[3], true));
            Items.Add(new WorkPlane(definition, "XZ Plane", new double[] { 0, 1, 0 }, new double[3], true));
            Items.Add(new WorkPlane(definition, "XY Plane", new double[] { 0, 0, 1 }, new double[3], true));
        }

        public WorkPlane this[object Index]
        {
            get
            {
                if (Index is int)
                {
                    return Lists.Item(Items, (int)Index, "work plane");
                }
                string name = Convert.ToString(Index);
                WorkPlane plane = Find(name);
                if (plane == null)
                {
                    throw new ArgumentException("No work plane named '" + name + "'.", "Index");
                }
                return plane;
            }
        }

        internal WorkPlane Find(string name)
        {
            return Items.Find(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// What a work plane and a work axis share: a name, a point, whether it is one of the origin's, and the size it is
    /// displayed at (set, else a default around its point).
    /// </summary>
    public abstract partial class WorkFeature
    {
        private readonly double[] _root;
        private double[] _sizeMin;
        private double[] _sizeMax;
        private bool _autoResize = true;

        internal WorkFeature(ComponentDefinition definition, string name, double[] root, bool origin)
        {
            Definition = definition;
            Name = name;
            _root = root;
            IsCoordinateSystemElement = origin;
        }

        internal ComponentDefinition Definition { get; }

        public string Name { get; }

        /// <summary>True for the three origin planes or axes.</summary>
        public bool IsCoordinateSystemElement { get; }

        internal double[] RootValues
        {
            get { return _root; }
        }

        /// <summary>Whether the displayed size follows the model.</summary>
        public virtual bool AutoResize
        {
            get { return _autoResize; }
            set
            {
                _autoResize = value;
                Definition.OwnerDocument.MarkDirty();
            }
        }

        /// <summary>
        /// The corners of a plane or the ends of an axis as displayed (until set: a 10 cm square, a 10 cm length, around
        /// its point).
        /// </summary>
        public virtual void GetSize(out Point MinPoint, out Point MaxPoint)
        {
            double[] min, max;
            Size(out min, out max);
            MinPoint = new Point(min[0], min[1], min[2]);
            MaxPoint = new Point(max[0], max[1], max[2]);
        }

        public virtual void SetSize(Point MinPoint, Point MaxPoint)
        {
            if (MinPoint == null || MaxPoint == null)
            {
                throw new ArgumentNullException(MinPoint == null ? "MinPoint" : "MaxPoint");
            }
            _sizeMin = new[] { MinPoint.X, MinPoint.Y, MinPoint.Z };
            _sizeMax = new[] { MaxPoint.X, MaxPoint.Y, MaxPoint.Z };
            Definition.OwnerDocument.MarkDirty();
        }

        /// <summary>Whether the size was set (then it is written to the file).</summary>
        internal bool SizeSet
        {
            get { return _sizeMin != null; }
        }

        internal void Size(out double[] min, out double[] max)
        {
            if (_sizeMin != null)
            {
                min = (double[])_sizeMin.Clone();
                max = (double[])_sizeMax.Clone();
                return;
            }
            double[] along = DefaultHalfSize();
            min = new double[3];
            max = new double[3];
            for (int i = 0; i < 3; i++)
            {
                min[i] = _root[i] - along[i];
                max[i] = _root[i] + along[i];
            }
        }

        /// <summary>How far the displayed size reaches from the point along X, Y and Z until it is set.</summary>
        internal abstract double[] DefaultHalfSize();

        internal void LoadSize(double[] min, double[] max, bool autoResize)
        {
            _sizeMin = min;
            _sizeMax = max;
            _autoResize = autoResize;
        }

        internal void LoadAutoResize(bool autoResize)
        {
            _autoResize = autoResize;
        }
    }

    /// <summary>A work plane: an origin plane or one the file lists (workplane.&lt;name&gt;=normal|point).</summary>
    public partial class WorkPlane : WorkFeature
    {
        private readonly double[] _normal;

        internal WorkPlane(ComponentDefinition definition, string name, double[] normal, double[] root, bool origin)
            : base(definition, name, root, origin)
        {
            _normal = normal;
        }

        public virtual Plane Plane
        {
            get { return new Plane(new Point(RootValues[0], RootValues[1], RootValues[2]), new UnitVector(_normal[0], _normal[1], _normal[2])); }
        }

        internal double[] NormalVector
        {
            get { return _normal; }
        }

        /// <summary>A 10 cm square in the plane (flat along the axis the plane is normal to).</summary>
        internal override double[] DefaultHalfSize()
        {
            var along = new double[3];
            for (int i = 0; i < 3; i++)
            {
                along[i] = Math.Abs(_normal[i]) > 0.999 ? 0 : 5;
            }
            return along;
        }
    }

    /// <summary>A work plane seen through an occurrence, in assembly space.</summary>
    public partial class WorkPlaneProxy : WorkPlane
    {
        internal WorkPlaneProxy(WorkPlane native, ComponentOccurrence occurrence)
            : base(native.Definition, native.Name, native.NormalVector, native.RootValues, native.IsCoordinateSystemElement)
        {
            NativeObject = native;
            ContainingOccurrence = occurrence;
        }

        public WorkPlane NativeObject { get; }

        public ComponentOccurrence ContainingOccurrence { get; }

        /// <summary>The plane moved by the occurrence's position.</summary>
        public override Plane Plane
        {
            get
            {
                Plane own = NativeObject.Plane;
                Matrix placement = ContainingOccurrence.Transformation;
                Point root = own.RootPoint;
                root.TransformBy(placement);
                var normal = new Vector(own.Normal.X, own.Normal.Y, own.Normal.Z);
                normal.TransformBy(placement);
                return new Plane(root, normal.AsUnitVector());
            }
        }

        public override bool AutoResize
        {
            get { return NativeObject.AutoResize; }
            set { NativeObject.AutoResize = value; }
        }

        public override void GetSize(out Point MinPoint, out Point MaxPoint)
        {
            NativeObject.GetSize(out MinPoint, out MaxPoint);
        }

        public override void SetSize(Point MinPoint, Point MaxPoint)
        {
            NativeObject.SetSize(MinPoint, MaxPoint);
        }
    }

    /// <summary>A definition's work axes, 1-based: X, Y and Z Axis first.</summary>
    public partial class WorkAxes : OneBasedList<WorkAxis>
    {
        internal WorkAxes(ComponentDefinition definition)
        {
            Items.Add(new WorkAxis(definition, "X Axis", new double[] { 1, 0, 0 }, new double[3], true));
            Items.Add(new WorkAxis(definition, "Y Axis", new double[] { 0, 1, 0 }, new double[3], true));
            Items.Add(new WorkAxis(definition, "Z Axis", new double[] { 0, 0, 1 }, new double[3], true));
        }

        public WorkAxis this[int index]
        {
            get { return Lists.Item(Items, index, "work axis"); }
        }

        internal WorkAxis Find(string name)
        {
            return Items.Find(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>A work axis: an origin axis or one the file lists (workaxis.&lt;name&gt;=direction|point).</summary>
    public partial class WorkAxis : WorkFeature
    {
        private readonly double[] _direction;

        internal WorkAxis(ComponentDefinition definition, string name, double[] direction, double[] root, bool origin)
            : base(definition, name, root, origin)
        {
            _direction = direction;
        }

        internal double[] Direction
        {
            get { return _direction; }
        }

        /// <summary>10 cm along the direction.</summary>
        internal override double[] DefaultHalfSize()
        {
            double length = Math.Sqrt(_direction[0] * _direction[0] + _direction[1] * _direction[1] + _direction[2] * _direction[2]);
            var along = new double[3];
            for (int i = 0; i < 3; i++)
            {
                along[i] = length > 0 ? 5 * _direction[i] / length : 0;
            }
            return along;
        }
    }
}
