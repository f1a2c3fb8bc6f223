using Plankton;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELDEREX
{
    public static class SurfaceProjectedRemesher
    {
        /// <summary>
        /// Re-meshes the projected mesh by retaining only the naked boundary vertices of the mesh. 
        /// The boundary vertices are projected onto the surface domain via ClosestPoint to create 
        /// a closed 2D polyline in UV space, which is triangulated and whose edges are then
        /// flipped to improve triangle quality.
        /// </summary>
        /// <param name="meshA">The mesh to be re-meshed. It must be valid and non-empty.</param>
        /// <param name="srf">The NURBS surface corresponding to the mesh.</param>
        /// <returns>The projected (and re-meshed) mesh.</returns>
        public static Mesh RemeshWithoutInnerPoints(Mesh meshA, NurbsSurface srf)
        {
            var naked = MeshTools.ListOfNakedVertexOnMesh(meshA);
            if (naked == null || naked.Count == 0)
            {
                return meshA;
            }
            // Only the first naked boundary loop is used, so holes and any other boundaries are
            // dropped from the result.
            var nakedVerts = naked[0];
            int nPts = nakedVerts.Count;
            if (nPts < 3)
            {
                return meshA;
            }
            List<Rhino.Geometry.Point3d> list_pt_UV = new List<Rhino.Geometry.Point3d>(nPts);
            Rhino.Geometry.Point3d[] originals = new Rhino.Geometry.Point3d[nPts];
            for (int i = 0; i < nPts; i++)
            {
                int idx = nakedVerts[i];
                Rhino.Geometry.Point3d pt = meshA.Vertices[idx];
                originals[i] = pt;
                double u, v;
                // Boundary vertices become points in the surface's (u,v) space; when the
                // projection fails, the vertex's plan XY is used instead, which can mix two
                // coordinate systems.
                if (srf.ClosestPoint(pt, out u, out v))
                {
                    list_pt_UV.Add(new Rhino.Geometry.Point3d(u, v, 0.0));
                }
                else
                {
                    list_pt_UV.Add(new Rhino.Geometry.Point3d(pt.X, pt.Y, 0.0));
                }
            }

            var pl = new Rhino.Geometry.Polyline(list_pt_UV);
            if (!pl.IsClosed)
            {
                // CreateFromClosedPolyline needs the loop to return to its first point.
                pl.Add(pl[0]);
            }
            var uvMesh = Rhino.Geometry.Mesh.CreateFromClosedPolyline(pl);
            if (uvMesh == null || uvMesh.Faces.Count == 0)
            {
                return meshA;
            }

            uvMesh.Faces.ConvertQuadsToTriangles();
            OptimizeMeshEdgesInUV(uvMesh);
            // Maps each UV point back to its boundary vertex; the first index is kept for
            // duplicates, so coincident UV points fall onto one vertex.
            var uvDict = new Dictionary<Point2d, int>(nPts);
            for (int i = 0; i < nPts; i++)
            {
                var p2 = new Point2d(list_pt_UV[i].X, list_pt_UV[i].Y);
                if (!uvDict.ContainsKey(p2))
                {
                    uvDict.Add(p2, i);
                }
            }
            int nUvV = uvMesh.Vertices.Count;
            int[] uvToOriginal = new int[nUvV];
            for (int i = 0; i < nUvV; i++)
            {
                var vtx = uvMesh.Vertices[i];
                var p2 = new Point2d(vtx.X, vtx.Y);
                // The triangulator may move or add vertices, and any vertex it adds is snapped to
                // the nearest boundary point.
                if (uvDict.TryGetValue(p2, out int foundIndex))
                {
                    uvToOriginal[i] = foundIndex;
                }
                else
                {
                    double best = double.MaxValue;
                    int bestJ = 0;
                    for (int j = 0; j < nPts; j++)
                    {
                        double d = list_pt_UV[j].DistanceTo(vtx);
                        if (d < best)
                        {
                            best = d;
                            bestJ = j;
                        }
                    }
                    uvToOriginal[i] = bestJ;
                }
            }
            var orig3DMesh = new Rhino.Geometry.Mesh();
            orig3DMesh.Vertices.AddVertices(originals);
            foreach (Rhino.Geometry.MeshFace face in uvMesh.Faces)
            {
                int iA = uvToOriginal[face.A];
                int iB = uvToOriginal[face.B];
                int iC = uvToOriginal[face.C];
                // Faces that collapse after the mapping, with two corners on the same original
                // vertex, are dropped.
                if (iA != iB && iB != iC && iC != iA)
                {
                    if (face.IsQuad)
                    {
                        int iD = uvToOriginal[face.D];
                        orig3DMesh.Faces.AddFace(iA, iB, iC, iD);
                    }
                    else
                    {
                        orig3DMesh.Faces.AddFace(iA, iB, iC);
                    }
                }
            }
            orig3DMesh.Compact();
            orig3DMesh.Normals.ComputeNormals();
            orig3DMesh.UnifyNormals();
            // The final mesh goes through the licence step before it is returned.
            orig3DMesh = SingletonLicence.Instance.ApplyLicenceToMesh(orig3DMesh, 1);
            return orig3DMesh;
        }

        /// <summary>
        /// Optimizes the triangulation of the mesh in UV space by flipping the diagonal
        /// shared by two adjacent triangles when this increases their minimum angle.
        /// </summary>
        /// <param name="uvMesh">The mesh representing UV projected geometry.</param>
        public static void OptimizeMeshEdgesInUV(Mesh uvMesh)
        {
            // Positions are read once, since flips change only which vertices faces use and never
            // move the vertices themselves.
            Point3d[] rawVertices = uvMesh.Vertices.ToPoint3dArray();
            bool modified = true;
            int maxIterations = 10;
            // Flips run in passes until a pass changes nothing, with at most 10 passes so the loop
            // is sure to end.
            for (int iter = 0; iter < maxIterations && modified; ++iter)
            {
                modified = false;
                uvMesh.TopologyEdges.GetEdgesForFace(0, out bool[] isEdgeNaked);
                for (int i = 0; i < uvMesh.TopologyEdges.Count; ++i)
                {
                    int[] connectedFaces = uvMesh.TopologyEdges.GetConnectedFaces(i);
                    // Only interior edges shared by exactly two faces can be flipped.
                    if (connectedFaces is null || connectedFaces.Length != 2)
                    {
                        continue;
                    }

                    IndexPair tIndex = uvMesh.TopologyEdges.GetTopologyVertices(i);
                    // The first mesh vertex of each topology vertex is used; this holds only where
                    // the mesh has no duplicated coincident vertices.
                    int vA = uvMesh.TopologyVertices.MeshVertexIndices(tIndex.I)[0];
                    int vB = uvMesh.TopologyVertices.MeshVertexIndices(tIndex.J)[0];

                    var originalFace0 = uvMesh.Faces[connectedFaces[0]];
                    var originalFace1 = uvMesh.Faces[connectedFaces[1]];

                    int vOpposite0 = GetOppositeVertex(originalFace0, vA, vB);
                    int vOpposite1 = GetOppositeVertex(originalFace1, vA, vB);

                    if (vOpposite0 >= 0 && vOpposite1 >= 0 &&
                        ShouldFlipEdge(rawVertices[vA], rawVertices[vB], rawVertices[vOpposite0], rawVertices[vOpposite1]))
                    {
                        // Replaces diagonal A-B with C-D, keeping the two faces wound the same
                        // way.
                        uvMesh.Faces.SetFace(connectedFaces[0], vA, vOpposite0, vOpposite1);
                        uvMesh.Faces.SetFace(connectedFaces[1], vB, vOpposite1, vOpposite0);
                        modified = true;
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves the vertex in a face that is not one of the two specified vertices (v1 or v2).
        /// </summary>
        /// <param name="face">The face to evaluate.</param>
        /// <param name="v1">The first vertex index.</param>
        /// <param name="v2">The second vertex index.</param>
        /// <returns>The opposite vertex index, or -1 if no such vertex is found.</returns>
        public static int GetOppositeVertex(MeshFace face, int v1, int v2)
        {
            if (face.A != v1 && face.A != v2) return face.A;
            if (face.B != v1 && face.B != v2) return face.B;
            if (face.C != v1 && face.C != v2) return face.C;
            return -1;
        }

        /// <summary>
        /// Determines if the shared edge between two triangles should be flipped
        /// by comparing the local mesh quality (via triangle minimum angles).
        /// </summary>
        public static bool ShouldFlipEdge(Point3d pA, Point3d pB, Point3d pC, Point3d pD)
        {
            // A flip on a non-convex quad would make overlapping or inverted triangles.
            if (!IsConvexQuad2D(pA, pB, pC, pD))
            {
                return false;
            }

            double originalMinAngle = Math.Min(
                GetMinAngle(pA, pB, pC),
                GetMinAngle(pA, pB, pD)
            );

            double flippedMinAngle = Math.Min(
                GetMinAngle(pC, pD, pA),
                GetMinAngle(pC, pD, pB)
            );

            const double epsilon = 0.0001;
            // The epsilon stops near-equal angles from flipping back and forth on every pass.
            return (flippedMinAngle > originalMinAngle + epsilon);
        }

        /// <summary>
        /// Checks if the two triangles formed by (A, B, C) and (A, B, D)
        /// form a valid convex quadrilateral in 2D.
        /// </summary>
        public static bool IsConvexQuad2D(Point3d pA, Point3d pB, Point3d pC, Point3d pD)
        {
            Vector3d AB = pB - pA;
            Vector3d AC = pC - pA;
            Vector3d AD = pD - pA;

            double cross1 = AB.X * AC.Y - AB.Y * AC.X;
            double cross2 = AB.X * AD.Y - AB.Y * AD.X;
            // C and D must lie on opposite sides of AB, and A and B on opposite sides of CD;
            // collinear points count as failure.
            if ((cross1 * cross2) >= 0)
            {
                return false;
            }

            Vector3d CD = pD - pC;
            Vector3d CA = pA - pC;
            Vector3d CB = pB - pC;

            double cross3 = CD.X * CA.Y - CD.Y * CA.X;
            double cross4 = CD.X * CB.Y - CD.Y * CB.X;

            return (cross3 * cross4 < 0);
        }

        /// <summary>
        /// Returns the minimum angle (in radians) among the triangle (p1, p2, p3).
        /// </summary>
        public static double GetMinAngle(Point3d p1, Point3d p2, Point3d p3)
        {
            double a = p2.DistanceTo(p3);
            double b = p1.DistanceTo(p3);
            double c = p1.DistanceTo(p2);

            // A near-zero side would divide by zero in the cosine rule, so that triangle counts as
            // having a zero angle.
            const double degenerateThreshold = 1e-9;
            if (a < degenerateThreshold || b < degenerateThreshold || c < degenerateThreshold)
            {
                return 0.0;
            }

            // Cosines are clamped to [-1, 1] so that rounding cannot push Acos out of range and
            // return NaN.
            double cosAngle1 = Math.Min(1.0, Math.Max(-1.0, (b * b + c * c - a * a) / (2.0 * b * c)));
            double cosAngle2 = Math.Min(1.0, Math.Max(-1.0, (a * a + c * c - b * b) / (2.0 * a * c)));
            double cosAngle3 = Math.Min(1.0, Math.Max(-1.0, (a * a + b * b - c * c) / (2.0 * a * b)));

            double alpha = Math.Acos(cosAngle1);
            double beta = Math.Acos(cosAngle2);
            double gamma = Math.Acos(cosAngle3);

            return Math.Min(alpha, Math.Min(beta, gamma));
        }
    }
}
