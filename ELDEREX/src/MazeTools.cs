/*
 * Builds mazes over the faces of a Rhino mesh in two ways. MakeKruzkalMazeFromMesh grows a tree of
 * LDFace nodes by a depth-first walk, with shared visited-face and visited-edge lists recording
 * progress. At each step NextFace asks an LDDriver to pick an unvisited neighbour across an
 * uncrossed edge, and at dead ends Back climbs to an ancestor that still has an uncrossed edge.
 * Uncrossed edges then become walls, and the tree links become path lines, index trees and,
 * optionally, a solid mesh built edge by edge. MazeKruskal instead merges LDPath face sets across
 * randomly drawn edges and exposes the result through the MazeFromMesh accessors.
 */
using Rhino;
using Rhino.Geometry;
using Grasshopper.Kernel;
using System;
using Grasshopper;
using Grasshopper.Kernel.Data;
using System.Collections.Generic;
using System.Linq;


namespace ELDEREX
{
    public class MazeTools
    {
        /// <summary>
        /// Runs the depth-first maze and fills every output. S seeds the walk, DP gives one
        /// direction per mesh vertex, DI is the chance of a steered step and N the steering history
        /// length. DT selects the driver, and T and H set wall thickness fraction and wall height.
        /// B decides whether MeshMaze gets geometry. tab_weightsOnEdges ends true for crossed edges
        /// and false for walls.
        /// </summary>
        public static void MakeKruzkalMazeFromMesh(Mesh M, int S, List<Vector3d> DP, double DI, int N, int DT, double T, double H, bool B, out List<Line> Walls, out List<Line> Path, out List<Point3d> Pp, out DataTree<int> LPp, out DataTree<int> PPp, out List<Vector3d> Normalsp, out Point3d Begin, out Mesh MeshMaze, out bool[] tab_weightsOnEdges)
        {
            // Face normals are read by LDDriverDirection and copied into Normalsp, so they are
            // computed when missing.
            if (M.FaceNormals.Count < M.Faces.Count)
            {
                M.FaceNormals.ComputeFaceNormals();
            }
            tab_weightsOnEdges = Enumerable.Repeat(true, M.TopologyEdges.Count).ToArray();

            // DP is padded in place, so the caller's list grows. Drivers index it by mesh vertex,
            // so it needs one entry per vertex. Example: 2 directions for 5 vertices gives the
            // last direction repeated 3 more times.
            if (DP.Count <= 0)
            {
                for (int i = 0; i < M.Vertices.Count; i++)
                {
                    DP.Add(Vector3d.XAxis);
                }
            }
            else if (DP.Count < M.Vertices.Count)
            {
                int index = DP.Count - 1;
                for (int i = DP.Count; i < M.Vertices.Count; i++)
                {
                    DP.Add(DP[index]);
                }
            }

            // A zero-length direction fails Unitize and is replaced by the X axis.
            for (int i = 0; i < DP.Count; i++)
            {
                Vector3d dir = DP[i];
                if (!dir.Unitize())
                {
                    dir = Vector3d.XAxis;
                }
                DP[i] = dir;
            }

            // Drivers take a random step when NextDouble(), which lies in [0,1), exceeds DI. After
            // clamping, 0 makes nearly every step random and 1 makes every step steered.
            if (DI < 0) { DI = 0; }
            else if (DI > 1) { DI = 1; }

            if (N < 0) { N = 0; }

            // One Random serves both the start-face choice and the driver, so the same seed
            // reproduces the same maze.
            Random rnd = new Random(S);

            LDDriver dr;
            // DT values 0 to 3 select the random, field-direction, turn and zigzag drivers. Any
            // other value falls back to random.
            switch (DT)
            {
                case 0:
                    dr = new LDDriverRandom(M, DP, rnd);
                    break;
                case 1:
                    dr = new LDDriverDirection(M, DP, rnd, DI, N);
                    break;
                case 2:
                    dr = new LDDriverTurn(M, DP, rnd, DI, N);
                    break;
                case 3:
                    dr = new LDDriverZigZag(M, DP, rnd);
                    break;
                default:
                    dr = new LDDriverRandom(M, DP, rnd);
                    break;
            }

            List<bool> Visited_Faces = new List<bool>();
            for (int i = 0; i < M.Faces.Count; i++) { Visited_Faces.Add(false); }

            List<bool> Visited_Edges = new List<bool>();
            for (int i = 0; i < M.TopologyEdges.Count; i++)
            {
                if (M.TopologyEdges.GetConnectedFaces(i).Length == 2) { Visited_Edges.Add(false); }
                else { Visited_Edges.Add(false); }
            }

            List<LDFace> Faces = new List<LDFace>();

            int choice = rnd.Next(M.Faces.Count);
            int[] edges = M.TopologyEdges.GetEdgesForFace(choice);
            List<int> edgesList = new List<int>();
            for (int i = 0; i < edges.Length; i++)
            {
                if (M.TopologyEdges.GetConnectedFaces(edges[i]).Length == 2) { edgesList.Add(edges[i]); }
            }
            // The root marks only its own face as visited.
            LDFace face = new LDFace(M, choice, -1, null, ref Visited_Edges, ref Visited_Faces);
            Faces.Add(face);
            int stepCount = 0;
            // Each step either adds one face or backtracks. The loop stops when every face is in
            // the tree or after 200000 steps. The cap matters on meshes whose faces are not all
            // reachable from the start: there Back keeps returning the root and Faces.Count never
            // reaches M.Faces.Count.
            do
            {
                stepCount++;
                LDFace newFace = NextFace(face, M, ref Visited_Edges, ref Visited_Faces, dr);
                if (newFace == null)//si impasse on revient en arrière
                {
                    face = Back(face, M, ref Visited_Edges, ref Visited_Faces);
                }
                else
                {
                    face = newFace;
                    Faces.Add(face);
                }
            }
            while (stepCount < 200000 && Faces.Count < M.Faces.Count);

            List<Line> RemovedLines = new List<Line>();

            // Only crossed edges are ever marked, so border edges and every internal edge not
            // crossed by the tree become walls.
            for (int i = 0; i < M.TopologyEdges.Count; i++)
            {
                if (Visited_Edges[i] == false)
                {
                    RemovedLines.Add(M.TopologyEdges.EdgeLine(i));
                    tab_weightsOnEdges[i] = false;
                }
            }
            Walls = SingletonLicence.Instance.ApplyLicenceToListLines(RemovedLines, 1);
            Path = SingletonLicence.Instance.ApplyLicenceToListLines(ToLines(Faces), 1);

            Pp = MeshCenters(M);

            // Branch k of LPp holds {child, parent} face indices for the k-th tree link.
            DataTree<int> temp = LDfaceToLinePoint(Faces);
            LPp = temp;

            DataTree<int> dataTree = new DataTree<int>();
            // Each link is entered from both sides, so each face's branch in PPp lists its tree
            // neighbours. Example: link branch {5, 2} puts 2 under path {5} and 5 under path {2}.
            for(int i = 0; i < temp.BranchCount; i++)
            {
                dataTree.Add(temp.Branches[i][0], new GH_Path(temp.Branches[i][1]));
                dataTree.Add(temp.Branches[i][1], new GH_Path(temp.Branches[i][0]));
            }
            PPp = dataTree;

            Normalsp = new List<Vector3d>();
            foreach (Vector3f normal in M.FaceNormals)
            {
                Normalsp.Add(normal);
            }

            Begin = new Point3d(MeshToolsMeasure.FaceCenter(M, choice));


            MeshMaze = new Mesh();

            // When B is false, MeshMaze stays an empty Mesh.
            if (B == true)
            {
                foreach (LDFace F in Faces)
                {
                    F.ToMesh(M, ref MeshMaze, H, T);
                }

                // Pieces from neighbouring edges repeat the same coordinates. CombineIdentical
                // merges them into one connected mesh, and Compact drops leftover unused vertices.
                MeshMaze.Faces.CullDegenerateFaces();
                MeshMaze.Vertices.CombineIdentical(true, true);

                MeshMaze.RebuildNormals();
                MeshMaze.UnifyNormals();
                MeshMaze.Compact();

                // With a 1 radian (about 57°) angle, creases sharper than that stay split and
                // gentler joins are welded, which sets the shading normals.
                MeshMaze.Unweld(1.0, true);
                MeshMaze.Weld(1.0);
            }
            MeshMaze = SingletonLicence.Instance.ApplyLicenceToMesh(MeshMaze, 1);
        }


        /// <summary>
        /// Builds the pieces for an edge shared with a tree neighbour. Each has a floor fan from
        /// the face center out to the edge, plus a raised block at each end of the edge, leaving an
        /// opening between them. Example: relative 0.25 makes IMiddle an eighth of the edge, so
        /// each block covers 12.5% of it and the opening spans the middle 75%.
        /// </summary>
        public static void MeshOnEdgeClosed(Mesh meshFrom, ref Mesh meshTo, double height, double relative, int i_edge, Point3d center)
        {
            IndexPair verticesOnEdge = meshFrom.TopologyEdges.GetTopologyVertices(i_edge);
            Point3d vertexI = meshFrom.TopologyVertices[verticesOnEdge.I];
            Point3d vertexJ = meshFrom.TopologyVertices[verticesOnEdge.J];

            // Wall tops follow the vertex normal of the first mesh vertex at each topology vertex,
            // scaled to height. This reads meshFrom.Normals, so vertex normals must exist at those
            // indices.
            Vector3d normalI = meshFrom.Normals[meshFrom.TopologyVertices.MeshVertexIndices(verticesOnEdge.I)[0]];
            normalI.Unitize();
            normalI *= height;

            Vector3d normalJ = meshFrom.Normals[meshFrom.TopologyVertices.MeshVertexIndices(verticesOnEdge.J)[0]];
            normalJ.Unitize();
            normalJ *= height;

            // IMiddle sets how far each end block runs along the edge. IC and JC pull the blocks'
            // inner corners toward the center by the same fraction.
            Vector3d IMiddle = (vertexJ - vertexI) * relative / 2;
            Vector3d IC = (center - vertexI) * relative;
            Vector3d JC = (center - vertexJ) * relative;

            Mesh tempmesh = new Mesh();
            tempmesh.Vertices.Add(center);
            tempmesh.Vertices.Add(vertexI + IC);
            tempmesh.Vertices.Add(vertexI);
            tempmesh.Vertices.Add(vertexI + IMiddle);
            tempmesh.Vertices.Add((vertexI + vertexJ) / 2);
            tempmesh.Vertices.Add(vertexJ - IMiddle);
            tempmesh.Vertices.Add(vertexJ);
            tempmesh.Vertices.Add(vertexJ + JC);
            tempmesh.Vertices.Add(vertexI + IC + normalI);
            tempmesh.Vertices.Add(vertexI + normalI);
            tempmesh.Vertices.Add(vertexI + IMiddle + normalI);
            tempmesh.Vertices.Add(vertexJ - IMiddle + normalJ);
            tempmesh.Vertices.Add(vertexJ + normalJ);
            tempmesh.Vertices.Add(vertexJ + JC + normalJ);


            tempmesh.Faces.AddFace(0, 4, 3, 1);
            tempmesh.Faces.AddFace(1, 3, 10, 8);
            tempmesh.Faces.AddFace(8, 10, 9);

            tempmesh.Faces.AddFace(0, 7, 5, 4);
            tempmesh.Faces.AddFace(5, 7, 13, 11);
            tempmesh.Faces.AddFace(13, 12, 11);
            meshTo.Append(tempmesh);
        }

        /// <summary>
        /// Builds a solid wall across an edge with no tree neighbour. Its inner face runs from
        /// vertexI+IC to vertexJ+JC and its top spans out to the edge line, while the floor is only
        /// the triangle from the center to that inner line. Example: relative 0.2 places the inner
        /// face 20% of the way from each edge vertex toward the center.
        /// </summary>
        public static void MeshOnEdgeNotClosed(Mesh meshFrom, ref Mesh meshTo, double height, double relative, int i_edge, Point3d center)
        {
            IndexPair verticesOnEdge = meshFrom.TopologyEdges.GetTopologyVertices(i_edge);
            Point3d vertexI = meshFrom.TopologyVertices[verticesOnEdge.I];
            Point3d vertexJ = meshFrom.TopologyVertices[verticesOnEdge.J];

            Vector3d normalI = meshFrom.Normals[meshFrom.TopologyVertices.MeshVertexIndices(verticesOnEdge.I)[0]];
            normalI.Unitize();
            normalI *= height;

            Vector3d normalJ = meshFrom.Normals[meshFrom.TopologyVertices.MeshVertexIndices(verticesOnEdge.J)[0]];
            normalJ.Unitize();
            normalJ *= height;

            Vector3d IMiddle = (vertexJ - vertexI) * relative / 2;
            Vector3d IC = (center - vertexI) * relative;
            Vector3d JC = (center - vertexJ) * relative;
            Vector3d MC = (center - (vertexI + vertexJ) / 2) * relative;

            Mesh tempmesh = new Mesh();
            tempmesh.Vertices.Add(center);
            tempmesh.Vertices.Add(vertexI + IC);
            tempmesh.Vertices.Add(vertexI + IC + normalI);
            tempmesh.Vertices.Add(vertexI + normalI);
            tempmesh.Vertices.Add(vertexI + normalI + IMiddle);
            // The top ridge midpoint is lifted by the average of the two end normals, so the top
            // follows both.
            tempmesh.Vertices.Add((vertexI + vertexJ) / 2 + (normalI + normalJ) / 2);
            tempmesh.Vertices.Add(vertexJ + normalJ - IMiddle);
            tempmesh.Vertices.Add(vertexJ + normalJ);
            tempmesh.Vertices.Add(vertexJ + normalJ + JC);
            // Point 9 is the midpoint of top corners 2 and 8, and point 11 the midpoint of floor
            // corners 1 and 10. Together they split the inner wall into two quads.
            tempmesh.Vertices.Add((vertexI + IC + normalI + vertexJ + normalJ + JC) / 2);
            tempmesh.Vertices.Add(vertexJ + JC);
            tempmesh.Vertices.Add((vertexI + IC + vertexJ + JC) / 2);


            // The two floor triangles are (0,11,1) and (0,10,11), the inner wall is (11,9,2,1) and
            // (8,9,11,10), and the remaining faces cover the top.
            tempmesh.Faces.AddFace(0, 11, 1);
            tempmesh.Faces.AddFace(11, 9, 2, 1);
            tempmesh.Faces.AddFace(2, 4, 3);

            tempmesh.Faces.AddFace(5, 4, 2, 9);
            tempmesh.Faces.AddFace(5, 9, 8, 6);
            tempmesh.Faces.AddFace(6, 8, 7);


            tempmesh.Faces.AddFace(8, 9, 11, 10);
            tempmesh.Faces.AddFace(0, 10, 11);
            meshTo.Append(tempmesh);
        }

        /// <summary>
        /// Collects the possible next steps from face_from and lets the driver choose one. The
        /// LDFace constructor then marks the chosen face and edge visited and links the new node
        /// under face_from. Returns null at a dead end.
        /// </summary>
        public static LDFace NextFace(LDFace face_from, Mesh m, ref List<bool> visited_edges, ref List<bool> visited_faces, LDDriver driver)
        {
            List<int> EdgesList = new List<int>();
            List<int> FacesList = new List<int>();

            int[] edgesOnMesh = m.TopologyEdges.GetEdgesForFace(face_from.faceNumberOnMesh);
            for (int i = 0; i < edgesOnMesh.Length; i++)
            {
                int[] ff = m.TopologyEdges.GetConnectedFaces(edgesOnMesh[i]);
                // Border edges, which touch only one face, never lead anywhere.
                if (ff.Length == 2)
                {
                    int other_face;
                    if (ff[0] == face_from.faceNumberOnMesh)
                    {
                        other_face = ff[1];
                    }
                    else
                    {
                        other_face = ff[0];
                    }
                    // Both tests are needed. Without the face test the walk could enter a face
                    // already in the tree through another edge and close a loop.
                    if (!visited_edges[edgesOnMesh[i]] && !visited_faces[other_face])
                    {
                        EdgesList.Add(edgesOnMesh[i]);
                        FacesList.Add(other_face);
                    }
                }
            }
            LDFace faceTo = null;
            if (EdgesList.Count > 0)
            {
                // The driver returns an index into the parallel EdgesList and FacesList.
                int choice = driver.Next(face_from, EdgesList, FacesList);
                faceTo = new LDFace(m, FacesList[choice], EdgesList[choice], face_from, ref visited_edges, ref visited_faces);
            }
            else
            {
                // Resetting on a dead end stops a driver's heading history from carrying over into
                // the branch resumed after backtracking.
                driver.Reset();
            }
            return faceTo;
        }

        public static LDFace Back(LDFace face_end, Mesh m, ref List<bool> visited_edges, ref List<bool> visited_faces)
        {
            LDFace current_face = face_end;
            bool found = false;
            // The first move is always to the parent, so the dead-end face itself is returned only
            // when it is the root. Border edges are never marked, so they count as unvisited. A
            // face found only through them makes the next NextFace return null again, and Back
            // then climbs further, spending extra steps.
            while (current_face.faceFrom != null && !found)
            {
                current_face = current_face.faceFrom;
                int[] edges = m.TopologyEdges.GetEdgesForFace(current_face.faceNumberOnMesh);
                found = false;
                for (int i = 0; i < edges.Length; i++)
                {
                    if (visited_edges[edges[i]] == false)
                    {
                        found = true;
                    }
                }
            }
            return current_face;
        }

        /// <summary>
        /// Produces one line per tree link, from a face center to its parent's center. The root
        /// adds none, so n faces give n−1 lines.
        /// </summary>
        public static List<Line> ToLines(List<LDFace> faces)
        {
            List<Line> lines = new List<Line>();
            for (int i = 0; i < faces.Count; i++)
            {
                if (faces[i].faceFrom != null) { lines.Add(new Line(faces[i].center, faces[i].faceFrom.center)); }
            }
            return lines;
        }

        public static List<Point3d> MeshCenters(Mesh mesh)
        {
            List<Point3d> pts = new List<Point3d>();
            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                pts.Add(MeshToolsMeasure.FaceCenter(mesh, i));
            }
            return pts;
        }

        /// <summary>
        /// k counts links only, so branch paths run 0 to n−2 without gaps even though the root is
        /// skipped.
        /// </summary>
        public static DataTree<int> LDfaceToLinePoint(List<LDFace> faces)
        {
            DataTree<int> paths = new DataTree<int>();
            int k = 0;
            for (int i = 0; i < faces.Count; i++)
            {
                if (faces[i].faceFrom != null)
                {
                    paths.Add(faces[i].faceNumberOnMesh, new GH_Path(k));
                    paths.Add(faces[i].faceFrom.faceNumberOnMesh, new GH_Path(k));
                    k++;
                }
            }
            return paths;
        }

        /// <summary>
        /// Keys branches by face index. Each face's branch receives its parent and all its
        /// children, so every link appears under both of its faces.
        /// </summary>
        public static DataTree<int> LDfaceToPointPoints(List<LDFace> faces)
        {
            DataTree<int> ppaths = new DataTree<int>();

            for (int i = 0; i < faces.Count; i++)
            {
                if (faces[i].faceFrom != null)
                {
                    ppaths.Add(faces[i].faceFrom.faceNumberOnMesh, new GH_Path(faces[i].faceNumberOnMesh));
                }
                for (int j = 0; j < faces[i].facesTo.Count; j++)
                {
                    ppaths.Add(faces[i].facesTo[j].faceNumberOnMesh, new GH_Path(faces[i].faceNumberOnMesh));
                }
            }
            return ppaths;
        }

        /// <summary>
        /// Returns the index of the first set containing face, or -1 if none does. Both the scan
        /// over sets and HasFace are linear, so each call costs time proportional to the face
        /// count.
        /// </summary>
        public static int GetPath(List<LDPath> paths, int face)
        {
            int pt = -1;
            for (int i = 0; i < paths.Count; i++)
            {
                if (paths[i].HasFace(face))
                {
                    pt = i;
                    break;
                }
            }
            return pt;
        }
    }


    /// <summary>
    /// The subclass constructor computes every field, and the getters then return the stored
    /// results.
    /// </summary>
    public abstract class MazeFromMesh
    {
        protected Mesh mesh;
        protected List<Line> pathLines;
        protected List<Line> wallLines;
        protected List<int> pathFacesFrom;
        protected List<int> pathFacesTo;
        public abstract void GetPathTopology(out List<int> facesFrom, out List<int> facesTo);
        public abstract List<Line> GetPaths();
        public abstract List<Line> GetWalls();
        public abstract bool[] GetIsEdgeWall();
    }

    public class MazeKruskal : MazeFromMesh
    {
        private List<LDPath> paths;
        private bool[] tab_isEdgesWeight;
        public MazeKruskal(Mesh m, int seed)
        {
            // Works on a duplicate, so the caller's mesh is never changed.
            mesh = m.DuplicateMesh();
            tab_isEdgesWeight = Enumerable.Repeat(true, mesh.TopologyEdges.Count).ToArray();

            paths = new List<LDPath>();

            // Every face starts as its own set, so GetPath finds each face index 0 to Count−1.
            for(int i = 0; i < mesh.Faces.Count; i++)
            {
                paths.Add(new LDPath(i));
            }

            List<int> edges_internal = new List<int>();
            List<int> edges_border = new List<int>();
            // Only edges with one or two faces are sorted into the lists. Any other edge never
            // becomes a wall and keeps true in tab_isEdgesWeight.
            for (int i = 0; i < mesh.TopologyEdges.Count; i++)
            {
                int[] f = mesh.TopologyEdges.GetConnectedFaces(i);
                if (f.Length == 2)
                {
                    edges_internal.Add(i);
                }
                else if (f.Length == 1)
                {
                    edges_border.Add(i);
                }
            }

            Random rnd = new Random(seed);

            // Ends when one set remains, which is the spanning tree over all faces, or when no
            // internal edge is left to try, leaving one tree per disconnected piece.
            while (paths.Count > 1 && edges_internal.Count > 0)
            {
                // A random internal edge is drawn. If both faces already share a set, joining them
                // would close a loop, so the edge becomes a wall. Otherwise the two sets merge
                // with a link f[0]→f[1]. The edge is dropped either way, so each edge is tried
                // once.
                int randomEdge = rnd.Next(edges_internal.Count);
                int[] f = mesh.TopologyEdges.GetConnectedFaces(edges_internal[randomEdge]);
                if (f.Length == 2)
                {
                    int path0 = MazeTools.GetPath(paths, f[0]);
                    int path1 = MazeTools.GetPath(paths, f[1]);
                    if (path0 == path1)
                    {
                        edges_border.Add(edges_internal[randomEdge]);
                    }
                    else
                    {
                        // path1 is still a valid index here because the absorbed set is removed
                        // only after its contents are copied into path0.
                        paths[path0].Add(paths[path1], f[0], f[1]);
                        paths.RemoveAt(path1);
                    }
                    edges_internal.RemoveAt(randomEdge);
                }
                else
                {
                    throw new System.ArgumentException("One wall with just face ! " + f.Length);
                }
            }
            // Edges still untried once a single set remains also become walls.
            foreach (int e in edges_internal)
            {
                edges_border.Add(e);
            }
            wallLines = new List<Line>();
            foreach (int e in edges_border)
            {
                tab_isEdgesWeight[e] = false;
                wallLines.Add(mesh.TopologyEdges.EdgeLine(e));
            }

            pathLines = new List<Line>();
            // Lines are collected from every remaining set, so a disconnected mesh yields one tree
            // per piece.
            foreach (LDPath p in paths)
            {
                pathLines.AddRange(p.ToLines(mesh));
            }

            pathFacesFrom = new List<int>();
            pathFacesTo = new List<int>();
            foreach (LDPath p in paths)
            {
                p.GetPathTopology(ref pathFacesFrom, ref pathFacesTo);
            }
 
        }

        public override List<Line> GetPaths() { return pathLines; }
        public override List<Line> GetWalls() { return wallLines; }
        public override bool[] GetIsEdgeWall() { return tab_isEdgesWeight; }
        public override void GetPathTopology(out List<int> facesFrom, out List<int> facesTo)
        {
            // Copies are returned so callers cannot alter the stored topology. The other getters
            // hand out the stored objects themselves.
            facesFrom = new List<int>(pathFacesFrom);
            facesTo = new List<int>(pathFacesTo);
        }
    }


    /// <summary>
    /// Holds a set of faces plus the links joining them into a tree. faceFromList and faceToList
    /// are parallel, with index i being one link, and a set of n faces always holds n−1 links.
    /// </summary>
    public class LDPath
    {
        public List<int> faces;
        public List<int> faceFromList;
        public List<int> faceToList;
        public LDPath(int face)
        {
            faces = new List<int>();
            faces.Add(face);

            faceFromList = new List<int>();
            faceToList = new List<int>();
        }
        /// <summary>
        /// Example: set {0,1} with link 0→1, joined to set {4} through faces 1 and 4, becomes faces
        /// {0,1,4} with links 0→1 and 1→4.
        /// </summary>
        public void Add(LDPath newPath, int faceFrom, int faceTo)
        {
            faceFromList.Add(faceFrom);
            faceToList.Add(faceTo);

            foreach (int f in newPath.faces)
            {
                faces.Add(f);
            }

            for (int i = 0; i < newPath.faceFromList.Count; i++)
            {
                faceFromList.Add(newPath.faceFromList[i]);
                faceToList.Add(newPath.faceToList[i]);
            }
        }

        public List<Line> ToLines(Mesh mesh)
        {
            List<Line> lines = new List<Line>();
            for (int i = 0; i < faceFromList.Count; i++)
            {
                lines.Add(new Line(MeshToolsMeasure.FaceCenter(mesh, faceFromList[i]), MeshToolsMeasure.FaceCenter(mesh, faceToList[i])));
            }
            return lines;
        }
        public void GetPathTopology(ref List<int> facesFrom, ref List<int> facesTo)
        {
            for (int i = 0; i < faceFromList.Count; i++)
            {
                facesFrom.Add(faceFromList[i]);
                facesTo.Add(faceToList[i]);
            }
        }

        public bool HasFace(int nface)
        {
            bool yes = false;
            foreach (int f in this.faces)
            {
                if (f == nface)
                {
                    yes = true;
                    break;
                }
            }
            return yes;
        }
    }
}
