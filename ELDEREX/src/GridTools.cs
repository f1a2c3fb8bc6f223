using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace ELDEREX
{
    public static class GridTools
    {
        /// <summary>
        /// Returns hexagonal grid points in world space near the mesh's footprint on the plane; an
        /// invalid or null mesh gives an empty list.
        /// </summary>
        public static List<Point3d> GenerateHexagonalGridOnMesh(Mesh mesh, Plane plane, double radius, double jitterAmount = 0.15, int seed = 42, bool shuffle = false)
        {
            if (mesh == null || !mesh.IsValid) return new List<Point3d>();

            
            BoundingBox bbox = mesh.GetBoundingBox(plane);
            bbox.Inflate(radius * 3); // Add padding to ensure grid extends beyond the mesh

            double dy = radius * Math.Sqrt(3.0) / 2.0;
            double dx = radius;

            // Row and column bounds are taken from the plane-aligned box and widened by one step
            // each way, so the lattice stays anchored at the plane origin rather than at the box
            // corner.
            int startRow = (int)Math.Floor(bbox.Min.Y / dy) - 1;
            int endRow = (int)Math.Ceiling(bbox.Max.Y / dy) + 1;
            int startCol = (int)Math.Floor(bbox.Min.X / dx) - 1;
            int endCol = (int)Math.Ceiling(bbox.Max.X / dx) + 1;

            System.Random rnd = new System.Random(seed);
            // Jitter is clamped to 0..0.4 of the radius, so a negative amount gives a plain grid
            // and large amounts cannot exceed 40% of a step.
            double actualJitter = radius * Math.Max(0, Math.Min(0.4, jitterAmount));

            
            double rayLength = bbox.Diagonal.Length + 10.0;

            List<Point3d> rawPoints = new List<Point3d>();
            HashSet<int> hitIndices = new HashSet<int>();
            RTree tree = new RTree();

            for (int row = startRow; row <= endRow; row++)
            {
                double y = row * dy;
                // Odd rows shift by half a step to form the hexagonal pattern; Math.Abs keeps
                // negative odd rows shifted too, since -1 % 2 is -1 in C#.
                double horizontalOffset = (Math.Abs(row) % 2 == 1) ? radius * 0.5 : 0.0;

                for (int col = startCol; col <= endCol; col++)
                {
                    // Two random draws are taken per cell whether or not the point is kept, so a
                    // given seed always yields the same layout for the same bounds.
                    double x = col * dx + horizontalOffset + (rnd.NextDouble() * 2.0 - 1.0) * actualJitter;
                    double finalY = y + (rnd.NextDouble() * 2.0 - 1.0) * actualJitter;

                    
                    Point3d worldPt = plane.PointAt(x, finalY);
                    int idx = rawPoints.Count;
                    rawPoints.Add(worldPt);

                    
                    // The ray runs both ways along the plane normal and is longer than the padded
                    // box diagonal, so a mesh on either side of the plane is reached.
                    Point3d start = worldPt - plane.ZAxis * rayLength;
                    Point3d end = worldPt + plane.ZAxis * rayLength;
                    Line ray = new Line(start, end);

                    var hits = Rhino.Geometry.Intersect.Intersection.MeshLine(mesh, ray, out int[] hitFaces);
                    if (hits != null && hits.Length > 0)
                    {
                        
                        hitIndices.Add(idx);
                        tree.Insert(new Point3d(x, finalY, 0), idx);
                    }
                }
            }

            // With no hits at all, the proximity pass could add nothing, so an empty list is
            // returned early.
            if (hitIndices.Count == 0) return new List<Point3d>();

            
            List<Point3d> filteredPoints = new List<Point3d>();
            for (int i = 0; i < rawPoints.Count; i++)
            {
                if (hitIndices.Contains(i))
                {
                    filteredPoints.Add(rawPoints[i]);
                }
                else
                {
                    
                    // Points without a hit are tested in plane (u, v) coordinates, matching the
                    // (x, finalY) keys stored in the tree, so a miss is kept when any hit lies
                    // within 1.2 * radius of it in the plane.
                    plane.ClosestParameter(rawPoints[i], out double u, out double v);
                    Point3d localPt = new Point3d(u, v, 0);

                    bool isNearHit = false;
                    // With dx = radius and row spacing radius * sqrt(3) / 2, every neighbour is
                    // about one radius away, so 1.2 * radius keeps a one-cell ring of misses
                    // around the hit region; jitter can push a neighbour past that reach.
                    Sphere searchSphere = new Sphere(localPt, radius * 1.2);
                    tree.Search(searchSphere, (sender, args) => {
                        isNearHit = true;
                        args.Cancel = true;
                    });

                    if (isNearHit)
                    {
                        filteredPoints.Add(rawPoints[i]);
                    }
                }
            }

            if (shuffle)
            {
                Tools.ShufflePoints(filteredPoints, seed);
            }

            return filteredPoints;
        }

        public static List<Point3d> GenerateHexagonalGrid2D(Box box, Plane plane, double radius, double jitterAmount = 0.15, int seed = 42, bool shuffle = false)
        {
            List<Point3d> pts = new List<Point3d>();
            // Half the box diagonal is the radius of a circle that covers the box from its centre
            // whatever its orientation; for a 10 x 10 x 0 box it is about 7.07.
            double diag = box.BoundingBox.Diagonal.Length / 2.0;
            double dy = radius * Math.Sqrt(3.0) / 2.0;
            double dx = radius;
            // One extra row and column beyond the circle keeps jittered edge points inside the
            // circle test from being lost.
            int rows = (int)Math.Ceiling(diag / dy) + 1;
            int cols = (int)Math.Ceiling(diag / dx) + 1;

            System.Random rnd = new System.Random(seed);
            double actualJitter = radius * Math.Max(0, Math.Min(0.4, jitterAmount));

            for (int i = -rows; i <= rows; i++)
            {
                double y = i * dy;
                double xOff = (Math.Abs(i) % 2 == 1) ? radius * 0.5 : 0.0;

                for (int j = -cols; j <= cols; j++)
                {
                    double x = j * dx + xOff + (rnd.NextDouble() * 2.0 - 1.0) * actualJitter;
                    double finalY = y + (rnd.NextDouble() * 2.0 - 1.0) * actualJitter;

                    // Points are kept inside the covering circle, so the result is round, not
                    // box-shaped, and is centred on the plane origin.
                    if (x * x + finalY * finalY <= diag * diag)
                    {
                        Point3d pt = plane.PointAt(x, finalY);
                        pts.Add(pt);
                    }
                }
            }
            
            if (shuffle)
            {
                Tools.ShufflePoints(pts, seed);
            }

            return pts;
        }

        public static List<Point3d> GenerateHexagonalGrid2D(Box box, double radius, Vector3d direction, double jitterAmount = 0.15, int seed = 42, bool shuffle = false)
        {
            List<Point3d> pts = new List<Point3d>();
            // Here the grid is centred on the box centre with its normal along direction; the
            // in-plane axes are picked by the Plane constructor.
            Plane plane = new Plane(box.Center, direction);
            double diag = box.BoundingBox.Diagonal.Length / 2.0;
            double dy = radius * Math.Sqrt(3.0) / 2.0;
            double dx = radius;
            int rows = (int)Math.Ceiling(diag / dy) + 1;
            int cols = (int)Math.Ceiling(diag / dx) + 1;

            System.Random rnd = new System.Random(seed);
            double actualJitter = radius * Math.Max(0, Math.Min(0.4, jitterAmount));

            for (int i = -rows; i <= rows; i++)
            {
                double y = i * dy;
                double xOff = (Math.Abs(i) % 2 == 1) ? radius * 0.5 : 0.0;

                for (int j = -cols; j <= cols; j++)
                {
                    double x = j * dx + xOff + (rnd.NextDouble() * 2.0 - 1.0) * actualJitter;
                    double finalY = y + (rnd.NextDouble() * 2.0 - 1.0) * actualJitter;

                    if (x * x + finalY * finalY <= diag * diag)
                    {
                        Point3d pt = plane.PointAt(x, finalY);
                        pts.Add(pt);
                    }
                }
            }

            if (shuffle)
            {
                Tools.ShufflePoints(pts, seed);
            }

            return pts;
        }

        public static List<Point3d> GenerateJitteredGrid2D(Box box, double spacing, Vector3d direction, int seed = 42)
        {
            List<Point3d> pts = new List<Point3d>();
            Plane plane = new Plane(box.Center, direction);
            double boxDiagonal = box.BoundingBox.Diagonal.Length / 2;
            System.Random rnd = new System.Random(seed);
            // Each intersection may move up to 40% of the spacing per axis, so neighbouring cells
            // cannot swap order along an axis.
            double jitter = spacing * 0.4; // Allow up to 40% jitter from the grid line

            // Generate grid lines with jittered intersections
            for (double x = -boxDiagonal; x <= boxDiagonal; x += spacing)
            {
                for (double y = -boxDiagonal; y <= boxDiagonal; y += spacing)
                {
                    // Jitter the grid intersection coordinates
                    double jitteredX = x + (rnd.NextDouble() * 2 - 1) * jitter;
                    double jitteredY = y + (rnd.NextDouble() * 2 - 1) * jitter;
                    
                    // Only add points within the circular boundary
                    if (jitteredX * jitteredX + jitteredY * jitteredY <= boxDiagonal * boxDiagonal)
                    {
                        pts.Add(plane.PointAt(jitteredX, jitteredY));
                    }
                }
            }
            
            // Shuffle points for better spatial distribution
            Tools.ShufflePoints(pts, seed);
            return pts;
        }
        public static List<Point3d> GenerateParametricGrid2D(Box box, double spacing, Vector3d direction)
        {
            List<Point3d> pts = new List<Point3d>();
            Plane plane = new Plane(box.Center, direction);
            double boxDiagonal = box.BoundingBox.Diagonal.Length / 2; // Use diagonal as radius to ensure circular coverage
            
            // Generate grid lines
            for (double x = -boxDiagonal; x <= boxDiagonal; x += spacing)
            {
                for (double y = -boxDiagonal; y <= boxDiagonal; y += spacing)
                {
                    // Only add points within the circular boundary
                    if (x * x + y * y <= boxDiagonal * boxDiagonal)
                    {
                        Point3d pt = plane.PointAt(x, y);
                        pts.Add(pt);
                    }
                }
            }
            return pts;
        }

        public static List<Point3d> GenerateParametricGrid2D_obsolete(Box box, double spacing, Vector3d direction)
        {
            List<Point3d> pts = new List<Point3d>();
            Plane plane = box.Plane;
            BoundingBox bbox = box.BoundingBox;
            
            // Generate grid lines
            for (double x = bbox.Min.X; x <= bbox.Max.X; x += spacing)
            {
                for (double y = bbox.Min.Y; y <= bbox.Max.Y; y += spacing)
                {
                    Point3d originalPt = new Point3d(x, y, bbox.Center.Z);
                    Point3d pt = plane.PointAt(x - plane.Origin.X, y - plane.Origin.Y);
                    
                    pts.Add(originalPt);
                }
            }
            return pts;
        }
    }
}
