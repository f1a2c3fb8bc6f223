/*
 * Builds Clipper2 paths and turns them into Rhino polylines in the XY plane, and converts
 * polylines back into Clipper2 double-precision paths. Two self-contained routines intersect fixed
 * ellipses with a narrow clip ellipse, one on the integer grid and one in doubles with a decimal
 * precision, and close each result by repeating its first point. The conversion helpers keep only
 * X and Y and put Z at zero on the way back.
 */
using System.Collections.Generic;
using System;
using Rhino;
using Rhino.Geometry;
using Rhino.Collections;
using Clipper2Lib;

namespace ELDEREX
{
    public static class Clipper2Tools
    {
        /// <summary>
        /// Maps a linear tolerance to a count of decimal places, capped at 8: 0.001 gives 3, 0.0004
        /// gives ceil(3.398) = 4, and 1e-10 gives 8; a tolerance of 1 or more gives 0 or a negative
        /// count.
        /// </summary>
        public static int ToleranceToPrecision(double tolerance)
        {
            double positivePrecision = Math.Ceiling(-Math.Log10(tolerance));
            return Math.Min(8, (int)positivePrecision);
        }

        public static List<Polyline> Test64()
        {
            Paths64 paths = new Paths64(3);
            paths.Add(Clipper.Ellipse(new Point64(100, 100), 200, 300));
            paths.Add(Clipper.Ellipse(new Point64(200, 100), 200, 300));
            paths.Add(Clipper.Ellipse(new Point64(100, 200), 200, 300));

            Paths64 clip = new Paths64(1);
            clip.Add(Clipper.Ellipse(new Point64(100, 200), 20, 600));

            // NonZero fill treats the three overlapping ellipses as one merged region before it is
            // cut by the clip ellipse.
            Paths64 result = Clipper.Intersect(paths, clip, FillRule.NonZero);
            System.Collections.Generic.List<Rhino.Geometry.Polyline> polyLines = new System.Collections.Generic.List<Rhino.Geometry.Polyline>();
            foreach (Path64 path64 in result)
            {
                Rhino.Collections.RhinoList<Point3d> pts = new Rhino.Collections.RhinoList<Point3d>();
                foreach (Point64 pt64 in path64)
                {
                    pts.Add(new Point3d(pt64.X, pt64.Y, 0));
                }
                // Clipper result paths are implicitly closed, so the first point is repeated to
                // make a closed Rhino polyline; this assumes each result path has at least one
                // point.
                pts.Add(pts[0]);
                polyLines.Add(new Polyline(pts));
            }

            return polyLines;
        }
        public static List<Polyline> TestD(int precision)
        {
            PathsD paths = new PathsD(3);
            paths.Add(Clipper.Ellipse(new PointD(100, 100), 200, 300));
            paths.Add(Clipper.Ellipse(new PointD(200, 100), 200, 300));
            paths.Add(Clipper.Ellipse(new PointD(100, 200), 200, 300));

            PathsD clip = new PathsD(1);
            clip.Add(Clipper.Ellipse(new PointD(100, 200), 20, 600));

            // Precision is the number of decimal places Clipper keeps when it scales these doubles
            // to its integer grid.
            PathsD result = Clipper.Intersect(paths, clip, FillRule.NonZero, precision);
            List<Polyline> polyLines = new System.Collections.Generic.List<Rhino.Geometry.Polyline>();
            foreach (PathD pathD in result)
            {
                Rhino.Collections.RhinoList<Point3d> pts = new Rhino.Collections.RhinoList<Point3d>();
                foreach (PointD ptD in pathD)
                {
                    pts.Add(new Point3d(ptD.x, ptD.y, 0));
                }
                pts.Add(pts[0]);
                polyLines.Add(new Polyline(pts));
            }
            return polyLines;
        }

        /// <summary>
        /// Flattens to the world XY plane with Z = 0; when isClosed is set the first point is
        /// appended, which throws on an empty path.
        /// </summary>
        public static Polyline PathDClosedToPolyline2D(PathD path, bool isClosed)
        {
            List<Point3d> points3d = new List<Point3d>();

            foreach (PointD pointD in path)
            {
                points3d.Add(new Point3d(pointD.x, pointD.y, 0));
            }

            if (isClosed)
            {
                points3d.Add(points3d[0]);
            }

            return new Polyline(points3d);
        }

        /// <summary>
        /// Drops Z and keeps every vertex, including the repeated closing vertex of a closed
        /// polyline.
        /// </summary>
        public static List<PointD> Polyline2DToPointD(Polyline polyline2D)
        {
            List<PointD> pointD = new List<PointD>();

            foreach (Point3d point3d in polyline2D)
            {
                pointD.Add(new PointD(point3d.X, point3d.Y));
            }

            return pointD;
        }

        public static PathD Polyline2DToPathD(Polyline polyline2D)
        {
            return new PathD(Polyline2DToPointD(polyline2D));
        }
    }
}
