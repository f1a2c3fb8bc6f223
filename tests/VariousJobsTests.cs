/*
 * Runs material, bounding box, point weighting, minimum rectangle and data branching components
 * through Jobs.Run with named inputs and checks their outputs by index. Material tests read the
 * simulated Material behind the RenderMaterial on output 0 and check how each input is clamped or
 * left out. Geometry tests build rectangles turned by 30° whose sizes and centres are known, so
 * the expected boxes, planes and side lengths can be written down exactly.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Render;
using Xunit;

namespace Tests
{
    public class VariousJobsTests
    {
        /// <summary>
        /// Lets material tests compare plain Material properties instead of the render material
        /// itself.
        /// </summary>
        static Material Made(Grasshopper.Kernel.GH_Component c) => c.Out<RenderMaterial>(0).SimulatedMaterial;

        [Fact]
        public void MaterialSimpleTakesColourAndClampedFractions()
        {
            // The colour goes in as an R,G,B string; Reflection 1.4 is above 1 and comes back as
            // 1.
            Material m = Made(Jobs.Run("Material Simple", "Diffuse Color", "0,255,0", "Reflection", "1.4", "Smoothness", "0.25"));
            Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), m.DiffuseColor.ToArgb());
            Assert.Equal(1, m.Reflectivity);
            Assert.Equal(0.25, m.ReflectionGlossiness, 9);
            // Transparency is not given and reads 0.
            Assert.Equal(0, m.Transparency);
        }

        [Fact]
        public void MaterialOptionsClampsEachInputToItsRange()
        {
            // Reflectivity -1 is raised to 0 and index of refraction 5 lowered to 3; in-range
            // values pass unchanged.
            Material m = Made(Jobs.Run("Material Options", "Reflectivity", "-1", "Reflection Glossiness", "0.7", "Transparency", "0.5", "Index Of Refraction", "5"));
            // Without a diffuse input the colour is red.
            Assert.Equal(Color.Red.ToArgb(), m.DiffuseColor.ToArgb());
            Assert.Equal(0, m.Reflectivity);
            Assert.Equal(0.7, m.ReflectionGlossiness, 9);
            Assert.Equal(0.5, m.Transparency, 9);
            Assert.Equal(3, m.IndexOfRefraction, 9);
            Assert.Equal(1.56, m.FresnelIndexOfRefraction, 9);
            // Smoothness scales Material.MaxShine, so 0.5 gives half of it.
            Assert.Equal(0.5 * Material.MaxShine, Made(Jobs.Run("Material Options", "Smoothness", "0.5")).Shine, 9);
        }

        [Fact]
        public void MaterialTexturesSetsOnlyTexturesWhoseFileExists()
        {
            // A unique temp name keeps runs from colliding; the 2 x 2 bitmap makes the diffuse
            // path exist.
            string png = Path.Combine(Path.GetTempPath(), "various-" + Guid.NewGuid().ToString("N") + ".png");
            using (var bmp = new Bitmap(2, 2)) bmp.Save(png);
            // The bump path names no file, so no bump texture is set.
            Material m = Made(Jobs.Run("Material Textures", "Diffuse Path", png, "Bump Path", png + ".missing"));
            Assert.Equal(png, m.GetTexture(TextureType.Bitmap).FileName);
            Assert.Null(m.GetTexture(TextureType.Bump));
        }

        [Fact]
        public void OrientedBoxAndItsPlaneFitARotatedRectangleAndFewPointsGetAWorldBox()
        {
            // The corners of a 4 x 2 rectangle turned by 30° around (10,5,0), as a mesh: its vertices are the points.
            var quad = new Mesh();
            foreach (var p in new[] { new Point3d(-2, -1, 0), new Point3d(2, -1, 0), new Point3d(2, 1, 0), new Point3d(-2, 1, 0) }) quad.Vertices.Add(p);
            quad.Faces.AddFace(0, 1, 2, 3);
            // Rotating about the origin before moving keeps the centre at (10,5,0); the long side
            // then runs along (cos 30°, sin 30°, 0).
            quad.Transform(Transform.Rotation(Math.PI / 6, Point3d.Origin));
            quad.Transform(Transform.Translation(10, 5, 0));
            var c = Jobs.Run("OBB PCA", "Objects", new object[] { quad });
            Box box = c.Out<Box>(0);
            Assert.True(box.Center.DistanceTo(new Point3d(10, 5, 0)) < 1e-6);
            // The flat rectangle gives sizes 0, 2 and 4 in some axis order.
            Assert.Equal(new[] { 0.0, 2, 4 }, new[] { box.X.Length, box.Y.Length, box.Z.Length }.Select(l => Math.Round(l, 6)).OrderBy(l => l));
            Vector3d along = box.X.Length > box.Y.Length ? box.Plane.XAxis : box.Plane.YAxis;
            // The longer box axis may point either way along the long side, hence the absolute dot
            // product.
            Assert.Equal(1, Math.Abs(along * new Vector3d(Math.Cos(Math.PI / 6), Math.Sin(Math.PI / 6), 0)), 6);
            // The plane output is the box's own plane: origin at the centre, Z across the rectangle.
            Plane plane = c.Out<Plane>(1);
            Assert.Equal(box.Plane, plane);
            Assert.True(plane.Origin.DistanceTo(box.Center) < 1e-6);
            // The plane's normal is vertical, across the flat rectangle.
            Assert.Equal(1, Math.Abs(plane.ZAxis * Vector3d.ZAxis), 6);

            // Two points, given as a ;-separated string, give a world-aligned box spanning X 0..2
            // and Y 0..3.
            Box two = Jobs.Run("OBB PCA", "Objects", "0,0,0;2,3,0").Out<Box>(0);
            Assert.Equal(new Interval(0, 2), two.X);
            Assert.Equal(new Interval(0, 3), two.Y);
        }

        [Theory]
        [InlineData("true")]
        [InlineData("false")]
        public void PointCloudWeightIsOneOverTheSumOfInverseDistances(string parallel)
        {
            // Radius 1.2 is below an eighth of the cloud's box: only points within it count; none gives infinity.
            var c = Jobs.Run("InvDistPoints", "Pr", "0,0,0;2,0,0;100,0,0", "Pg", "0,0,0;1,0,0;0.25,0,0;50,0,0", "Radius", "1.2", "Pw", "2", "P", parallel);
            // With power 2: (1,0,0) is 1 from each of the first two points, so 1/(1+1) = 0.5;
            // (0.25,0,0) has only the origin within 1.2, so 1/(1/0.25²) = 1/16; (50,0,0) has none.
            Assert.Equal(new object[] { 1.0, 0.5, 1 / 16.0, double.PositiveInfinity }, c.Out(0));
        }

        [Fact]
        public void PointCloudPowerIsClampedAndALargeRadiusTakesEveryPoint()
        {
            // Power 0 becomes 0.01; radius 1.2 is above an eighth of the box (0.25): both points count.
            var c = Jobs.Run("InvDistPoints", "Pr", "0,0,0;2,0,0", "Pg", "0.25,0,0", "Radius", "1.2", "Pw", "0");
            // Both terms are near 1, one just above and one just below, so the weight is about
            // 0.5.
            Assert.Equal(1 / (System.Math.Pow(0.25, -0.01) + System.Math.Pow(1.75, -0.01)), (double)c.Out(0)[0], 9);
        }

        [Fact]
        public void MinimumRectangleOfATurnedRectangleInItsPlane()
        {
            // Corners of a 3 x 1 rectangle turned by 30° in the YZ plane around (0,2,1), and its centre.
            var plane = Plane.WorldYZ;
            plane.Origin = new Point3d(0, 2, 1);
            // The rotation runs first, then XY maps onto the moved YZ plane, so the rectangle
            // stays centred on the plane origin.
            var xf = Transform.PlaneToPlane(Plane.WorldXY, plane) * Transform.Rotation(Math.PI / 6, Point3d.Origin);
            var pts = new[] { new Point3d(-1.5, -0.5, 0), new Point3d(1.5, -0.5, 0), new Point3d(1.5, 0.5, 0), new Point3d(-1.5, 0.5, 0), Point3d.Origin }.Select(p => { p.Transform(xf); return (object)p; }).ToList();
            var c = Jobs.Run("MinRect", "Objects", pts, "Plane", plane);
            Polyline hull, rect;
            Assert.True(c.Out<Curve>(0).TryGetPolyline(out hull));
            Assert.True(c.Out<Curve>(1).TryGetPolyline(out rect));
            // The hull is the four corners closed back on the first; the centre point lies inside.
            Assert.Equal(5, hull.Count);
            // The perimeter is 2 × (3 + 1) = 8, and every rectangle corner must be an input
            // corner.
            Assert.Equal(8, rect.Length, 6);
            Assert.All(rect, p => Assert.True(pts.Take(4).Any(q => ((Point3d)q).DistanceTo(p) < 1e-6)));
            Assert.True(c.Out<Plane>(2).Origin.DistanceTo(plane.Origin) < 1e-6);
            // Output 2 shares the input plane's origin and its normal along X.
            Assert.True(c.Out<Plane>(2).ZAxis.IsParallelTo(Vector3d.XAxis) != 0);
            // Outputs 3 and 4 hold the side lengths 1 and 3 in either order.
            Assert.Equal(new[] { 1.0, 3.0 }, new[] { (double)c.Out(3)[0], (double)c.Out(4)[0] }.Select(l => Math.Round(l, 6)).OrderBy(l => l));
        }

        [Fact]
        public void DataGoesToTheBranchOfItsNumberOrStopsOnCountMismatch()
        {
            var c = Jobs.Run("Data In Numbered Branch", "Objects", "a;b;c;d", "Indexes", "2;0;2;-1");
            // Index -1 gets its own branch, and these branches come out in this order.
            Assert.Equal(new[] { "{-1}", "{0}", "{2}" }, c.Params.Output[0].VolatileData.Paths.Select(p => p.ToString()));
            // a and c share index 2 and keep their input order.
            Assert.Equal(new[] { new object[] { "d" }, new object[] { "b" }, new object[] { "a", "c" } }, c.Branches(0).Select(b => b.ToArray()));

            // Three objects with only two indexes stop the component with this one error and no
            // output.
            var bad = Jobs.Run("Data In Numbered Branch", "Objects", "a;b;c", "Indexes", "2;0");
            Assert.Equal(new[] { "Not the same number of element in objects list and indexes list, 3 objects and 2 indexes" }, bad.Errors());
            Assert.Empty(bad.Out(0));
        }
    }
}
