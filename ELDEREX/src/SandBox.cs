/*
 * Inflates a mesh outward while its open boundary stays fixed, using two methods. InflateMesh runs
 * a mass-spring simulation: springs lie along the edges with their starting lengths as rest
 * lengths, and each face pushes on its vertices along its normal in proportion to its area. Only
 * vertices off the naked boundary are integrated, and the loop stops early once they nearly stop
 * moving. InflateMeshBad instead pushes each free vertex away from the average of its neighbours
 * for a fixed number of passes. Both work on a duplicate, so the input mesh is left unchanged.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Clipper2Lib;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using static Rhino.RhinoMath;

namespace ELDEREX
{
    public static class SandBox
    {
        /// <summary>
        /// Bad mesh inflate
        /// </summary>
        public static Mesh InflateMesh(Mesh arg_mesh, int maxIterations, double k = 50.0, double p = 0.5, double mass = 1.0, double dt = 0.005, double damping = 0.95)
        {
            // A null or invalid mesh returns null rather than throwing.
            if (arg_mesh == null || !arg_mesh.IsValid) return null;

            Mesh mesh = arg_mesh.DuplicateMesh();
            double tolerance = 0.0001;

            // 1. IDENTIFY BOUNDARIES (Anchors)
            HashSet<int> anchors = new HashSet<int>();
            MeshTopologyEdgeList edgeList = mesh.TopologyEdges;
            // Anchors are topology vertices on edges with exactly one connected face, which are
            // the naked boundary. A closed mesh has none, so all of its vertices move.
            for (int i = 0; i < edgeList.Count; i++)
            {
                if (edgeList.GetConnectedFaces(i).Length == 1)
                {
                    IndexPair pair = edgeList.GetTopologyVertices(i);
                    anchors.Add(pair.I);
                    anchors.Add(pair.J);
                }
            }

            List<int> freeVertices = new List<int>();
            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                // Anchors are topology indices but the simulation uses mesh vertex indices.
                // Coincident mesh vertices share one topology vertex, so every copy of a boundary
                // point stays fixed.
                if (!anchors.Contains(mesh.TopologyVertices.TopologyVertexIndex(i))) freeVertices.Add(i);
            }

            // 2. PREPARE SPRINGS
            List<Spring> springs = new List<Spring>();
            for (int i = 0; i < edgeList.Count; i++)
            {
                IndexPair pair = edgeList.GetTopologyVertices(i);
                // Each pair of mesh vertices at the two ends of a topology edge gets its own
                // spring; ends with 2 and 2 duplicates give 4 springs. Rest lengths come from the
                // starting shape, so at step zero only pressure moves the mesh.
                foreach (int a in mesh.TopologyVertices.MeshVertexIndices(pair.I))
                foreach (int b in mesh.TopologyVertices.MeshVertexIndices(pair.J))
                {
                    Vector3f delta = mesh.Vertices[a] - mesh.Vertices[b];
                    double restLength = delta.Length;
                    springs.Add(new Spring { A = a, B = b, RestLength = restLength });
                }
            }

            Point3d[] positions = new Point3d[mesh.Vertices.Count];
            Vector3d[] velocities = new Vector3d[mesh.Vertices.Count];
            for (int i = 0; i < positions.Length; i++) positions[i] = mesh.Vertices[i];

            mesh.FaceNormals.ComputeFaceNormals();
            bool hasConverged = false;

            // 3. PHYSICS ENGINE
            for (int step = 0; step < maxIterations; step++)
            {
                // Forces are rebuilt from zero every step. Anchors still collect forces, but the
                // integration below never applies them.
                Vector3d[] forces = new Vector3d[positions.Length];

                // A. Spring Forces
                foreach (var s in springs)
                {
                    Point3d posA = positions[s.A];
                    Vector3d diff = positions[s.B] - posA;
                    double currentLength = diff.Length;
                    // Near-coincident ends are skipped because Unitize cannot normalise an
                    // almost-zero vector.
                    if (currentLength < 0.000001) continue;
                    diff.Unitize();
                    // Hooke's law along the edge. Example: rest 1.0, current 1.2 and k = 50 give
                    // 10 units pulling A toward B and B toward A. A compressed spring pushes them
                    // apart.
                    double lengthError = currentLength - s.RestLength;
                    Vector3d springForce = k * lengthError * diff;
                    forces[s.A] += springForce;
                    forces[s.B] -= springForce;
                }

                // B. Pressure Forces
                for (int i = 0; i < mesh.Faces.Count; i++)
                {
                    MeshFace face = mesh.Faces[i];
                    Point3d pA = positions[face.A], pB = positions[face.B], pC = positions[face.C], pD = positions[face.D];
                    // A triangle stores D equal to C, so here ac × bd = (C−A) × (C−B). For a quad,
                    // the cross product of the diagonals is used. In both cases its length is
                    // twice the face area, which is why it is halved.
                    Vector3d ac = pC - pA, bd = pD - pB;
                    Vector3d cross = Vector3d.CrossProduct(ac, bd);
                    double area = 0.5 * cross.Length;
                    if (area < 0.000001) continue;
                    Vector3d normal = cross / cross.Length;
                    // Face pressure is area times p along the normal from the face winding,
                    // split evenly over its vertices. Reversing the winding reverses the push.
                    Vector3d pressurePerVertex = (p * area * normal) / (face.IsQuad ? 4.0 : 3.0);
                    // Example: p = 0.5 on a triangle of area 2 gives 1.0 along the normal, about
                    // 0.333 to each of its three vertices.
                    forces[face.A] += pressurePerVertex;
                    forces[face.B] += pressurePerVertex;
                    forces[face.C] += pressurePerVertex;
                    if (face.IsQuad) forces[face.D] += pressurePerVertex;
                }

                // C. Integration
                double maxVelocity = 0.0;
                for (int i = 0; i < freeVertices.Count; i++)
                {
                    int vIndex = freeVertices[i];
                    // Semi-implicit Euler: velocity is updated first and the new velocity moves
                    // the point. Example: force 10, mass 1, dt 0.005 give +0.05 velocity, damped
                    // to 0.0475, which moves the vertex about 0.00024.
                    Vector3d accel = forces[vIndex] / mass;
                    velocities[vIndex] += accel * dt;
                    velocities[vIndex] *= damping;
                    positions[vIndex] += velocities[vIndex] * dt;

                    double kineticEnergy = velocities[vIndex].Length;
                    if (kineticEnergy > maxVelocity) maxVelocity = kineticEnergy;
                }

                // Converges when the fastest free vertex is slower than 0.0001; otherwise the loop
                // runs all maxIterations. With no free vertices the maximum stays 0 and the loop
                // ends after one step.
                if (maxVelocity < tolerance)
                {
                    hasConverged = true;
                    break;
                }
            }

            Point3f[] finalPoints = new Point3f[positions.Length];
            for (int i = 0; i < positions.Length; i++)
            {
                finalPoints[i] = new Point3f((float)positions[i].X, (float)positions[i].Y, (float)positions[i].Z);
            }

            // Positions are written back in the original vertex order, so face indices still point
            // at the matching points. Normals are then rebuilt from the new shape.
            mesh.Vertices.Clear();
            mesh.Vertices.AddVertices(finalPoints);
            mesh.RebuildNormals();

            return mesh;
        }

        /// <summary>
        /// Geometric approach
        /// Not good it breaks the holes and tensions on the edges
        /// </summary>
        public static Mesh InflateMeshBad(Mesh arg_mesh, int iterations)
        {
            Mesh workingMesh = arg_mesh.DuplicateMesh();
            double strength = 0.1;

            HashSet<int> holeGeneratorMainVertices = new HashSet<int>();
            MeshTopologyEdgeList edgeList = workingMesh.TopologyEdges;

            // Same naked-edge anchor detection as InflateMesh, again in topology vertex indices.
            for (int i = 0; i < edgeList.Count; i++)
            {
                int[] connectedFaces = edgeList.GetConnectedFaces(i);
                if (connectedFaces.Length == 1)
                {
                    IndexPair pair = edgeList.GetTopologyVertices(i);
                    holeGeneratorMainVertices.Add(pair.I);
                    holeGeneratorMainVertices.Add(pair.J);
                }
            }

            for (int iter = 0; iter < iterations; iter++)
            {
                // New positions go into a separate buffer, so every vertex in a pass reads its
                // neighbours' positions from the previous pass.
                Point3f[] tempPts = new Point3f[workingMesh.Vertices.Count];

                for (int i = 0; i < workingMesh.Vertices.Count; i++)
                {
                    // 3. CHECK AGAINST HASHSET: If vertex is a boundary point, keep it fixed
                    if (holeGeneratorMainVertices.Contains(workingMesh.TopologyVertices.TopologyVertexIndex(i)))
                    {
                        tempPts[i] = workingMesh.Vertices[i];
                        continue; // Skip moving this anchor point
                    }

                    int[] conns = workingMesh.TopologyVertices.ConnectedTopologyVertices(workingMesh.TopologyVertices.TopologyVertexIndex(i));
                    if (conns.Length == 0) continue;

                    Point3d avg = new Point3d(0, 0, 0);
                    foreach (int nIdx in conns)
                    {
                        avg += (Point3d)workingMesh.TopologyVertices[nIdx];
                    }
                    avg /= conns.Length;

                    var originalPos = (Point3d)workingMesh.Vertices[i];
                    Vector3d dir = originalPos - avg;

                    // This is the reverse of Laplacian smoothing: the vertex moves 10% further
                    // away from its neighbour average. Example: vertex (0,0,1) with average
                    // (0,0,0) goes to (0,0,1.1).
                    Point3d newPos = originalPos + (strength * dir);
                    tempPts[i] = new Point3f((float)newPos.X, (float)newPos.Y, (float)newPos.Z);
                }

                workingMesh.Vertices.Clear();
                workingMesh.Vertices.AddVertices(tempPts);
                // Vertex normals are recomputed after every pass, not only at the end.
                workingMesh.Normals.ComputeNormals();
            }

            return workingMesh;
        }

    }
}
