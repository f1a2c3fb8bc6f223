/*
 * Turns bitmap images into boolean masks, thins those masks to one-pixel-wide skeletons, and
 * converts masks back into points, line segments or a black-and-white image. Masks are indexed [x,
 * y], with true marking a dark pixel below a threshold. ZhangSuenThinning repeats two removal
 * passes until neither clears a pixel. Each pass reads a snapshot copy and writes to the caller's
 * array, so pixels removed earlier in a pass do not change the tests for later pixels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;

namespace ELDEREX
{
    public static class ImageThinner1
    {
        /// <summary>
        /// Copies each row into a new array, so the rows are not shared; reference-type elements
        /// are still shared.
        /// </summary>
        public static T[][] ArrayClone<T>(T[][] A)
        {
            return A.Select(a => a.ToArray()).ToArray();
        }

        public static T[,] ArrayClone<T>(T[,] A)
        {
            T[,] ret = new T[A.GetLength(0), A.GetLength(1)];
            int m = A.GetLength(0);
            int n = A.GetLength(1);
            for (int i = 0; i < m; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    ret[i, j] = A[i, j];
                }
            }
            return ret;
        }

        /// <summary>
        /// GetBrightness returns a value from 0 to 1, so the limit is on the same scale; for
        /// example, with limit 0.5 a mid-grey of brightness 0.6 is false and a dark pixel of 0.2 is
        /// true.
        /// </summary>
        public static bool[,] Image2BoolBrightness(Image img, double limit)
        {
            Bitmap bmp = new Bitmap(img);
            bool[,] s = new bool[bmp.Width, bmp.Height];
            for (int y = 0; y < bmp.Height; y++)
            {
                for (int x = 0; x < bmp.Width; x++)
                {
                    double brig = bmp.GetPixel(x, y).GetBrightness();
                    s[x, y] = brig < limit;
                }
            }

            return s;
        }

        public static bool[,] Image2BoolRed(Image img, double limit)
        {
            Bitmap bmp = new Bitmap(img);
            bool[,] s = new bool[bmp.Width, bmp.Height];
            for (int y = 0; y < bmp.Height; y++)
            {
                for (int x = 0; x < bmp.Width; x++)
                {
                    double brig = bmp.GetPixel(x, y).R;
                    // Scales the 0–255 channel to 0–1 so the limit is on the same scale as in
                    // Image2BoolBrightness; for example, R = 100 gives 0.39, which is true for a
                    // limit of 0.5.
                    brig /= 255;
                    s[x, y] = brig < limit;
                }
            }

            return s;
        }

        public static bool[,] Image2BoolGreen(Image img, double limit)
        {
            Bitmap bmp = new Bitmap(img);
            bool[,] s = new bool[bmp.Width, bmp.Height];
            for (int y = 0; y < bmp.Height; y++)
            {
                for (int x = 0; x < bmp.Width; x++)
                {
                    double brig = bmp.GetPixel(x, y).G;
                    brig /= 255;
                    s[x, y] = brig < limit;
                }
            }

            return s;
        }

        /// <summary>
        /// Flips rows so that image "up" becomes +Y: with height 10, row 0 maps to y = 10 and row 9
        /// to y = 1, so Y runs from 1 to the height, not from 0.
        /// </summary>
        public static List<Point3d> Bool2ListOfPoints(bool[,] s)
        {
            List<Point3d> lst_res = new List<Point3d>();

            int y_mem = s.GetLength(1);
            int x_mem = s.GetLength(0);

            for (int y = 0; y < y_mem; y++)
            {
                for (int x = 0; x < x_mem; x++)
                {
                    if (s[x, y])
                    {
                        lst_res.Add(new Point3d(x, y_mem - y, 0));
                    }
                }
            }

            return lst_res;
        }

        /// <summary>
        /// Connects neighbouring true cells with unit-length segments, using the same row flip as
        /// Bool2ListOfPoints. The loops stop one short of the last row and column, so cells there
        /// never start a segment but can still be end points.
        /// </summary>
        public static List<Line> Bool2ListOfLines(bool[,] s)
        {
            int y_mem = s.GetLength(1);
            int x_mem = s.GetLength(0);

            List<Line> lst_res = new List<Line>();
            for (int y = 0; y < y_mem - 1; y++)
            {
                for (int x = 0; x < x_mem - 1; x++)
                {
                    if (s[x, y])
                    {
                        // horizontal
                        if (s[x + 1, y])
                        {
                            lst_res.Add(new Line(new Point3d(x, y_mem - y, 0), new Point3d(x + 1, y_mem - y, 0)));
                        }
                        // diag
                        if (s[x + 1, y + 1])
                        {
                            // A diagonal is added only when both orthogonal cells between its ends
                            // are false; otherwise the right and lower segments already join the
                            // two cells and the diagonal would add a shortcut.
                            if (!s[x + 1, y])
                            {
                                if (!s[x, y + 1])
                                {
                                    lst_res.Add(new Line(new Point3d(x, y_mem - y, 0), new Point3d(x + 1, y_mem - (y + 1), 0)));
                                }
                            }
                        }
                        //diag prime
                        if (y - 1 >= 0 && s[x + 1, y - 1])
                        {
                            if (!s[x + 1, y])
                            {
                                if (!s[x, y - 1])
                                {
                                    lst_res.Add(new Line(new Point3d(x, y_mem - y, 0), new Point3d(x + 1, y_mem - (y - 1), 0)));
                                }
                            }
                        }

                        // vertical
                        if (s[x, y + 1])
                        {
                            lst_res.Add(new Line(new Point3d(x, y_mem - y, 0), new Point3d(x, y_mem - (y + 1), 0)));
                        }
                    }
                }
            }
            return lst_res;
        }

        public static System.Drawing.Image Bool2Image(bool[,] s)
        {
            // Starts from an all-white bitmap and paints only true cells black, giving the inverse
            // of Image2BoolBrightness for a pure black-and-white image.
            Bitmap bmp = new Bitmap(s.GetLength(0), s.GetLength(1));
            using (var graphics = Graphics.FromImage(bmp))
            {
                graphics.Clear(System.Drawing.Color.White);
            }
            for (int y = 0; y < bmp.Height; y++)
            {
                for (int x = 0; x < bmp.Width; x++)
                {
                    if (s[x, y])
                    {
                        bmp.SetPixel(x, y, System.Drawing.Color.Black);
                    }
                }
            }

            return bmp;
        }

        public static bool[,] ZhangSuenThinning(bool[,] s)
        {
            // The working copy is the snapshot that each step reads; it is refreshed after every
            // step, so the second step sees the removals made by the first.
            bool[,] work_matrix = ArrayClone(s);
            int c = 0; //change counter
            do
            {
                c = step(1, work_matrix, s);
                work_matrix = ArrayClone(s);
                c += step(2, work_matrix, s);
                work_matrix = ArrayClone(s);
            } while (c > 0);

            // The input array itself is thinned in place and also returned.
            return s;
        }

        /// <summary>
        /// Skips the outer border so that every neighbour index from x-1 to x+1 and y-1 to y+1 is
        /// in range; border pixels are never removed. Only pixels that were true count as changes,
        /// so clearing an already false pixel does not keep the outer loop running.
        /// </summary>
        private static int step(int stepNo, bool[,] temp, bool[,] s)
        {
            int count = 0;
            int m = temp.GetLength(0);
            int n = temp.GetLength(1);
            for (int i = 1; i < m - 1; i++)
            {
                for (int j = 1; j < n - 1; j++)
                {
                    if (SuenThinningAlg(i, j, temp, stepNo == 2))
                    {
                        if (s[i, j])
                        {
                            count++;
                        }
                        s[i, j] = false;
                    }
                }
            }
            return count;
        }
        //8 neighborhood processing:

        //P9|P2|P3
        //P8|P1|P4
        //P7|P6|P5
        private static bool SuenThinningAlg(int x, int y, bool[,] s, bool even)
        {
            bool P2, P3, P4, P6;
            P2 = s[x, y - 1];
            P3 = s[x + 1, y];
            P4 = s[x, y + 1];
            P6 = s[x - 1, y];

            int blackNeighbours = NumberOfNonZeroNeighbors(x, y, s);
            // condB keeps end points (one neighbour) and interior pixels (seven or eight
            // neighbours) from being removed.
            bool condB = blackNeighbours >= 2 && blackNeighbours <= 6;

            int z0 = NumberOfZeroToOneTransitionFromP9(x, y, s);
            // condC requires exactly one false-to-true change around the ring, so removing the
            // pixel cannot split the shape into two parts.
            bool condC = z0 == 1;

            if (condB && condC)
            {
                // Each step tests a different pair of triples among the up, right, down and left
                // neighbours, so the two steps remove pixels from opposite sides in turn.
                if (even)
                {
                    if (!(P2 && P3 && P6) && !(P2 && P4 && P6))
                    {
                        return true;
                    }
                }
                else
                {
                    if (!(P2 && P3 && P4) && !(P3 && P4 && P6))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private static int NumberOfZeroToOneTransitionFromP9(int x, int y, bool[,] s)
        {
            bool P2, P3, P4, P5, P6, P7, P8, P9;

            P2 = s[x, y - 1];
            P3 = s[x + 1, y - 1];
            P4 = s[x + 1, y];
            P5 = s[x + 1, y + 1];
            P6 = s[x, y + 1];
            P7 = s[x - 1, y + 1];
            P8 = s[x - 1, y];
            P9 = s[x - 1, y - 1];
            // Walks the eight neighbours in a closed ring, from P2 back to P2, and counts each
            // false cell followed by a true cell; for example, a ring with a single run of true
            // cells gives 1.
            return Convert.ToInt32(!P2 && P3) + Convert.ToInt32(!P3 && P4) + Convert.ToInt32(!P4 && P5) + Convert.ToInt32(!P5 && P6) + Convert.ToInt32(!P6 && P7) + Convert.ToInt32(!P7 && P8) + Convert.ToInt32(!P8 && P9) + Convert.ToInt32(!P9 && P2);
        }

        private static int NumberOfNonZeroNeighbors(int x, int y, bool[,] s)
        {
            int count = 0;
            if (s[x - 1, y]) count++;
            if (s[x - 1, y + 1]) count++;
            if (s[x - 1, y - 1]) count++;
            if (s[x, y + 1]) count++;
            if (s[x, y - 1]) count++;
            if (s[x + 1, y]) count++;
            if (s[x + 1, y + 1]) count++;
            if (s[x + 1, y - 1]) count++;
            return count;
        }

    }
}
