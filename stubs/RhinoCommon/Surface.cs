// Stand-in for the host's Surface and NurbsSurface members that Rhino3dm lacks (closest point, extrusion,
// rebuild, network surface), with the sampled-surface helpers that the Brep, sweep and intersection stand-ins share.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

public static class SurfaceStandIn
{
    extension(Surface surface)
    {
        // Grid search over the domain, then Gauss-Newton on PointAt.
        public bool ClosestPoint(Point3d testPoint, out double u, out double v)
        {
            Interval du = surface.Domain(0), dv = surface.Domain(1);
            int n = surface.IsPlanar() ? 2 : 12;
            double best = double.MaxValue; u = du.Mid; v = dv.Mid;
            for (int i = 0; i <= n; i++)
                for (int j = 0; j <= n; j++)
                {
                    double uu = du.ParameterAt((double)i / n), vv = dv.ParameterAt((double)j / n);
                    double d = surface.PointAt(uu, vv).DistanceToSquared(testPoint);
                    if (d < best) { best = d; u = uu; v = vv; }
                }
            for (int it = 0; it < 30; it++)
            {
                if (!surface.Evaluate(u, v, 1, out Point3d pt, out Vector3d[] der) || der == null || der.Length < 2) break;
                Vector3d su = der[0], sv = der[1], r = testPoint - pt;
                double a = su * su, b = su * sv, c = sv * sv, e = su * r, f = sv * r, det = a * c - b * b;
                if (Math.Abs(det) < 1e-30) break;
                double stepU = (c * e - b * f) / det, stepV = (a * f - b * e) / det;
                double nu = Math.Max(du.Min, Math.Min(du.Max, u + stepU)), nv = Math.Max(dv.Min, Math.Min(dv.Max, v + stepV));
                bool done = Math.Abs(nu - u) < 1e-12 * (1 + du.Length) && Math.Abs(nv - v) < 1e-12 * (1 + dv.Length);
                u = nu; v = nv;
                if (done) break;
            }
            return surface.IsValid;
        }
    }

    extension(Surface)
    {
        public static Surface CreateExtrusion(Curve profile, Vector3d direction)
        {
            var moved = profile.DuplicateCurve();
            moved.Translate(direction);
            return NurbsSurface.CreateRuledSurface(profile, moved);
        }
    }

    extension(NurbsSurface surface)
    {
        // Plain: control points resampled on the surface at the Greville parameters of a clamped uniform knot vector.
        public NurbsSurface Rebuild(int uDegree, int vDegree, int uPointCount, int vPointCount)
        {
            if (uPointCount <= uDegree || vPointCount <= vDegree) return null;
            Interval du = surface.Domain(0), dv = surface.Domain(1);
            var pts = new Point3d[uPointCount, vPointCount];
            for (int i = 0; i < uPointCount; i++)
                for (int j = 0; j < vPointCount; j++)
                    pts[i, j] = surface.PointAt(du.ParameterAt(Greville(i, uPointCount, uDegree)), dv.ParameterAt(Greville(j, vPointCount, vDegree)));
            return SurfaceTools.FromGrid(pts, uDegree, vDegree);
        }
    }

    extension(NurbsSurface)
    {
        // Plain: a Coons patch bounded by the outermost u and v curves; the inner curves and the tolerances are not used.
        public static NurbsSurface CreateNetworkSurface(IEnumerable<Curve> uCurves, int uContinuityStart, int uContinuityEnd, IEnumerable<Curve> vCurves, int vContinuityStart, int vContinuityEnd, double edgeTolerance, double interiorTolerance, double angleTolerance, out int error)
        {
            var u = uCurves?.Where(c => c != null).ToList() ?? new List<Curve>();
            var v = vCurves?.Where(c => c != null).ToList() ?? new List<Curve>();
            error = 1;
            if (u.Count < 2 || v.Count < 2) return null;
            var s = SurfaceTools.Coons(new[] { u[0], v[v.Count - 1], u[u.Count - 1], v[0] });
            if (s != null) error = 0;
            return s;
        }
    }

    static double Greville(int i, int count, int degree)
    {
        int spans = count - degree;
        double sum = 0;
        for (int k = 1; k <= degree; k++) sum += Math.Max(0, Math.Min(spans, i + k - degree));
        return degree == 0 ? (double)i / Math.Max(1, count - 1) : sum / degree / spans;
    }
}

// Shared helpers of the geometry stand-ins: sampled surfaces, loops and point tests.
internal static class SurfaceTools
{
    // Clamped uniform NURBS surface with the grid as control points (degree 1 passes through every point).
    public static NurbsSurface FromGrid(Point3d[,] pts, int uDegree = 1, int vDegree = 1)
    {
        int nu = pts.GetLength(0), nv = pts.GetLength(1);
        uDegree = Math.Min(uDegree, nu - 1); vDegree = Math.Min(vDegree, nv - 1);
        if (uDegree < 1 || vDegree < 1) return null;
        var s = NurbsSurface.Create(3, false, uDegree + 1, vDegree + 1, nu, nv);
        s.KnotsU.CreateUniformKnots(1.0 / (nu - uDegree));
        s.KnotsV.CreateUniformKnots(1.0 / (nv - vDegree));
        for (int i = 0; i < nu; i++)
            for (int j = 0; j < nv; j++)
                s.Points.SetPoint(i, j, pts[i, j]);
        return s.IsValid ? s : null;
    }

    public static Point3d At(Curve c, double s) { return c.PointAt(c.Domain.ParameterAt(s)); }

    // Points of a curve: its vertices when it is a polyline, else n + 1 samples over the domain.
    public static Polyline Sample(Curve c, int n = 64)
    {
        if (c.TryGetPolyline(out Polyline pl)) return pl;
        pl = new Polyline();
        for (int i = 0; i <= n; i++) pl.Add(At(c, (double)i / n));
        return pl;
    }

    // Orients the curves so that each one starts where the one before ends.
    public static List<Curve> Chain(IEnumerable<Curve> curves)
    {
        var list = curves.Where(c => c != null).Select(c => c.DuplicateCurve()).ToList();
        for (int i = 1; i < list.Count; i++)
        {
            Point3d end = list[i - 1].PointAtEnd;
            if (list[i].PointAtEnd.DistanceTo(end) < list[i].PointAtStart.DistanceTo(end)) list[i].Reverse();
        }
        return list;
    }

    // Coons patch of two to four edges given in loop order; a missing fourth edge collapses to a point.
    public static NurbsSurface Coons(IList<Curve> edges, int n = 16)
    {
        var e = Chain(edges);
        if (e.Count == 2)
        {
            // Two opposite edges: ruled between them, the second run the same way as the first.
            Curve a = e[0], b = e[1];
            if (a.PointAtStart.DistanceTo(b.PointAtStart) + a.PointAtEnd.DistanceTo(b.PointAtEnd) > a.PointAtStart.DistanceTo(b.PointAtEnd) + a.PointAtEnd.DistanceTo(b.PointAtStart)) b.Reverse();
            return NurbsSurface.CreateRuledSurface(a, b);
        }
        if (e.Count < 3) return null;
        Curve c0 = e[0], c1 = e[1], c2 = e[2];
        Curve c3 = e.Count > 3 ? e[3] : new LineCurve(c2.PointAtEnd, c0.PointAtStart);
        var pts = new Point3d[n + 1, n + 1];
        Point3d p00 = c0.PointAtStart, p10 = c0.PointAtEnd, p11 = c1.PointAtEnd, p01 = c2.PointAtEnd;
        for (int i = 0; i <= n; i++)
            for (int j = 0; j <= n; j++)
            {
                double s = (double)i / n, t = (double)j / n;
                Point3d u0 = At(c0, s), u1 = At(c2, 1 - s), v0 = At(c3, 1 - t), v1 = At(c1, t);
                pts[i, j] = new Point3d(
                    (1 - t) * u0.X + t * u1.X + (1 - s) * v0.X + s * v1.X - ((1 - s) * (1 - t) * p00.X + s * (1 - t) * p10.X + (1 - s) * t * p01.X + s * t * p11.X),
                    (1 - t) * u0.Y + t * u1.Y + (1 - s) * v0.Y + s * v1.Y - ((1 - s) * (1 - t) * p00.Y + s * (1 - t) * p10.Y + (1 - s) * t * p01.Y + s * t * p11.Y),
                    (1 - t) * u0.Z + t * u1.Z + (1 - s) * v0.Z + s * v1.Z - ((1 - s) * (1 - t) * p00.Z + s * (1 - t) * p10.Z + (1 - s) * t * p01.Z + s * t * p11.Z));
            }
        return FromGrid(pts);
    }

    public static bool InPolygon(IList<Point3d> poly, double x, double y)
    {
        bool inside = false;
        for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
            if ((poly[i].Y > y) != (poly[j].Y > y) && x < (poly[j].X - poly[i].X) * (y - poly[i].Y) / (poly[j].Y - poly[i].Y) + poly[i].X)
                inside = !inside;
        return inside;
    }

    // True when the parameter point lies on the trimmed face: inside its outer loop and outside its holes.
    public static bool FaceContains(BrepFace face, double u, double v)
    {
        foreach (BrepLoop loop in face.Loops)
        {
            var c = loop.To2dCurve();
            if (c == null) continue;
            bool inside = InPolygon(Sample(c), u, v);
            if (loop.LoopType == BrepLoopType.Outer ? !inside : inside) return false;
        }
        return true;
    }

    // Closest point on a trimmed face: on the surface when it falls inside the trims, else on the loops.
    public static Point3d FaceClosest(BrepFace face, Point3d p, out double u, out double v)
    {
        ((Surface)face).ClosestPoint(p, out u, out v);
        Point3d c = face.PointAt(u, v);
        if (FaceContains(face, u, v)) return c;
        double best = double.MaxValue;
        foreach (BrepLoop loop in face.Loops)
        {
            var c3 = loop.To3dCurve();
            if (c3 == null) continue;
            Point3d q = Sample(c3).ClosestPoint(p);
            if (q.DistanceTo(p) < best) { best = q.DistanceTo(p); c = q; }
        }
        ((Surface)face).ClosestPoint(c, out u, out v);
        return c;
    }

    // Closest point over all faces, nearest bounding boxes first.
    public static bool BrepClosest(Brep brep, Point3d p, out Point3d closest, out int faceIndex, out double u, out double v, out Vector3d normal)
    {
        closest = Point3d.Unset; faceIndex = -1; u = v = 0; normal = Vector3d.Unset;
        if (brep == null) return false;
        double best = double.MaxValue;
        var order = brep.Faces.Select(f => new { f, d = f.GetBoundingBox(false).ClosestPoint(p).DistanceTo(p) }).OrderBy(x => x.d);
        foreach (var x in order)
        {
            if (x.d > best) break;
            Point3d c = FaceClosest(x.f, p, out double fu, out double fv);
            double d = c.DistanceTo(p);
            if (d < best) { best = d; closest = c; faceIndex = x.f.FaceIndex; u = fu; v = fv; normal = x.f.NormalAt(fu, fv); }
        }
        return faceIndex >= 0;
    }
}
