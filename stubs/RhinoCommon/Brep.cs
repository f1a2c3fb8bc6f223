// Stand-in for the host's Brep and BrepFace members that Rhino3dm lacks. Closest point, area, point
// containment, planar Breps, pipes on straight rails and planar caps are computed; the heavy kernel
// operations (Boolean intersection, coplanar merge, join, lofts and edge surfaces) act plainly. Splits: BrepSplit.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

public static class BrepStandIn
{
    extension(Brep brep)
    {
        // Trimmed faces are honoured; the normal points out of the face side.
        public bool ClosestPoint(Point3d testPoint, out Point3d closestPoint, out ComponentIndex ci, out double s, out double t, double maximumDistance, out Vector3d normal)
        {
            ci = ComponentIndex.Unset;
            bool ok = SurfaceTools.BrepClosest(brep, testPoint, out closestPoint, out int face, out s, out t, out normal);
            if (!ok || (maximumDistance > 0 && closestPoint.DistanceTo(testPoint) > maximumDistance))
            {
                closestPoint = Point3d.Unset; normal = Vector3d.Unset; s = t = 0;
                return false;
            }
            ci = new ComponentIndex(ComponentIndexType.BrepFace, face);
            return true;
        }

        // Planar faces: outline polygons (Newell); other faces: midpoint quadrature of |Su x Sv| over the trimmed domain.
        public double GetArea(double relativeTolerance, double absoluteTolerance)
        {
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

        // A closed Brep holds the point when it lies behind the outward normal at its closest point.
        public bool IsPointInside(Point3d point, double tolerance, bool strictlyInside)
        {
            if (!brep.IsSolid || !SurfaceTools.BrepClosest(brep, point, out Point3d c, out int f, out double u, out double v, out Vector3d n)) return false;
            if (c.DistanceTo(point) <= tolerance) return !strictlyInside;
            bool inside = (point - c) * n < 0;
            return brep.SolidOrientation == BrepSolidOrientation.Inward ? !inside : inside;
        }

        // Caps each closed planar naked loop with a trimmed plane; null when nothing was capped.
        public Brep CapPlanarHoles(double tolerance)
        {
            var naked = brep.DuplicateNakedEdgeCurves(true, true);
            if (naked == null || naked.Length == 0) return null;
            var result = brep.DuplicateBrep();
            int capped = 0;
            foreach (var loop in Curve.JoinCurves(naked, tolerance))
            {
                if (!loop.IsClosed || !loop.TryGetPlane(out Plane plane, tolerance)) continue;
                var cap = Brep.CreateTrimmedPlane(plane, loop);
                if (cap == null) continue;
                result.Append(cap);
                capped++;
            }
            return capped > 0 ? result : null;
        }

        // Plain: faces are left as they are.
        public bool MergeCoplanarFaces(double tolerance) { return false; }
    }

    extension(Brep)
    {
        // Plain: the Breps are appended into one, edges are not merged.
        public static Brep[] JoinBreps(IEnumerable<Brep> brepsToJoin, double tolerance)
        {
            var list = brepsToJoin?.Where(b => b != null).ToList();
            if (list == null || list.Count == 0) return null;
            var joined = list[0].DuplicateBrep();
            for (int i = 1; i < list.Count; i++) joined.Append(list[i]);
            return new[] { joined };
        }

        // Closed planar curves nested by containment: even depth is an outline, odd depth a hole of its parent.
        public static Brep[] CreatePlanarBreps(IEnumerable<Curve> inputLoops, double tolerance)
        {
            var loops = new List<(Curve c, Plane p, Polyline pl)>();
            foreach (var c in inputLoops ?? new Curve[0])
                if (c != null && c.IsClosed && c.TryGetPlane(out Plane p, Math.Max(tolerance, 1e-9)))
                    loops.Add((c, p, SurfaceTools.Sample(c)));
            if (loops.Count == 0) return null;
            bool Inside(int a, int b)
            {
                if (Math.Abs(loops[a].p.ZAxis * loops[b].p.ZAxis) < 0.999 || Math.Abs(loops[b].p.DistanceTo(loops[a].p.Origin)) > Math.Max(tolerance, 1e-9) * 10) return false;
                var pb = loops[b].pl.Select(q => { loops[b].p.ClosestParameter(q, out double x, out double y); return new Point3d(x, y, 0); }).ToList();
                loops[b].p.ClosestParameter(loops[a].pl[0], out double ax, out double ay);
                return SurfaceTools.InPolygon(pb, ax, ay);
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

        // Plain: no solid Boolean kernel here, so an empty result.
        public static Brep[] CreateBooleanIntersection(Brep firstBrep, Brep secondBrep, double tolerance, bool manifoldOnly) { return new Brep[0]; }

        // Exact on a straight rail (a cylinder); other rails get a circle carried along the rail.
        public static Brep[] CreatePipe(Curve rail, double radius, bool localBlending, PipeCapMode cap, bool fitRail, double absoluteTolerance, double angleToleranceRadians)
        {
            if (rail == null || radius <= 0) return new Brep[0];
            Vector3d dir = rail.PointAtEnd - rail.PointAtStart;
            if (rail.IsLinear(absoluteTolerance) && dir.Length > 0)
            {
                var cyl = new Cylinder(new Circle(new Plane(rail.PointAtStart, dir), radius), dir.Length);
                return new[] { Brep.CreateFromCylinder(cyl, cap != PipeCapMode.None, cap != PipeCapMode.None) };
            }
            var circle = new Circle(new Plane(rail.PointAtStart, rail.TangentAtStart), radius).ToNurbsCurve();
            var b = SweepTools.AlongRail(rail, circle);
            return b == null ? new Brep[0] : new[] { b };
        }
    }
}
