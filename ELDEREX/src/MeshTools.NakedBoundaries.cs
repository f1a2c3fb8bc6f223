/*
 * Finds the boundary (naked-edge) loops of Rhino meshes and rebuilds open meshes from their
 * boundary alone, dropping the interior vertices. Most boundary helpers here walk mesh topology to
 * return ordered lists of mesh vertex indices, and others turn those lists into lines, curves or
 * polylines. GetMeshWithoutInnerPoint and MeshSuppressInnerPointsUsingSquish flatten a mesh, mesh
 * its flat outline, then map every flat vertex back to a 3D vertex by nearest-point search. The
 * remaining helpers build face rings around seed vertices, ribbons along a polyline, closest-point
 * and normal queries for orienting meshes, and a self-intersection test on a flat mesh's first
 * contour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Grasshopper;
using Grasshopper.Kernel;




namespace ELDEREX
{
    public static partial class MeshTools
    {
        /// <summary>
        /// Return a mesh from which internal point are removed. First the closet point to the curver are removed and then the internal point along the mesh. The mesh is unrolled, inner point are removed, then rerolled again.
        /// </summary>
        /// <param name="mesh"></param>
        /// <returns></returns>
        public static Mesh GetMeshWithoutInnerPoint(Mesh mesh, double tolerance)
        {
            // workingMesh is the caller's mesh object, not a copy, so the cull and normal
            // unification below change the mesh that was passed in.
            Mesh workingMesh = mesh;

            workingMesh.Faces.CullDegenerateFaces();
            workingMesh.UnifyNormals();

            // Each inner list is one boundary chain of mesh vertex indices. The method below
            // accepts exactly one chain, i.e. a mesh with a single open border such as a disc.
            List<List<int>> listMeshEdge = ListOfNakedVertexOnMesh(workingMesh);


            if (listMeshEdge.Count > 1)
            {
                throw new System.Exception("mesh has too much border, mesh with " + mesh.Vertices.Count.ToString() + " vertices and " + mesh.Faces.Count.ToString() + " faces and bounding box de " + mesh.GetBoundingBox(false).ToString());
            }


            if (listMeshEdge.Count < 1)
            {
                throw new System.Exception("mesh is closed, mesh with " + mesh.Vertices.Count.ToString() + " vertices and " + mesh.Faces.Count.ToString() + " faces and bounding box de " + mesh.GetBoundingBox(false).ToString());
            }



            List<Line> inputLines;
            Mesh flattenedMesh;
            Mesh suppressMesh;

            // The result of this overload is welded, stripped of degenerate faces and given
            // consistent normals before it is unrolled, so that the unroller sees a single
            // connected sheet.
            Mesh squishResult2 = GetMeshWithoutInnerPoint(workingMesh, true, true, out inputLines, out flattenedMesh, out suppressMesh,1000000);

            squishResult2.Vertices.CombineIdentical(true, true);
            squishResult2.Faces.CullDegenerateFaces();
            squishResult2.RebuildNormals();
            squishResult2.UnifyNormals();

            // The border vertices of the original 3D mesh are the points that must survive. Their
            // 3D positions are collected in walk order.
            List<int> edgeMeshToFind = listMeshEdge[0];

            List<Point3d> pointsToStayFixed = new List<Point3d>();

            foreach (int p in edgeMeshToFind)
            {
                pointsToStayFixed.Add(workingMesh.Vertices[p]);
            }

            // Points closer than twice the tolerance are merged, so a mesh with duplicated border
            // vertices contributes each position only once.
            pointsToStayFixed = Point3dTools.SuppressClosePoints(pointsToStayFixed, tolerance * 2);



            // The unroller takes three increasing thresholds, 1x, 10x and 100x the tolerance. It
            // carries the fixed 3D points along as following points, so their flat positions can
            // be read back after unrolling.
            MeshUnroller meshUnroller2 = new MeshUnroller(squishResult2, tolerance,tolerance*10, tolerance*100);
            meshUnroller2.AddFollowingPoint(pointsToStayFixed);


            DataTree<Curve> treeCurvesLine = new DataTree<Curve>();
            DataTree<Point3d> treeCurvesPoints = new DataTree<Point3d>();
            DataTree<Point3d> treeFollowingsPoints = new DataTree<Point3d>();


            meshUnroller2.PerformUnroll(
                treeCurvesLine,
                treeCurvesPoints,
                treeFollowingsPoints
                );


            // Branch 0 of the following-points tree holds the flat positions of the fixed points
            // and is used as the outline of the new mesh.
            List<Point3d> contourPoints2 = treeFollowingsPoints.Branch(0);

            // Repeating the first point closes the list so it can form a closed polyline. The
            // search loop below stops at Count - 1 to skip this duplicate.
            contourPoints2.Add(contourPoints2[0]);


            Polyline contourPolyline2 = new Polyline(contourPoints2);

            // Meshing the closed flat outline yields faces whose vertices all lie on the outline,
            // which is what removes the interior points.
            Mesh border = Mesh.CreateFromClosedPolyline(contourPolyline2);

            border.RebuildNormals();
            border.UnifyNormals();

            Mesh finalMesh2 = new Mesh();

            // Each vertex of the flat border mesh is matched to the nearest outline point by
            // linear search, so a border of n vertices against m outline points costs n*m distance
            // checks.
            for (int j = 0; j < border.Vertices.Count; j++)
            {
                Point3d p = border.Vertices[j];

                int indexClosestPoindInMesh = -1;
                double distance = Double.MaxValue;
                for (int i = 0; i < contourPoints2.Count - 1; i++) 
                {
                    double tempDist = p.DistanceTo(contourPoints2[i]);
                    if (tempDist < distance)
                    {
                        distance = tempDist;
                        indexClosestPoindInMesh = i;
                    }
                }
                // A border-mesh vertex farther than the tolerance from every outline point cannot
                // be mapped back to 3D, so the method throws instead of guessing.
                if (distance > tolerance)
                {
                    throw new System.Exception("MeshTools : GetMeshWithoutInnerPoint : no vertex near n°" + j + " (" + p.X + "," + p.Y + "," + p.Z + ") at distance =" + distance);
                }

                // The index found among the flat outline points is used directly on
                // pointsToStayFixed. This relies on branch 0 listing the points in the same order
                // as pointsToStayFixed, so that flat point i returns to 3D point i and vertex j of
                // finalMesh2 matches vertex j of border.
                finalMesh2.Vertices.Add(pointsToStayFixed[indexClosestPoindInMesh]);
            }


            // Because vertex j of finalMesh2 corresponds to vertex j of border, the flat faces can
            // be copied unchanged onto the 3D vertices.
            finalMesh2.Faces.AddFaces(border.Faces);
            finalMesh2.Faces.CullDegenerateFaces();
            finalMesh2.RebuildNormals();
            finalMesh2.UnifyNormals();

            // The mesh returned to the caller is the one produced by this licence call, not
            // finalMesh2 as built above.
            finalMesh2 = SingletonLicence.Instance.ApplyLicenceToMesh(finalMesh2, 3);

            return finalMesh2;
        }


        /// <summary>
        /// This method does not perform a proper UV unwrapping in the traditional sense.
        /// It relies on the Squish algorithm, which attempts to flatten the 3D surface
        /// into a 2D-compatible mesh while preserving vertex indices.
        /// Due to the curvature of the original mesh, the result may contain distortions,
        /// overlaps, or even surface inversions depending on geometric complexity.
        ///
        /// As such, although it provides a flattened mesh suitable for vertex mapping,
        /// it should not be considered a robust or authoritative UV unwrapping solution
        /// for high-precision or production-grade use cases.
        /// </summary>
        /// <param name="inputMesh"></param>
        /// <param name="tolerance"></param>
        /// <returns></returns>
        public static (Mesh, Mesh, Mesh) MeshSuppressInnerPointsUsingSquish(Mesh inputMesh, double tolerance)
        {

            // get the boundary
            
            Mesh squishResult = FlattenMeshUsingSquish(inputMesh);

            // The flat mesh may have several naked loops: one outer border and one per hole.
            Polyline[] nakedPolylines = squishResult.GetNakedEdges();

            // The longest naked polyline is taken as the outer border. If all lengths are zero,
            // index 0 is kept.
            double maxLength = 0.0;
            int selectedIndex = 0;

            for (int i = 0; i < nakedPolylines.Length; i++)
            {
                double length = nakedPolylines[i].Length;              // Get actual length
                if (length > maxLength)                     // Compare lengths
                {
                    maxLength = length;
                    selectedIndex = i;
                }
            }

            List<Curve> innerContours = new List<Curve>();

            // Every other loop becomes an inner boundary curve, so holes in the flat mesh stay
            // holes in the patch.
            for (int i = 0; i < nakedPolylines.Length; i++)
            {
                if (i != selectedIndex)
                { 
                    innerContours.Add(nakedPolylines[i].ToNurbsCurve());
                }
            }

            // The patch is built from the outer polyline with a 0.01 radian angle tolerance, no
            // pullback surface, no interior points and no trimback. Its vertices therefore come
            // only from the boundary curves.
            Mesh output = Mesh.CreatePatch(
                nakedPolylines[selectedIndex],
                0.01,
                null,
                innerContours,
                null,
                null,
                false, // trimback
                0
            );


            // transfer correspondance from squishResult/input to the new mesh

            Mesh finalMesh = new Mesh();

            // Each patch vertex gets a 3D position taken from inputMesh. Vertex i of the patch
            // keeps its index, so output's faces can be reused unchanged on finalMesh.
            Point3d[] newPoints = new Point3d[output.Vertices.Count];

            // A spatial index over the flat squish vertices keeps the lookup below to nearby
            // candidates instead of a scan over every vertex.
            CloudIndex3d cloudIndexSqueshResult = new CloudIndex3d(squishResult.Vertices.ToPoint3dArray().ToList());

            for (int i = 0; i < output.Vertices.Count; i++)
            {
                // Candidates are squish vertex indices within the tolerance of the patch vertex.
                // With none found, no 3D position can be chosen and the method throws.
                List<int> lstCloseVertex = cloudIndexSqueshResult.GetClosestIndexes(output.Vertices[i], tolerance);

                if (lstCloseVertex.Count == 0)
                {
                    throw new System.Exception("MeshSuppressInnerPointsUsingSquish not possible to find closest point with tolerance =" + tolerance);
                }

                // indexRetenu is a position in lstCloseVertex, not a vertex index. For example,
                // candidates [12, 40] at distances 0.003 and 0.001 give indexRetenu = 1, which
                // selects vertex 40.
                int indexRetenu = 0;
                double distance = double.MaxValue;

                for (int j = 0; j < lstCloseVertex.Count; j++)
                {
                    double tempDist = squishResult.Vertices[lstCloseVertex[j]].DistanceTo(output.Vertices[i]);
                    if (tempDist < distance)
                    {
                        distance = tempDist;
                        indexRetenu = j;
                    }
                }

                // The squish vertex index is used to read inputMesh. This relies on the flat mesh
                // and the input mesh sharing vertex numbering.
                newPoints[i] = inputMesh.Vertices[lstCloseVertex[indexRetenu]];
            }

            // The patch faces reference patch vertex indices, which match newPoints one to one, so
            // they rebuild the same connectivity on the 3D points.
            finalMesh.Vertices.AddVertices(newPoints);
            finalMesh.Faces.AddFaces(output.Faces);
            finalMesh.RebuildNormals();

            return (finalMesh, squishResult, output);
        }




        public static Mesh FlattenMeshUsingSquish(Mesh inputMesh)
        {
            // Vérifie que le maillage est (principalement) ouvert
            if (inputMesh == null || !inputMesh.IsValid)
                throw new ArgumentException("MeshSuppressInnerPointsUsingSquish : Input mesh is null or invalid.");

            // Squishing is refused for meshes with no naked edge, since a closed mesh has no
            // border to flatten toward.
            var naked = inputMesh.GetNakedEdges();
            if (naked == null || naked.Length == 0)
                throw new InvalidOperationException("MeshSuppressInnerPointsUsingSquish : Input mesh appears to be closed. This flattener is intended for open meshes.");

            // Configure les paramètres de squish (ici, aucun ressort interne)
            SquishParameters parameters = SquishParameters.Default;
            parameters.SetSpringConstants(1.0, 0.0);   // Pas de tension interne
            parameters.PreserveTopology = true;        // Topologie préservée
            // With SaveMapping and PreserveTopology set, the squished mesh keeps the input's
            // connectivity, which the index-based mapping in MeshSuppressInnerPointsUsingSquish
            // depends on.
            parameters.SaveMapping = true;             // Nécessaire pour mapper les points sources

            // Squish du maillage
            Squisher squisher = new Squisher();
            // A null or invalid result from the squisher is turned into an exception, so callers
            // never receive a partial flat mesh.
            Mesh squishResult = squisher.SquishMesh(parameters, inputMesh);

            if (squishResult == null || !squishResult.IsValid)
                throw new InvalidOperationException("Flattening failed. Check input mesh or parameters.");

            // Compact removes unused and invalid parts of the flat mesh before it is returned.
            squishResult.Compact();  // Optimisation du maillage
            return squishResult;
        }





        /// <summary>
        /// Explore la topologie de mesh afin de trouver les contours, oriente ces contours pour avoir un contour par bord. Les polyline sont basées sur la numérotation des vertex du mesh.
        /// </summary>
        /// <param name="mesh"></param>
        /// <returns></returns>
        public static (List<Curve>, List<Polyline>, List<List<int>>) GetNakedEdgesAsOrientedPolyline(Mesh mesh, double tolerance)
        {
            // The oriented walk supplies one open list of mesh vertex indices per boundary loop,
            // and the loop closure is added below.
            List<List<int>> listOfListWithInnerPoint = ListOfNakedVertexOnMeshConsistantOrientation(mesh);

            List<Curve> finalListCurve = new List<Curve>();
            List<Polyline> finalListLst = new List<Polyline>();
            

            foreach (List<int> lstVertexNaked in listOfListWithInnerPoint)
            {
                // create the naked edge
                List<Curve> lstCrv = new List<Curve>();
                List<Point3d> vertexOfPolyline = new List<Point3d>();

                // The modulo makes the last segment join the last vertex back to the first. For a
                // loop [4, 9, 2] the segments are 4-9, 9-2 and 2-4.
                for (int i = 0; i < lstVertexNaked.Count; i++)
                {
                    int currentIndex = lstVertexNaked[i];
                    int nextIndex = lstVertexNaked[(i + 1) % lstVertexNaked.Count]; // wrap around to first
                    lstCrv.Add(new LineCurve(mesh.Vertices[currentIndex], mesh.Vertices[nextIndex]));
                    vertexOfPolyline.Add(mesh.Vertices[currentIndex]);
                }
                // The polyline gets the first point again at the end, while the index list in the
                // third tuple item stays open.
                vertexOfPolyline.Add(vertexOfPolyline[0]); // add the closure point

                // The segments are joined with direction preserved, so a well-formed loop yields
                // exactly one closed curve that follows the walk direction.
                Curve[] assembled = Curve.JoinCurves(lstCrv, tolerance,true);

                // A join giving zero or several curves adds nothing to finalListCurve. That list
                // can then be shorter than the polyline list, so the two are not aligned by index.
                if (assembled!=null && assembled.Length == 1)
                {
                    finalListCurve.Add(assembled[0]);
                }
                else
                {
                    // Loops of one or two vertices fail to join without a log entry. Longer loops
                    // are logged with their first two indices.
                    if (lstVertexNaked.Count>2)  // case where it is not manage yet
                    {
                        SingletonLog.Instance.AddLog("MeshTools.GetNakedEdgesAsOrientedPolyline problem with the naked curve for indexes " + lstVertexNaked[0] + " " + lstVertexNaked[1] + " ...");
                    }

                }

                // A polyline is added for every loop, whatever the join result.
                finalListLst.Add(new Polyline(vertexOfPolyline));
            }

            return (finalListCurve, finalListLst, listOfListWithInnerPoint);
        }




        /// <summary>
        ///  find all the naked vertices and order them in list with consistant orientation
        /// </summary>
        /// <param name="mesh"></param>
        /// <returns></returns>
        public static List<List<int>> ListOfNakedVertexOnMeshConsistantOrientation_gem(Mesh mesh)
        {
            List<List<int>> result = new List<List<int>>();

            HashSet<int> edgesProcessed = new HashSet<int>();
            HashSet<int> nakedEdges = new HashSet<int>();

            // Identifier les bords nus (edges avec une seule face)
            for (int edgeIndex = 0; edgeIndex < mesh.TopologyEdges.Count; edgeIndex++)
            {
                // A topology edge with exactly one attached face lies on the border.
                if (mesh.TopologyEdges.GetConnectedFaces(edgeIndex).Length == 1)
                {
                    nakedEdges.Add(edgeIndex);
                }
            }

            foreach (int edgeIndex in nakedEdges)
            {
                if (edgesProcessed.Contains(edgeIndex))
                    continue;

                List<int> contour = new List<int>();
                int currentEdge = edgeIndex;

                // The single attached face decides which way this loop is walked.
                int[] connectedFaces = mesh.TopologyEdges.GetConnectedFaces(currentEdge);
                MeshFace face = mesh.Faces[connectedFaces[0]];
                IndexPair edgeVertices = mesh.TopologyEdges.GetTopologyVertices(currentEdge);

                int current = edgeVertices.I;
                int next = edgeVertices.J;

                // Quads contribute four corners and triangles three, so the cyclic check below
                // covers every directed edge of the face.
                int[] faceVertices = face.IsTriangle ? new int[] { face.A, face.B, face.C } : new int[] { face.A, face.B, face.C, face.D };

                // the contour runs against the winding of its face
                for (int p = 0; p < faceVertices.Length; p++)
                {
                    int following = mesh.TopologyVertices.TopologyVertexIndex(faceVertices[(p + 1) % faceVertices.Length]);
                    if (mesh.TopologyVertices.TopologyVertexIndex(faceVertices[p]) == edgeVertices.I && following == edgeVertices.J)
                    {
                        current = edgeVertices.J;
                        next = edgeVertices.I;
                        break;
                    }
                }

                // The walk closes when it is about to step back onto this starting topology
                // vertex.
                int start = current;

                while (true)
                {
                    edgesProcessed.Add(currentEdge);

                    // A topology vertex can map to several mesh vertices. Only the first is
                    // recorded, so the output lists mesh indices.
                    int[] meshVertexIndices = mesh.TopologyVertices.MeshVertexIndices(current);
                    contour.Add(meshVertexIndices[0]);

                    if (next == start)
                        break;

                    // The next border edge is the first naked edge at the next vertex other than
                    // the one just walked. At a vertex touched by more than two naked edges, the
                    // first one found decides the path.
                    int[] connectedEdges = mesh.TopologyVertices.ConnectedEdges(next);

                    int nextEdge = -1;
                    foreach (int e in connectedEdges)
                    {
                        if (e != currentEdge && nakedEdges.Contains(e))
                        {
                            nextEdge = e;
                            break;
                        }
                    }

                    // When no other naked edge meets the vertex, the chain stops open and is still
                    // returned.
                    if (nextEdge == -1)
                        break;

                    IndexPair nextEdgeVertices = mesh.TopologyEdges.GetTopologyVertices(nextEdge);

                    current = next;
                    // The far end of the chosen edge becomes the new target. Its direction follows
                    // from continuity and is not checked again against face winding.
                    next = nextEdgeVertices.I == current ? nextEdgeVertices.J : nextEdgeVertices.I;
                    currentEdge = nextEdge;
                }

                if (contour.Count > 0)
                {
                    result.Add(contour);
                }
            }

            return result;
        }








        /// <summary>
        /// find all the naked edges and order them in list with consistant orientation
        /// </summary>
        /// <param name="mesh"></param>
        /// <returns></returns>
        public static List<List<Line>> ListOfListOfNakedEgdes(Mesh mesh)
        {
            List<List<int>> listOfListWithInnerPoint = ListOfNakedVertexOnMeshConsistantOrientation(mesh);
            List<List<Line>> res = new List<List<Line>>();

            foreach (List<int> lstVertexNaked in listOfListWithInnerPoint)
            {
                // create the naked edge
                List<Line> lines = new List<Line>();
                for (int i = 0; i < lstVertexNaked.Count; i++)
                {
                    int currentIndex = lstVertexNaked[i];
                    // The modulo wrap adds a closing line from the last vertex back to the first,
                    // so a loop of n vertices gives n lines.
                    int nextIndex = lstVertexNaked[(i + 1) % lstVertexNaked.Count]; // wrap around to first
                    lines.Add(new Line(mesh.Vertices[currentIndex], mesh.Vertices[nextIndex]));
                }
                res.Add(lines);
            }

            return res;
        }



        /// <summary>
        ///  find all the naked vertices and order them in list with consistant orientation
        /// </summary>
        /// <param name="mesh"></param>
        /// <returns></returns>
        public static List<List<int>> ListOfNakedVertexOnMeshConsistantOrientation(this Mesh mesh)
        {
            // check mesh is not united 
            if (mesh.Vertices.Count != mesh.TopologyVertices.Count) 
            {
                // The body indexes adjacency and naked status by mesh vertex index and treats
                // those as topology positions. Mismatched counts mean an unwelded mesh, and the
                // method throws instead of running.
                throw new System.Exception("Mesh Naked Edge fail because this mesh is unwelded, number of vertices " + mesh.Vertices.Count + " is not the same as number of Topology Vertices " + mesh.TopologyVertices.Count);
            }

            // Step 1: Build ordered adjacency map based on face orientation
            List<int>[] orderedAdj = new List<int>[mesh.Vertices.Count];
            // orderedAdj[v] lists the vertex that follows v in each face's winding. A vertex
            // shared by k faces gets k entries.
            for (int i = 0; i < mesh.Vertices.Count; i++)
                orderedAdj[i] = new List<int>();

            foreach (var face in mesh.Faces)
            {
                // Each face adds its directed edges in winding order: A->B, B->C, then C->A for a
                // triangle or C->D, D->A for a quad.
                orderedAdj[face.A].Add(face.B);
                orderedAdj[face.B].Add(face.C);

                if (face.IsTriangle)
                {
                    orderedAdj[face.C].Add(face.A);
                }
                else // quad
                {
                    orderedAdj[face.C].Add(face.D);
                    orderedAdj[face.D].Add(face.A);
                }
            }

            // Step 2: Identify naked (boundary) vertices
            bool[] nakedStatus = mesh.GetNakedEdgePointStatus();
            List<List<int>> result = new List<List<int>>();

            // If the naked status array is null, the result stays empty.
            if (nakedStatus != null)
            {
                bool[] visited = new bool[nakedStatus.Length];
                int start = -1;
                // Each walk starts at the lowest-index naked vertex not yet visited.
                for (int i = 0; i < nakedStatus.Length; i++)
                {
                    if (nakedStatus[i])
                    {
                        start = i;
                        break;
                    }
                }

                int cycleNumber = 1;

                // cycleNumber caps the number of loops at under twice the vertex count, so a bad
                // mesh cannot keep starting new walks forever.
                while (start != -1 && cycleNumber < mesh.Vertices.Count * 2) // boucle de sécurité
                {
                    cycleNumber++;

                    List<int> currentCycle = new List<int>();
                    int current = start;
                    currentCycle.Add(current);
                    visited[current] = true;

                    int next = -1;
                    int cpt = 0;
                    // cpt caps steps at five times the vertex count. The walk ends when no
                    // unvisited naked successor qualifies.
                    do
                    {
                        next = -1;
                        cpt++;
                        // Only successors in face winding order are tried, so every loop is walked
                        // in the direction of its faces.
                        foreach (int neighbor in orderedAdj[current])
                        {
                            if (!visited[neighbor] && nakedStatus[neighbor])
                            {
                                // Vérifie aussi que neighbor n'est pas prédécesseur de current (évite les retours)
                                bool isPredecessor = false;
                                // If neighbor also lists current as a successor, a second face
                                // uses the edge in the opposite direction, so the edge is
                                // interior. For example, two triangles sharing an edge give both
                                // A->B and B->A, and that edge is skipped.
                                foreach (int backTest in orderedAdj[neighbor])
                                {
                                    if (backTest == current)
                                    {
                                        isPredecessor = true;
                                        break;
                                    }
                                }

                                // Only an edge present in a single direction is a border edge, and
                                // that edge is followed.
                                if (!isPredecessor)
                                {
                                    next = neighbor;
                                    currentCycle.Add(next);
                                    current = next;
                                    visited[current] = true;
                                    break;
                                }
                            }
                        }
                    } while (next >= 0 && cpt < mesh.Vertices.Count * 5);

                    // The cycle is stored open, without repeating its start. Callers close it with
                    // a modulo wrap.
                    result.Add(currentCycle);

                    // Chercher un autre sommet naked non visité (début d’un autre bord)
                    start = -1;
                    for (int i = 0; i < nakedStatus.Length; i++)
                    {
                        if (nakedStatus[i] && !visited[i])
                        {
                            start = i;
                            break;
                        }
                    }
                }
            }

            return result;
        }








        /// <summary>
        ///  find all the naked vertices and order them in list
        /// </summary>
        /// <param name="mesh"></param>
        /// <returns></returns>
        public static List<List<int>> ListOfNakedVertexOnMesh(Mesh mesh)
        {
            // teste[i] is true when mesh vertex i lies on a naked edge.
            bool[] teste = mesh.GetNakedEdgePointStatus();   // return a list of bool, true is the vertex correspond to a naked edge

            // first we build a array to have flag for vertex with true for naked edge
            bool[] listNakedVertexGo = new bool[teste.Length];
           

            int firstNakedFound = -1;
            for (int i = 0; i < teste.Length; i++)
            {
                if (teste[i])
                {
                    firstNakedFound = i;
                    break;
                }
            }

            List<List<int>> listNake = new List<List<int>>();

            int cycleNumber = 1;

            // The loop-count cap is twice the vertex count. Each pass builds one chain from the
            // lowest-index unvisited naked vertex.
            while (firstNakedFound!=-1 && cycleNumber< mesh.Vertices.Count*2) { 
                //go as far as the mesh allow following naked edge

                cycleNumber++;

                List<int> lstVertices = new List<int>();

                int tempIndexNaked = firstNakedFound;

                lstVertices.Add(tempIndexNaked);    // index of mesh
                listNakedVertexGo[tempIndexNaked] = true;

                int cpt = 0;

                do
                {
                    // Candidates are neighbors joined to the current vertex by a single-face edge.
                    List<int> indexOfNakedConnectedWithOnlyOneFace = GetIndexOnEdgeNearVertexIndex(mesh, teste, tempIndexNaked);
                    tempIndexNaked = -1;
                    if (indexOfNakedConnectedWithOnlyOneFace.Count > 0)
                    {
                        // Every unvisited candidate overwrites tempIndexNaked, so the last one in
                        // neighbor order is taken. At the first vertex of a chain, this choice
                        // sets the walk direction, which is therefore not tied to face winding.
                        foreach(int i in indexOfNakedConnectedWithOnlyOneFace)
                        {
                            if (listNakedVertexGo[i] == false)
                            {
                                tempIndexNaked = i;
                            }
                        }

                        // A step that finds no unvisited candidate leaves tempIndexNaked at -1,
                        // which ends the chain.
                        if (tempIndexNaked >= 0)
                        { 
                            lstVertices.Add(tempIndexNaked);  
                            listNakedVertexGo[tempIndexNaked] = true;
                        }
                    }
                    cpt++;
                } while (tempIndexNaked>=0 && cpt<mesh.Vertices.Count);

                // The chain is stored open, and a dead end gives a shorter list that is still
                // added.
                listNake.Add(lstVertices);

                // search for a new index (the first not already gone)
                firstNakedFound = -1;
                // Vertices visited in earlier chains are skipped, so each naked vertex belongs to
                // at most one chain.
                for (int i = 0; i < teste.Length; i++)
                {
                    if (teste[i] && listNakedVertexGo[i] == false)
                    {
                        firstNakedFound = i;
                        break;
                    }
                }
            }
            return listNake;
        }

        /// <summary>
        ///  find all the naked vertices and order them in list
        /// </summary>
        /// <param name="mesh"></param>
        /// <returns></returns>
        public static List<int> ListOfNakedVertexIndexOnMeshOneList(Mesh mesh)
        {

            List<int> nakedVertices = new List<int>();

            bool[] nakedStatus = mesh.GetNakedEdgePointStatus();

            // Indices come out in ascending order and are not grouped or ordered by loop.
            for (int i = 0; i < nakedStatus.Length; i++)
            {
                if (nakedStatus[i])
                {
                    nakedVertices.Add(i);
                }
            }

            return nakedVertices;
        }





        /// <summary>
        /// Returns the neighbors of vertexIndex that continue its boundary, i.e. that are naked and
        /// share a one-face edge with it.
        /// </summary>
        public static List<int> GetIndexOnEdgeNearVertexIndex(Mesh mesh, bool[] nakedVertices, int vertexIndex)
        {
            List<int> adjacentNakedVertices = new List<int>();

            // Voisins géométriques (arêtes du mesh)
            int[] neighbors = mesh.Vertices.GetConnectedVertices(vertexIndex);

            foreach (int neighbor in neighbors)
            {
                bool isNakedNeighbor = nakedVertices[neighbor];
                // Both ends being naked is not enough. A chord between two border vertices is an
                // interior edge with two faces and is rejected here. Indices are converted to
                // topology vertices to look up the edge.
                bool isProcessed = isNakedNeighbor && mesh.TopologyEdges.GetConnectedFaces(mesh.TopologyEdges.GetEdgeIndex(mesh.TopologyVertices.TopologyVertexIndex(neighbor), mesh.TopologyVertices.TopologyVertexIndex(vertexIndex))).Length == 1;
                if (isNakedNeighbor && isProcessed)
                {
                    adjacentNakedVertices.Add(neighbor);
                }
            }

            return adjacentNakedVertices;
        }


        public static Polyline GetPolylineFromMeshVertexIndexes(Mesh mesh, List<int> lst_meshVertexIndexes, bool closed= true)
        {
            List<Point3d> points = new List<Point3d>();

            foreach (int index in lst_meshVertexIndexes)
            {
                points.Add(mesh.Vertices[index]);
            }

            // A closed polyline repeats its first vertex at the end. An empty index list gives an
            // empty polyline.
            if (closed && points.Count > 0)
            {
                points.Add(mesh.Vertices[lst_meshVertexIndexes[0]]);
            }


            return new Polyline(points);
        }



        /// <summary>
        /// Grows rings of faces outward from the seed vertices, one face ring per step, and records
        /// on each mesh vertex the step at which it was reached.
        /// </summary>
        public static void MeshRingsFromVerticesIndexes(Mesh mesh, List<int> vertexIndex, int limit, out DataTree<int> dt_facesIndexes, out double[] tab_weigthsOnVertex)
        {

            // Step 2: BFS initialization
            List<List<int>> result = new List<List<int>>();
            bool[] visitedFaces = new bool[mesh.Faces.Count];
            bool[] visitedVertices = new bool[mesh.TopologyVertices.Count];

            // Weights cover every mesh vertex. Vertices never reached keep weight 0, while seeds
            // get 1.
            tab_weigthsOnVertex = new double[mesh.Vertices.Count];

            // first layer initialization with the topology vertices of the entering indexes
            List<int> currentLayerVertices = new List<int>();
            foreach (int _vertexIndex in vertexIndex)
            {
                // Out-of-range seed indices are skipped without error, and the rest are converted
                // to topology vertices.
                if (_vertexIndex >= 0 && _vertexIndex < mesh.Vertices.Count)
                {
                    int topoIndex = mesh.TopologyVertices.TopologyVertexIndex(_vertexIndex);
                    currentLayerVertices.Add(topoIndex);
                }
            }

            // The loop stops when no new vertices remain, when ring reaches limit, or when ring
            // reaches the face count. A limit of 0 leaves an empty tree and all weights at 0.
            int ring = 0;
            // Step 3: ring construction
            while (currentLayerVertices.Count>0 && ring < limit && ring< mesh.Faces.Count)
            {
                ring++;
                HashSet<int> newFaces = new HashSet<int>();

                foreach (int currentVertex in currentLayerVertices)
                {
                    // Only the first visit sets a weight, so a vertex keeps the smallest ring
                    // number. All mesh vertices sharing the topology vertex get the same value.
                    if (!visitedVertices[currentVertex])
                    {
                        foreach (int meshVertex in mesh.TopologyVertices.MeshVertexIndices(currentVertex))
                        {
                            tab_weigthsOnVertex[meshVertex] = ring;
                        }
                    }
                    visitedVertices[currentVertex] = true;
                    
                    // A face is claimed by the first ring that touches it, so each face appears in
                    // at most one branch.
                    int[] faces = mesh.TopologyVertices.ConnectedFaces(currentVertex);
                    foreach (int face in faces)
                    {
                        if (!visitedFaces[face])
                        {
                            visitedFaces[face] = true;
                            newFaces.Add(face);
                        }
                    }
                }

                List<int> currentLayerFaces = newFaces.ToList();
                // Empty face rings are not added, so branch k of the tree is the k-th non-empty
                // ring.
                if (currentLayerFaces.Count>0)
                {
                    result.Add(currentLayerFaces);
                }


                // The next ring starts from unvisited corners of the faces just added. For a
                // single seed, ring 1 holds the faces around it, and their other corners get
                // weight 2 in the next pass.
                HashSet<int> nextLayerVertices = new HashSet<int>();
                foreach (int face in currentLayerFaces)
                {
                    foreach (int vertex in mesh.TopologyVertices.IndicesFromFace(face))
                    {
                        if (!visitedVertices[vertex])
                        {
                            nextLayerVertices.Add(vertex);
                        }
                    }
                }

                currentLayerVertices.Clear();
                currentLayerVertices.AddRange(nextLayerVertices.ToList());
            }


            // Each face ring becomes one branch of the returned tree.
            dt_facesIndexes = Tools.ListOfListsToDataTree(result);

            
        }


        public static Mesh PolylineOnMeshToRibbon(Mesh mesh, Polyline polyline, double extrusionHeight)
        {
            // Normals are rebuilt only when their count does not match the vertices, because
            // NormalAt relies on vertex normals.
            if (mesh.Normals.Count != mesh.Vertices.Count)
            {
                mesh.RebuildNormals();
            }


            Mesh ribbon = new Mesh();
            foreach (Point3d polyPoint in polyline)
            {
                // The closest point search is limited to extrusionHeight, so the projected points
                // are expected to lie within that distance of the mesh.
                MeshPoint closestpoint = mesh.ClosestMeshPoint(polyPoint,extrusionHeight);
                Vector3d normalAtClosestPoint = mesh.NormalAt(closestpoint);
                Point3d pointOnMeshSurface = mesh.PointAt(closestpoint);
                // Each point gives two vertices, one below and one above the surface along its
                // normal, so the ribbon is 2 * extrusionHeight wide. Point i owns vertices 2i and
                // 2i+1.
                ribbon.Vertices.Add(pointOnMeshSurface - normalAtClosestPoint * extrusionHeight);
                ribbon.Vertices.Add(pointOnMeshSurface + normalAtClosestPoint * extrusionHeight);
            }

            for (int i = 0; i < polyline.Count - 1; i++)
            {
                // Quad i joins the pair of point i to the pair of point i+1. For i = 0 the face is
                // 0, 1, 3, 2, and n points give n - 1 quads.
                ribbon.Faces.AddFace(i * 2, i * 2 + 1, (i + 1) * 2 + 1, (i + 1) * 2);
            }
            ribbon.Vertices.CullUnused();
            // Identical vertices are merged, so a closed polyline whose last point equals its
            // first gives a ribbon that closes on itself.
            ribbon.Vertices.CombineIdentical(true, true);
            ribbon.RebuildNormals();
            ribbon.Compact();
            return ribbon;
        }


        /// <summary>
        /// flat mesh does not match 3d mesh, this functions' uses double-Ray approach to find right position in 3d
        /// </summary>
        /// <param name="mesh"></param>
        /// <param name="lines"></param>
        /// <param name="points"></param>
        /// <param name="lineNumber"></param>
        /// <returns></returns>

        public static Mesh FlattenMesh(Mesh mesh, List<Line> lines, out List<Point3d> points, ref List<int> lineNumber)
        {
            // Both lists are replaced with new instances, so whatever the caller passed in
            // lineNumber is discarded.
            points = new List<Point3d>();
            lineNumber = new List<int>();

            MeshFlatten meshFlatten = new MeshFlatten(mesh);

            // Lines whose intersection comes back Unset are dropped without error.
            for (int j = 0; j < lines.Count; j++)
            {
                Point3d intersection = meshFlatten.GetLineIntersection(lines[j]);
                if (intersection != Point3d.Unset)
                {
                    points.Add(intersection);
                    // lineNumber[k] records which input line produced points[k], keeping the two
                    // lists aligned.
                    lineNumber.Add(j);
                }
            }

            // The flattened mesh is taken from the same MeshFlatten instance that answered the
            // intersections.
            return meshFlatten.GetMeshFlattened();
        }



        /// <summary>
        /// Orient in the same direction the mesh normal and the master normals using a closest point projection
        /// </summary>
        /// <param name="masterGeometry"></param>
        /// <param name="meshToOrient"></param>
        /// <param name="distance"></param>
        /// <returns></returns>
        public static bool OrientMesh(GeometryBase masterGeometry, ref Mesh meshToOrient, double distance)
        {
            bool meshWasOriented = false;
            // The first sample point from MeshPopulateExact is the single probe used to compare
            // normals.
            List<Point3d> pts = MeshPopulateExact(meshToOrient, 1, 1);
            Point3d testedPoint = pts[0];
            Point3d closestPoint = new Point3d();
            Vector3d normalOnClosestPoint = Vector3d.Unset;
            bool pointFound = false;
            // Each geometry type is tested in its own if. A Brep and a Mesh answer within the
            // distance limit, while the Surface branch below uses no distance limit.
            if (masterGeometry is Brep b)
            {
                ComponentIndex ci;
                double t1;
                double t2;
                pointFound = b.ClosestPoint(testedPoint, out closestPoint, out ci, out t1, out t2, distance, out normalOnClosestPoint);
            }
            // A SubD is converted to a Brep for the closest point and normal query.
            if (masterGeometry is SubD sd)
            {
                ComponentIndex ci;
                double t1;
                double t2;
                pointFound = sd.ToBrep().ClosestPoint(testedPoint, out closestPoint, out ci, out t1, out t2, distance, out normalOnClosestPoint);
            }
            if (masterGeometry is Surface s)
            {
                double u;
                double v;
                // For a Surface, the found flag is the closest-point success, and the normal is
                // evaluated at the returned parameters. closestPoint is not set in this branch.
                pointFound = s.ClosestPoint(testedPoint, out u, out v);
                normalOnClosestPoint = s.NormalAt(u, v);
            }

            if (masterGeometry is Mesh m)
            {
                if (m.ClosestPoint(testedPoint, out closestPoint, out normalOnClosestPoint, distance) > -1) 
                    pointFound = true;
            }


            // then apply invert normal if required
            if (pointFound)
            {
                // Vertex normals are needed for NormalAt on the mesh being oriented.
                if (meshToOrient.Normals.Count < meshToOrient.Vertices.Count)
                {
                    meshToOrient.RebuildNormals();
                }
                // The normal of meshToOrient is taken at the probe point itself, within the same
                // distance limit.
                MeshPoint mp = meshToOrient.ClosestMeshPoint(testedPoint, distance);
                // A negative dot product means the two normals point to opposite sides, e.g.
                // (0,0,1)*(0,0,-1) = -1.
                if (meshToOrient.NormalAt(mp) * normalOnClosestPoint < 0)
                {
                    // Vertex normals, face normals and face orientation are all flipped. The
                    // method returns true only when this flip happens.
                    meshToOrient.Flip(true, true, true);
                    meshWasOriented = true;
                }
            }
            return meshWasOriented;
        }



        /// <summary>
        /// Find the closest point and its normal on a brep, a mesh or a surface within a maximum distance
        /// </summary>
        /// <param name="geom"></param>
        /// <param name="pt"></param>
        /// <param name="maximumDistance"></param>
        /// <param name="closestPoint"></param>
        /// <param name="normal"></param>
        public static bool ClosestPoint(GeometryBase geom, Point3d pt, double maximumDistance, out Point3d closestPoint, out Vector3d normal)
        {

            // Geometry other than a Brep, Mesh or Surface returns false with an Unset normal.
            closestPoint = new Point3d();
            normal = Vector3d.Unset;
            bool pointFound = false;
            if (geom is Brep b)
            {
                ComponentIndex ci;
                double t1;
                double t2;
                pointFound = b.ClosestPoint(pt, out closestPoint, out ci, out t1, out t2, maximumDistance, out normal);
            }

            if (geom is Mesh m)
                if (m.ClosestPoint(pt, out closestPoint, out normal, maximumDistance) > -1) pointFound = true;

            // The Surface branch has no distance-limited query, so its result is compared with
            // maximumDistance afterwards.
            if (geom is Surface s)
            {
                double u;
                double v;
                s.ClosestPoint(pt, out u, out v);
                normal = s.NormalAt(u, v);
                closestPoint = s.PointAt(u, v);
                // The test is strict, so a point exactly maximumDistance away counts as not found.
                pointFound = closestPoint.DistanceTo(pt)< maximumDistance;
            }
            return pointFound;
        }


        public static Curve[] GetMeshCountour(Mesh mesh)
        {
            // Étape 1 : Extraire les arêtes naked (bords)
            List<LineCurve> boundaryEdges = new List<LineCurve>();

            // Naked topology edges, those with one attached face, are collected as separate line
            // curves.
            for (int i = 0; i < mesh.TopologyEdges.Count; i++)
            {
                if (mesh.TopologyEdges.GetConnectedFaces(i).Length == 1)
                {
                    // Arête naked : n'appartient qu'à une seule face
                    Line edgeLine = mesh.TopologyEdges.EdgeLine(i);
                    // EdgeLine gives the edge's endpoint positions, so the contour follows the
                    // mesh vertices exactly.
                    boundaryEdges.Add(new LineCurve(edgeLine));
                }
            }

            // Étape 2 : Assembler les arêtes en courbes continues
            return Curve.JoinCurves(boundaryEdges);
        }


        public static bool IsFlatMeshSelfIntersecting(Mesh mesh)
        {
            Curve[] contours = GetMeshCountour(mesh);
            bool isIntersecting = false;
            // Only the first contour is tested, so any holes of the flat mesh are ignored. A mesh
            // with no naked edges reports false.
            if (contours.Length > 0)
            {
                // Any self-intersection event at tolerance 0.001 marks the mesh as
                // self-intersecting.
                var eventsCSSelf = Intersection.CurveSelf(contours[0],0.001);
                if (eventsCSSelf.Count > 0)
                { 
                    isIntersecting = true; 
                }
            }
            return isIntersecting;
        }



        public static Mesh FlattenMeshDeprecated(Mesh mesh, List<Line> lines, out List<Point3d> points, ref List<int> lineNumber)
        {
            List<int> vert, fac;
            // The path topology for this mesh comes from MazeKruskal with a second argument of 0,
            // as vertex and face index lists.
            new MazeKruskal(mesh, 0).GetPathTopology(out vert, out fac);
            List<int> f, r;
            SortPathTopology(vert, fac, out f, out r);
            // The lists sorted by SortPathTopology are passed to the FlattenMesh overload that
            // takes two index lists, along with the caller's lines and outputs.
            return FlattenMesh(mesh, f, r, lines, out points, ref lineNumber);
        }

    }
}
