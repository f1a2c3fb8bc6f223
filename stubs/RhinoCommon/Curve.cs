// Stand-in for the RhinoCommon Curve members that Rhino3dm lacks: arc length and length parameters,
// closest point, containment, division, segments, polyline approximation, extension, frames.
// Computed from the Rhino3dm curve evaluators (PointAt, DerivativeAt, SpanDomain).
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

/// <summary>Numerical helpers shared by the curve stand-ins.</summary>
internal static class CurveMath
{
    static readonly double[] GX = { 0.1488743389816312, 0.4333953941292472, 0.6794095682990244, 0.8650633666889845, 0.9739065285171717 };
    static readonly double[] GW = { 0.2955242247147529, 0.2692667193099963, 0.2190863625159820, 0.1494513491505806, 0.0666713443086881 };

    /// <summary>Gauss-Legendre (10 points) of f over [a, b].</summary>
    internal static double Gauss(Func<double, double> f, double a, double b)
    {
        double m = 0.5 * (a + b), h = 0.5 * (b - a), s = 0;
        for (int i = 0; i < 5; i++) s += GW[i] * (f(m - h * GX[i]) + f(m + h * GX[i]));
        return s * h;
    }

    /// <summary>Adaptive Gauss-Legendre of f over [a, b].</summary>
    internal static double Integrate(Func<double, double> f, double a, double b) => Integrate(f, a, b, Gauss(f, a, b), 0);

    static double Integrate(Func<double, double> f, double a, double b, double whole, int depth)
    {
        double m = 0.5 * (a + b), l = Gauss(f, a, m), r = Gauss(f, m, b);
        if (depth > 14 || Math.Abs(l + r - whole) <= 1e-11 * (Math.Abs(l) + Math.Abs(r))) return l + r;
        return Integrate(f, a, m, l, depth + 1) + Integrate(f, m, b, r, depth + 1);
    }

    /// <summary>Arc length between a and b within one smooth piece (a chord on a linear curve).</summary>
    internal static double Length(Curve c, double a, double b)
        => a == b ? 0 : c.Degree == 1 ? Math.Sign(b - a) * c.PointAt(a).DistanceTo(c.PointAt(b)) : Integrate(t => c.DerivativeAt(t, 1)[1].Length, a, b);

    /// <summary>Span breaks of the curve, each curved span cut in four: smooth pieces.</summary>
    internal static List<double> Pieces(Curve c)
    {
        Interval d = c.Domain;
        var b = new List<double> { d.Min };
        var sv = Enumerable.Range(0, c.SpanCount).Select(i => c.SpanDomain(i).Max);
        foreach (double t in sv.Concat(new[] { d.Max }))
        {
            if (t <= b[b.Count - 1] || t > d.Max) continue;
            double a = b[b.Count - 1];
            if (c.Degree > 1) for (int k = 1; k < 4; k++) b.Add(a + (t - a) * k / 4);
            b.Add(t);
        }
        return b;
    }

    /// <summary>Cumulative arc length at the pieces of the curve.</summary>
    internal sealed class LengthMap
    {
        internal readonly Curve C; internal readonly double[] T, L;
        internal LengthMap(Curve c)
        {
            C = c; T = Pieces(c).ToArray(); L = new double[T.Length];
            for (int i = 1; i < T.Length; i++) L[i] = L[i - 1] + Length(c, T[i - 1], T[i]);
        }
        internal double Total => L[L.Length - 1];

        int Piece(double t) { int i = Array.BinarySearch(T, t); if (i < 0) i = ~i - 1; return Math.Max(0, Math.Min(T.Length - 2, i)); }

        internal double LengthAt(double t) { int i = Piece(t); return L[i] + Length(C, T[i], t); }

        /// <summary>Parameter at arc length s from the start (s within [0, Total]).</summary>
        internal double ParameterAt(double s)
        {
            if (T.Length < 2) return T[0];
            if (s <= 0) return T[0];
            if (s >= Total) return T[T.Length - 1];
            int i = Array.BinarySearch(L, s); if (i >= 0) return T[i];
            i = Math.Min(~i - 1, T.Length - 2);
            double lo = T[i], hi = T[i + 1], seg = L[i + 1] - L[i];
            double t = lo + (hi - lo) * (seg > 0 ? (s - L[i]) / seg : 0.5);
            for (int k = 0; k < 60; k++)
            {
                double f = L[i] + Length(C, T[i], t) - s;
                if (Math.Abs(f) <= 1e-13 * Math.Max(Total, 1e-300)) break;
                if (f > 0) hi = t; else lo = t;
                double v = C.DerivativeAt(t, 1)[1].Length, tn = v > 0 ? t - f / v : double.NaN;
                t = tn > lo && tn < hi ? tn : 0.5 * (lo + hi);
                if (hi - lo <= 1e-15 * Math.Max(1, Math.Abs(t))) break;
            }
            return t;
        }
    }

    /// <summary>Parameters of a polyline approximation: chord deviation within tol, optional angle and length limits.</summary>
    internal static List<double> Approx(Curve c, double tol, double angTol = 0, double minLen = 0, double maxLen = 0)
    {
        var p = Pieces(c);
        double diag = c.GetBoundingBox(false).Diagonal.Length;
        tol = Math.Max(tol, diag * 1e-7);
        if (tol <= 0) tol = 1e-9;
        var o = new List<double> { p[0] };
        for (int i = 1; i < p.Count; i++)
            Split(c, p[i - 1], p[i], c.PointAt(p[i - 1]), c.PointAt(p[i]), tol, angTol, minLen, maxLen, o, 0);
        return o;
    }

    static void Split(Curve c, double a, double b, Point3d pa, Point3d pb, double tol, double ang, double minLen, double maxLen, List<double> o, int depth)
    {
        double m = 0.5 * (a + b), len = pa.DistanceTo(pb);
        Point3d pm = c.PointAt(m);
        bool split = false;
        if (depth < 24 && !(minLen > 0 && len < minLen))
        {
            split = maxLen > 0 && len > maxLen;
            if (!split && c.Degree > 1)
            {
                var ln = new Line(pa, pb);
                split = ln.DistanceTo(pm, true) > tol || ln.DistanceTo(c.PointAt(0.5 * (a + m)), true) > tol
                    || ln.DistanceTo(c.PointAt(0.5 * (m + b)), true) > tol
                    || (ang > 0 && Vector3d.VectorAngle(c.TangentAt(a), c.TangentAt(b)) > ang);
            }
        }
        if (!split) { o.Add(b); return; }
        Split(c, a, m, pa, pm, tol, ang, minLen, maxLen, o, depth + 1);
        Split(c, m, b, pm, pb, tol, ang, minLen, maxLen, o, depth + 1);
    }

    internal static Point3d[] Points(Curve c, IList<double> t)
    {
        var pts = t.Select(c.PointAt).ToArray();
        if (c.IsClosed && pts.Length > 1) pts[pts.Length - 1] = pts[0];
        return pts;
    }

    /// <summary>Damped Newton on |A(s) - B(t)|², parameters kept in the domains; returns the distance.</summary>
    internal static double RefinePair(Curve a, Curve b, ref double s, ref double t)
    {
        double dist = a.PointAt(s).DistanceTo(b.PointAt(t));
        for (int k = 0; k < 60 && dist > 0; k++)
        {
            Vector3d[] da = a.DerivativeAt(s, 2), db = b.DerivativeAt(t, 2);
            Vector3d d = da[0] - db[0];
            double g1 = da[1] * d, g2 = -(db[1] * d), h11 = da[1] * da[1] + da[2] * d, h12 = -(da[1] * db[1]), h22 = db[1] * db[1] - db[2] * d;
            double det = h11 * h22 - h12 * h12, ds, dt;
            if (det > 1e-14 * Math.Abs(h11 * h22) && h11 > 0) { ds = (-h22 * g1 + h12 * g2) / det; dt = (h12 * g1 - h11 * g2) / det; }
            else { ds = -g1 / Math.Max(da[1] * da[1], 1e-300); dt = -g2 / Math.Max(db[1] * db[1], 1e-300); }
            bool better = false;
            for (int h = 0; h < 30 && !better; h++, ds *= 0.5, dt *= 0.5)
            {
                double s1 = Math.Max(a.Domain.Min, Math.Min(a.Domain.Max, s + ds)), t1 = Math.Max(b.Domain.Min, Math.Min(b.Domain.Max, t + dt));
                double d1 = a.PointAt(s1).DistanceTo(b.PointAt(t1));
                if (d1 < dist) { better = true; dist = d1; s = s1; t = t1; }
            }
            if (!better) break;
        }
        return dist;
    }

    /// <summary>Closest parameter on the curve, its approximation given (t, points).</summary>
    internal static double Closest(Curve c, IList<double> ts, Point3d[] pts, Point3d p)
    {
        int best = 0; double bu = 0, bd = double.MaxValue;
        for (int i = 0; i + 1 < pts.Length; i++)
        {
            var ln = new Line(pts[i], pts[i + 1]);
            double u = ln.Length > 0 ? Math.Max(0, Math.Min(1, ln.ClosestParameter(p))) : 0, d = ln.PointAt(u).DistanceTo(p);
            if (d < bd) { bd = d; best = i; bu = u; }
        }
        if (pts.Length < 2) return ts[0];
        double t = ts[best] + bu * (ts[best + 1] - ts[best]);
        if (c.Degree == 1) return t;
        // Golden section on the neighbouring pieces, then Newton on (C - P)·C'.
        double lo = ts[Math.Max(0, best - 1)], hi = ts[Math.Min(ts.Count - 1, best + 2)], g = (Math.Sqrt(5) - 1) / 2;
        double x1 = hi - g * (hi - lo), x2 = lo + g * (hi - lo), f1 = c.PointAt(x1).DistanceToSquared(p), f2 = c.PointAt(x2).DistanceToSquared(p);
        for (int k = 0; k < 60 && hi - lo > 1e-14 * Math.Max(1, Math.Abs(lo)); k++)
        {
            if (f1 < f2) { hi = x2; x2 = x1; f2 = f1; x1 = hi - g * (hi - lo); f1 = c.PointAt(x1).DistanceToSquared(p); }
            else { lo = x1; x1 = x2; f1 = f2; x2 = lo + g * (hi - lo); f2 = c.PointAt(x2).DistanceToSquared(p); }
        }
        double tg = 0.5 * (lo + hi);
        if (c.PointAt(tg).DistanceToSquared(p) < c.PointAt(t).DistanceToSquared(p)) t = tg;
        for (int k = 0; k < 4; k++)
        {
            Vector3d[] d = c.DerivativeAt(t, 2);
            Vector3d r = d[0] - new Vector3d(p);
            double f = r * d[1], df = d[1] * d[1] + r * d[2];
            if (df <= 0) break;
            double tn = Math.Max(c.Domain.Min, Math.Min(c.Domain.Max, t - f / df));
            if (c.PointAt(tn).DistanceToSquared(p) > c.PointAt(t).DistanceToSquared(p)) break;
            t = tn;
        }
        return t;
    }

    /// <summary>Rotation-minimizing frame vector r carried from (x, tan) to (x1, tan1) by double reflection.</summary>
    internal static Vector3d CarryFrame(Vector3d r, Point3d x, Vector3d tan, Point3d x1, Vector3d tan1)
    {
        Vector3d v1 = x1 - x;
        double c1 = v1 * v1;
        if (c1 > 0) { r -= (2 / c1) * (v1 * r) * v1; tan -= (2 / c1) * (v1 * tan) * v1; }
        Vector3d v2 = tan1 - tan;
        double c2 = v2 * v2;
        if (c2 > 0) r -= (2 / c2) * (v2 * r) * v2;
        return r;
    }

    /// <summary>Polygon of a curve in plane coordinates.</summary>
    internal static List<Point3d> InPlane(Curve c, Plane pl, double tol)
    {
        var o = new List<Point3d>();
        foreach (Point3d p in Points(c, Approx(c, tol))) { pl.ClosestParameter(p, out double u, out double v); o.Add(new Point3d(u, v, 0)); }
        return o;
    }
}

public static class CurveStandIn
{
    extension(Curve curve)
    {
        public double GetLength() => new CurveMath.LengthMap(curve).Total;

        // fractionalTolerance is ignored. The result is always the adaptive-quadrature length that
        // the overload without a tolerance gives.
        public double GetLength(double fractionalTolerance) => curve.GetLength();

        public double GetLength(Interval subdomain)
        {
            double a = Math.Max(subdomain.Min, curve.Domain.Min), b = Math.Min(subdomain.Max, curve.Domain.Max);
            if (b <= a) return 0;
            var map = new CurveMath.LengthMap(curve);
            return map.LengthAt(b) - map.LengthAt(a);
        }

        public bool LengthParameter(double segmentLength, out double t)
        {
            var map = new CurveMath.LengthMap(curve);
            double fuzz = 1e-8 * Math.Max(map.Total, 1e-12);
            t = curve.Domain.Min;
            if (segmentLength < -fuzz || segmentLength > map.Total + fuzz) return false;
            t = map.ParameterAt(segmentLength);
            return true;
        }

        public bool NormalizedLengthParameter(double s, out double t)
        {
            t = curve.Domain.Min;
            if (s < -1e-8 || s > 1 + 1e-8) return false;
            var map = new CurveMath.LengthMap(curve);
            t = map.ParameterAt(s * map.Total);
            return true;
        }

        public double[] NormalizedLengthParameters(double[] s, double absoluteTolerance)
        {
            // absoluteTolerance is ignored here, unlike RhinoCommon, which uses it to set the
            // accuracy of the returned parameters.
            if (s == null || s.Any(x => x < -1e-8 || x > 1 + 1e-8)) return null;
            var map = new CurveMath.LengthMap(curve);
            return s.Select(x => map.ParameterAt(x * map.Total)).ToArray();
        }

        public Point3d PointAtLength(double length) => curve.LengthParameter(length, out double t) ? curve.PointAt(t) : Point3d.Unset;

        public Point3d PointAtNormalizedLength(double length)
        {
            var map = new CurveMath.LengthMap(curve);
            return curve.PointAt(map.ParameterAt(Math.Max(0, Math.Min(1, length)) * map.Total));
        }

        public double[] DivideByCount(int segmentCount, bool includeEnds) => curve.DivideByCount(segmentCount, includeEnds, out Point3d[] _);

        public double[] DivideByCount(int segmentCount, bool includeEnds, out Point3d[] points)
        {
            points = null;
            if (segmentCount < 1) return null;
            var map = new CurveMath.LengthMap(curve);
            var t = new List<double>();
            for (int i = includeEnds ? 0 : 1; i <= (includeEnds && !curve.IsClosed ? segmentCount : segmentCount - 1); i++)
                t.Add(i == 0 ? curve.Domain.Min : i == segmentCount ? curve.Domain.Max : map.ParameterAt(map.Total * i / segmentCount));
            points = t.Select(curve.PointAt).ToArray();
            return t.ToArray();
        }

        public double[] DivideByLength(double segmentLength, bool includeEnds) => curve.DivideByLength(segmentLength, includeEnds, out Point3d[] _);

        public double[] DivideByLength(double segmentLength, bool includeEnds, out Point3d[] points)
        {
            points = null;
            var map = new CurveMath.LengthMap(curve);
            if (!(segmentLength > 0) || segmentLength > map.Total * (1 + 1e-12)) return null;
            var t = new List<double>();
            double fuzz = 1e-9 * map.Total;
            for (int i = includeEnds ? 0 : 1; i * segmentLength <= map.Total + fuzz; i++)
            {
                bool atEnd = Math.Abs(i * segmentLength - map.Total) <= fuzz;
                if (atEnd && (!includeEnds || curve.IsClosed)) break;
                t.Add(i == 0 ? curve.Domain.Min : atEnd ? curve.Domain.Max : map.ParameterAt(i * segmentLength));
            }
            points = t.Select(curve.PointAt).ToArray();
            return t.ToArray();
        }

        public Point3d[] DivideEquidistant(double distance)
        {
            if (!(distance > 0)) return null;
            var ts = CurveMath.Approx(curve, distance * 1e-3);
            var o = new List<Point3d> { curve.PointAtStart };
            double t0 = ts[0];
            for (int i = 1; i < ts.Count; i++)
            {
                if (ts[i] <= t0 || curve.PointAt(ts[i]).DistanceTo(o[o.Count - 1]) < distance) continue;
                double lo = Math.Max(t0, ts[i - 1]), hi = ts[i];
                if (curve.PointAt(lo).DistanceTo(o[o.Count - 1]) >= distance) lo = t0;
                for (int k = 0; k < 60; k++)
                {
                    double m = 0.5 * (lo + hi);
                    if (curve.PointAt(m).DistanceTo(o[o.Count - 1]) < distance) lo = m; else hi = m;
                }
                t0 = 0.5 * (lo + hi);
                o.Add(curve.PointAt(t0));
                i--;
            }
            return o.ToArray();
        }

        public bool ClosestPoint(Point3d testPoint, out double t)
        {
            var ts = CurveMath.Approx(curve, curve.GetBoundingBox(false).Diagonal.Length * 1e-4);
            t = CurveMath.Closest(curve, ts, CurveMath.Points(curve, ts), testPoint);
            return true;
        }

        public PointContainment Contains(Point3d testPoint, Plane plane, double tolerance)
        {
            if (!curve.IsClosed) return PointContainment.Unset;
            var poly = CurveMath.InPlane(curve, plane, tolerance * 0.1);
            plane.ClosestParameter(testPoint, out double x, out double y);
            var q = new Point3d(x, y, 0);
            int wind = 0;
            for (int i = 0; i + 1 < poly.Count; i++)
            {
                Point3d a = poly[i], b = poly[i + 1];
                if (new Line(a, b).DistanceTo(q, true) <= tolerance) return PointContainment.Coincident;
                double cr = (b.X - a.X) * (y - a.Y) - (x - a.X) * (b.Y - a.Y);
                if (a.Y <= y) { if (b.Y > y && cr > 0) wind++; }
                else if (b.Y <= y && cr < 0) wind--;
            }
            return wind != 0 ? PointContainment.Inside : PointContainment.Outside;
        }

        public Curve[] DuplicateSegments()
        {
            var o = new List<Curve>();
            if (curve is PolyCurve pc)
            {
                foreach (Curve s in pc.DuplicatePolyCurve().Explode())
                {
                    Curve[] sub = s.DuplicateSegments();
                    if (sub.Length > 0) o.AddRange(sub); else o.Add(s);
                }
            }
            else if (curve.Degree == 1 && !(curve is LineCurve) && curve.TryGetPolyline(out Polyline pl))
                for (int i = 0; i + 1 < pl.Count; i++) o.Add(new LineCurve(pl[i], pl[i + 1]));
            else o.Add(curve.DuplicateCurve());
            return o.ToArray();
        }

        public PolylineCurve ToPolyline(double tolerance, double angleTolerance, double minimumLength, double maximumLength)
            => new PolylineCurve(CurveMath.Points(curve, CurveMath.Approx(curve, tolerance, angleTolerance, minimumLength, maximumLength)));

        public PolyCurve ToArcsAndLines(double tolerance, double angleTolerance, double minimumLength, double maximumLength)
        {
            // Only straight segments are produced, unlike RhinoCommon, which fits arcs where it
            // can. The angle and length limits act only through the polyline approximation.
            var pts = curve.ToPolyline(tolerance, angleTolerance, minimumLength, maximumLength).ToPolyline();
            var pc = new PolyCurve();
            for (int i = 0; i + 1 < pts.Count; i++) if (pts[i].DistanceTo(pts[i + 1]) > 0) pc.Append(new Line(pts[i], pts[i + 1]));
            return pc;
        }

        public Curve Extend(CurveEnd side, double length, CurveExtensionStyle style)
        {
            // The style argument is ignored. Each chosen end is always extended by a straight
            // segment along its end tangent, which RhinoCommon does only for the Line style. A
            // curve that is not a line or polyline comes back as a PolyCurve made of the original
            // plus those lines.
            if (curve.IsClosed || !(length > 0)) return null;
            bool s = (side & CurveEnd.Start) != 0, e = (side & CurveEnd.End) != 0;
            Point3d p0 = curve.PointAtStart, p1 = curve.PointAtEnd;
            Point3d q0 = s ? p0 - curve.TangentAtStart * length : p0, q1 = e ? p1 + curve.TangentAtEnd * length : p1;
            if (curve is LineCurve) return new LineCurve(q0, q1);
            if (curve is PolylineCurve plc) { var pl = plc.ToPolyline(); pl[0] = q0; pl[pl.Count - 1] = q1; return new PolylineCurve(pl); }
            var pc = new PolyCurve();
            if (s) pc.Append(new Line(q0, p0));
            pc.Append(curve.DuplicateCurve());
            if (e) pc.Append(new Line(p1, q1));
            return pc;
        }

        public double ClosestPoints(Curve otherCurve, out Point3d pointOnThisCurve, out Point3d pointOnOtherCurve)
        {
            double tol = 1e-4 * Math.Max(curve.GetBoundingBox(false).Diagonal.Length, otherCurve.GetBoundingBox(false).Diagonal.Length);
            var ta = CurveMath.Approx(curve, tol); var tb = CurveMath.Approx(otherCurve, tol);
            Point3d[] pa = CurveMath.Points(curve, ta), pb = CurveMath.Points(otherCurve, tb);
            double best = double.MaxValue, s = ta[0], t = tb[0];
            for (int i = 0; i + 1 < pa.Length; i++)
                for (int j = 0; j + 1 < pb.Length; j++)
                {
                    Line la = new Line(pa[i], pa[i + 1]), lb = new Line(pb[j], pb[j + 1]);
                    if (!Rhino.Geometry.Intersect.Intersection.LineLine(la, lb, out double u, out double v, 0, true)) { u = 0; v = Math.Max(0, Math.Min(1, lb.ClosestParameter(pa[i]))); }
                    double d = la.PointAt(u).DistanceTo(lb.PointAt(v));
                    if (d < best) { best = d; s = ta[i] + u * (ta[i + 1] - ta[i]); t = tb[j] + v * (tb[j + 1] - tb[j]); }
                }
            best = CurveMath.RefinePair(curve, otherCurve, ref s, ref t);
            pointOnThisCurve = curve.PointAt(s); pointOnOtherCurve = otherCurve.PointAt(t);
            return best;
        }

        public bool MakeClosed(double tolerance)
        {
            if (curve.IsClosed) return true;
            if (tolerance > 0 && curve.PointAtStart.DistanceTo(curve.PointAtEnd) > tolerance) return false;
            return curve.SetEndPoint(curve.PointAtStart) && curve.IsClosed;
        }

        public bool PerpendicularFrameAt(double t, out Plane plane)
        {
            // Rotation-minimizing frame (double reflection) carried from the start to t.
            double t0 = curve.Domain.Min;
            Vector3d tan = curve.TangentAt(t0), r = Plane.CreateFromNormal(curve.PointAt(t0), tan).XAxis;
            Point3d x = curve.PointAt(t0);
            int n = 256;
            for (int i = 1; i <= n; i++)
            {
                double ti = t0 + (t - t0) * i / n;
                Point3d x1 = curve.PointAt(ti); Vector3d tan1 = curve.TangentAt(ti);
                r = CurveMath.CarryFrame(r, x, tan, x1, tan1);
                x = x1; tan = tan1;
            }
            r -= (r * tan) * tan;
            plane = new Plane(curve.PointAt(t), r, Vector3d.CrossProduct(tan, r));
            return plane.IsValid;
        }

        /// <summary>Split where the curve meets the planar faces of the cutter (crosses their loops when it lies in the face plane); other faces are ignored.</summary>
        public Curve[] Split(Brep cutter, double tolerance, double angleToleranceRadians)
        {
            // Only planar cutter faces are used, and angleToleranceRadians is ignored. RhinoCommon
            // also splits where the curve meets curved faces.
            var ts = new List<double>();
            foreach (BrepFace face in cutter.Faces)
            {
                if (!face.TryGetPlane(out Plane fp, tolerance)) continue;
                var loops = face.Loops.OrderBy(l => l.LoopType != BrepLoopType.Outer).Select(l => l.To3dCurve()).Where(c => c != null).ToList();
                if (curve.IsInPlane(fp, tolerance))
                    foreach (Curve l in loops) ts.AddRange(Rhino.Geometry.Intersect.Intersection.CurveCurve(curve, l, tolerance, tolerance).Select(e => e.ParameterA));
                else
                    foreach (var e in Rhino.Geometry.Intersect.Intersection.CurvePlane(curve, fp, tolerance))
                        if (loops.Count > 0 && loops[0].Contains(e.PointA, fp, tolerance) != PointContainment.Outside && loops.Skip(1).All(h => h.Contains(e.PointA, fp, tolerance) != PointContainment.Inside))
                            ts.Add(e.ParameterA);
            }
            double eps = 1e-9 * curve.Domain.Length;
            ts = ts.Where(t => t > curve.Domain.Min + eps && t < curve.Domain.Max - eps).OrderBy(t => t).ToList();
            return ts.Count == 0 ? new Curve[0] : curve.Split(ts) ?? new Curve[0];
        }

        // The vertices are the closest mesh points to the curve's approximation points, and no
        // points are added where the path crosses mesh edges. Segments between vertices can
        // therefore leave the mesh surface, unlike RhinoCommon's pulled curve, which follows the
        // mesh faces.
        public PolylineCurve PullToMesh(Mesh mesh, double tolerance)
            => new PolylineCurve(CurveMath.Points(curve, CurveMath.Approx(curve, tolerance)).Select(p => mesh.ClosestPoint(p)));
    }

    extension(Curve)
    {
        public static Curve ProjectToPlane(Curve curve, Plane plane)
        {
            Curve c = curve.DuplicateCurve();
            if (c.Transform(Transform.PlanarProjection(plane))) return c;
            c = curve.ToNurbsCurve();
            return c != null && c.Transform(Transform.PlanarProjection(plane)) ? c : null;
        }
    }
}
