using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Geometry.SpatialSearch;
using Grasshopper.Kernel.Types;
using PlanktonGh;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Input.Custom;
using Rhino.Render;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Processing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace ELDEREX
{
    public static partial class MeshTools
    {
        /// <summary>
        /// Clips a triangle so that all parts above a given height threshold are removed.
        /// </summary>
        /// <param name="A">First vertex of the triangle.</param>
        /// <param name="B">Second vertex of the triangle.</param>
        /// <param name="C">Third vertex of the triangle.</param>
        /// <param name="hA">Height of vertex A.</param>
        /// <param name="hB">Height of vertex B.</param>
        /// <param name="hC">Height of vertex C.</param>
        /// <param name="threshold">The height threshold; parts of the triangle above this height are removed.</param>
        /// <param name="epsilon">Tolerance for considering a vertex as lying on the threshold.</param>
        /// <returns>
        /// A new mesh containing the clipped triangle. If the entire triangle is above the threshold,
        /// an empty mesh is returned; otherwise, the clipped portion forms a triangle or quadrilateral.
        /// </returns>
        public static Mesh ClipTriangleBelowThreshold(
            Point3d A, Point3d B, Point3d C,
            double hA, double hB, double hC,
            double threshold,
            double epsilon = 1e-6)
        {
            // Create a new mesh that will store the result.
            Mesh resultMesh = new Mesh();

            // Arrays for easier indexing.
            Point3d[] points = new Point3d[] { A, B, C };
            // Heights are carried separately from the points, so the clip height need not be the Z
            // coordinate; points[i] and heights[i] must stay paired by index.
            double[] heights = new double[] { hA, hB, hC };

            // Count vertices that lie at or below the threshold.
            int countAtOrBelow = 0;
            for (int i = 0; i < 3; i++)
            {
                // A vertex within epsilon above the threshold counts as at or below, so a triangle
                // touching the threshold from above is not dropped as fully above.
                if (heights[i] <= threshold + epsilon)
                    countAtOrBelow++;
            }

            // Case 1: All vertices are above the threshold -> no clipped portion.
            if (countAtOrBelow == 0)
                return resultMesh;  // Return empty mesh

            // Case 2: All vertices are at or beneath the threshold -> keep the whole triangle.
            if (countAtOrBelow == 3)
            {
                // The vertices are added in input order, so the face keeps the winding of A, B, C.
                resultMesh.Vertices.Add(A);
                resultMesh.Vertices.Add(B);
                resultMesh.Vertices.Add(C);
                resultMesh.Faces.AddFace(0, 1, 2);
                return resultMesh;
            }

            // Otherwise, 1 or 2 vertices are below the threshold. We'll compute the intersection points on each edge.
            // We'll iterate over the edges of the triangle (A->B, B->C, C->A) and add the relevant points.
            List<Point3d> intersectionPoints = new List<Point3d>();

            // Walking the edges in the order A->B, B->C, C->A emits kept vertices and crossing
            // points in boundary order, which is what lets the list become a face directly without
            // sorting.
            for (int i = 0; i < 3; i++)
            {
                // Next index around the triangle
                int j = (i + 1) % 3;

                // Only the start vertex of each edge is added here; the end vertex is added when
                // it becomes the start of the next edge, so no vertex is added twice.
                double hi = heights[i];
                double hj = heights[j];

                // If the first vertex is at or below threshold, add it to the output.
                if (hi <= threshold + epsilon)
                {
                    intersectionPoints.Add(points[i]);

                    // If the second is above threshold, calculate intersection and add it.
                    if (hj > threshold)
                    {
                        // hj > threshold and hi <= threshold + epsilon give hj - hi > -epsilon,
                        // and in the usual case it is positive. Example: hi = 1, hj = 3, threshold
                        // = 2 gives t = 0.5, the midpoint of the edge.
                        double t = (threshold - hi) / (hj - hi);
                        // Clamp t to [0, 1] to avoid floating-point issues
                        if (t >= -epsilon && t <= 1 + epsilon)
                        {
                            // Values just outside [0, 1] can come from the epsilon band. Clamping
                            // keeps the interpolated point on the edge segment.
                            t = MathTools.Clamp(t, 0, 1);
                            Point3d intersection = points[i] + t * (points[j] - points[i]);
                            intersectionPoints.Add(intersection);
                        }
                    }
                }
                // If the first vertex is above the threshold, but the second is below -> add intersection.
                else if (hj < threshold)
                {
                    // This branch uses a strict < so a far vertex lying exactly on the threshold
                    // adds no crossing point; it is added as a vertex when its own edge is
                    // visited.
                    double t = (threshold - hi) / (hj - hi);
                    if (t >= -epsilon && t <= 1 + epsilon)
                    {
                        t = MathTools.Clamp(t, 0, 1);
                        Point3d intersection = points[i] + t * (points[j] - points[i]);
                        intersectionPoints.Add(intersection);
                    }
                }
            }

            // Now we have 3 or 4 points:
            // - 3 points if 1 vertex is below threshold
            // - 4 points if 2 vertices are below threshold
            // Because we've included the "below threshold" vertices plus intersections on the edges above them.

            // Deduplicate or remove consecutive duplicates if needed:
            intersectionPoints = Point3dTools.SuppressConsecutiveDuplicatePoints(intersectionPoints, epsilon);

            // Optionally ensure that the first and last points do not coincide (if cropping a closed polygon).
            if (intersectionPoints.Count > 1)
            {
                // If the path is closed, first == last. Remove duplication if needed:
                if (intersectionPoints[0].DistanceTo(intersectionPoints[intersectionPoints.Count - 1]) < epsilon)
                {
                    // A closing point equal to the first one would make a degenerate polygon, so
                    // it is dropped before the face is built.
                    intersectionPoints.RemoveAt(intersectionPoints.Count - 1);
                }
            }

            // Build the final mesh from the resulting polygon (3 or 4 points).
            if (intersectionPoints.Count >= 3 && intersectionPoints.Count <= 4)
            {
                // Any other count leaves the mesh with no vertices and no faces, so callers
                // receive an empty mesh instead of an invalid one.
                resultMesh.Vertices.AddVertices(intersectionPoints);

                if (intersectionPoints.Count == 3)
                {
                    // Triangle
                    resultMesh.Faces.AddFace(new MeshFace(0, 1, 2));
                }
                else if (intersectionPoints.Count == 4)
                {
                    // Quad
                    resultMesh.Faces.AddFace(new MeshFace(0, 1, 2, 3));
                }
            }

            return resultMesh;
        }

        /// <summary>
        /// Returns a unit vector tangent to the mesh at the point nearest to the given point,
        /// turned by a uniform random angle about the surface normal. The 10 passed to
        /// ClosestMeshPoint is its maximum search distance, so a point farther away than that does
        /// not find a mesh point.
        /// </summary>
        public static Vector3d RandomVectorOnMesh(Mesh mesh, Point3d point, Random rnd)
        {
            // Find the closest point on the mesh
            MeshPoint closestPoint = mesh.ClosestMeshPoint(point, 10);

            // Get the normal at the closest point
            Vector3d normal = mesh.NormalAt(closestPoint);
            // Create a default tangent vector
            Vector3d tangent = Vector3d.CrossProduct(Vector3d.XAxis, normal);

            // If the tangent is too small, try another default vector
            if (tangent.Length < double.Epsilon)
            {
                // The cross product with X is zero when the normal is parallel to X, so Y is used
                // as the fallback axis.
                tangent = Vector3d.CrossProduct(Vector3d.YAxis, normal);
            }
            // Create a vector tangent to the mesh
            tangent = Vector3d.CrossProduct(normal, tangent);
            // Crossing the normal with a vector already perpendicular to it keeps the result in
            // the tangent plane before it is rotated.
            tangent.Unitize();

            // Rotate the tangent vector with a random angle
            // This is a random rotation around the normal vector.
            double randomAngle = rnd.NextDouble() * Math.PI * 2;
            // Rotating about the normal keeps the vector in the tangent plane, and its unit length
            // is kept as well.
            tangent.Rotate(randomAngle, normal);
            return tangent;
        }

        /// <summary>
        /// Blends the per-vertex vectors of the nearest face using the barycentric weights of the
        /// closest point. vectorOnVertexes must be indexed by mesh vertex; a zero vector is
        /// returned when no face is found.
        /// </summary>
        public static Vector3d VectorOnMesh(Mesh mesh, Vector3d[] vectorOnVertexes, Point3d p)
        {
            //Found the closest point on the mesh
            MeshPoint closestPoint = mesh.ClosestMeshPoint(p, 0.0);
            //Found the face it is on
            int meshFaceIndex = closestPoint.FaceIndex;
            // For a quad face the D corner is blended as well; on a triangle its weight is zero,
            // so it adds nothing to the result.
            Vector3d V = Vector3d.Zero;
            //Get the three vectors of the vertexes of the face
            if (meshFaceIndex >= 0)
                V = closestPoint.T[0] * vectorOnVertexes[mesh.Faces[meshFaceIndex].A] + closestPoint.T[1] * vectorOnVertexes[mesh.Faces[meshFaceIndex].B] + closestPoint.T[2] * vectorOnVertexes[mesh.Faces[meshFaceIndex].C] + closestPoint.T[3] * vectorOnVertexes[mesh.Faces[meshFaceIndex].D];

            return V;
        }

        /// <summary>
        /// Returns the edge vector from vertexIndex1 to vertexIndex2, flipped when needed so that
        /// it follows the winding of a face shared by both vertices. Vector3d.Unset is returned
        /// when the two vertices share no face.
        /// </summary>
        public static Vector3d GetOrientedEdgeVector(Mesh mesh, int vertexIndex1, int vertexIndex2)
        {
            int[] faceIndexes1 = mesh.Vertices.GetVertexFaces(vertexIndex1);
            int[] faceIndexes2 = mesh.Vertices.GetVertexFaces(vertexIndex2);
            int commonFaceIndex = -1;
            // trouver une face commune aux deux sommets, dont l'orientation est connue grâce à sa normale
            foreach (int ff1 in faceIndexes1)
            {
                foreach (int ff2 in faceIndexes2)
                {
                    if (ff1 == ff2)
                    {
                        commonFaceIndex = ff1;
                        // This break leaves only the inner loop, so the outer loop keeps going and
                        // the last matching face is the one that is kept.
                        break;
                    }
                }
            }
            Vector3d res = Vector3d.Unset;
            if (commonFaceIndex >= 0)
            {
                res = mesh.Vertices[vertexIndex2] - mesh.Vertices[vertexIndex1];
                Vector3d dir = mesh.Faces.GetFaceCenter(commonFaceIndex) - new Point3d(mesh.Vertices[vertexIndex1]);
                // The sign of (edge × direction to the center) · faceNormal tells whether the edge
                // runs with the face winding. A negative value means it runs against the winding,
                // so the edge is reversed.
                if (Vector3d.CrossProduct(res, dir) * mesh.FaceNormals[commonFaceIndex] < 0)
                    res.Reverse();
            }
            return res;
        }

        /// <summary>
        /// eta is the ratio n1/n2 of the refractive indices. A zero vector is returned for a
        /// degenerate input and for total internal reflection. The result is unit length when both
        /// inputs are unit.
        /// </summary>
        public static Vector3d CalculateRefractedDirection(Vector3d incident, Vector3d normal, double eta)
        {
            // Unitize changes the local copies, so the caller's vectors stay as they were. A
            // zero-length vector cannot be unitized.
            if (!incident.Unitize() || !normal.Unitize())
            {
                // Return a zero vector if incident or normal cannot be unitized
                return Vector3d.Zero;
            }

            // Calculate the cosine of the angle of incidence (dot product)
            double cosThetaI = -incident * normal;

            // If the dot product is positive, it means we need to reverse the normal
            if (cosThetaI < 0)
            {
                // The normal is flipped so that it faces against the incident ray, which keeps
                // cosThetaI >= 0 for the refraction formula.
                normal = -normal;
                cosThetaI = -incident * normal;
            }

            // Calculate the sine squared of the refraction angle
            double sinThetaTSquared = eta * eta * (1 - cosThetaI * cosThetaI);

            // If sinThetaTSquared > 1, total internal reflection occurs, so return no refraction
            if (sinThetaTSquared > 1)
            {
                // Example: eta = 1.5 with cosThetaI = 0.5 gives sinThetaTSquared = 2.25 * 0.75 =
                // 1.6875, which is above 1, so no refracted ray exists.
                return Vector3d.Zero;
            }

            // Calculate the cosine of the refraction angle
            double cosThetaT = Math.Sqrt(1 - sinThetaTSquared);

            // Refracted direction calculation (Snell's Law)
            return (eta * incident) + ((eta * cosThetaI) - cosThetaT) * normal;
        }
        /// <summary>
        /// Gets a random list of vectors tangent to the mesh
        /// </summary>
        /// <param name="mesh">The mesh to project on</param>
        /// <param name="points">The points used for uniform seed distribution on the mesh</param>
        /// <param name="rnd"></param>
        /// <returns></returns>
        public static List<Vector3d> RandomVectorsOnMesh(Mesh mesh, List<Point3d> points, Random rnd)
        {
            // The same Random instance is shared by all points, so a given seed reproduces the
            // whole list.
            List<Vector3d> randomVectors = new List<Vector3d>();
            // Loop through the points
            foreach (Point3d pt in points)
                randomVectors.Add(RandomVectorOnMesh(mesh, pt, rnd));
            return randomVectors;
        }

        /// <summary>
        /// n1 and n2 are not read in this body. Vertices that face the light without being exactly
        /// aligned with it keep their default zero vector.
        /// </summary>
        public static Vector3d[] GetVectorFromRefraction(Mesh mesh, Vector3d lightDirection, double n1, double n2)
        {
            if (mesh.Normals == null || mesh.Normals.Count < mesh.Vertices.Count)
            {
                // Vertex normals are rebuilt when any are missing, because the loop indexes one
                // normal per vertex.
                mesh.RebuildNormals();
            }
            Vector3d[] vectors = new Vector3d[mesh.Vertices.Count];

            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                // Compute incident angle
                Vector3d normal = mesh.Normals[i];
                // An angle below 90 degrees means the normal points toward the light source.
                double incidentAngle = Vector3d.VectorAngle(normal, -lightDirection);

                if (incidentAngle < Math.PI / 2)
                {
                    // Facing the light
                    if (Vector3d.CrossProduct(normal, lightDirection).IsZero)
                    {
                        // A zero cross product means the normal is parallel to the light
                        // direction, so only exactly aligned vertices get a vector.
                        vectors[i] = -normal;
                    }
                }
                else
                {
                    // Facing away from the light
                    vectors[i] = normal;
                }
            }
            return vectors;
        }

        /// <summary>
        /// For each vertex of MeshToMove, returns the offset along ±directionOfProjection that
        /// reaches MeshToFit. The output is in the same order as the vertices.
        /// </summary>
        public static List<Vector3d> GetMoveVectorAlongZ(Mesh MeshToFit, Mesh MeshToMove, Vector3d directionOfProjection)
        {
            List<Vector3d> moveVectors = new List<Vector3d>();
            foreach (Point3f point3f in MeshToMove.Vertices)
            {
                Point3d p = point3f;
                Vector3d vec = Vector3d.Zero;
                Ray3d rayUp = new Ray3d(p, directionOfProjection);
                // MeshRay returns a negative value on a miss, so sUp > 0 means a hit strictly
                // ahead. A vertex lying exactly on the mesh falls through to the downward ray.
                double sUp = Intersection.MeshRay(MeshToFit, rayUp);
                if (sUp > 0.0)
                {
                    vec = rayUp.PointAt(sUp) - p;
                }
                else
                {
                    Ray3d rayDown = new Ray3d(p, -directionOfProjection);
                    double sDown = Intersection.MeshRay(MeshToFit, rayDown);
                    if (sDown > 0.0)
                    {
                        vec = rayDown.PointAt(sDown) - p;
                    }
                    else
                    {
                        // When neither ray hits, the offset is taken to the tangent plane at the
                        // nearest mesh point, measured along the projection line.
                        MeshPoint closestPoint = MeshToFit.ClosestMeshPoint(p, 0);
                        Vector3d normalAtPoint = MeshToFit.NormalAt(closestPoint);
                        Point3d pointOnMesh = MeshToFit.PointAt(closestPoint);
                        // Calculer l'intersection avec le plan au point le plus proche, perpendiculaire à la normale
                        Vector3d tempVec1 = p - pointOnMesh;
                        Vector3d tempVec2 = Vector3d.CrossProduct(tempVec1, normalAtPoint);
                        // dirPlane lies in the tangent plane and points toward p's projection, so
                        // the two lines are coplanar when p - pointOnMesh lies in the plane of the
                        // normal and the projection direction.
                        Vector3d dirPlane = Vector3d.CrossProduct(tempVec2, normalAtPoint);
                        dirPlane.Unitize();
                        Line testLineOnPlane = new Line(pointOnMesh, pointOnMesh + dirPlane);
                        Line testLineZ = new Line(p, p + directionOfProjection);
                        // The return value is not checked, so parallel lines leave paramOnZ with
                        // whatever value LineLine produces.
                        Intersection.LineLine(testLineOnPlane, testLineZ, out double paramOnPlane, out double paramOnZ);

                        vec = testLineZ.PointAt(paramOnZ) - p;
                    }
                }
                moveVectors.Add(vec);// Can be Vector3d.Zero.
            }
            return moveVectors;
        }

        public static Vector3d[] ComputeSmoothestBoundaryAlignedVertexDirectionField(Mesh openMesh, Smoothing_type type, int nb_iter)
        {
            // Boundary vertices carry vectors across the boundary and are flagged fixed. The
            // smoothing spreads those vectors into the interior.
            var (boundaryNormals, isOnBoundary) = GetPerpandicularToBoundary(openMesh);

            return SmoothVectorsRodolpheVaillantUnitVectors(openMesh, boundaryNormals.ToList(), isOnBoundary.ToList(), type, nb_iter);
        }

        /// <summary>
        /// Gets the vectors normal to the edges at boundary.
        /// </summary>
        /// <param name="openMesh"></param>
        /// <returns></returns>
        public static (Vector3d[], bool[]) GetPerpandicularToBoundary(Mesh openMesh)
        {
            Vector3d[] boundaryNormals = new Vector3d[openMesh.Vertices.Count];
            // The array is indexed by vertex and has the same length as boundaryNormals.
            bool[] isOnBoundary = openMesh.GetNakedEdgePointStatus();
            if (openMesh.Normals == null || openMesh.Normals.Count == 0)
                openMesh.RebuildNormals();
            //Find all the boundary vertices
            for (int iV = 0; iV < openMesh.Vertices.Count; iV++)
            {
                if (isOnBoundary[iV])
                {
                    //Find the norma vector at this point
                    Vector3d normalAtBoundary = openMesh.Normals[iV];
                    //Find all the neighbor vertices
                    int[] connectedVertices = openMesh.Vertices.GetConnectedVertices(iV);
                    //The indexes of the vertices that are exactly at the boundary
                    int vertexInIndex1 = -1;
                    // Both indices take the first boundary neighbour, then vertexInIndex2 is
                    // overwritten by every later boundary neighbour, so it ends up holding the
                    // last one found.
                    int vertexInIndex2 = -1;
                    //The indexes of the vertices that are inside the mesh
                    List<int> vertexOut = new List<int>();
                    List<Vector3d> dirs = new List<Vector3d>();
                    foreach (int vIndex in connectedVertices)
                    {
                        dirs.Add(openMesh.Vertices[vIndex] - openMesh.Vertices[iV]);
                        if (isOnBoundary[vIndex])
                        {
                            if (vertexInIndex1 == -1)
                            {
                                //the first boundary vertex
                                vertexInIndex1 = vIndex;
                            }

                            if (vertexInIndex1 != -1)
                            {
                                //the second boundary vertex (evey boundary vertex connected is alright)
                                vertexInIndex2 = vIndex;
                            }
                        }
                        else
                        {
                            vertexOut.Add(vIndex);
                        }
                    }
                    if (vertexInIndex1 != -1 && vertexInIndex2 != -1)//both vertexIn were set
                    {
                        Vector3d edgeDirection1 = GetOrientedEdgeVector(openMesh, iV, vertexInIndex1);
                        Vector3d edgeDirection2 = GetOrientedEdgeVector(openMesh, iV, vertexInIndex2);
                        Vector3d boundaryVector = Vector3d.Zero;
                        // When either edge has no shared face, the vector for this vertex stays
                        // zero.
                        if (edgeDirection1 != Vector3d.Unset && edgeDirection2 != Vector3d.Unset)
                        {
                            edgeDirection1.Unitize();
                            edgeDirection2.Unitize();
                            // Two unit edges leaving the vertex are added. Crossing the result
                            // with the normal gives a vector in the tangent plane that is
                            // perpendicular to their bisector.
                            Vector3d edgeDirection = edgeDirection1 + edgeDirection2;
                            edgeDirection.Unitize();
                            boundaryVector = Vector3d.CrossProduct(edgeDirection, normalAtBoundary);
                        }
                        boundaryNormals[iV] = boundaryVector;
                    }
                }
            }
            return (boundaryNormals, isOnBoundary);
        }

        /// <summary>
        /// Smooth a mesh that contains holes, all holes will be smoothed individually.
        /// </summary>
        /// <param name="meshToSmooth">The mesh to smooth</param>
        /// <param name="referenceMesh">The reference surface that can be useful for moving polylines</param>
        /// <param name="amountForPolylineSmoothing">The amount for smoothing a polyline</param>
        /// <param name="itterationForPolylineSmoothing">The number of itteration for smoothing the polyline curve</param>
        /// <param name="nstepsForSmoothingVectors">The number of steps for smoothing the direction of movements for vertices</param>
        /// <param name="projectOnMesh">A boolean, telling if we have to project the end point on the reference mesh</param>
        /// <param name="tolerance">The tolerance for creating the curve from an open mesh</param>
        /// <param name="usePolylineIndex">A boolean that tell the program if it should use the index of the polylines (for closed polyline, it's usefull to know the index and choose the closest)</param>
        /// <returns></returns>
        public static (Mesh, List<Polyline>, Vector3d[]) MeshSMoothHoles(Mesh meshToSmooth, Mesh referenceMesh, double amountForPolylineSmoothing, int itterationForPolylineSmoothing, int nstepsForSmoothingVectors, bool projectOnMesh, double tolerance, bool usePolylineIndex = true)
        {
            // orientedNakedEdges[iP] lists vertex indices in the same order as the points of
            // nakedEdgesPolylines[iP], which the index-based mapping below relies on.
            var (openPolylines, nakedEdgesPolylines, orientedNakedEdges) = GetNakedEdgesAsOrientedPolyline(meshToSmooth, tolerance);
            List<Polyline> newPolylines = new List<Polyline>();
            Vector3d[] vectorToCenter = new Vector3d[meshToSmooth.Vertices.Count];
            foreach (Polyline edgeP in nakedEdgesPolylines)
            {
                Polyline smoothedPolyline = new Polyline(edgeP);
                // Each pass of Smooth moves the points further, so the number of iterations and
                // the amount both control how far the hole outline relaxes.
                for (int nS = 0; nS < itterationForPolylineSmoothing; nS++)
                {
                    smoothedPolyline.Smooth(amountForPolylineSmoothing);
                }
                newPolylines.Add(smoothedPolyline);
            }

            for (int iP = 0; iP < nakedEdgesPolylines.Count; iP++)
            {
                Polyline baseP = newPolylines[iP];
                if (usePolylineIndex)
                {
                    for (int iV = 0; iV < orientedNakedEdges[iP].Count; iV++)
                    {
                        int vertexIndex = orientedNakedEdges[iP][iV];
                        Point3d pToMove = (Point3d)meshToSmooth.Vertices[vertexIndex];
                        // This assumes the smoothed polyline keeps one point per naked vertex in
                        // the same order. A closed polyline with a repeated end point still lines
                        // up, because the mapping stops at the number of vertices.
                        Point3d pTarget = baseP[iV];
                        vectorToCenter[vertexIndex] = pTarget - pToMove;
                    }
                }
                else
                {
                    foreach (int index in orientedNakedEdges[iP])
                    {
                        Point3d ptomove = meshToSmooth.Vertices[index];
                        // Without the index mapping, each vertex goes to the nearest point on its
                        // own smoothed outline.
                        Point3d closestPt = baseP.ClosestPoint(ptomove);
                        vectorToCenter[index] = closestPt - ptomove;
                    }
                }
            }

            bool[] nakedStatus = new bool[meshToSmooth.Vertices.Count];
            foreach (List<int> orientednakedEdge in orientedNakedEdges)
            {
                foreach (int index in orientednakedEdge)
                {
                    // Boundary vertices are fixed so that their offsets act as constraints and the
                    // interior offsets are smoothed between them.
                    nakedStatus[index] = true;
                }
            }

            Vector3d[] smoothedVectorDirection = SmoothVectorsRodolpheVaillant(meshToSmooth, vectorToCenter.ToList(), nakedStatus.ToList(), Smoothing_type.eCOTAN, nstepsForSmoothingVectors);

            //On move les sommets du maillage dans la direction de la surface centrale
            Mesh outputMesh = meshToSmooth.DuplicateMesh();
            // Vertices are cleared and then re-added in their original order, so the duplicated
            // faces still point at the right positions.
            outputMesh.Vertices.Clear();
            //On déplace tous les points du maillage en suivant les vecteurs calculés précédemment
            List<Point3d> movedPoints = new List<Point3d>();
            for (int i = 0; i < meshToSmooth.Vertices.Count; i++)
            {
                Point3d newPos = ((Point3d)meshToSmooth.Vertices[i]) + smoothedVectorDirection[i];
                if (projectOnMesh)
                {
                    newPos = referenceMesh.ClosestPoint(newPos);
                }
                movedPoints.Add(newPos);
            }
            outputMesh.Vertices.AddVertices(movedPoints);
            //We correct the quads of the original mesh
            outputMesh.Faces.ConvertNonPlanarQuadsToTriangles(tolerance * 10, 0.1, 3);
            outputMesh.Faces.CullDegenerateFaces();
            // Culling and compacting can remove faces and vertices, so vertex indices in the
            // output may no longer match smoothedVectorDirection.
            outputMesh.Compact();

            return (outputMesh, newPolylines, smoothedVectorDirection);
        }
        /// <summary>
        /// Splits every quad face into four triangles around its center, interpolating the values for the new center vertices.
        /// </summary>
        /// <param name="arg_mesh"></param>
        /// <param name="power"></param>
        /// <param name="values1"></param>
        /// <returns></returns>
        public static Tuple<Mesh, List<double>> SplitQuadsInTriangles(Mesh arg_mesh, int power, List<double> values1)
        {
            // Values are interpolated only when the list has exactly one entry per vertex;
            // otherwise the returned list is null. New center values are appended in quad order,
            // matching the order of the new vertices.
            if (arg_mesh == null) { return null; }

            //--- verify values list length is value ---
            bool d1_exists = false;
            List<double> d1_out = null;
            if (values1 != null && values1.Count == arg_mesh.Vertices.Count)
            {
                d1_exists = true;
                d1_out = new List<double>(values1);
            }

            //--- identify number of quads in Mesh ---
            int n_tris = 0;
            int n_quads = 0;
            foreach (MeshFace F in arg_mesh.Faces)
            {
                if (F.IsQuad) { n_quads++; }
                else { n_tris++; }
            }

            //--- define list for quad to tri Mesh ---
            Point3d[] newVertices = new Point3d[arg_mesh.Vertices.Count + n_quads];
            // Each quad becomes four triangles and each triangle is kept as it is. Example: 2
            // quads and 3 triangles give 11 faces and 2 new vertices.
            MeshFace[] newFaces = new MeshFace[n_tris + n_quads * 4];
            //--- loop over vertices to move them into new mesh ---
            for (int T = 0; T < arg_mesh.Vertices.Count; T++)
            {
                newVertices[T] = arg_mesh.Vertices[T];
            }
            //--- track number of Qs and Ts in loop ---
            int Q_idx = 0;
            int T_idx = 0;
            //--- loop over faces to break quads to triangles ---
            for (int F = 0; F < arg_mesh.Faces.Count; F++)
            {
                //--- if there are quads then: ---
                if (arg_mesh.Faces[F].IsQuad)
                {
                    //--- add face center to vertex list ---
                    newVertices[arg_mesh.Vertices.Count + Q_idx] = MeshToolsMeasure.FaceCenter(arg_mesh, F);
                    // The four triangles fan around the center vertex and follow the quad's
                    // A-B-C-D winding, so the orientation is kept.
                    newFaces[T_idx] = new MeshFace(arg_mesh.Faces[F].A, arg_mesh.Faces[F].B, arg_mesh.Vertices.Count + Q_idx);
                    newFaces[T_idx + 1] = new MeshFace(arg_mesh.Faces[F].B, arg_mesh.Faces[F].C, arg_mesh.Vertices.Count + Q_idx);
                    newFaces[T_idx + 2] = new MeshFace(arg_mesh.Faces[F].C, arg_mesh.Faces[F].D, arg_mesh.Vertices.Count + Q_idx);
                    newFaces[T_idx + 3] = new MeshFace(arg_mesh.Faces[F].D, arg_mesh.Faces[F].A, arg_mesh.Vertices.Count + Q_idx);
                    //--- implement eliptic weighting ---
                    if (d1_exists == true)
                    {
                        //--- get power distances ---
                        double w1 = Math.Pow(newVertices[arg_mesh.Vertices.Count + Q_idx].DistanceTo(arg_mesh.Vertices[arg_mesh.Faces[F].A]), power);
                        // Weights grow with distance raised to power, so a positive power gives
                        // more weight to far corners and a negative power gives more weight to
                        // near corners. A corner lying at the center with a negative power gives
                        // an infinite weight.
                        double w2 = Math.Pow(newVertices[arg_mesh.Vertices.Count + Q_idx].DistanceTo(arg_mesh.Vertices[arg_mesh.Faces[F].B]), power);
                        double w3 = Math.Pow(newVertices[arg_mesh.Vertices.Count + Q_idx].DistanceTo(arg_mesh.Vertices[arg_mesh.Faces[F].C]), power);
                        double w4 = Math.Pow(newVertices[arg_mesh.Vertices.Count + Q_idx].DistanceTo(arg_mesh.Vertices[arg_mesh.Faces[F].D]), power);
                        //--- determine weighted average of A,B,C,D values ---
                        double w_sum = w1 + w2 + w3 + w4;
                        d1_out.Add((w1 * values1[arg_mesh.Faces[F].A] + w2 * values1[arg_mesh.Faces[F].B] + w3 * values1[arg_mesh.Faces[F].C] + w4 * values1[arg_mesh.Faces[F].D]) / (w_sum));
                    }
                    Q_idx++;
                    T_idx += 4;
                }
                else
                {
                    newFaces[T_idx] = new MeshFace(arg_mesh.Faces[F].A, arg_mesh.Faces[F].B, arg_mesh.Faces[F].C);
                    T_idx++;
                }
            }

            Mesh qtc_mesh = new Mesh();
            qtc_mesh.Vertices.UseDoublePrecisionVertices = true;
            qtc_mesh.Vertices.AddVertices(newVertices);
            qtc_mesh.Faces.AddFaces(newFaces);
            qtc_mesh.RebuildNormals();

            return new Tuple<Mesh, List<double>>(qtc_mesh, d1_out);
        }

        /// <summary>
        /// Splits every quad face into four triangles around its center, interpolating the values for the new center vertices.
        /// </summary>
        /// <param name="arg_mesh"></param>
        /// <param name="power"></param>
        /// <param name="values1"></param>
        /// <param name="values2"></param>
        /// <param name="values3"></param>
        /// <returns></returns>
        public static Tuple<Mesh, List<double>, List<double>, List<double>> SplitQuadsInTriangles(Mesh arg_mesh, int power, List<double> values1, List<double> values2, List<double> values3)
        {
            // Each of the three value lists is interpolated independently, and only when its
            // length equals the vertex count. A list that does not qualify is returned as null.
            if (arg_mesh == null) { return null; }

            //--- verify values list length is value ---
            bool d1_exists = false;
            List<double> d1_out = null;
            if (values1 != null && values1.Count == arg_mesh.Vertices.Count)
            {
                d1_exists = true;
                d1_out = new List<double>(values1);
            }

            bool d2_exists = false;
            List<double> d2_out = null;
            if (values2 != null && values2.Count == arg_mesh.Vertices.Count)
            {
                d2_exists = true;
                d2_out = new List<double>(values2);
            }

            bool d3_exists = false;
            List<double> d3_out = null;
            if (values3 != null && values3.Count == arg_mesh.Vertices.Count)
            {
                d3_exists = true;
                d3_out = new List<double>(values3);
            }

            //--- identify number of quads in Mesh ---
            int n_tris = 0;
            int n_quads = 0;
            foreach (MeshFace F in arg_mesh.Faces)
            {
                if (F.IsQuad) { n_quads++; }
                else { n_tris++; }
            }

            //--- define list for quad to tri Mesh ---
            Point3d[] newVertices = new Point3d[arg_mesh.Vertices.Count + n_quads];
            MeshFace[] newFaces = new MeshFace[n_tris + n_quads * 4];
            //--- loop over vertices to move them into new mesh ---
            for (int T = 0; T < arg_mesh.Vertices.Count; T++)
            {
                newVertices[T] = arg_mesh.Vertices[T];
            }
            //--- track number of Qs and Ts in loop ---
            int Q_idx = 0;
            int T_idx = 0;
            //--- loop over faces to break quads to triangles ---
            for (int F = 0; F < arg_mesh.Faces.Count; F++)
            {
                //--- if there are quads then: ---
                if (arg_mesh.Faces[F].IsQuad)
                {
                    //--- add face center to vertex list ---
                    newVertices[arg_mesh.Vertices.Count + Q_idx] = MeshToolsMeasure.FaceCenter(arg_mesh, F);
                    newFaces[T_idx] = new MeshFace(arg_mesh.Faces[F].A, arg_mesh.Faces[F].B, arg_mesh.Vertices.Count + Q_idx);
                    newFaces[T_idx + 1] = new MeshFace(arg_mesh.Faces[F].B, arg_mesh.Faces[F].C, arg_mesh.Vertices.Count + Q_idx);
                    newFaces[T_idx + 2] = new MeshFace(arg_mesh.Faces[F].C, arg_mesh.Faces[F].D, arg_mesh.Vertices.Count + Q_idx);
                    newFaces[T_idx + 3] = new MeshFace(arg_mesh.Faces[F].D, arg_mesh.Faces[F].A, arg_mesh.Vertices.Count + Q_idx);
                    //--- implement eliptic weighting ---
                    //--- get power distances ---
                    double w1 = Math.Pow(newVertices[arg_mesh.Vertices.Count + Q_idx].DistanceTo(arg_mesh.Vertices[arg_mesh.Faces[F].A]), power);
                    // The weights are computed once per quad and shared by all three value lists.
                    double w2 = Math.Pow(newVertices[arg_mesh.Vertices.Count + Q_idx].DistanceTo(arg_mesh.Vertices[arg_mesh.Faces[F].B]), power);
                    double w3 = Math.Pow(newVertices[arg_mesh.Vertices.Count + Q_idx].DistanceTo(arg_mesh.Vertices[arg_mesh.Faces[F].C]), power);
                    double w4 = Math.Pow(newVertices[arg_mesh.Vertices.Count + Q_idx].DistanceTo(arg_mesh.Vertices[arg_mesh.Faces[F].D]), power);
                    //--- determine weighted average of A,B,C,D values ---
                    double w_sum = w1 + w2 + w3 + w4;

                    if (d1_exists == true)
                    {
                        d1_out.Add((w1 * values1[arg_mesh.Faces[F].A] + w2 * values1[arg_mesh.Faces[F].B] + w3 * values1[arg_mesh.Faces[F].C] + w4 * values1[arg_mesh.Faces[F].D]) / (w_sum));
                    }
                    if (d2_exists)
                    {
                        d2_out.Add((w1 * values2[arg_mesh.Faces[F].A] + w2 * values2[arg_mesh.Faces[F].B] + w3 * values2[arg_mesh.Faces[F].C] + w4 * values2[arg_mesh.Faces[F].D]) / (w_sum));
                    }
                    if (d3_exists)
                    {
                        d3_out.Add((w1 * values3[arg_mesh.Faces[F].A] + w2 * values3[arg_mesh.Faces[F].B] + w3 * values3[arg_mesh.Faces[F].C] + w4 * values3[arg_mesh.Faces[F].D]) / (w_sum));
                    }
                    Q_idx++;
                    T_idx += 4;
                }
                else
                {
                    newFaces[T_idx] = new MeshFace(arg_mesh.Faces[F].A, arg_mesh.Faces[F].B, arg_mesh.Faces[F].C);
                    T_idx++;
                }
            }

            Mesh qtc_mesh = new Mesh();
            qtc_mesh.Vertices.UseDoublePrecisionVertices = true;
            qtc_mesh.Vertices.AddVertices(newVertices);
            qtc_mesh.Faces.AddFaces(newFaces);
            qtc_mesh.RebuildNormals();

            return new Tuple<Mesh, List<double>, List<double>, List<double>>(qtc_mesh, d1_out, d2_out, d3_out);
        }

        /// <summary>
        /// Returns one flag per vertex. Naked boundary vertices are always true; other vertices
        /// keep the caller's flag, and false is used where the list is null or too short.
        /// </summary>
        public static List<bool> MeshFixBoundary(Mesh arg_mesh, List<bool> arg_lst_fixedVertices)
        {

            bool[] boundStat = arg_mesh.GetNakedEdgePointStatus();
            if (arg_lst_fixedVertices == null)
            {
                // The list passed in is padded in place, so the caller's list grows to the vertex
                // count.
                arg_lst_fixedVertices = new List<bool>();
                arg_lst_fixedVertices.Add(false);
            }
            if (arg_lst_fixedVertices.Count == 1)
            {
                arg_lst_fixedVertices.Add(false);
            }
            if (arg_lst_fixedVertices.Count < arg_mesh.Vertices.Count)
            {
                for (int i = arg_lst_fixedVertices.Count; i < arg_mesh.Vertices.Count; i++)
                {
                    arg_lst_fixedVertices.Add(false);
                }
            }
            List<bool> lst_out = new List<bool>();
            for (int i = 0; i < arg_mesh.Vertices.Count; i++)
            {
                if (boundStat[i])
                {
                    lst_out.Add(true);
                }
                else
                {
                    lst_out.Add(arg_lst_fixedVertices[i]);
                }
            }
            return lst_out;
        }
    }
}
