using System.Collections.Generic;
using System;
using Rhino.Geometry;

namespace ELDEREX
{
    /// <summary>
    /// The MedialAxisStransform class provides methods for computing medial axis transformations from Brep and curve data.
    /// </summary>
    public static class MedialAxisStransform
    {
        /// <summary>
        /// Computes medial axis lines from a Brep (assumed to be primarily XY) and a list of oriented curves.
        /// </summary>
        /// <param name="arg_roofAsBrepXY">The input Brep representing the roof (assumed to be mostly in the XY plane).</param>
        /// <param name="arg_lst_curvesOriented">A list of oriented curves from which line distances will be measured.</param>
        /// <param name="arg_distanceBetweenPoints">The distance between sampled points along edges.</param>
        /// <param name="tolerance">Tolerance used for spatial comparisons.</param>
        /// <param name="linesCentered">Indicates whether points should be centered along the curves.</param>
        /// <returns>A list of sorted line lists representing the medial axis transforms for each curve segment.</returns>
        public static List<List<Line>> MedialAxisTransformFromBrepXY(Brep arg_roofAsBrepXY, List<Curve> arg_lst_curvesOriented,
             double arg_distanceBetweenPoints, double tolerance, bool linesCentered)
        {
            // One bucket per guide curve, indexed like arg_lst_curvesOriented, so each face's
            // lines can be grouped under the curve it lies nearest to.
            List<List<Line>>[] lstlstLines = new List<List<Line>>[arg_lst_curvesOriented.Count];
            List<double>[] lstlstDistances = new List<double>[arg_lst_curvesOriented.Count];

            for (int i = 0; i < arg_lst_curvesOriented.Count; i++)
            {
                lstlstLines[i] = new List<List<Line>>();
                lstlstDistances[i] = new List<double>();
            }

            // Each face is processed on its own copy; a face whose low midpoint is nearest to
            // curve i adds its lines to bucket i.
            foreach (var brepFace in arg_roofAsBrepXY.Faces)
            {
                var result = GetLinesFromRoofXY(brepFace.DuplicateFace(false), arg_lst_curvesOriented,
                    arg_distanceBetweenPoints, tolerance, linesCentered);
                if (result != null)
                {
                    // Item2 is the index of the nearest guide curve; it is -1 when the guide list
                    // is empty.
                    lstlstLines[result.Item2].Add(result.Item1);
                    lstlstDistances[result.Item2].Add(result.Item3);
                }
            }

            // The output has exactly one entry per guide curve, in input order, and a curve that
            // no face chose gives an empty list.
            List<List<Line>> results = new List<List<Line>>();
            for (int i = 0; i < arg_lst_curvesOriented.Count; i++)
            {
                List<Line> tmp = new List<Line>();
                foreach (var r in lstlstLines[i]) tmp.AddRange(r);
                var sorted = CurveTools.SortLines(tmp);
                results.Add(sorted);
            }
            return results;
        }

        /// <summary>
        /// Retrieves lines from a Brep roof face by locating relevant curves and projecting them onto the corresponding arguments.
        /// </summary>
        /// <param name="arg_brepFace">The Brep face to process.</param>
        /// <param name="arg_lst_curvesOriented">The list of oriented curves.</param>
        /// <param name="arg_distanceBetweenPoints">The distance between points used for line generation.</param>
        /// <param name="arg_tolerance">The tolerance value for comparison.</param>
        /// <param name="linesCentered">Whether lines should be centered on the divided curves.</param>
        /// <returns>
        /// A tuple containing the computed list of lines, the index of the matching oriented curve,
        /// and the parameter of the closest point on the matching curve.
        /// </returns>
        public static Tuple<List<Line>, int, double> GetLinesFromRoofXY(Brep arg_brepFace, List<Curve> arg_lst_curvesOriented,
             double arg_distanceBetweenPoints, double arg_tolerance, bool linesCentered)
        {
            var lst_curves_lower = new List<Curve>();
            var lst_curves_upper = new List<Curve>();
            bool is_curve_lower = true;
            bool is_curve_upper = true;

            // Edges are sorted by comparing both end heights against the tolerance, so an edge
            // with one end below it and one above it goes into neither list.
            foreach (BrepEdge edge in arg_brepFace.Edges)
            {
                if (edge != null && edge.IsValid)
                {
                    if (edge.PointAtStart.Z < arg_tolerance && edge.PointAtEnd.Z < arg_tolerance)
                    {
                        lst_curves_lower.Add(edge);
                        continue;
                    }
                    if (edge.PointAtStart.Z > arg_tolerance && edge.PointAtEnd.Z > arg_tolerance)
                    {
                        lst_curves_upper.Add(edge);
                    }
                }
            }

            Point3d pt3d_first_lower_bis = Point3d.Unset;
            Point3d pt3d_first_upper_bis = Point3d.Unset;
            Curve longest_curve_lowerbis = null;
            Curve longest_curve_upperbis = null;

            // With no edge lying fully on the ground, the face meets it at a single point, and the
            // lines fan out from that point instead of a curve.
            if (lst_curves_lower.Count == 0)
            {
                is_curve_lower = false;
                for (int i = 0; i < arg_brepFace.Edges.Count; i++)
                {
                    BrepEdge edge = arg_brepFace.Edges[i];
                    // If several low points exist, the last one met in edge order is kept.
                    if (edge.PointAtStart.Z < arg_tolerance) { pt3d_first_lower_bis = edge.PointAtStart; }
                    if (edge.PointAtEnd.Z < arg_tolerance) { pt3d_first_lower_bis = edge.PointAtEnd; }
                }
                // A face with no vertex below the tolerance cannot be anchored to the ground, so
                // it stops the whole run instead of being skipped.
                if (pt3d_first_lower_bis == Point3d.Unset)
                {
                    throw new Exception("Point is Unset in  Tuple<List<Line>, int, double> GetLinesFromRoofXY(Brep arg_brepFace, List<Curve> arg_lst_curvesOriented, double arg_distanceBetweenPoints, double arg_tolerance, bool linesCentered)");
                }
            }
            else
            {
                longest_curve_lowerbis = GetLongestCurveAfterJoinCurves(lst_curves_lower, arg_tolerance);
            }

            // With no fully raised edge, the top collapses to the highest vertex; the search
            // starts at zero, so vertices at or below zero never qualify.
            if (lst_curves_upper.Count == 0)
            {
                is_curve_upper = false;
                double tmp_z = 0.0;
                for (int i = 0; i < arg_brepFace.Edges.Count; i++)
                {
                    BrepEdge edge = arg_brepFace.Edges[i];
                    if (edge.PointAtStart.Z > tmp_z)
                    {
                        pt3d_first_upper_bis = edge.PointAtStart;
                        tmp_z = edge.PointAtStart.Z;
                    }
                    if (edge.PointAtEnd.Z > tmp_z)
                    {
                        pt3d_first_upper_bis = edge.PointAtEnd;
                        tmp_z = edge.PointAtEnd.Z;
                    }
                }
            }
            else
            {
                longest_curve_upperbis = GetLongestCurveAfterJoinCurves(lst_curves_upper, arg_tolerance);
            }

            // This point is the face's anchor for choosing the nearest guide curve: the middle of
            // the longest low run, or the single low vertex.
            Point3d point = Point3d.Unset;
            if (is_curve_lower)
            {
                point = longest_curve_lowerbis.PointAtNormalizedLength(0.5);
            }
            else
            {
                point = pt3d_first_lower_bis;
            }

            double parameter = 0.0;
            Vector3d vector = Vector3d.Unset;
            double lenMin = double.MaxValue;
            int index = -1;
            double lowParam = double.MinValue;
            // Keeps the nearest guide curve, its tangent at the closest point, and that parameter,
            // which is returned as the third tuple item.
            for (int i = 0; i < arg_lst_curvesOriented.Count; i++)
            {
                Curve curve = arg_lst_curvesOriented[i];
                curve.ClosestPoint(point, out parameter);
                var len = curve.PointAt(parameter).DistanceTo(point);
                if (len < lenMin)
                {
                    vector = curve.TangentAt(parameter);
                    lenMin = len;
                    index = i;
                    lowParam = parameter;
                }
            }

            // The low curve is turned to run the same way as the guide, so the division points on
            // the low and high curves match up in order.
            if (is_curve_lower)
            {
                parameter = 0.0;
                longest_curve_lowerbis.ClosestPoint(point, out parameter);
                var vector2 = longest_curve_lowerbis.TangentAt(parameter);
                if ((vector2 * vector) < 0)
                {
                    longest_curve_lowerbis.Reverse();
                }
            }

            if (is_curve_upper)
            {
                parameter = 0.0;
                longest_curve_upperbis.ClosestPoint(point, out parameter);
                var vector2 = longest_curve_upperbis.TangentAt(parameter);
                // Height is dropped so that only the plan direction is compared with the flat
                // guide tangent.
                vector2.Z=0.0;
                if (is_curve_lower)
                {
                    vector2.Z = 0.0;
                    if ((vector2 * arg_lst_curvesOriented[index].TangentAt(lowParam)) < 0)
                    {
                        longest_curve_upperbis.Reverse();
                    }
                }
                else
                {
                    //in case the polygon is very close of the finial point, the tangent of the diagonal line might be inverse.
                    Point3d p1 = longest_curve_upperbis.PointAt(parameter);
                    // The plan vector from the single low vertex to the top curve is crossed with
                    // the top tangent; a negative Z means the top runs clockwise around that
                    // vertex, so it is reversed.
                    p1.Z = 0.0;
                    var v1 = p1 - pt3d_first_lower_bis;
                    var cross = Vector3d.CrossProduct(vector2, v1);
                    if (cross.Z < 0.0)
                    {
                        longest_curve_upperbis.Reverse();
                    }
                }
            }
            
            // When a side has no curve, its curve is null and DivideCurves repeats the side's
            // point instead.
            return new Tuple<List<Line>, int, double>(DivideCurves(longest_curve_lowerbis, pt3d_first_lower_bis, is_curve_lower, longest_curve_upperbis,
                pt3d_first_upper_bis, is_curve_upper, arg_distanceBetweenPoints, linesCentered), index, lowParam);
        }

        /// <summary>
        /// Joins multiple curves into one continuous curve, then returns the longest curve from the result.
        /// </summary>
        /// <param name="curves">The list of curves to join.</param>
        /// <param name="tolerance">The tolerance to use during curve joining.</param>
        /// <returns>The longest curve after joining the curves.</returns>
        public static Curve GetLongestCurveAfterJoinCurves(List<Curve> curves, double tolerance)
        {
            // Joining can leave several separate pieces; only the longest one is used, so shorter
            // disconnected low or high runs drop out.
            Curve[] lst_curve = Curve.JoinCurves(curves, tolerance);

            Curve longest = null;
            double len_max = 0.0;
            foreach (var c in lst_curve)
            {
                // Returns null if every joined piece has zero length or nothing was joined.
                if (c.GetLength() > len_max)
                {
                    longest = c;
                    len_max = c.GetLength();
                }
            }

            return longest;
        }

        /// <summary>
        /// Creates medial axis lines by dividing a lower curve (or point) and an upper curve (or point) at a computed number of divisions.
        /// </summary>
        /// <param name="curveLower">The lower curve to divide.</param>
        /// <param name="point3dLower">A point to use when the lower curve is not valid.</param>
        /// <param name="isCurveLower">A flag indicating whether the lower curve should be used.</param>
        /// <param name="curveUpper">The upper curve to divide.</param>
        /// <param name="point3dUpper">A point to use when the upper curve is not valid.</param>
        /// <param name="isCurveUpper">A flag indicating whether the upper curve should be used.</param>
        /// <param name="distanceBetweenPoints">The approximate distance between divisions.</param>
        /// <param name="centered">Indicates whether divisions are computed in a centered manner.</param>
        /// <returns>A list of lines representing the divided segments between lower and upper curves.</returns>
        public static List<Line> DivideCurves(Curve curveLower, Point3d point3dLower, bool isCurveLower, Curve curveUpper, Point3d point3dUpper, bool isCurveUpper,
             double distanceBetweenPoints, bool centered)
        {
            // Floors the spacing at 0.01 so a zero or negative value cannot cause a division by
            // zero or an unbounded line count.
            if (distanceBetweenPoints <= 0.01)
            {
                distanceBetweenPoints = 0.01;
            }
            int n = 0;
            // Both sides share the count n taken from the longer curve, e.g. lengths 10 and 4 with
            // spacing 3 give n = max(4, 2) = 4, so every lower point pairs with an upper one.
            if (isCurveLower) n = Math.Max((int)Math.Ceiling(curveLower.GetLength() / distanceBetweenPoints), n);
            if (isCurveUpper) n = Math.Max((int)Math.Ceiling(curveUpper.GetLength() / distanceBetweenPoints), n);
            List<Point3d> points_lower = new List<Point3d>();
            if (isCurveLower)
            {
                points_lower.AddRange(DivideCurve(curveLower, n, centered));
            }
            else
            {
                for (int i = 0; i < n; i++) points_lower.Add(point3dLower);
            }

            List<Point3d> points_upper = new List<Point3d>();
            if (isCurveUpper)
            {
                points_upper.AddRange(DivideCurve(curveUpper, n, centered));
            }
            else
            {
                for (int i = 0; i < n; i++) points_upper.Add(point3dUpper);
            }

            List<Line> lines = new List<Line>();
            // If neither side is a curve, n stays 0 and no lines are made.
            for (int i = 0; i < n; i++)
            {
                lines.Add(new Line(points_lower[i], points_upper[i]));
            }

            return lines;
        }

        /// <summary>
        /// Divides a curve into n segments and returns the division points.
        /// </summary>
        /// <param name="curve">The curve to be divided.</param>
        /// <param name="n">The number of segments to divide the curve into.</param>
        /// <param name="centered">Specifies whether the divisions are positioned relative to the center.</param>
        /// <returns>A list of Point3d representing the division points along the curve.</returns>
        public static List<Point3d> DivideCurve(Curve curve, int n, bool centered)
        {
            List<Point3d> points = new List<Point3d>();
            // Points sit at normalized length k/n, or at (k+0.5)/n when centered; e.g. n = 4 gives
            // 0, 0.25, 0.5, 0.75, or 0.125, 0.375, 0.625, 0.875. The end at 1.0 is never sampled.
            double step = 1.0 / n;
            double start = 0.0;
            if (centered)
            {
                start = step / 2.0;
            }
            for (int k = 0; k < n; k++)
            {
                points.Add(curve.PointAtNormalizedLength(start + (k * step)));
            }
            return points;
        }
    }
}
