/*
 * Tests of the populate, pattern, region, roof, spiral, tree, packing and slot components. Most
 * tests run a component by name with alternating input names and values through Jobs.Run. RunTree
 * fills one input with one branch per list, for components whose results depend on tree paths. The
 * checks are geometric: points inside outlines and spaced by given radii, heights and radii worked
 * out by hand, exact warning and error texts, and results that repeat for one seed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ELDEREX;
using Example;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using Xunit;
using static Tests.Jobs;

namespace Tests
{
    /// <summary>The Populate, Pattern, Regions, Surface, Spiral and Tree jobs.</summary>
    public class PopulateRegionTreeTests
    {
        /// <summary>
        /// A flat w × h mesh in the world XY plane from the origin, with n by n faces, so on its
        /// plane x runs over [0, w] and y over [0, h].
        /// </summary>
        static Mesh Sheet(double w, double h, int n) => Mesh.CreateFromPlane(Plane.WorldXY, new Interval(0, w), new Interval(0, h), n, n);
        /// <summary>
        /// Cast throws if an item of output i is not a T, which fails the test rather than skipping
        /// the item.
        /// </summary>
        static List<T> Outs<T>(GH_Component c, int i) => c.Out(i).Cast<T>().ToList();

        /// <summary>Creates a component, gives input <paramref name="tree"/> one branch per list, sets the other inputs and solves.</summary>
        static GH_Component RunTree(string name, int tree, List<object>[] branches, params object[] inputs)
        {
            GH_Component c = Host.Create(name);
            // Branch b of the given lists goes in under the path {b}, before any other input is
            // set.
            for (int b = 0; b < branches.Length; b++) c.Params.Input[tree].AddVolatileDataList(new GH_Path(b), branches[b]);
            // The remaining inputs alternate name and value. Strings are set as text, any IList as
            // an array of its items, and anything else as it is.
            for (int i = 0; i < inputs.Length; i += 2)
                if (inputs[i + 1] is string s) Host.SetInput(c, inputs[i].ToString(), s);
                else if (inputs[i + 1] is System.Collections.IList l) Host.SetInput(c, inputs[i].ToString(), l.Cast<object>().ToArray());
                else Host.SetInput(c, inputs[i].ToString(), inputs[i + 1]);
            // Solving comes last, once every input holds its data.
            Host.Solve(c);
            return c;
        }

        /// <summary>Copies output <paramref name="o"/> of one component into input <paramref name="i"/> of another, branch by branch.</summary>
        static void Wire(GH_Component from, int o, GH_Component to, int i)
        {
            var data = from.Params.Output[o].VolatileData;
            for (int b = 0; b < data.PathCount; b++) to.Params.Input[i].AddVolatileDataList(data.Paths[b], data.Branches[b].Select(g => g.ScriptVariable()).ToList());
        }

        // ---------- Spirals ----------

        [Fact]
        public void HelixWindsFromR1ToR2AlongTheRail()
        {
            // A vertical rail of length 10, with two turns whose radius runs from 1 at the bottom
            // to 3 at the top.
            var c = Jobs.Run("Helix", "Curve", new LineCurve(new Point3d(0, 0, 0), new Point3d(0, 0, 10)), "TurnCount", "2", "R1", "1", "R2", "3");
            var h = c.Out<Curve>(0);
            Assert.Equal(1, h.PointAtStart.DistanceTo(new Point3d(0, 0, 0)), 6);
            Assert.Equal(3, h.PointAtEnd.DistanceTo(new Point3d(0, 0, 10)), 6);
            // The radius grows linearly with the height along the rail.
            var p = h.PointAt(h.Domain.Mid);
            // The radius at height z is 1 + (3 − 1)·z/10 = 1 + z/5, measured from the rail at x =
            // y = 0, so any point on the curve can be checked.
            Assert.Equal(1 + p.Z / 5, new Point3d(p.X, p.Y, 0).DistanceTo(Point3d.Origin), 2);
        }

        [Fact]
        public void HelixWithoutTurnsFollowsTheRailAtTheStartAngle()
        {
            // With Pitch 0 and no turns, the curve follows the horizontal rail at a fixed side,
            // its offset growing from 1 to 3.
            var c = Jobs.Run("Helix", "Curve", new LineCurve(new Point3d(0, 0, 0), new Point3d(10, 0, 0)), "Pitch", "0", "TurnCount", "0", "R1", "1", "R2", "3");
            var h = c.Out<Curve>(0);
            Assert.Equal(1, h.PointAtStart.DistanceTo(new Point3d(0, 0, 0)), 6);
            Assert.Equal(3, h.PointAtEnd.DistanceTo(new Point3d(10, 0, 0)), 6);
            // Near the middle of the domain the offset is 2 from the rail point (5,0,0).
            Assert.Equal(2, h.PointAt(h.Domain.Mid).DistanceTo(new Point3d(5, 0, 0)), 2);
        }

        [Fact]
        public void LoxodromeLiesOnItsSphere()
        {
            // The bearing π/4 is written with the invariant culture so it parses with a decimal
            // point. Eight points for one turn.
            var c = Jobs.Run("LoxodromeComponent", "Radius", "10", "Number of turns", "1", "Bearing angle", (Math.PI / 4).ToString(System.Globalization.CultureInfo.InvariantCulture), "Number of points", "8");
            var l = c.Out<Curve>(0);
            // t from -π: x = R cos t / cosh t, z = R tanh t (k = cot(π/4) = 1).
            Assert.True(l.PointAtStart.DistanceTo(new Point3d(-10 / Math.Cosh(Math.PI), 0, -10 * Math.Tanh(Math.PI))) < 1e-9);
            // Eight points spaced π/4 from t = −π end at −π + 7π/4 = 3π/4.
            Assert.True(l.PointAtEnd.DistanceTo(new Point3d(10 * Math.Cos(3 * Math.PI / 4) / Math.Cosh(3 * Math.PI / 4), 10 * Math.Sin(3 * Math.PI / 4) / Math.Cosh(3 * Math.PI / 4), 10 * Math.Tanh(3 * Math.PI / 4))) < 1e-9);
        }

        [Theory]
        [InlineData("0", "1", "ExternalRadius must be > 0 ")]
        [InlineData("10", "3.2", "Heading must be < Pi (180°) ")]
        public void LoxodromeRejectsBadRadiusAndBearing(string radius, string bearing, string warning)
        {
            // Each bad input gives exactly one warning, with its trailing space kept, and no
            // curve.
            var c = Jobs.Run("LoxodromeComponent", "Radius", radius, "Bearing angle", bearing);
            Assert.Equal(new[] { warning }, c.Warnings());
            Assert.Empty(c.Out(0));
        }

        [Fact]
        public void LoxodromeOfZeroBearingGivesTheLibraryMessage()
        {
            // A bearing of 0 comes back as an error carrying the library's own message.
            var c = Jobs.Run("LoxodromeComponent", "Bearing angle", "0");
            Assert.Equal(new[] { "For the loxodrome betat must not less or equal to 0" }, c.Errors());
        }

        [Fact]
        public void LoxodromePipedGivesOneCircleAPointThinnestAwayFromTheEquator()
        {
            // Sphere radius 20, one turn in 6 points, pipe radius 3, scale 1. Output 1 holds one
            // circle per point.
            var c = Jobs.Run("LoxodromePipedComponent", "Radius", "20", "Number of turns", "1", "Number of points", "6", "PipeRadius", "3", "Scale", "1");
            var circles = Outs<Circle>(c, 1);
            Assert.Equal(6, circles.Count);
            // t = -π + iπ/3; radius 3·exp(-(t/π)²): largest (3) at t = 0, the fourth point, on the sphere's equator at (20,0,0).
            Assert.Equal(3, circles[3].Radius, 9);
            Assert.True(circles[3].Center.DistanceTo(new Point3d(20, 0, 0)) < 1e-9);
            // Point 0 is at t = −π, so its radius is 3·exp(−1).
            Assert.Equal(3 * Math.Exp(-1), circles[0].Radius, 9);
            // Every circle centre lies on the sphere of radius 20.
            Assert.All(circles, ci => Assert.Equal(20, ci.Center.DistanceTo(Point3d.Origin), 6));
        }

        [Theory]
        [InlineData("LoxodromeComponent")]
        [InlineData("LoxodromePipedComponent")]
        public void LoxodromeOfOnePointGivesNoCurveAndNoError(string component)
        {
            // A tenth of a turn at 8 points a turn is one point: no curve goes through it.
            var c = Jobs.Run(component, "Number of turns", "0.1", "Number of points", "8");
            Assert.Empty(c.Errors());
            // FirstOrDefault is null whether output 0 is empty or holds a null item, so either
            // form passes.
            Assert.Null(c.Out(0).FirstOrDefault());
        }

        // ---------- Regions ----------

        static RegionCurves Region() => new RegionCurves(Rect(20, 10), new List<Curve> { new Circle(new Point3d(5, 5, 0), 1).ToNurbsCurve() }, Plane.WorldXY);

        [Fact]
        public void DeconstructRegionCurvesGivesOutlineHolesAndPlane()
        {
            // In DeRegion's outputs, 0 holds all the curves (outline and hole), 1 the outline, 2
            // the holes and 4 the plane.
            var c = Jobs.Run("DeRegion", "RegionCurves", Region());
            Assert.Equal(2, c.Out(0).Count);
            // The outline is 20 × 10, so its area is 200.
            Assert.Equal(200, AreaMassProperties.Compute(c.Out<Curve>(1)).Area, 6);
            Assert.Single(c.Out(2));
            Assert.Equal(Vector3d.ZAxis, c.Out<Plane>(4).ZAxis);
        }

        [Fact]
        public void AddHolesAddsEachHoleAsAForbiddenZone()
        {
            var hole = new Circle(new Point3d(15, 5, 0), 1).ToNurbsCurve();
            // Holes takes a list, here one circle of radius 1 at (15,5).
            var c = Jobs.Run("AddHoles", "RegionCurves", Region(), "Holes", new List<object> { hole });
            var r = c.Out<RegionCurves>(0);
            var d = Jobs.Run("DeRegion", "RegionCurves", r);
            // After AddHoles, both the holes (2) and the forbidden zones (3) hold two curves.
            Assert.Equal(2, d.Out(2).Count);
            Assert.Equal(2, d.Out(3).Count);
            // The new circle is recognised among the zones by its centroid at (15,5).
            Assert.Contains(d.Out(3).Cast<Curve>(), z => AreaMassProperties.Compute(z).Centroid.DistanceTo(new Point3d(15, 5, 0)) < 1e-6);
        }

        [Theory]
        [InlineData("AddHoles", GH_RuntimeMessageLevel.Error)]
        [InlineData("DeRegion", GH_RuntimeMessageLevel.Warning)]
        [InlineData("RivetsRegion", GH_RuntimeMessageLevel.Warning)]
        public void RegionComponentsRejectWhatIsNoRegion(string name, GH_RuntimeMessageLevel level)
        {
            // A plain string goes in where a region is expected. AddHoles reports it as an error
            // and the others as a warning, all with one shared text.
            var c = Jobs.Run(name, "RegionCurves", "not a region");
            Assert.Equal(new[] { "Input is not a valid RegionCurves object." }, c.RuntimeMessages(level));
        }

        [Fact]
        public void RivetsAreCirclesInsideTheRegionAwayFromTheHole()
        {
            // Three rivets of radius 0.5, kept an Offset of 1 away from the outline and the hole.
            var c = Jobs.Run("RivetsRegion", "RegionCurves", Region(), "Count", "3", "Radius", "0.5", "Offset", "1");
            var rivets = Outs<Curve>(c, 1);
            Assert.Equal(3, rivets.Count);
            foreach (var r in rivets)
            {
                Assert.True(r.TryGetCircle(out Circle ci, 1e-6));
                Assert.Equal(0.5, ci.Radius, 6);
                // Kept the offset (1) away from the outline and the hole.
                Assert.InRange(ci.Center.X, 1 - 1e-3, 19 + 1e-3); Assert.InRange(ci.Center.Y, 1 - 1e-3, 9 + 1e-3);
                // The hole has radius 1 at (5,5), so each centre is at least hole radius plus
                // offset, 2, from it, less a small allowance.
                Assert.True(ci.Center.DistanceTo(new Point3d(5, 5, 0)) > 2 - 1e-2);
            }
            // The rivets become holes of the region given out.
            var d = Jobs.Run("DeRegion", "RegionCurves", c.Out<RegionCurves>(0));
            // Each rivet is added as a hole: the original hole plus three.
            Assert.Equal(1 + rivets.Count, d.Out(2).Count);
        }

        [Fact]
        public void NoRivetsGivesTheRegionBack()
        {
            var r = Region();
            // With Count 0 the very same region object comes back, not a copy, and there are no
            // rivet curves.
            var c = Jobs.Run("RivetsRegion", "RegionCurves", r, "Count", "0");
            Assert.Same(r, c.Out<RegionCurves>(0));
            Assert.Empty(c.Out(1));
        }

        // ---------- Roofs and medial axis ----------

        [Theory]
        [InlineData("RegionToRoofComponent")]
        [InlineData("RegionToRoofComponentObsolete")]
        [InlineData("RegionToRoofAutomaticComponent")]
        [InlineData("RegionToRoofAutomaticComponentObsolete")]
        public void RoofOnARectangleRisesAt45DegreesToHalfItsWidth(string name)
        {
            // Unwired, the angle gets a slider of 45°; the host solves again with it.
            var c = Jobs.Run(name, "Curves", new List<object> { Rect(10, 6) });
            // The Roof output is found by name, not index, so one check serves all four
            // components.
            int roof = c.Params.Output.FindIndex(p => p.Name == "Roof");
            var b = (Brep)c.Out(roof).Single();
            // A 45° roof over a 6-wide rectangle rises to half its width, 3.
            Assert.Equal(3, b.GetBoundingBox(true).Max.Z, 3);
            // The output right after Roof holds three items for this rectangle.
            Assert.Equal(3, c.Out(roof + 1).Count);
        }

        [Theory]
        [InlineData("1")] // butt
        [InlineData("2")] // square
        public void RoofAroundASquareHoleStaysInsideTheRegion(string type)
        {
            // A closed 2 × 2 square from (4,2) to (6,4), inside the 10 × 6 outline.
            var hole = new Polyline(new[] { new Point3d(4, 2, 0), new Point3d(6, 2, 0), new Point3d(6, 4, 0), new Point3d(4, 4, 0), new Point3d(4, 2, 0) }).ToNurbsCurve();
            var c = Jobs.Run("RegionToRoofComponent", "Curves", new List<object> { Rect(10, 6), hole }, "Roof type", type);
            // The roof's bounding box must run exactly from the outline's corner (0,0,0) to (10,6)
            // at height 2.
            var bb = ((Brep)c.Out(0).Single()).GetBoundingBox(true);
            // The hole is 2 from the long sides: the roof rises to 2 between them.
            Assert.True(bb.Min.DistanceTo(new Point3d(0, 0, 0)) < 1e-6 && bb.Max.DistanceTo(new Point3d(10, 6, 2)) < 1e-6);
        }

        [Fact]
        public void RoofOnACircleIsAConeOverItsCentre()
        {
            // A smooth outline is read as lines (tolerance 1): the roof peaks over the centre at about the radius.
            var c = Jobs.Run("RegionToRoofComponent", "Curves", new List<object> { new Circle(5).ToNurbsCurve() }, "3", "1");
            var bb = ((Brep)c.Out(0).Single()).GetBoundingBox(true);
            // The peak stays between 4.5 and the circle's radius of 5.
            Assert.InRange(bb.Max.Z, 4.5, 5);
            var top = new Point3d(0, 0, bb.Max.Z);
            // Every curve of output 1 passes within 0.3 of the point above the centre at the
            // peak's height.
            Assert.All(Outs<Curve>(c, 1), a => { Assert.True(a.ClosestPoint(top, out double t)); Assert.True(a.PointAt(t).DistanceTo(top) < 0.3); });
        }

        [Theory]
        [InlineData("RegionToMAT")]
        [InlineData("RegionToRoofAutomaticComponentObsolete")]
        public void RoofRegionsOfABranchDoNotDependOnTheBranchBefore(string name)
        {
            // A large region in branch 0 leaves the small one of branch 1 and its hole one region.
            var hole = Rect(2, 2);
            // The 2 × 2 hole is moved to (4,2)–(6,4), inside the 10 × 6 outline.
            hole.Translate(4, 2, 0);
            // Input 0 gets branch {0} with a 1000 × 600 rectangle, and branch {1} with the small
            // rectangle and its hole.
            var c = RunTree(name, 0, new[] { new List<object> { Rect(1000, 600) }, new List<object> { Rect(10, 6), hole } });
            int roof = c.Params.Output.FindIndex(p => p.Name == "Roof");
            // Exactly two roof branches, one per input branch, show that branch 1's outline and
            // hole came out as a single region.
            Assert.Equal(new[] { "{0;0}", "{1;0}" }, c.Params.Output[roof].VolatileData.Paths.Select(p => p.ToString()));
        }

        [Fact]
        public void MedialAxisOfARectangleMeetsAtHalfTheWidth()
        {
            var c = Jobs.Run("RegionToMAT", "Curves", new List<object> { Rect(10, 6) });
            // Output 2 is the roof Brep, whose top is again 3 for a 6-wide rectangle.
            Assert.Equal(3, ((Brep)c.Out(2).Single()).GetBoundingBox(true).Max.Z, 3);
            var axis = Outs<Curve>(c, 3);
            // The ridge of the 10 × 6 rectangle runs from (3,3) to (7,3) at height 3, and both of
            // its ends are endpoints of axis curves.
            Assert.Contains(axis, a => a.PointAtStart.DistanceTo(new Point3d(7, 3, 3)) < 1e-6 || a.PointAtEnd.DistanceTo(new Point3d(7, 3, 3)) < 1e-6);
            Assert.Contains(axis, a => a.PointAtStart.DistanceTo(new Point3d(3, 3, 3)) < 1e-6 || a.PointAtEnd.DistanceTo(new Point3d(3, 3, 3)) < 1e-6);
            // One line every Distance (1) along the 32 long outline, up to the ridge y = 3 between x = 3 and 7.
            var lines = Outs<Line>(c, 4);
            Assert.Equal(32, lines.Count);
            // Each line starts on the outline at z = 0 and ends on the ridge at z = 3. Lines from
            // the short sides end within x 3 to 7 as well.
            Assert.All(lines, l => { Assert.Equal(0, l.From.Z, 6); Assert.Equal(3, l.To.Z, 6); Assert.Equal(3, l.To.Y, 6); Assert.InRange(l.To.X, 3 - 1e-6, 7 + 1e-6); });
        }

        // ---------- Trees ----------

        static List<object> Tree() => new List<object> { new LineCurve(new Point3d(0, 0, 0), new Point3d(0, 0, 10)), new LineCurve(new Point3d(0, 0, 10), new Point3d(5, 0, 15)), new LineCurve(new Point3d(0, 0, 10), new Point3d(-5, 0, 15)) };

        [Fact]
        public void TreeRadiusSplitsRadiusPowerAtEachForkThinnedByTheLicence()
        {
            // The tree is a trunk (0,0,0)–(0,0,10) forking to (5,0,15) and (−5,0,15).
            var c = Jobs.Run("TreeRadiusTop", "Curves", Tree());
            // With the licence below 1, the component reports partial results as an error and
            // still fills its outputs.
            Assert.Equal(new[] { "Licence < 1 => Component will output partial results" }, c.Errors());
            // Output 3 holds four points: root, fork and two tips.
            Assert.Equal(4, c.Out(3).Count);
            // Root 1, trunk top 1, two tips (1/2)^(1/2.35); the licence zeroes every third value (indexes 0 and 3).
            double tip = Math.Pow(0.5, 1 / 2.35);
            var r = Outs<double>(c, 7);
            // Output 7 holds one radius per point, rounded to 9 places and then compared within
            // the comparer's 1e-6.
            Assert.Equal(new[] { 0, 1, tip, 0 }, r.Select(x => Math.Round(x, 9)).ToArray(), new ToleranceComparer());
            // Outputs 1 and 2 are start and end radii per curve. The trunk runs from the zeroed
            // root to 1, and each branch from 1 to a tip, with the last tip zeroed.
            Assert.Equal(new[] { 0.0, 1, 1 }, Outs<double>(c, 1));
            // tip = 0.5^(1/2.35) ≈ 0.7446, so the two tips' radius^2.35 adds up to 0.5 + 0.5 = 1
            // at the fork.
            Assert.Equal(new[] { 1, tip, 0 }, Outs<double>(c, 2).ToArray(), new ToleranceComparer());
        }

        [Fact]
        public void TreeRadiusGoingDownScalesEachTreeOnItsOwn()
        {
            // A second copy of the tree is moved 20 along y, making six curves in one list.
            var two = Tree().Concat(Tree().Select(o => { var d = ((Curve)o).DuplicateCurve(); d.Translate(0, 20, 0); return (object)d; })).ToList();
            var c = Jobs.Run("TreeRadiusTop", "Curves", two, "Up", "false");
            // In each tree the tips start at 1 and sum toward its root, which is then scaled to 1; the licence zeroes indexes 0, 3 and 6.
            double tip = Math.Pow(0.5, 1 / 2.35);
            // As the expected values imply, indexes 4 and 5 hold the second tree's root and fork,
            // both 1, and 6 and 7 its tips, with 6 zeroed.
            Assert.Equal(new[] { 0, 1, tip, 0, 1, 1, 0, tip }, Outs<double>(c, 7).ToArray(), new ToleranceComparer());
        }

        /// <summary>
        /// Compares doubles within 1e-6. GetHashCode returns 0 for every value, because values that
        /// compare equal under a tolerance could otherwise get different hashes.
        /// </summary>
        class ToleranceComparer : IEqualityComparer<double>
        {
            public bool Equals(double a, double b) => Math.Abs(a - b) < 1e-6;
            public int GetHashCode(double a) => 0;
        }

        [Theory]
        [InlineData("false", 1.32)] // 1 + 2·0.4²
        [InlineData("true", 1.64)]  // S-shaped: 1 + 2·0.5·0.8²
        public void RadiusInterpolateGoesFromStartToEndRadius(string sFunction, double atFour)
        {
            // A 10-long vertical line, sampled every 2, with radius going from 1 to 3 at power 2.
            var c = Jobs.Run("RadiusInterpolate", "Curves", new List<object> { new LineCurve(new Point3d(0, 0, 0), new Point3d(0, 0, 10)) }, "RadiusStart", "1", "RadiusEnd", "3", "Distance", "2", "Power", "2", "Sfunction", sFunction);
            var centers = Outs<Point3d>(c, 0);
            var radius = Outs<double>(c, 1);
            // Distance 2 gives six centres, at z = 0, 2, 4, 6, 8 and 10.
            Assert.Equal(new[] { 0.0, 2, 4, 6, 8, 10 }, centers.Select(p => Math.Round(p.Z, 9)));
            Assert.Equal(1, radius.First(), 9);
            Assert.Equal(3, radius.Last(), 9);
            // Index 2 is the centre at z = 4, which is 0.4 of the length, where the InlineData
            // radii are worked out.
            Assert.Equal(atFour, radius[2], 9);
            Assert.All(Outs<double>(c, 2), a => Assert.Equal(1, a));
        }

        [Fact]
        public void TreeRibsJoinEachPairOfCurvesAtAFork()
        {
            // curvePoints gives each curve's two point indexes; pointCuvres gives each point's
            // curves, with point 1 on all three. "|" splits branches. The radii match TreeRadius's
            // tip of about 0.7446.
            var c = Jobs.Run("TreeRibs", "Curves", Tree(), "Points", "0,0,0;0,0,10;5,0,15;-5,0,15", "curvePoints", "0;1|1;2|1;3", "pointCuvres", "0|0;1;2|1|2",
                "Radius", "1;1;0.7446;0.7446", "NumberOfRibs", "2");
            // Fork {1} joins curves 0-1, 0-2 and 1-2, two ribs each, set back by a half and a whole of half the shorter branch (√50/2).
            var ribs = Outs<Curve>(c, 0);
            Assert.Equal(6, ribs.Count);
            // Output 3 gives each rib's set-back fraction, alternating a half and a whole.
            Assert.Equal(new[] { 0.5, 1, 0.5, 1, 0.5, 1 }, Outs<double>(c, 3));
            // h is half of half the branch length √50, i.e. √50/4 ≈ 1.77.
            double h = Math.Sqrt(50) / 4;
            Assert.True(ribs[0].PointAtStart.DistanceTo(new Point3d(0, 0, 10 - h)) < 1e-6);
            // Rib 0 runs from the trunk, h below the fork, to the first branch at (1.25, 0,
            // 11.25), which is a quarter along (0,0,10)–(5,0,15).
            Assert.True(ribs[0].PointAtEnd.DistanceTo(new Point3d(1.25, 0, 11.25)) < 1e-6);
            Assert.True(ribs[5].PointAtStart.DistanceTo(new Point3d(2.5, 0, 12.5)) < 1e-6);
            // Rib 5 is the whole set-back between the two branches and joins their midpoints,
            // (2.5, 0, 12.5) and (−2.5, 0, 12.5).
            Assert.True(ribs[5].PointAtEnd.DistanceTo(new Point3d(-2.5, 0, 12.5)) < 1e-6);
            Assert.Equal(1, Outs<double>(c, 1)[0], 9);
        }

        [Fact]
        public void EnvelopLinesWrapsEachLineInAMeshThinnedByTheLicence()
        {
            // The lines are point-index pairs. PointPoints lists each point's neighbours, e.g.
            // point 1 → 0, 2 and 3. Width is 1.
            var c = Jobs.Run("EnvelopLines", "Points", "0,0,0;0,0,10;5,0,15;-5,0,15", "LinePoints", "0;1|1;2|1;3", "PointPoints", "1|0;2;3|1|1", "Widths", "1");
            // Here the licence text is a warning, not an error.
            Assert.Equal(new[] { "Licence < 1 => Component will output partial results" }, c.Warnings());
            var meshes = c.Branches(0).Select(b => (Mesh)b.Single()).ToList();
            Assert.Equal(3, meshes.Count);
            var lines = new[] { new Line(0, 0, 0, 0, 0, 10), new Line(0, 0, 10, 5, 0, 15), new Line(0, 0, 10, -5, 0, 15) };
            // Each side panel of a line is one mesh of its branch; the licence drops the first of every three.
            foreach (var m in meshes)
            {
                Assert.True(m.Faces.Count > 0);
                // Every vertex lies within the width of one of the lines, measured to the finite
                // segments.
                Assert.All(m.Vertices.ToPoint3dArray(), v => Assert.True(lines.Min(l => l.DistanceTo(v, true)) <= 1 + 1e-6));
            }
            // Some vertex lies exactly 1 from the tip (5,0,15), so the envelope reaches around the
            // line ends.
            Assert.Contains(meshes, m => m.Vertices.ToPoint3dArray().Any(v => Math.Abs(v.DistanceTo(new Point3d(5, 0, 15)) - 1) < 1e-6));
        }

        // ---------- Populate ----------

        [Theory]
        [InlineData("false")]
        [InlineData("true")]
        public void PoissonDiskPointsAreInsideTheRegionOutOfItsHoleAndSpacedByTheRadius(string parallel)
        {
            var hole = new Circle(new Point3d(5, 3, 0), 1.5).ToNurbsCurve();
            var far = Rect(4, 4); far.Translate(20, 0, 0);
            // A 10 × 6 rectangle with a 1.5 hole at (5,3), plus a separate 4 × 4 square at x = 20.
            // Radius 1 is run both in parallel and not.
            var c = Jobs.Run("Point2DRegion", "Curves", new List<object> { Rect(10, 6), hole, far }, "Radius", "1", "Parallel", parallel);
            var regions = c.Branches(3);
            // Outputs 3 and 0 each hold one branch per region: the holed rectangle and the far
            // square.
            Assert.Equal(2, regions.Count);
            Assert.Equal(2, c.Branches(0).Count);
            foreach (var pts in regions.Select(b => b.Cast<Point3d>().ToList()))
            {
                Assert.True(pts.Count > 5);
                foreach (var p in pts)
                {
                    // Each point lies inside one of the two outlines.
                    Assert.True(p.X >= 0 && p.X <= 10 && p.Y >= 0 && p.Y <= 6 || p.X >= 20 && p.X <= 24 && p.Y >= 0 && p.Y <= 4, "out " + p);
                    // The hole is read as a polyline within the tolerance (0.05).
                    Assert.True(p.DistanceTo(new Point3d(5, 3, 0)) >= 1.5 - 0.05, "in hole " + p);
                    // Each point's nearest neighbour in its region is at least the radius 1 away.
                    Assert.True(pts.Where(q => q != p).Min(q => q.DistanceTo(p)) >= 1 - 1e-9, "close " + p);
                }
            }
        }

        [Fact]
        public void PointsInFieldGetTheRadiusOfTheFieldValue()
        {
            // A constant field of 1 over a 10 × 10 sheet, asking for 10 points.
            var c = Jobs.Run("PointField", "Geometry", Sheet(10, 10, 4), "ScalarField", "1", "nPoints", "10");
            var pts = Outs<Point3d>(c, 0);
            Assert.NotEmpty(pts);
            // With field 1, every point gets radius 2.
            Assert.All(Outs<double>(c, 2), r => Assert.Equal(2, r, 9));
            Assert.All(pts, p => { Assert.InRange(p.X, 0, 10); Assert.InRange(p.Y, 0, 10); Assert.Equal(0, p.Z, 9); });
            // DefaultIfEmpty supplies a point 1e9 away, so Min cannot throw when only one point
            // was made.
            Assert.All(pts, p => Assert.True(pts.Where(q => q != p).DefaultIfEmpty(new Point3d(1e9, 0, 0)).Min(q => q.DistanceTo(p)) >= 2 - 1e-9));
        }

        [Fact]
        public void PointsInFieldOfAClosedMeshFillItsVolume()
        {
            var box = Mesh.CreateFromBox(new Box(new BoundingBox(0, 0, 0, 4, 4, 4)), 2, 2, 2);
            var c = Jobs.Run("PointField", "Geometry", box, "ScalarField", "0", "nPoints", "20", "On Surface", "false");
            // The closed box gives no warning.
            Assert.Empty(c.Warnings());
            var pts = Outs<Point3d>(c, 0);
            Assert.NotEmpty(pts);
            // Inside the volume and off its skin (the inside test is strict, tolerance 0.005); how many depends on the unseeded sampler.
            Assert.All(pts, p => Assert.All(new[] { p.X, p.Y, p.Z }, x => Assert.InRange(x, 0.005, 4 - 0.005)));
            Assert.All(pts, p => Assert.True(pts.Where(q => q != p).DefaultIfEmpty(new Point3d(1e9, 0, 0)).Min(q => q.DistanceTo(p)) >= 0.5 - 1e-9));
        }

        [Theory]
        [InlineData("true")]
        [InlineData("false")]
        public void PointsInFieldKeepTheSumOfTheirRadiiApart(string onSurface)
        {
            // Radius 2 everywhere, on the box's skin or in its volume: no two points nearer than 2 + 2.
            var box = Mesh.CreateFromBox(new Box(new BoundingBox(0, 0, 0, 20, 20, 10)), 2, 2, 2);
            var pts = Outs<Point3d>(Jobs.Run("PointField", "Geometry", box, "ScalarField", "1", "nPoints", "20", "On Surface", onSurface), 0);
            // More than five points, so the spacing check below has pairs to test.
            Assert.True(pts.Count > 5);
            Assert.All(pts, p => Assert.True(pts.Where(q => q != p).Min(q => q.DistanceTo(p)) >= 4 - 1e-9));
        }

        [Fact]
        public void PointsInFieldOfAnOpenMeshOffTheSurfaceWarns()
        {
            var c = Jobs.Run("PointField", "Geometry", Sheet(10, 10, 4), "ScalarField", "0", "nPoints", "3", "On Surface", "false");
            // An open sheet with On Surface false gives this exact warning and falls back to the
            // bounding box.
            Assert.Equal(new[] { "Mesh is not closed, so just points for the bounding box" }, c.Warnings());
            // A constant field of 0 gives every point radius 0.5.
            Assert.All(Outs<double>(c, 2), r => Assert.Equal(0.5, r, 9));
        }

        [Fact]
        public void HexagonalGridIsCentredWithNeighboursTwoRadiiApart()
        {
            // HexagonSize 3 on a 10 × 10 sheet.
            var c = Jobs.Run("HexGrid", "Geometry", Sheet(10, 10, 4), "HexagonSize", "3");
            var pts = Outs<Point3d>(c, 0);
            // One grid point sits exactly on the sheet's centre (5,5).
            Assert.Contains(pts, p => p.DistanceTo(new Point3d(5, 5, 0)) < 1e-9);
            // Each point's nearest neighbour is exactly 6 away, twice the size 3.
            Assert.All(pts, p => Assert.Equal(6, pts.Where(q => q != p).Min(q => q.DistanceTo(p)), 9));
            // Output 1 gives a circle of radius 3 around each point.
            Assert.All(Outs<Circle>(c, 1), ci => Assert.Equal(3, ci.Radius, 9));
            // Jitter moves each point by at most 0.4 of a step, the same way each time.
            var j1 = Outs<Point3d>(Jobs.Run("HexGrid", "Geometry", Sheet(10, 10, 4), "HexagonSize", "3", "Jitter", "0.2"), 0);
            Assert.Equal(j1, Outs<Point3d>(Jobs.Run("HexGrid", "Geometry", Sheet(10, 10, 4), "HexagonSize", "3", "Jitter", "0.2"), 0));
            // Jitter 0.2 moves the points off the regular grid.
            Assert.NotEqual(pts, j1);
            // Along X on an upright sheet: the grid lies on the sheet, centred on it.
            var up = Outs<Point3d>(Jobs.Run("HexGrid", "Geometry", Mesh.CreateFromPlane(Plane.WorldYZ, new Interval(0, 10), new Interval(0, 10), 4, 4), "HexagonSize", "3", "Vector", "1,0,0"), 0);
            // On the YZ sheet the centre is (0,5,5).
            Assert.Contains(up, p => p.DistanceTo(new Point3d(0, 5, 5)) < 1e-9);
            // Every point stays in the plane x = 0.
            Assert.All(up, p => Assert.Equal(0, p.X, 9));
        }

        [Fact]
        public void HexagonalGridRejectsWhatIsNoMesh()
        {
            var c = Jobs.Run("HexGrid", "Geometry", new Circle(5).ToNurbsCurve());
            // A curve cannot become a mesh, so the component raises this exact error.
            Assert.Equal(new[] { "Input geometry could not be converted to a mesh." }, c.Errors());
        }

        [Theory]
        [InlineData(7)]   // fewer than 5 per face: each point on a face drawn by area
        [InlineData(100)] // else each face gets its share of the count
        public void FastPopulateGivesTheCountOnTheMeshSameForOneSeed(int n)
        {
            // Pop runs on the 10 × 10 sheet with a given seed and returns output 0's points.
            List<Point3d> Pop(int seed) => Outs<Point3d>(Jobs.Run("FastPopRnd", "Mesh", Sheet(10, 10, 4), "Number of Points", n.ToString(), "Seed", seed.ToString()), 0);
            var a = Pop(3);
            // Exactly n points come back for both counts.
            Assert.Equal(n, a.Count);
            Assert.Equal(a, Pop(3));
            // The same seed repeats the points, and another seed changes them.
            Assert.NotEqual(a, Pop(4));
            // All points lie on the flat sheet.
            Assert.All(a, p => { Assert.InRange(p.X, 0, 10); Assert.InRange(p.Y, 0, 10); Assert.Equal(0, p.Z, 9); });
        }

        static Bitmap Gradient()
        {
            // A 20 × 20 grey ramp, dark in column 0 and white in column 19: v = i·255/19. For
            // example, column 10 → 2550/19 → 134.
            var b = new Bitmap(20, 20);
            for (int i = 0; i < 20; i++) for (int j = 0; j < 20; j++) { int v = i * 255 / 19; b.SetPixel(i, j, Color.FromArgb(v, v, v)); }
            return b;
        }

        [Theory]
        [InlineData("PopImg")]
        [InlineData("OverPopImg")]
        public void PopulateImageSizesCirclesByBrightnessSameForOneSeed(string name)
        {
            // Max 2 circles per pixel, seed 5.
            var c = Jobs.Run(name, "Image", Gradient(), "Max", "2", "Seed", "5");
            var circles = Outs<Circle>(c, 1);
            // 20×20 pixels; each pixel's count is far above Max, so Max circles each.
            Assert.Equal(800, circles.Count);
            int rb = c.Params.Output.FindIndex(p => p.Name == "Radius B");
            // The output named Radius B holds 0.02 and the output after it 0.2: the smallest and
            // largest circle radii.
            Assert.Equal(0.02, (double)c.Out(rb)[0], 9);
            Assert.Equal(0.2, (double)c.Out(rb + 1)[0], 9);
            Assert.Equal(0.02, circles.Min(ci => ci.Radius), 9);
            Assert.Equal(0.2, circles.Max(ci => ci.Radius), 9);
            // Circles centred left of x = 0.9 all get the smallest radius, 0.02.
            Assert.All(circles.Where(ci => ci.Center.X < 0.9), ci => Assert.Equal(0.02, ci.Radius, 9));
            var again = Outs<Circle>(Jobs.Run(name, "Image", Gradient(), "Max", "2", "Seed", "5"), 1);
            // Centres are compared as sorted strings, so only the set must repeat, not the order.
            Assert.Equal(circles.Select(ci => ci.Center.ToString()).OrderBy(s => s), again.Select(ci => ci.Center.ToString()).OrderBy(s => s));
        }

        [Fact]
        public void PopulateImageSortedByRadiusKeepsTheLargestCirclesApart()
        {
            // SortCircles −1 fills output 2.
            var c = Jobs.Run("PopImg", "Image", Gradient(), "Max", "2", "SortCircles", "-1");
            var sorted = Outs<Circle>(c, 2);
            Assert.NotEmpty(sorted);
            Assert.Equal(0.2, sorted.Max(ci => ci.Radius), 9);
            for (int i = 0; i < sorted.Count; i++)
                for (int j = i + 1; j < sorted.Count; j++)
                    Assert.True(sorted[i].Center.DistanceTo(sorted[j].Center) >= sorted[i].Radius + sorted[j].Radius - 1e-9);
        }

        [Fact]
        public void PopulateImageRejectsWhatIsNoImage()
        {
            var c = Jobs.Run("PopImg", "Image", "no such picture");
            // A string that names no image gives this exact error, and output 1 is empty.
            Assert.Equal(new[] { "Image file not found: no such picture" }, c.Errors());
            Assert.Empty(c.Out(1));
        }

        // ---------- Wordle ----------

        static List<object> Pieces() => new List<object> { Sheet(2, 2, 1), Sheet(1, 3, 1) };

        [Fact]
        public void WordlePlacesPiecesInsideTheSheetSameForOneSeed()
        {
            // Pieces of 2 × 2 and 1 × 3 go onto a 10 × 10 sheet with nDiv 20, up to 1000 tries,
            // seed 2.
            var c = Jobs.Run("Wordle", "Objects", Pieces(), "Sheet", Sheet(10, 10, 4), "nDiv", "20", "Trys", "1000", "Seed", "2");
            // Output 0 gives the piece index of each placement, and output 1 its translation.
            var idx = Outs<int>(c, 0);
            var pts = Outs<Point3d>(c, 1);
            Assert.NotEmpty(idx);
            Assert.Equal(idx.Count, pts.Count);
            // Only the two pieces, 0 and 1, can be placed.
            Assert.All(idx, i => Assert.InRange(i, 0, 1));
            // Each point moves its piece into the sheet, clear of the others.
            var boxes = idx.Select((i, k) => { var b = ((Mesh)Pieces()[i]).GetBoundingBox(true); b.Transform(Transform.Translation((Vector3d)pts[k])); return b; }).ToList();
            Assert.All(boxes, b => Assert.True(b.Min.X >= -1e-6 && b.Max.X <= 10 + 1e-6 && b.Min.Y >= -1e-6 && b.Max.Y <= 10 + 1e-6));
            for (int i = 0; i < boxes.Count; i++)
                for (int k = i + 1; k < boxes.Count; k++)
                    Assert.True(boxes[i].Max.X <= boxes[k].Min.X + 1e-6 || boxes[k].Max.X <= boxes[i].Min.X + 1e-6 || boxes[i].Max.Y <= boxes[k].Min.Y + 1e-6 || boxes[k].Max.Y <= boxes[i].Min.Y + 1e-6);
            var again = Jobs.Run("Wordle", "Objects", Pieces(), "Sheet", Sheet(10, 10, 4), "nDiv", "20", "Trys", "1000", "Seed", "2");
            // The same seed repeats every placement.
            Assert.Equal(pts, Outs<Point3d>(again, 1));
        }

        [Fact]
        public void WordleLeavesOutObjectsThatAreNoMesh()
        {
            var objects = new List<object> { Rect(1, 1), Sheet(2, 2, 1) };
            var c = Jobs.Run("Wordle", "Objects", objects, "Sheet", Sheet(10, 10, 4), "nDiv", "20", "Trys", "1000");
            Assert.NotEmpty(c.Out(0));
            // The rectangle curve is no mesh, so every placement uses index 1, the 2 × 2 sheet.
            Assert.All(Outs<int>(c, 0), i => Assert.Equal(1, i));
        }

        [Theory]
        [InlineData(1, 0, 0)]
        [InlineData(0, 1, 1)]
        [InlineData(-1, 0, 2)]
        public void WordleFieldTakesTheRotationFacingTheField(double x, double y, int rotation)
        {
            // One object in four rotations, the first along X, then turning anticlockwise.
            var turns = Enumerable.Range(0, 4).Select(i => { var m = Sheet(3, 1, 1); m.Rotate(i * Math.PI / 2, Vector3d.ZAxis, Point3d.Origin); return (object)m; }).ToList();
            // The four rotations form one branch of input 0. The field gives the same direction
            // (x, y) everywhere.
            var c = RunTree("WordleField", 0, new[] { turns }, "Sheet", Sheet(10, 10, 4), "nDiv", "20", "Trys", "500", "Field", FieldOf(new Vector3d(x, y, 0)));
            var idx = Outs<int>(c, 0);
            Assert.NotEmpty(idx);
            // Every placement takes the same rotation. The −x field picks rotation 2, not 0, so
            // the field's direction counts, not only its axis.
            Assert.All(idx, i => Assert.Equal(rotation, i));
        }

        static Grasshopper.Kernel.Types.GH_Field FieldOf(Vector3d direction)
        {
            // A field with one element that returns the same vector at every point.
            var field = new Grasshopper.Kernel.Types.GH_Field();
            field.Elements.Add(new FieldFromAgnosticVectorField(p => direction));
            return field;
        }

        [Theory]
        [InlineData(1, 0, 3, 1)]
        [InlineData(0, 1, 1, 3)]
        public void WordleFieldRotatePlacesObjectsTurnedAlongTheField(double x, double y, double width, double depth)
        {
            // One 3 × 1 sheet in 4 rotations, seed 3.
            var c = Jobs.Run("WordleFieldRotateNo", "Objects", new List<object> { Sheet(3, 1, 1) }, "nRotation", "4", "Sheet", Sheet(10, 10, 4), "nDiv", "20", "Trys", "500", "Seed", "3", "Field", FieldOf(new Vector3d(x, y, 0)));
            // Output 0 holds four items, one for each rotation.
            Assert.Equal(4, c.Out(0).Count);
            var placed = Outs<Mesh>(c, 3);
            Assert.NotEmpty(placed);
            // Every placement uses object 0, the only one given.
            Assert.All(Outs<int>(c, 1), i => Assert.Equal(0, i));
            foreach (var m in placed)
            {
                var bb = m.GetBoundingBox(true);
                // Along x the placed mesh keeps its 3 × 1 footprint; along y it is turned to 1 ×
                // 3. Both stay inside the sheet.
                Assert.Equal(width, bb.Diagonal.X, 6); Assert.Equal(depth, bb.Diagonal.Y, 6);
                Assert.True(bb.Min.X >= -1e-6 && bb.Max.X <= 10 + 1e-6 && bb.Min.Y >= -1e-6 && bb.Max.Y <= 10 + 1e-6);
            }
            // The transforms carry the object to each placed mesh.
            var t = Outs<Transform>(c, 2);
            var moved = Sheet(3, 1, 1); moved.Transform(t[0]);
            // The first transform, applied to a fresh sheet, lands it on the first placed mesh.
            Assert.True(moved.GetBoundingBox(true).Min.DistanceTo(placed[0].GetBoundingBox(true).Min) < 1e-6);
        }

        // ---------- Packing and slots ----------

        [Fact]
        public void PackOnGridPutsEachBranchInItsCell()
        {
            // Three branches: a 4 × 2, a 2 × 2 and a 1 × 1 rectangle.
            var b = new[] { new List<object> { Rect(4, 2) }, new List<object> { Rect(2, 2) }, new List<object> { Rect(1, 1) } };
            var c = RunTree("GridPack", 0, b, "Centered", "false");
            // Cells 4×2; ratio 1: √(4·2·3)/4 → 2 columns, 2 rows, the last one half full.
            Assert.Equal(2, (int)c.Out(3)[0]);
            Assert.Equal(2, (int)c.Out(4)[0]);
            var geo = c.Branches(0).Select(x => ((Curve)x[0]).GetBoundingBox(true).Min).ToList();
            // Without centring, each piece's corner sits on its cell's corner: (0,0), (4,0) and
            // (0,2).
            Assert.Equal(new[] { new Point3d(0, 0, 0), new Point3d(4, 0, 0), new Point3d(0, 2, 0) }, geo);
            // Centred, the 1×1 square sits in the middle of its 4×2 cell.
            var centred = RunTree("GridPack", 0, b);
            // (1.5, 2.5) is the cell corner (0,2) plus ((4 − 1)/2, (2 − 1)/2).
            Assert.Equal(new Point3d(1.5, 2.5, 0), ((Curve)centred.Branches(0)[2][0]).GetBoundingBox(true).Min);
        }

        [Fact]
        public void PackOnSizedGridScalesEachBranchIntoACellOfTheGridSize()
        {
            // Sorted by height over width: the flat square {1} takes the first cell, the tall box {0} the second.
            var box = Mesh.CreateFromBox(new Box(new BoundingBox(0, 0, 0, 4, 2, 8)), 1, 1, 1);
            // GridSize 2 makes each cell 2 wide, and the pieces are laid out uncentred.
            var c = RunTree("SizedGridPack", 0, new[] { new List<object> { box }, new List<object> { Rect(2, 2) } }, "Centered", "false", "GridSize", "2");
            var geo = c.Branches(0).Select(b => ((GeometryBase)b.Single()).GetBoundingBox(true)).ToList();
            // The 2 × 2 square already fits a cell and fills cell 0, from (0,0) to (2,2).
            Assert.True(geo[1].Min.DistanceTo(new Point3d(0, 0, 0)) < 1e-9 && geo[1].Max.DistanceTo(new Point3d(2, 2, 0)) < 1e-9);
            // The 4 × 2 × 8 box is halved to 2 × 1 × 4 and sits from (2,0,0) in the second cell.
            Assert.True(geo[0].Min.DistanceTo(new Point3d(2, 0, 0)) < 1e-9 && geo[0].Max.DistanceTo(new Point3d(4, 1, 4)) < 1e-9);
            // Each cell outline shares its branch with its geometry.
            var cells = c.Branches(1).Select(b => ((Curve)b.Single()).GetBoundingBox(true)).ToList();
            // In plan, each cell outline contains the geometry of its own branch.
            for (int i = 0; i < 2; i++) Assert.True(cells[i].Min.X <= geo[i].Min.X + 1e-9 && cells[i].Max.X >= geo[i].Max.X - 1e-9 && cells[i].Min.Y <= geo[i].Min.Y + 1e-9 && cells[i].Max.Y >= geo[i].Max.Y - 1e-9);
            // Output 3 gives 2 columns and output 4 gives 1 row.
            Assert.Equal(2, (int)c.Out(3)[0]);
            Assert.Equal(1, (int)c.Out(4)[0]);
        }

        [Fact]
        public void SlotsFollowTheGuideInsideTheOffsetRegion()
        {
            // A 10 × 6 rectangle with one guide along y = 3 from x = 1 to x = 9.
            var c = Jobs.Run("Slots in Region", "Curves", new List<object> { Rect(10, 6) }, "Guide Curves", new List<object> { new LineCurve(new Point3d(1, 3, 0), new Point3d(9, 3, 0)) });
            var off = c.Out<Curve>(1).GetBoundingBox(true);
            // Output 1 is the region offset inward by 0.5, from (0.5,0.5) to (9.5,5.5).
            Assert.True(off.Min.DistanceTo(new Point3d(0.5, 0.5, 0)) < 1e-6 && off.Max.DistanceTo(new Point3d(9.5, 5.5, 0)) < 1e-6);
            var slots = Outs<Curve>(c, 3);
            Assert.NotEmpty(slots);
            // Every slot is a closed curve.
            Assert.All(slots, s => Assert.True(s.IsClosed));
            // The first slot is the guide's, of width 1 about y = 3.
            var bb = slots[0].GetBoundingBox(true);
            // The first slot spans y 2.5 to 3.5, to two places.
            Assert.Equal(2.5, bb.Min.Y, 2); Assert.Equal(3.5, bb.Max.Y, 2);
            // Lateral copies every 2 (twice the width) as long as they meet the region: y = 1 and y = 5.
            Assert.Contains(slots, sl => Math.Abs(sl.GetBoundingBox(true).Max.Y - 5.5) < 1e-2);
            // Every slot stays within the 10 × 6 outline.
            Assert.All(slots, sl => { var b = sl.GetBoundingBox(true); Assert.True(b.Min.X >= -1e-6 && b.Max.X <= 10 + 1e-6 && b.Min.Y >= -1e-6 && b.Max.Y <= 6 + 1e-6); });
        }
    }
}
