/*
 * Builds meshes from polylines and from other meshes. It makes tubes swept along polylines (a
 * parallel and a sequential version with the same geometry), fan-triangulated n-gon meshes from
 * closed polylines, cells around a mesh's interior vertices using the Plankton half-edge
 * structure, weighted and lifted frame meshes assembled from inset face, edge and vertex pieces,
 * and patched regions with holes. The methods share no state, and each builds a fresh Mesh. The
 * weighted frame builders emit many small separate pieces and stitch them at the end by welding
 * coincident vertices and culling degenerate faces. Those builders also pad the caller's weight
 * and height lists in place.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Plankton;
using PlanktonGh;
using System.Linq;
using Rhino.Collections;

namespace ELDEREX
{
    public static partial class MeshTools
    {
        /// <summary>
        /// Sweeps a ring of nPointsOnSide points along every polyline segment and joins consecutive
        /// ring points into quads. Each segment owns its own 2·nPointsOnSide vertices, so adjacent
        /// segments meet at the same positions without sharing vertices.
        /// </summary>
        public static Mesh PipePolylinesParallel(List<Polyline> lst_polylines, double radius, int nPointsOnSide)
        {
            Mesh mesh = new Mesh();
            // At least four points per ring; a request for 2 becomes 4.
            nPointsOnSide = Math.Max(4, nPointsOnSide);

            // Prefix offsets: polyline i writes its vertices from tab_indexPoints[i] and its faces
            // from tab_indexFaces[i]. Because these ranges are disjoint, the parallel loop can
            // write into the shared arrays without locking.
            int[] tab_indexPoints = new int[lst_polylines.Count];
            int[] tab_indexFaces = new int[lst_polylines.Count];
            int curPoints = 0, curFaces = 0;
            for (int i = 0; i < lst_polylines.Count; i++)
            {
                tab_indexPoints[i] = curPoints;
                tab_indexFaces[i] = curFaces;
                if (lst_polylines[i] == null)
                    continue;
                // Example: a 3-point polyline with 4 points per side reserves 3·4·2 = 24 vertex
                // slots and (3−1)·4 = 8 face slots.
                int nPointsToAdd = lst_polylines[i].Count * nPointsOnSide * 2;
                int nFacesToAdd = (lst_polylines[i].Count - 1) * nPointsOnSide;
                curPoints += nPointsToAdd;
                curFaces += nFacesToAdd;
            }

            Point3d[] tab_pts = new Point3d[curPoints];
            MeshFace[] tab_faces = new MeshFace[curFaces];

            Parallel.For(0, lst_polylines.Count, i =>
            {
                // Polylines with fewer than two points build no rings.
                if (lst_polylines[i] != null && lst_polylines[i].Count >= 2)
                {
                    // Compute first direction
                    Vector3d v = lst_polylines[i][1] - lst_polylines[i][0];
                    // For a closed polyline, the start ring's axis averages the unit directions of
                    // the last and first segments, so it matches the ring the final segment ends
                    // with.
                    if (lst_polylines[i].IsClosed)
                    {
                        Vector3d v1 = lst_polylines[i][lst_polylines[i].Count - 1] - lst_polylines[i][lst_polylines[i].Count - 2];
                        Vector3d v2 = lst_polylines[i][1] - lst_polylines[i][0];
                        v1.Unitize();
                        v2.Unitize();
                        v = (v1 + v2) / 2;
                    }
                    v.Unitize();

                    // For each segment
                    for (int j = 0; j < lst_polylines[i].Count - 1; j++)
                    {
                        Vector3d v_after;
                        // v_after is the following segment's direction. It is the next segment
                        // inside the polyline, the first segment when a closed polyline reaches
                        // its last segment, or the current segment itself at an open end, which
                        // makes the end ring square to the last segment.
                        if (j < lst_polylines[i].Count - 2)
                            v_after = lst_polylines[i][j + 2] - lst_polylines[i][j + 1];
                        else if (lst_polylines[i].IsClosed)
                            v_after = lst_polylines[i][1] - lst_polylines[i][0];
                        else
                            v_after = lst_polylines[i][j + 1] - lst_polylines[i][j];

                        Vector3d v_cur = lst_polylines[i][j + 1] - lst_polylines[i][j]; v_cur.Unitize();
                        v_after.Unitize();

                        // The end ring's axis is the bisector of the current and following unit
                        // directions, which mitres the joint.
                        Vector3d v1 = (v_cur + v_after) / 2;

                        // The radial vector is perpendicular to the axis and world Z. When the
                        // axis is nearly parallel to Z the cross product vanishes and Y is used
                        // instead. It is then scaled so ring points sit at radius from the
                        // polyline point.
                        Vector3d w1 = Vector3d.CrossProduct(v, Vector3d.ZAxis);
                        if (w1.Length < 0.00000001)
                            w1 = Vector3d.CrossProduct(v, Vector3d.YAxis);
                        w1.Unitize(); w1 *= radius;

                        Vector3d w2 = Vector3d.CrossProduct(v1, Vector3d.ZAxis);
                        if (w2.Length < 0.00000001)
                            w2 = Vector3d.CrossProduct(v1, Vector3d.YAxis);
                        w2.Unitize(); w2 *= radius;

                        // We move p1 and p2 along v and fit to the orientation computed before

                        for (int k = 0; k < nPointsOnSide; k++)
                        {
                            // Ring point k is the radial vector rotated by k·2π/n about the axis;
                            // with n = 4, k = 1 is a quarter turn.
                            double alpha1 = k * Math.PI * 2 / nPointsOnSide;
                            Vector3d n1 = w1; n1.Rotate(alpha1, v);
                            // Vertices are interleaved within each segment's block: offset 2k
                            // holds the start-ring point and 2k+1 the matching end-ring point.
                            tab_pts[k * 2 + tab_indexPoints[i] + j * nPointsOnSide * 2] = lst_polylines[i][j] + n1;
                            Vector3d n2 = w2; n2.Rotate(alpha1, v1);
                            tab_pts[k * 2 + 1 + tab_indexPoints[i] + j * nPointsOnSide * 2] = lst_polylines[i][j + 1] + n2;
                        }

                        w1 = w2;
                        // The end axis becomes the next segment's start axis, so the next start
                        // ring is built at the same positions as this end ring.
                        v = v1;

                        // Computing faces

                        int i_cur = tab_indexPoints[i] + j * nPointsOnSide * 2;

                        // Each quad joins start point k, end point k, and the end and start points
                        // of step k+1. The modulo wraps the last step back to the first; with n =
                        // 4, k = 3 gives offsets 6, 7, 1, 0.
                        for (int k = 0; k < nPointsOnSide; k++)
                        {
                            tab_faces[tab_indexFaces[i] + k + j * nPointsOnSide] = new MeshFace(i_cur + 2 * k, i_cur + 2 * k + 1, i_cur + (2 * k + 3) % (nPointsOnSide * 2), i_cur + (2 * k + 2) % (nPointsOnSide * 2));

                        }
                    }
                }
            });

            // Vertices and faces are added in one batch after every parallel iteration has
            // finished.
            mesh.Vertices.AddVertices(tab_pts);
            mesh.Faces.AddFaces(tab_faces);
            mesh.RebuildNormals();
            return mesh;
        }

        /// <summary>
        /// Sequential form of the same sweep, appending to lists instead of filling precomputed
        /// slots; skipped polylines take no space.
        /// </summary>
        public static Mesh PipePolyline(List<Polyline> lst_polylines, double radius, int nPointsOnSide)
        {
            Mesh mesh = new Mesh();
            nPointsOnSide = Math.Max(4, nPointsOnSide);
            List<Point3d> pts = new List<Point3d>();
            List<MeshFace> faces = new List<MeshFace>();

            for (int i = 0; i < lst_polylines.Count; i++)
            {
                if (lst_polylines[i] != null && lst_polylines[i].Count >= 2)
                {
                    // Compute first direction
                    Vector3d v = lst_polylines[i][1] - lst_polylines[i][0];
                    if (lst_polylines[i].IsClosed)
                    {
                        Vector3d v1 = lst_polylines[i][lst_polylines[i].Count - 1] - lst_polylines[i][lst_polylines[i].Count - 2];
                        Vector3d v2 = lst_polylines[i][1] - lst_polylines[i][0];
                        v1.Unitize();
                        v2.Unitize();
                        v = (v1 + v2) / 2;
                    }
                    v.Unitize();

                    // For each segment
                    for (int j = 0; j < lst_polylines[i].Count - 1; j++)
                    {
                        Vector3d v_after;
                        if (j < lst_polylines[i].Count - 2)
                            v_after = lst_polylines[i][j + 2] - lst_polylines[i][j + 1];
                        else if (lst_polylines[i].IsClosed)
                            v_after = lst_polylines[i][1] - lst_polylines[i][0];
                        else
                            v_after = lst_polylines[i][j + 1] - lst_polylines[i][j];

                        Vector3d v_cur = lst_polylines[i][j + 1] - lst_polylines[i][j]; v_cur.Unitize();
                        v_after.Unitize();

                        Vector3d v1 = (v_cur + v_after) / 2;

                        Vector3d w1 = Vector3d.CrossProduct(v, Vector3d.ZAxis);
                        if (w1.Length < 0.00000001)
                            w1 = Vector3d.CrossProduct(v, Vector3d.YAxis);
                        w1.Unitize(); w1 *= radius;

                        Vector3d w2 = Vector3d.CrossProduct(v1, Vector3d.ZAxis);
                        if (w2.Length < 0.00000001)
                            w2 = Vector3d.CrossProduct(v1, Vector3d.YAxis);
                        w2.Unitize(); w2 *= radius;

                        // We move p1 and p2 along v and fit to the orientation computed before

                        int curPointIndex = pts.Count;

                        // curPointIndex is read before this segment's points are appended, so it
                        // is the base of the segment's interleaved start/end block used by the
                        // faces below.
                        for (int k = 0; k < nPointsOnSide; k++)
                        {
                            double alpha1 = k * Math.PI * 2 / nPointsOnSide;
                            Vector3d n1 = w1; n1.Rotate(alpha1, v);
                            pts.Add(lst_polylines[i][j] + n1);
                            Vector3d n2 = w2; n2.Rotate(alpha1, v1);
                            pts.Add(lst_polylines[i][j + 1] + n2);
                        }

                        w1 = w2;
                        v = v1;

                        // Computing faces

                        for (int k = 0; k < nPointsOnSide; k++)
                        {
                            // As in the parallel version, offsets wrap modulo 2·nPointsOnSide
                            // inside this segment's block.
                            faces.Add(new MeshFace(curPointIndex + 2 * k, curPointIndex + 2 * k + 1, curPointIndex + (2 * k + 3) % (nPointsOnSide * 2), curPointIndex + (2 * k + 2) % (nPointsOnSide * 2)));
                        }
                    }
                }
            }
            mesh.Vertices.AddVertices(pts);
            mesh.Faces.AddFaces(faces);
            mesh.RebuildNormals();
            return mesh;
        }

        /// <summary>
        /// Turns each closed polyline into a fan of triangles around the average of its corners and
        /// groups the fan as one ngon. A corner within tol of a stored point reuses that vertex, so
        /// polylines sharing corners become connected.
        /// </summary>
        public static Mesh DualMesh(List<Polyline> c, double tol)
        {
            Mesh mesh = new Mesh();

            // newPoints mirrors the mesh vertex list entry for entry, because corners and centres
            // are added to both together. An index found here is therefore a mesh vertex index.
            Point3dList newPoints = new Point3dList();
            for (int i = 0; i < c.Count; i++)
            {
                List<int> indices = new List<int>();
                Point3d center = new Point3d();
                // A closed polyline repeats its first point at the end, so only Count − 1 corners
                // are read.
                for (int j = 0; j < c[i].Count - 1; j++)
                {

                    // EpsilonEquals compares each coordinate within tol, and the first match in
                    // insertion order is reused.
                    int prevVertex = newPoints.FindIndex(x => x.EpsilonEquals(c[i][j], tol));

                    if (newPoints.Count > 0 && prevVertex != -1)
                    {
                        indices.Add(prevVertex);
                    }
                    else
                    {
                        newPoints.Add(c[i][j]);
                        indices.Add(mesh.Vertices.Add(c[i][j]));
                    }

                    center += c[i][j];                   

                }
                // Example: a closed square of 5 points with corners (0,0), (2,0), (2,2), (0,2)
                // sums to (4,4), and dividing by 4 gives the centre (1,1).
                center = center * (1.0 / (c[i].Count - 1));
                newPoints.Add(center);
                int centerPt = mesh.Vertices.Add(center);

                List<int> indexFace = new List<int>();
                for (int j = 0; j < c[i].Count - 1; j++)
                {
                    // Triangle j joins corner j, corner j + 1 (wrapping to corner 0 after the
                    // last) and the centre.
                    indexFace.Add(mesh.Faces.AddFace(indices[j], indices[(j + 1) % indices.Count], centerPt));
                }

                // The ngon's boundary is the corner list and its faces are the fan. It is added
                // only when Create returns one.
                MeshNgon ngon = MeshNgon.Create(indices, indexFace);
                if (null != ngon)
                {
                    mesh.Ngons.AddNgon(ngon);
                }
            }

            return mesh;
        }

        /// <summary>
        /// Places a vertex at the centre of every face. Then, for every interior vertex, it fans
        /// triangles between consecutive adjacent face centres and the vertex itself, grouped as
        /// one ngon. Boundary vertices produce no cell.
        /// </summary>
        public static Mesh DualMesh(Mesh x)
        {
            PlanktonMesh pmesh = x.ToPlanktonMesh();
            Mesh result = new Mesh();


            // Face centres are added first and in face order, so result vertex i is the centre of
            // face i. This lets the face indices from GetVertexFaces serve directly as vertex
            // indices below.
            for (int i = 0; i < pmesh.Faces.Count; i++)
            {
                PlanktonXYZ center = pmesh.Faces.GetFaceCenter(i);
                result.Vertices.Add(center.X, center.Y, center.Z);
            }

            for (int i = 0; i < pmesh.Vertices.Count; i++)
            {
                if (!pmesh.Vertices.IsBoundary(i))
                {
                    int newVertexId = result.Vertices.Add(pmesh.Vertices[i].ToPoint3f());
                    int[] neighbors = pmesh.Vertices.GetVertexFaces(i);                    
                    List<int> indexFaces = new List<int>();

                    for (int j = 0; j < neighbors.Length; j++)
                    {
                        // Each triangle takes the next face centre before the current one,
                        // reversing the order GetVertexFaces lists them in. The last triangle
                        // wraps to the first face.
                        indexFaces.Add(result.Faces.AddFace(neighbors[(j + 1) % neighbors.Length], neighbors[j], newVertexId));
                    }

                    // The ngon boundary is the ring of face centres around the vertex.
                    var ngon = MeshNgon.Create(neighbors, indexFaces);
                    if (null != ngon)
                    {
                        result.Ngons.AddNgon(ngon);
                    }                    
                }
            }

            result.RebuildNormals();

            return result;
        }

        /// <summary>
        /// Builds a frame from three kinds of piece. Each vertex and each two-face edge at it gives
        /// a lifted triangle with a wall down to unlifted inset points. Each interior edge gives a
        /// quad bridging its first two faces. Each face gives a copy shrunk toward its centre. The
        /// pieces are welded at the end.
        /// </summary>
        public static Mesh DualMesh(Mesh mesh, List<double> lst_weights, bool aroundEdge, int type, bool middlePoint, List<double> lst_heigths, double tolerance)
        {
            // Vertex normals lift the points. Normals are rebuilt only when there are fewer vertex
            // normals than vertices or fewer face normals than faces.
            if (mesh.Normals.Count < mesh.Vertices.Count) mesh.RebuildNormals();
            if (mesh.FaceNormals.Count < mesh.Faces.Count) mesh.RebuildNormals();

            double[] tab_weights = new double[mesh.Vertices.Count];

            // An empty weight list becomes [1] in the caller's list. Weights are clamped to [0,
            // 1], and a list shorter than the vertex count repeats its last entry; for example,
            // [0.2, 1.5] over 4 vertices gives 0.2, 1, 1, 1.
            if (lst_weights.Count < 1)
                lst_weights.Add(1);

            for (int i = 0; i < mesh.Vertices.Count; i++)
                tab_weights[i] = Math.Max(Math.Min(lst_weights[Math.Min(lst_weights.Count - 1, i)], 1), 0);

            // Heights default to 0 and are padded in the caller's list up to the vertex count by
            // repeating the last value; they are not clamped.
            if (lst_heigths.Count < 1)
                lst_heigths.Add(0);

            for (int i = 0; i < mesh.Vertices.Count; i++)
                if (i >= lst_heigths.Count)
                    lst_heigths.Add(lst_heigths[lst_heigths.Count - 1]);

            Mesh dual = new Mesh();

            // Each mesh vertex is mapped to its topology vertex to walk its edges. Only edges with
            // exactly two faces make pieces, so boundary and non-manifold edges are skipped here.
            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                int index = mesh.TopologyVertices.TopologyVertexIndex(i);

                var lst_connected = mesh.TopologyVertices.ConnectedEdges(index);

                foreach (var connected in lst_connected)
                {
                    var tab = mesh.TopologyEdges.GetConnectedFaces(connected);

                    if (tab != null && tab.Length == 2)
                    {
                        var pair = mesh.TopologyEdges.GetTopologyVertices(connected);
                        int first = mesh.TopologyVertices.MeshVertexIndices(pair.I)[0];
                        int second = mesh.TopologyVertices.MeshVertexIndices(pair.J)[0];

                        var other = first;
                        if (other == i)
                            other = second;

                        Point3d otherVertex = mesh.Vertices[other];

                        // GetFaceCenter receives type as its choice of centre, once for each face
                        // on the edge.
                        Point3d otherFaceCenter1 = MeshToolsMeasure.GetFaceCenter(mesh, tab[0], type);
                        Point3d otherFaceCenter2 = MeshToolsMeasure.GetFaceCenter(mesh, tab[1], type);

                        Vector3d normal = mesh.Normals[i];
                        Point3d cur = mesh.Vertices[i];

                        // Linear inset by this vertex's weight: 0 keeps the vertex and 1 reaches
                        // the centre. With the vertex at (0,0,0), centre (4,0,0) and weight 0.25
                        // the point is (1,0,0).
                        Point3d modifiedCenter1 = cur + (otherFaceCenter1 - cur) * tab_weights[i];
                        Point3d modifiedCenter2 = cur + (otherFaceCenter2 - cur) * tab_weights[i];
                        Point3d middleMidified = cur + (otherVertex - cur) * tab_weights[i] / 2.0;

                        // We lift up the points by sum value on heigth 
                        Point3d modifiedCenter1Height = modifiedCenter1 + normal * lst_heigths[i];
                        Point3d modifiedCenter2Height = modifiedCenter2 + normal * lst_heigths[i];


                        // We add points to the Mesh
                        dual.Vertices.Add(mesh.Vertices[i] + normal * lst_heigths[i]);
                        // Five points per vertex–edge pair: the lifted vertex at offset 0, two
                        // inset points at 1 and 2, and their lifted copies at 3 and 4. Lifting
                        // moves along the vertex normal by that vertex's height.
                        dual.Vertices.Add(modifiedCenter1);
                        dual.Vertices.Add(modifiedCenter2);
                        dual.Vertices.Add(modifiedCenter1Height);
                        dual.Vertices.Add(modifiedCenter2Height);


                        // We add faces to the mesh
                        int curCount = dual.Vertices.Count - 5;
                        // Top triangle: the lifted vertex with the two lifted inset points.
                        dual.Faces.AddFace(curCount, curCount + 3, curCount + 4);
                        // Wall quad from the unlifted inset pair up to the lifted pair. With
                        // height 0 it has no area and is removed by CullDegenerateFaces.
                        dual.Faces.AddFace(curCount + 1, curCount + 2, curCount + 4, curCount + 3);
                    }
                }
            }

            // Edges with at least two faces get one bridging quad, using only the first two faces.
            // The quad joins each end's inset point toward face 0 to its inset point toward face
            // 1.
            for (int i = 0; i < mesh.TopologyEdges.Count; i++)
            {
                var tab = mesh.TopologyEdges.GetConnectedFaces(i);

                if (tab != null && tab.Length >= 2)
                {
                    var pair = mesh.TopologyEdges.GetTopologyVertices(i);
                    int first = mesh.TopologyVertices.MeshVertexIndices(pair.I)[0];
                    int second = mesh.TopologyVertices.MeshVertexIndices(pair.J)[0];

                    Point3d firstPoint = mesh.Vertices[first];
                    Point3d secondPoint = mesh.Vertices[second];

                    Point3d otherFaceCenter1 = MeshToolsMeasure.GetFaceCenter(mesh, tab[0], type);

                    Point3d modifiedCenter1 = firstPoint + (otherFaceCenter1 - firstPoint) * tab_weights[first];
                    Point3d modifiedCenter2 = secondPoint + (otherFaceCenter1 - secondPoint) * tab_weights[second];

                    Point3d otherFaceCenter2 = MeshToolsMeasure.GetFaceCenter(mesh, tab[1], type);

                    Point3d modifiedCenter3 = firstPoint + (otherFaceCenter2 - firstPoint) * tab_weights[first];
                    Point3d modifiedCenter4 = secondPoint + (otherFaceCenter2 - secondPoint) * tab_weights[second];

                    dual.Vertices.Add(modifiedCenter1);
                    dual.Vertices.Add(modifiedCenter2);
                    // The order first→face0, second→face0, second→face1, first→face1 walks round
                    // the quad instead of crossing it.
                    dual.Vertices.Add(modifiedCenter4);
                    dual.Vertices.Add(modifiedCenter3);

                    int curIndex = dual.Vertices.Count - 4;
                    dual.Faces.AddFace(curIndex, curIndex + 1, curIndex + 2, curIndex + 3);
                }
            }

            // For each face we replace the point to its center +/- the weight
            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                // Each corner moves toward the face centre by its own weight, so corners with
                // different weights shrink the face unevenly.
                Point3d center = MeshToolsMeasure.GetFaceCenter(mesh, i, type);

                // We modify the coordinates of the vertices of the face
                int curIndex = mesh.Faces[i].A;
                Point3d A1 = mesh.Vertices[curIndex] + (center - mesh.Vertices[curIndex]) * tab_weights[curIndex];

                curIndex = mesh.Faces[i].B;
                Point3d A2 = mesh.Vertices[curIndex] + (center - mesh.Vertices[curIndex]) * tab_weights[curIndex];

                curIndex = mesh.Faces[i].C;
                Point3d A3 = mesh.Vertices[curIndex] + (center - mesh.Vertices[curIndex]) * tab_weights[curIndex];

                // If the face is quad, we get the fourth vertex
                Point3d A4 = A3;
                // A4 falls back to A3 for triangles, but it is only added for quads.
                if (mesh.Faces[i].IsQuad)
                {
                    curIndex = mesh.Faces[i].D;
                    A4 = mesh.Vertices[curIndex] + (center - mesh.Vertices[curIndex]) * tab_weights[curIndex];
                }

                // We add the points to the mesh
                dual.Vertices.Add(A1);
                dual.Vertices.Add(A2);
                dual.Vertices.Add(A3);
                if (mesh.Faces[i].IsQuad)
                    dual.Vertices.Add(A4);

                // We create faces
                if (mesh.Faces[i].IsQuad)
                {
                    curIndex = dual.Vertices.Count - 4;
                    dual.Faces.AddFace(curIndex, curIndex + 1, curIndex + 2, curIndex + 3);
                }
                else
                {
                    curIndex = dual.Vertices.Count - 3;
                    dual.Faces.AddFace(curIndex, curIndex + 1, curIndex + 2);
                }
            }

            // The face, edge and vertex pieces repeat the same inset points, so welding exactly
            // coinciding vertices connects them. Faces left with no area by zero weights or
            // heights are then culled.
            dual.Vertices.CombineIdentical(true, true);
            dual.Faces.CullDegenerateFaces();

            // Unweld splits edges whose faces meet at more than 0.2 radians, keeping creases
            // sharp. Normals are then rebuilt and unified so the faces are oriented consistently.
            dual.Unweld(0.2, true);
            dual.RebuildNormals();
            dual.UnifyNormals();



            return SingletonLicence.Instance.ApplyLicenceToMesh(dual, 1);
        }

        /// <summary>
        /// Differs from the method above in several ways. It always rebuilds normals, adds a point
        /// toward the neighbouring vertex to each vertex piece, adds walls only when the height
        /// exceeds tolerance, and builds the edge pieces according to middlePoint and aroundEdge.
        /// </summary>
        public static Mesh DualMeshObsolete(Mesh mesh, List<double> lst_weights, bool aroundEdge, int type, bool middlePoint, List<double> lst_heigths, double tolerance)
        {
            mesh.RebuildNormals();

            double[] tab_weights = new double[mesh.Vertices.Count];

            if (lst_weights.Count < 1)
                lst_weights.Add(1);

            for (int i = 0; i < mesh.Vertices.Count; i++)
                tab_weights[i] = Math.Max(Math.Min(lst_weights[Math.Min(lst_weights.Count - 1, i)], 1), 0);

            if (lst_heigths.Count < 1)
                lst_heigths.Add(0);

            for (int i = 0; i < mesh.Vertices.Count; i++)
                if (i >= lst_heigths.Count)
                    lst_heigths.Add(lst_heigths[lst_heigths.Count - 1]);

            Mesh dual = new Mesh();

            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                int index = mesh.TopologyVertices.TopologyVertexIndex(i);
                var lst_connected = mesh.TopologyVertices.ConnectedEdges(index);

                foreach (var connected in lst_connected)
                {
                    var tab = mesh.TopologyEdges.GetConnectedFaces(connected);

                    if (tab != null && tab.Length == 2)
                    {
                        var pair = mesh.TopologyEdges.GetTopologyVertices(connected);
                        int first = mesh.TopologyVertices.MeshVertexIndices(pair.I)[0];
                        int second = mesh.TopologyVertices.MeshVertexIndices(pair.J)[0];

                        var other = first;
                        if (other == i)
                            other = second;

                        Point3d otherVertex = mesh.Vertices[other];

                        Point3d otherFaceCenter1 = MeshToolsMeasure.GetFaceCenter(mesh, tab[0], type);
                        Point3d otherFaceCenter2 = MeshToolsMeasure.GetFaceCenter(mesh, tab[1], type);

                        Vector3d normal = mesh.Normals[i];
                        Point3d cur = mesh.Vertices[i];


                        Point3d modifiedCenter1 = cur + (otherFaceCenter1 - cur) * tab_weights[i];
                        Point3d modifiedCenter2 = cur + (otherFaceCenter2 - cur) * tab_weights[i];
                        // Point toward the neighbouring vertex at half this vertex's weight;
                        // weight 1 reaches the edge midpoint.
                        Point3d middleMidified = cur + (otherVertex - cur) * tab_weights[i] / 2.0;

                        // We lift up the points by sum value on heigth 
                        Point3d modifiedCenter1Height = modifiedCenter1 + normal * lst_heigths[i];
                        Point3d modifiedCenter2Height = modifiedCenter2 + normal * lst_heigths[i];
                        Point3d middleMidifiedHeight = middleMidified + normal * lst_heigths[i];


                        // We add points to the Mesh
                        dual.Vertices.Add(mesh.Vertices[i] + normal * lst_heigths[i]);
                        // Seven points per vertex–edge pair: the lifted vertex (0), the inset
                        // points (1, 2), the point toward the neighbour (3), and the lifted copies
                        // of those three (4, 5, 6).
                        dual.Vertices.Add(modifiedCenter1);
                        dual.Vertices.Add(modifiedCenter2);
                        dual.Vertices.Add(middleMidified);
                        dual.Vertices.Add(modifiedCenter1Height);
                        dual.Vertices.Add(modifiedCenter2Height);
                        dual.Vertices.Add(middleMidifiedHeight);

                        // We add faces to the mesh
                        int curCount = dual.Vertices.Count - 7;
                        // Two top triangles share the lifted neighbour point, splitting the top
                        // along the edge.
                        dual.Faces.AddFace(curCount, curCount + 4, curCount + 6);
                        dual.Faces.AddFace(curCount, curCount + 6, curCount + 5);
                        // That's a Wedge face
                        if (Math.Abs(lst_heigths[i]) > tolerance)
                        {
                            // Walls from the lifted points down to the unlifted ones are added
                            // only when the height's magnitude exceeds tolerance; otherwise the
                            // vertex piece stays flat.
                            dual.Faces.AddFace(curCount + 4, curCount + 6, curCount + 3, curCount + 1);
                            dual.Faces.AddFace(curCount + 2, curCount + 3, curCount + 6, curCount + 5);
                        }
                    }
                }
            }

            // For each face we replace the point to its center +/- the weight
            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                Point3d center = MeshToolsMeasure.GetFaceCenter(mesh, i, type);

                // We modify the coordinates of the vertices of the face
                int curIndex = mesh.Faces[i].A;
                Point3d A1 = mesh.Vertices[curIndex] + (center - mesh.Vertices[curIndex]) * tab_weights[curIndex];

                curIndex = mesh.Faces[i].B;
                Point3d A2 = mesh.Vertices[curIndex] + (center - mesh.Vertices[curIndex]) * tab_weights[curIndex];

                curIndex = mesh.Faces[i].C;
                Point3d A3 = mesh.Vertices[curIndex] + (center - mesh.Vertices[curIndex]) * tab_weights[curIndex];

                // If the face is quad, we get the fourth vertex
                Point3d A4 = A3;
                if (mesh.Faces[i].IsQuad)
                {
                    curIndex = mesh.Faces[i].D;
                    A4 = mesh.Vertices[curIndex] + (center - mesh.Vertices[curIndex]) * tab_weights[curIndex];
                }

                // We add the points to the mesh
                dual.Vertices.Add(A1);
                dual.Vertices.Add(A2);
                dual.Vertices.Add(A3);
                if (mesh.Faces[i].IsQuad)
                    dual.Vertices.Add(A4);

                // We create faces
                if (mesh.Faces[i].IsQuad)
                {
                    curIndex = dual.Vertices.Count - 4;
                    dual.Faces.AddFace(curIndex, curIndex + 1, curIndex + 2, curIndex + 3);
                }
                else
                {
                    curIndex = dual.Vertices.Count - 3;
                    dual.Faces.AddFace(curIndex, curIndex + 1, curIndex + 2);
                }
            }


            // Edges are processed after the faces here. For edges with a single face the inset
            // points are computed, but no face is added.
            for (int i = 0; i < mesh.TopologyEdges.Count; i++)
            {
                var tab = mesh.TopologyEdges.GetConnectedFaces(i);

                var pair = mesh.TopologyEdges.GetTopologyVertices(i);
                int first = mesh.TopologyVertices.MeshVertexIndices(pair.I)[0];
                int second = mesh.TopologyVertices.MeshVertexIndices(pair.J)[0];

                Point3d firstPoint = mesh.Vertices[first];
                Point3d secondPoint = mesh.Vertices[second];

                if (tab != null && tab.Length >= 1)
                {
                    Point3d otherFaceCenter1 = MeshToolsMeasure.GetFaceCenter(mesh, tab[0], type);

                    Point3d modifiedCenter1 = firstPoint + (otherFaceCenter1 - firstPoint) * tab_weights[first];
                    Point3d modifiedCenter2 = secondPoint + (otherFaceCenter1 - secondPoint) * tab_weights[second];

                    if (tab.Length >= 2)
                    {
                        Point3d otherFaceCenter2 = MeshToolsMeasure.GetFaceCenter(mesh, tab[1], type);

                        Point3d modifiedCenter3 = firstPoint + (otherFaceCenter2 - firstPoint) * tab_weights[first];
                        Point3d modifiedCenter4 = secondPoint + (otherFaceCenter2 - secondPoint) * tab_weights[second];

                        // Each end moves toward the other by half its own weight. With both
                        // weights 1 they meet at the edge midpoint and are welded later.
                        Point3d middlePoint1 = firstPoint + (secondPoint - firstPoint) * tab_weights[first] / 2.0;
                        Point3d middlePoint2 = secondPoint + (firstPoint - secondPoint) * tab_weights[second] / 2.0;

                        dual.Vertices.Add(modifiedCenter1);
                        dual.Vertices.Add(modifiedCenter2);
                        dual.Vertices.Add(modifiedCenter4);
                        dual.Vertices.Add(modifiedCenter3);

                        // middlePoint splits the bridge into two quads through the two edge
                        // points; otherwise aroundEdge gives a single quad. With both false, no
                        // bridge face is added.
                        if (middlePoint)
                        {
                            dual.Vertices.Add(middlePoint1);
                            dual.Vertices.Add(middlePoint2);

                            int curIndex = dual.Vertices.Count - 6;
                            // The first quad runs first→face0, second→face0, second's edge point,
                            // first's edge point; the second runs from the edge points to
                            // second→face1 and first→face1.
                            dual.Faces.AddFace(curIndex, curIndex + 1, curIndex + 5, curIndex + 4);
                            dual.Faces.AddFace(curIndex + 4, curIndex + 5, curIndex + 2, curIndex + 3);
                        }
                        else if (aroundEdge)
                        {
                            int curIndex = dual.Vertices.Count - 4;
                            dual.Faces.AddFace(curIndex, curIndex + 1, curIndex + 2, curIndex + 3);
                        }                        
                    }
                }
            }

            dual.Vertices.CombineIdentical(true, true);
            dual.Faces.CullDegenerateFaces();

            dual.RebuildNormals();
            dual.UnifyNormals();



            return SingletonLicence.Instance.ApplyLicenceToMesh(dual, 1);
        }

        /// <summary>
        /// Meshes the region bounded by the first polyline with Mesh.CreatePatch, treating any
        /// further polylines as holes. The hole vertices are also passed as inner points, so the
        /// patch keeps vertices on the hole outlines.
        /// </summary>
        public static Mesh RegionToMeshWithMoreInnerPoints(List<Polyline> lst_polylines)
        {
            if (lst_polylines.Count > 1)
            {
                List<Curve> lst_holesEdge = new List<Curve>();
                List<Point3d> lst_innerPoints = new List<Point3d>();

                for (int i = 1; i < lst_polylines.Count; i++)
                {
                    lst_holesEdge.Add(lst_polylines[i].ToNurbsCurve());
                    lst_innerPoints.AddRange(lst_polylines[i]);
                }

                // Uses an angle tolerance of 0.0001 radians here and 0.01 without holes. There is
                // no pullback surface and no trimback, and divisions is 0.
                var res = Rhino.Geometry.Mesh.CreatePatch(lst_polylines[0],
                            0.0001,
                            null,
                            lst_holesEdge,
                            null,
                            lst_innerPoints,
                            false,
                            0);

                res.RebuildNormals();
                return res;
            }
            else
            {
                var res = Rhino.Geometry.Mesh.CreatePatch(lst_polylines[0],
                            0.01,
                            null,
                            null,
                            null,
                            null,
                            false,
                            0);
                res.RebuildNormals();
                return res;
            }
        }
    }
}
