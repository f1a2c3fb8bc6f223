using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ELDEREX
{
    public static class SinglePassStepSampler
    {
        /// <summary>
        /// Cree des polylignes en "coupant" le polygone quand un segment depasse d'une distance "step" suivant des valeurs discretes
        /// </summary>
        /// <param name="cumValues">valeurs depuis le point d'origine ou depuis la 1ere valeur</param>
        /// <param name="points"></param>
        /// <param name="step">distance pour couper le polygone</param>
        /// <param name="startValue"></param>
        /// <param name="includeEnd"></param>
        /// <param name="epsilon"></param>
        /// <returns></returns>
        public static List<Polyline> GetPolylineWithoutInnerPoints(
            IReadOnlyList<double> cumValues,
            IReadOnlyList<Point3d> points,
            double step,
            double? startValue = null,
            bool includeEnd = true,
            double epsilon = 1e-9)
        {
            // Returns an empty list when the inputs are null, differ in length or hold fewer than
            // two entries, because interpolation needs at least one segment.
            if (cumValues == null || points == null || cumValues.Count != points.Count || cumValues.Count < 2)
            {
                return new List<Polyline>();
            }

            // A zero or negative step would never advance currentValue, so the loop below could
            // not end.
            if (step <= 0.0)
            {
                return new List<Polyline>();
            }

            // startValue may lie before cumValues[0]; such targets resolve to points[0] because
            // segmentIndex stays 0.
            double rangeStart = startValue ?? cumValues[0];
            double rangeEnd = cumValues[cumValues.Count - 1];
            var segments = new List<Polyline>();
            int segmentIndex = 0;
            double currentValue = rangeStart;
            Point3d? previousPoint = null;

            // The epsilon slack lets a target that lands on rangeEnd within rounding still be
            // sampled, e.g. 0.1 summed ten times is slightly off 1.0.
            while (currentValue <= rangeEnd + epsilon)
            {
                // segmentIndex only moves forward, so the whole walk costs O(K + N). This holds
                // only if cumValues is non-decreasing.
                while (segmentIndex < cumValues.Count && cumValues[segmentIndex] < currentValue - epsilon)
                {
                    segmentIndex++;
                }

                Point3d position;

                // All values are below the target, which can only happen through the epsilon
                // slack. The last point then closes the path if includeEnd allows it.
                if (segmentIndex >= cumValues.Count)
                {
                    if (!includeEnd || previousPoint is null)
                    {
                        break;
                    }

                    var lastPoint = points[cumValues.Count - 1];
                    AddSegmentIfValid(segments, previousPoint.Value, lastPoint);
                    break;
                }

                if (segmentIndex == 0)
                {
                    position = points[0];
                }
                else
                {
                    double prevValue = cumValues[segmentIndex - 1];
                    double nextValue = cumValues[segmentIndex];
                    var prevPoint = points[segmentIndex - 1];
                    var nextPoint = points[segmentIndex];

                    // A zero-length value interval would divide by zero, so the sample snaps to
                    // the start point of that interval.
                    if (Math.Abs(nextValue - prevValue) < epsilon)
                    {
                        position = prevPoint;
                    }
                    else
                    {
                        // Example: values 2 and 6, target 3 gives t = 0.25, so the sample lies a
                        // quarter of the way from prevPoint to nextPoint.
                        double t = (currentValue - prevValue) / (nextValue - prevValue);
                        position = prevPoint + t * (nextPoint - prevPoint);
                    }
                }

                // The first sample has no predecessor and only opens the chain. Each later sample
                // yields one two-point segment.
                if (previousPoint != null)
                {
                    AddSegmentIfValid(segments, previousPoint.Value, position);
                }

                previousPoint = position;
                currentValue += step;
            }

            // This closes the path when the last target falls short of rangeEnd. For example, with
            // range 0..10 and step 3 the last target is 9, so 9..10 is added here.
            if (includeEnd && previousPoint != null)
            {
                var lastPoint = points[cumValues.Count - 1];
                if ((lastPoint - previousPoint.Value).SquareLength > epsilon * epsilon)
                {
                    AddSegmentIfValid(segments, previousPoint.Value, lastPoint);
                }
            }

            return segments;
        }

        /// <summary>
        /// Ajoute un segment entre a et b si les deux points sont distincts
        /// </summary>
        /// <param name="segments"></param>
        /// <param name="a"></param>
        /// <param name="b"></param>
        private static void AddSegmentIfValid(List<Polyline> segments, Point3d a, Point3d b)
        {
            // The threshold is on squared length, so it drops segments shorter than 1e-12.
            // Zero-length segments never enter the result.
            if ((a - b).SquareLength < 1e-24)
            {
                return;
            }

            var segment = new Polyline { a, b };
            segments.Add(segment);
        }

        /// <summary>
        /// Creer des polylignes a partir d'un polygone et de sa position relative (dans les valeurs increasingValuesPerPoint)
        /// </summary>
        /// <param name="polyline"></param>
        /// <param name="increasingValuesPerPoint"></param>
        /// <param name="step"></param>
        /// <param name="threshold">threshold tools</param>
        /// <returns></returns>
        public static List<Polyline> GetPolylines(Polyline polyline, List<double> increasingValuesPerPoint, double step, double threshold = 1e-10)
        {
            // faire une partie a la suite des polysegment, sans la selection de point
            List<double> lstValuesToFollowPolyline = GetFractionalIndicesSinglePass(increasingValuesPerPoint,// list of values curves 
                                                                             step, // ecart entre les points
                                                                             null,
                                                                             null,
                                                                             false); // si on veut continuer a l'exterieur de la polyline 
                                                                                     // (si true : permet de finir la polyline en continuant les points a l'exterieur de la polyline (si on ne rentre pas dans la Boucle While))

            var lstPolyline = new List<Polyline>();
            // At least two fractional indices are needed to form one piece. Each consecutive pair
            // bounds one output polyline.
            if (lstValuesToFollowPolyline.Count > 1)
            {
                for (int i = 0; i < lstValuesToFollowPolyline.Count - 1; i++)
                {
                    // Extrapolation is off above, so every index lies between 0 and the last point
                    // index. That keeps PointAt on the polyline itself.
                    var allIndex = MathTools.GetAllIndexes(lstValuesToFollowPolyline[i]
                                                         , lstValuesToFollowPolyline[i + 1]
                                                         , threshold);

                    var pts = new List<Point3d>();
                    foreach (var index in allIndex)
                    {
                        pts.Add(polyline.PointAt(index));
                    }

                    lstPolyline.Add(new Polyline(pts));
                }

            }

            return lstPolyline;
        }

        /// <summary>
        /// This function is a single pass version of FractionalIndicesFromTargetsForFollowPolyline.
        /// <para>The original function is O(K + N^2), where, K = number of output targets (i.e., Length / step), 
        /// N = number of input values. This single-pass version is O(K + N).</para>
        /// <para>
        ///The optimization is achieved by making the inner search a linear walk along the input values,
        /// continuing from the last found segment, 
        /// rather than a full binary search that resets the range for every new output target.
        /// </para>
        /// <para>
        /// <code>
        /// 1	Input Assumption	The single-pass logic relies on the core assumption that the Targets are generated in strictly increasing order, which is exactly how the loop adds Step to the previous targetValue.
        /// 2	Efficiency	It eliminates the O(N^2) complexity of the original while the condition, guaranteeing linear time complexity O(K + N), where K is the number of output targets and N is the number of input values.
        /// 3	Edge Cases	Includes checks for empty values, non-positive steps, and invalid starting ranges, mirroring the original logic.
        /// 4	Interpolation	The use of the index i (pointing to values[i] >= currentTarget) allows immediate calculation of the linear fraction t and the fractional index tIdx.
        /// 5	Extrapolation Mode	The extrapolate parameter is retained, allowing the final point to either be extrapolated or clamped to the last index (N-1).
        /// </code>
        /// </para>
        /// </summary>
        /// <param name="values"></param>
        /// <param name="step"></param>
        /// <param name="startValue"></param>
        /// <param name="endValue"></param>
        /// <param name="extrapolate"></param>
        /// <param name="epsilon"></param>
        /// <returns></returns>
        public static List<double> GetFractionalIndicesSinglePass(
            IReadOnlyList<double> values,
            double step,
            double? startValue = null,
            double? endValue = null,
            bool extrapolate = false,
            double epsilon = 1e-9)
        {
            // A non-positive step would make the for-loop below endless.
            if (values == null || values.Count == 0 || step <= 0.0)
            {
                return new List<double>();
            }

            double rangeStart = startValue ?? values[0];
            double rangeEnd = endValue ?? values[values.Count - 1];

            // An inverted range gives an empty result. A range that is empty within epsilon still
            // yields one target.
            if (rangeEnd < rangeStart - epsilon)
            {
                return new List<double>();
            }

            List<double> indices = new List<double>();

            // index pointing to the beginning of the current segment in the input (values)
            int i = 0;

            // We iterate K times (output values), but the total number of steps of 'i' is N.
            for (double currentTarget = rangeStart;
                 currentTarget <= rangeEnd + epsilon;
                 currentTarget += step)
            {

                // linear search for MoveI( currentTarget)
                // only move the index 'i' forward as 'currentTarget' increases.
                while (i < values.Count && values[i] < currentTarget - epsilon)
                {
                    // i only ever advances, so values must be non-decreasing for the walk to find
                    // the right segment.
                    i++;
                }

                // --- Interpolation Logic ---
                if (i >= values.Count)
                {
                    // Case: currentTarget > values[last] (Beyond the end)
                    if (extrapolate && values.Count >= 2)
                    {
                        // Extrapolate using the last segment's slope
                        int lastIdx = values.Count - 1;
                        double vLast = values[lastIdx];
                        double vPrev = values[lastIdx - 1];
                        // Two equal last values give a zero slope, so every extrapolated target
                        // clamps to lastIdx.
                        double invSegment = vLast - vPrev == 0 ? 0.0 : 1.0 / (vLast - vPrev);
                        double tExt = (currentTarget - vLast) * invSegment;
                        indices.Add(lastIdx + tExt);
                    }
                    else
                    {
                        // Clamp to last index (N-1)
                        indices.Add(values.Count - 1);
                    }
                }
                else if (i == 0)
                {
                    // Case: currentTarget <= values[0] (Before the beginning)
                    if (extrapolate && values.Count >= 2 && currentTarget < values[0] - epsilon)
                    {
                        // Extrapolate using the first segment's slope
                        double t = (currentTarget - values[0]) / (values[1] - values[0]);
                        // The result is negative here. For example, values 10 and 20 with target 5
                        // give t = -0.5.
                        indices.Add(t);
                    }
                    else
                    {
                        // Clamp to first index (0)
                        indices.Add(0.0);
                    }
                }
                else // Case: (i > 0 && values[i] >= target) - Value is inside the range
                {
                    double v0 = values[i - 1];
                    double v1 = values[i];

                    // Check for division by zero segment
                    if (Math.Abs(v1 - v0) < epsilon)
                    {
                        // i - 1 is used as a whole index on purpose, so a flat run maps to its
                        // first point.
                        indices.Add(i - 1); // Aligned on the start of the zero-length segment
                    }
                    else
                    {
                        // Calculate fractional index: (i-1) + t
                        double t = (currentTarget - v0) / (v1 - v0);
                        // Example: values 4 and 8 at indices 2 and 3 with target 5 give 2 + 0.25 =
                        // 2.25.
                        indices.Add((i - 1) + t);
                    }
                }
            }

            // Append exact end index if missing (matches original logic for dense data/noise)
            if (indices.Count > 0 && Math.Abs(indices[indices.Count - 1] - (values.Count - 1)) > double.Epsilon)
            {
                indices.Add(values.Count - 1);
            }

            return indices;
        }

        /// <summary>
        /// Generate list of tuples for more explicit results: (Target, Index)
        /// </summary>
        public static List<(double target, double index)> GetSamplesWithTargets(
            IReadOnlyList<double> values,
            double step,
            double? start = null,
            double? end = null,
            bool extrapolate = false)
        {
            // The end-index entry appended by the sampler is paired with the last input value,
            // which is the value at that index.
            var indices = GetFractionalIndicesSinglePass(values, step, start, end, extrapolate);
            var results = new List<(double target, double index)>(indices.Count);

            if (indices.Count == 0)
            {
                return results;
            }

            // This start must match the one the sampler used, or targets and indices go out of
            // step.
            double currentTarget = start ?? values[0];
            double rangeEnd = end ?? values[values.Count - 1];

            foreach (double idx in indices)
            {
                double target = currentTarget <= rangeEnd + 1e-9 ? currentTarget : values[values.Count - 1];
                results.Add((target, idx));
                currentTarget += step;
            }

            return results;
        }

    }
}
