/*
 * Merges closed planar curves into one shared half-edge structure and reads it back as lines or a
 * mesh. The constructor turns each curve into a FacePolygon_HE, and BuildFaceTopology then splits
 * its boundary into corner points and reuses any vertex within 1e-6 through GetOrCreateVertex. It
 * chains the face's half-edges into a cycle and pairs each one with an opposite half-edge from an
 * earlier face, or else with a new faceless boundary half-edge. Two faces become neighbours only
 * when they run their shared edge in opposite directions. ToRhinoMesh, GetEdges and GetEdgesSorted
 * read the finished lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

using Rhino.Geometry;

namespace ELDEREX
{
    // A topology container built from multiple planar faces,
    // with shared vertices/half-edges and connectivity queries.

    public class PlanarPolygonWithTabs_HE
    {
        public List<FacePolygon_HE> Faces { get; } = new List<FacePolygon_HE>();
        /// <summary>
        /// Holds face half-edges and faceless boundary half-edges; a boundary one is removed when a
        /// later face supplies a real opposite half-edge.
        /// </summary>
        public List<HalfEdgePolygon> HalfEdges { get; } = new List<HalfEdgePolygon>();
        public List<VertexPolygon_HE> Vertices { get; } = new List<VertexPolygon_HE>();

        /// <summary>
        /// Points within 1e-6 count as the same key, and since every point hashes alike, each
        /// lookup compares against all stored vertices.
        /// </summary>
        private Dictionary<Point3d, VertexPolygon_HE> _vertexMap = new Dictionary<Point3d, VertexPolygon_HE>(new Point3dComparer(1e-6));

        /// <summary>
        /// Faces are built in input order; a curve that is not closed or planar throws from
        /// FacePolygon_HE and the whole construction fails.
        /// </summary>
        public PlanarPolygonWithTabs_HE(IEnumerable<Curve> closedPlanarCurves)
        {
            foreach (var c in closedPlanarCurves)
            {
                // Create FacePolygon_HE from curve
                var fh = new FacePolygon_HE(c);
                // Build topology
                BuildFaceTopology(fh, c);
                Faces.Add(fh);
            }
        }
        public List<Line> GetFacesDirection(double length)
        {
            List<Line> linesDirections = new List<Line>();
            foreach (FacePolygon_HE face in this.Faces)
            {
                linesDirections.Add(face.GetOrientationAsLine(length));
            }
            return linesDirections;
        }
        private void BuildFaceTopology(FacePolygon_HE face, Curve curve)
        {
            // 1) Sample points (and existing breps vertices) on the boundary.
            Point3d[] ptsRaw = curve.DuplicateSegments()
                 .SelectMany(seg => seg.ToNurbsCurve().Points.Skip(1).Select(p => p.Location))
                 .ToArray();
            // Skipping each segment's first control point leaves only the end point of a straight
            // segment, so each corner of a closed polyline appears once, while a curved segment
            // also contributes its interior control points. Example: a square gives four segments
            // and four points.
            if (ptsRaw.Length < 3)
                throw new InvalidOperationException("FacePolygon_HE must have at least 3 vertices.");

            int n = ptsRaw.Length;
            HalfEdgePolygon[] edges = new HalfEdgePolygon[n];

            // 2) Create or reuse VertexPolygon_HE HEs
            for (int i = 0; i < n; i++)
            {
                Point3d p0 = ptsRaw[i];
                // The modulo closes the loop: the last half-edge runs from the last point back to
                // the first.
                Point3d p1 = ptsRaw[(i + 1) % n];

                var v0 = GetOrCreateVertex(p0);
                var v1 = GetOrCreateVertex(p1);

                // Create HalfEdgePolygon
                var he = new HalfEdgePolygon
                {
                    Start = v0,
                    FacePolygon_HE = face
                };
                edges[i] = he;
                HalfEdges.Add(he);

                // Register leaving half-edge on v0 (if vertex had none)
                if (v0.LeavingHalfEdge == null)
                    v0.LeavingHalfEdge = he;
            }

            // 3) Chain the half-edges around the face
            for (int i = 0; i < n; i++)
            {
                edges[i].Next = edges[(i + 1) % n];
                // Adding n before taking the remainder keeps the index non-negative; for n = 4,
                // edge 0 gets edge 3 as its Prev.
                edges[i].Prev = edges[(i + n - 1) % n];
            }
            face.AnyHalfEdge = edges[0];

            // 4) Link up twins
            //    Each half-edge A→B gets a pair B→A
            foreach (var he in edges)
            {
                // Reading the end vertex needs Next, which is why the chaining loop has to run
                // before this one.
                var vA = he.Start;
                var vB = he.Next.Start;

                // Try to find an existing twin (already built in an adjacent face)
                HalfEdgePolygon found = null;
                // Every half-edge built so far is checked; boundary twins have no Next, so they
                // never match.
                foreach (var candidate in HalfEdges)
                {
                    // A twin must go B→A
                    if (candidate.Next?.Start == vA && candidate.Start == vB)
                    {
                        found = candidate;
                        break;
                    }
                    // If we loop back to the start, stop
                    if (candidate.Twin?.Next == candidate) break;
                }
                if (found != null)
                {
                    // The boundary twin made for found when its face was built is dropped.
                    if (found.Twin != null && found.Twin.FacePolygon_HE == null) HalfEdges.Remove(found.Twin);
                    // Link to existing
                    he.Twin = found;
                    // Both sides are set so that End, which reads Twin.Start, works from either
                    // half-edge.
                    found.Twin = he;
                }
                else
                {
                    // Create a dummy twin on B: it has no Next/Prev/Face
                    var boundaryHE = new HalfEdgePolygon
                    {
                        Start = vB,
                        FacePolygon_HE = null,
                        Twin = he
                    };
                    // The boundary half-edge starts at B and its Twin starts at A, so its End is A
                    // and its line is the reverse of he's line.
                    he.Twin = boundaryHE;
                    HalfEdges.Add(boundaryHE);

                    // Register leaving half-edge on vB
                    if (vB.LeavingHalfEdge == null)
                        vB.LeavingHalfEdge = boundaryHE;
                }
            }
        }

        /// <summary>
        /// Returns the stored vertex for a point within tolerance of one already seen, so corners
        /// shared by adjacent curves become one vertex object; otherwise creates and appends a new
        /// vertex.
        /// </summary>
        private VertexPolygon_HE GetOrCreateVertex(Point3d pt)
        {
            if (_vertexMap.TryGetValue(pt, out var existing))
                return existing;

            var v = new VertexPolygon_HE(pt);
            _vertexMap[pt] = v;
            Vertices.Add(v);
            return v;
        }

        /// <summary>
        /// Converts the HE-structure to a Rhino triangle mesh:
        /// builds vertices then triangulates each face (assumed possibly non-convex).
        /// </summary>
        public Mesh ToRhinoMesh()
        {
            // Vertices are added in list order, so a vertex's position in Vertices equals its mesh
            // vertex index.
            Mesh mesh = new Mesh();

            // 1) Push out all vertices
            foreach (var vert in Vertices)
                mesh.Vertices.Add(vert.Position);

            foreach (FacePolygon_HE face in Faces)
            {
                // IndexOf searches the vertex list linearly for each corner.
                List<int> faceVertexIndices = face.Vertices().Select(v => Vertices.IndexOf(v)).ToList();

                if (faceVertexIndices.Count == 3)
                {
                    mesh.Faces.AddFace(faceVertexIndices[0], faceVertexIndices[1], faceVertexIndices[2]);
                }
                else if (faceVertexIndices.Count == 4)
                {
                    mesh.Faces.AddFace(faceVertexIndices[0], faceVertexIndices[1], faceVertexIndices[2], faceVertexIndices[3]);
                }
                else
                {
                    // Polygons with five or more corners are triangulated from an outline closed
                    // by repeating its first point.
                    var outline = new Polyline(faceVertexIndices.Select(idx => Vertices[idx].Position));
                    outline.Add(outline[0]);
                    Mesh tri = Mesh.CreateFromClosedPolyline(outline);
                    if (tri != null)
                    {
                        foreach (MeshFace mf in tri.Faces)
                        {
                            // The triangulated mesh has its own vertex list, so each of its
                            // vertices is mapped back to the nearest corner of this face.
                            int a = NearestVertexIndex(faceVertexIndices, tri.Vertices[mf.A]);
                            int b = NearestVertexIndex(faceVertexIndices, tri.Vertices[mf.B]);
                            int c = NearestVertexIndex(faceVertexIndices, tri.Vertices[mf.C]);
                            if (mf.IsQuad)
                                mesh.Faces.AddFace(a, b, c, NearestVertexIndex(faceVertexIndices, tri.Vertices[mf.D]));
                            else
                                mesh.Faces.AddFace(a, b, c);
                        }
                    }
                    else
                    {
                        // Fallback fan from the first corner: n corners give n - 2 triangles that
                        // all share that corner.
                        for (int i = 1; i < faceVertexIndices.Count - 1; i++)
                        {
                            mesh.Faces.AddFace(faceVertexIndices[0], faceVertexIndices[i], faceVertexIndices[i + 1]);
                        }
                    }
                }
            }
            mesh.Normals.ComputeNormals();
            return mesh;
        }

        /// <summary>
        /// Returns the entry of candidates, a global vertex index, whose position is nearest pt;
        /// all candidates are sorted, which costs O(k log k) per call.
        /// </summary>
        private int NearestVertexIndex(List<int> candidates, Point3d pt)
        {
            return candidates.OrderBy(idx => Vertices[idx].Position.DistanceTo(pt)).First();
        }

        /// <summary>
        /// Every half-edge gives a line, so each edge appears twice, once per direction, and
        /// boundary edges do so through their faceless half-edge.
        /// </summary>
        public List<Line> GetEdges()
        {
            List<Line> edges = new List<Line>();

            foreach (HalfEdgePolygon hEdge in this.HalfEdges)
            {
                edges.Add(hEdge.GetEdgeAsLine());
            }
            return edges;
        }
        public (List<Line> positive, List<Line> negative, List<Line> flat) GetEdgesSorted()
        {
            List<Line> lines_positive = new List<Line>(), lines_other = new List<Line>(), lines_flat = new List<Line>();

            foreach (HalfEdgePolygon hEdge in this.HalfEdges)
            {
                double angle = hEdge.GetAngleBetweenFaces();
                // Exact comparison: only an angle of exactly zero counts as flat, and that
                // includes every half-edge on the boundary, since those always report zero.
                if (angle == 0)
                {
                    lines_flat.Add(hEdge.GetEdgeAsLine());
                }
                else if (angle < 0)
                {
                    lines_other.Add(hEdge.GetEdgeAsLine());
                }
                else
                {
                    lines_positive.Add(hEdge.GetEdgeAsLine());
                }
            }
            return (lines_positive, lines_other, lines_flat);
        }
    }
}
