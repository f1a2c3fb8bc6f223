/*
 * Computes geodesic distances over a GeodesicMesh from source vertices or face points by
 * propagating intervals along edges. Sources seed intervals on their edges into a min-heap. Each
 * popped interval updates the distances of the edge endpoints it covers, then unfolds every
 * neighbouring face into 2D and pushes new intervals onto that face's other two edges, unless an
 * existing interval dominates them. Vertex Distance values, edge interval lists and the heap are
 * all held on the mesh or the instance, and they persist between calls.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace ELDEREX.GeodesicExact
{
    /// <summary>
    /// Implements the "Exact Geodesics on Triangular Meshes" algorithm.
    /// </summary>
    public class GeodesicAlgorithmExact
    {
        private GeodesicMesh _mesh;
        private MinHeap<GeodesicInterval> _pQueue;

        public GeodesicAlgorithmExact(GeodesicMesh mesh)
        {
            _mesh = mesh;
            _pQueue = new MinHeap<GeodesicInterval>();
        }

        public List<Point3d> GetPoints() { return _mesh.GetPoints(); }
        public List<Line> GetEdges() { return _mesh.GetEdges(); }

        /// <summary>
        /// Propagates geodesic distance from source points.
        /// </summary>
        public void Propagate(List<SurfacePoint> sourcePoints, ref double[] distances)
        {
            foreach (var source in sourcePoints)
            {
                // A vertex source gets distance 0 and one interval per incident edge, with 0 at
                // its own end and the edge length at the other. For an edge of length 3 that
                // touches the source at V1, this gives Dist0 = 3 and Dist1 = 0.
                if (source.Type == PointType.Vertex)
                {
                    distances[source.Index] = 0.0;
                    _mesh.Vertices[source.Index].Distance = 0.0;
                    var v = _mesh.Vertices[source.Index];
                    foreach (int edgeIdx in v.Edges)
                    {
                        GeodesicEdge edge = _mesh.Edges[edgeIdx];
                        GeodesicInterval interval = new GeodesicInterval
                        {
                            Start = 0.0, Stop = edge.Length, Dist0 = (edge.V0 == source.Index ? 0 : edge.Length),
                            Dist1 = (edge.V1 == source.Index ? 0 : edge.Length), RS = 0.0,
                            SourceIndex = source.Index, EdgeIndex = edgeIdx, FaceIndex = -1
                        };
                        edge.Intervals.Add(interval);
                        _pQueue.Push(interval);
                    }
                }
                else if (source.Type == PointType.Face)
                {
                    var face = _mesh.Faces[source.Index];
                    for (int i = 0; i < 3; i++)
                    {
                        int edgeIdx = face.Edges[i];
                        GeodesicEdge edge = _mesh.Edges[edgeIdx];
                        // For a point inside a face, the end distances are straight-line distances
                        // to the edge vertices, which equal surface distances within a flat
                        // triangle; SourceIndex is not set here.
                        double d0 = source.XYZ.DistanceTo(_mesh.Vertices[edge.V0].Coordinates);
                        double d1 = source.XYZ.DistanceTo(_mesh.Vertices[edge.V1].Coordinates);
                        GeodesicInterval interval = new GeodesicInterval
                        {
                            Start = 0.0, Stop = edge.Length, Dist0 = d0, Dist1 = d1, RS = 0.0, FaceIndex = face.Id, EdgeIndex = edgeIdx
                        };
                        edge.Intervals.Add(interval);
                        _pQueue.Push(interval);
                    }
                }
            }

            while (_pQueue.Count > 0)
            {
                // Pop returns the interval that MinHeap ranks first under GeodesicInterval's
                // ordering.
                GeodesicInterval interval = _pQueue.Pop();
                GeodesicEdge edge = _mesh.Edges[interval.EdgeIndex];

                // Update vertex distances if interval endpoints are visible
                if (interval.Start <= 1e-8)
                {
                    // An interval starting at 0 reaches V0, so Dist0 plus the carried offset RS is
                    // a candidate distance for V0; likewise, an interval ending at the edge length
                    // reaches V1.
                    double d = interval.Dist0 + interval.RS;
                    if (d < _mesh.Vertices[edge.V0].Distance) _mesh.Vertices[edge.V0].Distance = d;
                }
                if (Math.Abs(interval.Stop - edge.Length) <= 1e-8)
                {
                    double d = interval.Dist1 + interval.RS;
                    if (d < _mesh.Vertices[edge.V1].Distance) _mesh.Vertices[edge.V1].Distance = d;
                }

                int[] adjFaces = { edge.F0, edge.F1 };
                foreach (int fIdx in adjFaces)
                {
                    // A missing face on a boundary edge is stored as -1. The face the interval
                    // came from is skipped so that propagation moves only into new faces.
                    if (fIdx == -1 || fIdx == interval.FaceIndex) continue;

                    GeodesicFace face = _mesh.Faces[fIdx];
                    int v0 = edge.V0;
                    int v1 = edge.V1;
                    int v2 = -1;
                    for (int i = 0; i < 3; i++)
                    {
                        if (face.V[i] != v0 && face.V[i] != v1) { v2 = face.V[i]; break; }
                    }

                    // v2 stays -1 only if the face has no vertex off this edge.
                    if (v2 == -1) continue;

                    // 1. Build 2D coordinates for the triangle
                    Point3d p0 = _mesh.Vertices[v0].Coordinates;
                    Point3d p1 = _mesh.Vertices[v1].Coordinates;
                    Point3d p2 = _mesh.Vertices[v2].Coordinates;

                    double edgeLen = edge.Length;
                    double d02 = p0.DistanceTo(p2);
                    double d12 = p1.DistanceTo(p2);

                    // Project v2 into 2D (v0 at origin, v1 at (edgeLen, 0))
                    double w_param = interval.Dist0;
                    double d1_param = interval.Dist1;

                    // Projection using law of cosines
                    double x = (w_param * w_param - d1_param * d1_param + edgeLen * edgeLen) / (2.0 * edgeLen);
                    // The apex goes above the edge, using the angle at v0 found from the three
                    // side lengths; for an equilateral triangle of side 1, cos = 0.5 and P2 =
                    // (0.5, 0.866). Clamping keeps rounding errors inside [−1, 1].
                    double cosAngle = (d02 * d02 + edgeLen * edgeLen - d12 * d12) / (2.0 * d02 * edgeLen);
                    cosAngle = Math.Max(-1.0, Math.Min(1.0, cosAngle));
                    double sinAngle = Math.Sqrt(Math.Max(0.0, 1.0 - cosAngle * cosAngle));

                    Point2d P2 = new Point2d(d02 * cosAngle, d02 * sinAngle);
                    // The source unfolds below the edge, at height h under its foot (x, 0).
                    Point2d W = new Point2d(x, -Math.Sqrt(Math.Max(0.0, w_param * w_param - x * x)));

                    // 2. Unfolded distance from the source to the apex P2
                    double distWP2 = W.DistanceTo(P2);

                    // Propagate to other edges of the face
                    for (int i = 0; i < 3; i++)
                    {
                        int e2Idx = face.Edges[i];
                        // The edge the interval arrived on is skipped; new intervals go only to
                        // the face's two other edges.
                        if (e2Idx == interval.EdgeIndex) continue;

                        GeodesicEdge e2 = _mesh.Edges[e2Idx];
                        // The new window's end distances are measured from the unfolded source W.
                        double dv0 = GetVertexDistanceFromSource(e2.V0, v0, v1, v2, W, distWP2, edgeLen);
                        double dv1 = GetVertexDistanceFromSource(e2.V1, v0, v1, v2, W, distWP2, edgeLen);

                        // Each new interval spans its whole edge and keeps the incoming RS, so the
                        // unfolded source W alone sets its end distances.
                        GeodesicInterval newInt = new GeodesicInterval
                        {
                            Start = 0.0, Stop = e2.Length, Dist0 = dv0, Dist1 = dv1, RS = interval.RS, SourceIndex = interval.SourceIndex,
                            FaceIndex = face.Id, EdgeIndex = e2Idx
                        };
                        
                        // A new interval is dropped when an existing one on the same edge covers
                        // its range with a MinDistance no larger. New intervals always span the
                        // full edge, so only full-span existing intervals can dominate them.
                        bool dominated = false;
                        foreach (var existing in e2.Intervals)
                        {
                            if (existing.Start <= newInt.Start && existing.Stop >= newInt.Stop &&
                                existing.MinDistance <= newInt.MinDistance)
                            {
                                dominated = true; break;
                            }
                        }

                        if (!dominated)
                        {
                            e2.Intervals.Add(newInt);
                            _pQueue.Push(newInt);
                        }
                    }
                }
            }

            // Only vertices reached during propagation overwrite the caller's array; the others
            // keep the values that distances already held. The array needs at least as many
            // entries as the mesh has vertices.
            for (int i = 0; i < _mesh.Vertices.Count; i++)
                if (_mesh.Vertices[i].Distance < double.MaxValue) distances[i] = _mesh.Vertices[i].Distance;
        }

        /// <summary>
        /// Maps a vertex of the unfolded triangle to its 2D position (vA at the origin, vB at
        /// (cLength, 0), vC by the precomputed distance) and returns its distance from w; any other
        /// index yields 0.0.
        /// </summary>
        private double GetVertexDistanceFromSource(int vertIdx, int vA, int vB, int vC, Point2d w, double distToC, double cLength)
        {
            if (vertIdx == vA) return w.DistanceTo(Point2d.Origin);
            if (vertIdx == vB) return w.DistanceTo(new Point2d(cLength, 0));
            if (vertIdx == vC) return distToC;
            return 0.0;
        }
    }
}
