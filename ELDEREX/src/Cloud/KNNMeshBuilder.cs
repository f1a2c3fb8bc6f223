using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELDEREX.Cloud
{
    /// <summary>
    /// Builds a mesh from a weighted oriented point cloud using a K-Nearest Neighbors approach.
    /// </summary>
    public class KNNMeshBuilder
    {
        /// <summary>
        /// Every point becomes a vertex. Faces are fans of triangles between each point and pairs
        /// drawn from its nearest neighbours whose normals agree.
        /// </summary>
        public static Mesh BuildMeshKNN(List<WeightedPointOriented> points, int kNeighbors = 8, double normalThreshold = 0.5)
        {
            Mesh mesh = new Mesh();
            // With fewer than three points no triangle can exist, so an empty mesh is returned.
            if (points == null || points.Count < 3) return mesh;

            // 1. Initial setup: Add all vertices
            foreach (var p in points)
            {
                mesh.Vertices.Add(p.Position);
                mesh.Normals.Add(p.Normal);
            }

            // 2. Build R-Tree for fast spatial lookups
            RTree rtree = new RTree();
            for (int i = 0; i < points.Count; i++)
            {
                rtree.Insert(points[i].Position, i);
            }

            HashSet<string> edgeRegistry = new HashSet<string>();

            // 3. Iterative construction
            for (int i = 0; i < points.Count; i++)
            {
                var current = points[i];
                
                // Neighbor search with a growing radius
                double searchRadius = 1.0;
                List<int> neighbors = new List<int>();

                // The search box doubles from 1.0 and stops below 100.0, so neighbours farther
                // than that are never found and sparse clouds may get fewer than kNeighbors.
                while (neighbors.Count < kNeighbors && searchRadius < 100.0)
                {
                    neighbors.Clear();
                    var bbox = new BoundingBox(
                        current.Position - new Vector3d(searchRadius, searchRadius, searchRadius),
                        current.Position + new Vector3d(searchRadius, searchRadius, searchRadius));

                    rtree.Search(bbox, (sender, args) => {
                        if (args.Id != i) neighbors.Add(args.Id);
                    });
                    searchRadius *= 2.0;
                }

                // Sort by distance and filter by normals
                var validNeighbors = neighbors
                    .OrderBy(idx => current.Position.DistanceToSquared(points[idx].Position))
                    .Take(kNeighbors)
                    .Where(idx => (current.Normal * points[idx].Normal) >= normalThreshold)
                    .ToList();

                // 4. Topology generation (Fan Triangulation)
                for (int j = 0; j < validNeighbors.Count; j++)
                {
                    for (int k = j + 1; k < validNeighbors.Count; k++)
                    {
                        int n1 = validNeighbors[j];
                        int n2 = validNeighbors[k];

                        int[] triIndices = { i, n1, n2 };
                        Array.Sort(triIndices);
                        // Sorting the three indices makes the key the same for the same triangle
                        // no matter which point proposes it, so each triangle is added only once.
                        string key = $"{triIndices[0]}-{triIndices[1]}-{triIndices[2]}";

                        if (!edgeRegistry.Contains(key))
                        {
                            // Orientation check: Ensure CCW winding based on the center normal
                            Vector3d v1 = points[n1].Position - current.Position;
                            Vector3d v2 = points[n2].Position - current.Position;
                            
                            // If (v1 x v2) dot Normal < 0, the triangle is CW relative to the outward normal
                            if (Vector3d.CrossProduct(v1, v2) * current.Normal >= 0)
                            {
                                mesh.Faces.AddFace(i, n1, n2);
                            }
                            else
                            {
                                mesh.Faces.AddFace(i, n2, n1);
                            }
                            edgeRegistry.Add(key);
                        }
                    }
                }
            }

            // Compact and CullDegenerateFaces tidy up collinear triangles and points that received
            // no faces.
            mesh.Compact();
            mesh.Faces.CullDegenerateFaces();
            return mesh;
        }
    }
}
