/*
 * Builds a closed solid cage over a polygon. The polygon's corners are fanned to a centre point,
 * which is dropped onto an optional surface when it is close enough. The fan is then split into
 * smaller triangles a set number of times, with each new midpoint pulled onto the surface. Finally
 * the resulting sheet is thickened along surface normals into a bottom layer, a top layer and side
 * walls. GetCage drives this and calls SubdivideMesh once per level, which projects midpoints with
 * the two-argument SurfaceClosestPoint, while the three-argument overload handles only the centre
 * point.
 */
using Rhino;
using Rhino.Geometry;
using System;

namespace ELDEREX
{
    public static class MeshCage
    {
        /// <summary>
        /// Returns the thickened mesh, whose top layer sits at ratio times the normal from the
        /// base, after nLevel subdivision passes (zero or fewer leaves the plain fan). The surface
        /// may be null or invalid, in which case nothing is projected and every offset uses world
        /// Z.
        /// </summary>
        public static Mesh GetCage(Polyline polyline, Surface surface, double ratio, int nLevel)
        {
            //ATTRACTION POINT
            Point3d attractionPoint = Point3d.Origin;
            double attractionScale = 0;
            // The last polyline point is left out here and in every later loop, so a closed
            // polyline whose last point repeats the first counts each corner once. For corners
            // (0,0), (2,0), (2,2), (0,2) plus the closing point, the centre is (1,1).
            for (int i = 0; i < polyline.Count - 1; i++)
            {
                attractionPoint += polyline[i];
                attractionScale += polyline[i].DistanceTo(polyline[(i + 1)]);
            }
            attractionPoint /= (polyline.Count - 1);
            Point3d sortiePoint = attractionPoint;
            Vector3d normal = Vector3d.ZAxis;
            if (surface != null && surface.IsValid)
            {
                surface.ClosestPoint(attractionPoint, out double u, out double v);
                normal = surface.NormalAt(u, v);
                // The centre moves onto the surface only when that move lies within PI/20 (9
                // degrees) of the surface normal line; otherwise it stays at the corners' average.
                sortiePoint = SurfaceClosestPoint(surface, attractionPoint, normal);
            }
            //CREATION DU MESH SUCEPTIBLE DE SUBDIVISION
            Mesh baseMesh = new Mesh();
            // A fan of triangles joins each polygon edge to the centre, which is the last vertex,
            // and the modulo wraps the final edge back to vertex 0. With four corners the faces
            // are (0,1,4), (1,2,4), (2,3,4) and (3,0,4).
            for (int i = 0; i < polyline.Count - 1; i++)
            {
                baseMesh.Vertices.Add(polyline[i]);
            }
            baseMesh.Vertices.Add(sortiePoint);
            for (int i = 0; i < polyline.Count - 1; i++)
            {
                baseMesh.Faces.AddFace(new MeshFace(i, (i + 1) % (polyline.Count - 1), baseMesh.Vertices.Count - 1));
            }
            //SI UN SOL EST DETECTE, SUBDIVISION ET PROJECTION DES VERTEX AU SOL
            for (int i = 0; i < nLevel; i++)
            {
                // Each pass splits every triangle into four, so 4 fan faces become 16 after one
                // level and 64 after two.
                baseMesh = SubdivideMesh(baseMesh, surface);
            }
            //EXTRUSION DU MESH
            Mesh sortieMesh = new Mesh();
            // Vertices 0..n-1 of the result are the base sheet and n..2n-1 its offset copy, so
            // vertex k's copy is k+n; the face loops below rely on this layout.
            for (int i = 0; i < baseMesh.Vertices.Count; i++)
            {
                sortieMesh.Vertices.Add(baseMesh.Vertices[i]);
            }
            for (int i = 0; i < baseMesh.Vertices.Count; i++)
            {
                // Without a valid surface the normal keeps its initial value, world Z, for every
                // vertex.
                if (surface != null && surface.IsValid)
                {
                    surface.ClosestPoint(baseMesh.Vertices[i], out double u, out double v);
                    normal = surface.NormalAt(u, v);
                }
                sortieMesh.Vertices.Add((Point3d)baseMesh.Vertices[i] + (normal * ratio));
            }
            for (int i = 0; i < baseMesh.Faces.Count; i++)
            {
                sortieMesh.Faces.AddFace(baseMesh.Faces[i]);
            }
            // Top faces reuse the base face indices shifted by n, with the same winding as the
            // bottom faces.
            for (int i = 0; i < baseMesh.Faces.Count; i++)
            {
                MeshFace face = baseMesh.Faces[i];
                sortieMesh.Faces.AddFace(new MeshFace(face.A + baseMesh.Vertices.Count, face.B + baseMesh.Vertices.Count, face.C + baseMesh.Vertices.Count));
            }
            for (int i = 0; i < baseMesh.TopologyEdges.Count; i++)
            {
                int[] connectedFaces = baseMesh.TopologyEdges.GetConnectedFaces(i);
                if (connectedFaces != null)
                {
                    // An edge with exactly one adjacent face lies on the open boundary, so a quad
                    // joins its bottom and top copies there. Topology vertex indices are mapped
                    // to mesh vertex indices before use.
                    if (connectedFaces.Length == 1)
                    {
                        IndexPair vertexIndexes = baseMesh.TopologyEdges.GetTopologyVertices(i);
                        int vertexI = baseMesh.TopologyVertices.MeshVertexIndices(vertexIndexes.I)[0];
                        int vertexJ = baseMesh.TopologyVertices.MeshVertexIndices(vertexIndexes.J)[0];
                        sortieMesh.Faces.AddFace(new MeshFace(vertexI, vertexJ, vertexJ + baseMesh.Vertices.Count, vertexI + baseMesh.Vertices.Count));
                    }
                }
            }
            // After assembly, degenerate faces are dropped, normals are recomputed and face
            // orientation is made consistent across the mesh.
            sortieMesh.Faces.CullDegenerateFaces();
            sortieMesh.RebuildNormals();
            sortieMesh.UnifyNormals();
            return sortieMesh;
        }

        /// <summary>
        /// Needs a non-null surface. It returns the input point unchanged when the offset to its
        /// surface projection makes more than PI/20 with the normal line, counting either direction
        /// along it. Folding angles above 90 degrees treats a point below the surface like one
        /// above, so an offset at 170 degrees folds to 10 and is rejected. A point already on the
        /// surface gets the surface point back.
        /// </summary>
        public static Point3d SurfaceClosestPoint(Surface surface, Point3d point, Vector3d normal)
        {
            surface.ClosestPoint(point, out double u, out double v);
            Point3d sortiePoint = surface.PointAt(u, v);
            Vector3d diff = sortiePoint - point;
            if (diff.Length > double.Epsilon)
            {
                double angle = Math.Abs(Vector3d.VectorAngle(normal, diff));
                if (angle > Math.PI / 2) { angle = Math.PI - angle; }
                if (angle > Math.PI / 20) { sortiePoint = point; }
            }
            return sortiePoint;
        }

        /// <summary>
        /// Applies the same test, but takes the normal from the surface itself and accepts a null
        /// or invalid surface, in which case the offset is zero and the point comes back unchanged.
        /// </summary>
        public static Point3d SurfaceClosestPoint(Surface surface, Point3d point)
        {
            Vector3d normal = Vector3d.ZAxis;
            Point3d sortiePoint = point;
            if (surface != null && surface.IsValid)
            {
                surface.ClosestPoint(point, out double u, out double v);
                normal = surface.NormalAt(u, v);
                sortiePoint = surface.PointAt(u, v);
            }
            Vector3d diff = sortiePoint - point;
            if (diff.Length > double.Epsilon)
            {
                double angle = Math.Abs(Vector3d.VectorAngle(normal, diff));
                if (angle > Math.PI / 2) { angle = Math.PI - angle; }
                if (angle > Math.PI / 20) { sortiePoint = point; }
            }
            return sortiePoint;
        }

        /// <summary>
        /// Subdivise un mesh en décomposant chaque face en 4 (fonction de la tesselation de Sierpinski).
        /// </summary>
        /// <param name="mesh"> Le mesh à subdiviser</param>
        /// <returns>Le mesh subdivisé.</returns>
        public static Mesh SubdivideMesh(Mesh mesh, Surface surface)
        {
            // A new mesh is built rather than editing the input. Face i writes its own six
            // vertices at 6i..6i+5 (face 2 uses 12 to 17), so shared points are duplicated until
            // the merge below.
            Mesh sortieMesh = new Mesh();
            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                Point3d vertex0 = (Point3d)mesh.Vertices[mesh.Faces[i].A];
                Point3d vertex1 = (Point3d)mesh.Vertices[mesh.Faces[i].B];
                Point3d vertex2 = (Point3d)mesh.Vertices[mesh.Faces[i].C];
                Point3d vertex3 = vertex0 / 2 + vertex1 / 2;
                Point3d vertex4 = vertex0 / 2 + vertex2 / 2;
                Point3d vertex5 = vertex1 / 2 + vertex2 / 2;
                // Only midpoints are projected; corners keep their positions from the previous
                // level. A midpoint shared by two faces is computed from the same two corners in
                // both, giving the same point.
                vertex3 = SurfaceClosestPoint(surface, vertex3);
                vertex4 = SurfaceClosestPoint(surface, vertex4);
                vertex5 = SurfaceClosestPoint(surface, vertex5);
                sortieMesh.Vertices.Add(vertex0);
                sortieMesh.Vertices.Add(vertex1);
                sortieMesh.Vertices.Add(vertex2);
                sortieMesh.Vertices.Add(vertex3);
                sortieMesh.Vertices.Add(vertex4);
                sortieMesh.Vertices.Add(vertex5);
                int len = 6;
                int index0 = i * len + 0;
                int index1 = i * len + 1;
                int index2 = i * len + 2;
                int index3 = i * len + 3;
                int index4 = i * len + 4;
                int index5 = i * len + 5;
                // These are three corner triangles plus a central one, where 3, 4 and 5 are the
                // midpoints of edges 0-1, 0-2 and 1-2.
                sortieMesh.Faces.AddFace(index0, index3, index4);
                sortieMesh.Faces.AddFace(index3, index5, index4);
                sortieMesh.Faces.AddFace(index4, index5, index2);
                sortieMesh.Faces.AddFace(index3, index1, index5);
            }
            // Coincident vertices are merged, ignoring normals and colours, so neighbouring faces
            // share vertex indices again instead of each keeping six of its own.
            sortieMesh.Vertices.CombineIdentical(true, true);
            sortieMesh.Faces.CullDegenerateFaces();
            sortieMesh.RebuildNormals();
            sortieMesh.UnifyNormals();
            return sortieMesh;
        }
    }
}
