// Stand-in for the RhinoCommon curve constructors that Rhino3dm lacks: Curve.CreateInterpolatedCurve
// (global B-spline interpolation, chord-length parameters, averaged knots), Curve.CreateArcBlend (biarc),
// Curve.CreateBlendCurve (Bezier blend) and NurbsCurve.CreateSpiral (sampled helix or spiral, interpolated).
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

public static class CurveCreateStandIn
{
    /// <summary>Non-rational B-spline of the given degree through the points.</summary>
    internal static NurbsCurve Interpolate(IEnumerable<Point3d> points, int degree)
    {
        var q = new List<Point3d>();
        foreach (Point3d pt in points) if (q.Count == 0 || pt.DistanceTo(q[q.Count - 1]) > 1e-12) q.Add(pt);
        int n = q.Count - 1, p = Math.Min(Math.Max(1, degree), n);
        if (n < 1) return null;
        if (p == 1) return NurbsCurve.Create(false, 1, q);
        var u = new double[n + 1];
        for (int k = 1; k <= n; k++) u[k] = u[k - 1] + q[k].DistanceTo(q[k - 1]);
        var U = new double[n + p + 2];
        for (int j = 0; j <= p; j++) U[n + 1 + j] = u[n];
        for (int j = 1; j <= n - p; j++) { for (int i = j; i < j + p; i++) U[j + p] += u[i]; U[j + p] /= p; }
        // Collocation matrix, banded (semi-bandwidth below p): B[k][c - k + p] = N_c(u_k).
        var B = new double[n + 1][];
        var rhs = q.Select(x => new Vector3d(x)).ToArray();
        for (int k = 0; k <= n; k++)
        {
            B[k] = new double[2 * p + 1];
            int span = k == n ? n : Math.Max(p, Array.FindLastIndex(U, x => x <= u[k]));
            span = Math.Min(span, n);
            double[] N = Basis(span, u[k], p, U);
            for (int j = 0; j <= p; j++) { int c = span - p + j, b = c - k + p; if (b >= 0 && b <= 2 * p) B[k][b] = N[j]; }
        }
        for (int c = 0; c <= n; c++)
            for (int r = c + 1; r <= Math.Min(n, c + p); r++)
            {
                double f = B[r][c - r + p] / B[c][p];
                if (f == 0) continue;
                for (int cc = c; cc <= Math.Min(n, c + p); cc++) B[r][cc - r + p] -= f * B[c][cc - c + p];
                rhs[r] -= f * rhs[c];
            }
        var P = new Vector3d[n + 1];
        for (int c = n; c >= 0; c--)
        {
            Vector3d s = rhs[c];
            for (int cc = c + 1; cc <= Math.Min(n, c + p); cc++) s -= B[c][cc - c + p] * P[cc];
            P[c] = s / B[c][p];
        }
        var nc = new NurbsCurve(3, false, p + 1, n + 1);
        for (int i = 0; i <= n; i++) nc.Points.SetPoint(i, new Point3d(P[i]));
        for (int i = 0; i < n + p; i++) nc.Knots[i] = U[i + 1];
        return nc;
    }

    /// <summary>The p + 1 non-zero basis functions at t in the given span (Cox-de Boor).</summary>
    static double[] Basis(int span, double t, int p, double[] U)
    {
        double[] N = new double[p + 1], left = new double[p + 1], right = new double[p + 1];
        N[0] = 1;
        for (int j = 1; j <= p; j++)
        {
            left[j] = t - U[span + 1 - j]; right[j] = U[span + j] - t;
            double saved = 0;
            for (int r = 0; r < j; r++)
            {
                double tmp = N[r] / (right[r + 1] + left[j - r]);
                N[r] = saved + right[r + 1] * tmp; saved = left[j - r] * tmp;
            }
            N[j] = saved;
        }
        return N;
    }

    static Curve ArcOrLine(Point3d a, Vector3d tangent, Point3d b)
    {
        var arc = new Arc(a, tangent, b);
        return arc.IsValid && Vector3d.CrossProduct(tangent, b - a).Length > 1e-12 * (b - a).Length ? new ArcCurve(arc) : (Curve)new LineCurve(a, b);
    }

    extension(Curve)
    {
        public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree) => Interpolate(points, degree);

        /// <summary>Biarc: two tangent arcs from (startPt, startDir) to (endPt, endDir); the ratio is that of their control legs.</summary>
        public static Curve CreateArcBlend(Point3d startPt, Vector3d startDir, Point3d endPt, Vector3d endDir, double controlPointLengthRatio)
        {
            Vector3d t0 = startDir, t1 = endDir, v = endPt - startPt;
            if (!t0.Unitize() || !t1.Unitize() || v.IsTiny()) return null;
            double r = controlPointLengthRatio > 0 ? controlPointLengthRatio : 1;
            double a = 2 * r * (t0 * t1 - 1), b = -2 * (v * (r * t0 + t1)), c = v * v;
            double d = Math.Abs(a) < 1e-12 ? (b < 0 ? -c / b : double.NaN) : (-b - Math.Sqrt(b * b - 4 * a * c)) / (2 * a);
            if (!(d > 0)) return null;
            Point3d q1 = startPt + r * d * t0, q2 = endPt - d * t1, j = q1 + (q2 - q1) * (r / (r + 1));
            var pc = new PolyCurve();
            pc.Append(ArcOrLine(startPt, t0, j));
            pc.Append(ArcOrLine(j, q2 - q1, endPt));
            return pc;
        }

        /// <summary>Bezier from the end of curveA to the start of curveB: line, cubic (tangency) or quintic (curvature).</summary>
        public static Curve CreateBlendCurve(Curve curveA, Curve curveB, BlendContinuity continuity, double bulgeA, double bulgeB)
        {
            Point3d p0 = curveA.PointAtEnd, p1 = curveB.PointAtStart;
            Vector3d t0 = curveA.TangentAtEnd, t1 = curveB.TangentAtStart;
            double s0 = bulgeA * p0.DistanceTo(p1), s1 = bulgeB * p0.DistanceTo(p1);
            if (continuity == BlendContinuity.Position) return new LineCurve(p0, p1);
            if (continuity == BlendContinuity.Tangency) return NurbsCurve.Create(false, 3, new[] { p0, p0 + t0 * (s0 / 3), p1 - t1 * (s1 / 3), p1 });
            double h0 = s0 / 5, h1 = s1 / 5;
            Vector3d k0 = curveA.CurvatureAt(curveA.Domain.Max), k1 = curveB.CurvatureAt(curveB.Domain.Min);
            return NurbsCurve.Create(false, 5, new[] { p0, p0 + h0 * t0, p0 + 2 * h0 * t0 + 1.25 * h0 * h0 * k0,
                p1 - 2 * h1 * t1 + 1.25 * h1 * h1 * k1, p1 - h1 * t1, p1 });
        }
    }

    extension(NurbsCurve)
    {
        /// <summary>Helix or spiral about an axis: turnCount turns (sign = sense about axisDir; when 0, the axis length over pitch), rising pitch per turn, radius radius0 to radius1.</summary>
        public static NurbsCurve CreateSpiral(Point3d axisStart, Vector3d axisDir, Point3d radiusPoint, double pitch, double turnCount, double radius0, double radius1)
        {
            Vector3d z = axisDir;
            double turns = turnCount != 0 ? turnCount : pitch != 0 ? axisDir.Length / pitch : 0;
            if (!z.Unitize() || turns == 0) return null;
            Point3d o = axisStart + z * ((radiusPoint - axisStart) * z);
            Vector3d x = radiusPoint - o;
            if (!x.Unitize()) return null;
            Vector3d y = Vector3d.CrossProduct(z, x);
            int n = Math.Max(8, (int)Math.Ceiling(Math.Abs(turns) * 48));
            var pts = Enumerable.Range(0, n + 1).Select(k =>
            {
                double f = (double)k / n, a = 2 * Math.PI * turns * f, r = radius0 + (radius1 - radius0) * f;
                return o + z * (pitch * Math.Abs(turns) * f) + r * (Math.Cos(a) * x + Math.Sin(a) * y);
            });
            return Interpolate(pts, 3);
        }

        /// <summary>Helix or spiral around a rail between t0 and t1, carried by rotation-minimizing frames;
        /// turnCount turns, or one turn per pitch of rail length when turnCount is 0.</summary>
        public static NurbsCurve CreateSpiral(Curve railCurve, double t0, double t1, Point3d radiusPoint, double pitch, double turnCount, double radius0, double radius1, int pointsPerTurn)
        {
            var map = new CurveMath.LengthMap(railCurve);
            double l0 = map.LengthAt(Math.Min(t0, t1)), l1 = map.LengthAt(Math.Max(t0, t1));
            double turns = turnCount != 0 ? turnCount : pitch != 0 ? (l1 - l0) / pitch : 0;
            if (turns == 0 || l1 <= l0) return null;
            int n = Math.Max(8, (int)Math.Ceiling(Math.Abs(turns) * Math.Max(4, pointsPerTurn)));
            double tp = map.ParameterAt(l0);
            Point3d c = railCurve.PointAt(tp);
            Vector3d tan = railCurve.TangentAt(tp), r = radiusPoint - c;
            r -= (r * tan) * tan;
            if (!r.Unitize()) r = Plane.CreateFromNormal(c, tan).XAxis;
            var pts = new List<Point3d>();
            for (int k = 0; k <= n; k++)
            {
                double f = (double)k / n, t = map.ParameterAt(l0 + (l1 - l0) * f);
                Point3d c1 = railCurve.PointAt(t);
                Vector3d tan1 = railCurve.TangentAt(t);
                r = CurveMath.CarryFrame(r, c, tan, c1, tan1);
                c = c1; tan = tan1;
                r -= (r * tan) * tan; r.Unitize();
                double a = 2 * Math.PI * turns * f, rad = radius0 + (radius1 - radius0) * f;
                pts.Add(c + rad * (Math.Cos(a) * r + Math.Sin(a) * Vector3d.CrossProduct(tan, r)));
            }
            return Interpolate(pts, 3);
        }
    }
}
