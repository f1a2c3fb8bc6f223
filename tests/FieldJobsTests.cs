/*
 * Components are run by name with alternating input names and values, and their outputs are
 * checked against hand-worked numbers, errors and warnings. A field or function made by one run is
 * handed on as its first output item, through Goo, and fed to another component, most often Scalar
 * Field Evaluate through Evaluate. Jobs and Host do the building and solving; text inputs use ';'
 * between items and '|' between branches, and points are written "x,y,z" or "x,y,z,r" for spheres
 * and circles. Near, P and Evaluate keep the assertions short.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Example;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Xunit;

namespace Tests
{
    /// <summary>Scalar and vector fields and functions: made by one component, passed on as the host passes them, evaluated by another.</summary>
    public class FieldJobsTests
    {
        // The output item as the host hands it to the next component's input.
        static IGH_Goo Goo(GH_Component c, int i = 0) => c.Params.Output[i].VolatileData.AllData(true).First();

        /// <summary>
        /// Evaluate puts the points on input "P" and the field on "SF", asserts no errors, then
        /// reads output 0 as doubles in point order, so callers can index results by the position
        /// of each point.
        /// </summary>
        static double[] Evaluate(GH_Component field, params Point3d[] pts)
        {
            // Only the first item of the field's first output is passed, so a component that made
            // several fields is evaluated on its first one.
            var c = Jobs.Run("Scalar Field Evaluate", "P", pts, "SF", Goo(field));
            Assert.Empty(c.Errors());
            // Cast<double> throws if the output holds anything other than boxed doubles, which
            // fails the test rather than skipping the item.
            return c.Out(0).Cast<double>().ToArray();
        }

        /// <summary>
        /// The comparison is strict, so a difference equal to tol fails; the message shows both
        /// values to help read a failure.
        /// </summary>
        static void Near(double expected, double actual, double tol = 1e-9) => Assert.True(Math.Abs(expected - actual) < tol, $"expected {expected}, got {actual}");

        /// <summary>
        /// Y and Z default to 0, so P(5) is (5,0,0) and P(0) is the origin.
        /// </summary>
        static Point3d P(double x, double y = 0, double z = 0) => new Point3d(x, y, z);

        [Fact]
        public void EquationFieldIsEvaluatedAtPoints()
        {
            var c = Jobs.Run("Scalar Field From Equation", "Eq", "x*y+z");
            // Worked: 1*2+3 = 5, 0*0+0 = 0, 2*2+2 = 6.
            Assert.Equal(new[] { 5.0, 0.0, 6.0 }, Evaluate(c, P(1, 2, 3), P(0), P(2, 2, 2)));
            // Many points at once: the evaluation runs in parallel and keeps the order.
            var many = Enumerable.Range(0, 2000).Select(i => P(i, 0.5, i % 7)).ToArray();
            // Assert.Equal compares the sequences element by element, so a reordered result fails;
            // for example i = 8 gives 8*0.5 + 8%7 = 5.
            Assert.Equal(many.Select(p => p.X * p.Y + p.Z), Evaluate(c, many));
            // The registered default equation sin(x)+sin(y)+sin(z).
            Near(1.0, Evaluate(Jobs.Run("SFFromEquation"), P(Math.PI / 2))[0]);
            // Two equations give two fields, each evaluating its own.
            Assert.Equal(new object[] { 1.0, 2.0 }, Jobs.Run("SFFromEquation", "Eq", "x;2*x").Out(0).Select(f => (object)((Func<Point3d, double>)f)(P(1))));
        }

        [Theory]
        [InlineData("x*y+z", 5.0, 6.0)] // text: an equation in x, y and z
        [InlineData("2.5", 2.5, 2.5)]   // a number: a constant field
        public void EvaluateKeepsTheBranchesOfThePoints(string field, double first, double other)
        {
            // The '|' splits the points into two branches, {(1,2,3), (0,0,0)} and {(2,2,2)}, and
            // the results must come out in the same two branches.
            var c = Jobs.Run("SFEvaluate", "P", "1,2,3;0,0,0|2,2,2", "SF", field);
            Assert.Equal(2, c.Branches(0).Count);
            // At the origin the equation gives 0 and the constant gives 2.5, which is why the
            // expected second value depends on the field.
            Assert.Equal(new object[] { first, field == "2.5" ? 2.5 : 0.0 }, c.Branches(0)[0]);
            Assert.Equal(new object[] { other }, c.Branches(0)[1]);
        }

        [Fact]
        public void EvaluateReadsTheTextureOfAQuadMesh()
        {
            var quad = new Mesh();
            quad.Vertices.Add(0, 0, 0); quad.Vertices.Add(1, 0, 0); quad.Vertices.Add(1, 1, 0); quad.Vertices.Add(0, 1, 0);
            quad.Faces.AddFace(0, 1, 2, 3);
            // Texture U is 0, 0, 1, 1 for vertices (0,0), (1,0), (1,1), (0,1), with V always 0, so
            // U is 0 along y = 0 and 1 along y = 1.
            foreach (double u in new[] { 0.0, 0.0, 1.0, 1.0 }) quad.TextureCoordinates.Add(u, 0);
            // U follows y on both triangles of the quad.
            var c = Jobs.Run("SFEvaluate", "P", "0.8,0.2,0;0.2,0.8,0", "SF", new object[] { quad });
            // Rounding to 6 digits absorbs small floating error in the read value.
            Assert.Equal(new[] { 0.2, 0.8 }, c.Out(0).Select(v => Math.Round((double)v, 6)));
        }

        [Fact]
        public void InverseDistanceWeightingInterpolatesTheWeights()
        {
            var c = Jobs.Run("InvDistNumSF", "Points", "0,0,0;10,0,0", "Weights", "1;3");
            // At a site its own weight; between them 1/d weighting: (1/2*1 + 1/8*3) / (1/2 + 1/8) = 1.4.
            var v = Evaluate(c, P(0), P(5), P(2));
            // At (5,0,0) both sites are 5 away, so the weights count equally: (1+3)/2 = 2.
            Near(1, v[0]); Near(2, v[1]); Near(1.4, v[2]);
        }

        [Fact]
        public void InverseDistanceWeightingNeedsOneWeightPerPoint()
        {
            var c = Jobs.Run("InvDistNumSF", "Points", "0,0,0;10,0,0", "Weights", "1");
            // The message says colors even though the inputs are weights; it must match word for
            // word.
            Assert.Equal(new[] { "There must be the same number of points and colors" }, c.Errors());
            // On that error nothing is output, not even a partial field.
            Assert.Empty(c.Out(0));
        }

        [Fact]
        public void MergeAddsTheFieldsAndDropsWhatIsNoField()
        {
            var a = Goo(Jobs.Run("SFFromEquation", "Eq", "x"));
            var b = Goo(Jobs.Run("SFFromEquation", "Eq", "2*y"));
            var c = Jobs.Run("MergeScalar", "SFs", new object[] { a, b, "not a field" });
            // The sum is x + 2y: at (1,1,0) 1+2 = 3, at (0,-1,0) 0-2 = -2; the string item is
            // dropped and evaluation still reports no errors.
            Assert.Equal(new[] { 3.0, -2.0 }, Evaluate(c, P(1, 1), P(0, -1)));
        }

        [Fact]
        public void SphereDistanceIsSignedAndCapped()
        {
            // Radii 1 and 3: the automatic max radius is 2 x 3 = 6.
            var c = Jobs.Run("SphereSDF", "C", "0,0,0,1;10,0,0,3");
            // Worked: at the origin, 0-1 = -1 (inside); at (3,0,0), min(3-1, 7-3) = 2; at
            // (30,0,0), min(29, 17) is capped to 6.
            Assert.Equal(new[] { -1.0, 2.0, 6.0 }, Evaluate(c, P(0), P(3), P(30)));
        }

        [Fact]
        public void PowerDiagramDistanceIsHalfThePowerGap()
        {
            // At (5,0,0): powers 25-1 = 24 and 25-9 = 16, half the gap is 4.
            var c = Jobs.Run("PowerVoronoiSDF", "C", "0,0,0,1;10,0,0,3");
            Near(4, Evaluate(c, P(5))[0]);
        }

        [Theory]
        [InlineData("PowerVoronoiSDF", "C", "0,0,0,1", "At least 2 circles are required to calculate Power Diagram frontiers.")]
        [InlineData("WVoronoiSDF", "C", "0,0,0,1", "At least 2 circles are required to calculate weighted Voronoi frontiers.")]
        [InlineData("VoronoiSDF", "P", "0,0,0", "At least 2 points are required to calculate Voronoi frontiers.")]
        public void FrontierFieldsNeedTwoSites(string component, string input, string sites, string warning)
        {
            // A single site is only warned about, not an error, and output 0 stays empty.
            var c = Jobs.Run(component, input, sites);
            Assert.Equal(new[] { warning }, c.Warnings());
            Assert.Empty(c.Out(0));
        }

        [Fact]
        public void VoronoiDistanceIsHalfTheGapToTheSecondSite()
        {
            // With the radius fixed at 100: at (3,0,0) the distances are 3 and 7, half the gap is
            // 2; at (5,0,0) they are equal, giving 0.
            var c = Jobs.Run("VoronoiSDF", "P", "0,0,0;10,0,0", "AMR", "false", "MR", "100");
            Assert.Equal(new[] { 2.0, 0.0 }, Evaluate(c, P(3), P(5)));
            // The automatic radius is a tenth of the box diagonal (1): one site in reach gives that radius.
            Assert.Equal(new[] { 1.0 }, Evaluate(Jobs.Run("VoronoiSDF", "P", "0,0,0;10,0,0"), P(0.5)));
        }

        [Fact]
        public void WeightedVoronoiDistanceSubtractsTheRadii()
        {
            // At (5,0,0): 5-1 = 4 and 5-3 = 2, half the gap is 1.
            var c = Jobs.Run("WVoronoiSDF", "C", "0,0,0,1;10,0,0,3");
            Near(1, Evaluate(c, P(5))[0]);
        }

        /// <summary>
        /// In the two-site case each sphere is 1.5-1 = 0.5 away, and the smooth minimum lowers that
        /// by 2.8/6 to about 0.0333.
        /// </summary>
        [Fact]
        public void ConnollySurfaceBlendsNearSitesSmoothly()
        {
            // One point site (radius 1): the distance to its sphere.
            Near(2, Evaluate(Jobs.Run("ConnollySDF", "S", "0,0,0"), P(3))[0]);
            // Two sites tied at 0.5: the cubic smooth minimum with k = 2 x 1.4 takes off k/6.
            Near(0.5 - 2.8 / 6, Evaluate(Jobs.Run("ConnollySDF", "S", "0,0,0;3,0,0"), P(1.5))[0]);
        }

        [Theory]
        [InlineData(0, 2 * 1.4142135623730951 - 1)] // Euclidean
        [InlineData(1, 3.0)]                         // Manhattan
        [InlineData(3, 1.0)]                         // Chebyshev
        public void ConnollyDistanceTypes(int type, double expected)
        {
            // From (2,2,0) to a site of radius 1: Euclidean 2√2-1 ≈ 1.828, Manhattan 2+2-1 = 3,
            // Chebyshev max(2,2)-1 = 1.
            Near(expected, Evaluate(Jobs.Run("ConnollySDF", "S", "0,0,0", "DT", type.ToString()), P(2, 2))[0]);
        }

        [Theory]
        [InlineData(0, "true", 40.0 / 58)] // power diagram: scores 9 and 49, unitized
        [InlineData(0, "false", 20.0)]     // half the gap
        [InlineData(1, "false", 2.0)]      // Voronoi frontier: distances 3 and 7
        public void UnifiedSpatialFrontiers(int type, string unitize, double expected)
        {
            // At (3,0,0), squared distances are 9 and 49; the half gap is (49-9)/2 = 20 and the
            // unitized value is (49-9)/(49+9) = 40/58.
            var c = Jobs.Run("CsSDF", "S", "0,0,0;10,0,0", "Field Type", type.ToString(), "AMR", "false", "MR", "100", "Unitize", unitize);
            Near(expected, Evaluate(c, P(3))[0]);
        }

        [Fact]
        public void UnifiedSpatialSphereAndMetaball()
        {
            var sphere = Jobs.Run("CsSDF", "S", new object[] { new Circle(2) }, "Field Type", "3");
            // Circle(2) is radius 2 at the origin, so (1,0,0) lies 1 inside: 1-2 = -1.
            Near(-1, Evaluate(sphere, P(1))[0]);
            // Metaball: half the radius in gives 0.5 - (1 - 0.25)^3.
            var ball = Jobs.Run("CsSDF", "S", new object[] { new Circle(2), new Circle(new Point3d(100, 0, 0), 2) }, "Field Type", "4");
            Near(0.5 - 0.421875, Evaluate(ball, P(1))[0]);
        }

        [Fact]
        public void UnifiedSpatialAutomaticRadiusReachesTheFrontier()
        {
            // Voronoi frontier midway between two sites 10 apart, with the automatic radius.
            Near(0, Evaluate(Jobs.Run("CsSDF", "S", "0,0,0;10,0,0", "Field Type", "1"), P(5))[0]);
        }

        [Fact]
        public void UnifiedSpatialWithoutUnitizeGivesTheRadiusOutOfReach()
        {
            // With reach 2: at (1,0,0) only the first site is in reach and at (50,0,0) none is,
            // and both give the radius 2.
            var c = Jobs.Run("CsSDF", "S", "0,0,0;10,0,0", "Field Type", "1", "AMR", "false", "MR", "2", "Unitize", "false");
            // One site within reach, then none.
            Assert.Equal(new[] { 2.0, 2.0 }, Evaluate(c, P(1), P(50)));
        }

        [Fact]
        public void UnifiedSpatialFrontierNeedsTwoSites()
        {
            var c = Jobs.Run("CsSDF", "S", "0,0,0");
            Assert.Equal(new[] { "At least 2 sites are required for cellular/frontier diagram types." }, c.Warnings());
        }

        [Fact]
        public void FastNoiseLiteMapsIntoTheTargetAndFollowsTheSeed()
        {
            // Twenty spread-out points, so the spread check below has varied samples to compare.
            var pts = Enumerable.Range(0, 20).Select(i => P(i * 1.7, i * 0.3, -i)).ToArray();
            var a = Evaluate(Jobs.Run("FastNoiseLiteSF", "Seed", "1", "Target", "2,5"), pts);
            Assert.All(a, v => Assert.InRange(v, 2, 5));
            // A minimum spread rules out a constant output that would still pass the range check.
            Assert.True(a.Max() - a.Min() > 0.1);
            Assert.Equal(a, Evaluate(Jobs.Run("FastNoiseLiteSF", "Seed", "1", "Target", "2,5"), pts));
            Assert.NotEqual(a, Evaluate(Jobs.Run("FastNoiseLiteSF", "Seed", "2", "Target", "2,5"), pts));
            // The Rotation 3d input reaches the generator.
            Assert.NotEqual(a, Evaluate(Jobs.Run("FastNoiseLiteSF", "Seed", "1", "Target", "2,5", "R", "0"), pts));
            // Invert mirrors each value within the target.
            var inverted = Evaluate(Jobs.Run("FastNoiseLiteSF", "Seed", "1", "Target", "2,5", "Invert", "true"), pts);
            // Mirroring inside 2..5 maps v to 2+5-v = 7-v, compared to 9 decimals.
            for (int i = 0; i < pts.Length; i++) Assert.Equal(7 - a[i], inverted[i], 9);
        }

        [Fact]
        public void NoiseBlenderMapsIntoTheTargetAndFollowsTheSeed()
        {
            var pts = Enumerable.Range(0, 20).Select(i => P(i * 0.37, i * 0.11, -i * 0.2)).ToArray();
            var a = Evaluate(Jobs.Run("NoiseBlenderSF", "Seed", "3", "Target", "-1,1"), pts);
            // Every value must land in the target -1..1.
            Assert.All(a, v => Assert.InRange(v, -1, 1));
            // As above, the spread check rules out a flat field.
            Assert.True(a.Max() - a.Min() > 0.05);
            Assert.Equal(a, Evaluate(Jobs.Run("NoiseBlenderSF", "Seed", "3", "Target", "-1,1"), pts));
            // A different seed must change at least one value.
            Assert.NotEqual(a, Evaluate(Jobs.Run("NoiseBlenderSF", "Seed", "4", "Target", "-1,1"), pts));
        }

        [Fact]
        public void GradientOfAnEquationField()
        {
            var sf = Goo(Jobs.Run("SFFromEquation", "Eq", "x*x+2*y-z"));
            var c = Jobs.Run("SFGradient", "SF", new object[] { sf });
            // TensorAt on the field output gives the gradient vector at a point.
            Vector3d g = c.Out<GH_Field>(0).TensorAt(P(1, 1, 1));
            // The gradient of x²+2y-z is (2x, 2, -1), so (2,2,-1) at (1,1,1).
            Assert.True((g - new Vector3d(2, 2, -1)).Length < 1e-6, g.ToString());
        }

        [Fact]
        public void GradientNeedsAScalarField()
        {
            var c = Jobs.Run("SFGradient", "SF", new object[] { new Vector3d(1, 0, 0) });
            // The error text ends in a space and must match exactly.
            Assert.Equal(new[] { "Not possible to transform object to Delegate Func<Point3d, double> " }, c.Errors());
        }

        [Theory]
        [InlineData(0.0, 1.0, 0.0, 0.0)] // the normal of a vertical wall, scaled by the falloff
        [InlineData(90.0, 0.0, 0.0, 1.0)] // tilted by 90 degrees about normal x Z
        public void NormalFieldOfAMesh(double slope, double x, double y, double z)
        {
            // The plane's axes are Y and Z, so its normal is Y × Z = +X.
            Mesh wall = Mesh.CreateFromPlane(new Plane(Point3d.Origin, Vector3d.YAxis, Vector3d.ZAxis), new Interval(0, 2), new Interval(0, 2), 2, 2);
            // A constant falloff of 0.5 scales the normal by 0.5 at any distance.
            var c = Jobs.Run("Normal VF", "Objects", new object[] { wall }, "Angle To Slope Deg", slope.ToString(), "Angle Around Deg", "0", "F(d)", "0.5");
            var expected = new Vector3d(x, y, z) * 0.5;
            Point3d at = P(1, 1, 1);
            // Output 0 as a field and output 1 as a function must give the same vector at (1,1,1),
            // which is 1 from the wall.
            Assert.True((c.Out<GH_Field>(0).TensorAt(at) - expected).Length < 1e-6);
            Assert.True((c.Out<Func<Point3d, Vector3d>>(1)(at) - expected).Length < 1e-6);
        }

        [Fact]
        public void NormalFieldTakesTheFalloffFunction()
        {
            Mesh floor = Mesh.CreateFromPlane(Plane.WorldXY, new Interval(0, 2), new Interval(0, 2), 2, 2);
            var c = Jobs.Run("Normal VF", "Objects", new object[] { floor }, "Angle To Slope Deg", "0", "Angle Around Deg", "0", "F(d)", "x*3");
            // (1,1,2) is 2 above the floor, so the falloff gives 2*3 = 6 along Z.
            Assert.True((c.Out<Func<Point3d, Vector3d>>(1)(P(1, 1, 2)) - new Vector3d(0, 0, 6)).Length < 1e-6);
            // Angles and falloff left unwired: the plain normal times Exp(-d²).
            var plain = Jobs.Run("Normal VF", "Objects", new object[] { floor });
            // At (1,1,1), d = 1, so the Z length is Exp(-1).
            Assert.True((plain.Out<GH_Field>(0).TensorAt(P(1, 1, 1)) - new Vector3d(0, 0, Math.Exp(-1))).Length < 1e-6);
        }

        [Fact]
        public void EvaluateFunctionFromTextAndCurve()
        {
            var c = Jobs.Run("EvalFunc", "F(x)", "x*x", "X values", "1;2;3");
            // 1², 2², 3² in the order of the X values.
            Assert.Equal(new object[] { 1.0, 4.0, 9.0 }, c.Out(0));
            // Output 1 holds the points (x, f(x), 0), so the third is (3,9,0).
            Assert.Equal(new Point3d(3, 9, 0), c.Out(1)[2]);
            // A bracket is done before the operator after it: (1+2*3)*2 = 14.
            Assert.Equal(new object[] { 14.0 }, Jobs.Run("EvalFunc", "F(x)", "(1+2*x)*2", "X values", "3").Out(0));
            // A curve in XY: y read along x.
            var line = Jobs.Run("EvalFunc", "F(x)", new object[] { new LineCurve(P(0), P(10, 20)) }, "X values", "5");
            // The line has y = 2x, so x = 5 reads 10.
            Near(10, (double)line.Out(0)[0], 1e-6);
            // The same line drawn toward decreasing X.
            var back = Jobs.Run("EvalFunc", "F(x)", new object[] { new LineCurve(P(10, 20), P(0)) }, "X values", "5");
            Near(10, (double)back.Out(0)[0], 1e-6);
        }

        [Fact]
        public void ObjectToFunctionPassesOnAFunction()
        {
            // Text becomes a function: 2*0+1 = 1 and 2*3+1 = 7.
            var f = Goo(Jobs.Run("Obj2Func", "obj", "2*x+1"));
            Assert.Equal(new object[] { 1.0, 7.0 }, Jobs.Run("EvalFunc", "F(x)", new object[] { f }, "X values", "0;3").Out(0));
            // A plain number becomes a constant function, 4 at any x.
            var n = Goo(Jobs.Run("Obj2Func", "obj", "4"));
            Assert.Equal(new object[] { 4.0 }, Jobs.Run("EvalFunc", "F(x)", new object[] { n }, "X values", "9").Out(0));
        }

        [Fact]
        public void ObjectToFunctionReadsTheGraphOfAWiredMapper()
        {
            var c = Host.Create("Obj2Func");
            var mapper = new GH_GraphMapper();
            // The container maps x 0..10 onto y 2..4, so the graph passes through (5,3).
            mapper.Container.X0 = 0; mapper.Container.X1 = 10; mapper.Container.Y0 = 2; mapper.Container.Y1 = 4;
            var number = new Param_Number("t", "t", "", GH_ParamAccess.item);
            // The mapper gets a number at path {0}, index 0, so it has data to pass on when
            // solved.
            number.AddVolatileData(new GH_Path(0), 0, 5.0);
            mapper.AddSource(number);
            c.Params.Input[0].AddSource(mapper);
            // Solve must run after the wiring so that Obj2Func reads from the mapper.
            Host.Solve(c);
            // The mapper's graph, not its value at 5: linear from (0,2) to (10,4).
            Assert.Equal(new object[] { 2.0, 3.0, 4.0 }, Jobs.Run("EvalFunc", "F(x)", new object[] { Goo(c) }, "X values", "0;5;10").Out(0));
        }
    }
}
