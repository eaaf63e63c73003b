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
    }

    public partial class Point
    {
        internal Point(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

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
    }

    /// <summary>A point in a 2D space (a position in a view).</summary>
    public partial class Point2d
    {
        internal Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }
    }

    public partial class Vector
    {
        internal Vector(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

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
