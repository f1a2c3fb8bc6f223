/*
 * Simulates the growth of curves that share one pool of merged point states, built from fixed and
 * moving curves. Each MakeItteration lets every point gather all other points within
 * Radius*CutoffMultiplier. Each point then sums a cubic repulsion from those points closer than
 * Radius and a bending pull from its two chain neighbours. Afterwards all states are integrated
 * and each curve subdivides links longer than 2*Radius. GetCurves reads the current positions
 * between iterations.
 */
using System;
using Rhino.Geometry;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace ELDEREX
{
    /// <summary>
    /// Represents the state of a line that is growing, splitting, and will hold index data.
    /// </summary>
    public class SingleLineGrowthV3
    {
        public List<PointState> pointStates;
        public List<CurveState> curveStates;

        public double Radius;
        public double CoefficientDamping;
        public double TimeStep;
        public double CutoffMultiplier;
        public double RepulsionStrength;
        public double BendingStiffness;

        /// <summary>
        /// Extracts updated curves from all CurveState objects.
        /// </summary>
        public List<Curve> GetCurves()
        {
            var curves = new List<Curve>();
            foreach (var curveState in curveStates)
            {
                curves.Add(curveState.GetCurve(pointStates));
            }
            return curves;
        }

        /// <summary>
        /// Initializes the curve states and the shared unique point states.
        /// </summary>
        public SingleLineGrowthV3(List<Curve> fixedCurves, List<Curve> movingCurves, double arg_radius, double arg_coeffDamping, double arg_timeStep, double arg_coefficientMultiplier, double arg_BendingStiffness)
        {
            pointStates = new List<PointState>();
            curveStates = new List<CurveState>();
            Radius = arg_radius;
            CoefficientDamping = arg_coeffDamping;
            TimeStep = arg_timeStep;
            CutoffMultiplier = arg_coefficientMultiplier;
            // The repulsion strength is fixed at 1, so the cubic term is scaled only by the
            // distance ratio.
            RepulsionStrength = 1;
            BendingStiffness = arg_BendingStiffness;

            //addup initial points to a single cloud points
            List<Point3d> cloudPoints = new List<Point3d>();
            foreach (Curve c in fixedCurves)
            {
                var curveState = new CurveState(c, true, Radius);
                curveStates.Add(curveState);
                cloudPoints.AddRange(curveState.intialPoints);
            }
            foreach (Curve c in movingCurves)
            {
                var curveState = new CurveState(c, false, Radius);
                curveStates.Add(curveState);
                cloudPoints.AddRange(curveState.intialPoints);
            }

            //extract unique points
            CloudUniquePoints3D uniqueCloud = new CloudUniquePoints3D(cloudPoints);
            List<Point3d> uniquePoints = uniqueCloud.GetUniquePointsAndIndexes(Radius / 100).Item1;

            for (int i = 0; i < uniquePoints.Count; i++)
            {
                // Index equals the list position, which matches the ids the RTree reports.
                pointStates.Add(new PointState(uniquePoints[i], false, i));
            }

            RTree rTreePoints = RTree.CreateFromPointArray(uniquePoints);

            foreach (var curveState in curveStates)
            {
                curveState.PopulatePointStates(rTreePoints, Radius / 100, pointStates);
            }

        }

        /// <summary>
        /// Executes one step of the reaction-advection model, running forces in parallel for performance enhancement.
        /// </summary>
        public void MakeItteration()
        {

            List<Point3d> points = new List<Point3d>();
            foreach (PointState ps in pointStates)
            {
                points.Add(ps.Position);
            }

            RTree rTree = RTree.CreateFromPointArray(points);

            double maxRadius = Radius * CutoffMultiplier;

            List<int>[] indices = new List<int>[points.Count];


            Parallel.For(0, points.Count, i =>
            {
                indices[i] = new List<int>();
                rTree.Search(new Sphere(points[i], maxRadius), (sender, args) =>
                {
                    // Each point keeps every other point in range, including those with lower ids,
                    // because each point accumulates force only on itself.
                    if (args.Id != i) indices[i].Add(args.Id);
                });
            });

            // Each iteration writes only its own Acceleration and reads positions that no thread
            // changes in this phase, so no lock is needed.
            Parallel.For(0, pointStates.Count, i =>
            {
                PointState ps = pointStates[i];

                // Only points nearer than Radius push: at 0.5*Radius the ratio is 2 and the push
                // is 2^3 = 8 away from the neighbour; points under 0.01 apart are ignored.
                ps.CalculateNeighborForce(pointStates, indices[i], Radius, RepulsionStrength, CutoffMultiplier);
                // This acts only on states with exactly two chain neighbours. The pull is zero
                // when the two links are collinear and grows with the bend and with the mean link
                // length.
                ps.CalculateBendingForce(BendingStiffness);
            });

            foreach (PointState pt in pointStates)
            {
                pt.UpdatePosition(CoefficientDamping, TimeStep);
            }

            foreach (var curveState in curveStates)
            {
                // Links longer than 2*Radius get a midpoint state that inherits the curve's Fixed
                // flag.
                curveState.AddInternPoints(pointStates, Radius);
            }
        }
    }
}
