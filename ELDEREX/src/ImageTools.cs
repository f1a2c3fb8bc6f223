using System;
using System.Drawing;
using System.Collections.Generic;
using Rhino.Geometry;

namespace ELDEREX
{
    public static class ImageTools
    {
        /// <summary>
        /// Returns null for a null or empty list, for curves with no valid bounding box, or for any
        /// exception. Otherwise the caller owns the returned bitmap.
        /// </summary>
        public static Image CreateSilhouetteImage(List<Curve> curves, Color backgroundColor, Color fillColor, Color closedCurveColor, Color openCurveColor, int width = 800, int height = 800, int margin = 50, int pixelWidth = 1)
        {
            try
            {
                if (curves == null || curves.Count == 0) return null;

                double tol = 0.5; // Default tolerance

                using (Bitmap bmp = new Bitmap(width, height))
                {
                    using (Graphics gfx = Graphics.FromImage(bmp))
                    {
                        gfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        gfx.Clear(backgroundColor);
                        BoundingBox bbox = BoundingBox.Unset;

                        foreach (var curve in curves)
                        {
                            if (curve != null)
                            {
                                BoundingBox bb = curve.GetBoundingBox(true);
                                bbox.Union(bb);
                            }
                        }

                        if (!bbox.IsValid) return null;

                        // Tolerance is half a pixel in model units. For example, a diagonal of 100
                        // at width 800 gives 0.0625.
                        tol = 0.5 * (bbox.Diagonal.Length / width);

                        double wdt = bbox.Max.X - bbox.Min.X;
                        double hgt = bbox.Max.Y - bbox.Min.Y;
                        // One uniform scale fits both axes inside the margins, so the aspect ratio
                        // is preserved. For example, 200 by 100 model units in 800 by 800 with
                        // margin 50 gives min(3.5, 7) = 3.5. A zero-width or zero-height box
                        // divides by zero here.
                        double sc = Math.Min((width - margin * 2) / wdt, (height - margin * 2) / hgt);
                        float tx = (float)((width - wdt * sc) / 2 - bbox.Min.X * sc);
                        // ty is based on Max.Y because image rows grow downward. The expression in
                        // the point mapping reduces to ty - y*sc, which flips Y.
                        float ty = (float)((height - hgt * sc) / 2 + bbox.Max.Y * sc);

                        using (Pen closedPen = new Pen(closedCurveColor, pixelWidth))
                        using (Pen openPen = new Pen(openCurveColor, pixelWidth))
                        using (SolidBrush fillBrush = new SolidBrush(fillColor))
                        {
                            System.Drawing.Drawing2D.GraphicsPath combinedPath = new System.Drawing.Drawing2D.GraphicsPath();
                            // Alternate fill makes a closed curve nested inside another become a
                            // hole.
                            combinedPath.FillMode = System.Drawing.Drawing2D.FillMode.Alternate;

                            // Disposing this alias disposes combinedPath.
                            using (System.Drawing.Drawing2D.GraphicsPath path = combinedPath)
                            {
                                foreach (var crv in curves)
                                {
                                    if (crv != null && crv.IsClosed)
                                    {
                                        PolylineCurve plc = crv.ToPolyline(tol, tol, 0, 0);
                                        if (plc != null)
                                        {
                                            Polyline p = plc.ToPolyline();
                                            if (p != null && p.Count >= 3)
                                            {
                                                PointF[] pts = new PointF[p.Count];
                                                for (int i = 0; i < p.Count; i++)
                                                {
                                                    Point3d pt = p[i];
                                                    pts[i] = new PointF((float)(pt.X * sc + tx), (float)(height - (pt.Y * sc + (height - ty))));
                                                }
                                                path.AddPolygon(pts);
                                            }
                                        }
                                    }
                                }
                                // The fill is drawn before the outlines so the outlines stay on
                                // top of it.
                                gfx.FillPath(fillBrush, path);
                            }

                            foreach (var crv in curves)
                            {
                                if (crv != null)
                                {
                                    Polyline polyline = crv.ToPolyline(tol, tol, 0, 0)?.ToPolyline();

                                    if (polyline != null)
                                    {
                                        // A closed polygon needs three points and an open line
                                        // needs two. Fewer points would make the GDI+ draw calls
                                        // throw.
                                        int minPts = crv.IsClosed ? 3 : 2;

                                        if (polyline.Count >= minPts)
                                        {
                                            PointF[] pts = new PointF[polyline.Count];
                                            for (int i = 0; i < polyline.Count; i++)
                                            {
                                                Point3d pt = polyline[i];
                                                pts[i] = new PointF((float)(pt.X * sc + tx), (float)(height - (pt.Y * sc + (height - ty))));
                                            }

                                            if (crv.IsClosed)
                                            {
                                                gfx.DrawPolygon(closedPen, pts);
                                            }
                                            else
                                            {
                                                gfx.DrawLines(openPen, pts);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Copies the bitmap because bmp is disposed when its using block ends.
                        return new Bitmap(bmp);
                    }
                }
            }
            catch (System.Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Alpha is ignored. An empty bitmap divides by zero in the averaging.
        /// </summary>
        public static Color AverageColorFromBitmap(Bitmap bm)
        {
            // In Format32bppArgb each pixel sits in memory as B, G, R, A. So t[0] is blue and t[2]
            // is red, which the return swaps back.
            System.Drawing.Imaging.BitmapData d = bm.LockBits(new Rectangle(0, 0, bm.Width, bm.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            int s = d.Stride;
            IntPtr sc = d.Scan0;
            long[] t = new long[3];
            int w = bm.Width, h = bm.Height;

            unsafe
            {
                byte* p = (byte*)(void*)sc;

                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                        for (int i = 0; i < 3; i++)
                        {
                            // Uses Stride rather than width*4 because rows may be padded.
                            int os = (y * s) + (x * 4) + i;
                            t[i] += p[os];
                        }
            }

            bm.UnlockBits(d);

            int rC = (int)(t[0] / (w * h));
            int gC = (int)(t[1] / (w * h));
            int bC = (int)(t[2] / (w * h));

            // The arguments are reversed to undo the BGR memory order.
            return Color.FromArgb(bC, gC, rC);
        }



        /// <summary>
        /// Resize the image to the specified ratio.
        /// </summary>
        /// <param name="imgToResize">The image to be resized</param>
        /// <param name="ratio">The scaling ratio (1.0f for original size)</param>
        /// <returns>The resized image</returns>
        public static Image ResizeImage(Image imgToResize, float ratio)
        {
            //Get the image current width  
            int sourceWidth = imgToResize.Width;
            //Get the image current height  
            int sourceHeight = imgToResize.Height;

            // Ensure ratio is not too small to prevent invalid dimensions
            ratio = Math.Max(0.01f, ratio);

            //Calculate  width with new desired size based on ratio
            int newWidth = (int)(sourceWidth * ratio);
            //Calculate height with new desired size based on ratio
            int newHeight = (int)(sourceHeight * ratio);

            //New Width and Height  
            Bitmap newImage = new Bitmap(newWidth, newHeight);
            Graphics g = Graphics.FromImage(newImage);

            // Maintain high quality during resize
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            //Draw image with new width and height  
            g.DrawImage(imgToResize, 0, 0, newWidth, newHeight);
            g.Dispose();

            return newImage;
        }

        /// <summary>
        /// Resize the image to fit within the specified dimensions while maintaining aspect ratio.
        /// Only resizes if the image is larger than the max dimensions (unless upscale is true).
        /// </summary>
        /// <param name="image">The image to resize</param>
        /// <param name="maxWidth">Maximum width of the resized image</param>
        /// <param name="maxHeight">Maximum height of the resized image</param>
        /// <param name="upscale">Whether to upscale if the image is smaller than the max dimensions</param>
        /// <returns>The resized image</returns>
        public static Image ResizeImage(Image image, int maxWidth, int maxHeight, bool upscale)
        {
            // Takes the smaller axis ratio so the result fits both limits. For example, 1000 by
            // 500 into 200 by 200 gives 0.2 and a 200 by 100 result.
            double ratioX = (double)maxWidth / image.Width;
            double ratioY = (double)maxHeight / image.Height;
            double ratio = Math.Min(ratioX, ratioY);

            // Don't resize smaller images if upscale is false
            if (ratio > 1 && !upscale)
                ratio = 1;

            int newWidth = (int)(image.Width * ratio);
            int newHeight = (int)(image.Height * ratio);

            Bitmap newImage = new Bitmap(newWidth, newHeight);
            Graphics g = Graphics.FromImage(newImage);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.DrawImage(image, 0, 0, newWidth, newHeight);
            g.Dispose();

            return newImage;
        }

        /// <summary>
        /// Resize the image to the specified ratio.
        /// </summary>
        /// <param name="imgToResize">The image to be resized</param>
        /// <param name="ratioWidth">The width scaling ratio (1.0f for original size)</param>
        /// <param name="ratioHeight">The height scaling ratio (1.0f for original size)</param>
        /// <returns>The resized image</returns>
        public static Image ResizeImage(Image imgToResize, float ratioWidth, float ratioHeight)
        {
            //Get the image current width  
            int sourceWidth = imgToResize.Width;
            //Get the image current height  
            int sourceHeight = imgToResize.Height;

            // Ensure ratios are not too small to prevent invalid dimensions
            ratioWidth = Math.Max(0.01f, ratioWidth);
            ratioHeight = Math.Max(0.01f, ratioHeight);

            //Calculate  width with new desired size based on ratio
            int newWidth = (int)(sourceWidth * ratioWidth);
            //Calculate height with new desired size based on ratio
            int newHeight = (int)(sourceHeight * ratioHeight);

            //New Width and Height  
            Bitmap newImage = new Bitmap(newWidth, newHeight);
            Graphics g = Graphics.FromImage(newImage);

            // Maintain high quality during resize
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            //Draw image with new width and height  
            g.DrawImage(imgToResize, 0, 0, newWidth, newHeight);
            g.Dispose();

            return newImage;
        }


        /// <summary>
        /// Resize the image to the specified width and height.
        /// </summary>
        /// <param name="imgToResize">The image to be resized</param>
        /// <param name="size">The target size for the resized image</param>
        /// <returns>The resized image</returns>
        public static Image ResizeImage(Image imgToResize, Size size)
        {
            //Get the image current width  
            int sourceWidth = imgToResize.Width;
            //Get the image current height  
            int sourceHeight = imgToResize.Height;

            float nPercent = 0;
            float nPercentW = 0;
            float nPercentH = 0;

            //Calulate  width with new desired size  
            nPercentW = ((float)size.Width / sourceWidth);
            //Calculate height with new desired size  
            nPercentH = ((float)size.Height / sourceHeight);
            // Takes the smaller ratio so the image fits inside the size with its aspect ratio
            // kept. The result can be smaller than the size on one axis.
            if (nPercentH < nPercentW)
            {
                nPercent = nPercentH;
            }
            else
            {
                nPercent = nPercentW;
            }

            //New Width and Height  
            int destWidth = (int)(sourceWidth * nPercent);
            int destHeight = (int)(sourceHeight * nPercent);

            Bitmap newImage = new Bitmap(destWidth, destHeight);
            Graphics g = Graphics.FromImage(newImage);

            // Maintain high quality during resize
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            //Draw image with new width and height  
            g.DrawImage(imgToResize, 0, 0, destWidth, destHeight);
            g.Dispose();

            return newImage;
        }

        /// <summary>
        /// Crops an image into smaller tiles of specified dimensions while preserving original quality
        /// </summary>
        /// <param name="originalImage">The source image to be cropped</param>
        /// <param name="tileWidth">Width of each output tile</param>
        /// <param name="tileHeight">Height of each output tile</param>
        /// <returns>List of cropped image tiles</returns>
        public static List<Image> CropImageBad(Image originalImage, int tileWidth, int tileHeight)
        {
            List<Image> imgs = new List<Image>();
            Bitmap source = new Bitmap(originalImage);

            // Calculate the number of output images along the image axis
            int imagesAlongImageAxis = (int)(Math.Ceiling((double)originalImage.Width / tileWidth));
            int totalImages = (int)(Math.Ceiling((double)originalImage.Height / tileHeight));

            for (int i = 0; i < totalImages; ++i)
            {
                for (int j = imagesAlongImageAxis - 1; j >= 0; --j)
                {
                    // Calculate the crop dimensions
                    int startX = j * tileWidth;
                    int startY = i * tileHeight;

                    // Calculate the crop size, ensuring it doesn't exceed the image boundaries
                    int cropWidth = Math.Min(tileWidth, originalImage.Width - startX);
                    int cropHeight = Math.Min(tileHeight, originalImage.Height - startY);

                    Rectangle cropRect = new Rectangle(startX, startY, cropWidth, cropHeight);
                    imgs.Add(source.Clone(cropRect, source.PixelFormat));
                }
            }

            return imgs;
        }

        /// <summary>
        /// Tiles are added row by row, left to right. Edge tiles are narrower or shorter when the
        /// image size is not a multiple of the tile size.
        /// </summary>
        public static List<Image> CropImage(Image originalImage, int tileWidth, int tileHeight)
        {
            if (originalImage == null)
                throw new ArgumentNullException(nameof(originalImage));
            if (tileWidth <= 0)
                throw new ArgumentException("tileWidth must be positive");
            if (tileHeight <= 0)
                throw new ArgumentException("tileHeight must be positive");

            var imgs = new List<Image>();
            // Each tile is a separate bitmap drawn from source, so source can be disposed after
            // cropping.
            using (Bitmap source = new Bitmap(originalImage))
            {
                int imagesAlongImageAxis = (int)Math.Ceiling((double)originalImage.Width / tileWidth);
                int totalImages = (int)Math.Ceiling((double)originalImage.Height / tileHeight);

                for (int i = 0; i < totalImages; ++i)
                {
                    for (int j = 0; j < imagesAlongImageAxis; ++j)
                    {
                        int startX = j * tileWidth;
                        int startY = i * tileHeight;

                        // Ensure the crop rectangle doesn’t exceed the source image
                        int cropWidth = Math.Min(tileWidth, originalImage.Width - startX);
                        int cropHeight = Math.Min(tileHeight, originalImage.Height - startY);

                        Rectangle cropRect = new Rectangle(startX, startY, cropWidth, cropHeight);
                        // Clone just this region into its own new Bitmap
                        Image clone = CloneImagePortion(source, cropRect);
                        imgs.Add(clone);
                    }
                }
            }
            return imgs;
        }

        /// <summary>
        /// The new bitmap keeps the source pixel format. The caller owns it.
        /// </summary>
        public static Image CloneImagePortion(Bitmap source, Rectangle cropRect)
        {
            // Create a brand-new Bitmap the size of cropRect
            var cloned = new Bitmap(cropRect.Width, cropRect.Height, source.PixelFormat);
            using (var g = Graphics.FromImage(cloned))
            {
                // Draw only the cropped region into the new Bitmap
                g.DrawImage(
                    source,
                    new Rectangle(0, 0, cropRect.Width, cropRect.Height),
                    cropRect,
                    GraphicsUnit.Pixel
                );
            }
            return cloned;
        }



    }

}
