/*
 * Extracts a binary skeleton from an image. Pixels brighter than the threshold are background, and
 * each foreground pixel is linked to a nearest background pixel by an exact squared-Euclidean
 * feature transform. A pixel joins the skeleton when it and its right or lower foreground
 * neighbour link to feature points far apart. ComputeFeatureTransform first finds the nearest
 * background along each row. It then runs a per-column lower envelope of parabolas, built from F
 * and Sep, to pick the best row. PruningCondition filters candidate pairs before ComputeSkeleton
 * marks them.
 */
using System;
using System.Drawing;


namespace ELDEREX
{
    /// <summary>
    /// Integer pixel coordinate, used both for pixel positions and for the feature points the
    /// transform stores.
    /// </summary>
    public struct Point2D
    {
        public int X;
        public int Y;

        public Point2D(int x, int y)
        {
            X = x;
            Y = y;
        }

        public double DistanceSquared(Point2D other)
        {
            int deltaX = X - other.X;
            int deltaY = Y - other.Y;
            return deltaX * deltaX + deltaY * deltaY;
        }

        public double Distance(Point2D other)
        {
            return Math.Sqrt(DistanceSquared(other));
        }
    }

    public static class IntegerMedialAxisTransform
    {
        /// <summary>
        /// Represents pruning types for the Integer Medial Axis Transform.
        /// </summary>
        public enum PruningType
        {
            /// <summary>
            /// No pruning is applied.
            /// </summary>
            None,

            /// <summary>
            /// Constant pruning is applied.
            /// </summary>
            Constant,

            /// <summary>
            /// Linear pruning is applied.
            /// </summary>
            Linear,

            /// <summary>
            /// Square root pruning is applied.
            /// </summary>
            SquareRoot
        }

        /// <summary>
        /// Returns a [width, height] mask with true on skeleton pixels; background pixels are never
        /// marked, because both pixels of each tested pair must be foreground.
        /// </summary>
        public static bool[,] ComputeSkeleton(Image img, double threshold, PruningType pruning = PruningType.None)
        {
            Bitmap bmp = new Bitmap(img);
            int width = img.Width;
            int height = img.Height;

            bool[,] isBackground = new bool[width, height];

            for (int y = 0; y < bmp.Height; y++)
            {
                for (int x = 0; x < bmp.Width; x++)
                {
                    // GetBrightness ranges from 0 to 1, so threshold uses that scale; a threshold
                    // of 1 or more leaves no background pixel.
                    isBackground[x, y] = bmp.GetPixel(x, y).GetBrightness() > threshold;
                }
            }

            Point2D[,] featureTransform = ComputeFeatureTransform(isBackground, width, height);

            bool[,] skeleton = new bool[width, height];

            // We'll check right and down neighbors only to avoid duplication
            int[] dx = { 1, 0 };
            int[] dy = { 0, 1 };

            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    if (isBackground[x, y])
                        continue;

                    for (int i = 0; i < 2; i++)
                    {
                        int x2 = x + dx[i];
                        int y2 = y + dy[i];

                        if (x2 >= width || y2 >= height)
                            continue;

                        if (isBackground[x2, y2])
                            continue;

                        Point2D pf = featureTransform[x, y];
                        Point2D qf = featureTransform[x2, y2];

                        double distSq = pf.DistanceSquared(qf);

                        // Skip if feature points are neighbors
                        if (distSq <= 1)
                            continue;

                        if (PruningCondition(distSq, pf, qf, new Point2D(x, y), new Point2D(x2, y2), pruning))
                        {
                            // Twice the projection of the feature difference onto the gap between
                            // the feature midpoint and the pixel midpoint; positive marks only p,
                            // negative only q, zero both. For p=(3,3), q=(4,3), pf=(0,3), qf=(7,3)
                            // it is 7*(0+7-3-4)=0, so both are marked.
                            int dot = (qf.X - pf.X) * (pf.X + qf.X - x - x2) + (qf.Y - pf.Y) * (pf.Y + qf.Y - y - y2);

                            if (dot >= 0)
                                skeleton[x, y] = true;
                            if (dot <= 0)
                                skeleton[x2, y2] = true;
                        }
                    }
                }
            }

            return skeleton;
        }

        /// <summary>
        /// Constant keeps pairs whose features are more than √2 apart. Linear compares distSq with
        /// half the squared length of (pf+qf)-(p+q). SquareRoot compares it with twice the dot of
        /// the pixel step and the feature difference, plus that length's root, plus 2. In the
        /// example above, sumX and sumY are 0, so Linear keeps distSq 49.
        /// </summary>
        private static bool PruningCondition(double distSq, Point2D pf, Point2D qf, Point2D p, Point2D q, PruningType type)
        {
            int sumX = pf.X + qf.X - p.X - q.X;
            int sumY = pf.Y + qf.Y - p.Y - q.Y;

            switch (type)
            {
                case PruningType.Constant:
                    return distSq > 2;

                case PruningType.Linear:
                    return distSq > 0.5 * (sumX * sumX + sumY * sumY);

                case PruningType.SquareRoot:
                    {
                        double d1 = 2 * ((p.X - q.X) * (pf.X - qf.X) + (p.Y - q.Y) * (pf.Y - qf.Y));
                        double d2 = Math.Sqrt(sumX * sumX + sumY * sumY);
                        double f12_1 = 2.0;
                        return distSq > d1 + d2 + f12_1;
                    }

                default:
                    return true; // No pruning
            }
        }

        /// <summary>
        /// Returns a nearest background pixel for each pixel; if the image has no background pixel
        /// at all, every entry stays the default (0,0).
        /// </summary>
        private static Point2D[,] ComputeFeatureTransform(bool[,] isBackground, int width, int height)
        {
            Point2D[,] f = new Point2D[width, height];
            int[,] g = new int[width, height];

            // 1. Horizontal scan
            for (int y = 0; y < height; y++)
            {
                // g1[x] is the distance from x to the nearest background pixel at or right of x,
                // and xf[x] is that pixel's column, or -1 if there is none; with B for background
                // and F for foreground, the row BFFB gives g1 = 0,2,1,0.
                int[] g1 = new int[width];
                int[] xf = new int[width];

                // Right-to-left scan
                if (isBackground[width - 1, y])
                {
                    g1[width - 1] = 0;
                    xf[width - 1] = width - 1;
                }
                else
                {
                    g1[width - 1] = int.MaxValue >> 2; // Use a large number instead of infinity
                    xf[width - 1] = -1;
                }

                for (int x = width - 2; x >= 0; x--)
                {
                    if (isBackground[x, y])
                    {
                        g1[x] = 0;
                        xf[x] = x;
                    }
                    else
                    {
                        g1[x] = g1[x + 1] + 1;
                        xf[x] = xf[x + 1];
                    }
                }

                // Left-to-right scan
                if (xf[0] != -1)
                {
                    // xf[0] is -1 only when the row holds no background pixel, so this test and
                    // the same test in the loop below decide for the whole row whether a feature
                    // exists.
                    f[0, y] = new Point2D(xf[0], y);
                    g[0, y] = (0 - xf[0]) * (0 - xf[0]);
                }
                else
                {
                    g[0, y] = int.MaxValue >> 2;
                }

                for (int x = 1; x < width; x++)
                {
                    if (xf[0] != -1)
                    {
                        // Keeps the left neighbour's feature unless the nearest background on the
                        // right is closer; in row BFFB, x=1 keeps column 0 (1 ≤ 2), while x=2
                        // switches to column 3 (2 > 1).
                        if (x - f[x - 1, y].X <= g1[x])
                        {
                            f[x, y] = f[x - 1, y];
                        }
                        else
                        {
                            f[x, y] = new Point2D(x + g1[x], y);
                        }
                        g[x, y] = (x - f[x, y].X) * (x - f[x, y].X);
                    }
                    else
                    {
                        g[x, y] = int.MaxValue >> 2;
                    }
                }
            }

            // 2. Vertical scan
            Point2D[,] result = new Point2D[width, height];

            for (int x = 0; x < width; x++)
            {
                // q holds the rows whose parabolas form the lower envelope, and vertical holds the
                // first row each one wins; w indexes the top entry, and vertical[0] stays 0.
                int[] q = new int[height];
                int[] vertical = new int[height];
                int w = 0;
                q[0] = 0;
                vertical[0] = 0;
                int a = 1;
                while (a < height)
                {
                    // Pops entries that row a's parabola already beats at their start row, since
                    // those entries can win no later row.
                    while ((w > -1) && F(vertical[w], q[w], g[x, q[w]], x) > F(vertical[w], a, g[x, a], x))
                    {
                        w--;
                    }
                    if (w < 0)
                    {
                        w = 0;
                        // Row a beats every kept parabola, so it alone covers the column from row
                        // 0.
                        q[0] = a;
                    }
                    else
                    {
                        // 1 + Sep is taken as the first row where a beats q[w]; a start at or past
                        // height means a wins no row in this column, so it is not pushed.
                        int h = 1 + Sep(q[w], a, g[x, q[w]], g[x, a]);
                        if (h < height)
                        {
                            w++;
                            q[w] = a;
                            vertical[w] = h;
                        }
                    }
                    a++;
                }

                // Walks bottom-up, giving each row the horizontal feature of its winning row and
                // popping an entry once its start row is reached.
                for (int y = height - 1; y >= 0; y--)
                {
                    int s = q[w];
                    result[x, y] = f[x, s];
                    if (y == vertical[w])
                    {
                        w--;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Squared distance from row i to the feature found for row u: the vertical gap squared
        /// plus gu, row u's squared horizontal distance.
        /// </summary>
        private static int F(int i, int u, int gu, int dummy)
        {
            return (i - u) * (i - u) + gu;
        }

        /// <summary>
        /// Solves F(r,i,gi)=F(r,u,gu) for r with integer division; for example, i=0, u=2, gi=4,
        /// gu=0 gives (4-0+0-4)/4 = 0.
        /// </summary>
        private static int Sep(int i, int u, int gi, int gu)
        {
            return (u * u - i * i + gu - gi) / (2 * (u - i));
        }
    }


}
