// Stand-in helper for the host's mesh queries that Rhino3dm lacks (closest point, ray and segment hits):
// the mesh's triangles in a bounding-volume tree, kept per mesh while its counts and sampled vertices stay the same.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Rhino.Geometry;

internal sealed class MeshSearch
{
    internal readonly Point3d[] V;
    internal readonly int[] F;   // A,B,C,D per face (D == C for triangles)
    internal readonly int[] T;   // 3 vertex indices per triangle: (A,B,C) and, for quads, (A,C,D)
    internal readonly int[] TF;  // face of each triangle
    readonly int[] ord;          // triangles in tree order
    double[] cen, key;           // while building: triangle centres (times 3) and sort keys
    readonly List<double> box = new List<double>();
    readonly List<int> node = new List<int>(); // per node: left child (-1 for a leaf), right child, start, count
    readonly int[] sampleV; readonly Point3f[] sampleP; readonly int vc, fc;

    static readonly ConditionalWeakTable<Mesh, MeshSearch> cache = new ConditionalWeakTable<Mesh, MeshSearch>();

    internal static MeshSearch Of(Mesh mesh)
    {
        lock (cache)
        {
            // A cached tree is reused when the vertex and face counts match and up to 32 evenly
            // spaced vertices and faces are unchanged, so an edit to any other vertex or face
            // keeps the old tree and the old V and F. RhinoCommon's own mesh queries read the mesh
            // as it stands.
            if (cache.TryGetValue(mesh, out var s) && s.Matches(mesh)) return s;
            s = new MeshSearch(mesh);
            cache.Remove(mesh);
            cache.Add(mesh, s);
            return s;
        }
    }

    internal MeshSearch(Mesh mesh)
    {
        V = mesh.Vertices.ToPoint3dArray();
        F = mesh.Faces.ToIntArray(false);
        vc = V.Length; fc = F.Length / 4;
        var t = new List<int>(); var tf = new List<int>();
        for (int f = 0; f < fc; f++)
        {
            int a = F[4 * f], b = F[4 * f + 1], c = F[4 * f + 2], d = F[4 * f + 3];
            t.Add(a); t.Add(b); t.Add(c); tf.Add(f);
            if (d != c) { t.Add(a); t.Add(c); t.Add(d); tf.Add(f); }
        }
        T = t.ToArray(); TF = tf.ToArray();
        ord = new int[TF.Length]; cen = new double[3 * TF.Length]; key = new double[TF.Length];
        for (int i = 0; i < ord.Length; i++) { ord[i] = i; for (int k = 0; k < 3; k++) cen[3 * i + k] = P(i, 0)[k] + P(i, 1)[k] + P(i, 2)[k]; }
        if (ord.Length > 0) Build(0, ord.Length);
        cen = key = null;
        int n = Math.Min(vc, 32);
        sampleV = new int[n]; sampleP = new Point3f[n];
        for (int i = 0; i < n; i++) { sampleV[i] = (int)((long)i * (vc - 1) / Math.Max(1, n - 1)); sampleP[i] = mesh.Vertices[sampleV[i]]; }
    }

    bool Matches(Mesh mesh)
    {
        if (mesh.Vertices.Count != vc || mesh.Faces.Count != fc) return false;
        for (int i = 0; i < sampleV.Length; i++) if (mesh.Vertices[sampleV[i]] != sampleP[i]) return false;
        for (int i = 0; i < Math.Min(fc, 32); i++)
        {
            int f = (int)((long)i * (fc - 1) / Math.Max(1, Math.Min(fc, 32) - 1));
            var mf = mesh.Faces[f];
            if (mf.A != F[4 * f] || mf.B != F[4 * f + 1] || mf.C != F[4 * f + 2] || mf.D != F[4 * f + 3]) return false;
        }
        return true;
    }

    internal Point3d P(int tri, int k) => V[T[3 * tri + k]];

    int Build(int start, int count)
    {
        int id = node.Count / 4;
        node.Add(-1); node.Add(-1); node.Add(start); node.Add(count);
        var bb = new double[] { double.MaxValue, double.MaxValue, double.MaxValue, double.MinValue, double.MinValue, double.MinValue };
        var cb = (double[])bb.Clone();
        for (int i = start; i < start + count; i++)
            for (int k = 0; k < 3; k++)
            {
                for (int c = 0; c < 3; c++) { double x = V[T[3 * ord[i] + c]][k]; bb[k] = Math.Min(bb[k], x); bb[k + 3] = Math.Max(bb[k + 3], x); }
                cb[k] = Math.Min(cb[k], cen[3 * ord[i] + k]); cb[k + 3] = Math.Max(cb[k + 3], cen[3 * ord[i] + k]);
            }
        box.AddRange(bb);
        if (count <= 4) return id;
        double dx = cb[3] - cb[0], dy = cb[4] - cb[1], dz = cb[5] - cb[2];
        int axis = dx >= dy && dx >= dz ? 0 : dy >= dz ? 1 : 2;
        for (int i = start; i < start + count; i++) key[i] = cen[3 * ord[i] + axis];
        Array.Sort(key, ord, start, count);
        int half = count / 2;
        int l = Build(start, half), r = Build(start + half, count - half);
        node[4 * id] = l; node[4 * id + 1] = r;
        return id;
    }

    double BoxDistance2(int n, Point3d p)
    {
        double d = 0;
        for (int k = 0; k < 3; k++)
        {
            double lo = box[6 * n + k], hi = box[6 * n + 3 + k], v = p[k];
            if (v < lo) d += (lo - v) * (lo - v); else if (v > hi) d += (v - hi) * (v - hi);
        }
        return d;
    }

    bool BoxHitsRay(int n, Point3d o, Vector3d dir, double tmax)
    {
        double t0 = 0, t1 = tmax;
        for (int k = 0; k < 3; k++)
        {
            double lo = box[6 * n + k], hi = box[6 * n + 3 + k];
            if (Math.Abs(dir[k]) < 1e-300) { if (o[k] < lo || o[k] > hi) return false; continue; }
            double a = (lo - o[k]) / dir[k], b = (hi - o[k]) / dir[k];
            if (a > b) { var s = a; a = b; b = s; }
            t0 = Math.Max(t0, a); t1 = Math.Min(t1, b);
            if (t0 > t1 * (1 + 1e-12) + 1e-12) return false;
        }
        return true;
    }

    /// Closest point on the triangles; the triangle and its barycentric weights (for its three corners).
    internal bool Closest(Point3d p, double maxDist, out int tri, out double[] w, out Point3d q)
    {
        tri = -1; w = null; q = Point3d.Unset;
        if (ord.Length == 0) return false;
        double best = maxDist > 0 ? maxDist * maxDist : double.MaxValue;
        var stack = new Stack<int>(); stack.Push(0);
        while (stack.Count > 0)
        {
            int n = stack.Pop();
            if (BoxDistance2(n, p) > best) continue;
            if (node[4 * n] < 0)
            {
                for (int i = node[4 * n + 2]; i < node[4 * n + 2] + node[4 * n + 3]; i++)
                {
                    var c = ClosestOnTriangle(p, P(ord[i], 0), P(ord[i], 1), P(ord[i], 2), out var bw);
                    double d = p.DistanceToSquared(c);
                    if (d < best || (tri < 0 && d <= best)) { best = d; tri = ord[i]; w = bw; q = c; }
                }
            }
            else
            {
                int l = node[4 * n], r = node[4 * n + 1];
                if (BoxDistance2(l, p) < BoxDistance2(r, p)) { stack.Push(r); stack.Push(l); } else { stack.Push(l); stack.Push(r); }
            }
        }
        return tri >= 0;
    }

    /// All hits of o + t*dir for 0 <= t <= tmax, as (t, triangle).
    internal List<(double t, int tri)> Hits(Point3d o, Vector3d dir, double tmax)
    {
        var res = new List<(double, int)>();
        // Hits come in tree order, not sorted by t. A ray through an edge that two triangles
        // share, such as a quad's diagonal, can be listed once for each of them, because
        // RayTriangle accepts weights up to 1e-12 outside a triangle.
        foreach (int tri in Leaves(n => BoxHitsRay(n, o, dir, tmax)))
            if (RayTriangle(o, dir, P(tri, 0), P(tri, 1), P(tri, 2), out double t) && t >= 0 && t <= tmax) res.Add((t, tri));
        return res;
    }

    /// Triangles whose bounding box meets bb.
    internal List<int> Near(BoundingBox bb)
    {
        return Leaves(n => bb.Min.X <= box[6 * n + 3] && bb.Max.X >= box[6 * n] && bb.Min.Y <= box[6 * n + 4] && bb.Max.Y >= box[6 * n + 1]
            && bb.Min.Z <= box[6 * n + 5] && bb.Max.Z >= box[6 * n + 2]).ToList();
    }

    /// The triangles of the leaves reached through nodes that pass the test.
    IEnumerable<int> Leaves(Func<int, bool> enter)
    {
        if (ord.Length == 0) yield break;
        var stack = new Stack<int>(); stack.Push(0);
        while (stack.Count > 0)
        {
            int n = stack.Pop();
            if (!enter(n)) continue;
            if (node[4 * n] >= 0) { stack.Push(node[4 * n]); stack.Push(node[4 * n + 1]); continue; }
            for (int i = node[4 * n + 2]; i < node[4 * n + 2] + node[4 * n + 3]; i++) yield return ord[i];
        }
    }

    /// Möller–Trumbore, two-sided.
    internal static bool RayTriangle(Point3d o, Vector3d d, Point3d a, Point3d b, Point3d c, out double t)
    {
        t = 0;
        Vector3d e1 = b - a, e2 = c - a, pv = Vector3d.CrossProduct(d, e2);
        double det = e1 * pv;
        if (Math.Abs(det) < 1e-300) return false;
        Vector3d tv = o - a;
        double u = (tv * pv) / det;
        const double eps = 1e-12;
        if (u < -eps || u > 1 + eps) return false;
        Vector3d qv = Vector3d.CrossProduct(tv, e1);
        double v = (d * qv) / det;
        if (v < -eps || u + v > 1 + eps) return false;
        t = (e2 * qv) / det;
        return true;
    }

    /// Closest point on triangle abc (Ericson), with barycentric weights for a, b, c.
    internal static Point3d ClosestOnTriangle(Point3d p, Point3d a, Point3d b, Point3d c, out double[] w)
    {
        Vector3d ab = b - a, ac = c - a, ap = p - a;
        double d1 = ab * ap, d2 = ac * ap;
        if (d1 <= 0 && d2 <= 0) { w = new[] { 1.0, 0, 0 }; return a; }
        Vector3d bp = p - b; double d3 = ab * bp, d4 = ac * bp;
        if (d3 >= 0 && d4 <= d3) { w = new[] { 0, 1.0, 0 }; return b; }
        double vc = d1 * d4 - d3 * d2;
        if (vc <= 0 && d1 >= 0 && d3 <= 0) { double v = d1 / (d1 - d3); w = new[] { 1 - v, v, 0 }; return a + v * ab; }
        Vector3d cp = p - c; double d5 = ab * cp, d6 = ac * cp;
        if (d6 >= 0 && d5 <= d6) { w = new[] { 0, 0, 1.0 }; return c; }
        double vb = d5 * d2 - d1 * d6;
        if (vb <= 0 && d2 >= 0 && d6 <= 0) { double v = d2 / (d2 - d6); w = new[] { 1 - v, 0, v }; return a + v * ac; }
        double va = d3 * d6 - d5 * d4;
        if (va <= 0 && (d4 - d3) >= 0 && (d5 - d6) >= 0) { double v = (d4 - d3) / ((d4 - d3) + (d5 - d6)); w = new[] { 0, 1 - v, v }; return b + v * (c - b); }
        double den = va + vb + vc;
        if (Math.Abs(den) < 1e-300) { w = new[] { 1.0, 0, 0 }; return a; }
        double vv = vb / den, ww = vc / den;
        w = new[] { 1 - vv - ww, vv, ww };
        return a + ab * vv + ac * ww;
    }

    /// Weights of a triangle's corners spread on the face's four corners (A,B,C,D).
    internal double[] FaceWeights(int tri, double[] w) => IsSecond(tri) ? new[] { w[0], 0, w[1], w[2] } : new[] { w[0], w[1], w[2], 0 };

    /// Whether the triangle is a quad's second one, (A,C,D).
    internal bool IsSecond(int tri) => tri > 0 && TF[tri - 1] == TF[tri];
}
