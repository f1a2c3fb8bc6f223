/*
 * Defines a set of image transformations built on ImageSharp, each implementing
 * IImageTransformation through Apply and ToDescription. Every Apply clones its input and mutates
 * the clone, so the caller's image is left as it was and the caller owns the returned image.
 * ToDescription builds a readable label from the stored settings and returns an empty string for
 * settings it treats as producing no change. The dilation classes build a grayscale mask from dark
 * regions, grow it either by blurring or by a repeated 3x3 maximum filter, and threshold it; they
 * then either return the mask or blend it back over the original.
 */
using System;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using SixLabors.ImageSharp.Processing.Processors.Quantization;
namespace ELDEREX
{
    /// <summary>
    /// Plain settings holder; its defaults select ElevationSource.Brightness at unit scale, with no
    /// inversion and no midtone offset.
    /// </summary>
    public class DisplacementOptions
    {
        public ElevationSource Source { get; set; } = ElevationSource.Brightness;
        public double Scale { get; set; } = 1.0;
        public bool Invert { get; set; } = false;
        public double MidtoneOffset { get; set; } = 0.0;
    }

    /// <summary>
    /// Resizes to a target size; a dimension of zero or less means "derive it from the source
    /// aspect ratio".
    /// </summary>
    public class ResizeOperation : IImageTransformation
    {
        private readonly int _width;
        private readonly int _height;

        public ResizeOperation(int width, int height)
        {
            _width = width;
            _height = height;
        }

        public Image<Rgba32> Apply(Image<Rgba32> image)
        {
            var result = image.Clone();
            // Width over height of the source, used to derive the missing dimension; an 800x400
            // image gives 2.0.
            double ratio = (double)image.Width / image.Height;

            // With both dimensions positive the exact size is used, so the aspect ratio may
            // change.
            if (_width > 0 && _height > 0)
            {
                result.Mutate(x => x.Resize(_width, _height));
            }
            else if (_width > 0)
            {
                // The cast truncates toward zero: width 200 on 800x400 gives 200 / 2.0 = 100, and
                // width 333 on a 3:2 image gives 222.
                int calculatedHeight = (int)(_width / ratio);
                result.Mutate(x => x.Resize(_width, calculatedHeight));
            }
            else if (_height > 0)
            {
                // Height 300 on 800x400 gives 300 * 2.0 = 600.
                int calculatedWidth = (int)(_height * ratio);
                result.Mutate(x => x.Resize(calculatedWidth, _height));
            }
            else
            {
                // With neither dimension positive, the result is an unresized copy, but it is
                // still a new image the caller must own.
                return result; // no resize needed
            }

            return result;
        }

        /// <summary>
        /// Follows the same branch order as Apply, so the label matches the resize that was
        /// performed; it is empty when no dimension is positive.
        /// </summary>
        public string ToDescription()
        {
            string description = string.Empty;


            if (_width > 0 && _height > 0)
            {
                description =
                    $"Resize to {_width}x{_height} (may distort)";
                ;
            }
            else if (_width > 0)
            {
                description =
                    $"Resize width to {_width} (maintain aspect ratio)";
            }
            else if (_height > 0)
            {
                description =
                    $"Resize height to {_height} (maintain aspect ratio)";
            }
            else
            {
                description = string.Empty;
            }

            return description;
        }

    }

    public class GrayscaleOperation : IImageTransformation
    {
        GrayscaleMode mode;
        float amount;

        /// <summary>
        /// Defaults to BT.709 luminance weights at full strength; amount blends between the
        /// original at 0 and full grayscale at 1.
        /// </summary>
        public GrayscaleOperation(GrayscaleMode mode = GrayscaleMode.Bt709, float amount = 1.0f)
        {
            this.mode = mode;
            this.amount = amount;
        }

        public Image<Rgba32> Apply(Image<Rgba32> image)
        {
            Image<Rgba32> result = image.Clone();

            result.Mutate(x => x.Grayscale(mode, amount));

            return result;
        }

        public string ToDescription()
        {
            // An amount of zero or below yields no label, though Apply still runs the filter with
            // that amount.
            if (amount <= 0.0f) return String.Empty;

            return $"Grayscale (Mode: {mode}, Amount: {amount})";

        }
    }


    public class InvertOperation : IImageTransformation
    {
        bool active;

        /// <summary>
        /// When active is false, Apply returns an unchanged copy; ToDescription still returns
        /// "Invert" either way.
        /// </summary>
        public InvertOperation(bool active = true)
        {
            this.active = active;
        }

        public Image<Rgba32> Apply(Image<Rgba32> image)
        {
            Image<Rgba32> result = image.Clone();

            if (active) result.Mutate(x => x.Invert());

            return result;
        }

        public string ToDescription()
        {
            return $"Invert";
        }
    }

    public class SaturationtOperation : IImageTransformation
    {
        private readonly float _factor;
        /// <summary>
        /// A factor of 1.0 leaves saturation unchanged; the default 1.5 boosts it.
        /// </summary>
        public SaturationtOperation(float factor = 1.5f)
        {
            _factor = factor;
        }

        public Image<Rgba32> Apply(Image<Rgba32> image)
        {
            Image<Rgba32> result = image.Clone();

            result.Mutate(x => x.Saturate(_factor));

            return result;
        }

        public string ToDescription()
        {
            // Only an exact 1.0 counts as no change; any other factor, even one very close to 1,
            // produces a label.
            if (_factor == 1.0f) return String.Empty;

            return $"Saturation ( Amount: {_factor})";
        }
    }

    public class ContrastOperation : IImageTransformation
    {
        private readonly float _factor;
        /// <summary>
        /// Above 1 raises contrast, below 1 lowers it, and exactly 1 leaves the image unchanged.
        /// </summary>
        public ContrastOperation(float factor = 1.5f)
        {
            _factor = factor;
        }

        public Image<Rgba32> Apply(Image<Rgba32> image)
        {
            Image<Rgba32> result = image.Clone();

            result.Mutate(x => x.Contrast(_factor));

            return result;
        }

        public string ToDescription()
        {
            // The label direction follows the same split around 1.0; exactly 1.0 gives an empty
            // string.
            if (_factor > 1.0f)
            {
                return $"Increase Contrast (Amount: {_factor})";
            }
            else if (_factor < 1.0f)
            {
                return $"Decrease Contrast (Amount: {_factor})";
            }

            return string.Empty;
        }
    }

    public class BrightnessOperation : IImageTransformation
    {
        private readonly float _factor;
        /// <summary>
        /// The factor scales brightness, so 1.0 leaves pixels unchanged and the default 1.2
        /// brightens.
        /// </summary>
        public BrightnessOperation(float factor = 1.2f)
        {
            _factor = factor;
        }

        public Image<Rgba32> Apply(Image<Rgba32> image)
        {
            Image<Rgba32> result = image.Clone();

            result.Mutate(x => x.Brightness(_factor));

            return result;
        }

        public string ToDescription()
        {
            // Exactly 1.0 falls through to an empty label.
            if (_factor > 1.0f)
            {
                return $"Brightness : Increase Brightness (Amount: {_factor})";
            }
            else if (_factor < 1.0f)
            {
                return $"Brightness : Decrease Brightness (Amount: {_factor})";
            }

            return string.Empty;
        }
    }

    public class QuantizeOperation : IImageTransformation
    {
        /// <summary>
        /// Raw option number as passed, kept only for the description; values outside 0..8 are
        /// reported as given even though they select no dithering.
        /// </summary>
        private int optionsQuantizer;
        private readonly int _maxColors;
        private readonly IQuantizer _quantizer;

        public QuantizeOperation(int maxColors = 32, int optionNumber = 0)
        {
            // Palette sizes outside 1..256 are rejected here, so a bad value fails at construction
            // rather than at Apply.
            if (maxColors < 1 || maxColors > 256)
            {
                throw new ArgumentOutOfRangeException(nameof(maxColors), "Must be between 1 and 256.");
            }

            _maxColors = maxColors;
            this.optionsQuantizer = optionNumber;

            // This local shadows the int field of the same name: the field keeps the number, and
            // the local holds the built options.
            QuantizerOptions optionsQuantizer = GetOptions(maxColors, optionNumber);

            // The Wu quantizer is built once and reused by every Apply call.
            _quantizer = new WuQuantizer(optionsQuantizer);
        }

        /// <summary>
        /// Maps the option number to a dither algorithm: 0 means none, 1 to 8 each pick a named
        /// error-diffusion kernel, and any other value means none; all share the same maxColors.
        /// </summary>
        private QuantizerOptions GetOptions(int maxColors, int optionNumber)
        {
            switch (optionNumber)
            {
                case 0:
                    return new QuantizerOptions
                    {
                        MaxColors = maxColors,
                        Dither = null
                    };
                case 1:
                    return new QuantizerOptions
                    {
                        MaxColors = maxColors,
                        Dither = KnownDitherings.FloydSteinberg
                    };
                case 2:
                    return new QuantizerOptions
                    {
                        MaxColors = maxColors,
                        Dither = KnownDitherings.Atkinson
                    };
                case 3:
                    return new QuantizerOptions
                    {
                        MaxColors = maxColors,
                        Dither = KnownDitherings.Burks
                    };
                case 4:
                    return new QuantizerOptions
                    {
                        MaxColors = maxColors,
                        Dither = KnownDitherings.Sierra2
                    };
                case 5:
                    return new QuantizerOptions
                    {
                        MaxColors = maxColors,
                        Dither = KnownDitherings.Sierra3
                    };
                case 6:
                    return new QuantizerOptions
                    {
                        MaxColors = maxColors,
                        Dither = KnownDitherings.SierraLite
                    };
                case 7:
                    return new QuantizerOptions
                    {
                        MaxColors = maxColors,
                        Dither = KnownDitherings.Stucki
                    };
                case 8:
                    return new QuantizerOptions
                    {
                        MaxColors = maxColors,
                        Dither = KnownDitherings.JarvisJudiceNinke
                    };
                default:
                    return new QuantizerOptions
                    {
                        MaxColors = maxColors,
                        Dither = null
                    };
            }
        }

        public Image<Rgba32> Apply(Image<Rgba32> image)
        {
            Image<Rgba32> result = image.Clone();

            // Reduces the copy to at most _maxColors palette colors, applying whichever dithering
            // was chosen.
            result.Mutate(ctx => ctx.Quantize(_quantizer));

            return result;
        }

        public string ToDescription()
        {
            return $"Quantize to {_maxColors} colors with option {optionsQuantizer}";
        }
    }

    public class SharpenOperation : IImageTransformation
    {
        private readonly float _factor;
        /// <summary>
        /// The factor is passed as the Gaussian sigma, so larger values sharpen over a wider
        /// radius.
        /// </summary>
        public SharpenOperation(float factor = 1.5f)
        {
            _factor = factor;
        }

        public Image<Rgba32> Apply(Image<Rgba32> image)
        {
            Image<Rgba32> result = image.Clone();

            result.Mutate(x => x.GaussianSharpen(_factor));

            return result;
        }

        public string ToDescription()
        {
            // The label word depends only on which side of 1.0 the factor lies; exactly 1.0 gives
            // an empty string.
            if (_factor > 1.0f)
            {
                return $"Sharpen : Sharpen (Amount: {_factor})";
            }
            else if (_factor < 1.0f)
            {
                return $"Sharpen : Soften (Amount: {_factor})";
            }

            return string.Empty;
        }
    }

    public class HueOperation : IImageTransformation
    {
        private readonly float _degrees;
        /// <summary>
        /// The angle is in degrees and is passed straight to the hue filter.
        /// </summary>
        public HueOperation(float angle = 0)
        {
            _degrees = angle;
        }

        public Image<Rgba32> Apply(Image<Rgba32> image)
        {
            Image<Rgba32> result = image.Clone();

            result.Mutate(x => x.Hue(_degrees));

            return result;
        }

        public string ToDescription()
        {
            // Whole turns count as no rotation: 0, 360, -360 and 720 all leave a remainder of 0
            // and give an empty label, while 370 is labelled as 370.
            if (_degrees % 360 == 0) return string.Empty;

            return $"Hue Rotation (Degrees: {_degrees})";
        }
    }

    public class GaussianBlurOperation : IImageTransformation
    {
        private readonly float _sigma;
        /// <summary>
        /// Sigma controls blur spread; the label is produced for every value.
        /// </summary>
        public GaussianBlurOperation(float sigma = 3.0f)
        {
            _sigma = sigma;
        }

        public Image<Rgba32> Apply(Image<Rgba32> image)
        {
            Image<Rgba32> result = image.Clone();

            result.Mutate(x => x.GaussianBlur(_sigma));

            return result;
        }

        public string ToDescription()
        {
            return $"Gaussian Blur (Sigma: {_sigma})";
        }
    }

    /// <summary>
    /// Paints the dark areas of the image, widened by a blur, in a solid color over a copy of the
    /// original.
    /// </summary>
    public class DilateOperation : IImageTransformation
    {
        private readonly int _iterations;
        private readonly SixLabors.ImageSharp.Color _color;
        private float _threshold;

        public DilateOperation(
            int iterations = 2,
            float threshold = 0.1f,
            SixLabors.ImageSharp.Color? color = null)
        {
            // Clamped to at least 1 because the value is used as the blur sigma of the mask.
            _iterations = Math.Max(1, iterations);
            _color = color ?? SixLabors.ImageSharp.Color.Black;
            _threshold = threshold;
        }

        public Image<Rgba32> Apply(Image<Rgba32> image)
        {
            // Grayscale then Invert turns dark source pixels bright; the blur, with sigma equal to
            // _iterations, spreads them outward; BinaryThreshold then makes pixels passing
            // _threshold white and the rest black, so with 0.1 even a faint halo joins the mask.
            // The mask is disposed when the block ends, while the returned result is a separate
            // clone.
            using (var mask = image.Clone())
            {
                // Create binarized mask (dark regions become "active" for dilation)
                mask.Mutate(ctx => ctx.Grayscale().Invert()
                .GaussianBlur(_iterations)
                .BinaryThreshold(_threshold)
                );

                // Convert to solid color where mask is dark
                mask.ProcessPixelRows(accessor =>
                {
                    // Converted once, outside the pixel loops.
                    var solidColor = (Rgba32)_color;
                    for (int y = 0; y < accessor.Height; y++)
                    {
                        var row = accessor.GetRowSpan(y);
                        for (int x = 0; x < accessor.Width; x++)
                        {
                            // After thresholding R is either 0 or 255, so 128 splits the two
                            // cleanly.
                            if (row[x].R > 128)
                            {
                                row[x] = solidColor;
                            }
                            else
                            {
                                // Parses to a fully transparent pixel, so these areas leave the
                                // original visible when the mask is drawn.
                                row[x] = Rgba32.ParseHex("00000000");
                            }
                        }
                    }
                });

                // Draw the solid color back onto original with threshold for dark areas
                var result = image.Clone();
                // Drawn at full opacity: solid mask pixels replace the original, and transparent
                // ones leave it as is.
                result.Mutate(ctx => ctx
                .DrawImage(mask, 1.0f)
                );

                return result;
            }
        }

        /// <summary>
        /// Returns an empty string for this operation regardless of settings.
        /// </summary>
        public string ToDescription()
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Returns a black-on-white mask of the grown dark regions instead of a blended image.
    /// </summary>
    public class DilateOperationGrok2 : IImageTransformation
    {
        private readonly int _iterations;
        private readonly SixLabors.ImageSharp.Color _color;
        private float _threshold;

        public DilateOperationGrok2(int iterations = 2, float threshold = 0.1f)
        {
            _iterations = Math.Max(1, iterations);
            _color = SixLabors.ImageSharp.Color.Black;
            _threshold = threshold;
        }

        public Image<Rgba32> Apply(Image<Rgba32> image)
        {
            Image<Rgba32> processed = image.Clone();
            // Inverting makes dark areas bright, so the maximum filter below grows them.
            processed.Mutate(ctx => ctx.Grayscale().Invert());

            // Each pass grows bright regions by one pixel in every direction; with two passes an
            // isolated pixel becomes a 5x5 block.
            for (int i = 0; i < _iterations; i++)
            {
                processed = Dilation3x3(processed);
            }

            // Threshold then invert: the grown dark regions end up black and everything else
            // white.
            processed.Mutate(ctx => ctx.BinaryThreshold(_threshold).Invert());


            return processed;
        }

        public string ToDescription()
        {
            return string.Empty;
        }


        /// <summary>
        /// 3x3 maximum filter on the red channel. The output is gray and opaque, because the
        /// three-byte Rgba32 constructor sets alpha to 255.
        /// </summary>
        private Image<Rgba32> Dilation3x3(Image<Rgba32> source)
        {
            // Starting from a clone means the border pixels the loops skip keep their source
            // values.
            var result = source.Clone();

            // Reads from source and writes to result, so a pass never sees its own output; working
            // in place would spread growth further than one pixel per pass.
            source.ProcessPixelRows(result, (sourceAccessor, accessor) =>
            {
                // Starting at 1 and stopping one short keeps x±1 and y±1 in bounds; border rows
                // and columns are not filtered.
                for (int y = 1; y < accessor.Height - 1; y++)
                {
                    var row = sourceAccessor.GetRowSpan(y);
                    var prevRow = sourceAccessor.GetRowSpan(y - 1);
                    var nextRow = sourceAccessor.GetRowSpan(y + 1);
                    var outRow = accessor.GetRowSpan(y);

                    for (int x = 1; x < accessor.Width - 1; x++)
                    {
                        // Seeded with the centre value; the neighbourhood loop also revisits it,
                        // which does not change the maximum.
                        byte max = row[x].R;

                        // Check 3x3 neighborhood
                        for (int dy = -1; dy <= 1; dy++)
                        {
                            var currentRow = dy == -1 ? prevRow : (dy == 1 ? nextRow : row);
                            for (int dx = -1; dx <= 1; dx++)
                            {
                                byte val = currentRow[x + dx].R;
                                if (val > max) max = val;
                            }
                        }

                        outRow[x] = new Rgba32(max, max, max);
                    }
                }
            });

            return result;
        }
    }

    /// <summary>
    /// Grows dark regions with the 3x3 maximum filter, turns the resulting mask into colored and
    /// white pixels, and blends it over a copy of the original.
    /// </summary>
    public class DilateOperationGrok : IImageTransformation
    {
        private readonly int _iterations;
        private readonly SixLabors.ImageSharp.Color _color;
        private float _threshold;

        public DilateOperationGrok(
            int iterations = 2,
            float threshold = 0.1f,
            SixLabors.ImageSharp.Color? color = null)
        {
            _iterations = Math.Max(1, iterations);
            _color = color ?? SixLabors.ImageSharp.Color.Black;
            _threshold = threshold;
        }

        public Image<Rgba32> Apply(Image<Rgba32> image)
        {
            // Create a mask to track which pixels are dark
            Image<Rgba32> result = image.Clone();
            // A second clone used as the mask; it is disposed before returning.
            Image<Rgba32> mask = image.Clone();

            mask.Mutate(ctx => ctx.Grayscale().Invert());

            // Perform iterative dilation with a 3x3 kernel for smoothness
            for (int i = 0; i < _iterations; i++)
            {
                // Each call returns a new image, and the next pass reads from it.
                mask = Dilation3x3(mask);
            }

            // After this step the grown dark regions are black (R of 0) and the rest is white (R
            // of 255).
            mask.Mutate(ctx => ctx.BinaryThreshold(_threshold).Invert());


            // Replace dark pixels with target color in dilated areas
            mask.ProcessPixelRows(accessor =>
            {
                var solidColor = (Rgba32)_color;
                for (int y = 0; y < accessor.Height; y++)
                {
                    var row = accessor.GetRowSpan(y);
                    for (int x = 0; x < accessor.Width; x++)
                    {
                        // R above 128 means outside the grown dark area: those pixels take the
                        // solid color, while pixels inside it become opaque white.
                        if (row[x].R > 128)
                        {
                            row[x] = solidColor;
                        }
                        else
                        {

                            row[x] = Rgba32.ParseHex("FFFFFF");
                        }
                    }
                }
            });

            // Blended at 80% opacity, so every pixel keeps 20% of the original beneath the mask.
            result.Mutate(ctx => ctx
            .DrawImage(mask, 0.8f)
            );

            // The result is an independent clone, so disposing the mask here does not affect it.
            mask.Dispose();
            return result;
        }

        public string ToDescription()
        {
            // Returns an empty string regardless of settings.
            return string.Empty;
        }

        /// <summary>
        /// The same 3x3 maximum filter as in DilateOperationGrok2: it reads from source and writes
        /// to a clone, leaving border pixels unfiltered.
        /// </summary>
        private Image<Rgba32> Dilation3x3(Image<Rgba32> source)
        {
            var result = source.Clone();

            source.ProcessPixelRows(result, (sourceAccessor, accessor) =>
            {
                for (int y = 1; y < accessor.Height - 1; y++)
                {
                    var row = sourceAccessor.GetRowSpan(y);
                    var prevRow = sourceAccessor.GetRowSpan(y - 1);
                    var nextRow = sourceAccessor.GetRowSpan(y + 1);
                    var outRow = accessor.GetRowSpan(y);

                    for (int x = 1; x < accessor.Width - 1; x++)
                    {
                        byte max = row[x].R;

                        // Check 3x3 neighborhood
                        for (int dy = -1; dy <= 1; dy++)
                        {
                            var currentRow = dy == -1 ? prevRow : (dy == 1 ? nextRow : row);
                            for (int dx = -1; dx <= 1; dx++)
                            {
                                byte val = currentRow[x + dx].R;
                                if (val > max) max = val;
                            }
                        }

                        outRow[x] = new Rgba32(max, max, max);
                    }
                }
            });

            return result;
        }

    }
}
