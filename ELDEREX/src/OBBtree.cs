/*
 * Builds a binary hierarchy of oriented bounding boxes over the faces of a private copy of a mesh.
 * Each node gets a PCA-based box around the vertices of its faces. Faces are then split at the
 * median projection of their centroids onto that box's longest axis, recursing until a node has at
 * most 8 faces or the depth passes 12. AddToDocument walks the finished tree and adds every node's
 * box to a Rhino document as a mesh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using Rhino.Render;

namespace ELDEREX
{
    /// <summary>
    /// Every node keeps its full list of face indices, not only leaves. IsLeaf means both children
    /// are null.
    /// </summary>
    public class OBBNode
    {
        public Box OBB { get; set; }
        public List<int> TriangleIndices { get; set; }
        public OBBNode Left { get; set; }
        public OBBNode Right { get; set; }

        public bool IsLeaf => Left == null && Right == null;

        public OBBNode(Box obb, List<int> triIndices)
        {
            OBB = obb;
            TriangleIndices = triIndices;
        }
    }
    public class OBBTree
    {
        private Mesh _mesh;
        private OBBNode _root;

        public OBBNode Root => _root;

        public OBBTree(Mesh mesh)
        {
            // Works on a duplicate, so edits to the caller's mesh after construction do not affect
            // the tree.
            _mesh = mesh.DuplicateMesh();
            Build();
        }

        private void Build()
        {
            var allIndices = Enumerable.Range(0, _mesh.Faces.Count).ToList();
            _root = BuildRecursive(allIndices, 0);
        }

        private OBBNode BuildRecursive(List<int> triIndices, int depth)
        {
            // An empty list yields a null child. A mesh with no faces therefore leaves the root
            // null.
            if (triIndices.Count == 0)
                return null;

            // Stop if few triangles or depth too high
            if (triIndices.Count <= 8 || depth > 12)
                return new OBBNode(ComputeOBBForTriangles(triIndices), triIndices);

            // Compute OBB for current set
            var obb = ComputeOBBForTriangles(triIndices);

            // Split triangles by longest axis of OBB
            int axis = GetLongestAxis(obb);
            // Depth 13 is the deepest possible level, because any node deeper than 12 becomes a
            // leaf regardless of its face count.
            var (leftIndices, rightIndices) = SplitTriangles(triIndices, obb, axis);

            // Internal nodes also keep triIndices, so each face index appears in every node along
            // its path from the root.
            return new OBBNode(obb, triIndices)
            {
                Left = BuildRecursive(leftIndices, depth + 1),
                Right = BuildRecursive(rightIndices, depth + 1)
            };
        }

        private Box ComputeOBBForTriangles(List<int> triIndices)
        {
            // Gather all vertices of triangles
            var pts = new List<Point3d>();
            foreach (int i in triIndices)
            {
                var face = _mesh.Faces[i];
                // Quad faces also contribute their fourth corner.
                if (face.IsQuad) pts.Add(_mesh.Vertices[face.D]);
                pts.Add(_mesh.Vertices[face.A]);
                pts.Add(_mesh.Vertices[face.B]);
                pts.Add(_mesh.Vertices[face.C]);
            }

            if (pts.Count == 0)
                return Box.Empty;

            // Use the PCA-based OBB computation
            return PCATools.ComputeOBBFromPoints(pts);
        }

        private int GetLongestAxis(Box box)
        {
            var dims = new double[]
            {
                box.X.Length,
                box.Y.Length,
                box.Z.Length
            };

            // Ties go to the lower axis index, so X wins over Y and Y over Z.
            if (dims[0] >= dims[1] && dims[0] >= dims[2]) return 0;
            else if (dims[1] >= dims[2]) return 1;
            else return 2;
        }

        private (List<int> left, List<int> right) SplitTriangles(List<int> triIndices, Box obb, int axis)
        {
            // Compute triangle centroids and project on chosen axis
            var centroidsProj = new List<(int idx, double proj)>();
            Vector3d axisVec = axis switch
            {
                0 => obb.Plane.XAxis,
                1 => obb.Plane.YAxis,
                _ => obb.Plane.ZAxis
            };

            foreach (int i in triIndices)
            {
                var face = _mesh.Faces[i];
                // The centroid uses only corners A, B and C, so a quad's fourth corner affects the
                // box but not the split.
                Point3d centroid = ((Point3d)_mesh.Vertices[face.A] + (Point3d)_mesh.Vertices[face.B] + (Point3d)_mesh.Vertices[face.C]) / 3.0;
                // Vector3d.Multiply of two vectors is their dot product: the centroid's signed
                // offset from the box centre along the axis.
                double proj = Rhino.Geometry.Vector3d.Multiply(centroid - obb.Center, axisVec);
                centroidsProj.Add((i, proj));
            }

            // Sort by projection
            var sorted = centroidsProj.OrderBy(t => t.proj).ToList();
            // The median is the element at Count / 2. E.g. with 10 faces it is the sixth smallest,
            // and `<=` puts it plus any ties on the left, giving 6 left and 4 right.
            double medianValue = sorted.ElementAt(sorted.Count / 2).proj;

            // Split
            var left = new List<int>();
            var right = new List<int>();
            foreach (var (idx, proj) in centroidsProj)
            {
                if (proj <= medianValue)
                    left.Add(idx);
                else
                    right.Add(idx);
            }

            // When all projections are equal every face lands on the left. The list is then cut by
            // position instead, e.g. 9 faces into 4 and 5. Nodes reaching here have more than 8
            // faces, so both halves are non-empty.
            if (left.Count == 0 || right.Count == 0)
            {
                left = triIndices.Take(triIndices.Count / 2).ToList();
                right = triIndices.Skip(triIndices.Count / 2).ToList();
            }

            return (left, right);
        }

        // --- Debug export ---

        public void AddToDocument(RhinoDoc doc, double scale = 1.0)
        {
            AddNodeToDocument(_root, doc, scale);
        }

        private void AddNodeToDocument(OBBNode node, RhinoDoc doc, double scale)
        {
            if (node == null) return;

            // Each node's box becomes a mesh with two divisions per direction. A null result is
            // skipped, but the children are still visited.
            var mesh = Rhino.Geometry.Mesh.CreateFromBox(node.OBB, 2, 2, 2);
            if (mesh != null)
                doc.Objects.AddMesh(mesh);

            AddNodeToDocument(node.Left, doc, scale * 0.95);
            AddNodeToDocument(node.Right, doc, scale * 0.95);
        }
    }
}
