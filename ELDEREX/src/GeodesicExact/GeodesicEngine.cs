/*
 * Builds an indexed triangle-mesh graph from a Rhino mesh, along with an interval type and a heap
 * that orders work by distance. Vertices, edges and faces refer to one another by integer indices
 * into the three lists of GeodesicMesh. The constructor culls unused vertices and copies them. It
 * then walks the triangular faces once, creating each edge the first time its vertex pair appears
 * and recording the second face when the pair repeats. A final pass reads each face's neighbours
 * off its edges. GeodesicInterval orders itself by its smallest reachable distance, so MinHeap
 * pops the nearest interval first.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace ELDEREX.GeodesicExact
{
    public class SurfacePoint
    {
        public PointType Type;
        public int Index;
        public Point3d XYZ;

        public SurfacePoint()
        {
            // The default constructor yields vertex 0 at the world origin.
            Type = PointType.Vertex;
            Index = 0;
            XYZ = new Point3d(0, 0, 0);
        }

        public SurfacePoint(Point3d xyz, PointType type, int index)
        {
            XYZ = xyz;
            Type = type;
            Index = index;
        }
    }

    public class GeodesicVertex
    {
        public int Id;
        public Point3d Coordinates;
        public List<int> Neighbors = new List<int>();
        public List<int> Faces = new List<int>();
        public List<int> Edges = new List<int>();
        /// <summary>
        /// Starts at double.MaxValue so that any finite distance found compares smaller.
        /// </summary>
        public double Distance = double.MaxValue;
        public bool Saturated = false;
    }

    public class GeodesicEdge
    {
        public int Id;
        public int V0, V1;
        /// <summary>
        /// -1 means there is no face on that side; an edge touched by only one triangle keeps F1 =
        /// -1, which marks it as a boundary edge.
        /// </summary>
        public int F0 = -1, F1 = -1;
        public int AdjacentFacesCount = 0;
        public double Length;
        public List<GeodesicInterval> Intervals = new List<GeodesicInterval>();
    }

    public class GeodesicFace
    {
        public int Id;
        /// <summary>
        /// V, AdjacentFaces and Edges are parallel by slot k: Edges[k] runs from V[k] to
        /// V[(k+1)%3], and AdjacentFaces[k] is the face across that edge, or -1.
        /// </summary>
        public int[] V = new int[3];
        public int[] AdjacentFaces = new int[3];
        public int[] Edges = new int[3];
        public Vector3d Normal;
    }

    public class GeodesicInterval : IComparable<GeodesicInterval>
    {
        public double Start;
        public double Stop;
        public double Dist0;
        public double Dist1;
        public double RS;
        public int SourceIndex;
        public int FaceIndex;
        public int EdgeIndex;

        /// <summary>
        /// The heap key: the smaller of the two end distances plus RS. Example: Dist0 = 2, Dist1 =
        /// 3.5 and RS = 1 give 3.
        /// </summary>
        public double MinDistance => Math.Min(Dist0, Dist1) + RS;

        public int CompareTo(GeodesicInterval other)
        {
            // A non-null interval sorts after null.
            if (other == null) return 1;
            return MinDistance.CompareTo(other.MinDistance);
        }
    }

    /// <summary>
    /// Binary min-heap in a flat list: the children of slot i sit at 2i+1 and 2i+2, its parent sits
    /// at (i-1)/2, and slot 0 always holds a smallest item.
    /// </summary>
    public class MinHeap<T> where T : IComparable<T>
    {
        private List<T> data = new List<T>();

        public int Count => data.Count;

        public void Push(T item)
        {
            data.Add(item);
            // Sift up: the new item swaps with its parent while it is strictly smaller, and an
            // equal key stops the climb.
            int i = data.Count - 1;
            while (i > 0)
            {
                int p = (i - 1) / 2;
                if (data[i].CompareTo(data[p]) >= 0) break;

                T temp = data[i];
                data[i] = data[p];
                data[p] = temp;
                i = p;
            }
        }

        /// <summary>
        /// Requires a non-empty heap; on an empty one, data[0] throws. The last item is moved to
        /// the root and sifted down. With one item, lastIdx becomes -1 after the removal, so the
        /// loop exits at once and that item is returned.
        /// </summary>
        public T Pop()
        {
            int lastIdx = data.Count - 1;
            T front = data[0];

            data[0] = data[lastIdx];
            data.RemoveAt(lastIdx);

            lastIdx--;
            int current = 0;

            while (true)
            {
                int left = current * 2 + 1;
                if (left > lastIdx) break;

                int right = left + 1;
                // Picks the smaller child; the right child counts only when it exists.
                if (right <= lastIdx && data[right].CompareTo(data[left]) < 0)
                {
                    left = right;
                }

                // Stops once the moved item is no larger than its smaller child.
                if (data[current].CompareTo(data[left]) <= 0) break;

                T temp = data[current];
                data[current] = data[left];
                data[left] = temp;

                current = left;
            }

            return front;
        }

        public void Clear() => data.Clear();
    }

    public class GeodesicMesh
    {
        public List<GeodesicVertex> Vertices = new List<GeodesicVertex>();
        public List<GeodesicEdge> Edges = new List<GeodesicEdge>();
        public List<GeodesicFace> Faces = new List<GeodesicFace>();

        /// <summary>
        /// A null mesh leaves all three lists empty.
        /// </summary>
        public GeodesicMesh(Mesh mesh)
        {
            if (mesh == null) return;

            // Culling compacts the vertex indices before copying, so Vertices[i] lines up with
            // mesh.Vertices[i] and with the face indices read below. Face normals are computed so
            // that FaceNormals[i] can be read.
            mesh.Vertices.CullUnused();
            mesh.Normals.ComputeNormals();
            mesh.FaceNormals.ComputeFaceNormals();

            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                var v = new GeodesicVertex { Id = i, Coordinates = new Point3d(mesh.Vertices[i]) };
                Vertices.Add(v);
            }

            Dictionary<long, int> edgeDict = new Dictionary<long, int>();

            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                var f = mesh.Faces[i];
                // Quads are skipped, so when a mesh has any, a face's Id (its mesh face index) no
                // longer equals its position in Faces.
                if (!f.IsTriangle) continue;

                GeodesicFace face = new GeodesicFace { Id = i, V = new int[3] { f.A, f.B, f.C }, Normal = mesh.FaceNormals[i] };
                int[] vIndices = new int[3] { f.A, f.B, f.C };

                for (int k = 0; k < 3; k++)
                {
                    int u = vIndices[k];
                    int v = vIndices[(k + 1) % 3];
                    // Order-independent key with the smaller index in the high 32 bits and the
                    // larger in the low. Example: pairs 5-3 and 3-5 both give (3 << 32) | 5.
                    long key = u < v ? (((long)u) << 32) | (uint)v : (((long)v) << 32) | (uint)u;

                    if (!edgeDict.TryGetValue(key, out int edgeIdx))
                    {
                        // V0 is always the smaller vertex index, and the first face to touch the
                        // edge becomes F0.
                        var e = new GeodesicEdge { Id = Edges.Count, V0 = u < v ? u : v, V1 = u < v ? v : u };
                        e.Length = Vertices[e.V0].Coordinates.DistanceTo(Vertices[e.V1].Coordinates);
                        e.F0 = i;
                        e.AdjacentFacesCount = 1;
                        edgeIdx = Edges.Count;
                        Edges.Add(e);
                        edgeDict.Add(key, edgeIdx);
                        Vertices[u].Edges.Add(edgeIdx);
                        Vertices[v].Edges.Add(edgeIdx);
                    }
                    else
                    {
                        var e = Edges[edgeIdx];
                        // The second visit to the same vertex pair records the other triangle.
                        e.F1 = i;
                        e.AdjacentFacesCount = 2;
                    }
                    face.Edges[k] = edgeIdx;
                }

                for (int k = 0; k < 3; k++)
                {
                    int currentVertexIndex = vIndices[k];
                    int nextVertexIndex = vIndices[(k + 1) % 3];
                    int oppositeVertexIndex = vIndices[(k + 2) % 3];

                    // Each face is added to all three of its corners, and each corner's Neighbors
                    // gets the two other corners. The Contains checks keep each neighbour only
                    // once.
                    Vertices[currentVertexIndex].Faces.Add(i);

                    if (!Vertices[currentVertexIndex].Neighbors.Contains(nextVertexIndex))
                        Vertices[currentVertexIndex].Neighbors.Add(nextVertexIndex);

                    if (!Vertices[currentVertexIndex].Neighbors.Contains(oppositeVertexIndex))
                        Vertices[currentVertexIndex].Neighbors.Add(oppositeVertexIndex);
                }

                Faces.Add(face);
            }

            for (int i = 0; i < Faces.Count; i++)
            {
                var face = Faces[i];
                for (int j = 0; j < 3; j++)
                {
                    var edge = Edges[face.Edges[j]];
                    // Finds the face across edge j by comparing against Id, giving -1 when the
                    // edge has only one face. This runs after all faces exist, so every F1 is
                    // final.
                    face.AdjacentFaces[j] = edge.F0 == face.Id ? edge.F1 : edge.F0;
                }
            }
        }

        public List<Point3d> GetPoints()
        {
            List<Point3d> points = new List<Point3d>();
            // Points come out in Vertices order, so index i matches vertex Id i.
            foreach (var v in Vertices) points.Add(v.Coordinates);
            return points;
        }

        public List<Line> GetEdges()
        {
            List<Line> lines = new List<Line>();
            foreach (var e in Edges)
                lines.Add(new Line(Vertices[e.V0].Coordinates, Vertices[e.V1].Coordinates));
            return lines;
        }
    }
}
