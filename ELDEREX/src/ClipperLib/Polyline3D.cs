// The project's Rhino-side polygon clipping wrapper (booleans, offsets, inside tests on a plane), done by the served Clipper2 through Clipper2Rhino.
using System;
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;
using ELDEREX;
using Rhino.Geometry;
using C2 = Clipper2Lib;

namespace ClipperLib
{
    public static class Polyline3D
    {
        public enum OpenFilletType { Round }
        public enum ClosedFilletType { Round }

        public static List<Polyline> Boolean(ClipType clipType, Polyline polyA, Polyline polyB, Plane plane, double tolerance, bool moveToOrigin = false)
        {
            return Boolean(clipType, new List<Polyline> { polyA }, new List<Polyline> { polyB }, plane, tolerance, moveToOrigin);
        }

        /// <summary>
        /// moveToOrigin works on a copy of the plane whose origin sits at the centre of the input,
        /// so far-away coordinates keep their precision; the result is the same region.
        /// </summary>
        public static List<Polyline> Boolean(ClipType clipType, IEnumerable<Polyline> polyA, IEnumerable<Polyline> polyB, Plane plane, double tolerance, bool moveToOrigin = false)
        {
            if (moveToOrigin)
            {
                BoundingBox bb = BoundingBox.Empty;
                foreach (Polyline pl in polyA.Concat(polyB)) bb.Union(pl.BoundingBox);
                if (bb.IsValid) plane.Origin = plane.ClosestPoint(bb.Center);
            }
            return Boolean(clipType, polyA, polyB, plane, tolerance, PolyFillType.pftNonZero);
        }

        public static List<Polyline> Boolean(ClipType clipType, IEnumerable<Polyline> polyA, IEnumerable<Polyline> polyB, Plane plane, double tolerance, PolyFillType fillType)
        {
            // Both enums list their values in Clipper2's order, which starts one later (None = 0).
            return Clipper2Rhino.Boolean((C2.ClipType)((int)clipType + 1), polyA.ToList(), polyB.ToList(), plane, tolerance, (FillRule)(int)fillType);
        }

        public static List<Polyline> Boolean2D(ClipType clipType, List<Polyline> polyA, List<Polyline> polyB, double tolerance)
        {
            return Boolean(clipType, polyA, polyB, Plane.WorldXY, tolerance);
        }

        public static void Offset(Polyline polyline, double distance, double tolerance, out List<Polyline> outside, out List<Polyline> inside)
        {
            Offset(new List<Polyline> { polyline }, distance, tolerance, out outside, out inside);
        }

        /// <summary>
        /// On the plane fitted to the first polyline: outside is the offset by +distance, inside by
        /// -distance (closed polylines only); corners mitered, open ends round.
        /// </summary>
        public static void Offset(IEnumerable<Polyline> polylines, double distance, double tolerance, out List<Polyline> outside, out List<Polyline> inside)
        {
            List<Polyline> list = polylines.ToList();
            Plane plane = list.Count > 0 ? CurveTools.FitPlane(list[0]) : Plane.WorldXY;
            outside = Offset(list, distance, plane, tolerance, C2.JoinType.Miter, C2.EndType.Round);
            inside = Offset(list, -distance, plane, tolerance, C2.JoinType.Miter, C2.EndType.Round);
        }

        public static void Offset(IEnumerable<Polyline> polylines, OpenFilletType openFilletType, ClosedFilletType closedFilletType, double distance, Plane plane, double tolerance, out List<Polyline> outside, out List<Polyline> inside)
        {
            List<Polyline> list = polylines.ToList();
            outside = Offset(list, distance, plane, tolerance, C2.JoinType.Round, C2.EndType.Round);
            inside = Offset(list, -distance, plane, tolerance, C2.JoinType.Round, C2.EndType.Round);
        }

        static List<Polyline> Offset(List<Polyline> polylines, double distance, Plane plane, double tolerance, C2.JoinType join, C2.EndType openEnd)
        {
            if (tolerance < 1e-8) tolerance = 1e-8;
            ClipperOffset offset = new ClipperOffset();
            offset.AddPaths(Clipper2Rhino.PolylinesToPaths64(polylines.Where(pl => pl.IsClosed).ToList(), plane, tolerance), join, C2.EndType.Polygon);
            // An open polyline has no inside: it only grows into a band.
            if (distance > 0) offset.AddPaths(Clipper2Rhino.PolylinesToPaths64(polylines.Where(pl => !pl.IsClosed).ToList(), plane, tolerance), join, openEnd);
            Paths64 solution = new Paths64();
            offset.Execute(distance / tolerance, solution);
            return Clipper2Rhino.Paths64ToPolylines(solution, plane, tolerance, true);
        }

        /// <summary>
        /// 0 outside, 1 inside, -1 on the boundary, in the plane.
        /// </summary>
        public static int IsInside(Polyline polyline, Point3d point, Plane plane, double tolerance)
        {
            return ClipperLib.Clipper.PointInPolygon(ToIntPoint2D(point, plane, tolerance), ToPath2D(polyline, plane, tolerance));
        }

        public static List<IntPoint> ToPath2D(Polyline polyline, Plane plane, double tolerance)
        {
            return polyline.Select(pt => ToIntPoint2D(pt, plane, tolerance)).ToList();
        }

        public static IntPoint ToIntPoint2D(Point3d point, Plane plane, double tolerance)
        {
            Point64 pt = Clipper2Rhino.Point3dToPoint64(point, plane, tolerance);
            return new IntPoint(pt.X, pt.Y);
        }

        /// <summary>
        /// The region as whole pixels of the plane's grid: with exterior every pixel that the
        /// region touches, else only the pixels wholly inside; each pixel is tested at
        /// (steps + 1)² points.
        /// </summary>
        public static List<Polyline> PixelatedContour(Polyline polyline, Plane plane, double pixelSize, long steps, bool exterior)
        {
            double tolerance = pixelSize / 1000;
            const long px = 1000;
            steps = Math.Max(1, steps);
            Path64 path = Clipper2Rhino.PolylineToPath64KeepOrientation(polyline, plane, tolerance);
            Paths64 pixels = new Paths64();
            if (path == null) return new List<Polyline>();
            Rect64 b = C2.Clipper.GetBounds(path);
            for (long x = (long)Math.Floor(b.left / (double)px) * px; x < b.right; x += px)
            {
                for (long y = (long)Math.Floor(b.top / (double)px) * px; y < b.bottom; y += px)
                {
                    bool any = false, all = true;
                    for (long i = 0; i <= steps; i++)
                    {
                        for (long j = 0; j <= steps; j++)
                        {
                            bool inside = C2.Clipper.PointInPolygon(new Point64(x + i * px / steps, y + j * px / steps), path) != PointInPolygonResult.IsOutside;
                            any |= inside;
                            all &= inside;
                        }
                    }
                    if (exterior ? any : all) pixels.Add(C2.Clipper.MakePath(new long[] { x, y, x + px, y, x + px, y + px, x, y + px }));
                }
            }
            return Clipper2Rhino.Paths64ToPolylines(C2.Clipper.Union(pixels, FillRule.NonZero), plane, tolerance, true);
        }
    }
}
