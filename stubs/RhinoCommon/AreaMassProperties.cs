// Stand-in for RhinoCommon's Rhino.Geometry.AreaMassProperties (missing from Rhino3dm), for closed
// planar curves: area and centroid by Green's theorem, integrated on the curve by Gauss-Legendre.
using System;

namespace Rhino.Geometry
{
    public class AreaMassProperties
    {
        public double Area { get; private set; }
        public Point3d Centroid { get; private set; }

        public static AreaMassProperties Compute(Curve closedPlanarCurve) => Compute(closedPlanarCurve, 1e-6);

        public static AreaMassProperties Compute(Curve closedPlanarCurve, double planarTolerance)
        {
            Curve c = closedPlanarCurve;
            if (c == null || !c.IsClosed || !c.TryGetPlane(out Plane pl, Math.Max(planarTolerance, 1e-9 * c.GetBoundingBox(false).Diagonal.Length))) return null;
            if (c.TryGetPolyline(out Polyline poly))
            {
                // Polygons exactly (shoelace), as fast as the host: finger joints and regions measure long outlines often.
                double a = 0, cx = 0, cy = 0;
                for (int i = 0; i + 1 < poly.Count; i++)
                {
                    pl.ClosestParameter(poly[i], out double x0, out double y0); pl.ClosestParameter(poly[i + 1], out double x1, out double y1);
                    double w = x0 * y1 - x1 * y0; a += w / 2; cx += (x0 + x1) * w / 6; cy += (y0 + y1) * w / 6;
                }
                return a == 0 ? null : new AreaMassProperties { Area = Math.Abs(a), Centroid = pl.PointAt(cx / a, cy / a) };
            }
            // A = ∮ x dy, ∬ x dA = ½∮ x² dy, ∬ y dA = -½∮ y² dx, in plane coordinates.
            Func<double, double> F(int k) => t =>
            {
                Vector3d[] d = c.DerivativeAt(t, 1);
                Vector3d r = d[0] - new Vector3d(pl.Origin);
                double x = r * pl.XAxis, y = r * pl.YAxis;
                return k == 0 ? x * (d[1] * pl.YAxis) : k == 1 ? x * x * (d[1] * pl.YAxis) : -y * y * (d[1] * pl.XAxis);
            };
            var p = CurveMath.Pieces(c);
            double[] s = new double[3];
            for (int k = 0; k < 3; k++) for (int i = 1; i < p.Count; i++) s[k] += CurveMath.Integrate(F(k), p[i - 1], p[i]);
            if (s[0] == 0) return null;
            return new AreaMassProperties { Area = Math.Abs(s[0]), Centroid = pl.PointAt(s[1] / (2 * s[0]), s[2] / (2 * s[0])) };
        }
    }
}
