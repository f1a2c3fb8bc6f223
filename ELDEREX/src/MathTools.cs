/*
 * Provides stateless numeric helpers for geometry code. They cover vector angles and a dominant
 * direction, interval and index sampling, permutations, periodic waves with period 2π, min–max
 * rescaling, easing and interpolation curves, and small matrix operations. Each method works only
 * from its arguments and returns a new value or list, and no method depends on another being
 * called first. The few internal links are plain composition: DivideInterval builds on
 * DivideUnitInterval, Permute recurses through DoPermute and Swap, and BumpPower is built from g.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;


namespace ELDEREX
{
    public static class MathTools
    {
        #region Continuous function
        /// <summary>
        /// Returns the largest pairwise angle in radians, with each angle folded into [0, π/2].
        /// Lists with fewer than two vectors return 0.
        /// </summary>
        public static double GetMaxAngleBetweenVectors(List<Vector3d> vectors)
        { //angle may not be exacte, deal with uncorrect vectors
            double maxDegree = 0;
            for (int i = 0; i < vectors.Count - 1; i++)
            {
                for (int j = i + 1; j < vectors.Count; j++)
                {
                    double angle = Vector3d.VectorAngle(vectors[i], vectors[j]);
                    // Folding treats opposite vectors as parallel. For example, X and -X give
                    // VectorAngle π, which becomes 0, so only the line of each vector matters, not
                    // its sign.
                    if (angle > Math.PI / 2)
                    {
                        angle = Math.PI - angle;
                    }

                    if (angle > maxDegree)
                    {
                        maxDegree = angle;
                    }

                }
            }
            return maxDegree;
        }

        /// <summary>
        /// Example: 0.3 and 2.7 give [0.3, 1, 2, 2.7]. 0.3 is kept because it is 0.7 from its
        /// ceiling 1, the integers 1..2 follow, and 2.7 is kept because it is 0.7 past 2. The
        /// arguments may come in either order. Equal fractional bounds such as 0.5 and 0.5 give
        /// just [0.5].
        /// </summary>
        public static List<double> GetAllIndexes(double minValue, double maxValue, double threshold = 1E-10)
        { // calculates all the integer indexes between minValue and maxValue. 
            threshold = Math.Min(threshold, 0.5);
            threshold = Math.Max(double.Epsilon, threshold); // for threshold at 0 value, fractionnal part never equal 0 (1.0000 - 1 <> 0). So, need a little value of threshold to get correct result.

            double firstValue = Math.Min(minValue, maxValue);
            double lastValue = Math.Max(minValue, maxValue);
            List<double> result = new List<double>();
            int firstInt = (int)Math.Ceiling(firstValue);
            // An end that lies within threshold of the next integer is left out, so that integer
            // is not listed twice. With 1.0 as the lower bound, only the integer 1 appears.
            if (Math.Abs(firstInt - firstValue) > threshold)
            {
                result.Add(firstValue);
            }
            int lastInt = (int)Math.Floor(lastValue); //floor to be sure  beiung between minValue and maxValue
            if (firstInt <= lastInt)
            {
                for (int index = firstInt; index <= lastInt; index++)
                {
                    result.Add(index);
                }
            }
            // The upper bound is compared with the last entry already added, so an upper bound
            // that is an integer does not duplicate it.
            if (Math.Abs(lastValue - result[result.Count - 1]) > threshold)
            {
                result.Add(lastValue);
            }

            return result;
        }

        /// <summary>
        /// Keeps only the points whose x is larger than every x kept before it, so the returned x
        /// array strictly increases. tab_y is indexed by the same positions and must be at least as
        /// long. Example: x [0, 2, 1, 3] keeps positions 0, 1 and 3.
        /// </summary>
        public static (double[] x, double[] y) MakeStrictlyPositiveX(double[] tab_x, double[] tab_y)
        {
            List<int> indexs = GetIndexesStrictlyPositive(tab_x);
            double[] tab_xStrict = new double[indexs.Count];
            double[] tab_yStrict = new double[indexs.Count];
            for (int i = 0; i < indexs.Count; i++)
            {
                tab_xStrict[i] = tab_x[indexs[i]];
                tab_yStrict[i] = tab_y[indexs[i]];
            }
            return (tab_xStrict, tab_yStrict);

        }

        public static List<int> GetIndexesStrictlyPositive(double[] tab_xStrict)
        { // return index of x with strictly displaying values
            List<int> indexs = new List<int>();
            // Index 0 is always kept and starts the running maximum. Later values are compared
            // with the last kept value, not with their immediate neighbour.
            int lastIndex = 0;
            indexs.Add(lastIndex);
            for (int i = 1; i < tab_xStrict.Length; i++)
            {
                if (tab_xStrict[i] > tab_xStrict[lastIndex])
                {
                    lastIndex = i;
                    indexs.Add(lastIndex);
                }
            }

            return indexs;
        }
        /// <summary>
        /// Returns a unit direction along the line that best fits the input directions. Vectors
        /// shorter than 1e-10 are ignored. One usable vector is returned unchanged and none gives
        /// Vector3d.Zero. The sign of the result is arbitrary, because v and -v add the same outer
        /// product.
        /// </summary>
        public static Vector3d GetDominantDirectionPCA(IEnumerable<Vector3d> vectors)
        {
            var unit = new List<Vector3d>();

            // Normalisation robuste
            foreach (var v in vectors)
            {
                double len = v.Length;
                if (len > 1e-10)
                    unit.Add(v / len);
            }

            int n = unit.Count;
            if (n < 2) return n == 1 ? unit[0] : Vector3d.Zero;

            // Initialisation et calcul de la matrice M (optimisé en boucle simple)
            double[,] M = new double[3, 3];
            // M is the average of the outer products v·vᵀ and is not mean-centred, so opposite
            // vectors reinforce rather than cancel. M is symmetric, which is why each off-diagonal
            // sum is mirrored.
            for (int i = 0; i < n; i++)
            {
                var v = unit[i];
                M[0, 0] += v.X * v.X; M[1, 1] += v.Y * v.Y; M[2, 2] += v.Z * v.Z;
                M[0, 1] += v.X * v.Y; M[1, 0] = M[0, 1];
                M[0, 2] += v.X * v.Z; M[2, 0] = M[0, 2];
                M[1, 2] += v.Y * v.Z; M[2, 1] = M[1, 2];
            }

            // Example: inputs X, X and Y give M = diag(2/3, 1/3, 0). The iteration then settles on
            // the X axis with variance 2/3.
            double invN = 1.0 / n;
            for (int r = 0; r < 3; r++)
                for (int c = 0; c < 3; c++)
                    M[r, c] *= invN;

            // The start vector (1,1,1) can be orthogonal to the dominant axis, for example when
            // the inputs are (1,-1,0) and (-1,1,0). When it is orthogonal to every input, the first
            // input is used as the start instead; otherwise the iteration may settle on another
            // eigenvector.
            Vector3d b = new Vector3d(1, 1, 1);
            b.Unitize();
            if (unit.All(u => Math.Abs(u * b) < 1e-10)) b = unit[0];
            // The coordinate axes are tried as start vectors too, since one of them always has a
            // part along the dominant axis, and the direction of largest variance is kept.
            Vector3d best = b;
            double bestVariance = double.MinValue;
            foreach (Vector3d start in new[] { b, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis })
            {
                b = start;

                // Power Iteration
                for (int k = 0; k < 50; k++)
                {
                    // Multiplication M * b
                    Vector3d nextB = new Vector3d(
                        M[0, 0] * b.X + M[0, 1] * b.Y + M[0, 2] * b.Z,
                        M[1, 0] * b.X + M[1, 1] * b.Y + M[1, 2] * b.Z,
                        M[2, 0] * b.X + M[2, 1] * b.Y + M[2, 2] * b.Z
                    );

                    double len = nextB.Length;
                    // M·b vanishes when b lies in M's null space. b is then left as the unit start
                    // vector, and its variance of 0 is not chosen if any other start does better.
                    if (len < 1e-10) break;
                    nextB /= len;

                    // Check de convergence
                    if (Math.Abs(b * nextB) > 0.999999999999)
                    {
                        b = nextB;
                        break;
                    }
                    b = nextB;
                }

                // This is bᵀMb, the mean squared projection of the inputs onto the unit vector b.
                // It decides which start vector's result is returned.
                double variance = b.X * (M[0, 0] * b.X + M[0, 1] * b.Y + M[0, 2] * b.Z)
                                + b.Y * (M[1, 0] * b.X + M[1, 1] * b.Y + M[1, 2] * b.Z)
                                + b.Z * (M[2, 0] * b.X + M[2, 1] * b.Y + M[2, 2] * b.Z);
                if (variance > bestVariance)
                {
                    bestVariance = variance;
                    best = b;
                }
            }

            return best;
        }

        /// <summary>
        /// xd, yd and zd are fractional positions inside the cell, usually in [0, 1]. The digits of
        /// each corner name give its x, y and z side. Blending runs along x, then y, then z, so
        /// (0,0,0) returns c000 and (1,1,1) returns c111. Values outside [0, 1] extrapolate.
        /// </summary>
        public static double TrilinearInterpolation(
              double xd, double yd, double zd,
              double c000, double c001, double c010, double c011,
              double c100, double c101, double c110, double c111)
        {
            double c00 = c000 * (1 - xd) + c100 * xd;
            double c01 = c001 * (1 - xd) + c101 * xd;
            double c10 = c010 * (1 - xd) + c110 * xd;
            double c11 = c011 * (1 - xd) + c111 * xd;
            double c0 = c00 * (1 - yd) + c10 * yd;
            double c1 = c01 * (1 - yd) + c11 * yd;
            return c0 * (1 - zd) + c1 * zd;
        }

        /// <summary>
        /// Same blend as the scalar overload, applied to each component of the vectors.
        /// </summary>
        public static Vector3d TrilinearInterpolation(
              double xd, double yd, double zd,
              Vector3d c000, Vector3d c001, Vector3d c010, Vector3d c011,
              Vector3d c100, Vector3d c101, Vector3d c110, Vector3d c111)
        {
            Vector3d c00 = c000 * (1 - xd) + c100 * xd;
            Vector3d c01 = c001 * (1 - xd) + c101 * xd;
            Vector3d c10 = c010 * (1 - xd) + c110 * xd;
            Vector3d c11 = c011 * (1 - xd) + c111 * xd;
            Vector3d c0 = c00 * (1 - yd) + c10 * yd;
            Vector3d c1 = c01 * (1 - yd) + c11 * yd;
            return c0 * (1 - zd) + c1 * zd;
        }


        /// <summary>
        /// Smooth bump that is zero outside the open interval (-1, 1). It peaks at x = 0 with value
        /// e⁻¹ ≈ 0.368 and falls towards 0 near ±1.
        /// </summary>
        public static double Bump(double x)
        {
            double bump_f = 0;
            if (Math.Abs(x) < 1)
            {
                bump_f = Math.Exp(-1 / (1 - x * x));
            }
            return bump_f;
        }

        /// <summary>
        /// Equals (1+x)ᵖ(1-x)ᵖ = (1-x²)ᵖ inside (-1, 1) and 0 outside, with a peak of 1 at x = 0.
        /// Example: x = 0.5 and p = 2 give 1.5²·0.5² = 0.5625.
        /// </summary>
        public static double BumpPower(double x, double p)
        {
            return g(x + 1, p) * g(1 - x, p);
        }

        /// <summary>
        /// For positive x, 1/(1/x)ᵖ equals xᵖ. Zero and negative x return 0, which limits BumpPower
        /// to (-1, 1).
        /// </summary>
        public static double g(double x, double p)
        {
            if (x <= 0)
                return 0;
            else
                return 1 / Math.Pow(1 / x, p);
        }
        #endregion

        #region Discrete functions
        /// <summary>
        /// Works on the absolute value, so -7 counts as prime, while 0 and 1 are not. Math.Abs
        /// throws OverflowException for int.MinValue.
        /// </summary>
        public static bool IsPrime(int number)
        {
            number = Math.Abs(number);
            bool result = number > 1;
            // For 2 and 3 the loop does not run (n/2 is 1), so they stay prime. For 4, the divisor
            // 2 ends the loop with false.
            for (int i = 2; i <= number / 2; i++)
            {
                if (number % i == 0)
                {
                    result = false;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns nValues evenly spaced parameters from 0 to 1 inclusive. Counts below 2 are
        /// raised to 2, so both ends are always present. Example: 5 gives 0, 0.25, 0.5, 0.75, 1.
        /// </summary>
        public static List<double> DivideUnitIntervalWithEnds(int nValues)
        { 
            //The number of division defined by nValues. Code is clearer using int instead of double

            nValues = Math.Max(2, nValues);
            double stepPerLoop = 1d / (nValues-1d);

            List<double> parameters = new List<double>();
            
            for (int i = 0; i < nValues; i++)
            {
                parameters.Add(stepPerLoop * i);
            }

            return parameters;
        }

        /// <summary>
        /// Returns the midpoints of nValues equal cells of [0, 1], so 0 and 1 are never included.
        /// Example: 4 gives 0.125, 0.375, 0.625, 0.875. Counts below 1 become 1, which gives [0.5].
        /// </summary>
        public static List<double> DivideUnitIntervalWithoutEnds(int nValues)
        {
            //The number of division defined by nValues. Code is clearer using int instead of double

            nValues = Math.Max(1, nValues);
            double stepPerLoop = 1d / (nValues);
            double firstOffset = stepPerLoop / 2;

            List<double> parameters = new List<double>();

            for (int i = 0; i < nValues; i++)
            {
                parameters.Add(stepPerLoop * i + firstOffset);
            }

            return parameters;
        }

        public static List<double> DivideUnitInterval(int nValues, bool includeStartEnd)
        {
            if(includeStartEnd)
                return DivideUnitIntervalWithEnds(nValues);
            else
                return DivideUnitIntervalWithoutEnds(nValues);
        }

        /// <summary>
        /// Maps the unit parameters linearly onto the interval. A reversed interval, with T1 below
        /// T0, yields values in descending order.
        /// </summary>
        public static List<double> DivideInterval(Interval interval, int nValues, bool includeStartEnd)
        {
            var divisions = MathTools.DivideUnitInterval(nValues, includeStartEnd);
            List<double> parameters = new List<double>();

            foreach (var div in divisions)
            {
                parameters.Add(interval.T0 + (interval.T1 - interval.T0) * div);
            }

            return parameters;
        }

        /// <summary>
        /// Returns all n! orderings of nums. An empty array gives an empty list, and equal entries
        /// produce repeated orderings. Example: [1,2,3] yields 123, 132, 213, 231, 321, 312 in that
        /// order.
        /// </summary>
        public static List<List<int>> Permute(int[] nums)
        {
            List<List<int>> list = new List<List<int>>();
            return DoPermute(nums, 0, nums.Length - 1, list);
        }

        /// <summary>
        /// Fixes one position per level by swapping each candidate into start. When start reaches
        /// end, the array holds a complete ordering.
        /// </summary>
        public static List<List<int>> DoPermute(int[] nums, int start, int end, List<List<int>> list)
        {
            // The current array state is copied, because nums keeps changing as the recursion
            // continues.
            if (start == end)
                list.Add(new List<int>(nums));
            else
            {
                for (int j = start; j <= end; j++)
                {
                    Swap(ref nums[start], ref nums[j]);
                    DoPermute(nums, start + 1, end, list);
                    // Swapping back restores nums before the next candidate, so the caller's array
                    // ends in its original order.
                    Swap(ref nums[start], ref nums[j]);
                }
            }
            return list;
        }

        private static void Swap(ref int a, ref int b)
        {
            int tmp = a;
            a = b;
            b = tmp;
        }
        #endregion

        #region Periodic function
        /// <summary>
        /// Rising sawtooth with period 2π and range [-1, 1): 0 maps to -1, π to 0, and values jump
        /// back to -1 at each multiple of 2π. Floor keeps negative inputs on the same pattern, for
        /// example -π gives 0.
        /// </summary>
        public static List<double> SawToothFunction(List<double> lst_values)
        {
            double period = Math.PI * 2;
            List<double> result = new List<double>();
            foreach (double d in lst_values)
            {
                result.Add(2 * (d / period - Math.Floor(d / period)) - 1);
            }

            return result;
        }

        /// <summary>
        /// Returns the same sawtooth as a reusable function.
        /// </summary>
        public static Func<double, double> SawToothFunction()
        {
            double period = Math.PI * 2;
            return (double x) =>
            {
                return 2 * (x / period - Math.Floor(x / period)) - 1;
            };
        }

        /// <summary>
        /// Negation of SawToothFunction: it falls from 1 at 0 through 0 at π, with range (-1, 1].
        /// </summary>
        public static List<double> InverseSawToothFunction(List<double> lst_values)
        {
            double period = Math.PI * 2;
            List<double> result = new List<double>();
            foreach (double d in lst_values)
            {
                result.Add(2 * (Math.Floor(d / period) - d / period) + 1);
            }

            return result;
        }
        /// <summary>
        /// Returns the falling sawtooth as a reusable function.
        /// </summary>
        public static Func<double, double> InverseSawToothFunction()
        {
            double period = Math.PI * 2;
            return (double x) =>
            {
                return 2 * (Math.Floor(x / period) - x / period) + 1;
            };
        }
        /// <summary>
        /// Gives ±1 with the sign of sin(d) away from multiples of π, so the wave is odd. An input
        /// of exactly 0 gives 0, because Math.Sign(0) is 0.
        /// </summary>
        public static List<double> SquareFunction(List<double> lst_values)
        {
            double period = Math.PI * 2;
            List<double> result = new List<double>();

            foreach (double d in lst_values)
            {
                // The remainder is taken on |d| and the result is flipped by Math.Sign(d). For
                // example, -4 has |d| % 2π ≥ π, so it returns -(-1) = 1, matching sin(-4) > 0.
                if ((Math.Abs(d) % period) < (period / 2))
                    result.Add(Math.Sign(d));
                else
                    result.Add(-1 * Math.Sign(d));
            }

            return result;
        }

        public static Func<double, double> SquareFunction()
        {
            double period = Math.PI * 2;
            return (double x) =>
            {
                if ((Math.Abs(x) % period) < (period / 2))
                    return Math.Sign(x);
                else
                    return -1 * Math.Sign(x);
            };
        }

        /// <summary>
        /// Triangle wave with period 2π, in phase with sine: 0 at 0, 1 at π/2 and -1 at -π/2.
        /// </summary>
        public static List<double> TriangleWave(List<double> lst_values)
        {
            double period = Math.PI * 2;
            List<double> result = new List<double>();

            foreach (double d in lst_values)
            {
                double p1 = (d + (period / 4)) / period;
                // p1 − Floor(p1 + 0.5) is the signed distance to the nearest integer, in [-0.5,
                // 0.5). Doubling its absolute value gives [0, 1], which is then mapped to [-1, 1].
                // Example: d = 0 gives p1 = 0.25 and a result of 0.
                double val = 2.0 * Math.Abs(2.0 * (p1 - Math.Floor(p1 + 0.5))) - 1.0;
                result.Add(val);
            }
            return result;
        }

        public static Func<double, double> TriangleWave()
        {
            double period = Math.PI * 2;
            return (double x) =>
            {
                return 2.0 * Math.Abs(2.0 * ((x + (period / 4)) / period - Math.Floor(((x + (period / 4)) / period) + 0.5))) - 1.0;
            };
        }
        #endregion


        #region Scaling
        /// <summary>
        /// Maps values linearly so that the minimum goes to scaledMin and the maximum to scaledMax.
        /// When all values are equal, scale stays 1 and every value maps to scaledMin. An empty
        /// list makes LINQ Min throw InvalidOperationException.
        /// </summary>
        public static List<double> Scale(List<double> values, double scaledMin = 0, double scaledMax = 1)
        {
            double min = values.Min();
            double max = values.Max();
            double scale = 1;
            if (max - min != 0)
            {
                scale = (scaledMax - scaledMin) / (max - min);
            }
            // Subtracting decal is the same as (v − min)·scale + scaledMin. Example: [2, 4, 6]
            // into [0, 1] gives scale 0.25, decal 0.5 and results 0, 0.5, 1.
            double decal = min * scale - scaledMin;

            List<double> result = new List<double>(); ;
            for (int i = 0; i < values.Count; i++)
            {
                result.Add(values[i] * scale - decal);
            }
            return result;
        }

        /// <summary>
        /// The int difference is divided by a double range, so the scale is not truncated.
        /// </summary>
        public static List<double> Scale(List<int> values, int scaledMin, int scaledMax)
        {
            double min = values.Min();
            double max = values.Max();
            double scale = 1;
            if (max - min != 0)
            {
                scale = (scaledMax - scaledMin) / (max - min);
            }
            double decal = min * scale - scaledMin;

            List<double> result = new List<double>(); ;
            for (int i = 0; i < values.Count; i++)
            {
                result.Add(values[i] * scale - decal);
            }
            return result;
        }

        /// <summary>
        /// Float version of the same mapping, done entirely in single precision.
        /// </summary>
        public static List<float> Scale(List<float> values, float scaledMin, float scaledMax)
        {
            float min = values.Min();
            float max = values.Max();
            float scale = 1;
            if (max - min != 0)
            {
                scale = (scaledMax - scaledMin) / (max - min);
            }
            float decal = min * scale - scaledMin;

            List<float> result = new List<float>(); ;
            for (int i = 0; i < values.Count; i++)
            {
                result.Add(values[i] * scale - decal);
            }
            return result;
        }

        /// <summary>
        /// Array version of the same mapping; it returns a new array and leaves the input
        /// unchanged.
        /// </summary>
        public static double[] Scale(double[] values, double scaledMin, double scaledMax)
        {
            double min = values.Min();
            double max = values.Max();

            double scale = 1;
            if (max - min != 0)
            {
                scale = (scaledMax - scaledMin) / (max - min);
            }

            double decal = min * scale - scaledMin;

            double[] result = new double[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                result[i] = values[i] * scale - decal;
            }
            return result;
        }
        #endregion

        #region Interpolation
        /// <summary>
        /// Evaluates the line through (x0, y0) and (x1, y1), extrapolating outside [x0, x1]. When
        /// x0 equals x1, it returns y0 instead of dividing by zero.
        /// </summary>
        public static double LinearInterPolate(double x, double x0, double y0, double x1, double y1)
        {
            if (x1 != x0)
                return y0 + ((x - x0) * (y1 - y0)) / (x1 - x0);
            else
                return y0;
        }

        /// <summary>
        /// Expects xmin ≤ xmax. A NaN input fails both comparisons and is returned unchanged.
        /// </summary>
        public static double Clamp(double x, double xmin, double xmax)
        {
            if (x < xmin) return xmin;
            if (x > xmax) return xmax;
            return x;
        }
        public static int Clamp(int x, int xmin, int xmax)
        {
            if (x < xmin) return xmin;
            if (x > xmax) return xmax;
            return x;
        }
        /// <summary>
        /// Linear blend: a = 0 gives x and a = 1 gives y. a is not clamped, so values outside [0,
        /// 1] extrapolate.
        /// </summary>
        public static double Mix(double x, double y, double a)
        {
            return x * (1 - a) + y * a;
        }

        /// <summary>
        /// Point version of the blend, formed as a weighted sum of the two points.
        /// </summary>
        public static Point3d Mix(Point3d x, Point3d y, double a)
        {
            return x * (1 - a) + y * a;
        }

        public static Vector3d Mix(Vector3d x, Vector3d y, double a)
        {
            return x * (1 - a) + y * a;
        }

        /// <summary>
        /// Hermite step 3t² − 2t³, with 0 before edge0 and 1 after edge1. Example: the midpoint
        /// between the edges gives 0.5, and a quarter of the way gives 0.15625.
        /// </summary>
        public static double SmoothStep(double edge0, double edge1, double x)
        {
            // Scale, bias and saturate x to 0..1 range
            double t = Clamp((x - edge0) / (edge1 - edge0), 0.0, 1.0);

            // Evaluate polynomial
            return t * t * (3 - 2 * t);
        }

        /// <summary>
        /// Symmetric ease-in-out on [0, 1], with f(0) = 0, f(0.5) = 0.5 and f(1) = 1. Powers above
        /// 1 flatten the ends, and a power of 1 is the identity. Example: power 2 maps 0.25 to
        /// 0.125 and 0.75 to 0.875.
        /// </summary>
        public static double SFunction(double x, double puissance)
        {
            if (x < 0) { x = 0; }
            if (x > 1) { x = 1; }

            // Non-positive powers are raised to 0.001, which still gives a curve through 0, 0.5
            // and 1 that is close to a step.
            if (puissance <= 0) { puissance = 0.001; }
            double result = 0;
            if (x < 0.5)
            {
                result = 0.5 * Math.Pow(x * 2, puissance);
            }
            else
            {
                result = 1 - 0.5 * Math.Pow((1 - x) * 2, puissance);
            }
            return result;
        }

        /// <summary>
        /// Rescales x from [x1, x2] to [0, 1], applies the same S curve, then maps the result onto
        /// [y1, y2].
        /// </summary>
        public static double SFunction(double x, double x1, double x2, double y1, double y2, double puissance)
        {
            // When x1 equals x2 the input cannot be rescaled, so the midpoint of y1 and y2 is
            // returned.
            double result = (y1 + y2) / 2;
            if (x1 != x2)
            {
                x = (x - x1) / (x2 - x1);
                if (x < 0) { x = 0; }
                if (x > 1) { x = 1; }

                if (puissance <= 0) { puissance = 0.001; }

                if (x < 0.5)
                {
                    result = 0.5 * Math.Pow(x * 2, puissance);
                }
                else
                {
                    result = 1 - 0.5 * Math.Pow((1 - x) * 2, puissance);
                }
                result = result * (y2 - y1) + y1;
            }
            return result;
        }

        /// <summary>
        /// Plain power xᵖ. Math.Pow returns NaN for a negative x with a non-integer power.
        /// </summary>
        public static double ConicFunction(double x, double puissance)
        {
            return Math.Pow(x, puissance);
        }
        #endregion


        #region Interpolation Function
        /// <summary>
        /// Eases from val0 at t = 0 to val1 at t = 1. Example: t = 0.5 with power 2 gives a quarter
        /// of the way from val0 to val1.
        /// </summary>
        public static double ConicFunction(double val0, double val1, double t, double power)
        {
            return Math.Pow(t, power) * (val1 - val0) + val0;
        }
        #endregion

        /// <summary>
        /// Returns the signed angle from v1 to v2 about z, in (-π, π). Turns counter-clockwise
        /// about z are positive, and a half turn is reported as 0. Example: X to Y about Z gives
        /// π/2, and X to -Y gives -π/2.
        /// </summary>
        public static double Angle360(Vector3d v1, Vector3d v2, Vector3d z)
        {
            double angle = -10;
            // Vector3d is a struct, so unitizing changes only these local copies and not the
            // caller's vectors.
            v1.Unitize();
            v2.Unitize();
            // The dot product is clamped to [-1, 1], because rounding can push it just outside
            // that range and Acos would then return NaN.
            double acos = Math.Acos(Math.Max(Math.Min(v1 * v2, 1), -1));
            // Only the sign of this value is used, so z need not be a unit vector; the clamp just
            // keeps Asin defined.
            double crossZ = Math.Asin(Math.Max(Math.Min(Vector3d.CrossProduct(v1, v2) * z, 1), -1));

            // A negative sign means a clockwise turn, which is first expressed as 2π − acos.
            if (crossZ >= 0)
                angle = acos;
            else if (acos >= 0)
                angle = 2 * Math.PI - acos;
            else
                angle = crossZ + Math.PI;

            // Angles past π are shifted down by 2π, giving (-π, π]. The remainder then maps π to
            // 0.
            if (angle > Math.PI)
                angle -= 2 * Math.PI;
            return angle % Math.PI;
        }

        /// <summary>
        /// Works on a duplicate so the caller's matrix is left unchanged.
        /// </summary>
        public static Matrix Transpose(Matrix a)
        {
            Matrix result = a.Duplicate();
            result.Transpose();

            return result;
        }

        /// <summary>
        /// Inverts a duplicate with RhinoMath.ZeroTolerance as the pivot tolerance, leaving the
        /// input matrix unchanged.
        /// </summary>
        public static Matrix Invert(Matrix a)
        {
            Matrix result = a.Duplicate();
            result.Invert(RhinoMath.ZeroTolerance);
            return result;
        }

        /// <summary>
        /// Closed-form 2×2 inverse [d −b; −c a] / det. It reads only the top-left 2×2 block of a.
        /// Example: diag(2, 4) has det 8 and inverts to diag(0.5, 0.25).
        /// </summary>
        public static Matrix Invert2(Matrix a)
        {
            Matrix result = new Matrix(2, 2);

            //matrice 2 x 2 [a b, c d]
            double detI = a[0, 0] * a[1, 1] - a[0, 1] * a[1, 0];
            // A zero determinant follows IEEE double division and gives infinite or NaN entries.
            result[0, 0] = (a[1, 1]) / detI;
            result[0, 1] = -(a[0, 1]) / detI;
            result[1, 0] = -(a[1, 0]) / detI;
            result[1, 1] = (a[0, 0]) / detI;

            return result;
        }

        /// <summary>
        /// Returns a duplicate with every entry multiplied by -1; the input matrix is unchanged.
        /// </summary>
        public static Matrix Negative(Matrix a)
        {
            Matrix result = a.Duplicate();
            result.Scale(-1);
            return result;
        }
    }
}
