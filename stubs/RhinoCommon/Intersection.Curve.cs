// Stand-in for RhinoCommon's curve intersections that Rhino3dm lacks: Intersection.CurveCurve,
// CurveLine, CurvePlane, CurveSelf, CurveSurface and their result, CurveIntersections. Candidates come from the
// polyline approximations (RTree of segment boxes), and each is refined on the curves by Newton.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace Rhino.Geometry.Intersect
{
    public class CurveIntersections : IEnumerable<IntersectionEvent>
    {
        readonly List<IntersectionEvent> events;
        internal CurveIntersections(IEnumerable<IntersectionEvent> events) { this.events = events.ToList(); }
        public int Count => events.Count;
        public IntersectionEvent this[int index] => events[index];
        public IEnumerator<IntersectionEvent> GetEnumerator() => events.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => events.GetEnumerator();
    }
}

public static class IntersectionCurveStandIn
{
    /// <summary>Pairs of segments (i of a, j of b) whose boxes, grown by eps, overlap.</summary>
    static List<(int, int)> NearSegments(Point3d[] a, Point3d[] b, double eps)
    {
        var tree = new RTree();
        for (int j = 0; j + 1 < b.Length; j++) { var bb = new BoundingBox(new[] { b[j], b[j + 1] }); bb.Inflate(eps); tree.Insert(bb, j); }
        var o = new List<(int, int)>();
        for (int i = 0; i + 1 < a.Length; i++) { int ii = i; tree.Search(new BoundingBox(new[] { a[i], a[i + 1] }), (s, e) => o.Add((ii, e.Id))); }
        return o;
    }

    /// <summary>Point events where a and b meet within tol; self = same curve, neighbouring segments skipped.</summary>
    static List<(double s, double t)> Meet(Curve a, Curve b, double tol, bool self)
    {
        double size = Math.Max(a.GetBoundingBox(false).Diagonal.Length, b.GetBoundingBox(false).Diagonal.Length);
        double approx = Math.Max(tol, size * 1e-4);
        var ta = CurveMath.Approx(a, approx); var tb = self ? ta : CurveMath.Approx(b, approx);
        Point3d[] pa = CurveMath.Points(a, ta), pb = self ? pa : CurveMath.Points(b, tb);
        var hits = new List<(double s, double t)>();
        foreach (var (i, j) in NearSegments(pa, pb, 2 * approx + tol))
        {
            if (self && (j <= i + 1 || (a.IsClosed && i == 0 && j == pa.Length - 2))) continue;
            Line la = new Line(pa[i], pa[i + 1]), lb = new Line(pb[j], pb[j + 1]);
            var starts = new List<(double, double)>();
            if (Intersection.LineLine(la, lb, out double u, out double v, 0, true)) starts.Add((u, v));
            else foreach (double w in new[] { 0.0, 1.0 })
                {
                    starts.Add((w, Math.Max(0, Math.Min(1, lb.ClosestParameter(la.PointAt(w))))));
                    starts.Add((Math.Max(0, Math.Min(1, la.ClosestParameter(lb.PointAt(w)))), w));
                }
            foreach (var (u0, v0) in starts)
            {
                if (la.PointAt(u0).DistanceTo(lb.PointAt(v0)) > 2 * approx + tol) continue;
                double s = ta[i] + u0 * (ta[i + 1] - ta[i]), t = tb[j] + v0 * (tb[j + 1] - tb[j]);
                if (CurveMath.RefinePair(a, b, ref s, ref t) > tol) continue;
                Point3d p = a.PointAt(s);
                if (self && (Math.Abs(s - t) < 1e-9 * (1 + Math.Abs(s)) || p.DistanceTo(a.PointAt(0.5 * (s + t))) <= tol)) continue;
                if (self && s > t) (s, t) = (t, s);
                if (!hits.Any(h => a.PointAt(h.s).DistanceTo(p) <= tol && b.PointAt(h.t).DistanceTo(b.PointAt(t)) <= tol)) hits.Add((s, t));
            }
        }
        return hits.OrderBy(h => h.s).ToList();
    }

    extension(Intersection)
    {
        // In this stub overlapTolerance is ignored and no overlap events are ever made, so where
        // the two curves run together it yields only point events, whereas the host's CurveCurve
        // gives an overlap event.
        public static CurveIntersections CurveCurve(Curve curveA, Curve curveB, double tolerance, double overlapTolerance)
            => new CurveIntersections(Meet(curveA, curveB, tolerance, false)
                .Select(h => Constructors.PointEvent(curveA.PointAt(h.s), h.s, curveB.PointAt(h.t), h.t, h.t)));

        /// <summary>The line is infinite; ParameterB is the line parameter.</summary>
        public static CurveIntersections CurveLine(Curve curve, Line line, double tolerance, double overlapTolerance)
        {
            // In this stub overlapTolerance is ignored and only point events are made, so a curve
            // running along the line gives no overlap event, unlike the host's CurveLine.
            var ts = curve.GetBoundingBox(false).GetCorners().Select(line.ClosestParameter).ToList();
            double pad = Math.Max(1, ts.Max() - ts.Min());
            var lc = new LineCurve(line.PointAt(ts.Min() - pad), line.PointAt(ts.Max() + pad));
            return new CurveIntersections(Meet(curve, lc, tolerance, false).Select(h =>
                Constructors.PointEvent(curve.PointAt(h.s), h.s, lc.PointAt(h.t), line.ClosestParameter(lc.PointAt(h.t)), line.ClosestParameter(lc.PointAt(h.t)))));
        }

        // No overlap events are made here, so a curve lying in the plane yields only point events,
        // while the host's CurvePlane reports it as an overlap.
        public static CurveIntersections CurvePlane(Curve curve, Plane plane, double tolerance)
        {
            var ts = CurveMath.Approx(curve, Math.Max(tolerance, curve.GetBoundingBox(false).Diagonal.Length * 1e-4));
            Func<double, double> f = t => plane.DistanceTo(curve.PointAt(t));
            var hits = new List<double>();
            for (int i = 0; i < ts.Count; i++)
            {
                double fa = f(ts[i]);
                if (fa == 0) { hits.Add(ts[i]); continue; }
                if (i + 1 == ts.Count || fa * f(ts[i + 1]) >= 0) continue;
                double lo = ts[i], hi = ts[i + 1];
                for (int k = 0; k < 80 && hi - lo > 1e-15 * Math.Max(1, Math.Abs(lo)); k++) { double m = 0.5 * (lo + hi); if (f(m) * fa > 0) lo = m; else hi = m; }
                hits.Add(0.5 * (lo + hi));
            }
            var o = new List<IntersectionEvent>();
            foreach (double t in hits)
            {
                Point3d p = curve.PointAt(t);
                if (o.Any(e => e.PointA.DistanceTo(p) <= tolerance)) continue;
                plane.ClosestParameter(p, out double u, out double v);
                o.Add(Constructors.PointEvent(p, t, plane.PointAt(u, v), u, v, true));
            }
            return new CurveIntersections(o);
        }

        /// <summary>Candidates where the curve polyline passes a cell of a surface grid, refined by Newton on C(t) = S(u, v).</summary>
        public static CurveIntersections CurveSurface(Curve curve, Surface surface, double tolerance, double overlapTolerance)
        {
            // In this stub overlapTolerance is ignored and t, u and v are clamped to their
            // domains, so only point events come back, while the host's CurveSurface also reports
            // overlap events.
            Interval du = surface.Domain(0), dv = surface.Domain(1);
            int n = 32;
            var tree = new RTree();
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                {
                    var bb = new BoundingBox(new[] { 0, 1 }.SelectMany(a => new[] { 0, 1 }.Select(b => surface.PointAt(du.ParameterAt((i + a) / (double)n), dv.ParameterAt((j + b) / (double)n)))));
                    bb.Inflate(bb.Diagonal.Length * 0.25 + tolerance); tree.Insert(bb, i * n + j);
                }
            var ts = CurveMath.Approx(curve, Math.Max(tolerance, curve.GetBoundingBox(false).Diagonal.Length * 1e-3));
            var pts = CurveMath.Points(curve, ts);
            var o = new List<IntersectionEvent>();
            for (int k = 0; k + 1 < pts.Length; k++)
                tree.Search(new BoundingBox(new[] { pts[k], pts[k + 1] }), (x, e) =>
                {
                    double t = 0.5 * (ts[k] + ts[k + 1]), u = du.ParameterAt((e.Id / n + 0.5) / n), v = dv.ParameterAt((e.Id % n + 0.5) / n);
                    Vector3d f = Vector3d.Unset;
                    for (int it = 0; it < 40; it++)
                    {
                        Vector3d[] dc = curve.DerivativeAt(t, 1);
                        if (!surface.Evaluate(u, v, 1, out Point3d sp, out Vector3d[] ds)) return;
                        f = dc[0] - new Vector3d(sp);
                        Vector3d a = dc[1], b = -ds[0], c = -ds[1];
                        double det = a * Vector3d.CrossProduct(b, c);
                        if (f.Length <= 1e-3 * tolerance || Math.Abs(det) < 1e-300) break;
                        t = Math.Max(curve.Domain.Min, Math.Min(curve.Domain.Max, t - f * Vector3d.CrossProduct(b, c) / det));
                        u = Math.Max(du.Min, Math.Min(du.Max, u - a * Vector3d.CrossProduct(f, c) / det));
                        v = Math.Max(dv.Min, Math.Min(dv.Max, v - a * Vector3d.CrossProduct(b, f) / det));
                    }
                    Point3d p = curve.PointAt(t);
                    if (!f.IsValid || p.DistanceTo(surface.PointAt(u, v)) > tolerance || o.Any(ev => ev.PointA.DistanceTo(p) <= tolerance)) return;
                    o.Add(Constructors.PointEvent(p, t, surface.PointAt(u, v), u, v, true));
                });
            return new CurveIntersections(o.OrderBy(e => e.ParameterA));
        }

        // In this stub a curve that runs back over itself gives no overlap events, only point
        // events, unlike the host's CurveSelf.
        public static CurveIntersections CurveSelf(Curve curve, double tolerance)
            => new CurveIntersections(Meet(curve, curve, tolerance, true)
                .Select(h => Constructors.PointEvent(curve.PointAt(h.s), h.s, curve.PointAt(h.t), h.t, h.t)));
    }
}
