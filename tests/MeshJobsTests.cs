using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino.Geometry;
using Xunit;

namespace Tests
{
    public class MeshJobsTests
    {
        static Mesh Tri(Point3d a, Point3d b, Point3d c)
        {
            var m = new Mesh();
            m.Vertices.Add(a); m.Vertices.Add(b); m.Vertices.Add(c);
            m.Faces.AddFace(0, 1, 2);
            m.Normals.ComputeNormals();
            return m;
        }

        // A flat n x n grid of unit quads on XY, welded.
        static Mesh Grid(int n)
        {
            var m = new Mesh();
            for (int j = 0; j <= n; j++) for (int i = 0; i <= n; i++) m.Vertices.Add(i, j, 0);
            for (int j = 0; j < n; j++) for (int i = 0; i < n; i++) m.Faces.AddFace(j * (n + 1) + i, j * (n + 1) + i + 1, (j + 1) * (n + 1) + i + 1, (j + 1) * (n + 1) + i);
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
            for (int k = 0; k < 3; k++) for (int j = 0; j < 3; j++) for (int i = 0; i < 3; i++) values.Add(i * 0.5);
            var c = Jobs.Run("Fast Isosurface", "Box", new Box(Plane.WorldXY, new Interval(0, 1), new Interval(0, 1), new Interval(0, 1)),
                "Values", values, "NX", "3", "NY", "3", "NZ", "3", "Iso", "0.4", "Type", type.ToString(), "Style", "0");
            Mesh m = c.Out<Mesh>(0);
            Assert.True(m.Faces.Count > 0);
            Assert.All(m.Vertices.ToPoint3dArray(), p => Assert.InRange(p.X, 0.399, 0.401));
            BoundingBox bb = m.GetBoundingBox(true);
            Assert.True(bb.Max.Y - bb.Min.Y >= 0.5 && bb.Max.Z - bb.Min.Z >= 0.5);
        }

        [Fact]
        public void FastIsosurfaceWarnsOnShortValues()
        {
            var c = Jobs.Run("Fast Isosurface", "Box", new Box(Plane.WorldXY, new Interval(0, 1), new Interval(0, 1), new Interval(0, 1)), "Values", "1;2;3", "NX", "2", "NY", "2", "NZ", "2");
            Assert.Contains("Values list length (3) does not match grid count (8).", c.Warnings());
            Assert.Empty(c.Out(0));
        }

        [Fact]
        public void MeshMapCarriesPointsByBarycentricCoordinatesAndOffset()
        {
            Mesh from = Tri(new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(0, 1, 0));
            Mesh to = Tri(new Point3d(0, 0, 5), new Point3d(2, 0, 5), new Point3d(0, 2, 5));
            var c = Jobs.Run("Mesh Map", "Mesh From", from, "Mesh To", to, "Points", "0.25,0.25,1;100,100,0");
            List<object> pts = c.Out(0);
            Assert.True(((Point3d)pts[0]).DistanceTo(new Point3d(0.5, 0.5, 6)) < 1e-9);
            Assert.Equal(Point3d.Unset, (Point3d)pts[1]);
            Assert.Contains("Some points are undefined, they must be too far from the Mesh From", c.Warnings());
            c = Jobs.Run("Mesh Map", "Mesh From", from, "Mesh To", to, "Points", "0.25,0.25,1", "Project", "true");
            Assert.True(c.Out<Point3d>(0).DistanceTo(new Point3d(0.5, 0.5, 5)) < 1e-9);
        }

        [Fact]
        public void MeshMapRefusesMeshesOfOtherTopology()
        {
            var c = Jobs.Run("Mesh Map", "Mesh From", Grid(1), "Mesh To", Grid(2), "Points", "0,0,0");
            Assert.Contains("Meshes MUST have the same topology, same number of vertices and same number of faces", c.Errors());
        }

        [Fact]
        public void ExplodeAtUnweldedEdgesRhinoSplitsUnweldedParts()
        {
            Mesh m = Grid(1);
            m.Append(Tri(new Point3d(1, 0, 0), new Point3d(2, 0, 0), new Point3d(1, 1, 0)));
            var c = Jobs.Run("ExplodeAtUnweldedEdgesRh", "Mesh", m);
            Assert.Equal(new[] { 4, 3 }, c.Out(0).Cast<Mesh>().Select(x => x.Vertices.Count).OrderByDescending(x => x).ToArray());
        }

        [Fact]
        public void CommonTestModelsReadsTheModelFromTheTempFolderWithoutDownloading()
        {
            string path = Path.Combine(Path.GetTempPath(), "woody.obj");
            bool had = File.Exists(path);
            if (!had) File.WriteAllText(path, "v 0 0 0\nv 1 0 0\nv 0 2 0\nf 1 2 3\n");
            try
            {
                var c = Jobs.Run("Common Test Models", "Item", "23", "FlipYZ", "true", "Download", "false");
                Assert.Equal(path, c.Out<string>(1));
                if (had) return;
                Mesh m = c.Out<Mesh>(0);
                Assert.Equal(1, m.Faces.Count);
                Assert.Equal(new Point3d(0, 0, 2), (Point3d)m.Vertices[2]); // OBJ Y up becomes Z
            }
            finally { if (!had) File.Delete(path); }
        }
    }
}
