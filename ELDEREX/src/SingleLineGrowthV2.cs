/*
 * Simulates the growth of several curves that share one pool of point states. The constructor
 * samples fixed and moving curves, merges nearby samples into unique PointStates, and lets each
 * CurveState record the ordered indices and chain neighbours of the states it uses. Each
 * MakeItteration snapshots all positions, finds nearby pairs with an RTree, and applies a clamped
 * 12-6 pair force to pairs that are not linked. It then advances every state by Verlet integration
 * and lets each curve subdivide overlong links. GetCurves rebuilds polylines from the current
 * positions.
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
    public class SingleLineGrowthV2
    {
        public List<PointState> pointStates;
        public List<CurveState> curveStates;

        public double Radius;
        public double CoeffDisplacement;
        public double CoeffRadius;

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
        public SingleLineGrowthV2(List<Curve> fixedCurves, List<Curve> movingCurves, double radius, double coeffOfDisplacement, double coefficientRadius)
        {
            pointStates = new List<PointState>();
            curveStates = new List<CurveState>();
            Radius = radius;
            CoeffDisplacement = coeffOfDisplacement;
            CoeffRadius = coefficientRadius;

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
            // Item1 holds the merged points; the tolerance Radius/100 is the same one used below
            // to map each curve's samples back onto them.
            List<Point3d> uniquePoints = uniqueCloud.GetUniquePointsAndIndexes(Radius / 100).Item1;

            for (int i = 0; i < uniquePoints.Count; i++)
            {
                // Index is set to the list position; the neighbour test in MakeItteration compares
                // Index with RTree ids, which are list positions too.
                pointStates.Add(new PointState(uniquePoints[i], false, i));
            }

            RTree rTreePoints = RTree.CreateFromPointArray(uniquePoints);

            foreach (var curveState in curveStates)
            {
                // Fixed curves mark every state they find as fixed, so a point shared with a fixed
                // curve is never moved by UpdatePosition.
                curveState.PopulatePointStates(rTreePoints, Radius / 100, pointStates);
            }

        }

        /// <summary>
        /// Executes one step of the reaction-advection model, running forces in parallel for performance enhancement.
        /// </summary>
        public void MakeItteration(double timeStep)
        {
            List<Point3d> points = new List<Point3d>();
            foreach (PointState ps in pointStates)
            {
                points.Add(ps.Position);
            }

            RTree rTree = RTree.CreateFromPointArray(points);

            double maxRadius = Radius * CoeffRadius;

            List<int>[] indices = new List<int>[points.Count];


            Parallel.For(0, points.Count, i =>
            {
                indices[i] = new List<int>();
                rTree.Search(new Sphere(points[i], maxRadius), (sender, args) =>
                {
                    // Keeping only larger ids drops the point itself and records each unordered
                    // pair once, so each pair force is applied once per step.
                    if (args.Id > i) indices[i].Add(args.Id);
                });
            });

            object forceLock = new object();

            Parallel.For(0, points.Count, i =>
            {
                foreach (int jIndex in indices[i])
                {
                    bool isConnected = true;
                    foreach (PointState ps in pointStates[i].neighbors)
                    {
                        if (ps.Index == jIndex)
                        {
                            isConnected = false;
                            break;
                        }
                    }
                    if (!isConnected) continue;

                    Vector3d dir = points[i] - points[jIndex];
                    double dist = dir.Length;

                    if (dist > (CoeffRadius * Radius)) continue;

                    dir.Unitize();
                    double ratio = (Radius / dist);

                    // With ratio = Radius/dist the force is zero at dist = Radius, positive
                    // (pushing i away from j) when closer and negative (pulling them together)
                    // when farther; at 2*Radius it is 0.5^12 - 0.5^6 ≈ -0.0154, while at
                    // 0.9*Radius it is about 3.54 - 1.88 = 1.66, clamped to 1.
                    double force = Math.Pow(ratio, 12) - Math.Pow(ratio, 6);

                    double max = 1;
                    force = Math.Min(max, Math.Max(force, -max));

                    dir *= force;

                    // Different threads can add to the same PointState, because j may also be
                    // another iteration's i; the lock serialises these Acceleration updates.
                    lock (forceLock)
                    {
                        pointStates[i].AddForce(dir);
                        pointStates[jIndex].AddForce(-dir);
                    }
                }
            });

            foreach (PointState pt in pointStates)
            {
                // CoeffDisplacement acts as the velocity damping factor; fixed states only have
                // their acceleration cleared.
                pt.UpdatePosition(CoeffDisplacement, timeStep);
            }

            foreach (var curveState in curveStates)
            {
                // Subdivision runs after moving, so the new midpoint states appended to
                // pointStates join the RTree only on the next iteration.
                curveState.AddInternPoints(pointStates, Radius);
            }
        }
    }
}
