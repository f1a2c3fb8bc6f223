// Stand-in for the host's face and Brep splitting (BrepFace.Split by curves, Brep.Split by a Brep) on planar
// faces: the face outline and the cutting curves form a planar arrangement whose bounded faces become the pieces.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

internal static class PlanarSplit
{
    // Pieces of a planar face cut by curves; null when the face is not planar or nothing cuts it.
    public static List<Brep> Face(BrepFace face, IEnumerable<Curve> cutters, double tol) { return Face(face, cutters, tol, out List<Point3d> probes); }

    // probes: a point inside each piece.
    public static List<Brep> Face(BrepFace face, IEnumerable<Curve> cutters, double tol, out List<Point3d> probes)
    {
        probes = new List<Point3d>();
        tol = Math.Max(tol, 1e-9);
        if (!face.TryGetPlane(out Plane plane, tol)) return null;
        Point3d To2d(Point3d p) { plane.ClosestParameter(p, out double x, out double y); return new Point3d(x, y, 0); }
        var loops = new List<List<Point3d>>();
        foreach (BrepLoop loop in face.Loops)
        {
            var c = loop.To3dCurve();
            if (c != null) loops.Add(SurfaceTools.Sample(c).Select(To2d).ToList());
        }
        var segs = new List<(Point3d a, Point3d b)>();
        foreach (var l in loops) for (int i = 0; i + 1 < l.Count; i++) segs.Add((l[i], l[i + 1]));
        int boundary = segs.Count;
        foreach (var c in cutters ?? new Curve[0])
        {
            if (c == null) continue;
            var pl = SurfaceTools.Sample(c);
            for (int i = 0; i + 1 < pl.Count; i++)
                if (Math.Abs(plane.DistanceTo(pl[i])) < tol * 10 && Math.Abs(plane.DistanceTo(pl[i + 1])) < tol * 10) segs.Add((To2d(pl[i]), To2d(pl[i + 1])));
        }
        if (segs.Count == boundary) return null;
        bool InDomain(double x, double y)
        {
            for (int i = 0; i < loops.Count; i++)
                if (SurfaceTools.InPolygon(loops[i], x, y) != (i == 0)) return false;
            return true;
        }
        var faces = Arrangement(segs, tol, InDomain);
        if (faces.Count < 2) return null;
        var result = new List<Brep>();
        foreach (var (f, probe) in faces)
        {
            var b = Brep.CreateTrimmedPlane(plane, new PolylineCurve(f[0].Select(p => plane.PointAt(p.X, p.Y))));
            if (b == null) continue;
            for (int h = 1; h < f.Count; h++) b.Loops.AddPlanarFaceLoop(0, BrepLoopType.Inner, new[] { new PolylineCurve(f[h].Select(p => plane.PointAt(p.X, p.Y))) });
            result.Add(b);
            probes.Add(plane.PointAt(probe.X, probe.Y));
        }
        return result;
    }

    // Bounded faces (outline first, then holes) of the arrangement of 2D segments whose inside lies in the domain.
    static List<(List<List<Point3d>>, Point3d)> Arrangement(List<(Point3d a, Point3d b)> segs, double tol, Func<double, double, bool> inDomain)
    {
        var verts = new List<Point3d>();
        int Vertex(Point3d p)
        {
            for (int i = 0; i < verts.Count; i++) if (verts[i].DistanceTo(p) <= tol) return i;
            verts.Add(p); return verts.Count - 1;
        }
        // Split every segment where another crosses or touches it.
        var cuts = segs.Select(s => new List<double> { 0, 1 }).ToList();
        for (int i = 0; i < segs.Count; i++)
            for (int j = i + 1; j < segs.Count; j++)
            {
                var (a, b) = segs[i]; var (c, d) = segs[j];
                Vector3d r = b - a, s = d - c;
                double den = r.X * s.Y - r.Y * s.X;
                if (Math.Abs(den) > 1e-12 * r.Length * s.Length)
                {
                    double t = ((c.X - a.X) * s.Y - (c.Y - a.Y) * s.X) / den, u = ((c.X - a.X) * r.Y - (c.Y - a.Y) * r.X) / den;
                    double ti = tol / Math.Max(r.Length, 1e-30), ui = tol / Math.Max(s.Length, 1e-30);
                    if (t >= -ti && t <= 1 + ti && u >= -ui && u <= 1 + ui) { cuts[i].Add(Math.Max(0, Math.Min(1, t))); cuts[j].Add(Math.Max(0, Math.Min(1, u))); }
                }
                foreach (var (k, p, q, o) in new[] { (i, a, b, c), (i, a, b, d), (j, c, d, a), (j, c, d, b) })
                {
                    Vector3d e = q - p; double len2 = e * e;
                    if (len2 <= 0) continue;
                    double t = ((o - p) * e) / len2;
                    if (t > 0 && t < 1 && (p + e * t).DistanceTo(o) <= tol) cuts[k].Add(t);
                }
            }
        var adj = new Dictionary<int, HashSet<int>>();
        void Link(int x, int y) { if (x == y) return; if (!adj.ContainsKey(x)) adj[x] = new HashSet<int>(); if (!adj.ContainsKey(y)) adj[y] = new HashSet<int>(); adj[x].Add(y); adj[y].Add(x); }
        for (int i = 0; i < segs.Count; i++)
        {
            var ts = cuts[i].Distinct().OrderBy(t => t).ToList();
            for (int k = 0; k + 1 < ts.Count; k++)
                Link(Vertex(segs[i].a + (segs[i].b - segs[i].a) * ts[k]), Vertex(segs[i].a + (segs[i].b - segs[i].a) * ts[k + 1]));
        }
        // Drop dangling edges.
        for (bool again = true; again;)
        {
            again = false;
            foreach (var v in adj.Keys.ToList())
                if (adj[v].Count < 2) { foreach (var w in adj[v]) adj[w].Remove(v); adj.Remove(v); again = true; }
        }
        // Trace every directed edge once, turning as far right as possible: bounded faces come out counter-clockwise.
        var used = new HashSet<(int, int)>();
        var ccw = new List<List<Point3d>>(); var cw = new List<List<Point3d>>();
        double Angle(int from, int to) => Math.Atan2(verts[to].Y - verts[from].Y, verts[to].X - verts[from].X);
        foreach (var u0 in adj.Keys)
            foreach (var v0 in adj[u0])
            {
                if (used.Contains((u0, v0))) continue;
                var cycle = new List<Point3d>();
                int u = u0, v = v0;
                while (used.Add((u, v)) && cycle.Count <= verts.Count * 2)
                {
                    cycle.Add(verts[u]);
                    double back = Angle(v, u);
                    int next = adj[v].Where(w => w != u || adj[v].Count == 1).OrderBy(w => { double d = Angle(v, w) - back; while (d <= 1e-12) d += 2 * Math.PI; return d; }).Last();
                    u = v; v = next;
                }
                cycle.Add(cycle[0]);
                double area = Signed(cycle);
                if (Math.Abs(area) < tol * tol) continue;
                (area > 0 ? ccw : cw).Add(cycle);
            }
        // Keep faces inside the domain (probe just left of the first edge); inner cycles become holes of the smallest face around them.
        bool Probe(List<Point3d> c, out double x, out double y)
        {
            x = y = 0;
            foreach (double f in new[] { 0.25, 0.05, 0.01, 0.001 })
                for (int k = 0; k + 1 < c.Count; k++)
                {
                    Vector3d e = c[k + 1] - c[k]; double len = e.Length;
                    if (len <= tol) continue;
                    Point3d m = c[k] + e * 0.5;
                    x = m.X - e.Y * f; y = m.Y + e.X * f;
                    if (SurfaceTools.InPolygon(c, x, y)) return true;
                }
            return false;
        }
        var faces = new List<(List<List<Point3d>>, Point3d)>();
        foreach (var c in ccw)
            if (Probe(c, out double x, out double y) && inDomain(x, y)) faces.Add((new List<List<Point3d>> { c }, new Point3d(x, y, 0)));
        double Signed(List<Point3d> c) => c.Zip(c.Skip(1), (p, q) => p.X * q.Y - q.X * p.Y).Sum();
        double Area(List<Point3d> c) => Math.Abs(Signed(c));
        foreach (var h in cw.OrderByDescending(Area).Skip(1))
            faces.Select(f => f.Item1).Where(f => SurfaceTools.InPolygon(f[0], h[0].X, h[0].Y)).OrderBy(f => Area(f[0])).FirstOrDefault()?.Add(h);
        return faces;
    }
}

public static class BrepSplitStandIn
{
    extension(BrepFace face)
    {
        // Planar faces are cut into pieces (one face each in the result); other faces come back whole.
        public Brep Split(IEnumerable<Curve> curves, double tolerance)
        {
            // Pieces are built from sampled polygon outlines and appended without joining, so
            // neighbouring pieces share no edges; RhinoCommon splits faces of any surface type,
            // not only planar ones.
            var pieces = PlanarSplit.Face(face, curves, tolerance);
            if (pieces == null) return face.DuplicateFace(false);
            var result = new Brep();
            foreach (var p in pieces) result.Append(p);
            return result;
        }
    }

    extension(Brep brep)
    {
        // Planar faces are cut along their meeting lines with the cutter's planar faces; the pieces are gathered by side.
        public Brep[] Split(Brep cutter, double intersectionTolerance)
        {
            if (brep == null || cutter == null) return new Brep[0];
            // RhinoCommon returns each separate piece as its own Brep. Here every piece is merged
            // into at most two Breps, one for each side of the cutter, and the side is judged by
            // the normal at the closest cutter point. Non-planar faces are not cut at all and are
            // assigned to a side whole.
            Brep front = null, back = null;
            foreach (BrepFace f in brep.Faces)
            {
                var single = f.DuplicateFace(false);
                Rhino.Geometry.Intersect.Intersection.BrepBrep(single, cutter, intersectionTolerance, out Curve[] cuts, out Point3d[] pts);
                var pieces = PlanarSplit.Face(single.Faces[0], cuts, intersectionTolerance) ?? new List<Brep> { single };
                foreach (var p in pieces)
                {
                    var probe = p.Faces[0].PointAt(p.Faces[0].Domain(0).Mid, p.Faces[0].Domain(1).Mid);
                    var c = p.Faces[0].Loops.Count > 0 ? p.Faces[0].OuterLoop.To3dCurve() : null;
                    if (c != null) { var pl = SurfaceTools.Sample(c); probe = new Point3d(pl.Take(pl.Count - 1).Aggregate(Point3d.Origin, (s, q) => s + q) / Math.Max(1, pl.Count - 1)); }
                    SurfaceTools.BrepClosest(cutter, probe, out Point3d cp, out int fi, out double u, out double v, out Vector3d n);
                    bool isFront = (probe - cp) * n >= 0;
                    ref Brep side = ref isFront ? ref front : ref back;
                    if (side == null) side = p.DuplicateBrep(); else side.Append(p);
                }
            }
            return front == null || back == null ? new Brep[0] : new[] { front, back };
        }
    }
}

public static class BrepBooleanStandIn
{
    extension(Brep)
    {
        // Coplanar planar faces only: the pieces of the first Brep's faces, cut by the second's outlines, that lie on the second.
        // Other Breps have no Boolean kernel here: empty result.
        public static Brep[] CreateBooleanIntersection(Brep firstBrep, Brep secondBrep, double tolerance, bool manifoldOnly)
        {
            // manifoldOnly is ignored, and closed solids get no volume intersection. Only the
            // joined overlap of coplanar faces is returned, whereas RhinoCommon intersects the
            // solids themselves.
            var kept = new List<Brep>();
            tolerance = Math.Max(tolerance, 1e-9);
            if (firstBrep == null || secondBrep == null) return new Brep[0];
            foreach (BrepFace fa in firstBrep.Faces)
                foreach (BrepFace fb in secondBrep.Faces)
                {
                    if (!fa.TryGetPlane(out Plane pa, tolerance) || !fb.TryGetPlane(out Plane pb, tolerance) || Math.Abs(pa.ZAxis * pb.ZAxis) < 1 - 1e-9 || Math.Abs(pb.DistanceTo(pa.Origin)) > tolerance) continue;
                    var cutters = fb.Loops.Select(l => l.To3dCurve()).Where(c => c != null).ToList();
                    var pieces = PlanarSplit.Face(fa, cutters, tolerance, out List<Point3d> probes);
                    if (pieces == null)
                    {
                        // Uncut: the face lies wholly on the other one or wholly off it.
                        if (SurfaceTools.Sample(fa.OuterLoop.To3dCurve()).All(p => SurfaceTools.FaceClosest(fb, p, out double u0, out double v0).DistanceTo(p) <= tolerance)) kept.Add(fa.DuplicateFace(false));
                        continue;
                    }
                    for (int i = 0; i < pieces.Count; i++)
                        if (SurfaceTools.FaceClosest(fb, probes[i], out double u, out double v).DistanceTo(probes[i]) <= tolerance) kept.Add(pieces[i]);
                }
            return kept.Count == 0 ? new Brep[0] : Brep.JoinBreps(kept, tolerance);
        }
    }
}
