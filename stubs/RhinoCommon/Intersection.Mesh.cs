// Stand-in for the host's mesh members of Rhino.Geometry.Intersect.Intersection that Rhino3dm lacks (ray, line,
// plane and mesh/mesh intersections), as C# 14 static extension members computed on the mesh triangles.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

public static class IntersectionMeshStandIn
{
    extension(Intersection)
    {
        /// Parameter of the first hit along the ray (in units of its direction), negative when none.
        public static double MeshRay(Mesh mesh, Ray3d ray)
        {
            var hits = MeshSearch.Of(mesh).Hits(ray.Position, ray.Direction, double.MaxValue);
            return hits.Count == 0 ? -1.0 : hits.Min(h => h.t);
        }

        // Here the points come back sorted from the line's start, exactly as MeshLineSorted gives
        // them, with hits closer than 1e-10 in line parameter merged into one; the host's MeshLine
        // does not promise an order.
        public static Point3d[] MeshLine(Mesh mesh, Line line, out int[] faceIds) => LineHits(mesh, line, out faceIds);

        /// The hits of the segment, sorted from its start.
        public static Point3d[] MeshLineSorted(Mesh mesh, Line line, out int[] faceIds) => LineHits(mesh, line, out faceIds);

        public static Polyline[] MeshPlane(Mesh mesh, Plane plane) => Section(mesh, plane);

        /// Intersection polylines of two meshes (triangle against triangle, chained within tolerance).
        public static Polyline[] MeshMeshAccurate(Mesh meshA, Mesh meshB, double tolerance)
        {
            var a = MeshSearch.Of(meshA); var b = MeshSearch.Of(meshB);
            double tol = Math.Max(tolerance, 1e-12);
            var pts = new List<Point3d>(); var grid = new Dictionary<(long, long, long), List<int>>();
            int Id(Point3d p)
            {
                long gx = (long)Math.Floor(p.X / tol), gy = (long)Math.Floor(p.Y / tol), gz = (long)Math.Floor(p.Z / tol);
                for (long i = gx - 1; i <= gx + 1; i++) for (long j = gy - 1; j <= gy + 1; j++) for (long k = gz - 1; k <= gz + 1; k++)
                    if (grid.TryGetValue((i, j, k), out var l)) foreach (int q in l) if (pts[q].DistanceTo(p) <= tol) return q;
                if (!grid.TryGetValue((gx, gy, gz), out var c)) grid[(gx, gy, gz)] = c = new List<int>();
                c.Add(pts.Count); pts.Add(p);
                return pts.Count - 1;
            }
            var segs = new List<(int, int)>(); var seen = new HashSet<long>();
            for (int ta = 0; ta < a.TF.Length; ta++)
            {
                var A = new[] { a.P(ta, 0), a.P(ta, 1), a.P(ta, 2) };
                var bb = new BoundingBox(A); bb.Inflate(tol);
                foreach (int tb in b.Near(bb))
                {
                    if (!TriTri(A, new[] { b.P(tb, 0), b.P(tb, 1), b.P(tb, 2) }, out var p, out var q)) continue;
                    int i = Id(p), j = Id(q);
                    if (i != j && seen.Add(MeshWork.Key(i, j))) segs.Add((i, j));
                }
            }
            return MeshWork.Chain(segs).Select(run => MeshWork.ToPolyline(run.Select(i => pts[i]))).Where(pl => pl.Count > 1).ToArray();
        }
    }

    static Point3d[] LineHits(Mesh mesh, Line line, out int[] faceIds)
    {
        var s = MeshSearch.Of(mesh);
        var hits = s.Hits(line.From, line.To - line.From, 1.0).OrderBy(h => h.t).ToList();
        var ts = new List<double>(); var faces = new List<int>();
        foreach (var h in hits)
        {
            if (ts.Count > 0 && h.t - ts[ts.Count - 1] <= 1e-10) continue;
            ts.Add(h.t); faces.Add(s.TF[h.tri]);
        }
        faceIds = faces.ToArray();
        return ts.Select(t => line.PointAt(t)).ToArray();
    }

    /// Faces cut by the plane, the crossings chained through the edges they lie on (a vertex on the plane counts as above it).
    internal static Polyline[] Section(Mesh mesh, Plane plane)
    {
        var v = mesh.Vertices.ToPoint3dArray(); var f = mesh.Faces.ToIntArray(false); var tv = MeshWork.TopoIds(v);
        var d = v.Select(p => plane.DistanceTo(p)).ToArray();
        var ids = new Dictionary<long, int>(); var pts = new List<Point3d>(); var segs = new List<(int, int)>();
        int Cross(int a, int b)
        {
            if (tv[a] > tv[b]) { var t = a; a = b; b = t; }
            long key = MeshWork.Key(tv[a], tv[b]);
            if (ids.TryGetValue(key, out int id)) return id;
            double s = d[a] / (d[a] - d[b]);
            ids[key] = pts.Count; pts.Add(v[a] + s * (v[b] - v[a]));
            return pts.Count - 1;
        }
        void Poly(int[] c)
        {
            var x = new List<int>();
            for (int k = 0; k < c.Length; k++) { int a = c[k], b = c[(k + 1) % c.Length]; if ((d[a] >= 0) != (d[b] >= 0)) x.Add(Cross(a, b)); }
            if (x.Count == 2 && x[0] != x[1]) segs.Add((x[0], x[1]));
            else if (x.Count == 4) { Poly(new[] { c[0], c[1], c[2] }); Poly(new[] { c[0], c[2], c[3] }); }
        }
        for (int i = 0; i < f.Length / 4; i++) Poly(MeshWork.Corners(f, i));
        return MeshWork.Chain(segs).Select(run => MeshWork.ToPolyline(run.Select(i => pts[i]))).Where(pl => pl.Count > 1).ToArray();
    }

    /// Segment where two triangles cross (coplanar ones give none).
    static bool TriTri(Point3d[] A, Point3d[] B, out Point3d p, out Point3d q)
    {
        p = q = Point3d.Unset;
        var nA = Vector3d.CrossProduct(A[1] - A[0], A[2] - A[0]); var nB = Vector3d.CrossProduct(B[1] - B[0], B[2] - B[0]);
        if (!nA.Unitize() || !nB.Unitize()) return false;
        var dir = Vector3d.CrossProduct(nA, nB);
        if (dir.Length < 1e-12) return false;
        if (!Cut(A, B[0], nB, out var a0, out var a1) || !Cut(B, A[0], nA, out var b0, out var b1)) return false;
        double sa0 = dir * (Vector3d)a0, sa1 = dir * (Vector3d)a1, sb0 = dir * (Vector3d)b0, sb1 = dir * (Vector3d)b1;
        if (sa0 > sa1) { (sa0, sa1) = (sa1, sa0); (a0, a1) = (a1, a0); }
        double lo = Math.Max(sa0, Math.Min(sb0, sb1)), hi = Math.Min(sa1, Math.Max(sb0, sb1));
        if (lo > hi) return false;
        Point3d At(double s) => sa1 - sa0 < 1e-300 ? a0 : a0 + (s - sa0) / (sa1 - sa0) * (a1 - a0);
        p = At(lo); q = At(hi);
        return true;
    }

    /// Where triangle T crosses the plane through o with normal n.
    static bool Cut(Point3d[] T, Point3d o, Vector3d n, out Point3d p, out Point3d q)
    {
        var d = T.Select(t => n * (t - o)).ToArray(); var x = new List<Point3d>();
        for (int k = 0; k < 3; k++)
        {
            int j = (k + 1) % 3;
            if (d[k] == 0) x.Add(T[k]);
            else if (d[k] * d[j] < 0) x.Add(T[k] + d[k] / (d[k] - d[j]) * (T[j] - T[k]));
        }
        p = x.Count > 0 ? x[0] : Point3d.Unset; q = x.Count > 1 ? x[x.Count - 1] : p;
        return x.Count > 0 && !d.All(z => z == 0);
    }
}
