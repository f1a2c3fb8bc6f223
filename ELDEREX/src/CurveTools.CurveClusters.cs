using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using Rhino;
using System.Collections.Concurrent;

namespace ELDEREX
{
    /// <summary>
    /// Mesh-edge path building, polygonal spirals, curve/polyline conversion and grouping of flat
    /// curves into outline-plus-contents clusters.
    /// </summary>
    public static partial class CurveTools
    {
        /// <summary>
        /// Traveling Salesman Problem the mesh, returning the offset polyline, the offsetpoints, and lists of indexes.
        /// </summary>
        /// <param name="mesh">Boundary mesh to TSP.</param>
        /// <param name="firstEdgeIndex">Edge index to start.</param>
        /// <param name="method">Which greedy method use to travel.</param>
        /// <param name="seed">Random seed for reproducible experiments.</param>
        /// <returns>Item1: Polyline.
        /// Item2: List of the points of the polyline.
        /// Item3: Indexes of the order in the topology edges.
        /// Item4: Indexes of what's left outside.</returns>
        public static Tuple<Polyline, List<Point3d>, List<int>, List<int>> TSP_WithMesh(Mesh mesh, int firstEdgeIndex, int method, int seed)
        {
            // Only method 2 draws from this generator, so the same mesh, start edge and seed
            // always give the same path.
            Random rndGen = new Random(seed);
            int indexVert1;
            int indexVert2;

            //------------ Initialization of all the data --------------

            //bool arrays for containing what has been taken and what not, both edges and vertices
            bool[] isEdgeTaken = new bool[mesh.TopologyEdges.Count];
            bool[] isVertexTaken = new bool[mesh.Vertices.Count];

            //This array contains the vertices Indexes of a TopologyEdge
            IndexPair[] tab_verticesOfEdge = new IndexPair[mesh.TopologyEdges.Count];

            //Array containing the faces connected to a TopologyEdge
            int[][] tab_tab_connectedFaces = new int[mesh.TopologyEdges.Count][];

            //Arrays containing the Length and the height of the edges to be compared
            double[] tab_edgesLength = new double[mesh.TopologyEdges.Count];
            double[] tab_edgesZ = new double[mesh.TopologyEdges.Count];

            //Data gathering for the TSP
            for (int i = 0; i < mesh.TopologyEdges.Count; i++)
            {
                //get vertex indexes
                IndexPair ips = mesh.TopologyEdges.GetTopologyVertices(i);
                // A topology vertex can stand for several coincident mesh vertices; only the first
                // is used, so the other copies are never marked taken and end up in the leftout
                // list.
                indexVert1 = mesh.TopologyVertices.MeshVertexIndices(ips.I)[0];
                indexVert2 = mesh.TopologyVertices.MeshVertexIndices(ips.J)[0];
                // Edges are stored by mesh vertex index so they can index isVertexTaken and
                // mesh.Vertices directly.
                tab_verticesOfEdge[i] = new IndexPair(indexVert1, indexVert2);

                //Get length and points indexes of the edges
                tab_edgesLength[i] = mesh.TopologyEdges.EdgeLine(i).Length;
                // The edge midpoint height is the cost that method 5 compares.
                tab_edgesZ[i] = mesh.TopologyEdges.EdgeLine(i).PointAt(0.5).Z;

                //Get faces connected
                tab_tab_connectedFaces[i] = mesh.TopologyEdges.GetConnectedFaces(i);
            }

            //Array containing the edge indexes of the faces
            int[][] tab_tab_edgesIndexPerFace = new int[mesh.Faces.Count][];
            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                // A triangle face yields 3 edges and a quad yields 4; the "all edges but one free"
                // test depends on this count.
                tab_tab_edgesIndexPerFace[i] = mesh.TopologyEdges.GetEdgesForFace(i);
            }
            //--------------------------


            //------------ Selection of what edges we are going to TSP through --------------
            //Max number of iteration the algorithms should need
            int maxIter;
            //Indicator for stopping the main while, used in a failcase
            bool anotherIter;
            
            //Initialization
            //Maximun number of iterations
            maxIter = mesh.Vertices.Count * 2;

            //Resetting the index to the acceptedd ones
            firstEdgeIndex = Math.Abs(firstEdgeIndex) % mesh.TopologyEdges.Count;
            
            //The list that's going to contain all the beautiful edges
            List<int> lst_indexEdges = new List<int> { firstEdgeIndex };

            //Initialize the starting edge as taken
            isEdgeTaken[firstEdgeIndex] = true;

            //Setting up the vertices of the starting edge as taken
            indexVert1 = tab_verticesOfEdge[firstEdgeIndex].I;
            indexVert2 = tab_verticesOfEdge[firstEdgeIndex].J;
            isVertexTaken[indexVert1] = true;
            isVertexTaken[indexVert2] = true;

            //While stop condition indicators
            int currIter = 0;
            // The do-while runs at least once, so this false only matters if nothing is found on
            // the first pass.
            anotherIter = false;

            //The while loop that searches, evaluates, stores, takes,  and rince and repeat.
            do
            {
                //Variable containing all possible solutions for the current moment, asynchrounously constructed
                ConcurrentBag<Tuple<NewEdgeSolution, int>> cb_solutions = new ConcurrentBag<Tuple<NewEdgeSolution, int>>();

                //Parallelization of the search
                Parallel.For(0, lst_indexEdges.Count, delegate (int i)
                {
                    //Initialization of the work area
                    //temporary list for holding possible index edges for options
                    List<int> tmp_lst_intIndex;

                    //Getting index of vertices and current edges
                    int indexEdgeCurrent = lst_indexEdges[i];
                    indexVert1 = tab_verticesOfEdge[indexEdgeCurrent].I;
                    indexVert2 = tab_verticesOfEdge[indexEdgeCurrent].J;

                    //Get the tab of index of the 2 faces the active edge is attached to
                    int[] tmp_faces = tab_tab_connectedFaces[indexEdgeCurrent];
                    //For each face cosidered, get the index of all the possible edges. Get their vertex, and skip them if both are already occupied. and add the rest to a lst
                    foreach (var tmp_currentFace in tmp_faces)
                    {
                        //First getting and checking that the face only has all edges but one open
                        tmp_lst_intIndex = new List<int>();

                        //Get their freeness
                        foreach (var idEdge in tab_tab_edgesIndexPerFace[tmp_currentFace])
                        {
                            //Only fill the list with edges that are not taken
                            if (!isEdgeTaken[idEdge])
                            {
                                // A face qualifies only when exactly one of its edges is taken,
                                // that is, the current edge. Its other edges can then replace the
                                // current edge and grow the loop around that face.
                                tmp_lst_intIndex.Add(idEdge);
                            }
                        }

                        //If there's only 2 possible edges, evaluate it
                        if (tmp_lst_intIndex.Count == tab_tab_edgesIndexPerFace[tmp_currentFace].Length - 1)
                        {
                            //bool that checks the 2 edges condition satisfaction
                            bool twoEdgeConditons = true;

                            //for each possible edge, check if one at least of the vertex is not taken
                            foreach (int id_edge in tmp_lst_intIndex)
                            {
                                //Get the 2 vertices
                                int tmpId_1 = tab_verticesOfEdge[id_edge].I;
                                int tmpId_2 = tab_verticesOfEdge[id_edge].J;

                                //Disable the set if both vertices of the edge are already taken
                                if (isVertexTaken[tmpId_1] && (tmpId_1 != indexVert1 || tmpId_1 != indexVert2)
                                    && isVertexTaken[tmpId_2] && (tmpId_2 != indexVert1 || tmpId_2 != indexVert2))
                                {
                                    // If any candidate edge has both ends already on the path, the
                                    // whole face is rejected, because taking it would touch the
                                    // loop at a vertex it already passes through.
                                    twoEdgeConditons = false;
                                }
                            }

                            //Check if the set is one of candidate for the next edge op
                            if (twoEdgeConditons)
                            {
                                //cache for the new, length and the new height
                                double tmp_newEdgeLength = 0;
                                // This starts at MaxValue so that the Min below returns the lowest
                                // midpoint of the new edges.
                                double tmp_newEdgeHeight = double.MaxValue;

                                //for each edge to store
                                foreach (var id_edge in tmp_lst_intIndex)
                                {
                                    //compute the length of the new set of edges
                                    //get the lowest height
                                    tmp_newEdgeLength += tab_edgesLength[id_edge];
                                    // The cost is the change in loop length. For example, a
                                    // triangle whose new edges are 2 and 3 long, replacing a
                                    // current edge of 4, gets a cost of 2 + 3 - 4 = 1.
                                    tmp_newEdgeHeight = Math.Min(tmp_newEdgeHeight, tab_edgesZ[id_edge]);
                                }

                                //remove the current Edge from the summed up length
                                tmp_newEdgeLength -= tab_edgesLength[indexEdgeCurrent];

                                //store the inner count too
                                cb_solutions.Add(new Tuple<NewEdgeSolution, int>(new NewEdgeSolution(tmp_lst_intIndex, lst_indexEdges[i], tmp_newEdgeLength, tmp_newEdgeHeight), i));
                            }
                        }
                    }
                });
                //-----

                #region SortSolutions

                //Convert the bag into tab to sort them
                NewEdgeSolution[] tab_solutions = new NewEdgeSolution[cb_solutions.Count];
                // The bag enumerates in an arbitrary order. Sorting by the position of the parent
                // edge in lst_indexEdges makes the choice below independent of thread scheduling.
                int[] tab_innerPos = new int[cb_solutions.Count];
                int loopCounter = 0;
                foreach (var itemSet in cb_solutions)
                {
                    tab_solutions[loopCounter] = itemSet.Item1;
                    tab_innerPos[loopCounter] = itemSet.Item2;
                    loopCounter++;
                }
                //Sort them by their inner position (i)
                Array.Sort(tab_innerPos, tab_solutions);

                //So that doing the rest of the algorithm operation in sequential mode is going to be EXACTLY as in a sequential model.
                //so the same results, and thus reproducibility is granted!
                List<NewEdgeSolution> lst_possibleTakenEdges = tab_solutions.ToList();

                #endregion SortSolutions

                //-------------
                if (cb_solutions.Count > 0)
                {
                    //Choosing the next edge and adding it to the lst
                    int indexOptionChosen = 0;

                    // Candidates are ordered by where their parent edge sits in the loop list. 0
                    // takes the first candidate and 1 the last; 3, 4 and 5 pick by cost or height.
                    switch (method)
                    {
                        //Greedy simplest option
                        case 0:
                            indexOptionChosen = 0;
                            break;
                        //Furthest local element
                        case 1:
                            indexOptionChosen = lst_possibleTakenEdges.Count - 1;
                            break;
                        //Random local pick
                        case 2:
                            indexOptionChosen = rndGen.Next(lst_possibleTakenEdges.Count);
                            break;
                        //Find the shortest local edge
                        case 3:
                            double shortestLength = double.MaxValue;
                            for (int i = 0; i < lst_possibleTakenEdges.Count; i++)
                            {
                                // The strict comparison keeps the earliest candidate on ties. The
                                // same holds for methods 4 and 5.
                                if (lst_possibleTakenEdges[i].edgeCost < shortestLength)
                                {
                                    indexOptionChosen = i;
                                    shortestLength = lst_possibleTakenEdges[i].edgeCost;
                                }
                            }
                            break;
                        //Find the longest local edge
                        case 4:
                            double longestLength = double.MinValue;
                            for (int i = 0; i < lst_possibleTakenEdges.Count; i++)
                            {
                                if (lst_possibleTakenEdges[i].edgeCost > longestLength)
                                {
                                    indexOptionChosen = i;
                                    longestLength = lst_possibleTakenEdges[i].edgeCost;
                                }
                            }
                            break;
                        //Find minimum height edge
                        case 5:
                            double smallestHeight = double.MaxValue;
                            for (int i = 0; i < lst_possibleTakenEdges.Count; i++)
                            {
                                if (lst_possibleTakenEdges[i].edgeCostZ < smallestHeight)
                                {
                                    indexOptionChosen = i;
                                    smallestHeight = lst_possibleTakenEdges[i].edgeCostZ;
                                }
                            }
                            break;
                        //default -> greedy
                        default:
                            indexOptionChosen = 0;
                            break;
                    }

                    //Remove the parent edge that has been substituted by 2 or 3 !
                    //only if not the first iteration
                    if (currIter > 0)
                    {
                        // On the first pass the start edge is kept, so the face's other edges
                        // close a loop together with it. Later passes swap the parent edge for its
                        // replacements.
                        lst_indexEdges.RemoveAt(lst_indexEdges.IndexOf(lst_possibleTakenEdges[indexOptionChosen].edgeThatCoulBeChanged));
                    }

                    //Add the chosen edges to our final list
                    lst_indexEdges.AddRange(lst_possibleTakenEdges[indexOptionChosen].lst_new_possibleEdges);

                    //Made some progress, putting this variable to true will allow another cycle, if maxIter is reached
                    anotherIter = true;

                    //Remove the chosen edges from the candidates, setting isEdgeTaken to true and setting the vertices to taken
                    foreach (int newIdEdge in lst_possibleTakenEdges[indexOptionChosen].lst_new_possibleEdges)
                    {
                        //Make the edges taken
                        isEdgeTaken[newIdEdge] = true;

                        //Get the vertices of the interespecting edges and put them to taken
                        int tmpIndexMesh1 = tab_verticesOfEdge[newIdEdge].I;
                        int tmpIndexMesh2 = tab_verticesOfEdge[newIdEdge].J;
                        isVertexTaken[tmpIndexMesh1] = true;
                        isVertexTaken[tmpIndexMesh2] = true;
                    }
                }
                else
                {
                    //No progress, set this to false!
                    anotherIter = false;
                }

                // The loop is capped at twice the vertex count, and it also stops as soon as one
                // pass finds no qualifying face.
                currIter++;
            } while (currIter < maxIter && anotherIter);
            //--------

            //Get the lines of the chosen edges
            List<Line> finalLines = new List<Line>();
            foreach (int index in lst_indexEdges)
            {
                finalLines.Add(mesh.TopologyEdges.EdgeLine(index));
            }

            //---------GET POINT ORDER

            //Output container for the ordered points
            List<int> lst_verticesOrder = new List<int>();

            //TSP initialization for polyline order
            bool[] isLineTaken = new bool[lst_indexEdges.Count];
            int firstVert, currVert;
            firstVert = tab_verticesOfEdge[lst_indexEdges[0]].I;
            currVert = tab_verticesOfEdge[lst_indexEdges[0]].J;
            lst_verticesOrder.Add(firstVert);
            lst_verticesOrder.Add(currVert);
            isLineTaken[0] = true;

            //TSP main loop
            currIter = 0;
            // Each pass appends the far end of one unused edge that touches the current vertex.
            // The walk ends when it gets back to firstVert, or after twice the topology edge count
            // if the chain breaks.
            do
            {
                //search for the next segment
                for (int i = 0; i < lst_indexEdges.Count; i++)
                {
                    int tmp_indexEdge = lst_indexEdges[i];

                    //if the line is not taken
                    if (!isLineTaken[i])
                    {
                        //get the lines vertices and check if one of them is the current point we are on
                        //if yes, put the other in the list for output
                        //set as taken, get down to next point
                        if (tab_verticesOfEdge[tmp_indexEdge].I == currVert)
                        {
                            lst_verticesOrder.Add(tab_verticesOfEdge[tmp_indexEdge].J);
                            isLineTaken[i] = true;
                            break;
                        }
                        else if (tab_verticesOfEdge[tmp_indexEdge].J == currVert)
                        {
                            lst_verticesOrder.Add(tab_verticesOfEdge[tmp_indexEdge].I);
                            isLineTaken[i] = true;
                            break;
                        }
                    }
                }

                //Fixing the next point we iterate on as the current point
                currVert = lst_verticesOrder[lst_verticesOrder.Count - 1];

                currIter++;
            } while (currIter < mesh.TopologyEdges.Count * 2 && currVert != firstVert);

            //Locate the points of the proper vertex ordered by the previous polyline order
            //and get the resting points to another list as well

            //Lists containing output points for ordered and leftout
            List<Point3d> lst_pointsOrder = new List<Point3d>();

            //tab to distinguish visited from leftout points
            bool[] isVertexTaken2 = new bool[mesh.Vertices.Count];

            //Get proper points from mesh
            foreach (int index in lst_verticesOrder)
            {
                // The closing vertex appears twice in the order, and setting the flag again has no
                // effect.
                isVertexTaken2[index] = true;
                lst_pointsOrder.Add(mesh.Vertices[index]);
            }

            //Get leftout mesh vertex index
            List<int> lst_leftoutIndex = new List<int>();

            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                if (!isVertexTaken2[i])
                {
                    lst_leftoutIndex.Add(i);
                }
            }

            //----------------

            //Resulting polyline
            Polyline polyline = new Polyline(lst_pointsOrder);

            //Clean the list by removing seam point
            lst_pointsOrder.RemoveAt(lst_pointsOrder.Count - 1);

            // Item3 holds mesh vertex indices in path order and repeats the start index at the
            // end. Item2 has that repeated point removed, while the polyline, built before the
            // removal, stays closed.
            return new Tuple<Polyline, List<Point3d>, List<int>, List<int>>(polyline, lst_pointsOrder, lst_verticesOrder, lst_leftoutIndex);
        }

        /// <summary>
        /// Spiral polygonal really
        /// </summary>
        /// <param name="plane"></param>
        /// <param name="startRadius"></param>
        /// <param name="nSides"></param>
        /// <param name="nBranches"></param>
        /// <returns></returns>
        public static Tuple<Polyline, Polyline> SpiralPolygonal(Plane plane, double startRadius, double nSides, int nBranches)
        {
            // Fewer than 3 sides or fewer than 1 branch are clamped up. nSides stays a double, so
            // non-integer side counts are accepted.
            nSides = Math.Max(3, nSides);
            nBranches = Math.Max(1, nBranches);

            // cos(PI/n) is the ratio of a regular n-gon's inradius to its circumradius. For n = 4
            // it is about 0.707, and it serves here as the per-branch growth factor.
            double angle = Math.Cos(Math.PI / nSides);
            double partialAng = Math.PI / nSides;
            // r*sin(PI/n) is half the side length of a regular n-gon with circumradius r. For r =
            // 10 and n = 4 it is about 7.07.
            double partialLength = startRadius * Math.Sin(partialAng);


            Polyline baseCenters = SpiralPolyline(plane, startRadius, partialAng, partialLength, angle, nBranches);
            Polyline spiralLimits = baseCenters.Duplicate();

            // Scaling by the inradius ratio and turning back by half a sector moves each center
            // point onto the matching limit point of the spiral.
            Transform transformLimits = Transform.Scale(plane.Origin, angle);
            Transform rotateLimits = Transform.Rotation(-Math.PI / nSides, plane.ZAxis, plane.Origin);

            spiralLimits.Transform(transformLimits);
            spiralLimits.Transform(rotateLimits);

            return new Tuple<Polyline, Polyline>(baseCenters, spiralLimits);
        }

        public static Polyline SpiralPolyline(Plane plane, double startRadius, double angle, double lengthFirstBranch, double branchFactorOfGrowth, int nBranches)
        {
            List<Point3d> ptLst = new List<Point3d>();
            // The vector is pre-divided by the growth factor so that, after the first
            // multiplication in the loop, the first branch has exactly lengthFirstBranch.
            Vector3d vector = new Vector3d(0, lengthFirstBranch / (branchFactorOfGrowth), 0);

            // Points are built in world XY from (startRadius, 0, 0) and only mapped onto the
            // target plane at the end.
            ptLst.Add(new Point3d(startRadius, 0, 0));
            for (int i = 1; i <= nBranches; i++)
            {
                // Every branch turns by the same angle and is scaled by the same factor, so branch
                // lengths form a geometric series.
                vector.Rotate(angle, Vector3d.ZAxis);
                vector *= branchFactorOfGrowth;
                Point3d tmp_pt = ptLst[i - 1] + vector;
                ptLst.Add(tmp_pt);
            }

            Polyline polyline = new Polyline(ptLst);
            Transform trsfPlane = Transform.PlaneToPlane(Plane.WorldXY, plane);
            polyline.Transform(trsfPlane);

            return polyline;
        }

        public static List<Polyline> CurvesToPolylines(List<Curve> curves, double tolerance)
        {
            List<Polyline> PolyCrvs = new List<Polyline>();
            foreach (Curve crv in curves)
            {
                Polyline polyTmp;
                if (crv.TryGetPolyline(out polyTmp))
                {
                    // Curves that already are polylines are only thinned. The 1.4 factor lets
                    // ReduceSegments merge slightly more than the base tolerance.
                    polyTmp.ReduceSegments(tolerance * 1.4);
                    PolyCrvs.Add(polyTmp);
                }
                else
                {
                    //clean and simplify the curve, hope it's valid!
                    var discretisedCurv = crv.ToPolyline(tolerance, 0.01, tolerance * 10, double.MaxValue);
                    Polyline polyline = discretisedCurv.ToPolyline();
                    polyline.ReduceSegments(tolerance * 1.4);
                    PolyCrvs.Add(polyline);
                }
            }
            return PolyCrvs;
        }

        public static List<Curve> PolylinesToCurves(List<Polyline> polylines)
        {
            List<Curve> curves = new List<Curve>();
            foreach (Polyline pline in polylines)
            {
                // Null or invalid polylines are dropped, so output positions do not have to line
                // up with input positions.
                if (pline != null && pline.IsValid)
                {
                    curves.Add(pline.ToNurbsCurve());
                }
            }
            return curves;
        }

        //////////////////////////////////////////
        ///////////////////// CURVE CLUSTER
        public static void MakeClusters(List<Curve> cList, ref DataTree<Curve> curveClusters, ref DataTree<int> connClusters, int singleItemCluster, double tolerance)
        {
            // objects to keep track of

            bool[] sampled = new bool[cList.Count];

            int branch = 0;

            Dictionary<int, BoundingBox> bboxes = cList
                .Select((Curve objR, int index) => new { index, objR })
                .ToDictionary(x => x.index, y => y.objR.GetBoundingBox(true));

            RTree rtree = new RTree();

            for (int i = 0; i < bboxes.Count; i++)
            {
                rtree.Insert(bboxes[i], i);
            }

            var temp_curveClusters = new DataTree<Curve>();
            var temp_connClusters = new DataTree<int>();

            // Keys are parent curve indices; key -1 groups the curves that lie inside no other
            // curve.
            var t = FindeCurvesInsideCurves(cList, tolerance);

            foreach (var item in t)
            {
                if (item.Key == -1)
                {
                    //Skip the curves without a parent
                    continue;
                }

                int parent = item.Key;
                // The parent is added before its children, so the first item of every branch is
                // the enclosing outline.
                UpdateTrees(cList[parent], ref temp_curveClusters, ref temp_connClusters, ref sampled, parent, branch, true);
                foreach (var i in item)
                {
                    // A curve that sits inside one outline and also encloses others is added to
                    // both clusters.
                    UpdateTrees(cList[i], ref temp_curveClusters, ref temp_connClusters, ref sampled, i, branch, true); //Need to be in a function so the trees are returned
                }
                branch++;
            }

            curveClusters = temp_curveClusters;
            connClusters = temp_connClusters;
            // Branches are renumbered 0, 1, 2… with empty ones removed, so branch numbers are
            // consecutive.
            RebuildTree<Curve>(ref curveClusters);

            RebuildTree<int>(ref connClusters);

            //Adding the individuals elements that weren't put in a cluster
            //Only branches with one one geometry
            if (singleItemCluster == 2)
            {
                // Only mode 2 adds unclustered curves, each one in its own new branch after the
                // existing ones.
                if (cList.Count > curveClusters.DataCount)
                {
                    int cb = curveClusters.BranchCount;
                    for (int i = 0; i < sampled.Length; i++)
                    {
                        if (!sampled[i])
                        {
                            curveClusters.Add(cList[i], new GH_Path(cb));
                            connClusters.Add(i, new GH_Path(cb));
                            cb++;
                        }
                    }
                }
            }
        }

        public static void UpdateTrees(Curve crv, ref DataTree<Curve> curveClusters, ref DataTree<int> connClusters, ref bool[] sampled, int index, int branch, bool isSampled)
        {
            curveClusters.Add(crv, new GH_Path(branch));
            connClusters.Add(index, new GH_Path(branch));
            // Every caller shown passes true here.
            sampled[index] = isSampled;
        }

        /// <summary>
        /// The new tree replaces the ref argument, keeping non-empty branches in their original
        /// path order.
        /// </summary>
        public static void RebuildTree<T>(ref DataTree<T> tree)
        {
            DataTree<T> temp_tree = new DataTree<T>();
            int branch_counter = 0;

            foreach (GH_Path path in tree.Paths)
            {
                if (tree.Branch(path).Count > 0)
                {
                    temp_tree.AddRange(tree.Branch(path).ToList(), new GH_Path(branch_counter));
                    branch_counter++;
                }
            }
            tree = temp_tree;
        }

        //-----------------Sorted and A Sweep from https://arxiv.org/pdf/1911.03449.pdf
        private static ILookup<int, int> FindeCurvesInsideCurves(List<Curve> cList, double tolerance)
        {
            //PART 1 ORDER THE CLUSTER BOUNDING BOXES
            BoundingBox[] bboxArr = new BoundingBox[cList.Count];

            double[] minXs = new double[cList.Count];
            double[] minYs = new double[cList.Count];
            double[] maxXs = new double[cList.Count];
            double[] maxYs = new double[cList.Count];

            for (int i = 0; i < cList.Count; i++)
            {
                BoundingBox bbox = cList[i].GetBoundingBox(true);
                bboxArr[i] = bbox;

                minXs[i] = bbox.Min.X; //index that will sort both
                minYs[i] = bbox.Min.Y;
                maxXs[i] = bbox.Max.X;
                maxYs[i] = bbox.Max.Y;
            }

            //Get ordered ids of the minXs from the bboxs
            int[] minXsOrderedIds = Enumerable.Range(0, cList.Count).ToArray<int>();
            int[] minYsOrderedIds = Enumerable.Range(0, cList.Count).ToArray<int>();
            int[] maxXsOrderedIds = Enumerable.Range(0, cList.Count).ToArray<int>();
            int[] maxYsOrderedIds = Enumerable.Range(0, cList.Count).ToArray<int>();

            // Each value array is sorted in place together with its id array. From here on,
            // minXs[k] is the k-th smallest minimum X, not curve k's value; the other three arrays
            // work the same way.
            Array.Sort(minXs, minXsOrderedIds);
            Array.Sort(minYs, minYsOrderedIds);
            Array.Sort(maxXs, maxXsOrderedIds);
            Array.Sort(maxYs, maxYsOrderedIds);

            //Positions of the ids in the minXsOrderedids
            int[] CurveID_PosIn_MinXsOrderedIds = new int[cList.Count];
            int[] CurveID_PosIn_MinYsOrderedIds = new int[cList.Count];
            int[] CurveID_PosIn_MaxXsOrderedIds = new int[cList.Count];
            int[] CurveID_PosIn_MaxYsOrderedIds = new int[cList.Count];

            //Id_MinX_SmallestGT (smallest greater than parameter) arrays (x and y)
            //Of the given index i curve inside the ordered minXsOrderedIds array, how more little it is than
            //the more neigbours in the minXs array.
            List<int> Id_MinX_SmallestGT = new List<int>();
            int leftmostMinXId = 0;
            List<int> Id_MinY_SmallestGT = new List<int>();
            int leftmostMinYId = 0;

            //Id_MaxX_LargestLT (largestt less than parameter) arrays (x and y)
            //Of the given index i curve inside the ordered maxXsOrderedIds array, how more BIG it is than
            //the lower neigbours in the maxXs array.
            List<int> Id_MaxX_LargestLT = new List<int>();
            int tmp_largestMaxXId = -1;
            double tmp_largestMaxX = maxXs[0];
            List<int> Id_MaxY_LargestLT = new List<int>();
            int tmp_largestMaxYId = -1;
            double tmp_largestMaxY = maxYs[0];
            
            // These inverse tables map a curve id to its rank in each sorted order.
            for (int i = 0; i < cList.Count; i++)
            {
                //fill the tab array with the inverted ordering
                CurveID_PosIn_MinXsOrderedIds[minXsOrderedIds[i]] = i;
                CurveID_PosIn_MinYsOrderedIds[minYsOrderedIds[i]] = i;
                CurveID_PosIn_MaxXsOrderedIds[maxXsOrderedIds[i]] = i;
                CurveID_PosIn_MaxYsOrderedIds[maxYsOrderedIds[i]] = i;

                //Get the Id_MinX_SmallestGT

                //if curve x value is higher than the leftmost curve x
                //get the current curve index position
                //change the reftmost to the curr curve
                //else (straight lines) just put the leftmost curve
                //if the curve is the leftmost, simply assign the previous leftmost
                if (minXs[i] > minXs[leftmostMinXId])
                {
                    // Every rank from the last strictly smaller group up to i-1 gets i, the first
                    // rank with a larger value. For example, sorted minXs [0, 0, 2] gives 2 for
                    // ranks 0 and 1; rank 2 is filled with -1 after the loop.
                    for (int j = leftmostMinXId; j < i; j++)
                    {
                        Id_MinX_SmallestGT.Add(i); //so even tho it goes fromt the furthest left
                        //it won't skip to assign
                        //that will lead to missing a value and crash when we want to compute
                        //the bigger area
                    }
                    leftmostMinXId = i;
                }

                if (minYs[i] > minYs[leftmostMinYId])
                {
                    for (int j = leftmostMinYId; j < i; j++)
                    {
                        Id_MinY_SmallestGT.Add(i);
                    }
                    leftmostMinYId = i;
                }

                //Get the Id_MaxX_LargestLT
                
                //if the nextX is the same as the previous, just put the same previous value
                //else take in the new largestX and its index
                if (maxXs[i] == tmp_largestMaxX)
                {
                    // This stores the largest rank whose maxX is strictly smaller; the smallest
                    // group gets -1. For example, sorted maxXs [1, 1, 3] gives -1, -1, 1.
                    Id_MaxX_LargestLT.Add(tmp_largestMaxXId);
                }
                else
                {
                    tmp_largestMaxXId = i - 1;
                    tmp_largestMaxX = maxXs[i];
                    Id_MaxX_LargestLT.Add(tmp_largestMaxXId);
                }

                if (maxYs[i] == tmp_largestMaxY)
                {
                    Id_MaxY_LargestLT.Add(tmp_largestMaxYId);
                }
                else
                {
                    tmp_largestMaxYId = i - 1;
                    tmp_largestMaxY = maxYs[i];
                    Id_MaxY_LargestLT.Add(tmp_largestMaxYId);
                }
            }
            //The straight lines maybe won't need to affect them
            //but we need it to equal the total number of curves for computing
            //A good part of the A sweep algorithm and sort the ordered ids of the curves
            if (Id_MinX_SmallestGT.Count < cList.Count)
            {
                // Ranks in the top value group never get a greater neighbour. The -1 padding makes
                // their curves skip the search.
                for (int i = Id_MinX_SmallestGT.Count; i < cList.Count; i++)
                {
                    Id_MinX_SmallestGT.Add(-1);
                }
            }
            if (Id_MinY_SmallestGT.Count < cList.Count)
            {
                for (int i = Id_MinY_SmallestGT.Count; i < cList.Count; i++)
                {
                    Id_MinY_SmallestGT.Add(-1);
                }
            }


            //PART 2 A SWEEP BIG LIST!
            int[] Id_Largest_MinX_LT_MaxX = new int[cList.Count];
            int it3 = 0;
            int[] Id_Largest_MinY_LT_MaxY = new int[cList.Count];
            int it4 = 0;

            int[] Id_Smallest_MaxX_GT_MinX = new int[cList.Count];
            int it5 = 0;
            int[] Id_Smallest_MaxY_GT_MinY = new int[cList.Count];
            int it6 = 0;

            for (int i = 0; i < cList.Count; i++)
            {
                //LEFT TOP RIGHT BOT
                while (it3 < cList.Count && minXs[it3] < maxXs[i])
                {
                    it3++;
                }
                while (it4 < cList.Count && minYs[it4] < maxYs[i])
                {
                    it4++;
                }
                // it5 is the smallest maxX rank whose value is above the i-th smallest minX.
                while (it5 < cList.Count && maxXs[it5] <= minXs[i])
                {
                    it5++;
                }
                while (it6 < cList.Count && maxYs[it6] <= minYs[i])
                {
                    it6++;
                }

                Id_Largest_MinX_LT_MaxX[i] = it3 - 1;
                Id_Largest_MinY_LT_MaxY[i] = it4 - 1;
                Id_Smallest_MaxX_GT_MinX[i] = it5;
                Id_Smallest_MaxY_GT_MinY[i] = it6;
            }



            //Concurrent dictionary since we need to fill them at the end without willing to resort a new dictionary as fast.
            int parent_id = -1;
            // Every curve starts with parent -1, meaning not contained.
            ConcurrentDictionary<int, int> parentId = new ConcurrentDictionary<int, int>(Enumerable.Range(0, cList.Count)
                                                    .Select((int a, int i) => new { i, parent_id })
                                                    .ToDictionary(a => a.i, a => a.parent_id));

            //Check all the curves inside the array
            Parallel.For(0, cList.Count, delegate (int i)
            {
                //if the parent id is no longer negative stop working we already know this curve parent
                if (parentId[i] > -1)
                {
                    return;
                }
                //else compute the following to optimize the search of the curves inside curve routine

                //get the first curve x and lastCrv x
                int firstId = Id_MinX_SmallestGT[CurveID_PosIn_MinXsOrderedIds[i]];
                // A curve can be a child of i only if its minX rank falls in [firstId, lastId],
                // that is, its minX is strictly greater than i's minX and below i's maxX.
                int lastId = Id_Largest_MinX_LT_MaxX[CurveID_PosIn_MaxXsOrderedIds[i]];

                //if the first curve was not found because the curve is a straight line stop working on it
                if (firstId < 0)
                {
                    return;
                }
                //in case there are some weird problems with doubles and small curves that could mess parenting results, stop.
                if (lastId < firstId)
                {
                    return;
                }

                //save the smallest curve index to optimize the searching of curves boxes checks
                int smallestLength = lastId - firstId + 1;

                //this int determine what dimension we will sort by, the minX one or maxX, maxY or maxX
                //useful for when the curve might span a lot on the x but tall a few on the y
                int dimFirst = 0;

                //ordarray that might change depending on the dimension chosen
                int[] orderArrToUse = minXsOrderedIds;

                //var for the first and last point used as id for search
                int first = lastId;
                // first holds the upper rank and last the lower one; the loop below runs from last
                // up to first.
                int last = firstId;

                //same as above but for the max x values
                int firstX2 = Id_MaxX_LargestLT[CurveID_PosIn_MaxXsOrderedIds[i]];
                int lastX2 = Id_Smallest_MaxX_GT_MinX[CurveID_PosIn_MinXsOrderedIds[i]];

                if (firstX2 < 0)
                {
                    return;
                }
                if (firstX2 < lastX2)
                {
                    return;
                }

                //check on smallest curve possibility, if this dimension curve is still smaller than the one found on the x axis
                // store the new dimension id, firsts, and last ids
                if (smallestLength > firstX2 - lastX2 + 1)
                {
                    // The axis whose candidate rank range is narrowest is the one scanned, which
                    // cuts the number of containment tests.
                    smallestLength = firstX2 - lastX2 + 1;
                    dimFirst = 1;
                }


                //same as above but min y now
                int firstY1 = Id_MinY_SmallestGT[CurveID_PosIn_MinYsOrderedIds[i]];
                int lastY1 = Id_Largest_MinY_LT_MaxY[CurveID_PosIn_MaxYsOrderedIds[i]];

                if (firstY1 < 0)
                {
                    return;
                }
                if (lastY1 < firstY1)
                {
                    return;
                }

                if (smallestLength > lastY1 - firstY1 + 1)
                {
                    smallestLength = lastY1 - firstY1 + 1;
                    dimFirst = 2;
                }


                //and the same
                int firstY2 = Id_MaxY_LargestLT[CurveID_PosIn_MaxYsOrderedIds[i]];
                int lastY2 = Id_Smallest_MaxY_GT_MinY[CurveID_PosIn_MinYsOrderedIds[i]];

                if (firstY2 < 0)
                {
                    return;
                }
                if (firstY2 < lastY2)
                {
                    return;
                }

                smallestLength = smallestLength < firstY2 - lastY2 + 1 ? firstY2 - lastY2 + 1 : smallestLength;

                if (smallestLength > firstY2 - lastY2 + 1)
                {
                    smallestLength = firstY2 - lastY2 + 1;
                    dimFirst = 3;
                }

                //set the arr to the right "oredr dimension so we can check on the right axis"
                switch (dimFirst)
                {
                    case 1:
                        orderArrToUse = maxXsOrderedIds;
                        first = firstX2;
                        last = lastX2;
                        break;

                    case 2:
                        orderArrToUse = minYsOrderedIds;
                        first = lastY1;
                        last = firstY1;
                        break;

                    case 3:
                        orderArrToUse = maxYsOrderedIds;
                        first = firstY2;
                        last = lastY2;
                        break;
                    default:
                        break;
                }


                //Now iterate
                for (int j = last; j <= first; j++)
                {
                    // j is a rank in the chosen axis order, so it is converted back to a curve id.
                    int crvId = orderArrToUse[j];

                    //filtered out by bouding box
                    //if the curve is not already the child of something AND
                    if (parentId[crvId] > -1)
                    {
                        continue;
                    }
                    //if the id of the current curve on the mins x and y is bigger than the start id AND
                    //if the id of the current curve on the mins x and y is smaller than the end id
                    if (CurveID_PosIn_MinXsOrderedIds[crvId] < firstId || CurveID_PosIn_MinXsOrderedIds[crvId] > lastId)
                    {
                        // All four rank windows must hold, which means the box must lie strictly
                        // inside i's box on both axes.
                        continue;
                    }

                    //if the id of the current curve on the maxs x is bigger than the start id AND
                    //if the id of the current curve on the maxs x is smaller than the end id
                    if (CurveID_PosIn_MaxXsOrderedIds[crvId] < lastX2 || CurveID_PosIn_MaxXsOrderedIds[crvId] > firstX2)
                    {
                        continue;
                    }

                    if (CurveID_PosIn_MinYsOrderedIds[crvId] < firstY1 || CurveID_PosIn_MinYsOrderedIds[crvId] > lastY1)
                    {
                        continue;
                    }

                    if (CurveID_PosIn_MaxYsOrderedIds[crvId] < lastY2 || CurveID_PosIn_MaxYsOrderedIds[crvId] > firstY2)
                    {
                        continue;
                    }

                    // Containment is tested only at the start point and in world XY, so it assumes
                    // the candidate does not cross curve i.
                    Point3d pt = cList[crvId].PointAtStart;

                    //last step, do the containment check
                    if (cList[i].Contains(pt, Plane.WorldXY, tolerance) == PointContainment.Inside)
                    {
                        // Parallel iterations can each find a parent for the same curve. Which
                        // enclosing curve is recorded can therefore vary between runs.
                        parentId[crvId] = i;
                    }
                }
            });

            // Curves without a parent end up under key -1.
            return parentId.ToLookup(d => d.Value, d => d.Key);
        }
        /////////////////////////////////////////
    }
}
