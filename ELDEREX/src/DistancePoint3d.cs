// Distance between two points by DistanceType, as the scalar-field components call it.
using System;
using Rhino.Geometry;

namespace ELDEREX
{
    public static class DistancePoint3d
    {
        /// <summary>
        /// p is the Minkowski exponent; the other types ignore it.
        /// </summary>
        public static double Calculate(Point3d a, Point3d b, DistanceType type, double p)
        {
            double dx = Math.Abs(a.X - b.X), dy = Math.Abs(a.Y - b.Y), dz = Math.Abs(a.Z - b.Z);
            switch (type)
            {
                case DistanceType.Manhattan: return dx + dy + dz;
                case DistanceType.Minkowski: return Math.Pow(Math.Pow(dx, p) + Math.Pow(dy, p) + Math.Pow(dz, p), 1.0 / p);
                case DistanceType.Chebyshev: return Math.Max(dx, Math.Max(dy, dz));
                default: return Math.Sqrt(dx * dx + dy * dy + dz * dz);
            }
        }
    }
}
