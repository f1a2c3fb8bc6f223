/*
 * Tests of the mesh-analysis and mesh-topology components. Each test runs a component by its
 * display name, with input names and values given in alternating pairs, then checks outputs by
 * index against values worked out by hand. The meshes are small: flat grids, a box floating over a
 * grid, and the two appended into one mesh. The helpers read an output as doubles, or check that a
 * mesh came back with varied vertex colours. Expected arrays take vertex k of Grid(3) to be the
 * point (k % 4, k / 4), so they run row by row from y = 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Xunit;
using static Tests.Jobs;

namespace Tests
{
    /// <summary>The MeshCalc and CurveOnMesh jobs on small meshes made here.</summary>
    public class MeshCalcJobsTests
    {
        /// A box 2 x 4 x 1 floating one unit above the 4 x 4 grid, over x in [0, 2].
        static Mesh BoxAbove() => Mesh.CreateFromBox(new Box(new BoundingBox(0, 0, 1, 2, 4, 2)), 2, 4, 1);

        /// <summary>
        /// Appending puts the grid's 25 vertices first and the box's after them, so any index below
        /// 25 is a grid vertex. The occlusion tests rely on this when they look up vertex 11 or
        /// start their loop at 25.
        /// </summary>
        static Mesh Scene() { var m = Grid(4); m.Append(BoxAbove()); return m; }

        static double[] Nums(GH_Component c, int i) => c.Out(i).Select(Convert.ToDouble).ToArray();

        /// <summary>
        /// A mesh passes only if it has exactly one colour per vertex and at least two distinct
        /// colours. A mesh with no colours fails, and so does one painted a single colour.
        /// </summary>
        static void AssertColoured(Mesh m)
        {
            Assert.Equal(m.Vertices.Count, m.VertexColors.Count);
            Assert.True(m.VertexColors.Cast<System.Drawing.Color>().Select(x => x.ToArgb()).Distinct().Count() > 1);
        }

        static Point3d FaceCentre(Mesh m, int f) => m.Faces.GetFaceCenter(f);

        // ---------- CurveOnMesh ----------

        [Fact]
        public void EdgeRingCrossesTheColumnOfQuads()
        {
            // Output 0 holds the ring's lines and output 1 the matching topology edge indexes. A
            // fresh Grid(3) is built to turn those indexes back into lines, since both grids share
            // one layout.
            var c = Jobs.Run("Edges Ring From Multiple Meshes", "Meshes", Grid(3), "EdgeIndex", "0");
            var lines = c.Out(0).Cast<Line>().ToList();
            var mesh = Grid(3);
            // Edge 0 runs from (0,0) to (1,0); its ring is the x-edges of the first column, one per row.
            Assert.Equal(new double[] { 0, 1, 2, 3 }, lines.Select(l => l.From.Y).ToArray());
            // Each line is a unit edge along x in the first column: both ends have the same y, and
            // the smaller x is 0 whichever way the edge was drawn.
            Assert.All(lines, l => Assert.True(Math.Abs(l.From.X - l.To.X) == 1 && l.From.Y == l.To.Y && Math.Min(l.From.X, l.To.X) == 0));
            var idx = c.Out(1).Cast<int>().ToList();
            // Each returned index, mapped back to its edge on the identical grid, must give the
            // same row as the line at the same position, so lines and indexes stay paired in
            // order.
            Assert.Equal(lines.Select(l => l.From.Y).ToList(), idx.Select(e => mesh.TopologyEdges.EdgeLine(e).From.Y).ToList());
        }

        [Theory]
        [InlineData("true", new double[] { 3, 2, 1, 0 })]
        [InlineData("false", new double[] { 0, 1, 2, 3 })]
        public void EdgeRingFromAnInnerEdgeRunsBothWaysInTheOrderReverseSets(string reverse, double[] rows)
        {
            // Edge 7 runs from (0,1) to (1,1), between two quads: the ring reaches both borders.
            var c = Jobs.Run("Edges Ring From Multiple Meshes", "Meshes", Grid(3), "EdgeIndex", "7", "Reverse", reverse);
            // Only the start y of each line is compared, which is enough to read the row each ring
            // edge sits in and the order the rows come in.
            Assert.Equal(rows, c.Out(0).Cast<Line>().Select(l => l.From.Y).ToArray());
        }

        [Fact]
        public void EdgeRingTreeGivesABranchPerMeshAndIndexAndSkipsBadIndexes()
        {
            // Two identical meshes share the index list "0;999", and Number 1 limits the walk. In
            // the expected paths the middle element tells the two meshes apart.
            var c = Jobs.Run("Edges Ring From Multiple Meshes", "Meshes", new[] { Grid(3), Grid(3) }, "EdgeIndex", "0;999", "Number", "1");
            // One branch of indexes serves both meshes; index 999 is out of range and gives no branch; one step only.
            Assert.Equal(new[] { "{0;0;0}", "{0;1;0}" }, c.Params.Output[0].VolatileData.Paths.Select(p => p.ToString()).ToArray());
            // With Number 1 every branch holds exactly two lines.
            Assert.All(c.Branches(0), b => Assert.Equal(2, b.Count));
        }

        [Fact]
        public void FaceLoopGivesTheQuadsAlongTheRing()
        {
            // Edge 0 lies on the bottom border, so the face loop runs up the first column.
            var c = Jobs.Run("Face Loop", "Mesh", Grid(3), "EdgeIndex", "0");
            var faces = c.Out(0).Cast<int>().ToList();
            var grid = Grid(3);
            // The faces come in row order: their centres have y 0.5, 1.5 and 2.5, and x 0.5 in
            // every case.
            Assert.Equal(new[] { 0.5, 1.5, 2.5 }, faces.Select(f => FaceCentre(grid, f)).Select(p => p.Y).ToArray());
            Assert.All(faces, f => Assert.Equal(0.5, FaceCentre(grid, f).X, 9));
            // Output 1 is the loop as a mesh of its own. Its three quads share edges, so it has 4
            // rows × 2 = 8 vertices rather than 3 × 4 = 12.
            var loop = c.Out<Mesh>(1);
            Assert.Equal(3, loop.Faces.Count);
            Assert.Equal(8, loop.Vertices.Count);
        }

        [Fact]
        public void FaceLoopClosesAroundABoxUnlessNumberStopsIt()
        {
            // A local function, so the run and the check each get a separate but identical box
            // with two divisions per side.
            Mesh Box() => Mesh.CreateFromBox(new Box(new BoundingBox(0, 0, 0, 2, 2, 2)), 2, 2, 2);
            var faces = Jobs.Run("Face Loop", "Mesh", Box(), "EdgeIndex", "0").Out(0).Cast<int>().ToList();
            var box = Box();
            var centres = faces.Select(f => FaceCentre(box, f)).ToList();
            // Four sides, two quads each, all centred in one slice of the box.
            Assert.Equal(8, faces.Distinct().Count());
            // For some axis k, all eight centres share the same coordinate. This shows the loop
            // lies in one slice across the box without fixing which axis that is.
            Assert.Contains(Enumerable.Range(0, 3), k => centres.All(p => Math.Abs(p[k] - centres[0][k]) < 1e-9));
            // With Number 3 the loop stops at four faces instead of closing on all eight.
            Assert.Equal(4, Jobs.Run("Face Loop", "Mesh", Box(), "EdgeIndex", "0", "Number", "3").Out(0).Count);
        }

        [Fact]
        public void FaceRingsGrowFromTheVertexWithWeightsPerRing()
        {
            // Vertex 5 of Grid(3) is the point (1,1).
            var c = Jobs.Run("Faces Ring From Multiple Meshes", "Meshes", Grid(3), "Vertex Index", "5");
            var rings = c.Branches(0).Select(b => b.Cast<int>().OrderBy(x => x).ToArray()).ToList();
            // Ring 0 is the four faces around vertex 5. Ring 1 is the other five faces of the 3 ×
            // 3 grid, so 4 + 5 = 9 faces in all.
            Assert.Equal(new[] { 0, 1, 3, 4 }, rings[0]);
            Assert.Equal(new[] { 2, 5, 6, 7, 8 }, rings[1]);
            // Vertex (1,1) is ring 1, the vertices of the four faces round it ring 2, the rest ring 3.
            Assert.Equal(new double[] { 2, 2, 2, 3, 2, 1, 2, 3, 2, 2, 2, 3, 3, 3, 3, 3 }, Nums(c, 2));
            var meshes = c.Out(1).Cast<Mesh>().ToList();
            // Output 1 gives one mesh per ring, of 4 and 5 faces, and each carries a colour per
            // vertex.
            Assert.Equal(new[] { 4, 5 }, meshes.Select(m => m.Faces.Count).ToArray());
            Assert.All(meshes, m => Assert.Equal(m.Vertices.Count, m.VertexColors.Count));
            // A null mesh, as a failed component upstream gives, is passed over.
            c = Jobs.Run("Faces Ring From Multiple Meshes", "Meshes", new object[] { null, Grid(3) }, "Vertex Index", "5");
            // Even with a null first item, branch 0's first ring is still the grid's four faces
            // round vertex 5.
            Assert.Equal(new[] { 0, 1, 3, 4 }, c.Branches(0)[0].Cast<int>().OrderBy(x => x).ToArray());
        }

        [Theory]
        [InlineData("1.1,0.9,0.1", 10000, 2)] // a point picks its nearest vertex (5)
        [InlineData("5", 1, 1)]               // Limit stops after the first ring; vertices not reached keep 0
        public void FaceRingsTakeAPointAndStopAtTheLimit(string vertex, int limit, int rings)
        {
            // Both cases start from vertex 5, because (1.1, 0.9, 0.1) is nearest to (1, 1, 0). A
            // limit of 10000 runs out of faces after two rings on this grid.
            var c = Jobs.Run("Faces Ring From Multiple Meshes", "Meshes", Grid(3), "Vertex Index", vertex, "Limit", limit.ToString());
            Assert.Equal(rings, c.Branches(0).Count);
            Assert.Equal(new[] { 0, 1, 3, 4 }, c.Branches(0)[0].Cast<int>().OrderBy(x => x).ToArray());
            Assert.Equal(1, Nums(c, 2)[5]);
            // Vertex 15 is (3,3), the far corner. It reaches weight 3 when the second ring is
            // walked and stays 0 when the limit stops at one ring.
            Assert.Equal(rings == 1 ? 0 : 3, Nums(c, 2)[15]);
        }

        [Fact]
        public void EvaluateVectorInterpolatesOnTheClosestFaceAndGivesZeroFarAway()
        {
            // Vector k equals vertex k's own position (k % 4, k / 4, 0). A field interpolated
            // linearly on the flat grid therefore returns the x and y of the point where it is
            // evaluated.
            var vectors = Enumerable.Range(0, 16).Select(k => (object)new Vector3d(k % 4, k / 4, 0)).ToList();
            // The first point hangs 2 above (1.5, 0.5). The second, (20,20,20), is far outside the
            // grid.
            var c = Jobs.Run("Evaluate Vector on Mesh", "Mesh", Grid(3), "Vectors", vectors, "Points", "1.5,0.5,2;20,20,20");
            Assert.Empty(c.Errors());
            var v = c.Out(0).Cast<Vector3d>().ToList();
            // The closest point of the first query on the grid is (1.5, 0.5, 0), so the
            // interpolated vector equals that position.
            Assert.True(v[0].EpsilonEquals(new Vector3d(1.5, 0.5, 0), 1e-6));
            // Output 1 is the face normal, +Z on the flat grid.
            Assert.True(c.Out(1).Cast<Vector3d>().First().EpsilonEquals(Vector3d.ZAxis, 1e-6));
            // Output 2 is the vector crossed with that normal: (1.5, 0.5, 0) × (0, 0, 1) = (0.5,
            // −1.5, 0).
            Assert.True(c.Out(2).Cast<Vector3d>().First().EpsilonEquals(new Vector3d(0.5, -1.5, 0), 1e-6));
            // Farther than the mesh's diagonal: no face, zero vectors.
            Assert.Equal(Vector3d.Zero, v[1]);
        }

        [Fact]
        public void EvaluateWeightBlendsVertexWeightsPerBranchAndNaNFarAway()
        {
            Mesh grid = Grid(3);
            // Weight k is k % 4 + 10·(k / 4), which is x + 10y at vertex k. "|" splits the points
            // into two branches: two points, then one.
            var c = Jobs.Run("Evaluate Weight on Mesh", "Mesh", grid, "Weights", string.Join(";", Enumerable.Range(0, 16).Select(k => k % 4 + 10 * (k / 4))),
                "Points", "1.5,0.5,2;2.25,2.75,-1|9,9,9");
            // The mesh given keeps its quads.
            Assert.Equal(9, grid.Faces.QuadCount);
            var b = c.Branches(0);
            // Weight x + 10 y at the closest point.
            Assert.Equal(6.5, (double)b[0][0], 9);
            Assert.Equal(29.75, (double)b[0][1], 9);
            // The far point (9,9,9) in branch 1 finds no face and gives NaN, not 0.
            Assert.True(double.IsNaN((double)b[1][0]));
        }

        // ---------- MeshCalc ----------

        [Fact]
        public void ScalarFieldOnMeshEvaluatesTheTextFunctionAtEachVertex()
        {
            // Output 1 lists the field's value per vertex in vertex order, and output 0 is the
            // coloured mesh.
            var c = Jobs.Run("Scalar Field On Mesh", "Mesh", Grid(3), "Scalar Field", "x+2*y");
            // Vertex k at (k % 4, k / 4) gives k % 4 + 2·(k / 4). For example, vertex 5 → 1 + 2 =
            // 3.
            Assert.Equal(Enumerable.Range(0, 16).Select(k => (double)(k % 4 + 2 * (k / 4))).ToArray(), Nums(c, 1));
            AssertColoured(c.Out<Mesh>(0));
        }

        [Fact]
        public void ScalarFieldOnMeshTakesANumberOrADelegate()
        {
            // The text "3" is a constant field, so every vertex of the one-quad Grid(1) gets 3.
            Assert.All(Nums(Jobs.Run("Scalar Field On Mesh", "Mesh", Grid(1), "Scalar Field", "3"), 1), w => Assert.Equal(3, w));
            Func<Point3d, double> f = p => p.X * p.Y;
            // A delegate is called per vertex. Of Grid(1)'s four corners, only (1,1) has a
            // non-zero product x·y, and it comes last.
            Assert.Equal(new double[] { 0, 0, 0, 1 }, Nums(Jobs.Run("Scalar Field On Mesh", "Mesh", Grid(1), "Scalar Field", f), 1));
        }

        [Fact]
        public void FastNoiseOnMeshGivesTheFieldValuesAtTheVertices()
        {
            var c = Jobs.Run("Fast Noise Lite on Mesh", "Mesh", Grid(3), "Frequency", "0.3");
            var noise = Nums(c, 1);
            // Output 2 hands out the noise as a delegate. Calling it at each vertex must match
            // output 1 to six places, which shows the mesh values come from that same field.
            var field = c.Out<Func<Point3d, double>>(2);
            var grid = Grid(3);
            for (int i = 0; i < 16; i++) Assert.Equal(field(grid.Vertices[i]), noise[i], 6);
            // Values stay within [−1, 1] and vary: more than 8 distinct values among 16 vertices.
            Assert.All(noise, n => Assert.InRange(n, -1, 1));
            Assert.True(noise.Distinct().Count() > 8);
            AssertColoured(c.Out<Mesh>(0));
            // Invert negates each value exactly, vertex by vertex.
            var inverted = Nums(Jobs.Run("Fast Noise Lite on Mesh", "Mesh", Grid(3), "Frequency", "0.3", "Invert", "true"), 1);
            Assert.Equal(noise.Select(n => -n).ToArray(), inverted);
            // The Rotation 3d input (default 1, ImproveXYPlanes) reaches the noise: None gives other values.
            Assert.NotEqual(noise, Nums(Jobs.Run("Fast Noise Lite on Mesh", "Mesh", Grid(3), "Frequency", "0.3", "Rotation 3d", "0"), 1));
        }

        [Fact]
        public void AmbientOcclusionHemisphereSeesTheBoxOverhead()
        {
            // With only the ray count set, and Calculate not set to true, output 1 stays empty.
            Assert.Empty(Jobs.Run("Ambient Occlusion on Mesh, Hemisphere", "Mesh", Scene(), "Number of rays", "10").Out(1));
            // 400 rays keep the sampled fractions steady enough for the ranges asserted below.
            var c = Jobs.Run("Ambient Occlusion on Mesh, Hemisphere", "Mesh", Scene(), "Number of rays", "400", "Calculate", "true");
            var ao = Nums(c, 1);
            var scene = Scene();
            // Nothing above the box's top: all rays escape. Under the box (1,2,0) about 56% of the sky is open.
            for (int i = 25; i < scene.Vertices.Count; i++) if (scene.Vertices[i].Z == 2 && scene.Normals[i].Z > 0.9) Assert.Equal(1, ao[i]);
            // Vertex 11 of Grid(4) is 1 + 2·5, the point (1, 2, 0), under the middle of the box.
            // The range leaves room for sampling noise around 56%.
            Assert.InRange(ao[11], 0.44, 0.69);
            AssertColoured(c.Out<Mesh>(0));
        }

        [Fact]
        public void AmbientOcclusionSphereAlsoCountsRaysIntoTheSurface()
        {
            var c = Jobs.Run("Ambient Occlusion on Mesh, Sphere", "Mesh", Scene(), "Number of rays", "400", "Calculate", "true");
            // Under the box: half the sphere goes into the ground, 44% of the upper half into the box.
            Assert.InRange(Nums(c, 1)[11], 0.15, 0.42);
        }

        [Fact]
        public void AmbientOcclusionSunIsZeroInTheBoxShadowAndOneOutside()
        {
            // The sun points straight down with a 1° cone, so the box's shadow falls on x in [0,
            // 2].
            var c = Jobs.Run("Ambient Occlusion on mesh, Sun", "Mesh", Scene(), "Vector", "0,0,1", "Angle°", "1", "Number of rays", "20", "Calculate", "true");
            var ao = Nums(c, 1);
            // In Grid(4), vertex j·5 + i is (i, j). Column 1 lies under the box for rows 1 to 3,
            // while rows 0 and 4 sit under its edges and are left out.
            foreach (int j in new[] { 1, 2, 3 }) Assert.Equal(0, ao[j * 5 + 1]);
            // Columns 3 and 4 lie past the box's x = 2 in every row and are fully lit.
            for (int j = 0; j <= 4; j++) { Assert.Equal(1, ao[j * 5 + 3]); Assert.Equal(1, ao[j * 5 + 4]); }
        }

        [Fact]
        public void MeshesAmbientOcclusionJoinsABranchAndSplitsTheValuesPerMesh()
        {
            var meshes = new[] { Grid(4), BoxAbove() };
            // As in the single-mesh case, output 1 stays empty until Calculate is true.
            Assert.Empty(Jobs.Run("Ambient Occlusion on meshes, HemiSphere", "Meshes", meshes, "Number of rays", "10").Out(1));
            // Both meshes go in as items of one branch, and occlusion is computed over them
            // together.
            var c = Jobs.Run("Ambient Occlusion on meshes, HemiSphere", "Meshes", new[] { Grid(4), BoxAbove() }, "Number of rays", "400", "Smoothing", "0", "Calculate", "true");
            var b = c.Branches(1);
            // Output 1 splits the values back into one list per mesh: 25 for Grid(4), then one per
            // box vertex.
            Assert.Equal(new[] { 25, meshes[1].Vertices.Count }, b.Select(x => x.Count).ToArray());
            // The box shades the grid though it is another mesh of the branch.
            Assert.InRange((double)b[0][11], 0.44, 0.69);
            // The box's upward-facing vertices see the whole sky and get exactly 1.
            for (int i = 0; i < meshes[1].Vertices.Count; i++) if (meshes[1].Normals[i].Z > 0.9) Assert.Equal(1, (double)b[1][i]);
            // Output 0 keeps the coloured meshes together in a single branch, grid first.
            var coloured = c.Branches(0);
            Assert.Single(coloured);
            Assert.Equal(2, coloured[0].Count);
            AssertColoured((Mesh)coloured[0][0]);
        }

        [Fact]
        public void CurvatureEdgesOnAFold()
        {
            // Two unit quads fold at a right angle along the edge (1,0,0)–(1,1,0): a floor in z =
            // 0 and a wall in x = 1 rising to z = 1.
            Mesh Roof()
            {
                var m = new Mesh();
                foreach (var p in new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(1, 1, 0), new Point3d(0, 1, 0), new Point3d(1, 0, 1), new Point3d(1, 1, 1) }) m.Vertices.Add(p);
                m.Faces.AddFace(0, 1, 2, 3); m.Faces.AddFace(2, 1, 4, 5); m.Normals.ComputeNormals();
                return m;
            }
            // Unitize false keeps raw values. Outputs 0 and 1 give one value per edge, in the
            // order of output 2's lines.
            var c = Jobs.Run("Mesh Curvature Edges", "Mesh", Roof(), "Unitize", "false");
            var edges = c.Out(2).Cast<Line>().ToList();
            var ext = Nums(c, 0); var lat = Nums(c, 1);
            for (int i = 0; i < edges.Count; i++)
            {
                // fold is the shared edge itself. onFold is any other edge with one end on it: the
                // floor's two side edges and the wall's two uprights.
                bool fold = edges[i].From.X == 1 && edges[i].To.X == 1 && edges[i].From.Z == 0 && edges[i].To.Z == 0;
                bool onFold = !fold && (edges[i].From.X == 1 && edges[i].From.Z == 0 || edges[i].To.X == 1 && edges[i].To.Z == 0);
                // Across the fold: sin 90° over the 0.707 between face centres; along edges ending on it: sin 45° over 1.
                Assert.Equal(fold ? Math.Sqrt(2) : 0, lat[i], 6);
                Assert.Equal(onFold ? Math.Sqrt(0.5) : 0, ext[i], 6);
            }
            // With the default Unitize, the one positive lateral value, √2 at the fold, becomes 1,
            // and every other value stays 0.
            var unit = Jobs.Run("Mesh Curvature Edges", "Mesh", Roof());
            Assert.Equal(lat.Select(x => x > 0 ? 1.0 : 0).ToArray(), Nums(unit, 1).Select(x => Math.Round(x, 6)).ToArray());
        }

        [Fact]
        public void SpinodoidsSumFadedWavesAlongThePlaneNormal()
        {
            // The grid's vertices serve as points. There is one plane through the origin with its
            // waves along x, a wavelength of 4, a fade radius of 10 and power 1.
            var c = Jobs.Run("Spinodoids", "Points", Grid(3), "Planes", "0,0,0,1,0,0", "Wavelengths", "4", "Radiuses", "10", "Power", "1");
            var w = Nums(c, 1);
            // sin(2π x / 4) faded by 1 - (d/10)².
            for (int k = 0; k < 16; k++)
            {
                int i = k % 4, j = k / 4;
                // Vertex k is (i, j). For example, k = 5 → sin(π/2)·(1 − 2/100) = 0.98. Where i =
                // 2, sin π makes the value 0 whatever j is.
                Assert.Equal(Math.Sin(Math.PI * i / 2) * (1 - (i * i + j * j) / 100.0), w[k], 9);
            }
            AssertColoured(c.Out<Mesh>(0));
        }

        [Theory]
        [InlineData(0, 1)] // host method: thicker than the maximum keeps the maximum
        [InlineData(1, 4)] // single ray: across the slab
        public void ThicknessOfASlab(int type, double side)
        {
            // A 4 × 4 × 0.5 slab, divided 4 by 4 in plan and once through its thickness.
            Mesh Slab() => Mesh.CreateFromBox(new Box(new BoundingBox(0, 0, 0, 4, 4, 0.5)), 4, 4, 1);
            var c = Jobs.Run("Thickness Analysis", "Mesh", Slab(), "Type", type.ToString());
            var th = Nums(c, 1);
            var slab = Slab();
            // Top and bottom vertices: the slab's 0.5; side vertices look across its width of 4.
            for (int i = 0; i < th.Length; i++) Assert.Equal(Math.Abs(slab.Normals[i].Z) > 0.9 ? 0.5 : side, th[i], 6);
            // Type 0 also outputs circles, and the first has radius 0.25, half the slab's 0.5.
            if (type == 0) Assert.Equal(0.25, c.Out(2).Cast<Circle>().First().Radius, 6);
            AssertColoured(c.Out<Mesh>(0));
        }

        [Theory]
        [InlineData(0, 0.8824969)] // Gaussian exp(-0.5²/2)
        [InlineData(1, 1)]         // square
        [InlineData(2, 0.5)]       // triangle
        [InlineData(4, 0.8660254)] // circle sqrt(1 - 0.5²)
        public void KernelWeightsAtHalfTheRadius(int kernel, double expected)
        {
            // The kernel is radius 2 around the origin. Vertex 1 at (1,0) lies at half the radius,
            // and vertex 0 at the centre gets 1 under every kernel.
            var c = Jobs.Run("Kernel Weights", "Mesh", Grid(3), "Points", "0,0,0", "Radius", "2", "Kernel", kernel.ToString());
            Assert.Equal(expected, Nums(c, 0)[1], 6);
            Assert.Equal(1, Nums(c, 0)[0], 9);
        }

        [Fact]
        public void KernelWeightsAddOrKeepTheMaximum()
        {
            // Two points, both of radius 2, with the triangle kernel (2). "Add or Max" true sums
            // the contributions; false keeps the larger.
            double[] Run(string add) => Nums(Jobs.Run("Kernel Weights", "Mesh", Grid(3), "Points", "0,0,0;1,0,0", "Radius", "2;2", "Kernel", "2", "Add or Max", add), 0);
            // Vertex (1,1): 1 - 1.414/2 from the first point, 1 - 1/2 from the second.
            Assert.Equal(1 - Math.Sqrt(2) / 2 + 0.5, Run("true")[5], 6);
            // Vertex 0 at the origin gets 1 from the first point and 1 − 1/2 from the second, so
            // the sum is 1.5. Keeping the maximum gives 1.
            Assert.Equal(1.5, Run("true")[0], 6);
            Assert.Equal(1, Run("false")[0], 6);
            // At vertex 5 the maximum is the second point's 0.5, which beats 1 − √2/2 ≈ 0.29 from
            // the first.
            Assert.Equal(0.5, Run("false")[5], 6);
        }

        [Fact]
        public void WeightsFromPointsFixTheNearestVertexWithinTheRadius()
        {
            // Radius 0.5: (0.1, 0.1, 0) snaps to vertex 0. (2.9, 0.1, 0.2) is 0.245 from vertex 3
            // at (3, 0, 0) despite its lift. (9,9,9) reaches nothing.
            var c = Jobs.Run("Weights On Mesh From Points", "Mesh", Grid(3), "Points", "0.1,0.1,0;2.9,0.1,0.2;9,9,9", "Weights", "5;7", "Radius", "0.5");
            var w = Nums(c, 0); var f = c.Out(1).Cast<bool>().ToArray();
            // The last weight repeats for the third point, which is out of reach.
            Assert.Equal(5, w[0]); Assert.Equal(7, w[3]);
            // Output 1 flags the fixed vertices, and only 0 and 3 are flagged.
            Assert.Equal(new[] { 0, 3 }, Enumerable.Range(0, 16).Where(i => f[i]).ToArray());
            // The other 14 vertices keep weight 0.
            Assert.Equal(14, w.Count(x => x == 0));
        }

        [Fact]
        public void WeightsFromCurvesGoToVerticesWithinTheRadius()
        {
            // The first line, at y = 1.05, crosses the whole width within 0.1 of row y = 1
            // (vertices 4 to 7). The second runs along x = 3 from y = 2 to 3 and reaches vertices
            // 11 and 15.
            var curves = new List<Curve> { new LineCurve(new Point3d(0, 1.05, 0), new Point3d(3, 1.05, 0)), new LineCurve(new Point3d(3, 2, 0), new Point3d(3, 3, 0)) };
            var c = Jobs.Run("Weights On Mesh From Curve", "Mesh", Grid(3), "Curves", curves, "Weights", "2;3", "Radius", "0.1");
            var w = Nums(c, 0);
            Assert.Equal(new double[] { 0, 0, 0, 0, 2, 2, 2, 2, 0, 0, 0, 3, 0, 0, 0, 3 }, w);
            // Output 1 flags exactly the vertices that got a non-zero weight.
            Assert.Equal(w.Select(x => x != 0).ToArray(), c.Out(1).Cast<bool>().ToArray());
        }

        [Fact]
        public void ZebraParallelStripesFollowTheReflectedX()
        {
            // The viewer is at (0,0,10) above the flat grid. Max Depth 0 leaves the mesh
            // unrefined.
            var c = Jobs.Run("Zebra Mesh Generator", "Mesh", Grid(3), "Point of View", "0,0,10", "Zebra Plane", "0,0,0", "Mapping Mode", "1", "Max Depth", "0");
            var m = c.Out<Mesh>(0); var a = Nums(c, 1);
            // Flat, seen from above: the reflected ray's x is the vertex's x; stripes every 10.
            Assert.Equal(18, m.Faces.Count);
            // Output 1 gives one value per vertex of the output mesh, equal to its x / 10.
            for (int i = 0; i < m.Vertices.Count; i++) Assert.Equal(m.Vertices[i].X / 10, a[i], 6);
            var refined = Jobs.Run("Zebra Mesh Generator", "Mesh", Grid(3), "Point of View", "0,0,10", "Zebra Plane", "0,0,0", "Mapping Mode", "1", "Max Depth", "2");
            // With Max Depth 2 the mesh gains faces, yet output 1 still holds one value per
            // vertex.
            Assert.True(refined.Out<Mesh>(0).Faces.Count > 18);
            Assert.Equal(refined.Out<Mesh>(0).Vertices.Count, refined.Out(1).Count);
        }
    }
}
