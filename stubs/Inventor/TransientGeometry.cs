// Stand-in for Autodesk Inventor's API: transient geometry (points, vectors, matrices) with real math.
using System;

namespace Inventor
{
    /// <summary>Makes geometry objects that belong to no document.</summary>
    public partial class TransientGeometry
    {
        internal TransientGeometry() { }

        public Point CreatePoint(double XCoord = 0, double YCoord = 0, double ZCoord = 0)
        {
            return new Point(XCoord, YCoord, ZCoord);
        }

        public Vector CreateVector(double XCoord = 0, double YCoord = 0, double ZCoord = 0)
        {
            return new Vector(XCoord, YCoord, ZCoord);
        }

        /// <summary>A unit vector along the given direction (normalised).</summary>
        public UnitVector CreateUnitVector(double XCoord = 1, double YCoord = 0, double ZCoord = 0)
        {
            return new UnitVector(XCoord, YCoord, ZCoord);
        }

        /// <summary>An identity matrix.</summary>
        public Matrix CreateMatrix()
        {
            return new Matrix();
        }

        public Point2d CreatePoint2d(double XCoord = 0, double YCoord = 0)
        {
            return new Point2d(XCoord, YCoord);
        }

        /// <summary>An unbounded line through the point along the direction.</summary>
        public Line CreateLine(Point RootPoint, Vector Direction)
        {
            return new Line(RootPoint, Direction);
        }

        /// <summary>An unbounded 2D line through the point along the direction.</summary>
        public Line2d CreateLine2d(Point2d RootPoint, UnitVector2d Direction)
        {
            return new Line2d(RootPoint, Direction);
        }
    }

    public partial class Point
    {
        internal Point(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// X, Y and Z have private setters in this stub, so callers can change a point only through
        /// TransformBy or TranslateBy, unlike Inventor's Point, whose coordinates can be set
        /// directly.
        /// </summary>
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }

        /// <summary>Moves the point by the matrix (rotation and translation).</summary>
        public void TransformBy(Matrix Matrix)
        {
            double[] p = Matrix.Apply(X, Y, Z, 1);
            X = p[0];
            Y = p[1];
            Z = p[2];
        }

        public Point Copy()
        {
            return new Point(X, Y, Z);
        }

        public void TranslateBy(Vector Vector)
        {
            X += Vector.X;
            Y += Vector.Y;
            Z += Vector.Z;
        }

        public double DistanceTo(Point Point)
        {
            return Math.Sqrt((Point.X - X) * (Point.X - X) + (Point.Y - Y) * (Point.Y - Y) + (Point.Z - Z) * (Point.Z - Z));
        }

        /// <summary>The vector from this point to the other.</summary>
        public Vector VectorTo(Point Point)
        {
            return new Vector(Point.X - X, Point.Y - Y, Point.Z - Z);
        }
    }

    /// <summary>A point in a 2D space (a position on a sheet or in a sketch); the stand-in hands out copies.</summary>
    public partial class Point2d
    {
        internal Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }

        public Point2d Copy()
        {
            return new Point2d(X, Y);
        }

        public double DistanceTo(Point2d Point)
        {
            return Math.Sqrt((Point.X - X) * (Point.X - X) + (Point.Y - Y) * (Point.Y - Y));
        }

        /// <summary>The vector from this point to the other.</summary>
        public Vector2d VectorTo(Point2d Point)
        {
            return new Vector2d(Point.X - X, Point.Y - Y);
        }
    }

    public partial class Vector2d
    {
        internal Vector2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// X and Y are read-only in this stub, unlike Inventor's Vector2d, whose components can be
        /// set.
        /// </summary>
        public double X { get; }
        public double Y { get; }
    }

    public partial class UnitVector2d
    {
        internal UnitVector2d(double x, double y)
        {
            double length = Math.Sqrt(x * x + y * y);
            if (length == 0)
            {
                throw new ArgumentException("A unit vector needs a direction: both components are zero.");
            }
            X = x / length;
            Y = y / length;
        }

        public double X { get; }
        public double Y { get; }
    }

    /// <summary>An unbounded line in space.</summary>
    public partial class Line
    {
        internal Line(Point root, Vector direction)
        {
            RootPoint = root.Copy();
            Direction = direction.AsUnitVector();
        }

        /// <summary>
        /// RootPoint and Direction are internal in this stub, so callers outside the assembly
        /// cannot read them, unlike Inventor's Line, which exposes both as public properties.
        /// </summary>
        internal Point RootPoint { get; }
        internal UnitVector Direction { get; }

        /// <summary>True when both lines are the same line, within the tolerance (cm; 0: a small default).</summary>
        public bool get_IsColinearTo(Line Line, object Tolerance = null)
        {
            double tolerance = Tolerance is double && (double)Tolerance > 0 ? (double)Tolerance : 1e-8;
            double dot = Direction.X * Line.Direction.X + Direction.Y * Line.Direction.Y + Direction.Z * Line.Direction.Z;
            if (Math.Abs(Math.Abs(dot) - 1) > 1e-9)
            {
                return false;
            }
            Vector apart = RootPoint.VectorTo(Line.RootPoint);
            Vector across = apart.CrossProduct(new Vector(Direction.X, Direction.Y, Direction.Z));
            return across.Length <= tolerance;
        }
    }

    /// <summary>An unbounded line in a 2D space.</summary>
    public partial class Line2d
    {
        internal Line2d(Point2d root, UnitVector2d direction)
        {
            RootPoint = root.Copy();
            Direction = direction;
        }

        internal Point2d RootPoint { get; }
        internal UnitVector2d Direction { get; }

        /// <summary>The crossing points with another 2D line (one point); null when they are parallel.</summary>
        public ObjectsEnumerator IntersectWithCurve(object Curve, double Tolerance = 0)
        {
            // Only another Line2d is accepted here, and the Tolerance argument is ignored;
            // Inventor's Line2d also intersects with other 2D curve types and uses the tolerance.
            var other = Curve as Line2d;
            if (other == null)
            {
                throw new ArgumentException("The stand-in intersects a 2D line with another 2D line only.", "Curve");
            }
            double cross = Direction.X * other.Direction.Y - Direction.Y * other.Direction.X;
            if (Math.Abs(cross) < 1e-12)
            {
                return null;
            }
            double dx = other.RootPoint.X - RootPoint.X, dy = other.RootPoint.Y - RootPoint.Y;
            double t = (dx * other.Direction.Y - dy * other.Direction.X) / cross;
            return new ObjectsEnumerator(new object[] { new Point2d(RootPoint.X + t * Direction.X, RootPoint.Y + t * Direction.Y) });
        }
    }

    public partial class Vector
    {
        internal Vector(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// X, Y and Z have private setters in this stub, so a vector changes only through its own
        /// methods, unlike Inventor's Vector, whose components can be set directly.
        /// </summary>
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }

        /// <summary>Turns the vector by the matrix (a vector has no position: translation does not apply).</summary>
        public void TransformBy(Matrix Matrix)
        {
            double[] v = Matrix.Apply(X, Y, Z, 0);
            X = v[0];
            Y = v[1];
            Z = v[2];
        }

        public UnitVector AsUnitVector()
        {
            return new UnitVector(X, Y, Z);
        }

        public Vector Copy()
        {
            return new Vector(X, Y, Z);
        }

        public double Length
        {
            get { return Math.Sqrt(X * X + Y * Y + Z * Z); }
        }

        /// <summary>Makes the vector one long; a vector of no length stays as it is.</summary>
        public void Normalize()
        {
            double length = Length;
            if (length > 0)
            {
                X /= length;
                Y /= length;
                Z /= length;
            }
        }

        public void ScaleBy(double Scale)
        {
            X *= Scale;
            Y *= Scale;
            Z *= Scale;
        }

        public double DotProduct(Vector Vector)
        {
            return X * Vector.X + Y * Vector.Y + Z * Vector.Z;
        }

        public Vector CrossProduct(Vector Vector)
        {
            return new Vector(Y * Vector.Z - Z * Vector.Y, Z * Vector.X - X * Vector.Z, X * Vector.Y - Y * Vector.X);
        }

        public void SubtractVector(Vector Vector)
        {
            X -= Vector.X;
            Y -= Vector.Y;
            Z -= Vector.Z;
        }
    }

    public partial class UnitVector
    {
        internal UnitVector(double x, double y, double z)
        {
            double length = Math.Sqrt(x * x + y * y + z * z);
            if (length == 0)
            {
                throw new ArgumentException("A unit vector needs a direction: all three components are zero.");
            }
            X = x / length;
            Y = y / length;
            Z = z / length;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public Vector AsVector()
        {
            return new Vector(X, Y, Z);
        }
    }

    /// <summary>A 4x4 transformation matrix, identity when made.</summary>
    public partial class Matrix
    {
        private readonly double[,] _cells = { { 1, 0, 0, 0 }, { 0, 1, 0, 0 }, { 0, 0, 1, 0 }, { 0, 0, 0, 1 } };

        internal Matrix() { }

        /// <summary>Makes this a rotation by Angle (radians, right-handed) about Axis through Center.</summary>
        public void SetToRotation(double Angle, Vector Axis, Point Center)
        {
            double length = Math.Sqrt(Axis.X * Axis.X + Axis.Y * Axis.Y + Axis.Z * Axis.Z);
            if (length == 0)
            {
                throw new ArgumentException("The rotation axis has no direction.", "Axis");
            }
            double x = Axis.X / length, y = Axis.Y / length, z = Axis.Z / length;
            double c = Math.Cos(Angle), s = Math.Sin(Angle), t = 1 - c;
            double[,] r =
            {
                { t * x * x + c,     t * x * y - s * z, t * x * z + s * y },
                { t * x * y + s * z, t * y * y + c,     t * y * z - s * x },
                { t * x * z - s * y, t * y * z + s * x, t * z * z + c     }
            };
            double[] center = { Center.X, Center.Y, Center.Z };
            for (int row = 0; row < 3; row++)
            {
                double moved = 0;
                for (int col = 0; col < 3; col++)
                {
                    _cells[row, col] = r[row, col];
                    moved += r[row, col] * center[col];
                }
                // p' = R (p - c) + c
                _cells[row, 3] = center[row] - moved;
            }
            _cells[3, 0] = _cells[3, 1] = _cells[3, 2] = 0;
            _cells[3, 3] = 1;
        }

        internal double this[int row, int column]
        {
            get { return _cells[row, column]; }
            set { _cells[row, column] = value; }
        }

        internal Matrix Clone()
        {
            var copy = new Matrix();
            Array.Copy(_cells, copy._cells, 16);
            return copy;
        }

        /// <summary>first * second: what second does, then what first does.</summary>
        internal static Matrix Product(Matrix first, Matrix second)
        {
            var result = new Matrix();
            for (int row = 0; row < 4; row++)
            {
                for (int col = 0; col < 4; col++)
                {
                    double sum = 0;
                    for (int k = 0; k < 4; k++)
                    {
                        sum += first._cells[row, k] * second._cells[k, col];
                    }
                    result._cells[row, col] = sum;
                }
            }
            return result;
        }

        internal bool HasRotation
        {
            get
            {
                for (int row = 0; row < 3; row++)
                {
                    for (int col = 0; col < 3; col++)
                    {
                        if (Math.Abs(_cells[row, col] - (row == col ? 1 : 0)) > 1e-12)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        internal double[] Apply(double x, double y, double z, double w)
        {
            var result = new double[3];
            for (int row = 0; row < 3; row++)
            {
                result[row] = _cells[row, 0] * x + _cells[row, 1] * y + _cells[row, 2] * z + _cells[row, 3] * w;
            }
            return result;
        }
    }
}
