/*
 * Splits a closed polyline, read in the XY plane, into triangle pieces. The input is closed if
 * needed and turned counterclockwise, then cut into index triangles by ear clipping. Triangles
 * that share an edge are linked in an adjacency list. Pairs whose joined outline stays convex are
 * merged repeatedly, and the adjacency indices are rewritten after each removal. Each remaining
 * entry is returned as a closed three-point curve built from its first three indices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Rhino.Geometry;
namespace Nautilus
{
    public static class PolygonPartition
    {
        public static List<PolylineCurve> ConvexPartition(PolylineCurve polygonCurve, double tolerance = 1e-6)
        {
            // A closed triangle needs four points because the start is repeated, so anything
            // shorter, or a curve that is not a polyline, gives an empty list.
            if (!polygonCurve.TryGetPolyline(out var p) || p.Count < 4)
                return new List<PolylineCurve>();

            var points = new List<Point3d>(p);

            // Later steps expect the last point to repeat the first and skip it as a duplicate, so
            // an open input is closed here.
            if (!points[0].EpsilonEquals(points[points.Count-1],tolerance))
            {
                points.Add(points[0]);
            }

            // Shoelace sum, twice the signed XY area. For the square (0,0),(1,0),(1,1),(0,1),(0,0)
            // the terms are 0+1+1+0 = 2, which is positive, so it is counterclockwise; the
            // convexity tests below need that orientation.
            double area2 = 0;
            for (int k = 0; k < points.Count - 1; k++)
                area2 += points[k].X * points[k + 1].Y - points[k + 1].X * points[k].Y;
            if (area2 < 0) points.Reverse();

            // Step 1: Triangulate the polygon using ear clipping
            var triangles = TriangulatePolygon(points, tolerance);

            // Step 2: Build adjacency between triangles
            var adjacency = BuildAdjacency(triangles);

            // Step 3: Merge triangles recursively while convexity is maintained
            bool mergedSomething = true;
            // Passes repeat until a full pass merges nothing.
            while (mergedSomething)
            {
                mergedSomething = false;
                for (int i = triangles.Count - 1; i >= 0; i--)
                {
                    for (int j = adjacency[i].Count - 1; j >= 0; j--)
                    {
                        int tri2 = adjacency[i].ToList()[j];
                        // Only the higher-indexed partner is merged, so removing it never shifts
                        // index i.
                        if (tri2 <= i) continue; // avoid double merges

                        if (CanMergeTriangles(triangles[i], triangles[tri2], points))
                        {
                            int[] merged = MergeTriangles(triangles[i], triangles[tri2]);
                            // The merge result takes slot i, and the partner's slot is removed,
                            // which shifts every later triangle down by one.
                            triangles[i] = merged;
                            triangles.RemoveAt(tri2);

                            // Update adjacency
                            adjacency[i].Remove(tri2);
                            // Neighbours of the removed triangle are relinked to i, without
                            // letting i list itself.
                            foreach (var neighbor in adjacency[tri2])
                            {
                                if (neighbor != i) adjacency[i].Add(neighbor);
                                adjacency[neighbor].Remove(tri2);
                                if (neighbor != i) adjacency[neighbor].Add(i);
                            }
                            adjacency.RemoveAt(tri2);
                            // Stored indices above the removed one are decremented to match the
                            // shifted list; after removing 3, a neighbour 5 becomes 4.
                            for (int s = 0; s < adjacency.Count; s++)
                                adjacency[s] = new HashSet<int>(adjacency[s].Select(x => x > tri2 ? x - 1 : x));

                            mergedSomething = true;
                        }
                    }
                }
            }

            // Step 4: Convert back to PolylineCurves
            var result = new List<PolylineCurve>();
            foreach (var t in triangles)
            {
                Polyline triPoly = new Polyline(new[] { points[t[0]], points[t[1]], points[t[2]], points[t[0]] });
                result.Add(triPoly.ToPolylineCurve());
            }

            return result;
        }

        // --- helper functions ---

        private static List<int[]> TriangulatePolygon(List<Point3d> points, double tol)
        {
            // Ear clipping over vertex indices: each pass cuts the first ear found, records (prev,
            // curr, next) and drops curr, so n vertices give n-2 triangles.
            var tris = new List<int[]>();
            var indices = new List<int>();
            // Stops before the last point, which repeats the first.
            for (int i = 0; i < points.Count-1; i++)
            {

                indices.Add(i);
            }

            while (indices.Count > 3)
            {
                bool earFound = false;
                for (int i = 0; i < indices.Count; i++)
                {
                    // The modulo wraps around, so the first and last remaining vertices are
                    // neighbours.
                    int prev = indices[(i + indices.Count - 1) % indices.Count];
                    int curr = indices[i];
                    int next = indices[(i + 1) % indices.Count];

                    if (IsEar(prev, curr, next, points, indices, tol))
                    {
                        tris.Add(new[] { prev, curr, next });
                        indices.RemoveAt(i);
                        earFound = true;
                        break;
                    }
                }
                if (!earFound) throw new Exception("Triangulation failed - polygon may be self-intersecting.");
            }

            // Once three indices remain, they form the final triangle.
            tris.Add(new[] { indices[0], indices[1], indices[2] });
            return tris;
        }

        /// <summary>
        /// A corner is an ear only if it turns left, so a zero cross product (collinear points)
        /// fails, and no other remaining vertex lies inside or on the triangle. The containment
        /// test uses a fixed 1e-8 instead of tol.
        /// </summary>
        private static bool IsEar(int i, int j, int k, List<Point3d> pts, List<int> indices, double tol)
        {
            Point3d a = pts[i], b = pts[j], c = pts[k];
            if (Vector3d.CrossProduct(b - a, c - b).Z <= 0)
                return false;

            foreach (var idx in indices)
            {
                if (idx != i && idx != j && idx != k)
                {
                    var containment = PointInTriangle(pts[idx], a, b, c, 1e-8);
                    if (containment == TriangleContainment.Inside || containment == TriangleContainment.Boundary)
                        return false;
                }
            }

            return true;
        }

        private static List<HashSet<int>> BuildAdjacency(List<int[]> tris)
        {
            var adj = new List<HashSet<int>>();
            for (int i = 0; i < tris.Count; i++) adj.Add(new HashSet<int>());

            // Every pair is compared once, and links are added in both directions.
            for (int i = 0; i < tris.Count; i++)
            {
                for (int j = i + 1; j < tris.Count; j++)
                {
                    if (ShareEdge(tris[i], tris[j]))
                    {
                        adj[i].Add(j);
                        adj[j].Add(i);
                    }
                }
            }
            return adj;
        }

        /// <summary>
        /// Two shared indices mean a common edge, provided no triangle repeats an index.
        /// </summary>
        private static bool ShareEdge(int[] t1, int[] t2)
        {
            int shared = 0;
            foreach (var a in t1)
                foreach (var b in t2)
                    if (a == b) shared++;
            return shared == 2;
        }

        private static bool CanMergeTriangles(int[] t1, int[] t2, List<Point3d> points)
        {
            var unique = new HashSet<int>(t1);
            unique.UnionWith(t2);

            // Form merged polygon boundary
            var merged = new List<Point3d>();
            // Walks t1 and inserts t2's opposite vertex after the shared edge. For t1 {0,1,2} and
            // t2 {0,2,3}, edge 2-0 is shared, so the outline is 0,1,2,3.
            for (int s = 0; s < 3; s++)
            {
                merged.Add(points[t1[s]]);
                int x = t1[s], y = t1[(s + 1) % 3];
                if (Array.IndexOf(t2, x) >= 0 && Array.IndexOf(t2, y) >= 0)
                    foreach (var idx in t2)
                        if (idx != x && idx != y) merged.Add(points[idx]);
            }

            if (unique.Count > 6) return false; // too many vertices → not likely convex

            // Check convexity of merged boundary
            int n = merged.Count;
            // Every corner must turn strictly left; a straight corner counts as not convex.
            for (int k = 0; k < n; k++)
            {
                var a = merged[(k + n - 1) % n];
                var b = merged[k];
                var c = merged[(k + 1) % n];
                if (Vector3d.CrossProduct(b - a, c - b).Z <= 0)
                    return false;
            }

            return true;
        }

        private static int[] MergeTriangles(int[] t1, int[] t2)
        {
            return t1;
        }
        /// <summary>
        /// Barycentric test with 3D dot products: u weights c-a and v weights b-a. For a(0,0),
        /// b(1,0), c(0,1) and p(0.25,0.25): denom=1, u=v=0.25 and u+v=0.5, so the result is Inside.
        /// </summary>
        public static TriangleContainment PointInTriangle(Point3d p, Point3d a, Point3d b, Point3d c, double tolerance = 1e-8)
        {
            Vector3d v0 = c - a;
            Vector3d v1 = b - a;
            Vector3d v2 = p - a;

            double dot00 = v0 * v0;
            double dot01 = v0 * v1;
            double dot02 = v0 * v2;
            double dot11 = v1 * v1;
            double dot12 = v1 * v2;
            // Compute barycentric denominator
            double denom = dot00 * dot11 - dot01 * dot01;
            // A near-zero denominator means a collinear or collapsed triangle. Reporting Boundary
            // makes IsEar reject it.
            if (Math.Abs(denom) < tolerance)
                return TriangleContainment.Boundary; // Degenerate triangle

            denom = 1.0 / denom;
            double u = (dot11 * dot02 - dot01 * dot12) * denom;
            double v = (dot00 * dot12 - dot01 * dot02) * denom;

            // Check containment
            if (u >= -tolerance && v >= -tolerance && (u + v) <= 1.0 + tolerance)
            {
                // Inside means farther than tolerance from all three edges; a point on a vertex,
                // such as p=a giving u=v=0, is Boundary.
                if (u > tolerance && v > tolerance && (u + v) < 1.0 - tolerance)
                    return TriangleContainment.Inside;
                else
                    return TriangleContainment.Boundary;
            }

            return TriangleContainment.Outside;
        }
        
    }
}
