using System;
using System.Linq;
using Rhino.Geometry;
using Xunit;

namespace Tests
{
    /// <summary>Jobs on meshes and points that the field components feed or that measure over a mesh: fur, geodesic distances, points in a volume.</summary>
    public class FieldMeshJobsTests
    {
        static Mesh Grid(int n) => Mesh.CreateFromPlane(Plane.WorldXY, new Interval(0, n), new Interval(0, n), n, n);

        static Mesh Cube(double size) => Mesh.CreateFromBox(new Box(Plane.WorldXY, new Interval(0, size), new Interval(0, size), new Interval(0, size)), 2, 2, 2);

        [Fact]
        public void FurGrowsStraightStrandsAlongTheDirectionField()
        {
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
            Assert.Equal(20, mesh.Vertices.Count);
            Assert.Equal(8, mesh.Faces.Count);
            Assert.Equal(0.5 * 1.001, mesh.Vertices[0].DistanceTo(mesh.Vertices[1]), 5);
            Assert.Equal(0.5 * 0.001, mesh.Vertices[8].DistanceTo(mesh.Vertices[9]), 5);
        }

        [Fact]
        public void FurBendsWithTheForceField()
        {
            var c = Jobs.Run("FurGen", "Points", "0,0,0", "DirVF", new object[] { new Vector3d(0, 0, 1) }, "Lf", "4", "N", "4",
                "F Fl", new object[] { new Vector3d(1, 0, 0) }, "F m", "1");
            Polyline spine;
            Assert.True(c.Out<Curve>(1).TryGetPolyline(out spine));
            // Each segment keeps its length (4/4) and leans further toward +X than the one before.
            for (int i = 1; i < spine.Count; i++) Assert.Equal(1.0, spine.SegmentAt(i - 1).Length, 9);
            for (int i = 2; i < spine.Count; i++) Assert.True(spine.SegmentAt(i - 1).Direction.X > spine.SegmentAt(i - 2).Direction.X);
        }

        [Theory]
        [InlineData(0.0, 0.0)]
        [InlineData(2.3, 3.6)]
        public void GeodesicDistancesKirsanovAreExactOnAPlane(double x, double y)
        {
            var source = new Point3d(x, y, 0);
            var c = Jobs.Run("GeodDistK", "Mesh", new object[] { Grid(6) }, "Points", new object[] { source });
            var d = c.Out(0).Cast<double>().ToList();
            var pts = c.Out(1).Cast<Point3d>().ToList();
            Assert.Equal(49, d.Count);
            for (int i = 0; i < d.Count; i++) Assert.Equal(pts[i].DistanceTo(source), d[i], 6);
        }

        [Fact]
        public void GeodesicDistancesKirsanovTakeTheNearestSource()
        {
            var c = Jobs.Run("GeodDistK", "Mesh", new object[] { Grid(6) }, "Points", "0,0,0;6,6,0");
            var d = c.Out(0).Cast<double>().ToList();
            var pts = c.Out(1).Cast<Point3d>().ToList();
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
                Assert.InRange(d[i], e - 1e-6, e * 1.02 + 0.05);
            }
        }

        [Fact]
        public void PointsInVolumeAreInsideAndApart()
        {
            var c = Jobs.Run("PointVolume", "Geometry", new object[] { Cube(4) }, "Radius", "1");
            Assert.Empty(c.Errors());
            var pts = c.Out(0).Cast<Point3d>().ToList();
            Assert.True(pts.Count > 20, pts.Count.ToString());
            var box = new BoundingBox(0, 0, 0, 4, 4, 4);
            Assert.All(pts, p => Assert.True(box.Contains(p)));
            for (int i = 0; i < pts.Count; i++)
                for (int j = i + 1; j < pts.Count; j++) Assert.True(pts[i].DistanceTo(pts[j]) >= 1 - 1e-9);
        }

        [Theory]
        [InlineData(false, "Mesh is not closed")]
        [InlineData(true, "Not possible to convert geometry to mesh")]
        public void PointsInVolumeNeedAClosedMesh(bool point, string error)
        {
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
    }
}
