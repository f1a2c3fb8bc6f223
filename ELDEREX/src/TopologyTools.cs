/*
 * Builds index tables that describe how vertices, edges and faces or cells connect, from meshes,
 * the dual of a mesh, closed curves, polylines and breps, and then works on such tables: walking a
 * point network, splitting faces into connected groups, and giving neighbouring faces different
 * colours. The tables are Grasshopper DataTree<int> objects where branch path {k} holds the
 * indices related to element k, so one method's output has the shape another reads. For example,
 * the face-face trees of MeshFaceFacesTopology and BrepFaceFacesTopology have the shape that
 * NColor and the one-tree group search take, while face-edge and edge-face trees suit the two-tree
 * group searches. The class keeps no state of its own; visited flags, use counters and remaining
 * colour sets live in arrays and lists that a method creates and passes to its helpers, which
 * change them in place. Several methods read branches by position with Branch(i), and so take
 * branch i to belong to element i.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Rhino;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Grasshopper;
using Grasshopper.Kernel.Data;

namespace ELDEREX
{
    /// <summary>
    /// Static helpers only; every result comes back through a return value or out parameters, so no
    /// call depends on an earlier one.
    /// </summary>
    public static class TopologyTools
    {
        //VERTEX => VERTEX,FACE,EDGE
        //FACE => VERTEX,FACE,EDGE
        //EDGE => VERTEX,FACE
        public static void MeshTopology(
            Mesh mesh,
            out List<Point3d> lst_vertices,
            out DataTree<int> dt_vertexIndex_perFace,
            out List<Curve> lst_edges,
            out DataTree<int> dt_vertexIndexEdges,
            out DataTree<int> dt_edgeIndex_perFace,
            out DataTree<int> dt_edge_faceIndex,
            out DataTree<int> dt_vertexEdgeIndexes
            )
        {
            // Fills seven tables from the mesh: vertex positions, corner indices per face, one
            // curve per topology edge with its two end vertices, the edges of each face, the faces
            // of each edge and the edges at each vertex. Vertex numbers are mesh vertex indices
            // and edge numbers are topology edge indices. Point3f vertices are widened to Point3d
            // as they are added.
            lst_vertices = new List<Point3d>();

            foreach (Point3f vertex in mesh.Vertices)
                lst_vertices.Add(vertex);

            dt_vertexIndex_perFace = new DataTree<int>();

            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                MeshFace meshFace = mesh.Faces[i];
                // Branch {i} holds face i's corners in the order A, B, C, then D; a triangle gives
                // three indices and a quad four.
                GH_Path facePath = new GH_Path(i);
                dt_vertexIndex_perFace.Add(meshFace.A, facePath);
                dt_vertexIndex_perFace.Add(meshFace.B, facePath);
                dt_vertexIndex_perFace.Add(meshFace.C, facePath);
                // A triangle stores C again as D, so D is added only for quads.
                if (meshFace.IsQuad)
                    dt_vertexIndex_perFace.Add(meshFace.D, facePath);
            }


            dt_vertexIndexEdges = new DataTree<int>();
            lst_edges = new List<Curve>();
            dt_edge_faceIndex = new DataTree<int>();
            dt_edgeIndex_perFace = new DataTree<int>();// data from Mesh Face Topology Tree

            HashSet<int>[] vertexEdges;
            // One edge set per mesh vertex, filled during the edge loop and copied into a tree at
            // the end.
            vertexEdges = new HashSet<int>[mesh.Vertices.Count];
            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                vertexEdges[i] = new HashSet<int>();
            }
            for (int i = 0; i < mesh.TopologyEdges.Count; i++)
            {
                // Each topology edge becomes a straight NURBS curve between its end points; the
                // list index equals the topology edge index, which every edge-keyed tree below
                // also uses as its path.
                lst_edges.Add(mesh.TopologyEdges.EdgeLine(i).ToNurbsCurve());
                IndexPair vPair = mesh.TopologyEdges.GetTopologyVertices(i);
                // A topology vertex can stand for several mesh vertices at one location, and only
                // the first of them is used. Edge endpoints and per-vertex edge sets therefore
                // refer to that first index, and any other mesh vertex at the same spot ends with
                // an empty edge set.
                int vA = mesh.TopologyVertices.MeshVertexIndices(vPair.I)[0];
                int vB = mesh.TopologyVertices.MeshVertexIndices(vPair.J)[0];
                dt_vertexIndexEdges.Add(vA, new GH_Path(i));
                dt_vertexIndexEdges.Add(vB, new GH_Path(i));
                // A naked edge has one connected face and an interior manifold edge two; each pair
                // is written both ways, edge i under face j and face j under edge i, so the two
                // trees are inverses of each other.
                foreach (int j in mesh.TopologyEdges.GetConnectedFaces(i))
                {
                    // Branch {j} gathers face j's edges in the order the edge loop meets them, not
                    // in the face's corner order.
                    dt_edgeIndex_perFace.Add(i, new GH_Path(j));
                    dt_edge_faceIndex.Add(j, new GH_Path(i));
                }
                vertexEdges[vA].Add(i);
                vertexEdges[vB].Add(i);

            }
            dt_vertexEdgeIndexes = new DataTree<int>();

            // Copies each vertex's edge set into branch {j}; the order inside a branch is the
            // HashSet's enumeration order and is not sorted here.
            for (int j = 0; j < mesh.Vertices.Count; j++)
                dt_vertexEdgeIndexes.AddRange(vertexEdges[j].ToArray(), new GH_Path(j));
        }

        #region dual mesh
        /// <summary>
        /// Builds the dual of the mesh: each face becomes a dual vertex at its centre, each
        /// interior topology edge whose two faces both keep a non-naked corner becomes a dual edge
        /// between the two centres, and each topology vertex without naked status becomes a dual
        /// face. Edges are first gathered at their topology edge index, with null placeholders, and
        /// then compacted so the returned edge numbers are dense. Example: a 3 by 3 quad grid gives
        /// 9 centres, 12 dual edges from its 12 interior edges, and 4 dual faces from its 4
        /// interior vertices.
        /// </summary>
        public static void DualMeshTopologyNoNakedEdges(
            Mesh mesh,
            int centerType,
            out List<Point3d> lst_verticesFaceCenter,
            out DataTree<int> dt_vertexIndex_perFace,
            out List<Curve> lst_edges,
            out DataTree<int> dt_vertexIndexEdges,
            out DataTree<int> dt_edgeIndex_perFace,
            out DataTree<int> dt_edge_faceIndex
            )
        {
            lst_verticesFaceCenter = new List<Point3d>();
            dt_vertexIndex_perFace = new DataTree<int>();
            // Slot i of this list is topology edge i; a rejected edge keeps its slot as null so
            // indices stay aligned with the edge-keyed working trees until the cleanup section.
            List<Curve> lst_edgesTemp = new List<Curve>();
            // Working tree keyed by topology edge: the two face indices, that is dual vertex
            // indices, that the dual edge joins.
            DataTree<int> dt_vertexIndexEdges_edge = new DataTree<int>();
            // Working tree keyed by dual face number: the topology edge indices, still
            // uncompacted, that form the sides of that dual face.
            DataTree<int> dt_edge_faceIndex_tri = new DataTree<int>();
            // Working tree keyed by topology edge: the dual faces that use that edge as a side.
            DataTree<int> dt_edgeIndex_perFace_vertex = new DataTree<int>();

            // Face normals are rebuilt when fewer exist than faces; this changes the caller's
            // mesh, as does the vertex merge on the next step.
            if (mesh.FaceNormals.Count < mesh.Faces.Count)
                mesh.RebuildNormals();

            // Merges mesh vertices at the same location, ignoring normals and other per-vertex
            // data; the caller's mesh is changed in place and its vertex numbering can change.
            mesh.Vertices.CombineIdentical(true, true);
            // The naked status array is indexed by mesh vertex; below, topology vertices are
            // mapped to their first mesh vertex before it is read.
            bool[] nakedEdges = mesh.GetNakedEdgePointStatus();
            // Set for a face whose corners all carry naked status; such a face yields no dual
            // edge. The test reads corners, not edges, so a triangle with all three corners on the
            // boundary is flagged even if one of its edges is interior.
            bool[] tab_faceHasOnlyNakedEdge = new bool[mesh.Faces.Count];

            #region Calculate Face Center Point and Find which faces are surounded by naked edges
            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                // Every face gets a centre, flagged ones included, so the list index equals the
                // face index and the dual vertex numbers stored below are plain face indices;
                // centerType is passed through to MeshToolsMeasure.GetFaceCenter.
                lst_verticesFaceCenter.Add(MeshToolsMeasure.GetFaceCenter(mesh, i, centerType));

                int countNaked = 0;
                if (nakedEdges[mesh.Faces[i].A]) countNaked++;
                if (nakedEdges[mesh.Faces[i].B]) countNaked++;
                if (nakedEdges[mesh.Faces[i].C]) countNaked++;
                // maxEdge is the corner count, 3 or 4. Example: a quad with four naked corners
                // gives countNaked 4 >= 4 and is flagged, while one with three naked corners is
                // kept.
                int maxEdge = 3;
                if (mesh.Faces[i].IsQuad)
                {
                    maxEdge = 4;
                    if (nakedEdges[mesh.Faces[i].D]) countNaked++;
                }

                if (countNaked >= maxEdge)
                {
                    tab_faceHasOnlyNakedEdge[i] = true;
                    continue;
                }

            }
            #endregion

            #region TopologyFace to TopologyLine and TopologyEdge to Vertex / Face / Edge Topology

            //TopologyEdge.GetConnectedFaces => permet de retrouver une face lié a une edge
            // Chaque TopologyEdge est une ArĻte de la topologicie DualMesh
            for (int i = 0; i < mesh.TopologyEdges.Count; i++)
            {
                // The dual edge joins the centres of the faces on the two sides of the edge; only
                // the first two faces are read, so on an edge shared by more than two faces the
                // others are ignored.
                int[] faceIndex = mesh.TopologyEdges.GetConnectedFaces(i);

                // A naked edge has one face and so no second side; its slot stays null.
                if (faceIndex.Length < 2)
                {
                    lst_edgesTemp.Add(null);
                    continue;
                }
                // Si les deux faces connectées a une edge ne sont pas a boundary
                if (tab_faceHasOnlyNakedEdge[faceIndex[0]] == false && tab_faceHasOnlyNakedEdge[faceIndex[1]] == false)
                {
                    // Both faces keep at least one corner off the boundary: the edge becomes a
                    // straight line between their centres, and branch {i} records the two face
                    // indices as its end vertices in the same order.
                    lst_edgesTemp.Add(new LineCurve(lst_verticesFaceCenter[faceIndex[0]], lst_verticesFaceCenter[faceIndex[1]]));
                    dt_vertexIndexEdges_edge.Add(faceIndex[0], new GH_Path(i));
                    dt_vertexIndexEdges_edge.Add(faceIndex[1], new GH_Path(i));
                    continue;
                }
                else
                {
                    // One side is a flagged face, so the slot stays null.
                    lst_edgesTemp.Add(null);
                    continue;
                }
            }

            //TopologyVertices => Chaque Sommet de la topologie
            //TopologyVertices.ConnectedEdges => retourne les edges connecté au TopologyVertex
            //TopologyVertices.ConnectedTopologyVertices => retourne les TopologyVertex connecté au TopologyVertex
            //TopologyVertices.ConnectedFaces => retourne les Faces connecté au TopologyVertex
            //Chaque face a 4 edges => permet de construire la correspondance
            int v = 0;
            // curveIndex[v] is the topology vertex behind dual face v; v counts only interior
            // vertices and so runs 0, 1, 2, ... without gaps.
            List<int> curveIndex = new List<int>();
            for (int i = 0; i < mesh.TopologyVertices.Count; i++)
            {
                //Controle que le topologyVertex n'est pas un sommet des bords de la géo
                bool isNakedEdge = nakedEdges[mesh.TopologyVertices.MeshVertexIndices(i)[0]];

                // Only vertices whose first mesh vertex lacks naked status become dual faces;
                // boundary vertices are skipped and take no face number.
                if (isNakedEdge == false)
                {
                    int myIndex = i;
                    curveIndex.Add(myIndex);
                    // Every topology edge around this vertex records dual face v under path
                    // {edge}; this tree later supplies the faces of each dual edge.
                    foreach (int j in mesh.TopologyVertices.ConnectedEdges(myIndex))
                        dt_edgeIndex_perFace_vertex.Add(v, new GH_Path(j));

                    v++;
                }
            }
            // Second pass over the interior vertices in the same order, so i here equals the dual
            // face number v given in the pass above.
            int pointIndexVerticeCount = curveIndex.Count;
            //TopologyVertices.ConnectedFaces permet de faire correspondre les TopologyVertices
            for (int i = 0; i < pointIndexVerticeCount; i++)
            {
                int currentCurveIndex = curveIndex[i];
                // Each neighbouring topology vertex shares one topology edge with this vertex, and
                // that edge's old index becomes a side of dual face i; the vertex itself is
                // skipped if it appears among its own neighbours.
                foreach (int j in mesh.TopologyVertices.ConnectedTopologyVertices(currentCurveIndex))
                    if (j != currentCurveIndex)
                        dt_edge_faceIndex_tri.Add(mesh.TopologyEdges.GetEdgeIndex(j, currentCurveIndex), new GH_Path(i));


                // The faces around the vertex are the corners of dual face i, stored as face
                // indices, which are also indices into lst_verticesFaceCenter, in the order
                // ConnectedFaces returns them.
                foreach (int j in mesh.TopologyVertices.ConnectedFaces(currentCurveIndex))
                    dt_vertexIndex_perFace.Add(j, new GH_Path(i));

            }

            #endregion

            #region Clean the curves to get rid off edges that have no topology

            // The output trees are created only here because they use the compacted edge
            // numbering, which exists only once all working trees are complete.
            lst_edges = new List<Curve>();
            dt_vertexIndexEdges = new DataTree<int>();
            dt_edgeIndex_perFace = new DataTree<int>();
            dt_edge_faceIndex = new DataTree<int>();

            // oldToNewIndex[old] is the dense number of a kept dual edge, or -1 for a dropped one.
            // Example: slots [line, null, line] map to [0, -1, 1].
            int[] oldToNewIndex = new int[lst_edgesTemp.Count];
            int newIndex = 0;

            for (int i = 0; i < lst_edgesTemp.Count; i++)
            {
                // An edge is kept only when a line was made and it reports IsValid.
                if (lst_edgesTemp[i] != null && lst_edgesTemp[i].IsValid)
                {
                    oldToNewIndex[i] = newIndex; // sauvegarde correspondance
                    lst_edges.Add(lst_edgesTemp[i]);
                    GH_Path path = new GH_Path(newIndex);
                    // The branches are looked up by the path of the old index i, since the source
                    // trees are keyed by topology edge.
                    GH_Path oldPath = new GH_Path(i);
                    dt_vertexIndexEdges.AddRange(dt_vertexIndexEdges_edge.Branch(oldPath), path);
                    // A dual edge can have no dual face at all when neither end of its topology
                    // edge is interior, for example an edge crossing a one-face-wide strip, so a
                    // missing branch is read as an empty list rather than looked up.
                    dt_edge_faceIndex.AddRange(dt_edgeIndex_perFace_vertex.PathExists(oldPath) ? dt_edgeIndex_perFace_vertex.Branch(oldPath) : new List<int>(), path);
                    newIndex++;
                }
                else
                {
                    oldToNewIndex[i] = -1; // invalide 
                }

            }


            //AddRelation new linked to vertex
            for (int i = 0; i < dt_edge_faceIndex_tri.BranchCount; i++)
            {
                // Branch(i) is read by position and written to path {i}; this matches dual face i
                // because branches were added for i = 0, 1, 2, ... in order, as long as each dual
                // face got at least one side. Old edge numbers are translated and sides whose dual
                // edge was dropped are left out, so a dual face beside a flagged face can list
                // fewer sides than its vertex has edges.
                var branch = dt_edge_faceIndex_tri.Branch(i);
                foreach (int edgeOldIndex in branch)
                {
                    // on rajoute seulement si index valide
                    if (edgeOldIndex < oldToNewIndex.Length && oldToNewIndex[edgeOldIndex] >= 0)
                        dt_edgeIndex_perFace.Add(oldToNewIndex[edgeOldIndex], new GH_Path(i));

                }
            }

            #endregion
        }
        #endregion

        public static DataTree<int> MeshFaceFacesTopology(Mesh mesh)
        {
            // Returns null for a null mesh; otherwise branch {i} lists the faces that share a
            // topological edge with face i, as Mesh.Faces.AdjacentFaces reports them.
            if (mesh == null) return null;
            DataTree<int> face_faces = new DataTree<int>();
            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                int[] faceIndices = mesh.Faces.AdjacentFaces(i);
                face_faces.AddRange(faceIndices, new GH_Path(i));
            }
            return face_faces;
        }

        public static int NextIndexFalseRandom(int[] tab_bools, Random rnd, int nMax)
        {
            // Picks a random index whose count in tab_bools is still below nMax, or returns -1.
            // The random pick happens only with more than one candidate, so zero or exactly one
            // candidate both give -1. Example: counts {0, 3, 1} with nMax 2 give candidates 0 and
            // 2, and rnd.Next(0, 2), whose upper bound is exclusive, chooses between them.
            int nextIndex = -1;
            List<int> possibleIndex = new List<int>();
            for (int i = 0; i < tab_bools.Length; i++)
            {
                if (tab_bools[i] < nMax)
                    possibleIndex.Add(i);
            }
            if (possibleIndex.Count > 1)
                nextIndex = possibleIndex[rnd.Next(0, possibleIndex.Count)];

            return nextIndex;
        }

        public static Tuple<List<Polyline>, DataTree<int>> MakePathsOnTopology(
            List<Point3d> P,
            DataTree<int> LP,
            DataTree<int> PP,
            DataTree<int> PL,
            int maxSegment,
            double angleMinLimit,
            double angleMaxLimit,
            int maxConnectionPerPoint,
            int seed)
        {
            // Draws paths on a point network, P with the trees LP, PP and PL passed as they stand
            // to PathOnNetwork, until no start point remains or 10000 attempts are made. Each
            // attempt builds a fresh PathOnNetwork with the same seed and the same
            // tab_pointMaxConnection array, picks a random start whose count is below
            // maxConnectionPerPoint, and keeps the polyline if one is made. This method never
            // writes to the count array itself; it only hands it to each PathOnNetwork.
            Random rnd = new Random(seed);
            int[] tab_pointMaxConnection = new int[P.Count];
            // The returned index is not kept, but with at least two points the call draws from
            // rnd, which shifts every start index drawn later for a given seed.
            NextIndexFalseRandom(tab_pointMaxConnection, rnd, maxConnectionPerPoint);

            int testCount = 0;
            List<Polyline> lst_results = new List<Polyline>();
            DataTree<int> dt_return = new DataTree<int>();
            int maxTestCount = 10000;
            do
            {
                // A new instance per attempt with the same seed; the shared tab_pointMaxConnection
                // array is the state carried from one attempt to the next.
                PathOnNetwork pathOnNetwork = new PathOnNetwork(P, LP, PP, PL, tab_pointMaxConnection, seed);

                int startIndex = TopologyTools.NextIndexFalseRandom(tab_pointMaxConnection, rnd, maxConnectionPerPoint);
                if (startIndex >= 0)
                {
                    Tuple<Polyline, List<int>> data = pathOnNetwork.MakePath(startIndex, maxSegment, angleMinLimit, angleMaxLimit);
                    // The index list goes into branch {testCount} even when no polyline was made,
                    // so branch paths number attempts, not entries of lst_results.
                    if (data.Item1 != null)
                        lst_results.Add(data.Item1);

                    dt_return.AddRange(data.Item2, new GH_Path(testCount));
                }
                else
                {
                    // No point can start a path: testCount is pushed to the limit so the loop ends
                    // after this pass.
                    testCount = maxTestCount;
                }
                testCount++;
            }
            while (testCount < maxTestCount);

            return new Tuple<List<Polyline>, DataTree<int>>(lst_results, dt_return);
        }

        #region GetPointIndexForOpenNetworkTransversal

        /// <summary>
        /// Orders the points of an open network into one walk that starts at the dead end nearest
        /// departurePoint, or at the nearest point if there is no dead end. Each step moves to an
        /// unvisited neighbour, preferring dead ends; when stuck at a dead end it retraces the
        /// chain behind it with ComeBackFromDeadEnd and carries on from the last point reached. The
        /// returned list is the visiting order and repeats points passed again on the way back.
        /// </summary>
        public static List<int> GetPointIndexForOpenNetworkTransversal(
            List<Point3d> points,
            DataTree<int> pointPoint,
            List<Line> lines,
            Point3d departurePoint)
        {
            List<int> lst_finalIndex = new List<int>();
            bool[] tab_isPointDeadEnd = new bool[points.Count];
            //Get Dead End
            for (int i = 0; i < pointPoint.BranchCount; i++)
            {
                // A dead end has exactly one neighbour; branches are read by position, so branch i
                // is taken as point i. Example: branches [1], [0, 2], [1] make points 0 and 2 dead
                // ends.
                if (pointPoint.Branch(i).Count == 1)
                {
                    lst_finalIndex.Add(i);
                    tab_isPointDeadEnd[i] = true;
                }
            }

            //Get the Best start to be closer to the departure
            bool[] tab_isPointVisited = new bool[points.Count];
            List<int> pointSortedIndex = new List<int>();
            int currentIndex = -1;
            // Linear search for the dead end closest to departurePoint.
            double deltaDistanceMax = double.MaxValue;

            for (int i = 0; i < points.Count; i++)
            {
                if (tab_isPointDeadEnd[i])
                {
                    double currentDelta = points[i].DistanceTo(departurePoint);

                    if (currentDelta < deltaDistanceMax)
                    {
                        deltaDistanceMax = currentDelta;
                        currentIndex = i;
                    }
                }
            }

            // No dead end, as in a closed loop: fall back to the closest point of any kind.
            if (currentIndex < 0)
            {
                deltaDistanceMax = double.MaxValue;
                for (int i = 0; i < points.Count; i++)
                {
                    double currentDelta = points[i].DistanceTo(departurePoint);

                    if (currentDelta < deltaDistanceMax)
                    {
                        deltaDistanceMax = currentDelta;
                        currentIndex = i;
                    }
                }
            }

            // The start is marked visited before the walk so the first step cannot return to it.
            tab_isPointVisited[currentIndex] = true;
            pointSortedIndex.Add(currentIndex);

            int countSafe = 0;
            int currentCountLine = 0;
            do
            {
                List<int> availablePoints = GetNextPossiblePointsOnNetwork(pointPoint, currentIndex, tab_isPointVisited, tab_isPointDeadEnd);
                if (availablePoints.Count > 0)
                {
                    // Takes the first candidate; GetNextPossiblePointsOnNetwork lists unvisited
                    // dead-end neighbours first, so a neighbouring dead end is visited before
                    // other branches.
                    currentIndex = availablePoints[0];
                    tab_isPointVisited[currentIndex] = true;
                    pointSortedIndex.Add(currentIndex);
                    // currentCountLine counts forward moves only; retraced points are not counted.
                    currentCountLine++;
                }
                else if (tab_isPointDeadEnd[currentIndex] && currentCountLine < lines.Count)
                {
                    // Stuck at a dead end with fewer forward moves than lines: walk back along
                    // already visited points of degree two and continue from the last point
                    // reached, where unvisited neighbours may remain.
                    List<int> indexComeBack = ComeBackFromDeadEnd(pointPoint, currentIndex, tab_isPointVisited, tab_isPointDeadEnd);
                    currentIndex = indexComeBack[indexComeBack.Count - 1];
                    pointSortedIndex.AddRange(indexComeBack);
                    foreach (int i in indexComeBack)
                        tab_isPointVisited[i] = true;
                }
                else
                {
                    // Stuck anywhere else, or every line already used: -1 ends the loop.
                    currentIndex = -1;
                }

                // The walk ends when stuck, after 1000 iterations, or when forward moves reach
                // lines.Count; lines is read only for its count.
                countSafe++;
            }
            while (currentIndex >= 0 && countSafe < 1000 && currentCountLine < lines.Count);

            return pointSortedIndex;
        }

        public static List<int> GetPointIndexForOpenNetworkTransversal(
            List<Point3d> points,
            DataTree<int> pointPoint,
            List<Line> lines)
        {
            // Same walk as the overload above, but it starts at the first dead end by index, or at
            // point 0 when none exists, and the loop condition does not test the line count, so
            // the walk runs until stuck or for 1000 iterations; lines.Count only decides whether a
            // dead end is retraced.
            List<int> lst_finalIndex = new List<int>();
            bool[] tab_isPointDeadEnd = new bool[points.Count];

            //Get Dead End
            for (int i = 0; i < pointPoint.BranchCount; i++)
            {
                if (pointPoint.Branch(i).Count == 1)
                {
                    lst_finalIndex.Add(i);
                    tab_isPointDeadEnd[i] = true;
                }
            }

            bool[] tab_isPointVisited = new bool[points.Count];
            List<int> pointSortedIndex = new List<int>();
            // With no dead end the walk starts at point 0; that start is added to the result but
            // not marked visited.
            int currentIndex = 0;
            if (lst_finalIndex.Count > 0)
            {
                currentIndex = lst_finalIndex[0];
                tab_isPointVisited[currentIndex] = true;
            }

            pointSortedIndex.Add(currentIndex);
            int countSafe = 0;
            int currentCountLine = 0;
            do
            {
                List<int> availablePoints = GetNextPossiblePointsOnNetwork(pointPoint, currentIndex, tab_isPointVisited, tab_isPointDeadEnd);
                if (availablePoints.Count > 0)
                {
                    currentIndex = availablePoints[0];
                    tab_isPointVisited[currentIndex] = true;
                    pointSortedIndex.Add(currentIndex);
                    currentCountLine++;
                }
                else if (tab_isPointDeadEnd[currentIndex] && currentCountLine < lines.Count)
                {
                    List<int> indexComeBack = ComeBackFromDeadEnd(pointPoint, currentIndex, tab_isPointVisited, tab_isPointDeadEnd);
                    currentIndex = indexComeBack[indexComeBack.Count - 1];
                    pointSortedIndex.AddRange(indexComeBack);
                    foreach (int i in indexComeBack)
                        tab_isPointVisited[i] = true;
                }
                else
                {
                    currentIndex = -1;
                }

                countSafe++;
            }
            while (currentIndex >= 0 && countSafe < 1000);

            return pointSortedIndex;
        }

        static List<int> ComeBackFromDeadEnd(DataTree<int> pointPoint, int deadEndIndex, bool[] tab_isPointVisited, bool[] tab_isPointDeadEnd)
        {
            // Retraces from a dead end toward the rest of the network and returns the points
            // passed, the last being where the walk resumes. The step to the dead end's only
            // neighbour is always taken; after that it passes through points with exactly two
            // neighbours, taking the one it did not come from, and stops before an unvisited point
            // or at a point of any other degree. Example: dead end 5 on chain 5-4-3, where 3 has
            // three neighbours and 4 and 3 are visited, gives [4, 3].
            List<int> lst_comeback = new List<int>();

            int latest = deadEndIndex;
            int stopSafe = pointPoint.Branch(deadEndIndex)[0];
            lst_comeback.Add(stopSafe);
            while (true)
            {
                // A junction or another dead end ends the retrace here.
                if (pointPoint.Branch(stopSafe).Count != 2)
                    break;

                int current = stopSafe;
                int a = pointPoint.Branch(stopSafe)[0];
                int b = pointPoint.Branch(stopSafe)[1];
                // a and b are the two neighbours; latest is where the retrace came from, so the
                // other one is next.
                if (a == latest)
                    stopSafe = b;
                else
                    stopSafe = a;

                // An unvisited point is not added: the walk resumes at the last visited point, and
                // the forward search then finds that unvisited neighbour.
                if (tab_isPointVisited[stopSafe] == false)
                    break;


                lst_comeback.Add(stopSafe);
                latest = current;
            }

            return lst_comeback;
        }

        static List<int> GetNextPossiblePointsOnNetwork(DataTree<int> pointPoint, int nakedPointIndex, bool[] tab_isPointVisited, bool[] tab_isPointDeadEnd)
        {
            // Returns the unvisited neighbours of point nakedPointIndex, listing only the
            // unvisited dead ends if there are any and otherwise every unvisited neighbour, in
            // branch order; an empty list means the walk is stuck.
            List<int> indexAvailable = new List<int>();
            List<int> branch = pointPoint.Branch(nakedPointIndex);
            foreach (int i in branch)
            {
                if (tab_isPointVisited[i] == false && tab_isPointDeadEnd[i])
                {
                    indexAvailable.Add(i);
                }
            }

            if (indexAvailable.Count == 0)
            {
                foreach (int i in branch)
                {
                    if (tab_isPointVisited[i] == false)
                    {
                        indexAvailable.Add(i);
                    }
                }
            }
            return indexAvailable;
        }
        #endregion

        #region indie group detection
        public static DataTree<int> FindIndependantGroupInTopology(DataTree<int> FF)
        {
            // Splits the graph in FF, path {k} holding the neighbours of element k, into connected
            // groups, one output branch per group. Indices are read from paths and contents, so
            // the tree may be sparse, and the arrays are sized to the largest index seen. Example:
            // {0}:[1], {1}:[0], {2}:[] gives {0}:[1, 0] and {1}:[2].
            int maxSize = FF.BranchCount;
            for (int i = 0; i < FF.BranchCount; i++)
            {
                maxSize = Math.Max(FF.Path(i).Indices[0], maxSize);
                foreach (int j in FF.Branch(i))
                    maxSize = Math.Max(j, maxSize);
            }
            bool[] tab_isFaceUsed = new bool[maxSize + 1];
            bool[] tab_isFaceVisited = new bool[maxSize + 1];
            for (int i = 0; i < FF.BranchCount; i++)
            {
                int[] indices = FF.Path(i).Indices;
                tab_isFaceVisited[indices[0]] = true;
                foreach (int j in FF.Branch(i))
                {
                    tab_isFaceVisited[j] = true;
                }
            }
            // Indices that appear nowhere in FF, such as gaps in the numbering and the spare slots
            // at the top, are marked used up front so they never start a group.
            for (int i = 0; i < tab_isFaceUsed.Length; i++)
            {
                if (!tab_isFaceVisited[i])
                {
                    tab_isFaceUsed[i] = true;
                }
            }
            DataTree<int> dt_independentGroup = new DataTree<int>();
            // The first group starts from the first neighbour in the first branch, not from that
            // branch's own element; each later group starts from the lowest index not yet used.
            int currentIndex = FF.Branch(0)[0];
            int count = 0;
            do
            {
                List<int> indexGroup = new List<int>() { currentIndex };
                tab_isFaceUsed[currentIndex] = true;

                int safe = 0;
                bool hasAdded = false;
                // Grows the group pass by pass: each pass rescans every member and appends its
                // unused neighbours; it stops after a pass adds nothing, or after 1000 passes.
                do
                {
                    hasAdded = false;
                    List<int> newCellIndex = new List<int>();
                    foreach (int currentIndex2 in indexGroup)
                    {
                        // Looked up by path, so a member's neighbours are found by element index
                        // rather than by branch position.
                        foreach (int nextIndex in FF.Branch(new GH_Path(currentIndex2)))
                        {
                            if (!tab_isFaceUsed[nextIndex])
                            {
                                newCellIndex.Add(nextIndex);
                                tab_isFaceUsed[nextIndex] = true;
                                hasAdded = true;
                            }
                        }
                    }
                    indexGroup.AddRange(newCellIndex);

                    safe++;
                }
                while (hasAdded && safe < 1000);

                dt_independentGroup.AddRange(indexGroup, new GH_Path(count));
                currentIndex = NextFalseIndex(tab_isFaceUsed);
                count++;
            }
            while (count < FF.BranchCount * 2 && currentIndex >= 0);

            return dt_independentGroup;
        }
        public static Tuple<DataTree<int>, DataTree<int>> FindIndependantGroupInTopology(DataTree<int> FE, DataTree<int> EF)
        {
            // Groups faces connected through shared edges, reading FE (branch i: edges of face i)
            // and EF (branch e: faces of edge e) by position, and returns the faces of each group
            // and the distinct edges they use. groupFaces doubles as a breadth-first queue, with
            // safe as its read position. Example: FE [0,1,2,3] and [3,4,5,6] with EF branch 3 =
            // [0,1] put faces 0 and 1 in one group with edges 0 to 6.
            bool[] tab_isFaceUsed = new bool[FE.BranchCount];
            List<List<int>> lst_independentGroupEdges = new List<List<int>>();
            List<List<int>> lst_independentGroupFaces = new List<List<int>>();

            int currentStartIndex = 0;
            int count = 0;
            do
            {
                List<int> groupFaces = new List<int>() { currentStartIndex };
                tab_isFaceUsed[currentStartIndex] = true;
                int safe = 0;
                do
                {
                    foreach (int i in NextFacesPossible(groupFaces[safe], tab_isFaceUsed, FE, EF))
                    {
                        if (!tab_isFaceUsed[i])
                        {
                            groupFaces.Add(i);
                            tab_isFaceUsed[i] = true;
                        }
                    }
                    // The loop ends once every queued face has been expanded, or after
                    // FE.BranchCount expansions.
                    safe++;
                }
                while (safe < groupFaces.Count && safe < FE.BranchCount);

                lst_independentGroupFaces.Add(groupFaces);
                // The second output holds the distinct edge indices of all faces in the group.
                HashSet<int> p = new HashSet<int>();
                foreach (int i in groupFaces)
                    foreach (int j in FE.Branch(i))
                        p.Add(j);
                lst_independentGroupEdges.Add(p.ToList());

                // The next group starts at the lowest face not yet in a group; -1 from
                // NextFalseIndex ends the loop, as does reaching twice the face count.
                currentStartIndex = NextFalseIndex(tab_isFaceUsed);
                count++;
            }
            while (count < FE.BranchCount * 2 && currentStartIndex >= 0);

            return new Tuple<DataTree<int>, DataTree<int>>(
                Tools.ListOfListsToDataTree(lst_independentGroupFaces),
                Tools.ListOfListsToDataTree(lst_independentGroupEdges));
        }


        public static List<int> NextFacesPossible(int faceIndex, bool[] tab_isFaceUsed, DataTree<int> FE, DataTree<int> EF)
        {
            // Collects the unused faces reached from faceIndex through any of its edges; the
            // HashSet drops faces met through several edges, and faceIndex itself is left out once
            // it is marked used.
            HashSet<int> hash_availableFaces = new HashSet<int>();

            foreach (int edgeIndex in FE.Branch(faceIndex))
            {
                foreach (int otherFaceIndex in EF.Branch(edgeIndex))
                {
                    if (!tab_isFaceUsed[otherFaceIndex])
                        hash_availableFaces.Add(otherFaceIndex);

                }
            }
            return hash_availableFaces.ToList();
        }

        public static Tuple<DataTree<int>, DataTree<int>> FindIndependantGroupInTopologyRecursion(DataTree<int> FE, DataTree<int> EF)
        {
            // Edge-driven group search: each group grows depth first through RecursiveAdd from an
            // unused edge, and the next group starts at the lowest edge still unused. An edge with
            // an empty EF branch forms a group with that edge and no face, and a face reached by
            // no edge never enters any group.
            bool[] tab_isEdgeUsed = new bool[EF.BranchCount];
            bool[] tab_isFaceUsed = new bool[FE.BranchCount];

            List<List<int>> lst_independentGroupEdges = new List<List<int>>();
            List<List<int>> lst_independentGroupFaces = new List<List<int>>();

            bool hasNextFalse = true;
            int currentStartIndex = 0;
            int count = 0;

            do
            {
                HashSet<int> groupFaces = new HashSet<int>();
                HashSet<int> groupEdges = new HashSet<int>();
                RecursiveAdd(currentStartIndex, FE, EF, ref groupEdges, ref groupFaces, ref tab_isEdgeUsed, ref tab_isFaceUsed);

                lst_independentGroupFaces.Add(groupFaces.ToList());
                // The second tree receives the edge set, so the first output holds faces and the
                // second edges.
                lst_independentGroupEdges.Add(groupEdges.ToList());

                // GetNextFalse returns false once every edge is used; the 1000000 count is an
                // upper bound on the number of groups.
                hasNextFalse = GetNextFalse(tab_isEdgeUsed, ref currentStartIndex);
                count++;
            }
            while (count < 1000000 && hasNextFalse);

            return new Tuple<DataTree<int>, DataTree<int>>(
                Tools.ListOfListsToDataTree(lst_independentGroupFaces),
                Tools.ListOfListsToDataTree(lst_independentGroupEdges));
        }

        public static void RecursiveAdd(int edgeIndex, DataTree<int> FE, DataTree<int> EF,
            ref HashSet<int> hash_edgeIndex,
            ref HashSet<int> hash_faceIndex,
            ref bool[] tab_edgeIsTaken,
            ref bool[] tab_faceIsTaken)
        {
            // Claims the edge first so no later call enters it again; then, for each unclaimed
            // face of the edge, claims the face and recurses into each of its edges still free.
            // Flags are read when each edge is reached, so an edge claimed deeper in the recursion
            // is skipped. Recursion depth grows with the length of the chain of newly reached
            // edges.
            hash_edgeIndex.Add(edgeIndex);
            tab_edgeIsTaken[edgeIndex] = true;
            foreach (int faceIndex in EF.Branch(edgeIndex))
            {
                if (!tab_faceIsTaken[faceIndex])
                {
                    hash_faceIndex.Add(faceIndex);
                    tab_faceIsTaken[faceIndex] = true;
                    foreach (int otherEdgeIndex in FE.Branch(faceIndex))
                    {
                        if (!tab_edgeIsTaken[otherEdgeIndex])
                        {
                            RecursiveAdd(otherEdgeIndex, FE, EF, ref hash_edgeIndex, ref hash_faceIndex, ref tab_edgeIsTaken, ref tab_faceIsTaken);
                        }
                    }
                }
            }
        }

        public static bool GetNextFalse(bool[] tab_bools, ref int nextIndexFalse)
        {
            // Writes the first false index into nextIndexFalse and returns true; if every entry is
            // true it returns false and leaves nextIndexFalse as it was.
            bool hasNextFalse = false;
            for (int i = 0; i < tab_bools.Length; i++)
            {
                if (!tab_bools[i])
                {
                    hasNextFalse = true;
                    nextIndexFalse = i;
                    break;
                }
            }
            return hasNextFalse;
        }
        public static int NextFalseIndex(bool[] tab_isFaceUsed)
        {
            // Same search as GetNextFalse, returning the first false index, or -1 when none is
            // false or the array is empty.
            int r = -1;
            for (int i = 0; i < tab_isFaceUsed.Length; i++)
            {
                if (!tab_isFaceUsed[i])
                {
                    r = i;
                    break;
                }
            }
            return r;
        }
        #endregion

        #region Polyline and Curve to Mesh

        /// <summary>
        /// Construction of a topology from Naked Polylines 
        /// </summary>
        /// <param name="lst_curves"></param>
        /// <param name="tol"></param>
        /// <param name="lst_vertices"></param>
        /// <param name="dt_vertexIndex_perFace"></param>
        /// <param name="lst_edges"></param>
        /// <param name="dt_vertexIndexEdges"></param>
        /// <param name="dt_edgeIndex_perFace"></param>
        /// <param name="dt_edge_faceIndex"></param>
        /// <returns></returns>
        public static bool TopologyOfConnectedCurveCells(
            List<Curve> lst_curves,
            double tol,
            out List<Point3d> lst_vertices,
            out DataTree<int> dt_vertexIndex_perFace,
            out List<Curve> lst_edges,
            out DataTree<int> dt_vertexIndexEdges,
            out DataTree<int> dt_edgeIndex_perFace,
            out DataTree<int> dt_edge_faceIndex)
        {
            // Turns each closed cell curve into a loop of vertices plus its segment curves, then
            // welds vertices by position and edges by midpoint within tol, so touching cells share
            // indices. The outputs start as null so that the false return for unsupported curve
            // types leaves them null.
            lst_vertices = null;
            dt_vertexIndex_perFace = null;
            lst_edges = null;
            dt_edgeIndex_perFace = null;
            dt_vertexIndexEdges = null;
            dt_edge_faceIndex = null;

            // tab_faceEdgeCurve[i] holds cell i's segment curves in order, segment j running from
            // loop point j to loop point j + 1.
            List<Curve>[] tab_faceEdgeCurve = new List<Curve>[lst_curves.Count];
            List<Polyline> lst_polylines = new List<Polyline>();

            for (int i = 0; i < lst_curves.Count; i++)
            {
                Curve curve = lst_curves[i];
                List<Point3d> lst_pts = new List<Point3d>();
                tab_faceEdgeCurve[i] = new List<Curve>();
                // Points 0 to PointCount - 2 are kept and the first point is appended again, so
                // the input is taken to be closed. Example: points p0, p1, p2, p0 give the loop
                // p0, p1, p2, p0 and three LineCurve segments.
                if (curve is PolylineCurve)
                {

                    PolylineCurve polyline = (PolylineCurve)curve;
                    for (int j = 0; j < polyline.PointCount - 1; j++)
                    {
                        lst_pts.Add(polyline.Point(j));
                        tab_faceEdgeCurve[i].Add(new LineCurve(polyline.Point(j), polyline.Point(j + 1)));
                    }

                    lst_pts.Add(lst_pts[0]);
                    lst_polylines.Add(new Polyline(lst_pts));
                    continue;
                }

                if (curve is PolyCurve)
                {

                    // For a PolyCurve the loop uses each segment's start point, and the segment
                    // curves themselves, which need not be straight, become the edges.
                    PolyCurve polycurve = (PolyCurve)curve;
                    for (int j = 0; j < polycurve.SegmentCount; j++)
                    {
                        lst_pts.Add(polycurve.SegmentCurve(j).PointAtStart);
                        tab_faceEdgeCurve[i].Add(polycurve.SegmentCurve(j));
                    }

                    lst_pts.Add(lst_pts[0]);
                    lst_polylines.Add(new Polyline(lst_pts));
                    continue;
                }
            }
            // A curve of any other type adds no loop; this count check then rejects the input, and
            // it also keeps the loop index equal to the curve index in every later step.
            if (lst_polylines.Count < lst_curves.Count)
                return false;

            // Welded vertex positions, searched linearly with EpsilonEquals, which compares each
            // coordinate within tol, so welding is quadratic in the number of points.
            Point3dList lst_vertexIndex = new Point3dList();
            // An edge is identified by its midpoint, and its index is that midpoint's position in
            // this list; two distinct segments whose midpoints coincide within tol count as one
            // edge.
            Point3dList lst_edgeMiddleIndex = new Point3dList();
            List<List<int>> lst_facePolyline_vertex = new List<List<int>>();
            List<List<int>> lst_facePolyline_edge = new List<List<int>>();

            List<Curve> lst_tempEdges = new List<Curve>();
            // For each new edge, its start and end vertex indices, in the direction of the first
            // cell that created it.
            List<IndexPair> tempDt_vertexIndexEdges = new List<IndexPair>();
            // (edge, face) pairs from every cell's loop, regrouped per edge after the loop.
            List<IndexPair> lst_faceIndex_edgeIndex = new List<IndexPair>();

            for (int faceIndex = 0; faceIndex < lst_polylines.Count; faceIndex++)
            {
                List<int> lst_vertex = new List<int>();
                List<int> lst_edge = new List<int>();
                int vertexLatest = -1;
                int vertexLatest2 = -1;
                // The last loop point repeats the first, so it adds no vertex and only closes the
                // final edge.
                for (int j = 0; j < lst_polylines[faceIndex].Count; j++)
                {
                    if (j < lst_polylines[faceIndex].Count - 1)
                    {
                        // Reuses the index of a stored point within tol, or stores this point as a
                        // new vertex.
                        int vertexExisting = lst_vertexIndex.FindIndex(x => x.EpsilonEquals(lst_polylines[faceIndex][j], tol));
                        if (lst_vertexIndex.Count > 0 && vertexExisting != -1)
                        {
                            lst_vertex.Add(vertexExisting); // Face polylines 
                            vertexLatest = vertexExisting;
                        }
                        else
                        {
                            lst_vertexIndex.Add(lst_polylines[faceIndex][j]);
                            lst_vertex.Add(lst_vertexIndex.Count - 1); // Face polylines 
                            vertexLatest = lst_vertexIndex.Count - 1;
                        }
                    }

                    // From the second loop point on, the segment ending at point j is handled;
                    // vertexLatest2 holds the vertex at its start.
                    if (j > 0)
                    {
                        // On the closing point the end vertex is the cell's first vertex. Example:
                        // a triangle loop v0, v1, v2, v0 gives edges (v0, v1), (v1, v2) and (v2,
                        // v0).
                        if (j == lst_polylines[faceIndex].Count - 1)
                            vertexLatest = lst_vertex[0];

                        Curve curve = tab_faceEdgeCurve[faceIndex][j - 1];
                        // PointAtNormalizedLength(0.5) is halfway along the curve's length, so a
                        // curved segment is matched by its own midpoint, not by its chord's.
                        Point3d middle = curve.PointAtNormalizedLength(0.5);

                        int edgeMiddlePointExist = lst_edgeMiddleIndex.FindIndex(x => x.EpsilonEquals(middle, tol));
                        // A shared edge keeps the curve and vertex pair of the first cell; later
                        // cells only add their face index to it.
                        if (lst_edgeMiddleIndex.Count > 0 && edgeMiddlePointExist != -1)
                        {
                            lst_edge.Add(edgeMiddlePointExist);
                            lst_faceIndex_edgeIndex.Add(new IndexPair(edgeMiddlePointExist, faceIndex));
                        }
                        else
                        {
                            lst_edgeMiddleIndex.Add(middle);
                            lst_edge.Add(lst_edgeMiddleIndex.Count - 1);
                            lst_tempEdges.Add(curve);
                            tempDt_vertexIndexEdges.Add(new IndexPair(vertexLatest2, vertexLatest));
                            lst_faceIndex_edgeIndex.Add(new IndexPair(lst_edgeMiddleIndex.Count - 1, faceIndex));
                        }
                    }

                    // The current vertex becomes the start of the next segment.
                    vertexLatest2 = vertexLatest;
                }
                lst_facePolyline_vertex.Add(lst_vertex);
                lst_facePolyline_edge.Add(lst_edge);
            }


            // Regroups the (edge, face) pairs into one list of faces per edge, in cell order; an
            // edge shared by two cells lists both.
            List<int>[] tab_faceIndex_per_edge = new List<int>[lst_tempEdges.Count];
            for (int i = 0; i < lst_tempEdges.Count; i++)
                tab_faceIndex_per_edge[i] = new List<int>();
            foreach (IndexPair pair in lst_faceIndex_edgeIndex)
                tab_faceIndex_per_edge[pair.I].Add(pair.J);


            //OUTPUT
            lst_vertices = lst_vertexIndex.ToList();
            // Tools helpers turn the per-cell and per-edge lists into trees, and the method
            // returns true once every output is set.
            dt_vertexIndex_perFace = Tools.ListOfListsToDataTree(lst_facePolyline_vertex);
            lst_edges = lst_tempEdges;
            dt_edgeIndex_perFace = Tools.ListOfListsToDataTree(lst_facePolyline_edge);
            dt_vertexIndexEdges = Tools.ListOfIndexPairToDataTree(tempDt_vertexIndexEdges);
            dt_edge_faceIndex = Tools.TabOfListToDataTree(tab_faceIndex_per_edge);

            return true;
        }

        public static bool TopologyOfConnectedPolylineCells(
            List<Polyline> arg_lst_polylines,
            double tol,
            out List<Point3d> lst_vertices,
            out DataTree<int> dt_vertexIndex_perFace,
            out List<Line> lst_edges,
            out DataTree<int> dt_vertexIndexEdges,
            out DataTree<int> dt_edgeIndex_perFace,
            out DataTree<int> dt_edge_faceIndex)
        {

            // Same welding as TopologyOfConnectedCurveCells, for polylines and with straight Line
            // edges. Each polyline is taken to end on its first point: its last point is never
            // welded, and the closing edge uses the cell's first vertex instead. There is no type
            // check, so it always returns true.
            Point3dList lst_vertexIndex = new Point3dList();
            Point3dList lst_edgeMiddleIndex = new Point3dList();
            List<List<int>> lst_facePolyline_vertex = new List<List<int>>();
            List<List<int>> lst_facePolyline_edge = new List<List<int>>();

            List<Line> lst_tempEdges = new List<Line>();
            List<IndexPair> tempDt_vertexIndexEdges = new List<IndexPair>();
            List<IndexPair> lst_faceIndex_edgeIndex = new List<IndexPair>();

            for (int faceIndex = 0; faceIndex < arg_lst_polylines.Count; faceIndex++)
            {
                List<int> lst_vertex = new List<int>();
                List<int> lst_edge = new List<int>();
                int vertexLatest = -1;
                int vertexLatest2 = -1;
                for (int j = 0; j < arg_lst_polylines[faceIndex].Count; j++)
                {
                    if (j < arg_lst_polylines[faceIndex].Count - 1)
                    {
                        int vertexExisting = lst_vertexIndex.FindIndex(x => x.EpsilonEquals(arg_lst_polylines[faceIndex][j], tol));
                        if (lst_vertexIndex.Count > 0 && vertexExisting != -1)
                        {
                            lst_vertex.Add(vertexExisting); // Face polylines 
                            vertexLatest = vertexExisting;
                        }
                        else
                        {
                            lst_vertexIndex.Add(arg_lst_polylines[faceIndex][j]);
                            lst_vertex.Add(lst_vertexIndex.Count - 1); // Face polylines 
                            vertexLatest = lst_vertexIndex.Count - 1;
                        }
                    }

                    if (j > 0)
                    {
                        // On the closing point the end vertex is the cell's first vertex, as in
                        // the curve version.
                        if (j == arg_lst_polylines[faceIndex].Count - 1)
                            vertexLatest = lst_vertex[0];

                        // The midpoint is the plain average of the two points, and the Line is
                        // built from the same two points; matching is again by midpoint within
                        // tol.
                        Point3d middle = (arg_lst_polylines[faceIndex][j - 1] + arg_lst_polylines[faceIndex][j]) * 0.5;
                        Line line = new Line(arg_lst_polylines[faceIndex][j - 1], arg_lst_polylines[faceIndex][j]);
                        int edgeMiddlePointExist = lst_edgeMiddleIndex.FindIndex(x => x.EpsilonEquals(middle, tol));
                        if (lst_edgeMiddleIndex.Count > 0 && edgeMiddlePointExist != -1)
                        {
                            lst_edge.Add(edgeMiddlePointExist);
                            lst_faceIndex_edgeIndex.Add(new IndexPair(edgeMiddlePointExist, faceIndex));
                        }
                        else
                        {
                            lst_edgeMiddleIndex.Add(middle);
                            lst_edge.Add(lst_edgeMiddleIndex.Count - 1);
                            lst_tempEdges.Add(line);
                            tempDt_vertexIndexEdges.Add(new IndexPair(vertexLatest2, vertexLatest));
                            lst_faceIndex_edgeIndex.Add(new IndexPair(lst_edgeMiddleIndex.Count - 1, faceIndex));
                        }
                    }

                    vertexLatest2 = vertexLatest;
                }
                lst_facePolyline_vertex.Add(lst_vertex);
                lst_facePolyline_edge.Add(lst_edge);
            }

            // Regroups the (edge, face) pairs into one list of faces per edge, in cell order.
            List<int>[] tab_faceIndex_per_edge = new List<int>[lst_tempEdges.Count];
            for (int i = 0; i < lst_tempEdges.Count; i++)
                tab_faceIndex_per_edge[i] = new List<int>();
            foreach (IndexPair pair in lst_faceIndex_edgeIndex)
                tab_faceIndex_per_edge[pair.I].Add(pair.J);


            //OUTPUT
            lst_vertices = lst_vertexIndex.ToList();
            dt_vertexIndex_perFace = Tools.ListOfListsToDataTree(lst_facePolyline_vertex);
            lst_edges = lst_tempEdges;
            dt_edgeIndex_perFace = Tools.ListOfListsToDataTree(lst_facePolyline_edge);
            dt_vertexIndexEdges = Tools.ListOfIndexPairToDataTree(tempDt_vertexIndexEdges);
            dt_edge_faceIndex = Tools.TabOfListToDataTree(tab_faceIndex_per_edge);

            return true;
        }
        #endregion

        #region Topology of cells

        public static DataTree<int> RelationBetweenCellsBrepPoints(
            List<Brep> lst_cells,
            bool addEdge,
            bool addVertex,
            double tolerance)
        {
            // Samples points on every face of every brep cell, puts cell i's points in branch {i},
            // and hands the tree and tolerance to GroupOfPointsTopology, whose GetRelations result
            // is returned.
            DataTree<Point3d> dt_branches = new DataTree<Point3d>();

            for (int i = 0; i < lst_cells.Count; i++)
            {
                Brep cell = lst_cells[i];
                List<Point3d> lst_points = new List<Point3d>();

                for (int j = 0; j < cell.Faces.Count; j++)
                {
                    Point3d polygonCenter = Point3d.Origin;
                    // DuplicateFace(false) makes a separate brep of the face, so this edge list
                    // holds only that face's edges.
                    BrepEdgeList edges = cell.Faces[j].DuplicateFace(false).Edges;
                    foreach (BrepEdge currentEdge in edges)
                    {
                        // Midpoint of the edge's end points, not of the edge curve, so a curved
                        // edge is sampled at its chord midpoint.
                        Point3d edgeCenter = (currentEdge.PointAtEnd + currentEdge.PointAtStart) / 2;
                        polygonCenter += edgeCenter;
                        if (addEdge)
                            lst_points.Add(edgeCenter);
                        if (addVertex)
                        {
                            lst_points.Add(currentEdge.PointAtStart);
                            lst_points.Add(currentEdge.PointAtEnd);
                        }
                    }

                    // The face sample is the average of its edge chord midpoints and is always
                    // added; edge midpoints and end points are added only with addEdge or
                    // addVertex. Example: a square face with corners (0,0), (2,0), (2,2), (0,2)
                    // has midpoints (1,0), (2,1), (1,2), (0,1), averaging to (1,1).
                    polygonCenter /= edges.Count;
                    lst_points.Add(polygonCenter);
                }
                dt_branches.AddRange(lst_points, new GH_Path(i));
            }
            GroupOfPointsTopology points_topo = new GroupOfPointsTopology(dt_branches, tolerance);
            return points_topo.GetRelations();

        }

        public static Tuple<DataTree<int>, DataTree<Line>> RelationBetweenCellsCurveLimitOnLength(
            List<Curve> lst_cells,
            double tolerance,
            double limitOfLength)
        {
            // Samples each cell curve at the midpoints of its segments longer than limitOfLength,
            // then returns GroupOfPointsTopology's relations and relation lines for those samples.
            DataTree<Point3d> dt_branches = new DataTree<Point3d>();

            for (int i = 0; i < lst_cells.Count; i++)
            {
                Curve cell = lst_cells[i];
                List<Point3d> lst_points = new List<Point3d>();

                // Corners come from the PolylineCurve points, or from the first PolyCurve
                // segment's start and every segment's end; any other curve type gives no samples.
                if (cell is PolylineCurve)
                {
                    PolylineCurve curve = (PolylineCurve)cell;
                    for (int j = 0; j < curve.PointCount; j++)
                        lst_points.Add(curve.Point(j));
                }
                else if (cell is PolyCurve)
                {
                    PolyCurve curve = (PolyCurve)cell;
                    lst_points.Add(curve.SegmentCurve(0).PointAtStart);
                    for (int j = 0; j < curve.SegmentCount; j++)
                        lst_points.Add(curve.SegmentCurve(j).PointAtEnd);
                }

                List<Point3d> lst_pointToKeep = new List<Point3d>();
                // Length is the straight distance between consecutive corners. Example: with
                // limitOfLength 1, a segment from (0,0,0) to (0.5,0,0) is dropped, while one to
                // (3,0,0) gives the sample (1.5,0,0).
                for (int j = 0; j < lst_points.Count - 1; j++)
                    if (lst_points[j].DistanceTo(lst_points[j + 1]) > limitOfLength)
                        lst_pointToKeep.Add((lst_points[j] + lst_points[j + 1]) / 2);

                dt_branches.AddRange(lst_pointToKeep, new GH_Path(i));
            }
            GroupOfPointsTopology relation = new GroupOfPointsTopology(dt_branches, tolerance);
            return new Tuple<DataTree<int>, DataTree<Line>>(relation.GetRelations(), relation.GetRelationsLines());
        }

        public static Tuple<DataTree<int>, DataTree<Line>> RelationBetweenCellsCurve(
            List<Curve> lst_cells,
            bool addVertex,
            double tolerance)
        {
            // Like the length-limited version, but every segment midpoint is kept, and with
            // addVertex each segment's start corner follows its midpoint; the final corner is not
            // added on its own, and on a closed curve it equals the first.
            DataTree<Point3d> dt_branches = new DataTree<Point3d>();

            for (int i = 0; i < lst_cells.Count; i++)
            {
                Curve cell = lst_cells[i];
                List<Point3d> lst_points = new List<Point3d>();

                if (cell is PolylineCurve)
                {
                    PolylineCurve curve = (PolylineCurve)cell;
                    for (int j = 0; j < curve.PointCount; j++)
                        lst_points.Add(curve.Point(j));
                }
                else if (cell is PolyCurve)
                {
                    PolyCurve curve = (PolyCurve)cell;
                    lst_points.Add(curve.SegmentCurve(0).PointAtStart);
                    for (int j = 0; j < curve.SegmentCount; j++)
                        lst_points.Add(curve.SegmentCurve(j).PointAtEnd);
                }

                List<Point3d> lst_pointToKeep = new List<Point3d>();
                for (int j = 0; j < lst_points.Count - 1; j++)
                {
                    lst_pointToKeep.Add((lst_points[j] + lst_points[j + 1]) / 2);
                    if (addVertex)
                        lst_pointToKeep.Add(lst_points[j]);
                }

                dt_branches.AddRange(lst_pointToKeep, new GH_Path(i));
            }
            GroupOfPointsTopology relation = new GroupOfPointsTopology(dt_branches, tolerance);
            return new Tuple<DataTree<int>, DataTree<Line>>(relation.GetRelations(), relation.GetRelationsLines());
        }

        public static DataTree<int> RelationBetweenCellsPolyline(
            List<Polyline> lst_cells,
            bool addVertex,
            double tolerance)
        {
            // Polyline version: segment midpoints, plus segment start points when addVertex is
            // set, returning only the relations tree.
            DataTree<Point3d> dt_branches = new DataTree<Point3d>();

            for (int i = 0; i < lst_cells.Count; i++)
            {
                Polyline polyline = lst_cells[i];
                List<Point3d> lst_points = new List<Point3d>();

                for (int j = 0; j < polyline.Count - 1; j++)
                {
                    lst_points.Add((polyline[j] + polyline[j + 1]) / 2);
                    if (addVertex)
                        lst_points.Add(polyline[j]);
                }
                dt_branches.AddRange(lst_points, new GH_Path(i));

            }
            GroupOfPointsTopology relation = new GroupOfPointsTopology(dt_branches, tolerance);
            return relation.GetRelations();
        }

        #endregion

        #region Topology of Brep
        public static DataTree<int> BrepFaceFacesTopology(Brep brep)
        {
            // Returns null for a null brep; otherwise branch {i} holds the face indices that
            // BrepFace.AdjacentFaces reports for face i.
            if (brep == null) return null;
            DataTree<int> face_faces = new DataTree<int>();

            for (int i = 0; i < brep.Faces.Count; i++)
            {
                int[] faceIndices = brep.Faces[i].AdjacentFaces();
                face_faces.AddRange(faceIndices, new GH_Path(i));
            }
            return face_faces;
        }
        #endregion

        #region Color Topology 
        /// <summary>
        /// https://en.wikipedia.org/wiki/Brooks%27_theorem
        /// </summary>

        public static string NColor(DataTree<int> FF, int seed, int numberOfColor, bool nextColorNotRandom, bool autonomous, int maxTrys, out List<int> colorIndex, out int numberOfColorUsed, out List<int> facesWithProblem)
        {
            // Colours the faces of FF, branch i listing face i's neighbours, so that neighbours
            // differ, with at least two colours. Manual mode makes a single ColorizeFaces run.
            // Autonomous mode runs MultipleTrys with the chosen pick mode and then the other one,
            // and if both leave problem faces it adds a colour and repeats the pair, at most
            // twice. In some branches a pair whose second run succeeded is run again and its last
            // result kept. The returned string reports the elapsed time.
            string info = "n colours";
            Stopwatch watch = new Stopwatch();
            watch.Start();
            HashSet<int> indexFound = new HashSet<int>();
            colorIndex = new List<int>();
            facesWithProblem = new List<int>();
            // Defaults returned when FF is null: empty lists and -1 colours used.
            numberOfColorUsed = -1;

            if (FF == null) return info;

            if (numberOfColor < 2) numberOfColor = 2;

            int[] tab_finalColor;
            List<int> lst_problemIndex = new List<int>();
            if (autonomous)
            {
                #region Auto mode
                tab_finalColor = MultipleTrys(
                    FF,
                    seed,
                    numberOfColor,
                    nextColorNotRandom,
                    maxTrys,
                    out lst_problemIndex);
                if (lst_problemIndex.Count > 0)
                {
                    // Problem faces remain: retry with the other pick mode at the same colour
                    // count.
                    tab_finalColor = MultipleTrys(
                        FF,
                        seed,
                        numberOfColor,
                        !nextColorNotRandom,
                        maxTrys,
                        out lst_problemIndex);

                    if (lst_problemIndex.Count > 0)
                    {
                        // Both pick modes failed: one more colour.
                        numberOfColor += 1;
                        tab_finalColor = MultipleTrys(
                            FF,
                            seed,
                            numberOfColor,
                            nextColorNotRandom,
                            maxTrys,
                            out lst_problemIndex);


                        if (lst_problemIndex.Count > 0)
                        {
                            tab_finalColor = MultipleTrys(
                            FF,
                            seed,
                            numberOfColor,
                            !nextColorNotRandom,
                            maxTrys,
                            out lst_problemIndex);


                            if (lst_problemIndex.Count > 0)
                            {
                                // Two colours above the request; after this pair the last result
                                // is kept whether or not problem faces remain.
                                numberOfColor += 1;
                                tab_finalColor = MultipleTrys(
                                    FF,
                                    seed,
                                    numberOfColor,
                                    nextColorNotRandom,
                                    maxTrys,
                                    out lst_problemIndex);


                                if (lst_problemIndex.Count > 0)
                                {
                                    tab_finalColor = MultipleTrys(
                                        FF,
                                        seed,
                                        numberOfColor,
                                        !nextColorNotRandom,
                                        maxTrys,
                                        out lst_problemIndex);
                                }
                            }
                            else
                            {
                                // Reached when the flipped mode succeeded; the pair runs again
                                // with the same settings and seeds, so it repeats the earlier
                                // results and ends on the successful one.
                                tab_finalColor = MultipleTrys(
                                FF,
                                seed,
                                numberOfColor,
                                nextColorNotRandom,
                                maxTrys,
                                out lst_problemIndex);


                                if (lst_problemIndex.Count > 0)
                                {
                                    tab_finalColor = MultipleTrys(
                                        FF,
                                        seed,
                                        numberOfColor,
                                        !nextColorNotRandom,
                                        maxTrys,
                                        out lst_problemIndex);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Reached when the flipped mode succeeded at the requested count; the pair
                        // runs again with the same seeds and ends on that same result.
                        tab_finalColor = MultipleTrys(
                                FF,
                                seed,
                                numberOfColor,
                                nextColorNotRandom,
                                maxTrys,
                                out lst_problemIndex);


                        if (lst_problemIndex.Count > 0)
                        {
                            tab_finalColor = MultipleTrys(
                                FF,
                                seed,
                                numberOfColor,
                                !nextColorNotRandom,
                                maxTrys,
                                out lst_problemIndex);
                        }
                    }
                }
                #endregion
            }
            else
            {
                #region Manual
                // Manual mode: one run of at most 50000 colouring steps, with no retry.
                int count = 50000;
                tab_finalColor = ColorizeFaces(FF, seed, numberOfColor, nextColorNotRandom, count, out lst_problemIndex);
                #endregion

            }

            // Counts the distinct values in the final colouring. The placeholder numberOfColor,
            // left on problem faces and faces never reached, is not negative, so it is counted
            // too.
            foreach (int i in tab_finalColor)
                if (i >= 0) indexFound.Add(i);

            watch.Stop();
            info += "\n" + "Elapsed time" + watch.ElapsedMilliseconds.ToString();

            colorIndex = tab_finalColor.ToList();
            numberOfColorUsed = indexFound.Count;
            facesWithProblem = lst_problemIndex;
            return info;
        }

        static int[] MultipleTrys(
            DataTree<int> FF,
            int seed,
            int numberOfColor,
            bool nextColorNotRandom,
            int maxTrys,
            out List<int> facesWithProblem)
        {
            // Reruns ColorizeFaces with seeds seed + 1, seed + 2, ... until a run leaves no
            // problem faces or maxTrys runs are done; one run is always made. It gives up at once
            // when more than a tenth of the faces are problems. Example: 200 faces with 25
            // problems give 0.125 > 0.1, so that colouring is returned.
            int count = 0;
            int[] colorIndex;
            do
            {
                count++;
                colorIndex = ColorizeFaces(FF, seed + count, numberOfColor, nextColorNotRandom, 50000, out facesWithProblem);
                if ((double)facesWithProblem.Count / FF.BranchCount > 0.1)
                    count = maxTrys;
            }
            while (facesWithProblem.Count > 0 && count < maxTrys);

            return colorIndex;
        }

        static int[] ColorizeFaces(
            DataTree<int> FF,
            int seed,
            int numberOfColor,
            bool notRand,
            int maxTrys,
            out List<int> facesWithProblem)
        {
            #region Settings
            // Greedy colouring from a random start face: a frontier of reached, uncoloured faces
            // is kept, the face GetMaxNeigbourFace picks is coloured, its uncoloured neighbours
            // join the frontier, and the loop runs until the frontier is empty or maxTrys steps
            // are done. Faces not connected to the start face are never reached and keep the
            // placeholder without being listed as problems.
            if (numberOfColor < 1)
                numberOfColor = 1;

            // Face i is FF's i-th branch, read by position.
            int numberOfFaces = FF.BranchCount;
            Random rand = new Random(seed);

            bool[] isFaceUsed = new bool[numberOfFaces];
            List<int> faceToColor = new List<int>();
            int[] faceColorIndex = new int[numberOfFaces];
            bool[] isFaceColored = new bool[numberOfFaces];
            facesWithProblem = new List<int>();

            // Each face starts with the values 0 to numberOfColor, one more than the colour count,
            // the extra value being the one also used as the placeholder; ColorizeFace treats a
            // face with fewer than two values left as a problem.
            List<HashSet<int>> face_availablecolours = FF.Branches
                .Select(x => new HashSet<int>(Enumerable.Range(0, numberOfColor + 1))).ToList();

            // Starts as each face's neighbour count and drops by one whenever a neighbour is
            // coloured.
            int[] notColoredAdjacentFaces = FF.Branches
                .Select(f => f.Count).ToArray();

            for (int i = 0; i < numberOfFaces; i++)
            {
                isFaceColored[i] = false;
                isFaceUsed[i] = false;
                faceColorIndex[i] = numberOfColor; //outside hash color is color + 1
            }
            #endregion

            #region Start
            int testCount = 0;
            // The seed fixes the start face and every random pick, so equal inputs and seeds give
            // equal colourings.
            faceToColor.Add(rand.Next(numberOfFaces));

            do
            {
                int faceToPaint = GetMaxNeigbourFace(
                    faceToColor,
                    FF,
                    isFaceColored,
                    faceColorIndex,
                    numberOfColor,
                    face_availablecolours,
                    notColoredAdjacentFaces);

                isFaceUsed[faceToPaint] = true;
                ColorizeFace(
                    faceToPaint,
                    FF,
                    isFaceColored,
                    faceColorIndex,
                    rand,
                    testCount,
                    numberOfColor,
                    notRand,
                    facesWithProblem,
                    face_availablecolours,
                    notColoredAdjacentFaces,
                    ref isFaceUsed,
                    faceToColor);
                // Removes the painted face from the frontier, searching from the end.
                for (int i = faceToColor.Count - 1; i >= 0; i--)
                    if (faceToColor[i] == faceToPaint)
                        faceToColor.RemoveAt(i);

                // testCount counts colouring steps, so maxTrys here limits steps, not attempts.
                testCount++;
            }
            while (faceToColor.Count > 0 && testCount < maxTrys);
            #endregion

            #region Output
            return faceColorIndex;
            #endregion

        }

        static int GetMaxNeigbourFace(List<int> notColoredFaces, DataTree<int> FF, bool[] isFacePainted, int[] faceColorIndex,
            int numberOfColor,
            List<HashSet<int>> face_availablecolours,
            int[] notColoredAdjacentFaces)
        {
            // Scores each frontier face by how many values its set has lost, (numberOfColor + 1) -
            // remaining. A face with two values left gets a bonus of 12 minus its uncoloured
            // neighbours. Example with numberOfColor 4: such a face with two uncoloured neighbours
            // scores 3 - 2 + 12 = 13, beating any plain score, which is at most 5. Ties keep the
            // earlier frontier face, and scores of 0 or less never replace the default first
            // entry, so the frontier must not be empty.
            int indexToRet = notColoredFaces[0];
            int max = 0;
            int currInd = 0;
            foreach (int idx in notColoredFaces)
            {
                int facecount = face_availablecolours[idx].Count;
                currInd = numberOfColor - facecount + 1;
                int uncolored_neighbors = notColoredAdjacentFaces[idx];

                if (currInd == numberOfColor - 1) currInd = currInd - uncolored_neighbors + 12;


                if (currInd > max)
                {
                    indexToRet = idx;
                    max = currInd;
                }
            }
            return indexToRet;
        }


        /// <summary>
        /// https://en.wikipedia.org/wiki/Brooks%27_theorem
        /// </summary>
        /// <param name="faceToPaint"></param>
        /// <param name="FF"></param>
        /// <param name="isFacePainted"></param>
        /// <param name="faceColorIndex"></param>
        /// <param name="rand"></param>
        /// <param name="testCount"></param>
        /// <param name="numberOfColor"></param>
        /// <param name="facesWithProblem"></param>
        /// <param name="notRand"></param>

        public static void ColorizeFace(
            int faceToPaint,
            DataTree<int> FF,
            bool[] isFacePainted,
            int[] faceColorIndex,
            Random rand,
            int testCount,
            int numberOfColor,
            bool notRand,
            List<int> facesWithProblem,
            List<HashSet<int>> face_availablecolours,
            int[] notColoredAdjacentFaces,
            ref bool[] isFaceAdded,
            List<int> notColoredFaces)
        {
            // Marks the face painted, picks a colour from its remaining set, and removes that
            // colour from each neighbour's set.
            isFacePainted[faceToPaint] = true;

            // Fewer than two values left: the face gets the placeholder and is listed as a
            // problem. It returns before touching its neighbours, so through this face they are
            // neither restricted nor queued.
            if (face_availablecolours[faceToPaint].Count < 2)
            {
                faceColorIndex[faceToPaint] = numberOfColor;
                facesWithProblem.Add(faceToPaint);
                return;
            }


            // With notRand set, the first value of the set in enumeration order is taken.
            int selectedColor = face_availablecolours[faceToPaint].First();

            if (notRand == false)
            {
                // rand.Next(Count - 1) gives a position from 0 to Count - 2, so the value in the
                // last enumeration position is never picked. Example: with 4 values left,
                // positions 0 to 2 are possible.
                int nextIndex = rand.Next(face_availablecolours[faceToPaint].Count - 1);
                selectedColor = face_availablecolours[faceToPaint].ElementAt(nextIndex);
            }


            faceColorIndex[faceToPaint] = selectedColor;
            foreach (int neighbourFaceIndex in FF.Branch(faceToPaint))
            {
                // Neighbour indices at or above the branch count are skipped, since every per-face
                // array is sized by it.
                if (neighbourFaceIndex < face_availablecolours.Count)
                {
                    face_availablecolours[neighbourFaceIndex].Remove(selectedColor);
                    // Decremented for every neighbour in range, painted or not.
                    notColoredAdjacentFaces[neighbourFaceIndex]--;
                    if (!isFacePainted[neighbourFaceIndex])
                    {
                        // isFaceAdded is the caller's isFaceUsed array, so each face joins the
                        // frontier at most once, and a face listed as its own neighbour is not
                        // queued.
                        if (!isFaceAdded[neighbourFaceIndex] && neighbourFaceIndex != faceToPaint)
                        {
                            notColoredFaces.Add(neighbourFaceIndex);
                            isFaceAdded[neighbourFaceIndex] = true;
                        }
                    }
                }
            }

        }
        #endregion
    }
}
