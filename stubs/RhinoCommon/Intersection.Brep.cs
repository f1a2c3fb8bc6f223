// Stand-in for the host's Brep and surface rows of Rhino.Geometry.Intersect.Intersection. Plain but computed:
// planar faces are cut through their outline polygons, other faces by marching squares over a parameter grid;
// Brep/Brep meets planar faces with planar or curved ones (two curved faces give nothing); curve/Brep
// crossings are sign changes of the distance to the Brep along the curve.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

public static class IntersectionBrepStandIn
{
    extension(Intersection)
    {
        // Here intersectionPoints always stays empty, and the cut is returned as joined straight
        // segments, with curved faces sampled on a 48 by 48 parameter grid, rather than the smooth
        // curves the host's BrepPlane gives.
        public static bool BrepPlane(Brep brep, Plane plane, double tolerance, out Curve[] intersectionCurves, out Point3d[] intersectionPoints)
        {
            intersectionPoints = new Point3d[0];
            intersectionCurves = new Curve[0];
            if (brep == null) return false;
            var lines = new List<Line>();
            foreach (BrepFace face in brep.Faces)
                lines.AddRange(face.TryGetPlane(out Plane fp, Math.Max(tolerance, 1e-9)) ? BrepCuts.PlanarFace(face, fp, plane, tolerance) : BrepCuts.CurvedFace(face, plane));
            intersectionCurves = BrepCuts.Join(lines, tolerance);
            return true;
        }

        // In this stub intersectionPoints is always empty, so faces that only touch at a point
        // yield nothing, and all curves are joined straight segments rather than the host's smooth
        // intersection curves.
        public static bool BrepBrep(Brep brepA, Brep brepB, double tolerance, out Curve[] intersectionCurves, out Point3d[] intersectionPoints)
        {
            intersectionPoints = new Point3d[0];
            intersectionCurves = new Curve[0];
            if (brepA == null || brepB == null) return false;
            var lines = new List<Line>();
            double tol = Math.Max(tolerance, 1e-9);
            foreach (BrepFace fa in brepA.Faces)
                foreach (BrepFace fb in brepB.Faces)
                {
                    BoundingBox ba = fa.GetBoundingBox(false), bb = fb.GetBoundingBox(false);
                    if (ba.Min.X > bb.Max.X + tol || bb.Min.X > ba.Max.X + tol || ba.Min.Y > bb.Max.Y + tol || bb.Min.Y > ba.Max.Y + tol || ba.Min.Z > bb.Max.Z + tol || bb.Min.Z > ba.Max.Z + tol) continue;
                    bool flatA = fa.TryGetPlane(out Plane pa, tol), flatB = fb.TryGetPlane(out Plane pb, tol);
                    // Only face pairs where at least one face is planar get intersected here, so a
                    // pair of two curved faces adds nothing, unlike the host's BrepBrep, which
                    // intersects curved faces with each other as well.
                    if (flatA && flatB)
                    {
                        // Both planar: the common part of each face's cut by the other's plane.
                        var sb = BrepCuts.PlanarFace(fb, pb, pa, tolerance);
                        foreach (var la in BrepCuts.PlanarFace(fa, pa, pb, tolerance))
                        {
                            Vector3d dir = la.Direction; dir.Unitize();
                            foreach (var lb in sb)
                            {
                                double b0 = (lb.From - la.From) * dir, b1 = (lb.To - la.From) * dir;
                                double lo = Math.Max(0, Math.Min(b0, b1)), hi = Math.Min(la.Length, Math.Max(b0, b1));
                                if (hi - lo > tolerance) lines.Add(new Line(la.From + dir * lo, la.From + dir * hi));
                            }
                        }
                    }
                    else if (flatA || flatB)
                    {
                        // One planar: the curved face cut by the plane, kept where it lies on the planar face.
                        BrepFace curved = flatA ? fb : fa, flat = flatA ? fa : fb;
                        Plane p = flatA ? pa : pb;
                        foreach (var l in BrepCuts.CurvedFace(curved, p))
                        {
                            Point3d m = p.ClosestPoint(l.PointAt(0.5));
                            if (SurfaceTools.FaceClosest(flat, m, out double u, out double v).DistanceTo(m) <= tol) lines.Add(l);
                        }
                    }
                }
            intersectionCurves = BrepCuts.Join(lines, tolerance);
            return true;
        }

        public static bool CurveBrep(Curve curve, Brep brep, double tolerance, out Curve[] overlapCurves, out Point3d[] intersectionPoints)
        {
            return Intersection.CurveBrep(curve, brep, tolerance, out overlapCurves, out intersectionPoints, out double[] t);
        }

        // In this stub overlapCurves is always empty, and points come only from sign changes of
        // the signed distance along the curve, so a curve that merely touches a face without
        // passing through it is missed; the host's CurveBrep reports overlaps as curves.
        public static bool CurveBrep(Curve curve, Brep brep, double tolerance, out Curve[] overlapCurves, out Point3d[] intersectionPoints, out double[] curveParameters)
        {
            overlapCurves = new Curve[0];
            var hits = curve == null || brep == null ? null : BrepCuts.Crossings(curve, brep, tolerance);
            intersectionPoints = hits?.Select(h => h.Item2).ToArray() ?? new Point3d[0];
            curveParameters = hits?.Select(h => h.Item1).ToArray() ?? new double[0];
            return hits != null;
        }
    }
}

internal static class BrepCuts
{
    public static Curve[] Join(List<Line> lines, double tolerance)
    {
        if (lines.Count == 0) return new Curve[0];
        var joined = Curve.JoinCurves(lines.Select(l => (Curve)new LineCurve(l)), Math.Max(tolerance, 1e-9)) ?? new Curve[0];
        return joined.Where(c => c.GetBoundingBox(false).Diagonal.Length > Math.Max(tolerance, 1e-9)).ToArray();
    }

    // Points on the plane up to rounding count as on its positive side, so that a cut through grid points or vertices stays clean.
    static double Snap(double d) { return Math.Abs(d) < 1e-10 ? 1e-10 : d; }

    // Outline polygons of a planar face crossed with a plane; the crossings, sorted along the cut line, pair into segments.
    public static List<Line> PlanarFace(BrepFace face, Plane facePlane, Plane cut, double tolerance)
    {
        var result = new List<Line>();
        Vector3d dir = Vector3d.CrossProduct(facePlane.ZAxis, cut.ZAxis);
        if (dir.Length < 1e-9) return result;
        dir.Unitize();
        var hits = new List<Point3d>();
        foreach (BrepLoop loop in face.Loops)
        {
            var c = loop.To3dCurve();
            if (c == null) continue;
            var pl = SurfaceTools.Sample(c);
            for (int i = 0; i < pl.Count - 1; i++)
            {
                double da = Snap(cut.DistanceTo(pl[i])), db = Snap(cut.DistanceTo(pl[i + 1]));
                if ((da >= 0) != (db >= 0)) hits.Add(pl[i] + (pl[i + 1] - pl[i]) * (da / (da - db)));
            }
        }
        hits = hits.OrderBy(p => (p - facePlane.Origin) * dir).ToList();
        for (int i = 0; i + 1 < hits.Count; i += 2)
            if (hits[i].DistanceTo(hits[i + 1]) > tolerance) result.Add(new Line(hits[i], hits[i + 1]));
        return result;
    }

    // Marching squares of the signed distance to the plane over the face's parameter grid, inside the trims.
    public static List<Line> CurvedFace(BrepFace face, Plane cut, int n = 48)
    {
        Interval du = face.Domain(0), dv = face.Domain(1);
        var d = new double[n + 1, n + 1];
        for (int i = 0; i <= n; i++)
            for (int j = 0; j <= n; j++)
                d[i, j] = Snap(cut.DistanceTo(face.PointAt(du.ParameterAt((double)i / n), dv.ParameterAt((double)j / n))));
        Point3d Edge(int i1, int j1, int i2, int j2)
        {
            double t = d[i1, j1] / (d[i1, j1] - d[i2, j2]);
            double s0 = (i1 + (i2 - i1) * t) / n, s1 = (j1 + (j2 - j1) * t) / n;
            return face.PointAt(du.ParameterAt(s0), dv.ParameterAt(s1));
        }
        var result = new List<Line>();
        var corners = new[] { (0, 0), (1, 0), (1, 1), (0, 1) };
        for (int i = 0; i < n; i++)
            for (int j = 0; j < n; j++)
            {
                if (!SurfaceTools.FaceContains(face, du.ParameterAt((i + 0.5) / n), dv.ParameterAt((j + 0.5) / n))) continue;
                var pts = new List<Point3d>();
                for (int k = 0; k < 4; k++)
                {
                    var (ai, aj) = corners[k]; var (bi, bj) = corners[(k + 1) % 4];
                    int i1 = i + ai, j1 = j + aj, i2 = i + bi, j2 = j + bj;
                    if ((d[i1, j1] >= 0) == (d[i2, j2] >= 0)) continue;
                    pts.Add(i1 < i2 || (i1 == i2 && j1 < j2) ? Edge(i1, j1, i2, j2) : Edge(i2, j2, i1, j1));
                }
                for (int k = 0; k + 1 < pts.Count; k += 2)
                    if (pts[k].DistanceTo(pts[k + 1]) > 1e-12) result.Add(new Line(pts[k], pts[k + 1]));
            }
        return result;
    }

    // Sign changes of the distance to the Brep (negative behind the face normal) along the curve, refined by bisection.
    public static List<Tuple<double, Point3d>> Crossings(Curve curve, Brep brep, double tolerance, int samples = 200)
    {
        double Signed(double t)
        {
            Point3d p = curve.PointAt(t);
            SurfaceTools.BrepClosest(brep, p, out Point3d c, out int f, out double u, out double v, out Vector3d n);
            return (p - c) * n;
        }
        var result = new List<Tuple<double, Point3d>>();
        Interval dom = curve.Domain;
        double tPrev = dom.Min, sPrev = Signed(tPrev);
        for (int k = 1; k <= samples; k++)
        {
            double t = dom.ParameterAt((double)k / samples), s = Signed(t);
            if ((s >= 0) != (sPrev >= 0))
            {
                double lo = tPrev, hi = t, slo = sPrev;
                for (int it = 0; it < 60 && hi - lo > 1e-14 * (1 + Math.Abs(hi)); it++)
                {
                    double mid = 0.5 * (lo + hi), sm = Signed(mid);
                    if ((sm >= 0) == (slo >= 0)) { lo = mid; slo = sm; } else hi = mid;
                }
                double tc = 0.5 * (lo + hi);
                Point3d p = curve.PointAt(tc);
                SurfaceTools.BrepClosest(brep, p, out Point3d c, out int f, out double u, out double v, out Vector3d n);
                if (c.DistanceTo(p) <= Math.Max(tolerance, 1e-6) && (result.Count == 0 || result[result.Count - 1].Item2.DistanceTo(p) > tolerance))
                    result.Add(Tuple.Create(tc, p));
            }
            tPrev = t; sPrev = s;
        }
        return result;
    }
}
