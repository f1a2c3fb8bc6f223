/*
 * Builds a UV map of a mesh from the direction of the view ray from a fixed point after it is
 * mirrored about the surface normal, written in the axes of a reference plane and read as azimuth
 * (U) and elevation (V) on the unit sphere. Generate welds and triangulates a copy, refines edges
 * whose end UVs differ by more than AngleThreshold, then splits each triangle whose azimuth wraps
 * past the seam and snaps any remaining straddling U values to one side. The output gives every
 * face three vertices of its own, so faces meeting at the seam can carry U of 0 and of the full
 * period at the same position. The returned lists follow that vertex order. NormalizeOutput, read
 * by every UV step, sets whether U and V are in [0, 1] or in radians, and so also the units in
 * which AngleThreshold is compared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace ELDEREX
{
    // ==============================================================================
    // SPHERICAL / 360 ZEBRA PROJECTION
    //
    // Projects triangle mesh onto the unit sphere from a reference viewpoint.
    // Watertight UV model with primary Cartesian seam and implicit pole stitching.
    // ==============================================================================
    public class ZebraSphericalMeshGenerator
    {
        /// <summary>
        /// Geodesic subdivision max depth.
        /// </summary>
        public int MaxDepth { get; set; } = 3;

        /// <summary>
        /// Angular threshold triggering geodesic subdivision.
        /// </summary>
        public double AngleThreshold { get; set; } = 0.05;

        /// <summary>
        /// Unused in spherical mode (retained for API compatibility).
        /// </summary>
        public double HoleRadius { get; set; } = 0.15;

        /// <summary>
        /// When true, UV coordinates are normalized to [0, 1]; otherwise they are in radians.
        /// </summary>
        public bool NormalizeOutput { get; set; } = true;

        /// <summary>
        /// Output of Generate. Each list holds three entries per kept face in the order of the mesh
        /// vertices, so entry i belongs to vertex i.
        /// </summary>
        public class SphericalZebraResult
        {
            /// <summary>
            /// Triangle mesh with unshared vertices, per-vertex normals and texture coordinates
            /// equal to UVValues.
            /// </summary>
            public Mesh RefinedMesh { get; set; }
            /// <summary>
            /// U per vertex: azimuth of the local reflection around the reference plane Z axis,
            /// measured from its X axis toward its Y axis.
            /// </summary>
            public List<double> Azimuths { get; set; }
            /// <summary>
            /// V per vertex: elevation of the local reflection above the reference plane.
            /// Normalized, 0 is the −Z pole, 0.5 the plane and 1 the +Z pole.
            /// </summary>
            public List<double> Elevations { get; set; }
            /// <summary>
            /// The same U and V paired, in double precision; the mesh stores them as floats.
            /// </summary>
            public List<Point2d> UVValues { get; set; }
        }

        /// <summary>
        /// Seam Plane Triangle Data
        /// </summary>
        private struct SphericalTriangleData
        {
            /// <summary>
            /// Corner positions of one output triangle, kept in matching order with the normals and
            /// UV values below.
            /// </summary>
            public Point3d P0, P1, P2;
            /// <summary>
            /// Corner normals, expected to be unit length because GetLocalReflection reflects with
            /// them.
            /// </summary>
            public Vector3d N0, N1, N2;
            /// <summary>
            /// Corner azimuths in the current output units. At a seam cut these can be exactly 0 or
            /// the full period rather than the value recomputed from the direction.
            /// </summary>
            public double U0, U1, U2;
            /// <summary>
            /// Corner elevations. At cut points these are interpolated linearly along the edge, not
            /// recomputed from the reflection.
            /// </summary>
            public double V0, V1, V2;
        }

        // ==============================================================================
        // PRODUCTION GENERATE METHOD
        // ==============================================================================
        /// <summary>
        /// Generates watertight-stitched spherical UV projections from triangle meshes.
        /// </summary>
        public SphericalZebraResult Generate(Mesh baseMesh, Point3d pointOfView, Plane referencePlane)
        {
            // Null or invalid input yields null rather than an empty result.
            if (baseMesh == null || !baseMesh.IsValid) return null;

            Mesh weldedMesh = baseMesh.DuplicateMesh();
            // With a tolerance of π no edge is kept creased, so coincident vertices are merged;
            // this gives one smooth normal per position. It also lets subdivision take the first
            // mesh vertex of a topology vertex without choosing between different normals.
            weldedMesh.Weld(Math.PI);
            // Later steps read only face.A, B and C, so quads must become triangles first.
            _ = weldedMesh.Faces.ConvertQuadsToTriangles();
            _ = weldedMesh.Normals.ComputeNormals();
            _ = weldedMesh.UnifyNormals();

            // Refinement happens before the seam split, so long edges are already short in UV
            // terms when their crossings are cut.
            Mesh dynamicRefinedMesh = SubdivideMeshWatertight(weldedMesh, MaxDepth, AngleThreshold, pointOfView, referencePlane);

            Mesh finalSphericalMesh = new Mesh();
            var finalAzimuths = new List<double>();
            var finalElevations = new List<double>();
            var finalUVs = new List<Point2d>();

            for (int i = 0; i < dynamicRefinedMesh.Faces.Count; i++)
            {
                var face = dynamicRefinedMesh.Faces[i];
                Point3d p0 = dynamicRefinedMesh.Vertices[face.A];
                Point3d p1 = dynamicRefinedMesh.Vertices[face.B];
                Point3d p2 = dynamicRefinedMesh.Vertices[face.C];

                Vector3d n0 = dynamicRefinedMesh.Normals[face.A];
                Vector3d n1 = dynamicRefinedMesh.Normals[face.B];
                Vector3d n2 = dynamicRefinedMesh.Normals[face.C];

                // Returns one piece when the triangle stays inside one period of U, or three
                // pieces when it crosses the seam.
                List<SphericalTriangleData> pieces = SplitTriangleAtSeamPlane(p0, p1, p2, n0, n1, n2, pointOfView, referencePlane);

                foreach (var piece in pieces)
                {
                    // The struct is copied in, and the corrected copy comes back.
                    SphericalTriangleData processedPiece = FixSeamDiscontinuity(piece, pointOfView, referencePlane);

                    // Drops pieces with an edge under 1e-9. For example, a cut parameter clamped
                    // to 0 puts a cut point on the lone vertex, which collapses one of the three
                    // pieces.
                    if (processedPiece.P0.DistanceTo(processedPiece.P1) < 1e-9 ||
                        processedPiece.P1.DistanceTo(processedPiece.P2) < 1e-9 ||
                        processedPiece.P2.DistanceTo(processedPiece.P0) < 1e-9)
                    {
                        continue;
                    }

                    // Each piece adds three new vertices and shares none. This is what allows
                    // seam-snapped U values to differ between faces at the same point.
                    int vIdx0 = finalSphericalMesh.Vertices.Add(processedPiece.P0);
                    int vIdx1 = finalSphericalMesh.Vertices.Add(processedPiece.P1);
                    int vIdx2 = finalSphericalMesh.Vertices.Add(processedPiece.P2);
                    _ = finalSphericalMesh.Normals.Add(processedPiece.N0);
                    _ = finalSphericalMesh.Normals.Add(processedPiece.N1);
                    _ = finalSphericalMesh.Normals.Add(processedPiece.N2);
                    _ = finalSphericalMesh.Faces.AddFace(vIdx0, vIdx1, vIdx2);

                    finalAzimuths.Add(processedPiece.U0);
                    finalAzimuths.Add(processedPiece.U1);
                    finalAzimuths.Add(processedPiece.U2);
                    finalElevations.Add(processedPiece.V0);
                    finalElevations.Add(processedPiece.V1);
                    finalElevations.Add(processedPiece.V2);

                    finalUVs.Add(new Point2d(processedPiece.U0, processedPiece.V0));
                    finalUVs.Add(new Point2d(processedPiece.U1, processedPiece.V1));
                    finalUVs.Add(new Point2d(processedPiece.U2, processedPiece.V2));
                }
            }

            var texCoords = new Point2f[finalUVs.Count];
            for (int i = 0; i < finalUVs.Count; i++)
                texCoords[i] = new Point2f((float)finalUVs[i].X, (float)finalUVs[i].Y);
            // The count of coordinates equals the vertex count, because both grow by three for
            // each kept piece and in the same order.
            _ = finalSphericalMesh.TextureCoordinates.SetTextureCoordinates(texCoords);

            return new SphericalZebraResult
            {
                RefinedMesh = finalSphericalMesh,
                Azimuths = finalAzimuths,
                Elevations = finalElevations,
                UVValues = finalUVs
            };
        }

        // ==============================================================================
        // SEAM & POLE ROLL-AROUND CORRECTION
        // ==============================================================================
        private SphericalTriangleData FixSeamDiscontinuity(SphericalTriangleData tri, Point3d pov, Plane refPlane)
        {
            // A spread in U larger than half a period means the corners read across the wrap point
            // rather than around the short way.
            double minU = Math.Min(tri.U0, Math.Min(tri.U1, tri.U2));
            double maxU = Math.Max(tri.U0, Math.Max(tri.U1, tri.U2));
            double halfWidth = NormalizeOutput ? 0.5 : Math.PI;

            if (maxU - minU > halfWidth)
            {
                // The face is classified by one reflection taken at its centroid with its flat
                // normal, instead of by corner values that disagree.
                Point3d centroid = (tri.P0 + tri.P1 + tri.P2) / 3.0;
                Vector3d e1 = tri.P1 - tri.P0;
                Vector3d e2 = tri.P2 - tri.P0;
                Vector3d crossN = Vector3d.CrossProduct(e1, e2);
                // When the face is degenerate the cross product is near zero, so the summed corner
                // normals stand in for the face direction.
                if (crossN.Length < 1e-9)
                {
                    crossN = tri.N0 + tri.N1 + tri.N2;
                }
                crossN.Unitize();

                Vector3d rLocal = GetLocalReflection(centroid, crossN, pov, refPlane);
                double fx = NormalizeOutput ? 1.0 : (2.0 * Math.PI);
                double halfFx = fx * 0.5;

                // atan2 gives a negative local Y for azimuths in the upper half of the period. The
                // face therefore belongs at the high end, and low corners are set to the full
                // period. For example, normalized U of 0.02, 0.97 and 0.99 gives a spread of 0.97;
                // with Y < 0 the 0.02 becomes 1.0.
                if (rLocal.Y < -1e-9)
                {
                    if (tri.U0 < halfFx) tri.U0 = fx;
                    if (tri.U1 < halfFx) tri.U1 = fx;
                    if (tri.U2 < halfFx) tri.U2 = fx;
                }
                else if (rLocal.Y > 1e-9)
                {
                    if (tri.U0 >= halfFx) tri.U0 = 0.0;
                    if (tri.U1 >= halfFx) tri.U1 = 0.0;
                    if (tri.U2 >= halfFx) tri.U2 = 0.0;
                }
                else
                {
                    // When Y is near zero, the side where two or more corners already lie decides
                    // which way the rest are snapped.
                    int count0 = tri.U0 >= halfFx ? 1 : 0;
                    int count1 = tri.U1 >= halfFx ? 1 : 0;
                    if ((count0 + count1 + (tri.U2 >= halfFx ? 1 : 0)) >= 2)
                    {
                        if (tri.U0 < halfFx) tri.U0 = fx;
                        if (tri.U1 < halfFx) tri.U1 = fx;
                        if (tri.U2 < halfFx) tri.U2 = fx;
                    }
                    else
                    {
                        if (tri.U0 >= halfFx) tri.U0 = 0.0;
                        if (tri.U1 >= halfFx) tri.U1 = 0.0;
                        if (tri.U2 >= halfFx) tri.U2 = 0.0;
                    }
                }
            }
            // The corner values are set to the boundary value rather than shifted by a full
            // period.
            return tri;
        }

        private List<SphericalTriangleData> SplitTriangleAtSeamPlane(Point3d p0, Point3d p1, Point3d p2, Vector3d n0, Vector3d n1, Vector3d n2, Point3d pov, Plane refPlane)
        {
            Vector3d r0 = GetLocalReflection(p0, n0, pov, refPlane);
            Vector3d r1 = GetLocalReflection(p1, n1, pov, refPlane);
            Vector3d r2 = GetLocalReflection(p2, n2, pov, refPlane);

            // U here lies in [0, full period), because negative atan2 results are wrapped up.
            Point2d uv0 = SphericalFromLocalReflection(r0);
            Point2d uv1 = SphericalFromLocalReflection(r1);
            Point2d uv2 = SphericalFromLocalReflection(r2);

            double fx = NormalizeOutput ? 1.0 : (2.0 * Math.PI);
            double halfFx = fx * 0.5;

            double u0 = uv0.X;
            double u1 = uv1.X;
            double u2 = uv2.X;

            // Unwrap U1
            double unwrappedU1 = u0;
            // Moves U1 by one period when that brings it within half a period of U0. For example,
            // U0 = 0.9 and U1 = 0.1 gives diff −0.8, corrected to 0.2, so the unwrapped U1 is 1.1.
            double diff1 = u1 - u0;
            if (diff1 > halfFx) diff1 -= fx;
            else if (diff1 < -halfFx) diff1 += fx;
            unwrappedU1 = u0 + diff1;

            // Unwrap U2
            double unwrappedU2 = u0;
            double diff2 = u2 - u0;
            if (diff2 > halfFx) diff2 -= fx;
            else if (diff2 < -halfFx) diff2 += fx;
            unwrappedU2 = u0 + diff2;

            // U0 is never shifted, so the unwrapped range leaves [0, full period] only when some
            // corner had to move across the wrap.
            double minU_orig = Math.Min(u0, Math.Min(unwrappedU1, unwrappedU2));
            double maxU_orig = Math.Max(u0, Math.Max(unwrappedU1, unwrappedU2));

            // The original U values are returned. Inside this range no corner was unwrapped, so
            // they equal the unwrapped ones.
            if (minU_orig >= 0.0 && maxU_orig <= fx)
            {
                // Entirely within one tiled domain copy
                return new List<SphericalTriangleData>
                {
                    new SphericalTriangleData
                    {
                        P0 = p0, P1 = p1, P2 = p2, N0 = n0, N1 = n1, N2 = n2,
                        U0 = u0, U1 = u1, U2 = u2, V0 = uv0.Y, V1 = uv1.Y, V2 = uv2.Y
                    }
                };
            }

            // The cut lies at 0 when the range dips below zero, and at the full period when it
            // runs past it.
            double cutU = minU_orig < 0.0 ? 0.0 : fx;

            Point3d[] pts = new[] { p0, p1, p2 };
            Vector3d[] nrms = new[] { n0, n1, n2 };
            double[] origUs = new[] { u0, u1, u2 };
            double[] unwU = new[] { u0, unwrappedU1, unwrappedU2 };
            double[] vs = new[] { uv0.Y, uv1.Y, uv2.Y };

            // Finds the one corner on its own side of the cut. If a single corner lies past the
            // cut it is that corner; otherwise the two lie past it and the lone corner is the one
            // still inside.
            int singleIdx = -1;
            if (cutU == 0.0)
            {
                int belowCount = 0;
                for (int i = 0; i < 3; i++) if (unwU[i] < 0.0) belowCount++;
                if (belowCount == 1)
                {
                    for (int i = 0; i < 3; i++) if (unwU[i] < 0.0) singleIdx = i;
                }
                else
                {
                    for (int i = 0; i < 3; i++) if (unwU[i] >= 0.0) singleIdx = i;
                }
            }
            else
            {
                int aboveCount = 0;
                for (int i = 0; i < 3; i++) if (unwU[i] > fx) aboveCount++;
                if (aboveCount == 1)
                {
                    for (int i = 0; i < 3; i++) if (unwU[i] > fx) singleIdx = i;
                }
                else
                {
                    for (int i = 0; i < 3; i++) if (unwU[i] <= fx) singleIdx = i;
                }
            }

            // The other two corners follow the lone corner in cyclic order, which keeps the
            // original winding in the pieces built below.
            int i0 = singleIdx;
            int i1 = (singleIdx + 1) % 3;
            int i2 = (singleIdx + 2) % 3;

            double U_span1 = unwU[i1] - unwU[i0];
            double U_span2 = unwU[i2] - unwU[i0];

            // Linear parameter along each edge from the lone corner where unwrapped U reaches the
            // cut. With unwrapped U of 0.9, 1.1 and 1.2 and a cut at 1, corner 0 is lone, t1 =
            // 0.1/0.2 = 0.5 and t2 = 0.1/0.3 ≈ 0.33. A near-zero span falls back to the edge
            // midpoint.
            double t1 = Math.Abs(U_span1) > 1e-12 ? (cutU - unwU[i0]) / U_span1 : 0.5;
            double t2 = Math.Abs(U_span2) > 1e-12 ? (cutU - unwU[i0]) / U_span2 : 0.5;
            t1 = Math.Max(0.0, Math.Min(1.0, t1));
            t2 = Math.Max(0.0, Math.Min(1.0, t2));

            // Cut points are placed by the same parameters in 3D, and the normals are blended and
            // then re-unitized.
            Point3d mP0 = (1.0 - t1) * pts[i0] + t1 * pts[i1];
            Point3d mP1 = (1.0 - t2) * pts[i0] + t2 * pts[i2];
            Vector3d mN0 = (1.0 - t1) * nrms[i0] + t1 * nrms[i1];
            mN0.Unitize();
            Vector3d mN1 = (1.0 - t2) * nrms[i0] + t2 * nrms[i2];
            mN1.Unitize();

            double mV0 = (1.0 - t1) * vs[i0] + t1 * vs[i1];
            double mV1 = (1.0 - t2) * vs[i0] + t2 * vs[i2];

            // The lone corner's side gets the boundary it approaches, and the far side gets the
            // opposite one. In the example above the lone corner at 0.9 meets 1.0, while the far
            // corners at 0.1 and 0.2 meet 0.
            double boundaryU1, boundaryU2;
            if (cutU == 0.0)
            {
                if (unwU[i0] < 0.0)
                {
                    boundaryU1 = fx;
                    boundaryU2 = 0.0;
                }
                else
                {
                    boundaryU1 = 0.0;
                    boundaryU2 = fx;
                }
            }
            else
            {
                if (unwU[i0] > fx)
                {
                    boundaryU1 = 0.0;
                    boundaryU2 = fx;
                }
                else
                {
                    boundaryU1 = fx;
                    boundaryU2 = 0.0;
                }
            }

            // The lone corner forms one triangle with both cut points. The quadrilateral made of
            // the cut points and the two far corners is split along the diagonal from the first
            // cut point to i2.
            return new List<SphericalTriangleData>
            {
                // Tri A: Original seam vertex + boundary images
                new SphericalTriangleData
                {
                    P0 = pts[i0], P1 = mP0, P2 = mP1, N0 = nrms[i0], N1 = mN0, N2 = mN1,
                    U0 = origUs[i0], U1 = boundaryU1, U2 = boundaryU1, V0 = vs[i0], V1 = mV0, V2 = mV1
                },
                // Tri B: Far quadrangle part 1 (two original vertices + one intersection mapped to the other boundary coordinate)
                new SphericalTriangleData
                {
                    P0 = mP0, P1 = pts[i1], P2 = pts[i2], N0 = mN0, N1 = nrms[i1], N2 = nrms[i2],
                    U0 = boundaryU2, U1 = origUs[i1], U2 = origUs[i2], V0 = mV0, V1 = vs[i1], V2 = vs[i2]
                },
                // Tri C: Far quadrangle part 2
                new SphericalTriangleData
                {
                    P0 = mP0, P1 = pts[i2], P2 = mP1, N0 = mN0, N1 = nrms[i2], N2 = mN1,
                    U0 = boundaryU2, U1 = origUs[i2], U2 = boundaryU2, V0 = mV0, V1 = vs[i2], V2 = mV1
                }
            };
        }

        // ==============================================================================
        // UTILITY HELPERS
        // ==============================================================================
        private Vector3d GetLocalReflection(Point3d p, Vector3d n, Point3d pov, Plane refPlane)
        {
            // Mirrors the direction from the viewpoint to p about n using d − 2(d·n)n. This is a
            // true reflection only when n is unit length.
            Vector3d incident = p - pov;
            Vector3d rWorld = incident - 2.0 * (incident * n) * n;
            rWorld.Unitize();

            // Dot products with the plane axes express the reflected direction in the reference
            // plane's frame. Only the axis directions matter, not the plane origin.
            return new Vector3d(
                rWorld * refPlane.XAxis,
                rWorld * refPlane.YAxis,
                rWorld * refPlane.ZAxis
            );
        }

        private Point2d SphericalFromLocalReflection(Vector3d rLocal)
        {
            // Azimuth in the reference plane, moved from (−π, π] to [0, 2π).
            double U = Math.Atan2(rLocal.Y, rLocal.X);
            if (U < 0.0) U += 2.0 * Math.PI;

            double proj = Math.Sqrt(rLocal.X * rLocal.X + rLocal.Y * rLocal.Y);
            // Elevation from the plane toward the plane Z axis, in [−π/2, π/2].
            double V = Math.Atan2(rLocal.Z, proj);

            if (NormalizeOutput)
            {
                // For example, local direction (0, 1, 0) gives U = π/2 → 0.25 and V = 0 → 0.5.
                U /= (2.0 * Math.PI);
                V = (V + (Math.PI / 2.0)) / Math.PI;
            }
            return new Point2d(U, V);
        }

        private Mesh SubdivideMeshWatertight(Mesh baseMesh, int maxDepth, double angleThreshold, Point3d pov, Plane refPlane)
        {
            Mesh mesh = baseMesh.DuplicateMesh();

            // Each pass splits only the edges still marked, so after maxDepth passes an edge can
            // be split at most maxDepth times. The loop stops early once no edge exceeds the
            // threshold.
            for (int level = 0; level < maxDepth; level++)
            {
                bool[] edgesToSplit = new bool[mesh.TopologyEdges.Count];
                bool anyEdgeSplit = false;

                for (int e = 0; e < mesh.TopologyEdges.Count; e++)
                {
                    var pair = mesh.TopologyEdges.GetTopologyVertices(e);
                    // Takes the first mesh vertex of each topology vertex. After the weld,
                    // coincident copies should carry the same normal.
                    int v1 = mesh.TopologyVertices.MeshVertexIndices(pair.I)[0];
                    int v2 = mesh.TopologyVertices.MeshVertexIndices(pair.J)[0];

                    Vector3d r1 = GetLocalReflection(mesh.Vertices[v1], mesh.Normals[v1], pov, refPlane);
                    Vector3d r2 = GetLocalReflection(mesh.Vertices[v2], mesh.Normals[v2], pov, refPlane);

                    Point2d u1 = SphericalFromLocalReflection(r1);
                    Point2d u2 = SphericalFromLocalReflection(r2);

                    double du = Math.Abs(u1.X - u2.X);
                    double halfWidth = NormalizeOutput ? 0.5 : Math.PI;
                    double fullWidth = NormalizeOutput ? 1.0 : (2.0 * Math.PI);
                    // Azimuth difference is taken the short way around the wrap, so an edge from
                    // 0.98 to 0.02 counts as 0.04 and not 0.96.
                    if (du > halfWidth) du = fullWidth - du;

                    double dv = Math.Abs(u1.Y - u2.Y);

                    // Both differences are compared with the same threshold in whatever units
                    // NormalizeOutput selects.
                    if (du > angleThreshold || dv > angleThreshold)
                    {
                        edgesToSplit[e] = true;
                        anyEdgeSplit = true;
                    }
                }

                if (!anyEdgeSplit) break;

                // −1 marks an edge that is not split; GetEdgeMidpoint passes this value on to mean
                // "no midpoint".
                var edgeToMidpointIndex = Enumerable.Repeat(-1, mesh.TopologyEdges.Count).ToArray();
                Mesh newMesh = new Mesh();
                // Existing vertices keep their indices in the new mesh, so old face indices stay
                // valid and midpoints are appended after them.
                for (int i = 0; i < mesh.Vertices.Count; i++) newMesh.Vertices.Add(mesh.Vertices[i]);
                for (int i = 0; i < mesh.Normals.Count; i++) newMesh.Normals.Add(mesh.Normals[i]);

                for (int e = 0; e < mesh.TopologyEdges.Count; e++)
                {
                    if (edgesToSplit[e])
                    {
                        var pair = mesh.TopologyEdges.GetTopologyVertices(e);
                        int v1 = mesh.TopologyVertices.MeshVertexIndices(pair.I)[0];
                        int v2 = mesh.TopologyVertices.MeshVertexIndices(pair.J)[0];

                        Point3d mid = 0.5 * ((Point3d)mesh.Vertices[v1] + (Point3d)mesh.Vertices[v2]);
                        Vector3d midN = mesh.Normals[v1] + mesh.Normals[v2];
                        midN.Unitize();

                        // One midpoint per topology edge, shared by every face that uses the edge.
                        // This keeps faces on both sides of a split edge meeting without a gap.
                        edgeToMidpointIndex[e] = newMesh.Vertices.Count;
                        newMesh.Vertices.Add(mid);
                        newMesh.Normals.Add(midN);
                    }
                }

                for (int f = 0; f < mesh.Faces.Count; f++)
                {
                    var face = mesh.Faces[f];
                    int m01 = GetEdgeMidpoint(face.A, face.B, mesh, edgeToMidpointIndex);
                    int m12 = GetEdgeMidpoint(face.B, face.C, mesh, edgeToMidpointIndex);
                    int m20 = GetEdgeMidpoint(face.C, face.A, mesh, edgeToMidpointIndex);

                    // The number of split edges on the face selects how it is cut: 0 keeps it, 1
                    // makes two triangles, 2 makes three, and 3 makes four.
                    int splitCount = (m01 >= 0 ? 1 : 0) + (m12 >= 0 ? 1 : 0) + (m20 >= 0 ? 1 : 0);

                    if (splitCount == 0)
                    {
                        newMesh.Faces.AddFace(face.A, face.B, face.C);
                    }
                    else if (splitCount == 3)
                    {
                        newMesh.Faces.AddFace(face.A, m01, m20);
                        newMesh.Faces.AddFace(face.B, m12, m01);
                        newMesh.Faces.AddFace(face.C, m20, m12);
                        newMesh.Faces.AddFace(m01, m12, m20);
                    }
                    else if (splitCount == 1)
                    {
                        if (m01 >= 0)
                        {
                            newMesh.Faces.AddFace(face.A, m01, face.C);
                            newMesh.Faces.AddFace(m01, face.B, face.C);
                        }
                        else if (m12 >= 0)
                        {
                            newMesh.Faces.AddFace(face.B, m12, face.A);
                            newMesh.Faces.AddFace(m12, face.C, face.A);
                        }
                        else
                        {
                            newMesh.Faces.AddFace(face.C, m20, face.B);
                            newMesh.Faces.AddFace(m20, face.A, face.B);
                        }
                    }
                    else if (splitCount == 2)
                    {
                        if (m01 >= 0 && m12 >= 0)
                        {
                            // Cuts off the corner between the two split edges, then divides the
                            // remaining quadrilateral along the diagonal from the unsplit corner
                            // opposite it.
                            newMesh.Faces.AddFace(m01, face.B, m12);
                            newMesh.Faces.AddFace(face.A, m01, m12);
                            newMesh.Faces.AddFace(face.A, m12, face.C);
                        }
                        else if (m12 >= 0 && m20 >= 0)
                        {
                            newMesh.Faces.AddFace(m12, face.C, m20);
                            newMesh.Faces.AddFace(face.B, m12, m20);
                            newMesh.Faces.AddFace(face.B, m20, face.A);
                        }
                        else if (m20 >= 0 && m01 >= 0)
                        {
                            newMesh.Faces.AddFace(m20, face.A, m01);
                            newMesh.Faces.AddFace(face.C, m20, m01);
                            newMesh.Faces.AddFace(face.C, m01, face.B);
                        }
                    }
                }

                // The replacement mesh is built without topology of its own, so the next pass
                // reads fresh topology edges from it.
                mesh = newMesh;
            }

            return mesh;
        }

        private int GetEdgeMidpoint(int v1, int v2, Mesh m, int[] edgeToNewVertex)
        {
            // Maps face vertex indices to topology vertices, because the split marks are stored
            // per topology edge.
            int topIdx1 = m.TopologyVertices.TopologyVertexIndex(v1);
            int topIdx2 = m.TopologyVertices.TopologyVertexIndex(v2);
            int edgeIdx = m.TopologyEdges.GetEdgeIndex(topIdx1, topIdx2);
            // −1 is returned both when the vertices share no topology edge and, through the array,
            // when the edge was not marked.
            if (edgeIdx < 0) return -1;
            return edgeToNewVertex[edgeIdx];
        }
    }
}
