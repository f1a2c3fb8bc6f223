using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELDEREX
{
    /// <summary>
    /// Simulates growth of a polyline using differential growth with spring insertion.
    /// Supports bending forces, a minimum strand thickness (TargetThickness) and endpoint fixation.
    /// </summary>
    public class DifferentialGrowthSimulator
    {
        public List<Point3d> Positions;       // Current positions
        public List<Point3d> OldPositions;    // Previous positions for Verlet integration
        public List<Vector3d> Forces;         // Accumulated forces per point
        
        public double TimeStep = 0.03;        // Simulation time step
        public double Damping = 0.98;         // Velocity damping to prevent instability
        
        public double GrowthRate = 0.008;     // Fraction of restLength to push points outward
        public double RestLength = 1.0;       // Target edge length for spring balancing
        public double InsertionThreshold = 1.6; // Edge length threshold to insert new points
        
        public double BendingStiffness = 0.6; // Strength of straightening force
        public double RepulsionStrength = 1.2; // Strength of non-neighbor repulsion
        
        public double TargetThickness = 1.0;  // Target thickness (minimum thickness of strand)
        public double RepulsionCutoff = 2.5;  // Multiplier for repulsion cutoff relative to target thickness
        
        public int SkipNeighbors = 4;         // Skip local bending neighbors in repulsion calculation
        
        public bool FixEndpoints = true;      // Keep first and last point fixed to maintain end positions

        // Constructor: initialize simulation with starting points
        public DifferentialGrowthSimulator(IEnumerable<Point3d> initialPoints)
        {
            // Positions and OldPositions start equal, so every point begins with zero velocity
            // under Verlet integration. Positions, OldPositions and Forces must always stay the
            // same length and index-aligned.
            Positions = new List<Point3d>(initialPoints);
            OldPositions = new List<Point3d>(initialPoints);
            Forces = new List<Vector3d>(Positions.Select(p => Vector3d.Zero));
        }

        // Perform one simulation step
        public void Step()
        {
            // n is read before growth runs and read again after it, so points inserted during this
            // step are integrated with the rest.
            int n = Positions.Count;
            // With fewer than two points there is no edge to grow, so the step does nothing.
            if (n < 2) return;

            // Reset forces
            for (int i = 0; i < n; i++) Forces[i] = Vector3d.Zero;

            // Growth runs first because it may insert points, so bending and repulsion already use
            // the new indices; inserted points start with zero force.
            ComputeGrowthForcesAndMarkSplits(); // Internal expansion + detect edges to split
            ComputeBendingForces();             // Straightening forces
            ComputeRepulsionForces();           // Keep curve points at target thickness
            n = Positions.Count;

            // Integrate with Verlet integration
            for (int i = 0; i < n; i++)
            {
                // Skipped endpoints keep their Positions and OldPositions unchanged, so they never
                // gain velocity or respond to force.
                if (FixEndpoints && (i == 0 || i == n - 1))
                    continue; // endpoints fixed
                
                Vector3d f = Forces[i];
                // Velocity is implied by the last displacement and scaled by Damping. For example,
                // a last move of 0.1, Damping 0.98, force 10 and TimeStep 0.03 give 0.098 + 0.009
                // = 0.107.
                Point3d newPos = Positions[i] + (Positions[i] - OldPositions[i]) * Damping + f * (TimeStep * TimeStep);
                OldPositions[i] = Positions[i];
                Positions[i] = newPos;
            }
        }

        // Compute growth forces and mark edges to insert points
        private void ComputeGrowthForcesAndMarkSplits()
        {
            int n = Positions.Count;
            var edgesToSplit = new List<int>();

            for (int i = 0; i < n - 1; i++)
            {
                Vector3d dir = Positions[i + 1] - Positions[i];
                double len = dir.Length;
                // Coincident points have no direction, so the edge is skipped rather than
                // unitizing a zero vector.
                if (len < 1e-6) continue;

                dir.Unitize();
                // The push is the same for every edge whatever its length. With the defaults it is
                // 0.008 * 1.0 = 0.008.
                double pushAmount = GrowthRate * RestLength;
                Vector3d pushForce = dir * pushAmount;

                // Equal and opposite contributions leave the curve's total force unchanged.
                Forces[i] -= pushForce;
                Forces[i + 1] += pushForce;

                // Instead of modifying RestLength, mark longer edges for insertion
                if (len > RestLength * InsertionThreshold)
                    edgesToSplit.Add(i);
            }

            if (edgesToSplit.Count > 0)
                InsertPointsAtEdges(edgesToSplit);
        }

        // Insert new points at the marked edges without changing RestLength
        private void InsertPointsAtEdges(List<int> edgeIndices)
        {
            // Sort descending to insert safely
            edgeIndices.Sort((a, b) => b.CompareTo(a));

            foreach (int idx in edgeIndices)
            {
                // This guards against an index that no longer has a following point.
                if (idx >= Positions.Count - 1) continue;

                // The new midpoint gets an equal OldPosition, so it starts at rest.
                Point3d mid = (Positions[idx] + Positions[idx + 1]) / 2.0;
                Positions.Insert(idx + 1, mid);
                OldPositions.Insert(idx + 1, mid);
                Forces.Insert(idx + 1, Vector3d.Zero);
            }
        }

        // Compute bending forces to straighten curve
        private void ComputeBendingForces()
        {
            int n = Positions.Count;
            // Bending needs a point with two neighbours, so at least three points are required.
            if (n < 3) return;

            for (int i = 1; i < n - 1; i++)
            {
                Vector3d toPrev = Positions[i - 1] - Positions[i];
                Vector3d toNext = Positions[i + 1] - Positions[i];
                // Zero-length segments cannot be unitized and are skipped.
                if (toPrev.Length < 1e-6 || toNext.Length < 1e-6) continue;

                toPrev.Unitize();
                toNext.Unitize();

                // The sum is zero on a straight run and grows as the angle at point i sharpens.
                Vector3d angleForce = toPrev + toNext;
                // Scaling by the mean adjacent edge length keeps the force proportional to local
                // spacing.
                double scale = (Positions[i].DistanceTo(Positions[i - 1]) + Positions[i].DistanceTo(Positions[i + 1])) / 2.0;

                Vector3d bendForce = angleForce * BendingStiffness * scale;
                Forces[i] += bendForce;

                // Each neighbour takes half of the force with the opposite sign, so the three
                // contributions sum to zero.
                Vector3d halfForce = -bendForce / 2.0;
                Forces[i - 1] += halfForce;
                Forces[i + 1] += halfForce;
            }
        }

        // Compute repulsion between non-neighboring points
        private void ComputeRepulsionForces()
        {
            int n = Positions.Count;
            // With the defaults, only pairs closer than 1.0 * 2.5 = 2.5 are considered.
            double minDist = TargetThickness * RepulsionCutoff;

            for (int i = 0; i < n; i++)
            {
                // Skip direct neighbors and some optional local bending neighbors
                for (int j = i + SkipNeighbors + 1; j < n; j++)
                {
                    if (Math.Abs(i - j) <= SkipNeighbors) continue;

                    Vector3d diff = Positions[j] - Positions[i];
                    double dist = diff.Length;

                    // Pairs under 0.01 apart are skipped so the cubic term cannot blow up.
                    if (dist >= minDist || dist < 1e-2) continue; // Skip points too far or too close

                    double ratio = TargetThickness / dist;

                    // The ratio exceeds 1 only when dist < TargetThickness, so pairs between
                    // TargetThickness and minDist contribute nothing.
                    if (ratio <= 1.0) continue; // No repulsion if farther than target thickness

                    // Stronger repulsion when closer than target thickness
                    double repulsion = RepulsionStrength * ratio * ratio * ratio;
                    Vector3d rep = (diff / dist) * repulsion;

                    // Equal and opposite forces keep the pair's total at zero.
                    Forces[i] -= rep;
                    Forces[j] += rep;
                }
            }
        }

        // Get current smooth curve through points
        public Curve GetCurve(int degree = 3)
        {
            // Fewer than two points cannot form a curve, so null is returned.
            if (Positions.Count < 2) return null;
            // The curve passes through every current point at the requested degree.
            return Curve.CreateInterpolatedCurve(Positions, degree);
        }

        // Get current polyline (raw points)
        public Polyline GetPolyline()
        {
            return new Polyline(Positions);
        }
    }
}
