/*
 * Builds dual-style meshes from a Rhino mesh by cutting each face into one patch per corner. Each
 * patch spans the corner, points on its two adjacent edges and a face center, so patches from
 * faces around a vertex meet and form a cell. Per-edge lists, indexed by topology edge, choose
 * which edges are shrunk, offset into a valley or rounded, and the chamfer and rounded variants
 * also return one material index per face added. The rounded and stepped variants first gather
 * flat point lists, four points per quad, which RoundedMeshFromList or MeshFromList turn into
 * faces. Several methods rebuild normals on the caller's mesh, and the rounded and stepped paths
 * convert its quads to triangles, so the input mesh is modified.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;

using System.Drawing.Imaging;
using Rhino.DocObjects.Tables;
using Rhino.Render.ChangeQueue;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino;
using PlanktonGh;
using Plankton;

namespace ELDEREX
{
    /// <summary>
    /// Holds no state; every method works only on its arguments, and the rounded and stepped paths
    /// are chains in which a public entry point calls the point-list builders further down.
    /// </summary>
    public static class DualMeshTools
    {
        /// <summary>
        /// For each face corner b, with previous corner a and next corner c, adds one quad: b, a
        /// point on edge b-a, a center point and a point on edge b-c. Unflagged edges use the edge
        /// midpoint and the plain face center, so the quads of adjacent faces share those points
        /// and weld together. When a flagged edge has ratio below 1, its point is pulled toward b:
        /// with ratio 0.5 on an edge of length 2, the midpoint is 1 from b and the point used is
        /// 0.5 from b.
        /// </summary>
        public static Mesh DualMeshSplitOnEdges(Mesh mesh, List<bool> weightsOnEdge,
            double ratio, int typeCenter, bool onFace)
        {
            ////Check if there are the right number of weights
            if (mesh.TopologyEdges.Count != weightsOnEdge.Count)
            {
                // Edges are looked up by topology edge index further down, so the weight list must
                // have exactly one entry per topology edge; a shorter list would otherwise fail
                // with an out-of-range index inside the loop.
                throw new Exception("Same number of weight as the number of edges!! Edges="
                    + mesh.TopologyEdges.Count.ToString() + " weights=" + weightsOnEdge.Count.ToString());
            }
            // Rebuilds normals in place on the caller's mesh whenever vertex or face normals are
            // missing, because vertex normals are read by index in the loop below.
            if (mesh.Normals.Count < mesh.Vertices.Count) { mesh.RebuildNormals(); }
            if (mesh.FaceNormals.Count < mesh.Faces.Count) { mesh.RebuildNormals(); }
            Mesh dualMesh = new Mesh();
            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                // Which center is used is decided entirely by MeshToolsMeasure.GetFaceCenter from
                // typeCenter and onFace; every corner quad of this face reuses the same point.
                Point3d faceCenter = MeshToolsMeasure.GetFaceCenter(mesh, i, typeCenter, onFace);
                // Corners are collected in face order, three for a triangle and four for a quad,
                // so the modulo arithmetic below wraps around either shape.
                List<int> vertices = new List<int>();
                vertices.Add(mesh.Faces[i].A);
                vertices.Add(mesh.Faces[i].B);
                vertices.Add(mesh.Faces[i].C);
                if (mesh.Faces[i].IsQuad) { vertices.Add(mesh.Faces[i].D); }
                Vector3d normalSum = Vector3d.Zero;
                int numberOfEdges = 0;
                for (int j = 0; j < vertices.Count; j++)
                {
                    normalSum += (Vector3d)mesh.Normals[vertices[j]];
                    // GetEdgeIndex takes topology vertex indices, so each face vertex index is
                    // mapped through TopologyVertexIndex before the edge between consecutive
                    // corners is found.
                    int edge = mesh.TopologyEdges.GetEdgeIndex(mesh.TopologyVertices.TopologyVertexIndex(vertices[j]),
                                                                mesh.TopologyVertices.TopologyVertexIndex(vertices[(j + 1) % vertices.Count]));
                    if (weightsOnEdge[edge])
                    {
                        if (ratio < 1) { numberOfEdges++; }
                    }
                }
                normalSum.Unitize();
                for (int j = 0; j < vertices.Count; j++)
                {
                    // With a triangle [A,B,C], j=0 gives a=A, b=B, c=C and j=2 gives a=C, b=A,
                    // c=B, so each corner serves as b exactly once.
                    int a = vertices[j];
                    int b = vertices[(j + 1) % vertices.Count];
                    int c = vertices[(j + 2) % vertices.Count];
                    // edge1 is the edge from b back to the previous corner and edge2 the edge from
                    // b to the next corner; both weights are read for each corner.
                    int edge1 = mesh.TopologyEdges.GetEdgeIndex(mesh.TopologyVertices.TopologyVertexIndex(b),
                                                                mesh.TopologyVertices.TopologyVertexIndex(a));
                    int edge2 = mesh.TopologyEdges.GetEdgeIndex(mesh.TopologyVertices.TopologyVertexIndex(b),
                                                                mesh.TopologyVertices.TopologyVertexIndex(c));
                    Point3d a1 = (Point3d)mesh.Vertices[b];
                    // Midpoint of edge b-a; Point3d addition followed by division by 2 averages
                    // the two corners.
                    Point3d a2 = ((Point3d)mesh.Vertices[b] + (Point3d)mesh.Vertices[a]) / 2;
                    Point3d a3 = a2;
                    if (weightsOnEdge[edge1])
                    {
                        // a1 + (a2 - a1) * ratio places the point at fraction ratio of the way
                        // from the corner to the midpoint; ratio at or above 1 leaves the midpoint
                        // unchanged.
                        if (ratio < 1) { a3 = a1 + (a2 - a1) * ratio; }
                    }
                    Point3d a4 = faceCenter;
                    // The center point moves toward b only when both adjacent edges are flagged;
                    // otherwise it stays on the face center, which the other corners of this face
                    // also use.
                    if (weightsOnEdge[edge1] && weightsOnEdge[edge2])
                    {
                        if (ratio < 1) { a4 = a1 + (faceCenter - a1) * ratio; }
                    }
                    Point3d a5 = ((Point3d)mesh.Vertices[b] + (Point3d)mesh.Vertices[c]) / 2;
                    Point3d a6 = a5;
                    if (weightsOnEdge[edge2])
                    {
                        if (ratio < 1) { a6 = a1 + (a5 - a1) * ratio; }
                    }
                    int initialV = dualMesh.Vertices.Count;
                    dualMesh.Vertices.Add(a1);
                    dualMesh.Vertices.Add(a3);
                    dualMesh.Vertices.Add(a4);
                    dualMesh.Vertices.Add(a6);
                    // Vertices are appended four at a time, so initialV..initialV+3 address
                    // exactly this corner's points and the quad follows b, edge1 point, center,
                    // edge2 point.
                    dualMesh.Faces.AddFace(new MeshFace(initialV, initialV + 1, initialV + 2, initialV + 3));

                }
            }
            // Welds coincident points (ignoring normals and other vertex data) so that shared
            // midpoints and centers join across faces; degenerate faces left after welding are
            // then removed.
            dualMesh.Vertices.CombineIdentical(true, true);
            dualMesh.Faces.CullDegenerateFaces();
            // Normals are unitized and then rebuilt from the new topology, so the returned mesh
            // carries normals computed from its welded geometry.
            dualMesh.Normals.UnitizeNormals();
            dualMesh.RebuildNormals();
            return dualMesh;
        }

        /// <summary>
        /// Chamfered variant: each corner gets an inner quad, bands along its two edges and faces
        /// toward points offset by depth. The second tuple item receives one material value right
        /// after each AddFace. Value 0 marks flat faces, 1 marks bands and transitions on faces
        /// with flagged edges, and 2 marks faces that touch the offset points.
        /// </summary>
        public static Tuple<Mesh, List<int>> DualMeshSplitOnEdgesValleySharpEdges(Mesh mesh, List<bool> lst_boolUseEdges, double ratio, double depth,
            double factorOfEdgeSharpness, int typeCenter, bool sharpValleyTransition, bool centerOnFace)
        {
            // The count check runs on the caller's list before it is passed through
            // SingletonLicence below.
            if (mesh.TopologyEdges.Count != lst_boolUseEdges.Count)
            {
                throw new Exception("Same number of weight as the number of edges!! Edges="
                    + mesh.TopologyEdges.Count.ToString() + " weights=" + lst_boolUseEdges.Count.ToString());
            }
            // From here on the list returned by ApplyLicenceToListBool is the one indexed by
            // topology edge.
            lst_boolUseEdges = SingletonLicence.Instance.ApplyLicenceToListBool(lst_boolUseEdges, 1);
            // Clamps ratio to [0.05, 0.98]; for example 1.5 becomes 0.98 and 0 becomes 0.05.
            // Because ratio is then always below 1, the ratio < 1 tests later in this method
            // always pass.
            ratio = Math.Min(0.98, Math.Max(0.05, ratio));
            // Same clamp for factorOfEdgeSharpness, which multiplies ratio to place an inner ring
            // of points closer to the corner than the outer ring.
            factorOfEdgeSharpness = Math.Min(0.98, Math.Max(0.05, factorOfEdgeSharpness));
            if (mesh.Normals.Count < mesh.Vertices.Count) { mesh.RebuildNormals(); }
            if (mesh.FaceNormals.Count < mesh.Faces.Count) { mesh.RebuildNormals(); }
            Mesh dualMesh = new Mesh();
            // Filled in step with face creation, one entry after each AddFace call, in the same
            // order as the faces were added.
            List<int> lst_materials = new List<int>();
            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                Point3d faceCenter = MeshToolsMeasure.GetFaceCenter(mesh, i, typeCenter, centerOnFace);
                List<int> vertices = new List<int>();
                vertices.Add(mesh.Faces[i].A);
                vertices.Add(mesh.Faces[i].B);
                vertices.Add(mesh.Faces[i].C);
                if (mesh.Faces[i].IsQuad) { vertices.Add(mesh.Faces[i].D); }
                Vector3d normalSum = Vector3d.Zero;
                // Counts how many of this face's edges are flagged; the count decides both how
                // deep the face center sinks and whether transition faces take material 1 or 2
                // instead of 0.
                int numberOfEdgesChamfered = 0;
                double chamferTransitionRatio = 0;

                for (int j = 0; j < vertices.Count; j++)
                {
                    normalSum += (Vector3d)mesh.Normals[vertices[j]];
                    int edge = mesh.TopologyEdges.GetEdgeIndex(mesh.TopologyVertices.TopologyVertexIndex(vertices[j]),
                                                                mesh.TopologyVertices.TopologyVertexIndex(vertices[(j + 1) % vertices.Count]));
                    if (lst_boolUseEdges[edge])
                    {
                        if (ratio < 1) { numberOfEdgesChamfered++; }
                    }
                }
                normalSum.Unitize();
                // Share of flagged edges on the face, such as 2 of 3 giving 0.667, which later
                // scales the face-center offset pC2.
                chamferTransitionRatio = (double)numberOfEdgesChamfered / vertices.Count;
                //Setting the control on the edge parameter
                if (sharpValleyTransition)
                {
                    // With sharpValleyTransition the share becomes all or nothing: any flagged
                    // edge gives the full depth at the face center, and none gives zero.
                    if (numberOfEdgesChamfered < 1) { chamferTransitionRatio = 0; }
                    else { chamferTransitionRatio = 1; }
                }
                for (int j = 0; j < vertices.Count; j++)
                {
                    int a = vertices[j];
                    int b = vertices[(j + 1) % vertices.Count];
                    int c = vertices[(j + 2) % vertices.Count];
                    int edge1 = mesh.TopologyEdges.GetEdgeIndex(mesh.TopologyVertices.TopologyVertexIndex(b),
                                                               mesh.TopologyVertices.TopologyVertexIndex(a));
                    int edge2 = mesh.TopologyEdges.GetEdgeIndex(mesh.TopologyVertices.TopologyVertexIndex(b),
                                                               mesh.TopologyVertices.TopologyVertexIndex(c));

                    //Current Vertex 
                    Point3d p = (Point3d)mesh.Vertices[b];
                    // Midpoint of the edge to the previous corner; pMid1 and pMid2 below lie on
                    // the segment from p to it.
                    Point3d pMid = ((Point3d)mesh.Vertices[b] + (Point3d)mesh.Vertices[a]) / 2.0;

                    //mid
                    Point3d pMid1 = pMid;
                    // Outer point at fraction ratio toward the midpoint. With ratio 0.5, factor
                    // 0.5 and a midpoint 1 unit away, pMid1 is 0.5 from p and pMid2 is 0.25 from
                    // p.
                    pMid1 = p + ((pMid - p) * ratio);
                    Point3d pMid2 = p + ((pMid - p) * ratio * factorOfEdgeSharpness);

                    //FaceCenter
                    Point3d pFaceCenter = faceCenter;
                    // The same outer and inner pair, taken toward the face center rather than
                    // toward an edge midpoint.
                    pFaceCenter = p + ((faceCenter - p) * ratio);
                    Point3d pFaceCenter2 = p + ((faceCenter - p) * ratio * factorOfEdgeSharpness);

                    //mid of next edge
                    Point3d pMid3 = ((Point3d)mesh.Vertices[b] + (Point3d)mesh.Vertices[c]) / 2;
                    // Midpoint of the edge to the next corner, with its outer point pMid4 and
                    // inner point pMid5 built the same way.
                    Point3d pMid4 = pMid3;
                    pMid4 = p + ((pMid3 - p) * ratio);
                    Point3d pMid5 = p + ((pMid3 - p) * ratio * factorOfEdgeSharpness);
                    // Per-corner vertex layout: +0 p, +1 pMid2, +2 pMid1, +3 pFaceCenter2, +4
                    // pFaceCenter, +5 pMid5, +6 pMid4, +7 pMid, +8 and +9 the inner and outer
                    // points from pMid toward the center, +10 pMid3, +11 and +12 the inner and
                    // outer points from pMid3 toward the center. The offsets pC1, pC2 and pC3
                    // follow later as +13, +14 and +15. Every face index below depends on this
                    // order.
                    int initialV = dualMesh.Vertices.Count;
                    dualMesh.Vertices.Add(p);
                    dualMesh.Vertices.Add(pMid2);
                    dualMesh.Vertices.Add(pMid1);

                    dualMesh.Vertices.Add(pFaceCenter2);
                    dualMesh.Vertices.Add(pFaceCenter);

                    dualMesh.Vertices.Add(pMid5);
                    dualMesh.Vertices.Add(pMid4);

                    dualMesh.Vertices.Add(pMid);
                    dualMesh.Vertices.Add(pMid + ((faceCenter - pMid) * ratio * factorOfEdgeSharpness));
                    dualMesh.Vertices.Add(pMid + ((faceCenter - pMid) * ratio));

                    dualMesh.Vertices.Add(pMid3);
                    dualMesh.Vertices.Add(pMid3 + ((faceCenter - pMid3) * ratio * factorOfEdgeSharpness));
                    dualMesh.Vertices.Add(pMid3 + ((faceCenter - pMid3) * ratio));


                    // Inner corner quad through the inner ring points; it is always added and
                    // always gets material 0.
                    dualMesh.Faces.AddFace(new MeshFace(initialV, initialV + 1, initialV + 3, initialV + 5));
                    lst_materials.Add(0);
                    // A flagged previous edge gets one band between the inner and outer rings with
                    // material 1. An unflagged edge instead gets two faces that reach the edge
                    // midpoint line: the first is material 0, and the second is material 1 only if
                    // the face has any flagged edge.
                    if (lst_boolUseEdges[edge1])
                    {
                        dualMesh.Faces.AddFace(new MeshFace(initialV + 1, initialV + 2, initialV + 4, initialV + 3));
                        lst_materials.Add(1);
                    }
                    else
                    {
                        dualMesh.Faces.AddFace(new MeshFace(initialV + 1, initialV + 7, initialV + 8, initialV + 3));
                        lst_materials.Add(0);
                        dualMesh.Faces.AddFace(new MeshFace(initialV + 3, initialV + 8, initialV + 9, initialV + 4));
                        if (numberOfEdgesChamfered != 0)
                        {
                            lst_materials.Add(1);
                        }
                        else
                        {
                            lst_materials.Add(0);
                        }
                    }
                    // The same choice for the next edge: one band with material 1 when flagged, or
                    // two faces reaching the midpoint line of pMid3 when not.
                    if (lst_boolUseEdges[edge2])
                    {
                        dualMesh.Faces.AddFace(new MeshFace(initialV + 3, initialV + 4, initialV + 6, initialV + 5));
                        lst_materials.Add(1);
                    }
                    else
                    {
                        dualMesh.Faces.AddFace(new MeshFace(initialV + 3, initialV + 11, initialV + 10, initialV + 5));
                        lst_materials.Add(0);
                        dualMesh.Faces.AddFace(new MeshFace(initialV + 3, initialV + 4, initialV + 12, initialV + 11));
                        if (numberOfEdgesChamfered != 0)
                        {
                            lst_materials.Add(1);
                        }
                        else
                        {
                            lst_materials.Add(0);
                        }
                    }

                    //Creation of the center point
                    Vector3d normal1 = (Vector3d)(mesh.Normals[a] + mesh.Normals[b]);
                    normal1.Unitize();
                    Vector3d normal2 = (Vector3d)(mesh.Normals[c] + mesh.Normals[b]);
                    normal2.Unitize();
                    // pC1 and pC3 start at the plain edge midpoints and are offset along the
                    // averaged corner normals (normal1 from a and b, normal2 from c and b) only
                    // when their edge is flagged, so unflagged edges stay at face level.
                    Point3d pC1 = pMid;
                    if (lst_boolUseEdges[edge1])
                    {
                        if (ratio < 1)
                        {
                            pC1 = pMid + (normal1 * depth);
                        }
                    }
                    // Face center offset by depth times the edge share; with depth 1 and one
                    // flagged edge out of three, the offset is 0.333 along the averaged face
                    // normal.
                    Point3d pC2 = faceCenter + (normalSum * depth * chamferTransitionRatio);
                    Point3d pC3 = pMid3;
                    if (lst_boolUseEdges[edge2])
                    {
                        if (ratio < 1)
                        {
                            pC3 = pMid3 + (normal2 * depth);
                        }
                    }
                    // These three points land at initialV+13, +14 and +15, because thirteen points
                    // were already added for this corner.
                    dualMesh.Vertices.Add(pC1);
                    dualMesh.Vertices.Add(pC2);
                    dualMesh.Vertices.Add(pC3);
                    // A flagged previous edge closes the gap to the offset points with a quad from
                    // pMid1 through pC1 and pC2 to pFaceCenter (material 2). Otherwise a triangle
                    // joins pFaceCenter, the outer point toward the center and pC2, and gets
                    // material 2 only when the face has some flagged edge.
                    if (lst_boolUseEdges[edge1])
                    {
                        dualMesh.Faces.AddFace(new MeshFace(initialV + 2, initialV + 13, initialV + 14, initialV + 4));
                        lst_materials.Add(2);
                    }
                    else
                    {
                        dualMesh.Faces.AddFace(new MeshFace(initialV + 4, initialV + 9, initialV + 14));
                        if (numberOfEdgesChamfered != 0)
                        {
                            lst_materials.Add(2);
                        }
                        else
                        {
                            lst_materials.Add(0);
                        }
                    }
                    // The same closure on the next edge's side, using pMid4, pC2 and pC3 when
                    // flagged, or a triangle through initialV+12 when not.
                    if (lst_boolUseEdges[edge2])
                    {
                        dualMesh.Faces.AddFace(new MeshFace(initialV + 4, initialV + 14, initialV + 15, initialV + 6));
                        lst_materials.Add(2);
                    }
                    else
                    {
                        dualMesh.Faces.AddFace(new MeshFace(initialV + 4, initialV + 14, initialV + 12));
                        if (numberOfEdgesChamfered != 0)
                        {
                            lst_materials.Add(2);
                        }
                        else
                        {
                            lst_materials.Add(0);
                        }
                    }

                }


            }
            // Welding joins the midpoint and center points that adjacent faces add separately; the
            // materials list is returned as it was built.
            dualMesh.Vertices.CombineIdentical(true, true);
            dualMesh.Faces.CullDegenerateFaces();
            dualMesh.Normals.UnitizeNormals();
            dualMesh.RebuildNormals();
            return new Tuple<Mesh, List<int>>(dualMesh, lst_materials);

        }

        /// <summary>
        /// Rounded valley variant: triangulates the input, asks RoundedGetMesh for a point list and
        /// materials per triangle, and joins all of them into one quad mesh. The value passed as
        /// sharpness becomes the inner-ring factor in the corner patches.
        /// </summary>
        public static Tuple<Mesh, List<int>> DualMeshSplitOnEdgeValleySharEdgesRounded(Mesh mesh, double depth,
            List<bool> arg_lst_isEdgeValley, double valleySize, double sharpness, double inner, double rd)
        {
            // The valley list used below is whatever ApplyLicenceToListBool returns; it is indexed
            // by topology edge inside RoundedGetMesh.
            arg_lst_isEdgeValley = SingletonLicence.Instance.ApplyLicenceToListBool(arg_lst_isEdgeValley, 1);
            List<int> lst_materials = new List<int>();
            // Triangulating changes the caller's mesh; the per-face code reads only corners A, B
            // and C, so it must run on triangles.
            mesh.Faces.ConvertQuadsToTriangles();
            mesh.FaceNormals.ComputeFaceNormals();
            mesh.Normals.ComputeNormals();
            mesh.UnifyNormals();
            // valleySize is clamped to [0, 0.9] and sharpness to [0.05, 1]. They combine as 1 -
            // sharpness * (1 - valleySize); for example valleySize 0.5 with sharpness 1 gives 0.5,
            // and with sharpness 0.05 gives 0.975.
            if (valleySize < 0) { valleySize = 0; }
            if (valleySize > 0.9) { valleySize = 0.9; }

            if (sharpness < 0.05) { sharpness = 0.05; }
            if (sharpness > 1) { sharpness = 1; }
            Mesh dualMesh = new Mesh();
            // FaceNormals.Count equals the face count here because face normals were just computed
            // after triangulation.
            List<Point3d>[] finalMeshes = new List<Point3d>[mesh.FaceNormals.Count];
            for (int i = 0; i < mesh.FaceNormals.Count; i++)
            {
                List<int> lst_singleFaceMaterial = new List<int>();
                // Each face's materials are collected in a fresh list and appended in the same
                // order as its points, so the k-th material goes with points 4k to 4k+3 of the
                // combined list.
                finalMeshes[i] = RoundedGetMesh(mesh, i, arg_lst_isEdgeValley, depth,
                    valleySize, sharpness, inner, rd, ref lst_singleFaceMaterial);
                lst_materials.AddRange(lst_singleFaceMaterial);

            }
            List<Point3d> pts = new List<Point3d>();
            for (int i = 0; i < mesh.FaceNormals.Count; i++)
            {
                pts.AddRange(finalMeshes[i]);
            }
            // The materials list is passed by ref so entries can be removed for faces that
            // RoundedMeshFromList finds invalid.
            Mesh roundDualMesh = RoundedMeshFromList(pts, ref lst_materials);
            roundDualMesh.Vertices.CombineIdentical(true, true);
            return new Tuple<Mesh, List<int>>(roundDualMesh, lst_materials);
        }

        /// <summary>
        /// Builds one triangle's contribution: three corner patches from the first
        /// RoundedGetListOfQuad2 overload and a center patch from the second. Each corner call gets
        /// the corner, its two adjacent edge midpoints, the center point and the matching normals.
        /// The two flags of the edges meeting at that corner come first; for B this means AB and
        /// BC, with AC last.
        /// </summary>
        public static List<Point3d> RoundedGetMesh(Mesh mesh, int faceNumber,
            List<bool> isValley, double depth, double valleySize, double sharpness, double inner,
            double rd, ref List<int> lst_materials)
        {
            int initIndex = mesh.Faces[faceNumber].A;
            int initIndex1 = mesh.Faces[faceNumber].B;
            int initIndex2 = mesh.Faces[faceNumber].C;
            int[] localIndex = { mesh.TopologyVertices.TopologyVertexIndex(initIndex) };
            int[] localIndex1 = { mesh.TopologyVertices.TopologyVertexIndex(initIndex1) };
            int[] localIndex2 = { mesh.TopologyVertices.TopologyVertexIndex(initIndex2) };
            // Face vertex indices are mapped to topology vertices before edges are looked up.
            int edgeIndex = mesh.TopologyEdges.GetEdgeIndex(localIndex[0], localIndex1[0]);
            int edgeIndex1 = mesh.TopologyEdges.GetEdgeIndex(localIndex[0], localIndex2[0]);
            int edgeIndex2 = mesh.TopologyEdges.GetEdgeIndex(localIndex1[0], localIndex2[0]);
            // Valley flags are read by topology edge index, so the list must cover every topology
            // edge of the triangulated mesh.
            bool isValleyAB = isValley[edgeIndex];
            bool isValleyAC = isValley[edgeIndex1];
            bool isValleyBC = isValley[edgeIndex2];
            Vector3d normalA = (Vector3d)mesh.Normals[initIndex];
            Vector3d normalB = (Vector3d)mesh.Normals[initIndex1];
            Vector3d normalC = (Vector3d)mesh.Normals[initIndex2];
            // Edge and center normals are sums of vertex normals, unitized, and are used as the
            // offset directions for points at midpoints and at the center.
            Vector3d normalAB = (Vector3d)(mesh.Normals[initIndex] + mesh.Normals[initIndex1]);
            Vector3d normalAC = (Vector3d)(mesh.Normals[initIndex] + mesh.Normals[initIndex2]);
            Vector3d normalBC = (Vector3d)(mesh.Normals[initIndex1] + mesh.Normals[initIndex2]);
            normalAB.Unitize();
            normalAC.Unitize();
            normalBC.Unitize();
            Vector3d normalABC = (Vector3d)(mesh.Normals[initIndex] + mesh.Normals[initIndex1] + mesh.Normals[initIndex2]);
            normalABC.Unitize();
            Point3d pA = (Point3d)mesh.Vertices[initIndex];
            Point3d pB = (Point3d)mesh.Vertices[initIndex1];
            Point3d pC = (Point3d)mesh.Vertices[initIndex2];
            Point3d pAB = (pA + pB) / 2;
            Point3d pAC = (pA + pC) / 2;
            Point3d pBC = (pB + pC) / 2;
            // The center point comes from MeshToolsMeasure.GetCircumcenter and is the shared inner
            // corner of all three corner patches and of the center patch.
            Point3d pC1 = MeshToolsMeasure.GetCircumcenter(mesh, faceNumber);

            List<Point3d> lst_pts1 = RoundedGetListOfQuad2(pA, pAB, pC1, pAC, normalA, normalAB, normalABC, normalAC,
                isValleyAB, isValleyAC, isValleyBC, depth, valleySize, sharpness,
                inner, rd, ref lst_materials);
            List<Point3d> lst_pts2 = RoundedGetListOfQuad2(pB, pAB, pC1, pBC, normalB, normalAB, normalABC, normalBC,
                isValleyAB, isValleyBC, isValleyAC, depth, valleySize, sharpness,
                inner, rd, ref lst_materials);
            List<Point3d> lst_pts3 = RoundedGetListOfQuad2(pC, pAC, pC1, pBC, normalC, normalAC, normalABC, normalBC,
                isValleyAC, isValleyBC, isValleyAB, depth, valleySize, sharpness,
                inner, rd, ref lst_materials);
            // The second overload recomputes the same corners, flags and normals from the mesh and
            // face index, then emits the patch around the center point.
            List<Point3d> lst_pts4 = RoundedGetListOfQuad2(mesh, faceNumber, isValley, depth, valleySize, sharpness,
                inner, rd, ref lst_materials);
            // Order of the points matters: the corner patches come first, then the center patch,
            // matching the order in which materials were appended.
            lst_pts1.AddRange(lst_pts2);
            lst_pts1.AddRange(lst_pts3);
            lst_pts1.AddRange(lst_pts4);
            return lst_pts1;
        }

        /// <summary>
        /// Finds the circumcenter by intersecting two perpendicular bisectors in the face plane.
        /// For A(0,0,0), B(2,0,0), C(0,2,0) and normal +Z, the first line passes through (1,0,0)
        /// with direction Z × (A−B) = (0,−2,0), the second through (0,1,0) with direction (2,0,0).
        /// They meet at (1,1,0), the midpoint of the hypotenuse.
        /// </summary>
        public static Point3d RoundedGetCircumcenter(Mesh mesh, int faceNumber)
        {
            Vector3d faceNormal = (Vector3d)mesh.FaceNormals[faceNumber];
            Vector3d ptCenter1 = new Vector3d((Point3d)(mesh.Vertices[mesh.Faces[faceNumber].A] + mesh.Vertices[mesh.Faces[faceNumber].B]));
            ptCenter1 /= 2;
            Vector3d bcDirection = new Vector3d(mesh.Vertices[mesh.Faces[faceNumber].A] - mesh.Vertices[mesh.Faces[faceNumber].B]);
            Vector3d crossProduct = Vector3d.CrossProduct((Vector3d)mesh.FaceNormals[faceNumber], bcDirection);
            Line line1 = new Line((Point3d)ptCenter1, crossProduct);
            Vector3d ptCenter2 = new Vector3d((Point3d)(mesh.Vertices[mesh.Faces[faceNumber].A] + mesh.Vertices[mesh.Faces[faceNumber].C]));
            ptCenter2 /= 2;
            Vector3d bc1Direction = new Vector3d(mesh.Vertices[mesh.Faces[faceNumber].A] - mesh.Vertices[mesh.Faces[faceNumber].C]);
            Vector3d crossProduct1 = Vector3d.CrossProduct((Vector3d)mesh.FaceNormals[faceNumber], bc1Direction);
            Line line2 = new Line((Point3d)ptCenter2, crossProduct1);
            double a, b;
            // LineLine reports the parameter on each line; the point at parameter a on line1 is
            // returned, and the success flag is not checked.
            Intersection.LineLine(line1, line2, out a, out b);
            return line1.PointAt(a);
        }

        /// <summary>
        /// Makes one quad from every run of four consecutive points, so integer division drops any
        /// points left over beyond a multiple of four. Vertices are stored in double precision and
        /// are not welded here.
        /// </summary>
        public static Mesh RoundedMeshFromList(List<Point3d> pts, ref List<int> lst_materials)
        {
            Mesh m = new Mesh();
            m.Vertices.UseDoublePrecisionVertices = true;
            foreach (Point3d p in pts)
            {
                m.Vertices.Add(p);
            }
            int numberOfFaces = pts.Count / 4;
            for (int i = 0; i < numberOfFaces; i++)
            {
                m.Faces.AddFace(i * 4, (i * 4) + 1, (i * 4) + 2, (i * 4) + 3);
            }
            Point3d[] vertices = pts.ToArray();
            // Walks from the last face to the first so that RemoveAt on the materials list does
            // not shift entries that have not been checked yet. A face failing IsValid against the
            // point array loses its material entry.
            for (int i = m.Faces.Count - 1; i >= 0; i--)
            {
                if (m.Faces[i].IsValid(vertices) == false)
                {
                    lst_materials.RemoveAt(i);
                }
            }
            // Degenerate faces are culled, normals computed and unified, and Compact removes
            // vertices that no face uses any more.
            m.Faces.CullDegenerateFaces();
            m.FaceNormals.ComputeFaceNormals();
            m.UnifyNormals();
            m.FaceNormals.UnitizeFaceNormals();
            m.Normals.ComputeNormals();
            m.Normals.UnitizeNormals();
            m.Compact();
            return m;

        }

        /// <summary>
        /// Corner patch for corner pA bounded by pAB, pABC and pAC, where ab and ac flag the two
        /// edges meeting at pA. The expression X − (X − pA) * t gives the point at fraction 1 − t
        /// from pA toward X, so a larger t lands closer to pA. rd scales only the fraction used
        /// toward pABC. One material value is appended per quad of four points.
        /// </summary>
        public static List<Point3d> RoundedGetListOfQuad2(Point3d pA, Point3d pAB, Point3d pABC, Point3d pAC,
            Vector3d vA, Vector3d vAB, Vector3d vABC, Vector3d vAC,
            bool ab, bool ac, bool bc, double depth, double valleySize, double valleySize1,
            double inner, double rd, ref List<int> lst_materials)
        {
            List<Point3d> lst_pts = new List<Point3d>();
            // With valleySize 0.5 and valleySize1 0.5 this gives 0.75, so the inner ring lies 25%
            // of the way from pA toward each midpoint, while the valley ring at valleySize lies
            // 50% of the way.
            double innerValleySize = 1 - (valleySize1 * (1 - valleySize));



            Mesh meshNew = new Mesh();

            // The result reaches 0.001 or less only when valleySize1 is about 1 and valleySize
            // about 0; then one flat quad covering the whole corner is emitted with material 3.
            if (innerValleySize <= 0.001)
            {
                lst_pts.Add(pA);
                lst_pts.Add(pAB);
                lst_pts.Add(pABC);
                lst_pts.Add(pAC);
                lst_materials.Add(3);
            }
            else
            {
                // Otherwise a shrunk corner quad (material 3) is followed by two bands (material
                // 0) that span from the inner ring out to the valley ring along AB and along AC.
                lst_pts.Add(pA);
                lst_pts.Add(pAB - ((pAB - pA) * innerValleySize));
                lst_pts.Add(pABC - ((pABC - pA) * innerValleySize * rd));
                lst_pts.Add(pAC - ((pAC - pA) * innerValleySize));
                lst_materials.Add(3);
                lst_pts.Add(pAB - ((pAB - pA) * innerValleySize));
                lst_pts.Add(pABC - ((pABC - pA) * innerValleySize * rd));
                lst_pts.Add(pABC - ((pABC - pA) * valleySize * rd));
                lst_pts.Add(pAB - ((pAB - pA) * valleySize));
                lst_materials.Add(0);
                lst_pts.Add(pABC - ((pABC - pA) * innerValleySize * rd));
                lst_pts.Add(pAC - ((pAC - pA) * innerValleySize));
                lst_pts.Add(pAC - ((pAC - pA) * valleySize));
                lst_pts.Add(pABC - ((pABC - pA) * valleySize * rd));
                lst_materials.Add(0);
            }

            // An edge offset is used only when that edge is flagged, so an unflagged edge's quad
            // stays in the face and its walls below have zero height.
            double depthAB = 0;
            if (ab) { depthAB = depth; }
            double depthAC = 0;
            if (ac) { depthAC = depth; }


            // Quad from the AB midpoint toward the center, offset by depthAB along the edge and
            // center normals; material 2 when AB is flagged, else 0. The point toward pABC uses
            // the fraction inner times rd.
            lst_pts.Add(pAB + vAB * depthAB);
            lst_pts.Add(pABC - ((pABC - pAB) * inner * rd) + vABC * depthAB);
            lst_pts.Add(pABC - ((pABC - pA) * valleySize * rd) + vABC * depthAB);
            lst_pts.Add(pAB - ((pAB - pA) * valleySize) + vAB * depthAB);
            if (ab) { lst_materials.Add(2); }
            else { lst_materials.Add(0); }

            // The same quad on the AC side, offset by depthAC.
            lst_pts.Add(pAC + vAC * depthAC);
            lst_pts.Add(pABC - ((pABC - pAC) * inner * rd) + vABC * depthAC);
            lst_pts.Add(pABC - ((pABC - pA) * valleySize * rd) + vABC * depthAC);
            lst_pts.Add(pAC - ((pAC - pA) * valleySize) + vAC * depthAC);
            if (ac) { lst_materials.Add(2); }
            else { lst_materials.Add(0); }

            // Wall from the valley ring at face level to its copy offset by depthAB on the AB
            // side, always material 1.
            lst_pts.Add(pAB - ((pAB - pA) * valleySize));
            lst_pts.Add(pABC - ((pABC - pA) * valleySize * rd));
            lst_pts.Add(pABC - ((pABC - pA) * valleySize *  rd) + vABC * depthAB);
            lst_pts.Add(pAB - ((pAB - pA) * valleySize) + vAB * depthAB);
            lst_materials.Add(1);

            // The matching wall on the AC side, offset by depthAC.
            lst_pts.Add(pAC - ((pAC - pA) * valleySize));
            lst_pts.Add(pABC - ((pABC - pA) * valleySize * rd));
            lst_pts.Add(pABC - ((pABC - pA) * valleySize * rd) + vABC * depthAC);
            lst_pts.Add(pAC - ((pAC - pA) * valleySize) + vAC * depthAC);
            lst_materials.Add(1);


            return lst_pts;

        }



        /// <summary>
        /// Center patch: three quads around the center point, each running from a point toward a
        /// corner, to a point toward an edge midpoint, to the center, to a point toward the other
        /// midpoint. If any edge is a valley, all three are offset by depth along normalABC with
        /// material 2, and walls with material 1 are added. Otherwise the patch stays flat with
        /// material 0.
        /// </summary>
        public static List<Point3d> RoundedGetListOfQuad2(Mesh mesh, int faceNumber, List<bool> isValley, double depth,
            double valleySize, double valleySize1, double inner, double rd, ref List<int> lst_materials)
        {
            List<Point3d> lst_pts = new List<Point3d>();
            int initIndex = mesh.Faces[faceNumber].A;
            int initIndex1 = mesh.Faces[faceNumber].B;
            int initIndex2 = mesh.Faces[faceNumber].C;
            int[] localIndex = { mesh.TopologyVertices.TopologyVertexIndex(initIndex) };
            int[] localIndex1 = { mesh.TopologyVertices.TopologyVertexIndex(initIndex1) };
            int[] localIndex2 = { mesh.TopologyVertices.TopologyVertexIndex(initIndex2) };

            int edgeIndex = mesh.TopologyEdges.GetEdgeIndex(localIndex[0], localIndex1[0]);
            int edgeIndex1 = mesh.TopologyEdges.GetEdgeIndex(localIndex[0], localIndex2[0]);
            int edgeIndex2 = mesh.TopologyEdges.GetEdgeIndex(localIndex1[0], localIndex2[0]);
            bool isValleyAB = isValley[edgeIndex];
            bool isValleyAC = isValley[edgeIndex1];
            bool isValleyBC = isValley[edgeIndex2];
            Vector3d normalA = (Vector3d)mesh.Normals[initIndex];
            Vector3d normalB = (Vector3d)mesh.Normals[initIndex1];
            Vector3d normalC = (Vector3d)mesh.Normals[initIndex2];
            Vector3d normalAB = (Vector3d)(mesh.Normals[initIndex] + mesh.Normals[initIndex1]);
            Vector3d normalAC = (Vector3d)(mesh.Normals[initIndex] + mesh.Normals[initIndex2]);
            Vector3d normalBC = (Vector3d)(mesh.Normals[initIndex1] + mesh.Normals[initIndex2]);
            normalAB.Unitize();
            normalAC.Unitize();
            normalBC.Unitize();
            Vector3d normalABC = (Vector3d)(mesh.Normals[initIndex] + mesh.Normals[initIndex1] + mesh.Normals[initIndex2]);
            normalABC.Unitize();
            Point3d pA = (Point3d)mesh.Vertices[initIndex];
            Point3d pB = (Point3d)mesh.Vertices[initIndex1];
            Point3d pC = (Point3d)mesh.Vertices[initIndex2];
            Point3d pAB = (pA + pB) / 2;
            Point3d pAC = (pA + pC) / 2;
            Point3d pBC = (pB + pC) / 2;
            Point3d pC1 = MeshToolsMeasure.GetCircumcenter(mesh, faceNumber);
            // One flagged edge is enough to lower the whole center patch, so the center of a face
            // sinks together with any of its valley edges.
            if (isValleyAB || isValleyAC || isValleyBC)
            {
                lst_pts.Add(pC1 - ((pC1 - pA) * valleySize * rd) + normalABC * depth);
                lst_pts.Add(pC1 - ((pC1 - pAC) * inner * rd) + normalABC * depth);
                lst_pts.Add(pC1 + normalABC * depth);
                lst_pts.Add(pC1 - ((pC1 - pAB) * inner * rd) + normalABC * depth);
                lst_materials.Add(2);
                lst_pts.Add(pC1 - ((pC1 - pB) * valleySize * rd) + normalABC * depth);
                lst_pts.Add(pC1 - ((pC1 - pBC) * inner * rd) + normalABC * depth);
                lst_pts.Add(pC1 + normalABC * depth);
                lst_pts.Add(pC1 - ((pC1 - pAB) * inner * rd) + normalABC * depth);
                lst_materials.Add(2);
                lst_pts.Add(pC1 - ((pC1 - pC) * valleySize * rd) + normalABC * depth);
                lst_pts.Add(pC1 - ((pC1 - pBC) * inner * rd) + normalABC * depth);
                lst_pts.Add(pC1 + normalABC * depth);
                lst_pts.Add(pC1 - ((pC1 - pAC) * inner * rd) + normalABC * depth);
                lst_materials.Add(2);
                // For an unflagged edge next to a flagged one, two walls (toward A and toward B)
                // join the face-level spoke to its offset copy, closing the side where the center
                // patch left face level.
                if (!isValleyAB && (isValleyAC || isValleyBC))
                {
                    lst_pts.Add(pC1 - ((pC1 - pAB) * inner * rd));
                    lst_pts.Add(pC1 - ((pC1 - pA) * valleySize * rd));
                    lst_pts.Add(pC1 - ((pC1 - pA) * valleySize * rd) + normalABC * depth);
                    lst_pts.Add(pC1 - ((pC1 - pAB) * inner * rd) + normalABC * depth);
                    lst_materials.Add(1);
                    lst_pts.Add(pC1 - ((pC1 - pAB) * inner * rd));
                    lst_pts.Add(pC1 - ((pC1 - pB) * valleySize * rd));
                    lst_pts.Add(pC1 - ((pC1 - pB) * valleySize * rd) + normalABC * depth);
                    lst_pts.Add(pC1 - ((pC1 - pAB) * inner * rd) + normalABC * depth);
                    lst_materials.Add(1);
                }
                // The same walls for an unflagged AC edge, built toward A and toward C.
                if (!isValleyAC && (isValleyAB || isValleyBC))
                {
                    lst_pts.Add(pC1 - ((pC1 - pAC) * inner * rd));
                    lst_pts.Add(pC1 - ((pC1 - pA) * valleySize * rd));
                    lst_pts.Add(pC1 - ((pC1 - pA) * valleySize * rd) + normalABC * depth);
                    lst_pts.Add(pC1 - ((pC1 - pAC) * inner * rd) + normalABC * depth);
                    lst_materials.Add(1);
                    lst_pts.Add(pC1 - ((pC1 - pAC) * inner * rd));
                    lst_pts.Add(pC1 - ((pC1 - pC) * valleySize * rd));
                    lst_pts.Add(pC1 - ((pC1 - pC) * valleySize * rd) + normalABC * depth);
                    lst_pts.Add(pC1 - ((pC1 - pAC) * inner * rd) + normalABC * depth);
                    lst_materials.Add(1);
                }
                // The same walls for an unflagged BC edge, built toward B and toward C.
                if (!isValleyBC && (isValleyAB || isValleyAC))
                {
                    lst_pts.Add(pC1 - ((pC1 - pBC) * inner * rd));
                    lst_pts.Add(pC1 - ((pC1 - pB) * valleySize * rd));
                    lst_pts.Add(pC1 - ((pC1 - pB) * valleySize * rd) + normalABC * depth);
                    lst_pts.Add(pC1 - ((pC1 - pBC) * inner * rd) + normalABC * depth);
                    lst_materials.Add(1);
                    lst_pts.Add(pC1 - ((pC1 - pBC) * inner * rd));
                    lst_pts.Add(pC1 - ((pC1 - pC) * valleySize * rd));
                    lst_pts.Add(pC1 - ((pC1 - pC) * valleySize * rd) + normalABC * depth);
                    lst_pts.Add(pC1 - ((pC1 - pBC) * inner * rd) + normalABC * depth);
                    lst_materials.Add(1);
                }
            }
            else
            {
                // No valley on this face: three flat quads meet at the center point with material
                // 0 and no walls.
                lst_pts.Add(pC1 - ((pC1 - pA) * valleySize * rd));
                lst_pts.Add(pC1 - ((pC1 - pAC) * inner * rd));
                lst_pts.Add(pC1);
                lst_pts.Add(pC1 - ((pC1 - pAB) * inner * rd));
                lst_materials.Add(0);
                lst_pts.Add(pC1 - ((pC1 - pB) * valleySize * rd));
                lst_pts.Add(pC1 - ((pC1 - pBC) * inner * rd));
                lst_pts.Add(pC1);
                lst_pts.Add(pC1 - ((pC1 - pAB) * inner * rd));
                lst_materials.Add(0);
                lst_pts.Add(pC1 - ((pC1 - pC) * valleySize * rd));
                lst_pts.Add(pC1 - ((pC1 - pBC) * inner * rd));
                lst_pts.Add(pC1);
                lst_pts.Add(pC1 - ((pC1 - pAC) * inner * rd));
                lst_materials.Add(0);
            }
            return lst_pts;

        }


        #region valleyEdges
        /// <summary>
        /// Valley variant with numeric weights: an edge counts as a valley when its weight is
        /// strictly greater than limit, so weight 0.5 with limit 0.5 does not. Every corner quad is
        /// shrunk by ratio whatever the weights are. Two more quads per corner then join the shrunk
        /// points to offset points at the edge midpoints and the face center.
        /// </summary>
        public static Mesh DualMeshSplitOnEdgesValley(Mesh mesh, List<double> weightsOnEdge, double limit, double ratio,
            double depth, int typeCenter)
        {
            ////Check if there are the right number of weights
            if (mesh.TopologyEdges.Count != weightsOnEdge.Count)
            {
                throw new Exception("Same number of weight as the number of edges!! Edges="
                    + mesh.TopologyEdges.Count.ToString() + " weights=" + weightsOnEdge.Count.ToString());
            }
            // The count check above ran on the caller's list; the list returned by
            // ApplyLicenceToListDouble is the one compared with limit below.
            weightsOnEdge = SingletonLicence.Instance.ApplyLicenceToListDouble(weightsOnEdge, 1);
            if (mesh.Normals.Count < mesh.Vertices.Count) { mesh.RebuildNormals(); }
            if (mesh.FaceNormals.Count < mesh.Faces.Count) { mesh.RebuildNormals(); }
            Mesh dualMesh = new Mesh();
            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                // This call passes only typeCenter, so the on-face option used by the other
                // variants is not given here.
                Point3d faceCenter = MeshToolsMeasure.GetFaceCenter(mesh, i, typeCenter);
                List<int> vertices = new List<int>();
                vertices.Add(mesh.Faces[i].A);
                vertices.Add(mesh.Faces[i].B);
                vertices.Add(mesh.Faces[i].C);
                if (mesh.Faces[i].IsQuad) { vertices.Add(mesh.Faces[i].D); }
                Vector3d normalSum = Vector3d.Zero;
                int numberOfEdges = 0;
                double onValleyRatio = 0;
                for (int j = 0; j < vertices.Count; j++)
                {
                    normalSum += (Vector3d)mesh.Normals[vertices[j]];
                    int edge = mesh.TopologyEdges.GetEdgeIndex(mesh.TopologyVertices.TopologyVertexIndex(vertices[j]),
                                                                mesh.TopologyVertices.TopologyVertexIndex(vertices[(j + 1) % vertices.Count]));
                    if (weightsOnEdge[edge] > limit)
                    {
                        if (ratio < 1) { numberOfEdges++; }
                    }
                }
                normalSum.Unitize();
                // Share of valley edges on the face; a quad with one valley edge gives 0.25, which
                // scales how far pC2 moves.
                onValleyRatio = (double)numberOfEdges / vertices.Count;
                for (int j = 0; j < vertices.Count; j++)
                {
                    int a = vertices[j];
                    int b = vertices[(j + 1) % vertices.Count];
                    int c = vertices[(j + 2) % vertices.Count];
                    int edge1 = mesh.TopologyEdges.GetEdgeIndex(mesh.TopologyVertices.TopologyVertexIndex(b),
                                                                mesh.TopologyVertices.TopologyVertexIndex(a));
                    int edge2 = mesh.TopologyEdges.GetEdgeIndex(mesh.TopologyVertices.TopologyVertexIndex(b),
                                                                mesh.TopologyVertices.TopologyVertexIndex(c));
                    Point3d a1 = (Point3d)mesh.Vertices[b];
                    Point3d a2 = ((Point3d)mesh.Vertices[b] + (Point3d)mesh.Vertices[a]) / 2;
                    Point3d a3 = a2;
                    // Unlike DualMeshSplitOnEdges, the shrink is applied unconditionally: ratio
                    // 0.5 puts a3 halfway from the corner to the edge midpoint, and ratio 1 leaves
                    // it on the midpoint.
                    a3 = a1 + ((a2 - a1) * ratio);
                    Point3d a4 = faceCenter;
                    a4 = a1 + ((faceCenter - a1) * ratio);
                    Point3d a5 = ((Point3d)mesh.Vertices[b] + (Point3d)mesh.Vertices[c]) / 2;
                    Point3d a6 = a5;
                    a6 = a1 + ((a5 - a1) * ratio);
                    int initialV = dualMesh.Vertices.Count;
                    dualMesh.Vertices.Add(a1);
                    dualMesh.Vertices.Add(a3);
                    dualMesh.Vertices.Add(a4);
                    dualMesh.Vertices.Add(a6);
                    dualMesh.Faces.AddFace(new MeshFace(initialV, initialV + 1, initialV + 2, initialV + 3));
                    Vector3d normal1 = (Vector3d)(mesh.Normals[a] + mesh.Normals[b]);
                    normal1.Unitize();
                    Vector3d normal2 = (Vector3d)(mesh.Normals[c] + mesh.Normals[b]);
                    normal2.Unitize();
                    Point3d pC1 = a2;
                    // The edge-midpoint offset along normal1 needs both a valley edge and ratio
                    // below 1; otherwise pC1 stays on the midpoint.
                    if (weightsOnEdge[edge1] > limit)
                    {
                        if (ratio < 1) { pC1 = a2 + normal1 * depth; }
                    }
                    // Face center offset by depth times the valley share, along the averaged face
                    // normal.
                    Point3d pC2 = faceCenter + (normalSum * depth * onValleyRatio);
                    Point3d pC3 = a5;
                    if (weightsOnEdge[edge2] > limit)
                    {
                        if (ratio < 1) { pC3 = a5 + normal2 * depth; }
                    }
                    // pC1, pC2 and pC3 become initialV+4, +5 and +6 and feed the two quads below.
                    dualMesh.Vertices.Add(pC1);
                    dualMesh.Vertices.Add(pC2);
                    dualMesh.Vertices.Add(pC3);
                    // Quads run from the shrunk edge point to the offset midpoint, the offset
                    // center and the shrunk center, one on each side of the corner.
                    dualMesh.Faces.AddFace(new MeshFace(initialV + 1, initialV + 4, initialV + 5, initialV + 2));
                    dualMesh.Faces.AddFace(new MeshFace(initialV + 2, initialV + 5, initialV + 6, initialV + 3));

                }
            }
            dualMesh.Vertices.CombineIdentical(true, true);
            dualMesh.Faces.CullDegenerateFaces();
            dualMesh.Normals.UnitizeNormals();
            dualMesh.RebuildNormals();
            return dualMesh;
        }
        #endregion

        /// <summary>
        /// Stepped variant: reads one height per vertex, snaps heights to levels and builds
        /// terraces from the triangles. It returns null for a null mesh or heights list, a list
        /// shorter than the vertex count, or no height range. stepsNumber is clamped to [1, 20] and
        /// roundness to [0, 0.5]; heights from 0 to 10 with 5 steps give a level spacing of 2.
        /// </summary>
        public static Mesh GetSteppedDualMesh(Mesh mesh, List<double> arg_heights, int stepsNumber, double limitOfHeight, double roundness)
        {
            if (mesh == null) { return null; }
            if (arg_heights == null) { return null; }
            if (mesh.Vertices.Count > arg_heights.Count) { return null; }
            // The null and length checks above ran on arg_heights; this method then works on the
            // list returned by ApplyLicenceToListDouble.
            List<double> heights = SingletonLicence.Instance.ApplyLicenceToListDouble(arg_heights, 1);
            // Triangulates the caller's mesh and recomputes its normals, because GetMesh reads
            // only corners A, B and C and their vertex normals.
            mesh.Faces.ConvertQuadsToTriangles();
            mesh.FaceNormals.ComputeFaceNormals();
            mesh.Normals.ComputeNormals();
            mesh.UnifyNormals();
            // Starts from the extreme opposite values so the first height sets both bounds. With
            // no heights both bounds stay at those extremes, step comes out negative and the
            // method returns null.
            double max = double.MinValue;
            double min = double.MaxValue;


            foreach (double z in heights)
            {
                if (z > max)
                {
                    max = z;
                }
                if (z < min)
                {
                    min = z;
                }
            }
            if (stepsNumber <= 0) { stepsNumber = 1; }
            if (stepsNumber > 20) { stepsNumber = 20; }
            double step = (max - min) / stepsNumber;
            // All heights equal, or no heights, gives a step of zero or less, and the method
            // returns null.
            if (step <= 0)
            {
                step = 1;
                return null;
            }
            if (roundness < 0) { roundness = 0; }
            if (roundness > 0.5) { roundness = 0.5; }
            Mesh finalMesh = new Mesh();
            List<Point3d>[] finalMeshes = new List<Point3d>[mesh.FaceNormals.Count];
            for (int i = 0; i < mesh.FaceNormals.Count; i++)
            {
                // Each triangle yields its own point list; faces whose corners are all below
                // limitOfHeight give an empty list.
                finalMeshes[i] = GetMesh(mesh, i, heights, limitOfHeight, step, roundness);
            }
            List<Point3d> pts = new List<Point3d>();
            for (int i = 0; i < mesh.FaceNormals.Count; i++)
            {
                pts.AddRange(finalMeshes[i]);
            }
            // MeshFromList joins the lists into quads without welding, so coincident points of
            // neighbouring faces stay separate vertices.
            return MeshFromList(pts);


        }

        /// <summary>
        /// Builds the three corner terraces of one triangle. Each GetListOfQuad2 call gets its own
        /// corner's height first and the other two corners' heights after it. Heights are indexed
        /// by mesh vertex index, not by topology vertex.
        /// </summary>
        public static List<Point3d> GetMesh(Mesh mesh, int faceNumber, List<double> heights, double limit, double step, double roundness)
        {
            Vector3d normalA = (Vector3d)mesh.Normals[mesh.Faces[faceNumber].A];
            Vector3d normalB = (Vector3d)mesh.Normals[mesh.Faces[faceNumber].B];
            Vector3d normalC = (Vector3d)mesh.Normals[mesh.Faces[faceNumber].C];
            Vector3d normalAB = (Vector3d)(mesh.Normals[mesh.Faces[faceNumber].A] + mesh.Normals[mesh.Faces[faceNumber].B]);
            normalAB.Unitize();
            Vector3d normalAC = (Vector3d)(mesh.Normals[mesh.Faces[faceNumber].A] + mesh.Normals[mesh.Faces[faceNumber].C]);
            normalAC.Unitize();
            Vector3d normalBC = (Vector3d)(mesh.Normals[mesh.Faces[faceNumber].B] + mesh.Normals[mesh.Faces[faceNumber].C]);
            normalBC.Unitize();
            Vector3d normalABC = (Vector3d)(mesh.Normals[mesh.Faces[faceNumber].A] + mesh.Normals[mesh.Faces[faceNumber].B] + mesh.Normals[mesh.Faces[faceNumber].C]);
            normalABC.Unitize();
            Point3d pA = (Point3d)mesh.Vertices[mesh.Faces[faceNumber].A];
            Point3d pB = (Point3d)mesh.Vertices[mesh.Faces[faceNumber].B];
            Point3d pC = (Point3d)mesh.Vertices[mesh.Faces[faceNumber].C];
            Point3d pAB = (pA + pB) / 2;
            Point3d pAC = (pA + pC) / 2;
            Point3d pBC = (pB + pC) / 2;
            // This overload takes the three corner points directly rather than the mesh and face
            // index.
            Point3d pC1 = MeshToolsMeasure.GetCircumcenter(pA, pB, pC);
            List<Point3d> finalPoints = GetListOfQuad2(pA, pAB, pC1, pAC, normalA, normalAB, normalABC, normalAC, heights[mesh.Faces[faceNumber].A], heights[mesh.Faces[faceNumber].B], heights[mesh.Faces[faceNumber].C], limit, step, roundness);
            List<Point3d> pts1 = GetListOfQuad2(pB, pAB, pC1, pBC, normalB, normalAB, normalABC, normalBC, heights[mesh.Faces[faceNumber].B], heights[mesh.Faces[faceNumber].A], heights[mesh.Faces[faceNumber].C], limit, step, roundness);
            List<Point3d> pts2 = GetListOfQuad2(pC, pAC, pC1, pBC, normalC, normalAC, normalABC, normalBC, heights[mesh.Faces[faceNumber].C], heights[mesh.Faces[faceNumber].A], heights[mesh.Faces[faceNumber].B], limit, step, roundness);
            finalPoints.AddRange(pts1);
            finalPoints.AddRange(pts2);
            return finalPoints;

        }

        /// <summary>
        /// Same quad assembly as RoundedMeshFromList without double-precision vertices or
        /// materials: every four consecutive points make one face, and leftover points are ignored.
        /// </summary>
        public static Mesh MeshFromList(List<Point3d> pts)
        {
            Mesh m = new Mesh();
            foreach (Point3d p in pts)
            {
                m.Vertices.Add(p);
            }
            int numberOfFaces = pts.Count / 4;
            for (int i = 0; i < numberOfFaces; i++)
            {
                m.Faces.AddFace(i * 4, (i * 4) + 1, (i * 4) + 2, (i * 4) + 3);
            }
            m.Faces.CullDegenerateFaces();
            m.FaceNormals.ComputeFaceNormals();
            m.UnifyNormals();
            m.FaceNormals.UnitizeFaceNormals();
            m.Normals.ComputeNormals();
            m.Normals.UnitizeNormals();
            m.Compact();
            return m;

        }

        /// <summary>
        /// Returns an empty list unless at least one of the three heights reaches limit. Heights
        /// are snapped to multiples of step with Math.Round, whose default is round-half-to-even:
        /// with step 2, 4.9 becomes 4 and 5 also becomes 4, since 2.5 rounds to 2. The corner top
        /// is lifted by a along each point's own normal.
        /// </summary>
        public static List<Point3d> GetListOfQuad2(Point3d pA, Point3d pAB, Point3d pABC, Point3d pAC, Vector3d vA, Vector3d vAB, Vector3d vABC, Vector3d vAC, double a, double b, double c, double limit, double step, double roundness)
        {
            List<Point3d> pts = new List<Point3d>();
            if (a >= limit || b >= limit || c >= limit)
            {
                a = Math.Round(a / step) * step;
                b = Math.Round(b / step) * step;
                c = Math.Round(c / step) * step;
                Mesh meshNew = new Mesh();
                // With roundness at most 0.001 the top is one lifted quad. Otherwise X − (X − pA)
                // * roundness is used, so roundness 0.5 puts the inner quad's edge halfway to each
                // midpoint, and two more quads fill the gap out to the full midpoints.
                if (roundness <= 0.001)
                {
                    pts.Add(pA + (vA * a));
                    pts.Add(pAB + (vAB * a));
                    pts.Add(pABC + (vABC * a));
                    pts.Add(pAC + (vAC * a));
                }
                else
                {
                    pts.Add(pA + (vA * a));
                    pts.Add(pAB - ((pAB - pA) * roundness) + (vAB* a));
                    pts.Add(pABC - ((pABC - pA) * roundness) + (vABC* a));
                    pts.Add(pAC - ((pAC - pA) * roundness) + (vAC* a));
                    pts.Add(pAB + (vAB* a));
                    pts.Add(pABC + (vABC* a));
                    pts.Add(pABC - ((pABC - pA) * roundness) + (vABC* a));
                    pts.Add(pAB -((pAB - pA) * roundness) + (vAB* a));
                    pts.Add(pABC + (vABC* a));
                    pts.Add(pAC + (vAC* a));
                    pts.Add(pAC - ((pAC - pA) *roundness) + (vAC* a));
                    pts.Add(pABC - ((pABC - pA) * roundness) + (vABC* a));
                }
                // Risers step down toward a lower neighbour b along the AB side. With a = 6, b = 2
                // and step 2 there are 2 steps of −2, giving quads from 6 to 4 and from 4 to 2.
                // The loop runs only when a > b, and both are multiples of step, so at least one
                // step is made.
                int numberOfSteps = (int)Math.Round(Math.Abs((a - b) / (double)step));
                double stepPerUnit = (b - a) / numberOfSteps;
                if (a > b)
                {
                    for (int i = 0; i < numberOfSteps; i++)
                    {
                        pts.Add(pABC + (vABC * (a + (i * stepPerUnit))));
                        pts.Add(pAB + (vAB * (a + (i * stepPerUnit))));
                        pts.Add(pAB + (vAB * (a + ((i + 1) * stepPerUnit))));
                        pts.Add(pABC + (vABC * (a + ((i + 1) * stepPerUnit))));
                    }
                }
                // The same risers toward a lower neighbour c along the AC side; higher neighbours
                // build their own risers from their side.
                numberOfSteps = (int)Math.Round(Math.Abs((c - a) / (double)step));
                stepPerUnit = (c - a) / numberOfSteps;
                if (a > c)
                {
                    for (int i = 0; i < numberOfSteps; i++)
                    {
                        pts.Add(pABC + (vABC * (a + (i * stepPerUnit))));
                        pts.Add(pAC + (vAC * (a + (i * stepPerUnit))));
                        pts.Add(pAC + (vAC * (a + ((i + 1) * stepPerUnit))));
                        pts.Add(pABC + (vABC * (a + ((i + 1) * stepPerUnit))));
                    }
                }
            }
            return pts;
        }
    }

}
