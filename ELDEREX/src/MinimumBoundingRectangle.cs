using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace ELDEREX
{
    /// <summary>
    /// Class for calculating minimum bounding rectangles of a set of points
    /// </summary>
    public static class MinimumBoundingRectangle
    {
        /// <summary>
        /// Gets both the convex hull and minimum bounding rectangle of a set of points
        /// </summary>
        /// <param name="points">Points list</param>
        /// <returns>Tuple of convex hull polyline and bounding rectangle polyline</returns>
        public static (Polyline ConvexHull, Polyline MinimumBoundingRectangle) FindMinimumBoundingRectangle(IList<Point3d> points)
        {
            if (points == null || points.Count == 0)
            {
                // Empty or null input gives two empty polylines instead of throwing.
                return (new Polyline(), new Polyline());
            }

            // Handle special cases for very small sets of points
            if (points.Count == 1)
            {
                Point3d single = points[0];
                // A single point gives a degenerate closed five-vertex polyline, so callers always
                // see a closed shape.
                return (
                    new Polyline(new[] { single, single, single, single, single }),
                    new Polyline(new[] { single, single, single, single, single })
                );
            }

            if (points.Count == 2)
            {
                Point3d p1 = points[0];
                Point3d p2 = points[1];
                // Axis-aligned box with Z forced to 0, so inputs off the XY plane are flattened
                // here.
                Polyline line = new Polyline(new[] {
                    p1, new Point3d(p2.X, p1.Y, 0),
                    p2, new Point3d(p1.X, p2.Y, 0), p1
                });
                return (line, line);
            }

            // Get the convex hull
            Polyline convexHull = CurveTools.ComputeConvexHull(points);

            // If convex hull is too small, return basic geometry
            if (convexHull == null || convexHull.Count < 3)
            {
                // Closes whatever hull exists by repeating its first point; when the hull is null
                // it falls back to an empty array.
                Polyline basic = new Polyline(convexHull?.Concat(new[] { convexHull[0] }) ?? new Point3d[0]);
                if (convexHull?.Count == 2)
                {
                    Point3d p1 = convexHull[0];
                    Point3d p2 = convexHull[1];
                    basic = new Polyline(new[] {
                        p1, new Point3d(p2.X, p1.Y, 0),
                        p2, new Point3d(p1.X, p2.Y, 0), p1
                    });
                }
                return (convexHull, basic);
            }

            // Find minimum area bounding rectangle
            double minArea = double.MaxValue;
            Polyline bestRect = null;

            // For each edge of the convex hull
            for (int i = 0; i < convexHull.Count; i++)
            {
                Point3d baseP1 = convexHull[i];
                Point3d baseP2 = convexHull[(i + 1) % convexHull.Count];

                // Calculate edge vector and angle
                double dx = baseP2.X - baseP1.X;
                // Only X and Y are used, so the rectangle is found in the XY plane regardless of
                // Z.
                double angle = Math.Atan2(baseP2.Y - baseP1.Y, dx);

                // Create rotation transform
                Transform rotation = Transform.Rotation(-angle, Vector3d.ZAxis, baseP1);

                // Transform points
                var transformedPoints = points.Select(p =>
                {
                    Point3d transformed = p;
                    transformed.Transform(rotation);
                    return transformed;
                }).ToList();

                // Get bounds
                double minX = transformedPoints.Min(p => p.X);
                double maxX = transformedPoints.Max(p => p.X);
                double minY = transformedPoints.Min(p => p.Y);
                double maxY = transformedPoints.Max(p => p.Y);

                // Calculate area
                double area = (maxX - minX) * (maxY - minY);

                // If this is the smallest area so far, store the rectangle
                if (area < minArea)
                {
                    minArea = area;

                    // Create rectangle in transformed space
                    Point3d[] rectCorners = new[] {
                        new Point3d(minX, minY, 0),
                        new Point3d(maxX, minY, 0),
                        new Point3d(maxX, maxY, 0),
                        new Point3d(minX, maxY, 0),
                        new Point3d(minX, minY, 0) // Close the polyline
                    };

                    // Create inverse rotation
                    Transform invRotation = Transform.Rotation(angle, Vector3d.ZAxis, baseP1);

                    // Transform rectangle back to original space
                    bestRect = new Polyline(
                        rectCorners.Select(p =>
                        {
                            Point3d transformed = p;
                            transformed.Transform(invRotation);
                            return transformed;
                        })
                    );
                }
            }

            return (convexHull, bestRect);
        }
    }
}
