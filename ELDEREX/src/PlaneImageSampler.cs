using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino.Geometry;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Color = System.Drawing.Color;

namespace ELDEREX
{
    /// <summary>
    /// Places an image, after an optional effects chain, on a Width by Height rectangle in
    /// BasePlane, with its origin at the plane origin. It owns two ImageSharp images, so it must be
    /// disposed.
    /// </summary>
    public class PlaneImageSampler : IDisposable
    {
        private SixLabors.ImageSharp.Image<Rgba32> _image; // The image after filters
        private SixLabors.ImageSharp.Image<Rgba32> _unprocessedImage; // The raw source
        private readonly List<IImageTransformation> _effectsPipeline;
        private bool _disposed = false;

        public Plane BasePlane { get; private set; }
        public Rectangle3d Boundary { get; private set; }
        public double Width { get; private set; }
        public double Height { get; private set; }
        public int ImageWidthPx => _image?.Width ?? 0;
        public int ImageHeightPx => _image?.Height ?? 0;

        // --- Exposure of Images ---

        // Returns the final image (with the effect stack applied)
        public SixLabors.ImageSharp.Image<Rgba32> ProcessedImage => (!_disposed) ? _image?.Clone() : null;

        // Returns the original image (no effects applied)
        public SixLabors.ImageSharp.Image<Rgba32> UnprocessedImage => (!_disposed) ? _unprocessedImage?.Clone() : null;
        // -------------------------------
        // --- Native Color Buffers ---
        /// <summary> Original pixels (no effects applied) </summary>
        public Color[,] RawImageColors { get; private set; }

        /// <summary> Final pixels (Full effect stack applied) </summary>
        public Color[,] ProcessedImageColors { get; private set; }
        // ---------------------------------

        public PlaneImageSampler(string sourceFilePath, Plane plane, double targetWidth, double targetHeight, List<IImageTransformation> effects = null)
        {
            if (string.IsNullOrEmpty(sourceFilePath))
                throw new ArgumentNullException(nameof(sourceFilePath));

            if (!System.IO.File.Exists(sourceFilePath))
                throw new System.IO.FileNotFoundException("Image file not found.", sourceFilePath);

            BasePlane = plane;
            _effectsPipeline = effects ?? new List<IImageTransformation>();

            // Load and Process
            var processor = new ImageProcessor();
            processor.AddRange(_effectsPipeline);
            _image = processor.Process(sourceFilePath);

            // Store raw copy without effects (used when useTransformedColors is false)
            var srcProcessor = new ImageProcessor();
            // An empty processor is used only to get a loaded copy with no effects applied.
            _unprocessedImage = srcProcessor.Process(sourceFilePath);

            // Calculate Dimensions (Strict Logic)
            double w, h;
            // Must run after _image is set, because the aspect ratio is taken from the processed
            // image, not the raw one.
            CalculateDimensions(targetWidth, targetHeight, out w, out h);
            Width = w;
            Height = h;

            Boundary = new Rectangle3d(BasePlane, Width, Height);
            // --- Extract Native Colors ---
            ExtractColorBuffers();
            // ----------------------------------
        }

        /// <summary>
        /// The caller keeps ownership of sourceImage; only clones are stored here.
        /// </summary>
        public PlaneImageSampler(Image<Rgba32> sourceImage, Plane plane, double targetWidth, double targetHeight, List<IImageTransformation> effects = null)
        {
            if (sourceImage == null)
                throw new ArgumentNullException(nameof(sourceImage));

            BasePlane = plane;
            _effectsPipeline = effects ?? new List<IImageTransformation>();

            // Store clone as unprocessed source
            _unprocessedImage = sourceImage.Clone();

            // Process the provided image
            var processor = new ImageProcessor();
            processor.AddRange(_effectsPipeline);
            _image = processor.Process(sourceImage);

            // Calculate Dimensions
            double w, h;
            CalculateDimensions(targetWidth, targetHeight, out w, out h);
            Width = w;
            Height = h;

            Boundary = new Rectangle3d(BasePlane, Width, Height);
            // --- Extract Native Colors ---
            ExtractColorBuffers();
        }
        /// <summary>
        /// Both buffers use the processed image's size. If an effect changes the image size, the
        /// raw image is read at the pixel under each processed pixel centre.
        /// </summary>
        private void ExtractColorBuffers()
        {
            int w = ImageWidthPx;
            int h = ImageHeightPx;

            RawImageColors = new Color[w, h];
            ProcessedImageColors = new Color[w, h];

            // Access raw source pixel buffer (no effects)
            _unprocessedImage.ProcessPixelRows(accessor =>
            {
                for (int y = 0; y < h; y++)
                {
                    var pixelRow = accessor.GetRowSpan((2 * y + 1) * accessor.Height / (2 * h));
                    for (int x = 0; x < w; x++)
                    {
                        var p = pixelRow[(2 * x + 1) * accessor.Width / (2 * w)];
                        RawImageColors[x, y] = Color.FromArgb(p.A, p.R, p.G, p.B);
                    }
                }
            });

            // Access processed pixel buffer (full effect stack)
            _image.ProcessPixelRows(accessor =>
            {
                for (int y = 0; y < h; y++)
                {
                    var pixelRow = accessor.GetRowSpan(y);
                    for (int x = 0; x < w; x++)
                    {
                        var p = pixelRow[x];
                        ProcessedImageColors[x, y] = Color.FromArgb(p.A, p.R, p.G, p.B);
                    }
                }
            });
        }
        private void CalculateDimensions(double reqWidth, double reqHeight, out double finalWidth, out double finalHeight)
        {
            // Example: a 200x100 image gives aspect 2, so requesting width 0 and height 5 yields a
            // width of 10.
            double aspect = (double)_image.Width / _image.Height;

            // Scenario 1: Both are 0 -> Throw Error
            if (reqWidth <= 0 && reqHeight <= 0)
            {
                throw new ArgumentException("At least one dimension (targetWidth or targetHeight) must be greater than zero.");
            }

            // Scenario 2: Width is 0 -> Auto-calc Width based on Height
            if (reqWidth <= 0)
            {
                finalHeight = reqHeight;
                finalWidth = reqHeight * aspect;
            }
            // Scenario 3: Height is 0 -> Auto-calc Height based on Width
            else if (reqHeight <= 0)
            {
                finalWidth = reqWidth;
                finalHeight = reqWidth / aspect;
            }
            // Scenario 4: Both > 0 -> Distort/Stretch to exact numbers
            else
            {
                finalWidth = reqWidth;
                finalHeight = reqHeight;
            }
        }

        // --- Lookup Methods ---

        /// <summary>
        /// Gets the color at a specific UV coordinate (0..1).
        /// Does not use Rhino Rays. Useful for Image-to-Image generative logic.
        /// </summary>
        public Color GetColorAtUV(double u, double v)
        {
            if (_disposed) throw new ObjectDisposedException(nameof(PlaneImageSampler));

            // Clamp
            u = Math.Max(0, Math.Min(1, u));
            v = Math.Max(0, Math.Min(1, v));

            // u and v in 0..1 map to the nearest pixel centre, and v is flipped because image rows
            // run top-down while plane V runs up. Example: on a 101 px wide image, u = 0.5 gives
            // column 50.
            int x = (int)Math.Round(u * (_image.Width - 1));
            int y = (int)Math.Round((1.0 - v) * (_image.Height - 1));

            var p = _image[x, y];
            return Color.FromArgb(p.A, p.R, p.G, p.B);
        }

        /// <summary>
        /// Gets the perceived brightness (Luminance) at UV.
        /// </summary>
        public double GetBrightnessAtUV(double u, double v)
        {
            // The result is in 0..1; alpha is ignored.
            var c = GetColorAtUV(u, v);
            // Standard Luminance formula (0.299 R + 0.587 G + 0.114 B)
            return (0.299 * c.R + 0.587 * c.G + 0.114 * c.B) / 255.0;
        }

        /// <summary>
        /// Calculates color by intersecting a ray with the image plane.
        /// Ideal for mapping surface detail onto 3D meshes.
        /// </summary>
        public bool GetColorAtRay(Ray3d ray, out Color color)
        {
            color = Color.Empty;
            if (TryGetUVFromRay(ray, out double u, out double v))
            {
                color = GetColorAtUV(u, v);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Calculates brightness by intersecting a ray with the image plane.
        /// </summary>
        public bool GetBrightnessAtRay(Ray3d ray, out double brightness)
        {
            brightness = 0.0;
            if (TryGetUVFromRay(ray, out double u, out double v))
            {
                brightness = GetBrightnessAtUV(u, v);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns UV (0..1) if ray hits the plane bounds.
        /// </summary>
        public bool TryGetUVFromRay(Ray3d ray, out double u, out double v)
        {
            u = 0; v = 0;
            Plane p = BasePlane;

            Ray3d localRay = ray;

            // Intersect the ray with the base plane
            if (Rhino.Geometry.Intersect.Intersection.LinePlane(new Line(localRay.Position, localRay.Position + localRay.Direction), p, out double t))
            {
                Point3d hit = localRay.PointAt(t);
                if (!p.ClosestParameter(hit, out double localU, out double localV))
                    return false;

                // The plane is always Width x Height, so bounds check is simple
                if (localU >= 0 && localU <= this.Width && localV >= 0 && localV <= this.Height)
                {
                    u = localU / this.Width;
                    v = localV / this.Height;
                    return true;
                }
            }
            return false;
        }

        // --- Mesh Generation ---

        /// <summary>
        /// Generates a mesh of the image with one vertex per pixel corner and colors on the vertices.
        /// </summary>
        public Mesh GetMeshColorOnVertex(DisplacementOptions displacement = null, bool useTransformedColors = true)
        {
            if (_disposed) throw new ObjectDisposedException(nameof(PlaneImageSampler));
            if (displacement == null) displacement = new DisplacementOptions { Source = ElevationSource.None };

            int w = ImageWidthPx;
            int h = ImageHeightPx;
            int vertsX = w + 1;
            int vertsY = h + 1;
            int totalVerts = vertsX * vertsY;
            int totalFaces = w * h;

            Mesh mesh = new Mesh();
            mesh.Vertices.UseDoublePrecisionVertices = true;
            mesh.Vertices.Capacity = totalVerts;
            mesh.Normals.Capacity = totalVerts;
            mesh.Faces.Capacity = totalFaces;
            mesh.VertexColors.Capacity = totalVerts;

            var points = new Point3d[totalVerts];
            var normals = new Vector3f[totalVerts];
            var colors = new Color[totalVerts];
            var faces = new MeshFace[totalFaces];

            Vector3d baseZ = this.BasePlane.ZAxis;
            var zVec32 = (Vector3f)baseZ;

            // Calculate vertex positions, displacement and colors
            for (int y = 0; y < vertsY; y++)
            {
                // Vertex rows run top-down, like image rows, so v goes from 1 at y = 0 to 0 at y =
                // h.
                double v = 1.0 - ((double)y / h);

                for (int x = 0; x < vertsX; x++)
                {
                    int idx = x + y * vertsX;
                    double u = (double)x / w;

                    // Elevation comes from the nearest-pixel processed sample, even when
                    // useTransformedColors selects raw colours for display.
                    Color sample = GetColorAtUV(u, v);
                    double elevation = CalculateDisplacement(sample, displacement);

                    points[idx] = this.BasePlane.PointAt(u * this.Width, v * this.Height) + baseZ * elevation;
                    normals[idx] = zVec32;

                    // There are w + 1 vertex columns but only w pixels, so the last row and column
                    // of vertices reuse the edge pixel colours.
                    int px = Math.Min(x, w - 1);
                    int py = Math.Min(y, h - 1);
                    colors[idx] = useTransformedColors ? ProcessedImageColors[px, py] : RawImageColors[px, py];
                }
            }

            // Assign faces per vertex index
            int fi = 0;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    // v0 (x, y), v1 (x+1, y), v2 (x+1, y+1), v3 (x, y+1). Because y grows
                    // downward in the plane, the face goes v0, v3, v2, v1 to be counterclockwise
                    // about the plane's Z axis, as the normals are.
                    int v0 = x + y * vertsX;
                    int v1 = (x + 1) + y * vertsX;
                    int v2 = (x + 1) + (y + 1) * vertsX;
                    int v3 = x + (y + 1) * vertsX;
                    faces[fi++] = new MeshFace(v0, v3, v2, v1);
                }
            }

            mesh.Vertices.AddVertices(points);
            mesh.Normals.AddRange(normals);
            mesh.Faces.AddFaces(faces);
            mesh.VertexColors.AppendColors(colors);

            // Normals are recomputed only when the surface is actually raised; for a flat mesh the
            // plane's Z axis stored above is already correct.
            if (displacement.Source != ElevationSource.None &&
                Math.Abs(displacement.Scale) > 1e-6)
            {
                mesh.Normals.ComputeNormals();
            }

            mesh.FaceNormals.ComputeFaceNormals();

            return mesh;
        }

        /// <summary>
        /// Generates a mesh of the image. Each pixel becomes a face.
        /// </summary>
        public Mesh GetMeshColorOnFace(DisplacementOptions displacement = null, bool useTransformedColors = true)
        {
            if (_disposed) throw new ObjectDisposedException(nameof(PlaneImageSampler));
            if (displacement == null) displacement = new DisplacementOptions { Source = ElevationSource.None };

            int w = ImageWidthPx;
            int h = ImageHeightPx;
            int totalPixels = w * h;
            // Vertices are not shared, so each pixel has its own flat colour and height. This uses
            // four times the vertices of pixel count, and w*h*4 can overflow int on very large
            // images.
            int totalVerts = totalPixels * 4; // 4 Vertices per pixel face

            Mesh mesh = new Mesh();
            mesh.Vertices.UseDoublePrecisionVertices = true;
            mesh.Vertices.Capacity = totalVerts;
            mesh.Normals.Capacity = totalVerts;
            mesh.Faces.Capacity = totalPixels;
            mesh.VertexColors.Capacity = totalVerts;

            var points = new Point3d[totalVerts];
            var normals = new Vector3f[totalVerts];
            var faces = new MeshFace[totalPixels];
            var colors = new Color[totalVerts];

            // Base Normal
            Vector3d baseZ = this.BasePlane.ZAxis;
            var zVec32 = (Vector3f)baseZ;

            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int pixelIdx = x + y * w;
                    int vertIdx = pixelIdx * 4;

                    // Calculate UV for corners of this pixel
                    double u0 = (double)x / w;
                    double u1 = (double)(x + 1) / w;

                    // Flip Y for sampling
                    double v0 = (double)(h - 1 - y) / h;
                    double v1 = (double)(h - y) / h;

                    // Map to World
                    double w0 = u0 * this.Width;
                    double w1 = u1 * this.Width;
                    double h0 = v0 * this.Height;
                    double h1 = v1 * this.Height;

                    // Center UV for displacement sampling (4 corners share 1 value)
                    double centerU = u0 + (0.5 / w);
                    double centerV = v0 + (0.5 / h);

                    // Displacement
                    Color sample = GetColorAtUV(centerU, centerV);
                    double elevation = CalculateDisplacement(sample, displacement);
                    Vector3d vec = baseZ * elevation;

                    // Create 4 Corners
                    points[vertIdx] = this.BasePlane.PointAt(w0, h0) + vec; // 0: BL
                    points[vertIdx + 1] = this.BasePlane.PointAt(w1, h0) + vec; // 1: BR
                    points[vertIdx + 2] = this.BasePlane.PointAt(w1, h1) + vec; // 2: TR
                    points[vertIdx + 3] = this.BasePlane.PointAt(w0, h1) + vec; // 3: TL

                    // Assign color as flat shade across the pixel quad
                    Color faceColor = useTransformedColors ? ProcessedImageColors[x, y] : RawImageColors[x, y];

                    // Set normals and colors for all 4 points
                    for (int k = 0; k < 4; k++)
                    {
                        normals[vertIdx + k] = zVec32;
                        colors[vertIdx + k] = faceColor;
                    }

                    // Create Face
                    faces[pixelIdx] = new MeshFace(vertIdx, vertIdx + 1, vertIdx + 2, vertIdx + 3);
                }
            }

            mesh.Vertices.AddVertices(points);
            mesh.Normals.AddRange(normals);
            mesh.Faces.AddFaces(faces);
            mesh.VertexColors.AppendColors(colors);
            mesh.FaceNormals.ComputeFaceNormals();

            return mesh;
        }

        private double CalculateDisplacement(Color color, DisplacementOptions options)
        {
            if (options == null || options.Source == ElevationSource.None) return 0.0;

            double val = 0;
            switch (options.Source)
            {
                case ElevationSource.Brightness:
                    val = (0.299 * color.R + 0.587 * color.G + 0.114 * color.B) / 255.0;
                    break;
                case ElevationSource.Alpha:
                    val = color.A / 255.0;
                    break;
            }

            // Invert runs before the offset, so MidtoneOffset is measured on the inverted value.
            if (options.Invert) val = 1.0 - val;

            // Apply midtone offset and scale
            return (val - options.MidtoneOffset) * options.Scale;
        }

        public void Dispose()
        {
            // Repeated calls do nothing. Clone-returning properties return null afterwards, while
            // the colour buffers stay readable.
            if (!_disposed)
            {
                _image?.Dispose();
                _unprocessedImage?.Dispose();
                _image = null;
                _unprocessedImage = null;
                _disposed = true;
            }
        }
    }
}
