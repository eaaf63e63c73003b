/*
 * Holds a 3D vector as a value type, built from an Inventor Point or UnitVector, with subtraction,
 * dot product, cross product and length; as a struct, each assignment copies all three components.
 */
using System;
using Inventor;
using Math = System.Math;

// ReSharper disable once CheckNamespace
namespace BrareTro.Backend.AutoDrawing
{
    /// <summary>
    /// 3D-вектор для геометрии профиля: скалярное и векторное произведения, длина.
    /// </summary>
    internal struct Vec3
    {
        public double X;
        public double Y;
        public double Z;

        public Vec3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vec3 FromPoint(Point p)
        {
            return new Vec3(p.X, p.Y, p.Z);
        }

        public static Vec3 FromVector(UnitVector v)
        {
            return new Vec3(v.X, v.Y, v.Z);
        }

        /// <summary>
        /// Subtracting two vectors made with FromPoint gives the vector from b to a, e.g. (3,4,0) −
        /// (0,0,0) = (3,4,0).
        /// </summary>
        public static Vec3 operator -(Vec3 a, Vec3 b)
        {
            return new Vec3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public double Dot(Vec3 o)
        {
            return X * o.X + Y * o.Y + Z * o.Z;
        }

        public Vec3 Cross(Vec3 o)
        {
            // Right-handed cross product: (1,0,0) × (0,1,0) gives (0,0,1).
            return new Vec3(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
        }

        public double Length
        {
            // Euclidean norm, e.g. (3,4,0) gives 5.
            get { return Math.Sqrt(X * X + Y * Y + Z * Z); }
        }
    }
}
