/*
 * Builds a draft-compliant heightfield mesh over a part, as seen along a chosen plane's normal.
 * The part is moved into the plane's local frame, and a padded grid is filled with the heights of
 * its top (upper draft) or underside (lower draft). One of three propagation routines then spreads
 * each height outward so that no cell drops below a neighbour's height minus the draft slope.
 * Lower drafts negate the grid around propagation so the same max-based routines serve both modes.
 * The grid is then clamped at local Z 0, turned into a quad mesh and mapped back to world space.
 */
using System;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace ELDEREX
{
    public static class HeightfieldDraftGenerator
    {
        /// <summary>
        /// Returns null for a missing, invalid or vertex-less mesh, or when the grid would have
        /// fewer than two nodes in either direction. cellSize is the node spacing in plane units,
        /// and draftDegree sets the slope as tan(draftDegree) of horizontal run per unit of height.
        /// </summary>
        public static Mesh CreateDraftHeightfieldMesh(Mesh mesh, Plane plane, double draftDegree, double cellSize, DraftMode draftMode, SamplingMethod sampling, PropagationMethod propagation)
        {
            if (mesh == null || !mesh.IsValid || mesh.Vertices.Count == 0) return null;

            // All grid work happens in the plane's frame, where the plane's normal is local Z;
            // fromPlane takes the finished mesh back to world space.
            Transform toPlane = Transform.ChangeBasis(Plane.WorldXY, plane);
            Transform fromPlane = Transform.ChangeBasis(plane, Plane.WorldXY);

            Mesh meshLocal = mesh.DuplicateMesh();
            meshLocal.Transform(toPlane);

            BoundingBox bbox = meshLocal.GetBoundingBox(true);
            double xMinch = bbox.Min.X;
            double yMinch = bbox.Min.Y;
            double xMaxch = bbox.Max.X;
            double yMaxch = bbox.Max.Y;

            // The tangent is floored at 1e-6 so a 0° draft gives a finite normalSlope of 1e6, an
            // almost vertical wall. At 5°, tan ≈ 0.0875 and normalSlope ≈ 11.43, which is the
            // height lost per unit of horizontal distance.
            double tanSlope = Math.Max(Math.Tan(draftDegree * Math.PI / 180.0), 1e-6);
            double normalSlope = 1.0 / tanSlope;

            double boxHeight = bbox.Max.Z - bbox.Min.Z;
            // The padding is the horizontal run a sloped wall needs to fall the part's full
            // height, with a floor of two cells. A height of 50 at 5° needs 4.37, but with
            // cellSize 3 the floor of 6 wins.
            double padding = boxHeight * tanSlope;
            padding = Math.Max(padding, cellSize * 2.0);

            xMinch -= padding;
            xMaxch += padding;
            yMinch -= padding;
            yMaxch += padding;

            // Node counts include both ends. A padded width of 112 with cellSize 3 gives
            // ceil(37.33) + 1 = 39 nodes spanning 114, so the last node reaches the padded
            // maximum.
            int cols = (int)Math.Ceiling((xMaxch - xMinch) / cellSize) + 1;
            int rows = (int)Math.Ceiling((yMaxch - yMinch) / cellSize) + 1;

            if (cols < 2 || rows < 2) return null;

            double[,] heightGrid = new double[cols, rows];
            // Cells that get no sample stay one padding beyond the part on the far side: below it
            // for upper drafts and above it for lower drafts.
            double baseHeight = (draftMode == DraftMode.UpperDraft) ? bbox.Min.Z - padding : bbox.Max.Z + padding;

            for (int c = 0; c < cols; c++)
            {
                for (int r = 0; r < rows; r++)
                {
                    heightGrid[c, r] = baseHeight;
                }
            }

            if (sampling == SamplingMethod.VertexOnly)
            {
                foreach (Point3f vtx in meshLocal.Vertices)
                {
                    Point3d pt = new Point3d(vtx);
                    // Each vertex snaps to its nearest node. A large face with no vertex over a
                    // cell therefore leaves that cell at baseHeight.
                    int c = (int)Math.Round((pt.X - xMinch) / cellSize);
                    int r = (int)Math.Round((pt.Y - yMinch) / cellSize);
                    if (c >= 0 && c < cols && r >= 0 && r < rows)
                    {
                        // Several vertices can land on one node. The highest wins for upper drafts
                        // and the lowest for lower drafts.
                        if (draftMode == DraftMode.UpperDraft)
                            heightGrid[c, r] = Math.Max(heightGrid[c, r], pt.Z);
                        else
                            heightGrid[c, r] = Math.Min(heightGrid[c, r], pt.Z);
                    }
                }
            }
            else
            {
                if (meshLocal.Normals.Count == 0)
                    meshLocal.RebuildNormals();

                for (int c = 0; c < cols; c++)
                {
                    double px = xMinch + c * cellSize;
                    for (int r = 0; r < rows; r++)
                    {
                        double py = yMinch + r * cellSize;
                        // For an upper draft the ray starts above the whole part, so the hit is the
                        // topmost surface. For a lower draft it starts below, so the hit is the underside.
                        Ray3d ray = (draftMode == DraftMode.LowerDraft)
                            ? new Ray3d(new Point3d(px, py, bbox.Min.Z - padding * 2.0), Vector3d.ZAxis)
                            : new Ray3d(new Point3d(px, py, bbox.Max.Z + padding * 2.0), -Vector3d.ZAxis);
                        // MeshRay returns a negative parameter on a miss. The direction has unit
                        // length, so t is the distance travelled from the start point.
                        double t = Intersection.MeshRay(meshLocal, ray);

                        if (t >= 0)
                        {
                            Point3d hit = ray.PointAt(t);
                            heightGrid[c, r] = hit.Z;
                        }
                        else
                        {
                            // On a miss, the closest mesh point to the node at local Z 0 is used
                            // only if it lies within one cell of the node in both X and Y. This
                            // catches nodes just off the mesh edge; any other cell keeps
                            // baseHeight.
                            Point3d closePt = meshLocal.ClosestPoint(new Point3d(px, py, 0));
                            if (Math.Abs(closePt.X - px) <= cellSize && Math.Abs(closePt.Y - py) <= cellSize)
                            {
                                heightGrid[c, r] = closePt.Z;
                            }
                        }
                    }
                }
            }

            // The propagation routines can only raise a cell toward a neighbour's height minus the
            // slope. Negating a lower-draft grid turns its lowest values into the highest, so the
            // same routines push heights downward; the second negation restores the sign before
            // clamping.
            if (draftMode == DraftMode.LowerDraft)
            {
                for (int c = 0; c < cols; c++)
                    for (int r = 0; r < rows; r++)
                        heightGrid[c, r] = -heightGrid[c, r];
            }

            // normalSlope is passed as each routine's slope argument, so every unit of horizontal
            // distance from a sampled cell lowers the allowed height by normalSlope.
            switch (propagation)
            {
                case PropagationMethod.ExactEuclidean:
                    PropagateDraftSlopeExactEuclidean(heightGrid, cols, rows, xMinch, yMinch, cellSize, normalSlope);
                    break;
                case PropagationMethod.Circular:
                    PropagateDraftSlopeCircular(heightGrid, cols, rows, cellSize, normalSlope);
                    break;
                case PropagationMethod.Standard:
                default:
                    PropagateDraftSlopeStandard8Dir(heightGrid, cols, rows, cellSize, normalSlope);
                    break;
            }

            if (draftMode == DraftMode.LowerDraft)
            {
                for (int c = 0; c < cols; c++)
                    for (int r = 0; r < rows; r++)
                        heightGrid[c, r] = -heightGrid[c, r];
            }

            // Clamp so the bottom of the mold hull is completely flat and anchored at exactly 0.0 Z-value
            for (int c = 0; c < cols; c++)
            {
                for (int r = 0; r < rows; r++)
                {
                    // This runs in the plane's frame after the sign is restored, so 0.0 is the
                    // plane itself. For an upper draft, unsampled cells at Min.Z minus padding are
                    // lifted to it whenever that level lies below the plane.
                    if (heightGrid[c, r] < 0.0)
                    {
                        heightGrid[c, r] = 0.0;
                    }
                }
            }

            // Build output mesh — cols=X-count, rows=Y-count
            Mesh resultMesh = new Mesh();
            // Vertices go row by row, so node (c, r) has index r * cols + c, which the face loop
            // relies on.
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    double x = xMinch + c * cellSize;
                    double y = yMinch + r * cellSize;
                    double z = heightGrid[c, r];
                    resultMesh.Vertices.Add(x, y, z);
                }
            }

            for (int r = 0; r < rows - 1; r++)
            {
                for (int c = 0; c < cols - 1; c++)
                {
                    // The corners run +X, then +Y, then back along -X, which is a
                    // counter-clockwise loop seen from local +Z.
                    int v0 = r * cols + c;
                    int v1 = r * cols + (c + 1);
                    int v2 = (r + 1) * cols + (c + 1);
                    int v3 = (r + 1) * cols + c;
                    resultMesh.Faces.AddFace(v0, v1, v2, v3);
                }
            }

            resultMesh.Transform(fromPlane);
            resultMesh.Normals.ComputeNormals();
            resultMesh.Compact();

            return resultMesh;
        }

        /// <summary>
        /// Performs two-pass eight-neighbour chamfer propagation. Each cell keeps the higher of its
        /// own value and a neighbour's value minus the step cost. A diagonal step costs √2 straight
        /// steps, so the falloff around a peak is octagonal. With cellSize 1 and slope 2, a peak of
        /// 10 gives 8 one cell across, 7.17 one diagonal away, and 5.17 at a knight's move, where
        /// the true distance would give 5.53.
        /// </summary>
        public static void PropagateDraftSlopeStandard8Dir(double[,] grid, int cols, int rows, double cellSize, double tanSlope)
        {
            double vertEdge = cellSize * tanSlope;
            double diagEdge = cellSize * Math.Sqrt(2.0) * tanSlope;

            // The forward pass pulls from the left cell and the three previous-row cells, all
            // already visited in this scan order; the backward pass mirrors it from the
            // bottom-right.
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    double h = grid[c, r];
                    if (c > 0) h = Math.Max(h, grid[c - 1, r] - vertEdge);
                    if (r > 0) h = Math.Max(h, grid[c, r - 1] - vertEdge);
                    if (c > 0 && r > 0) h = Math.Max(h, grid[c - 1, r - 1] - diagEdge);
                    if (c < cols - 1 && r > 0) h = Math.Max(h, grid[c + 1, r - 1] - diagEdge);
                    grid[c, r] = h;
                }
            }

            for (int r = rows - 1; r >= 0; r--)
            {
                for (int c = cols - 1; c >= 0; c--)
                {
                    double h = grid[c, r];
                    if (c < cols - 1) h = Math.Max(h, grid[c + 1, r] - vertEdge);
                    if (r < rows - 1) h = Math.Max(h, grid[c, r + 1] - vertEdge);
                    if (c < cols - 1 && r < rows - 1) h = Math.Max(h, grid[c + 1, r + 1] - diagEdge);
                    if (c > 0 && r < rows - 1) h = Math.Max(h, grid[c - 1, r + 1] - diagEdge);
                    grid[c, r] = h;
                }
            }
        }

        /// <summary>
        /// Each raised cell is a seed. Instead of summing step costs, a cell tests the seed held by
        /// each adjacent cell, using the straight-line distance to that seed's own position. If the
        /// projected height beats the cell's current height, the cell takes both the height and the
        /// seed and passes it on later in the scan. With slope 2, a seed of 10 at a knight's move
        /// projects 10 − 2·√5 ≈ 5.53.
        /// </summary>
        public static void PropagateDraftSlopeExactEuclidean(double[,] heightGrid, int cols, int rows, double xMin, double yMin, double cellSize, double tanSlope)
        {
            SourceSeed[,] seeds = new SourceSeed[cols, rows];

            // The corner cell lies in the padding and serves as the background level. Only cells
            // more than 1e-6 above it become seeds, so flat background never propagates.
            double baseHeight = heightGrid[0, 0];
            for (int c = 0; c < cols; c++)
            {
                for (int r = 0; r < rows; r++)
                {
                    if (heightGrid[c, r] > baseHeight + 1e-6)
                    {
                        seeds[c, r] = new SourceSeed
                        {
                            X = xMin + c * cellSize,
                            Y = yMin + r * cellSize,
                            Z = heightGrid[c, r],
                            HasValue = true
                        };
                    }
                }
            }

            void EvaluateNeighbor(int c, int r, int nc, int nr)
            {
                if (!seeds[nc, nr].HasValue) return;

                var seed = seeds[nc, nr];
                double px = xMin + c * cellSize;
                double py = yMin + r * cellSize;
                double dx = px - seed.X;
                double dy = py - seed.Y;
                double distance = Math.Sqrt(dx * dx + dy * dy);
                double projectedZ = seed.Z - (distance * tanSlope);

                if (projectedZ > heightGrid[c, r])
                {
                    heightGrid[c, r] = projectedZ;
                    seeds[c, r] = seed;
                }
            }

            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    if (c > 0) EvaluateNeighbor(c, r, c - 1, r);
                    if (r > 0) EvaluateNeighbor(c, r, c, r - 1);
                    if (c > 0 && r > 0) EvaluateNeighbor(c, r, c - 1, r - 1);
                    if (c < cols - 1 && r > 0) EvaluateNeighbor(c, r, c + 1, r - 1);
                }
            }

            for (int r = rows - 1; r >= 0; r--)
            {
                for (int c = cols - 1; c >= 0; c--)
                {
                    if (c < cols - 1) EvaluateNeighbor(c, r, c + 1, r);
                    if (r < rows - 1) EvaluateNeighbor(c, r, c, r + 1);
                    if (c < cols - 1 && r < rows - 1) EvaluateNeighbor(c, r, c + 1, r + 1);
                    if (c > 0 && r < rows - 1) EvaluateNeighbor(c, r, c - 1, r + 1);
                }
            }
        }

        /// <summary>
        /// Works like the eight-neighbour routine but adds knight-move offsets costing √5 steps,
        /// which makes the falloff closer to a circle. With slope 2, a peak of 10 gives exactly 10
        /// − 2·√5 ≈ 5.53 at a knight's move.
        /// </summary>
        public static void PropagateDraftSlopeCircular(double[,] grid, int cols, int rows, double cellSize, double tanSlope)
        {
            // Each entry is half of a symmetric neighbour pair; the backward pass reaches the
            // other half by flipping the sign. dist already includes the slope, so it is the
            // height drop across that offset.
            var offsets = new[]
            {
                (cOffset: 1, rOffset: 0, dist: cellSize * 1.0 * tanSlope),
                (cOffset: 0, rOffset: 1, dist: cellSize * 1.0 * tanSlope),
                (cOffset: 1, rOffset: 1, dist: cellSize * Math.Sqrt(2.0) * tanSlope),
                (cOffset: 1, rOffset: -1, dist: cellSize * Math.Sqrt(2.0) * tanSlope),
                (cOffset: 2, rOffset: 1, dist: cellSize * Math.Sqrt(5.0) * tanSlope),
                (cOffset: 1, rOffset: 2, dist: cellSize * Math.Sqrt(5.0) * tanSlope),
                (cOffset: 2, rOffset: -1, dist: cellSize * Math.Sqrt(5.0) * tanSlope),
                (cOffset: 1, rOffset: -2, dist: cellSize * Math.Sqrt(5.0) * tanSlope)
            };

            // Some forward offsets read the next one or two rows, which that pass has not updated
            // yet. Repeating the pair of passes lets values that arrive late reach those cells.
            int iterations = 2;

            for (int iter = 0; iter < iterations; iter++)
            {
                for (int r = 0; r < rows; r++)
                {
                    for (int c = 0; c < cols; c++)
                    {
                        double currentHeight = grid[c, r];
                        foreach (var offset in offsets)
                        {
                            int neighborC = c - offset.cOffset;
                            int neighborR = r - offset.rOffset;
                            if (neighborC >= 0 && neighborC < cols && neighborR >= 0 && neighborR < rows)
                            {
                                double projected = grid[neighborC, neighborR] - offset.dist;
                                currentHeight = Math.Max(currentHeight, projected);
                            }
                        }
                        grid[c, r] = currentHeight;
                    }
                }

                for (int r = rows - 1; r >= 0; r--)
                {
                    for (int c = cols - 1; c >= 0; c--)
                    {
                        double currentHeight = grid[c, r];
                        foreach (var offset in offsets)
                        {
                            int neighborC = c + offset.cOffset;
                            int neighborR = r + offset.rOffset;
                            if (neighborC >= 0 && neighborC < cols && neighborR >= 0 && neighborR < rows)
                            {
                                double projected = grid[neighborC, neighborR] - offset.dist;
                                currentHeight = Math.Max(currentHeight, projected);
                            }
                        }
                        grid[c, r] = currentHeight;
                    }
                }
            }
        }
    }
}
