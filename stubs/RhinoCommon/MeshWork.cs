// Stand-in helper for the host's mesh operations that Rhino3dm lacks: topology by position (as the host's
// topology vertices), sub-meshes, grouping and chaining of segments into polylines.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;

internal static class MeshWork
{
    internal static long Key(int a, int b) => a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;

    /// Topological vertex id of each mesh vertex: vertices at the same position share one.
    internal static int[] TopoIds(Point3d[] v)
    {
        var map = new Dictionary<Point3d, int>(); var id = new int[v.Length];
        for (int i = 0; i < v.Length; i++)
        {
            if (!map.TryGetValue(v[i], out int t)) { t = map.Count; map.Add(v[i], t); }
            id[i] = t;
        }
        return id;
    }

    internal static int[] Corners(int[] f, int i) =>
        f[4 * i + 2] == f[4 * i + 3] ? new[] { f[4 * i], f[4 * i + 1], f[4 * i + 2] } : new[] { f[4 * i], f[4 * i + 1], f[4 * i + 2], f[4 * i + 3] };

    /// Each face's edges, as its vertex indices in face order, that join two different topological vertices.
    internal static IEnumerable<(int face, int a, int b)> TopoEdges(int[] f, int[] tv)
    {
        for (int i = 0; i < f.Length / 4; i++)
        {
            var c = Corners(f, i);
            for (int k = 0; k < c.Length; k++)
                if (tv[c[k]] != tv[c[(k + 1) % c.Length]]) yield return (i, c[k], c[(k + 1) % c.Length]);
        }
    }

    internal static Vector3d FaceNormal(Point3d[] v, int[] f, int i)
    {
        var c = Corners(f, i);
        var n = c.Length == 3 ? Vector3d.CrossProduct(v[c[1]] - v[c[0]], v[c[2]] - v[c[0]]) : Vector3d.CrossProduct(v[c[2]] - v[c[0]], v[c[3]] - v[c[1]]);
        n.Unitize();
        return n;
    }

    internal static int Find(int[] p, int i) { while (p[i] != i) { p[i] = p[p[i]]; i = p[i]; } return i; }

    internal static void Union(int[] p, int a, int b) { a = Find(p, a); b = Find(p, b); if (a < b) p[b] = a; else if (b < a) p[a] = b; }

    internal static int[] NewSets(int n) { var p = new int[n]; for (int i = 0; i < n; i++) p[i] = i; return p; }

    /// Faces grouped so that faces with a common key (vertex index or topological vertex) fall together.
    internal static List<List<int>> FaceGroups(int[] f, int[] keyOf)
    {
        int fc = f.Length / 4, n = keyOf.Length == 0 ? 0 : keyOf.Max() + 1;
        var p = NewSets(fc); var first = Enumerable.Repeat(-1, n).ToArray();
        for (int i = 0; i < fc; i++)
            foreach (int c in Corners(f, i)) { int k = keyOf[c]; if (first[k] < 0) first[k] = i; else Union(p, first[k], i); }
        var groups = new Dictionary<int, List<int>>(); var res = new List<List<int>>();
        for (int i = 0; i < fc; i++)
        {
            int r = Find(p, i);
            if (!groups.TryGetValue(r, out var g)) { g = new List<int>(); groups.Add(r, g); res.Add(g); }
            g.Add(i);
        }
        return res;
    }

    /// A new mesh per group of faces, with their vertices, normals, colours and texture coordinates.
    internal static Mesh[] SubMeshes(Mesh mesh, IEnumerable<List<int>> groups)
    {
        var v = mesh.Vertices.ToPoint3dArray(); var f = mesh.Faces.ToIntArray(false);
        bool hasN = mesh.Normals.Count == v.Length, hasC = mesh.VertexColors.Count == v.Length, hasT = mesh.TextureCoordinates.Count == v.Length;
        var nrm = hasN ? mesh.Normals.ToFloatArray() : null; var col = hasC ? mesh.VertexColors.ToARGBArray() : null; var tc = hasT ? mesh.TextureCoordinates.ToFloatArray() : null;
        return groups.Select(faces =>
        {
            var map = new Dictionary<int, int>(); var m = new Mesh();
            var pts = new List<Point3d>(); var ns = new List<Vector3f>(); var cs = new List<Color>(); var ts = new List<Point2f>(); var fs = new List<MeshFace>();
            int Map(int i)
            {
                if (map.TryGetValue(i, out int j)) return j;
                j = pts.Count; map.Add(i, j); pts.Add(v[i]);
                if (hasN) ns.Add(new Vector3f(nrm[3 * i], nrm[3 * i + 1], nrm[3 * i + 2]));
                if (hasC) cs.Add(Color.FromArgb(col[i]));
                if (hasT) ts.Add(new Point2f(tc[2 * i], tc[2 * i + 1]));
                return j;
            }
            foreach (int i in faces)
            {
                int a = Map(f[4 * i]), b = Map(f[4 * i + 1]), c = Map(f[4 * i + 2]), d = Map(f[4 * i + 3]);
                fs.Add(c == d ? new MeshFace(a, b, c) : new MeshFace(a, b, c, d));
            }
            m.Vertices.AddVertices(pts);
            m.Faces.AddFaces(fs);
            if (hasN) m.Normals.AddRange(ns.ToArray());
            if (hasC) m.VertexColors.AppendColors(cs.ToArray());
            if (hasT) m.TextureCoordinates.AddRange(ts.ToArray());
            if (!hasN) m.Normals.ComputeNormals();
            m.FaceNormals.ComputeFaceNormals();
            // Rhino3dm builds a mesh's topology lazily and not safely from several threads at once; callers read the
            // pieces' topology from parallel loops, so it is built here once.
            _ = m.TopologyVertices.Count + m.TopologyEdges.Count;
            return m;
        }).ToArray();
    }

    /// Segments (point ids) chained into runs; a closed run ends with its first id.
    internal static List<List<int>> Chain(IList<(int a, int b)> segs)
    {
        var at = new Dictionary<int, List<int>>();
        for (int i = 0; i < segs.Count; i++)
            foreach (int k in new[] { segs[i].a, segs[i].b }) { if (!at.TryGetValue(k, out var l)) at[k] = l = new List<int>(); l.Add(i); }
        var used = new bool[segs.Count]; var res = new List<List<int>>();
        void Walk(int start)
        {
            int cur = start; var run = new List<int> { start };
            while (true)
            {
                int s = at[cur].FindIndex(i => !used[i]);
                if (s < 0) break;
                s = at[cur][s];
                used[s] = true;
                cur = segs[s].a == cur ? segs[s].b : segs[s].a;
                run.Add(cur);
                if (cur == start) break;
            }
            if (run.Count > 1) res.Add(run);
        }
        foreach (var s in segs) foreach (int k in new[] { s.a, s.b }) if (at[k].Count != 2) while (at[k].Any(i => !used[i])) Walk(k);
        for (int i = 0; i < segs.Count; i++) if (!used[i]) Walk(segs[i].a);
        return res;
    }

    internal static Polyline ToPolyline(IEnumerable<Point3d> pts)
    {
        var pl = new Polyline();
        foreach (var p in pts) if (pl.Count == 0 || pl[pl.Count - 1].DistanceTo(p) > 1e-12) pl.Add(p);
        return pl;
    }

    /// Normal and centre of a polygon (Newell), for a plane to work in.
    internal static Plane FitPlane(IList<Point3d> pts)
    {
        var n = Vector3d.Zero; var c = Point3d.Origin;
        for (int i = 0; i < pts.Count; i++)
        {
            Point3d p = pts[i], q = pts[(i + 1) % pts.Count];
            n += new Vector3d((p.Y - q.Y) * (p.Z + q.Z), (p.Z - q.Z) * (p.X + q.X), (p.X - q.X) * (p.Y + q.Y));
            c += p;
        }
        if (pts.Count > 0) c /= pts.Count;
        if (!n.Unitize()) n = Vector3d.ZAxis;
        return new Plane(c, n);
    }
}
