/*
 * Scatters n random points inside a planar region bounded by an outer curve and excluding hole
 * curves, then spreads them apart with repeated all-pairs inverse-square repulsion. Both public
 * methods run the same sampling and relaxation loop. They use IsValidPoint for containment and
 * SnapToBoundary to pull escaped points back onto the nearest curve. All work happens in WorldXY
 * with Z set to zero, so the curves are expected to lie in that plane.
 */
using Clipper2Lib;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELDEREX.Cloud
{
    /// <summary>
    /// Generates a 2D point cloud distributed with blue noise (Poisson disk-like)
    /// distribution inside a curve boundary.
    /// </summary>
    public class BlueNoiseGenerator
    {
        public static List<Point3d> GenerateParticlesClipper(Curve outer, List<Curve> holes, int n, int iterations, double tolerance)
        {
            PathD outerPath = Clipper2Rhino.ConvertCurveToPathDPositive(outer, Plane.WorldXY, tolerance);
            List<PathD> holesPaths = Clipper2Rhino.ConvertCurvesToPathDNegative(holes, Plane.WorldXY, tolerance).ToList();



            List < Point3d > particles = new List<Point3d>();
            Random rand = new Random();
            BoundingBox box = outer.GetBoundingBox(true);

            // Rejection sampling over the bounding box of the outer curve; the loop ends only once
            // n points have passed IsValidPoint.
            while (particles.Count < n)
            {
                Point3d p = new Point3d(
                    rand.NextDouble() * (box.Max.X - box.Min.X) + box.Min.X,
                    rand.NextDouble() * (box.Max.Y - box.Min.Y) + box.Min.Y,
                    0);

                if (IsValidPoint(p, outer, holes))
                    particles.Add(p);
            }

            // The step cap starts at a tenth of the box diagonal and also sets the interaction
            // cutoff at five times that value. For a diagonal of 100 the cap is 10 and the cutoff
            // 50, and after 10 iterations the cap is about 5.99.
            double repulsionStrength = box.Diagonal.Length * 0.1;
            for (int it = 0; it < iterations; it++)
            {
                // New positions go into a separate array so every particle in one iteration moves
                // using only the previous positions, which makes the result independent of loop
                // order.
                Point3d[] newParticles = new Point3d[n];
                for (int i = 0; i < n; i++)
                {
                    Vector3d force = Vector3d.Zero;

                    for (int j = 0; j < n; j++)
                    {
                        if (i == j) continue;
                        Vector3d diff = particles[i] - particles[j];
                        double dist = diff.Length;

                        // Pairs closer than 0.001 are skipped to avoid the unbounded 1/dist² term.
                        // Each remaining neighbour pushes particle i away along the unit direction
                        // with magnitude 1/dist², e.g. 0.25 at distance 2.
                        if (dist > 0.001 && dist < repulsionStrength * 5)
                        {
                            diff.Unitize();
                            force += diff * (1.0 / (dist * dist));
                        }
                    }

                    // Clamp the summed force so no particle moves farther than the current cap in
                    // one step.
                    if (force.Length > repulsionStrength) { force.Unitize(); force *= repulsionStrength; }

                    Point3d newPos = particles[i] + force;

                    // A move that leaves the region is replaced by the closest point on the outer
                    // curve or on any hole curve.
                    if (!IsValidPoint(newPos, outer, holes))
                    {
                        newPos = SnapToBoundary(newPos, outer, holes);
                    }
                    newParticles[i] = newPos;
                }

                particles = new List<Point3d>(newParticles);
                repulsionStrength *= 0.95;
            }

            return particles;
        }

        /// <summary>
        /// Generate blue-noise particles inside a regular outer curve, avoiding internal holes.
        /// </summary>
        public static List<Point3d> GenerateParticles(Curve outer, List<Curve> holes, int n, int iterations)
        {
            List<Point3d> particles = new List<Point3d>();
            Random rand = new Random();
            BoundingBox box = outer.GetBoundingBox(true);

            while (particles.Count < n)
            {
                Point3d p = new Point3d(
                    rand.NextDouble() * (box.Max.X - box.Min.X) + box.Min.X,
                    rand.NextDouble() * (box.Max.Y - box.Min.Y) + box.Min.Y,
                    0);
                
                if (IsValidPoint(p, outer, holes))
                    particles.Add(p);
            }

            // Same relaxation schedule as GenerateParticlesClipper: the cap and the cutoff both
            // shrink by 5% per iteration.
            double repulsionStrength = box.Diagonal.Length * 0.1;
            for (int it = 0; it < iterations; it++)
            {
                Point3d[] newParticles = new Point3d[n];
                for (int i = 0; i < n; i++)
                {
                    Vector3d force = Vector3d.Zero;

                    for (int j = 0; j < n; j++)
                    {
                        if (i == j) continue;
                        Vector3d diff = particles[i] - particles[j];
                        double dist = diff.Length;

                        if (dist > 0.001 && dist < repulsionStrength * 5)
                        {
                            diff.Unitize();
                            force += diff * (1.0 / (dist * dist));
                        }
                    }

                    if (force.Length > repulsionStrength) { force.Unitize(); force *= repulsionStrength; }

                    Point3d newPos = particles[i] + force;
                    
                    if (!IsValidPoint(newPos, outer, holes))
                    {
                        newPos = SnapToBoundary(newPos, outer, holes);
                    }
                    newParticles[i] = newPos;
                }

                particles = new List<Point3d>(newParticles);
                repulsionStrength *= 0.95;
            }

            return particles;
        }

        /// <summary>
        /// A point is valid when the outer curve reports it strictly Inside (tolerance 0.01) and no
        /// hole reports it Inside. A point exactly on a hole curve therefore still counts as valid,
        /// while one on the outer curve does not.
        /// </summary>
        private static bool IsValidPoint(Point3d pt, Curve outer, List<Curve> holes)
        {
            if (outer.Contains(pt, Plane.WorldXY, 0.01) != PointContainment.Inside) return false;
            foreach (var hole in holes)
                if (hole.Contains(pt, Plane.WorldXY, 0.01) == PointContainment.Inside) return false;
            return true;
        }

        /// <summary>
        /// Compares the closest point on the outer curve with the closest point on each hole and
        /// returns whichever is nearest to pt. With no holes this is simply the outer curve's
        /// closest point.
        /// </summary>
        private static Point3d SnapToBoundary(Point3d pt, Curve outer, List<Curve> holes)
        {
            double minDist = double.MaxValue;
            Point3d closestPt = pt;

            outer.ClosestPoint(pt, out double t);
            Point3d p1 = outer.PointAt(t);
            minDist = pt.DistanceTo(p1);
            closestPt = p1;

            foreach (var hole in holes)
            {
                hole.ClosestPoint(pt, out double th);
                Point3d p2 = hole.PointAt(th);
                double d = pt.DistanceTo(p2);
                if (d < minDist)
                {
                    minDist = d;
                    closestPt = p2;
                }
            }

            return closestPt;
        }
    }
}
