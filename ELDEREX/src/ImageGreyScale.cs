/*
 * Holds a greyscale raster with per-pixel alpha, tied to a world-space rectangle and built from a
 * constant fill, a closed curve, a boolean mask, a bitmap or another instance. Pixel [i, j] maps
 * to the world point LowerLeftPoint + (i / ScaleX, (Height - 1 - j) / ScaleY), so column 0 is the
 * left edge and row 0 the top. GetPoint and the GetPixel family convert between the two, and most
 * sampling, drawing and meshing methods go through them. Brightness and alpha feed circle-count
 * estimates and random circle placement, where the radius grows from radiusBlack at brightness 0
 * to radiusWhite at 1. An antialiased line routine brightens pixels toward 1 in place, and a twin
 * routine prices the same line without changing the image.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using MathNet.Numerics.LinearAlgebra;
using Rhino;
using Rhino.Geometry;
using System.Threading.Tasks;

namespace ELDEREX
{
    /// <summary>
    /// Fields set in a constructor are readonly, but the arrays they reference are changed in place
    /// by Invert, MaximizeContrast, Plot and DrawLine, so every holder of an instance sees those
    /// edits.
    /// </summary>
    public class ImageGreyScale
    {
        #region Members

        #region Image

        /// <summary>
        /// Brightness per pixel, indexed [column, row] with row 0 at the top (largest world Y);
        /// ToImage and the meshes draw 0 as black and 1 as white, and the circle methods map 0 to
        /// radiusBlack and 1 to radiusWhite.
        /// </summary>
        public readonly double[,] ImageBrightness;
        /// <summary>
        /// Opacity per pixel in 0..1; outside-curve and false-mask pixels get 0, and GetArea,
        /// GetNumber and OverPopulateGradiant weight each pixel's contribution by this value.
        /// </summary>
        public readonly double[,] ImageAlpha;
        public readonly int Width;
        public readonly int Height;

        #endregion

        #region Transform

        public readonly double initialHeight;
        /// <summary>
        /// World point of column 0 and of the bottom row (Height - 1); the curve constructors set
        /// it to the bounding-box minimum and the other constructors to the origin.
        /// </summary>
        public readonly Point3d LowerLeftPoint;
        /// <summary>
        /// Pixels per world unit along X; its reciprocal is the world width of one pixel, and 1 /
        /// (ScaleX * ScaleY) is the world area of one pixel.
        /// </summary>
        public readonly double ScaleX;
        public readonly double ScaleY;
        /// <summary>
        /// No constructor fills these gradient arrays; Distance and GetMeshSobelX/GetMeshSobelY
        /// index them at [i, j], so they must be assigned first and sized at least Width by Height.
        /// </summary>
        public double[,] sobelX;
        public double[,] sobelY;
        /// <summary>
        /// Horizontal 3x3 Sobel kernel indexed [row offset + 1, column offset + 1]; the right
        /// column is weighted positively.
        /// </summary>
        readonly int[,] gx = { { -1, 0, 1 }, { -2, 0, 2 }, { -1, 0, 1 } };
        /// <summary>
        /// Vertical Sobel kernel with its positive row on top (j - 1), which is the larger world Y,
        /// so a positive response means brighter above.
        /// </summary>
        readonly int[,] gy = { { 1, 2, 1 }, { 0, 0, 0 }, { -1, -2, -1 } };

        #endregion

        #endregion

        /// <summary>
        /// Uniform canvas with the given brightness and zero alpha, placed at the origin; the
        /// single scale argument sets both ScaleX and ScaleY.
        /// </summary>
        public ImageGreyScale(int arg_width, int arg_height, double arg_scaleX, double arg_brightness)
        {
            Width = arg_width;
            Height = arg_height;
            ScaleX = arg_scaleX;
            ScaleY = arg_scaleX;

            initialHeight = Height;
            LowerLeftPoint = Point3d.Origin;

            ImageBrightness = new double[Width, Height];
            ImageAlpha = new double[Width, Height];
            for (int j = 0; j < Height; j++)
            {
                for (int i = 0; i < Width; i++)
                {
                    ImageBrightness[i, j] = arg_brightness;
                    ImageAlpha[i, j] = 0.0;
                }
            }
        }

        /// <summary>
        /// Distance-field image of a closed planar curve. Inside or on the curve, brightness rises
        /// from 0 at the curve to 1 at dMax, shaped by power. Outside the curve, pixels are
        /// transparent white.
        /// </summary>
        public ImageGreyScale(Curve curve, double dMax, int maxPixelWidth, double power)
        {
            // Keeps the exponent in [0.1, 10]; for example, 25 becomes 10 and 0 becomes 0.1, so
            // Math.Pow never receives a zero or negative exponent.
            power = Math.Min(10.0, Math.Max(0.1, power));
            curve.ToPolyline(dMax / 1000.0, 0.01, dMax / 1000.0, dMax);

            BoundingBox bbox = curve.GetBoundingBox(true);
            Width = maxPixelWidth;
            // Width - 1 steps span the bounding box, so column 0 sits on the box's left edge and
            // column Width - 1 on its right edge; for example, Width 101 over a 50-unit box gives
            // ScaleX 2.
            ScaleX = (Width - 1) / bbox.Diagonal.X;

            LowerLeftPoint = bbox.PointAt(0, 0, 0);

            // Height keeps the aspect ratio, truncated to an integer, and ScaleY is then
            // recomputed so the top and bottom rows land on the box edges; for example, a
            // 20-unit-high box at ScaleX 2 gives Height 40 and ScaleY 39 / 20 = 1.95.
            Height = (int)(bbox.Diagonal.Y * ScaleX);
            ScaleY = (Height - 1) / bbox.Diagonal.Y;

            ImageBrightness = new double[Width, Height];
            ImageAlpha = new double[Width, Height];

            // Rows run in parallel; each iteration writes only row j of the two arrays, so writes
            // from different threads never touch the same element.
            Parallel.For(0, Height, j =>
            {
                for (int i = 0; i < Width; i++)
                {
                    // Each pixel is sampled at its grid point from GetPoint, the same point the
                    // mesh methods place vertices on.
                    Point3d pt = GetPoint(i, j);

                    var pC = curve.Contains(pt, Plane.WorldXY, 0.01);

                    // The distance to the nearest curve point is computed for every pixel but only
                    // used for pixels that are not outside.
                    curve.ClosestPoint(pt, out double t);
                    double d = curve.PointAt(t).DistanceTo(pt);
                    if (pC == PointContainment.Outside)
                    {
                        ImageBrightness[i, j] = 1.0;
                        ImageAlpha[i, j] = 0.0;
                    }
                    else
                    {
                        // The normalized distance is clamped to [0, 1] and then raised to power;
                        // for example, d = 2.5, dMax = 10 and power 2 give 0.25 squared = 0.0625,
                        // and any pixel at least dMax away gets 1.
                        ImageBrightness[i, j] = Math.Pow(Math.Max(0.0, Math.Min(d / dMax, 1.0)), power);
                        ImageAlpha[i, j] = 1;
                    }
                }
            });
        }

        /// <summary>
        /// Binary mask of a closed curve on the same grid as the distance-field constructor;
        /// brightness is 1 everywhere, so only alpha separates inside (1) from outside (0).
        /// </summary>
        public ImageGreyScale(Curve curve, int maxPixelWidth)
        {
            BoundingBox bbox = curve.GetBoundingBox(true);
            Width = maxPixelWidth;
            ScaleX = (Width - 1) / bbox.Diagonal.X;

            LowerLeftPoint = bbox.PointAt(0, 0, 0);

            Height = (int)(bbox.Diagonal.Y * ScaleX);
            ScaleY = (Height - 1) / bbox.Diagonal.Y;

            ImageBrightness = new double[Width, Height];
            ImageAlpha = new double[Width, Height];
            for (int j = 0; j < Height; j++)
            {
                for (int i = 0; i < Width; i++)
                {
                    Point3d pt = GetPoint(i, j);

                    // A point within the 0.001 tolerance of the curve is not reported as Outside,
                    // so it becomes opaque.
                    var pC = curve.Contains(pt, Plane.WorldXY, 0.001);

                    if (pC == PointContainment.Outside)
                    {
                        ImageBrightness[i, j] = 1.0;
                        ImageAlpha[i, j] = 0.0;
                    }
                    else
                    {
                        ImageAlpha[i, j] = 1;
                        ImageBrightness[i, j] = 1.0;
                    }
                }
            }
        }

        /// <summary>
        /// Pixel-unit image from a mask indexed [column, row]: true becomes opaque black and false
        /// transparent white, with scale 1 and the origin as lower-left point.
        /// </summary>
        public ImageGreyScale(bool[,] tab_bools)
        {
            Width = tab_bools.GetLength(0);
            ScaleX = 1.0;

            LowerLeftPoint = Point3d.Origin;

            Height = tab_bools.GetLength(1);
            ScaleY = 1.0;

            ImageBrightness = new double[Width, Height];
            ImageAlpha = new double[Width, Height];
            for (int j = 0; j < Height; j++)
            {
                for (int i = 0; i < Width; i++)
                {
                    if (tab_bools[i, j])
                    {
                        ImageBrightness[i, j] = 0.0;
                        ImageAlpha[i, j] = 1;
                    }
                    else
                    {
                        ImageBrightness[i, j] = 1.0;
                        ImageAlpha[i, j] = 0.0;
                    }
                }
            }
        }

        /// <summary>
        /// Copies a System.Drawing image pixel for pixel at scale 1; brightness comes from
        /// ColorTools.ColorToBrightness in the chosen mode, and alpha is the 8-bit alpha over 255,
        /// so full opacity is exactly 1.
        /// </summary>
        public ImageGreyScale(System.Drawing.Image image, ColorToBrightness colorToBrightness = ColorToBrightness.Luminance_REC709)
        {
            Bitmap img_bitmap = new Bitmap(image);

            initialHeight = img_bitmap.Height;
            LowerLeftPoint = Point3d.Origin;

            ScaleX = 1.0;
            ScaleY = 1.0;

            Width = img_bitmap.Width;
            Height = img_bitmap.Height;
            Bitmap source_bitmap = img_bitmap;
            // Redraws into a new Bitmap of the same size and disposes the intermediate copy; the
            // new bitmap is read by GetPixel and disposed after the loop.
            img_bitmap = new Bitmap(source_bitmap, Width, Height);
            source_bitmap.Dispose();

            ImageBrightness = new double[Width, Height];
            ImageAlpha = new double[Width, Height];
            for (int j = 0; j < Height; j++)
            {
                for (int i = 0; i < Width; i++)
                {
                    Color c = img_bitmap.GetPixel(i, j);

                    double a = c.A / 255.0;

                    ImageBrightness[i, j] = ColorTools.ColorToBrightness(c, colorToBrightness);
                    ImageAlpha[i, j] = a;
                }
            }

            img_bitmap.Dispose();
        }

        /// <summary>
        /// Loads an image file and resamples it to widthToScale columns, keeping the aspect ratio.
        /// </summary>
        public ImageGreyScale(string fileName, int widthToScale)
        {
            Bitmap img_bitmap = new Bitmap(fileName);

            initialHeight = img_bitmap.Height;
            LowerLeftPoint = Point3d.Origin;

            // Scale is derived from the source width.
            ScaleX = widthToScale / (double)img_bitmap.Width;
            ScaleY = ScaleX;

            Width = widthToScale;
            // Height follows the source ratio and is truncated; for example, a 400 x 300 file at
            // widthToScale 200 gives ScaleX 0.5 and Height 150.
            Height = (int)(Width * ((double)img_bitmap.Height / img_bitmap.Width));
            Bitmap source_bitmap = img_bitmap;
            // Resamples the loaded bitmap to Width x Height before reading pixels, then disposes
            // the loaded one.
            img_bitmap = new Bitmap(source_bitmap, Width, Height);
            source_bitmap.Dispose();

            ImageBrightness = new double[Width, Height];
            ImageAlpha = new double[Width, Height];
            for (int j = 0; j < Height; j++)
            {
                for (int i = 0; i < Width; i++)
                {
                    Color c = img_bitmap.GetPixel(i, j);

                    // Channels are divided by 256, so full intensity maps to 255 / 256; the alpha
                    // below uses the same divisor.
                    double R = c.R / 256.0;
                    double G = c.G / 256.0;
                    double B = c.B / 256.0;

                    double a = c.A / 256.0;

                    // Weighted root of the squared channels; pure red gives about sqrt(0.299) *
                    // 255 / 256, roughly 0.545, and white gives 255 / 256 because the three
                    // weights sum to 1.
                    ImageBrightness[i, j] = Math.Sqrt(0.299 * R * R + 0.587 * G * G + 0.114 * B * B);
                    ImageAlpha[i, j] = a;
                }
            }

            img_bitmap.Dispose();
        }

        /// <summary>
        /// Deep copy: both arrays are new, so later edits to either image leave the other
        /// unchanged. sobelX and sobelY are not copied and start null, and initialHeight is set to
        /// Height.
        /// </summary>
        public ImageGreyScale(ImageGreyScale arg_img)
        {

            Width = arg_img.Width;
            Height = arg_img.Height;
            ScaleX = arg_img.ScaleX;
            ScaleY = arg_img.ScaleY;

            initialHeight = Height;
            LowerLeftPoint = arg_img.LowerLeftPoint;

            ImageBrightness = new double[Width, Height];
            ImageAlpha = new double[Width, Height];
            for (int j = 0; j < Height; j++)
            {
                for (int i = 0; i < Width; i++)
                {
                    ImageBrightness[i, j] = arg_img.ImageBrightness[i, j];
                    ImageAlpha[i, j] = arg_img.ImageAlpha[i, j];
                }
            }
        }

        /// <summary>
        /// Signed mean of img1 minus img2 brightness; images of different sizes return 1.0. For
        /// example, pixels (0.8, 0.2) against (0.5, 0.3) give (0.3 - 0.1) / 2 = 0.1, because
        /// opposite differences cancel.
        /// </summary>
        public static double MeanDifference(ImageGreyScale img1, ImageGreyScale img2)
        {
            double diff = 1.0;

            if (img1.Width == img2.Width && img1.Height == img2.Height)
            {
                diff = 0.0;
                for (int j = 0; j < img1.Height; j++)
                {
                    for (int i = 0; i < img1.Width; i++)
                    {
                        diff += img1.ImageBrightness[i, j] - img2.ImageBrightness[i, j];
                    }
                }
                diff /= img1.Height * img1.Width;
            }

            return diff;
        }

        /// <summary>
        /// Sum, not mean, of absolute brightness differences; if the sizes differ it returns img2's
        /// pixel count, which is the largest possible sum when all values lie in [0, 1].
        /// </summary>
        public static double AbsoluteDifference(ImageGreyScale img1, ImageGreyScale img2)
        {
            double diff = img2.Width * img2.Height;

            if (img1.Width == img2.Width && img1.Height == img2.Height)
            {
                diff = 0.0;
                for (int j = 0; j < img1.Height; j++)
                {
                    for (int i = 0; i < img1.Width; i++)
                    {
                        diff += Math.Abs(img1.ImageBrightness[i, j] - img2.ImageBrightness[i, j]);
                    }
                }
            }
            return diff;
        }

        public int GetWidth()
        {
            return Width;
        }

        public int GetHeigth()
        {
            return Height;
        }

        /// <summary>
        /// Length of the step from pt1 to pt2 on a surface whose slopes sx and sy are read from
        /// sobelX and sobelY at pt1's pixel: sqrt(dx^2 (1 + sx^2) + 2 dx dy sx sy + dy^2 (1 +
        /// sy^2)). For example, with sx = 1 and sy = 0, a unit step along X gives sqrt 2 and a unit
        /// step along Y gives 1.
        /// </summary>
        public double Distance(Point3d pt1, Point3d pt2)
        {
            var pix = GetPixel(pt1);

            double dx = pt2.X - pt1.X;
            double dy = pt2.Y - pt1.Y;

            double a = sobelX[pix.I, pix.J] * sobelX[pix.I, pix.J] + 1;
            double b = sobelX[pix.I, pix.J] * sobelY[pix.I, pix.J];
            double c = sobelX[pix.I, pix.J] * sobelY[pix.I, pix.J];
            double d = sobelY[pix.I, pix.J] * sobelY[pix.I, pix.J] + 1;

            double m1 = a * dx * dx + b * dx * dy;
            double m2 = c * dx * dy + d * dy * dy;

            return Math.Sqrt(m1 + m2);
        }

        /// <summary>
        /// Stretches brightness linearly so the darkest pixel becomes 0 and the brightest 1; for
        /// example, with a range of 0.2 to 0.6, a value of 0.4 becomes 0.5.
        /// </summary>
        public void MaximizeContrast()
        {
            // Starting min at 1 and max at 0 finds the true range as long as all values lie in [0,
            // 1].
            double minValue = 1.0;
            double maxValue = 0.0;

            for (int j = 0; j < Height; j++)
            {
                for (int i = 0; i < Width; i++)
                {
                    minValue = Math.Min(minValue, ImageBrightness[i, j]);
                    maxValue = Math.Max(maxValue, ImageBrightness[i, j]);
                }
            }

            for (int j = 0; j < Height; j++)
            {
                for (int i = 0; i < Width; i++)
                {
                    ImageBrightness[i, j] = (ImageBrightness[i, j] - minValue) / (maxValue - minValue);
                }
            }
        }

        /// <summary>
        /// Mirrors brightness about 0.5, so 0 becomes 1 and 0.3 becomes 0.7; alpha is not changed.
        /// </summary>
        public void Invert()
        {
            for (int j = 0; j < Height; j++)
            {
                for (int i = 0; i < Width; i++)
                {
                    ImageBrightness[i, j] = 1 - ImageBrightness[i, j];
                }
            }
        }

        /// <summary>
        /// Gradient magnitude at pixel (i, j). Indices are clamped to [1, Width - 2] and [1, Height
        /// - 2] so the 3x3 window stays inside the arrays, which requires at least 3 pixels in each
        /// direction.
        /// </summary>
        public double CalculateSobel(double radiusBlack, double radiusWhite, int i, int j)
        {
            if (i < 1) { i = 1; }
            if (i > Width - 2) { i = Width - 2; }
            if (j < 1) { j = 1; }
            if (j > Height - 2) { j = Height - 2; }

            double pixelX = 0.0;
            double pixelY = 0.0;
            for (int y = -1; y < 2; y++)
            {
                for (int x = -1; x < 2; x++)
                {
                    double coef = ImageBrightness[i + x, j + y];

                    // Each kernel entry k becomes radiusBlack + (radiusWhite - radiusBlack) * k,
                    // so radiusBlack 0 and radiusWhite 1 give the plain Sobel kernel. With those
                    // values, a window whose left and middle columns are 0 and right column is 1
                    // yields pixelX 4 and pixelY 0.
                    pixelX += (radiusBlack + (radiusWhite - radiusBlack) * gx[y + 1, x + 1]) * coef;
                    pixelY += (radiusBlack + (radiusWhite - radiusBlack) * gy[y + 1, x + 1]) * coef;
                }
            }

            // Multiplies by scale to express the gradient per world unit instead of per pixel.
            pixelX *= ScaleX;
            pixelY *= ScaleY;

            return Math.Sqrt(pixelX * pixelX + pixelY * pixelY);
        }

        /// <summary>
        /// Uses the same clamped window and kernel mapping as CalculateSobel but keeps only the X
        /// response, not multiplied by ScaleX; the result is its absolute value capped at 1.
        /// </summary>
        public double CalculateSobelX(double radiusBlack, double radiusWhite, int i, int j)
        {
            if (i < 1) { i = 1; }
            if (i > Width - 2) { i = Width - 2; }
            if (j < 1) { j = 1; }
            if (j > Height - 2) { j = Height - 2; }

            double pixelX = 0.0;

            for (int y = -1; y < 2; y++)
            {
                for (int x = -1; x < 2; x++)
                {
                    double coef = ImageBrightness[i + x, j + y];

                    pixelX += (radiusBlack + (radiusWhite - radiusBlack) * gx[y + 1, x + 1]) * coef;
                }
            }

            return Math.Min(1.0, Math.Max(Math.Sqrt(pixelX * pixelX), 0.0));
        }

        /// <summary>
        /// Y counterpart of CalculateSobelX: the absolute vertical response, capped at 1 and not
        /// multiplied by ScaleY.
        /// </summary>
        public double CalculateSobelY(double radiusBlack, double radiusWhite, int i, int j)
        {
            if (i < 1) { i = 1; }
            if (i > Width - 2) { i = Width - 2; }
            if (j < 1) { j = 1; }
            if (j > Height - 2) { j = Height - 2; }

            double pixelY = 0.0;

            for (int y = -1; y < 2; y++)
            {
                for (int x = -1; x < 2; x++)
                {
                    double coef = ImageBrightness[i + x, j + y];

                    pixelY += (radiusBlack + (radiusWhite - radiusBlack) * gy[y + 1, x + 1]) * coef;
                }
            }

            return Math.Min(1.0, Math.Max(Math.Sqrt(pixelY * pixelY), 0.0));
        }

        /// <summary>
        /// Returns a random point from one pixel width to the right and one pixel height downward
        /// (lower Y) of the pixel's grid point. It draws from the caller's Random, and
        /// System.Random is not thread-safe, so concurrent callers need separate instances.
        /// </summary>
        public Point3d RandomPointInPixel(int i, int j, Random rnd)
        {
            var pt = GetPoint(i, j);
            var dx = rnd.NextDouble() / ScaleX;
            var dy = rnd.NextDouble() / ScaleY;

            return pt + new Vector3d(dx, -dy, 0);

        }

        /// <summary>
        /// Estimated number of circles needed to cover the opaque area. Each pixel contributes its
        /// world area times its alpha, divided by the area of a circle whose radius is interpolated
        /// by brightness. For example, ScaleX = ScaleY = 2 (pixel area 0.25) and radius 0.5 (circle
        /// area about 0.785) give about 0.318 per opaque pixel.
        /// </summary>
        public double GetNumber(double radiusBlack, double radiusWhite)
        {
            double sum = 0.0;
            double pixelArea = 1 / (ScaleX * ScaleY);

            for (int j = 0; j < Height; j++)
            {
                for (int i = 0; i < Width; i++)
                {

                    var radiusPixel = radiusBlack + ImageBrightness[i, j] * (radiusWhite - radiusBlack);
                    var pixelCircleArea = (radiusPixel * radiusPixel) * Math.PI;
                    sum += (1 / pixelCircleArea) * pixelArea * ImageAlpha[i, j];
                }
            }

            return sum;
        }

        /// <summary>
        /// Candidates come from OverPopulateGradiant with the given seed. Shuffle and
        /// CloudCircles2D then select the circles that are returned, with twice the larger radius
        /// passed both to the cloud's constructor and as the spacing for
        /// AddCirclesNotTouchingOthersCircles.
        /// </summary>
        public List<Circle> PopulateGradiantBlueNoise(double radiusBlack, double radiusWhite, int seed, double division, int maxCirclesPixel)
        {
            var circles = OverPopulateGradiant(radiusBlack, radiusWhite, division, maxCirclesPixel, seed);

            circles.Shuffle();
            CloudCircles2D cls = new CloudCircles2D(Math.Max(radiusWhite, radiusBlack) * 2);
            cls.AddCirclesNotTouchingOthersCircles(circles, Math.Max(radiusWhite, radiusBlack) * 2);

            return cls.GetAllCircles();
        }

        /// <summary>
        /// Returns true when pt_to_test keeps clear of every listed point, with each side using the
        /// radius given by its own pixel's brightness; the loop stops at the first conflict, and an
        /// empty list approves. For example, with radii from 1 to 3, brightness 0.5 against 0 gives
        /// 2 + 1, so any listed point closer than 3 rejects.
        /// </summary>
        public bool TestPoint(List<Point3d> lst_points, Point3d pt_to_test, double radiusBlack, double radiusWhite)
        {
            bool approved = true;
            var pix = GetPixel(pt_to_test);
            var rad = radiusBlack + ((radiusWhite - radiusBlack) * ImageBrightness[pix.I, pix.J]);
            foreach (var ptex in lst_points)
            {
                var pixp = GetPixel(ptex);
                var radp = radiusBlack + ((radiusWhite - radiusBlack) * ImageBrightness[pixp.I, pixp.J]);
                if (ptex.DistanceTo(pt_to_test) < radp + rad)
                {
                    approved = false;
                    break;
                }
            }
            return approved;
        }

        /// <summary>
        /// Scatters candidate circles whose density follows GetNumber's per-pixel estimate. Radii
        /// are divided by division while counting, which raises each pixel's count by division
        /// squared, and are restored to full size on the circles that are returned.
        /// </summary>
        public List<Circle> OverPopulateGradiant(double radiusBlack, double radiusWhite, double division, int MaxPerPixel, int seed)
        {
            ConcurrentBag<Circle> concurrentBag_circles = new ConcurrentBag<Circle>();
            Random random = new Random(seed);

            double pixelArea = 1 / (ScaleX * ScaleY);
            double rad1 = radiusBlack / division;
            double rad2 = radiusWhite / division - radiusBlack / division;
            // One Random per row is seeded in order from the master before the parallel loop, so
            // the set of circles depends only on seed and image, not on thread timing; the order
            // of the returned list still comes from ConcurrentBag.
            Random[] tab_randoms = new Random[Height];
            for (int j = 0; j < Height; j++)
            {
                tab_randoms[j] = new Random(random.Next());
            }
            Parallel.For(0, Height, j =>
            {
                for (int i = 0; i < Width; i++)
                {

                    // nb is this pixel's expected circle count at the reduced radius, and zero
                    // alpha gives 0.
                    var radiusPixel = rad1 + ImageBrightness[i, j] * rad2;
                    var pixelCircleArea = (radiusPixel * radiusPixel) * Math.PI;
                    var nb = (1 / pixelCircleArea) * pixelArea * ImageAlpha[i, j];

                    var dice = tab_randoms[j].NextDouble();
                    // A pixel that fires yields at least one and at most MaxPerPixel circles. For
                    // example, nb 0.3 fires 30% of the time with one circle, while nb 4.7 always
                    // fires because NextDouble is below 1, giving 4 circles when MaxPerPixel is at
                    // least 4.
                    int nb_circles = Math.Min(MaxPerPixel, Math.Max(1, (int)(nb)));
                    if (dice < nb && nb > 0.0)
                    {
                        for (int o = 0; o < nb_circles; o++)
                        {
                            // Multiplying by division gives back a radius between radiusBlack and
                            // radiusWhite.
                            concurrentBag_circles.Add(new Circle(RandomPointInPixel(i, j, tab_randoms[j]), radiusPixel * division));
                        }
                    }
                }
            });
            return concurrentBag_circles.ToList();
        }

        #region Public Methods

        /// <summary>
        /// Opaque world area, with each pixel weighted by its alpha; for example, 100 fully opaque
        /// pixels at scale 2 cover 25 square units.
        /// </summary>
        public double GetArea()
        {
            double sum = 0.0;
            double pixelArea = 1 / (ScaleX * ScaleY);

            for (int j = 0; j < Height; j++)
            {
                for (int i = 0; i < Width; i++)
                {
                    sum += pixelArea * ImageAlpha[i, j];
                }
            }
            return sum;
        }

        /// <summary>
        /// Fractional inverse of GetPoint without truncation, clamped to [0, Width - 1] and [0,
        /// Height - 1]. For example, with ScaleX = ScaleY = 2, the origin as lower-left point and
        /// Height 10, the point (3.2, 1.1) maps to (6.4, 6.8).
        /// </summary>
        public Point2d GetPixelAsPoint2d(Point3d pt)
        {
            double px = (pt.X - LowerLeftPoint.X) * ScaleX;
            double py = (pt.Y - LowerLeftPoint.Y) * ScaleY;

            double i = px;
            double j = Height - 1.0 - py;

            i = Math.Min(Width - 1.0, Math.Max(0.0, i));
            j = Math.Min(Height - 1.0, Math.Max(0.0, j));

            return new Point2d(i, j);
        }

        /// <summary>
        /// Same fractional, clamped mapping as GetPixelAsPoint2d, returned with Z set to 0 for the
        /// Point3d line overloads.
        /// </summary>
        public Point3d GetPixelAsPoint3d(Point3d pt)
        {
            double px = (pt.X - LowerLeftPoint.X) * ScaleX;
            double py = (pt.Y - LowerLeftPoint.Y) * ScaleY;

            double i = px;
            double j = Height - 1.0 - py;

            i = Math.Min(Width - 1.0, Math.Max(0.0, i));
            j = Math.Min(Height - 1.0, Math.Max(0.0, j));

            return new Point3d(i, j, 0);
        }

        /// <summary>
        /// Integer pixel under a world point: X is truncated, the row is Height - 1 minus the
        /// truncated Y, and both are clamped, so points off the image snap to an edge pixel. In the
        /// example above, (3.2, 1.1) gives column 6 and row 7.
        /// </summary>
        public IndexPair GetPixel(Point3d pt)
        {
            double px = (pt.X - LowerLeftPoint.X) * ScaleX;
            double py = (pt.Y - LowerLeftPoint.Y) * ScaleY;

            int i = (int)px;
            int j = Height - 1 - (int)py;

            i = Math.Min(Width - 1, Math.Max(0, i));
            j = Math.Min(Height - 1, Math.Max(0, j));

            return new IndexPair(i, j);
        }

        /// <summary>
        /// World point of pixel (i, j); in the same example, (6, 7) returns (3, 1).
        /// </summary>
        public Point3d GetPoint(int i, int j)
        {
            double dx = LowerLeftPoint.X + i / ScaleX;
            double dy = LowerLeftPoint.Y + (Height - 1 - j) / ScaleY;

            return new Point3d(dx, dy, 0);
        }

        /// <summary>
        /// Appends to the caller's list without clearing it; each pin is mapped and clamped by
        /// GetPixelAsPoint2d.
        /// </summary>
        public void GetPinPointsInImageCoordinate(List<Point3d> pinsPoints, ref List<Point2d> pinsPointsInResizedMinImage)
        {
            foreach (var pin in pinsPoints)
            {
                pinsPointsInResizedMinImage.Add(GetPixelAsPoint2d(pin));
            }

        }

        /// <summary>
        /// Point3d variant that appends GetPixelAsPoint3d results, also without clearing the list.
        /// </summary>
        public void GetPinPointsInImageCoordinate(List<Point3d> pinsPoints, ref List<Point3d> pinsPointsInResizedMinImage)
        {
            foreach (var pin in pinsPoints)
            {
                pinsPointsInResizedMinImage.Add(GetPixelAsPoint3d(pin));
            }

        }
        public void Save(string fileName)
        {
            ToImage().Save(fileName);
        }

        /// <summary>
        /// Renders to a new Bitmap of the same size, with grey taken from brightness and alpha from
        /// ImageAlpha. Both are clamped to [0, 1] and scaled to 0..255 by truncation, so 0.999
        /// gives 254.
        /// </summary>
        public System.Drawing.Image ToImage()
        {
            Bitmap img_bitmap = new Bitmap(Width, Height);

            using (Graphics gfx = Graphics.FromImage(img_bitmap))
            {
                gfx.Clear(Color.White);
            }

            for (int j = 0; j < img_bitmap.Height; j++)
            {
                for (int i = 0; i < img_bitmap.Width; i++)
                {
                    double a = Math.Max(0.0, Math.Min(ImageAlpha[i, j], 1.0));
                    double b = Math.Max(0.0, Math.Min(ImageBrightness[i, j], 1.0));

                    int aInt = (int)(a * 255.0);
                    int bInt = (int)(b * 255.0);
                    img_bitmap.SetPixel(i, j, Color.FromArgb(aInt, bInt, bInt, bInt));
                }
            }

            return img_bitmap;
        }

        /// <summary>
        /// Grid mesh with one vertex per pixel at GetPoint, colored with the same encoding as
        /// ToImage.
        /// </summary>
        public Mesh GetMesh()
        {
            Mesh mesh = new Mesh();
            for (int j = 0; j < Height; j++)
            {
                for (int i = 0; i < Width; i++)
                {
                    // The vertex index is i + j * Width because j is the outer loop; the faces
                    // below rely on this numbering.
                    mesh.Vertices.Add(GetPoint(i, j));

                    double a = Math.Max(0.0, Math.Min(ImageAlpha[i, j], 1.0));
                    double b = Math.Max(0.0, Math.Min(ImageBrightness[i, j], 1.0));

                    int aInt = (int)(a * 255.0);
                    int bInt = (int)(b * 255.0);
                    mesh.VertexColors.Add(Color.FromArgb(aInt, bInt, bInt, bInt));
                }
            }

            for (int j = 0; j < Height - 1; j++)
            {
                for (int i = 0; i < Width - 1; i++)
                {
                    // Quad corners run (i, j), (i + 1, j), (i + 1, j + 1), (i, j + 1). Larger j is
                    // lower in world Y, so this goes right and then down, clockwise when seen from
                    // +Z. A W x H image gives (W - 1) * (H - 1) faces.
                    mesh.Faces.AddFace(
                        new MeshFace(
                            i + j * Width,
                            (i + 1) + j * Width,
                            (i + 1) + (j + 1) * Width,
                            (i + 0) + (j + 1) * Width));
                }
            }
            mesh.RebuildNormals();

            return mesh;
        }

        /// <summary>
        /// Height field in which each pixel's vertex is lifted by sobelX[i, j] along Z; faces are
        /// numbered as in GetMesh.
        /// </summary>
        public Mesh GetMeshSobelX()
        {
            Mesh mesh = new Mesh();
            for (int j = 0; j < Height; j++)
            {
                for (int i = 0; i < Width; i++)
                {
                    var pt = GetPoint(i, j) + Vector3d.ZAxis * sobelX[i, j];
                    mesh.Vertices.Add(pt);
                }
            }

            for (int j = 0; j < Height - 1; j++)
            {
                for (int i = 0; i < Width - 1; i++)
                {
                    mesh.Faces.AddFace(
                        new MeshFace(
                            i + j * Width,
                            (i + 1) + j * Width,
                            (i + 1) + (j + 1) * Width,
                            (i + 0) + (j + 1) * Width));
                }
            }
            mesh.RebuildNormals();

            return mesh;
        }

        /// <summary>
        /// Height field lifted by sobelY[i, j], with the same vertex and face numbering as
        /// GetMeshSobelX.
        /// </summary>
        public Mesh GetMeshSobelY()
        {
            Mesh mesh = new Mesh();
            for (int j = 0; j < Height; j++)
            {
                for (int i = 0; i < Width; i++)
                {
                    var pt = GetPoint(i, j) + Vector3d.ZAxis * sobelY[i, j];
                    mesh.Vertices.Add(pt);
                }
            }

            for (int j = 0; j < Height - 1; j++)
            {
                for (int i = 0; i < Width - 1; i++)
                {
                    mesh.Faces.AddFace(
                        new MeshFace(
                            i + j * Width,
                            (i + 1) + j * Width,
                            (i + 1) + (j + 1) * Width,
                            (i + 0) + (j + 1) * Width));
                }
            }
            mesh.RebuildNormals();

            return mesh;
        }

        /// <summary>
        /// Same topology and colors as GetMesh but in pixel units, with x = i and y = Height - 1 -
        /// j, ignoring LowerLeftPoint and both scales.
        /// </summary>
        public Mesh GetMeshPixelSize()
        {
            Mesh mesh = new Mesh();
            for (int j = 0; j < Height; j++)
            {
                for (int i = 0; i < Width; i++)
                {
                    double x = i;
                    double y = Height - 1 - j;
                    mesh.Vertices.Add(new Point3d(x, y, 0));

                    double a = Math.Max(0.0, Math.Min(ImageAlpha[i, j], 1.0));
                    double b = Math.Max(0.0, Math.Min(ImageBrightness[i, j], 1.0));

                    int aInt = (int)(a * 255.0);
                    int bInt = (int)(b * 255.0);
                    mesh.VertexColors.Add(Color.FromArgb(aInt, bInt, bInt, bInt));
                }
            }

            for (int j = 0; j < Height - 1; j++)
            {
                for (int i = 0; i < Width - 1; i++)
                {
                    mesh.Faces.AddFace(
                        new MeshFace(
                            i + j * Width,
                            (i + 1) + j * Width,
                            (i + 1) + (j + 1) * Width,
                            (i + 0) + (j + 1) * Width));
                }
            }
            mesh.RebuildNormals();

            return mesh;
        }

        /// <summary>
        /// Floors rather than truncates, so Ipart(-0.5) is -1.
        /// </summary>
        public double Ipart(double x)
        {
            return Math.Floor(x);
        }

        /// <summary>
        /// Rounds halves upward: 2.5 gives 3 and -1.5 gives -1.
        /// </summary>
        public double Round(double x)
        {
            return Ipart(x + 0.5);
        }

        /// <summary>
        /// Fractional part in [0, 1) measured from the floor, so Fpart(-0.25) is 0.75.
        /// </summary>
        public double Fpart(double x)
        {
            return x - (double)Math.Floor(x);
        }

        /// <summary>
        /// Complement of Fpart; together they split coverage between two neighbouring pixels, so a
        /// y of 4.3 gives 0.7 to pixel 4 and 0.3 to pixel 5.
        /// </summary>
        public double Rfpart(double x)
        {
            return 1.0 - Fpart(x);
        }

        /// <summary>
        /// Blends brightness toward 1 by the weight c * alpha; for example, brightness 0.2 with c
        /// 0.5 and alpha 0.4 gives 0.2 * 0.8 + 0.2 = 0.36. Coordinates outside the image are
        /// ignored, so lines may run past the edges.
        /// </summary>
        public void Plot(int x, int y, double c, double alpha)
        {
            if (x >= 0 && x < Width && y >= 0 && y < Height)
            {
                ImageBrightness[x, y] = (ImageBrightness[x, y] * (1.0 - c * alpha)) + c * alpha;
            }
            return;
        }

        /// <summary>
        /// Returns the brightness increase Plot would make with the same arguments, w * (1 - b)
        /// where w = c * alpha; in the example above that is 0.2 * 0.8 = 0.16. The image is not
        /// modified.
        /// </summary>
        public double PixelChange(int x, int y, double c, double alpha)
        {
            double change = 0.0;

            if (x >= 0 && x < Width && y >= 0 && y < Height)
            {
                change = alpha * c * (1.0 - ImageBrightness[x, y]);
            }
            return change;
        }

        /// <summary>
        /// Converts both ends to clamped fractional pixel coordinates, so an end beyond the image
        /// is moved onto its border before drawing.
        /// </summary>
        public void DrawLine(Point3d p0, Point3d p1, double alpha)
        {
            var p0Pix = GetPixelAsPoint3d(p0);
            var p1Pix = GetPixelAsPoint3d(p1);

            DrawLine(p0Pix.X, p0Pix.Y, p1Pix.X, p1Pix.Y, alpha);
        }

        /// <summary>
        /// Antialiased line in pixel coordinates, where x is the column and y the row. Stepping
        /// along the longer axis, each column shares coverage between the two pixels straddling the
        /// ideal line according to the fractional part, and each Plot brightens toward 1.
        /// </summary>
        public void DrawLine(double x0, double y0, double x1, double y1, double alpha)
        {
            // For a steep line the axes are swapped so the loop steps along the longer extent and
            // gradient stays within [-1, 1]; the plot calls swap them back.
            bool steep = (Math.Abs(y1 - y0) > Math.Abs(x1 - x0));
            if (steep)
            {
                double temp = x0;
                x0 = y0;
                y0 = temp;

                temp = x1;
                x1 = y1;
                y1 = temp;
            }
            // Orders the ends so the loop runs with increasing x.
            if (x0 > x1)
            {
                double temp = x0;
                x0 = x1;
                x1 = temp;

                temp = y0;
                y0 = y1;
                y1 = temp;
            }

            double dx = x1 - x0;
            double dy = y1 - y0;
            double gradient = dy / dx;
            // After the swaps dx is at least |dy|, so dx is 0 only when both ends coincide, and
            // gradient 1 then replaces the 0 / 0 result.
            if (dx == 0.0)
            {
                gradient = 1.0;
            }


            // Handle first endpoint
            double xend = Round(x0);
            // The endpoint column is x0 rounded, with y moved along the line to that column, and
            // xgap is the share of the column the segment covers. For example, x0 2.3, y0 4.6 and
            // gradient 0.5 give xend 2, yend 4.45 and xgap 0.2, so pixel (2, 4) gets 0.11 and
            // pixel (2, 5) gets 0.09.
            double yend = y0 + gradient * (xend - x0);
            double xgap = Rfpart(x0 + 0.5);
            double xpxl1 = xend;  //this will be used in the main loop
            double ypxl1 = Ipart(yend);
            if (steep)
            {
                Plot((int)ypxl1, (int)xpxl1, Rfpart(yend) * xgap, alpha);
                Plot((int)ypxl1 + 1, (int)xpxl1, Fpart(yend) * xgap, alpha);
            }
            else
            {
                Plot((int)xpxl1, (int)ypxl1, Rfpart(yend) * xgap, alpha);
                Plot((int)xpxl1, (int)ypxl1 + 1, Fpart(yend) * xgap, alpha);
            }

            double intery = yend + gradient; // first y-intersection for the main loop

            // handle second endpoint
            xend = Round(x1);
            yend = y1 + gradient * (xend - x1);
            // At the far end the covered share is Fpart(x1 + 0.5), mirroring the first end; for
            // example, x1 7.3 gives 0.8.
            xgap = (Fpart(x1 + 0.5));
            double xpxl2 = xend; //this will be used in the main loop
            double ypxl2 = Ipart(yend);
            if (steep)
            {
                Plot((int)ypxl2, (int)xpxl2, Rfpart(yend) * xgap, alpha);
                Plot((int)ypxl2 + 1, (int)xpxl2, Fpart(yend) * xgap, alpha);
            }
            else
            {
                Plot((int)xpxl2, (int)ypxl2, Rfpart(yend) * xgap, alpha);
                Plot((int)xpxl2, (int)ypxl2 + 1, Fpart(yend) * xgap, alpha);
            }

            // main loop
            if (steep)
            {
                // Covers the columns strictly between the two endpoint columns, with intery
                // tracking the line's y in each one, and the loop is skipped when those columns
                // are adjacent or equal. In the steep case the plot arguments are swapped back
                // into (column, row).
                for (int x = (int)xpxl1 + 1; x <= (int)xpxl2 - 1; x++)
                {
                    Plot((int)Ipart(intery), x, Rfpart(intery), alpha);
                    Plot((int)Ipart(intery) + 1, x, Fpart(intery), alpha);
                    intery += gradient;
                }
            }
            else
            {
                for (int x = (int)xpxl1 + 1; x <= (int)xpxl2 - 1; x++)
                {
                    Plot(x, (int)Ipart(intery), Rfpart(intery), alpha);
                    Plot(x, (int)Ipart(intery) + 1, Fpart(intery), alpha);
                    intery += gradient;
                }
            }
        }

        /// <summary>
        /// Maps both ends the same way as DrawLine(Point3d) before pricing the line.
        /// </summary>
        public double CalculateLinePixelSum(Point3d p0, Point3d p1, double alpha)
        {
            var p0Pix = GetPixelAsPoint3d(p0);
            var p1Pix = GetPixelAsPoint3d(p1);

            return CalculateLinePixelSum(p0Pix.X, p0Pix.Y, p1Pix.X, p1Pix.Y, alpha);
        }

        /// <summary>
        /// Walks the same pixels with the same weights as DrawLine but sums PixelChange, leaving
        /// brightness untouched. The total equals what DrawLine would add only when no pixel is
        /// visited twice, because every term uses the current, unblended brightness.
        /// </summary>
        public double CalculateLinePixelSum(double x0Pixel, double y0Pixel, double x1Pixel, double y1Pixel, double alpha)
        {
            double retour = 0.0;
            bool steep = (Math.Abs(y1Pixel - y0Pixel) > Math.Abs(x1Pixel - x0Pixel));
            if (steep)
            {
                double temp = x0Pixel;
                x0Pixel = y0Pixel;
                y0Pixel = temp;

                temp = x1Pixel;
                x1Pixel = y1Pixel;
                y1Pixel = temp;
            }
            if (x0Pixel > x1Pixel)
            {
                double temp = x0Pixel;
                x0Pixel = x1Pixel;
                x1Pixel = temp;

                temp = y0Pixel;
                y0Pixel = y1Pixel;
                y1Pixel = temp;
            }

            double dx = x1Pixel - x0Pixel;
            double dy = y1Pixel - y0Pixel;
            double gradient = dy / dx;
            if (dx == 0.0)
            {
                gradient = 1.0;
            }


            // Handle first endpoint
            double xend = Round(x0Pixel);
            double yend = y0Pixel + gradient * (xend - x0Pixel);
            // Endpoint and loop handling mirror DrawLine step for step, so a change to one routine
            // must be made to the other for the cost to keep matching the drawing.
            double xgap = Rfpart(x0Pixel + 0.5);
            double xpxl1 = xend;  //this will be used in the main loop
            double ypxl1 = Ipart(yend);
            if (steep)
            {
                retour += PixelChange((int)ypxl1, (int)xpxl1, Rfpart(yend) * xgap, alpha);
                retour += PixelChange((int)ypxl1 + 1, (int)xpxl1, Fpart(yend) * xgap, alpha);
            }
            else
            {
                retour += PixelChange((int)xpxl1, (int)ypxl1, Rfpart(yend) * xgap, alpha);
                retour += PixelChange((int)xpxl1, (int)ypxl1 + 1, Fpart(yend) * xgap, alpha);
            }

            double intery = yend + gradient; // first y-intersection for the main loop

            // handle second endpoint
            xend = Round(x1Pixel);
            yend = y1Pixel + gradient * (xend - x1Pixel);
            xgap = (Fpart(x1Pixel + 0.5));
            double xpxl2 = xend; //this will be used in the main loop
            double ypxl2 = Ipart(yend);
            if (steep)
            {
                retour += PixelChange((int)ypxl2, (int)xpxl2, Rfpart(yend) * xgap, alpha);
                retour += PixelChange((int)ypxl2 + 1, (int)xpxl2, Fpart(yend) * xgap, alpha);
            }
            else
            {
                retour += PixelChange((int)xpxl2, (int)ypxl2, Rfpart(yend) * xgap, alpha);
                retour += PixelChange((int)xpxl2, (int)ypxl2 + 1, Fpart(yend) * xgap, alpha);
            }

            // main loop
            if (steep)
            {
                for (int x = (int)xpxl1 + 1; x <= (int)xpxl2 - 1; x++)
                {
                    retour += PixelChange((int)Ipart(intery), x, Rfpart(intery), alpha);
                    retour += PixelChange((int)Ipart(intery) + 1, x, Fpart(intery), alpha);
                    intery += gradient;
                }
            }
            else
            {
                for (int x = (int)xpxl1 + 1; x <= (int)xpxl2 - 1; x++)
                {
                    retour += PixelChange(x, (int)Ipart(intery), Rfpart(intery), alpha);
                    retour += PixelChange(x, (int)Ipart(intery) + 1, Fpart(intery), alpha);
                    intery += gradient;
                }
            }

            return retour;
        }

        #endregion

    }
}
