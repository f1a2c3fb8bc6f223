using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Drawing;

using Rhino.Geometry;
using Grasshopper.Kernel;
using System.Linq;


namespace ELDEREX
{
    /// <summary>
    /// Inverse distance weighting method (IDW) :
    /// make a interpolation of a value V on N points.
    /// Value can be a number or a vector or a complex number.
    /// http://en.wikipedia.org/wiki/Inverse_distance_weighting
    /// </summary>
    public static class InverseDistanceWeighting
    {
        /// <summary>
        /// Create a interpolated vector field from a list of lines
        /// The vector are the line's vector and the lines' origins are the base point of the vector field.
        /// </summary>
        /// <param name="arg_linesVector"></param>
        /// <param name="arg_power"></param>
        /// <param name="arg_listPoints"></param>
        /// <returns></returns>
        public static List<Vector3d> InverseDistanceWeighting_Vectors(List<Line> arg_linesVector, double arg_power, List<Point3d> arg_listPoints)
        {
            // extract vectors and points
            List<Point3d> tmp_lstPoints = new List<Point3d>();
            // Each line gives one reference sample. Its start point is the location and its
            // direction vector, with length, is the value.
            List<Vector3d> tmp_listVectors = new List<Vector3d>();

            for (int i = 0; i < arg_linesVector.Count; i++)
            {
                tmp_lstPoints.Add(arg_linesVector[i].From);
                tmp_listVectors.Add(arg_linesVector[i].Direction);
            }

            return InverseDistanceWeighting_Vectors(tmp_lstPoints, tmp_listVectors, arg_power, arg_listPoints);
        }

        /// <summary>
        /// Create a surface of vectors (direction and norm) from a field of vectors
        /// </summary>
        /// <param name="arg_lst_referencePoints">Reference points of the field</param>
        /// <param name="arg_lst_referenceVectors">Vectors of the field</param>
        /// <param name="arg_power">The power of the interpolation</param>
        /// <param name="arg_Point">Reference point to calculate the resulting vector</param>
        /// <param name="arg_maxDistance">Max distance to take the reference into account</param>
        /// <returns>InverseDistanceWeighting_Vectors needs same size between points and vectors</returns>
        public static Vector3d InverseDistanceWeighting_Vectors(List<Point3d> arg_lst_referencePoints, List<Vector3d> arg_lst_referenceVectors, double arg_power, Point3d arg_Point, double arg_maxDistance)
        {
            //ClampPower
            double _power = Math.Max(0.000001, Math.Min(1000000, arg_power));

            if (arg_lst_referencePoints.Count != arg_lst_referenceVectors.Count)
            {
                throw new System.Exception("InverseDistanceWeighting_Vectors needs same size between points and vectors, there are " + arg_lst_referencePoints.Count.ToString() + " points and " + arg_lst_referenceVectors.Count.ToString() + " vectors");
            }

            double[] tab_weights = new double[arg_lst_referencePoints.Count];
            double weightSum;
            Vector3d result = new Vector3d(Vector3d.Zero);

            weightSum = 0;
            int indexMindistanced = -1;
            for (int i = 0; i < arg_lst_referencePoints.Count; i++)
            {
                var distance = arg_Point.DistanceTo(arg_lst_referencePoints[i]);

                // An exact hit stops the loop. Later weights are not computed, but the reset below
                // overwrites every entry anyway.
                if (distance < Double.Epsilon)
                { // the points matches the input, no average needed
                    indexMindistanced = i;
                    break;
                }

                // References at or beyond arg_maxDistance get weight 0 and do not count toward
                // weightSum.
                if (distance < arg_maxDistance)
                {
                    // Weight is 1/d^p. For example, distances 1 and 2 with p = 2 give weights 1
                    // and 0.25 and a sum of 1.25. Values 10 and 0 then average to 8.
                    tab_weights[i] = 1.0 / Math.Pow(distance, _power);
                    weightSum += tab_weights[i];
                }
                else
                {
                    tab_weights[i] = 0.0;
                }
            }

            // On an exact hit the result is exactly that reference's vector, with no blending.
            if (indexMindistanced >= 0)
            {
                for (int i = 0; i < arg_lst_referencePoints.Count; i++)
                {
                    tab_weights[i] = 0.0;
                }

                tab_weights[indexMindistanced] = 1.0;
                weightSum = 1.0;
            }

            // apply the weight to the reference vectors
            for (int i = 0; i < arg_lst_referencePoints.Count; i++)
            {
                result += arg_lst_referenceVectors[i] * tab_weights[i];
            }

            // When no reference lies within range, weightSum is 0 and the result stays the zero
            // vector.
            if (weightSum > 0)
            {
                result /= weightSum;
            }

            return result;
        }

        /// <summary>
        /// Create a surface of vectors (direction and norm) from a field of vectors
        /// </summary>
        /// <param name="arg_lst_referencePoints">Reference points of the field</param>
        /// <param name="arg_lst_referenceVectors">Vectors of the field</param>
        /// <param name="arg_power">The power of the interpolation</param>
        /// <param name="arg_Point">Reference point to calculate the resulting vector</param>
        /// <returns>InverseDistanceWeighting_Vectors needs same size between points and vectors</returns>
        public static Vector3d InverseDistanceWeighting_Vectors(List<Point3d> arg_lst_referencePoints, List<Vector3d> arg_lst_referenceVectors, double arg_power, Point3d arg_Point)
        {
            //ClampPower
            double _power = Math.Max(0.000001, Math.Min(1000000, arg_power));

            if (arg_lst_referencePoints.Count != arg_lst_referenceVectors.Count)
            {
                throw new System.Exception("InverseDistanceWeighting_Vectors needs same size between points and vectors, there are " + arg_lst_referencePoints.Count.ToString() + " points and " + arg_lst_referenceVectors.Count.ToString() + " vectors");
            }

            double[] tab_weights = new double[arg_lst_referencePoints.Count];
            double weightSum;
            Vector3d result = new Vector3d(Vector3d.Zero);

            weightSum = 0;
            int indexMindistanced = -1;
            for (int i = 0; i < arg_lst_referencePoints.Count; i++)
            {
                var distance = arg_Point.DistanceTo(arg_lst_referencePoints[i]);

                if (distance < Double.Epsilon)
                { // the points matches the input, no average needed
                    indexMindistanced = i;
                    break;
                }
                // Every reference contributes here, since there is no distance cutoff.
                tab_weights[i] = 1.0 / Math.Pow(distance, _power);
                weightSum += tab_weights[i];
            }

            if (indexMindistanced >= 0)
            {
                for (int i = 0; i < arg_lst_referencePoints.Count; i++)
                {
                    tab_weights[i] = 0.0;
                }

                tab_weights[indexMindistanced] = 1.0;
                weightSum = 1.0;
            }

            // apply the weight to the reference vectors
            for (int i = 0; i < arg_lst_referencePoints.Count; i++)
            {
                result += arg_lst_referenceVectors[i] * tab_weights[i];
            }

            result /= weightSum;

            return result;
        }

        /// <summary>
        /// Create a surface of vectors (direction and norm) from a field of vectors
        /// </summary>
        /// <param name="arg_lst_referencePoints">Reference points of the field</param>
        /// <param name="arg_lst_referenceVectors">Vectors of the field</param>
        /// <param name="arg_power">The power of the interpolation</param>
        /// <param name="arg_listPoints">Reference points to calculate the resulting vector</param>
        /// <returns>InverseDistanceWeighting_Vectors needs same size between points and vectors</returns>
        public static List<Vector3d> InverseDistanceWeighting_Vectors(List<Point3d> arg_lst_referencePoints, List<Vector3d> arg_lst_referenceVectors, double arg_power, List<Point3d> arg_listPoints)
        {
            //ClampPower
            double _power = Math.Max(0.000001, Math.Min(1000000, arg_power));

            List<Vector3d> returnVectors = new List<Vector3d>();

            if (arg_lst_referencePoints.Count != arg_lst_referenceVectors.Count)
            {
                throw new System.Exception("InverseDistanceWeighting_Vectors needs same size between points and vectors, there are " + arg_lst_referencePoints.Count.ToString() + " points and " + arg_lst_referenceVectors.Count.ToString() + " vectors");
            }

            // One weight buffer is reused for every evaluation point. Each pass overwrites all
            // entries before they are read, or the exact-hit reset zeroes them.
            double[] tab_weights = new double[arg_lst_referencePoints.Count];
            double weightSum;

            foreach (Point3d arg_Point in arg_listPoints)
            {
                Vector3d resultPoint = new Vector3d(Vector3d.Zero);

                weightSum = 0;
                int indexMindistanced = -1;
                for (int i = 0; i < arg_lst_referencePoints.Count; i++)
                {
                    var distance = arg_Point.DistanceTo(arg_lst_referencePoints[i]);

                    if (distance < Double.Epsilon)
                    { // the points matches the input, no average needed
                        indexMindistanced = i;
                        break;
                    }
                    tab_weights[i] = 1.0 / Math.Pow(distance, _power);
                    weightSum += tab_weights[i];
                }

                if (indexMindistanced >= 0)
                {
                    for (int i = 0; i < arg_lst_referencePoints.Count; i++)
                    {
                        tab_weights[i] = 0.0;
                    }

                    tab_weights[indexMindistanced] = 1.0;
                    weightSum = 1.0;
                }

                // apply the weight to the reference vectors
                for (int i = 0; i < arg_lst_referencePoints.Count; i++)
                {
                    resultPoint += arg_lst_referenceVectors[i] * tab_weights[i];
                }

                resultPoint /= weightSum;

                returnVectors.Add(resultPoint);
            }

            return returnVectors;
        }

        public static Vector3d[,,] InverseDistanceWeighting_Vectors(List<Point3d> arg_lst_referencePoints, List<Vector3d> arg_lst_referenceVectors, double arg_power, Point3d[,,] arg_tabPoints)
        {
            //ClampPower
            double power = Math.Max(0.000001, Math.Min(1000000, arg_power));

            Vector3d[,,] tab_vectors = new Vector3d[arg_tabPoints.GetLength(0), arg_tabPoints.GetLength(1), arg_tabPoints.GetLength(2)];
            if (arg_lst_referencePoints.Count != arg_lst_referenceVectors.Count)
            {
                throw new System.Exception("InverseDistanceWeighting_Vectors needs same size between points and vectors, there are " + arg_lst_referencePoints.Count.ToString() + " points and " + arg_lst_referenceVectors.Count.ToString() + " vectors");
            }

            // The loop runs in parallel over the first index. Each worker has its own weights
            // buffer, and each writes only its own slice of tab_vectors.
            Parallel.For(0, arg_tabPoints.GetLength(0), delegate (int i)
            {
                // The buffer is allocated per outer index because sharing it across parallel
                // iterations would mix weights between threads.
                double[] weights = new double[arg_lst_referencePoints.Count];
                double weightSum;

                for (int j = 0; j < arg_tabPoints.GetLength(1); j++)
                {
                    for (int k = 0; k < arg_tabPoints.GetLength(2); k++)
                    {
                        Point3d arg_Point = arg_tabPoints[i, j, k];
                        Vector3d resultPoint = new Vector3d(Vector3d.Zero);

                        weightSum = 0;
                        int indexMindistanced = -1;
                        for (int m = 0; m < arg_lst_referencePoints.Count; m++)
                        {
                            var distance = arg_Point.DistanceTo(arg_lst_referencePoints[m]);

                            if (distance < Double.Epsilon)
                            { // the points matches the input, no average needed
                                indexMindistanced = m;
                                break;
                            }

                            weights[m] = 1.0 / Math.Pow(distance, power);
                            weightSum += weights[m];

                        }

                        if (indexMindistanced >= 0)
                        {
                            for (int m = 0; m < arg_lst_referencePoints.Count; m++)
                            {
                                weights[m] = 0.0;
                            }

                            weights[indexMindistanced] = 1.0;
                            weightSum = 1.0;
                        }

                        // apply the weight to the reference vectors
                        for (int m = 0; m < arg_lst_referencePoints.Count; m++)
                        {
                            resultPoint += arg_lst_referenceVectors[m] * weights[m];
                        }

                        resultPoint /= weightSum;

                        tab_vectors[i, j, k] = resultPoint;
                    }
                }
            });


            return tab_vectors;

        }

        /// <summary>
        /// Create a weight to progressively move things
        /// The weights are a value between 0 and 1
        /// </summary>
        /// <param name="arg_lst_referencePoints">Reference points of the field</param>
        /// <param name="arg_lst_referenceVectors">Weight vectors of the field</param>
        /// <param name="arg_power">The power of the interpolation</param>
        /// <param name="pt">Reference point to calculate the resulting vector</param>
        /// <returns>InverseDistanceWeighting_Vectors needs same size between points and vectors</returns>
        public static double InverseDistanceWeighting_Weight(List<Point3d> arg_lst_referencePoints, List<double> arg_lst_referenceVectors, double arg_power, Point3d pt)
        {
            //ClampPower
            double _power = Math.Max(0.000001, Math.Min(1000000, arg_power));

            // The returned value stays within the range of the reference values, since it is a
            // convex combination. Weights in 0..1 therefore produce a result in 0..1.
            if (arg_lst_referencePoints.Count != arg_lst_referenceVectors.Count)
            {
                throw new System.Exception("InverseDistanceWeighting_Vectors needs same size between points and vectors, there are " + arg_lst_referencePoints.Count.ToString() + " points and " + arg_lst_referenceVectors.Count.ToString() + " vectors");
            }

            double[] tab_weights = new double[arg_lst_referencePoints.Count];
            double weightSum;
            double resultPoint = 0;

            weightSum = 0;
            int indexMindistanced = -1;
            for (int i = 0; i < arg_lst_referencePoints.Count; i++)
            {
                var distance = pt.DistanceTo(arg_lst_referencePoints[i]);

                if (distance < Double.Epsilon)
                { // the points matches the input, no average needed
                    indexMindistanced = i;
                    break;
                }
                tab_weights[i] = 1.0 / Math.Pow(distance, _power);
                weightSum += tab_weights[i];
            }

            if (indexMindistanced >= 0)
            {
                for (int i = 0; i < arg_lst_referencePoints.Count; i++)
                {
                    tab_weights[i] = 0.0;
                }

                tab_weights[indexMindistanced] = 1.0;
                weightSum = 1.0;
            }

            // apply the weight to the reference vectors
            for (int i = 0; i < arg_lst_referencePoints.Count; i++)
            {
                resultPoint += arg_lst_referenceVectors[i] * tab_weights[i];
            }

            resultPoint /= weightSum;

            return resultPoint;
        }

        /// <summary>
        /// Create weights to progressively move things
        /// The weights are a value between 0 and 1
        /// </summary>
        /// <param name="arg_lst_referencePoints">Reference points of the field</param>
        /// <param name="arg_lst_referenceVectors">Weight vectors of the field</param>
        /// <param name="arg_power">The power of the interpolation</param>
        /// <param name="arg_listPoints">Reference points to calculate the resulting vector</param>
        /// <returns>InverseDistanceWeighting_Vectors needs same size between points and vectors</returns>
        public static List<double> InverseDistanceWeighting_Weights(List<Point3d> arg_lst_referencePoints, List<double> arg_lst_referenceVectors, double arg_power, List<Point3d> arg_listPoints)
        {
            //ClampPower
            double _power = Math.Max(0.000001, Math.Min(1000000, arg_power));

            List<double> returnVectors = new List<double>();

            if (arg_lst_referencePoints.Count != arg_lst_referenceVectors.Count)
            {
                throw new System.Exception("InverseDistanceWeighting_Vectors needs same size between points and vectors, there are " + arg_lst_referencePoints.Count.ToString() + " points and " + arg_lst_referenceVectors.Count.ToString() + " vectors");
            }

            double[] tab_weights = new double[arg_lst_referencePoints.Count];
            double weightSum;

            foreach (Point3d arg_Point in arg_listPoints)
            {
                double resultPoint = 0;

                weightSum = 0;
                int indexMindistanced = -1;
                for (int i = 0; i < arg_lst_referencePoints.Count; i++)
                {
                    var distance = arg_Point.DistanceTo(arg_lst_referencePoints[i]);

                    if (distance < Double.Epsilon)
                    { // the points matches the input, no average needed
                        indexMindistanced = i;
                        break;
                    }
                    tab_weights[i] = 1.0 / Math.Pow(distance, _power);
                    weightSum += tab_weights[i];
                }

                if (indexMindistanced >= 0)
                {
                    for (int i = 0; i < arg_lst_referencePoints.Count; i++)
                    {
                        tab_weights[i] = 0.0;
                    }

                    tab_weights[indexMindistanced] = 1.0;
                    weightSum = 1.0;
                }

                // apply the weight to the reference vectors
                for (int i = 0; i < arg_lst_referencePoints.Count; i++)
                {
                    resultPoint += arg_lst_referenceVectors[i] * tab_weights[i];
                }

                resultPoint /= weightSum;

                returnVectors.Add(resultPoint);
            }

            return returnVectors;
        }


        /// <summary>
        /// Set a IDW weight cloud at several evaluation points
        /// </summary>
        /// <param name="arg_lst_referencePoints">Reference points of the field</param>
        /// <param name="arg_power">The power of the interpolation</param>
        /// <param name="arg_radius">The maximum search distance</param>
        /// <param name="arg_listPointsGrid">Reference points cloud to calculate the resulting value</param>
        /// <param name="parallel">Actives multithreading (doesnt really improve performance)</param>
        /// <returns></returns>
        public static double[] InverseDistanceWeighting_Cloud(List<Point3d> arg_lst_referencePoints, double arg_power, double arg_radius, List<Point3d> arg_listPointsGrid, bool parallel)
        {
            // Each grid point gets the value from the cloud query, evaluated on its own. The
            // parallel and sequential branches give the same values because every iteration writes
            // only its own slot.
            double _power = Math.Max(0.000001, Math.Min(1000000, arg_power));

            double[] tab_weights = new double[arg_listPointsGrid.Count];
            CloudUniquePoints3D Cloud = new CloudUniquePoints3D(arg_lst_referencePoints);
            if (parallel)
            {
                Parallel.For(0, tab_weights.Length, i =>
                {
                    tab_weights[i] = Cloud.GetInverseDistanceWeighting(arg_listPointsGrid[i], arg_radius, arg_power);
                });
            }
            else
            {
                for (int i = 0; i < tab_weights.Length; i++)
                {
                    tab_weights[i] = Cloud.GetInverseDistanceWeighting(arg_listPointsGrid[i], arg_radius, arg_power);
                }
            }

            return tab_weights;
        }

        /// <summary>
        /// Create a surface of vectors (direction and norm) from a field of vectors
        /// </summary>
        /// <param name="arg_lst_referencePoints">Reference points of the field</param>
        /// <param name="arg_lst_referenceColors">Colors of the field</param>
        /// <param name="arg_power">The power of the interpolation</param>
        /// <param name="arg_listPoints">Reference points to calculate the resulting vector</param>
        /// <returns>InverseDistanceWeighting_Vectors needs same size between points and vectors</returns>
        public static List<Color> InverseDistanceWeighting_Colors(List<Point3d> arg_lst_referencePoints, List<Color> arg_lst_referenceColors, double arg_power, List<Point3d> arg_listPoints)
        {
            //ClampPower
            double _power = Math.Max(0.000001, Math.Min(1000000, arg_power));

            List<Color> returnVectors = new List<Color>();

            if (arg_lst_referencePoints.Count != arg_lst_referenceColors.Count)
            {
                throw new System.Exception("InverseDistanceWeighting_Vectors needs same size between points and colors, there are " + arg_lst_referencePoints.Count.ToString() + " points and " + arg_lst_referenceColors.Count.ToString() + " colors");
            }

            double[] tab_weights = new double[arg_lst_referencePoints.Count];
            double weightSum;

            foreach (Point3d arg_Point in arg_listPoints)
            {
                double resultPointR = 0;
                double resultPointG = 0;
                double resultPointB = 0;

                weightSum = 0;
                int indexMindistanced = -1;
                for (int i = 0; i < arg_lst_referencePoints.Count; i++)
                {
                    var distance = arg_Point.DistanceTo(arg_lst_referencePoints[i]);

                    if (distance < Double.Epsilon)
                    { // the points matches the input, no average needed
                        indexMindistanced = i;
                        break;
                    }
                    tab_weights[i] = 1.0 / Math.Pow(distance, _power);
                    weightSum += tab_weights[i];
                }

                if (indexMindistanced >= 0)
                {
                    for (int i = 0; i < arg_lst_referencePoints.Count; i++)
                    {
                        tab_weights[i] = 0.0;
                    }

                    tab_weights[indexMindistanced] = 1.0;
                    weightSum = 1.0;
                }

                // apply the weight to the reference vectors
                for (int i = 0; i < arg_lst_referencePoints.Count; i++)
                {
                    // The R, G and B channels are interpolated separately. Alpha is not used, and
                    // the output colours are fully opaque.
                    resultPointR += arg_lst_referenceColors[i].R * tab_weights[i];
                    resultPointG += arg_lst_referenceColors[i].G * tab_weights[i];
                    resultPointB += arg_lst_referenceColors[i].B * tab_weights[i];
                }

                resultPointR /= weightSum;
                resultPointG /= weightSum;
                resultPointB /= weightSum;

                // Each channel is truncated toward zero and then clamped to 0..255.
                returnVectors.Add(Color.FromArgb(Math.Min(255, Math.Max((int)resultPointR, 0)), Math.Min(255, Math.Max((int)resultPointG, 0)), Math.Min(255, Math.Max((int)resultPointB, 0))));
            }

            return returnVectors;
        }

    }
}
