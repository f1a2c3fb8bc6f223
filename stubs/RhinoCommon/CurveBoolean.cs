// Stand-in for RhinoCommon's planar curve booleans, regions and offsets that Rhino3dm lacks
// (Curve.CreateBooleanUnion/Difference/Intersection, CreateBooleanRegions, Offset). The curves are
// approximated by polylines in their plane and handed to the served Clipper2; regions are the
// bounded faces of the planar arrangement of the curves. Results are closed PolylineCurves.
using System;
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;
using Rhino.Geometry;

internal static class CurveClip
{
    internal static Plane PlaneOf(IEnumerable<Curve> curves)
    {
        foreach (Curve c in curves) if (c != null && c.TryGetPlane(out Plane p, 1e-6)) return p;
        return Plane.WorldXY;
    }

    internal static int Precision(double tol) => Math.Max(0, Math.Min(8, (int)Math.Ceiling(-Math.Log10(Math.Max(tol, 1e-12))) + 1));

    /// <summary>Polygon of a closed curve in plane coordinates, turned counter-clockwise.</summary>
    internal static PathD Path(Curve c, Plane pl, double tol, out bool wasPositive)
    {
        var path = new PathD(CurveMath.InPlane(c, pl, tol).Select(p => new PointD(p.X, p.Y)));
        if (path.Count > 1) path.RemoveAt(path.Count - 1);
        wasPositive = Clipper.IsPositive(path);
        if (!wasPositive) path.Reverse();
        return path;
    }

    internal static PathsD Paths(IEnumerable<Curve> curves, Plane pl, double tol)
        => new PathsD(curves.Where(c => c != null && c.IsClosed).Select(c => Path(c, pl, tol * 0.25, out bool _)));

    internal static Curve ToCurve(IEnumerable<PointD> path, Plane pl)
    {
        var pts = path.Select(q => pl.PointAt(q.x, q.y)).ToList();
        pts.Add(pts[0]);
        return new PolylineCurve(pts);
    }

    internal static Curve[] Boolean(ClipType op, IEnumerable<Curve> subject, IEnumerable<Curve> clip, double tol)
    {
        var all = subject.Concat(clip ?? new Curve[0]).ToList();
        Plane pl = PlaneOf(all);
        PathsD r = Clipper.BooleanOp(op, Paths(subject, pl, tol), Paths(clip ?? new Curve[0], pl, tol), FillRule.NonZero, Precision(tol));
        // The results here are closed polylines that approximate the input curves within the
        // tolerance, whereas RhinoCommon's curve booleans return curves built from pieces of the
        // input curves, so arcs and NURBS spans are kept there.
        return r.Where(p => p.Count > 2 && Math.Abs(Clipper.Area(p)) > tol * tol).Select(p => ToCurve(p, pl)).ToArray();
    }

    /// <summary>Bounded faces of the arrangement of the curves in the plane: each is its outline and holes.</summary>
    internal static List<Curve[]> Regions(IEnumerable<Curve> curves, Plane pl, double tol)
    {
        tol = Math.Max(tol, 1e-9);
        // Segments of all polylines, split where they cross or touch.
        var segs = new List<Line>();
        foreach (Curve c in curves.Where(c => c != null))
        {
            var q = CurveMath.InPlane(c, pl, tol * 0.1);
            for (int i = 0; i + 1 < q.Count; i++) if (q[i].DistanceTo(q[i + 1]) > tol) segs.Add(new Line(q[i], q[i + 1]));
        }
        var cuts = segs.Select(s => new List<double> { 0, 1 }).ToList();
        var tree = new RTree();
        for (int j = 0; j < segs.Count; j++) { var bb = segs[j].BoundingBox; bb.Inflate(tol); tree.Insert(bb, j); }
        for (int i = 0; i < segs.Count; i++)
            tree.Search(segs[i].BoundingBox, (o, e) =>
            {
                int j = e.Id;
                if (j <= i) return;
                if (Rhino.Geometry.Intersect.Intersection.LineLine(segs[i], segs[j], out double a, out double b, tol, true)) { cuts[i].Add(a); cuts[j].Add(b); }
                foreach (double w in new[] { 0.0, 1.0 })
                {
                    if (segs[j].DistanceTo(segs[i].PointAt(w), true) <= tol) cuts[j].Add(Math.Max(0, Math.Min(1, segs[j].ClosestParameter(segs[i].PointAt(w)))));
                    if (segs[i].DistanceTo(segs[j].PointAt(w), true) <= tol) cuts[i].Add(Math.Max(0, Math.Min(1, segs[i].ClosestParameter(segs[j].PointAt(w)))));
                }
            });
        // Graph on vertices merged within tol.
        var verts = new List<Point3d>();
        var grid = new Dictionary<(long, long), List<int>>();
        int Vertex(Point3d p)
        {
            long gx = (long)Math.Floor(p.X / tol), gy = (long)Math.Floor(p.Y / tol);
            for (long x = gx - 1; x <= gx + 1; x++) for (long y = gy - 1; y <= gy + 1; y++)
                    if (grid.TryGetValue((x, y), out var l)) foreach (int k in l) if (verts[k].DistanceTo(p) <= tol) return k;
            verts.Add(p);
            if (!grid.TryGetValue((gx, gy), out var cell)) grid[(gx, gy)] = cell = new List<int>();
            cell.Add(verts.Count - 1);
            return verts.Count - 1;
        }
        var adj = new Dictionary<int, HashSet<int>>();
        for (int i = 0; i < segs.Count; i++)
        {
            var ids = cuts[i].Distinct().OrderBy(x => x).Select(x => Vertex(segs[i].PointAt(x))).ToList();
            for (int k = 0; k + 1 < ids.Count; k++)
            {
                int u = ids[k], v = ids[k + 1];
                if (u == v) continue;
                (adj.TryGetValue(u, out var su) ? su : adj[u] = new HashSet<int>()).Add(v);
                (adj.TryGetValue(v, out var sv) ? sv : adj[v] = new HashSet<int>()).Add(u);
            }
        }
        // Dangling edges bound no face.
        for (bool pruned = true; pruned;)
        {
            pruned = false;
            foreach (int v in adj.Keys.Where(k => adj[k].Count < 2).ToList())
            {
                foreach (int w in adj[v]) adj[w].Remove(v);
                adj.Remove(v); pruned = true;
            }
        }
        // Walk the faces: at each vertex turn to the neighbour next clockwise from where we came.
        double Angle(int from, int to) => Math.Atan2(verts[to].Y - verts[from].Y, verts[to].X - verts[from].X);
        var sorted = adj.ToDictionary(kv => kv.Key, kv => kv.Value.OrderBy(w => Angle(kv.Key, w)).ToList());
        var used = new HashSet<(int, int)>();
        var faces = new List<PathD>(); var holes = new List<PathD>();
        foreach (int u0 in sorted.Keys)
            foreach (int v0 in sorted[u0])
            {
                if (used.Contains((u0, v0))) continue;
                var loop = new PathD();
                int u = u0, v = v0;
                while (used.Add((u, v)) && loop.Count <= verts.Count)
                {
                    loop.Add(new PointD(verts[u].X, verts[u].Y));
                    var n = sorted[v];
                    int w = n[(n.IndexOf(u) - 1 + n.Count) % n.Count];
                    u = v; v = w;
                }
                double area = 0;
                for (int k = 0; k < loop.Count; k++) { PointD a = loop[k], b = loop[(k + 1) % loop.Count]; area += a.x * b.y - b.x * a.y; }
                if (Math.Abs(area) <= tol * tol) continue;
                (area > 0 ? faces : holes).Add(loop);
            }
        // A clockwise loop lies inside the smallest face around it (a hole), or outside all (an outer boundary).
        var faceArea = faces.Select(f => Math.Abs(Clipper.Area(f))).ToList();
        var regions = faces.Select(f => new List<Curve> { ToCurve(f, pl) }).ToList();
        foreach (var h in holes)
        {
            double holeArea = Math.Abs(Clipper.Area(h));
            int best = -1;
            for (int k = 0; k < faces.Count; k++)
                if (Clipper.PointInPolygon(h[0], faces[k], Precision(tol)) == PointInPolygonResult.IsInside && faceArea[k] > holeArea && (best < 0 || faceArea[k] < faceArea[best])) best = k;
            if (best >= 0) regions[best].Add(ToCurve(h, pl));
        }
        return regions.Select(r => r.ToArray()).ToList();
    }
}

public static class CurveBooleanStandIn
{
    extension(Curve curve)
    {
        /// <summary>Positive distance offsets to the right of the curve seen from the plane normal (outward for a counter-clockwise loop).</summary>
        public Curve[] Offset(Plane plane, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle)
        {
            if (curve.IsClosed)
            {
                var path = CurveClip.Path(curve, plane, tolerance, out bool ccw);
                JoinType join = cornerStyle == CurveOffsetCornerStyle.Round || cornerStyle == CurveOffsetCornerStyle.Smooth ? JoinType.Round
                    : cornerStyle == CurveOffsetCornerStyle.Chamfer ? JoinType.Bevel : JoinType.Miter;
                PathsD r = Clipper.InflatePaths(new PathsD { path }, ccw ? distance : -distance, join, EndType.Polygon, 10, CurveClip.Precision(tolerance), tolerance);
                // Closed offsets come back as polylines here, whereas RhinoCommon's Curve.Offset
                // keeps smooth curve geometry in its results.
                return r.Where(p => p.Count > 2).Select(p => { Curve c = CurveClip.ToCurve(p, plane); if (!ccw) c.Reverse(); return c; }).ToArray();
            }
            // Open curve: each vertex moved along the mitred normal of its segments.
            var q = CurveMath.InPlane(curve, plane, tolerance);
            // For an open curve this stub ignores cornerStyle and returns one polyline, whereas
            // RhinoCommon applies the corner style to open curves as well.
            Vector3d N(int i) { var d = q[i + 1] - q[i]; d.Unitize(); return new Vector3d(d.Y, -d.X, 0); }
            var o = new List<Point3d>();
            for (int i = 0; i < q.Count; i++)
            {
                Vector3d m = i == 0 ? N(0) : i == q.Count - 1 ? N(i - 1) : N(i - 1) + N(i);
                if (i > 0 && i < q.Count - 1) m /= Math.Max(0.1, 1 + N(i - 1) * N(i));
                Point3d p = q[i] + m * distance;
                o.Add(plane.PointAt(p.X, p.Y));
            }
            return new Curve[] { new PolylineCurve(o) };
        }
    }

    extension(Curve)
    {
        public static Curve[] CreateBooleanUnion(IEnumerable<Curve> curves, double tolerance)
            => CurveClip.Boolean(ClipType.Union, curves, null, tolerance);

        public static Curve[] CreateBooleanDifference(Curve curveA, IEnumerable<Curve> subtractors, double tolerance)
            => CurveClip.Boolean(ClipType.Difference, new[] { curveA }, subtractors, tolerance);

        public static Curve[] CreateBooleanDifference(Curve curveA, Curve curveB, double tolerance)
            => CurveClip.Boolean(ClipType.Difference, new[] { curveA }, new[] { curveB }, tolerance);

        public static Curve[] CreateBooleanIntersection(Curve curveA, Curve curveB, double tolerance)
            => CurveClip.Boolean(ClipType.Intersection, new[] { curveA }, new[] { curveB }, tolerance);

        // combineRegions is not used in this stub, whereas RhinoCommon uses it when forming the
        // regions.
        public static CurveBooleanRegions CreateBooleanRegions(IEnumerable<Curve> curves, Plane plane, bool combineRegions, double tolerance)
            => new CurveBooleanRegions(CurveClip.Regions(curves, plane, tolerance));
    }
}
