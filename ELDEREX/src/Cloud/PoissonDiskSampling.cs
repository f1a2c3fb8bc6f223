/*
 * Fills a planar region, made of a boundary curve minus hole curves converted to Clipper paths,
 * with points whose pairwise spacing is at least r. A grid with cells of r / sqrt(2) over the
 * boundary's bounds stores one point index per cell, so each spacing test scans only a 5 by 5
 * block of cells. The first point is found by rejection sampling. After that, random active points
 * spawn candidates in a ring from r to 2r until k tries fail in a row. Returned points carry the
 * Clipper x and y, with z set to 0.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using ELDEREX.Cloud;
using Clipper2Lib;
using ELDEREX;
using System.Diagnostics.CodeAnalysis;



namespace ELDEREX.Cloud
{
    public class PoissonDiskSampling
    {
        /// <summary>
        /// k is the number of candidates tried around an active point before that point is retired.
        /// </summary>
        public static List<Point3d> GeneratePoints(
            Curve boundaryCurve,
            List<Curve> holeCurves,
            Plane plane,
            double tolerance,
            double r,
            int k = 30
            )
        {
            PathD pathD = Clipper2Rhino.ConvertCurveToPathDPositive(boundaryCurve, plane, tolerance);
            List<PathD> listPathD = Clipper2Rhino.ConvertCurvesToPathDNegative(holeCurves, plane, tolerance).ToList();

            List<Point3d> points = new List<Point3d>();
            List<Point3d> activeList = new List<Point3d>();

            // GetBounds gives the axis-aligned box of the boundary path; its left and top are the
            // smallest x and y and serve as the grid origin.
            var bounds = Clipper.GetBounds(pathD);

            // Cell size based on radius
            double cellSize = r / Math.Sqrt(2);

            // Initialize grid dimensions
            int gridWidth = (int)Math.Ceiling(bounds.Width / cellSize);
            // With cells of r / sqrt(2), a cell's diagonal is r; e.g. r = 2 and a width of 10 give
            // ceil(10 / 1.414) = 8 columns.
            int gridHeight = (int)Math.Ceiling(bounds.Height / cellSize);

            // Create the grid array
            int[,] grid = new int[gridWidth, (int)Math.Ceiling(bounds.Height / cellSize)];

            // Initialize grid values to -1 (invalid index)
            for (int i = 0; i < gridWidth; i++)
            {
                for (int j = 0; j < gridHeight; j++)
                {
                    // -1 marks an empty cell, since point indices start at 0.
                    grid[i, j] = -1;
                }
            }

            Random random = new Random();

            // Generate the first point randomly within the boundary but outside the holes
            Point3d firstPoint = Point3d.Origin;
            bool pointFound = false;

            // The region must contain interior points, because this loop repeats until a sample
            // lands strictly inside the boundary and outside every hole.
            while (!pointFound)
            {
                double x = random.NextDouble() * bounds.Width + bounds.left;
                double y = random.NextDouble() * bounds.Height + bounds.top;

                // Check if the point is within the boundary and not inside any hole
                if (Clipper2Rhino.IsPointInRegionStrict(new PointD(x, y), pathD, listPathD))
                {
                    firstPoint = new Point3d(x, y, 0);
                    pointFound = true;
                }
            }

            points.Add(firstPoint);
            activeList.Add(firstPoint);

            // Register the first point in the grid
            int gridX = (int)((firstPoint.X - bounds.left) / cellSize);
            int gridY = (int)((firstPoint.Y - bounds.top) / cellSize);
            grid[gridX, gridY] = 0;

            // There is no cap on the point count; the loop ends only when every active point has
            // failed k times in a row.
            while (activeList.Count > 0)
            {
                int randomIndex = random.Next(activeList.Count);
                Point3d point = activeList[randomIndex];
                bool found = false;

                for (int i = 0; i < k; i++)
                {
                    double angle = random.NextDouble() * Math.PI * 2;
                    // The distance is uniform in [r, 2r), so a candidate is never closer than r to
                    // its parent.
                    double distance = random.NextDouble() * r + r;

                    double newX = point.X + distance * Math.Cos(angle);
                    double newY = point.Y + distance * Math.Sin(angle);
                    Point3d newPoint = new Point3d(newX, newY,0);

                    // Check if the new point is in the valid region (inside the boundary but outside holes)
                    if (Clipper2Rhino.IsPointInRegionStrict(new PointD(newX, newY), pathD, listPathD))
                    {
                        // Quick grid-based check for spacing
                        gridX = (int)((newX - bounds.left) / cellSize);
                        // gridX and gridY are reused here for the candidate's cell.
                        gridY = (int)((newY - bounds.top) / cellSize);

                        // Check if the gridX and gridY are valid indices
                        if (gridX >= 0 && gridX < gridWidth && gridY >= 0 && gridY < gridHeight)
                        {
                            // The region test alone does not bound the array index, so cells out
                            // of range are skipped before the spacing test.
                            if (IsValidCandidate(newPoint, points, grid, cellSize, r, bounds.left, bounds.top))
                            {
                                points.Add(newPoint);
                                activeList.Add(newPoint);
                                // The cell receives the candidate's index in points, while
                                // activeList keeps the Point3d itself.
                                grid[gridX, gridY] = points.Count - 1;
                                found = true;
                                break;
                            }
                        }
                    }
                }

                if (!found)
                {
                    activeList.RemoveAt(randomIndex);
                }
            }

            return points;
        }

        /// <summary>
        /// Two cells of width r / sqrt(2) span about 1.41 r, which is more than r, so scanning two
        /// cells each way, clamped to the grid, reaches every stored point that could be closer
        /// than r.
        /// </summary>
        private static bool IsValidCandidate(Point3d candidate, List<Point3d> points, int[,] grid, double cellSize, double r, double originX, double originY)
        {
            int gridX = (int)((candidate.X - originX) / cellSize);
            int gridY = (int)((candidate.Y - originY) / cellSize);

            // Only check neighboring cells
            for (int i = Math.Max(0, gridX - 2); i <= Math.Min(grid.GetLength(0) - 1, gridX + 2); i++)
            {
                for (int j = Math.Max(0, gridY - 2); j <= Math.Min(grid.GetLength(1) - 1, gridY + 2); j++)
                {
                    int pointIndex = grid[i, j];
                    // Only the single index stored in each cell is compared, and a distance of
                    // exactly r is accepted.
                    if (pointIndex != -1 && candidate.DistanceTo(points[pointIndex]) < r)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
