/*
 * Builds curve geometry for Grasshopper: spirals that repeat a loop of points while scaling them
 * about a center, loxodromes on a sphere with optional profile circles, connected groups in a
 * vertex adjacency tree, stacked rings of arcs over a polyline regrouped into four-curve patches,
 * and closest-point helpers for a two-point blend. The ring pipeline starts with
 * GetMultiplesArcsFromPolyCurve, which calls GetAngleArcsFromPolyline once per ring. Each call
 * returns arcs plus an offset polyline and a normal, and both feed the next ring. The open or
 * closed patch builder then splits every arc at its length midpoint and pairs the halves across
 * neighbouring rings. Blend2Points relies on LineLineClosest, which wraps
 * CalculateLineLineIntersection. All methods are static and share no fields, though
 * GetMultiplesArcsFromPolyCurve appends to the angle list passed in.
 */
using Grasshopper;
using Grasshopper.Kernel.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace ELDEREX
{
    public static partial class CurveTools
    {
        #region Spiral

        /// <summary>
        /// Compute spiral from curve
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="center"></param>
        /// <param name="nTurns"></param>
        /// <param name="factor"></param>
        /// <param name="power"></param>
        /// <returns></returns>
        public static Curve SpiralFromCurve(Curve curve, Point3d center, double nTurns, double factor, double power)
        {
            // 1) We retrieve a list of Points from the curve
            List<Point3d> lst_pts = null;
            // A polyline keeps its real vertices; any other curve contributes the control points
            // of its NURBS form, which generally lie off the curve and only steer it.
            if (curve.IsPolyline())
            {
                if (curve.TryGetPolyline(out Polyline pl))
                    lst_pts = new List<Point3d>(pl);
            }
            else
            {
                NurbsCurve c = curve.ToNurbsCurve();
                lst_pts = new List<Point3d>();
                foreach (ControlPoint cp in c.Points)
                    lst_pts.Add(cp.Location);
            }
            // At least two points are needed to make a lap of the spiral.
            if (lst_pts == null || lst_pts.Count < 2) return null;
            // On a closed polyline the last vertex repeats the first, so dropping it keeps that
            // vertex from appearing twice at every lap; the same line also drops the last point of
            // an open input.
            lst_pts.RemoveAt(lst_pts.Count - 1);

            // 2) Calcul du centre
            if (center == Point3d.Unset)
            {
                // The center defaults to the average of the remaining points, e.g. (0,0), (2,0),
                // (2,2), (0,2) give (1,1).
                center = Point3d.Origin;
                foreach (Point3d pt in lst_pts)
                    center += pt;
                center /= lst_pts.Count;
            }

            // 3) Spiral
            double maxCount = lst_pts.Count * nTurns;
            List<Point3d> outPts = new List<Point3d>();
            // The double counter runs while i < maxCount, e.g. 4 points and nTurns 2.5 give
            // maxCount 10 and samples i = 0..9, two and a half laps.
            for (double i = 0; i < maxCount; i++)
            {
                // i / (maxCount - 1) runs from 0 at the first sample to 1 at the last when
                // maxCount is a whole number, and MathTools.SFunction reshapes that ratio with
                // power.
                double simPower = MathTools.SFunction(i / (maxCount - 1), power);
                // Interpolates linearly between 1 and factor as simPower goes from 0 to 1, e.g.
                // factor 3 and simPower 0.5 give a scale of 2.
                double scaleFactor = 1 + (factor - 1) * simPower;
                // The modulo cycles through the source points, so with 4 points sample 5 reuses
                // point 1.
                Point3d pt = lst_pts[(int)i % lst_pts.Count];
                // Point3d is a value type, so scaling this copy about the center leaves the source
                // list unchanged.
                pt.Transform(Transform.Scale(center, scaleFactor));
                outPts.Add(pt);
            }

            // 4) We retrieve our new curve
            Polyline outSpiralPL = new Polyline(outPts);

            // The samples are joined with straight segments, not interpolated.
            return new PolylineCurve(outSpiralPL);
        }
        /// <summary>
        /// Compute spiral from points
        /// </summary>
        /// <param name="lst_points"></param>
        /// <param name="center"></param>
        /// <param name="nTurns"></param>
        /// <param name="factor"></param>
        /// <param name="power"></param>
        /// <returns></returns>
        public static Curve SpiralFromPoints(List<Point3d> lst_points, Point3d center, double nTurns, double factor, double power)
        {
            // Same spiral as SpiralFromCurve, but the points are used as given: nothing is
            // dropped, so a list whose last point repeats its first shows that point twice per
            // lap.
            double maxCount = lst_points.Count * nTurns;
            if (lst_points.Count < 2) return null;

            // 2) Calcul du centre
            if (center == Point3d.Unset)
            {
                // The center defaults to the average of the input points.
                center = Point3d.Origin;
                foreach (Point3d pt in lst_points)
                    center += pt;
                center /= lst_points.Count;
            }

            // 3) Spiral
            List<Point3d> outPts = new List<Point3d>();
            // One sample per step of i, cycling the points with a scale that grows from the first
            // sample to the last.
            for (double i = 0; i < maxCount; i++)
            {
                double simPower = MathTools.SFunction(i / (maxCount - 1), power);
                double scaleFactor = 1 + (factor - 1) * simPower;
                Point3d pt = lst_points[(int)i % lst_points.Count];
                pt.Transform(Transform.Scale(center, scaleFactor));
                outPts.Add(pt);
            }

            // 4) We retrieve our new curve
            Polyline outSpiralPL = new Polyline(outPts);

            return new PolylineCurve(outSpiralPL);
        }
        #endregion

        #region Loxodrome

        /// <summary>
        /// Creation of a loxodrome curve
        /// </summary>
        /// <param name="plane"></param>
        /// <param name="heading"></param>
        /// <param name="numberOfTurns"></param>
        /// <param name="radius"></param>
        /// <param name="nnumberOfPointsPerTurn"></param>
        /// <returns></returns>
        public static Tuple<Curve, List<Circle>> Loxodrome(Plane plane, double heading, double numberOfTurns, double radius, double nnumberOfPointsPerTurn
            , double pipeRadius, double scale)
        {
            // 1) Exception

            if (heading <= 0.0)
            {
                // heading is an angle in radians and must lie in (0, π]; k = 1 / tan(heading)
                // below would be infinite at 0.
                throw new Exception("For the loxodrome betat must not less or equal to 0");
            }
            if (heading > Math.PI)
            {
                throw new Exception("For the loxodrome beta must not be more than 180°");
            }

            // A small positive floor keeps the parameter range and the sample count from
            // collapsing to zero.
            if (numberOfTurns < 0.0001)
                numberOfTurns = 0.0001;
            // t starts at -π·turns and advances 2π / pointsPerTurn per sample, so it sweeps about
            // 2π·turns symmetrically around the equator; e.g. 2 turns and 10 points per turn give
            // 20 samples from -2π to 1.8π.
            double t0 = -Math.PI * numberOfTurns;
            double t1 = Math.PI * 2 / nnumberOfPointsPerTurn;
            double segmentCount = nnumberOfPointsPerTurn * numberOfTurns;
            // k sets how fast the curve climbs: heading π/2 gives k near 0, so the points stay
            // near the equator, while headings near 0 or π make k large and the curve reaches the
            // poles in fewer turns.
            double k = 1.0 / System.Math.Tan(heading);

            // 2) Calcul
            List<Point3d> lstPoints = new List<Point3d>();
            List<Circle> lst_circles = new List<Circle>();
            Transform planeTransform = Transform.PlaneToPlane(Plane.WorldXY, plane);
            for (double i = 0.0; i < segmentCount; i++)
            {
                double t = t0 + i * t1;
                // Dividing x and y by cosh(kt) while z = r·tanh(kt) keeps x² + y² + z² = r²,
                // because 1/cosh² + tanh² = 1, so every sample lies on the sphere of the given
                // radius.
                double x = radius * System.Math.Cos(t) / System.Math.Cosh(k * t);
                double y = radius * System.Math.Sin(t) / System.Math.Cosh(k * t);
                double z = radius * System.Math.Tanh(k * t);
                Point3d pt = new Point3d(x, y, z);
                lstPoints.Add(pt);
                // The pipe radius follows a Gaussian in t / π: full size at t = 0, and with scale
                // 1 about 0.37 of pipeRadius at t = ±π.
                double currentpipeRadius = pipeRadius * System.Math.Exp(-scale * (t/Math.PI) * (t / Math.PI));
                // The circle's plane has normal along world Y at the sample, and
                // Transform.Rotation then turns it by t about the world Z axis through the same
                // point, following the longitude.
                Circle C1 = new Circle(new Plane(pt, Vector3d.YAxis), currentpipeRadius);
                C1.Transform(Transform.Rotation(t, pt));
                // The circles take the same WorldXY-to-plane mapping as the curve below, so both
                // stay in one frame.
                C1.Transform(planeTransform);
                lst_circles.Add(C1);
            }

            // 3) nurbs curves
            Curve c = Curve.CreateInterpolatedCurve(lstPoints, 3);
            // Points are computed in world coordinates around the origin and moved into the target
            // plane only after interpolation.
            c?.Transform(Transform.PlaneToPlane(Plane.WorldXY, plane));
            return new Tuple<Curve, List<Circle>>(c, lst_circles);
        }
        /// <summary>
        /// Creation of a loxodrome curve
        /// </summary>
        /// <param name="plane"></param>
        /// <param name="heading"></param>
        /// <param name="numberOfTurns"></param>
        /// <param name="radius"></param>
        /// <param name="nnumberOfPointsPerTurn"></param>
        /// <returns></returns>
        public static Curve Loxodrome(Plane plane, double heading, double numberOfTurns, double radius, double nnumberOfPointsPerTurn)
        {
            // 1) Exception

            if (heading <= 0.0)
            {
                // Same range checks as the overload that also returns circles.
                throw new Exception("For the loxodrome betat must not less or equal to 0");
            }
            if (heading > Math.PI)
            {
                throw new Exception("For the loxodrome beta must not be more than 180°");
            }

            // Same small floor on the number of turns.
            if (numberOfTurns < 0.0001)
                numberOfTurns = 0.0001;
            double t0 = -Math.PI * numberOfTurns;
            double t1 = Math.PI * 2 / nnumberOfPointsPerTurn;
            double segmentCount = nnumberOfPointsPerTurn * numberOfTurns;
            double k = 1.0 / System.Math.Tan(heading);

            // 2) Calcul
            List<Point3d> lstPoints = new List<Point3d>();
            // Same sphere samples as the overload above, without profile circles.
            for (double i = 0.0; i < segmentCount; i++)
            {
                double t = t0 + i * t1;
                double x = radius * System.Math.Cos(t) / System.Math.Cosh(k * t);
                double y = radius * System.Math.Sin(t) / System.Math.Cosh(k * t);
                double z = radius * System.Math.Tanh(k * t);
                Point3d pt = new Point3d(x, y, z);
                lstPoints.Add(pt);
            }

            // 3) nurbs curves
            Curve c = Curve.CreateInterpolatedCurve(lstPoints, 3);
            // The interpolated curve is mapped from WorldXY into the requested plane.
            c?.Transform(Transform.PlaneToPlane(Plane.WorldXY, plane));
            return c;

        }
        #endregion

        #region Network shapes

        /// <summary>
        /// Group index for each point in a network
        /// </summary>
        /// <param name="pointPoints"></param>
        /// <returns></returns>
        public static int[] GroupIndexForEachPointInANetwork(DataTree<int> pointPoints)
        {
            // 1) Initialisation
            int[] tab_indexGrp = new int[pointPoints.BranchCount];
            // -1 marks a vertex that no group has claimed yet.
            for (int i = 0; i < pointPoints.BranchCount; i++)
                tab_indexGrp[i] = -1;

            // 2) Variables
            int indexOfVertex = 0;
            int numberOfGroup = 0;
            // Each pass floods one connected component from indexOfVertex, labels it
            // numberOfGroup, then restarts from the lowest unlabeled vertex; e.g. branches {1},
            // {0}, {} give groups [0, 0, 1].
            do
            {
                // The start vertex is in the set from the outset, so an isolated point still gets
                // its own group.
                HashSet<int> groupIndex = new HashSet<int> { indexOfVertex };
                // The recursive walk adds every vertex reachable through the neighbour lists.
                GetIndexOfPoints(pointPoints, indexOfVertex, ref groupIndex);
                foreach (int index in groupIndex)
                    tab_indexGrp[index] = numberOfGroup;

                // -1 means no unlabeled vertex remains, which ends the loop.
                indexOfVertex = -1;
                for (int j = 0; j < tab_indexGrp.Length; j++)
                {
                    if (tab_indexGrp[j] < 0)
                    {
                        indexOfVertex = j;
                        break;
                    }
                }
                // The counter also caps the passes at ten million groups.
                numberOfGroup += 1;
            } while (indexOfVertex >= 0 && numberOfGroup < 10000000);

            return tab_indexGrp;
        }
        /// <summary>
        /// Get the index of point
        /// </summary>
        /// <param name="pointPoints"></param>
        /// <param name="indexOfVertex"></param>
        /// <param name="groupIndex"></param>
        public static void GetIndexOfPoints(DataTree<int> pointPoints, int indexOfVertex, ref HashSet<int> groupIndex)
        {
            // Branch i is read as the neighbour list of vertex i, addressed by branch position
            // rather than path.
            IList vertexPoints = pointPoints.Branch(indexOfVertex);
            foreach (int i in vertexPoints)
            {
                // The set check stops revisits, so cycles in the adjacency end the recursion; call
                // depth still grows with the length of each chain of newly found vertices.
                if (!groupIndex.Contains(i))
                {
                    groupIndex.Add(i);
                    GetIndexOfPoints(pointPoints, i, ref groupIndex);
                }
            }
        }
        #endregion

        #region Blend arc

  

        /// <summary>
        /// Network curves arc creation
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="typeAngleHeightRadius"></param>
        /// <param name="arcAngleHeightRadius"></param>
        /// <param name="thickness"></param>
        /// <param name="nRings"></param>
        /// <param name="lst_anglesZ"></param>
        /// <returns></returns>
        public static DataTree<Curve> NetworkCurvesArcsFromPolyline(Curve curve, int typeAngleHeightRadius,
            double arcAngleHeightRadius, double thickness, int nRings, List<double> lst_anglesZ)
        {
            // 1) Arc creation
            if (!curve.IsClosed)
            {
                // We retrieve a list of arcs
                return SurfacesFromDataTreeOpenCurve( GetMultiplesArcsFromPolyCurve(curve, typeAngleHeightRadius, arcAngleHeightRadius, thickness,
                    nRings, lst_anglesZ));
            }
            else
            {
                // We retrieve a list of arcs
                return SurfacesFromDataTreeClosedCurve( GetMultiplesArcsFromPolyCurve(curve, typeAngleHeightRadius, arcAngleHeightRadius, thickness,
                    nRings, lst_anglesZ));
            }
        }
        /// <summary>
        /// Get base surface of all arcs
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="arg_dt_curves"></param>
        /// <returns></returns>
        public static DataTree<Curve> BaseNetworkCurvesArcs(Curve curve, DataTree<Curve> arg_dt_curves)
        {
            // 1) Duplicate curve Segment
            Curve[] tab_curve = curve.DuplicateSegments();
            // Each output branch i holds the four pieces of one closed loop: a base segment and
            // the matching first-ring arc.
            DataTree<Curve> dt_brutSurfaces = new DataTree<Curve>();
            // The tree is filled only when the curve's segment count equals the number of arcs in
            // branch 0; otherwise an empty tree is returned.
            if (tab_curve.Length == arg_dt_curves.Branch(0).Count)
                for (int i = 0; i < tab_curve.Length; i++)
                {
                    PolyCurve pc = new PolyCurve();
                    // LengthParameter at half the length gives the arc-length midpoint, not the
                    // parameter midpoint.
                    tab_curve[i].LengthParameter(tab_curve[i].GetLength() / 2, out double t);
                    Curve[] duplicate = tab_curve[i].Split(t);
                    pc.Append(duplicate[0]);
                    pc.Append(duplicate[1]);

                    // Arcs run from p0 to p1 like the segment, so their halves are appended in
                    // reverse order and direction to come back from p1 to p0.
                    Curve curveEnd = arg_dt_curves.Branch(0)[i];
                    curveEnd.LengthParameter(curveEnd.GetLength() / 2, out t);
                    duplicate = curveEnd.Split(t);
                    Curve ce1 = duplicate[1];
                    // Reverse acts in place on the split piece, so the arc held in the input tree
                    // keeps its direction.
                    ce1.Reverse();
                    pc.Append(ce1);
                    ce1 = duplicate[0];
                    ce1.Reverse();
                    pc.Append(ce1);

                    // DuplicateSegments returns the four appended pieces, stored under path {i}.
                    dt_brutSurfaces.AddRange(pc.DuplicateSegments().ToList(), new Grasshopper.Kernel.Data.GH_Path(i));
                }
            return dt_brutSurfaces;
        }
        /// <summary>
        /// Create surface from data tree (open curve)
        /// </summary>
        /// <param name="dt_curves"></param>
        /// <returns></returns>
        public static DataTree<Curve> SurfacesFromDataTreeOpenCurve(DataTree<Curve> dt_curves)
        {
            // 1) Decomposition
            List<List<Curve>> lst_lst_curves = new List<List<Curve>>();
            // Each arc of ring i becomes two halves, so a ring with n arcs yields 2n curves in
            // order.
            for (int i = 0; i < dt_curves.BranchCount; i++)
            {
                List<Curve> lst_curves = new List<Curve>();
                foreach (Curve c in dt_curves.Branch(i))
                {
                    c.LengthParameter(c.GetLength() / 2, out double t);
                    Curve[] tab = c.Split(t);
                    lst_curves.Add(tab[0]);
                    lst_curves.Add(tab[1]);
                }
                lst_lst_curves.Add(lst_curves);
            }

            // 2) Surface construction
            DataTree<Curve> dt_res = new DataTree<Curve>();

            // Ring i is paired with ring i + 1, so the last ring produces no patches.
            for (int i = 0; i < lst_lst_curves.Count - 1; i++)
            {
                int indexG = 0;
                // Starting at 1 and stepping by 2 takes the second half of arc k and the first
                // half of arc k + 1, which meet at a polyline vertex; e.g. 3 arcs give 6 halves
                // and j = 1, 3.
                for (int j = 1; j < lst_lst_curves[i].Count - 1; j += 2)
                {
                    // We write curves

                    Curve c0 = lst_lst_curves[i][j];
                    Curve c1 = lst_lst_curves[i][j + 1];
                    // For the same j the next ring contributes both halves of its arc (j - 1) / 2,
                    // the arc whose endpoints lie beyond the midpoints of those two arcs of ring
                    // i; copies are reversed so the input tree is untouched.
                    Curve c0B = lst_lst_curves[i + 1][j - 1].DuplicateCurve();
                    c0B.Reverse();
                    Curve c1B = lst_lst_curves[i + 1][j].DuplicateCurve();
                    c1B.Reverse();

                    // Curves go in loop order c0, c1, c1B, c0B under path {ring, patch}.
                    dt_res.Add(c0, new Grasshopper.Kernel.Data.GH_Path(i, indexG));
                    dt_res.Add(c1, new Grasshopper.Kernel.Data.GH_Path(i, indexG));
                    dt_res.Add(c1B, new Grasshopper.Kernel.Data.GH_Path(i, indexG));
                    dt_res.Add(c0B, new Grasshopper.Kernel.Data.GH_Path(i, indexG));

                    indexG++;
                }
            }

            return dt_res;
        }
        /// <summary>
        /// Create surface from data tree (Closed curve)
        /// </summary>
        /// <param name="dt_curves"></param>
        /// <returns></returns>
        public static DataTree<Curve> SurfacesFromDataTreeClosedCurve(DataTree<Curve> dt_curves)
        {
            // 1) Decomposition
            int indexToReorder;
            List<List<Curve>> lst_lst_curves = new List<List<Curve>>();
            for (int i = 0; i < dt_curves.BranchCount; i++)
            {
                List<Curve> lst_curves = new List<Curve>();
                foreach (Curve c in dt_curves.Branch(i))
                {
                    // Null arcs are skipped, which shortens that ring's list of halves.
                    if (c != null)
                    {
                        c.LengthParameter(c.GetLength() / 2, out double t);
                        Curve[] tab = c.Split(t);
                        Curve c1 = tab[0];
                        lst_curves.Add(c1);
                        c1 = tab[1];
                        lst_curves.Add(c1);
                    }
                }
                // Ring i's halves are shifted by -i with the Shift extension before storage, and
                // the pairing below indexes both rings with the same j.
                indexToReorder = -i;
                lst_lst_curves.Add(lst_curves.Shift(indexToReorder));
            }

            // 2) Surface construction
            DataTree<Curve> dt_res = new DataTree<Curve>();

            // Index which will decide kind of decomposition of quadrilateral into triangle in BackToRhinoGh
            int indexD;

            // Every ring except the last is paired with the next one.
            for (int i = 0; i < lst_lst_curves.Count - 1; i++)
            {
                indexToReorder = i;
                // Even rings start at half 1, pairing halves that straddle a vertex; odd rings
                // start at 0, pairing both halves of one arc.
                if (indexToReorder % 2 == 0)
                    indexD = 1;
                else
                    indexD = 0;

                int indexG = 0;
                // The loop makes one pass per arc and wraps with modulo, e.g. 6 halves with indexD
                // 1 give pairs (1,2), (3,4), (5,0), closing the ring.
                for (int j = indexD; j < lst_lst_curves[i].Count + indexD; j += 2)
                {
                    int index0 = j % lst_lst_curves[i].Count;
                    int index1 = (j + 1) % lst_lst_curves[i].Count;

                    // We write curves
                    Curve c0 = lst_lst_curves[i][index0];
                    Curve c1 = lst_lst_curves[i][index1];
                    // The next ring is indexed modulo its own count, so it may hold a different
                    // number of halves.
                    Curve c0B = lst_lst_curves[i + 1][j % lst_lst_curves[i + 1].Count].DuplicateCurve();
                    c0B.Reverse();
                    Curve c1B = lst_lst_curves[i + 1][(j + 1) % lst_lst_curves[i + 1].Count].DuplicateCurve();
                    c1B.Reverse();

                    // Same four-curve order and {ring, patch} paths as the open-curve builder.
                    dt_res.Add(c0, new Grasshopper.Kernel.Data.GH_Path(i, indexG));
                    dt_res.Add(c1, new Grasshopper.Kernel.Data.GH_Path(i, indexG));
                    dt_res.Add(c1B, new Grasshopper.Kernel.Data.GH_Path(i, indexG));
                    dt_res.Add(c0B, new Grasshopper.Kernel.Data.GH_Path(i, indexG));

                    indexG++;
                }
            }

            return dt_res;
        }
        /// <summary>
        /// Retun a list of arc
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="typeAngleHeightRadius"></param>
        /// <param name="arcAngleHeightRadius"></param>
        /// <param name="thickness"></param>
        /// <param name="nRings"></param>
        /// <param name="lst_anglesZ"></param>
        /// <returns></returns>
        public static DataTree<Curve> GetMultiplesArcsFromPolyCurve(Curve curve, int typeAngleHeightRadius, double arcAngleHeightRadius,
            double thickness, int nRings, List<double> lst_anglesZ)
        {
            DataTree<Curve> dt_curves = new DataTree<Curve>();

            // 1) Polyline block definition from curve
            Curve[] lst_crv = curve.DuplicateSegments();
            // The polyline is rebuilt from segment start points, so curved segments are replaced
            // by their chords.
            List<Point3d> lstPoints = new List<Point3d>();
            foreach (Curve c in lst_crv)
                lstPoints.Add(c.PointAtStart);
            // Closed curves repeat the first start point; open ones add the last end point.
            if (curve.IsClosed)
                lstPoints.Add(lst_crv[0].PointAtStart);
            else
                lstPoints.Add(lst_crv[lst_crv.Length - 1].PointAtEnd);

            Polyline pL = new Polyline(lstPoints);

            // 2) Normalize angles to right dimension
            if (lst_anglesZ.Count < 1)
                lst_anglesZ.Add(0);
            // The caller's list is padded by repeating its last value until it holds nRings + 1
            // entries, so every ring has an angle.
            if (lst_anglesZ.Count < nRings)
            {
                double value = lst_anglesZ[lst_anglesZ.Count - 1];
                for (int i = lst_anglesZ.Count; i <= nRings; i++)
                    lst_anglesZ.Add(value);
            }

            // 3) we enter in loop
            Vector3d vectorPerpendicular;
            // Z axis is the starting normal, used when a ring's polyline has only one segment.
            vectorPerpendicular = Vector3d.ZAxis;
            int currentRing = 0;
            // Each ring stores its arcs under path {ring}, and its offset polyline plus last
            // normal become the next ring's input.
            while (currentRing < nRings)
            {
                dt_curves.AddRange(GetAngleArcsFromPolyline(pL, typeAngleHeightRadius, arcAngleHeightRadius, thickness,
                    lst_anglesZ[currentRing], out Polyline convertedPoly, ref vectorPerpendicular), new Grasshopper.Kernel.Data.GH_Path(currentRing));
                pL = convertedPoly;
                currentRing++;
                // Open polylines lose one vertex per ring, e.g. 3 segments give rings of 3, 2 and
                // 1 arcs and then a single point of length 0, which stops the loop before nRings.
                if (pL.Length <= 0.0001)
                    break;
            }

            return dt_curves;
        }
  
        /// <summary>
        /// Return angled arcs from polyline
        /// </summary>
        /// <param name="polyline"></param>
        /// <param name="typeAngleHeightRadius"></param>
        /// <param name="arcAngleHeightRadius"></param>
        /// <param name="thickness"></param>
        /// <param name="angleZ"></param>
        /// <param name="newPolyline"></param>
        /// <param name="zVector"></param>
        /// <returns></returns>
        public static List<Curve> GetAngleArcsFromPolyline(Polyline polyline, int typeAngleHeightRadius, double arcAngleHeightRadius, double thickness, double angleZ, out Polyline newPolyline, ref Vector3d zVector)
        {
            // 1) Variables
            List<Curve> lst_arcs = new List<Curve>();
            // One offset point per segment, placed above the segment's midpoint, forms the next
            // polyline.
            List<Point3d> lst_pt = new List<Point3d>();

            // 2) Loop
            for (int i = 0; i < polyline.Count - 1; i++)
            {
                // Each consecutive vertex pair gives one chord and one arc.
                Point3d p0 = polyline[i];
                Point3d p1 = polyline[i + 1];

                // By default the input is the arc's central angle θ and r is the sagitta c / (2
                // sin(θ/2)) · (1 - cos(θ/2)); e.g. chord 2 and θ = π/2 give about 0.414.
                double r = p0.DistanceTo(p1) / (2.0 * Math.Sin(arcAngleHeightRadius / 2.0)) * (1 - Math.Cos(arcAngleHeightRadius / 2.0));
                // Type 1 takes the input directly as the arc height.
                if (typeAngleHeightRadius == 1)
                    r = arcAngleHeightRadius;
                // Type 2 takes the input as the arc radius R and derives the height R - √(R² -
                // c²/4).
                if (typeAngleHeightRadius == 2)
                    r = arcAngleHeightRadius - Math.Sqrt(arcAngleHeightRadius * arcAngleHeightRadius - p0.DistanceTo(p1) * p0.DistanceTo(p1) / 4.0);

                // averaged z
                Vector3d dir = p1 - p0;
                // The bulge direction is the cross product of the segment with the vector returned
                // by PolylinePlaneZ.
                Vector3d av_z = Vector3d.CrossProduct(dir, PolylinePlaneZ(polyline));

                av_z.Unitize();
                // The unit direction is tilted by angleZ radians about the segment.
                av_z.Rotate(angleZ, dir);
                // A single-segment polyline reuses the incoming normal instead.
                if (polyline.Count <= 2)
                    av_z = zVector;
                // The last direction is handed back through the ref so the next ring can reuse it.
                zVector = av_z;

                Point3d mid = p0 / 2 + p1 / 2;
                // The three-point arc passes through p0, the point r above the chord midpoint, and
                // p1, so r is the arc height.
                lst_arcs.Add(new Arc(p0, mid + av_z * r, p1).ToNurbsCurve());

                // The next ring's vertex lies thickness beyond the apex of this arc.
                lst_pt.Add(mid + av_z * (r + thickness));
            }
            // A closed polyline gets its first offset point repeated, keeping the next ring closed
            // with the same segment count.
            if (polyline.IsClosed)
                lst_pt.Add(lst_pt[0]);

            // For an open polyline with n segments this gives n points, so the next ring has n - 1
            // arcs.
            newPolyline = new Polyline(lst_pt);
            return lst_arcs;
        }

        /// <summary>
        /// Function that calculates the distance between 2 lines
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="v1"></param>
        /// <param name="p2"></param>
        /// <param name="v2"></param>
        /// <param name="tolerance"></param>
        /// <returns></returns>
        public static Point3d LineLineClosest(Point3d p1, Vector3d v1, Point3d p2, Vector3d v2, double tolerance)
        {
            //  Calculate the equation of the common vertical secant
            if (CalculateLineLineIntersection((Vector3d)p1, (Vector3d)(p1 + v1), (Vector3d)p2, (Vector3d)(p2 + v2), tolerance, out Vector3d res1, out Vector3d res2))
            {
                // The midpoint of the shortest segment between the two infinite lines.
                return ((Point3d)res1 + (Point3d)res2) / 2;
            }
            else
            {
                // With parallel or degenerate lines there is no unique shortest segment, so the
                // base points are averaged.
                return (p1 + p2) / 2;
            }
        }
        /// <summary>
        /// Blend 2 points 
        /// </summary>
        /// <param name="p0"></param>
        /// <param name="v0"></param>
        /// <param name="p1"></param>
        /// <param name="v1"></param>
        /// <param name="bulge"></param>
        /// <param name="blendType"></param>
        /// <param name="tolerance"></param>
        /// <returns></returns>
        public static Curve Blend2Points(Point3d p0, Vector3d v0, Point3d p1, Vector3d v1, double bulge, int blendType, double tolerance)
        {
            // Type 0 uses Rhino's blend between a line ending at p0 along v0 and a line starting
            // at p1 along v1, with bulge at both ends.
            if (blendType == 0)
            {
                // We can use classic curve blend
                return Curve.CreateBlendCurve(new LineCurve(p0 - v0, p0), new LineCurve(p1, p1 + v1), BlendContinuity.Tangency, bulge, bulge);
            }
            else
            {
                // 1) Unitize
                v0.Unitize();
                // Tangents are unitized so bulge scales by distance, not by the input lengths.
                v1.Unitize();

                // 2) We have to fix direction to be sure curve will be ok
                Vector3d fixedDir = new Vector3d(p1 - p0);
                // Each tangent is flipped to point along p0→p1 (positive dot product), so the
                // curve leaves p0 and reaches p1 heading forward.
                if (v0 * fixedDir < 0)
                    v0.Reverse();
                if (v1 * fixedDir < 0)
                    v1.Reverse();

                // 3) Calcul shortest segment between v1 and v2
                Point3d mid = LineLineClosest(p0, v0, p1, v1, tolerance);
                // vm0 and vm1 run from each end point to the closest point between the two tangent
                // lines.
                Vector3d vm0 = new Vector3d(mid - p0);
                Vector3d vm1 = new Vector3d(mid - p1);
                double distanceP0P1 = p0.DistanceTo(p1);

                // 4) We create our curve
                List<Point3d> lst_controlPts = new List<Point3d>();
                // The product is positive when mid projects to the same side of both end points
                // along p0→p1, i.e. beyond p1 or before p0 rather than between them.
                if (fixedDir * vm0 * (fixedDir * vm1) > 0)
                {
                    // If mid point is aligned with our tangent

                    lst_controlPts.Add(p0);
                    // Inner control points sit bulge·distance/2 along each tangent, e.g. distance
                    // 10 and bulge 1 give 5 units.
                    lst_controlPts.Add(p0 + v0 * bulge * distanceP0P1 / 2);
                    lst_controlPts.Add(p1 - v1 * bulge * distanceP0P1 / 2);
                    lst_controlPts.Add(p1);
                }
                else
                {
                    // If mid point is not aligned with our tangent

                    lst_controlPts.Add(p0);
                    // Inner control points move the fraction bulge of the way toward mid, e.g. 0.5
                    // halfway.
                    lst_controlPts.Add(p0 + (mid - p0) * bulge);
                    lst_controlPts.Add(p1 + (mid - p1) * bulge);
                    lst_controlPts.Add(p1);
                }

                // Four control points at degree 3 form a single cubic span.
                return NurbsCurve.Create(false, 3, lst_controlPts);
            }
        }
        /// <summary>
        /// RhinoCommon: LineLineIntersection
        /// Find the 3D intersection of 2 non-oferlapping infinite lines
        /// </summary>
        /// <param name="line1"></param>
        /// <param name="line2"></param>
        /// <returns></returns>
        public static Point3d LineLineIntersection(Line line1, Line line2)
        {
            // a, b, c are the dot products of the two directions and d, e project w0 onto them,
            // the usual closest-approach setup.
            double a = line1.Direction * line1.Direction;
            double b = line1.Direction * line2.Direction;
            double c = line2.Direction * line2.Direction;
            double d, e;
            Vector3d w0 = line1.From - line2.From;
            d = line1.Direction * w0;
            e = line2.Direction * w0;
            // a·c - b² is zero when the directions are parallel.
            if (a * c - b * b != 0)
            {
                // Parameter on line1 of its point closest to line2; the next one is the matching
                // parameter on line2.
                double resu = (b * e - c * d) / (a * c - b * b);
                Point3d res = line1.From + line1.Direction * resu;

                double resu1 = (a * e - b * d) / (a * c - b * b);
                Point3d res1 = line2.From + line2.Direction * resu1;
                // resu and resu1 are reused as distances from each closest point to line1.To and
                // line2.From.
                resu = res.DistanceTo(line1.To);
                resu1 = res1.DistanceTo(line2.From);
                // Each point is weighted by the other's distance, e.g. resu 0 and resu1 4 return
                // res exactly, so the point nearer its reference end dominates.
                if (resu + resu1 != 0)
                    return (res * resu1 + res1 * resu) / (resu + resu1);
                else
                    return (res + res1) / 2;
            }
            else
            {
                // Parallel lines fall back to the midpoint of line1.To and line2.From.
                return (line1.To + line2.From) / 2;
            }
        }
        /// <summary>
        /// From Rhinocommon
        /// Determing the points of the shortest segment between 2 lines
        /// </summary>
        /// <param name="line1Point1"></param>
        /// <param name="line1Point2"></param>
        /// <param name="line2Point1"></param>
        /// <param name="line2Point2"></param>
        /// <param name="tolerance"></param>
        /// <param name="resultSegmentPoint1"></param>
        /// <param name="resultSegmentPoint2"></param>
        /// <returns></returns>
        public static bool CalculateLineLineIntersection(Vector3d line1Point1, Vector3d line1Point2, Vector3d line2Point1, Vector3d line2Point2, double tolerance,
           out Vector3d resultSegmentPoint1, out Vector3d resultSegmentPoint2)
        {
            // Both outputs stay zero whenever false is returned.
            resultSegmentPoint1 = new Vector3d();
            resultSegmentPoint2 = new Vector3d();

            var p1 = line1Point1;
            var p2 = line1Point2;
            var p3 = line2Point1;
            var p4 = line2Point2;
            var p13 = p1 - p3;
            var p43 = p4 - p3;

            // A line whose two points are closer than tolerance has no direction.
            if (p43.Length < tolerance)
            {
                return false;
            }
            var p21 = p2 - p1;
            if (p21.Length < tolerance)
            {
                return false;
            }

            // The values are dot products written out per component.
            var d1343 = p13.X * p43.X + p13.Y * p43.Y + p13.Z * p43.Z;
            var d4321 = p43.X * p21.X + p43.Y * p21.Y + p43.Z * p21.Z;
            var d1321 = p13.X * p21.X + p13.Y * p21.Y + p13.Z * p21.Z;
            var d4343 = p43.X * p43.X + p43.Y * p43.Y + p43.Z * p43.Z;
            // d2121 equals |p21|²|p43|² - (p43·p21)², which is zero for parallel lines.
            var d2121 = (p21.X * p21.X + p21.Y * p21.Y + p21.Z * p21.Z) * d4343 - d4321 * d4321;

            if (Math.Abs(d2121) < tolerance)
                return false;

            var mua = (d1343 * d4321 - d1321 * d4343) / d2121;
            var mub = (d1343 + d4321 * mua) / d4343;

            // Parameters are not clamped, so the points can lie outside the given segments.
            resultSegmentPoint1.X = p1.X + mua * p21.X;
            resultSegmentPoint1.Y = p1.Y + mua * p21.Y;
            resultSegmentPoint1.Z = p1.Z + mua * p21.Z;
            resultSegmentPoint2.X = p3.X + mub * p43.X;
            resultSegmentPoint2.Y = p3.Y + mub * p43.Y;
            resultSegmentPoint2.Z = p3.Z + mub * p43.Z;

            return true;
        }
        #endregion





        #region Not Used anymore

        /// <summary>
        /// Compute mean value of a curve
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public static double MeanCurveRadius(Curve c)
        {
            // Twenty samples spaced evenly in parameter, both ends included, are averaged by their
            // distance to the world origin.
            double outMean = 0;

            int nPoints = 20;
            for (int i = 0; i < nPoints; i++)
            {
                // t runs 0 to 1 in steps of 1/19.
                double t = (double)i / (nPoints - 1);
                Point3d ptTmp = c.PointAt((c.Domain.Max - c.Domain.Min) * t + c.Domain.Min);
                outMean += new Point3d(0, 0, 0).DistanceTo(ptTmp);
            }

            outMean /= nPoints;

            return outMean;
        }

        /// <summary>
        /// Retrieve a spiral at constant distance on sphere
        /// </summary>
        /// <param name="arg_plane"></param>
        /// <param name="arg_radius"></param>
        /// <param name="arg_numberOfTurns"></param>
        /// <param name="out_tab_points"></param>
        /// <param name="out_radius"></param>
        /// <returns></returns>
        public static Curve SpiralAtConstantDistanceOnSphere(Plane arg_plane, double arg_radius, double arg_numberOfTurns, out Point3d[] out_tab_points
            , out double out_radius)
        {
            // 1) Verify
            if (arg_radius <= 0.0)
                throw new Exception("CurveTools:SpiralAtConstantDistanceOnSphere: radius can't be zero");
            // A valid plane supplies the frame for the sphere.
            if (!arg_plane.IsValid)
                throw new Exception("CurveTools:SpiralAtConstantDistanceOnSphere: plane must be valid");
            if (arg_numberOfTurns <= 0.0)
                throw new Exception("CurveTools:SpiralAtConstantDistanceOnSphere: arg_numberOfTurns can't be zero");

            // 2) Variables
            List<Point3d> lst_points = new List<Point3d>();
            // Latitude covers π over the given turns, so πR / turns is the gap between successive
            // turns along a meridian.
            double distance = arg_radius * Math.PI / arg_numberOfTurns;

            // 3) Set points on sphere
            for (double i = 0; i <= 1; i += 1.0 / (8.0 * arg_numberOfTurns * Math.PI * 2.0))
            {
                // t maps i from 0..1 to -1..1, so latitude phi runs from the south to the north
                // pole while theta completes the turns.
                double t = (i - 0.5) * 2;
                double phi = Math.PI * t / 2.0;
                double theta = i * arg_numberOfTurns * Math.PI * 2.0;

                double px = arg_radius * Math.Cos(phi) * Math.Cos(theta);
                double py = arg_radius * Math.Cos(phi) * Math.Sin(theta);
                double pz = arg_radius * Math.Sin(phi);

                // Coordinates are taken in the plane's frame, its origin as the sphere's center.
                lst_points.Add(arg_plane.PointAt(px, py, pz));
            }

            // 4) Curve creation
            Curve crv = Curve.CreateInterpolatedCurve(lst_points, 3);
            // DivideEquidistant places points at that straight-line spacing along the curve.
            out_tab_points = crv.DivideEquidistant(distance);
            // Half the spacing makes circles of this radius at neighbouring points touch.
            out_radius = distance / 2;

            return crv;
        }

        /// <summary>
        /// Create a curve along the Frenet plane of another curve
        /// </summary>
        /// <param name="railCurve"></param>
        /// <param name="AngleOfStart"></param>
        /// <param name="R1"></param>
        /// <param name="R2"></param>
        /// <param name="tolerance"></param>
        /// <returns></returns>
        public static Curve CurveAlongFrenetPlane(Curve railCurve, double AngleOfStart, double R1, double R2, double tolerance)
        {
            // 1) Allocation
            Vector3d vd = railCurve.TangentAtStart;
            Vector3d sideDir = Vector3d.CrossProduct(vd, Vector3d.ZAxis);
            if (sideDir.Length <= Double.Epsilon)
            {
                sideDir = Vector3d.CrossProduct(vd, Vector3d.YAxis);
            }
            sideDir.Unitize();
            sideDir.Rotate(AngleOfStart, vd);

            // 2) Calcul
            double[] tabPlane = new double[101];
            // 101 fractions 0, 0.01, …, 1.
            for (int i = 0; i < tabPlane.Length; i++)
                tabPlane[i] = i / 100.0;

            List<Point3d> lst_nP = new List<Point3d>();
            // Length fractions become curve parameters, so samples are evenly spaced by arc
            // length.
            double[] tabLength = railCurve.NormalizedLengthParameters(tabPlane, tolerance);
            for (int i = 0; i < tabLength.Length; i++)
            {
                railCurve.PerpendicularFrameAt(tabLength[i], out Plane fp);
                // Offset radius grows linearly from R1 to R2, e.g. (R1 + R2) / 2 halfway.
                double rr = R1 + (tabPlane[i]) * (R2 - R1);
                // The offset keeps angle AngleOfStart in each perpendicular frame, so it follows
                // the frame as it turns along the rail.
                lst_nP.Add(fp.PointAt(rr * Math.Cos(AngleOfStart), rr * Math.Sin(AngleOfStart)));
            }

            return Curve.CreateInterpolatedCurve(lst_nP, 3);
        }

        /// <summary>
        /// Create a Theodorus spiral from plane
        /// </summary>
        /// <param name="plane"></param>
        /// <param name="NumberOfTurns"></param>
        /// <returns></returns>
        public static Polyline TheodorusSpiral(Plane plane, int NumberOfTurns)
        {
            // 1) init
            var TheodorusPoints = new List<Point3d>();
            // Each step adds a right triangle with one unit leg; x0 is the current radius and r0
            // the next.
            double t = 0;
            double x0 = 1;
            double y0 = 1;
            double r0 = System.Math.Sqrt(x0 * x0 + y0 * y0);

            // 2) Calcul
            for (int i = 0; i < NumberOfTurns; i++)
            {


                // Radii come out as 1, √2, √3, 2, …, one vertex per loop, so NumberOfTurns counts
                // vertices.
                TheodorusPoints.Add(plane.PointAt(x0 * System.Math.Cos(t), x0 * System.Math.Sin(t), 0));
                // The angle advances by atan(1 / x0), the unit leg's angle at the current radius.
                t += System.Math.Atan2(y0, x0);
                x0 = r0;
                r0 = System.Math.Sqrt(x0 * x0 + y0 * y0);
            }


            return new Polyline(TheodorusPoints);
        }

        /// <summary>
        /// Create a fermat spiral
        /// </summary>
        /// <param name="plane"></param>
        /// <param name="ExternalRadius"></param>
        /// <param name="NumberOfTurns"></param>
        /// <returns></returns>
        public static Curve FermatSpiralReverse(Plane plane, double ExternalRadius, double NumberOfTurns)
        {
            // r = a·√t is scaled so that r would reach ExternalRadius at t = maxT.
            double maxT = NumberOfTurns * Math.PI * 2;
            double magnifiedSpiralFactor = ExternalRadius / Math.Sqrt(maxT);
            var FermatSpiralPoints = new List<Point3d>();
            double t = 0;
            // The step of 0.04π gives 50 samples per turn; sampling stops just before maxT.
            double tIncrement = 4 * Math.PI / 100;

            // Calcul
            while (t < maxT)
            {
                // Radius grows with the square root of the angle, Fermat's form.
                double r = magnifiedSpiralFactor * System.Math.Sqrt(t);
                // (-r·sin t, -r·cos t) starts along the plane's -Y direction and winds clockwise
                // in the plane's frame.
                FermatSpiralPoints.Add(plane.PointAt(-r * Math.Sin(t), -r * Math.Cos(t), 0));
                t += tIncrement;
            }

            // curve
            return Curve.CreateInterpolatedCurve(FermatSpiralPoints, 3);
        }

        #endregion
    }
}
