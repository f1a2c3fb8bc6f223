/*
 * Mesh and point jobs are run through Jobs.Run, which takes inputs as name and value pairs (point
 * lists as strings such as "0,0,0;5,0,0"), and their outputs, errors and warnings are checked
 * against values worked out by hand. A flat grid is used where geodesic distance must equal
 * straight distance, and a cube and a ball are used where the volume or the curvature is known.
 * Several tests expect a warning text that carries a full printed double, so the test computes the
 * number the same way before comparing strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Xunit;

namespace Tests
{
    /// <summary>Jobs on meshes and points that the field components feed or that measure over a mesh: fur, geodesic distances, points in a volume.</summary>
    public class FieldMeshJobsTests
    {
        /// <summary>
        /// An n by n square from the origin with n faces a side, so (n + 1)² vertices: Grid(6) has
        /// 49 and 36 quads, Grid(1) one quad on four vertices.
        /// </summary>
        static Mesh Grid(int n) => Mesh.CreateFromPlane(Plane.WorldXY, new Interval(0, n), new Interval(0, n), n, n);

        /// <summary>
        /// A box from the origin to size on each axis, split two ways on every side; Cube(4)
        /// encloses 64, the volume the limit test divides.
        /// </summary>
        static Mesh Cube(double size) => Mesh.CreateFromBox(new Box(Plane.WorldXY, new Interval(0, size), new Interval(0, size), new Interval(0, size)), 2, 2, 2);

        [Fact]
        public void FurGrowsStraightStrandsAlongTheDirectionField()
        {
            // The field vector is 3 long yet the spine comes out 2 long, so Lf sets the length and
            // the field only the direction; N 4 gives 4 segments of 0.5.
            var c = Jobs.Run("FurGen", "Points", "0,0,0;5,0,0", "DirVF", new object[] { new Vector3d(0, 0, 3) }, "W", "0.5", "Lf", "2", "N", "4");
            Assert.Empty(c.Errors());
            var spines = c.Out(1).Cast<Curve>().ToList();
            Assert.Equal(2, spines.Count);
            Polyline spine;
            Assert.True(spines[1].TryGetPolyline(out spine));
            Assert.Equal(5, spine.Count);
            for (int i = 0; i < 5; i++) Assert.True(spine[i].DistanceTo(new Point3d(5, 0, 0.5 * i)) < 1e-9);
            // Two vertices per section; the ribbon is W x 1.001 wide at the root, W x 0.001 at the tip.
            var mesh = c.Out<Mesh>(0);
            // Two strands, five sections each, two vertices per section give 20 vertices; four
            // quads per strand give 8 faces.
            Assert.Equal(20, mesh.Vertices.Count);
            Assert.Equal(8, mesh.Faces.Count);
            Assert.Equal(0.5 * 1.001, mesh.Vertices[0].DistanceTo(mesh.Vertices[1]), 5);
            // Vertices 8 and 9 are the fifth section of the first strand, its tip.
            Assert.Equal(0.5 * 0.001, mesh.Vertices[8].DistanceTo(mesh.Vertices[9]), 5);
        }

        [Fact]
        public void FurTwistTurnsTheWholeRibbon()
        {
            // With no W or Lf the widths are the bare factors, 1.001 at the root down by 0.25 per
            // section for N 4, and the heights 0.25 i put the strand at length 1.
            var m = Jobs.Run("FurGen", "Points", "0,0,0", "DirVF", new object[] { new Vector3d(0, 0, 1) }, "N", "4", "T", "0.5").Out<Mesh>(0);
            // Each section turns about the spine: it stays centred on it and keeps its width 1.001 - t.
            for (int i = 0; i < 5; i++)
            {
                Assert.Equal(1.001 - 0.25 * i, m.Vertices[2 * i].DistanceTo(m.Vertices[2 * i + 1]), 5);
                Assert.True((((Point3d)m.Vertices[2 * i] + (Point3d)m.Vertices[2 * i + 1]) / 2).DistanceTo(new Point3d(0, 0, 0.25 * i)) < 1e-5);
            }
        }

        [Fact]
        public void FurBendsWithTheForceField()
        {
            // Lf 4 over N 4 makes unit segments, and the force pushes along +X.
            var c = Jobs.Run("FurGen", "Points", "0,0,0", "DirVF", new object[] { new Vector3d(0, 0, 1) }, "Lf", "4", "N", "4",
                "F Fl", new object[] { new Vector3d(1, 0, 0) }, "F m", "1");
            Polyline spine;
            Assert.True(c.Out<Curve>(1).TryGetPolyline(out spine));
            // Each segment keeps its length (4/4) and leans further toward +X than the one before.
            for (int i = 1; i < spine.Count; i++) Assert.Equal(1.0, spine.SegmentAt(i - 1).Length, 9);
            // The X part of each direction growing step by step means the strand curls more toward
            // the force the further it goes from the root.
            for (int i = 2; i < spine.Count; i++) Assert.True(spine.SegmentAt(i - 1).Direction.X > spine.SegmentAt(i - 2).Direction.X);
        }

        [Theory]
        [InlineData(0.0, 0.0)]
        [InlineData(2.3, 3.6)]
        public void GeodesicDistancesKirsanovAreExactOnAPlane(double x, double y)
        {
            var source = new Point3d(x, y, 0);
            // The source at (0, 0) is a grid corner, while (2.3, 3.6) falls inside a face, so
            // exactness is also asked for from a point that is not a vertex.
            var c = Jobs.Run("GeodDistK", "Mesh", new object[] { Grid(6) }, "Points", new object[] { source });
            var d = c.Out(0).Cast<double>().ToList();
            var pts = c.Out(1).Cast<Point3d>().ToList();
            Assert.Equal(49, d.Count);
            for (int i = 0; i < d.Count; i++) Assert.Equal(pts[i].DistanceTo(source), d[i], 6);
            // The edges of the triangulated grid: 2 x 6 x 7 sides and 36 diagonals.
            Assert.Equal(120, c.Out(2).Count);
        }

        [Fact]
        public void GeodesicDistancesKirsanovTakeTheNearestSource()
        {
            var c = Jobs.Run("GeodDistK", "Mesh", new object[] { Grid(6) }, "Points", "0,0,0;6,6,0");
            var d = c.Out(0).Cast<double>().ToList();
            var pts = c.Out(1).Cast<Point3d>().ToList();
            // Each vertex takes the smaller of its two straight distances; vertex (3, 3) is 4.243
            // from both sources.
            for (int i = 0; i < d.Count; i++) Assert.Equal(Math.Min(pts[i].DistanceTo(new Point3d(0, 0, 0)), pts[i].DistanceTo(new Point3d(6, 6, 0))), d[i], 6);
        }

        [Fact]
        public void GeodesicWaveFrontFollowsThePlaneDistance()
        {
            var source = new Point3d(2.3, 3.6, 0);
            var c = Jobs.Run("GeodDist", "Mesh", new object[] { Grid(6) }, "Points", new object[] { source });
            var mesh = c.Out<Mesh>(0);
            var d = c.Out(1).Cast<double>().ToList();
            Assert.Equal(mesh.Vertices.Count, d.Count);
            // A wave front over the edges: near the straight distance, never shorter.
            for (int i = 0; i < d.Count; i++)
            {
                double e = ((Point3d)mesh.Vertices[i]).DistanceTo(source);
                // The allowed band is 2 % plus 0.05 above the straight distance: vertex (6, 6)
                // lies 4.410 from the source, so anything from 4.410 to 4.548 passes.
                Assert.InRange(d[i], e - 1e-6, e * 1.02 + 0.05);
            }
        }

        [Fact]
        public void PointsInVolumeAreInsideAndApart()
        {
            var c = Jobs.Run("PointVolume", "Geometry", new object[] { Cube(4) }, "Radius", "1");
            Assert.Empty(c.Errors());
            var pts = c.Out(0).Cast<Point3d>().ToList();
            // The count is put in the failure message so that a sparse fill shows how many points
            // came back.
            Assert.True(pts.Count > 20, pts.Count.ToString());
            var box = new BoundingBox(0, 0, 0, 4, 4, 4);
            Assert.All(pts, p => Assert.True(box.Contains(p)));
            // Every pair stays at least the Radius apart, up to rounding.
            for (int i = 0; i < pts.Count; i++)
                for (int j = i + 1; j < pts.Count; j++) Assert.True(pts[i].DistanceTo(pts[j]) >= 1 - 1e-9);
        }

        [Theory]
        [InlineData(false, "Mesh is not closed")]
        [InlineData(true, "Not possible to convert geometry to mesh")]
        public void PointsInVolumeNeedAClosedMesh(bool point, string error)
        {
            // A single point cannot become a mesh, and Grid(2) is an open sheet, so each case
            // gives exactly the one error named.
            object geometry = point ? (object)new Point3d(1, 2, 3) : Grid(2);
            var c = Jobs.Run("PointVolume", "Geometry", new[] { geometry });
            Assert.Equal(new[] { error }, c.Errors());
        }

        [Fact]
        public void PointsInVolumeWidenTheRadiusOverTheLimit()
        {
            var c = Jobs.Run("PointVolume", "Geometry", new object[] { Cube(4) }, "Radius", "0.5", "limit", "100");
            // 64 / 100 under a cube root (0.333): the radius grows to about 0.862.
            double r = Math.Pow(0.64, 0.333);
            Assert.Equal(new[] { "Limit of points reaches, Radius changed to " + r }, c.Warnings());
            var pts = c.Out(0).Cast<Point3d>().ToList();
            for (int i = 0; i < pts.Count; i++)
                for (int j = i + 1; j < pts.Count; j++) Assert.True(pts[i].DistanceTo(pts[j]) >= r - 1e-9);
        }

        // A cube mesh pushed out onto a sphere.
        static Mesh Ball(double radius, int n)
        {
            var m = Mesh.CreateFromBox(new Box(Plane.WorldXY, new Interval(-1, 1), new Interval(-1, 1), new Interval(-1, 1)), n, n, n);
            // Each vertex is pushed along its own direction from the centre onto the sphere of the
            // given radius.
            for (int i = 0; i < m.Vertices.Count; i++) { var v = (Vector3d)(Point3d)m.Vertices[i]; v.Unitize(); m.Vertices.SetVertex(i, (Point3d)(v * radius)); }
            // Welds vertices that land on the same spot, such as any that the box sides hold twice
            // along its edges, so the ball is one connected surface for the curvature job.
            m.Vertices.CombineIdentical(true, true);
            // Positions changed, so the normals are rebuilt from the new faces.
            m.RebuildNormals();
            return m;
        }

        [Fact]
        public void DelaunayTriangulatesOnTheFittedPlaneAndKeepsTheInputPoints()
        {
            // A 10 x 10 square on the plane z = x / 2, with inner points; one inner point given twice.
            var rnd = new Random(5);
            var pts = new List<Point3d> { new Point3d(0, 0, 0), new Point3d(10, 0, 5), new Point3d(10, 10, 5), new Point3d(0, 10, 0) };
            for (int i = 0; i < 10; i++) { double x = 1 + 8 * rnd.NextDouble(), y = 1 + 8 * rnd.NextDouble(); pts.Add(new Point3d(x, y, x / 2)); }
            // The plane z = x / 2 written as z - x / 2 = 0 has (-0.5, 0, 1) as its normal.
            var normal = new Vector3d(-0.5, 0, 1); normal.Unitize();
            var all = pts.Concat(new[] { pts[4] }).ToList();
            var c = Jobs.Run("DelaunayBW", "P", all);
            // IsParallelTo gives 1 or -1 for either orientation and 0 otherwise, so the fitted
            // plane may face either way.
            Assert.True(c.Out<Plane>(0).ZAxis.IsParallelTo(normal) != 0);
            // The second output is the 14 distinct points in input order: the repeated point is
            // dropped.
            Assert.Equal(pts.Cast<object>(), c.Out(1));
            var mesh = c.Out<Mesh>(2);
            // 14 points, 4 on the hull: 2 x 14 - 2 - 4 triangles, covering the tilted square.
            Assert.Equal(22, mesh.Faces.Count);
            // Triangles share no vertices, so each of the 22 has its own three.
            Assert.Equal(3 * 22, mesh.Vertices.Count);
            double area = 0;
            foreach (MeshFace f in mesh.Faces) area += Vector3d.CrossProduct(mesh.Vertices[f.B] - mesh.Vertices[f.A], mesh.Vertices[f.C] - mesh.Vertices[f.A]).Length / 2;
            // Along x the tilted square's side is √(100 + 25) = 10√1.25 and along y it stays 10,
            // so the area is 100√1.25, about 111.8.
            Assert.Equal(100 * Math.Sqrt(1.25), area, 4);
            // No point inside the circumcircle of any triangle (vertices are single precision).
            foreach (MeshFace f in mesh.Faces)
            {
                var circle = new Circle((Point3d)mesh.Vertices[f.A], (Point3d)mesh.Vertices[f.B], (Point3d)mesh.Vertices[f.C]);
                Assert.All(pts, p => Assert.True(p.DistanceTo(circle.Center) > circle.Radius - 1e-5));
            }
        }

        [Fact]
        public void DelaunayNeedsThreePoints()
        {
            var c = Jobs.Run("DelaunayBW", "P", "0,0,0;1,0,0");
            // Two points make no triangle, so the mesh output is empty.
            Assert.Empty(c.Out(2));
        }

        [Fact]
        public void CurvatureOfASphere()
        {
            // The ball's bounding diagonal is √300 = 17.32, so the cap is 1.732 and a radius of
            // 1.7 stays just under it without a warning.
            var c = Jobs.Run("CurvatureEdge", "Mesh", new object[] { Ball(5, 12) }, "Radius", "1.7");
            Assert.Empty(c.Warnings());
            var mean = c.Out(1).Cast<double>().ToList();
            var gauss = c.Out(2).Cast<double>().ToList();
            Assert.Equal(Ball(5, 12).Vertices.Count, mean.Count);
            // Radius 5 gives mean curvature 1 / 5 = 0.2, with its sign left free because it
            // depends on the normal orientation, and Gaussian curvature 1 / 25 = 0.04.
            Assert.All(mean, h => Assert.Equal(0.2, Math.Abs(h), 2));
            Assert.All(gauss, k => Assert.Equal(0.04, k, 2));
            Assert.All(c.Out(0).Cast<int>(), n => Assert.True(n >= 6));
        }

        [Fact]
        public void CurvatureRadiusIsCappedAtATenthOfTheDiagonal()
        {
            var c = Jobs.Run("CurvatureEdge", "Mesh", new object[] { Ball(5, 4) }, "Radius", "3");
            double cap = Math.Sqrt(300) / 10;
            // The ball has the same √300 diagonal at any subdivision, so 3 is cut to 1.732 and the
            // warning prints both numbers.
            Assert.Equal(new[] { "Radius is surely too large and has been set to 1/10 of diagonal length Radius=" + cap + " instead of =3" }, c.Warnings());
        }

        [Theory]
        [InlineData(0, "false", 9, 4)] // quads round a face centre
        [InlineData(1, "false", 9, 8)] // triangles round a face centre
        [InlineData(2, "false", 8, 6)] // corner triangles and the inner fan
        [InlineData(0, "true", 9, 4)]
        public void ValleyOnEdgesWeighsTheMarkedEdges(int method, string negate, int vertices, int faces)
        {
            Mesh quad = Grid(1);
            var marked = new[] { true, false, false, false };
            var c = Jobs.Run("ColorMeshValleyOnEdges", "Mesh", new object[] { quad }, "UseEdge", marked.Cast<object>().ToList(), "Negate", negate, "Method", method.ToString());
            Assert.Empty(c.Errors());
            var mesh = c.Out<Mesh>(0);
            var w = c.Out(1).Cast<double>().ToList();
            Assert.Equal(vertices, mesh.Vertices.Count);
            Assert.Equal(faces, mesh.Faces.Count);
            // The faces cover the square once: only its 8 half sides are naked.
            Assert.Equal(8, Enumerable.Range(0, mesh.TopologyEdges.Count).Count(e => mesh.TopologyEdges.GetConnectedFaces(e).Length == 1));
            // Weight 1 on the ends and the middle of each marked edge; grey colours from the weights.
            var ends = new List<int>();
            // Corners keep indices 0 to 3, from the quad's topology vertices, and the midpoint of
            // edge e is vertex 4 + e; with Negate true the three unmarked edges count, so every
            // corner and midpoints 5, 6 and 7 get weight 1.
            for (int e = 0; e < 4; e++)
                if (marked[e] != (negate == "true")) { var ij = quad.TopologyEdges.GetTopologyVertices(e); ends.AddRange(new[] { ij.I, ij.J, 4 + e }); }
            for (int i = 0; i < w.Count; i++)
            {
                Assert.Equal(ends.Contains(i) ? 1.0 : 0.0, w[i]);
                // The red channel is 255 where the weight is 1 and 0 where it is 0.
                Assert.Equal(ends.Contains(i) ? 255 : 0, (int)mesh.VertexColors[i].R);
            }
        }

        [Fact]
        public void ValleyOnEdgesNeedsOneValuePerEdge()
        {
            var c = Jobs.Run("ColorMeshValleyOnEdges", "Mesh", new object[] { Grid(1) }, "UseEdge", "true;false");
            // Grid(1) has four edges, and two values give this single error.
            Assert.Equal(new[] { "Not the same number of edges and values for edge, there must be 4 values" }, c.Errors());
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ReactionAutomatonAdvancesFacesByTheirNeighbours(bool vonNeumann)
        {
            Mesh grid = Grid(4);
            var c = Jobs.Run("ReactionAutomatonFs", "Mesh", new object[] { grid }, "States", "3", "Th", "1", "Nhd", vonNeumann.ToString(),
                "N", "4", "nR", "1", "Seed", "7", "C", "true");
            // Each branch of the second output is one record, one integer state per face.
            var records = c.Branches(1).Select(b => b.Select(Convert.ToInt32).ToArray()).ToList();
            // The start and one record per step after it.
            Assert.Equal(4, records.Count);
            for (int r = 1; r < records.Count; r++)
                for (int f = 0; f < 16; f++)
                {
                    var near = new HashSet<int>();
                    // Von Neumann neighbours share an edge with the face, the others only need to
                    // share a vertex; the face itself is removed after.
                    if (vonNeumann) { foreach (int e in grid.TopologyEdges.GetEdgesForFace(f)) near.UnionWith(grid.TopologyEdges.GetConnectedFaces(e)); }
                    else foreach (int v in grid.Faces.GetTopologicalVertices(f)) near.UnionWith(grid.TopologyVertices.ConnectedFaces(v));
                    near.Remove(f);
                    // A face moves to the next state, 2 wrapping to 0 with 3 states, when any
                    // neighbour already holds that next state, since Th 1 asks for one; otherwise
                    // it keeps its state.
                    int next = (records[r - 1][f] + 1) % 3;
                    Assert.Equal(near.Any(n => records[r - 1][n] == next) ? next : records[r - 1][f], records[r][f]);
                }
            // Time 0: the starting states, one mesh per state present.
            var meshes = c.Out(0).Cast<Mesh>().ToList();
            // The first output shows the start split by state, one mesh for each state present,
            // and together the meshes hold all 16 faces.
            Assert.Equal(records[0].Distinct().Count(), meshes.Count);
            Assert.Equal(16, meshes.Sum(m => m.Faces.Count));
        }

        [Fact]
        public void ReactionAutomatonWaitsForCalculation()
        {
            // 500 iterations over 4 records is 125 per record, above 100, so the job warns and
            // leaves both outputs empty.
            var c = Jobs.Run("ReactionAutomatonFs", "Mesh", new object[] { Grid(2) }, "N", "500", "nR", "4");
            // More than 100 iterations per record is warned of.
            Assert.Equal(new[] { "Number of records will be more than " }, c.Warnings());
            Assert.Empty(c.Out(0));
            Assert.Empty(c.Out(1));
        }
    }
}
