// Stand-in for RhinoCommon's Plane.FitPlaneToPoints (principal axes, MathNet eigen) and
// Circle.TryFitCircleToPoints (algebraic fit refined by Gauss-Newton in the fitted plane), missing from Rhino3dm.
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using Rhino.Geometry;

public static class FittingStandIn
{
    extension(Plane)
    {
        public static PlaneFitResult FitPlaneToPoints(IEnumerable<Point3d> points, out Plane plane) => Plane.FitPlaneToPoints(points, out plane, out double _);

        /// <summary>Plane through the centroid, normal along the least principal axis (turned to +Z); Inconclusive for collinear points.</summary>
        public static PlaneFitResult FitPlaneToPoints(IEnumerable<Point3d> points, out Plane plane, out double maximumDeviation)
        {
            plane = Plane.Unset; maximumDeviation = 0;
            var p = points?.ToList() ?? new List<Point3d>();
            if (p.Count < 3) return PlaneFitResult.Failure;
            var c = new Point3d(p.Average(q => q.X), p.Average(q => q.Y), p.Average(q => q.Z));
            var m = Matrix<double>.Build.Dense(3, 3);
            foreach (Point3d q in p) { var d = new[] { q.X - c.X, q.Y - c.Y, q.Z - c.Z }; for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++) m[i, j] += d[i] * d[j]; }
            var evd = m.Evd(MathNet.Numerics.LinearAlgebra.Symmetricity.Symmetric);
            int[] o = Enumerable.Range(0, 3).OrderBy(i => evd.EigenValues[i].Real).ToArray();
            double l1 = evd.EigenValues[o[1]].Real, l2 = evd.EigenValues[o[2]].Real;
            if (!(l2 > 0)) return PlaneFitResult.Failure;
            Vector3d V(int k) => new Vector3d(evd.EigenVectors[0, k], evd.EigenVectors[1, k], evd.EigenVectors[2, k]);
            Vector3d n = V(o[0]), x = V(o[2]);
            if (n.Z < 0) n = -n;
            plane = new Plane(c, x, Vector3d.CrossProduct(n, x));
            Plane pl = plane;
            maximumDeviation = p.Max(q => Math.Abs(pl.DistanceTo(q)));
            return l1 <= 1e-12 * l2 ? PlaneFitResult.Inconclusive : PlaneFitResult.Success;
        }
    }

    extension(Circle)
    {
        public static bool TryFitCircleToPoints(IEnumerable<Point3d> points, out Circle circle)
        {
            circle = Circle.Unset;
            var p = points?.ToList() ?? new List<Point3d>();
            if (Plane.FitPlaneToPoints(p, out Plane pl) != PlaneFitResult.Success) return false;
            var uv = p.Select(q => { pl.ClosestParameter(q, out double u, out double v); return (u, v); }).ToList();
            // Algebraic fit: u² + v² + a u + b v + c = 0, least squares.
            var A = Matrix<double>.Build.Dense(uv.Count, 3, (i, j) => j == 0 ? uv[i].u : j == 1 ? uv[i].v : 1);
            var rhs = Vector<double>.Build.Dense(uv.Count, i => -(uv[i].u * uv[i].u + uv[i].v * uv[i].v));
            var s = A.Solve(rhs);
            double cu = -s[0] / 2, cv = -s[1] / 2, r = Math.Sqrt(cu * cu + cv * cv - s[2]);
            if (double.IsNaN(r)) return false;
            // Geometric fit: Gauss-Newton on the distances to the circle.
            for (int k = 0; k < 30; k++)
            {
                var J = Matrix<double>.Build.Dense(uv.Count, 3);
                var f = Vector<double>.Build.Dense(uv.Count);
                for (int i = 0; i < uv.Count; i++)
                {
                    double du = uv[i].u - cu, dv = uv[i].v - cv, d = Math.Sqrt(du * du + dv * dv);
                    if (d == 0) continue;
                    J[i, 0] = -du / d; J[i, 1] = -dv / d; J[i, 2] = -1; f[i] = d - r;
                }
                var step = J.Solve(-f);
                cu += step[0]; cv += step[1]; r += step[2];
                if (step.L2Norm() <= 1e-14 * Math.Max(1, Math.Abs(r))) break;
            }
            circle = new Circle(new Plane(pl.PointAt(cu, cv), pl.XAxis, pl.YAxis), Math.Abs(r));
            return circle.IsValid;
        }
    }
}
