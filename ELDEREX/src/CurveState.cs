using Rhino.Geometry;
using System.Collections.Generic;

namespace ELDEREX
{
    /// <summary>
    /// Represents the state of a line that is growing, splitting, and will hold index data for points.
    /// </summary>
    public class CurveState
    {
        public Curve InitialCurve;

        public List<Point3d> intialPoints;

        public List<int> Lst_pointStateIndex;

        public bool Fixed;

        bool IsClosed;

        /// <summary>
        /// Holds the successive states of the curve as it grows, splitting into chunks.
        /// </summary>
        public CurveState(Curve arg_c, bool arg_fixed, double radius)
        {
            InitialCurve = arg_c.DuplicateCurve();
            intialPoints = new List<Point3d>();
            Lst_pointStateIndex = new List<int>();
            Fixed = arg_fixed;
            IsClosed = InitialCurve.IsClosed;

            //coeffDensity >= 2 for neighbors to spread enough over the sphere !
            double coeffDensity = 2;
            // Fixed curves are sampled twice as densely as moving curves.
            if (Fixed) coeffDensity = 4;

            double length = InitialCurve.GetLength();

            // Curves no longer than radius are represented only by their two endpoints.
            if (length > radius)
            {
                Point3d[] divStartPoints;
                // For example, length 10, radius 1 and density 2 give 21 segments, with both ends
                // included.
                InitialCurve.DivideByCount((int)((coeffDensity * length) / radius) + 1, true, out divStartPoints);
                intialPoints.AddRange(divStartPoints);
            }
            else
            {
                intialPoints.Add(InitialCurve.PointAtStart);
                intialPoints.Add(InitialCurve.PointAtEnd);
            }


        }

        /// <summary>
        /// Populates point states (unique 3D points) around the curve's initial points.
        /// </summary>
        public void PopulatePointStates(RTree rTree, double maxDistance, List<PointState> pointStates)
        {
            foreach (Point3d pt in intialPoints)
            {
                // A search can match more than one merged point, and each match is appended in
                // order.
                rTree.Search(new Sphere(pt, maxDistance),
                             (sender, args) =>
                             {
                                 // Marking a shared point fixes it for every curve that uses it.
                                 if (Fixed) pointStates[args.Id].SetAsFixed();
                                 Lst_pointStateIndex.Add(args.Id);
                             }
                             );
            }

            // Interior entries link to their previous and next entries in curve order.
            for (int i = 1; i < Lst_pointStateIndex.Count - 1; i++)
            {
                pointStates[Lst_pointStateIndex[i]].AddNeighbor(pointStates[Lst_pointStateIndex[i - 1]]);
                pointStates[Lst_pointStateIndex[i]].AddNeighbor(pointStates[Lst_pointStateIndex[i + 1]]);
            }

            // End entries get one neighbour each, so bending, which needs exactly two, skips them.
            if (Lst_pointStateIndex.Count > 2)
            {
                pointStates[Lst_pointStateIndex[0]].AddNeighbor(pointStates[Lst_pointStateIndex[1]]);
                pointStates[Lst_pointStateIndex[Lst_pointStateIndex.Count - 1]].AddNeighbor(pointStates[Lst_pointStateIndex[Lst_pointStateIndex.Count - 2]]);
            }
        }

        /// <summary>
        /// Extracts the updated links for displacing, growing, and attracting based on the point states.
        /// </summary>
        public Curve GetCurve(List<PointState> pointStates)
        {
            List<Point3d> pts = new List<Point3d>();
            foreach (int index in Lst_pointStateIndex)
            {
                pts.Add(pointStates[index].Position);
            }
            // For closed curves the first point is repeated to close the polyline.
            if (IsClosed) pts.Add(pointStates[Lst_pointStateIndex[0]].Position);
            return new PolylineCurve(pts);
        }

        /// <summary>
        /// Adds intermediary points if the link between two points becomes greater than a specified threshold.
        /// </summary>
        public void AddInternPoints(List<PointState> pointStates, double radius)
        {
            Point3d ptA = new Point3d();
            Point3d ptB = new Point3d();
            // Walking from the end means an insertion at i never shifts entries not yet visited.
            for (int i = Lst_pointStateIndex.Count - 1; i > 0; i--)
            {
                ptA = pointStates[Lst_pointStateIndex[i]].Position;
                ptB = pointStates[Lst_pointStateIndex[i - 1]].Position;

                // An edge is split once it is longer than twice the radius.
                if (ptA.DistanceTo(ptB) > 2 * radius)
                {
                    Point3d midPt = (ptA + ptB) / 2;
                    // The new index equals the current count, matching the Index = position rule.
                    int newIndex = pointStates.Count;
                    pointStates.Add(new PointState(midPt, Fixed, pointStates.Count));
                    Lst_pointStateIndex.Insert(i, newIndex);
                }
            }
            if (IsClosed)
            {
                ptA = pointStates[Lst_pointStateIndex[0]].Position;
                ptB = pointStates[Lst_pointStateIndex[Lst_pointStateIndex.Count - 1]].Position;
                if (ptA.DistanceTo(ptB) > 2 * radius)
                {
                    Point3d midPt = (ptA + ptB) / 2;
                    int newIndex = pointStates.Count;
                    pointStates.Add(new PointState(midPt, Fixed, pointStates.Count));
                    Lst_pointStateIndex.Add(newIndex);
                }
            }
        }
    }

    /// <summary>
    /// Represents the state of a point, including force calculations and static behavior.
    /// </summary>
    public class PointState
    {
        public Point3d OldPosition;
        public Point3d Position;
        public bool Fixed;
        public Vector3d Acceleration;
        public double Mass;
        public int Index;

        public List<PointState> neighbors;

        /// <summary>
        /// Initializes a new instance of the PointState class.
        /// </summary>
        public PointState(Point3d arg_pt, bool arg_fixed, int arg_index)
        {
            OldPosition = arg_pt;
            Position = arg_pt;
            Fixed = arg_fixed;
            Index = arg_index;
            // With Mass 1, forces and accelerations are numerically equal.
            Mass = 1;
            Acceleration = Vector3d.Zero;

            neighbors = new List<PointState>();

        }

        public void AddNeighbor(PointState pointState)
        {
            neighbors.Add(pointState);
        }

        public void SetAsFixed()
        {
            Fixed = true;
        }

        public void CalculateNeighborForce(List<PointState> pointStates, List<int> lst_nearIndexes, double targetThickness, double repulsionStrength, double cutoffMultiplier = 2.5)
        {
            double maxdist = targetThickness * cutoffMultiplier;

            //loop over the nearby points
            foreach (int index in lst_nearIndexes)
            {
                Vector3d diff = Position - pointStates[index].Position;
                double dist = diff.Length;

                //do not self-count, ignore points that are further than the influnece
                if (dist >= maxdist || dist < 0.01) continue;

                double ratio = targetThickness / dist;

                //only repulse if closer than target thickness
                if (ratio <= 1.0) continue;

                //apply extra hard repulsion when squeezed shut
                double repulsion = repulsionStrength * ratio * ratio * ratio;

                Vector3d rep = (diff / dist) * repulsion;

                Acceleration += rep / Mass;
            }
        }

        public void CalculateBendingForce(double bendingStiffness)
        {
            // Only points with exactly two neighbours bend, so ends and points with extra links
            // are left out.
            if (neighbors.Count == 2)
            {
                Vector3d dirPrev = (neighbors[0].Position - Position);
                Vector3d dirNext = (neighbors[1].Position - Position);

                // Normalize directions
                dirPrev.Unitize();
                dirNext.Unitize();

                // Bending force pulls outward
                Vector3d angleForce = dirPrev + dirNext;

                //multiply by length
                double scale = (Position.DistanceTo(neighbors[0].Position) + Position.DistanceTo(neighbors[1].Position)) / 2;

                // scale by stiffness and pull force
                Vector3d bendingForce = bendingStiffness * angleForce * scale;
                Acceleration += bendingForce / Mass;
            }
        }

        public void AddForce(Vector3d force)
        {
            Acceleration += force / Mass;
        }


        /// <summary>
        /// Updates the position of the point according to Verlet integration, applying damping and acceleration.
        /// </summary>
        public void UpdatePosition(double coefficientDamping, double timeStep)
        {
            if (!Fixed)
            {
                // Velocity is implied by the last displacement and scaled by the damping
                // coefficient.
                Point3d newPosition = Position + (Position - OldPosition) * coefficientDamping + Acceleration * (timeStep * timeStep);
                OldPosition = Position;
                Position = newPosition;
            }
            // Acceleration is cleared even for fixed points, so forces never build up across
            // iterations.
            Acceleration = Vector3d.Zero;
        }
    }
}
