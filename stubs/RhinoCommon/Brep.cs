// Stand-in for the host's Brep members that Rhino3dm lacks. Closest point, area, point containment, planar
// Breps, joins along coincident edges, coplanar merges, pipes on straight rails and planar caps are computed; the heavy kernel
// operations (Boolean intersection, lofts and edge surfaces) act plainly. Splits: BrepSplit.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

public static class BrepStandIn
{
    extension(Brep brep)
    {
        // Trimmed faces are honoured; the normal follows the face orientation.
        public bool ClosestPoint(Point3d testPoint, out Point3d closestPoint, out ComponentIndex ci, out double s, out double t, double maximumDistance, out Vector3d normal)
        {
            ci = ComponentIndex.Unset;
            bool ok = SurfaceTools.BrepClosest(brep, testPoint, out closestPoint, out int face, out s, out t, out normal);
            if (!ok || (maximumDistance > 0 && closestPoint.DistanceTo(testPoint) > maximumDistance))
            {
                closestPoint = Point3d.Unset; normal = Vector3d.Unset; s = t = 0;
                return false;
            }
            // The component index always names a face in this stub, unlike RhinoCommon, which
            // reports a Brep edge or vertex when the closest point lies on one.
            ci = new ComponentIndex(ComponentIndexType.BrepFace, face);
            return true;
        }

        // Planar faces: outline polygons (Newell); other faces: midpoint quadrature of |Su x Sv| over the trimmed domain.
        public double GetArea(double relativeTolerance, double absoluteTolerance)
        {
            // Neither tolerance sets the accuracy in this stub. Planar loops are sampled at 128
            // points and other faces use a fixed 48 by 48 grid, unlike RhinoCommon, which computes
            // the area to the requested relative and absolute tolerances.
            double area = 0;
            foreach (BrepFace face in brep.Faces)
            {
                if (face.IsPlanar(Math.Max(absoluteTolerance, 1e-9)))
                {
                    foreach (BrepLoop loop in face.Loops)
                    {
                        var c = loop.To3dCurve();
                        if (c == null) continue;
                        var pl = SurfaceTools.Sample(c, 128);
                        var sum = Vector3d.Zero;
                        for (int i = 0; i < pl.Count - 1; i++) sum += Vector3d.CrossProduct(new Vector3d(pl[i]), new Vector3d(pl[i + 1]));
                        area += (loop.LoopType == BrepLoopType.Outer ? 0.5 : -0.5) * sum.Length;
                    }
                    continue;
                }
                Interval du = face.Domain(0), dv = face.Domain(1);
                const int n = 48;
                for (int i = 0; i < n; i++)
                    for (int j = 0; j < n; j++)
                    {
                        double u = du.ParameterAt((i + 0.5) / n), v = dv.ParameterAt((j + 0.5) / n);
                        if (!SurfaceTools.FaceContains(face, u, v) || !face.Evaluate(u, v, 1, out Point3d p, out Vector3d[] d)) continue;
                        area += Vector3d.CrossProduct(d[0], d[1]).Length * du.Length * dv.Length / (n * n);
                    }
            }
            return area;
        }

        // A closed Brep holds the point when a ray from it crosses the Brep an odd number of times.
        public bool IsPointInside(Point3d point, double tolerance, bool strictlyInside)
        {
            if (!brep.IsSolid || !SurfaceTools.BrepClosest(brep, point, out Point3d c, out int f, out double u, out double v, out Vector3d n)) return false;
            if (c.DistanceTo(point) <= Math.Max(tolerance, 1e-12)) return !strictlyInside;
            var box = brep.GetBoundingBox(false);
            var dir = new Vector3d(0.5773, 0.5779, 0.5767);
            var ray = new LineCurve(point, point + dir * (box.Diagonal.Length + point.DistanceTo(box.Center) + 1));
            return BrepCuts.Crossings(ray, brep, Math.Max(tolerance, 1e-9), 400).Count % 2 == 1;
        }

        // Caps each closed planar naked loop with a trimmed plane; null when nothing was capped.
        public Brep CapPlanarHoles(double tolerance)
        {
            var naked = brep.DuplicateNakedEdgeCurves(true, true);
            if (naked == null || naked.Length == 0) return null;
            var pieces = new List<Brep> { brep };
            foreach (var loop in Curve.JoinCurves(naked, tolerance))
            {
                if (!loop.IsClosed || !loop.TryGetPlane(out Plane plane, tolerance)) continue;
                var cap = Brep.CreateTrimmedPlane(plane, loop);
                if (cap != null) pieces.Add(cap);
            }
            if (pieces.Count == 1) return null;
            var result = BrepJoin.Join(pieces, Math.Max(tolerance, 1e-9));
            // Outward normals: a point just off the first face, on its normal side, must lie outside.
            var face = result.Faces[0];
            double mu = face.Domain(0).Mid, mv = face.Domain(1).Mid;
            var probe = face.PointAt(mu, mv) + face.NormalAt(mu, mv) * (1e-4 * result.GetBoundingBox(false).Diagonal.Length);
            if (result.IsSolid && SurfaceTools.FaceContains(face, mu, mv) && result.IsPointInside(probe, 0, true)) result.Flip();
            return result;
        }

        // Planar faces that share an edge and lie in one plane become one face (outline from their outer edges).
        public bool MergeCoplanarFaces(double tolerance)
        {
            tolerance = Math.Max(tolerance, 1e-9);
            int n = brep.Faces.Count;
            var group = Enumerable.Range(0, n).ToArray();
            int Find(int i) => group[i] == i ? i : group[i] = Find(group[i]);
            var planes = new Plane[n];
            var planar = new bool[n];
            for (int i = 0; i < n; i++) planar[i] = brep.Faces[i].TryGetPlane(out planes[i], tolerance);
            foreach (BrepEdge e in brep.Edges)
            {
                var ti = e.TrimIndices();
                if (ti.Length != 2) continue;
                int a = brep.Trims[ti[0]].Face.FaceIndex, b = brep.Trims[ti[1]].Face.FaceIndex;
                if (a != b && planar[a] && planar[b] && Math.Abs(planes[a].ZAxis * planes[b].ZAxis) > 1 - 1e-9 && Math.Abs(planes[a].DistanceTo(planes[b].Origin)) <= tolerance)
                    group[Find(a)] = Find(b);
            }
            var groups = Enumerable.Range(0, n).GroupBy(Find).ToList();
            if (groups.All(g => g.Count() == 1)) return false;
            var pieces = new List<Brep>();
            foreach (var g in groups)
            {
                if (g.Count() == 1) { pieces.Add(brep.Faces[g.Key].DuplicateFace(false)); continue; }
                var outline = new List<Curve>();
                foreach (int fi in g)
                    foreach (BrepLoop loop in brep.Faces[fi].Loops)
                        foreach (BrepTrim t in loop.Trims)
                            if (t.Edge != null && t.Edge.TrimIndices().Count(k => Find(brep.Trims[k].Face.FaceIndex) == g.Key) == 1) outline.Add(t.Edge.DuplicateCurve());
                var merged = Brep.CreatePlanarBreps(Curve.JoinCurves(outline, tolerance), tolerance);
                if (merged == null) return false;
                pieces.AddRange(merged);
            }
            var result = BrepJoin.Join(pieces, tolerance);
            for (int i = n - 1; i >= 0; i--) brep.Faces.RemoveAt(i);
            brep.Compact();
            brep.Append(result);
            return true;
        }
    }

    extension(Brep)
    {
        // Faces rebuilt into one Brep whose coincident edges (same ends and middle within tolerance) are shared,
        // returned as its connected pieces. Edges meeting in a T stay naked.
        public static Brep[] JoinBreps(IEnumerable<Brep> brepsToJoin, double tolerance)
        {
            var list = brepsToJoin?.Where(b => b != null).ToList();
            if (list == null || list.Count == 0) return null;
            var joined = BrepJoin.Join(list, Math.Max(tolerance, 1e-9));
            var parts = joined.GetConnectedComponents();
            return parts != null && parts.Length > 0 ? parts : new[] { joined };
        }

        // Closed planar curves nested by containment: even depth is an outline, odd depth a hole of its parent.
        public static Brep[] CreatePlanarBreps(IEnumerable<Curve> inputLoops, double tolerance)
        {
            var loops = new List<(Curve c, Plane p, Polyline pl, List<Point3d> flat)>();
            foreach (var c in inputLoops ?? new Curve[0])
                if (c != null && c.IsClosed && c.TryGetPlane(out Plane p, Math.Max(tolerance, 1e-9)))
                {
                    var pl = SurfaceTools.Sample(c);
                    loops.Add((c, p, pl, pl.Select(q => { p.ClosestParameter(q, out double x, out double y); return new Point3d(x, y, 0); }).ToList()));
                }
            if (loops.Count == 0) return null;
            bool Inside(int a, int b)
            {
                if (Math.Abs(loops[a].p.ZAxis * loops[b].p.ZAxis) < 0.999 || Math.Abs(loops[b].p.DistanceTo(loops[a].p.Origin)) > Math.Max(tolerance, 1e-9) * 10) return false;
                loops[b].p.ClosestParameter(loops[a].pl[0], out double ax, out double ay);
                return SurfaceTools.InPolygon(loops[b].flat, ax, ay);
            }
            var parents = new List<int>[loops.Count];
            for (int i = 0; i < loops.Count; i++)
            {
                parents[i] = new List<int>();
                for (int j = 0; j < loops.Count; j++) if (i != j && Inside(i, j)) parents[i].Add(j);
            }
            var result = new List<Brep>();
            for (int i = 0; i < loops.Count; i++)
            {
                if (parents[i].Count % 2 == 1) continue;
                var b = Brep.CreateTrimmedPlane(loops[i].p, loops[i].c);
                if (b == null) continue;
                for (int j = 0; j < loops.Count; j++)
                    if (parents[j].Count == parents[i].Count + 1 && parents[j].Contains(i)) b.Loops.AddPlanarFaceLoop(0, BrepLoopType.Inner, new[] { loops[j].c });
                result.Add(b);
            }
            return result.Count > 0 ? result.ToArray() : null;
        }

        public static Brep[] CreatePlanarBreps(Curve inputLoop, double tolerance) { return Brep.CreatePlanarBreps(new[] { inputLoop }, tolerance); }

        // Plain: one surface through the curves, straight (ruled) between neighbouring curves.
        public static Brep[] CreateFromLoft(IEnumerable<Curve> curves, Point3d start, Point3d end, LoftType loftType, bool closed)
        {
            // This stub ignores start, end and loftType, so every loft runs straight between
            // neighbouring sections. In RhinoCommon, LoftType.Normal and the other smooth types
            // give curved surfaces, and start and end points that are set close the loft to a
            // point.
            var list = curves?.Where(c => c != null).ToList();
            if (list == null || list.Count < 2) return new Brep[0];
            if (closed) list.Add(list[0]);
            var sections = list.Select(c => c.TryGetPolyline(out Polyline pl) ? pl : null).ToList();
            bool poly = sections.All(pl => pl != null && pl.Count == sections[0].Count);
            int m = poly ? sections[0].Count : 65;
            var pts = new Point3d[m, list.Count];
            for (int j = 0; j < list.Count; j++)
                for (int i = 0; i < m; i++)
                    pts[i, j] = poly ? sections[j][i] : SurfaceTools.At(list[j], i / 64.0);
            var s = SurfaceTools.FromGrid(pts);
            var b = s?.ToBrep();
            return b == null ? new Brep[0] : new[] { b };
        }

        // Plain: ruled or Coons patch of two to four edges.
        public static Brep CreateEdgeSurface(IEnumerable<Curve> curves)
        {
            var list = curves?.Where(c => c != null).ToList();
            if (list == null || list.Count < 2 || list.Count > 4) return null;
            return SurfaceTools.Coons(list)?.ToBrep();
        }

        // Exact on a straight rail (a cylinder); other rails get a circle carried along the rail.
        public static Brep[] CreatePipe(Curve rail, double radius, bool localBlending, PipeCapMode cap, bool fitRail, double absoluteTolerance, double angleToleranceRadians)
        {
            // This stub ignores localBlending, fitRail and angleToleranceRadians, which
            // RhinoCommon uses to shape the pipe along the rail.
            if (rail == null || radius <= 0) return new Brep[0];
            Vector3d dir = rail.PointAtEnd - rail.PointAtStart;
            if (rail.IsLinear(absoluteTolerance) && dir.Length > 0)
            {
                var cyl = new Cylinder(new Circle(new Plane(rail.PointAtStart, dir), radius), dir.Length);
                // Any cap mode other than None gives flat caps here, whereas in RhinoCommon
                // PipeCapMode.Round gives rounded ends.
                return new[] { Brep.CreateFromCylinder(cyl, cap != PipeCapMode.None, cap != PipeCapMode.None) };
            }
            var circle = new Circle(new Plane(rail.PointAtStart, rail.TangentAtStart), radius).ToNurbsCurve();
            // The cap mode is not passed on for a curved rail, unlike RhinoCommon, which caps the
            // ends of any rail as asked.
            var b = SweepTools.AlongRail(rail, circle);
            return b == null ? new Brep[0] : new[] { b };
        }
    }
}

internal static class BrepJoin
{
    // Every face with its surface and trims goes into a new Brep; vertices and edges that coincide are shared.
    public static Brep Join(IList<Brep> breps, double tol)
    {
        var r = new Brep();
        var verts = new List<Point3d>();
        int V(Point3d p)
        {
            for (int i = 0; i < verts.Count; i++) if (verts[i].DistanceTo(p) <= tol) return i;
            r.Vertices.Add(p, tol); verts.Add(p); return verts.Count - 1;
        }
        var edges = new List<(int a, int b, Curve c, Vector3d tangent)>();
        var ends = new List<Point3d>();
        foreach (var brep in breps) foreach (BrepEdge e in brep.Edges) { ends.Add(e.PointAtStart); ends.Add(e.PointAtEnd); }
        foreach (var brep in breps)
            foreach (BrepFace face in brep.Faces)
            {
                var nf = r.Faces.Add(r.AddSurface((Surface)face.UnderlyingSurface().Duplicate()));
                nf.OrientationIsReversed = face.OrientationIsReversed;
                foreach (BrepLoop loop in face.Loops)
                {
                    var nl = r.Loops.Add(loop.LoopType, nf);
                    foreach (BrepTrim trim in loop.Trims)
                    foreach (var (c2Curve, e3) in Pieces(face, trim, ends, tol))
                    {
                        int c2 = r.AddTrimCurve(c2Curve);
                        if (e3 == null)
                        {
                            r.Trims.AddSingularTrim(r.Vertices[V(trim.StartVertex.Location)], nl, trim.IsoStatus, c2).SetTolerances(0, 0);
                            continue;
                        }
                        int va = V(e3.PointAtStart), vb = V(e3.PointAtEnd);
                        Point3d mid = e3.PointAt(e3.Domain.Mid);
                        int ei = edges.FindIndex(e => ((e.a == va && e.b == vb) || (e.a == vb && e.b == va)) && Closest(e.c.PointAt, e.c.Domain, mid, out double t) <= tol);
                        bool same = true;
                        if (ei < 0) { r.Edges.Add(va, vb, r.AddEdgeCurve(e3), tol); edges.Add((va, vb, e3, e3.TangentAtStart)); ei = edges.Count - 1; }
                        else same = va != vb ? edges[ei].a == va : edges[ei].tangent * e3.TangentAtStart > 0;
                        var nt = r.Trims.Add(r.Edges[ei], trim.IsReversed() == same, nl, c2);
                        nt.IsoStatus = trim.IsoStatus;
                        nt.SetTolerances(0, 0);
                        nt.TrimType = trim.TrimType == BrepTrimType.Seam ? BrepTrimType.Seam : BrepTrimType.Boundary;
                    }
                }
            }
        foreach (BrepTrim t in r.Trims)
            if (t.Edge != null && t.TrimType != BrepTrimType.Seam && t.Edge.TrimCount > 1) t.TrimType = BrepTrimType.Mated;
        // Orient the faces consistently: across an edge of two faces, their trims must run opposite ways.
        var done = new bool[r.Faces.Count];
        for (int start = 0; start < r.Faces.Count; start++)
        {
            if (done[start]) continue;
            done[start] = true;
            var queue = new Queue<int>(new[] { start });
            while (queue.Count > 0)
            {
                var f = r.Faces[queue.Dequeue()];
                foreach (BrepLoop loop in f.Loops)
                    foreach (BrepTrim t in loop.Trims)
                    {
                        var ti = t.Edge?.TrimIndices();
                        if (ti == null || ti.Length != 2) continue;
                        var other = r.Trims[ti[0] == t.TrimIndex ? ti[1] : ti[0]];
                        var g = other.Face;
                        if (g.FaceIndex == f.FaceIndex || done[g.FaceIndex]) continue;
                        if ((t.IsReversed() != f.OrientationIsReversed) == (other.IsReversed() != g.OrientationIsReversed)) g.OrientationIsReversed = !g.OrientationIsReversed;
                        done[g.FaceIndex] = true;
                        queue.Enqueue(g.FaceIndex);
                    }
            }
        }
        return r;
    }

    // Trim and edge curves of a trim, cut where an edge end of the other faces lies inside its (open) edge, so that edges meeting in a T can be shared.
    static List<(Curve, Curve)> Pieces(BrepFace face, BrepTrim trim, List<Point3d> ends, double tol)
    {
        var c2 = trim.DuplicateCurve();
        var e3 = trim.Edge?.DuplicateCurve();
        var whole = new List<(Curve, Curve)> { (c2, e3) };
        if (e3 == null || e3.IsClosed) return whole;
        var box = e3.GetBoundingBox(false); box.Inflate(tol);
        var cuts = new List<(double t, Point3d p)>();
        foreach (var p in ends)
            if (box.Contains(p) && p.DistanceTo(e3.PointAtStart) > tol && p.DistanceTo(e3.PointAtEnd) > tol && Closest(e3.PointAt, e3.Domain, p, out double t) <= tol && cuts.All(c => c.p.DistanceTo(p) > tol))
                cuts.Add((t, p));
        if (cuts.Count == 0) return whole;
        var e3Parts = e3.Split(cuts.Select(c => c.t).OrderBy(t => t));
        var c2Parts = c2.Split(cuts.Select(c => { Closest(x => { var q = c2.PointAt(x); return face.PointAt(q.X, q.Y); }, c2.Domain, c.p, out double s); return s; }).OrderBy(x => x));
        if (e3Parts == null || c2Parts == null || e3Parts.Length != cuts.Count + 1 || c2Parts.Length != e3Parts.Length) return whole;
        return c2Parts.Select((c, k) => (c, e3Parts[trim.IsReversed() ? e3Parts.Length - 1 - k : k])).ToList();
    }

    // Distance from a point to a parametrised curve: nearest of 64 samples, refined by ternary search around it.
    static double Closest(Func<double, Point3d> at, Interval d, Point3d p, out double t)
    {
        int best = 0; double bd = double.MaxValue;
        for (int i = 0; i <= 64; i++) { double x = at(d.ParameterAt(i / 64.0)).DistanceTo(p); if (x < bd) { bd = x; best = i; } }
        double lo = d.ParameterAt(Math.Max(0, best - 1) / 64.0), hi = d.ParameterAt(Math.Min(64, best + 1) / 64.0);
        for (int it = 0; it < 60; it++)
        {
            double m1 = lo + (hi - lo) / 3, m2 = hi - (hi - lo) / 3;
            if (at(m1).DistanceTo(p) < at(m2).DistanceTo(p)) hi = m2; else lo = m1;
        }
        t = 0.5 * (lo + hi);
        return at(t).DistanceTo(p);
    }
}
