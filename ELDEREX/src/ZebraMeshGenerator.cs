/*
 * Builds a display mesh for zebra-stripe analysis. Each vertex normal reflects the ray from a
 * viewpoint, and the reflected vector is expressed in a plane's parameters. That 2D coordinate
 * becomes a stripe weight in [0,1): the angle about the plane origin in radial mode, otherwise a
 * repeating fraction of the first coordinate. Generate triangulates a copy, then repeatedly splits
 * edges whose end weights differ too much, with neighbouring faces sharing each midpoint. It then
 * passes every triangle through ProcessTriangle, which in radial mode cuts a small hole around the
 * pole where the coordinate reaches the origin, and emits the pieces as unshared triangles with
 * the weights in both texture coordinates.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;

namespace ELDEREX
{
    /// <summary>
    /// The properties below are read by every step of Generate, so they must be set before calling
    /// it.
    /// </summary>
    public class ZebraMeshGenerator
    {
        /// <summary>
        /// VertexAngles has one entry per vertex of RefinedMesh, in the same order, three per face.
        /// </summary>
        public class ZebraResult
        {
            public Mesh RefinedMesh { get; set; }
            public List<double> VertexAngles { get; set; }
        }

        /// <summary>
        /// Upper bound on subdivision passes; the loop stops sooner once no edge needs splitting,
        /// and zero leaves the triangulated copy as it is.
        /// </summary>
        public int MaxDepth { get; set; } = 3;
        /// <summary>
        /// Compared against the wrapped weight difference of an edge's two ends, which lies in [0,
        /// 0.5]; weights 0.10 and 0.20 differ by 0.10, which exceeds 0.05, so that edge is split.
        /// </summary>
        public double AngleThreshold { get; set; } = 0.05;
        public ZebraMappingMode Mode { get; set; }
        /// <summary>
        /// Fraction of the way from the pole to each corner at which the hole's inner corners are
        /// placed; 0.15 puts them 15% of the way out from the pole.
        /// </summary>
        public double HoleRadius { get; set; } = 0.15;

        /// <summary>
        /// In non-radial mode, the span of the first plane coordinate that covers one full weight
        /// cycle from 0 to 1; values below 1e-6 are treated as 1e-6.
        /// </summary>
        public double StripeScale { get; set; } = 10.0;

        public ZebraResult Generate(Mesh baseMesh, Point3d pointOfView, Plane zebraPlane)
        {
            if (baseMesh == null || !baseMesh.IsValid) return null;

            // A copy keeps the caller's mesh untouched, and triangulating it lets every later step
            // read only face.A, B and C.
            Mesh workMesh = baseMesh.DuplicateMesh();
            workMesh.Faces.ConvertQuadsToTriangles();
            // Normals are looked up by vertex index throughout, so each vertex needs one; they are
            // rebuilt only when there are fewer normals than vertices.
            if (workMesh.Normals.Count < workMesh.Vertices.Count)
            {
                workMesh.RebuildNormals();
                workMesh.UnifyNormals();
            }

            // 1. Perform watertight recursive subdivision
            Mesh refinedMesh = SubdivideMeshWatertight(workMesh, MaxDepth, AngleThreshold, pointOfView, zebraPlane);

            // 2. Collect the final triangles with their per-vertex stripe weights.
            List<Point3d> finalVertices = new List<Point3d>();
            List<Vector3d> finalNormals = new List<Vector3d>();
            List<MeshFace> finalFaces = new List<MeshFace>();
            List<double> finalAngles = new List<double>();

            for (int i = 0; i < refinedMesh.Faces.Count; i++)
            {
                MeshFace face = refinedMesh.Faces[i];
                Point3d p0 = refinedMesh.Vertices[face.A];
                Point3d p1 = refinedMesh.Vertices[face.B];
                Point3d p2 = refinedMesh.Vertices[face.C];
                Vector3d n0 = refinedMesh.Normals[face.A];
                Vector3d n1 = refinedMesh.Normals[face.B];
                Vector3d n2 = refinedMesh.Normals[face.C];

                Point2d uv0 = GetUV(p0, n0, pointOfView, zebraPlane);
                Point2d uv1 = GetUV(p1, n1, pointOfView, zebraPlane);
                Point2d uv2 = GetUV(p2, n2, pointOfView, zebraPlane);

                var chunks = ProcessTriangle(p0, p1, p2, n0, n1, n2, uv0, uv1, uv2, pointOfView, zebraPlane);

                foreach (var chunk in chunks)
                {
                    // Each chunk gets three fresh vertices instead of shared ones, so adjacent
                    // triangles can carry different weights at the same point; CreateTriangleData
                    // relies on this to lift a wrapping triangle's weights above 1 without
                    // affecting its neighbours.
                    int idx = finalVertices.Count;
                    finalVertices.Add(chunk.P0); finalVertices.Add(chunk.P1); finalVertices.Add(chunk.P2);
                    finalNormals.Add(chunk.N0); finalNormals.Add(chunk.N1); finalNormals.Add(chunk.N2);
                    finalFaces.Add(new MeshFace(idx, idx + 1, idx + 2));
                    finalAngles.Add(chunk.A0); finalAngles.Add(chunk.A1); finalAngles.Add(chunk.A2);
                }
            }

            // 3. Build the mesh and keep normals populated before assigning UVs.
            Mesh visualMesh = new Mesh();
            visualMesh.Vertices.AddVertices(finalVertices);
            // Normals are added in vertex order so normal i belongs to vertex i.
            foreach (Vector3d normal in finalNormals)
            {
                visualMesh.Normals.Add(normal);
            }
            visualMesh.Faces.AddFaces(finalFaces);
            // U and V both get the weight, so a texture varying along either axis shows the
            // stripes; weights can reach up to 1.5 after wrap lifting.
            Point2f[] uvs = new Point2f[finalAngles.Count];
            for (int i = 0; i < finalAngles.Count; i++)
            {
                float uv = (float)finalAngles[i];
                uvs[i] = new Point2f(uv, uv);
            }
            visualMesh.TextureCoordinates.SetTextureCoordinates(uvs);

            return new ZebraResult
            {
                RefinedMesh = visualMesh,
                VertexAngles = finalAngles
            };
        }

        /// <summary>
        /// Each pass marks edges, then rebuilds the mesh: old vertices and normals are copied with
        /// their indices unchanged, one midpoint is appended per marked edge, and each face is
        /// re-triangulated by how many of its edges were marked. Midpoints are keyed by topology
        /// edge, so two faces sharing an edge reuse the same new vertex and no crack opens between
        /// them.
        /// </summary>
        private Mesh SubdivideMeshWatertight(Mesh baseMesh, int maxDepth, double angleThreshold, Point3d pov, Plane zebraPlane)
        {
            Mesh current = baseMesh.DuplicateMesh();
            for (int iter = 0; iter < maxDepth; iter++)
            {
                bool[] edgesToSplit = new bool[current.TopologyEdges.Count];
                bool anySplit = false;

                // Check angular edges
                for (int e = 0; e < current.TopologyEdges.Count; e++)
                {
                    IndexPair pair = current.TopologyEdges.GetTopologyVertices(e);
                    // Only the first mesh vertex of each topology vertex supplies the position and
                    // normal used for that corner's weight.
                    int v1 = current.TopologyVertices.MeshVertexIndices(pair.I)[0];
                    int v2 = current.TopologyVertices.MeshVertexIndices(pair.J)[0];
                    Point2d a1 = GetUV(current.Vertices[v1], current.Normals[v1], pov, zebraPlane);
                    Point2d a2 = GetUV(current.Vertices[v2], current.Normals[v2], pov, zebraPlane);
                    double w1 = EvaluateWeight(a1);
                    double w2 = EvaluateWeight(a2);
                    double angleDiff = Math.Abs(w1 - w2);
                    // Weights wrap at 1, so the distance is taken around the circle: 0.95 and 0.05
                    // differ by 0.90, folded to 0.10.
                    if (angleDiff > 0.5) angleDiff = 1.0 - angleDiff;

                    if (angleDiff > angleThreshold) { edgesToSplit[e] = true; anySplit = true; }
                }

                // Check hole edges if in angular mode
                if (Mode == ZebraMappingMode.Radial)
                {
                    // A face whose parameter triangle contains the origin surrounds the pole,
                    // where the radial angle jumps; all its edges are split so the pole ends up in
                    // smaller faces.
                    for (int f = 0; f < current.Faces.Count; f++)
                    {
                        MeshFace face = current.Faces[f];
                        Point2d a = GetUV(current.Vertices[face.A], current.Normals[face.A], pov, zebraPlane);
                        Point2d b = GetUV(current.Vertices[face.B], current.Normals[face.B], pov, zebraPlane);
                        Point2d c = GetUV(current.Vertices[face.C], current.Normals[face.C], pov, zebraPlane);
                        if (PointInTriangle2D(0, 0, a.X, a.Y, b.X, b.Y, c.X, c.Y))
                        {
                            int[] faceEdges = current.TopologyEdges.GetEdgesForFace(f);
                            foreach (int e in faceEdges) { edgesToSplit[e] = true; anySplit = true; }
                        }
                    }
                }

                // A pass that marks nothing would copy the mesh unchanged, so iteration ends here.
                if (!anySplit) break;

                // -1 marks an edge with no midpoint; GetEdgeMidpoint returns it as is, which the
                // split counts below rely on.
                int[] edgeToNewVertex = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Repeat(-1, current.TopologyEdges.Count));
                Mesh nextMesh = new Mesh();
                // Copying in order keeps every old vertex index valid in nextMesh, so the old face
                // indices can be reused directly.
                for (int v = 0; v < current.Vertices.Count; v++) nextMesh.Vertices.Add(current.Vertices[v]);
                for (int n = 0; n < current.Normals.Count; n++) nextMesh.Normals.Add(current.Normals[n]);

                for (int e = 0; e < current.TopologyEdges.Count; e++)
                {
                    if (edgesToSplit[e])
                    {
                        IndexPair pair = current.TopologyEdges.GetTopologyVertices(e);
                        int v1 = current.TopologyVertices.MeshVertexIndices(pair.I)[0];
                        int v2 = current.TopologyVertices.MeshVertexIndices(pair.J)[0];
                        Point3d mp = 0.5 * ((Point3d)current.Vertices[v1] + (Point3d)current.Vertices[v2]);
                        // The midpoint normal is the normalized sum, pointing halfway between the
                        // two end normals.
                        Vector3d mn = (Vector3d)current.Normals[v1] + (Vector3d)current.Normals[v2]; mn.Unitize();
                        edgeToNewVertex[e] = nextMesh.Vertices.Count;
                        nextMesh.Vertices.Add(mp); nextMesh.Normals.Add(mn);
                    }
                }

                // Every new face keeps the A, B, C turning order, so the orientation of the
                // original face is preserved.
                for (int f = 0; f < current.Faces.Count; f++)
                {
                    MeshFace face = current.Faces[f];
                    int m01 = GetEdgeMidpoint(face.A, face.B, current, edgeToNewVertex);
                    int m12 = GetEdgeMidpoint(face.B, face.C, current, edgeToNewVertex);
                    int m20 = GetEdgeMidpoint(face.C, face.A, current, edgeToNewVertex);
                    int splitCount = (m01 >= 0 ? 1 : 0) + (m12 >= 0 ? 1 : 0) + (m20 >= 0 ? 1 : 0);

                    if (splitCount == 0) nextMesh.Faces.AddFace(face.A, face.B, face.C);
                    else if (splitCount == 3)
                    {
                        nextMesh.Faces.AddFace(face.A, m01, m20);
                        nextMesh.Faces.AddFace(face.B, m12, m01);
                        nextMesh.Faces.AddFace(face.C, m20, m12);
                        nextMesh.Faces.AddFace(m01, m12, m20);
                    }
                    else if (splitCount == 1)
                    {
                        // One marked edge: the face is cut from that midpoint to the opposite
                        // corner, giving two triangles.
                        if (m01 >= 0) { nextMesh.Faces.AddFace(face.A, m01, face.C); nextMesh.Faces.AddFace(m01, face.B, face.C); }
                        else if (m12 >= 0) { nextMesh.Faces.AddFace(face.B, m12, face.A); nextMesh.Faces.AddFace(m12, face.C, face.A); }
                        else { nextMesh.Faces.AddFace(face.C, m20, face.B); nextMesh.Faces.AddFace(m20, face.A, face.B); }
                    }
                    else if (splitCount == 2)
                    {
                        // Two marked edges: the corner between them becomes its own triangle, and
                        // the remaining quad is split along a diagonal from the corner opposite
                        // that corner.
                        if (m01 >= 0 && m12 >= 0) { nextMesh.Faces.AddFace(m01, face.B, m12); nextMesh.Faces.AddFace(face.A, m01, m12); nextMesh.Faces.AddFace(face.A, m12, face.C); }
                        else if (m12 >= 0 && m20 >= 0) { nextMesh.Faces.AddFace(m12, face.C, m20); nextMesh.Faces.AddFace(face.B, m12, m20); nextMesh.Faces.AddFace(face.B, m20, face.A); }
                        else if (m20 >= 0 && m01 >= 0) { nextMesh.Faces.AddFace(m20, face.A, m01); nextMesh.Faces.AddFace(face.C, m20, m01); nextMesh.Faces.AddFace(face.C, m01, face.B); }
                    }
                }
                current = nextMesh;
            }
            return current;
        }

        /// <summary>
        /// Maps two mesh vertex indices to their topology edge in m and returns that edge's
        /// midpoint index in the next mesh; a negative edge index also yields -1.
        /// </summary>
        private int GetEdgeMidpoint(int v1, int v2, Mesh m, int[] edgeToNewVertex)
        {
            int t1 = m.TopologyVertices.TopologyVertexIndex(v1);
            int t2 = m.TopologyVertices.TopologyVertexIndex(v2);
            int e = m.TopologyEdges.GetEdgeIndex(t1, t2);
            return e >= 0 ? edgeToNewVertex[e] : -1;
        }

        /// <summary>
        /// One output triangle: corner positions, corner normals and the per-corner stripe weights
        /// A0 to A2.
        /// </summary>
        private struct TriangleData
        {
            public Point3d P0, P1, P2;
            public Vector3d N0, N1, N2;
            public double A0, A1, A2;
        }

        /// <summary>
        /// In radial mode a triangle touching or containing the pole is replaced by triangles that
        /// leave a hole around it; every other triangle is passed through whole.
        /// </summary>
        private List<TriangleData> ProcessTriangle(Point3d p0, Point3d p1, Point3d p2, Vector3d n0, Vector3d n1, Vector3d n2, Point2d uv0, Point2d uv1, Point2d uv2, Point3d pov, Plane zebraPlane)
        {
            List<TriangleData> result = new List<TriangleData>();
            double r = HoleRadius;

            if (Mode == ZebraMappingMode.Radial)
            {
                // A corner lying on the pole is cut off; the arguments are rotated so that corner
                // is always passed to CutCorner last.
                if (uv0.DistanceTo(new Point2d(0, 0)) < 1e-6) return CutCorner(p1, p2, p0, n1, n2, n0, uv1, uv2, uv0, r, pov, zebraPlane);
                if (uv1.DistanceTo(new Point2d(0, 0)) < 1e-6) return CutCorner(p2, p0, p1, n2, n0, n1, uv2, uv0, uv1, r, pov, zebraPlane);
                if (uv2.DistanceTo(new Point2d(0, 0)) < 1e-6) return CutCorner(p0, p1, p2, n0, n1, n2, uv0, uv1, uv2, r, pov, zebraPlane);

                if (PointInTriangle2D(0, 0, uv0.X, uv0.Y, uv1.X, uv1.Y, uv2.X, uv2.Y))
                {
                    double wA, wB, wC;
                    // The origin's barycentric weights in parameter space locate the pole in 3D,
                    // treating the mapping as linear across the face.
                    GetBarycentricWeights(new Point2d(0, 0), uv0, uv1, uv2, out wA, out wB, out wC);
                    Point3d pPole = wA * p0 + wB * p1 + wC * p2;
                    Vector3d nPole = wA * n0 + wB * n1 + wC * n2;

                    // Generate exact smaller triangle in REAL 3D
                    Point3d pH0 = pPole + r * (p0 - pPole);
                    Point3d pH1 = pPole + r * (p1 - pPole);
                    Point3d pH2 = pPole + r * (p2 - pPole);
                    Vector3d nH0 = nPole + r * (n0 - nPole); nH0.Unitize();
                    Vector3d nH1 = nPole + r * (n1 - nPole); nH1.Unitize();
                    Vector3d nH2 = nPole + r * (n2 - nPole); nH2.Unitize();

                    // Inner corners' parameters are scaled toward the origin instead of being
                    // recomputed by GetUV; a positive scale keeps the radial angle, so each inner
                    // corner gets the same weight as its outer corner.
                    Point2d uvpa = new Point2d(uv0.X * r, uv0.Y * r);
                    Point2d uvpb = new Point2d(uv1.X * r, uv1.Y * r);
                    Point2d uvpc = new Point2d(uv2.X * r, uv2.Y * r);

                    // Two triangles per side fill the band between the outer and inner triangles;
                    // the inner triangle is never added, which leaves the hole.
                    result.AddRange(CutSeamExact(p0, p1, pH1, n0, n1, nH1, uv0, uv1, uvpb, pov, zebraPlane));
                    result.AddRange(CutSeamExact(p0, pH1, pH0, n0, nH1, nH0, uv0, uvpb, uvpa, pov, zebraPlane));
                    result.AddRange(CutSeamExact(p1, p2, pH2, n1, n2, nH2, uv1, uv2, uvpc, pov, zebraPlane));
                    result.AddRange(CutSeamExact(p1, pH2, pH1, n1, nH2, nH1, uv1, uvpc, uvpb, pov, zebraPlane));
                    result.AddRange(CutSeamExact(p2, p0, pH0, n2, n0, nH0, uv2, uv0, uvpa, pov, zebraPlane));
                    result.AddRange(CutSeamExact(p2, pH0, pH2, n2, nH0, nH2, uv2, uvpa, uvpc, pov, zebraPlane));

                    return result;
                }
            }

            return CutSeamExact(p0, p1, p2, n0, n1, n2, uv0, uv1, uv2, pov, zebraPlane);
        }

        /// <summary>
        /// Keeps the quad pA, pB, pb, pa as two triangles and drops the small triangle between the
        /// pole and pa, pb, so the pole corner becomes a hole.
        /// </summary>
        private List<TriangleData> CutCorner(Point3d pA, Point3d pB, Point3d pPole, Vector3d nA, Vector3d nB, Vector3d nPole, Point2d uvA, Point2d uvB, Point2d uvPole, double r, Point3d pov, Plane zebraPlane)
        {
            List<TriangleData> c = new List<TriangleData>();
            Point3d pa = pPole + r * (pA - pPole); Point3d pb = pPole + r * (pB - pPole);
            Vector3d Na = nPole + r * (nA - nPole); Na.Unitize();
            Vector3d Nb = nPole + r * (nB - nPole); Nb.Unitize();
            Point2d uvpa = new Point2d(uvA.X * r, uvA.Y * r);
            Point2d uvpb = new Point2d(uvB.X * r, uvB.Y * r);

            c.AddRange(CutSeamExact(pA, pB, pb, nA, nB, Nb, uvA, uvB, uvpb, pov, zebraPlane));
            c.AddRange(CutSeamExact(pA, pb, pa, nA, Nb, Na, uvA, uvpb, uvpa, pov, zebraPlane));
            return c;
        }

        /// <summary>
        /// Wraps one triangle's data in a list without splitting it, so callers can collect results
        /// with AddRange.
        /// </summary>
        private List<TriangleData> CutSeamExact(Point3d p0, Point3d p1, Point3d p2, Vector3d n0, Vector3d n1, Vector3d n2, Point2d uv0, Point2d uv1, Point2d uv2, Point3d pov, Plane zebraPlane)
        {
            return new List<TriangleData> { CreateTriangleData(p0, p1, p2, n0, n1, n2, uv0, uv1, uv2, zebraPlane) };
        }

        /// <summary>
        /// Reflects the incoming direction about n (a true mirror reflection when n has unit
        /// length), then treats the reflected vector as a point and takes its parameters on the
        /// plane, i.e. its coordinates along the plane's axes relative to the plane origin.
        /// </summary>
        private Point2d GetUV(Point3d p, Vector3d n, Point3d pov, Plane zebraPlane)
        {
            Vector3d I = p - pov;
            Vector3d R = I - 2.0 * (I * n) * n;
            double u, v;
            zebraPlane.ClosestParameter((Point3d)R, out u, out v);
            return new Point2d(u, v);
        }

        private double EvaluateWeight(Point2d uv)
        {
            if (Mode == ZebraMappingMode.Radial)
            {
                // The exact origin has no angle and is given weight 0.
                if (Math.Abs(uv.X) < 1e-12 && Math.Abs(uv.Y) < 1e-12)
                    return 0.0;
                // The angle about the origin maps to [0,1): uv (0, -1) gives -π/2, shifted to
                // 3π/2, then divided by 2π gives 0.75.
                double angle = Math.Atan2(uv.Y, uv.X);
                if (angle < 0) angle += 2.0 * Math.PI;
                return angle / (2.0 * Math.PI);
            }
            else
            {
                double scale = Math.Max(StripeScale, 1e-6);
                // Fractional part of uv.X over the scale: uv.X = 25 with scale 10 gives 2.5 - 2 =
                // 0.5; uv.X = -3 gives -0.3 - (-1) = 0.7.
                double val = uv.X / scale - Math.Floor(uv.X / scale);
                return val < 0.0 ? val + 1.0 : val;
            }
        }

        private TriangleData CreateTriangleData(Point3d p0, Point3d p1, Point3d p2, Vector3d n0, Vector3d n1, Vector3d n2, Point2d uv0, Point2d uv1, Point2d uv2, Plane zebraPlane)
        {
            double w0 = EvaluateWeight(uv0);
            double w1 = EvaluateWeight(uv1);
            double w2 = EvaluateWeight(uv2);

            // Any pair more than 0.5 apart is treated as straddling the wrap, and lifting values
            // below 0.5 by 1 makes them contiguous: 0.9, 0.95, 0.05 become 0.9, 0.95, 1.05, so
            // interpolation across the face runs 0.95 to 1.05 instead of sweeping back through all
            // values.
            if (Math.Abs(w0 - w1) > 0.5 || Math.Abs(w1 - w2) > 0.5 || Math.Abs(w2 - w0) > 0.5)
            {
                if (w0 < 0.5) w0 += 1.0;
                if (w1 < 0.5) w1 += 1.0;
                if (w2 < 0.5) w2 += 1.0;
            }

            return new TriangleData
            {
                P0 = p0,
                P1 = p1,
                P2 = p2,
                N0 = n0,
                N1 = n1,
                N2 = n2,
                A0 = w0,
                A1 = w1,
                A2 = w2
            };
        }

        /// <summary>
        /// Solves for the weights with p = w0·a + w1·b + w2·c; for p = (0,0), a = (1,0), b = (0,1),
        /// c = (-1,-1), den is 3 and all three weights are 1/3.
        /// </summary>
        private void GetBarycentricWeights(Point2d p, Point2d a, Point2d b, Point2d c, out double w0, out double w1, out double w2)
        {
            double den = (b.Y - c.Y) * (a.X - c.X) + (c.X - b.X) * (a.Y - c.Y);
            if (Math.Abs(den) < 1e-12)
            {
                // A collinear or near-collinear triangle gives equal weights, which places the
                // point at the centroid.
                w0 = w1 = w2 = 1.0 / 3.0;
                return;
            }
            w0 = ((b.Y - c.Y) * (p.X - c.X) + (c.X - b.X) * (p.Y - c.Y)) / den;
            w1 = ((c.Y - a.Y) * (p.X - c.X) + (a.X - c.X) * (p.Y - c.Y)) / den;
            w2 = 1.0 - w0 - w1;
        }

        /// <summary>
        /// Sign test on three cross products; a zero counts as neither sign, so points on an edge
        /// or a corner count as inside.
        /// </summary>
        private bool PointInTriangle2D(double px, double py, double x1, double y1, double x2, double y2, double x3, double y3)
        {
            double d1 = (px - x2) * (y1 - y2) - (x1 - x2) * (py - y2);
            double d2 = (px - x3) * (y2 - y3) - (x2 - x3) * (py - y3);
            double d3 = (px - x1) * (y3 - y1) - (x3 - x1) * (py - y1);
            bool hasNeg = (d1 < 0) || (d2 < 0) || (d3 < 0);
            bool hasPos = (d1 > 0) || (d2 > 0) || (d3 > 0);
            return !(hasNeg && hasPos);
        }
    }
}
