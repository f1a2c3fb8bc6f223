/*
 * Runs topology components by name through Jobs.Run, feeding inputs as name/value pairs, and
 * checks their indexed outputs against small hand-built geometry: a 2 x 1 x 1 box, a 2 x 2 quad
 * mesh, a five-node line network, unit squares and unit cubes. Each test builds its input, reads
 * outputs with Out, or with Ints for branched integer lists, and compares them with adjacency
 * worked out by hand. Nodes, Square and Cube fix the coordinates that every expected index refers
 * to, so changing them changes the expected lists.
 */
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Xunit;

namespace Tests
{
    public class TopologyJobsTests
    {
        /// <summary>
        /// Turns each branch of the given output into an int array, keeping branch order, so
        /// adjacency lists can be compared as whole jagged arrays; items are cast, so a branch
        /// holding anything but ints throws.
        /// </summary>
        static List<int[]> Ints(Grasshopper.Kernel.GH_Component c, int output) => c.Branches(output).Select(b => b.Cast<int>().ToArray()).ToList();

        /// <summary>
        /// Closed unit square with its lower-left corner at (x, y); the first point is repeated at
        /// the end, which gives four sides.
        /// </summary>
        static PolylineCurve Square(double x, double y) => new PolylineCurve(new[] { new Point3d(x, y, 0), new Point3d(x + 1, y, 0), new Point3d(x + 1, y + 1, 0), new Point3d(x, y + 1, 0), new Point3d(x, y, 0) });

        /// <summary>
        /// Unit cube over [x, x+1] × [y, y+1] × [0, 1] as a Brep, so two cubes whose x or y differ
        /// by 1 share a face.
        /// </summary>
        static Brep Cube(double x, double y) => new Box(Plane.WorldXY, new Interval(x, x + 1), new Interval(y, y + 1), new Interval(0, 1)).ToBrep();

        // Line 0: (0,0)-(2,0), 1: (2,0)-(2,2), 2: (2,0)-(4,0), 3: (2,2)-(0,2): a T with a tail.
        static readonly Point3d[] Nodes = { new Point3d(0, 0, 0), new Point3d(2, 0, 0), new Point3d(2, 2, 0), new Point3d(4, 0, 0), new Point3d(0, 2, 0) };

        /// <summary>
        /// Output 0 holds each face as its own single-face Brep, and output 1 lists, for each face,
        /// the faces it touches.
        /// </summary>
        [Fact]
        public void BrepFacesOfABoxTouchAllButTheOppositeFace()
        {
            var c = Jobs.Run("BrepFacesTopo", "Brep", new object[] { new Box(Plane.WorldXY, new Interval(0, 2), new Interval(0, 1), new Interval(0, 1)).ToBrep() });
            var faces = c.Out(0).Cast<Brep>().ToList();
            Assert.Equal(6, faces.Count);
            Assert.All(faces, f => Assert.Equal(1, f.Faces.Count));
            var ff = Ints(c, 1);
            for (int i = 0; i < 6; i++)
            {
                // The face opposite to i is the one whose centre is mirrored through the box centre.
                Point3d mirrored = new Point3d(2, 1, 1) - (faces[i].GetBoundingBox(true).Center - Point3d.Origin);
                // Reflecting a centre c through the box centre (1, 0.5, 0.5) gives (2, 1, 1) − c:
                // the x = 0 face, centred at (0, 0.5, 0.5), maps to (2, 0.5, 0.5), the centre of
                // the x = 2 face. Matching by distance avoids relying on face order.
                int opposite = faces.FindIndex(f => f.GetBoundingBox(true).Center.DistanceTo(mirrored) < 1e-9);
                // Sorted, so neighbours may come in any order; each face must list exactly the
                // four faces other than itself and its opposite.
                Assert.Equal(Enumerable.Range(0, 6).Where(j => j != i && j != opposite), ff[i].OrderBy(j => j));
            }
        }

        [Fact]
        public void MeshFacesShareEdgesNotCorners()
        {
            var m = new Mesh();
            // Vertex i + 3j sits at (i, j), so the four quads tile a 2 x 2 square and all meet at
            // vertex 4, the centre.
            for (int j = 0; j < 3; j++) for (int i = 0; i < 3; i++) m.Vertices.Add(i, j, 0);
            m.Faces.AddFace(0, 1, 4, 3); m.Faces.AddFace(1, 2, 5, 4); m.Faces.AddFace(3, 4, 7, 6); m.Faces.AddFace(4, 5, 8, 7);
            var c = Jobs.Run("MeshFacTopo", "Mesh", new object[] { m });
            var faces = c.Out(0).Cast<Mesh>().ToList();
            // Face 1 covers x 1..2, y 0..1, so its centre shows the output keeps the input face
            // order.
            Assert.Equal(new Point3d(1.5, 0.5, 0), faces[1].GetBoundingBox(true).Center);
            Assert.All(faces, f => Assert.Equal(1, f.Faces.Count));
            // Only a shared edge makes neighbours: face 0 touches 1 along x = 1 and 2 along y = 1,
            // but meets 3 only at vertex 4.
            Assert.Equal(new[] { new[] { 1, 2 }, new[] { 0, 3 }, new[] { 0, 3 }, new[] { 1, 2 } }, Ints(c, 1).Select(b => b.OrderBy(i => i).ToArray()));
        }

        [Theory]
        [InlineData("true")]
        [InlineData("false")]
        public void CurvesTopologyMergesEndsAndExplodesPolylines(string rtreeMethod)
        {
            // A polyline of two segments, a line, and an open arc that counts by its chord.
            var curves = new object[] { new PolylineCurve(new[] { Nodes[0], Nodes[1], Nodes[2] }), new LineCurve(Nodes[1], Nodes[3]), new ArcCurve(new Arc(Nodes[2], new Point3d(1, 2.5, 0), Nodes[4])) };
            // Both values of Method, passed as strings, must give the same topology.
            var c = Jobs.Run("CurvesTopology", "Curves", curves, "Method", rtreeMethod);
            // Shared ends (2,0) and (2,2) appear once; listing ends curve by curve, start then
            // end, and skipping repeats gives exactly the order of Nodes for this input.
            Assert.Equal(Nodes.Cast<object>(), c.Out(0));
            Assert.Equal(new[] { new[] { 0, 1 }, new[] { 1, 2 }, new[] { 1, 3 }, new[] { 2, 4 } }, Ints(c, 1));
            // For each point, the points joined to it by a line; node 1 at (2,0) is the junction
            // with three neighbours.
            Assert.Equal(new[] { new[] { 1 }, new[] { 0, 2, 3 }, new[] { 1, 4 }, new[] { 1 }, new[] { 2 } }, Ints(c, 2));
            Assert.Equal(new[] { new[] { 0 }, new[] { 0, 1, 2 }, new[] { 1, 3 }, new[] { 2 }, new[] { 3 } }, Ints(c, 3));
            // One item per line after exploding.
            Assert.Equal(4, c.Out(4).Count);
        }

        [Fact]
        public void CurvesTopologyRejectsClosedCurvesAndNonPositiveTolerance()
        {
            var closed = Jobs.Run("CurvesTopology", "Curves", new object[] { new ArcCurve(new Circle(2)) });
            // A circle's ends coincide, so the single curve is refused with an error.
            Assert.Contains("Lines/Curves Network Topology : There is one curve that is closed !", closed.Errors().Single());
            var zero = Jobs.Run("CurvesTopology", "Curves", new object[] { new LineCurve(Nodes[0], Nodes[1]) }, "Tolerance", "0");
            // Tolerance 0 gives exactly this one message and leaves the point output empty.
            Assert.Equal(new[] { "Tolerance can't be null or negative" }, zero.Errors());
            Assert.Empty(zero.Out(0));
        }

        [Theory]
        [InlineData("-1", "false", new[] { 0, 1, 2, 4, 2, 1, 3 }, new[] { 0, 1, 3, 3, 1, 2 })]
        [InlineData("3", "true", new[] { 3, 1, 0, 1, 2, 4, 2, 1, 3 }, new[] { 2, 0, 0, 1, 3, 3, 1, 2 })]
        public void TraversalWalksEveryLineRetracingDeadEnds(string start, string back, int[] points, int[] lines)
        {
            var curves = new object[] { new LineCurve(Nodes[0], Nodes[1]), new LineCurve(Nodes[1], Nodes[2]), new LineCurve(Nodes[1], Nodes[3]), new LineCurve(Nodes[2], Nodes[4]) };
            // CurvePoint gives each line's two point indices, with ; between indices and | between
            // lines, in the same order as Curves.
            var c = Jobs.Run("TraverseNet", "Points", Nodes, "CurvePoint", "0;1|1;2|1;3|2;4", "Curves", curves, "Start Index", start, "Return To Start", back);
            Assert.Equal(points.Cast<object>(), c.Out(0));
            // Output 1 holds the visited points themselves, in walk order.
            Assert.Equal(points.Select(i => (object)Nodes[i]), c.Out(1));
            Assert.Equal(lines.Cast<object>(), c.Out(2));
            // A line is flipped when walked from its second point to its first.
            var lp = new[] { new[] { 0, 1 }, new[] { 1, 2 }, new[] { 1, 3 }, new[] { 2, 4 } };
            Assert.Equal(lines.Select((l, k) => (object)(lp[l][0] != points[k])), c.Out(3));
            // Output 4 joins the walked curves end to end, so retraced lines count twice in its
            // length.
            var path = c.Out<PolyCurve>(4);
            Assert.Equal(Nodes[points[0]], path.PointAtStart);
            Assert.Equal(Nodes[points.Last()], path.PointAtEnd);
            // Every line has length 2, so row 1's six steps give 12 and row 2's eight give 16.
            Assert.Equal(lines.Select(l => Nodes[lp[l][0]].DistanceTo(Nodes[lp[l][1]])).Sum(), path.GetLength(), 9);
        }

        [Fact]
        public void TraversalWithoutCurvesStillGivesTheOrder()
        {
            // Curves is optional: the points and the topology give the walk, only the path is left out.
            var c = Jobs.Run("TraverseNet", "Points", Nodes, "CurvePoint", "0;1|1;2|1;3|2;4");
            // The same walk as row 1 of the traversal theory.
            Assert.Equal(new object[] { 0, 1, 2, 4, 2, 1, 3 }, c.Out(0));
            // Without curves there is nothing to join, so output 4 is empty.
            Assert.Empty(c.Out(4));
        }

        [Fact]
        public void NColourGivesNeighboursDifferentColours()
        {
            // The faces of a box: each touches all but its opposite face, which needs three colours.
            var c = Jobs.Run("nColor", "FF", "4;1;5;3|4;2;5;0|4;3;5;1|4;0;5;2|3;2;1;0|0;1;2;3", "Nc", "3");
            var colours = c.Out(0).Cast<int>().ToList();
            var ff = new[] { new[] { 4, 1, 5, 3 }, new[] { 4, 2, 5, 0 }, new[] { 4, 3, 5, 1 }, new[] { 4, 0, 5, 2 }, new[] { 3, 2, 1, 0 }, new[] { 0, 1, 2, 3 } };
            // No face may share a colour with any face it lists.
            for (int i = 0; i < 6; i++) Assert.All(ff[i], j => Assert.NotEqual(colours[i], colours[j]));
            // Three colours suffice, and output 2, the faces left uncoloured, is empty.
            Assert.Equal(3, c.Out<int>(1));
            Assert.Empty(c.Out(2));
            Assert.StartsWith("n colours", c.Out<string>(3));
        }

        [Theory]
        [InlineData("true", 3, new int[0])]
        [InlineData("false", 3, new[] { 0, 2 })]
        public void NColourAddsColoursOnlyWhenAutonomous(string autonomous, int used, int[] problems)
        {
            // Two colours can't colour the box: alone, two faces are left with the "no colour" value 2.
            var c = Jobs.Run("nColor", "FF", "4;1;5;3|4;2;5;0|4;3;5;1|4;0;5;2|3;2;1;0|0;1;2;3", "Nc", "2", "Autonomous", autonomous);
            // Output 1 reads 3 in both rows; only the non-autonomous row leaves faces 0 and 2, an
            // opposite pair, with value 2 in output 0.
            Assert.Equal(used, c.Out<int>(1));
            Assert.Equal(problems, c.Out(2).Cast<int>().OrderBy(i => i));
            Assert.All(problems, i => Assert.Equal(2, c.Out(0)[i]));
        }

        [Theory]
        [InlineData("false", new[] { 1, 2 }, new[] { 0 }, new[] { 0 })]
        [InlineData("true", new[] { 1, 2 }, new[] { 0, 2 }, new[] { 0, 1 })]
        public void CellsOfCurvesAreRelatedBySharedEdgesOrAlsoCorners(string addPoints, int[] a, int[] b, int[] cc)
        {
            // Unit squares A (0,0), B (1,0), C (0,1): A touches B and C along an edge, B and C only at a corner.
            var c = Jobs.Run("CellsTopo", "Cells", new object[] { Square(0, 0), Square(1, 0), Square(0, 1) }, "Add Points", addPoints);
            // With Add Points false, only edge contact counts, so B and C each list only A; true
            // adds the B–C corner contact.
            Assert.Equal(new[] { a, b, cc }, Ints(c, 0).Select(x => x.OrderBy(i => i).ToArray()));
        }

        [Theory]
        [InlineData("false", new[] { 1 }, new[] { 0, 2 }, new[] { 1 })]
        [InlineData("true", new[] { 1, 2 }, new[] { 0, 2 }, new[] { 0, 1 })]
        public void BrepCellsAreRelatedByFacesOrAlsoEdges(string addEdges, int[] a, int[] b, int[] cc)
        {
            // Cubes A (0,0), B (1,0), C (1,1): A-B and B-C share a face, A-C only an edge.
            var c = Jobs.Run("BrepCellsTopo", "Cells", new object[] { Cube(0, 0), Cube(1, 0), Cube(1, 1) }, "Add Edges", addEdges);
            // With Add Edges false, only shared faces count, so A and C each list only B; true
            // adds A–C through their common edge at x = 1, y = 1.
            Assert.Equal(new[] { a, b, cc }, Ints(c, 0).Select(x => x.OrderBy(i => i).ToArray()));
        }

        [Fact]
        public void ConnectedCellsShareTheirCommonEdgesAndCorners()
        {
            var c = Jobs.Run("TopoCells", "Cells", new object[] { Square(0, 0), Square(1, 0), Square(0, 1) });
            var points = c.Out(0).Cast<Point3d>().ToList();
            // A gives 4 corners, B adds (2,0) and (2,1), C adds (0,2) and (1,2): 8 in all.
            Assert.Equal(8, points.Count);
            var fp = Ints(c, 1);
            var edges = c.Out(2).Cast<Curve>().ToList();
            // Twelve square sides, less the two each counted twice (x = 1 between A and B, y = 1
            // between A and C), give 10 edges.
            Assert.Equal(10, edges.Count);
            var ep = Ints(c, 3);
            var fe = Ints(c, 4);
            var ef = Ints(c, 5);
            // Each face lists its four corners and four edges; each edge's points are its ends.
            Assert.All(fp, f => Assert.Equal(4, f.Distinct().Count()));
            // (1,1) is the only corner of all three squares.
            Assert.Equal(new Point3d(1, 1, 0), points[fp[0].Intersect(fp[1]).Intersect(fp[2]).Single()]);
            for (int e = 0; e < 10; e++)
            {
                // Each edge's point indices must point at its own start and end.
                Assert.Equal(edges[e].PointAtStart, points[ep[e][0]]);
                Assert.Equal(edges[e].PointAtEnd, points[ep[e][1]]);
                // The face-to-edge and edge-to-face lists must agree both ways.
                Assert.All(ef[e], f => Assert.Contains(e, fe[f]));
            }
            // The edge x = 1 is A's and B's, the edge y = 1 is A's and C's.
            int ab = edges.FindIndex(e => e.PointAtNormalizedLength(0.5).DistanceTo(new Point3d(1, 0.5, 0)) < 1e-9);
            int ac = edges.FindIndex(e => e.PointAtNormalizedLength(0.5).DistanceTo(new Point3d(0.5, 1, 0)) < 1e-9);
            Assert.Equal(new[] { 0, 1 }, ef[ab]);
            Assert.Equal(new[] { 0, 2 }, ef[ac]);
            // The other eight edges belong to one face each.
            Assert.Equal(8, ef.Count(f => f.Length == 1));
        }
    }
}
