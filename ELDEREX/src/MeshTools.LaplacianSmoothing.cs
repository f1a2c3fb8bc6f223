using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Collections;

namespace ELDEREX {
    /// <summary>
    /// Comprehensive toolkit for Rhino Mesh processing, including Laplacian smoothing,
    /// separation, and extrusion operations.
    /// </summary>
    public static partial class MeshTools {
        /// <summary>
        /// Performs Laplacian smoothing on a mesh, with constraints on naked edges, specific vertices, edges, and faces.
        /// </summary>
        public static Tuple<Mesh, Vector3d[]> LaplacianSmoothing(
            Mesh mesh,
            bool nakedEdges,
            List<int> Iv,
            List<int> Ie,
            List<int> Ifaces,
            int iters) {
            // The input mesh is never modified; all work happens on this copy, and the returned
            // displacements are measured against the input.
            Mesh newMesh = mesh.DuplicateMesh();
            // Keeps vertex positions in double precision so small per-iteration moves are not
            // rounded away by single-precision storage.
            newMesh.Vertices.UseDoublePrecisionVertices = true;

            // Pre-calculate requirements
            int vCount = newMesh.Vertices.Count;
            Point3d[] currentVertices = newMesh.Vertices.ToPoint3dArray();
            // Taken from the input mesh. The copy has the same vertex order, so index i means the
            // same vertex in both arrays.
            Point3d[] originalVertices = mesh.Vertices.ToPoint3dArray();
            Point3d[] nextVertices = new Point3d[vCount];
            Vector3d[] displacementVectors = new Vector3d[vCount];

            // Cache neighbor indices
            int[][] neighborIndices = new int[vCount][];
            // Neighbour lists are cached once because the connectivity does not change between
            // iterations; only the positions move.
            for(int i = 0; i < vCount; i++)
                neighborIndices[i] = newMesh.Vertices.GetConnectedVertices(i);

            // Build lock status array
            bool[] isVertexLocked = new bool[vCount];
            if(nakedEdges) {
                // The naked-point status array has one entry per vertex, so its indices line up
                // with isVertexLocked.
                bool[] nakedStatus = newMesh.GetNakedEdgePointStatus();
                for(int i = 0; i < nakedStatus.Length; i++)
                    if(nakedStatus[i])
                        isVertexLocked[i] = true;
            }

            // Every index in Iv must be in [0, vCount), or the assignment throws
            // IndexOutOfRangeException.
            if(Iv != null)
                foreach(int vIndex in Iv)
                    isVertexLocked[vIndex] = true;

            if(Ie != null && Ie.Count > 0) {
                // Edge and face indices refer to the input mesh. They still match the copy because
                // no vertices or faces have been added or removed yet.
                MeshTopologyEdgeList topoEdges = mesh.TopologyEdges;
                MeshTopologyVertexList topoVertices = mesh.TopologyVertices;
                foreach(int eIndex in Ie) {
                    IndexPair topologyVertices = topoEdges.GetTopologyVertices(eIndex);
                    // A topology vertex can stand for several coincident mesh vertices (for
                    // example at unwelded seams). All of them are locked so the seam cannot tear
                    // open.
                    foreach(int vI in topoVertices.MeshVertexIndices(topologyVertices.I))
                        isVertexLocked[vI] = true;
                    foreach(int vJ in topoVertices.MeshVertexIndices(topologyVertices.J))
                        isVertexLocked[vJ] = true;
                }
            }

            if(Ifaces != null && Ifaces.Count > 0) {
                MeshFaceList faces = mesh.Faces;
                foreach(int fIndex in Ifaces) {
                    MeshFace meshFace = faces[fIndex];
                    isVertexLocked[meshFace.A] = true;
                    isVertexLocked[meshFace.B] = true;
                    isVertexLocked[meshFace.C] = true;
                    // Triangles have no fourth vertex, so D is only locked for quads.
                    if(meshFace.IsQuad) isVertexLocked[meshFace.D] = true;
                }
            }

            // Iterative smoothing
            for(int iter = 0; iter < iters; iter++) {
                // Parallel loop for better performance
                Parallel.For(0, vCount, i => {
                    // Locked vertices are copied through unchanged. Without this, the swap would
                    // leave them holding a stale value from two iterations earlier.
                    if(isVertexLocked[i]) {
                        nextVertices[i] = currentVertices[i];
                        return;
                    }

                    int[] neighbors = neighborIndices[i];
                    // An isolated vertex has no neighbours. It is kept in place, which also avoids
                    // dividing by zero below.
                    if(neighbors == null || neighbors.Length == 0) {
                        nextVertices[i] = currentVertices[i];
                        return;
                    }

                    // Each thread reads only currentVertices and writes only its own slot in
                    // nextVertices. That makes the parallel result independent of the order the
                    // vertices are processed in.
                    double sumX = 0, sumY = 0, sumZ = 0;
                    for(int j = 0; j < neighbors.Length; j++) {
                        Point3d p = currentVertices[neighbors[j]];
                        sumX += p.X;
                        sumY += p.Y;
                        sumZ += p.Z;
                    }

                    double invCount = 1.0 / neighbors.Length;
                    // Plain average of the neighbours. For example, neighbours at (0,0,0), (2,0,0)
                    // and (1,3,0) move the vertex to (1,1,0).
                    nextVertices[i] = new Point3d(sumX * invCount, sumY * invCount, sumZ * invCount);
                });

                // Swap references instead of copying
                var temp = currentVertices;
                // Swapping the buffers avoids allocating a new array per iteration. Every slot of
                // nextVertices is rewritten on the next pass, so nothing stale leaks through.
                currentVertices = nextVertices;
                nextVertices = temp;
            }

            // Calculate displacement vectors using parallel loop
            Parallel.For(0, vCount, i => {
                // With iters at zero or less, the loop never runs and every displacement is the
                // zero vector.
                displacementVectors[i] = currentVertices[i] - originalVertices[i];
            });

            // Set new vertices
            for(int i = 0; i < vCount; i++)
                newMesh.Vertices.SetVertex(i, currentVertices[i]);
            newMesh.Normals.ComputeNormals();
            // Compact runs after the vertex positions have been written, so it sees the final
            // geometry.
            newMesh.Compact(); // Clean up removed geometry

            return new Tuple<Mesh, Vector3d[]>(newMesh, displacementVectors);
        }

        /// <summary>
        /// Optimized Laplacian smoothing.
        /// </summary>
        public static Tuple<Mesh, Vector3d[]> FastLaplacianSmoothing(
            Mesh mesh,
            bool nakedEdges,
            List<int> Iv,
            List<int> Ie,
            List<int> Ifaces,
            int iters) {
            Mesh newMesh = mesh.DuplicateMesh();
            newMesh.Vertices.UseDoublePrecisionVertices = true;
            int vCount = newMesh.Vertices.Count;

            Point3d[] currentVertices = newMesh.Vertices.ToPoint3dArray();
            Point3d[] originalVertices = mesh.Vertices.ToPoint3dArray();
            Point3d[] nextVertices = new Point3d[vCount];
            Vector3d[] displacementVectors = new Vector3d[vCount];

            int[][] neighborIndices = new int[vCount][];
            for(int i = 0; i < vCount; i++)
                neighborIndices[i] = newMesh.Vertices.GetConnectedVertices(i);

            // Uses the shared helper. Edge and face indices are resolved against the input mesh,
            // and naked status against the copy.
            bool[] isVertexLocked = BuildLockArray(mesh, newMesh, nakedEdges, Iv, Ie, Ifaces);

            // Below this vertex count the cost of scheduling threads outweighs the benefit, so a
            // serial loop is used instead.
            bool useParallel = vCount > 20000;

            for(int iter = 0; iter < iters; iter++) {
                if(useParallel) {
                    // Create chunks of 5,000 vertices to balance thread overhead and cache locality
                    var rangePartitioner = System.Collections.Concurrent.Partitioner.Create(0, vCount, 5000);

                    // Each range covers up to 5,000 consecutive vertices, so a 20,001-vertex mesh
                    // gets 5 ranges. Ranges never overlap, so no two threads write the same slot
                    // of nextVertices.
                    Parallel.ForEach(rangePartitioner, (range) => {
                        for(int i = range.Item1; i < range.Item2; i++)
                            SmoothVertex(i, currentVertices, nextVertices, neighborIndices, isVertexLocked);
                    });
                }
                else {
                    for(int i = 0; i < vCount; i++)
                        SmoothVertex(i, currentVertices, nextVertices, neighborIndices, isVertexLocked);
                }
                Point3d[] temp = currentVertices;
                currentVertices = nextVertices;
                nextVertices = temp;
            }

            for(int i = 0; i < vCount; i++)
                displacementVectors[i] = currentVertices[i] - originalVertices[i];

            for(int i = 0; i < vCount; i++)
                newMesh.Vertices.SetVertex(i, currentVertices[i]);
            newMesh.Normals.ComputeNormals();
            newMesh.Compact();

            return new Tuple<Mesh, Vector3d[]>(newMesh, displacementVectors);
        }

        /// <summary>
        /// One Jacobi-style update: reads only current and writes only next[i]. This keeps it safe
        /// to call from several threads at once.
        /// </summary>
        private static void SmoothVertex(int i, Point3d[] current, Point3d[] next, int[][] neighbors, bool[] locks) {
            if(locks[i]) {
                next[i] = current[i];
                return;
            }

            int[] neighs = neighbors[i];
            // No null check is done here; the neighbour array must be non-null for every vertex.
            int count = neighs.Length;
            if(count == 0) {
                next[i] = current[i];
                return;
            }

            double sumX = 0, sumY = 0, sumZ = 0;
            for(int n = 0; n < count; n++) {
                int idx = neighs[n];
                sumX += current[idx].X;
                sumY += current[idx].Y;
                sumZ += current[idx].Z;
            }

            double invCount = 1.0 / count;
            next[i] = new Point3d(sumX * invCount, sumY * invCount, sumZ * invCount);
        }

        private static bool[] BuildLockArray(
            Mesh origMesh, Mesh meshOut, bool naked, List<int> Iv, List<int> Ie, List<int> Ifaces) {
            // Sized by the copy's vertex count. The copy matches the original's count because both
            // come from the same duplicate.
            bool[] locks = new bool[meshOut.Vertices.Count];

            if(naked) {
                bool[] naked_status = meshOut.GetNakedEdgePointStatus();
                for(int i = 0; i < naked_status.Length; i++)
                    if(naked_status[i])
                        locks[i] = true;
            }

            if(Iv != null)
                foreach(int v in Iv)
                    locks[v] = true;

            // Unlike the inline version, an empty list is accepted here and simply has no effect.
            if(Ie != null) {
                var origEdges = origMesh.TopologyEdges;
                var origVerts = origMesh.TopologyVertices;

                foreach(int eIdx in Ie) {
                    IndexPair topVtxs = origEdges.GetTopologyVertices(eIdx);
                    foreach(int vi in origVerts.MeshVertexIndices(topVtxs.I)) locks[vi] = true;
                    foreach(int vi in origVerts.MeshVertexIndices(topVtxs.J)) locks[vi] = true;
                }
            }

            if(Ifaces != null) {
                foreach(int fIdx in Ifaces) {
                    MeshFace f = origMesh.Faces[fIdx];
                    // Chained assignment locks all three triangle corners in one statement.
                    locks[f.A] = locks[f.B] = locks[f.C] = true;
                    if(f.IsQuad) locks[f.D] = true;
                }
            }

            return locks;
        }

        /// <summary>
        /// Performs Cotangent-Weighted Laplacian Smoothing on an organic mesh.
        /// This method preserves surface area and prevents vertices from shrinking toward the centroid.
        /// </summary>
        public static Tuple<Mesh, Vector3d[]> CotangentLaplacianSmoothing(
            Mesh mesh,
            bool nakedEdges,
            List<int> Iv,
            List<int> Ie,
            List<int> Ifaces,
            int iters,
            double damping = 1.0) {
            Mesh newMesh = mesh.DuplicateMesh();
            newMesh.Vertices.UseDoublePrecisionVertices = true;

            // Cotangent math is ONLY valid on triangles. If the user passes a quad mesh, 
            // we must convert it on the duplicated mesh to prevent math errors and crashes.
            if(newMesh.Faces.QuadCount > 0) { newMesh.Faces.ConvertQuadsToTriangles(); }

            // Counted after the conversion, so it covers the triangulated copy.
            int vCount = newMesh.Vertices.Count;

            Point3d[] currentVertices = newMesh.Vertices.ToPoint3dArray();
            Point3d[] originalVertices = mesh.Vertices.ToPoint3dArray(); // For displacement vectors
            Point3d[] nextVertices = new Point3d[vCount];
            Vector3d[] displacementVectors = new Vector3d[vCount];

            // Cache neighbor indices
            int[][] neighborIndices = new int[vCount][];
            for(int i = 0; i < vCount; i++)
                neighborIndices[i] = newMesh.Vertices.GetConnectedVertices(i);

            // Build lock status array
            bool[] isVertexLocked = new bool[vCount];
            if(nakedEdges) {
                bool[] nakedStatus = newMesh.GetNakedEdgePointStatus();
                for(int i = 0; i < nakedStatus.Length; i++)
                    if(nakedStatus[i])
                        isVertexLocked[i] = true;
            }

            if(Iv != null)
                foreach(int vIndex in Iv)
                    isVertexLocked[vIndex] = true;

            if(Ie != null && Ie.Count > 0) {
                MeshTopologyEdgeList topoEdges = mesh.TopologyEdges;
                MeshTopologyVertexList topoVertices = mesh.TopologyVertices;
                foreach(int eIndex in Ie) {
                    IndexPair topologyVertices = topoEdges.GetTopologyVertices(eIndex);
                    foreach(int vI in topoVertices.MeshVertexIndices(topologyVertices.I))
                        isVertexLocked[vI] = true;
                    foreach(int vJ in topoVertices.MeshVertexIndices(topologyVertices.J))
                        isVertexLocked[vJ] = true;
                }
            }

            // Face indices refer to the input mesh, whose face list still holds quads. So D is
            // checked here even though the copy is all triangles.
            if(Ifaces != null && Ifaces.Count > 0) {
                MeshFaceList faces = mesh.Faces;
                foreach(int fIndex in Ifaces) {
                    MeshFace meshFace = faces[fIndex];
                    isVertexLocked[meshFace.A] = true;
                    isVertexLocked[meshFace.B] = true;
                    isVertexLocked[meshFace.C] = true;
                    if(meshFace.IsQuad) isVertexLocked[meshFace.D] = true;
                }
            }

            // Build a lookup table so we can instantly find the "opposite" vertices for any given edge.
            // Using a long dictionary key where (v1 << 32) | v2 acts as a fast composite key.
            Dictionary<long, List<int>> edgeOpposites = BuildEdgeOppositeLookup(newMesh);

            // Iterative smoothing
            for(int iter = 0; iter < iters; iter++) {
                // Captures the buffer being read in this iteration so the lambda reads one
                // consistent snapshot.
                Point3d[] tempCurrent = currentVertices;

                Parallel.For(0, vCount, i => {
                    if(isVertexLocked[i]) {
                        nextVertices[i] = currentVertices[i];
                        return;
                    }

                    int[] neighbors = neighborIndices[i];
                    if(neighbors == null || neighbors.Length == 0) {
                        nextVertices[i] = currentVertices[i];
                        return;
                    }

                    Point3d pI = tempCurrent[i];
                    double totalWeight = 0;
                    double sumX = 0, sumY = 0, sumZ = 0;

                    for(int j = 0; j < neighbors.Length; j++) {
                        int neighborIdx = neighbors[j];
                        Point3d pJ = tempCurrent[neighborIdx];

                        // The key is order-independent, so the edge is found whichever end is i.
                        long edgeKey = GetEdgeKey(i, neighborIdx);
                        double weight = 0.0;

                        // Find the "opposite" points that form the two triangles resting on this edge
                        if(edgeOpposites.TryGetValue(edgeKey, out List<int> opposites)) {
                            // An interior edge has two opposite vertices and a boundary edge has
                            // one. Each adds the cotangent of the angle facing the edge.
                            for(int k = 0; k < opposites.Count; k++) {
                                Point3d pOpp = tempCurrent[opposites[k]];
                                weight += CalculateCotangent(pI, pJ, pOpp);
                            }
                            // Halving gives the usual (cot α + cot β) / 2 weight. For two right
                            // angles opposite the edge, the weight is 0.
                            weight *= 0.5;
                        }

                        // Fallback to 1.0 (standard smoothing) if triangles are completely degenerate
                        if(double.IsNaN(weight) || double.IsInfinity(weight) || weight <= 1e-6) { weight = 1.0; }

                        // Weights of 1e-6 or less (including obtuse opposite angles, whose
                        // cotangent is negative) were replaced by 1.0 above. This keeps
                        // totalWeight positive and the average convex.
                        totalWeight += weight;
                        sumX += weight * pJ.X;
                        sumY += weight * pJ.Y;
                        sumZ += weight * pJ.Z;
                    }

                    if(totalWeight > 0) {
                        Point3d targetCentroid = new Point3d(sumX / totalWeight, sumY / totalWeight, sumZ / totalWeight);
                        // Apply the damping parameter (0.0 = original mesh, 1.0 = fully smoothed mesh)
                        nextVertices[i] = pI + damping * (targetCentroid - pI);
                    }
                    else {
                        // Only reached if every weight sum stayed at zero. Given the fallback
                        // above, this happens only when there are no neighbours, which is already
                        // handled.
                        nextVertices[i] = pI;
                    }
                });

                // Swap references
                Point3d[] temp = currentVertices;
                currentVertices = nextVertices;
                nextVertices = temp;
            }

            // Calculate displacement vectors
            Parallel.For(0, vCount, i => {
                displacementVectors[i] = currentVertices[i] - originalVertices[i];
            });

            for(int i = 0; i < vCount; i++)
                newMesh.Vertices.SetVertex(i, currentVertices[i]);
            newMesh.Normals.ComputeNormals();
            newMesh.Compact();

            return new Tuple<Mesh, Vector3d[]>(newMesh, displacementVectors);
        }

        // Calculates cot(angle) at pOpp between edges (pOpp->pI) and (pOpp->pJ)
        // Uses Cot = (A * B) / Length(A x B)
        private static double CalculateCotangent(Point3d pI, Point3d pJ, Point3d pOpp) {
            Vector3d a = pI - pOpp;
            Vector3d b = pJ - pOpp;

            double dot = Vector3d.Multiply(a, b); // Length * Cos(theta)
            Vector3d cross = Vector3d.CrossProduct(a, b);
            double crossLen = cross.Length;       // Length * Sin(theta)

            // Safety check for degenerate triangles
            if(crossLen < 1e-9) return 0.0;

            // A nearly collinear triangle returns 0, which the caller then replaces with the 1.0
            // fallback.
            return dot / crossLen;
        }

        // Fast hashing mechanism for mesh edges
        private static long GetEdgeKey(int v1, int v2) {
            int min = v1 < v2 ? v1 : v2;
            int max = v1 < v2 ? v2 : v1;
            // The cast to uint stops sign extension from filling the upper 32 bits that hold min.
            return ((long)min << 32) | (uint)max;
        }

        /// <summary>
        /// Assumes every face is a triangle. Quads would record only three of their edges, and one
        /// of those would be a diagonal.
        /// </summary>
        private static Dictionary<long, List<int>> BuildEdgeOppositeLookup(Mesh mesh) {
            var dict = new Dictionary<long, List<int>>();

            for(int f = 0; f < mesh.Faces.Count; f++) {
                MeshFace face = mesh.Faces[f];

                // Triangle 1: A-B-C. The edge A-B is opposite to C.
                AddEdgeOpposite(dict, face.A, face.B, face.C);
                AddEdgeOpposite(dict, face.B, face.C, face.A);
                AddEdgeOpposite(dict, face.C, face.A, face.B);
            }

            return dict;
        }

        private static void AddEdgeOpposite(Dictionary<long, List<int>> lookup, int v1, int v2, int opp) {
            long key = GetEdgeKey(v1, v2);
            if(!lookup.TryGetValue(key, out List<int> list)) {
                // Capacity 2 because a manifold edge borders at most two triangles.
                list = new List<int>(2);
                lookup[key] = list;
            }
            list.Add(opp);
        }

        /// <summary>
        /// Performs Laplacian smoothing on a mesh, with constraints on naked edges, specific vertices, edges, and faces.
        /// </summary>
        public static Tuple<Mesh, Vector3d[]> LaplacianSmoothingOld(Mesh mesh, bool nakedEdges, List<int> Iv, List<int> Ie, List<int> Ifaces, int iters) {
            // This sets the flag on the caller's mesh, not only on the copy.
            mesh.Vertices.UseDoublePrecisionVertices = true;
            Mesh newMesh = mesh.DuplicateMesh();
            Point3d[] newVertices = new Point3d[mesh.Vertices.Count];
            Vector3d[] displacement = new Vector3d[mesh.Vertices.Count];

            // Vertices that will NOT be smoothed
            bool[] VertexSmoothMapper = new bool[mesh.Vertices.Count];


            // buffering
            int[][]
                neighborVertexIndex = new int[newMesh.Vertices.Count][]; // returns first order vertex neighbor indexes
            for(int i = 0; i < newMesh.Vertices.Count; i++)
                neighborVertexIndex[i] = newMesh.Vertices.GetConnectedVertices(i);


            // get vertices on naked edges
            if(nakedEdges)
                foreach(var list in ListOfNakedVertexOnMesh(mesh))
                    foreach(var index in list)
                        VertexSmoothMapper[index] = true;

            // get the vertices from the list of indexes
            foreach(int index in Iv)
                VertexSmoothMapper[index] = true;

            // get the vertices from the edges
            foreach(int index in Ie) {
                IndexPair topVtx = mesh.TopologyEdges.GetTopologyVertices(index);
                foreach(int i in mesh.TopologyVertices.MeshVertexIndices(topVtx.I))
                    VertexSmoothMapper[i] = true;

                foreach(int j in mesh.TopologyVertices.MeshVertexIndices(topVtx.J))
                    VertexSmoothMapper[j] = true;
            }

            // get the vertices from the faces
            foreach(int index in Ifaces) {
                VertexSmoothMapper[mesh.Faces[index].A] = true;
                VertexSmoothMapper[mesh.Faces[index].B] = true;
                VertexSmoothMapper[mesh.Faces[index].C] = true;
                // For a triangle, D equals C, so this locks nothing extra.
                VertexSmoothMapper[mesh.Faces[index].D] = true;
            }

            // Smoothing
            for(int iter = 0; iter < iters; iter++) {
                for(int i = 0; i < newMesh.Vertices.Count; i++) {
                    // Reads from newMesh, which is only written after the whole pass. Each pass
                    // therefore averages positions from the previous pass.
                    if(VertexSmoothMapper[i]) newVertices[i] = (Point3d)newMesh.Vertices[i];
                    else {
                        Point3d newPoint = new Point3d();
                        for(int j = 0; j < neighborVertexIndex[i].Length; j++)
                            newPoint += (Point3d)newMesh.Vertices[neighborVertexIndex[i][j]];

                        newPoint /= neighborVertexIndex[i].Length;
                        newVertices[i] = newPoint;
                    }
                }

                for(int i = 0; i < newMesh.Vertices.Count; i++) {
                    // Displacement is recomputed every pass against the input mesh, so after the
                    // loop it holds the total movement.
                    displacement[i] = newVertices[i] - (Point3d)mesh.Vertices[i];
                    newMesh.Vertices.SetVertex(i, newVertices[i]);
                }
            }
            return new Tuple<Mesh, Vector3d[]>(newMesh, displacement);
        }


        /// <summary>
        /// Converts a list of vertex indices into a list of edge indices for a mesh.
        /// </summary>
        /// <param name="pointsIndexes">List of consecutive vertex indices.</param>
        /// <returns>List of corresponding edge indices.</returns>
        public static List<int> ListOfVertexIndexToEdgesIndex(Mesh mesh, List<int> pointsIndexes) {
            List<int> edgeIndexes = new List<int>();

            // Loop through each pair of points and find the connecting edge
            for(int i = 0; i < pointsIndexes.Count; i++) {
                int v1 = pointsIndexes[i];
                // The last vertex pairs back to the first, so the list is treated as a closed
                // loop. An open list gains one extra pair.
                int v2 = pointsIndexes[(i + 1) % pointsIndexes.Count]; // Wrap around for the last pair

                // Get the edge index from the topology edges
                int edgeIndex = mesh.TopologyEdges.GetEdgeIndex(
                    mesh.TopologyVertices.TopologyVertexIndex(v1),
                    mesh.TopologyVertices.TopologyVertexIndex(v2)
                );

                // Consecutive vertices that share no edge are skipped silently. The result can
                // therefore be shorter than the input, and its positions no longer match vertex
                // pairs.
                if(edgeIndex >= 0) { edgeIndexes.Add(edgeIndex); }
            }

            return edgeIndexes;
        }


        /// <summary>
        /// Splits the faces into two meshes by which side of the closed vertex loop they lie. The
        /// returned array holds each face's side: 0, 1 or -1.
        /// </summary>
        public static Tuple<Mesh, Mesh, int[]> SeparateMeshWithClosedPolyline(Mesh mesh, List<int> pointsIndexes) {
            // Store face indices for separation
            HashSet<int> side1 = new HashSet<int>();
            HashSet<int> side2 = new HashSet<int>();

            // Ensure face normals exist
            if(mesh.FaceNormals == null || mesh.FaceNormals.Count < mesh.Faces.Count) { mesh.FaceNormals.ComputeFaceNormals(); }

            // Initialize an array to track faces (-1 = not assigned, 0 = side1, 1 = side2)
            int[] faceSide = new int[mesh.Faces.Count];
            for(int i = 0; i < mesh.Faces.Count; i++) { faceSide[i] = -1; }

            // Determine the separation directly on edges
            for(int i = 0; i < pointsIndexes.Count; i++) {
                int v1 = pointsIndexes[i];
                int v2 = pointsIndexes[(i + 1) % pointsIndexes.Count]; // Wrap around for the last pair

                Vector3d separatorVector = (Vector3d)(mesh.Vertices[v2] - mesh.Vertices[v1]);
                Point3d edgeCenter = ((Point3d)mesh.Vertices[v2] + (Point3d)mesh.Vertices[v1]) / 2.0;


                // Get the edge index from vertices
                int edgeIndex = mesh.TopologyEdges.GetEdgeIndex(
                    mesh.TopologyVertices.TopologyVertexIndex(v1),
                    mesh.TopologyVertices.TopologyVertexIndex(v2)
                );

                // Get connected faces to this edge
                int[] connectedFaces = mesh.TopologyEdges.GetConnectedFaces(edgeIndex);

                // Since we are using border edges there should always only be two faces connected to an edge.
                foreach(int faceIndex in connectedFaces) {
                    // The sign of (faceCentre − edgeCentre) × edgeDirection · faceNormal tells
                    // whether the face lies left (side 0) or right (side 1) of the directed loop
                    // edge. Reversing the loop order swaps the two sides.
                    if(Vector3d.CrossProduct(mesh.Faces.GetFaceCenter(faceIndex) - edgeCenter, separatorVector) * (Vector3d)mesh.FaceNormals[faceIndex] > 0.0) {
                        side1.Add(faceIndex);
                        faceSide[faceIndex] = 0;
                    }
                    else {
                        side2.Add(faceIndex);
                        faceSide[faceIndex] = 1;
                    }
                }
            }

            // Now decide the direction for all unassigned faces
            bool flag = true; int i_iteration = 0; bool progressed = true;
            // Flood fill: an unassigned face takes the side of any assigned face sharing an edge
            // with it. Each pass grows the region by roughly one ring of faces.
            do {
                progressed = false;
                //Loop the faces
                for(int i = 0; i < mesh.Faces.Count; i++) {
                    if(faceSide[i] < 0) {
                        int assignedSide = -1;
                        //Get the edges of the faces
                        foreach(int edge_index in mesh.TopologyEdges.GetEdgesForFace(i)) {
                            // Get the connected faces
                            foreach(int k in mesh.TopologyEdges.GetConnectedFaces(edge_index)) {
                                if(faceSide[k] >= 0) {
                                    // If neighbours disagree, the last one visited decides
                                    // faceSide, but the face is added to every side it touched.
                                    // The HashSets only stop exact duplicates.
                                    assignedSide = faceSide[k];
                                    if(faceSide[k] == 0) { side1.Add(i); }
                                    else { side2.Add(i); }
                                }
                            }
                        }
                        faceSide[i] = assignedSide;
                        if(assignedSide >= 0) { progressed = true; }
                    }
                }

                flag = false;
                foreach(int side in faceSide)
                    if(side < 0) {
                        flag = true;
                        break;
                    }

                i_iteration++;

            } while(flag && progressed);


            // Create new meshes for each side
            Mesh mesh1 = mesh.DuplicateMesh();
            // Each output keeps all of the original vertices, including ones no remaining face
            // uses.
            mesh1.Faces.Clear();
            foreach(int fIndex in side1) { mesh1.Faces.AddFace(mesh.Faces[fIndex]); }

            Mesh mesh2 = mesh.DuplicateMesh();
            mesh2.Faces.Clear();
            foreach(int fIndex in side2) { mesh2.Faces.AddFace(mesh.Faces[fIndex]); }

            return new Tuple<Mesh, Mesh, int[]>(mesh1, mesh2, faceSide);
        }






        public static double[] GetWeightOnEdgesFromMultimaterialMeshes(Mesh mesh, List<int> facesMaterial) {
            double[] weightOnEdge = new double[mesh.TopologyEdges.Count];
            // Weights are only set when there is a material entry for every face; otherwise all
            // weights stay 0.
            if(facesMaterial != null) if(facesMaterial.Count >= mesh.Faces.Count) {

                    for(int i = 0; i < mesh.TopologyEdges.Count; i++) {
                        int[] connectedFaces = mesh.TopologyEdges.GetConnectedFaces(i);
                        if(connectedFaces.Length == 1) {
                            // Naked edges get 0.5, as do edges between faces of different
                            // materials. All other edges get 0.
                            weightOnEdge[i] = 0.5;
                        }
                        // Only the first two connected faces are compared on non-manifold edges.
                        if(connectedFaces.Length >= 2 && facesMaterial[connectedFaces[0]] != facesMaterial[connectedFaces[1]]) {
                            weightOnEdge[i] = 0.5;
                        }
                    }
                }
            return weightOnEdge;
        }






        /// <summary>
        /// Determines if the mesh is a rectangular grid and calculates the number of vertices in the X and Y directions.
        /// https://discourse.mcneel.com/t/determine-kind-of-mesh/85462/5
        /// </summary>
        /// <param name="arg_mesh">The input mesh to analyze.</param>
        /// <param name="nX">Output: The number of vertices in the X direction.</param>
        /// <param name="nY">Output: The number of vertices in the Y direction.</param>
        /// <returns>True if the mesh is a rectangular grid, otherwise False.</returns>
        public static bool RectangularMeshSize(Mesh arg_mesh, out int nX, out int nY) {
            // Group mesh vertices by their Y-coordinate to identify columns
            List<System.Linq.IGrouping<float, Point3f>> groups = arg_mesh.Vertices.GroupBy(x => x.Y).ToList();
            // Vertices are grouped by their exact float Y value, so rows that are off by tiny
            // rounding differences count as separate groups.
            nX = groups.Count();  // The number of groups corresponds to the number of columns if the mesh is rectangular

            // Integer division. For example, 12 vertices in 3 Y-groups gives nY = 4, and 3 × 4 =
            // 12 passes. With 13 vertices, nY = 4 and 12 ≠ 13 fails.
            nY = arg_mesh.Vertices.Count / groups.Count;  // Rows are determined by dividing total vertices by column count

            // Check if the product of nX and nY matches the total vertex count to confirm rectangular structure
            bool flag = false;
            if(nX * nY == arg_mesh.Vertices.Count) {
                flag = true;
            }
            return flag;
        }








        /// <summary>
        /// Generates a mesh polyline slab based on the input polyline and extrusion parameters.
        /// </summary>
        /// <param name="polyline">The base polyline.</param>
        /// <param name="directionOfExtrusion">The direction of extrusion (if unset, will be computed dynamically).</param>
        /// <param name="width">The width of the generated slab.</param>
        /// <param name="height">The height of the generated slab.</param>
        /// <returns>A Mesh polyline slab.</returns>
        public static Mesh PoylineSlab(Polyline polyline, Vector3d directionOfExtrusion, double width, double lateralShift, double height, double tol, bool unweld) {
            // Unitized first, so the length test below catches a zero vector.
            directionOfExtrusion.Unitize();

            // Ensure a valid extrusion direction
            if(directionOfExtrusion == Vector3d.Unset || directionOfExtrusion.Length < double.Epsilon) {
                directionOfExtrusion = Vector3d.ZAxis;
                Plane pl = CurveTools.FitPlane(polyline);
                // Falls back to the plane's normal when one fits the polyline, and to world Z
                // otherwise.
                if(pl != Plane.Unset) { directionOfExtrusion = pl.ZAxis; }
            }

            // Create a new Mesh to store the extruded polyline slab
            Mesh mesh = new Mesh();

            Vector3d widthVector = new Vector3d();
            // A negative height points the top vertices against the extrusion direction; the flip
            // at the end restores face orientation.
            Vector3d heightVector = directionOfExtrusion * height;
            for(int i = 0; i < polyline.Count - 1; i++) {
                // If it's the first segment of an open polyline, compute the width vector
                if(i == 0 && !polyline.IsClosed) {
                    // The first point of an open polyline has no previous segment, so it uses the
                    // perpendicular of its outgoing segment alone.
                    widthVector = polyline[i + 1] - polyline[i];
                    widthVector.Unitize();
                    widthVector = Vector3d.CrossProduct(widthVector, directionOfExtrusion);
                    widthVector *= width;
                }
                else {
                    // Compute width direction dynamically to align with the curvature
                    Vector3d v1 = polyline[i] - polyline[(i - 1 + polyline.Count - 1) % (polyline.Count - 1)];
                    v1 = Vector3d.CrossProduct(v1, directionOfExtrusion);
                    v1.Unitize();

                    Vector3d v2 = polyline[i + 1] - polyline[i];
                    v2 = Vector3d.CrossProduct(v2, directionOfExtrusion);
                    v2.Unitize();

                    // Compute the bisector direction for mitered joining
                    double angle = Math.Abs(Vector3d.VectorAngle(v1, v2, directionOfExtrusion));
                    widthVector = v1 + v2;
                    widthVector.Unitize();
                    // sin((θ + π)/2) equals cos(θ/2). Dividing by it keeps the strip's full width
                    // at a mitred joint. For example, a 90° turn gives cos 45° ≈ 0.707, stretching
                    // the joint vector by about 1.414.
                    angle = Math.Abs(Math.Sin((angle + Math.PI) / 2.0)); // Adjust based on angle
                    // Very sharp reversals would make the divisor nearly zero; below 0.0001 no
                    // stretch is applied.
                    if(Math.Abs(angle) > 0.0001) { widthVector /= angle; } // Preventing overshooting artifacts
                    widthVector *= width;
                }

                // Add vertices for the polyline slab
                /**
                 *        c
                 *        _
                 *       | |          
                 *    a _| |_ b      
                 *        ^
                 */
                mesh.Vertices.Add(polyline[i] + (lateralShift / 2 - 0.5) * widthVector);
                // Offsets span −0.5 to +0.5 of widthVector, shifted by lateralShift/2. A shift of
                // 0 centres the strip on the polyline, and a shift of 1 places it entirely on one
                // side (0 to 1).
                mesh.Vertices.Add(polyline[i] + (lateralShift / 2 + 0.5) * widthVector);
                // Four vertices per polyline point, in fixed order: bottom a, bottom b, top a, top
                // b. The face indices below rely on this order (4i to 4i+3).
                mesh.Vertices.Add(polyline[i] + (lateralShift / 2 - 0.5) * widthVector + heightVector);
                mesh.Vertices.Add(polyline[i] + (lateralShift / 2 + 0.5) * widthVector + heightVector);
            }

            // Handle the last segment of the polyline
            widthVector = polyline[polyline.Count - 1] - polyline[polyline.Count - 2];
            widthVector.Unitize();
            widthVector = Vector3d.CrossProduct(widthVector, directionOfExtrusion);
            widthVector *= width;
            // Add final set of vertices
            mesh.Vertices.Add(polyline[polyline.Count - 1] + (lateralShift / 2 - 0.5) * widthVector);
            mesh.Vertices.Add(polyline[polyline.Count - 1] + (lateralShift / 2 + 0.5) * widthVector);
            mesh.Vertices.Add(polyline[polyline.Count - 1] + (lateralShift / 2 - 0.5) * widthVector + heightVector);
            mesh.Vertices.Add(polyline[polyline.Count - 1] + (lateralShift / 2 + 0.5) * widthVector + heightVector);

            // Define faces for the mesh
            mesh.Faces.AddFace(0, 2, 3, 1);

            for(int i = 0; i < polyline.Count - 1; i++) {
                // Faces in order: bottom, side a, side b and top, each joining point i to point
                // i+1.
                mesh.Faces.AddFace(4 * i, 4 * i + 1, 4 * (i + 1) + 1, 4 * (i + 1));
                mesh.Faces.AddFace(4 * i, 4 * (i + 1), 4 * (i + 1) + 2, 4 * i + 2);
                mesh.Faces.AddFace(4 * i + 1, 4 * i + 3, 4 * (i + 1) + 3, 4 * (i + 1) + 1);
                mesh.Faces.AddFace(4 * i + 2, 4 * (i + 1) + 2, 4 * (i + 1) + 3, 4 * i + 3);
            }

            // End cap at the last point, wound opposite to the start cap at face 0,2,3,1 so both
            // face outward.
            mesh.Faces.AddFace(
                (polyline.Count - 1) * 4,
                1 + (polyline.Count - 1) * 4,
                3 + (polyline.Count - 1) * 4,
                2 + (polyline.Count - 1) * 4
            );

            // Compute normals for proper shading
            mesh.FaceNormals.ComputeFaceNormals();
            mesh.Normals.ComputeNormals();

            // Unwelding splits vertices at creases so the box edges shade sharp instead of
            // smoothed.
            if(unweld) { mesh.Unweld(tol, true); }

            if(height < 0) { mesh.Flip(true, true, true); }

            return mesh;
        }

    } // End class

} // End namespace
