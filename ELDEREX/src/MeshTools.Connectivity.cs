using Rhino.Geometry;
using System.Collections.Generic;
using System;
using System.Linq;
using Rhino.Geometry.Intersect;
using System.Threading.Tasks;
using System.Drawing;
using Rhino.Geometry.Collections;


namespace ELDEREX
{
    /// <summary>
    /// Provides a set of static methods for common mesh operations, including translation, projection,
    /// distance analysis, mesh generation, and topology processing for use in computational geometry workflows.
    /// </summary>
    public static partial class MeshTools
    {
        #region translation

        /// <summary>
        /// Computes the translation of sampled points along a curve to the nearest intersection points on a given mesh.
        /// </summary>
        /// <param name="mesh">The mesh to intersect with the projected rays from curve sample points.</param>
        /// <param name="curve">The curve to sample points from, using uniform parameter division.</param>
        /// <param name="n">The number of sample points to generate along the curve.</param>
        /// <returns>Returns a tuple containing:
        /// - points: List of sample points on the curve (Point3d).
        /// - distances: List of signed Z-distances from each sample point to its mesh intersection (0 if no hit).
        /// - isValid: List of booleans indicating if a valid intersection was found for each point.</returns>
        public static (List<Point3d> points, List<double> distances, List<bool> isValid) GetTranslation(
            Mesh mesh,
            Curve curve,
            int n
            )
        {
            // Calculer les points le long de la courbe
            double[] curveParameters = curve.DivideByCount(n, true);
            List<Point3d> sampledPoints = new List<Point3d>();
            List<double> distances = new List<double>();
            List<bool> isValid = new List<bool>();

            // Boîte englobante du mesh pour définir la hauteur des rayons
            BoundingBox meshBBox = mesh.GetBoundingBox(false);
            BoundingBox curveBBox = curve.GetBoundingBox(false);
            // Hauteur suffisante pour éviter les intersections manquées
            double sufficientZDistance = (curveBBox.Corner(true, true, false).Z - meshBBox.Corner(true, true, true).Z);

            // Itérer sur les points de la courbe
            foreach (double param in curveParameters)
            {
                // The Z offset below goes from the highest Z of the curve's box to the lowest Z of
                // the mesh's box. Every ray therefore starts at least 10 units below the mesh.
                // Example: curve top Z 5 and mesh bottom Z -3 give 8, so a sample at Z 2 starts
                // its ray at 2 - 18 = -16.
                Point3d pt = curve.PointAt(param);
                // Point de départ du rayon (plus bas que le mesh)
                Point3d rayStartPt = pt - Vector3d.ZAxis * (sufficientZDistance + 10);
                // Rayon perpendiculaire vertical
                Ray3d ray = new Ray3d(rayStartPt, Vector3d.ZAxis);
                // MeshRay returns the ray parameter of the first face hit, or a negative value
                // when nothing is hit. The ray is a unit +Z vector starting below the mesh, so the
                // hit is the lowest mesh surface above that XY point.
                double t = Intersection.MeshRay(mesh, ray);

                // The sample point is added whether or not a hit exists, so the three output lists
                // always stay the same length and aligned by index.
                sampledPoints.Add(pt);
                // Sauvegarder le point d'intersection
                if (t > 0)
                {
                    Point3d meshPt = ray.PointAt(t);
                    // The distance is positive when the mesh lies above the curve point and
                    // negative when it lies below.
                    distances.Add(meshPt.Z - pt.Z);
                    isValid.Add(true);
                }
                else
                {
                    // A miss is stored as 0 with a false flag. Callers must read isValid to tell a
                    // miss from a real zero offset.
                    distances.Add(0);
                    isValid.Add(false);
                }
            }
            return (sampledPoints, distances, isValid);
        }


        #endregion

        #region generation

        /// <summary>
        /// Create a 2d Delaunay mesh from a list of polylines, each polyline represents a closed contour. 
        /// The polylines must not intersect.
        /// </summary>
        /// <param name="polylines"> list of composed of a single polyline.</param>
        /// <param name="plane">the 3d surface of the mesh.</param>
        public static Mesh DelaunayFromPolylines(List<Polyline> polylines, Plane plane)
        {
            List<List<Point3d>> pointsList = new List<List<Point3d>>();
            List<Point3d> pointCloud = new List<Point3d>();

            foreach (Polyline polyline in polylines)
            {
                // All polyline vertices form the point cloud, and each polyline is also passed as
                // its own edge list for the tessellation.
                pointCloud.AddRange(polyline);
                pointsList.Add(polyline.ToList());
            }

            // The points are tessellated in the given plane, so the outlines should lie in or near
            // that plane.
            return Mesh.CreateFromTessellation(pointCloud, pointsList, plane, false);

        }

        #endregion

        #region neighbors
        /// <summary>
        /// Gets the indexes of mesh vertices around a starting vertex, growing ring by ring until a minimal count is reached.
        /// </summary>
        /// <param name="mesh"> the mesh</param>
        /// <param name="meshVertexIndex"> the starting vertex index.</param>
        /// <param name="tab_tab_neighbourIndices"> the possible neighbours indices for each vertex.</param>
        /// <param name="minNumber"> the minimal number of indexes to collect</param>
        /// <param name="maxItteration"> the maximal number of ring expansions</param>
        public static List<int> GetNeighboursIndexes(Mesh mesh, int meshVertexIndex, int[][] tab_tab_neighbourIndices, int minNumber, int maxItteration = 10)
        {
            // The starting vertex is always part of the result, even when minNumber is 0 or 1.
            HashSet<int> HasIndexes = new HashSet<int>();
            HasIndexes.Add(meshVertexIndex);

            // Each pass adds one more ring of neighbours. The loop stops once the set holds at
            // least minNumber indexes or after maxItteration rings. The result can hold more than
            // minNumber indexes, since a whole ring is added at once. A small isolated region can
            // return fewer after the ring limit is reached.
            for (int i = 0; HasIndexes.Count < minNumber && i < maxItteration; HasIndexes = GetNeighboursIndexes(mesh, HasIndexes, tab_tab_neighbourIndices), i++)
            {
            }

            // The list follows HashSet order, not ring order, so the start vertex is not
            // guaranteed to come first.
            return HasIndexes.ToList();
        }

        /// <summary>
        /// Returns the input indexes plus all their direct neighbours, so the set never shrinks
        /// from one ring to the next. Every index must be a valid row of tab_tab_neighbourIndices.
        /// </summary>
        public static HashSet<int> GetNeighboursIndexes(Mesh mesh, HashSet<int> indexes, int[][] tab_tab_neighbourIndices)
        {
            HashSet<int> outputIndexes = new HashSet<int>();

            foreach (int index in indexes)
            {
                outputIndexes.Add(index);
                foreach (int neighbourIndex in tab_tab_neighbourIndices[index])
                {
                    outputIndexes.Add(neighbourIndex);
                }
            }
            return outputIndexes;
        }

        #endregion

       

        #region fibers generation

        /// <summary>
        /// Mesh the contour of a drape mesh defined by a plane and a closed curve with a regular point grid.
        /// </summary>
        /// <param name="meshDrape">The mesh containing the drape from which contour is extracted</param>
        /// <param name="planeForContour">the orientation and position of the contour</param>
        /// <param name="closedCurve">the mest share of the contour</param>
        /// <param name="lengthBetweenPoints">the length between point on the contour grid.</param>
        /// <param name="tolerance">the tolerance used for containment and point merging.</param>
        public static Mesh AddContourOnDrape(Mesh meshDrape, Plane planeForContour, Curve closedCurve, double lengthBetweenPoints, double tolerance)
        {
            // Validate inputs
            if (meshDrape == null || !meshDrape.IsValid)
                throw new ArgumentException("MeshTools.AddContourOnDrape : MeshDrape is null or invalid.");
            if (!planeForContour.IsValid)
                throw new ArgumentException("MeshTools.AddContourOnDrape :PlaneForContour is invalid.");
            if (closedCurve == null || !closedCurve.IsValid || !closedCurve.IsClosed)
                throw new ArgumentException("MeshTools.AddContourOnDrape :Curve used for contour of drape is null invalid or open !!!");
            if (lengthBetweenPoints < 0)
                throw new ArgumentException("MeshTools.AddContourOnDrape :LengthBetweenPoints must be non-negative.");
            if (tolerance < 0)
                throw new ArgumentException("MeshTools.AddContourOnDrape :Tolerance must be non-negative.");

            // --------------------Project the curve on the plane and get the contour of the drape mesh --------------------
            closedCurve.Transform(Transform.PlanarProjection(planeForContour));
            List<Point3d> points = new List<Point3d>();

            // Add points from mesh vertices that are within or on the curve
            foreach (Point3f pointf in meshDrape.Vertices)
            {
                Point3d point3d = new Point3d(pointf);

                // need closest point instead of 3d point, because of differents nornals orientations and base plane coordinate system.
                Point3d pointFromRef = planeForContour.ClosestPoint(point3d);

                // Only vertices strictly inside the projected outline are kept; vertices lying on
                // the outline are dropped here. The outline itself is filled in from curve samples
                // below. Containment is tested on each vertex's projection onto the plane, but the
                // unprojected 3D vertex is what gets stored.
                if (closedCurve.Contains(pointFromRef, planeForContour, tolerance) == PointContainment.Inside)
                    points.Add(point3d);
            }

            // generate a the 2d mesh of the curve

            // Calculate number of divisions for curve
            double curveLength = closedCurve.GetLength();
            // The division count is capped at 100000, and a zero spacing also falls back to that
            // cap. Example: a curve length of 50 with spacing 0 gives a spacing of 0.0005, which
            // is 100000 divisions.
            if (lengthBetweenPoints <= 0 || curveLength / lengthBetweenPoints > 100000)
                lengthBetweenPoints = curveLength / 100000;

            // Sample points along the curve
            closedCurve.DivideByCount((int)(curveLength / lengthBetweenPoints), true, out Point3d[] curvePoints);

            foreach (Point3d curvePoint in curvePoints)
            {
                // The ray starts on the contour plane and points along the plane's Z axis, so it
                // only finds drape faces on the positive side of the plane.
                Ray3d ray3D = new Ray3d(curvePoint, planeForContour.ZAxis);
                double t = Intersection.MeshRay(meshDrape, ray3D);
                if (t >= 0)
                {
                    Point3d contourPoint = ray3D.PointAt(t); // T is the distance from the ray point to the mesh contour
                    points.Add(contourPoint);
                }
                else
                {
                    // When no drape face is hit, the sample stays on the plane, and that part of
                    // the outline stays flat.
                    points.Add(curvePoint);
                }
            }
            //---------------------------------------------------

            CloudUniquePoints3D clOnDrape = new CloudUniquePoints3D(points);
            // Merging points within tolerance removes duplicates, such as a drape vertex lying
            // next to a curve sample. Item1 holds the unique points.
            var clean = clOnDrape.GetUniquePointsAndIndexes(tolerance);

            // No edge lists are passed, so the tessellation works from the merged point set alone.
            return Mesh.CreateFromTessellation(clean.Item1, null, planeForContour, false);
        }

        #endregion

        #region material functions

        /// <summary>
        /// Each face of mesh takes the material of the nearest reference face whose closest point
        /// lies within maxDistance. Otherwise it stays -1. tab_MaterialsPerFaceReference must be
        /// indexed by the reference mesh's face indices.
        /// </summary>
        public static int[] GetMaterialPerFaceFromAnotherMesh(Mesh meshReference, int[] tab_MaterialsPerFaceReference,  Mesh mesh, double maxDistance)
        {
            int[] tab_MaterialsPerFace = new int[mesh.Faces.Count];

            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                tab_MaterialsPerFace[i] = -1;
                MeshPoint meshPoint = meshReference.ClosestMeshPoint(mesh.FaceCenter(i), maxDistance);

                if (meshPoint != null && meshPoint.FaceIndex >= 0)
                    tab_MaterialsPerFace[i] = tab_MaterialsPerFaceReference[meshPoint.FaceIndex];
            }
            return tab_MaterialsPerFace;
        }

        /// <summary>
        /// Gets materials assigned per face by identifying connected components.
        /// </summary>
        /// <param name="mesh">The input mesh.</param>
        /// <param name="materialNumber">Output: number of materials (connected components).</param>
        /// <param name="nMaxCalculation">Maximum iterations to prevent infinite loops.</param>
        /// <returns>The tab_materialPerFace.</returns>
        public static int[] GetMaterialPerFace(Mesh mesh, ref int materialNumber, int nMaxCalculation = 1000000)
        {
            // A face value of -1 means the face has not been reached yet. A value of 0 or above is
            // its component number.
            int[] tab_materialPerFace = new int[mesh.Faces.Count]; ;

            // Initialize materials array with -1 for unvisited
            for (int i = 0; i < mesh.Faces.Count; i++)
                tab_materialPerFace[i] = -1;


            // Create face adjacency list based on shared vertices
            Dictionary<int, List<int>> dictionary_vertexFaces = FastGetVertexFaces(mesh);

            int faceIndex = -1;
            int n = 0;
            materialNumber = 0;
            // materialNumber is reset here and counts the components found. n bounds the number of
            // components started.
            while (tab_materialPerFace.NextNegative(ref faceIndex) && n++ < nMaxCalculation)
            {
                tab_materialPerFace[faceIndex] = materialNumber;

                // The visited set is created once per component, so faces are only tracked within
                // the current flood.
                HashSet<int> set_verifiedFaces = new HashSet<int> { };
                List<int> listFacesIndexes = new List<int> { faceIndex };

                // Flood fill to find connected faces
                List<int> newFaces;
                // Each pass processes one front of faces and builds the next one from faces not
                // seen before. The loop ends when a front comes out empty. j caps the number of
                // passes.
                for (int j = 0; listFacesIndexes.Count > 0 && j < 1000000; listFacesIndexes = newFaces, j++)
                {
                    newFaces = new List<int>();

                    foreach (int f in listFacesIndexes)
                    {

                        tab_materialPerFace[f] = materialNumber;

                        // Check neighbors of all vertices
                        foreach (int vertex in dictionary_vertexFaces[mesh.Faces[f].A])
                        {
                            if (set_verifiedFaces.Add(vertex))
                                newFaces.Add(vertex);
                        }
                        foreach (int vertex in dictionary_vertexFaces[mesh.Faces[f].B])
                        {
                            if (set_verifiedFaces.Add(vertex))
                                newFaces.Add(vertex);
                        }
                        foreach (int vertex in dictionary_vertexFaces[mesh.Faces[f].C])
                        {
                            if (set_verifiedFaces.Add(vertex))
                                newFaces.Add(vertex);
                        }
                        // For a triangle, D equals C, so this repeats the C lookup. The visited
                        // set keeps the repeat from adding any face twice.
                        foreach (int vertex in dictionary_vertexFaces[mesh.Faces[f].D])
                        {
                            if (set_verifiedFaces.Add(vertex))
                                newFaces.Add(vertex);
                        }
                    }
                }
                // Component numbers run from 0 up to materialNumber - 1 in the order the first
                // face of each component was found.
                materialNumber++;
            }
            return tab_materialPerFace;
        }
        /// <summary>
        /// Determines the materials associated with each face of the specified mesh, assigning a unique material index
        /// to each set of connected faces sharing a common vertex.
        /// </summary>
        /// <remarks>The method processes connectivity by traversing faces that share vertices, using
        /// breadth-first search to ensure all faces within a connected region are assigned the same material index. If
        /// the mesh contains more than the specified maximum number of iterations during connectivity analysis, some
        /// faces may not be assigned accurate material indices. This method can be used to segment a mesh into distinct
        /// parts based on face connectivity.</remarks>
        /// <param name="mesh">The mesh whose faces are to be analyzed for grouping by material. Must not be null or invalid.</param>
        /// <param name="materialNumber">When this method returns, contains the total number of material groups identified in the mesh.</param>
        /// <param name="maxIterations">The maximum number of iterations allowed while determining connectivity between faces. Defaults to 1,000,000 to
        /// prevent excessive processing on very large meshes.</param>
        /// <returns>An array of integers, where each element represents the material index assigned to the corresponding mesh
        /// face. Faces in the same group share the same material index.</returns>
        public static int[] GetMaterialPerFaceGrok(Mesh mesh, ref int materialNumber, int maxIterations = 1000000)
        {
            if (mesh == null || !mesh.IsValid)
                throw new ArgumentException("Mesh is null or invalid.");

            int[] tab_materialPerFace = new int[mesh.Faces.Count];
            // Initialize materials array
            for (int i = 0; i < mesh.Faces.Count; i++)
                tab_materialPerFace[i] = -1;

            // Create adjacency based on shared vertices
            Dictionary<int, List<int>> vertexToFaces = FastGetVertexFaces(mesh);

            // Use BFS instead of DFS for better memory usage on large meshes
            materialNumber = 0;
            Queue<int> queue = new Queue<int>();

            // Components are numbered in order of their lowest face index. Each face is marked as
            // it is queued, so no face is queued twice.
            for (int faceIndex = 0; faceIndex < mesh.Faces.Count && queue.Count < maxIterations; faceIndex++)
            {
                if (tab_materialPerFace[faceIndex] == -1)
                {
                    queue.Enqueue(faceIndex);
                    tab_materialPerFace[faceIndex] = materialNumber;

                    while (queue.Count > 0)
                    {
                        int f = queue.Dequeue();

                        // Check neighbors through shared vertices
                        int[] faceVertices = new int[] { mesh.Faces[f].A, mesh.Faces[f].B, mesh.Faces[f].C, mesh.Faces[f].D };
                        foreach (int vertex in faceVertices)
                        {
                            foreach (int neighbor in vertexToFaces[vertex])
                            {
                                // Faces connected only through a shared vertex, not a shared edge,
                                // still join the same component.
                                if (tab_materialPerFace[neighbor] == -1)
                                {
                                    tab_materialPerFace[neighbor] = materialNumber;
                                    queue.Enqueue(neighbor);
                                }
                            }
                        }
                    }
                    materialNumber++;
                }
            }

            return tab_materialPerFace;
        }

        #endregion

        #region separate meshes
        /// <summary>
        /// Splits a mesh into multiple disjoint meshes based on vertex connectivity (Grok method).
        /// </summary>
        /// <param name="meshFrom">The input mesh to split.</param>
        /// <param name="tab_materialsFromPerFace">Outputs the material indices per face.</param>
        /// <returns>A list of disjoint meshes.</returns>
        public static List<Mesh> DisjoinMeshAlongEdgesGrok(Mesh meshFrom, out int[] tab_materialsFromPerFace)
        {
            int materialCount_from = 0;
            // The per-face component numbers are also returned through the out parameter, so
            // callers can map each face to its part.
            tab_materialsFromPerFace = MeshTools.GetMaterialPerFaceGrok(meshFrom, ref materialCount_from);
            MeshMultiMaterial multiMaterial = new MeshMultiMaterial(meshFrom, tab_materialsFromPerFace.ToList(), true, 0.01, 5);
            return multiMaterial.GetSeparateMeshes();
        }


        /// <summary>
        /// Splits a mesh into multiple disjoint meshes based on vertex connectivity.
        /// </summary>
        /// <param name="meshFrom">The input mesh to split.</param>
        /// <param name="tab_materialsFromPerFace">Outputs the material indices per face.</param>
        /// <returns>A list of disjoint meshes.</returns>
        public static List<Mesh> DisjoinMeshAlongEdges(Mesh meshFrom, out int[] tab_materialsFromPerFace)
        {
            int materialCount_from = 0;
            // This does the same split as the method above, but uses the front-by-front flood fill
            // to number the components.
            tab_materialsFromPerFace = MeshTools.GetMaterialPerFace(meshFrom, ref materialCount_from);
            MeshMultiMaterial multiMaterial = new MeshMultiMaterial(meshFrom, tab_materialsFromPerFace.ToList(), true, 0.01, 5);
            return multiMaterial.GetSeparateMeshes();
        }


        #endregion

        #region topology

        /// <summary>
        /// Builds face topology of a mesh.
        /// </summary>
        /// <param name="arg_mesh">The mesh for wich the topology of vertices is created for adjencies faces</param>
        /// <returns>the vertice topology. Index = vertex index</returns>
        public static Dictionary<int, List<int>> FastGetVertexFaces(Mesh arg_mesh)
        {
            // Each key is a vertex index and each value lists the faces that use that vertex.
            // Every vertex has a key, even an unused one, so lookups by corner index never miss.
            Dictionary<int, List<int>> dictionary_vertexFaces = new Dictionary<int, List<int>>();

            for (int v = 0; v < arg_mesh.Vertices.Count; v++)
                dictionary_vertexFaces[v] = new List<int>();

            for (int f = 0; f < arg_mesh.Faces.Count; f++)
            {
                dictionary_vertexFaces[arg_mesh.Faces[f].A].Add(f);
                dictionary_vertexFaces[arg_mesh.Faces[f].B].Add(f);
                dictionary_vertexFaces[arg_mesh.Faces[f].C].Add(f);
                // For a triangle, D equals C, so the face is listed twice under C. Consumers must
                // tolerate duplicate entries.
                dictionary_vertexFaces[arg_mesh.Faces[f].D].Add(f);
            }
            return dictionary_vertexFaces;
        }


        /// <summary>
        /// Builds vertex topology of a mesh: for each vertex, find all adjacent vertices.
        /// </summary>
        /// <param name="arg_mesh">The mesh for wich the topology of vertices is created for adjencies arg_edges. The connections are done based on the faces corners. </param>
        /// <returns>A list of enumerables of type Collections.IEnumerator<int>,  granting access to integer values.
        /// Each IEnumerator give the linked vertices indexes to the given vertex. The Index for list is the vertex index.
        /// to actually get a collection of indexes, it is required to call Collections.IEnumerator .ToList() </returns>
        public static int[][] AdjencyVertexesFaces(Mesh arg_mesh)
        {
            // Here every corner of a face counts as a neighbour of every other corner. Quads
            // therefore also link their diagonal corners, unlike AdjencyVertexesEdges.
            HashSet<int>[] vertexNeighbor = new HashSet<int>[arg_mesh.Vertices.Count];

            for (int i = 0; i < arg_mesh.Vertices.Count; i++)
                vertexNeighbor[i] = new HashSet<int>();

            // Collect adjacent vertices for each vertex, treating the mesh's polyline edges as undirected.
            for (int i = 0; i < arg_mesh.Faces.Count; i++)
            {
                vertexNeighbor[arg_mesh.Faces[i].A].Add(arg_mesh.Faces[i].B);
                vertexNeighbor[arg_mesh.Faces[i].A].Add(arg_mesh.Faces[i].C);
                vertexNeighbor[arg_mesh.Faces[i].A].Add(arg_mesh.Faces[i].D);

                vertexNeighbor[arg_mesh.Faces[i].B].Add(arg_mesh.Faces[i].A);
                vertexNeighbor[arg_mesh.Faces[i].B].Add(arg_mesh.Faces[i].C);
                vertexNeighbor[arg_mesh.Faces[i].B].Add(arg_mesh.Faces[i].D);

                vertexNeighbor[arg_mesh.Faces[i].C].Add(arg_mesh.Faces[i].A);
                vertexNeighbor[arg_mesh.Faces[i].C].Add(arg_mesh.Faces[i].B);
                // Triangles store C again in D. This guard keeps C from listing itself as a
                // neighbour and skips the repeated D links.
                if (arg_mesh.Faces[i].D != arg_mesh.Faces[i].C)
                {
                    vertexNeighbor[arg_mesh.Faces[i].C].Add(arg_mesh.Faces[i].D);
                    vertexNeighbor[arg_mesh.Faces[i].D].Add(arg_mesh.Faces[i].A);
                    vertexNeighbor[arg_mesh.Faces[i].D].Add(arg_mesh.Faces[i].B);
                    vertexNeighbor[arg_mesh.Faces[i].D].Add(arg_mesh.Faces[i].C);

                }
            }

            // Each row holds the neighbours of the vertex with that index, as a plain array in
            // HashSet order without duplicates.
            int[][] tab_tab_neighborIndex = new int[arg_mesh.Vertices.Count][];
            for (int i = 0; i < arg_mesh.Vertices.Count; i++)
                tab_tab_neighborIndex[i] = vertexNeighbor[i].ToArray();

            return tab_tab_neighborIndex;
        }

        /// <summary>
        /// Builds vertex topology of a mesh: for each vertex, find all adjacent vertices.
        /// </summary>
        /// <param name="arg_mesh">The mesh for wich the topology of vertices is created for adjencies arg_edges. The connections are done based on mesh topology edges. </param>
        /// <returns>A list of enumerables of type Collections.IEnumerator<int>,  granting access to integer values.
        /// Each IEnumerator give the linked vertices indexes to the given vertex. The Index for list is the vertex index.
        /// to actually get a collection of indexes, it is required to call Collections.IEnumerator .ToList() </returns>
        public static int[][] AdjencyVertexesEdges(Mesh arg_mesh)
        {
            HashSet<int>[] vertexNeighbor = new HashSet<int>[arg_mesh.Vertices.Count];

            for (int i = 0; i < arg_mesh.Vertices.Count; i++)
                vertexNeighbor[i] = new HashSet<int>();

            // Collect adjacent vertices for each vertex, treating the mesh's polyline edges as undirected.
            for (int i = 0; i < arg_mesh.Faces.Count; i++)
            {
                // Quads link only consecutive corners (A-B, B-C, C-D, D-A), so diagonals are never
                // neighbours here.
                if (arg_mesh.Faces[i].D != arg_mesh.Faces[i].C)
                {

                    vertexNeighbor[arg_mesh.Faces[i].A].Add(arg_mesh.Faces[i].B);
                    vertexNeighbor[arg_mesh.Faces[i].B].Add(arg_mesh.Faces[i].A);

                    vertexNeighbor[arg_mesh.Faces[i].B].Add(arg_mesh.Faces[i].C);
                    vertexNeighbor[arg_mesh.Faces[i].C].Add(arg_mesh.Faces[i].B);

                    vertexNeighbor[arg_mesh.Faces[i].C].Add(arg_mesh.Faces[i].D);
                    vertexNeighbor[arg_mesh.Faces[i].D].Add(arg_mesh.Faces[i].C);

                    vertexNeighbor[arg_mesh.Faces[i].D].Add(arg_mesh.Faces[i].A);
                    vertexNeighbor[arg_mesh.Faces[i].A].Add(arg_mesh.Faces[i].D);
                }
                else
                {


                    // Triangles close back from C to A, because D repeats C.
                    vertexNeighbor[arg_mesh.Faces[i].A].Add(arg_mesh.Faces[i].B);
                    vertexNeighbor[arg_mesh.Faces[i].B].Add(arg_mesh.Faces[i].A);

                    vertexNeighbor[arg_mesh.Faces[i].B].Add(arg_mesh.Faces[i].C);
                    vertexNeighbor[arg_mesh.Faces[i].C].Add(arg_mesh.Faces[i].B);

                    vertexNeighbor[arg_mesh.Faces[i].C].Add(arg_mesh.Faces[i].A);
                    vertexNeighbor[arg_mesh.Faces[i].A].Add(arg_mesh.Faces[i].C);
                }
            }

            int[][] tab_tab_neighborIndex = new int[arg_mesh.Vertices.Count][];
            for (int i = 0; i < arg_mesh.Vertices.Count; i++)
                tab_tab_neighborIndex[i] = vertexNeighbor[i].ToArray();

            return tab_tab_neighborIndex;
        }

        #endregion


        #region MeshUV

        /// <summary>
        /// Return the weight values from a UV mesh.
        /// </summary>
        /// <param name="meshUV">Thes mesh to convert into wight data</param>
        /// <param name="useU">define if the converion is done for U value of UV mesh</param>
        /// <returns> the weight values from the UV mesh</returns>
        public static double[] GetWeightInUVmesh(Mesh meshUV, bool useU)
        {
            double[] tab_values = new double[meshUV.Vertices.Count];
            // When the texture coordinate count differs from the vertex count, the result stays
            // all zeros, one per vertex.
            if (meshUV.TextureCoordinates.Count == meshUV.Vertices.Count)
            {
                for (int i = 0; i < meshUV.TextureCoordinates.Count; i++)
                {
                    if (useU)
                        tab_values[i] = meshUV.TextureCoordinates[i].X;
                    else
                        tab_values[i] = meshUV.TextureCoordinates[i].Y;
                }
            }
            return tab_values;
        }

        /// <summary>
        /// Set The weights as U and V values in a given mesh
        /// </summary>
        /// <param name="mesh">the mesh that will store the weights in U and V</param>
        /// <param name="tab_weights">the weights values</param>
        public static void SetWeightAsUVToMesh(ref Mesh mesh, double[] tab_weights)
        {
            if (tab_weights.Length != mesh.Vertices.Count)
            {
                throw new Exception("ELDEREX : MeshTools ; SetWeightAsUVToMesh : The number of weights must be the same as the number of vertices in the mesh. There is " + tab_weights.Length.ToString() + " weights in tab_weights and  " + mesh.Vertices.Count.ToString() + " vertices in Mesh");
            }

            // Existing texture coordinates are replaced, so any earlier UV mapping is lost.
            mesh.TextureCoordinates.Clear();
            Point2f[] p2fs = new Point2f[mesh.Vertices.Count];

            for (int i = 0; i < mesh.Vertices.Count; i++)
                p2fs[i] = new Point2f(tab_weights[i], tab_weights[i]);

            mesh.TextureCoordinates.AddRange(p2fs);
        }

        /// <summary>
        /// Create a mesh based on a given one with changing the x and y of vertice pos with the values of U and Z from mesh texture / UV.
        /// </summary>
        /// <param name="mesh3d"> the mesh used with a given and rearranges mesh texture / UV</param>
        /// <param name="scaleX"> the scale apply for x</param>
        /// <param name="scaleY"> the scale apply for y</param>
        /// <returns> a new mesh based on de mesh3d data but without the third dimention, the mesh is a plane.</returns>
        public static Mesh MeshUV(Mesh mesh3d, double scaleX = 1, double scaleY = 1)
        {
            // The input mesh is left untouched; only the copy is rebuilt.
            Mesh mesh2d = mesh3d.DuplicateMesh();
            if (mesh3d.TextureCoordinates.Count > 0)
            {
                Point3d[] p3ds = new Point3d[mesh3d.TextureCoordinates.Count];

                for (int i = 0; i < mesh3d.TextureCoordinates.Count; i++)
                    p3ds[i] = new Point3d(mesh3d.TextureCoordinates[i].X * scaleX, mesh3d.TextureCoordinates[i].Y * scaleY, 0);

                // Faces keep their vertex indexes, so each face is drawn on the texture points
                // with the same indexes. This relies on one texture coordinate per vertex.
                mesh2d.Vertices.Clear();
                mesh2d.Vertices.AddVertices(p3ds);
                // All new vertices lie at Z 0, so the normals are rebuilt for the flat layout.
                mesh2d.RebuildNormals();
            }

            return mesh2d;
        }


        #endregion

        #region division of the mesh

        /// <summary>
        /// Divides a mesh along specified edges, producing a new mesh with additional vertices at edge midpoints and
        /// associated weights.
        /// </summary>
        /// <remarks>Each selected edge is split into two, with new vertices at their midpoints, and the
        /// corresponding faces are rebuilt accordingly. The method produces a denser mesh, preserving the original
        /// topology while allowing for weighted attributes to be assigned to both the original and new
        /// vertices.</remarks>
        /// <param name="mesh">The source mesh to be modified. Cannot be null or invalid.</param>
        /// <param name="Be">A list of boolean values indicating which edges of the mesh should be divided. The list must contain an
        /// entry for each edge in the mesh topology.</param>
        /// <param name="newMesh">When this method returns, contains the new mesh with additional vertices and updated faces. Cannot be null
        /// after the operation.</param>
        /// <param name="tab_weights">When this method returns, contains an array of weights corresponding to the number of vertices in the new
        /// mesh. Weights are assigned to vertices adjacent to the selected edges.</param>
        /// <param name="quad">A value indicating whether the mesh is topologically quad (true) or triangular (false). The policy for triangles is here tris</param>
        public static void SubdivideMeshOnEdgesMethod_0_1(Mesh mesh, List<bool> Be, out Mesh newMesh, out double[] tab_weights, bool quad)
        {
            newMesh = new Mesh();
            // The vertex layout is the original vertices, then one midpoint per topology edge at
            // vertexCount_init + edge index, then one centre per face. Example: a single quad with
            // 4 vertices and 4 edges gives 9 vertices, with the centre at index 8.
            newMesh.Vertices.AddVertices(mesh.Vertices);

            // index other vertices
            List<Point3d> newPoints = new List<Point3d>();
            // Every edge is split and every face rebuilt whether it is marked or not. Be only
            // decides the weights.
            for (int j = 0; j < mesh.TopologyEdges.Count; j++)
                newPoints.Add(mesh.TopologyEdges.EdgeLine(j).PointAt(0.5));
            newMesh.Vertices.AddVertices(newPoints);

            // index faces
            List<Point3d> newFacePoints = new List<Point3d>();
            for (int j = 0; j < mesh.Faces.Count; j++)
                newFacePoints.Add(mesh.FaceCenter(j));
            newMesh.Vertices.AddVertices(newFacePoints);

            // Now create new faces
            int vertexCount_init = mesh.Vertices.Count;
            int edgeCount = mesh.TopologyEdges.Count;
            int faceCount = mesh.Faces.Count;
            int newVertexCount = vertexCount_init + edgeCount + faceCount;
            tab_weights = new double[newVertexCount];
            for (int fi = 0; fi < mesh.Faces.Count; fi++)
            {
                List<int> faceVertices = new List<int>();
                List<int> faceEdges = new List<int>();
                faceVertices.Add(mesh.Faces[fi].A);
                faceVertices.Add(mesh.Faces[fi].B);
                faceVertices.Add(mesh.Faces[fi].C);
                if (mesh.Faces[fi].IsQuad)
                    faceVertices.Add(mesh.Faces[fi].D);
                for (int v = 0; v < faceVertices.Count; v++)
                {
                    int vv = faceVertices[v];
                    int vj = faceVertices[(v + 1) % faceVertices.Count];
                    // Edges are found through topology vertices, so unwelded copies of one point
                    // share an edge. The corner weights, though, are set on the mesh vertex
                    // indexes of this face.
                    int ei = mesh.TopologyEdges.GetEdgeIndex(mesh.TopologyVertices.TopologyVertexIndex(vv), mesh.TopologyVertices.TopologyVertexIndex(vj));
                    faceEdges.Add(ei);
                    if (Be[ei])
                    {
                        // A marked edge gives weight 1 to its midpoint and both end vertices.
                        // Everything else, face centres included, stays 0.
                        tab_weights[ei + vertexCount_init] = 1;
                        tab_weights[vv] = 1;
                        tab_weights[vj] = 1;
                    }
                }
                for (int v = 0; v < faceVertices.Count; v++)
                {
                    int vi = faceVertices[v]; // Vertex index
                    int ei_vi_next = faceEdges[v] + vertexCount_init; // Edge index (next)
                    int fi_vi = vertexCount_init + edgeCount + fi; // Face index
                    // The previous edge is faceEdges[v - 1], wrapped around. Example: for v = 0 on a quad
                    // it is faceEdges[3].
                    int ei_vi = faceEdges[(v - 1 + faceEdges.Count) % faceEdges.Count] + vertexCount_init; // Edge index (previous)

                    // Create faces 
                    if (quad)
                    {
                        // Each corner becomes one quad: corner, next edge midpoint, face centre,
                        // previous edge midpoint. A quad yields 4 faces and a triangle 3.
                        newMesh.Faces.AddFace(new MeshFace(vi, ei_vi_next, fi_vi, ei_vi));
                    }
                    else
                    {
                        // Triangle mode splits each corner quad in two along the corner-to-centre
                        // line. A quad then yields 8 triangles and a triangle 6.
                        newMesh.Faces.AddFace(new MeshFace(vi, ei_vi_next, fi_vi));
                        newMesh.Faces.AddFace(new MeshFace(ei_vi, vi, fi_vi));
                    }
                }
            }
        }

        /// <summary>
        /// Divides a mesh along specified edges, producing a new mesh with additional vertices at edge midpoints and
        /// associated weights.
        /// </summary>
        /// <remarks>Each selected edge is split into two, with new vertices at their midpoints, and the
        /// corresponding faces are rebuilt accordingly. The method produces a denser mesh, preserving the original
        /// topology while allowing for weighted attributes to be assigned to both the original and new
        /// vertices.</remarks>
        /// <param name="mesh">The source mesh to be modified. Cannot be null or invalid.</param>
        /// <param name="Be">A list of boolean values indicating which edges of the mesh should be divided. The list must contain an
        /// entry for each edge in the mesh topology.</param>
        /// <param name="newMesh">When this method returns, contains the new mesh with additional vertices and updated faces. Cannot be null
        /// after the operation.</param>
        /// <param name="tab_weights">When this method returns, contains an array of weights corresponding to the number of vertices in the new
        /// mesh. Weights are assigned to vertices adjacent to the selected edges.</param>
        public static void SubdivideMeshOnEdgesMethod_2(Mesh mesh, List<bool> Be, out Mesh newMesh, out double[] tab_weights)
        {
            newMesh = new Mesh();
            newMesh.Vertices.AddVertices(mesh.Vertices);

            // Add new points at edge midpoints
            List<Point3d> newPoints = new List<Point3d>();
            for (int j = 0; j < mesh.TopologyEdges.Count; j++)
            {
                // Get vertex indexes from topology edge, then use MeshVertexIndices to get vertex indexes from topology vertex.
                AdjacentVertexIndexFromEdge(mesh, j);
                Rhino.IndexPair pair = mesh.TopologyEdges.GetTopologyVertices(j);
                // The midpoint uses the first mesh vertex of each topology vertex. This matches
                // the edge's position when copies share a location.
                int v1 = mesh.TopologyVertices.MeshVertexIndices(pair.I)[0];
                int v2 = mesh.TopologyVertices.MeshVertexIndices(pair.J)[0];
                Point3d midpoint = ((Point3d)mesh.Vertices[v1] + (Point3d)mesh.Vertices[v2]) / 2;
                newPoints.Add(midpoint);
            }        
            
            newMesh.Vertices.AddVertices(newPoints);

            // Now create new faces, attributing weights
            int vertexCount_init = mesh.Vertices.Count;
            int edgeCount = mesh.TopologyEdges.Count;
            // There are no face centres here, so the new mesh has only original vertices plus edge
            // midpoints.
            int newVertexCount = vertexCount_init + edgeCount;
            tab_weights = new double[newVertexCount];
            for (int fi = 0; fi < mesh.Faces.Count; fi++)
            {
                List<int> faceVertices = new List<int>();
                List<int> faceEdges = new List<int>();
                faceVertices.Add(mesh.Faces[fi].A);
                faceVertices.Add(mesh.Faces[fi].B);
                faceVertices.Add(mesh.Faces[fi].C);
                if (mesh.Faces[fi].IsQuad)
                    faceVertices.Add(mesh.Faces[fi].D);
                for (int v = 0; v < faceVertices.Count; v++)
                {
                    int vv = faceVertices[v];
                    int vj = faceVertices[(v + 1) % faceVertices.Count];
                    int ei = mesh.TopologyEdges.GetEdgeIndex(mesh.TopologyVertices.TopologyVertexIndex(vv), mesh.TopologyVertices.TopologyVertexIndex(vj));
                    faceEdges.Add(ei);
                    if (Be[ei])
                    {
                        tab_weights[ei + vertexCount_init] = 1;
                        tab_weights[vv] = 1;
                        tab_weights[vj] = 1;
                    }
                }
                for (int v = 0; v < faceVertices.Count; v++)
                {
                    int vi = faceVertices[v]; // Vertex index for the current face vertex index
                    int ei_vi_next = faceEdges[v] + vertexCount_init; // Index for the vertex on the current edge 

                    // Create faces 
                    int ei_vi = faceEdges[(v - 1 + faceEdges.Count) % faceEdges.Count] + vertexCount_init; // Edge index (previous)
                    int ei_vi_last = faceEdges[(v + 1) % faceEdges.Count] + vertexCount_init; // Edge index (next)
                    // Each corner gets a triangle made of the corner and the midpoints of its two
                    // adjacent edges.
                    newMesh.Faces.AddFace(new MeshFace(vi, ei_vi_next, ei_vi));
                    // The inner region between the midpoints is filled as a fan. A quad adds (e3,
                    // e0, e1) and (e3, e1, e2); a triangle adds only (e2, e0, e1).
                    if (v < faceVertices.Count - 2)
                        newMesh.Faces.AddFace(new MeshFace(faceEdges[faceEdges.Count - 1] + vertexCount_init, ei_vi_next, ei_vi_last));
                    

                }
            }
        }

        /// <summary>
        ///  Divides a mesh along specified edges, producing a new mesh with additional vertices at edge midpoints and
        /// associated weights.
        /// </summary>
        /// <param name="mesh"></param>
        /// <param name="Be"></param>
        /// <param name="newMesh"></param>
        /// <param name="tab_weights"></param>
        /// <param name="method"> if 0, the method subdivide keeping quad topology. If 1, the method subdivide quads with triangles</param>
        public static void SubdivideMeshOnEdges(Mesh mesh, List<bool> Be, out Mesh newMesh, out double[] tab_weights, int method)
        {
            if (mesh == null || !mesh.IsValid)
                throw new ArgumentException("SubdivideMeshOnEdges : Mesh is null or invalid.");
            // Be needs exactly one flag per topology edge, because the subdivision indexes it by
            // topology edge index.
            if (Be == null || Be.Count != mesh.TopologyEdges.Count)
                throw new ArgumentException("SubdivideMeshOnEdges : EdgeFlags must match the number of topology edges.");

            // Any method value other than 0 or 1, negatives included, uses the midpoint-only
            // triangle subdivision.
            if (method == 0)
                SubdivideMeshOnEdgesMethod_0_1(mesh, Be, out newMesh, out tab_weights, true);
            else if (method == 1)
                SubdivideMeshOnEdgesMethod_0_1(mesh, Be, out newMesh, out tab_weights, false);
            else
                SubdivideMeshOnEdgesMethod_2(mesh, Be, out newMesh, out tab_weights);
        }

        #endregion

        #region contour analysis

        /// <summary>
        /// Normalize distances from the closest distance to curves from a mesh vertices. For index i the normalized distance will be an index of curve surface proportional to the distance on the curve.
        /// </summary>
        /// <param name="arg_mesh">the mesh used for distance.</param>
        /// <param name="arg_lst_curves">The contour used for distance calculation </param>
        /// <param name="out_tab_normalizedValues">the normalized distance for each vertex index</param>
        public static void NormalizedDistanceOnMeshVertexFromCurve(Mesh arg_mesh, List<Curve> arg_lst_curves, out double[] out_tab_normalizedValues)
        {
            int vertexesCount = arg_mesh.Vertices.Count;
            double[] distances_in = new double[vertexesCount];

            // You can notice that the vertice vector is not calculated the same way as an plankton mesh.
            // The mesh mesh can contains quad faces. And here we use the quad points, not an average of 3 points
            if (arg_mesh.Normals == null || arg_mesh.Normals.Count < arg_mesh.Vertices.Count)
                arg_mesh.RebuildNormals();

            // Each iteration writes only its own vertex slot, so the parallel writes do not
            // overlap.
            Parallel.For(0, vertexesCount,
                i => NormalizedDistanceOnVerticeMesh(arg_mesh, i, arg_lst_curves, ref distances_in));

            out_tab_normalizedValues = distances_in;
        }



        /// <summary>
        /// Calculates and normalizes the closest distance between a given vertice of a mesh and several curves.
        /// This is used for measuring distance on the surface of the mesh. 
        /// It is not exactly the closest distance between the curves and the mesh, the closest distance between the curves ans the vertice is rather calculated.
        /// </summary>
        /// <param name="arg_mesh">the mesh used for distance.</param>
        /// <param name="arg_vertexIndex">The vertice index from the mesh </param>
        /// <param name="arg_lst_curves">The contour used for distance calculation </param>
        /// <param name="ref_tab_normalizedLength">An array that serves as a buffer where the results are stored</param>
        public static void NormalizedDistanceOnVerticeMesh(Mesh arg_mesh, int arg_vertexIndex, List<Curve> arg_lst_curves, ref double[] ref_tab_normalizedLength)
        {
            if (arg_mesh.Normals == null || arg_mesh.Normals.Count < arg_mesh.Vertices.Count)
                return;

            if (arg_lst_curves == null || arg_lst_curves.Count < 1)
                return;

            // initialization cannot be 0.0
            double distance = double.MaxValue;
            double distance_candidate = 0.0d;
            double normalizedLength = 0.0d;
            double pt_parm = 0.0d;


            // The first curve sets the starting best distance. If its closest point fails,
            // distance stays at MaxValue and the first later curve that succeeds replaces it.
            if (arg_lst_curves[0].ClosestPoint(arg_mesh.Vertices[arg_vertexIndex], out pt_parm))
            {
                distance = new Point3d(arg_mesh.Vertices[arg_vertexIndex]).DistanceTo(arg_lst_curves[0].PointAt(pt_parm));
                // The value is the arc length from the start of the curve's domain to the closest
                // point, divided by the total length, so it runs from 0 to 1. Example: a closest
                // point 5 units along a curve 20 units long gives 0.25.
                normalizedLength = arg_lst_curves[0].GetLength(new Interval(arg_lst_curves[0].Domain.Min, pt_parm)) / arg_lst_curves[0].GetLength();
            }

            for (int i = 1; i < arg_lst_curves.Count; i++)
            {
                if (arg_lst_curves[i].ClosestPoint(arg_mesh.Vertices[arg_vertexIndex], out pt_parm))
                {
                    distance_candidate = new Point3d(arg_mesh.Vertices[arg_vertexIndex]).DistanceTo(arg_lst_curves[i].PointAt(pt_parm));
                    // Only a strictly smaller distance replaces the current one, so on a tie the
                    // earlier curve in the list wins.
                    if (distance_candidate < distance)
                    {
                        distance = distance_candidate;
                        normalizedLength = arg_lst_curves[i].GetLength(new Interval(arg_lst_curves[i].Domain.Min, pt_parm)) / arg_lst_curves[i].GetLength();
                    }
                }
            }
            // Only the normalized position along the winning curve is stored, not the distance
            // itself. A vertex whose closest point fails on every curve gets 0.
            ref_tab_normalizedLength[arg_vertexIndex] = normalizedLength;
        }

        #endregion
    }
}
