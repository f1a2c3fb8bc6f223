using System;
using System.Drawing;
using System.IO;
using System.Linq;
using ELDEREX;
using Rhino.Geometry;
using Xunit;

namespace Tests
{
    public class ImageColorsTests
    {
        // A folder of this run's own, so that runs at the same time don't overwrite each other's pictures.
        static readonly string Temp = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "imagecolors-" + Guid.NewGuid().ToString("N"))).FullName;

        // A 4x2 picture: top row red, green, blue, white; bottom row black, grey 100, (200,50,25), (10,20,30).
        static readonly Color[,] Px =
        {
            { Color.FromArgb(255, 0, 0), Color.FromArgb(0, 255, 0), Color.FromArgb(0, 0, 255), Color.FromArgb(255, 255, 255) },
            { Color.FromArgb(0, 0, 0), Color.FromArgb(100, 100, 100), Color.FromArgb(200, 50, 25), Color.FromArgb(10, 20, 30) },
        };

        static string Picture(string name = "imagecolors.png", Func<int, int, Color> pixel = null)
        {
            string path = Path.Combine(Temp, name);
            using (var b = new Bitmap(4, 2))
            {
                for (int y = 0; y < 2; y++) for (int x = 0; x < 4; x++) b.SetPixel(x, y, pixel == null ? Px[y, x] : pixel(x, y));
                b.Save(path, name.EndsWith(".png") ? System.Drawing.Imaging.ImageFormat.Png : System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            return path;
        }

        static Color Rgb(Color c) => Color.FromArgb(c.R, c.G, c.B);

        static PlaneImageSampler Sampler(params object[] ops) => Jobs.Run("Image to Mesh", "Path", Picture(), "Width", "8", "TrImg", ops).Out<PlaneImageSampler>(1);

        [Fact]
        public void ImageToMeshPutsOneVertexPerPixelCornerWithThePixelColour()
        {
            var c = Jobs.Run("Image to Mesh", "Path", Picture(), "Width", "8");
            Assert.Empty(c.Errors());
            Mesh m = c.Out<Mesh>(0);
            // 5 x 3 corners over an 8 x 4 rectangle (height from the 2:1 picture), one quad per pixel.
            Assert.Equal(15, m.Vertices.Count);
            Assert.Equal(8, m.Faces.Count);
            // The faces wind counterclockwise about the plane's Z, as the normals point.
            Assert.True(m.FaceNormals[0].Z > 0);
            Assert.Equal(new Point3d(0, 4, 0), (Point3d)m.Vertices[0]);
            Assert.Equal(new Point3d(8, 0, 0), (Point3d)m.Vertices[14]);
            Assert.Equal(Px[0, 0], Rgb(m.VertexColors[0]));
            Assert.Equal(Px[1, 2], Rgb(m.VertexColors[5 + 2]));
            Assert.Equal(Px[1, 3], Rgb(m.VertexColors[14]));
            Assert.Equal(8, c.Out<PlaneImageSampler>(1).Width);
        }

        [Fact]
        public void ImageToMeshPixelModeGivesEachPixelItsOwnQuad()
        {
            // A red JPEG this time: the loader reads it as well; its colours are only near the pixels.
            var c = Jobs.Run("Image to Mesh", "Path", Picture("imagecolors.jpg", (x, y) => Color.Red), "Width", "0", "Height", "2", "Mode", "1");
            Mesh m = c.Out<Mesh>(0);
            Assert.Equal(32, m.Vertices.Count);
            Assert.Equal(8, m.Faces.Count);
            // Pixel (0,0) is the top-left 1 x 1 square of the 4 x 2 rectangle.
            Assert.Equal(new Point3d(0, 1, 0), (Point3d)m.Vertices[0]);
            Assert.Equal(new Point3d(1, 2, 0), (Point3d)m.Vertices[2]);
            Assert.True(m.VertexColors[0].R > 200 && m.VertexColors[0].G < 60);
        }

        [Fact]
        public void ImageToMeshReportsWhatItCannotUse()
        {
            Assert.Equal(new[] { "File does not exist." }, Jobs.Run("Image to Mesh", "Path", "/nonexistent/picture.png").Errors());
            var c = Jobs.Run("Image to Mesh", "Path", Picture(), "TrImg", "not an operation", "Displace", "nor options");
            Assert.Equal(2, c.Warnings().Count);
            Assert.Equal(15, c.Out<Mesh>(0).Vertices.Count);
            Assert.Equal(new[] { "At least one dimension (targetWidth or targetHeight) must be greater than zero." }, Jobs.Run("Image to Mesh", "Path", Picture(), "Width", "0").Errors());
        }

        // Each operation component's output, given to Image to Mesh, changes the pixels as the operation says.
        [Theory]
        [InlineData("Brightness", "F", "0.5", 2, 1, 100, 25, 13)]   // each channel halved (rounded)
        [InlineData("Contrast", "Factor", "2", 1, 1, 73, 73, 73)]   // 2 (v - 0.5) + 0.5: 100 -> 72.5
        [InlineData("Grayscale", "Amount", "1", 2, 1, 80, 80, 80)]  // Rec. 709 luma of (200,50,25)
        [InlineData("InvertImg", "Inv", "true", 2, 1, 55, 205, 230)]
        [InlineData("InvertImg", "Inv", "false", 2, 1, 200, 50, 25)]
        [InlineData("SaturImg", "F", "0", 0, 0, 54, 54, 54)]         // no saturation: red to its luma
        public void OperationComponentsChangeThePixels(string component, string input, string value, int x, int y, int r, int g, int b)
        {
            PlaneImageSampler s = Sampler(Jobs.Run(component, input, value).Out(0)[0]);
            Assert.Equal(Color.FromArgb(r, g, b), Rgb(s.ProcessedImageColors[x, y]));
            Assert.Equal(Px[y, x], Rgb(s.RawImageColors[x, y]));
        }

        [Fact]
        public void QuantizeLeavesAtMostTheGivenNumberOfColours()
        {
            PlaneImageSampler s = Sampler(Jobs.Run("Quantize", "Colors", "2").Out(0)[0]);
            Assert.Equal(2, s.ProcessedImageColors.Cast<Color>().Distinct().Count());
            // Out of range counts are clamped to 1..256 before the operation is made.
            PlaneImageSampler one = Sampler(Jobs.Run("Quantize", "Colors", "0").Out(0)[0]);
            Assert.Single(one.ProcessedImageColors.Cast<Color>().Distinct());
        }

        [Theory]
        [InlineData("2", "0", 2, 1)]  // width given: height from the 2:1 ratio
        [InlineData("0", "4", 8, 4)]
        [InlineData("3", "3", 3, 3)]  // both given: stretched
        [InlineData("0", "0", 4, 2)]  // neither: unchanged
        public void ResizeSetsThePixelSize(string width, string height, int w, int h)
        {
            var c = Jobs.Run("Image to Mesh", "Path", Picture(), "Width", "8", "TrImg", new[] { Jobs.Run("Resize", "Width", width, "Height", height).Out(0)[0] });
            PlaneImageSampler s = c.Out<PlaneImageSampler>(1);
            Assert.Equal(w, s.ImageWidthPx);
            Assert.Equal(h, s.ImageHeightPx);
            Assert.Equal((w + 1) * (h + 1), c.Out<Mesh>(0).Vertices.Count);
            // The raw colours are read at the same spot of the unresized picture.
            Assert.Equal(Px[1, 3], Rgb(s.RawImageColors[w - 1, h - 1]));
        }

        // Vertex 0 samples the red pixel (Rec. 601 luma 0.299), vertex 4 the white one.
        [Theory]
        [InlineData("1", "false", -2.01, 5.0, 0)]
        [InlineData("1", "true", 2.01, -5.0, 0)]
        [InlineData("2", "false", 5.0, 5.0, 0)]   // alpha: the picture is opaque
        [InlineData("0", "false", 0.0, 0.0, 0)]
        [InlineData("7", "false", -2.01, 5.0, 1)] // unknown source: brightness, with a warning
        public void DisplacementOptionsRaiseTheMeshByTheSource(string source, string invert, double z0, double z4, int warnings)
        {
            var d = Jobs.Run("Construct Displacement Options", "Src", source, "Scale", "10", "Offset", "0.5", "Inv", invert);
            Assert.Equal(warnings, d.Warnings().Count);
            Mesh m = Jobs.Run("Image to Mesh", "Path", Picture(), "Width", "8", "Displace", d.Out(0)[0]).Out<Mesh>(0);
            Assert.Equal(z0, m.Vertices[0].Z, 6);
            Assert.Equal(z4, m.Vertices[4].Z, 6);
        }

        [Fact]
        public void MeshRemoveColorKeepsTheMeshWithoutColours()
        {
            Mesh coloured = Jobs.Run("Image to Mesh", "Path", Picture(), "Width", "8").Out<Mesh>(0);
            Mesh m = Jobs.Run("Mesh Remove Color", "M", coloured).Out<Mesh>(0);
            Assert.Equal(0, m.VertexColors.Count);
            Assert.Equal(15, m.Vertices.Count);
            Assert.Equal(8, m.Faces.Count);
        }

        [Fact]
        public void ZebraBandsRepeatTheColoursInBlocks()
        {
            var c = Jobs.Run("ZebraTex", "B", "2", "Res", "10");
            // 10 / (2 colours x 2 bands) = blocks of 2, so 8 colours: black black white white, twice.
            var expected = new[] { 0, 0, 255, 255, 0, 0, 255, 255 };
            Assert.Equal(expected, c.Out(0).Cast<Color>().Select(x => (int)x.R));
            var bmp = c.Out<Bitmap>(1);
            Assert.Equal(new Size(8, 50), bmp.Size);
            Assert.Equal(expected, Enumerable.Range(0, 8).Select(x => (int)bmp.GetPixel(x, 49).R));
        }

        [Fact]
        public void ZebraCheckerShiftsEachRowOfBlocks()
        {
            var c = Jobs.Run("ZebraTex", "C", "red;blue;lime", "B", "1", "Res", "6", "Band", "false");
            // Blocks of 2 over a 6 x 6 square; row block 1 starts one colour later than row block 0.
            Assert.Equal(36, c.Out(0).Count);
            var bmp = c.Out<Bitmap>(1);
            Assert.Equal(new Size(6, 6), bmp.Size);
            Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(1, 1).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(2, 0).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(0, 2).ToArgb());
            Assert.Equal(Color.Lime.ToArgb(), bmp.GetPixel(5, 1).ToArgb());
        }

        // Slats seen from (4,-100,1) through a picture standing at y = 100 (x 0..8, z 0..4), left half black, right half white:
        // the slat at x 2.5 looks onto black (x 1), the one at x 5 onto white (x 6).
        static object BlackWhiteSampler(string plane = "0,100,0,1,0,0,0,0,1")
        {
            string path = Picture("blackwhite.png", (x, y) => x < 2 ? Color.Black : Color.White);
            return Jobs.Run("Image to Mesh", "Path", path, "Plane", plane, "Width", "8").Out(1)[0];
        }

        [Fact]
        public void AnamorphicSlat2OffsetsDarkSamplesByTheFullThickness()
        {
            var c = Jobs.Run("AnamorphicSlat2Component", "ImgSampler", BlackWhiteSampler(), "VP", "4,-100,1", "Pts", "2.5,0,1;5,0,1;2.5,0,-1", "H", "1", "N", "3");
            Assert.Empty(c.Errors());
            // Black: offset 5 (Thick); white: the minimum 1; always along -X (image normal x Z). The slat below the picture sees nothing and is left out.
            Assert.Equal(new[] { 0.0, 0, 0, 1, 1, 1 }, c.Out(2).Cast<double>().Select(x => Math.Round(x, 9)));
            var pts = c.Branches(1);
            Assert.Equal(2, pts.Count);
            Assert.Equal(new Point3d(-2.5, 0, 1.5), (Point3d)pts[0][1]);
            Assert.Equal(new Point3d(4, 0, 2), (Point3d)pts[1][2]);
            Assert.Equal(2, c.Out(0).Count);
            Assert.Equal(new Point3d(-2.5, 0, 1), c.Out<Curve>(0).PointAtStart);
            Assert.Equal(-Vector3d.XAxis, ((Plane)c.Out(3)[1]).ZAxis);
        }

        [Fact]
        public void AnamorphicSlatWidensDarkSlatsToTheirAngularGap()
        {
            var c = Jobs.Run("AnamorphicSlatComponent", "ImgSampler", BlackWhiteSampler(), "VP", "4,-100,1", "Pts", "5,0,1;2.5,0,1", "H", "1", "N", "3", "Max Angle (deg)", "0");
            Assert.Empty(c.Errors());
            // Sorted left to right as seen from the view point: x 2.5 (black) first.
            Assert.Equal(new[] { 0.0, 0, 0, 1, 1, 1 }, c.Out(3).Cast<double>().Select(x => Math.Round(x, 9)));
            Assert.Equal(new Point3d(2.5, 0, 1.5), (Point3d)c.Branches(2)[0][1]);
            // Black: the arc between the two slats at 100.01 from the view point; white: the minimum thickness 1.
            double gap = Math.Atan(1.5 / 100) + Math.Atan(1 / 100.0);
            var left = c.Out(0).Cast<Curve>().ToList();
            var right = c.Out(1).Cast<Curve>().ToList();
            Assert.Equal(Math.Sqrt(1.5 * 1.5 + 100 * 100) * gap, left[0].PointAtEnd.DistanceTo(right[0].PointAtEnd), 9);
            Assert.Equal(1.0, left[1].PointAtStart.DistanceTo(right[1].PointAtStart), 9);
            Assert.Equal(2, c.Out(4).Count);
            // The same turned a quarter turn about Z: the slats lie around -X from the view point, where the angle jumps from pi to -pi.
            c = Jobs.Run("AnamorphicSlatComponent", "ImgSampler", BlackWhiteSampler("-100,0,0,0,1,0,0,0,1"), "VP", "100,4,1", "Pts", "0,5,1;0,2.5,1", "H", "1", "N", "3", "Max Angle (deg)", "0");
            Assert.Equal(new[] { 0.0, 0, 0, 1, 1, 1 }, c.Out(3).Cast<double>().Select(x => Math.Round(x, 9)));
            Assert.Equal(Math.Sqrt(1.5 * 1.5 + 100 * 100) * gap, c.Out<Curve>(0).PointAtEnd.DistanceTo(c.Out<Curve>(1).PointAtEnd), 9);
        }

        [Fact]
        public void AnamorphicSlatTurnsSlatsWithinTheMaxAngleAndKeepsTheirSeenWidth()
        {
            object sampler = BlackWhiteSampler();
            var c = Jobs.Run("AnamorphicSlatComponent", "ImgSampler", sampler, "VP", "4,-100,1", "Pts", "5,0,1;2.5,0,1", "H", "1", "N", "2", "Max Angle (deg)", "30", "Random Seed", "3");
            var again = Jobs.Run("AnamorphicSlatComponent", "ImgSampler", sampler, "VP", "4,-100,1", "Pts", "5,0,1;2.5,0,1", "H", "1", "N", "2", "Max Angle (deg)", "30", "Random Seed", "3");
            Plane p = (Plane)c.Out(4)[0];
            Assert.Equal(p.XAxis, ((Plane)again.Out(4)[0]).XAxis);
            // The lateral is the horizontal tangent to the view (about +X here) turned by at most 30 degrees.
            Vector3d tangent = Vector3d.CrossProduct(new Vector3d(-1.5, 100, 0) / Math.Sqrt(1.5 * 1.5 + 100 * 100), Vector3d.ZAxis);
            double turn = Vector3d.VectorAngle(tangent, p.XAxis);
            Assert.True(turn > 1e-6 && turn <= Math.PI / 6 + 1e-9);
            // Turned slats are widened so that their width across the view still covers the gap.
            double gap = Math.Sqrt(1.5 * 1.5 + 100 * 100) * (Math.Atan(1.5 / 100) + Math.Atan(1 / 100.0));
            Vector3d width = c.Out<Curve>(1).PointAtStart - c.Out<Curve>(0).PointAtStart;
            Assert.Equal(gap, Math.Abs(width * tangent), 9);
        }

        [Theory]
        [InlineData("AnamorphicSlatComponent")]
        [InlineData("AnamorphicSlat2Component")]
        public void AnamorphicSlatsNeedAnImageSampler(string component)
        {
            var c = Jobs.Run(component, "ImgSampler", "a picture.png", "VP", "4,-100,1", "Pts", "5,0,1");
            Assert.Equal(new[] { "Invalid PlaneImageSampler instance." }, c.Errors());
            Assert.Empty(c.Out(0));
        }

        [Fact]
        public void ColoursToSquareImageWritesThemRowByRow()
        {
            string path = (string)Jobs.Run("ColImg", "C", "red;lime;blue;white").Out(0)[0];
            using (var bmp = new Bitmap(path))
            {
                Assert.Equal(new Size(2, 2), bmp.Size);
                Assert.Equal(Color.Lime.ToArgb(), bmp.GetPixel(1, 0).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(0, 1).ToArgb());
            }
            // A count that is not a square gives no picture.
            Assert.Empty(Jobs.Run("ColImg", "C", "red;lime;blue").Out(0));
        }

        [Fact]
        public void MeshColoursToSquareImageTakesTheVertexColoursInOrder()
        {
            var m = new Mesh();
            foreach (var (x, y, col) in new[] { (0, 0, Color.Red), (1, 0, Color.Lime), (0, 1, Color.Blue), (1, 1, Color.Yellow) })
            {
                m.Vertices.Add(x, y, 0);
                m.VertexColors.Add(col);
            }
            m.Faces.AddFace(0, 1, 3, 2);
            using (var bmp = new Bitmap((string)Jobs.Run("SqMeshImg", "mC", m).Out(0)[0]))
            {
                Assert.Equal(new Size(2, 2), bmp.Size);
                Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(0, 0).ToArgb());
                Assert.Equal(Color.Yellow.ToArgb(), bmp.GetPixel(1, 1).ToArgb());
            }
        }

        [Fact]
        public void PointsToSquareImageMapsMinusOneToOneOnZeroTo255()
        {
            string path = (string)Jobs.Run("PtImg", "P", "1,-1,-1;-1,1,-1;-1,-1,1;0,0,0").Out(0)[0];
            using (var bmp = new Bitmap(path))
            {
                Assert.Equal(new Size(2, 2), bmp.Size);
                Assert.Equal(Color.FromArgb(255, 0, 0), bmp.GetPixel(0, 0));
                Assert.Equal(Color.FromArgb(0, 255, 0), bmp.GetPixel(1, 0));
                Assert.Equal(Color.FromArgb(0, 0, 255), bmp.GetPixel(0, 1));
                Assert.Equal(Color.FromArgb(128, 128, 128), bmp.GetPixel(1, 1));
            }
        }

        [Theory]
        [InlineData("2", "2", new[] { 2, 2 })]
        [InlineData("3", "5", new[] { 3, 1 })]  // the last tile of a row is narrower
        [InlineData("0", "1", new[] { 2, 2 })] // sizes below 2 are raised to 2
        public void TilesImageCutsThePictureRowByRow(string w, string h, int[] widths)
        {
            var tiles = Jobs.Run("TilesImg", "I", Picture(), "W", w, "H", h).Out(0).Cast<Bitmap>().ToList();
            Assert.Equal(widths, tiles.Select(t => t.Width));
            Assert.Equal(Px[0, 1], Rgb(tiles[0].GetPixel(1, 0)));
            Assert.Equal(Px[1, widths[0]], Rgb(tiles[1].GetPixel(0, 1)));
        }

        [Fact]
        public void ImageInputsReportAMissingFile()
        {
            foreach (string component in new[] { "TilesImg", "Pict2Ascii", "ImageSkeleton" })
                Assert.Equal(new[] { "Image file not found: /nonexistent.png" }, Jobs.Run(component, 0, "/nonexistent.png").Errors());
        }

        [Fact]
        public void Pict2AsciiGivesOneCharacterPerPixelDarkestDensest()
        {
            var c = Jobs.Run("Pict2Ascii", "Image", Picture(), "P", "4");
            // Brightness (max + min) / 2 on the 70-character ramp: red 0.5 'n', white ' ', black '$', grey 100 'U', ...
            Assert.Equal("nnn " + Environment.NewLine + "$Uz&" + Environment.NewLine, c.Out(0)[0]);
            Assert.Equal(new Point3d(0, 1, 0), (Point3d)c.Out(1)[0]);
            Assert.Equal(new Point3d(3, 0, 0), (Point3d)c.Out(1)[7]);
            Assert.Equal("$", c.Out(2)[4]);
            // The 10-character ramp; ratio 0.5 squeezes the two rows into one.
            var ten = Jobs.Run("Pict2Ascii", "Image", Picture("blackwhite.png", (x, y) => x < 2 ? Color.Black : Color.White), "S", "false", "P", "4", "R", "0.5");
            Assert.Equal("@@  " + Environment.NewLine, ten.Out(0)[0]);
        }

        static string Bar(string name, int w, int h, bool toEdge = false)
        {
            string path = Path.Combine(Temp, name);
            using (var b = new Bitmap(w, h))
            {
                for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) b.SetPixel(x, y, x >= w / 6 && x < (toEdge ? w : w - w / 6) && y >= 3 && y < h - 3 ? Color.Black : Color.White);
                b.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            }
            return path;
        }

        [Fact]
        public void ImageSkeletonFindsTheMidlineOfABar()
        {
            // A black bar, x 5..24 and y 3..7, on white: its skeleton runs along y 5, with short branches to the corners.
            var c = Jobs.Run("ImageSkeleton", "I", Bar("bar.png", 30, 11));
            Assert.Equal(1.0, c.Out(3)[0]);
            var points = c.Out(2).Cast<Point3d>().ToList();
            Assert.All(Enumerable.Range(7, 16), x => Assert.Contains(new Point3d(x, 5, 0), points));
            Assert.All(points, p => Assert.InRange(p.Y, 3, 7));
            Assert.Contains(new Line(new Point3d(10, 5, 0), new Point3d(11, 5, 0)), c.Out(1).Cast<Line>());
            var img = c.Out<Bitmap>(0);
            Assert.Equal(new Size(30, 11), img.Size);
            // The points and lines count y up from the picture's bottom edge (y = height - row); the picture marks the same pixels in black.
            Assert.Equal(points.Count, Enumerable.Range(0, 30 * 11).Count(i => img.GetPixel(i % 30, i / 30).R == 0));
            Assert.All(points, p => Assert.Equal(0, img.GetPixel((int)p.X, 11 - (int)p.Y).R));
            // A bar reaching the right edge keeps its midline up to that edge.
            var edge = Jobs.Run("ImageSkeleton", "I", Bar("edgebar.png", 30, 11, true)).Out(2).Cast<Point3d>().ToList();
            Assert.All(Enumerable.Range(7, 23), x => Assert.Contains(new Point3d(x, 5, 0), edge));
            // Wider pictures are shrunk to the maximum width (at least 50 pixels).
            var wide = Jobs.Run("ImageSkeleton", "I", Bar("widebar.png", 100, 11), "W", "10");
            Assert.Equal(0.5, (double)wide.Out(3)[0], 6);
            Assert.Equal(new Size(50, 5), wide.Out<Bitmap>(0).Size);
        }

        [Fact]
        public void ImagesToPdfLaysTheImagesOutOnPages()
        {
            string pdf = Path.Combine(Temp, "imagecolors.pdf");
            File.Delete(pdf);
            string png = Picture();
            // Calc off: nothing written.
            Assert.Empty(Jobs.Run("ImgsToPdf", "I", png + ";" + png, "C", "one;two", "F", pdf).Out(0));
            Assert.False(File.Exists(pdf));
            var c = Jobs.Run("ImgsToPdf", "I", png + ";" + Picture("imagecolors.jpg") + ";" + png, "C", "one;two", "F", pdf, "nC", "1", "nR", "2", "Calc", "true");
            Assert.Equal(true, c.Out(0)[0]);
            string text = File.ReadAllText(pdf);
            // Two images per page: 2 pages, 3 pictures.
            Assert.StartsWith("%PDF", text);
            Assert.Contains("/Count 2", text);
            Assert.Equal(3, text.Split(new[] { "/Subtype /Image" }, StringSplitOptions.None).Length - 1);
            Assert.Equal(new[] { "No valid images could be processed." }, Jobs.Run("ImgsToPdf", "I", "/nonexistent.png", "C", "one", "F", pdf, "Calc", "true").Warnings());
        }

        static Mesh Box(double x0, double y0, double z0, double x1, double y1, double z1) => Mesh.CreateFromBox(new Box(new BoundingBox(x0, y0, z0, x1, y1, z1)), 1, 1, 1);

        [Theory]
        [InlineData("true", 4.5, 6.0)]     // widened to the 3:4 pixel ratio around the whole box
        [InlineData("false", 4.0, 16 / 3.0)] // cropped to it
        public void ScreenFromObjectsStandsScreensBeforeAndBehindTheObjects(string all, double width, double height)
        {
            var c = Jobs.Run("Screen", "Objects", new[] { Box(-1, -2, -3, 1, 2, 3) }, "V", "1,0,0", "Pixels Width", "3", "Pixels Height", "4", "All", all);
            Mesh front = c.Out<Mesh>(0), back = c.Out<Mesh>(1);
            Assert.Equal(12, front.Vertices.Count);
            Assert.Equal(6, front.Faces.Count);
            // Looking along +X at a box 2 deep: the front screen just before x = -1, the back one just after x = 1.
            BoundingBox f = front.GetBoundingBox(true), b = back.GetBoundingBox(true);
            Assert.Equal(-2 / 1.999, f.Min.X, 9);
            Assert.Equal(2 / 1.999, b.Max.X, 9);
            Assert.Equal(width, f.Max.Y - f.Min.Y, 9);
            Assert.Equal(height, f.Max.Z - f.Min.Z, 9);
        }

        // Two boxes in one mesh, crossed along +X by the rays: x -1..1 (y -2..2) and x 2..5 (y 0..2).
        static Mesh TwoBoxes()
        {
            Mesh m = Box(-1, -2, -3, 1, 2, 3);
            m.Append(Box(2, 0, -3, 5, 2, 3));
            return m;
        }

        // A screen at x = -10 facing +X, vertices (y, z) = (-1,-1), (1,-1), (-1,1), (1,1).
        static Mesh Screen() => Mesh.CreateFromPlane(new Plane(new Point3d(-10, 0, 0), Vector3d.YAxis, Vector3d.ZAxis), new Interval(-1, 1), new Interval(-1, 1), 1, 1);

        // Without a licence every third thickness (index 0, 3, ...) is given as 0, with the error the component writes.
        [Theory]
        [InlineData("0", 5.0)] // inside parts only
        [InlineData("1", 5.0)] // entry to exit pairs
        [InlineData("2", 6.0)] // first to last hit
        [InlineData("3", 4.0)] // 4 hits x thickness 1
        [InlineData("4", 4.0)] // 4 hits square to the ray x thickness 1
        public void XrayMeasuresTheThicknessAlongTheView(string measure, double through)
        {
            var c = Jobs.Run("X-Ray", "Objects", new[] { TwoBoxes() }, "Mscr", Screen(), "M", measure);
            Assert.Equal(new[] { "Licence < 1 => Component will output partial results" }, c.Errors());
            Assert.Equal(new[] { 0, through, 2, 0 }, c.Out(1).Cast<double>().Select(x => Math.Round(x, 9)));
            // The screen is coloured from black (thinnest) to white (thickest), before the licence thinning.
            var colours = c.Out<Mesh>(0).VertexColors;
            Assert.Equal(Color.Black.ToArgb(), colours[0].ToArgb());
            Assert.Equal(Color.White.ToArgb(), colours[3].ToArgb());
        }

        [Theory]
        [InlineData("X-Ray")]
        [InlineData("X-RayAround")]
        public void XrayMeasuresAClosedMeshAsASolidAfterAnOpenOne(string component)
        {
            // An open quad off the rays comes first: it alone falls back to the surfacic measure, the box 3 deep after it is measured through.
            Mesh quad = Mesh.CreateFromPlane(new Plane(new Point3d(0, 50, 0), Vector3d.ZAxis), new Interval(-1, 1), new Interval(-1, 1), 1, 1);
            var c = Jobs.Run(component, "Objects", new[] { quad, Box(-1, -2, -3, 2, 2, 3) }, "Mscr", Screen(), "M", "0");
            Assert.Equal(new[] { 0, 3.0, 3, 0 }, c.Out(1).Cast<double>().Select(x => Math.Round(x, 9)));
        }

        [Fact]
        public void XrayAddsTheObjectsAndFollowsTheGivenView()
        {
            // The screen tilted 45 degrees about Y (its normal (1,0,-1)), looked through along +X as given: 2 through the first box, plus 3 through the second at y = 1.
            Mesh tilted = Mesh.CreateFromPlane(new Plane(new Point3d(-10, 0, 0), Vector3d.YAxis, new Vector3d(1, 0, 1)), new Interval(-1, 1), new Interval(-1, 1), 1, 1);
            var c = Jobs.Run("X-Ray", "Objects", new[] { Box(-1, -2, -3, 1, 2, 3), Box(2, 0, -3, 5, 2, 3) }, "Mscr", tilted, "V", "1,0,0");
            Assert.Equal(new[] { 0, 5.0, 2, 0 }, c.Out(1).Cast<double>().Select(x => Math.Round(x, 9)));
        }

        [Fact]
        public void XrayAroundCastsAlongEachScreenVertexNormal()
        {
            // Three vertices around the cube -1..1, looking at its centre from +X, from the XY diagonal and from +Z.
            var screen = new Mesh();
            screen.Vertices.Add(10, 0, 0);
            screen.Vertices.Add(10, 10, 0);
            screen.Vertices.Add(0, 0, 10);
            screen.Faces.AddFace(0, 1, 2);
            screen.Normals.Add(-1, 0, 0);
            screen.Normals.Add(new Vector3f(-1, -1, 0) / (float)Math.Sqrt(2));
            screen.Normals.Add(0, 0, -1);
            // The cube without face normals, as read from a .3dm file.
            Mesh cube = Box(-1, -1, -1, 1, 1, 1);
            cube.FaceNormals.Clear();
            var c = Jobs.Run("X-RayAround", "Objects", new[] { cube }, "Mscr", screen);
            Assert.Equal(new[] { 0, Math.Round(2 * Math.Sqrt(2), 6), 2 }, c.Out(1).Cast<double>().Select(x => Math.Round(x, 6)));
        }

        static Mesh UVPlane() => Mesh.CreateFromPlane(Plane.WorldXY, new Interval(0, 10), new Interval(0, 10), 2, 2);

        [Theory]
        [InlineData("UVfromMeshToMeshComponentObsolete")]
        [InlineData("UVfromMeshToMeshesComponent")]
        public void UVFromMeshToMeshSamplesTheNearestFace(string component)
        {
            // The source spans 0..10 with UV 0..1; the target lies 0.1 above it over x 2.5..7.5, y 0..5.
            Mesh to = Mesh.CreateFromPlane(new Plane(new Point3d(0, 0, 0.1), Vector3d.ZAxis), new Interval(2.5, 7.5), new Interval(0, 5), 2, 1);
            var c = Jobs.Run(component, "MfromUV", UVPlane(), "Mto", to);
            Mesh m = c.Out<Mesh>(0);
            Assert.Single(c.Out(0));
            Assert.Equal(6, m.TextureCoordinates.Count);
            for (int i = 0; i < 6; i++)
            {
                Assert.Equal(to.Vertices[i].X / 10, m.TextureCoordinates[i].X, 5);
                Assert.Equal(to.Vertices[i].Y / 10, m.TextureCoordinates[i].Y, 5);
            }
        }

        [Fact]
        public void UVFromMeshToMeshesGivesFarFacesTheDefaultUV()
        {
            Mesh far = Mesh.CreateFromPlane(new Plane(new Point3d(0, 0, 5), Vector3d.ZAxis), new Interval(2.5, 7.5), new Interval(0, 5), 2, 1);
            var meshes = Jobs.Run("UVfromMeshToMeshesComponent", "MfromUV", UVPlane(), "Mto", far, "UV", "0.3,0.4,0").Out(0).Cast<Mesh>().ToList();
            // No face within the limit 1: the source's section stays empty, the far faces come last with UV (0.3, 0.4).
            Assert.Equal(new[] { 0, 6 }, meshes.Select(m => m.Vertices.Count));
            Assert.All(meshes[1].TextureCoordinates, t => Assert.Equal(new Point2f(0.3f, 0.4f), t));
        }

        [Theory]
        [InlineData("UVfromMeshToMeshComponentObsolete")]
        [InlineData("UVfromMeshToMeshesComponent")]
        public void UVFromMeshNeedsTextureCoordinates(string component)
        {
            Mesh bare = Box(0, 0, 0, 1, 1, 1);
            bare.TextureCoordinates.Clear();
            Assert.Equal(new[] { "Mesh has no textures coordinates" }, Jobs.Run(component, "MfromUV", bare, "Mto", UVPlane()).Errors());
        }
    }
}
