using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Xunit;

namespace Tests
{
    public class MakeJobsTests
    {
        static Mesh BoxMesh(double x, double y, double z) => Mesh.CreateFromBox(new Box(Plane.WorldXY, new Interval(0, x), new Interval(0, y), new Interval(0, z)), 1, 1, 1);
        static Curve Rect(Plane p, double x0, double x1, double y0, double y1) => new Rectangle3d(p, new Interval(x0, x1), new Interval(y0, y1)).ToNurbsCurve();
        static BoundingBox Box(object g) => ((GeometryBase)g).GetBoundingBox(true);
        static bool Near(BoundingBox b, double x0, double y0, double z0, double x1, double y1, double z1) => b.Min.DistanceTo(new Point3d(x0, y0, z0)) < 1e-6 && b.Max.DistanceTo(new Point3d(x1, y1, z1)) < 1e-6;

        static List<Curve> CubeFaces()
        {
            var c = new BoundingBox(0, 0, 0, 40, 30, 20).GetCorners();
            int[][] faces = { new[] { 0, 3, 2, 1 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 }, new[] { 1, 2, 6, 5 }, new[] { 2, 3, 7, 6 }, new[] { 3, 0, 4, 7 } };
            return faces.Select(f => (Curve)new PolylineCurve(new[] { c[f[0]], c[f[1]], c[f[2]], c[f[3]], c[f[0]] })).ToList();
        }

        static GH_Component Connected(object populate, object orient, double z = 5)
        {
            var con = Jobs.Run("ConnectorBasic", "SheetDistance", "10").Out(0)[0];
            return Jobs.Run("ConnectedSlices", "Geometry", BoxMesh(20, 20, 30), "First Plane", new Plane(new Point3d(0, 0, z), Vector3d.ZAxis), "Connector", con, "Populate", populate, "Connector Orient", orient);
        }

        [Fact]
        public void ConnectedSlicesCutsEverySheetDistanceAndJoinsNeighbours()
        {
            object pop = Jobs.Run("ConnectorAround", "D", "5", "Max", "3").Out(0)[0], orient = Jobs.Run("Orient", "Vector", "0,1,0").Out(0)[0];
            var c = Connected(pop, orient);
            var slices = c.Branches(0);
            Assert.Equal(3, slices.Count);
            for (int i = 0; i < 3; i++) Assert.True(Near(Box(slices[i][0]), 0, 0, 5 + 10 * i, 20, 20, 5 + 10 * i));
            var breps = c.Branches(2);
            Assert.Equal(2, breps.Count);
            Assert.All(breps, b => Assert.Equal(3, b.Count));
            // Each connector spans the sheet distance plus a sheet thickness and turns its width (6) along the vector Y.
            Assert.All(breps[0], b => { var bb = Box(b); Assert.Equal(4.5, bb.Min.Z, 6); Assert.Equal(15.5, bb.Max.Z, 6); Assert.Equal(1, bb.Max.X - bb.Min.X, 6); Assert.Equal(6, bb.Max.Y - bb.Min.Y, 6); });
            // A first plane below the solid slices it up to its top: 5, 15 and 25 have material.
            Assert.Equal(3, Connected(pop, orient, -15).Branches(0).Count(b => b.Count > 0));
        }

        [Theory]
        [InlineData("ConnectorRadius", "Orient")]
        [InlineData("ConnectorAround", "OrientOnCurve")]
        public void ConnectorRulesPlaceConnectorsInsideBothSlices(string populate, string orient)
        {
            var c = Connected(Jobs.Run(populate, "D", "5").Out(0)[0], Jobs.Run(orient).Out(0)[0]);
            var breps = c.Branches(2)[0];
            Assert.NotEmpty(breps);
            Assert.All(breps, b => { var bb = Box(b); Assert.True(bb.Min.X > 0 && bb.Min.Y > 0 && bb.Max.X < 20 && bb.Max.Y < 20); });
        }

        [Fact]
        public void ConnectorShapesGiveTheirOutlines()
        {
            var basic = Jobs.Run("ConnectorBasic");
            Assert.True(Near(Box(basic.Out(1)[0]), -3, -100.5, 0, 3, 0.5, 0));
            Assert.True(Near(Box(basic.Out(3)[0]), -1.55, -0.55, 0, 1.55, 0.55, 0));
            var click = Jobs.Run("Click");
            Assert.True(Near(Box(click.Out(3)[0]), -1.55, -0.55, 0, 1.55, 0.55, 0));
            Assert.Equal(1, Box(click.Out(2)[0]).Diagonal.Y, 6);
            var both = Jobs.Run("ConnectorClic");
            for (int i = 1; i <= 3; i++) Assert.Single(both.Out(i));
            Assert.True(((Curve)both.Out(1)[0]).IsClosed);
            // The click-only outline goes to the last output, the one for a single connector.
            Assert.True(Near(Box(both.Out(5)[0]), -3, -101.5, 0, 3, 1.5, 0));
        }

        [Fact]
        public void SlicerStacksSlicesWithDowelHoles()
        {
            var c = Jobs.Run("StackSlicer", "Geometry", BoxMesh(20, 10, 6));
            var slices = c.Branches(0);
            Assert.Equal(6, slices.Count);
            for (int i = 0; i < 6; i++) Assert.True(Near(Box(slices[i][0]), 0, 0, i + 0.5, 20, 10, i + 0.5));
            var line = c.Out<Line>(3);
            Assert.Equal(0.5, line.From.Z, 6);
            Assert.Equal(5.5, line.To.Z, 6);
            // The dowel hole of radius 4 is centred on the dowel line.
            var hole = Box(slices[0][1]);
            Assert.Equal(8, hole.Diagonal.X, 2);
            Assert.Equal(line.From.X, hole.Center.X, 2);
        }

        [Fact]
        public void ContoursWithThicknessIntersectTheLayers()
        {
            var c = Jobs.Run("Contours", "Geometry", BoxMesh(20, 10, 6));
            Assert.Empty(c.Errors());
            Assert.Equal(2, c.Out(0).Count); // the layer at y = -0.49 misses the box
            Assert.True(Near(Box(c.Out(1)[0]), 0, 0, 0, 20, 0, 6));
        }

        [Fact]
        public void ObjectToCylindersKeepsTheCylinderPartInsideTheObject()
        {
            // The cylinders on the circles at z = -2 reach the top of the box; the box cuts them at z = 0.
            // One mesh holds both: each pass sets the output again with the pieces kept so far.
            var c = Jobs.Run("ToCylinders", "Geometry", BoxMesh(20, 10, 6), "Circles", "5,5,-2,3;15,5,-2,3");
            Assert.Empty(c.Errors());
            Assert.Single(c.Out(0));
            var b = c.Out<Mesh>(0).GetBoundingBox(true);
            Assert.True(Near(b, 2, 2, 0, 18, 8, 6));
        }

        [Fact]
        public void DrapeMakingSlicesWithTheDraftAngle()
        {
            var c = Jobs.Run("DrapeMaking", "Objects", new[] { BoxMesh(20, 10, 6) });
            Assert.Contains("Licence < 1 => Component will output partial results", c.Warnings());
            var slices = c.Out(2);
            Assert.Equal(7, slices.Count);
            Assert.True(Near(Box(slices[6]), 0, 0, 6, 20, 10, 6));
            // Each unit lower, the outline grows by about tan(5°).
            Assert.Equal(-0.5, Box(slices[0]).Min.X, 1);
            var drape = c.Out<Mesh>(0).GetBoundingBox(true);
            Assert.Equal(6, drape.Max.Z, 6);
        }

        [Fact]
        public void AddContourExtendsTheDrapeToTheBorder()
        {
            var drape = Jobs.Run("DrapeMaking", "Objects", new[] { BoxMesh(20, 10, 6) }).Out(0)[0];
            var m = Jobs.Run("AddContourToDelaunayMesh", "Delaunay Mesh", drape, "Border", Rect(Plane.WorldXY, -5, 25, -5, 15)).Out<Mesh>(0);
            Assert.True(Near(m.GetBoundingBox(true), -5, -5, 0, 25, 15, 6));
        }

        [Fact]
        public void DraftHeightfieldFallsAwayAtTheDraftAngle()
        {
            var c = Jobs.Run("DraftGrid", "Objects", new[] { BoxMesh(20, 10, 6) }, "Draft Angle Degree", "45");
            Assert.Contains("Licence < 1 => Component will output partial results", c.Errors());
            var m = c.Out<Mesh>(0);
            // At 45° the height falls by one per unit away from the box, down to 0 six units away.
            Assert.True(Near(m.GetBoundingBox(true), -6, -6, 0, 26, 16, 6));
            for (int x = -3; x <= 5; x++)
                Assert.Contains(m.Vertices.Select(v => (Point3d)v), v => v.DistanceTo(new Point3d(x, 5, Math.Min(6, 6 + x))) < 1e-6);
        }

        [Fact]
        public void DraftHeightfieldLowerDraftFollowsTheUnderside()
        {
            var m = Jobs.Run("DraftGrid", "Objects", new[] { BoxMesh(20, 10, 6) }, "Draft Angle Degree", "45", "Draft Mode", "1").Out<Mesh>(0);
            // The core lies under the whole box on its underside (z 0), not on its top.
            for (int x = 0; x <= 20; x += 5)
                Assert.Contains(m.Vertices.Select(v => (Point3d)v), v => v.DistanceTo(new Point3d(x, 5, 0)) < 1e-6);
        }

        [Fact]
        public void BayonetHolesAreSpreadEvenlyAroundTheCentreWithTheirSlots()
        {
            var curves = Jobs.Run("Bayonet").Out(0).Cast<Curve>().ToList();
            Assert.Equal(3, curves.Count);
            Assert.All(curves, c => Assert.True(c.IsClosed));
            var holes = curves.Select(Box).ToList();
            for (int i = 0; i < 3; i++)
            {
                var a = 2 * Math.PI * i / 3;
                Assert.True(holes[i].Contains(new Point3d(50 * Math.Cos(a), 50 * Math.Sin(a), 0)));
            }
            // The first slot turns 30° from its hole and ends in a half circle of radius 2.5 around 50·(cos 30°, sin 30°).
            Assert.Equal(25 + 2.5, holes[0].Max.Y, 6);
            Assert.Equal(-5, holes[0].Min.Y, 6);
        }

        [Fact]
        public void FingerJointsGiveATabbedContourPerFace()
        {
            var fj = Jobs.Run("FJRegular").Out(0)[0];
            foreach (var name in new[] { "FingerJoint", "FingerJoint2", "Tabs2" })
            {
                var c = name == "Tabs2" ? Jobs.Run(name, "Curves", CubeFaces()) : Jobs.Run(name, "Curves", CubeFaces(), "FingerObject", fj);
                var planes = c.Out(2).Cast<Plane>().ToList();
                Assert.Equal(6, planes.Count);
                if (name != "Tabs2") FingersAlongEdge(c); // Tabs2's licence check drops branch 1
                foreach (var contour in c.Out(0).Cast<Curve>())
                {
                    Assert.True(contour.IsClosed && contour.TryGetPolyline(out Polyline pl) && pl.Count > 20);
                    Assert.True(planes.Any(p => contour.IsInPlane(p, 1e-6)));
                }
                if (name == "FingerJoint2") // each contour extruded by the finger object's thickness (1)
                    Assert.Equal(6, c.Out(3).Count(b => { var d = ((Brep)b).GetBoundingBox(true).Diagonal; return ((Brep)b).IsSolid && Math.Abs(Math.Min(d.X, Math.Min(d.Y, d.Z)) - 1) < 1e-6; }));
            }
        }

        // Along the edge y = z = 0 shared by the bottom face (branch 0) and the front face (branch 2): '1' where
        // the bottom's finger sticks out under the front face, '2' where the front's finger sticks out under the bottom.
        static string FingersAlongEdge(GH_Component c)
        {
            Curve bottom = (Curve)c.Branches(0)[0][0], front = (Curve)c.Branches(0)[2][0];
            bool In(Curve r, Point3d p, Plane pl) => r.Contains(p, pl, 1e-3) == PointContainment.Inside;
            var s = "";
            for (double x = 0.25; x < 40; x += 0.5)
            {
                bool b = In(bottom, new Point3d(x, -0.1, 0), Plane.WorldXY), f = In(front, new Point3d(x, 0, -0.1), Plane.WorldZX);
                // Where one face has a finger, the other has a slot as deep: no overlap, no gap.
                Assert.NotEqual(b, f);
                Assert.Equal(b, In(bottom, new Point3d(x, 0.1, 0), Plane.WorldXY));
                Assert.Equal(f, In(front, new Point3d(x, 0, 0.1), Plane.WorldZX));
                s += b ? "1" : "2";
            }
            return s;
        }

        [Theory]
        [InlineData("FJRegular", 10, "true")]
        [InlineData("FJRegular", 10, "false")] // edge profiles intersected instead of tabs united
        [InlineData("FJ2", 2, "true")]
        [InlineData("FJBits", 8, "true")] // one finger per bit
        public void FingerObjectsGiveInterlockingFingers(string name, int frontFingers, string method)
        {
            var c = Jobs.Run("FingerJoint", "Curves", CubeFaces(), "FingerObject", Jobs.Run(name).Out(0)[0], "Method", method);
            var bb = Box(c.Branches(0)[0][0]);
            Assert.True(Near(bb, -0.5, -0.5, 0, 40.5, 30.5, 0)); // fingers stick out by the length 0.5
            var runs = FingersAlongEdge(c).Split(new[] { '1' }, StringSplitOptions.RemoveEmptyEntries).Length;
            Assert.Equal(frontFingers, runs);
        }

        [Fact]
        public void FingerBitsListsEachCodeOnceReadEitherWay()
        {
            var c = Jobs.Run("FJBits", "nBits", "4");
            var codes = c.Out(2).Cast<string>().ToList();
            // 4-bit words up to reversal: (16 + 4) / 2.
            Assert.Equal(10, c.Out<int>(1));
            Assert.Equal(10, codes.Count);
            Assert.Equal(10, codes.Select(s => string.Compare(s, new string(s.Reverse().ToArray())) < 0 ? s : new string(s.Reverse().ToArray())).Distinct().Count());
            var shuffled = Jobs.Run("FJBits", "nBits", "4", "Shuffle", "true", "Seed", "3").Out(2).Cast<string>().ToList();
            Assert.Equal(codes.OrderBy(s => s), shuffled.OrderBy(s => s));
            Assert.Equal(shuffled, Jobs.Run("FJBits", "nBits", "4", "Shuffle", "true", "Seed", "3").Out(2).Cast<string>());
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        public void FingerAngleGivesTheAngleOfEachCubeEdge(int orient)
        {
            var faces = CubeFaces();
            faces[1].Reverse(); // one face turned the wrong way: Orient 1 and 2 make them consistent
            var c = Jobs.Run("FingerAngle", "Curves", faces, "FingerObject", Jobs.Run("FJRegular").Out(0)[0], "Orient", orient.ToString());
            Assert.Contains("Licence < 1 => Component will output partial results", c.Warnings());
            var lengths = c.Out(0).Cast<Curve>().Select(e => Math.Round(e.GetLength())).OrderBy(x => x).ToList();
            Assert.Equal(new double[] { 20, 20, 20, 20, 30, 30, 30, 30, 40, 40, 40, 40 }, lengths);
            // Convex right angles; Orient 2 reverses every face, which reads them as concave.
            Assert.All(c.Out(1), a => Assert.Equal(orient == 2 ? -Math.PI / 2 : Math.PI / 2, (double)a, 9));
        }

        [Theory]
        [InlineData("RegionSlitsExt")]
        [InlineData("RegionSlitsExtV2")]
        public void RegionSlitsCutHalfWayIntoEachCrossingSheet(string name)
        {
            var a = Rect(Plane.WorldZX, 0, 20, 0, 40); // y = 0, z 0..20, x 0..40
            var b = Rect(new Plane(new Point3d(20, 0, 0), Vector3d.XAxis), -10, 10, 0, 20); // x = 20, crossing a along z
            var c = Jobs.Run(name, "Curves", new[] { a, b }, "Thicknesses", "2");
            var sheets = c.Branches(0);
            Assert.Equal(2, sheets.Count);
            Assert.Equal(new object[] { 2.0, 2.0 }, c.Out(1));
            Curve sa = (Curve)sheets[0][0], sb = (Curve)sheets[1][0];
            // Each is slit on one half of the crossing, as wide as the other's thickness (2), the other from the other side.
            var pb = new Plane(Point3d.Origin, Vector3d.YAxis, Vector3d.ZAxis);
            bool Cut(Curve r, Point3d p, Plane pl) => r.Contains(p, pl, 1e-3) == PointContainment.Outside;
            bool aLow = Cut(sa, new Point3d(20.9, 0, 5), Plane.WorldZX), aHigh = Cut(sa, new Point3d(20.9, 0, 15), Plane.WorldZX);
            Assert.NotEqual(aLow, aHigh);
            Assert.False(Cut(sa, new Point3d(21.1, 0, 5), Plane.WorldZX) || Cut(sa, new Point3d(21.1, 0, 15), Plane.WorldZX));
            Assert.Equal(aHigh, Cut(sb, new Point3d(20, 0.9, 5), pb));
            Assert.Equal(aLow, Cut(sb, new Point3d(20, 0.9, 15), pb));
            Assert.Empty(Jobs.Run(name, "Curves", new[] { a, b }).Out(0)); // no thickness, no result
        }

        [Fact]
        public void RegionSlitsV2CutAStripAndATurnedSheetToTheirEdges()
        {
            // Upright at right angles but turned 10° about Z; the strip is 2 high across the sheet's mid-height.
            Curve a = Rect(Plane.WorldZX, 0, 20, -20, 20), b = Rect(new Plane(Point3d.Origin, Vector3d.XAxis), -10, 10, 9, 11);
            a.Rotate(Math.PI / 18, Vector3d.ZAxis, Point3d.Origin);
            b.Rotate(Math.PI / 18, Vector3d.ZAxis, Point3d.Origin);
            var c = Jobs.Run("RegionSlitsExtV2", "Curves", new[] { a, b }, "Thicknesses", "2");
            // Slits 2 wide from mid-height to an edge: 10 deep in the sheet (round 120), 1 in the strip (round 44).
            Assert.Equal(new[] { 140.0, 46.0 }, c.Out(0).Select(x => Math.Round(((Curve)x).GetLength(), 6)));
        }

        [Fact]
        public void StripConnectorPutsRivetsOnTheNakedRims()
        {
            Mesh Tube(double z0, double z1)
            {
                var m = new Mesh();
                for (int j = 0; j <= 2; j++) for (int i = 0; i < 16; i++) m.Vertices.Add(20 * Math.Cos(Math.PI * i / 8), 20 * Math.Sin(Math.PI * i / 8), z0 + (z1 - z0) * j / 2);
                for (int j = 0; j < 2; j++) for (int i = 0; i < 16; i++) m.Faces.AddFace(j * 16 + i, j * 16 + (i + 1) % 16, (j + 1) * 16 + (i + 1) % 16, (j + 1) * 16 + i);
                m.Normals.ComputeNormals();
                return m;
            }
            var c = Jobs.Run("StripConnector", "Main Mesh", Tube(0, 40), "Sub Meshes", new[] { Tube(-60, 0), Tube(40, 100) }, "Rivets Planes", new[] { new Plane(new Point3d(20, 0, 10), Vector3d.XAxis) });
            Assert.Equal(2, c.Out(0).Count);
            var plates = c.Branches(3);
            Assert.Equal(2, plates.Count);
            Assert.Equal(1, Box(plates[0][0]).Min.Z, 3); // one sheet thickness inside each rim
            Assert.Equal(39, Box(plates[1][0]).Max.Z, 3);
            var rivets = c.Branches(4);
            Assert.Equal(2, rivets.Count);
            for (int r = 0; r < 2; r++)
                Assert.All(rivets[r].Cast<Point3d>(), p => { Assert.Equal(40 * r, p.Z, 6); Assert.InRange(Math.Sqrt(p.X * p.X + p.Y * p.Y), 19, 20.001); });
            // A strip lower than the least rivet height (2): no rivet on either rim, and no error.
            var low = Jobs.Run("StripConnector", "Main Mesh", Tube(0, 1.5), "Sub Meshes", new[] { Tube(-60, 0), Tube(1.5, 100) }, "Rivets Planes", new[] { new Plane(new Point3d(20, 0, 10), Vector3d.XAxis) });
            Assert.Empty(low.Errors());
            Assert.Empty(low.Out(4));
        }

        static Mesh TwoStrips()
        {
            var m = new Mesh();
            for (int p = 0; p < 2; p++)
            {
                int s = m.Vertices.Count;
                for (int j = 0; j <= 2; j++) for (int i = 0; i <= 4; i++) m.Vertices.Add(30 * p + 10 * Math.Cos(Math.PI * i / 4), 10 * Math.Sin(Math.PI * i / 4), 5.0 * j);
                for (int j = 0; j < 2; j++) for (int i = 0; i < 4; i++) { int a = s + j * 5 + i; m.Faces.AddFace(a, a + 1, a + 6); m.Faces.AddFace(a, a + 6, a + 5); }
            }
            m.Normals.ComputeNormals();
            return m;
        }

        static List<double> EdgeLengths(Mesh m) => m.Faces.SelectMany(f => new[] { m.Vertices[f.A].DistanceTo(m.Vertices[f.B]), m.Vertices[f.B].DistanceTo(m.Vertices[f.C]), m.Vertices[f.C].DistanceTo(m.Vertices[f.A]) }).OrderBy(x => x).Select(x => (double)x).ToList();

        [Theory]
        [InlineData("Unroll Mesh")]
        [InlineData("Unroll Mesh and planes")]
        public void UnrollGivesFlatMeshesWithTheSameEdgeLengths(string name)
        {
            var p = new Point3d(30 + 10 * Math.Cos(Math.PI / 2), 10 * Math.Sin(Math.PI / 2), 5); // a vertex of the second strip
            object axis = name == "Unroll Mesh" ? (object)new Line(p - 2 * Vector3d.YAxis, p + 2 * Vector3d.YAxis) : new Plane(p, Vector3d.YAxis); // rivet line or plane
            var c = Jobs.Run(name, "Mesh", TwoStrips(), "Curves", new[] { new LineCurve(p - 5 * Vector3d.ZAxis, p + 5 * Vector3d.ZAxis) }, "2", new[] { axis }, "Points", new[] { p });
            var from = c.Out(0).Cast<Mesh>().ToList();
            Assert.Equal(2, from.Count);
            var flat = c.Out(1).Cast<Mesh>().ToList();
            Assert.Single(flat); // the licence drops the first piece
            Assert.True(flat[0].GetBoundingBox(true).Diagonal.Z < 1e-6);
            var l0 = EdgeLengths(from[1]); var l1 = EdgeLengths(flat[0]);
            Assert.Equal(l0.Count, l1.Count);
            for (int i = 0; i < l0.Count; i++) Assert.Equal(l0[i], l1[i], 3);
            Assert.False(c.Out<bool>(5));
            var curve = (Curve)Assert.Single(c.Out(2)); // once, though the unroll runs twice for the planes
            Assert.Equal(10, curve.GetLength(), 3);
            Assert.True(curve.GetBoundingBox(true).Diagonal.Z < 1e-6);
            var q = c.Out<Point3d>(4);
            // The curve, the point and the rivet or plane follow their piece: same length, at the vertex where p lies.
            var flatP = flat[0].Vertices.Select(v => (Point3d)v).OrderBy(v => v.DistanceTo(q)).First();
            Assert.True(flatP.DistanceTo(q) < 1e-3);
            Assert.True(curve.PointAtLength(5).DistanceTo(flatP) < 1e-3);
            var r = c.Out(3)[0];
            Assert.True((r is Plane pl ? pl.Origin : (Point3d)r).DistanceTo(flatP) < 1e-3);
        }

        [Fact]
        public void ReRollMapsAFlatCurveBackOntoTheMesh()
        {
            var u = Jobs.Run("Unroll Mesh", "Mesh", TwoStrips());
            var from = u.Out(0).Cast<Mesh>().Last(); var flat = u.Out<Mesh>(1);
            var circle = new Circle(flat.GetBoundingBox(true).Center, 2).ToNurbsCurve();
            var c = Jobs.Run("ReRoll", "MeshFrom", from, "MeshFlattened", flat, "Borders", new[] { circle });
            Assert.Contains("Licence < 1 => Component will output partial results", c.Errors());
            var m = c.Out<Mesh>(0);
            // The disc of radius 2 around the vertex (30, 10, 5) goes 2 up and down, and 2 along the facets on either side (22.5° off the tangent).
            var bb = m.GetBoundingBox(true); double cos = 2 * Math.Cos(Math.PI / 8);
            Assert.True(bb.Min.DistanceTo(new Point3d(30 - cos, 10 - 2 * Math.Sin(Math.PI / 8), 3)) < 1e-4 && bb.Max.DistanceTo(new Point3d(30 + cos, 10, 7)) < 1e-4);
            // On the strip's flat facets: between the facet chord (10 cos 22.5°) and the radius 10.
            Assert.All(m.Vertices.Select(v => (Point3d)v), v => Assert.InRange(Math.Sqrt((v.X - 30) * (v.X - 30) + v.Y * v.Y), 9.2, 10.001));
            // A disc of radius 7 leaves the strip (10 high) by 2, more than Max Distance (1): those points go on with the nearest facet.
            var wide = Jobs.Run("ReRoll", "MeshFrom", from, "MeshFlattened", flat, "Borders", new[] { new Circle(flat.GetBoundingBox(true).Center, 7).ToNurbsCurve() }).Out<Mesh>(0);
            Assert.Equal(12, wide.GetBoundingBox(true).Max.Z, 4);
        }

        [Theory]
        [InlineData("ConnectedSlices", "Error", "Input geometry could not be converted to a mesh.")]
        [InlineData("Contours", "Error", "Brep is null or not solid")]
        [InlineData("StackSlicer", "Error", "Input geometry could not be converted to a mesh.")]
        [InlineData("RegionSlitsExt", "Warning", "Curve n°1 has a problem, null, not valid or planar")]
        public void InvalidInputGivesTheComponentsMessage(string name, string level, string message)
        {
            var open = new Mesh();
            open.Vertices.Add(0, 0, 0); open.Vertices.Add(1, 0, 0); open.Vertices.Add(0, 1, 0); open.Faces.AddFace(0, 1, 2);
            var skew = new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(1, 1, 1), new Point3d(0, 1, 0), new Point3d(0, 0, 0) });
            var c = name == "ConnectedSlices" ? Jobs.Run(name, "Geometry", new Point(new Point3d(1, 2, 3)), "Connector", Jobs.Run("ConnectorBasic").Out(0)[0], "Populate", Jobs.Run("ConnectorAround").Out(0)[0], "Connector Orient", Jobs.Run("Orient").Out(0)[0])
                : name == "Contours" ? Jobs.Run(name, "Geometry", open)
                : name == "StackSlicer" ? Jobs.Run(name, "Geometry", Rect(Plane.WorldXY, 0, 1, 0, 1))
                : Jobs.Run(name, "Curves", new[] { Rect(Plane.WorldXY, 0, 1, 0, 1), skew }, "Thicknesses", "1");
            Assert.Contains(message, level == "Error" ? c.Errors() : c.Warnings());
        }
    }
}