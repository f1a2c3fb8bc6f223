/*
 * Scatters points through an axis-aligned box with a spacing that varies in space: each point
 * carries a radius mapped from a scalar field, and two points must be at least the sum of their
 * radii apart. Generate seeds one random point, then repeatedly picks a random active point,
 * throws candidates into a spherical shell around it, and keeps the first candidate that lies in
 * the box and passes the spacing test. A spatial hash keyed by floored cell coordinates limits
 * that test to nearby points. The hash is rebuilt on each Generate call, while the random
 * generator is shared across calls. The accepted points come back as Rhino circles with their
 * radii.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using ELDEREX.Cloud;
using Clipper2Lib;
using ELDEREX;



namespace ELDEREX.Cloud
{
    public class PoissonDiskSamplerField3d
    {
        private readonly BoundingBox bbox;
        /// <summary>
        /// Edge length of the hash cells, set once from the largest radius.
        /// </summary>
        private readonly double cellSize;
        private readonly Random rand = new Random();
        private readonly Func<Point3d, double> scalarField;
        Interval fieldInterval;
        Interval radiusInterval;

        public PoissonDiskSamplerField3d(Box _box, Func<Point3d, double> _scalarField, Interval _fieldInterval, Interval _radiusInterval)
        {
            bbox = _box.BoundingBox;
            scalarField = _scalarField;
            fieldInterval = _fieldInterval;
            radiusInterval = _radiusInterval;

            // Dividing by sqrt(3) makes the cell diagonal equal radiusInterval.Max, and
            // IsFarEnough scales its search reach to match; e.g. a Max of 2 gives cells of about
            // 1.155 and a reach of ceil(4 / 1.155) = 4 cells each way.
            cellSize = radiusInterval.Max / Math.Sqrt(3);
        }

        /// <summary>
        /// Clamps the field value into fieldInterval, turns it into a 0 to 1 fraction, and maps
        /// that linearly onto radiusInterval; e.g. a field of [0, 10] and radii of [1, 3] give 2
        /// for a value of 5, and 3 for any value of 10 or more.
        /// </summary>
        public double GetRadius(Point3d pt)
        {
            double baseField = Math.Max(fieldInterval.Min, Math.Min(fieldInterval.Max, scalarField(pt)));
            return radiusInterval.ParameterAt(fieldInterval.NormalizedParameterAt(baseField));
        }

        public List<Circle> Generate(int maxPoints = 10000, int maxAttemptsPerPoint = 30)
        {
            List<WeightedPoint> points = new List<WeightedPoint>();
            Dictionary<(int, int, int), List<WeightedPoint>> grid = new Dictionary<(int, int, int), List<WeightedPoint>>();
            // Holds indices into points for the points that may still spawn neighbours.
            List<int> activeList = new List<int>();

            WeightedPoint firstPoint = GetRandomPointInside();
            // A seed that is not a valid point yields an empty result.
            if (firstPoint.pt.IsValid)
            {
                AddPoint(firstPoint, points, grid);
                activeList.Add(0);
            }
            else
            {
                return new List<Circle>();
            }

            while (activeList.Count > 0 && points.Count < maxPoints)
            {
                // A point stays active while it keeps producing accepted candidates, and it is
                // retired only after maxAttemptsPerPoint failures in a row.
                int randomIndex = rand.Next(activeList.Count);
                WeightedPoint point = points[activeList[randomIndex]];
                bool found = false;

                for (int i = 0; i < maxAttemptsPerPoint; i++)
                {
                    var candidate = GenerateCandidateInAnnulus(point);
                    if (IsPointInside(candidate.pt) && IsFarEnough(candidate, grid))
                    {
                        AddPoint(candidate, points, grid);
                        // AddPoint has just appended the candidate, so its index is the last one.
                        activeList.Add(points.Count - 1);
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    // RemoveAt shifts later entries; their order carries no meaning because each
                    // pick is random.
                    activeList.RemoveAt(randomIndex);
                }
            }

            return WeightedPoint.GetListCircles(points);
        }

        /// <summary>
        /// Picking z uniformly in [-1, 1] and the angle uniformly gives a direction spread evenly
        /// over the unit sphere. The distance is uniform between the centre's radius and three
        /// times that radius. The new point's own radius comes from the field at its own position.
        /// </summary>
        private WeightedPoint GenerateCandidateInAnnulus(WeightedPoint center)
        {
            double z = rand.NextDouble() * 2 - 1;
            double t = rand.NextDouble() * 2 * Math.PI;
            double r = Math.Sqrt(1 - z * z);
            Vector3d direction = new Vector3d(r * Math.Cos(t), r * Math.Sin(t), z);
            double minDist = center.radius;
            double maxDist = center.radius * 3;
            double distance = minDist + rand.NextDouble() * (maxDist - minDist);
            Point3d candidate = center.pt + direction * distance;
            return new WeightedPoint(candidate, GetRadius(candidate));
        }

        /// <summary>
        /// Rejects the candidate if any stored point in the cells within twice the largest radius
        /// is closer than the sum of the two radii.
        /// </summary>
        private bool IsFarEnough(WeightedPoint p, Dictionary<(int, int, int), List<WeightedPoint>> grid)
        {
            // Math.Floor rather than a cast keeps negative coordinates in the right cell: -0.5
            // maps to cell -1, not to cell 0.
            int cx = (int)Math.Floor(p.pt.X / cellSize);
            int cy = (int)Math.Floor(p.pt.Y / cellSize);
            int cz = (int)Math.Floor(p.pt.Z / cellSize);

            // Any point closer than 2 * radiusInterval.Max lies within this many cells on each
            // axis, so the scan misses no overlap.
            int reach = (int)Math.Ceiling(2 * radiusInterval.Max / cellSize);
            for (int dx = -reach; dx <= reach; dx++)
            {
                for (int dy = -reach; dy <= reach; dy++)
                {
                    for (int dz = -reach; dz <= reach; dz++)
                    {
                        var key = (cx + dx, cy + dy, cz + dz);
                        if (grid.TryGetValue(key, out var neighbors))
                        {
                            foreach (var other in neighbors)
                            {
                                // Factor gives the relative gap between the two spheres and is
                                // negative when their centres are closer than the summed radii;
                                // e.g. radii 1 and 2 at a distance of 2.4 give (2.4 - 3) / 3 =
                                // -0.2, so the candidate is rejected.
                                double distSquared = p.Factor(other);
                                if (distSquared < 0) return false;
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Appends the point to points and files the same value in its cell bucket, creating the
        /// bucket on first use.
        /// </summary>
        private void AddPoint(WeightedPoint p, List<WeightedPoint> points, Dictionary<(int, int, int), List<WeightedPoint>> grid)
        {
            points.Add(p);
            int cx = (int)Math.Floor(p.pt.X / cellSize);
            int cy = (int)Math.Floor(p.pt.Y / cellSize);
            int cz = (int)Math.Floor(p.pt.Z / cellSize);

            var key = (cx, cy, cz);
            if (!grid.ContainsKey(key))
            {
                grid[key] = new List<WeightedPoint>();
            }
            grid[key].Add(p);
        }

        public WeightedPoint GetRandomPointInside()
        {
            // Diagonal is Max minus Min, so each coordinate is uniform across the box.
            double x = bbox.Min.X + rand.NextDouble() * (bbox.Diagonal.X);
            double y = bbox.Min.Y + rand.NextDouble() * (bbox.Diagonal.Y);
            double z = bbox.Min.Z + rand.NextDouble() * (bbox.Diagonal.Z);
            Point3d pt = new Point3d(x, y, z);
            return new WeightedPoint(pt, GetRadius(pt));
        }

        /// <summary>
        /// The bounds are inclusive and only the centre is tested, so an accepted sphere may reach
        /// past the box.
        /// </summary>
        public bool IsPointInside(Point3d pt)
        {
            if (pt.X < bbox.Min.X || pt.X > bbox.Max.X) return false;
            if (pt.Y < bbox.Min.Y || pt.Y > bbox.Max.Y) return false;
            if (pt.Z < bbox.Min.Z || pt.Z > bbox.Max.Z) return false;
            return true;
        }

        /// <summary>
        /// Shrinks the box by the radius on every side; e.g. a box from 0 to 10 with a radius of 2
        /// accepts centres from 2 to 8.
        /// </summary>
        public bool IsSphereInside(WeightedPoint wp)
        {
            if (wp.pt.X < bbox.Min.X + wp.radius || wp.pt.X > bbox.Max.X - wp.radius) return false;
            if (wp.pt.Y < bbox.Min.Y + wp.radius || wp.pt.Y > bbox.Max.Y - wp.radius) return false;
            if (wp.pt.Z < bbox.Min.Z + wp.radius || wp.pt.Z > bbox.Max.Z - wp.radius) return false;
            return true;
        }
    }


    /// <summary>
    /// A position paired with its spacing radius; because this is a struct, each list and each grid
    /// bucket holds its own copy.
    /// </summary>
    public struct WeightedPoint
    {
        public Point3d pt;
        public double radius;

        public WeightedPoint(Point3d p, double w)
        {
            pt = p;
            radius = w;
        }

        public double DistanceTo(WeightedPoint pw)
        {
            return pw.pt.DistanceTo(this.pt);
        }
        /// <summary>
        /// Returns 0 when the spheres touch, a positive value when they are apart, and -1 when the
        /// centres coincide; e.g. radii 1 and 1 at a distance of 3 give (3 - 2) / 2 = 0.5.
        /// </summary>
        public double Factor(WeightedPoint pw)
        {
            double distance = pw.pt.DistanceTo(this.pt);
            double targetDistance = pw.radius + this.radius;
            return (distance - targetDistance) / (targetDistance);
        }
        /// <summary>
        /// Each converter keeps the input order, so the circle, point and sphere lists built from
        /// the same input line up index by index.
        /// </summary>
        public static List<Circle> GetListCircles(List<WeightedPoint> wps)
        {
            List<Circle> circles = new List<Circle>(wps.Count);

            foreach (var weightedPoint in wps)
            {
                circles.Add(new Circle(weightedPoint.pt, weightedPoint.radius));
            }

            return circles;
        }

        public static List<Point3d> GetListPoint3D(List<WeightedPoint> wps)
        {
            List<Point3d> points = new List<Point3d>(wps.Count);

            foreach (var weightedPoint in wps)
            {
                points.Add(weightedPoint.pt);
            }

            return points;
        }

        public static List<Sphere> GetSpheres(List<WeightedPoint> wps)
        {
            List<Sphere> spheres = new List<Sphere>(wps.Count);

            foreach (var weightedPoint in wps)
            {
                spheres.Add(new Sphere(weightedPoint.pt,weightedPoint.radius));
            }

            return spheres;
        }

    }

}
