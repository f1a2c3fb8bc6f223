/*
 * Runs mesh components end to end through Jobs.Run, passing inputs by name or by index, and checks
 * their output lists, warnings, errors and remarks. Small meshes built here (Tri, Tris, Hill,
 * Shifted) and grids and rectangles from Jobs give results that can be worked out by hand. The Box
 * and Sorted helpers compare results by bounding box, or by vertex lists that are rounded and then
 * ordered. Several expectations include the unlicensed behaviour, where parts or faces are
 * dropped. The model-reading test uses a file in the temp folder, and deletes it afterwards only
 * if it created it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino.Geometry;
using Xunit;
using static Tests.Jobs;

namespace Tests
{
    public class MeshJobsTests
    {
        /// <summary>
        /// Builds a one-triangle mesh with vertex normals computed, so components that read normals
        /// find them defined. When this mesh is appended to another, its vertices stay separate
        /// even where positions coincide. Several tests depend on that to get unwelded parts.
        /// </summary>
        static Mesh Tri(Point3d a, Point3d b, Point3d c)
        {
            var m = new Mesh();
            m.Vertices.Add(a); m.Vertices.Add(b); m.Vertices.Add(c);
            m.Faces.AddFace(0, 1, 2);
            m.Normals.ComputeNormals();
            return m;
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        public void FastIsosurfaceCutsALinearFieldAtItsIsoPlane(int type)
        {
            // f = x on a 3x3x3 grid over the unit box: the 0.5 surface is the plane x = 0.5.
            var values = new List<double>();
            // i varies fastest, so value index = i + 3j + 9k, and the value i*0.5 equals the x
            // coordinate of node i on a three-node axis over [0,1]. For example, node i = 1 sits
            // at x = 0.5 and has value 0.5.
            for (int k = 0; k < 3; k++) for (int j = 0; j < 3; j++) for (int i = 0; i < 3; i++) values.Add(i * 0.5);
            // Iso 0.4 lies between the nodes at x = 0 (value 0) and x = 0.5 (value 0.5). Linear
            // interpolation puts the crossing at t = 0.4 / 0.5 = 0.8 of that edge, which is x =
            // 0.4. Types 0, 1 and 2 must all give this same plane.
            var c = Jobs.Run("Fast Isosurface", "Box", new Box(Plane.WorldXY, new Interval(0, 1), new Interval(0, 1), new Interval(0, 1)),
                "Values", values, "NX", "3", "NY", "3", "NZ", "3", "Iso", "0.4", "Type", type.ToString(), "Style", "0");
            Mesh m = c.Out<Mesh>(0);
            Assert.True(m.Faces.Count > 0);
            // Every vertex must lie within 0.001 of x = 0.4, which shows that each crossing is
            // interpolated along its edge and not snapped to a node.
            Assert.All(m.Vertices.ToPoint3dArray(), p => Assert.InRange(p.X, 0.399, 0.401));
            BoundingBox bb = m.GetBoundingBox(true);
            // A span of at least 0.5 in Y and in Z shows that the surface crosses at least one
            // whole cell in each direction and is not a degenerate sliver.
            Assert.True(bb.Max.Y - bb.Min.Y >= 0.5 && bb.Max.Z - bb.Min.Z >= 0.5);
        }

        [Theory]
        [InlineData("Fast Isosurface")]
        [InlineData("Isosurface Scalar Field")]
        public void IsosurfacesRefuseAnUnknownType(string component)
        {
            // Input 1 is addressed by index, not by name, and its eight values fill the 2x2x2
            // grid. Type 5 is outside the 0 to 2 exercised above, and both components must stop
            // with the same error text.
            var c = Jobs.Run(component, "Box", new Box(Plane.WorldXY, new Interval(0, 1), new Interval(0, 1), new Interval(0, 1)), 1, "0;0;0;0;1;1;1;1", "NX", "2", "NY", "2", "NZ", "2", "Type", "5");
            Assert.Contains("Invalid algorithm type specified.", c.Errors());
        }

        [Fact]
        public void FastIsosurfaceWarnsOnShortValues()
        {
            // Three values against a 2x2x2 grid of 8 nodes gives a warning rather than an error,
            // and the output list stays empty.
            var c = Jobs.Run("Fast Isosurface", "Box", new Box(Plane.WorldXY, new Interval(0, 1), new Interval(0, 1), new Interval(0, 1)), "Values", "1;2;3", "NX", "2", "NY", "2", "NZ", "2");
            Assert.Contains("Values list length (3) does not match grid count (8).", c.Warnings());
            Assert.Empty(c.Out(0));
        }

        [Fact]
        public void MeshMapCarriesPointsByBarycentricCoordinatesAndOffset()
        {
            // The source triangle is the unit right triangle at z = 0. The target triangle is
            // twice as large and lifted to z = 5, so both have +Z normals.
            Mesh from = Tri(new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(0, 1, 0));
            Mesh to = Tri(new Point3d(0, 0, 5), new Point3d(2, 0, 5), new Point3d(0, 2, 5));
            // (0.25,0.25) has barycentric weights 0.5, 0.25 and 0.25. On the target these give
            // 0.5*(0,0)+0.25*(2,0)+0.25*(0,2) = (0.5,0.5) at z = 5. The offset of 1 along the
            // normal is kept unscaled, which gives z = 6. The point (100,100,0) has no face near
            // it, so it comes back as Point3d.Unset and raises the warning.
            var c = Jobs.Run("Mesh Map", "Mesh From", from, "Mesh To", to, "Points", "0.25,0.25,1;100,100,0");
            List<object> pts = c.Out(0);
            Assert.True(((Point3d)pts[0]).DistanceTo(new Point3d(0.5, 0.5, 6)) < 1e-9);
            Assert.Equal(Point3d.Unset, (Point3d)pts[1]);
            Assert.Contains("Some points are undefined, they must be too far from the Mesh From", c.Warnings());
            // With Project on, the normal offset is dropped, and the same point lands on the
            // target plane at z = 5.
            c = Jobs.Run("Mesh Map", "Mesh From", from, "Mesh To", to, "Points", "0.25,0.25,1", "Project", "true");
            Assert.True(c.Out<Point3d>(0).DistanceTo(new Point3d(0.5, 0.5, 5)) < 1e-9);
            // On quads a point in the C-D-A half follows D.
            Mesh quadTo = Grid(1); quadTo.Vertices.SetVertex(2, 0, 2, 0);
            // The expected result corresponds to weights 0.25, 0.5 and 0.25 on C, D and A. The
            // moved corner D goes from (0,1,0) to (0,2,0). It carries half of its (0,1) shift, so
            // the point goes from (0.25,0.75) to (0.25,1.25).
            c = Jobs.Run("Mesh Map", "Mesh From", Grid(1), "Mesh To", quadTo, "Points", "0.25,0.75,0");
            Assert.True(c.Out<Point3d>(0).DistanceTo(new Point3d(0.25, 1.25, 0)) < 1e-9);
        }

        [Fact]
        public void MeshMapRefusesMeshesOfOtherTopology()
        {
            // Grid(1) and Grid(2) differ in vertex and face count, so the mapping is refused with
            // an error instead of giving points.
            var c = Jobs.Run("Mesh Map", "Mesh From", Grid(1), "Mesh To", Grid(2), "Points", "0,0,0");
            Assert.Contains("Meshes MUST have the same topology, same number of vertices and same number of faces", c.Errors());
        }

        [Fact]
        public void ExplodeAtUnweldedEdgesRhinoSplitsUnweldedParts()
        {
            Mesh m = Grid(1);
            // The triangle's first corner coincides with a grid corner, but it is not welded to
            // it. The pieces therefore share no topology edge and must come apart.
            m.Append(Tri(new Point3d(1, 0, 0), new Point3d(2, 0, 0), new Point3d(1, 1, 0)));
            var c = Jobs.Run("ExplodeAtUnweldedEdgesRh", "Mesh", m);
            // Sorting the vertex counts in descending order makes the check independent of the
            // order in which parts are output: the quad keeps 4 vertices and the triangle keeps 3.
            Assert.Equal(new[] { 4, 3 }, c.Out(0).Cast<Mesh>().Select(x => x.Vertices.Count).OrderByDescending(x => x).ToArray());
        }

        [Fact]
        public void CommonTestModelsReadsTheModelFromTheTempFolderWithoutDownloading()
        {
            string path = Path.Combine(Path.GetTempPath(), "woody.obj");
            bool had = File.Exists(path);
            // A minimal OBJ is written only when the file is absent: three vertices and one face,
            // with OBJ's 1-based indices.
            if (!had) File.WriteAllText(path, "v 0 0 0\nv 1 0 0\nv 0 2 0\nf 1 2 3\n");
            try
            {
                // Item 23 is expected to resolve to this file name. With Download off, the
                // component must read the local copy.
                var c = Jobs.Run("Common Test Models", "Item", "23", "FlipYZ", "true", "Download", "false");
                Assert.Equal(path, c.Out<string>(1));
                // A file that was already there has unknown contents, so only its path is checked.
                if (had) return;
                Mesh m = c.Out<Mesh>(0);
                Assert.Equal(1, m.Faces.Count);
                Assert.Equal(new Point3d(0, 0, 2), (Point3d)m.Vertices[2]); // OBJ Y up becomes Z
            }
            finally { if (!had) File.Delete(path); }
        }

        /// <summary>
        /// Splits each grid quad into two triangles and recomputes the normals. The valley test
        /// relies on Tris(2) having 16 edges: the 12 grid edges plus 4 diagonals.
        /// </summary>
        static Mesh Tris(int n) { Mesh m = Grid(n); m.Faces.ConvertQuadsToTriangles(); m.Normals.ComputeNormals(); return m; }

        [Fact]
        public void IcosahedronMeshesSubdivideOnTheSphere()
        {
            // 100 faces asked: one subdivision of the icosahedron, 80 faces; 0.5 on radius 10: two, 320 faces.
            Mesh m = Jobs.Run("Icosahedron Mesh", "Plane", "1,2,3", "Radius", "-10", "Number of faces", "100").Out<Mesh>(0);
            // The negative radius is taken by its size: every vertex must be 10 from the plane
            // origin (1,2,3), to four decimals.
            Assert.Equal(80, m.Faces.Count);
            Assert.All(m.Vertices.ToPoint3dArray(), p => Assert.Equal(10, p.DistanceTo(new Point3d(1, 2, 3)), 4));
            Assert.True(m.IsClosed);
            // This call passes no plane, so it is centred wherever the component's default puts
            // it. Only the face count is checked.
            Mesh p2 = Jobs.Run("Icosahedron Mesh Precision", "Radius", "10", "Tolerance", "0.5").Out<Mesh>(0);
            Assert.Equal(320, p2.Faces.Count);
        }

        [Fact]
        public void TwistedTorusKeepsItsTubeRadius()
        {
            // Unnamed values follow the named ones in input order. The face count 48 matches 8
            // divisions times 6, and the short call below gives 4 times 6 once its 1 is raised.
            Mesh m = Jobs.Run("Twisted Torus", "Plane", "0,0,5", "Main Radius", "10", "2", "8", "Second Radius", "2", "4", "6", "Number of twists", "1").Out<Mesh>(0);
            Assert.Equal(48, m.Faces.Count);
            Assert.Equal(m.Vertices.Count, m.TextureCoordinates.Count); // built with UV by default
            // Fewer than 4 divisions are raised to 4.
            Assert.Equal(4 * 6, Jobs.Run("Twisted Torus", "2", "1", "4", "6").Out<Mesh>(0).Faces.Count);
            foreach (Point3d p in m.Vertices.ToPoint3dArray())
            {
                // r is the distance from the Z axis. The distance from (r, z) to the centre circle
                // at (10, 5) must equal the tube radius 2, whatever the twist does.
                double r = System.Math.Sqrt(p.X * p.X + p.Y * p.Y);
                Assert.Equal(2, System.Math.Sqrt((r - 10) * (r - 10) + (p.Z - 5) * (p.Z - 5)), 6);
            }
        }

        [Fact]
        public void MeshExplodeGivesOneMeshPerFace()
        {
            List<object> faces = Jobs.Run("Mesh Explode", "Mesh", Grid(2)).Out(0);
            Assert.Equal(4, faces.Count);
            // Each part of Grid(2) is one unit square, and the diagonal of its bounding box is √2.
            Assert.All(faces.Cast<Mesh>(), f => { Assert.Equal(1, f.Faces.Count); Assert.Equal(System.Math.Sqrt(2), f.GetBoundingBox(true).Diagonal.Length, 9); });
        }

        [Fact]
        public void NakedEdgesAndVerticesFollowTheBorderLoop()
        {
            var c = Jobs.Run("Mesh Naked Edges", "Mesh", Grid(2));
            // The border of a 2x2 grid has 8 unit edges, and output 2 holds one flag per topology
            // edge, 12 in all. 8 flags are true, and the lengths sum to 8.
            Assert.Equal(8, c.Out(0).Count);
            Assert.Equal(8, c.Out(2).Cast<bool>().Count(b => b));
            Assert.Equal(12, c.Out(2).Count);
            Assert.Equal(8 * 1.0, c.Out(0).Cast<Line>().Sum(l => l.Length), 9);
            var v = Jobs.Run("Mesh Naked Vertices", "Mesh", Grid(2));
            Assert.Equal(8, v.Out(0).Count);
            // The centre vertex (1,1,0) is interior. It must be absent from the points, and its
            // flag, at index 4 of the 9, must be false.
            Assert.DoesNotContain(new Point3d(1, 1, 0), v.Out(0).Cast<Point3d>());
            List<bool> naked = v.Out(2).Cast<bool>().ToList();
            Assert.Equal(9, naked.Count);
            Assert.Equal(8, naked.Count(b => b));
            Assert.False(naked[4]);
        }

        [Fact]
        public void ClosedMeshHasNoNakedEdges()
        {
            Mesh ico = Jobs.Run("Icosahedron Mesh", "Number of faces", "20").Out<Mesh>(0);
            var c = Jobs.Run("Mesh Naked Edges", "Mesh", ico);
            Assert.Empty(c.Out(0));
            // On a closed mesh the per-edge flag list is empty as well, not a list of false
            // values.
            Assert.Empty(c.Out(2));
        }

        [Theory]
        [InlineData("MeshSplitDisjointMeshesComponent")]
        [InlineData("MeshSplitDisjointMeshesGrokComponent")]
        public void ExplodeAtUnweldedEdgesGivesPartsAndFaceMaterials(string component)
        {
            Mesh m = Grid(1);
            m.Append(Tri(new Point3d(1, 0, 0), new Point3d(2, 0, 0), new Point3d(1, 1, 0)));
            var c = Jobs.Run(component, "Mesh", m);
            List<Mesh> parts = c.Out(0).Cast<Mesh>().ToList();
            // The quad and the triangle come out as two parts, one face each, and each face gets
            // its own material index.
            Assert.Equal(2, parts.Count);
            Assert.Equal(2, parts.Sum(x => x.Faces.Count));
            List<int> mats = c.Out(1).Cast<int>().ToList();
            Assert.Equal(2, mats.Count);
            Assert.NotEqual(mats[0], mats[1]);
        }

        [Fact]
        public void WeldAveragesVerticesWithinTolerance()
        {
            Mesh m = Tri(new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(0, 1, 0));
            // The second triangle's corner (1,0.0004,0) lies 0.0004 from (1,0,0), and its corner
            // (0,1,0) is an exact duplicate. Six vertices are expected to weld to four.
            m.Append(Tri(new Point3d(1, 0.0004, 0), new Point3d(1, 1, 0), new Point3d(0, 1, 0)));
            Mesh w = Jobs.Run("Weld and Average the Vertices of a Mesh", "Mesh", m, "Tolerance", "0.001").Out<Mesh>(0);
            Assert.Equal(4, w.Vertices.Count);
            // Welding averages the near pair: ((1,0,0)+(1,0.0004,0))/2 = (1,0.0002,0).
            Assert.Contains(w.Vertices.ToPoint3dArray(), p => p.DistanceTo(new Point3d(1, 0.0002, 0)) < 1e-6);
            // At tolerance 0.0001 only the exact duplicate merges, leaving 5 vertices. The
            // assertion compares 5 - 1 with 4.
            Assert.Equal(4, Jobs.Run("Weld and Average the Vertices of a Mesh", "Mesh", m, "Tolerance", "0.0001").Out<Mesh>(0).Vertices.Count - 1);
        }

        [Fact]
        public void HealAndOrientUnifiesFaceDirections()
        {
            var m = new Mesh();
            m.Vertices.Add(0, 0, 0); m.Vertices.Add(1, 0, 0); m.Vertices.Add(1, 1, 0); m.Vertices.Add(0, 1, 0);
            // Face 0,1,2 winds counterclockwise (+Z) and face 0,3,2 winds clockwise (-Z). Healing
            // must make their normals point to the same side.
            m.Faces.AddFace(0, 1, 2); m.Faces.AddFace(0, 3, 2);
            Mesh h = Jobs.Run("Heal And Orient a Mesh", 0, m).Out<Mesh>(0);
            h.FaceNormals.ComputeFaceNormals();
            Assert.Equal(2, h.Faces.Count);
            Assert.True(h.FaceNormals[0].Z * h.FaceNormals[1].Z > 0);
            // A guide facing down turns an upward mesh over.
            Mesh guide = Grid(2); guide.Flip(true, true, true); guide.Translate(0, 0, 0.1);
            Mesh o = Jobs.Run("Heal And Orient a Mesh", 0, Grid(2), "Guide Geometry", guide).Out<Mesh>(0);
            o.FaceNormals.ComputeFaceNormals();
            Assert.All(Enumerable.Range(0, 4), i => Assert.True(o.FaceNormals[i].Z < -0.99));
            // Without a guide, a closed cube facing inward is turned outward, and one facing outward stays so.
            Mesh cube = Mesh.CreateFromBox(new Box(Plane.WorldXY, new Interval(0, 10), new Interval(0, 10), new Interval(0, 10)), 1, 1, 1);
            Mesh inward = cube.DuplicateMesh(); inward.Flip(true, true, true);
            foreach (Mesh c in new[] { inward, cube })
                Assert.Equal(1000, VolumeMassProperties.Compute(Jobs.Run("Heal And Orient a Mesh", 0, c).Out<Mesh>(0), true, false, false, false).Volume, 6);
        }

        [Fact]
        public void HealRemovesFacesOnNonManifoldEdges()
        {
            // Three triangles on the edge (0,0,0)-(1,0,0), and a fourth elsewhere.
            Mesh m = Tri(new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(0, 1, 0));
            m.Append(Tri(new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(0, -1, 0)));
            m.Append(Tri(new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(0, 0, 1)));
            m.Append(Tri(new Point3d(5, 0, 0), new Point3d(6, 0, 0), new Point3d(5, 1, 0)));
            // With Non Manifold on, every face on the edge shared three times is dropped, and the
            // separate triangle at x = 5 remains. The remark text, spelling included, must match
            // exactly.
            var c = Jobs.Run("Heal And Orient a Mesh", 0, m, "Non Manifold", "true");
            Assert.Equal(1, c.Out<Mesh>(0).Faces.Count);
            Assert.Contains("Number of faces removed =3 and 1 itterations done", c.RuntimeMessages(Grasshopper.Kernel.GH_RuntimeMessageLevel.Remark));
        }

        [Fact]
        public void MeshBumpMovesVerticesAlongNormalsByScaledWeights()
        {
            var w = Enumerable.Repeat("0", 9).ToArray(); w[4] = "2";
            // Only the centre vertex has weight 2, the largest value, and it maps to MaxBump 0.5
            // rather than to 2. The weight 0 maps to MinBump 0.
            Mesh m = Jobs.Run("Mesh Bump", "Mesh", Grid(2), "Weights on Vertices", string.Join(";", w), "MinBump", "0", "MaxBump", "0.5").Out<Mesh>(0);
            Assert.Equal(9, m.Vertices.Count);
            // Index 4 is the centre (1,1,0). It moves 0.5 along its +Z normal, and the corners
            // stay at z = 0.
            Assert.Equal(new Point3d(1, 1, 0.5), (Point3d)m.Vertices[4]);
            Assert.Equal(0, m.Vertices[0].Z, 9);
        }

        /// <summary>
        /// Checks that the mesh's bounding box corners lie within tol of the given ones. On failure
        /// it reports the actual box. Calls that pass a mesh reach this method, and new Box reaches
        /// Rhino's type.
        /// </summary>
        static void Box(Mesh m, double x0, double y0, double z0, double x1, double y1, double z1, double tol = 1e-6)
        {
            BoundingBox b = m.GetBoundingBox(true);
            Assert.True(b.Min.DistanceTo(new Point3d(x0, y0, z0)) < tol && b.Max.DistanceTo(new Point3d(x1, y1, z1)) < tol, b.Min + " .. " + b.Max);
        }

        [Fact]
        public void RegionThickenedIsCentredOnTheRegion()
        {
            Mesh m = Jobs.Run("Region To Thickned Mesh", "Curves", new List<Curve> { Rect(4, 2) }, "Thickness", "1").Out<Mesh>(0);
            // Thickness 1 is split evenly about the 4 x 2 region: z runs from -0.5 to 0.5, and the
            // result must be closed.
            Box(m, 0, 0, -0.5, 4, 2, 0.5);
            Assert.True(m.IsClosed);
        }

        [Fact]
        public void MeshCageExtrudesTheFanOfThePolyline()
        {
            // Input 2 is the height 0.5. The base fan has the rectangle's 4 corners plus the
            // centre (2,1), which makes 5 vertices, doubled to 10 by the extrusion. The faces are
            // 4 bottom triangles, 4 top triangles and 4 side quads, 12 in all.
            Mesh m = Jobs.Run("Mesh Cage", "Polyline", Rect(4, 2), 2, "0.5").Out<Mesh>(0);
            Assert.Equal(10, m.Vertices.Count);
            Assert.Equal(12, m.Faces.Count);
            Box(m, 0, 0, 0, 4, 2, 0.5);
            // The raised fan centre must sit at (2,1,0.5).
            Assert.Contains(m.Vertices.ToPoint3dArray(), p => p.DistanceTo(new Point3d(2, 1, 0.5)) < 1e-6);
        }

        [Fact]
        public void ImageColorOnFaceGivesOneColouredQuadPerPixel()
        {
            var bmp = new System.Drawing.Bitmap(2, 1);
            bmp.SetPixel(0, 0, System.Drawing.Color.Red); bmp.SetPixel(1, 0, System.Drawing.Color.Blue);
            Mesh m = Jobs.Run("Image From Object Color On Face", "I", bmp).Out<Mesh>(0);
            // A 2 x 1 image gives one quad per pixel. Each quad has its own 4 vertices, 8 in all,
            // so the colours do not blend across the shared edge.
            Assert.Equal(2, m.Faces.Count);
            Assert.Equal(8, m.VertexColors.Count);
            var reds = Enumerable.Range(0, 8).Where(i => m.VertexColors[i].ToArgb() == System.Drawing.Color.Red.ToArgb()).Select(i => m.Vertices[i].X).ToList();
            Assert.Equal(4, reds.Count);
            // The red pixel is at x = 0, so all of its quad's vertices must lie left of the blue
            // quad's rightmost vertex.
            Assert.True(reds.Max() < Enumerable.Range(0, 8).Where(i => m.VertexColors[i].ToArgb() == System.Drawing.Color.Blue.ToArgb()).Max(i => m.Vertices[i].X));
        }

        [Fact]
        public void ImageColorOnFaceReportsAMissingFile()
        {
            var c = Jobs.Run("Image From Object Color On Face", "I", "/nonexistent/x.png");
            // The error message repeats the path that was given.
            Assert.Contains("Image file not found: /nonexistent/x.png", c.Errors());
        }

        /// <summary>
        /// In a 4 x 4 grid the 25 vertices are indexed 0 to 24, and index 12 is the centre (2,2).
        /// Raising it to z = 1 makes a single peak.
        /// </summary>
        static Mesh Hill() { Mesh m = Grid(4); m.Vertices.SetVertex(12, 2, 2, 1); m.Normals.ComputeNormals(); return m; }

        [Theory]
        [InlineData("true")]
        [InlineData("false")]
        public void LaplacianSmoothingFlattensTheHillAndKeepsTheBorder(string cotan)
        {
            var c = Jobs.Run("Laplacian Smoothing", "Mesh", Hill(), "Itterations", "1", "Cotan", cotan);
            Mesh m = c.Out<Mesh>(0);
            // Output 1 holds one displacement per vertex: 25.
            List<Vector3d> d = c.Out(1).Cast<Vector3d>().ToList();
            Assert.Equal(25, d.Count);
            // After one iteration the peak must move down, with either weighting.
            Assert.True(m.Vertices[12].Z < 1 && d[12].Z < 0);
            // Vertices 0 and 4 are border corners. Both must have a zero displacement, so the
            // border is kept.
            Assert.Equal(Vector3d.Zero, d[0]);
            Assert.Equal(Vector3d.Zero, d[4]);
        }

        [Fact]
        public void LoopSubdivisionQuadruplesTheFaces()
        {
            Mesh ico = Jobs.Run("Icosahedron Mesh", "Number of faces", "20").Out<Mesh>(0);
            var c = Jobs.Run("Subdivide (Loop)", "Mesh", ico, "Level", "1", "Options", "0");
            Mesh m = c.Out<Mesh>(0);
            Assert.Equal(80, m.Faces.Count);
            // The 20-face icosahedron has 12 vertices and 30 edges. One Loop step adds a vertex
            // per edge, which gives 12 + 30 = 42, and it splits each face into 4, which gives 80.
            Assert.Equal(42, m.Vertices.Count);
            Assert.Equal(42, c.Out(1).Count);
            // Loop averaging pulls points inside the sphere, so distances may fall below the
            // radius 10, down to 7.
            Assert.All(m.Vertices.ToPoint3dArray(), p => Assert.InRange(p.DistanceTo(Point3d.Origin), 7, 10.0001));
        }

        [Fact]
        public void LoopSubdivisionWeighsByInverseDistance()
        {
            // The point between the peak and its neighbour gets 10/3 by inverse distance, where Loop's weights give 3.
            var c = Jobs.Run("Subdivide (Loop)", "Mesh", Tris(2), "Weights", "0;0;0;0;8;0;0;0;0", "WeightOptions", "2");
            Assert.Equal(10.0 / 3, (double)c.Out(1)[10], 6);
        }

        [Fact]
        public void LoopSubdivisionRefusesTooFewWeights()
        {
            var c = Jobs.Run("Subdivide (Loop)", "Mesh", Tris(1), "Weights", "1;2");
            // Tris(1) has 4 vertices, so 2 weights is an error that reports both counts.
            Assert.Contains("Not enough weights compared to the number of vertices 2 vs 4", c.Errors());
        }

        /// <summary>
        /// Joins n copies with ';'. For example, All("true", 3) gives "true;true;true".
        /// </summary>
        static string All(string v, int n) => string.Join(";", Enumerable.Repeat(v, n));

        [Fact]
        public void IsoSplittingCutsTheMeshAtTheIsoValue()
        {
            // The weights repeat 0;1;2 across each row, so they equal x if the grid lists its
            // vertices with x varying fastest, which the expected halves assume. Iso 1 then cuts
            // along x = 1.
            var c = Jobs.Run("Mesh Iso Splitting to Meshes", "Mesh", Grid(2), "Weights Vertices", "0;1;2;0;1;2;0;1;2", "Iso Values", "1", "Periodic", "false", "Parallel", "false");
            List<Mesh> parts = c.Out(0).Cast<Mesh>().OrderBy(m => m.GetBoundingBox(true).Min.X).ToList();
            Assert.Equal(2, parts.Count);
            // The parts are ordered by minimum X, so the left half spans 0..1 and the right half
            // spans 1..2, each the full height of 2.
            Box(parts[0], 0, 0, 0, 1, 2, 0);
            Box(parts[1], 1, 0, 0, 2, 2, 0);
        }

        [Fact]
        public void IsoSplittingChecksTheWeightCount()
        {
            var c = Jobs.Run("Mesh Iso Splitting to Meshes", "Mesh", Grid(2), "Weights Vertices", "0;1");
            // 2 weights against the 9 vertices of Grid(2) is an error.
            Assert.Contains("Weight count (2) does not match vertex count (9)!", c.Errors());
        }

        [Fact]
        public void LakeFillsThePitToItsRim()
        {
            // Only the centre vertex drops, to -1. The rest stay at z = 0, so the rim, and with it
            // the water level, is 0.
            Mesh pit = Grid(4); pit.Vertices.SetVertex(12, 2, 2, -1);
            var c = Jobs.Run("Lake", "Mesh", pit);
            Mesh top = c.Out<Mesh>(0), bottom = c.Out<Mesh>(1);
            Assert.All(top.Vertices.ToPoint3dArray(), p => Assert.Equal(0, p.Z, 9));
            Assert.Equal(-1, bottom.GetBoundingBox(true).Min.Z, 9);
            // The lake covers the four cells round the pit, from (1,1) to (3,3).
            Box(top, 1, 1, 0, 3, 3, 0);
            // The first value of output 3 must be 1.0, the drop from the rim at 0 to the bottom at
            // -1.
            Assert.Equal(1.0, (double)c.Out(3)[0], 9);
        }

        [Fact]
        public void LakeLeavesAClosedPieceDry()
        {
            Mesh pit = Grid(4); pit.Vertices.SetVertex(12, 2, 2, -1);
            Mesh box = Mesh.CreateFromBox(new Box(new BoundingBox(10, 10, 0, 11, 11, 1)), 1, 1, 1);
            pit.Append(box); // as made: its corners are not welded
            // CombineIdentical merges the box's coincident corners, so this copy has no naked
            // edges once it is moved to x 15..16.
            box.Vertices.CombineIdentical(true, true);
            box.Translate(5, 0, 0);
            pit.Append(box); // welded and closed: no border for the flood to start from
            // Only the pit holds water.
            Box((Mesh)Assert.Single(Jobs.Run("Lake", "Mesh", pit).Out(0)), 1, 1, 0, 3, 3, 0);
        }

        [Fact]
        public void SplitOnEdgesStaysOnTheMeshAndNeedsOneFlagPerEdge()
        {
            Mesh m = Jobs.Run("Mesh Split on Edges", "Mesh", Grid(2), "UseEdge", All("true", 12), "Ratio", "0.5").Out<Mesh>(0);
            // Each of the 4 faces is split into one quad per corner, 16 in all, and the result
            // keeps the original 2 x 2 extent.
            Assert.Equal(16, m.Faces.QuadCount); // one quad per face corner
            Box(m, 0, 0, 0, 2, 2, 0);
            // 3 flags for 12 edges gives no output.
            Assert.Empty(Jobs.Run("Mesh Split on Edges", "Mesh", Grid(2), "UseEdge", All("true", 3)).Out(0));
            // A loose first vertex shifts the topology indices by one; the split stays the same.
            Mesh loose = Shifted(Grid(2));
            // Sorted compares the two meshes by position, so the shifted index order of the loose
            // vertex does not matter.
            Assert.Equal(Sorted(m), Sorted(Jobs.Run("Mesh Split on Edges", "Mesh", loose, "UseEdge", All("true", 12), "Ratio", "0.5").Out<Mesh>(0)));
        }

        /// <summary>
        /// Puts an unreferenced vertex at the origin ahead of the mesh. The mesh's vertex indices
        /// move up by one while its topology stays the same.
        /// </summary>
        static Mesh Shifted(Mesh m) { var s = new Mesh(); s.Vertices.Add(0, 0, 0); s.Append(m); return s; }

        /// <summary>
        /// Rounding to 6 decimals removes floating noise. Sorting by X, then Y, then Z makes meshes
        /// with the same points in a different vertex order compare equal, and duplicates are kept.
        /// </summary>
        static List<Point3d> Sorted(Mesh m) => m.Vertices.Select(v => new Point3d(System.Math.Round(v.X, 6), System.Math.Round(v.Y, 6), System.Math.Round(v.Z, 6))).OrderBy(p => p.X).ThenBy(p => p.Y).ThenBy(p => p.Z).ToList();

        [Theory]
        [InlineData("Mesh Valley on Edges")]
        [InlineData("Mesh Valley on Edges Round")]
        public void ValleysSinkAlongTheEdgesWithMaterials(string component)
        {
            // Tris(2) has 16 edges, all used. The valleys reach z = -0.5 and the top stays at 0.
            var c = Jobs.Run(component, "Mesh", Tris(2), "UseEdge", All("true", 16), "Depth", "-0.5");
            Mesh m = c.Out<Mesh>(0);
            Box(m, 0, 0, -0.5, 2, 2, 0); // valleys sunk to the depth
            // The plain variant gives 3 distinct materials and the Round variant gives 4.
            Assert.Equal(component.EndsWith("Round") ? 4 : 3, c.Out(1).Cast<int>().Distinct().Count());
            Assert.Contains("Licence < 1 => Component will output partial results", c.Errors());
            // A loose first vertex shifts the topology indices by one; the valleys stay the same.
            Mesh plain = component.EndsWith("Round") ? Tris(2) : Grid(2), shifted = Shifted(plain);
            // The flag count comes from the unshifted mesh. The loose vertex adds no edge, so the
            // same flags fit both.
            string flags = All("true", plain.TopologyEdges.Count);
            Assert.Equal(Sorted(Jobs.Run(component, "Mesh", plain, "UseEdge", flags, "Depth", "-0.5").Out<Mesh>(0)),
                Sorted(Jobs.Run(component, "Mesh", shifted, "UseEdge", flags, "Depth", "-0.5").Out<Mesh>(0)));
        }

        [Fact]
        public void SteppedBumpRisesInSteps()
        {
            var c = Jobs.Run("Mesh Stepped Bump", "Mesh", Tris(2), "Values", "0;0;0;0;1;0;0;0;0", "MinBump", "0", "MaxBump", "1", "nSteps", "2");
            // Heights 0 to 1 in two steps: terraces at 0, 0.5 and 1.
            Assert.Equal(new[] { 0, 0.5, 1 }, c.Out<Mesh>(0).Vertices.Select(v => System.Math.Round(v.Z, 9)).Distinct().OrderBy(z => z).ToArray());
            var w = Jobs.Run("Mesh Stepped Bump", "Mesh", Tris(2), "Values", "1;2");
            // StartsWith allows further text after the two counts.
            Assert.Contains(w.Warnings(), x => x.StartsWith("The number of weights must be the same as the number of vertices Number Weights =2 vs Number of Vertices=9"));
        }

        [Fact]
        public void SubdivideWithMaterialsSeparatesThemUnderTheLicenceThinning()
        {
            var c = Jobs.Run("Subdivide With Materials", "Mesh", Grid(2), "Materials", "0;0;1;1", "Level", "0", "Factor", "1");
            // Unlicensed: the first of every three parts is dropped, and every 11th face of the whole mesh.
            List<Mesh> parts = c.Out(0).Cast<Mesh>().ToList();
            Assert.Single(parts);
            Assert.Equal(2, parts[0].Faces.Count);
            // The surviving part lies at y from 1 to 2, which is the material-1 half. The full
            // mesh in output 1 keeps 3 of its 4 faces.
            Assert.Equal(1, parts[0].GetBoundingBox(true).Min.Y, 6);
            Assert.Equal(3, c.Out<Mesh>(1).Faces.Count);
            // On triangles each face counts once round a vertex: the middle vertex stays in the middle.
            Mesh m = Jobs.Run("Subdivide With Materials", "Mesh", Tris(2), "Materials", "0", "Level", "1").Out<Mesh>(1);
            Assert.True(new Point3d(1, 1, 0).DistanceTo(m.Vertices[4]) < 1e-6);
        }

        [Fact]
        public void ClustersGrowFromTheirSeeds()
        {
            var c = Jobs.Run("Cluster Mesh Extended", "Mesh", Grid(4), "Seeds", "0,0,0|4,4,0");
            List<int> mats = c.Out(1).Cast<int>().ToList();
            Assert.Equal(16, mats.Count);
            // Faces 0 and 15 are the corner cells nearest to each seed, so they must fall in
            // different clusters. All 16 faces are covered.
            Assert.NotEqual(mats[0], mats[15]);
            Assert.Equal(16, c.Out(0).Cast<Mesh>().Sum(m => m.Faces.Count));
            // A seed farther than 100 from the mesh is left out.
            Assert.Equal(mats, Jobs.Run("Cluster Mesh Extended", "Mesh", Grid(4), "Seeds", "0,0,0|4,4,0|500,0,0").Out(1).Cast<int>());
            var g = Jobs.Run("Cluster Mesh", "Mesh", Grid(4), "Seeds", "0,0,0|4,4,0");
            // This variant outputs its clusters as meshes in output 1: two meshes that together
            // hold the 16 faces.
            Assert.Equal(2, g.Out(1).Count);
            Assert.Equal(16, g.Out(1).Cast<Mesh>().Sum(m => m.Faces.Count));
            var s = Jobs.Run("Cluster then Smooth", "Mesh", Grid(4), "Seeds", "0,0,0|4,4,0", "Level", "0");
            Assert.Single(s.Out(0)); // two clusters, the first dropped by the licence
            // On triangles each face counts once round a vertex: the middle of the second piece stays put.
            Mesh two = Tris(2), b = Tris(2); b.Translate(new Vector3d(10, 0, 0)); two.Append(b);
            // Each seed sits on one of two triangle grids 10 apart. (11,1,0) is the centre of the
            // second grid and must stay where it is after smoothing.
            Mesh piece = Jobs.Run("Cluster then Smooth", "Mesh", two, "Seeds", "0.5,0.5,0|10.5,0.5,0", "Level", "1").Out<Mesh>(0);
            Assert.Contains(piece.Vertices.ToPoint3dArray(), p => p.DistanceTo(new Point3d(11, 1, 0)) < 1e-6);
        }

        [Fact]
        public void EllipsoidsFitTheirPolylinesUnderTheLicenceThinning()
        {
            var c = Jobs.Run("Ellipsoid from Polyline", "Curves", new List<Curve> { Rect(4, 2), Rect(4, 2) }, "Precision", "0.05");
            // Two polylines, the first of every three ellipsoids dropped without a licence.
            Mesh m = c.Out<Mesh>(0);
            Assert.Single(c.Out(0));
            BoundingBox b = m.GetBoundingBox(true);
            // The smallest ellipse around a 4 x 2 rectangle has half axes 2√2 and √2; its height is the smaller.
            Assert.Equal(4 * System.Math.Sqrt(2), b.Max.X - b.Min.X, 1);
            Assert.Equal(2 * System.Math.Sqrt(2), b.Max.Y - b.Min.Y, 1);
            // The third axis equals the smaller half axis: 2√2 in height. The checks hold to one
            // decimal place only.
            Assert.Equal(2 * System.Math.Sqrt(2), b.Max.Z - b.Min.Z, 1);
            Assert.Equal(2, b.Center.X, 1);
            Assert.Contains("Licence < 1 => Component will output partial results", c.Warnings());
        }

        [Fact]
        public void SuppressInnerPointsKeepsOnlyTheBorder()
        {
            var fan = new Mesh();
            fan.Vertices.Add(0, 0, 0.5);
            // Six rim points at angles of 60 degrees on a circle of radius 2 round a centre raised
            // to 0.5 make a tent of six triangles.
            for (int i = 0; i < 6; i++) fan.Vertices.Add(new Point3d(System.Math.Cos(i * System.Math.PI / 3), System.Math.Sin(i * System.Math.PI / 3), 0) * 2);
            for (int i = 0; i < 6; i++) fan.Faces.AddFace(0, 1 + i, 1 + (i + 1) % 6);
            fan.Normals.ComputeNormals();
            var c = Jobs.Run("Mesh Suppress Inner Points 3", "Mesh", fan, "Main Mesh", fan);
            Mesh m = c.Out<Mesh>(0);
            // The hexagon without its centre: four triangles, the first dropped without a licence.
            Assert.Equal(3, m.Faces.Count);
            // Dropping a triangle may or may not leave a rim vertex unused, so 5 or 6 vertices
            // remain.
            Assert.InRange(m.Vertices.Count, 5, 6);
            // Every kept vertex must lie at radius 2 in XY, that is, on the rim.
            Assert.All(m.Vertices.ToPoint3dArray(), p => Assert.Equal(2, new Vector3d(p.X, p.Y, 0).Length, 1));
            // Output 1 holds a surface fitted to the main mesh.
            Assert.NotNull(c.Out(1)[0] as Surface);
        }

        [Fact]
        public void SuppressInnerPointsNeedsACurvedMainMesh()
        {
            var c = Jobs.Run("Mesh Suppress Inner Points 3", "Mesh", Grid(2), "Main Mesh", Grid(2));
            // A flat grid gives no surface to fit, so only a warning results.
            Assert.Contains("Could not generate optimized surface.", c.Warnings());
        }

        [Fact]
        public void SmoothHolesPullsTheBorderInward()
        {
            var c = Jobs.Run("Mesh Smooth Holes", "Mesh", Grid(4));
            Mesh m = c.Out<Mesh>(0);
            // The open grid has one border loop, returned as a closed curve.
            Assert.Single(c.Out(1));
            Assert.True(c.Out<Curve>(1).IsClosed);
            List<Vector3d> d = c.Out(2).Cast<Vector3d>().ToList();
            // Corner 0 moves diagonally inward, with equal X and Y parts of more than 0.1.
            Assert.True(d[0].X > 0.1 && System.Math.Abs(d[0].X - d[0].Y) < 1e-9);
            // The output vertex equals its original position plus the displacement in output 2.
            Assert.True(((Point3d)m.Vertices[0]).DistanceTo(Point3d.Origin + d[0]) < 1e-6);
            Assert.All(m.Vertices.ToPoint3dArray(), p => Assert.Equal(0, p.Z, 9));
        }

        [Fact]
        public void DifferentialGrowthComputesOnlyWhenAsked()
        {
            var field = new Grasshopper.Kernel.Types.GH_Field();
            // Every vertex gets U = 1, so every edge longer than the split length splits.
            Mesh uv = Tris(2); // weights are the U texture coordinates: 1 lets every edge longer than the split length split
            for (int i = 0; i < uv.Vertices.Count; i++) uv.TextureCoordinates.Add(1, 1);
            // With Calculation off, nothing is computed and output 0 stays empty.
            Assert.Empty(Jobs.Run("Differential Growth", "Mesh", Tris(2), "Field", field, "Calculation", "false").Out(0));
            var c = Jobs.Run("Differential Growth", "Mesh", uv, "Field", field, "Recursion", "5", "Time Limit", "20", "Fac Noise", "0", "Calculation", "true");
            Assert.Empty(c.Errors());
            List<Mesh> steps = c.Out(0).Cast<Mesh>().ToList();
            // Recursion 5 gives one mesh per step. Each step has more vertices than the 9 it
            // started from, and more than the step before.
            Assert.Equal(5, steps.Count);
            Assert.True(steps[0].Vertices.Count > 9 && steps[1].Vertices.Count > steps[0].Vertices.Count);
            // Output 2 is the same instance as the last step, not a copy.
            Assert.Same(steps[4], c.Out<Mesh>(2));
            Assert.InRange((double)c.Out(1)[0], 1e-4, 20); // seconds, not truncated to whole ones
        }

        [Fact]
        public void IsosurfaceOfAnExpressionFieldIsItsSphere()
        {
            // The box comes as a Brep, as from a .3dm file: the Box input takes its bounding box.
            var c = Jobs.Run("Isosurface Scalar Field", "Box", new Box(Plane.WorldXY, new Interval(-1, 1), new Interval(-1, 1), new Interval(-1, 1)).ToBrep(),
                "ScalarField", "x*x+y*y+z*z", "NX", "9", "NY", "9", "NZ", "9", "Iso", "0.25", "Type", "0");
            Mesh m = c.Out<Mesh>(0);
            // x²+y²+z² = 0.25 is a sphere of radius 0.5. On 9 nodes over [-1,1], spaced 0.25, the
            // interpolated vertices must stay within 0.45 to 0.51 of the origin.
            Assert.True(m.Faces.Count > 20);
            Assert.All(m.Vertices.ToPoint3dArray(), p => Assert.InRange(p.DistanceTo(Point3d.Origin), 0.45, 0.51));
            // The sphere does not reach the box's skin, so the cap mesh is empty. Output 2 spans
            // the whole box.
            Assert.Equal(0, c.Out<Mesh>(1).Faces.Count);
            Box(c.Out<Mesh>(2), -1, -1, -1, 1, 1, 1);
        }

        [Fact]
        public void IsosurfaceCapsBothSidesOfAPlaneInEverySolve()
        {
            // The field x cuts the box's skin at x = 0 into two caps of 80 faces and area 12; the box's sides are split in
            // parallel, from meshes made during the solve, so it is solved several times.
            var box = new Box(Plane.WorldXY, new Interval(-1, 1), new Interval(-1, 1), new Interval(-1, 1)).ToBrep();
            for (int run = 0; run < 10; run++)
            {
                var c = Jobs.Run("Isosurface Scalar Field", "Box", box, "ScalarField", "x", "NX", "5", "NY", "5", "NZ", "5", "Iso", "0", "Merge", "true", "Type", "0");
                Assert.Empty(c.Errors());
                // Each cap is the x = -1 face (area 4) plus half of the four sides (4 × 2 = 8), 12
                // in all. The same holds mirrored for the other cap.
                Assert.All(new[] { 1, 2 }, o => { Assert.Equal(80, c.Out<Mesh>(o).Faces.Count); Assert.Equal(12, ELDEREX.MeshToolsMeasure.MeshArea(c.Out<Mesh>(o)), 6); });
            }
        }
    }
}
