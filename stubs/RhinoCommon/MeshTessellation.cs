// Stand-in helper for the host's planar mesh tessellation (Mesh.CreateFromTessellation, CreateFromClosedPolyline,
// CreatePatch): constrained Delaunay triangulation in a plane, trimmed by the closed constraint loops (even-odd).
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

internal static class MeshTessellation
{
    /// Points and constraint polylines (3D) triangulated as seen in the plane; the vertices keep their 3D positions.
    internal static Mesh Run(IEnumerable<Point3d> points, IEnumerable<IEnumerable<Point3d>> lines, Plane plane)
    {
        var p3 = new List<Point3d>(); var x = new List<double>(); var y = new List<double>();
        var all = (points ?? Enumerable.Empty<Point3d>()).ToList();
        var polys = (lines ?? Enumerable.Empty<IEnumerable<Point3d>>()).Where(l => l != null).Select(l => l.ToList()).ToList();
        var bb = new BoundingBox(all.Concat(polys.SelectMany(l => l)));
        if (!bb.IsValid) return null;
        double eps = 1e-9 * Math.Max(1, bb.Diagonal.Length);
        var grid = new Dictionary<(long, long), List<int>>();
        int Add(Point3d p)
        {
            plane.ClosestParameter(p, out double u, out double v);
            // Points whose plane coordinates lie within eps of each other on both axes become one
            // vertex. That vertex keeps the 3D position of the first point added, even where the
            // points differ in height off the plane.
            long gu = (long)Math.Floor(u / eps), gv = (long)Math.Floor(v / eps);
            for (long a = gu - 1; a <= gu + 1; a++)
                for (long b = gv - 1; b <= gv + 1; b++)
                    if (grid.TryGetValue((a, b), out var l)) foreach (int i in l) if (Math.Abs(x[i] - u) <= eps && Math.Abs(y[i] - v) <= eps) return i;
            if (!grid.TryGetValue((gu, gv), out var c)) grid[(gu, gv)] = c = new List<int>();
            c.Add(p3.Count); p3.Add(p); x.Add(u); y.Add(v);
            return p3.Count - 1;
        }
        foreach (var p in all) Add(p);
        var cons = new List<(int, int)>(); var loops = new List<List<int>>();
        foreach (var l in polys)
        {
            var ids = l.Select(Add).ToList();
            for (int i = 0; i + 1 < ids.Count; i++) if (ids[i] != ids[i + 1]) cons.Add((ids[i], ids[i + 1]));
            // Only a polyline of at least four ids whose first and last ids coincide counts as a
            // closed loop for trimming. Any other polyline only adds constraint edges.
            if (ids.Count > 3 && ids[0] == ids[ids.Count - 1]) loops.Add(ids);
        }
        if (p3.Count < 3) return null;
        int n = p3.Count;
        var tris = Delaunay(x, y);
        // No vertex is ever added here. Constraint segments that cross each other are not split,
        // and a segment is silently left out where the triangles it crosses do not give two simple
        // boundary chains from a to b.
        foreach (var c in cons) Enforce(tris, x, y, c.Item1, c.Item2, eps);
        tris = tris.Where(t => t[0] < n && t[1] < n && t[2] < n && Orient(x, y, t[0], t[1], t[2]) != 0).ToList();
        if (loops.Count > 0)
            tris = tris.Where(t =>
            {
                double cx = (x[t[0]] + x[t[1]] + x[t[2]]) / 3, cy = (y[t[0]] + y[t[1]] + y[t[2]]) / 3;
                return loops.Count(lp => Inside(lp, x, y, cx, cy)) % 2 == 1;
            }).ToList();
        var m = new Mesh();
        m.Vertices.AddVertices(p3);
        m.Faces.AddFaces(tris.Select(t => new MeshFace(t[0], t[1], t[2])));
        m.Vertices.CullUnused();
        m.Normals.ComputeNormals(); m.FaceNormals.ComputeFaceNormals();
        return m;
    }

    static double Orient(List<double> x, List<double> y, int a, int b, int c) => (x[b] - x[a]) * (y[c] - y[a]) - (y[b] - y[a]) * (x[c] - x[a]);

    static bool Inside(List<int> loop, List<double> x, List<double> y, double px, double py)
    {
        bool c = false;
        for (int i = 0, j = loop.Count - 1; i < loop.Count; j = i++)
        {
            double xi = x[loop[i]], yi = y[loop[i]], xj = x[loop[j]], yj = y[loop[j]];
            if ((yi > py) != (yj > py) && px < (xj - xi) * (py - yi) / (yj - yi) + xi) c = !c;
        }
        return c;
    }

    /// Bowyer–Watson over points sorted by x, counter-clockwise triangles; the three corners of the enclosing triangle are appended to x, y.
    static List<int[]> Delaunay(List<double> x, List<double> y)
    {
        int n = x.Count;
        double minX = x.Min(), maxX = x.Max(), minY = y.Min(), maxY = y.Max();
        double cx = (minX + maxX) / 2, cy = (minY + maxY) / 2, m = Math.Max(maxX - minX, maxY - minY) + 1e-9;
        x.AddRange(new[] { cx - 100 * m, cx + 100 * m, cx }); y.AddRange(new[] { cy - 100 * m, cy - 100 * m, cy + 100 * m });
        var px = x.Select(v => v - cx).ToList(); var py = y.Select(v => v - cy).ToList();
        var active = new List<double[]>(); var done = new List<double[]>();
        double[] Tri(int a, int b, int c)
        {
            double ax = px[a], ay = py[a], bx = px[b], by = py[b], qx = px[c], qy = py[c];
            double d = 2 * (ax * (by - qy) + bx * (qy - ay) + qx * (ay - by));
            if (Math.Abs(d) < 1e-300) return new double[] { a, b, c, 0, 0, double.MaxValue };
            double a2 = ax * ax + ay * ay, b2 = bx * bx + by * by, c2 = qx * qx + qy * qy;
            double ux = (a2 * (by - qy) + b2 * (qy - ay) + c2 * (ay - by)) / d, uy = (a2 * (qx - bx) + b2 * (ax - qx) + c2 * (bx - ax)) / d;
            return new double[] { a, b, c, ux, uy, (ax - ux) * (ax - ux) + (ay - uy) * (ay - uy) };
        }
        active.Add(Tri(n, n + 1, n + 2));
        foreach (int i in Enumerable.Range(0, n).OrderBy(i => px[i]))
        {
            var edges = new Dictionary<long, (int, int)>();
            for (int k = active.Count - 1; k >= 0; k--)
            {
                var t = active[k]; double dx = px[i] - t[3], dy = py[i] - t[4];
                double r2 = t[5] * (1 + 1e-9);
                if (dx > 0 && dx * dx > r2) { done.Add(t); active.RemoveAt(k); continue; }
                if (dx * dx + dy * dy > r2) continue;
                for (int e = 0; e < 3; e++)
                {
                    int a = (int)t[e], b = (int)t[(e + 1) % 3]; long key = MeshWork.Key(a, b);
                    if (edges.ContainsKey(key)) edges.Remove(key); else edges[key] = (a, b);
                }
                active.RemoveAt(k);
            }
            foreach (var (a, b) in edges.Values) active.Add(Tri(a, b, i));
        }
        return done.Concat(active).Select(t => new[] { (int)t[0], (int)t[1], (int)t[2] }).ToList();
    }

    /// Makes segment a-b an edge: split at points lying on it, then the triangles it crosses are replaced.
    static void Enforce(List<int[]> tris, List<double> x, List<double> y, int a, int b, double eps)
    {
        double dx = x[b] - x[a], dy = y[b] - y[a], len2 = dx * dx + dy * dy;
        if (len2 == 0) return;
        var on = new List<(double s, int i)>();
        var used = new HashSet<int>(tris.SelectMany(t => t));
        foreach (int i in used)
        {
            if (i == a || i == b) continue;
            double s = ((x[i] - x[a]) * dx + (y[i] - y[a]) * dy) / len2;
            if (s <= 0 || s >= 1) continue;
            if (Math.Abs(Orient(x, y, a, b, i)) / Math.Sqrt(len2) <= eps) on.Add((s, i));
        }
        if (on.Count > 0)
        {
            var ids = new[] { a }.Concat(on.OrderBy(o => o.s).Select(o => o.i)).Concat(new[] { b }).ToList();
            for (int k = 0; k + 1 < ids.Count; k++) Enforce(tris, x, y, ids[k], ids[k + 1], 0);
            return;
        }
        if (tris.Any(t => HasEdge(t, a, b))) return;
        bool Crosses(int u, int v) =>
            u != a && u != b && v != a && v != b &&
            Math.Sign(Orient(x, y, a, b, u)) * Math.Sign(Orient(x, y, a, b, v)) < 0 && Math.Sign(Orient(x, y, u, v, a)) * Math.Sign(Orient(x, y, u, v, b)) < 0;
        var cut = tris.Where(t => Crosses(t[0], t[1]) || Crosses(t[1], t[2]) || Crosses(t[2], t[0])).ToList();
        if (cut.Count == 0) return;
        var dir = new HashSet<long>(cut.SelectMany(t => new[] { D(t[0], t[1]), D(t[1], t[2]), D(t[2], t[0]) }));
        var next = new Dictionary<int, int>();
        foreach (var t in cut)
            for (int e = 0; e < 3; e++)
            {
                int u = t[e], v = t[(e + 1) % 3];
                if (dir.Contains(D(v, u))) continue;
                if (next.ContainsKey(u)) return;
                next[u] = v;
            }
        if (!next.ContainsKey(a) || !next.ContainsKey(b)) return;
        var c1 = new List<int> { a }; while (c1[c1.Count - 1] != b && c1.Count <= next.Count) c1.Add(next[c1[c1.Count - 1]]);
        var c2 = new List<int> { b }; while (c2[c2.Count - 1] != a && c2.Count <= next.Count) c2.Add(next[c2[c2.Count - 1]]);
        if (c1[c1.Count - 1] != b || c2[c2.Count - 1] != a) return;
        foreach (var t in cut) tris.Remove(t);
        EarClip(c1, x, y, tris); EarClip(c2, x, y, tris);
    }

    static long D(int u, int v) => ((long)u << 32) | (uint)v;

    static bool HasEdge(int[] t, int a, int b) => (t[0] == a || t[1] == a || t[2] == a) && (t[0] == b || t[1] == b || t[2] == b);

    /// Counter-clockwise polygon into triangles.
    static void EarClip(List<int> poly, List<double> x, List<double> y, List<int[]> tris)
    {
        var p = new List<int>(poly);
        while (p.Count > 3)
        {
            int best = -1;
            for (int i = 0; i < p.Count && best < 0; i++)
            {
                int a = p[(i + p.Count - 1) % p.Count], b = p[i], c = p[(i + 1) % p.Count];
                if (Orient(x, y, a, b, c) <= 0) continue;
                bool empty = true;
                foreach (int q in p)
                    if (q != a && q != b && q != c && Orient(x, y, a, b, q) >= 0 && Orient(x, y, b, c, q) >= 0 && Orient(x, y, c, a, q) >= 0) { empty = false; break; }
                if (empty) best = i;
            }
            if (best < 0) best = 0;
            tris.Add(new[] { p[(best + p.Count - 1) % p.Count], p[best], p[(best + 1) % p.Count] });
            p.RemoveAt(best);
        }
        if (p.Count == 3) tris.Add(p.ToArray());
    }
}
