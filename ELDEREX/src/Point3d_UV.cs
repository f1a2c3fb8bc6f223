using Rhino.Geometry;

namespace ELDEREX
{
    /// <summary>
    /// A ray/triangle hit: barycentric U, V on the triangle and the point (Unset when no hit).
    /// </summary>
    public class Point3d_UV
    {
        public readonly double U;
        public readonly double V;
        public readonly Point3d Point;

        public Point3d_UV(double arg_u, double arg_v, Point3d arg_point)
        {
            U = arg_u;
            V = arg_v;
            Point = arg_point;
        }
    }
}
