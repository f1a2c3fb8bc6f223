using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace ELDEREX
{
    /// <summary>
    /// Mesh Tools
    /// </summary>
    public static partial class MeshTools
    {
        /// <summary>
        /// Region in lst_polylines first polyline is the outer boundary others are holes
        /// </summary>
        /// <param name="lst_polylines"></param>
        /// <returns></returns>
        public static Mesh RegionToMesh(List<Polyline> lst_polylines)
        {
            // Only the first polyline is the patch boundary; every later polyline becomes a hole
            // curve, so an outline with no holes goes to the else branch. An empty list fails on
            // the index below.
            if (lst_polylines.Count > 1)
            {
                List<Curve> holes = new List<Curve>();
                for (int i = 1; i < lst_polylines.Count; i++)
                {
                    holes.Add(lst_polylines[i].ToNurbsCurve());
                }
                var tempMesh = Mesh.CreatePatch(lst_polylines[0], 0.01, null,
                          new List<Curve>(holes), null, null, false, 0);
                // Normals are rebuilt because the patch is returned with whatever normals
                // CreatePatch produced, and callers shade or extrude from them.
                tempMesh.RebuildNormals();
                return tempMesh;
            }
            else
            {
                var tempMesh = Mesh.CreatePatch(lst_polylines[0], 0.01, null,
                          null, null, null, false, 0);
                tempMesh.RebuildNormals();
                return tempMesh;
            }
        }

        /// <summary>
        /// Meshes each region independently, so the output has one mesh per inner list, in the same
        /// order.
        /// </summary>
        public static List<Mesh> RegionToMesh(List<List<Polyline>> lst_lst_polylines)
        {
            List<Mesh> result = new List<Mesh>();
            foreach (var item in lst_lst_polylines)
            {
                result.Add(RegionToMesh(item));
            }
            return result;
        }

        /// <summary>
        /// Thickens each region independently; the output keeps the input order, one mesh per
        /// region.
        /// </summary>
        public static List<Mesh> RegionsToThickenMesh(List<List<Polyline>> lst_lst_polylines, double thickness)
        {
            List<Mesh> result = new List<Mesh>();
            foreach (var item in lst_lst_polylines)
            {
                result.Add(RegionToThickenMesh(item, thickness));
            }
            return result;
        }

        /// <summary>
        /// Region in lst_polylines first polyline is the outer boundary others are holes
        /// </summary>
        /// <param name="lst_polylines"></param>
        /// <returns></returns>
        public static Mesh RegionToThickenMesh(List<Polyline> lst_polylines, double thickness)
        {
            Mesh result = new Mesh();
            Plane plane = Plane.Unset;
            if (lst_polylines != null && lst_polylines.Count > 0)
            {
                // The fit plane of the outer boundary gives the common extrusion direction for the
                // boundary, the holes and both caps, so they all move along the same normal.
                Plane.FitPlaneToPoints(lst_polylines[0], out plane);
                foreach (var item in lst_polylines)
                {
                    // Each polyline is pushed half the thickness each way, so the side walls are
                    // centred on the region. With thickness 2 the walls span from -1 to +1 along
                    // the plane normal.
                    result.Append(ExtrudePolylineBothSide(item, plane.ZAxis, thickness / 2));
                }
            }
            // This runs even when the list is null or empty, so such input throws here rather than
            // returning the empty mesh.
            if (lst_polylines.Count > 1)
            {
                List<Curve> holes = new List<Curve>();
                for (int i = 1; i < lst_polylines.Count; i++)
                {
                    holes.Add(lst_polylines[i].ToNurbsCurve());
                }
                var tempMesh = Mesh.CreatePatch(lst_polylines[0], 0.01, null,
                          new List<Curve>(holes), null, null, false, 0);
                // The duplicate is taken before any move, so both caps start from the same flat
                // patch and differ only in offset and orientation.
                var mirroredMesh = tempMesh.DuplicateMesh();
                tempMesh.Transform(Transform.Translation(-plane.ZAxis * thickness / 2));
                // The lower cap is flipped so its normals point away from the solid; the upper cap
                // keeps the patch orientation. Swapping which copy is flipped would turn both caps
                // inward relative to the walls.
                tempMesh.Flip(true, true, true);
                mirroredMesh.Transform(Transform.Translation(plane.ZAxis * thickness / 2));
                result.Append(tempMesh);
                result.Append(mirroredMesh);
            }
            else
            {
                var tempMesh = Mesh.CreatePatch(lst_polylines[0], 0.01, null,
                          null, null, null, false, 0);
                var mirroredMesh = tempMesh.DuplicateMesh();
                tempMesh.Transform(Transform.Translation(-plane.ZAxis * thickness / 2));
                tempMesh.Flip(true, true, true);
                mirroredMesh.Transform(Transform.Translation(plane.ZAxis * thickness / 2));
                result.Append(tempMesh);
                result.Append(mirroredMesh);
            }

            // Normals are rebuilt once after all appends, so the walls and caps end with normals
            // that match the merged geometry.
            result.RebuildNormals();
            return result;
        }

        /// <summary>
        /// Builds a weighted dual network. For each edge, each adjacent face yields a line between
        /// points pulled from the edge ends towards that face centre. Connection lines then join
        /// the two sides of the edge, or close open edges.
        /// </summary>
        public static Tuple<List<Line>, List<Line>> DualMesh(Mesh mesh, List<double> lst_weights, int type, bool middlePoint, bool addNakedEdge)
        {
            mesh.RebuildNormals();
            double[] weights = new double[mesh.Vertices.Count];
            // An empty weight list gets a single weight of 1, which the caller's list also keeps
            // after return.
            if (lst_weights.Count < 1)
            {
                lst_weights.Add(1);
            }
            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                // Weights are clamped to 0..1, and vertices past the end of the list reuse the
                // last weight. With weights {0.2, 0.8} and four vertices the result is 0.2, 0.8,
                // 0.8, 0.8.
                weights[i] = Math.Max(Math.Min(lst_weights[Math.Min(lst_weights.Count - 1, i)], 1), 0);
            }
            List<Line> dualLines = new List<Line>();
            List<Line> connectionLines = new List<Line>();
            for (int edgeIndex = 0; edgeIndex < mesh.TopologyEdges.Count; edgeIndex++)
            {
                int[] faces = mesh.TopologyEdges.GetConnectedFaces(edgeIndex);
                if (faces != null && faces.Length >= 1)
                {
                    var edgeVertices = mesh.TopologyEdges.GetTopologyVertices(edgeIndex);
                    // Only the first mesh vertex of each topology vertex is used, so the weight of
                    // any other duplicate at that position is ignored.
                    int vertexIndexA = mesh.TopologyVertices.MeshVertexIndices(edgeVertices.I)[0];
                    int vertexIndexB = mesh.TopologyVertices.MeshVertexIndices(edgeVertices.J)[0];
                    Point3d pointA = mesh.Vertices[vertexIndexA];
                    Point3d pointB = mesh.Vertices[vertexIndexB];
                    Point3d center0 = MeshToolsMeasure.GetFaceCenter(mesh, faces[0], type);
                    // A weight of 0 leaves the point on the vertex and 1 moves it to the face
                    // centre; 0.5 puts it halfway.
                    Point3d pointA0 = pointA + (center0 - pointA) * weights[vertexIndexA];
                    Point3d pointB0 = pointB + (center0 - pointB) * weights[vertexIndexB];
                    // The middle points use half the weight along the edge, so a weight of 1
                    // reaches the edge midpoint from either side and a weight of 0 stays on the
                    // vertex.
                    Point3d middleA = pointA + (pointB - pointA) * weights[vertexIndexA] / 2;
                    Point3d middleB = pointB + (pointA - pointB) * weights[vertexIndexB] / 2;
                    dualLines.Add(new Line(pointA0, pointB0));
                    if (faces.Length >= 2)
                    {
                        Point3d center1 = MeshToolsMeasure.GetFaceCenter(mesh, faces[1], type);
                        Point3d pointA1 = pointA + (center1 - pointA) * weights[vertexIndexA];
                        Point3d pointB1 = pointB + (center1 - pointB) * weights[vertexIndexB];
                        dualLines.Add(new Line(pointA1, pointB1));
                        if (middlePoint)
                        {
                            connectionLines.Add(new Line(pointA0, middleA));
                            connectionLines.Add(new Line(pointB0, middleB));
                            connectionLines.Add(new Line(pointA1, middleA));
                            connectionLines.Add(new Line(pointB1, middleB));
                        }
                        else
                        {
                            connectionLines.Add(new Line(pointA0, pointA1));
                            connectionLines.Add(new Line(pointB0, pointB1));
                        }
                    }
                    // The non-short-circuit & evaluates both sides; it only matters that an edge
                    // with one face and addNakedEdge set gets its boundary closed back to the
                    // original vertices.
                    if (faces.Length == 1 & addNakedEdge)
                    {
                        connectionLines.Add(new Line(pointA, middleA));
                        connectionLines.Add(new Line(pointB, middleB));
                        connectionLines.Add(new Line(pointA0, middleA));
                        connectionLines.Add(new Line(pointB0, middleB));
                        connectionLines.Add(new Line(middleB, middleA));
                    }
                }
            }
            return new Tuple<List<Line>, List<Line>>(
                SingletonLicence.Instance.ApplyLicenceToListLines(dualLines, 1),
                SingletonLicence.Instance.ApplyLicenceToListLines(connectionLines, 1));
        }

        /// <summary>
        /// Plain dual: lines join the centres of the two faces of each interior edge. Edges with
        /// three or more faces are skipped.
        /// </summary>
        public static List<Line> DualMesh(Mesh mesh, bool outputEdges, int type)
        {
            List<Line> result = new List<Line>();
            for (int edgeIndex = 0; edgeIndex < mesh.TopologyEdges.Count; edgeIndex++)
            {
                int[] faces = mesh.TopologyEdges.GetConnectedFaces(edgeIndex);
                if (faces != null && faces.Length == 2)
                {
                    result.Add(new Line(MeshToolsMeasure.GetFaceCenter(mesh, faces[0], type), MeshToolsMeasure.GetFaceCenter(mesh, faces[1], type)));
                }
                // With outputEdges set, a naked edge is replaced by a spoke from the face centre
                // to the edge midpoint plus the two halves of the edge, so the dual reaches the
                // outline.
                if ((faces != null && faces.Length == 1) & outputEdges)
                {
                    Line edgeLine = mesh.TopologyEdges.EdgeLine(edgeIndex);
                    result.Add(new Line(MeshToolsMeasure.GetFaceCenter(mesh, faces[0], type), edgeLine.PointAt(0.5)));
                    result.Add(new Line(edgeLine.PointAt(0), edgeLine.PointAt(0.5)));
                    result.Add(new Line(edgeLine.PointAt(0.5), edgeLine.PointAt(1)));
                }
            }
            return result;
        }

        /// <summary>
        /// Returns -1 when the faces share no edge. If they share more than one, the last one found
        /// wins. A face paired with itself returns one of its own edges.
        /// </summary>
        public static int GetTopologyEdgeIndexBetweenFaces(Mesh mesh, int faceIndex1, int FaceIndex2)
        {
            int result = -1;
            foreach (int edgeIndex in mesh.TopologyEdges.GetEdgesForFace(faceIndex1))
            {
                foreach (int faceIndex in mesh.TopologyEdges.GetConnectedFaces(edgeIndex))
                {
                    if (faceIndex == FaceIndex2)
                    {
                        result = edgeIndex;
                    }
                }
            }
            return result;
        }

        public static Tuple<Point3d, double> GetMeshCenterAndVolume(Mesh mesh)
        {
            if (mesh.IsClosed)
            {
                // Quads are split in place, so the caller's mesh is changed. The loop below reads
                // only A, B and C, which would drop half of each quad without the split.
                mesh.Faces.ConvertQuadsToTriangles();
                double volume = 0;
                Point3d center = Point3d.Origin;
                foreach (MeshFace face in mesh.Faces)
                {
                    Vector3d vA = (Point3d)mesh.Vertices[face.A] - Point3d.Origin;
                    Vector3d vB = (Point3d)mesh.Vertices[face.B] - Point3d.Origin;
                    Vector3d vC = (Point3d)mesh.Vertices[face.C] - Point3d.Origin;
                    // Each triangle forms a tetrahedron with the origin. Its centroid is the mean
                    // of four corners, one of them the origin, hence the sum of three divided by
                    // 4.
                    Point3d tetraCenter = new Point3d((vA + vB + vC) / 4);
                    // Signed volume is a·(b×c)/6. It is positive for faces wound outward, so an
                    // inward-wound mesh gives a negative total, but the centroid still comes out
                    // right because the sign cancels.
                    double tetraVolume = vA * Vector3d.CrossProduct(vB, vC) / 6;
                    volume += tetraVolume;
                    center += tetraCenter * tetraVolume;
                }
                Point3d centroid = center / volume;
                // The absolute value is taken only after the division, so the centroid keeps using
                // the signed volume.
                volume = Math.Abs(volume);
                return new Tuple<Point3d, double>(centroid, volume);
            }
            // Open meshes have no enclosed volume, so they get Unset and NaN instead of a number.
            return new Tuple<Point3d, double>(Point3d.Unset, double.NaN);
        }

        public static Plane MeshFacePlane(Mesh mesh, int faceIndex)
        {
            Plane plane = new Plane(mesh.Vertices[mesh.Faces[faceIndex].A], mesh.Vertices[mesh.Faces[faceIndex].B], mesh.Vertices[mesh.Faces[faceIndex].C]);
            // The plane from the first three vertices is flipped to agree with the stored face
            // normal, which must therefore be current.
            if (plane.ZAxis * new Vector3d(mesh.FaceNormals[faceIndex]) < 0)
            {
                plane.Flip();
            }
            double tolerance = 0.001;
            // For faces lying in a vertical plane, the plane is spun about its own normal to line
            // its X axis up with a fixed world axis, so the orientation does not depend on vertex
            // order. The tolerance 0.001 is on the dot product of unit vectors.
            if (Math.Abs(plane.ZAxis * Vector3d.ZAxis) < tolerance)
            {
                double angle = Vector3d.VectorAngle(Vector3d.XAxis, plane.XAxis, plane);
                plane.Rotate(-angle, plane.ZAxis);
            }
            else if (Math.Abs(plane.ZAxis * Vector3d.YAxis) < tolerance)
            {
                double angle = Vector3d.VectorAngle(Vector3d.XAxis, plane.XAxis, plane);
                plane.Rotate(-angle, plane.ZAxis);
            }
            else if (Math.Abs(plane.ZAxis * Vector3d.XAxis) < tolerance)
            {
                double angle = Vector3d.VectorAngle(Vector3d.YAxis, plane.XAxis, plane);
                plane.Rotate(-angle, plane.ZAxis);
            }
            return plane;
        }

        public static bool PointInTriangle(Point3d query_point, Mesh mesh, int faceIndex)
        {
            MeshFace face = mesh.Faces[faceIndex];
            // Equal C and D positions are taken as a triangle face; the check compares
            // coordinates, not indices.
            if (mesh.Vertices[face.C] == mesh.Vertices[face.D])
            {
                return PointInTriangle(query_point, mesh.Vertices[face.A], mesh.Vertices[face.B], mesh.Vertices[face.C]);
            }
            if (!PointInTriangle(query_point, mesh.Vertices[face.A], mesh.Vertices[face.B], mesh.Vertices[face.C]))
            {
                // The second triangle C-D-A covers the other half of a quad. The barycentric test
                // below does not depend on winding.
                return PointInTriangle(query_point, mesh.Vertices[face.C], mesh.Vertices[face.D], mesh.Vertices[face.A]);
            }
            return true;
        }

        /// <summary>
        /// Barycentric test projected onto the triangle's plane: a point off the plane is judged by
        /// its projection. A degenerate triangle gives n·n = 0 and NaN coordinates, so the test
        /// returns false.
        /// </summary>
        public static bool PointInTriangle(Point3d query_point, Point3d triangle_vertex_0, Point3d triangle_vertex_1, Point3d triangle_vertex_2)
        {
            Vector3d u = triangle_vertex_1 - triangle_vertex_0;
            Vector3d v = triangle_vertex_2 - triangle_vertex_0;
            Vector3d n = Vector3d.CrossProduct(u, v);
            Vector3d w = query_point - triangle_vertex_0;
            double gamma = Vector3d.CrossProduct(u, w) * n / (n * n);
            double beta = Vector3d.CrossProduct(w, v) * n / (n * n);
            double alpha = 1 - gamma - beta;
            return 0 <= alpha && alpha <= 1 && 0 <= beta && beta <= 1 && 0 <= gamma && gamma <= 1;
        }

        /// <summary>
        /// Volume-weighted centre of the closed, non-null meshes. The count says how many actually
        /// contributed; it is 0 and the centre is the origin when none did.
        /// </summary>
        public static Tuple<Point3d, double, int> GetCoGandVolume(List<Mesh> meshes)
        {
            double volume = 0;
            Point3d center = Point3d.Origin;
            int count = 0;
            foreach (Mesh mesh in meshes)
            {
                if (mesh != null && mesh.IsClosed)
                {
                    // Inward-facing solids (negative signed volume) are flipped in place so they
                    // report positive volume and do not cancel others in the weighted sum.
                    if (VolumeMassProperties.Compute(mesh, true, false, false, false)?.Volume < 0)
                    {
                        mesh.Flip(true, true, true, true);
                    }
                    VolumeMassProperties properties = VolumeMassProperties.Compute(mesh, true, true, false, false);
                    if (properties != null)
                    {
                        center += properties.Centroid * properties.Volume;
                        volume += properties.Volume;
                        count++;
                    }
                }
            }
            if (volume > 0)
            {
                center *= 1 / volume;
            }
            return new Tuple<Point3d, double, int>(center, volume, count);
        }

        /// <summary>
        /// One quad per pixel with its own four vertices, so neighbouring faces share no vertex and
        /// each face can take a solid colour. Row 0 of the image is placed at the top: y = height -
        /// row - 1.
        /// </summary>
        public static Mesh ImageToMeshColorOnFace(Image image)
        {
            int height = image.Height;
            int width = image.Width;
            Color[] colors = new Color[width * height];
            // The copy to a new Bitmap gives LockBitmap a bitmap it can lock whatever the source
            // Image type.
            LockBitmap lockBitmap = new LockBitmap(new Bitmap(image));
            lockBitmap.LockBits();
            for (int row = 0; row < height; row++)
            {
                for (int col = 0; col < width; col++)
                {
                    colors[col + row * width] = lockBitmap.GetPixel(col, row);
                }
            }
            lockBitmap.UnlockBits();

            Mesh mesh = new Mesh();
            mesh.Vertices.UseDoublePrecisionVertices = true;
            mesh.Vertices.Capacity = height * width * 4;
            mesh.Normals.Capacity = height * width * 4;
            mesh.Faces.Capacity = height * width;
            mesh.FaceNormals.Capacity = height * width;
            Point3d[] vertices = new Point3d[height * width * 4];
            Vector3f[] normals = new Vector3f[height * width * 4];
            MeshFace[] faces = new MeshFace[height * width];
            for (int row = 0; row < height; row++)
            {
                for (int col = 0; col < width; col++)
                {
                    int faceIndex = col + row * width;
                    int vertexIndex = (col + row * width) * 4;
                    vertices[vertexIndex] = new Point3d(col, height - row - 1, 0);
                    vertices[vertexIndex + 1] = new Point3d(col + 1, height - row - 1, 0);
                    vertices[vertexIndex + 2] = new Point3d(col + 1, height - row, 0);
                    vertices[vertexIndex + 3] = new Point3d(col, height - row, 0);
                    normals[vertexIndex] = Vector3f.ZAxis;
                    normals[vertexIndex + 1] = Vector3f.ZAxis;
                    normals[vertexIndex + 2] = Vector3f.ZAxis;
                    normals[vertexIndex + 3] = Vector3f.ZAxis;
                    faces[faceIndex] = new MeshFace(vertexIndex, vertexIndex + 1, vertexIndex + 2, vertexIndex + 3);
                    mesh.FaceNormals.AddFaceNormal(Vector3f.ZAxis);
                }
            }
            mesh.Vertices.UseDoublePrecisionVertices = true;
            mesh.Vertices.AddVertices(vertices);
            mesh.Normals.AddRange(normals);
            mesh.Faces.AddFaces(faces);
            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                // Colours are keyed by face index, which matches the pixel index col + row * width
                // used when filling colors.
                mesh.VertexColors.SetColor(mesh.Faces[i], colors[i]);
            }
            return mesh;
        }

        /// <summary>
        /// The array's first index is the column, so a [3,2] array gives a grid 3 wide and 2 high.
        /// Its row 0 lies at y 0, unlike the image meshes, which flip rows.
        /// </summary>
        public static Mesh IntArrayToMeshColorOnFace(int[,] tab_Indexes, int numberOfIndexes, int seed, bool centerMiddle)
        {
            double offset = 0;
            if (centerMiddle)
            {
                // An offset of 0.5 centres each cell on integer coordinates, so cell (0,0) spans
                // -0.5..0.5.
                offset = 0.5;
            }
            int rows = tab_Indexes.GetLength(1);
            int cols = tab_Indexes.GetLength(0);
            List<Color> palette = ColorTools.RandomSystemColors(numberOfIndexes, seed);
            Color[] colors = new Color[cols * rows];
            for (int row = 0; row < rows; row++)
            {
                for (int col = 0; col < cols; col++)
                {
                    // Indexes above the palette are clamped to its last colour. Negative indexes
                    // are not clamped.
                    colors[col + row * cols] = palette[Math.Min(tab_Indexes[col, row], numberOfIndexes - 1)];
                }
            }

            Mesh mesh = new Mesh();
            mesh.Vertices.UseDoublePrecisionVertices = true;
            mesh.Vertices.Capacity = rows * cols * 4;
            mesh.Normals.Capacity = rows * cols * 4;
            mesh.Faces.Capacity = rows * cols;
            mesh.FaceNormals.Capacity = rows * cols;
            Point3d[] vertices = new Point3d[rows * cols * 4];
            Vector3f[] normals = new Vector3f[rows * cols * 4];
            MeshFace[] faces = new MeshFace[rows * cols];
            for (int row = 0; row < rows; row++)
            {
                for (int col = 0; col < cols; col++)
                {
                    int faceIndex = col + row * cols;
                    int vertexIndex = (col + row * cols) * 4;
                    // Vertices run from top-left clockwise in this method, the reverse of the
                    // image methods, so the face takes them backwards to agree with the +Z normals.
                    vertices[vertexIndex] = new Point3d(col - offset, row + 1 - offset, 0);
                    vertices[vertexIndex + 1] = new Point3d(col + 1 - offset, row + 1 - offset, 0);
                    vertices[vertexIndex + 2] = new Point3d(col + 1 - offset, row - offset, 0);
                    vertices[vertexIndex + 3] = new Point3d(col - offset, row - offset, 0);
                    normals[vertexIndex] = Vector3f.ZAxis;
                    normals[vertexIndex + 1] = Vector3f.ZAxis;
                    normals[vertexIndex + 2] = Vector3f.ZAxis;
                    normals[vertexIndex + 3] = Vector3f.ZAxis;
                    faces[faceIndex] = new MeshFace(vertexIndex + 3, vertexIndex + 2, vertexIndex + 1, vertexIndex);
                    mesh.FaceNormals.AddFaceNormal(Vector3f.ZAxis);
                }
            }
            mesh.Vertices.UseDoublePrecisionVertices = true;
            mesh.Vertices.AddVertices(vertices);
            mesh.Normals.AddRange(normals);
            mesh.Faces.AddFaces(faces);
            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                mesh.VertexColors.SetColor(mesh.Faces[i], colors[i]);
            }
            return mesh;
        }

        public static Mesh ImageToMesh(Image image)
        {
            int height = image.Height;
            int width = image.Width;
            // A one-pixel-wide or one-pixel-high image has no quads between pixel centres, so it
            // falls back to one face per pixel.
            if (height == 1 || width == 1)
            {
                return ImageToMeshColorOnFace(image);
            }
            Color[] colors = new Color[width * height];
            LockBitmap lockBitmap = new LockBitmap(new Bitmap(image));
            lockBitmap.LockBits();
            for (int row = 0; row < height; row++)
            {
                for (int col = 0; col < width; col++)
                {
                    colors[col + row * width] = lockBitmap.GetPixel(col, row);
                }
            }
            lockBitmap.UnlockBits();

            Mesh mesh = new Mesh();
            mesh.Vertices.UseDoublePrecisionVertices = true;
            mesh.Vertices.Capacity = height * width;
            mesh.Normals.Capacity = height * width;
            mesh.Faces.Capacity = (height - 1) * (width - 1);
            mesh.FaceNormals.Capacity = (height - 1) * (width - 1);
            Point3d[] vertices = new Point3d[height * width];
            Vector3f[] normals = new Vector3f[height * width];
            MeshFace[] faces = new MeshFace[(height - 1) * (width - 1)];
            for (int row = 0; row < height; row++)
            {
                for (int col = 0; col < width; col++)
                {
                    // Here pixels are vertices and faces span between pixel centres, so colours
                    // blend across faces and the mesh is one unit smaller per axis than the image.
                    int vertexIndex = col + row * width;
                    vertices[vertexIndex] = new Point3d(col, height - row - 1, 0);
                    normals[vertexIndex] = Vector3f.ZAxis;
                }
            }
            for (int row = 0; row < height - 1; row++)
            {
                for (int col = 0; col < width - 1; col++)
                {
                    int faceIndex = col + row * (width - 1);
                    int vertexIndex = col + row * width;
                    // The four corners go counterclockwise in world space (right, then up one
                    // row), so they agree with the +Z normals.
                    faces[faceIndex] = new MeshFace(vertexIndex + width, vertexIndex + 1 + width, vertexIndex + 1, vertexIndex);
                    mesh.FaceNormals.AddFaceNormal(Vector3f.ZAxis);
                }
            }
            mesh.Vertices.UseDoublePrecisionVertices = true;
            mesh.Vertices.AddVertices(vertices);
            mesh.Normals.AddRange(normals);
            mesh.Faces.AddFaces(faces);
            for (int i = 0; i < colors.Length; i++)
            {
                mesh.VertexColors.SetColor(i, colors[i]);
            }
            return mesh;
        }

        public static Mesh ImageToMeshColorOnFaceOld(Bitmap bitmap)
        {
            int height = bitmap.Height;
            int width = bitmap.Width;
            BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadWrite, bitmap.PixelFormat);
            IntPtr scan0 = bitmapData.Scan0;
            int byteCount = Math.Abs(bitmapData.Stride) * bitmap.Height;
            byte[] bytes = new byte[byteCount];
            Marshal.Copy(scan0, bytes, 0, byteCount);
            Color[] colors = new Color[width * height];
            // The pixel size is worked out from the buffer size, so stride padding can make this
            // neither 3 nor 4. In that case neither branch runs and the colours stay empty
            // (transparent black).
            int bytesPerPixel = byteCount / (width * height);
            if (bytesPerPixel == 4)
            {
                for (int row = 0; row < height; row++)
                {
                    for (int col = 0; col < width; col++)
                    {
                        int colorIndex = col + row * width;
                        int byteIndex = col * 4 + row * Math.Abs(bitmapData.Stride);
                        // The bytes are stored in B, G, R, A order, which is why they are read
                        // back to front.
                        colors[colorIndex] = Color.FromArgb(bytes[byteIndex + 3], bytes[byteIndex + 2], bytes[byteIndex + 1], bytes[byteIndex]);
                    }
                }
            }
            if (bytesPerPixel == 3)
            {
                for (int row = 0; row < height; row++)
                {
                    for (int col = 0; col < width; col++)
                    {
                        int colorIndex = col + row * width;
                        int byteIndex = col * 3 + row * Math.Abs(bitmapData.Stride);
                        colors[colorIndex] = Color.FromArgb(bytes[byteIndex + 2], bytes[byteIndex + 1], bytes[byteIndex]);
                    }
                }
            }
            Marshal.Copy(bytes, 0, scan0, byteCount);
            bitmap.UnlockBits(bitmapData);
            // The bitmap passed in is disposed here, so the caller must not use it after this
            // call.
            bitmap.Dispose();

            Mesh mesh = new Mesh();
            mesh.Vertices.UseDoublePrecisionVertices = true;
            mesh.Vertices.Capacity = height * width * 4;
            mesh.Normals.Capacity = height * width * 4;
            mesh.Faces.Capacity = height * width;
            mesh.FaceNormals.Capacity = height * width;
            Point3d[] vertices = new Point3d[height * width * 4];
            Vector3f[] normals = new Vector3f[height * width * 4];
            MeshFace[] faces = new MeshFace[height * width];
            for (int row = 0; row < height; row++)
            {
                for (int col = 0; col < width; col++)
                {
                    int faceIndex = col + row * width;
                    int vertexIndex = (col + row * width) * 4;
                    vertices[vertexIndex] = new Point3d(col, height - row - 1, 0);
                    vertices[vertexIndex + 1] = new Point3d(col + 1, height - row - 1, 0);
                    vertices[vertexIndex + 2] = new Point3d(col + 1, height - row, 0);
                    vertices[vertexIndex + 3] = new Point3d(col, height - row, 0);
                    normals[vertexIndex] = Vector3f.ZAxis;
                    normals[vertexIndex + 1] = Vector3f.ZAxis;
                    normals[vertexIndex + 2] = Vector3f.ZAxis;
                    normals[vertexIndex + 3] = Vector3f.ZAxis;
                    faces[faceIndex] = new MeshFace(vertexIndex, vertexIndex + 1, vertexIndex + 2, vertexIndex + 3);
                    mesh.FaceNormals.AddFaceNormal(Vector3f.ZAxis);
                }
            }
            mesh.Vertices.UseDoublePrecisionVertices = true;
            mesh.Vertices.AddVertices(vertices);
            mesh.Normals.AddRange(normals);
            mesh.Faces.AddFaces(faces);
            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                mesh.VertexColors.SetColor(mesh.Faces[i], colors[i]);
            }
            return mesh;
        }
    }
}
