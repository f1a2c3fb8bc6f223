/*
 * Converts Rhino curves and polylines to and from Clipper2 integer paths so they can be offset and
 * combined with Boolean operations in a chosen plane. A point is projected onto the plane, and its
 * plane coordinates are divided by a tolerance, so one integer unit equals one tolerance step;
 * going back, the units are multiplied by the same tolerance and placed with Plane.PointAt. Offset
 * and Boolean must therefore use the same plane and tolerance in both directions. Closed polylines
 * lose their repeated last vertex when converted, and results always come back closed. Curve
 * helpers first reduce arbitrary curves to polylines and skip any that fail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Collections;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Clipper2Lib;

using Rhino;

namespace ELDEREX
{
    public static class PolylineClipper2
    {
        /// <summary>
        /// The centroid averages every stored point, so a closed polyline counts its first vertex
        /// twice: the unit square stored with five points gives (0.4, 0.4). The normal comes from
        /// the first two vertices relative to that centroid, here z = 0.16 + 0.24 = 0.4. It falls
        /// back to Z when they are collinear with the centroid and is flipped so its Z is never
        /// negative.
        /// </summary>
        public static Plane FitPlane(this Polyline crv)
        {
            Point3d center = Point3d.Origin;
            foreach (Point3d p3d in crv) center += p3d;
            center *= (1d / crv.Count);
            Vector3d v0 = crv[0] - center;
            Vector3d v1 = crv[1] - center;
            Vector3d vec = Vector3d.CrossProduct(v0, v1);
            if (vec.IsZero) vec = Vector3d.ZAxis;
            if (vec.Z < 0) vec.Reverse();
            return new Plane(center, vec);
        }

        public static DataTree<Polyline> ConvertDatatTreeCurvesToPolyline(DataTree<Curve> crvs, double tolerance)
        {
            DataTree<Polyline> tree = new DataTree<Polyline>();
            // Output branches are numbered by branch index i, not by the input's GH_Path, and
            // curves that fail conversion are dropped.
            for (int i = 0; i < crvs.BranchCount; i++)
            {
                foreach (Curve crv in crvs.Branch(i))
                {
                    Polyline pl;
                    if (ConvertCurveToPolyline(crv, tolerance, out pl)) tree.Add(pl, new GH_Path(i));
                }
            }
            return tree;
        }

        public static IEnumerable<Polyline> ConvertCurvesToPolyline(IEnumerable<Curve> crvs, double tolerance)
        {
            foreach (Curve crv in crvs)
            {
                Polyline pl;
                if (ConvertCurveToPolyline(crv, tolerance, out pl)) yield return pl;
            }
        }

        public static IEnumerable<Curve> ConvertPolylinesToCurves(IEnumerable<Polyline> polylines)
        {
            foreach (Polyline pl in polylines)
            {
                if (pl != null && pl.IsValid) yield return pl.ToPolylineCurve();
            }
        }

        /// <summary>
        /// A curve that already is a polyline succeeds only if it is valid and not of zero length;
        /// other curves are sampled with an angle tolerance of 0.01, a minimum segment length of 5
        /// × tolerance and no maximum. On failure pl may still hold a value.
        /// </summary>
        public static bool ConvertCurveToPolyline(Curve c, double tolerance, out Polyline pl)
        {
            bool success = false;
            pl = null;
            if (c != null)
            {
                if (c.TryGetPolyline(out pl))
                {
                    return pl.IsValid && pl.Length >= RhinoMath.ZeroTolerance;
                }
                else
                {
                    Curve pline = c.ToPolyline(tolerance, 0.01, tolerance * 5.0, Double.MaxValue);
                    success = pline != null && pline.TryGetPolyline(out pl);
                }
            }
            return success;
        }

        /// <summary>
        /// Uses round ends for open polylines and round joins for all polylines.
        /// </summary>
        public static List<List<Polyline>> Offset(
          IEnumerable<Polyline> polylines, 
          Plane plane,
          double tolerance, 
          IEnumerable<double> distances,
          double miter, double arcTolerance) =>

          Offset(polylines, EndType.Round, JoinType.Round, plane, tolerance, distances, miter, arcTolerance);

        public static List<List<Polyline>> Offset(
          IEnumerable<Polyline> polylines,
          EndType openFilletType, JoinType closedFilletType,
          Plane plane,
          double tolerance,
          IEnumerable<double> distances, 
          double miter, double arcTolerance)
        {
            // Tolerance is the size of one grid unit, and the floor keeps the division below and
            // the coordinate scaling finite.
            if (tolerance < 1E-08) tolerance = 1E-08;
            var offsett = new ClipperOffset(miter, arcTolerance);
            foreach (var polyline in polylines)
            {
                // Closed polylines are offset as filled polygons; open ones use openFilletType for
                // their ends, while both use closedFilletType for corners.
                if (polyline.IsClosed)
                {
                    offsett.AddPath(
                      PolylineToPath64(polyline, plane, tolerance),
                      closedFilletType, EndType.Polygon);
                }
                else
                {
                    offsett.AddPath(
                      PolylineToPath64(polyline, plane, tolerance),
                      closedFilletType, openFilletType);
                }
            }

            List<List<Polyline>> polyGroups = new List<List<Polyline>>();
            foreach (double distance in distances)
            {
                // The same set of paths is offset once per distance, and the distance is converted
                // to grid units: 0.5 at tolerance 0.01 is a delta of 50. One group is returned per
                // distance, in input order.
                Paths64 offsetPaths = offsett.Execute(distance / tolerance);
                List<Polyline> offsetPolylines = new List<Polyline>();
                foreach (Path64 p in offsetPaths)
                {
                    offsetPolylines.Add(
                      Path64ToPolyline(p, plane, tolerance, true));
                }
                polyGroups.Add(offsetPolylines);
            }
            return polyGroups;
        }

        public static List<Polyline> Boolean(
          ClipType clipType,
          List<Polyline> polyA, List<Polyline> polyB,
          Plane pln,
          double tolerance,
          FillRule fillRule)
        {
            Paths64 pathsA = new Paths64(polyA.Count);
            pathsA.AddRange(
              PolylinesToPaths64(polyA, pln, tolerance));
            Paths64 pathsB = new Paths64(polyB.Count);
            pathsB.AddRange(
              PolylinesToPaths64(polyB, pln, tolerance));
            // Both operands must share pln and tolerance so their grid coordinates line up; every
            // result path is returned as closed.
            Paths64 result = Clipper.BooleanOp(clipType, pathsA, pathsB, fillRule);
            return Paths2DToPolylines(result, pln, tolerance, true);
        }

        public static List<Polyline> Boolean(
          ClipType clipType,
          Polyline polyA, Polyline polyB,
          Plane pln,
          double tolerance,
          FillRule fillRule)
        {
            Paths64 pathsA = new Paths64(1);
            pathsA.Add(
              PolylineToPath64(polyA, pln, tolerance));
            Paths64 pathsB = new Paths64(1);
            pathsB.Add(
              PolylineToPath64(polyB, pln, tolerance));
            Paths64 result = Clipper.BooleanOp(clipType, pathsA, pathsB, fillRule);
            return Paths2DToPolylines(result, pln, tolerance, true);
        }

        /// <summary>
        /// An index past the end returns the last item; an empty list or a negative index throws.
        /// </summary>
        public static T IndexOrLast<T>(List<T> list, int index)
        {
            if ((list.Count - 1) < index) return list.Last();
            return list[index];
        }

        public static List<Polyline> Paths2DToPolylines(Paths64 paths, Plane pln, double tolerance, bool closed)
        {
            List<Polyline> polylines = new List<Polyline>();

            foreach (var p in paths)
            {
                polylines.Add(Path64ToPolyline(p, pln, tolerance, closed));
            }

            return polylines;
        }

        public static Polyline Path64ToPolyline(Path64 path, Plane pln, double tolerance, bool closed)
        {
            List<Point3d> points3d = new List<Point3d>();

            foreach (Point64 point64 in path)
            {
                // Grid units times tolerance are plane parameters, so X = 123 at tolerance 0.01
                // lands 1.23 along the plane's X axis from its origin.
                points3d.Add(pln.PointAt(point64.X * tolerance, point64.Y * tolerance));
            }

            // An empty path stays empty instead of indexing a missing first point.
            if (closed && path.Count > 0)
            {
                points3d.Add(points3d[0]);
            }

            return new Polyline(points3d);
        }

        public static Polyline ToPolyline(Path64 path, Plane pln, double tolerance, bool closed) =>
            Path64ToPolyline(path, pln, tolerance, closed);

        /// <summary>
        /// Uses a fixed grid unit of 0.01 in plane units.
        /// </summary>
        public static Path64 PolylineToPath64(this Polyline pl, Plane pln) => 
            PolylineToPath64(pl, pln, 0.01);

        public static Path64 PolylineToPath64(Polyline pl, Plane pln, double tolerance)
        {
            List<Point64> points = new List<Point64>();

            foreach (Point3d point3d in pl)
            {
                points.Add(
                  point3d.Point3dToPoint64(pln, tolerance));
            }

            // Clipper paths close implicitly, so the closing duplicate of the first vertex is
            // removed; points has the same count as pl.
            if (pl.IsClosed)
            {
                points.RemoveAt(pl.Count - 1);
            }

            return new Path64(points);
        }

        public static Paths64 PolylinesToPaths64(List<Polyline> pls, Plane pln, double tolerance)
        {
            Paths64 paths = new Paths64(pls.Count);

            foreach (Polyline pl in pls)
            {
                paths.Add(
                  PolylineToPath64(pl, pln, tolerance));
            }

            return paths;
        }

        public static Point64 Point3dToPoint64(this Point3d pt, Plane pln, double tolerance)
        {
            // Projecting onto the plane discards the point's distance from it, and u = 1.234 at
            // tolerance 0.01 becomes 123.4, which Point64 stores as a whole number.
            pln.ClosestParameter(pt, out double u, out double v);
            return new Point64(u / tolerance, v / tolerance);
        }
    }
}
