/*
 * Works on curve networks and face topologies. It finds polylines that start inside other
 * polylines, blends arcs into the next segment at near-tangent joints, and chains loose curves
 * into polycurves wherever a joint is unambiguous. It also grows one closed loop of edges across
 * faces so the loop visits vertices. The two loop builders, TSP_fromTopologySimple (run once per
 * group by TSP_fromTopology) and FastTspWithMesh, share one scheme: start from one edge, swap loop
 * edges for the free edges of a neighbouring face, then walk the chosen edges into an ordered
 * vertex list. GroupCurve extends a chain only while GetNextIndexes reports exactly one candidate,
 * so branching joints end a chain.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Clipper2Lib;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Rhino;
using Rhino.Geometry;
using Point = System.Drawing.Point;

namespace ELDEREX
{
    public static partial class CurveTools
    {
        /// <summary>
        /// Returns pairs (i, j) where the first vertex of polyline i gave a non-zero result from
        /// ClipperLib.Polyline3D.IsInside against polyline j in arg_plane. Every ordered pair of
        /// distinct polylines is tested, so n polylines cost n*(n-1) tests. A polyline lying in two
        /// others yields two pairs, and an empty input yields an empty list.
        /// </summary>
        public static List<IndexPair> GetPolylineInsideOutside(List<Rhino.Geometry.Polyline> arg_lst_curve3D, Plane arg_plane, double arg_tolerance)
        {
            List<IndexPair> l_lst_inside = new List<IndexPair>();

            for (int i = 0; i < arg_lst_curve3D.Count; i++)
            {
                // Only the first vertex stands for the whole polyline, so a polyline crossing j is
                // classed by where its start lies; an empty polyline has no vertex 0 to read.
                Point3d l_ptTest = arg_lst_curve3D[i][0];

                for (int j = 0; j < arg_lst_curve3D.Count; j++)
                {
                    if (i == j)
                        continue;

                    if (ClipperLib.Polyline3D.IsInside(arg_lst_curve3D[j], l_ptTest, arg_plane, arg_tolerance) != 0)
                    {
                        l_lst_inside.Add(new IndexPair(i, j));
                    }
                }
            }
            return l_lst_inside;
        }

        /// <summary>
        /// Replaces each arc segment whose end tangent meets the next segment's start tangent at an
        /// angle strictly between angleDown and angleUp (radians, as Vector3d.VectorAngle returns)
        /// with a blend toward the next segment, then rejoins everything. Returns the first joined
        /// curve, or null when joining yields nothing.
        /// </summary>
        public static Curve HealTangencyArcAndLinesCurve(Curve curve, double angleDown, double angleUp)
        {
            // A zero or negative lower bound is raised to a tiny positive value, so exactly
            // tangent joints (angle 0) never qualify.
            if (angleDown < 0.000001)
            {
                angleDown = 0.000001;
            }

            // Keeps a usable window: with angleDown 0.1 and angleUp 0.15, angleUp becomes 0.2.
            if (angleUp < angleDown * 2.0)
            {
                angleUp = angleDown * 2.0;
            }

            // An open curve's last segment has no following segment, so -1 drops it from the loop.
            // A closed curve also tests the joint from its last segment back to the first.
            int offsetIfCurveClosed = -1;
            if (curve.IsClosed)
            {
                offsetIfCurveClosed = 0;
            }

            List<Curve> lstNewCurve = new List<Curve>();
            Curve[] curveSegments = curve.DuplicateSegments();
            // A closed curve with n segments tests n joints and an open one tests n-1.
            for (int i = 0; i < curveSegments.Length + offsetIfCurveClosed; i++)
            {
                Curve crvIn = curveSegments[i];
                // On a closed curve's last segment, (i + 1) % Length wraps to segment 0; a closed
                // curve of one segment is compared with itself.
                Curve crvOut = curveSegments[(i + 1) % curveSegments.Length];
                Vector3d vect1 = crvIn.TangentAtEnd;
                Vector3d vect2 = crvOut.TangentAtStart;
                double angle = Math.Abs(Vector3d.VectorAngle(vect1, vect2));

                if (crvIn.IsArc() && angle > angleDown && angle < angleUp)
                {
                    // The blend keeps the arc's start point and start tangent and ends at crvOut's
                    // start point with crvOut's start tangent, so the new piece meets the next
                    // segment tangentially; 0.5 is the control-length ratio. Only crvIn is
                    // replaced, and crvOut is tested on its own in the next step.
                    Curve newArc = Curve.CreateArcBlend(crvIn.PointAtStart, crvIn.TangentAtStart, crvOut.PointAtStart, crvOut.TangentAtStart, 0.5);
                    lstNewCurve.Add(newArc);
                }
                else
                {
                    lstNewCurve.Add(crvIn);
                }
            }

            // The open curve's final segment was skipped by the loop; it is appended unchanged and
            // never blended.
            if (!curve.IsClosed && curveSegments.Length != 0)
            {
                lstNewCurve.Add(curveSegments[curveSegments.Length - 1]);
            }

            // If the pieces do not join into a single curve, only the first joined curve is
            // returned and the rest are dropped.
            Curve[] joinedCurves = Curve.JoinCurves(lstNewCurve);
            if (joinedCurves == null || joinedCurves.Length == 0)
            {
                return null;
            }

            return joinedCurves[0];

        }

        /// <summary>
        /// Each group starts from an untaken seed curve and grows forward while exactly one untaken
        /// curve touches its end. It then reverses itself and grows the same way from the other
        /// end. Matched curves are duplicated, and those matched by their end point are reversed
        /// before appending. Grouping stops once counter reaches limit, even if curves remain
        /// untaken.
        /// </summary>
        public static List<PolyCurve> GroupCurve(List<Curve> curvesIn, double tolerance, int limit = 1000000)
        {
            List<Curve> newCurves = CurveTools.RemoveDuplicateMiddleCurves(curvesIn, tolerance);
            List<PolyCurve> polyCurvesOut = new List<PolyCurve>();
            // If RemoveDuplicateMiddleCurves returns nothing, an empty list is returned without
            // entering the grouping loop.
            if (newCurves.Count > 0)
            {
                // π/100 rad, about 1.8 degrees, is the angle allowance handed to GetNextIndexes.
                double angleTolerance = Math.PI / 100.0;
                bool[] taken = new bool[newCurves.Count];
                // Curve 0 is always the first seed, so it is taken before any search. It therefore
                // never needs the signed form, where -0 could not be told apart from 0.
                int curveIndex = 0;
                int counter = 0;
                do
                {
                    PolyCurve polyCurve = new PolyCurve();
                    polyCurve.Append(newCurves[curveIndex]);
                    taken[curveIndex] = true;
                    List<int> lst_nextIndexes = new List<int>();
                    // Growth stops at a free end, at a joint with two or more candidates, or when
                    // every touching curve is taken. On true, lst_nextIndexes holds the single
                    // signed candidate.
                    while (GetNextIndexes(newCurves, taken, polyCurve.PointAtEnd, polyCurve.TangentAtEnd, tolerance, angleTolerance, ref lst_nextIndexes))
                    {
                        int nextIndex = lst_nextIndexes[0];
                        // A negative value means the candidate touched by its end point; Math.Abs
                        // restores the list index, so -4 appends a reversed copy of curve 4.
                        Curve newCurve = newCurves[Math.Abs(nextIndex)].DuplicateCurve();
                        if (nextIndex > 0)
                        {
                            polyCurve.Append(newCurve);
                        }
                        else
                        {
                            newCurve.Reverse();
                            polyCurve.Append(newCurve);
                        }
                        taken[Math.Abs(nextIndex)] = true;
                        counter++;
                    }

                    // Reversing moves the seed's start point to PointAtEnd, so the same search now
                    // grows the chain backward. The finished polycurve therefore runs opposite to
                    // the seed curve.
                    polyCurve.Reverse();
                    while (GetNextIndexes(newCurves, taken, polyCurve.PointAtEnd, polyCurve.TangentAtEnd, tolerance, angleTolerance, ref lst_nextIndexes))
                    {
                        int nextIndex2 = lst_nextIndexes[0];
                        Curve newCurve2 = newCurves[Math.Abs(nextIndex2)].DuplicateCurve();
                        if (nextIndex2 > 0)
                        {
                            polyCurve.Append(newCurve2);
                        }
                        else
                        {
                            newCurve2.Reverse();
                            polyCurve.Append(newCurve2);
                        }
                        taken[Math.Abs(nextIndex2)] = true;
                    }
                    // Backward-pass appends are not counted; each finished group adds two here, on
                    // top of one per forward append.
                    counter++;
                    polyCurvesOut.Add(polyCurve);
                    counter++;
                }
                while (counter < limit && Tools.NextFreeIndex(taken, ref curveIndex));
            }

            return polyCurvesOut;
        }

        /// <summary>
        /// Collects each untaken curve with an end point within tolerance of ptAtEnd into
        /// lst_indexes: i for a start-point match, -i for an end-point match. Returns true only
        /// when exactly one curve is collected. The list is cleared first and still holds all
        /// candidates when the result is false, so callers should read it only on true.
        /// </summary>
        public static bool GetNextIndexes(List<Curve> curves, bool[] isCurveTaken, Point3d ptAtEnd, Vector3d vectAtEnd, double tolerance, double angleTolerance, ref List<int> lst_indexes)
        {
            lst_indexes.Clear();
            bool found = false;
            for (int i = 0; i < curves.Count; i++)
            {
                if (isCurveTaken[i])
                    continue;

                // A curve is skipped only when neither end is near. The test is strict, so a gap
                // exactly equal to tolerance does not connect.
                if (!(curves[i].PointAtStart.DistanceTo(ptAtEnd) < tolerance))
                {
                    if (!(curves[i].PointAtEnd.DistanceTo(ptAtEnd) < tolerance))
                        continue;
                }

                bool flip = false;
                Vector3d vect = curves[i].TangentAtStart;
                // When both ends are near ptAtEnd, as with a short or closed curve, the end-point
                // match wins and the curve is recorded as reversed.
                if (curves[i].PointAtEnd.DistanceTo(ptAtEnd) < tolerance)
                {
                    flip = true;
                    vect = curves[i].TangentAtEnd;
                    vect.Reverse();
                }

                if (Vector3d.VectorAngle(vect, vectAtEnd) > -Math.PI + angleTolerance)
                {
                    if (flip)
                        lst_indexes.Add(-i);
                    else
                        lst_indexes.Add(i);
                }
            }

            // No candidate and several candidates both return false, which ends the caller's chain
            // at that joint.
            if (lst_indexes.Count == 1)
                found = true;

            return found;
        }



        /// <summary>
        /// Splits the topology into independent groups and runs TSP_fromTopologySimple once per
        /// group, starting from a randomly drawn edge of that group. Each group's polyline, points,
        /// walked vertex indices and unvisited vertex indices go under path {i}. The same seed
        /// drives the edge draws here and every per-group call, so equal inputs give equal results.
        /// </summary>
        public static Tuple<DataTree<Polyline>, DataTree<Point3d>, DataTree<int>, DataTree<int>> TSP_fromTopology(double tol, int seed, int method, List<Point3d> lst_vertices, DataTree<int> dt_vertexIndex_perFace, List<Curve> lst_edges, DataTree<int> dt_vertexIndexEdges, DataTree<int> dt_edgeIndex_perFaceIndex, DataTree<int> dt_faceIndex_perEdgeIndex)
        {


            // Only Item1 is read: one branch per group listing the edge indices a start edge is
            // drawn from. For an empty branch, rgen.Next(0, 0) returns 0 and indexing that branch
            // fails.
            Tuple<DataTree<int>, DataTree<int>> t_dt_independantFaceIndex_perIndependantEdgeIndex = TopologyTools.FindIndependantGroupInTopology(dt_edgeIndex_perFaceIndex, dt_faceIndex_perEdgeIndex);

            DataTree<Polyline> dt_polylineOut = new DataTree<Polyline>();
            DataTree<Point3d> dt_ptOut = new DataTree<Point3d>();
            DataTree<int> dt_indexVertIn = new DataTree<int>();
            DataTree<int> dt_indexVertOut = new DataTree<int>();

            DataTree<int> dt_independantEdgeIndex_perGroup = t_dt_independantFaceIndex_perIndependantEdgeIndex.Item1;
            Random rgen = new Random(seed);
            for (int i = 0; i < dt_independantEdgeIndex_perGroup.BranchCount; i++)
            {
                // All draws come in sequence from one generator, so reordering groups changes the
                // start edge of every later group.
                int firstEdgeIndex = dt_independantEdgeIndex_perGroup.Branch(i)[rgen.Next(0, dt_independantEdgeIndex_perGroup.Branch(i).Count)];
                Tuple<Polyline, List<Point3d>, List<int>, List<int>> t_poly_pt_indexIn_indexOut = TSP_fromTopologySimple(firstEdgeIndex, seed, method, lst_vertices, dt_vertexIndex_perFace, lst_edges, dt_vertexIndexEdges, dt_edgeIndex_perFaceIndex, dt_faceIndex_perEdgeIndex);
                // The polyline is added as one item and the other outputs with AddRange, so each
                // path holds one polyline but many points and indices.
                dt_polylineOut.Add(t_poly_pt_indexIn_indexOut.Item1, new GH_Path(i));
                dt_ptOut.AddRange(t_poly_pt_indexIn_indexOut.Item2, new GH_Path(i));
                dt_indexVertIn.AddRange(t_poly_pt_indexIn_indexOut.Item3, new GH_Path(i));
                dt_indexVertOut.AddRange(t_poly_pt_indexIn_indexOut.Item4, new GH_Path(i));

            }

            return new Tuple<DataTree<Polyline>, DataTree<Point3d>, DataTree<int>, DataTree<int>>(dt_polylineOut, dt_ptOut, dt_indexVertIn, dt_indexVertOut);
        }

        /// <summary>
        /// Grows one closed edge loop from firstEdgeIndex. Each step examines every face beside
        /// every loop edge, picks one qualifying face by method, drops that loop edge and adds the
        /// face's other edges, so the loop detours around the face. dt_vertexIndexEdges needs two
        /// vertex indices per edge branch, and all trees index like lst_edges and lst_vertices.
        /// Returns the polyline, its points without the last one, the walked vertex indices and the
        /// vertices left out.
        /// </summary>
        public static Tuple<Polyline, List<Point3d>, List<int>, List<int>> TSP_fromTopologySimple(int firstEdgeIndex, int seed, int method, List<Point3d> lst_vertices, DataTree<int> dt_vertexIndex_perFace, List<Curve> lst_edges, DataTree<int> dt_vertexIndexEdges, DataTree<int> dt_edgeIndex_perFaceIndex, DataTree<int> dt_faceIndex_perEdgeIndex)
        {
            Random rgen = new Random(seed);
            bool[] isEdgeTaken = new bool[lst_edges.Count];
            bool[] isVertexTaken = new bool[lst_vertices.Count];
            // Edge lengths and arc-length midpoint heights are cached once because every step
            // reads them; null or invalid edges keep 0 for both.
            double[] tab_edgesLength = new double[lst_edges.Count];
            double[] tab_edgesZ = new double[lst_edges.Count];
            for (int i = 0; i < lst_edges.Count; i++)
            {
                if (lst_edges[i] == null || !lst_edges[i].IsValid)
                    continue;
                tab_edgesLength[i] = lst_edges[i].GetLength();
                tab_edgesZ[i] = lst_edges[i].PointAtNormalizedLength(0.5).Z;
            }

            // Caps growth at twice the vertex count, for example 200 steps for 100 vertices.
            int maxIterations = lst_vertices.Count * 2;
            // Wraps any start index into range: -7 with 5 edges gives 2. An int.MinValue start
            // makes Math.Abs throw, and zero edges make the modulo divide by zero.
            firstEdgeIndex = Math.Abs(firstEdgeIndex) % lst_edges.Count;
            List<int> lst_indexEdges = new List<int> { firstEdgeIndex };
            isEdgeTaken[firstEdgeIndex] = true;
            // Both endpoints of the start edge count as visited from the outset.
            int indexVert1 = dt_vertexIndexEdges.Branch(firstEdgeIndex)[0];
            int indexVert2 = dt_vertexIndexEdges.Branch(firstEdgeIndex)[1];
            isVertexTaken[indexVert1] = true;
            isVertexTaken[indexVert2] = true;
            int iteration = 0;
            bool solutionFound = false;
            do
            {
                // Candidates are gathered concurrently; each one carries the position i of its
                // loop edge so the order can be restored after the parallel pass.
                ConcurrentBag<Tuple<NewEdgeSolution, int>> cb_solutions = new ConcurrentBag<Tuple<NewEdgeSolution, int>>();

                Parallel.For(0, lst_indexEdges.Count, (i) =>
                {
                    int indexEdge = lst_indexEdges[i];
                    indexVert1 = dt_vertexIndexEdges.Branch(indexEdge)[0];
                    indexVert2 = dt_vertexIndexEdges.Branch(indexEdge)[1];
                    foreach (int indexFace in dt_faceIndex_perEdgeIndex.Branch(indexEdge))
                    {
                        List<int> lst_newPossibleExtremEdges = new List<int>();
                        foreach (int indexEdge_onFace in dt_edgeIndex_perFaceIndex.Branch(indexFace))
                        {
                            if (isEdgeTaken[indexEdge_onFace])
                                continue;
                            lst_newPossibleExtremEdges.Add(indexEdge_onFace);
                        }

                        // The face qualifies only if its single taken edge is this loop edge. A
                        // face touching the loop twice, or one beside an edge replaced earlier, is
                        // skipped.
                        if (lst_newPossibleExtremEdges.Count != dt_edgeIndex_perFaceIndex.Branch(indexFace).Count - 1)
                            continue;

                        // Rejects the face when any of its untaken edges has both vertices already
                        // taken. The equality tests can only hold for an edge whose two vertex
                        // indices are equal. For triangle (a,b,c) beside loop edge (a,b), the rule
                        // reduces to c not yet being taken.
                        bool isNewEdgeValid = true;
                        foreach (int indexNewEdge in lst_newPossibleExtremEdges)
                        {
                            int indexVertInNewEdge = dt_vertexIndexEdges.Branch(indexNewEdge)[0];
                            int indexVertInNewEdge2 = dt_vertexIndexEdges.Branch(indexNewEdge)[1];

                            if (!isVertexTaken[indexVertInNewEdge])
                                continue;
                            if (indexVertInNewEdge == indexVert1 && indexVertInNewEdge == indexVert2)
                                continue;


                            if (!isVertexTaken[indexVertInNewEdge2])
                                continue;
                            if (indexVertInNewEdge2 == indexVert1 && indexVertInNewEdge2 == indexVert2)
                                continue;

                            isNewEdgeValid = false;
                            break;
                        }

                        if (!isNewEdgeValid)
                            continue;

                        // addLength is the loop's length change: replacing an edge of length 2
                        // with two edges of 1.5 gives 3 - 2 = 1. minZ is the lowest midpoint
                        // height among the added edges.
                        double addLength = 0.0;
                        double minZ = double.MaxValue;
                        foreach (int index in lst_newPossibleExtremEdges)
                        {
                            addLength += tab_edgesLength[index];
                            minZ = Math.Min(minZ, tab_edgesZ[index]);
                        }
                        addLength -= tab_edgesLength[indexEdge];
                        cb_solutions.Add(new Tuple<NewEdgeSolution, int>(new NewEdgeSolution(lst_newPossibleExtremEdges, lst_indexEdges[i], addLength, minZ), i));

                    }
                });

                // Copying the candidates into parallel arrays lets Array.Sort order them by loop
                // position, so 'first' and 'last' below follow loop order rather than thread
                // completion order.
                NewEdgeSolution[] tab_newSol = new NewEdgeSolution[cb_solutions.Count];
                int[] largeArray = new int[cb_solutions.Count];
                int k = 0;

                foreach (Tuple<NewEdgeSolution, int> tuple in cb_solutions)
                {
                    tab_newSol[k] = tuple.Item1;
                    largeArray[k] = tuple.Item2;
                    k++;
                }
                Array.Sort(largeArray, tab_newSol);
                List<NewEdgeSolution> lst_newSol = tab_newSol.ToList();
                if (cb_solutions.Count > 0)
                {
                    int chosenIndexBetterSolution = 0;
                    // method 0 takes the first candidate in loop order, 1 the last, 2 a random one
                    // from rgen, 3 the smallest edgeCost, 4 the largest edgeCost and 5 the
                    // smallest edgeCostZ; any other value acts like 0. The comparisons are strict,
                    // so ties keep the earliest candidate.
                    switch (method)
                    {
                        case 0://First solution Found
                            chosenIndexBetterSolution = 0;
                            break;
                        case 1://Last solution Found
                            chosenIndexBetterSolution = lst_newSol.Count - 1;
                            break;
                        case 2://Random solution Found
                            chosenIndexBetterSolution = rgen.Next(lst_newSol.Count);
                            break;
                        case 3:
                            double minad = double.MaxValue;
                            for (int i = 0; i < lst_newSol.Count; i++)
                            {
                                if (lst_newSol[i].edgeCost < minad)
                                {
                                    chosenIndexBetterSolution = i;
                                    minad = lst_newSol[i].edgeCost;
                                }
                            }
                            break;
                        case 4:
                            double maxad = double.MinValue;
                            for (int i = 0; i < lst_newSol.Count; i++)
                            {
                                if (lst_newSol[i].edgeCost > maxad)
                                {
                                    chosenIndexBetterSolution = i;
                                    maxad = lst_newSol[i].edgeCost;
                                }
                            }
                            break;
                        case 5:
                            double minZ = double.MaxValue;
                            for (int i = 0; i < lst_newSol.Count; i++)
                            {
                                if (lst_newSol[i].edgeCostZ < minZ)
                                {
                                    chosenIndexBetterSolution = i;
                                    minZ = lst_newSol[i].edgeCostZ;
                                }
                            }
                            break;
                        default:
                            chosenIndexBetterSolution = 0;
                            break;
                    }

                    // On the first step the start edge stays, so it and the face's other edges
                    // already close a loop. Later steps remove the replaced edge so the loop stays
                    // closed. Example: loop (a,b),(b,c),(c,a) with face (a,b,d) becomes
                    // (b,c),(c,a),(b,d),(d,a).
                    if (iteration > 0)
                        lst_indexEdges.RemoveAt(lst_indexEdges.IndexOf(lst_newSol[chosenIndexBetterSolution].edgeThatCoulBeChanged));

                    lst_indexEdges.AddRange(lst_newSol[chosenIndexBetterSolution].lst_new_possibleEdges);
                    solutionFound = true;
                    // New edges and their endpoints are marked, so later steps neither reuse these
                    // edges nor accept faces whose new edges join two visited vertices.
                    foreach (int index in lst_newSol[chosenIndexBetterSolution].lst_new_possibleEdges)
                    {
                        isEdgeTaken[index] = true;
                        int indexVertInNewEdge = dt_vertexIndexEdges.Branch(index)[0];
                        int indexVertInNewEdge2 = dt_vertexIndexEdges.Branch(index)[1];
                        isVertexTaken[indexVertInNewEdge] = true;
                        isVertexTaken[indexVertInNewEdge2] = true;
                    }
                }
                else
                {
                    solutionFound = false;
                }
                iteration++;

            } while (iteration < maxIterations & solutionFound);

            List<Curve> lst_edges_out = new List<Curve>();
            foreach (int edgeIndex in lst_indexEdges)
            {
                lst_edges_out.Add(lst_edges[edgeIndex]);
            }

            // Orders the loop starting from the first loop edge's two vertices. Each pass finds an
            // unused loop edge sharing the current end vertex and appends its other vertex. The
            // walk stops on returning to the start vertex or at twice the edge count. Loop
            // (a,b),(b,c),(c,a) gives a,b,c,a.
            bool[] takenEdges = new bool[lst_indexEdges.Count];
            List<int> lst_indexVert = new List<int>();
            int indexVertFrom = dt_vertexIndexEdges.Branch(lst_indexEdges[0])[0];
            int indexVertTo = dt_vertexIndexEdges.Branch(lst_indexEdges[0])[1];
            lst_indexVert.Add(indexVertFrom);
            lst_indexVert.Add(indexVertTo);
            takenEdges[0] = true;
            iteration = 0;
            do
            {
                for (int i = 0; i < lst_indexEdges.Count; i++)
                {
                    int indexEdge = lst_indexEdges[i];
                    if (takenEdges[i])
                        continue;
                    // Each pass appends at most one vertex and breaks. A pass that finds no
                    // matching edge leaves the walk unchanged until the cap ends it.
                    if (dt_vertexIndexEdges.Branch(indexEdge)[0] == indexVertTo)
                    {
                        lst_indexVert.Add(dt_vertexIndexEdges.Branch(indexEdge)[1]);
                        takenEdges[i] = true;
                        break;
                    }

                    if (dt_vertexIndexEdges.Branch(indexEdge)[1] == indexVertTo)
                    {
                        lst_indexVert.Add(dt_vertexIndexEdges.Branch(indexEdge)[0]);
                        takenEdges[i] = true;
                        break;
                    }
                }
                indexVertTo = lst_indexVert[lst_indexVert.Count - 1];
                iteration++;
            } while (iteration < lst_edges.Count * 2 && indexVertTo != indexVertFrom);

            List<Point3d> lst_ptOut = new List<Point3d>();
            // Vertices absent from the walk are returned as Item4, showing which vertices the loop
            // missed.
            bool[] indexVertInUsed = new bool[lst_vertices.Count];
            foreach (int vertIndex in lst_indexVert)
            {
                indexVertInUsed[vertIndex] = true;
                lst_ptOut.Add(lst_vertices[vertIndex]);
            }

            List<int> lst_vertexIndexNotIn = new List<int>();
            for (int i = 0; i < lst_vertices.Count; i++)
            {
                if (!indexVertInUsed[i])
                {
                    lst_vertexIndexNotIn.Add(i);
                }
            }

            // The polyline keeps the repeated start point, so a closed walk gives a closed
            // polyline. The point list then drops its last point, while the index list still ends
            // with the repeated start.
            Polyline poly = new Polyline(lst_ptOut);
            lst_ptOut.RemoveAt(lst_ptOut.Count - 1);
            return new Tuple<Polyline, List<Point3d>, List<int>, List<int>>(poly, lst_ptOut,
                lst_indexVert, lst_vertexIndexNotIn);
        }

        /// <summary>
        /// Mesh version of the same growth, using random sampling instead of a full scan: each step
        /// draws up to nTest loop edges and takes the first qualifying face beside one, without
        /// ranking by cost. Vertex indices are mesh vertex indices. Returns the polyline, the loop
        /// edges as lines in list order, the walked vertex indices and the unvisited mesh vertices.
        /// </summary>
        public static Tuple<Polyline, List<Line>, List<int>, List<int>> FastTspWithMesh(Mesh mesh, int firstEdgeIndex, int seed, int nTest)
        {
            Random rgen = new Random(seed);
            bool[] isEdgeTaken = new bool[mesh.TopologyEdges.Count];
            bool[] isVertexTaken = new bool[mesh.Vertices.Count];

            int indexVert1, indexVert2;
            IndexPair[] tab_vertIndexPerEdge = new IndexPair[mesh.TopologyEdges.Count];
            int[][] tab_indexFace_perIndexEdge = new int[mesh.TopologyEdges.Count][];
            double[] tab_edgesLength = new double[mesh.TopologyEdges.Count];
            double[] tab_edgesZ = new double[mesh.TopologyEdges.Count];
            // Tables are built once so the growth loop does only array lookups: per edge its two
            // vertices, length, midpoint height and adjacent faces, and per face its edges.
            for (int i = 0; i < mesh.TopologyEdges.Count; i++)
            {
                var item = mesh.TopologyEdges.GetTopologyVertices(i);
                // Each topology vertex maps to the first mesh vertex it stands for. Other
                // coincident mesh vertices are never marked and so appear in the unvisited list.
                indexVert1 = mesh.TopologyVertices.MeshVertexIndices(item.I)[0];
                indexVert2 = mesh.TopologyVertices.MeshVertexIndices(item.J)[0];
                tab_vertIndexPerEdge[i] = new IndexPair(indexVert1, indexVert2);

                tab_edgesLength[i] = mesh.TopologyEdges.EdgeLine(i).Length;
                // Line.PointAt takes a normalized parameter, so 0.5 is the edge midpoint.
                tab_edgesZ[i] = mesh.TopologyEdges.EdgeLine(i).PointAt(0.5).Z;

                tab_indexFace_perIndexEdge[i] = mesh.TopologyEdges.GetConnectedFaces(i);
            }

            int[][] tab_edgesIndex_perFaceIndex = new int[mesh.Faces.Count][];
            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                tab_edgesIndex_perFaceIndex[i] = mesh.TopologyEdges.GetEdgesForFace(i);
            }

            // Uses the same step cap and start-index wrapping as the topology version; a mesh with
            // no topology edges makes the modulo divide by zero.
            int maxIterations = mesh.Vertices.Count * 2;
            firstEdgeIndex = Math.Abs(firstEdgeIndex) % mesh.TopologyEdges.Count;
            List<int> lst_indexEdges = new List<int> { firstEdgeIndex };
            isEdgeTaken[firstEdgeIndex] = true;
            indexVert1 = tab_vertIndexPerEdge[firstEdgeIndex].I;
            indexVert2 = tab_vertIndexPerEdge[firstEdgeIndex].J;
            isVertexTaken[indexVert1] = true;
            isVertexTaken[indexVert2] = true;
            int iteration = 0;
            bool solutionFound = false;
            do
            {
                NewEdgeSolution newEdgeSolution = new NewEdgeSolution();
                bool isNewSolutionFound = false;
                // When nTest is zero or less, nothing is drawn and growth ends on the first step
                // with only the start edge in the loop.
                for (int o = 0; o < nTest; o++)
                {
                    // Draws are with replacement, so one loop edge can be tried several times in a
                    // step.
                    int indexRandomEdge = rgen.Next(lst_indexEdges.Count);
                    int indexEdge = lst_indexEdges[indexRandomEdge];
                    indexVert1 = tab_vertIndexPerEdge[indexEdge].I;
                    indexVert2 = tab_vertIndexPerEdge[indexEdge].J;
                    foreach (int indexFace in tab_indexFace_perIndexEdge[indexEdge])
                    {
                        List<int> lst_newPossibleExtremEdges = new List<int>();
                        foreach (int indexEdge_onFace in tab_edgesIndex_perFaceIndex[indexFace])
                        {
                            if (isEdgeTaken[indexEdge_onFace])
                                continue;
                            lst_newPossibleExtremEdges.Add(indexEdge_onFace);
                        }

                        // Faces qualify under the same two rules as in TSP_fromTopologySimple.
                        if (lst_newPossibleExtremEdges.Count != tab_edgesIndex_perFaceIndex[indexFace].Length - 1)
                            continue;

                        bool isNewEdgeValid = true;
                        foreach (int indexNewEdge in lst_newPossibleExtremEdges)
                        {
                            int indexVertInNewEdge = tab_vertIndexPerEdge[indexNewEdge].I;
                            int indexVertInNewEdge2 = tab_vertIndexPerEdge[indexNewEdge].J;

                            if (!isVertexTaken[indexVertInNewEdge])
                                continue;
                            if (indexVertInNewEdge == indexVert1 && indexVertInNewEdge == indexVert2)
                                continue;


                            if (!isVertexTaken[indexVertInNewEdge2])
                                continue;
                            if (indexVertInNewEdge2 == indexVert1 && indexVertInNewEdge2 == indexVert2)
                                continue;

                            isNewEdgeValid = false;
                            break;
                        }

                        if (!isNewEdgeValid)
                            continue;

                        double addLength = 0.0;
                        double minZ = double.MaxValue;
                        foreach (int index in lst_newPossibleExtremEdges)
                        {
                            addLength += tab_edgesLength[index];
                            minZ = Math.Min(minZ, tab_edgesZ[index]);
                        }
                        addLength -= tab_edgesLength[indexEdge];
                        // The first qualifying face ends the search; addLength and minZ are stored
                        // with it but nothing here compares them.
                        newEdgeSolution = new NewEdgeSolution(lst_newPossibleExtremEdges, lst_indexEdges[indexRandomEdge], addLength, minZ);
                        isNewSolutionFound = true;
                        break;
                    }
                    if (isNewSolutionFound)
                        break;
                }
                // solutionFound is never cleared once a step succeeds, so a later step whose nTest
                // draws all fail does not stop growth; the loop then runs to maxIterations. Only a
                // failed first step ends it early.
                if (isNewSolutionFound)
                {
                    // As in the topology version, the start edge stays in the list on the first
                    // step; from then on the replaced edge is removed.
                    if (iteration > 0)
                        lst_indexEdges.RemoveAt(lst_indexEdges.IndexOf(newEdgeSolution.edgeThatCoulBeChanged));
                    // Marking mirrors the topology version: added edges and both their endpoints
                    // become taken.
                    lst_indexEdges.AddRange(newEdgeSolution.lst_new_possibleEdges);
                    solutionFound = true;
                    foreach (int index in newEdgeSolution.lst_new_possibleEdges)
                    {
                        isEdgeTaken[index] = true;
                        int indexVertInNewEdge = tab_vertIndexPerEdge[index].I;
                        int indexVertInNewEdge2 = tab_vertIndexPerEdge[index].J;
                        isVertexTaken[indexVertInNewEdge] = true;
                        isVertexTaken[indexVertInNewEdge2] = true;
                    }
                }
                iteration++;
            } while (iteration < maxIterations & solutionFound);

            List<Line> outputLines = new List<Line>();
            foreach (int edgeIndex in lst_indexEdges)
            {
                outputLines.Add(mesh.TopologyEdges.EdgeLine(edgeIndex));
            }

            // Walks the loop as in the topology version, using tab_vertIndexPerEdge and a cap of
            // twice the topology edge count.
            bool[] takenEdges = new bool[lst_indexEdges.Count];
            List<int> lst_indexVert = new List<int>();
            int indexVertFrom = tab_vertIndexPerEdge[lst_indexEdges[0]].I;
            int indexVertTo = tab_vertIndexPerEdge[lst_indexEdges[0]].J;
            lst_indexVert.Add(indexVertFrom);
            lst_indexVert.Add(indexVertTo);
            takenEdges[0] = true;
            iteration = 0;
            do
            {
                for (int i = 0; i < lst_indexEdges.Count; i++)
                {
                    int indexEdge = lst_indexEdges[i];
                    if (takenEdges[i])
                        continue;
                    if (tab_vertIndexPerEdge[indexEdge].I == indexVertTo)
                    {
                        lst_indexVert.Add(tab_vertIndexPerEdge[indexEdge].J);
                        takenEdges[i] = true;
                        break;
                    }

                    if (tab_vertIndexPerEdge[indexEdge].J == indexVertTo)
                    {
                        lst_indexVert.Add(tab_vertIndexPerEdge[indexEdge].I);
                        takenEdges[i] = true;
                        break;
                    }
                }
                indexVertTo = lst_indexVert[lst_indexVert.Count - 1];
                iteration++;
            } while (iteration < mesh.TopologyEdges.Count * 2 && indexVertTo != indexVertFrom);

            List<Point3d> lst_ptOut = new List<Point3d>();
            bool[] indexVertInUsed = new bool[mesh.Vertices.Count];
            // Any vertex index reached by the walk is marked, so unvisited ones can be listed
            // afterwards.
            foreach (int vertIndex in lst_indexVert)
            {
                indexVertInUsed[vertIndex] = true;
                lst_ptOut.Add(mesh.Vertices[vertIndex]);
            }

            List<int> lst_vertexIndexNotIn = new List<int>();
            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                if (!indexVertInUsed[i])
                {
                    lst_vertexIndexNotIn.Add(i);
                }

            }
            // The polyline keeps the repeated start point of a closed walk, and its points are not
            // returned as a separate list.
            return new Tuple<Polyline, List<Line>, List<int>, List<int>>(new Polyline(lst_ptOut), outputLines, lst_indexVert, lst_vertexIndexNotIn);
        }
    }

    
}
