namespace ELDEREX
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Rhino;
    using Rhino.Geometry;

    using Clipper2Lib;

    /// <summary>
    /// Represents a 2D binary pixelated approximation of a planar curve.
    /// </summary>
    public class PixelatedCurve
    {
        // ------------------------------------------------------------------
        // PUBLIC PROPERTIES
        // ------------------------------------------------------------------
        public int[,] tab_bools;
        /// <summary>
        /// dx is the final cell size in plane units, possibly larger than the requested one.
        /// </summary>
        public double dx;
        public int nX;
        public int nY;

        // ------------------------------------------------------------------
        // PRIVATE FIELDS
        // ------------------------------------------------------------------
        private Curve curve3d;
        /// <summary>
        /// Holds the working plane; curve2d is the curve moved onto world XY, where all grid work
        /// happens.
        /// </summary>
        private Plane plane;
        private Curve curve2d;

        private Transform threeDtotwo2D;
        private Transform twoDtoThreeD;
        private double tolerance;

        private Point3d firstPixelCoordinate;

        /// <summary>
        /// Plane at the grid origin in 3D, used to place Clipper results back on the input plane.
        /// </summary>
        private Plane plane3dForClipper;
        /// <summary>
        /// Clamped to 10..10000 in Initialize.
        /// </summary>
        private int maxPoints;
        /// <summary>
        /// Outer curve first, then holes, as assumed by GetExteriorCurve and GetInteriorCurves.
        /// </summary>
        private List<Curve> pixelatedCurves;

        // ------------------------------------------------------------------
        // CONSTRUCTOR AND INITIALIZATION
        // ------------------------------------------------------------------

        /// <summary>
        /// Creates a pixelized approximation of an input <see cref="Curve"/> 
        /// using a given <see cref="Plane"/> for orientation.
        /// </summary>
        /// <param name="arg_c">Input curve.</param>
        /// <param name="arg_plane">Plane used for projection.</param>
        /// <param name="arg_dx">Approximate pixel size.</param>
        /// <param name="arg_maxPoints">Maximum number of pixels along the longest axis.</param>
        public PixelatedCurve(Curve arg_c, Plane arg_plane, double arg_dx, int arg_maxPoints = 1000, bool flooFill = false)
        {
            this.plane = arg_plane;
            Initialize(arg_c, arg_dx, arg_maxPoints, forceProjection: true, flooFill);
        }

        /// <summary>
        /// Creates a pixelized approximation of an input <see cref="Curve"/> 
        /// by trying to detect its plane automatically.
        /// </summary>
        /// <param name="arg_c">Input curve.</param>
        /// <param name="arg_dx">Approximate pixel size.</param>
        /// <param name="arg_maxPoints">Maximum number of pixels along the longest axis.</param>
        public PixelatedCurve(Curve arg_c, double arg_dx, int arg_maxPoints = 1000, bool flooFill = false)
        {
            // With no plane given, the curve must be planar; otherwise this throws.
            if (!arg_c.TryGetPlane(out var trouve_plane))
            {
                throw new Exception("ELDEREX : Pixels : Curve must be planar");
            }

            this.plane = trouve_plane;

            Initialize(arg_c, arg_dx, arg_maxPoints, forceProjection: false, flooFill);
        }

        private void Initialize(Curve arg_c, double arg_dx, int arg_maxPoints, bool forceProjection, bool flooFill)
        {
            // Capping pixels per axis keeps the grid at most about 10000 × 10000 cells plus
            // padding.
            maxPoints = MathTools.Clamp(arg_maxPoints, 10, 10000);

            // Work on a copy
            this.curve3d = arg_c.DuplicateCurve();

            // Project curve into plane if requested
            if (forceProjection)
            {
                // Flattening is needed only with a supplied plane; a detected plane already
                // contains the curve.
                this.curve3d.Transform(Transform.PlanarProjection(this.plane));
            }

            // Create 2D (XY) projection for computation
            this.threeDtotwo2D = Transform.PlaneToPlane(this.plane, Plane.WorldXY);
            this.twoDtoThreeD = Transform.PlaneToPlane(Plane.WorldXY, this.plane);

            // Duplicate and transform curve to 2D
            this.curve2d = this.curve3d.DuplicateCurve();
            this.curve2d.Transform(this.threeDtotwo2D);

            // Compute bounding box of the curve (2D)
            var boundingBox = this.curve2d.GetBoundingBox(accurate: true);
            var boxMax = Math.Max(boundingBox.Diagonal.X, boundingBox.Diagonal.Y);
            // The cell grows when the requested one would need more than maxPoints cells on the
            // longest side: a 500-wide box with dx 0.1 and maxPoints 1000 gives dx 0.5.
            this.dx = arg_dx * this.maxPoints < boxMax ? boxMax / this.maxPoints : arg_dx;
            // Two cells of padding on each side leave an empty frame, so flood fill seeded at the
            // border can get round the shape.
            boundingBox.Inflate(this.dx * 2);

            // Compute grid dimensions
            this.nX = (int)Math.Ceiling(boundingBox.Diagonal.X / this.dx);
            this.nY = (int)Math.Ceiling(boundingBox.Diagonal.Y / this.dx);

            // Round the bounding box min corner to align with grid
            this.firstPixelCoordinate = boundingBox.Corner(true, true, true);
            // The origin is snapped to a multiple of dx so grids of the same cell size share pixel
            // lines.
            this.firstPixelCoordinate.X = Math.Round(this.firstPixelCoordinate.X / this.dx, 0) * this.dx;
            this.firstPixelCoordinate.Y = Math.Round(this.firstPixelCoordinate.Y / this.dx, 0) * this.dx;
            this.firstPixelCoordinate.Z = 0;

            // Create transformation plane matrix
            var gridPlane = new Plane(this.firstPixelCoordinate, Vector3d.XAxis, Vector3d.YAxis);
            this.plane3dForClipper = gridPlane;
            // The grid plane is built in XY and then carried back onto the curve plane.
            this.plane3dForClipper.Transform(this.twoDtoThreeD);

            // Derive tolerance from pixel size
            this.tolerance = this.dx / 1000;

            // Initialize pixel grid
            this.tab_bools = new int[this.nX, this.nY];
            for (int i = 0; i < this.nX; i++)
            {
                for (int j = 0; j < this.nY; j++)
                {
                    // -1 marks unvisited cells; later 1 is boundary, 0 outside and 2 enclosed.
                    this.tab_bools[i, j] = -1;
                }
            }

            // Rasterise curve boundary
            MarkBoundaryPixels(arg_dx);

            // Flood fill runs after boundary marking because the marked cells are the walls it
            // stops at.
            if (flooFill) { PerformFloodFill(); }

            // Convert filled mask into vectorised curves and store them
            this.pixelatedCurves = flooFill ? GetCurvesIndexMoreOrEqual(1) : GetCurvesIndexEqual(1);
        }

        /// <summary>
        /// Rasterises the border of the input curve into the pixel grid.
        /// Marks boundary cells as belonging to the shape to form the contour.
        /// </summary>
        private void MarkBoundaryPixels(double arg_dx)
        {
            var length = this.curve2d.GetLength();
            // Sampling is derived from the requested size, not the final dx, three samples per
            // cell and at least 200, so successive samples stay near each other and the contour
            // has no gaps.
            var nPoints = Math.Max(200, (int)(length / arg_dx) * 3);

            this.curve2d.DivideByCount(nPoints, true, out var points);

            // Mark pixels along the curve
            foreach (var pt in points)
            {
                (int X1, int Y1, int X2, int Y2) vals = this.GetCoordinates(pt);

                // On marque les sommets des 4 pixels autour pour être SUR d'avoir un contour fermé
                this.tab_bools[vals.X1, vals.Y1] = 1;
                // Neighbour cells are marked only within the grid; GetCoordinates already clamps
                // them, so the checks are redundant but harmless.
                if (vals.X2 < this.nX)
                {
                    this.tab_bools[vals.X2, vals.Y1] = 1;
                }

                if (vals.Y2 < this.nY)
                {
                    this.tab_bools[vals.X1, vals.Y2] = 1;
                }

                if (vals.X2 < this.nX && vals.Y2 < this.nY)
                {
                    this.tab_bools[vals.X2, vals.Y2] = 1;
                }
            }
        }

        // ------------------------------------------------------------------
        // PUBLIC METHODS
        // ------------------------------------------------------------------

        /// <summary>
        /// Returns all vector curves from pixels with a specific index value.
        /// </summary>
        /// <param name="index">Pixel value to extract (e.g. 1 for shape).</param>
        public List<Curve> GetCurvesIndexEqual(int index = 1)
        {
            List<Path64> cellPaths = new List<Path64>();

            // Convert all matching pixels into rectangular polygons
            for (int i = 0; i < this.nX; i++)
            {
                for (int j = 0; j < this.nY; j++)
                {
                    if (this.tab_bools[i, j] == index)
                    {
                        cellPaths.Add(GetSquareAsPath64(i, j));
                    }
                }
            }

            // Return empty if no data
            if (cellPaths.Count == 0)
            {
                return new List<Curve>();
            }

            // Convert to proper Clipper data structures
            var subjectPaths = new Paths64(cellPaths);
            var resultTree = new PolyTree64();

            // UNION operation to fuse adjacent pixels
            var clipper = new Clipper64();
            clipper.AddSubject(subjectPaths);
            // Positive fill unions the same-oriented squares into solid regions.
            clipper.Execute(ClipType.Union, FillRule.Positive, resultTree);

            // Convert PolyTree to double-precision rectangles
            var closedShapes = Clipper2Lib.Clipper.PolyTreeToPaths64(resultTree);

            // Convert closed shapes back into Rhino curves
            return Clipper2Rhino.Paths64ToCurves(closedShapes, this.plane3dForClipper, this.dx / 2);
        }

        /// <summary>
        /// Same as GetCurvesIndexEqual but keeps every value at or above index, so 1 picks up both
        /// boundary (1) and enclosed (2) cells.
        /// </summary>
        public List<Curve> GetCurvesIndexMoreOrEqual(int index = 1)
        {
            List<Path64> cellPaths = new List<Path64>();

            // Convert all matching pixels into rectangular polygons
            for (int i = 0; i < this.nX; i++)
            {
                for (int j = 0; j < this.nY; j++)
                {
                    if (this.tab_bools[i, j] >= index)
                    {
                        cellPaths.Add(GetSquareAsPath64(i, j));
                    }
                }
            }

            // Return empty if no data
            if (cellPaths.Count == 0)
            {
                return new List<Curve>();
            }

            // Convert to proper Clipper data structures
            var subjectPaths = new Paths64(cellPaths);
            var resultTree = new PolyTree64();

            // UNION operation to fuse adjacent pixels
            var clipper = new Clipper64();
            clipper.AddSubject(subjectPaths);
            clipper.Execute(ClipType.Union, FillRule.Positive, resultTree);

            // Convert PolyTree to double-precision rectangles
            var closedShapes = Clipper2Lib.Clipper.PolyTreeToPaths64(resultTree);

            // Convert closed shapes back into Rhino curves
            return Clipper2Rhino.Paths64ToCurves(closedShapes, this.plane3dForClipper, this.dx / 2);
        }


        /// <summary>
        /// Returns the curve representing the exterior boundary of the pixelized shape.
        /// </summary>
        public Curve GetExteriorCurve()
        {
            // Returns null when no pixel was kept.
            if (this.pixelatedCurves.Count == 0) { return null; }

            // The first curve is taken as the exterior; this relies on the Clipper output order.
            return this.pixelatedCurves[0];
        }

        /// <summary>
        /// Returns a list of curves representing interior holes in the pixelized region.
        /// </summary>
        public List<Curve> GetInteriorCurves()
        {
            // Returns null, not an empty list, when there are no holes.
            if (this.pixelatedCurves.Count <= 1) { return null; }

            List<Curve> liste = new List<Curve>(this.pixelatedCurves);
            liste.RemoveAt(0);
            return liste;
        }

        /// <summary>
        /// Returns a pixel's bounding square shifted by +/- 1 pixel, scaled by 2 for
        /// easier union of neighbouring squares without half-pixel gaps.
        /// </summary>
        public Path64 GetSquareAsPath64(int i, int j)
        {
            // Cell i spans 2i-1 to 2i+1 in doubled units, so neighbours share edges exactly and
            // union without gaps while staying integers.
            long xmin = (i * 2L) - 1;
            long ymin = (j * 2L) - 1;
            long xmax = (i * 2L) + 1;
            long ymax = (j * 2L) + 1;

            return new Path64(new List<Point64>
            {
                new Point64(xmin, ymin),
                new Point64(xmax, ymin),
                new Point64(xmax, ymax),
                new Point64(xmin, ymax),
                new Point64(xmin, ymin)
            });
        }

        /// <summary>
        /// Returns the four surrounding grid coordinates of a given 3D point.
        /// </summary>
        public (int X1, int Y1, int X2, int Y2) GetCoordinates(Point3d pt)
        {
            // Floor rather than truncation keeps points just below the origin in cell -1, which
            // the clamp then moves to 0.
            int i = (int)Math.Floor((pt.X - this.firstPixelCoordinate.X) / this.dx);
            int j = (int)Math.Floor((pt.Y - this.firstPixelCoordinate.Y) / this.dx);

            // Clamp indices to valid grid bounds
            i = Math.Max(0, Math.Min(i, this.nX - 1));
            j = Math.Max(0, Math.Min(j, this.nY - 1));

            // The second index is clamped too, so on the last row or column it equals the first.
            int i2 = Math.Min(i + 1, this.nX - 1);
            int j2 = Math.Min(j + 1, this.nY - 1);

            return (i, j, i2, j2);
        }

        /// <summary>
        /// Returns the center coordinate in world space of a given pixel cell.
        /// </summary>
        public Point3d GetPoint(int i, int j)
        {
            // The point is in grid XY space, not on the input plane.
            return new Point3d(
                this.firstPixelCoordinate.X + (this.dx * i),
                this.firstPixelCoordinate.Y + (this.dx * j),
                0);
        }

        /// <summary>
        /// Determines whether a pixel cell is inside (or on) the curve boundary.
        /// </summary>
        public bool IsInside(int i, int j)
        {
            var p = this.GetPoint(i, j);
            // This tests the curve moved onto world XY against a grid-space point, both in the
            // same space.
            var containment = this.curve2d.Contains(p, Plane.WorldXY, this.tolerance);
            return containment == PointContainment.Inside ||
                   containment == PointContainment.Coincident;
        }

        /// <summary>
        /// Safely sets a value in a 2D array, ignoring out-of-range coordinates.
        /// </summary>
        public void SetValue(ref int[,] tab_add, int i, int j, int value)
        {
            // Out-of-range indices are silently ignored.
            if (i >= 0 && i < this.nX && j >= 0 && j < this.nY)
                tab_add[i, j] = value;
        }


        /// <summary>
        /// Performs an iterative flood fill from the outside of the pixel grid boundaries.
        ///
        /// <para>This algorithm identifies and marks all pixels connected to the exterior frame of the grid. 
        /// It uses an explicit <see cref="Stack{T}"/> to perform a depth-first search (DFS) without 
        /// risking stack overflow on large grids.</para>
        ///
        /// <para><b>Filling Strategy:</b></para>
        /// <list type="bullet">
        /// <item>Initial seeds are placed at all border edges.</item>
        /// <item>Propagation continues to uncolored neighbors (value <c>-1</c>) in the 4 cartesian directions.</item>
        /// <item>Visited pixels are marked as <c>0</c> (External).</item>
        /// </list>
        ///
        /// <para>After the fill, any remaining pixels with value <c>-1</c> represent enclosed 
        /// holes within the shape and are converted to <c>2</c> (Internal).</para>
        /// </summary>
        public void PerformFloodFill()
        {
            // --- PHASE 1: INITIALIZATION (SEEDING) ---
            // We push all cells located on the perimeter boundaries.
            // If any of these cells are still unvisited (-1), the flood will start from them.
            for (int i = 0; i < this.nX; i++)
            {
                // Seeding from every border cell reaches every outside region, even ones the shape
                // splits from each other.
                this.PushFlood(i, 0);           // Bottom row
                this.PushFlood(i, this.nY - 1); // Top row
            }
            for (int j = 0; j < this.nY; j++)
            {
                this.PushFlood(0, j);           // Left column
                this.PushFlood(this.nX - 1, j); // Right column
            }

            // --- PHASE 2: CLASSIFICATION ---
            // Any cell still marked as -1 after the flood is guaranteed to be trapped
            // inside the shape (a hole). We bulk-update these to index 2.
            for (int i = 0; i < this.nX; i++)
            {
                // Cells the flood could not reach are enclosed by boundary cells and become 2.
                for (int j = 0; j < this.nY; j++)
                {
                    if (this.tab_bools[i, j] == -1)
                    {
                        this.tab_bools[i, j] = 2;
                    }
                }
            }
        }

        /// <summary>
        /// Helper method to initiate the DFS process from a specific grid coordinate.
        /// </summary>
        private void PushFlood(int startX, int startY)
        {
            // Only start if the cell is currently unvisited (-1)
            if (this.tab_bools[startX, startY] != -1) return;

            // Stack stores PixelCoord structs to track grid positions explicitly
            Stack<PixelCoord> stack = new Stack<PixelCoord>();
            stack.Push(new PixelCoord(startX, startY));

            while (stack.Count > 0)
            {
                PixelCoord current = stack.Pop();

                // Recursive/Iterative Constraint Check:
                // Ensure coordinates are within the array bounds and the cell has not been visited yet.
                if (current.X >= 0 && current.X < this.nX &&
                    current.Y >= 0 && current.Y < this.nY &&
                    this.tab_bools[current.X, current.Y] == -1)
                {
                    // Mark current pixel as External (Index 0)
                    this.tab_bools[current.X, current.Y] = 0;

                    // Expand search area: Cartesian adjacency (North, South, East, West)
                    // We use 4-way connectivity to prevent the flood from leaking through 
                    // diagonal gaps (thin lines) in the shape contour.
                    stack.Push(new PixelCoord(current.X + 1, current.Y)); // East
                    // Neighbours may fall outside the grid; they are filtered when popped, not
                    // when pushed.
                    stack.Push(new PixelCoord(current.X - 1, current.Y)); // West
                    stack.Push(new PixelCoord(current.X, current.Y + 1)); // North
                    stack.Push(new PixelCoord(current.X, current.Y - 1)); // South
                }
            }
        }

        /// <summary>
        /// Lightweight structure for grid coordinate management.
        /// </summary>
        private struct PixelCoord
        {
            public int X, Y;
            public PixelCoord(int x, int y) { this.X = x; this.Y = y; }
        }

        /// <summary>
        /// Returns a list of all 3D points corresponding to pixels marked as true (≥1).
        /// </summary>
        public List<Point3d> GetTruePointsIn2D()
        {
            var result = new List<Point3d>();
            for (int i = 0; i < this.nX; i++)
            {
                for (int j = 0; j < this.nY; j++)
                {
                    // Greater than 0 keeps both boundary (1) and enclosed (2) cells, and drops
                    // outside (0) and unvisited (-1).
                    if (this.tab_bools[i, j] > 0)
                    {
                        result.Add(this.GetPoint(i, j));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns a list of pixel center points with a specific index value.
        /// </summary>
        public List<Point3d> GetPointsIn2D(int index)
        {
            var result = new List<Point3d>();
            for (int i = 0; i < this.nX; i++)
            {
                for (int j = 0; j < this.nY; j++)
                {
                    if (this.tab_bools[i, j] == index)
                    {
                        result.Add(this.GetPoint(i, j));
                    }
                }
            }
            return result;
        }
    }
}
