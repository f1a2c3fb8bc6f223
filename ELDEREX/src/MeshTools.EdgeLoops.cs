/*
 * Splits a mesh into face clusters and traces edge loops on quad meshes. Clusters start as rings
 * of faces grown outward from seed faces, which are held in a data tree with one branch per
 * cluster. The growth routines append each face they claim to its branch in place, so callers read
 * the grown tree itself rather than a separate result. GetPuzzleClustersIndexes turns that grown
 * tree into one label per face and randomly trades faces across cluster borders, and
 * GetPuzzleClusters rebuilds one mesh per label. Helper routines map points and curves to vertex
 * and face indexes and build face-face and vertex-vertex adjacency sets. The edge-loop walkers go
 * out from one edge in both directions and join the two halves into a polyline, together with the
 * edges crossed.
 */
using Grasshopper;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using static ELDEREX.Point3dTools;

namespace ELDEREX
{
    public static partial class MeshTools
    {
        #region Mesh2.0 Attempt

        /// <summary>
        /// Converts Grasshopper point seeds into a tree of seed face indexes with
        /// GetSeedFacesAsDataTree, then defers to the tree overload with every other argument
        /// unchanged.
        /// </summary>
        public static int[] GetPuzzleClustersIndexes(Mesh mesh, Grasshopper.Kernel.Data.GH_Structure<GH_Point> gh_Points, int seed, int limit, int runs, int maxValue, bool acceptBorder)
        {
            return GetPuzzleClustersIndexes(mesh, GetSeedFacesAsDataTree(mesh, gh_Points), seed, limit, runs, maxValue, acceptBorder);
        }
        /// <summary>
        /// Returns one label per face. The label is the index of the seed branch whose growth
        /// claimed the face, later reshuffled along borders, or -1 for border faces removed when
        /// acceptBorder is set. All random choices come from one System.Random built from seed, so
        /// a fixed seed repeats the same sequence of draws.
        /// </summary>
        public static int[] GetPuzzleClustersIndexes(Mesh mesh, Grasshopper.DataTree<int> seedFaces, int seed, int limit, int runs, int maxValue, bool acceptBorder)
        {
            if (mesh == null)
                throw new Exception("ClusterMesh:GetPuzzleClustersIndexes Mesh mesh null");
            if (seedFaces == null)
                throw new Exception("ClusterMesh:GetPuzzleClustersIndexes DatatTree seedFaces null");

            Grasshopper.DataTree<Line> pathLines = new Grasshopper.DataTree<Line>();
            // Grows in place: each branch of seedFaces gains the faces it claims, for at most
            // limit rounds. After this call, a branch lists its seeds plus its grown region.
            GrowMeshFromDataTreeOfFaceSeeds(mesh, seedFaces, limit, ref pathLines);
            // Faces that no branch reached keep the array's default label 0.
            int[] clusterIndexesGuides = new int[mesh.Faces.Count];
            // Branch order gives the labels: faces of the first branch get 0, of the second 1, and
            // so on. A face index listed in several branches ends with the last one.
            for (int i = 0; i < seedFaces.BranchCount; i++)
            {
                // Every index in a branch must lie within the face range, or the assignment below
                // throws.
                foreach (int dataFaceIndex in seedFaces.Branch(i))
                    clusterIndexesGuides[dataFaceIndex] = i;
            }
            // Naked flags are computed once from the input mesh, and relabelling never changes
            // them.
            bool[] nakedFaceStatus = GetNakedFaceStatus(mesh);
            System.Random ra = new System.Random(seed);
            // Each run sweeps every topology edge once, so runs sets how many chances each border
            // has to move.
            for (int outerLoop = 0; outerLoop < runs; outerLoop++)
            {
                for (int i = 0; i < mesh.TopologyEdges.Count; i++)
                {
                    // An edge is tried only when the draw is below 2, a chance of 2 in maxValue.
                    // With maxValue 10, draws 0 and 1 qualify, so about 20% of edges per run; a
                    // positive maxValue of 2 or less tries every edge.
                    if (ra.Next(maxValue) < 2)
                    {
                        // Collects the faces whose label may change across this edge, filled by
                        // the interior or the border branch below.
                        List<int> frontAt = new List<int>();
                        int[] face_Shared = mesh.TopologyEdges.GetConnectedFaces(i);
                        // These are the edge's endpoints; the checks below skip them, so that only
                        // the face's other corners decide whether it may switch.
                        IndexPair fromTO = mesh.TopologyEdges.GetTopologyVertices(i);
                        // Explore Inner Faces / Quand Internal Face we check
                        if (face_Shared.Length == 2)
                        {
                            // Only an edge lying on a border between two labels can move anything.
                            if (clusterIndexesGuides[face_Shared[0]] != clusterIndexesGuides[face_Shared[1]])
                            {
                                for (int j = 0; j < face_Shared.Length; j++)
                                {
                                    int currentFace = face_Shared[j];
                                    int[] topoVertices = mesh.Faces.GetTopologicalVertices(currentFace);
                                    bool potentialFrontFace = true;
                                    // A face qualifies only if every face around each of its
                                    // corners off the edge already shares its label. Its label
                                    // then meets other labels only around this edge, so switching
                                    // it shifts the border by one face.
                                    foreach (int id in topoVertices)
                                    {
                                        if (id != fromTO.I && id != fromTO.J)
                                        {
                                            int[] currentVertexFaces = mesh.TopologyVertices.ConnectedFaces(id);
                                            // this line check that all faces are fill if a hole nercircle a edgeLoop inside the breadthFirst
                                            foreach (int vertexFace in currentVertexFaces)
                                                if (clusterIndexesGuides[vertexFace] != clusterIndexesGuides[currentFace])
                                                    potentialFrontFace = false;
                                        }
                                    }
                                    // Faces with a corner on a naked edge never move. A face is
                                    // also not pulled toward a neighbour labelled -1, so removed
                                    // border faces cannot spread inward.
                                    if (potentialFrontFace && nakedFaceStatus[currentFace] == false && clusterIndexesGuides[face_Shared[1 - j]] >= 0)
                                        frontAt.Add(currentFace);
                                }
                            }
                            if (frontAt.Count > 0)
                            {
                                // With two qualifying faces, a draw from ra picks which side gives
                                // way. The chosen face takes the label of the face across the
                                // edge.
                                int select = frontAt[0];
                                if (frontAt.Count == 2)
                                    select = frontAt[ra.Next(2)];
                                if (face_Shared[0] == select)
                                    clusterIndexesGuides[select] = clusterIndexesGuides[face_Shared[1]];
                                else
                                    clusterIndexesGuides[select] = clusterIndexesGuides[face_Shared[0]];
                            }
                        }
                        // A border edge has one face. With acceptBorder, that face is a candidate
                        // when the faces around its off-edge corners all share its label.
                        if (face_Shared.Length == 1 && acceptBorder)
                        {
                            int currentFace = face_Shared[0];
                            int[] topoVertices = mesh.Faces.GetTopologicalVertices(currentFace);
                            bool potentialFrontFace = true;
                            foreach (int id in topoVertices)
                            {
                                if (id != fromTO.I && id != fromTO.J)
                                {
                                    int[] currentVertexFaces = mesh.TopologyVertices.ConnectedFaces(id);
                                    // this line check that all faces are fill if a hole nercircle a edgeLoop inside the breadthFirst
                                    foreach (int vertexFace in currentVertexFaces)
                                        if (clusterIndexesGuides[vertexFace] != clusterIndexesGuides[currentFace])
                                            potentialFrontFace = false;
                                }
                            }
                            if (potentialFrontFace)
                                frontAt.Add(currentFace);
                        }
                        if (frontAt.Count > 0)
                        {
                            int select = frontAt[0];
                            if (frontAt.Count == 2)
                                select = frontAt[ra.Next(2)];
                            // With two faces, the chosen face takes its neighbour's label. A face
                            // on a border edge gets -1 instead, which GetPuzzleClusters skips, so
                            // that face leaves every cluster.
                            if (face_Shared.Length >= 2)
                            {
                                if (face_Shared[0] == select)
                                    clusterIndexesGuides[select] = clusterIndexesGuides[face_Shared[1]];
                                else
                                    clusterIndexesGuides[select] = clusterIndexesGuides[face_Shared[0]];
                            }
                            else
                                clusterIndexesGuides[select] = -1;
                        }
                    }
                }
            }
            // Labels are the only output; pass them to GetPuzzleClusters to build the meshes.
            return clusterIndexesGuides;
        }




        /// <summary>
        /// Samples numberOfRandomEdges topology edges, averages their lengths and divides the curve
        /// so points lie a quarter of that average apart, then snaps each point to a vertex.
        /// Example: an average of 2.0 and a curve length of 10 give 10 / 0.5 = 20 segments, which
        /// is 21 points on an open curve.
        /// </summary>
        public static List<int> GetVertexIndexesFromCurve(Mesh mesh, Curve curve, double maxDistance, int numberOfRandomEdges)
        {
            // The fixed seed 1 makes the sampled edges, and so the spacing, the same on every call
            // for the same mesh. An edge may be drawn more than once.
            Random random = new Random(1);
            double edgesLength = 0;
            for (int i = 0; i < numberOfRandomEdges; i++)
            {
                edgesLength += mesh.TopologyEdges.EdgeLine(random.Next(0, mesh.TopologyEdges.Count)).Length;
            }
            // numberOfRandomEdges must be positive; at zero this divides zero by zero.
            edgesLength /= numberOfRandomEdges;
            // At least one division is made, so a curve shorter than a quarter of an edge still
            // yields its end points.
            int divisionCount = Math.Max(1, (int)(curve.GetLength() / (edgesLength * 0.25)));
            curve.DivideByCount(divisionCount, true, out Point3d[] curvePoints);
            // Points that find no face within maxDistance are dropped, and repeats collapse to one
            // index.
            return GetVertexIndexesFromPoints(mesh, curvePoints, maxDistance);
        }

        /// <summary>
        /// Returns the distinct mesh vertex indexes closest to the given points.
        /// </summary>
        /// <param name="mesh"></param>
        /// <param name="lst_ptNearMesh"></param>
        /// <param name="maxDistance"></param>
        /// <returns></returns>
        public static List<int> GetVertexIndexesFromPoints(Mesh mesh, IEnumerable<Point3d> lst_ptNearMesh, double maxDistance)
        {
            // The set removes vertexes hit by several points; the list that results keeps the
            // set's order, not the order of the input points.
            HashSet<int> perimeterVertexIndexes = new HashSet<int>();

            foreach (var point in lst_ptNearMesh)
            {
                if (GetVertexIndexFromPoint(mesh, point, maxDistance, out int newIndex))
                {
                    perimeterVertexIndexes.Add(newIndex);
                }
            }

            return perimeterVertexIndexes.ToList();

        }
        /// <summary>
        /// Finds the vertex of the closest face that is nearest to the given point.
        /// </summary>
        /// <param name="mesh"></param>
        /// <param name="ptNearMesh"></param>
        /// <param name="maxDistance"></param>
        /// <param name="vertexIndex"></param>
        /// <returns></returns>

        public static bool GetVertexIndexFromPoint(Mesh mesh, Point3d ptNearMesh, double maxDistance, out int vertexIndex)
        {
            bool isFinished = false;
            vertexIndex = -1;

            // With maxDistance, ClosestMeshPoint returns null when nothing is in range; the
            // FaceIndex test below also rejects a result that has no face.
            MeshPoint meshPt = mesh.ClosestMeshPoint(ptNearMesh, maxDistance);

            if (meshPt != null && meshPt.FaceIndex >= 0)
            {
                double closestD = Double.MaxValue;
                Point3d currvtx = mesh.Vertices[mesh.Faces[meshPt.FaceIndex].A];

                // Any real distance beats Double.MaxValue, so corner A always sets vertexIndex
                // once a face is found.
                if (currvtx.DistanceTo(ptNearMesh) < closestD)
                {
                    vertexIndex = mesh.Faces[meshPt.FaceIndex].A;
                    closestD = currvtx.DistanceTo(ptNearMesh);
                }

                currvtx = mesh.Vertices[mesh.Faces[meshPt.FaceIndex].B];
                if (currvtx.DistanceTo(ptNearMesh) < closestD)
                {
                    vertexIndex = mesh.Faces[meshPt.FaceIndex].B;
                    closestD = currvtx.DistanceTo(ptNearMesh);
                }

                currvtx = mesh.Vertices[mesh.Faces[meshPt.FaceIndex].C];
                if (currvtx.DistanceTo(ptNearMesh) < closestD)
                {
                    vertexIndex = mesh.Faces[meshPt.FaceIndex].C;
                    closestD = currvtx.DistanceTo(ptNearMesh);
                }

                // On a triangle, D repeats C, and the strict less-than keeps C. Since this is the
                // last corner, closestD needs no update.
                currvtx = mesh.Vertices[mesh.Faces[meshPt.FaceIndex].D];
                if (currvtx.DistanceTo(ptNearMesh) < closestD)
                {
                    vertexIndex = mesh.Faces[meshPt.FaceIndex].D;
                }

                isFinished = true;
            }

            return isFinished;
        }
        /// <summary>
        /// Maps each point to the face holding its closest mesh point. Branch i of the input
        /// becomes path {i} whatever its original path, so branch order, not path names, decides
        /// cluster numbers. Points farther than limitDistance add nothing, which can leave a branch
        /// with no entries.
        /// </summary>
        public static Grasshopper.DataTree<int> GetFacesIndexFromPoints(Mesh mesh, Grasshopper.DataTree<Point3d> seedFacesPoints, double limitDistance)
        {
            Grasshopper.DataTree<int> seedFaces = new Grasshopper.DataTree<int>();
            for (int i = 0; i < seedFacesPoints.BranchCount; i++)
            {
                foreach (Point3d seedPoint in seedFacesPoints.Branch(i))
                {
                    MeshPoint meshPoint = mesh.ClosestMeshPoint(seedPoint, limitDistance);
                    if (meshPoint != null)
                        seedFaces.Add(meshPoint.FaceIndex, new Grasshopper.Kernel.Data.GH_Path(i));
                }
            }
            return seedFaces;
        }
        /// <summary>
        /// Groups face indexes by label into one tree path per label, skipping negative labels,
        /// then builds one mesh per branch with GetMeshFromIndice. A label with no faces creates no
        /// branch, so a mesh's list position need not equal its label. clusterIndexes should hold
        /// one entry per face of mesh.
        /// </summary>
        public static List<Mesh> GetPuzzleClusters(Mesh mesh, int[] clusterIndexes)
        {
            if (mesh == null)
                throw new Exception("ClusterMesh:GetPuzzleClusters Mesh mesh null");
            if (clusterIndexes == null)
                throw new Exception("ClusterMesh:GetPuzzleClustersIndexes clusterIndexes  null");

            Grasshopper.DataTree<int> tree = new Grasshopper.DataTree<int>();
            for (int i = 0; i < clusterIndexes.Length; i++)
                if (clusterIndexes[i] >= 0)
                    tree.Add(i, new Grasshopper.Kernel.Data.GH_Path(clusterIndexes[i]));

            List<Mesh> meshes = new List<Mesh>();
            for (int i = 0; i < tree.BranchCount; i++)
                meshes.Add(GetMeshFromIndice(mesh, tree.Branch(i)));
            return meshes;
        }

        #endregion

        #region Mesh star tools explorer

        /// <summary>
        /// Point-seeded form of the ten-round growth; points are matched to faces within a fixed
        /// distance of 1000 model units.
        /// </summary>
        public static List<Mesh> GrowMeshFromDataTreeOfFacePoints(Mesh mesh, Grasshopper.DataTree<Point3d> seedFacesPoints, ref Grasshopper.DataTree<Line> PathsTree)
        {
            Grasshopper.DataTree<int> seedFaces = GetFacesIndexFromPoints(mesh, seedFacesPoints, 1000);
            return GrowMeshFromDataTreeOfFaceSeeds(mesh, seedFaces, ref PathsTree);
        }
        /// <summary>
        /// This Function grow explore the topology of mesh with a breath-first explorer on all seedFaces, it create branches that
        /// could touch each other and outputs list of meshes
        /// </summary>
        /// <param name="mesh"></param>
        /// <param name="seedFaces"></param>
        /// <param name="PathsTree"></param>
        /// <returns></returns>
        public static List<Mesh> GrowMeshFromDataTreeOfFaceSeeds(Mesh mesh, Grasshopper.DataTree<int> seedFaces, ref Grasshopper.DataTree<Line> PathsTree)
        {
            // Paths are simplified first, and branches are then grown in place, so the caller's
            // tree is changed by this call.
            seedFaces.SimplifyPaths();
            bool[] completed = new bool[mesh.Faces.Count];
            for (int i = 0; i < completed.Length; i++)
                completed[i] = false;
            int totalCompleted = 0;
            List<int> fcolors = seedFaces.AllData();
            // Seeds start out claimed; indexes outside the face range are neither marked nor
            // counted.
            foreach (int i in fcolors)
            {
                if (i < completed.Length && i >= 0)
                {
                    completed[i] = true;
                    totalCompleted += 1;
                }
            }
            int numberOfLoops = 0;
            // Stops once every face is claimed or after 10 rounds, whichever comes first. Faces no
            // seed can reach stay unclaimed.
            while (totalCompleted < mesh.Faces.Count && numberOfLoops < 10)
            {
                numberOfLoops++;

                // Branches are visited in order, so within a round a lower-index branch claims
                // contested faces before a higher one.
                for (int i = 0; i < seedFaces.BranchCount; i++)
                {
                    List<int> seedFaceBranch = seedFaces.Branch(i);
                    // Only faces present when the round starts expand in it. Faces appended during
                    // the round wait for the next one, which keeps growth ring by ring.
                    int founbranchCount = seedFaceBranch.Count;

                    for (int j = 0; j < founbranchCount; j++)
                    {
                        int[] edgesForFace = mesh.TopologyEdges.GetEdgesForFace(seedFaceBranch[j]);
                        // An edge triggers growth only if some face on it is unclaimed. Then every
                        // unclaimed face around either endpoint of that edge is claimed, so growth
                        // reaches corner neighbours as well as edge neighbours.
                        foreach (int ei in edgesForFace)
                        {
                            int[] neighbourFaces = mesh.TopologyEdges.GetConnectedFaces(ei);
                            foreach (int ni in neighbourFaces)
                            {
                                if (completed[ni] == false)
                                {
                                    IndexPair topologyVertices = mesh.TopologyEdges.GetTopologyVertices(ei);
                                    int[] topologyVertexIndices = new int[] { topologyVertices.I, topologyVertices.J };
                                    foreach (int topologyIndice in topologyVertexIndices)
                                    {
                                        int[] topologyVerticesConnectedFaces = mesh.TopologyVertices.ConnectedFaces(topologyIndice);
                                        foreach (int faceTopoVert in topologyVerticesConnectedFaces)
                                        {
                                            if (completed[faceTopoVert] == false)
                                            {
                                                if (seedFaceBranch[j] != faceTopoVert)
                                                {
                                                    // Appending here updates the tree itself, since
                                                    // Branch returns the branch's own list.
                                                    seedFaceBranch.Add(faceTopoVert);
                                                    // Each segment joins the centre of the expanding
                                                    // face to the centre of the claimed face, under the
                                                    // branch's path.
                                                    PathsTree.Add(new Line(mesh.Faces.GetFaceCenter(seedFaceBranch[j]), mesh.Faces.GetFaceCenter(faceTopoVert)), new Grasshopper.Kernel.Data.GH_Path(i));
                                                }
                                                totalCompleted += 1;
                                                // Marking here stops any other branch or later edge
                                                // from claiming the same face; totalCompleted feeds
                                                // the stop test.
                                                completed[faceTopoVert] = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Builds one mesh per branch from its grown face list.
            List<Mesh> puzzleClusters = new List<Mesh>();
            for (int i = 0; i < seedFaces.BranchCount; i++)
                puzzleClusters.Add(GetMeshFromIndice(mesh, seedFaces.Branch(i)));
            return puzzleClusters;
        }
        #endregion

        #region Mesh tools and explorer
        /// <summary>
        /// Converts Grasshopper point seeds with GetSeedFacesAsDataTree and grows for at most
        /// limitRings rounds.
        /// </summary>
        public static List<Mesh> GrowMeshFromDataTreeOfPoints(Mesh mesh, Grasshopper.Kernel.Data.GH_Structure<GH_Point> seedFaces, int limitRings, ref Grasshopper.DataTree<Line> pathsTree)
        {
            Grasshopper.DataTree<int> seedFaceIndexes = GetSeedFacesAsDataTree(mesh, seedFaces);
            return GrowMeshFromDataTreeOfFaceSeeds(mesh, seedFaceIndexes, limitRings, ref pathsTree);
        }
        /// <summary>
        /// Same, with plain points matched to faces within 1000 model units by
        /// GetFacesIndexFromPoints.
        /// </summary>
        public static List<Mesh> GrowMeshFromDataTreeOfPoints(Mesh mesh, Grasshopper.DataTree<Point3d> seedFaces, int limitRings, ref Grasshopper.DataTree<Line> pathsTree)
        {
            Grasshopper.DataTree<int> seedFaceIndexes = GetFacesIndexFromPoints(mesh, seedFaces, 1000);
            return GrowMeshFromDataTreeOfFaceSeeds(mesh, seedFaceIndexes, limitRings, ref pathsTree);
        }

        /// <summary>
        /// This Function grow explore the topology of mesh with a breath-first explorer on all seedFaces
        /// For prune good results SeedFaces needs to be neighbours.
        /// it create branches that could touch each other and outputs list of meshes and heal mesh NED
        /// </summary>
        /// <param name="mesh"></param>
        /// <param name="seedFaces"></param>
        /// <param name="limitRings"></param>
        /// <param name="pathsTree"></param>
        /// <returns></returns>
        public static List<Mesh> GrowMeshFromDataTreeOfFaceSeeds(Mesh mesh, Grasshopper.DataTree<int> seedFaces, int limitRings, ref Grasshopper.DataTree<Line> pathsTree)
        {
            if (mesh == null)
                throw new Exception("ClusterMesh:GrowMeshFromDataTreeOfFaceSeeds Mesh mesh null");
            if (seedFaces == null)
                throw new Exception("ClusterMesh:GrowMeshFromDataTreeOfFaceSeeds seedFaces  null");

            seedFaces.SimplifyPaths();
            bool[] completed = new bool[mesh.Faces.Count];
            for (int i = 0; i < completed.Length; i++)
                completed[i] = false;
            int totalCompleted = 0;
            List<int> fcolors = seedFaces.AllData();
            foreach (int i in fcolors)
            {
                if (i < completed.Length && i >= 0)
                {
                    completed[i] = true;
                    totalCompleted += 1;
                }
            }
            int numberOfLoops = 0;
            // limitRings caps the rounds; for example, limitRings 3 lets each seed spread at most
            // three rings of corner neighbours.
            while (totalCompleted < mesh.Faces.Count && numberOfLoops < limitRings)
            {
                numberOfLoops++;

                for (int i = 0; i < seedFaces.BranchCount; i++)
                {
                    List<int> seedFaceBranch = seedFaces.Branch(i);
                    int founbranchCount = seedFaceBranch.Count;

                    for (int j = 0; j < founbranchCount; j++)
                    {
                        int[] edgesForFace = mesh.TopologyEdges.GetEdgesForFace(seedFaceBranch[j]);
                        foreach (int ei in edgesForFace)
                        {
                            int[] neighbourFaces = mesh.TopologyEdges.GetConnectedFaces(ei);
                            foreach (int ni in neighbourFaces)
                            {
                                if (completed[ni] == false)
                                {
                                    IndexPair topologyVertices = mesh.TopologyEdges.GetTopologyVertices(ei);
                                    int[] topologyVertexIndices = new int[] { topologyVertices.I, topologyVertices.J };
                                    foreach (int topologyIndice in topologyVertexIndices)
                                    {
                                        int[] topologyVerticesConnectedFaces = mesh.TopologyVertices.ConnectedFaces(topologyIndice);
                                        foreach (int faceTopoVert in topologyVerticesConnectedFaces)
                                        {
                                            if (completed[faceTopoVert] == false)
                                            {
                                                if (seedFaceBranch[j] != faceTopoVert)
                                                {
                                                    seedFaceBranch.Add(faceTopoVert);
                                                    Line line = new Line(mesh.Faces.GetFaceCenter(seedFaceBranch[j]), mesh.Faces.GetFaceCenter(faceTopoVert));
                                                    pathsTree.Add(line);
                                                }
                                                totalCompleted += 1;
                                                completed[faceTopoVert] = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            List<Mesh> puzzleClusters = new List<Mesh>();
            for (int i = 0; i < seedFaces.BranchCount; i++)
            {
                Mesh puzzleCluster = GetMeshFromIndice(mesh, seedFaces.Branch(i));
                puzzleCluster = HealMesh(puzzleCluster);
                // Culls the vertexes that the cluster's faces no longer use, before orienting.
                puzzleCluster.Vertices.CullUnused();
                // The tolerance given to OrientMesh is 1% of the cluster's bounding-box diagonal,
                // for example 0.5 for a diagonal of 50.
                OrientMesh(mesh, ref puzzleCluster, puzzleCluster.GetBoundingBox(false).Diagonal.Length / 100);
                puzzleClusters.Add(puzzleCluster);
            }
            return puzzleClusters;
        }

        /// <summary>
        /// returns a list of booleans from naked or not faces
        /// </summary>
        /// <param name="mesh"></param>
        /// <returns></returns>
        public static bool[] GetNakedFaceStatus(Mesh mesh)
        {
            bool[] nakedVertexStatus = mesh.GetNakedEdgePointStatus();
            bool[] nakedFaceStatus = new bool[mesh.Faces.Count];
            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                nakedFaceStatus[i] = false;
                MeshFace currentFace = mesh.Faces[i];
                if (nakedVertexStatus[currentFace.A])
                    nakedFaceStatus[i] = true;
                if (nakedVertexStatus[currentFace.B])
                    nakedFaceStatus[i] = true;
                if (nakedVertexStatus[currentFace.C])
                    nakedFaceStatus[i] = true;
                // For triangles, D repeats C, so this test repeats the one before.
                if (nakedVertexStatus[currentFace.D])
                    nakedFaceStatus[i] = true;
            }
            return nakedFaceStatus;
        }

        /// <summary>
        /// Gives each face the set of other faces sharing at least one topology vertex with it,
        /// edge neighbours and corner-only neighbours alike. It pairs every two faces around each
        /// vertex, and the sets absorb pairs met again at a second shared vertex.
        /// </summary>
        public static HashSet<int>[] MeshFaceFaceMooreNeighborhood(Mesh mesh)
        {
            HashSet<int>[] comp = new HashSet<int>[mesh.Faces.Count];
            for (int i = 0; i < mesh.Faces.Count; i++)
                comp[i] = new HashSet<int>();

            for (int i = 0; i < mesh.TopologyVertices.Count; i++)
            {
                int[] face = mesh.TopologyVertices.ConnectedFaces(i);
                if (face != null && face.Length > 1)
                {
                    for (int j = 0; j < face.Length - 1; j++)
                    {
                        for (int k = j + 1; k < face.Length; k++)
                        {
                            comp[face[j]].Add(face[k]);
                            comp[face[k]].Add(face[j]);
                        }
                    }
                }
            }
            return comp;
        }

        /// <summary>
        /// Same shape, but two faces are neighbours only when they share a topology edge. Naked
        /// edges, with one face, add no pair.
        /// </summary>
        public static HashSet<int>[] MeshFaceFaceVonNeumannNeighborhood(Mesh mesh)
        {
            HashSet<int>[] comp = new HashSet<int>[mesh.Faces.Count];
            for (int i = 0; i < mesh.Faces.Count; i++)
                comp[i] = new HashSet<int>();

            for (int i = 0; i < mesh.TopologyEdges.Count; i++)
            {
                int[] face = mesh.TopologyEdges.GetConnectedFaces(i);
                if (face != null && face.Length > 1)
                {
                    for (int j = 0; j < face.Length - 1; j++)
                    {
                        for (int k = j + 1; k < face.Length; k++)
                        {
                            comp[face[j]].Add(face[k]);
                            comp[face[k]].Add(face[j]);
                        }
                    }
                }
            }
            return comp;
        }

        /// <summary>
        /// Builds adjacency by mesh vertex index, not topology vertex, so unwelded copies at one
        /// position stay unconnected. Triangles (D equal to C) link all three pairs; quads link
        /// only their four sides, never the diagonals.
        /// </summary>
        public static HashSet<int>[] MeshVertexVertexConnexion(Mesh mesh)
        {
            HashSet<int>[] comp = new HashSet<int>[mesh.Vertices.Count];
            for (int i = 0; i < mesh.Vertices.Count; i++)
                comp[i] = new HashSet<int>();

            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                if (mesh.Faces[i].D == mesh.Faces[i].C)
                {
                    comp[mesh.Faces[i].A].Add(mesh.Faces[i].B);
                    comp[mesh.Faces[i].A].Add(mesh.Faces[i].C);
                    comp[mesh.Faces[i].B].Add(mesh.Faces[i].C);
                    comp[mesh.Faces[i].B].Add(mesh.Faces[i].A);
                    comp[mesh.Faces[i].C].Add(mesh.Faces[i].A);
                    comp[mesh.Faces[i].C].Add(mesh.Faces[i].B);
                }
                else
                {
                    comp[mesh.Faces[i].A].Add(mesh.Faces[i].B);
                    comp[mesh.Faces[i].B].Add(mesh.Faces[i].C);
                    comp[mesh.Faces[i].C].Add(mesh.Faces[i].D);
                    comp[mesh.Faces[i].D].Add(mesh.Faces[i].A);
                    comp[mesh.Faces[i].B].Add(mesh.Faces[i].A);
                    comp[mesh.Faces[i].C].Add(mesh.Faces[i].B);
                    comp[mesh.Faces[i].D].Add(mesh.Faces[i].C);
                    comp[mesh.Faces[i].A].Add(mesh.Faces[i].D);
                }
            }
            return comp;
        }
        /// <summary>
        /// Turns the sets from MeshVertexVertexConnexion into arrays, indexed by mesh vertex.
        /// </summary>
        public static int[][] MeshVertexConnectedVertices(Mesh mesh)
        {
            int[][] computed = new int[mesh.Vertices.Count][];
            HashSet<int>[] comp = MeshVertexVertexConnexion(mesh);
            for (int i = 0; i < mesh.Vertices.Count; i++)
                computed[i] = comp[i].ToArray();
            return computed;
        }

        /// <summary>
        /// Reorders edges, given as parallel from/to lists, into a walk outward from the first
        /// edge, flipping edges so that newFrom holds the end already reached. ends is a queue of
        /// open endpoints: an edge touching ends[0] is taken and its far end queued, and when no
        /// edge is left there, ends[0] is dropped. Example: (1,2),(3,2),(4,1) gives from [1,1,2]
        /// and to [2,4,3]. Edges not connected to the first are left out, and the input needs at
        /// least one edge.
        /// </summary>
        private static void SortPathTopology(List<int> intFrom, List<int> intTo, out List<int> newFrom, out List<int> newTo)
        {
            List<int> oldFrom = new List<int>(intFrom);
            List<int> oldTo = new List<int>(intTo);
            newFrom = new List<int>() { intFrom[0] };
            newTo = new List<int>() { intTo[0] };

            List<int> ends = new List<int>() { intFrom[0], intTo[0] };
            oldFrom.RemoveAt(0);
            oldTo.RemoveAt(0);

            int safe = 0;
            // Each pass either consumes an edge or drops an end; the 100000 cap bounds the loop
            // regardless.
            while (ends.Count > 0 && safe < 100000)
            {
                safe++;
                int index = -1;
                if (SearchEndInList(oldFrom, oldTo, ends[0], ref index))
                {
                    if (ends[0] == oldFrom[index])
                    {
                        ends.Add(oldTo[index]);
                        newFrom.Add(oldFrom[index]);
                        newTo.Add(oldTo[index]);
                    }
                    else
                    {
                        ends.Add(oldFrom[index]);
                        newFrom.Add(oldTo[index]);
                        newTo.Add(oldFrom[index]);
                    }
                    oldFrom.RemoveAt(index);
                    oldTo.RemoveAt(index);
                }
                else
                    ends.RemoveAt(0);
            }
        }

        /// <summary>
        /// Returns true with index set to the first position whose from or to value equals ends.
        /// Returns false and leaves index unchanged when there is none.
        /// </summary>
        public static bool SearchEndInList(List<int> intFrom, List<int> intTo, int ends, ref int index)
        {
            bool echec = false;
            for (int i = 0; i < intFrom.Count; i++)
            {
                if (intFrom[i] == ends)
                {
                    index = i;
                    echec = true;
                    break;
                }
                else if (intTo[i] == ends)
                {
                    index = i;
                    echec = true;
                    break;
                }
            }
            return echec;
        }

        /// <summary>
        /// Returns true when the normals of triangles (A1,B1,C1) and (A2,B2,C2), taken as cross
        /// products of their sides from A, have a positive dot product. Perpendicular or degenerate
        /// triangles give false. Indexes are mesh vertex indexes.
        /// </summary>
        private static bool TestFacesDirection(Mesh m, int A1, int B1, int C1, int A2, int B2, int C2)
        {
            bool directionState = false;
            Rhino.Geometry.Vector3d n1 = Vector3d.CrossProduct(
                    new Vector3d(m.Vertices[B1] - m.Vertices[A1]),
                    new Vector3d(m.Vertices[C1] - m.Vertices[A1])
                );
            Vector3d n2 = Vector3d.CrossProduct(
               new Vector3d(m.Vertices[B2] - m.Vertices[A2]),
               new Vector3d(m.Vertices[C2] - m.Vertices[A2])
               );
            if ((n1 * n2) > 0)
                directionState = true;
            return directionState;
        }
        #endregion

        #region EdgeLoops
        /// <summary>
        /// Edge Loop operation exploring only quads with [-2 valence] degraded edgeloop only a -2
        /// but some could be -1-dual Quads or -1-1 edge mesh 'n'gon display mode
        /// </summary>
        /// <param name="mesh"></param>
        /// <param name="firstEdgeIndex"></param>
        /// <param name="nMax"></param>
        /// <param name="stopAtSelfIntersection"></param>
        /// <returns></returns>
        public static Tuple<Polyline, List<int>> EdgeLoopOnQuads(Mesh mesh, int firstEdgeIndex, int nMax, bool stopAtSelfIntersection)
        {
            List<Point3d> onPoint3ds = new List<Point3d>();
            List<int> visitedTopologyEdgeIndexes = new List<int>();

            if (firstEdgeIndex >= 0 && firstEdgeIndex < mesh.TopologyEdges.Count)
            {
                //True means the VertexIndex has already be visited
                bool[] visitedVertexIndexes = new bool[mesh.TopologyVertices.Count];
                //True means the EdgeIndex has already be visited
                bool[] visitedEdgeIndexes = new bool[mesh.TopologyEdges.Count];

                //Initialisation of the first edges
                IndexPair indexPair = mesh.TopologyEdges.GetTopologyVertices(firstEdgeIndex);
                int
                    iVertexA = indexPair.I,
                    iVertexB = indexPair.J,
                    iVertexZ = iVertexA;

                // Both directions share these flags, so the second walk cannot retrace the first.
                // After a closed loop, its very first step meets a used edge and stops.
                visitedEdgeIndexes[firstEdgeIndex] = true;
                visitedVertexIndexes[iVertexZ] = true;
                visitedVertexIndexes[iVertexB] = true;

                onPoint3ds.Add(mesh.TopologyVertices[iVertexA]);
                onPoint3ds.Add(mesh.TopologyVertices[iVertexB]);
                visitedTopologyEdgeIndexes.Add(firstEdgeIndex);

                int
                    iEdge, iVertexN = -1;//N is for Next
                int safeCounter = 1;
                //Go through all sides CCW
                do
                {
                    iVertexN = NextTopologyEdgeIndexForQuads(mesh, iVertexZ, iVertexB);
                    if (iVertexN >= 0)
                    {
                        iVertexZ = iVertexB;
                        iVertexB = iVertexN;
                        iEdge = mesh.TopologyEdges.GetEdgeIndex(iVertexZ, iVertexB);

                        //avoid loop
                        if (!visitedEdgeIndexes[iEdge])
                        {
                            onPoint3ds.Add((Point3d)mesh.TopologyVertices[iVertexB]);
                            visitedTopologyEdgeIndexes.Add(iEdge);

                            // The vertex is already added at this point, so a self-intersecting
                            // walk ends on the repeated vertex.
                            if (stopAtSelfIntersection && visitedVertexIndexes[iVertexN])
                            {
                                iVertexN = -1;
                            }

                            visitedVertexIndexes[iVertexB] = true;
                            visitedEdgeIndexes[iEdge] = true;
                        }
                        else
                        {
                            iVertexN = -1;
                        }
                    }
                    // safeCounter is shared by both directions. With nMax 5, the first direction
                    // takes at most 4 steps and leaves the counter at 5, yet the second still
                    // takes one step, since do-while tests after the body.
                    safeCounter++;
                }
                while (safeCounter < nMax && iVertexN >= 0 && iVertexN != iVertexA);

                //Initialisation for the other direction : B to A
                List<Point3d> onPoint3ds2 = new List<Point3d>();
                List<int> visitedTopologyEdgeIndexes2 = new List<int>();

                iVertexA = indexPair.J;
                iVertexB = indexPair.I;
                iVertexZ = iVertexA;

                onPoint3ds2.Add(mesh.TopologyVertices[iVertexB]);

                //Go through all sides CCW
                iVertexN = -1;
                do
                {

                    iVertexN = NextTopologyEdgeIndexForQuads(mesh, iVertexZ, iVertexB);
                    if (iVertexN >= 0)
                    {
                        iVertexZ = iVertexB;
                        iVertexB = iVertexN;
                        iEdge = mesh.TopologyEdges.GetEdgeIndex(iVertexZ, iVertexB);

                        //avoid loop
                        if (!visitedEdgeIndexes[iEdge])
                        {
                            onPoint3ds2.Add((Point3d)mesh.TopologyVertices[iVertexB]);
                            visitedTopologyEdgeIndexes2.Add(iEdge);

                            if (stopAtSelfIntersection && visitedVertexIndexes[iVertexN])
                            {
                                iVertexN = -1;
                            }

                            visitedVertexIndexes[iVertexB] = true;
                            visitedEdgeIndexes[iEdge] = true;
                        }
                        else
                        {
                            iVertexN = -1;
                        }
                    }
                    safeCounter++;
                }
                while (safeCounter < nMax && iVertexN >= 0 && iVertexN != iVertexA);

                //reverse and combine lists: Suppress sequence vertexIndexes = -1 * vertexIndexes1 + vertexIndexes
                onPoint3ds2.Reverse();
                visitedTopologyEdgeIndexes2.Reverse();
                onPoint3ds2.AddRange(onPoint3ds);
                visitedTopologyEdgeIndexes2.AddRange(visitedTopologyEdgeIndexes);

                onPoint3ds = onPoint3ds2;
                visitedTopologyEdgeIndexes = visitedTopologyEdgeIndexes2;

                //supress "same vertex position" points
                return new Tuple<Polyline, List<int>>(new Polyline(Point3dTools.SuppressClosePoints(onPoint3ds, 0.000001)), visitedTopologyEdgeIndexes);
            }
            else
                return null;
        }

        /// <summary>
        /// Finds the continuation of edge before-to-last across vertex last. It gathers every edge
        /// of the faces on the incoming edge and keeps the edges at last that belong to none of
        /// them; exactly one survivor gives the next vertex, and zero or several give -1. At an
        /// interior valence-4 quad vertex, the incoming edge and both side edges belong to those
        /// faces, leaving the edge straight ahead. At an interior vertex of valence 3 or 5, zero or
        /// two survive, so the loop ends there.
        /// </summary>
        public static int NextTopologyEdgeIndexForQuads(Mesh mesh, int beforeTopologyVertexIndex, int lastTopologyVertexIndex)
        {
            // Designed for meshes with 2 x 2 edges valence in grid pattern //
            // Brut design, not taking in considerations differents cases of valence value or grid pattern

            int[] topologyEdgeIndexes = mesh.TopologyVertices.ConnectedEdges(lastTopologyVertexIndex);
            // before and last must share an edge; the walkers always pass the two ends of the edge
            // just taken.
            int edgeBefore = mesh.TopologyEdges.GetEdgeIndex(beforeTopologyVertexIndex, lastTopologyVertexIndex);

            int[] leftFaceIndex = mesh.TopologyEdges.GetConnectedFaces(edgeBefore);

            HashSet<int> leftFaceTopoEdges = new HashSet<int>();
            foreach (int leftFaceTopoEdgeIndex in leftFaceIndex)
            {
                foreach (int leftFaceTopoEdge in mesh.TopologyEdges.GetEdgesForFace(leftFaceTopoEdgeIndex))
                {
                    leftFaceTopoEdges.Add(leftFaceTopoEdge);
                }
            }
            int nextTopologyVertexIndex = -1;
            List<int> ledges = new List<int>();
            foreach (int ei in topologyEdgeIndexes)
            {
                if (!leftFaceTopoEdges.Contains(ei))
                {
                    ledges.Add(ei);
                }
            }
            if (ledges.Count == 1)
            {
                IndexPair topoPair = mesh.TopologyEdges.GetTopologyVertices(ledges[0]);
                nextTopologyVertexIndex = topoPair.I;
                if (nextTopologyVertexIndex == lastTopologyVertexIndex)
                    nextTopologyVertexIndex = topoPair.J;
            }
            return nextTopologyVertexIndex;
        }

        /// <summary>
        /// At a vertex with exactly four neighbours, returns the neighbour whose outgoing direction
        /// makes the smallest angle with the incoming direction, else -1. On a straight grid row,
        /// the neighbour straight ahead scores 0, the side ones about 90 degrees and the vertex
        /// just left 180 degrees.
        /// </summary>
        public static int NextTopologyEdgeIndexForQuadsObsolete(Mesh mesh, int beforeTopologyVertexIndex, int lastTopologyVertexIndex)
        {
            // Works for regular "grid pattern" quad meshes only
            Vector3d incomingDirection = mesh.TopologyVertices[lastTopologyVertexIndex] - mesh.TopologyVertices[beforeTopologyVertexIndex];

            int[] neighbourTopologyVertexIndexes = mesh.TopologyVertices.ConnectedTopologyVertices(lastTopologyVertexIndex);

            int nextTopologyVertexIndex = -1;
            double smallestAngle = double.MaxValue;

            // only vertices with 4 connections are handled
            if (neighbourTopologyVertexIndexes.Length == 4)
            {
                foreach (int neighbourIndex in neighbourTopologyVertexIndexes)
                {
                    if (neighbourIndex != lastTopologyVertexIndex)
                    {
                        Vector3d outgoingDirection = mesh.TopologyVertices[neighbourIndex] - mesh.TopologyVertices[lastTopologyVertexIndex];
                        double angle = Vector3d.VectorAngle(outgoingDirection, incomingDirection);
                        if (angle < smallestAngle)
                        {
                            smallestAngle = angle;
                            nextTopologyVertexIndex = neighbourIndex;
                        }
                    }
                }
            }
            return nextTopologyVertexIndex;
        }
        #endregion

        #region EdgeLoops Obsolete awaiting to be tested over
        /// <summary>
        /// Edge Loop operation following the next edge within an angle limit.
        /// </summary>
        /// <param name="mesh"></param>
        /// <param name="firstEdgeIndex"></param>
        /// <param name="angleLimitDegree"></param>
        /// <param name="nMax"></param>
        /// <param name="stopAtSelfIntersection"></param>
        /// <returns></returns>
        [Obsolete("This function is better think as void break, function does'nt return the same results according tests passed", false)]
        public static Tuple<Polyline, List<int>> EdgeLoop(Mesh mesh, int firstEdgeIndex, double angleLimitDegree, int nMax, bool stopAtSelfIntersection)
        {
            List<Point3d> p3ds = new List<Point3d>();
            List<int> edgeIndexes = new List<int>();

            if (firstEdgeIndex >= 0 && firstEdgeIndex < mesh.TopologyEdges.Count)
            {
                //True means the VertexIndex has already be visited
                bool[] vertexIndexes = new bool[mesh.TopologyVertices.Count];
                //True means the EdgeIndex has already be visited
                bool[] visitedEdgeIndexes = new bool[mesh.TopologyEdges.Count];
                //Angle to raw quads and don't take in the other potential if existing
                double maxAngleRadian = angleLimitDegree * Math.PI / 180;

                //Initialisation of the first edges
                IndexPair indexPair = mesh.TopologyEdges.GetTopologyVertices(firstEdgeIndex);
                int
                    iVertexA = indexPair.I,
                    iVertexB = indexPair.J,
                    iVertexZ = iVertexA;

                visitedEdgeIndexes[firstEdgeIndex] = true;
                vertexIndexes[iVertexZ] = true;
                vertexIndexes[iVertexB] = true;

                p3ds.Add(mesh.TopologyVertices[iVertexA]);
                p3ds.Add(mesh.TopologyVertices[iVertexB]);
                edgeIndexes.Add(firstEdgeIndex);

                int
                    iEdge, iVertexN = -1;//N is for Next
                int safeCounter = 1;
                //Go through all sides CCW
                do
                {
                    iVertexN = NextTopologyEdgeIndex(mesh, iVertexZ, iVertexB, maxAngleRadian);
                    if (iVertexN >= 0)
                    {
                        iVertexZ = iVertexB;
                        iVertexB = iVertexN;
                        iEdge = mesh.TopologyEdges.GetEdgeIndex(iVertexZ, iVertexB);

                        //avoid loop
                        if (!visitedEdgeIndexes[iEdge])
                        {
                            p3ds.Add((Point3d)mesh.TopologyVertices[iVertexB]);
                            edgeIndexes.Add(iEdge);

                            if (stopAtSelfIntersection && vertexIndexes[iVertexN])
                            {
                                iVertexN = -1;
                            }

                            vertexIndexes[iVertexB] = true;
                            visitedEdgeIndexes[iEdge] = true;
                        }
                        else
                        {
                            iVertexN = -1;
                        }
                    }
                    safeCounter++;
                }
                while (safeCounter < nMax && iVertexN >= 0 && iVertexN != iVertexA);





                //Initialisation for the other direction : B to A
                List<Point3d> p3dList2 = new List<Point3d>();
                List<int> iEdgeList2 = new List<int>();

                // Swapping the ends makes this walk continue beyond I, away from the first one.
                iVertexA = indexPair.J;
                iVertexB = indexPair.I;
                iVertexZ = iVertexA;

                p3dList2.Add(mesh.TopologyVertices[iVertexB]);

                //Go through all sides CCW
                iVertexN = -1;
                do
                {

                    iVertexN = NextTopologyEdgeIndex(mesh, iVertexZ, iVertexB, maxAngleRadian);
                    if (iVertexN >= 0)
                    {
                        iVertexZ = iVertexB;
                        iVertexB = iVertexN;
                        iEdge = mesh.TopologyEdges.GetEdgeIndex(iVertexZ, iVertexB);

                        //avoid loop
                        if (!visitedEdgeIndexes[iEdge])
                        {
                            p3dList2.Add((Point3d)mesh.TopologyVertices[iVertexB]);
                            iEdgeList2.Add(iEdge);

                            if (stopAtSelfIntersection && vertexIndexes[iVertexN])
                            {
                                iVertexN = -1;
                            }

                            vertexIndexes[iVertexB] = true;
                            visitedEdgeIndexes[iEdge] = true;
                        }
                        else
                        {
                            iVertexN = -1;
                        }
                    }
                    safeCounter++;
                }
                while (safeCounter < nMax && iVertexN >= 0 && iVertexN != iVertexA);

                //reverse and combine lists: Suppress sequence vertexIndexes = -1 * vertexIndexes1 + vertexIndexes
                p3dList2.Reverse();
                iEdgeList2.Reverse();
                p3dList2.AddRange(p3ds);
                iEdgeList2.AddRange(edgeIndexes);

                p3ds = p3dList2;
                edgeIndexes = iEdgeList2;

                //supress "same vertex position" points
                return new Tuple<Polyline, List<int>>(new Polyline(Point3dTools.SuppressClosePoints(p3ds, 0.000001)), edgeIndexes);
            }
            else
                return null;
        }
        #endregion
    }
}
