using System;
using System.Collections.Generic;
using System.Linq;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

namespace ELDEREX
{
    /// <summary>
    /// Holds an ordered chain of image transformations; each Process call runs the chain on a fresh
    /// copy and hands ownership of the result to the caller, who must dispose it.
    /// </summary>
    public class ImageProcessor
    {
        private readonly List<IImageTransformation> _operations = new List<IImageTransformation>();

        public ImageProcessor Add(IImageTransformation operation)
        {
            _operations.Add(operation);
            return this;
        }

        public ImageProcessor AddRange(IEnumerable<IImageTransformation> operations)
        {
            _operations.AddRange(operations);
            return this;
        }

        public Image<Rgba32> Process(string imagePath)
        {
            // The loaded file is disposed on return; Process hands back its own clone, so nothing
            // returned depends on it.
            using (var image = Image.Load<Rgba32>(imagePath))
            {
                return Process(image);
            }
        }

        public Image<Rgba32> Process(Image<Rgba32> image)
        {
            // Cloning first keeps the caller's image untouched, so the loop below can dispose
            // every intermediate without ever disposing the input.
            var currentImage = image.Clone();

            foreach (var operation in _operations)
            {
                var newImage = operation.Apply(currentImage);
                // Each step's input is disposed once the next image exists, so only the latest
                // result stays alive. Apply must therefore return a new image, not the one it was
                // given, or the returned image would already be disposed.
                currentImage.Dispose();
                currentImage = newImage;
            }

            // With no operations this is just the clone, so the caller always owns a separate
            // image.
            return currentImage;
        }

        public void Clear()
        {
            _operations.Clear();
        }

        /// <summary>
        /// Calculates the mean RGB values of a specified rectangular region in an image with high precision.
        /// </summary>
        /// <param name="image">The source image</param>
        /// <param name="x">Left x-coordinate of the region</param>
        /// <param name="y">Top y-coordinate of the region</param>
        /// <param name="width">Width of the region in pixels</param>
        /// <param name="height">Height of the region in pixels</param>
        /// <returns>Tuple containing mean R, G, B values (0-255 scale) as doubles for precision</returns>
        public (double R, double G, double B) CalculateMeanRgbPrecise(
            Image<Rgba32> image,
            int x,
            int y,
            int width,
            int height)
        {
            if (image == null)
                throw new ArgumentNullException(nameof(image));
            if (width <= 0 || height <= 0)
                throw new ArgumentException("Width and height must be positive");

            // Clamp the region to image bounds
            int startX = Math.Max(0, x);
            int startY = Math.Max(0, y);
            // The end is clamped separately from the start, so a region partly off-image keeps
            // only its overlap. Example: x = -5, width = 10 on a 100 px image gives columns 0..4.
            int endX = Math.Min(image.Width, x + width);
            int endY = Math.Min(image.Height, y + height);

            // If the clamped region is invalid, return black
            if (startX >= endX || startY >= endY)
                return (0.0, 0.0, 0.0);

            // Sums are doubles, so even a full large image cannot overflow while summing 0-255
            // channels.
            double sumR = 0.0, sumG = 0.0, sumB = 0.0;
            long pixelCount = 0;

            // Process the specified region
            image.ProcessPixelRows(accessor =>
            {
                for (int row = startY; row < endY; row++)
                {
                    Span<Rgba32> pixelRow = accessor.GetRowSpan(row);

                    for (int col = startX; col < endX; col++)
                    {
                        Rgba32 pixel = pixelRow[col];
                        sumR += pixel.R;
                        sumG += pixel.G;
                        sumB += pixel.B;
                        pixelCount++;
                    }
                }
            });

            // Unreachable after the empty-region check above, but keeps the division below away
            // from zero.
            if (pixelCount == 0)
                return (0.0, 0.0, 0.0);

            return (
                R: sumR / pixelCount,
                G: sumG / pixelCount,
                B: sumB / pixelCount
            );
        }

        /// <summary>
        /// Calculates the mean RGB values of a specified rectangular region in an image.
        /// </summary>
        /// <param name="image">The source image</param>
        /// <param name="x">Left x-coordinate of the region</param>
        /// <param name="y">Top y-coordinate of the region</param>
        /// <param name="width">Width of the region in pixels</param>
        /// <param name="height">Height of the region in pixels</param>
        /// <returns>Tuple containing mean R, G, B values (0-255 scale)</returns>
        public (byte R, byte G, byte B) CalculateMeanRgbInteger(
            Image<Rgba32> image,
            int x,
            int y,
            int width,
            int height)
        {
            // Math.Round uses banker's rounding, so a mean of 127.5 becomes 128 and 126.5 becomes
            // 126; means never exceed 255, so the byte cast cannot overflow.
            var preciseResult = CalculateMeanRgbPrecise(image, x, y, width, height);
            return (
                R: (byte)Math.Round(preciseResult.R),
                G: (byte)Math.Round(preciseResult.G),
                B: (byte)Math.Round(preciseResult.B)
            );
        }

        /// <summary>
        /// Calculates the mean color of a specified rectangular region in an image.
        /// Convenience method that returns an ImageSharp Color.
        /// </summary>
        public Color CalculateMeanColor(
            Image<Rgba32> image,
            int x,
            int y,
            int width,
            int height)
        {
            var (r, g, b) = CalculateMeanRgbInteger(image, x, y, width, height);
            return Color.FromRgb(r, g, b);
        }
    }
}
