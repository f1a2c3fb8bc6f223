/*
 * Produces Poisson-disk point sets on a planar region given by an outer curve and hole curves, so
 * that no two points lie closer than minRadius. The constructor finds the curve plane, converts
 * the boundaries to Clipper paths, optionally insets the region by an offset, and stores the 2D
 * bounding box used for random seeds. Generate and GenerateButMissPockets grow points outward from
 * seeds by sampling annuli around active points, checking containment with IsPointInside and
 * spacing with a background grid. Results are mapped back to the curve plane with To3D.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;

namespace ELDEREX.Cloud
{
    public class PoissonDiskSampler
    {
        private readonly BoundingBox bbox;
        private readonly double radius;
        private readonly double radius2;
        private readonly double cellSize;
        private readonly double offsetDistance;
        private readonly Random rand = new Random();

        public List<Polyline> polylines = new List<Polyline>();
        public Transform To2D;
        public Transform To3D;

        private readonly Plane plane;
        private readonly double tolerance;
        private readonly double toleranceClipper;


        private readonly PathD outerPatD;
        private readonly List<PathD> holesPathD;
        private readonly List<PathsD> lst_wholeRegionPathsD;

        public PoissonDiskSampler(
            Curve outerCurve,
            List<Curve> holeCurves,
            double minRadius,
            double _tolerance,
            double _offset = 0.0,
            double _toleranceClipper = 0.01
            )
        {
            radius = minRadius;
            radius2 = radius * radius;
            // A cell side of r/√2 makes a cell's diagonal equal r, so at most one accepted point
            // can fall in any cell; for r = 1 the cell is about 0.707.
            cellSize = radius / Math.Sqrt(2);
            offsetDistance = _offset;
            tolerance = _tolerance;
            toleranceClipper = _toleranceClipper;

            // Plane and transformations
            if (!outerCurve.TryGetPlane(out  plane, tolerance))
                throw new Exception("ELDEREX:Cloud:PoissonDiskSampler : outer curve is not planar");

            // To2D maps the curve plane onto WorldXY, where sampling happens; To3D is its inverse
            // and is applied to every returned point.
            To2D = Transform.PlaneToPlane(plane, Plane.WorldXY);
            To3D = Transform.PlaneToPlane(Plane.WorldXY, plane);

            // Clipper inputs
            outerPatD = Clipper2Rhino.ConvertCurveToPathDPositive(outerCurve, plane, tolerance);
            holesPathD = Clipper2Rhino.ConvertCurvesToPathDNegative(holeCurves, plane, tolerance).ToList();

            // The first PathsD holds the outer path followed by all hole paths, so containment is
            // tested against them together as one region.
            lst_wholeRegionPathsD = new List<PathsD> { new PathsD { outerPatD } };
            lst_wholeRegionPathsD[0].AddRange(holesPathD);


            ClipperD clipper = new ClipperD(2);
            PolyTreeD polytree = new PolyTreeD();


            clipper.AddSubject(lst_wholeRegionPathsD[0]);
            clipper.Execute(ClipType.Union, FillRule.NonZero, polytree);


            // The inset is applied only when the offset exceeds the Clipper tolerance. Otherwise
            // the region stays as built above and polylines stays empty.
            if (offsetDistance > toleranceClipper)
            {
                ClipperOffset offset = new ClipperOffset(2, 0, false, false);
                // Paths are scaled to integer units of toleranceClipper for Clipper's 64-bit
                // offset. With a tolerance of 0.01 the scale is 100, so an offset of 0.5 becomes a
                // delta of -50; the negative delta contracts the region inward.
                double scaling = 1 / toleranceClipper;
                offset.AddPaths(Clipper.ScalePaths64(lst_wholeRegionPathsD[0], scaling), JoinType.Round, EndType.Polygon);
                PolyTree64 polyTree = new PolyTree64();
                offset.Execute(-offsetDistance * scaling, polyTree);
                List<Paths64> listPaths2D = Clipper2Rhino.GetPaths64FromPolyTreeStructure(polyTree);
                // The offset result replaces the region used by IsPointInside and is also exposed
                // as polylines in the curve plane.
                polylines = Clipper2Rhino.ListPaths2DToPolylines(listPaths2D, plane, toleranceClipper, true);
                lst_wholeRegionPathsD = Clipper2Rhino.ListPaths2DToListPathsD(listPaths2D, toleranceClipper);
            }

            // The bounding box is taken after mapping a copy into WorldXY, so random seeds are
            // drawn in the 2D frame where sampling happens.
            Curve crvLocal = outerCurve.DuplicateCurve(); // local copy to avoid original curve modification
            crvLocal.Transform(To2D);
            bbox = crvLocal.GetBoundingBox(true);
        }


        // ---------------------
        // | FUNCTIONS
        // |

        //  |------------------------------------------------------------ Generate
        /// <summary>
        /// Generate a list of Point3d and ensure it has the right spacing between them.
        /// </summary>
        /// <param name="maxPoints">Generate a constrained amount of points</param>
        /// <param name="maxAttemptsPerPoint">Max jitter attempts to find correct position</param>
        /// <returns>List of spatially constrained 3d Points</returns>
        public List<Point3d> Generate(
            int maxPoints = 10000,
            int maxAttemptsPerPoint = 30
            )
        {
            // points holds accepted 2D positions, activeList holds indices into points that may
            // still spawn neighbours, and grid buckets points by cell for spacing checks.
            var points = new List<Point3d>();
            var activeList = new List<int>();
            var grid = new Dictionary<(int, int), List<Point3d>>();

            // Create seed at first pos in which we can instantiate a inside point
            bool TryAddSeed()
            {
                // Each attempt calls GetRandomPointInside, which itself tries up to 100 box
                // samples, so one seed costs at most 20,000 samples before giving up.
                for (int attempt = 0; attempt < 200; attempt++)
                {
                    Point3d p = GetRandomPointInside();
                    if (p.IsValid && IsFarEnough(p, grid))
                    {
                        AddPoint(p, points, grid);
                        activeList.Add(points.Count - 1);
                        return true;
                    }
                }
                return false;
            }


            if (!TryAddSeed())
                return new List<Point3d>(); // can't seed, return empty


            // When the active list empties, a fresh seed is tried before stopping, which lets
            // disconnected parts of the region still receive points. A seed must also be far
            // enough from every existing point, so the loop stops once no random sample finds a
            // free spot.
            while (points.Count < maxPoints && (activeList.Count > 0 || TryAddSeed()))
            {
                // Pick a random active point
                int index = rand.Next(activeList.Count);
                Point3d p0 = points[activeList[index]];
                bool found = false;


                // if jitter doesn't give result in max guesses, delete entree from spawn list
                for (int attempt = 0; attempt < maxAttemptsPerPoint; attempt++)
                {
                    Point3d candidate = GenerateCandidateInAnnulus(p0);
                    if (IsPointInside(candidate) && IsFarEnough(candidate, grid))
                    {
                        AddPoint(candidate, points, grid);
                        activeList.Add(points.Count - 1);
                        found = true;
                        break;
                    }
                }

                // An active point that yields no valid candidate after maxAttemptsPerPoint tries
                // is retired: its index leaves the active list, but the point stays in the output.
                if (!found) activeList.RemoveAt(index);
            }

            var worldPoints = new List<Point3d>(points.Count);
            // Points were built in the WorldXY frame and are mapped back onto the curve plane
            // here.
            foreach (var p in points)
            {
                Point3d q = p;
                q.Transform(To3D);
                worldPoints.Add(q);
            }

            return worldPoints;
        }

        public List<Point3d> GenerateButMissPockets(
            int maxPoints = 10000,
            int maxAttemptsPerPoint = 30
            )
        {
            var points = new List<Point3d>();
            var grid = new Dictionary<(int, int), List<Point3d>>();
            var activeList = new List<int>();


            // Only one seed is placed, so growth stops once the active list drains. Parts of the
            // region that annulus steps from this seed cannot reach stay empty.
            Point3d seedPoint = GetRandomPointInside();
            if (!seedPoint.IsValid)
                return new List<Point3d>(); // can't seed, return empty

            AddPoint(seedPoint, points, grid);
            activeList.Add(0);

            while (activeList.Count > 0 && points.Count < maxPoints)
            {
                int index = rand.Next(activeList.Count);
                Point3d p0 = points[activeList[index]];
                bool found = false;

                for (int attempt = 0; attempt < maxAttemptsPerPoint; attempt++)
                {
                    Point3d candidate = GenerateCandidateInAnnulus(p0);
                    if (IsPointInside(candidate) && IsFarEnough(candidate, grid))
                    {
                        AddPoint(candidate, points, grid);
                        activeList.Add(points.Count - 1);
                        found = true;
                        break;
                    }
                }

                if (!found)
                    activeList.RemoveAt(index);
            }

            // Convert to the original, higher dimension plane. No point culling.
            List<Point3d> wordPoints = new List<Point3d>(points.Count);
            foreach (Point3d p in points)
            {
                Point3d q = p;
                q.Transform(To3D);
                wordPoints.Add(q);
            }

            return wordPoints;
        }




        //  |------------------------------------------------------------ Helpers
        private Point3d GenerateCandidateInAnnulus(Point3d center)
        {
            // Candidates lie at a distance drawn uniformly in [r, 2r) in a random direction.
            // Because the distance is uniform, more candidates per unit area land near the inner
            // circle.
            double angle = rand.NextDouble() * 2 * Math.PI;
            double distance = radius + rand.NextDouble() * radius;
            return new Point3d(
                center.X + distance * Math.Cos(angle),
                center.Y + distance * Math.Sin(angle),
                center.Z
                );
        }



        // Checks that the point is at least the radius away from the nearby points in the grid
        private bool IsFarEnough(Point3d p, Dictionary<(int, int), List<Point3d>> grid)
        {
            // Since r is about 1.41 cell widths, any point closer than r lies at most two cells
            // away on each axis, which is why a 5×5 block is enough.
            int gx = (int)Math.Floor(p.X / cellSize);
            int gy = (int)Math.Floor(p.Y / cellSize);

            // Check 5x5 neighborhood
            for (int dx = -2; dx <= 2; dx++)
            {
                for (int dy = -2; dy <= 2; dy++)
                {
                    if (grid.TryGetValue((gx + dx, gy + dy), out var neighbors))
                    {
                        foreach (var q in neighbors)
                        {
                            if (q.DistanceToSquared(p) < radius2)
                                return false;
                        }
                    }
                }
            }
            return true;
        }

        void AddPoint(
            Point3d p,
            List<Point3d> points,
            Dictionary<(int, int), List<Point3d>> grid
            )
        {
            points.Add(p);
            // Math.Floor keeps negative coordinates in the right cell, e.g. x = -0.1 maps to cell
            // -1 rather than 0.
            var key = ((int)Math.Floor(p.X / cellSize), (int)Math.Floor(p.Y / cellSize));
            if (!grid.ContainsKey(key)) grid[key] = new List<Point3d>();
            grid[key].Add(p);
        }




        /// <summary>
        /// Samples uniformly in the WorldXY bounding box at Z = 0. It returns Point3d.Unset after
        /// 100 misses, which callers detect with IsValid.
        /// </summary>
        public Point3d GetRandomPointInside()
        {
            int max_tries = 100;
            for (int i = 0; i < max_tries; i++)
            {
                double u = rand.NextDouble();
                double v = rand.NextDouble();
                Point3d p = new Point3d(
                    bbox.Min.X + u * bbox.Diagonal.X,
                    bbox.Min.Y + v * bbox.Diagonal.Y,
                    0
                    );
                if (IsPointInside(p)) return p;
            }

            return Point3d.Unset;
        }




        /// <summary>
        /// Returns true as soon as any stored PathsD group reports the point strictly inside
        /// through Clipper2Rhino.IsPointInRegionStrict; the point is expected in the 2D frame.
        /// </summary>
        public bool IsPointInside(Point3d pt)
        {
            bool inside = false;

            foreach (var path in lst_wholeRegionPathsD)
            {
                if (Clipper2Rhino.IsPointInRegionStrict(pt, path))
                {
                    inside = true;
                    break;
                }
            }
            return inside;
        }
    }
}
