/*
 * Tests the fill-path components by running each one through Jobs.Run on rectangles from Rect and
 * checking its numbered outputs against fixed coordinates. The Curves input is a polygon, and
 * further optional name and value pairs set inputs such as Tolerance or Use Border Curves. Pl,
 * Same and Ring are shared by the checks. Output indices differ between the offset component and
 * the pattern components, so each test reads its own slots.
 */
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Xunit;

namespace Tests
{
    public class PrintJobsTests
    {
        /// <summary>
        /// Builds a closed counter-clockwise rectangle in the XY plane: five points, with the last
        /// repeating the first.
        /// </summary>
        static PolylineCurve Rect(double x0, double y0, double x1, double y1) => new PolylineCurve(new[] { new Point3d(x0, y0, 0), new Point3d(x1, y0, 0), new Point3d(x1, y1, 0), new Point3d(x0, y1, 0), new Point3d(x0, y0, 0) });

        /// <summary>
        /// Takes object because Out returns untyped items; the test fails here if the output is not
        /// a polyline.
        /// </summary>
        static Polyline Pl(object curve)
        {
            Polyline pl;
            Assert.True(((Curve)curve).TryGetPolyline(out pl));
            return pl;
        }

        /// <summary>
        /// Compares both corners within 1e-6, so rounding in offsets does not fail a check the way
        /// exact equality would.
        /// </summary>
        static bool Same(BoundingBox a, BoundingBox b) => a.Min.DistanceTo(b.Min) < 1e-6 && a.Max.DistanceTo(b.Max) < 1e-6;

        /// <summary>
        /// A 10 x 6 rectangle shrunk by half a width of 1 on every side, where the border ring
        /// lies.
        /// </summary>
        static readonly BoundingBox Ring = new BoundingBox(0.5, 0.5, 0, 9.5, 5.5, 0);

        /// <summary>
        /// The only error these unlicensed runs are expected to report.
        /// </summary>
        const string Partial = "Licence < 1 => Component will output partial results";

        [Fact]
        public void OffsetFillJoinsTheRingsOfARectangleByBridges()
        {
            // Width 1 in a 10 x 6 rectangle: rings at 0.5, 1.5 and 2.5 from the edge, joined by bridges
            // 0.5 wide into one closed path. Without a licence the last tenth of its points is dropped
            // (here the corner (0.5,0.5)).
            var c = Jobs.Run("SingleLineOffset", "Curves", new object[] { Rect(0, 0, 10, 6) });
            Assert.Equal(new[] { Partial }, c.Errors());
            Assert.Equal(new Point3d(10, 6, 0), Pl(c.Out(0).Single()).BoundingBox.Max);
            Assert.Equal(Vector3d.ZAxis, c.Out<Plane>(1).ZAxis);
            Polyline fill = Pl(c.Out(2).Single());
            // Flattened x, y pairs: 36 numbers give 18 points, and the first and last are both
            // (9.5,0.5), so the path closes.
            var expected = new[] { 9.5, 0.5, 9.5, 5.5, 2.5, 5.5, 2.5, 4.5, 7, 4.5, 7, 3.5, 2.5, 3.5, 2.5, 2.5, 7.5, 2.5, 7.5, 4.5, 8.5, 4.5, 8.5, 1.5, 1.5, 1.5, 1.5, 4.5, 2, 4.5, 2, 5.5, 0.5, 5.5, 9.5, 0.5 };
            Assert.Equal(expected.Length / 2, fill.Count);
            // The message names the failing index and the actual point.
            for (int i = 0; i < fill.Count; i++) Assert.True(fill[i].DistanceTo(new Point3d(expected[2 * i], expected[2 * i + 1], 0)) < 1e-6, "point " + i + " " + fill[i]);
        }

        [Fact]
        public void OffsetFillGoesAroundAHole()
        {
            var c = Jobs.Run("SingleLineOffset", "Curves", new object[] { Rect(0, 0, 10, 6), Rect(4, 2, 6, 4) });
            // Each input curve, outer and hole, comes back on output 0.
            Assert.Equal(2, c.Out(0).Count);
            Polyline fill = Pl(c.Out(2).Single());
            // No fill point lies strictly inside the 4..6 x 2..4 hole.
            Assert.DoesNotContain(fill, p => p.X > 4 && p.X < 6 && p.Y > 2 && p.Y < 4);
            // The ring around the hole, half a width out, is printed.
            Assert.Contains(fill, p => p.DistanceTo(new Point3d(3.5, 1.5, 0)) < 1e-6);
        }

        [Theory]
        [InlineData("0.5", 0.1)]
        [InlineData("0.001", 0.01)]
        public void OffsetFillKeepsTheToleranceWithinAHundredthAndATenthOfTheWidth(string tolerance, double kept)
        {
            var c = Jobs.Run("SingleLineOffset", "Curves", new object[] { Rect(0, 0, 10, 6) }, "Tolerance", tolerance);
            // For width 1 the tolerance is clamped to [0.01, 0.1]: 0.5 becomes 0.1 and 0.001
            // becomes 0.01, reported in a Blank-level message ending ":" plus the value.
            Assert.Contains(c.RuntimeMessages(Grasshopper.Kernel.GH_RuntimeMessageLevel.Blank), m => m.EndsWith(":" + kept));
        }

        [Theory]
        [InlineData("SingleLineSinus")]
        [InlineData("SingleLineZigzag")]
        [InlineData("SingleLineSpiral")]
        public void PatternFillsStayInsideTheBorderRingAndJoinIntoOnePath(string component)
        {
            var c = Jobs.Run(component, "Curves", new object[] { Rect(0, 0, 10, 6) });
            Assert.Equal(new[] { Partial }, c.Errors());
            Assert.Equal(Vector3d.ZAxis, c.Out<Plane>(1).ZAxis);
            var closed = c.Out(2).Select(Pl).ToList();
            // The border ring half a width in, then the pattern outlines, further in.
            Assert.True(Same(Ring, closed[0].BoundingBox));
            // 2.5 half widths in, on the tolerance's 0.1 grid.
            var inner = new BoundingBox(1.2 - 1e-6, 1.2 - 1e-6, -1e-6, 8.8 + 1e-6, 4.8 + 1e-6, 1e-6);
            // There must be at least one pattern outline besides the ring.
            Assert.True(closed.Count > 1);
            // Skip(1) leaves out the border ring, which is checked on its own above.
            Assert.All(closed.Skip(1).SelectMany(p => p), p => Assert.True(inner.Contains(p), p.ToString()));
            // Each bridge is a straight step between two outlines; the fill is one closed path.
            Assert.All(c.Out(4).Select(Pl), b => Assert.Equal(2, b.Count));
            Polyline fill = Pl(c.Out(5).Single());
            Assert.True(fill.IsClosed);
            // The joined fill includes the ring, so its box is the ring's box.
            Assert.True(Same(Ring, fill.BoundingBox));
        }

        [Fact]
        public void PatternFillWithoutBorderUsesTheWholeRegion()
        {
            // No ring: the pattern reaches half a width from the edge.
            var c = Jobs.Run("SingleLineZigzag", "Curves", new object[] { Rect(0, 0, 10, 6) }, "Use Border Curves", "false");
            var closed = c.Out(2).Select(Pl).ToList();
            Assert.DoesNotContain(closed, p => Same(Ring, p.BoundingBox));
            var box = BoundingBox.Empty;
            // Unites the boxes of all outlines to get the pattern's total extent.
            foreach (var p in closed) box.Union(p.BoundingBox);
            // The pattern reaches within 0.6 of both side edges.
            Assert.True(box.Min.X < 0.6 && box.Max.X > 9.4);
            // It still never goes past half a width from the edge.
            Assert.True(new BoundingBox(0.5 - 1e-6, 0.5 - 1e-6, -1e-6, 9.5 + 1e-6, 5.5 + 1e-6, 1e-6).Contains(box));
        }
    }
}
