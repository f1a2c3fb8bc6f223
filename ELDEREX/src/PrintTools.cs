using Grasshopper;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;

using System;
using System.Collections.Generic;
using System.Linq;

namespace ELDEREX
{
    public static class PrintTools
    {
        #region Class ____PrintTools
        ///<remarks>
        /// First method of healing polyline
        ///</remarks>
        public static Polyline HealSelfIntersections(Polyline arg_polyline, double arg_distance, double arg_tolerance, int arg_countMax)
        {
            Polyline polyline_out = arg_polyline;
            // A null or invalid polyline skips every healing step and goes straight to the final
            // reduction and return.
            if (polyline_out != null && polyline_out.IsValid)
            {
                // Vertices lying within tolerance of a straight run are removed first, so the
                // self-intersection search and the arc-length walks below see fewer, longer
                // segments.
                polyline_out.ReduceSegments(arg_tolerance);
                // Healing opens a gap of arg_distance on each side of a crossing; when that gap is
                // not larger than the tolerance nothing is cut and only the segment reduction
                // runs.
                if (arg_distance > arg_tolerance)
                {
                    // This first self-intersection count only sets the loop budget; each healing
                    // pass searches for crossings again on the current polyline.
                    CurveIntersections cvInt = Intersection.CurveSelf(polyline_out.ToNurbsCurve(), arg_tolerance);
                    // At most two passes per crossing found at the start, capped by arg_countMax:
                    // e.g. 3 crossings with arg_countMax 10 allow 6 passes, with arg_countMax 4
                    // only 4. With no crossing the budget is 0, but the do-while still runs one
                    // pass, which finds nothing and returns false.
                    int countMaxSelfIntersections = System.Math.Min(arg_countMax, cvInt.Count * 2);
                    bool polylineAltered = true;
                    int countSelfIntersections = 0;
                    // Each pass removes only the first remaining crossing and reports whether one
                    // existed; the loop ends when a pass finds none or the budget is spent, so
                    // crossings can remain when the budget runs out.
                    do
                    {
                        Polyline polylineHealed;
                        polylineAltered = HealOneSelfIntersection(polyline_out, arg_distance, arg_tolerance, out polylineHealed);
                        // The next pass works on the rebuilt polyline, so crossings created or
                        // removed by this pass are seen by the next search.
                        polyline_out = polylineHealed;
                        countSelfIntersections++;
                    }
                    while (polylineAltered && countSelfIntersections < countMaxSelfIntersections);
                }
            }
            // A last reduction merges collinear vertices that the straight bridging segments left
            // behind.
            polyline_out.ReduceSegments(arg_tolerance);
            return polyline_out;
        }
        ///<remarks>
        /// First method of healing polyline
        ///</remarks>
        public static bool HealOneSelfIntersection(Polyline arg_polyline, double arg_distance, double arg_tolerance, out Polyline out_polylineOut)
        {
            // The output defaults to the input, so a polyline without a crossing comes back
            // unchanged together with false.
            out_polylineOut = arg_polyline;
            bool b_selfIntersect = false;
            // Only the first reported intersection event is handled per call;
            // HealSelfIntersections calls this repeatedly for the others.
            CurveIntersections cvInt = Intersection.CurveSelf(arg_polyline.ToNurbsCurve(), arg_tolerance);
            if (cvInt != null && cvInt.Count > 0)
            {
                b_selfIntersect = true;
                // ParameterA and ParameterB are curve parameters on the NURBS form and are used
                // directly as polyline parameters from here on.
                double t1 = cvInt[0].ParameterA;
                double t2 = cvInt[0].ParameterB;
                // The arc lengths from the start give the length of the loop between the two
                // passes through the crossing as lengthAtT2 - lengthAtT1.
                double lengthAtT1 = LengthAtParameter(arg_polyline, t1);
                double lengthAtT2 = LengthAtParameter(arg_polyline, t2);
                // The inner cut distance is capped just under half the loop length, so the forward
                // walk from t1 and the backward walk from t2 cannot meet or pass each other; e.g.
                // arg_distance 5 with a loop 6 long gives 6 / 2.01 ≈ 2.985 instead of 5.
                double maxDistance = System.Math.Min(arg_distance, (lengthAtT2 - lengthAtT1) / 2.01);
                // The outer cuts use the full arg_distance: backward from t1 and forward from t2
                // both move away from the loop into the rest of the polyline; the walks wrap past
                // the ends as a closed loop would.
                double t1DownDistance = WalkNegativeOnPolylineParameter(arg_polyline, cvInt[0].ParameterA, arg_distance);
                // The inner cuts use the capped distance: forward from t1 and backward from t2
                // move into the loop.
                double t1UpDistance = WalkPositiveOnPolylineParameter(arg_polyline, cvInt[0].ParameterA, maxDistance);
                double t2DownDistance = WalkNegativeOnPolylineParameter(arg_polyline, cvInt[0].ParameterB, maxDistance);
                double t2UpDistance = WalkPositiveOnPolylineParameter(arg_polyline, cvInt[0].ParameterB, arg_distance);

                // The four cut points are linked in pairs by straight segments, down1 with down2
                // and up1 with up2, replacing the crossing itself.
                Point3d down1 = arg_polyline.PointAt(t1DownDistance);
                Point3d up1 = arg_polyline.PointAt(t1UpDistance);
                Point3d down2 = arg_polyline.PointAt(t2DownDistance);
                Point3d up2 = arg_polyline.PointAt(t2UpDistance);

                List<Polyline> lst_polyline_edge = new List<Polyline>();
                // Increasing pairs mean no cut wrapped past an end, so the pieces are start to
                // down1, the bridge down1–down2, the loop interior between the inner cuts, the
                // bridge up1–up2 and up2 to the end. Chaining them by endpoints runs the loop
                // interior backwards, which removes the crossing; e.g. t1 2.5 and t2 7.5 keep [0,
                // down1] and [up2, end] and flip the stretch between.
                if (t1DownDistance < t1UpDistance && t2DownDistance < t2UpDistance)
                {
                    lst_polyline_edge.Add(arg_polyline.Trim(new Interval(0, t1DownDistance)));
                    lst_polyline_edge.Add(new Polyline(new List<Point3d> { down1, down2 }));
                    // The trim interval runs from the t2 side to the t1 side, so this piece is the
                    // loop interior with both inner cut stretches removed.
                    lst_polyline_edge.Add(arg_polyline.Trim(new Interval(t2DownDistance, t1UpDistance)));
                    lst_polyline_edge.Add(new Polyline(new List<Point3d> { up1, up2 }));
                    // Count - 1 is the parameter of the last vertex, so this piece runs to the end
                    // of the polyline.
                    lst_polyline_edge.Add(arg_polyline.Trim(new Interval(t2UpDistance, arg_polyline.Count - 1)));
                }
                else
                {
                    // When a walk wrapped around the end, four pieces that close on themselves are
                    // taken instead: the loop interior between the inner cuts, the bridge
                    // down2–down1, the outer stretch from t2UpDistance to t1DownDistance and the
                    // bridge up1–up2, with no separate start and end pieces.
                    lst_polyline_edge.Add(arg_polyline.Trim(new Interval(t1UpDistance, t2DownDistance)));
                    lst_polyline_edge.Add(new Polyline(new List<Point3d> { down2, down1 }));
                    lst_polyline_edge.Add(arg_polyline.Trim(new Interval(t2UpDistance, t1DownDistance)));
                    lst_polyline_edge.Add(new Polyline(new List<Point3d> { up1, up2 }));
                }
                // Pieces are chained by matching endpoints within tolerance and reversed where
                // needed; pieces with fewer than two points are dropped there and the result is
                // reduced again.
                out_polylineOut = JoinPolylinesToOnePolyline(lst_polyline_edge, arg_tolerance, true);
            }
            return b_selfIntersect;
        }
        ///<remarks>
        /// First method for healing clipper intersection
        ///</remarks>
        public static Polyline JoinPolylinesToOnePolyline(List<Polyline> arg_lst_polylines, double arg_tolerance, bool reduceSegment)
        {
            // Inputs are duplicated so that the Reverse and RemoveAt calls below act on copies;
            // null polylines and those with fewer than two points are dropped.
            List<Polyline> lst_polylinesIn = new List<Polyline>();
            foreach (Polyline polylineIn in arg_lst_polylines)
            {
                if (polylineIn != null && polylineIn.Count > 1)
                {
                    lst_polylinesIn.Add(polylineIn.Duplicate());
                }
            }
            List<Point3d> lst_pointsOut = new List<Point3d>();
            // tab_isUsed is index-aligned with lst_polylinesIn and marks pieces already appended
            // to the chain.
            bool[] tab_isUsed = new bool[lst_polylinesIn.Count];
            if (lst_polylinesIn != null && lst_polylinesIn.Count > 0)
            {
                // The first surviving polyline fixes the start and direction of the result; other
                // pieces are only ever appended after the current end, never placed before the
                // start.
                lst_pointsOut.AddRange(lst_polylinesIn[0]);
                tab_isUsed[0] = true;
                bool foundNextPolyline = true;
                // Greedy chaining: each round appends the first unused piece, in list order, whose
                // start or end lies within tolerance of the chain's end. It stops when no unused
                // piece touches the end, so pieces that never connect are left out of the result.
                while (foundNextPolyline)
                {
                    foundNextPolyline = false;
                    int indexNearPolylineFound = -1;
                    for (int i = 1; i < lst_polylinesIn.Count; i++)
                    {
                        if (!tab_isUsed[i])
                        {
                            // Either endpoint may touch, because the pieces can arrive in either
                            // direction.
                            if (lst_polylinesIn[i].Last.DistanceTo(lst_pointsOut.Last()) < arg_tolerance
                                || lst_polylinesIn[i].First.DistanceTo(lst_pointsOut.Last()) < arg_tolerance)
                            {
                                foundNextPolyline = true;
                                indexNearPolylineFound = i;
                                break;
                            }
                        }
                    }
                    if (foundNextPolyline)
                    {
                        tab_isUsed[indexNearPolylineFound] = true;
                        // A piece whose end touches is reversed so that its start meets the chain;
                        // when both ends touch, as with a closed piece, the end test wins and it
                        // is reversed.
                        if (lst_polylinesIn[indexNearPolylineFound].Last.DistanceTo(lst_pointsOut.Last()) < arg_tolerance)
                        {
                            lst_polylinesIn[indexNearPolylineFound].Reverse();
                        }
                        // The first point repeats the chain's end within tolerance, so it is
                        // removed before appending; e.g. a chain ending at (5,0,0) and a piece
                        // (5,0,0)–(5,3,0) adds only (5,3,0).
                        lst_polylinesIn[indexNearPolylineFound].RemoveAt(0);
                        lst_pointsOut.AddRange(lst_polylinesIn[indexNearPolylineFound]);
                    }
                }
            }
            // With no usable input the result is a polyline with no points.
            Polyline polylineOut = new Polyline(lst_pointsOut);
            // Segment reduction merges collinear vertices at the joints, where two pieces meet in
            // a straight line.
            if (reduceSegment) polylineOut.ReduceSegments(arg_tolerance);
            return polylineOut;
        }
        ///<remarks>
        /// Second method for healing clipper intersection
        ///</remarks>
        public static List<Polyline> JoinAllPolylinesToPolylines(List<Polyline> arg_lst_polylines, double arg_tolerance)
        {
            // Unlike JoinPolylinesToOnePolyline this can return several polylines: every group of
            // pieces that meet within tolerance is merged by JoinCurves, which may reverse pieces
            // to do so.
            List<Curve> lst_curvesIn = new List<Curve>();
            foreach (Polyline polylineIn in arg_lst_polylines)
            {
                lst_curvesIn.Add(polylineIn.ToPolylineCurve());
            }
            Curve[] lst_curvesOut = Curve.JoinCurves(lst_curvesIn, arg_tolerance);
            List<Polyline> lst_polylineOut = new List<Polyline>();
            foreach (Curve cvOut in lst_curvesOut)
            {
                Polyline polyline;
                // Joined curves that are not pure polylines are left out of the result.
                if (cvOut.TryGetPolyline(out polyline))
                {
                    // Collinear vertices at former joints are merged in each output polyline.
                    polyline.ReduceSegments(arg_tolerance);
                    lst_polylineOut.Add(polyline);
                }
            }
            return lst_polylineOut;
        }
        ///<remarks>
        /// Make multiple continuous curves from a stack of polylines
        ///</remarks>
        public static Curve[] JoinClosedCurvesToOneOpenCurve(List<Polyline> paths, Point3d departure, double gapSize, double tolerance)
        {
            // lastPoint carries the point where the previous loop was left, so each loop is
            // entered at its point closest to that; the first loop is entered nearest departure.
            Point3d lastPoint = departure;
            List<Curve> lst_curves_Out = new List<Curve>();
            Point3d lastLoopPoint = Point3d.Unset;
            for (int i = 0; i < paths.Count; i++)
            {
                Polyline polyline = paths[i];
                double t0OnC2 = polyline.ClosestParameter(lastPoint);
                // The forward walk stops at the last vertex; the stretch from t0OnC2 to
                // tForwardOnC2 is the gap that opens this loop.
                double tForwardOnC2 = NextParameterOnPolyline(polyline, t0OnC2, gapSize);
                Point3d p0OnC2 = polyline.PointAt(t0OnC2);
                Point3d p1OnC2 = polyline.PointAt(tForwardOnC2);
                // Removing the gap leaves the rest of the closed loop; when the gap lies strictly
                // inside the parameter range this gives two pieces, before and after the gap,
                // which JoinCurves merges through the loop's seam. E.g. a closed square with
                // parameters 0..4 and a gap [1.5, 1.8] gives [0, 1.5] and [1.8, end], joined into
                // one path from 1.8 around to 1.5.
                List<Polyline> polylinesC2 = SplitPolylineAtInterval(polyline, new List<Interval> { new Interval(t0OnC2, tForwardOnC2) }, tolerance);
                List<PolylineCurve> polylinesCurve = new List<PolylineCurve>();
                foreach (Polyline keepII in polylinesC2) { polylinesCurve.Add(keepII.ToPolylineCurve()); }
                Curve[] keepClosedC2 = Curve.JoinCurves(polylinesCurve);
                // Any count other than one means the pieces did not merge through the seam, and
                // the whole path stops with an exception naming the loop index.
                if (keepClosedC2.Length != 1)
                {
                    throw new Exception("Not possible to join polyline n°" + i + " in one curve, no output");
                }
                // The opened loop is added, then a straight link from the previous loop's gap end
                // to this loop's entry; the final JoinCurves orders everything by matching
                // endpoints.
                lst_curves_Out.AddRange(keepClosedC2);
                // The next loop is entered nearest this loop's gap end, which is also where the
                // link to it leaves from.
                lastPoint = p1OnC2;
                if (lastLoopPoint != Point3d.Unset)
                {
                    lst_curves_Out.Add(new PolylineCurve(new List<Point3d> { lastLoopPoint, p0OnC2 }));
                }
                lastLoopPoint = p1OnC2;
            }
            // Curves that do not connect into one chain come back as separate entries of the
            // array.
            return Curve.JoinCurves(lst_curves_Out);
        }
        ///<remarks>
        /// Make multiple continuous curves from a stack of polylines
        ///</remarks>
        public static Curve[] JoinShiftedClosedCurvesToOneOpenCurve(List<Polyline> paths, Point3d departure, double gapSize, double gapShift, double tolerance)
        {
            // Same loop chaining as JoinClosedCurvesToOneOpenCurve, except that the next loop is
            // entered nearest a point gapShift behind this loop's entry instead of nearest its gap
            // end.
            Point3d lastPoint = departure;
            List<Curve> lst_curves_Out = new List<Curve>();
            Point3d lastLoopPoint = Point3d.Unset;
            Point3d lastShiftedPoint = Point3d.Unset;
            for (int i = 0; i < paths.Count; i++)
            {
                Polyline polyline = paths[i];
                double t0OnC2 = polyline.ClosestParameter(lastPoint);
                double tForwardOnC2 = NextParameterOnPolyline(polyline, t0OnC2, gapSize);
                // tBackwardOnC2 lies gapShift of arc behind the entry, wrapping behind the start
                // of the loop when needed.
                double tBackwardOnC2 = WalkNegativeOnPolylineParameter(polyline, t0OnC2, gapShift);
                Point3d p0OnC2 = polyline.PointAt(t0OnC2);
                Point3d p1OnC2 = polyline.PointAt(tForwardOnC2);
                Point3d p2OnC2 = polyline.PointAt(tBackwardOnC2);
                List<Polyline> polylinesC2 = SplitPolylineAtInterval(polyline, new List<Interval> { new Interval(t0OnC2, tForwardOnC2) }, tolerance);
                List<PolylineCurve> polylinesCurve = new List<PolylineCurve>();
                foreach (Polyline keepII in polylinesC2) { polylinesCurve.Add(keepII.ToPolylineCurve()); }
                Curve[] keepClosedC2 = Curve.JoinCurves(polylinesCurve);
                // Any count other than one means the opened loop did not merge into a single
                // curve, and the whole path stops with an exception.
                if (keepClosedC2.Length != 1)
                {
                    throw new Exception("Not possible to join polyline n°" + i + " in one curve, no output");
                }
                lst_curves_Out.AddRange(keepClosedC2);
                // The next entry is searched from p2OnC2 while the link still leaves from the gap
                // end p1OnC2; with identical stacked loops each entry therefore lies gapShift
                // further back along the loop than the one before.
                lastPoint = p2OnC2;
                if (lastLoopPoint != Point3d.Unset)
                {
                    lst_curves_Out.Add(new PolylineCurve(new List<Point3d> { lastLoopPoint, p0OnC2 }));
                }
                lastLoopPoint = p1OnC2;
            }
            return Curve.JoinCurves(lst_curves_Out);
        }
        ///<remarks>
        /// Detect the intervals possible to cut in a polyline, it deletes forbidden intervals from a list of intervals
        ///</remarks>
        public static List<Interval> IntervalsPossibleOnPolyline(List<Interval> arg_lst_intervals, List<Interval> arg_lst_forbiddenIntervals, Polyline arg_polyline)
        {
            // Forbidden intervals are first made increasing: a decreasing one crosses the seam and
            // is split, e.g. (7.5, 1.2) on a polyline with Count 9 becomes [7.5, 9] and [0, 1.2].
            List<Interval> lst_forbiddenIntervalsSimplified = new List<Interval>();
            foreach (Interval interval in arg_lst_forbiddenIntervals)
            {
                if (interval.IsIncreasing)
                {
                    lst_forbiddenIntervalsSimplified.Add(interval);
                }
                else
                {
                    lst_forbiddenIntervalsSimplified.Add(new Interval(interval.T0, arg_polyline.Count));
                    lst_forbiddenIntervalsSimplified.Add(new Interval(0, interval.T1));
                }
            }
            List<Interval> lst_possibleIntervals = new List<Interval>();
            // A candidate survives only if it overlaps none of the forbidden intervals; survivors
            // keep their input order and are not split themselves.
            foreach (Interval interval in arg_lst_intervals)
            {
                bool b_foundIntersectionWithForbiddenInterval = false;
                foreach (Interval forbiddenIntervals in lst_forbiddenIntervalsSimplified)
                {
                    // A valid intersection of the two intervals is read as an overlap.
                    if (Interval.FromIntersection(forbiddenIntervals, interval).IsValid)
                    {
                        b_foundIntersectionWithForbiddenInterval = true;
                        break;
                    }
                }
                if (!b_foundIntersectionWithForbiddenInterval)
                {
                    lst_possibleIntervals.Add(interval);
                }
            }
            return lst_possibleIntervals;
        }
        ///<remarks>
        /// Bridge two close polylines by cutting and joining one polyline with another
        ///</remarks>
        public static List<Polyline> BridgeTwoClosedPolylinesPoint(Polyline arg_curve_1, List<Interval> arg_lst_forbiddenIntervalsOnCurve_1, Point3d arg_nearPointOnCurve_1, Polyline arg_curve_2, double arg_bridgeWidth, double arg_lengthOfBridgesPositions, double arg_stepsLength, out List<Interval> out_lst_interval_1, out List<Interval> out_lst_interval_2)
        {
            // Candidate cuts on curve 1 are windows arg_bridgeWidth long whose starts are
            // arg_stepsLength apart across arg_lengthOfBridgesPositions of arc centred on the
            // point nearest arg_nearPointOnCurve_1, minus any that overlap a forbidden interval.
            List<Interval> lst_possibleIntervals = IntervalsPossibleOnPolyline(GetBridgesIntervalsNearPoint(arg_curve_1, arg_nearPointOnCurve_1, arg_bridgeWidth, arg_lengthOfBridgesPositions, arg_stepsLength), arg_lst_forbiddenIntervalsOnCurve_1, arg_curve_1);
            Point3d p11 = Point3d.Unset;
            Point3d p12 = Point3d.Unset;
            Interval interval_1 = Interval.Unset;

            Point3d p21 = Point3d.Unset;
            Point3d p22 = Point3d.Unset;
            Interval interval_2 = Interval.Unset;

            double distanceMin = double.MaxValue;
            bool p21p11Connection = true;
            bool p21p11Reversed = true;
            List<Polyline> lst_polylines_Out = new List<Polyline>();
            Interval bestInterval_1 = Interval.Unset;
            Interval bestInterval_2 = Interval.Unset;
            int countPossibilities = 0;
            // Every candidate is tried and the one whose two bridge segments are shortest in total
            // wins; with equal totals the earlier candidate stays, because the comparison is
            // strict.
            for (int pos = 0; pos < lst_possibleIntervals.Count; pos++)
            {
                Interval interval = lst_possibleIntervals[pos];
                // p11 and p12 are the ends of the candidate cut on curve 1 and become the start
                // points of the two bridges.
                p11 = arg_curve_1.PointAt(interval.T0);
                p12 = arg_curve_1.PointAt(interval.T1);
                Point3d p21b;
                Point3d p22b;
                Interval interval_2b;
                // Two matching cuts on curve 2 are tried: one starts at the point nearest p11 and
                // walks arg_bridgeWidth forward, the other starts nearest p12 and walks forward;
                // the second fits where curve 2 runs against the direction of curve 1.
                WalkPositiveOnPolyline(arg_curve_2, p11, arg_bridgeWidth, out p21b, out p22b, out interval_2b);
                Point3d p21e;
                Point3d p22e;
                Interval interval_2e;
                WalkPositiveOnPolyline(arg_curve_2, p12, arg_bridgeWidth, out p21e, out p22e, out interval_2e);
                // dist1 pairs p11 with the start and p12 with the end of the first cut; dist2
                // crosses the pairing over for the second cut, so that each bridge connects the
                // matching side. If curve 2 runs the other way, the point a bridge width forward
                // from the point nearest p12 lands near p11, which makes dist2 small.
                double dist1 = p11.DistanceTo(p21b) + p12.DistanceTo(p22b);
                double dist2 = p11.DistanceTo(p22e) + p12.DistanceTo(p21e);
                if (dist1 < dist2)
                {
                    p21p11Connection = true;
                    p21 = p21b;
                    p22 = p22b;
                    interval_2 = interval_2b;
                }
                else
                {
                    // For the crossed pairing the interval is swapped so that T0 still belongs to
                    // the p11 side; p21p11Connection is false in this case.
                    p21p11Connection = false;
                    p21 = p22e;
                    p22 = p21e;
                    interval_2e.Swap();
                    interval_2 = interval_2e;
                }
                countPossibilities++;
                // This equals the smaller of dist1 and dist2, the total length of the two bridges
                // for the chosen pairing.
                double distance = p21.DistanceTo(p11) + p22.DistanceTo(p12);
                if (distance < distanceMin)
                {
                    distanceMin = distance;
                    bestInterval_1 = interval;
                    bestInterval_2 = interval_2;
                    // p21p11Reversed holds the winner's p21p11Connection, which is true for the
                    // direct pairing and false for the crossed one.
                    p21p11Reversed = p21p11Connection;
                }
            }
            out_lst_interval_1 = new List<Interval>();
            out_lst_interval_2 = new List<Interval>();
            // With no candidate left after filtering, both best intervals stay Unset, so no bridge
            // is returned and both out lists are empty.
            if (bestInterval_1.IsValid && bestInterval_2.IsValid)
            {
                // The points are recomputed from the winning intervals; after a swap, T0 of the
                // curve 2 interval is the point paired with p11.
                p11 = arg_curve_1.PointAt(bestInterval_1.T0);
                p12 = arg_curve_1.PointAt(bestInterval_1.T1);
                p21 = arg_curve_2.PointAt(bestInterval_2.T0);
                p22 = arg_curve_2.PointAt(bestInterval_2.T1);
                // Each bridge is a two-point polyline from a cut end on curve 1 to the matching
                // cut end on curve 2.
                lst_polylines_Out.Add(new Polyline(new List<Point3d> { p11, p21 }));
                lst_polylines_Out.Add(new Polyline(new List<Point3d> { p12, p22 }));
                // The curve 1 cut is reported as increasing intervals; a decreasing one wraps the
                // seam and is split into [T0, Count] and [0, T1], each kept only when non-empty,
                // e.g. (8.6, 0.4) with Count 9 gives [8.6, 9] and [0, 0.4].
                if (bestInterval_1.IsIncreasing)
                {
                    out_lst_interval_1.Add(bestInterval_1);
                }
                else
                {
                    if (bestInterval_1.T0 < arg_curve_1.Count) { out_lst_interval_1.Add(new Interval(bestInterval_1.T0, arg_curve_1.Count)); }
                    if (bestInterval_1.T1 > 0) { out_lst_interval_1.Add(new Interval(0, bestInterval_1.T1)); }
                }
                // For the direct pairing the curve 2 interval still has its walk direction, so it
                // is split at the seam exactly like the curve 1 interval.
                if (p21p11Reversed)
                {
                    if (bestInterval_2.IsIncreasing)
                    {
                        out_lst_interval_2.Add(bestInterval_2);
                    }
                    else
                    {
                        if (bestInterval_2.T0 < arg_curve_2.Count) { out_lst_interval_2.Add(new Interval(bestInterval_2.T0, arg_curve_2.Count)); }
                        if (bestInterval_2.T1 > 0) { out_lst_interval_2.Add(new Interval(0, bestInterval_2.T1)); }
                    }
                }
                else
                {
                    // For the crossed pairing the stored interval was swapped: a decreasing one is
                    // an ordinary cut and is swapped back, while an increasing one means the
                    // original walk wrapped the seam, giving the parts [T1, Count] and [0, T0].
                    if (bestInterval_2.IsDecreasing)
                    {
                        bestInterval_2.Swap();
                        out_lst_interval_2.Add(bestInterval_2);
                    }
                    else
                    {
                        if (bestInterval_2.T1 < arg_curve_2.Count) { out_lst_interval_2.Add(new Interval(bestInterval_2.T1, arg_curve_2.Count)); }
                        if (bestInterval_2.T0 > 0) { out_lst_interval_2.Add(new Interval(0, bestInterval_2.T0)); }
                    }
                }
            }
            return lst_polylines_Out;
        }
        ///<remarks>
        /// Depreciated
        ///</remarks>
        [Obsolete("This method is obsolete. Call CallNewMethod instead BridgeTwoClosedPolylinesPoint", false)]
        public static List<Polyline> BridgeTwoClosedPolylines(Polyline arg_curve_1, List<Interval> arg_lst_forbiddenIntervalsOnCurve_1, Polyline arg_curve_2,
            double arg_offsetDistance, double arg_max_distance, double arg_number_subInterval, bool arg_limitMaxNumberSubdivision, int arg_maxNumberSubdivision,
            out List<Interval> lst_interval_1, out List<Interval> lst_interval_2)
        {
            // Forwards to BridgeTwoClosedPolylines_3 with the subdivision limit switched on at
            // 5000 subdivisions.
            return BridgeTwoClosedPolylines_3(arg_curve_1, arg_lst_forbiddenIntervalsOnCurve_1, arg_curve_2,
            arg_offsetDistance, arg_max_distance, arg_number_subInterval, true, 5000,
            out lst_interval_1, out lst_interval_2);
        }
        ///<remarks>
        /// Bridge two close polylines by cutting and joining one polyline with another
        ///</remarks>
        public static List<Polyline> BridgeTwoClosedPolylines_3(Polyline arg_curve_1, List<Interval> arg_lst_forbiddenIntervalsOnCurve_1, Polyline arg_curve_2,
            double arg_offsetDistance, double arg_max_distance, double arg_number_subInterval, bool arg_limitMaxNumberSubdivision, int arg_maxNumberSubdivision,
            out List<Interval> out_lst_interval_1, out List<Interval> out_lst_interval_2)
        {
            // Candidates are windows arg_offsetDistance long whose starts are arg_offsetDistance /
            // arg_number_subInterval apart along all of curve 1, minus forbidden ones; e.g. offset
            // 2 and 4 sub-intervals give a 0.5 step.
            List<Interval> lst_possibleIntervals = IntervalsPossibleOnPolyline(arg_curve_1, arg_offsetDistance / arg_number_subInterval, arg_offsetDistance, arg_lst_forbiddenIntervalsOnCurve_1, arg_limitMaxNumberSubdivision, arg_maxNumberSubdivision);
            Point3d p11 = Point3d.Unset;
            Point3d p12 = Point3d.Unset;
            Interval interval_1 = Interval.Unset;

            Point3d p21 = Point3d.Unset;
            Point3d p22 = Point3d.Unset;
            Interval interval_2 = Interval.Unset;

            double distanceMin = double.MaxValue;
            bool dir1Dir2Connection = true;
            List<Polyline> lst_polylines_Out = new List<Polyline>();
            // A candidate is accepted once its two bridges total less than twice the larger of
            // offset and max distance; e.g. offset 2 and max 3 give a threshold of 6.
            double distanceMax = System.Math.Max(arg_offsetDistance, arg_max_distance) * 2;
            int countPossibilities = 0;
            int subdivisionStep = 1;
            int loopIndex = 0;

            // First-fit search: the loop stops at the first acceptable candidate instead of
            // comparing all of them.
            while (loopIndex < lst_possibleIntervals.Count)
            {
                Interval interval = lst_possibleIntervals[loopIndex];
                p11 = arg_curve_1.PointAt(interval.T0);
                p12 = arg_curve_1.PointAt(interval.T1);
                Point3d p21b;
                Point3d p22b;
                Interval interval_2b;
                // Same two-way matching as BridgeTwoClosedPolylinesPoint, walking
                // arg_offsetDistance along curve 2.
                WalkPositiveOnPolyline(arg_curve_2, p11, arg_offsetDistance, out p21b, out p22b, out interval_2b);
                Point3d p21e;
                Point3d p22e;
                Interval interval_2e;
                WalkPositiveOnPolyline(arg_curve_2, p12, arg_offsetDistance, out p21e, out p22e, out interval_2e);
                double dist1 = p11.DistanceTo(p21b) + p12.DistanceTo(p22b);
                double dist2 = p11.DistanceTo(p22e) + p12.DistanceTo(p21e);
                if (dist1 < dist2)
                {
                    dir1Dir2Connection = true;
                    p21 = p21b;
                    p22 = p22b;
                    interval_2 = interval_2b;
                }
                else
                {
                    dir1Dir2Connection = false;
                    p21 = p22e;
                    p22 = p21e;
                    interval_2e.Swap();
                    interval_2 = interval_2e;
                }
                countPossibilities++;
                // distanceMin here is the current candidate's bridge total, not a running minimum.
                distanceMin = p21.DistanceTo(p11) + p22.DistanceTo(p12);
                // The index jump grows with the bridge total measured in candidate steps: 0.4 ×
                // total / step, clamped to 1..10000. E.g. total 20 with step 0.5 gives 16, so the
                // next candidate tried starts 8 units of arc further on; it is computed before the
                // test but only used when the candidate is rejected.
                subdivisionStep = (int)System.Math.Max(1, System.Math.Min(10000, 0.4 * distanceMin / (arg_offsetDistance / arg_number_subInterval)));
                if (distanceMin < distanceMax)
                {
                    interval_1 = interval;
                    break;
                }
                loopIndex += subdivisionStep;
            }
            out_lst_interval_1 = new List<Interval>();
            out_lst_interval_2 = new List<Interval>();
            // Only an accepted candidate sets interval_1, so both intervals being valid means a
            // bridge was found; otherwise both out lists stay empty.
            if (interval_1.IsValid && interval_2.IsValid)
            {
                p11 = arg_curve_1.PointAt(interval_1.T0);
                p12 = arg_curve_1.PointAt(interval_1.T1);
                p21 = arg_curve_2.PointAt(interval_2.T0);
                p22 = arg_curve_2.PointAt(interval_2.T1);
                lst_polylines_Out.Add(new Polyline(new List<Point3d> { p11, p21 }));
                lst_polylines_Out.Add(new Polyline(new List<Point3d> { p12, p22 }));
                // Candidates from IntervalsOnPolyline come from forward walks that stop at the
                // last vertex, so this interval is returned without a seam split.
                out_lst_interval_1.Add(interval_1);
                // The curve 2 interval is split at the seam with the same direct and crossed
                // handling as in BridgeTwoClosedPolylinesPoint.
                if (dir1Dir2Connection)
                {
                    if (interval_2.IsIncreasing)
                    {
                        out_lst_interval_2.Add(interval_2);
                    }
                    else
                    {
                        if (interval_2.T0 < arg_curve_2.Count) { out_lst_interval_2.Add(new Interval(interval_2.T0, arg_curve_2.Count)); }
                        if (interval_2.T1 > 0) { out_lst_interval_2.Add(new Interval(0, interval_2.T1)); }
                    }
                }
                else
                {
                    if (interval_2.IsDecreasing)
                    {
                        interval_2.Swap();
                        out_lst_interval_2.Add(interval_2);
                    }
                    else
                    {
                        if (interval_2.T1 < arg_curve_2.Count) { out_lst_interval_2.Add(new Interval(interval_2.T1, arg_curve_2.Count)); }
                        if (interval_2.T0 > 0) { out_lst_interval_2.Add(new Interval(0, interval_2.T0)); }
                    }
                }
            }
            return lst_polylines_Out;
        }
        /// <summary>
        /// Same first-fit bridge search as BridgeTwoClosedPolylines_3, but the step stays 1, so
        /// candidates are tested one by one in order until one passes the distance threshold.
        /// </summary>
        public static List<Polyline> BridgeTwoClosedPolylines_2(Polyline arg_curve_1, List<Interval> arg_lst_forbiddenIntervalsOnCurve_1, Polyline arg_curve_2,
            double arg_offsetDistance, double arg_max_distance, double arg_number_subInterval, bool arg_limitMaxNumberSubdivision, int arg_maxNumberSubdivision,
            out List<Interval> arg_lst_interval_1, out List<Interval> arg_lst_interval_2)
        {
            List<Interval> lst_possibleIntervals = IntervalsPossibleOnPolyline(arg_curve_1, arg_offsetDistance / arg_number_subInterval, arg_offsetDistance, arg_lst_forbiddenIntervalsOnCurve_1, arg_limitMaxNumberSubdivision, arg_maxNumberSubdivision);
            Point3d p11 = Point3d.Unset;
            Point3d p12 = Point3d.Unset;
            Interval interval_1 = Interval.Unset;

            Point3d p21 = Point3d.Unset;
            Point3d p22 = Point3d.Unset;
            Interval interval_2 = Interval.Unset;

            bool dir1Dir2Connection = true;
            List<Polyline> lst_polylines_Out = new List<Polyline>();
            // The acceptance threshold is twice the larger of offset and max distance, e.g. 6 for
            // offset 2 and max 3.
            double distanceMax = System.Math.Max(arg_offsetDistance, arg_max_distance) * 2;
            int countPossibilities = 0;
            int subdivisionStep = 1;
            int loopIndex = 0;
            while (loopIndex < lst_possibleIntervals.Count)
            {
                Interval interval = lst_possibleIntervals[loopIndex];
                p11 = arg_curve_1.PointAt(interval.T0);
                p12 = arg_curve_1.PointAt(interval.T1);
                Point3d p21b;
                Point3d p22b;
                Interval interval_2b;
                WalkPositiveOnPolyline(arg_curve_2, p11, arg_offsetDistance, out p21b, out p22b, out interval_2b);
                Point3d p21e;
                Point3d p22e;
                Interval interval_2e;
                WalkPositiveOnPolyline(arg_curve_2, p12, arg_offsetDistance, out p21e, out p22e, out interval_2e);
                double dist1 = p11.DistanceTo(p21b) + p12.DistanceTo(p22b);
                double dist2 = p11.DistanceTo(p22e) + p12.DistanceTo(p21e);
                if (dist1 < dist2)
                {
                    dir1Dir2Connection = true;
                    p21 = p21b;
                    p22 = p22b;
                    interval_2 = interval_2b;
                }
                else
                {
                    dir1Dir2Connection = false;
                    p21 = p22e;
                    p22 = p21e;
                    interval_2e.Swap();
                    interval_2 = interval_2e;
                }
                countPossibilities++;
                // The first candidate whose two bridges total less than distanceMax is accepted
                // and the search stops.
                if (p21.DistanceTo(p11) + p22.DistanceTo(p12) < distanceMax)
                {
                    interval_1 = interval;
                    break;
                }
                loopIndex += subdivisionStep;
            }
            arg_lst_interval_1 = new List<Interval>();
            arg_lst_interval_2 = new List<Interval>();
            if (interval_1.IsValid && interval_2.IsValid)
            {
                p11 = arg_curve_1.PointAt(interval_1.T0);
                p12 = arg_curve_1.PointAt(interval_1.T1);
                p21 = arg_curve_2.PointAt(interval_2.T0);
                p22 = arg_curve_2.PointAt(interval_2.T1);
                lst_polylines_Out.Add(new Polyline(new List<Point3d> { p11, p21 }));
                lst_polylines_Out.Add(new Polyline(new List<Point3d> { p12, p22 }));
                // Curve 1 candidates never wrap the seam, so that interval is returned as it is;
                // the curve 2 interval is split below as in the other variants.
                arg_lst_interval_1.Add(interval_1);
                if (dir1Dir2Connection)
                {
                    if (interval_2.IsIncreasing)
                    {
                        arg_lst_interval_2.Add(interval_2);
                    }
                    else
                    {
                        if (interval_2.T0 < arg_curve_2.Count) { arg_lst_interval_2.Add(new Interval(interval_2.T0, arg_curve_2.Count)); }
                        if (interval_2.T1 > 0) { arg_lst_interval_2.Add(new Interval(0, interval_2.T1)); }
                    }
                }
                else
                {
                    if (interval_2.IsDecreasing)
                    {
                        interval_2.Swap();
                        arg_lst_interval_2.Add(interval_2);
                    }
                    else
                    {
                        if (interval_2.T1 < arg_curve_2.Count) { arg_lst_interval_2.Add(new Interval(interval_2.T1, arg_curve_2.Count)); }
                        if (interval_2.T0 > 0) { arg_lst_interval_2.Add(new Interval(0, interval_2.T0)); }
                    }
                }
            }
            return lst_polylines_Out;
        }
        /// <summary>
        /// Simplest bridge search: the curve 2 cut is taken between the points closest to the two
        /// ends of the curve 1 cut, with no walking, and whether that cut spans the seam of curve 2
        /// is inferred afterwards from where vertex 0 of curve 2 lies.
        /// </summary>
        public static List<Polyline> BridgeTwoClosedPolylines_1(Polyline arg_curve_1, List<Interval> arg_lst_forbiddenIntervalsOnCurve_1, Polyline arg_curve_2,
            double arg_offsetDistance, double arg_max_distance, double arg_number_subInterval, bool arg_limitMaxNumberOfSubdivision, int arg_maxNumberOfSubdivision,
            out List<Interval> lst_interval_1, out List<Interval> lst_interval_2)
        {
            List<Interval> lst_possibleIntervals = IntervalsPossibleOnPolyline(arg_curve_1, arg_offsetDistance / arg_number_subInterval, arg_offsetDistance, arg_lst_forbiddenIntervalsOnCurve_1, arg_limitMaxNumberOfSubdivision, arg_maxNumberOfSubdivision);
            Point3d p11 = Point3d.Unset;
            Point3d p12 = Point3d.Unset;
            Interval interval = Interval.Unset;

            Point3d p21 = Point3d.Unset;
            Point3d p22 = Point3d.Unset;
            Interval closestInterval_2 = Interval.Unset;

            List<Polyline> lst_polylines_Out = new List<Polyline>();
            // Both ends must be close, with a bridge total under twice the larger distance, and
            // the curve 2 cut must be short, under half that; e.g. offset 2 and max 3 give limits
            // 6 and 3.
            double distance = System.Math.Max(arg_offsetDistance, arg_max_distance) * 2;
            int countPossibilities = 0;
            foreach (Interval subInterval in lst_possibleIntervals)
            {
                p11 = arg_curve_1.PointAt(subInterval.T0);
                p12 = arg_curve_1.PointAt(subInterval.T1);
                double t0 = arg_curve_2.ClosestParameter(p11);
                p21 = arg_curve_2.PointAt(t0);
                double t1 = arg_curve_2.ClosestParameter(p12);
                p22 = arg_curve_2.PointAt(t1);
                // newInterval_2 may be increasing or decreasing depending on how the two curves
                // run relative to each other at this spot.
                Interval newInterval_2 = new Interval(t0, t1);
                double d21 = p21.DistanceTo(p11) + p22.DistanceTo(p12);
                double d22 = p21.DistanceTo(p22);
                countPossibilities++;
                if (d21 < distance && d22 < distance / 2)
                {
                    interval = subInterval;
                    closestInterval_2 = newInterval_2;
                    break;
                }
            }
            lst_interval_1 = new List<Interval>();
            lst_interval_2 = new List<Interval>();
            if (interval.IsValid && closestInterval_2.IsValid)
            {
                p11 = arg_curve_1.PointAt(interval.T0);
                p12 = arg_curve_1.PointAt(interval.T1);
                p21 = arg_curve_2.PointAt(closestInterval_2.T0);
                p22 = arg_curve_2.PointAt(closestInterval_2.T1);
                lst_polylines_Out.Add(new Polyline(new List<Point3d> { p11, p21 }));
                lst_polylines_Out.Add(new Polyline(new List<Point3d> { p12, p22 }));
                lst_interval_1.Add(interval);
                // Vectors from both cut points on curve 2 to its vertex 0, used to test whether
                // the cut straddles the seam.
                Vector3d distP11c2 = (arg_curve_2.PointAt(0) - p21);
                Vector3d distP12c2 = (arg_curve_2.PointAt(0) - p22);
                // A negative dot product puts vertex 0 between the two cut points; together with
                // both being within 1.5 offsets of it, the cut is taken to span the seam and is
                // reported as the parts outside [Min, Max], e.g. cut ends at 0.2 and 8.8 with
                // Count 9 give [8.8, 9] and [0, 0.2].
                if (distP11c2 * distP12c2 < 0 && distP11c2.Length <= arg_offsetDistance * 1.5 && distP12c2.Length <= arg_offsetDistance * 1.5)
                {
                    if (closestInterval_2.Max < arg_curve_2.Count) { lst_interval_2.Add(new Interval(closestInterval_2.Max, arg_curve_2.Count)); }
                    if (closestInterval_2.Min > 0) { lst_interval_2.Add(new Interval(0, closestInterval_2.Min)); }
                }
                else
                {
                    // Otherwise a decreasing interval is swapped to increasing unless its lower
                    // end is parameter 0.
                    if (closestInterval_2.IsDecreasing && closestInterval_2.Min != 0) { closestInterval_2.Swap(); }
                    lst_interval_2.Add(closestInterval_2);
                }
            }
            return lst_polylines_Out;
        }
        /// <summary>
        /// Returns the pieces of the polyline left after removing every given interval, in
        /// parameter order; with a null or empty interval list the polyline itself is the only
        /// element.
        /// </summary>
        public static List<Polyline> SplitPolylineAtInterval(Polyline arg_polyline, List<Interval> arg_lst_intervals, double arg_tolerance)
        {
            List<Polyline> lst_polylines_Out = new List<Polyline>();
            if (arg_lst_intervals != null && arg_lst_intervals.Count > 0)
            {
                List<Interval> lst_inc_intervals = new List<Interval>();
                foreach (Interval interval in arg_lst_intervals)
                {
                    // Invalid and zero-length intervals are ignored; decreasing ones are split at
                    // the seam into two increasing parts.
                    if (interval.IsValid && interval.Length > 0)
                    {
                        if (interval.IsIncreasing)
                        {
                            lst_inc_intervals.Add(interval);
                        }
                        else
                        {
                            lst_inc_intervals.Add(new Interval(interval.T0, arg_polyline.Count));
                            lst_inc_intervals.Add(new Interval(0, interval.T1));
                        }
                    }
                }
                // Sorting lets each gap between consecutive cuts be read off neighbouring entries.
                List<Interval> lst_interval = SortInterval(lst_inc_intervals);
                if (lst_interval.Count >= 1)
                {
                    // A zero-width sentinel at 0 makes the loop below emit the piece before the
                    // first cut; the 1E-6 margin avoids an empty piece when a cut already starts
                    // at the polyline's start.
                    if (lst_interval[0].T0 > 1E-6)
                    {
                        lst_interval.Insert(0, new Interval(0, 0));
                    }
                    // Likewise a sentinel at Count makes the loop emit the piece after the last
                    // cut, unless a cut already reaches the end.
                    if (lst_interval[lst_interval.Count - 1].T1 < arg_polyline.Count - 1E-6)
                    {
                        lst_interval.Add(new Interval(arg_polyline.Count, arg_polyline.Count));
                    }
                }
                else
                {
                    // When every interval was discarded, the two sentinels alone yield the whole
                    // span [0, Count] as one piece.
                    lst_interval.Add(new Interval(0, 0));
                    lst_interval.Add(new Interval(arg_polyline.Count, arg_polyline.Count));
                }
                // Each piece runs from one cut's end to the next cut's start; e.g. Count 9 with
                // one cut [2.5, 3.1] gives the pieces [0, 2.5] and [3.1, 9]. Where cuts overlap,
                // the gap has negative length and no piece is made.
                for (int i = 0; i < lst_interval.Count - 1; i++)
                {
                    Interval interval = new Interval(lst_interval[i].T1, lst_interval[i + 1].T0);
                    if (interval.IsValid && interval.Length > 0)
                    {
                        Polyline polyline = arg_polyline.Trim(interval);
                        // A piece that trims to an invalid polyline gets its short segments
                        // deleted and is kept only if that makes it valid.
                        if (polyline.IsValid)
                        {
                            lst_polylines_Out.Add(polyline);
                        }
                        else
                        {
                            polyline.DeleteShortSegments(arg_tolerance);
                            if (polyline.IsValid)
                            {
                                lst_polylines_Out.Add(polyline);
                            }
                        }
                    }
                }
            }
            else
            {
                lst_polylines_Out.Add(arg_polyline);
            }
            return lst_polylines_Out;
        }

        /// <summary>
        /// Size is the bounding-box diagonal, not length or area; an empty list returns -1, and
        /// with equal sizes the first index wins because the comparison is strict.
        /// </summary>
        public static int GetIndexOfBiggestPolyline(List<Polyline> lst_polylines)
        {
            int index = -1;
            double maxDiagonal = double.MinValue;
            for (int j = 0; j < lst_polylines.Count; j++)
            {
                double keepMax = lst_polylines[j].BoundingBox.Diagonal.Length;
                if (maxDiagonal < keepMax)
                {
                    maxDiagonal = keepMax;
                    index = j;
                }
            }
            return index;
        }
        /// <summary>
        /// Same selection, measured on the Polyline of each PolylineAndLevel entry.
        /// </summary>
        public static int GetIndexOfBiggestPolyline(List<PolylineAndLevel> lst_polylines)
        {
            int index = -1;
            double maxDiagonal = double.MinValue;
            for (int j = 0; j < lst_polylines.Count; j++)
            {
                double keepMax = lst_polylines[j].Polyline.BoundingBox.Diagonal.Length;
                if (maxDiagonal < keepMax)
                {
                    maxDiagonal = keepMax;
                    index = j;
                }
            }
            return index;
        }
        /// <summary>
        /// Returns every index that is unused, marked close in row polygonIndex of the matrix and
        /// not polygonIndex itself; only that row of the matrix is read, and its width must be at
        /// least tab_IsCurveUsed.Length.
        /// </summary>
        public static List<int> GetAllPolygonsThatAreNearAPolygon(int polygonIndex, bool[,] tab_is_J_close_I, bool[] tab_IsCurveUsed)
        {
            int length = tab_IsCurveUsed.Length;
            List<int> Results = new List<int>();

            for (int i = 0; i < length; i++)
            {
                if (!tab_IsCurveUsed[i])
                {
                    if (tab_is_J_close_I[polygonIndex, i])
                    {
                        if (i != polygonIndex)
                        {
                            Results.Add(i);
                        }
                    }
                }
            }
            return Results;
        }
        /// <summary>
        /// Works in the plane's own coordinates: valid polygons are duplicated and mapped onto
        /// World XY, nested there by SortPolygons2D, and every result is mapped back with the
        /// reverse plane-to-plane transform. Null and invalid inputs are dropped, and the inputs
        /// themselves are not transformed.
        /// </summary>
        public static List<List<Polyline>> SortPolygons3D(List<Polyline> arg_lst_polygons3D, Plane arg_planeOfPolygons)
        {
            // Mapping onto World XY matters because the winding and orientation tests downstream
            // only look at X and Y.
            Transform change = Transform.PlaneToPlane(arg_planeOfPolygons, Plane.WorldXY);
            List<Polyline> lst_polygons2D = new List<Polyline>();
            foreach (Polyline polyline in arg_lst_polygons3D)
            {
                if (polyline != null && polyline.IsValid)
                {
                    Polyline polyline2d = polyline.Duplicate();
                    polyline2d.Transform(change);
                    lst_polygons2D.Add(polyline2d);
                }
            }
            List<List<Polyline>> lst_lst_lst_polygons2D = SortPolygons2D(lst_polygons2D);

            Transform inverseChange = Transform.PlaneToPlane(Plane.WorldXY, arg_planeOfPolygons);

            List<List<Polyline>> lst_lst_lst_polygons3D = new List<List<Polyline>>();
            foreach (List<Polyline> polylines in lst_lst_lst_polygons2D)
            {
                List<Polyline> lst_polygons3D = new List<Polyline>();
                foreach (Polyline polyline in polylines)
                {
                    Polyline polyline3d = polyline.Duplicate();
                    polyline3d.Transform(inverseChange);
                    lst_polygons3D.Add(polyline3d);
                }
                lst_lst_lst_polygons3D.Add(lst_polygons3D);
            }
            return lst_lst_lst_polygons3D;
        }
        /// <summary>
        /// Converts polylines to point lists for SortPolygons and rebuilds polylines from the
        /// nested result, keeping its grouping.
        /// </summary>
        public static List<List<Polyline>> SortPolygons2D(List<Polyline> lst_polygons)
        {
            List<List<Point3d>> lst_lst_points = new List<List<Point3d>>();
            foreach (Polyline polygon in lst_polygons)
            {
                lst_lst_points.Add(polygon.ToList());
            }
            List<List<List<Point3d>>> lst_lst_lst_points = SortPolygons(lst_lst_points);
            return GetListOfPolygons(lst_lst_lst_points);
        }
        /// <summary>
        /// Same forbidden-interval filter as the list overload, applied to evenly spaced windows
        /// that IntervalsOnPolyline generates along the whole polyline.
        /// </summary>
        public static List<Interval> IntervalsPossibleOnPolyline(Polyline polyline, double arg_stepDistance, double arg_width, List<Interval> arg_lst_forbiddenIntervals, bool arg_limitMaxNumberOfSubdivision, int arg_maxNumberOfSubdivision)
        {
            List<Interval> lst_forbiddenIntervalsSimplified = new List<Interval>();
            foreach (Interval interval in arg_lst_forbiddenIntervals)
            {
                if (interval.IsIncreasing)
                {
                    lst_forbiddenIntervalsSimplified.Add(interval);
                }
                else
                {
                    // A decreasing forbidden interval crosses the seam and is split into [T0,
                    // Count] and [0, T1].
                    lst_forbiddenIntervalsSimplified.Add(new Interval(interval.T0, polyline.Count));
                    lst_forbiddenIntervalsSimplified.Add(new Interval(0, interval.T1));
                }
            }
            List<Interval> lst_totalIntervals = IntervalsOnPolyline(polyline, arg_stepDistance, arg_width, arg_limitMaxNumberOfSubdivision, arg_maxNumberOfSubdivision);
            List<Interval> lst_possibleIntervals = new List<Interval>();
            foreach (Interval interval in lst_totalIntervals)
            {
                bool b_foundIntersectionWithForbiddenInterval = false;
                foreach (Interval forbiddenIntervals in lst_forbiddenIntervalsSimplified)
                {
                    if (Interval.FromIntersection(forbiddenIntervals, interval).IsValid)
                    {
                        b_foundIntersectionWithForbiddenInterval = true;
                        break;
                    }
                }
                if (!b_foundIntersectionWithForbiddenInterval)
                {
                    lst_possibleIntervals.Add(interval);
                }
            }
            return lst_possibleIntervals;
        }
        /// <summary>
        /// Drops invalid intervals and returns the rest sorted with Interval's own comparison; the
        /// input list is not reordered.
        /// </summary>
        public static List<Interval> SortInterval(List<Interval> lst_intervals)
        {
            List<Interval> interval_filtered = new List<Interval>();
            foreach (Interval interval in lst_intervals)
            {
                if (interval.IsValid)
                {
                    interval_filtered.Add(interval);
                }
            }
            Interval[] tab_intervals = interval_filtered.ToArray();
            Array.Sort(tab_intervals);
            return tab_intervals.ToList();
        }
        /// <summary>
        /// One Polyline per point list, keeping the grouping of the input.
        /// </summary>
        public static List<List<Polyline>> GetListOfPolygons(List<List<List<Point3d>>> lst_lst_lst_points)
        {
            List<List<Polyline>> lst_lst_polylines = new List<List<Polyline>>();
            foreach (List<List<Point3d>> lst_lst_points in lst_lst_lst_points)
            {
                List<Polyline> lines = new List<Polyline>();
                foreach (List<Point3d> lst_points in lst_lst_points)
                {
                    lines.Add(new Polyline(lst_points));
                }
                lst_lst_polylines.Add(lines);
            }
            return lst_lst_polylines;
        }
        /// <summary>
        /// Peels nesting levels: each round takes the polygons inside no other remaining polygon as
        /// boundaries, made counter-clockwise, then the next level, made clockwise, as holes
        /// attached to the boundary containing them. E.g. squares A ⊃ B ⊃ C give [[A, B], [C]]: A
        /// with hole B first, then C as a new boundary.
        /// </summary>
        public static List<List<List<Point3d>>> SortPolygons(List<List<Point3d>> lst_lst_points)
        {
            List<List<List<Point3d>>> lst_lst_lst_points_Out = new List<List<List<Point3d>>>();
            // Point lists of three points or fewer are removed first; a closed triangle, which
            // repeats its first point, has four.
            lst_lst_points = SuppressNoPolygon(lst_lst_points);
            int countLoop = 0;
            // Rounds stop when every polygon is used or after 5000 rounds.
            while (lst_lst_points.Count > 0 && countLoop < 5000)
            {
                countLoop++;
                List<List<List<Point3d>>> lst_lst_lst_points_Keep = new List<List<List<Point3d>>>();
                // Each boundary starts its own group, whose first entry is the boundary.
                List<List<Point3d>> lst_lst_points_Keep = GetAllOuterPolygons(ref lst_lst_points, true);
                for (int i = 0; i < lst_lst_points_Keep.Count; i++)
                {
                    List<List<Point3d>> keep = new List<List<Point3d>>();
                    keep.Add(lst_lst_points_Keep[i]);
                    lst_lst_lst_points_Keep.Add(keep);
                }
                // After the boundaries are removed, the polygons that are now outermost are the
                // candidates for holes of this round.
                List<List<Point3d>> lst_lst_points_Outer = GetAllOuterPolygons(ref lst_lst_points, false);
                for (int i = 0; i < lst_lst_lst_points_Keep.Count; i++)
                {
                    // Iterates backwards so RemoveAt does not shift entries still to be visited;
                    // each hole goes to the first boundary found containing it, and holes
                    // contained by none are dropped.
                    for (int j = lst_lst_points_Outer.Count - 1; j >= 0; j--)
                    {
                        // Only the hole's first point is tested, so a hole counts as inside when
                        // that point is; any nonzero winding counts, whatever the orientation.
                        int winding = IsInsidePolygonWindingNumber(lst_lst_points_Outer[j][0], lst_lst_lst_points_Keep[i][0]);
                        if (winding != 0)
                        {
                            lst_lst_lst_points_Keep[i].Add(lst_lst_points_Outer[j]);
                            lst_lst_points_Outer.RemoveAt(j);
                        }
                    }
                }
                foreach (List<List<Point3d>> lst_lst_points_Out in lst_lst_lst_points_Keep)
                {
                    lst_lst_lst_points_Out.Add(lst_lst_points_Out);
                }
            }
            return lst_lst_lst_points_Out;
        }
        /// <summary>
        /// Produces overlapping windows arg_width of arc long whose starts are a fixed step apart,
        /// from the start of the polyline; windows never wrap past its end.
        /// </summary>
        public static List<Interval> IntervalsOnPolyline(Polyline polyline, double arg_stepDistance, double arg_width, bool arg_limitNumberOfSubdivision, int arg_maxNumberSubdivisions)
        {
            List<Interval> lst_intervals = new List<Interval>();
            double t0 = 0;
            // A negative step is used as its magnitude.
            arg_stepDistance = System.Math.Abs(arg_stepDistance);
            if (arg_limitNumberOfSubdivision)
            {
                // With the limit on, the step is at least Length / arg_maxNumberSubdivisions; e.g.
                // length 1000 and a maximum of 5000 give a minimum step of 0.2.
                arg_stepDistance = System.Math.Max(arg_stepDistance, polyline.Length / arg_maxNumberSubdivisions);
            }

            // t only bounds how many windows are made; the windows come from t0, which walks the
            // same step along the polyline. E.g. length 10, width 2, step 1: t runs 1..6, giving
            // six windows starting at arc 0..5, the last ending at arc 7.
            for (double t = arg_stepDistance; t < polyline.Length - arg_width - arg_stepDistance; t += arg_stepDistance)
            {
                // tend lies arg_width further along; windows overlap whenever the step is smaller
                // than the width.
                double tend = NextParameterOnPolyline(polyline, t0, arg_width);
                lst_intervals.Add(new Interval(t0, tend));
                t0 = NextParameterOnPolyline(polyline, t0, arg_stepDistance);
            }
            return lst_intervals;
        }
        /// <summary>
        /// Keeps only point lists with more than three points, so open or degenerate lists do not
        /// enter the nesting.
        /// </summary>
        public static List<List<Point3d>> SuppressNoPolygon(List<List<Point3d>> lst_lst_points)
        {
            List<List<Point3d>> lst_lst_points_Out = new List<List<Point3d>>();
            foreach (List<Point3d> points in lst_lst_points)
            {
                if (points.Count > 3)
                {
                    lst_lst_points_Out.Add(points);
                }
            }
            return lst_lst_points_Out;
        }
        /// <summary>
        /// Returns the indices of curves whose start point lies inside no other closed curve; open
        /// curves are never tested and are always included.
        /// </summary>
        public static List<int> GetAllOuterCurvesOnPlane(List<Curve> arg_lst_curves, Plane arg_plane, double tolerance)
        {
            List<int> indexOuterCurve = new List<int>();
            for (int i = 0; i < arg_lst_curves.Count; i++)
            {
                bool isOuter = false;
                Point3d test = arg_lst_curves[i].PointAt(0);
                if (arg_lst_curves[i].IsClosed)
                {
                    for (int j = 0; j < arg_lst_curves.Count; j++)
                    {
                        // isOuter becomes true once curve i's start point is found inside another
                        // closed curve, and only curves where it stays false are returned.
                        if (i != j && arg_lst_curves[j].IsClosed && arg_lst_curves[j].Contains(test, arg_plane, tolerance) == PointContainment.Inside)
                        {
                            isOuter = true;
                            break;
                        }
                    }
                }
                if (!isOuter)
                {
                    indexOuterCurve.Add(i);
                }
            }
            return indexOuterCurve;
        }
        /// <summary>
        /// Finds the polygons whose first point lies inside no other polygon of the list, forces
        /// their orientation and removes them from the caller's list through the ref parameter, so
        /// repeated calls peel successive nesting levels.
        /// </summary>
        public static List<List<Point3d>> GetAllOuterPolygons(ref List<List<Point3d>> arg_lst_lst_points, bool arg_mustBeCounterClockWise)
        {
            List<List<Point3d>> lst_outerPolygons = new List<List<Point3d>>();

            List<int> indexOuterPolygon = new List<int>();
            for (int i = 0; i < arg_lst_lst_points.Count; i++)
            {
                Point3d point = arg_lst_lst_points[i][0];
                int winding = 0;
                for (int j = 0; j < arg_lst_lst_points.Count; j++)
                {
                    if (i != j)
                    {
                        // Absolute winding, so containers of either orientation count; the inner
                        // loop stops at the first container found.
                        winding = System.Math.Abs(IsInsidePolygonWindingNumber(point, arg_lst_lst_points[j]));
                        if (winding != 0)
                        {
                            break;
                        }
                    }
                }
                // With a single polygon the inner loop never tests anything, so winding stays 0
                // and that polygon is outer.
                if (winding == 0)
                {
                    indexOuterPolygon.Add(i);
                }
            }
            // The found indices are ascending, so removing from the back keeps the earlier indices
            // valid; the returned list therefore comes in reverse input order.
            for (int i = indexOuterPolygon.Count - 1; i >= 0; i--)
            {
                // The reversal acts on the point list inside the caller's list, so the orientation
                // change is kept by the caller too.
                if (IsCounterClockWise(arg_lst_lst_points[indexOuterPolygon[i]]) != arg_mustBeCounterClockWise)
                {
                    arg_lst_lst_points[indexOuterPolygon[i]].Reverse();
                }
                lst_outerPolygons.Add(arg_lst_lst_points[indexOuterPolygon[i]]);
                arg_lst_lst_points.RemoveAt(indexOuterPolygon[i]);
            }
            return lst_outerPolygons;
        }
        /// <summary>
        /// Shoelace test in XY: sums the Z of the cross products of consecutive position vectors
        /// with Z zeroed, wrapping the last point to the first; a positive total, twice the signed
        /// area, means counter-clockwise. E.g. (0,0), (1,0), (1,1), (0,1) give 0 + 1 + 1 + 0 = 2.
        /// </summary>
        public static bool IsCounterClockWise(List<Point3d> arg_lst_points)
        {
            double area = 0;
            if (arg_lst_points.Count >= 3)
            {
                for (int i = 0; i < arg_lst_points.Count; i++)
                {
                    Vector3d v1 = (Vector3d)arg_lst_points[i];
                    v1.Z = 0;
                    Vector3d v2 = (Vector3d)arg_lst_points[(i + 1) % arg_lst_points.Count];
                    v2.Z = 0;
                    Vector3d vn = Vector3d.CrossProduct(v1, v2);
                    area += vn.Z;
                }
            }
            // Zero area and fewer than three points both count as not counter-clockwise.
            if (area > 0) return true;
            return false;
        }
        /// <summary>
        /// Twice the signed area of the triangle P0, P1, P2 in XY: positive when P2 is left of the
        /// directed line P0→P1, negative when right, zero when collinear. E.g. P0 (0,0), P1 (1,0),
        /// P2 (0,1) give 1·1 − 0·0 = 1.
        /// </summary>
        public static double IsLeft(Point3d P0, Point3d P1, Point3d P2)
        {
            double d1 = ((P1.X - P0.X) * (P2.Y - P0.Y));
            double d2 = ((P2.X - P0.X) * (P1.Y - P0.Y));
            return d1 - d2;
        }
        /// <summary>
        /// Winding number of the point about the polygon in XY, with Z ignored: an upward edge
        /// passing the point's level with the point on its left adds 1, and a downward edge with
        /// the point on its right subtracts 1. Nonzero means inside, and the sign follows the
        /// polygon's orientation; e.g. (0.5, 0.5) in the closed counter-clockwise unit square gives
        /// 1.
        /// </summary>
        public static int IsInsidePolygonWindingNumber(Point3d arg_point, List<Point3d> arg_lst_points)
        {
            int windingNumber = 0;
            if (arg_lst_points.Count > 2)
            {
                // Only explicitly closed lists, whose last point lies within 1e-12 of the first,
                // are evaluated; any other list gives 0, i.e. outside.
                if (arg_lst_points[0].DistanceTo(arg_lst_points[arg_lst_points.Count - 1]) < 1e-12)
                {
                    for (int i = 0; i < arg_lst_points.Count - 1; i++)
                    {
                        // The half-open test, at or below versus above, counts a vertex lying
                        // exactly at the point's level once rather than twice.
                        if (arg_lst_points[i].Y <= arg_point.Y)
                        {
                            if (arg_lst_points[i + 1].Y > arg_point.Y)
                            {
                                if (IsLeft(arg_lst_points[i], arg_lst_points[i + 1], arg_point) > 0)
                                {
                                    windingNumber += 1;
                                }
                            }
                        }
                        else
                        {
                            if (arg_lst_points[i + 1].Y <= arg_point.Y)
                            {
                                if (IsLeft(arg_lst_points[i], arg_lst_points[i + 1], arg_point) < 0)
                                {
                                    windingNumber -= 1;
                                }
                            }
                        }
                    }
                }
            }
            return windingNumber;
        }
        /// <summary>
        /// Reverses the polyline in place when it winds counter-clockwise about the plane's normal
        /// and returns that same polyline.
        /// </summary>
        public static Polyline SetClockWise(Polyline polyline, Plane plane)
        {
            if (IsCounterClockWise(polyline, plane) == true)
            {
                polyline.Reverse();
            }
            return polyline;
        }
        /// <summary>
        /// Reverses the polyline in place unless it already winds counter-clockwise, and returns
        /// that same polyline.
        /// </summary>
        public static Polyline SetCounterClockWise(Polyline polyline, Plane plane)
        {
            if (IsCounterClockWise(polyline, plane) == false)
            {
                polyline.Reverse();
            }
            return polyline;
        }
        /// <summary>
        /// Anything not counter-clockwise, including fewer than three points or zero area, counts
        /// as clockwise.
        /// </summary>
        public static bool IsClockWise(Polyline polyline, Plane plane)
        {
            return !IsCounterClockWise(polyline, plane);
        }
        /// <summary>
        /// Sums the cross products of consecutive vertices projected on the plane's Z axis; there
        /// is no wrap-around term, so the total is a full shoelace sum only when the polyline
        /// repeats its first point at the end, and then it does not depend on the coordinate
        /// origin.
        /// </summary>
        public static bool IsCounterClockWise(Polyline polyline, Plane plane)
        {
            double area = 0;
            if (polyline.Count >= 3)
            {
                for (int i = 0; i < polyline.Count - 1; i++)
                {
                    Vector3d v1 = (Vector3d)polyline[i];
                    Vector3d v2 = (Vector3d)polyline[i + 1];
                    Vector3d vn = Vector3d.CrossProduct(v1, v2);
                    area += vn * plane.ZAxis;
                }
            }
            if (area > 0) return true;
            return false;
        }
        /// <summary>
        /// Same sum halved, giving the signed area, positive for counter-clockwise about
        /// plane.ZAxis; below four points (a closed triangle) it returns 0. E.g. the closed unit
        /// square (0,0), (1,0), (1,1), (0,1), (0,0) on World XY gives 2 / 2 = 1.
        /// </summary>
        public static double PolylineArea(Polyline polyline, Plane plane)
        {
            double area = 0;
            if (polyline.Count >= 4)
            {
                for (int i = 0; i < polyline.Count - 1; i++)
                {
                    Vector3d v1 = (Vector3d)polyline[i];
                    Vector3d v2 = (Vector3d)polyline[i + 1];
                    Vector3d vn = Vector3d.CrossProduct(v1, v2);
                    area += vn * plane.ZAxis;
                }
            }
            return area / 2;
        }
        /// <summary>
        /// Returns a copy that is reversed only when Rhino reports a clockwise orientation; any
        /// other reported orientation leaves the copy as it is.
        /// </summary>
        public static Polyline OrientCounterClockwise(Polyline arg_polyline)
        {
            CurveOrientation curveOrientation = CurveOrientation.Undefined;
            curveOrientation = arg_polyline.ToPolylineCurve().ClosedCurveOrientation();
            Polyline polylineOut = arg_polyline.Duplicate();
            if (curveOrientation == CurveOrientation.Clockwise)
            {
                polylineOut.Reverse();
            }
            return polylineOut;
        }
        /// <summary>
        /// Places n + 1 points meant to be equal arc lengths apart, starting at the first vertex; n
        /// below 1 is treated as 1.
        /// </summary>
        public static List<Point3d> PolylineDivideByCount(Polyline polyline, int n)
        {
            n = System.Math.Max(1, n);
            double distanceEachPoints = polyline.Length / n;
            List<Point3d> lst_points = new List<Point3d>();
            lst_points.Add(polyline.PointAt(0));
            double t0 = 0;
            for (int i = 0; i < n; i++)
            {
                // Each point is found by walking one spacing from the previous parameter, and the
                // walk stops at the last vertex, so rounding can leave the last point short of the
                // end.
                double nextT = NextParameterOnPolyline(polyline, t0, distanceEachPoints);
                lst_points.Add(polyline.PointAt(nextT));
                t0 = nextT;
            }
            // The true end vertex is appended only when the last point falls short by more than
            // half a spacing; e.g. length 10 and n 4 give spacing 2.5, so a gap above 1.25 adds
            // the end.
            if (lst_points[lst_points.Count - 1].DistanceTo(polyline[polyline.Count - 1]) > distanceEachPoints / 2)
                lst_points.Add(polyline[polyline.Count - 1]);
            return lst_points;
        }
        /// <summary>
        /// Walks arg_distance of arc forward from arg_parameter and returns the parameter reached,
        /// never beyond the last vertex; a negative distance walks forward by its magnitude. E.g.
        /// vertices (0,0), (2,0), (2,2) from t 0.5 with distance 2: 1 unit reaches vertex 1, then 1
        /// more along a segment 2 long gives t 1.5.
        /// </summary>
        public static double NextParameterOnPolyline(Polyline polyline, double arg_parameter, double arg_distance)
        {
            arg_distance = System.Math.Abs(arg_distance);
            Point3d pt = polyline.PointAt(arg_parameter);
            double dist = 0;
            double tOutput = arg_parameter;
            // The walk starts at the next whole vertex after the start parameter, with pt holding
            // the start point so the first step covers only the rest of that segment.
            for (int i = (int)System.Math.Floor(arg_parameter) + 1; i < polyline.Count; i++)
            {
                double newDist = polyline[i].DistanceTo(pt);
                if (arg_distance - dist <= newDist)
                {
                    // On the segment that holds the target, the remaining distance becomes a
                    // parameter fraction; for the first, partial segment (i − tOutput) is the part
                    // of the segment still ahead of pt.
                    double t_OnPolyline = (i - tOutput) * (arg_distance - dist) / newDist;
                    tOutput += t_OnPolyline;
                    break;
                }
                dist += newDist;
                pt = polyline[i];
                // After a full segment the walk continues from that vertex; if the distance is
                // never reached the result is the last vertex's parameter.
                tOutput = i;
            }
            return tOutput;
        }
        /// <summary>
        /// Fills a square matrix where [i, j] is the point on curve i closest to curve j and [j, i]
        /// the matching point on curve j; pairs are computed only when their inflated bounding
        /// boxes overlap and their levels differ by at most 1, otherwise both cells stay
        /// Point3d.Unset.
        /// </summary>
        public static Point3d[,] ClosestPointBetweenCurves(List<PolylineAndLevel> curves, double max_distance)
        {
            Point3d[,] tab_nearest_point_I_J = new Point3d[curves.Count, curves.Count];
            BoundingBox[] tab_bbs = new BoundingBox[curves.Count];
            for (int i = 0; i < curves.Count; i++)
            {
                BoundingBox bb = curves[i].Curve.GetBoundingBox(false);
                // Boxes inflated by max_distance overlap only when the curves' boxes are within
                // twice that distance on each axis, so distant pairs skip the costly closest-point
                // search; the exact distance limit is applied later.
                bb.Inflate(max_distance);
                tab_bbs[i] = bb;
                for (int j = 0; j < curves.Count; j++)
                {
                    tab_nearest_point_I_J[i, j] = Point3d.Unset;
                }
            }
            // Runs in parallel over i with each task handling the pairs j > i, so every cell is
            // written by exactly one task; the last i is excluded because it has no j > i, and
            // with fewer than two curves nothing runs.
            System.Threading.Tasks.Parallel.For(0, curves.Count - 1, (i) =>
            {
                for (int j = i + 1; j < curves.Count; j++)
                {
                    BoundingBox intersect = BoundingBox.Intersection(tab_bbs[j], tab_bbs[i]);
                    if (intersect.IsValid && System.Math.Abs(curves[j].Level - curves[i].Level) <= 1)
                    {
                        Point3d nextI = Point3d.Unset;
                        Point3d nextJ = Point3d.Unset;
                        double distIJ = curves[i].Curve.ClosestPoints(curves[j].Curve, out nextI, out nextJ);
                        double distJI = nextI.DistanceTo(nextJ);
                        tab_nearest_point_I_J[i, j] = nextI;
                        tab_nearest_point_I_J[j, i] = nextJ;
                    }
                }
            });
            return tab_nearest_point_I_J;
        }
        /// <summary>
        /// Same matrix without the level filter: any two curves whose inflated boxes overlap are
        /// compared.
        /// </summary>
        public static Point3d[,] ClosestPointBetweenCurves(List<Curve> curves, double max_distance)
        {
            Point3d[,] tab_nearest_point_I_J = new Point3d[curves.Count, curves.Count];
            BoundingBox[] tab_bbs = new BoundingBox[curves.Count];
            for (int i = 0; i < curves.Count; i++)
            {
                BoundingBox bb = curves[i].GetBoundingBox(false);
                bb.Inflate(max_distance);
                tab_bbs[i] = bb;
                for (int j = 0; j < curves.Count; j++)
                {
                    tab_nearest_point_I_J[i, j] = Point3d.Unset;
                }
            }
            System.Threading.Tasks.Parallel.For(0, curves.Count - 1, (i) =>
            {
                for (int j = i + 1; j < curves.Count; j++)
                {
                    BoundingBox intersect = BoundingBox.Intersection(tab_bbs[j], tab_bbs[i]);
                    if (intersect.IsValid)
                    {
                        Point3d nextI = Point3d.Unset;
                        Point3d nextJ = Point3d.Unset;
                        double distIJ = curves[i].ClosestPoints(curves[j], out nextI, out nextJ);
                        double distJI = nextI.DistanceTo(nextJ);
                        tab_nearest_point_I_J[i, j] = nextI;
                        tab_nearest_point_I_J[j, i] = nextJ;
                    }
                }
            });
            return tab_nearest_point_I_J;
        }
        /// <summary>
        /// Turns the closest-point matrix into a symmetric distance matrix; pairs skipped by the
        /// box test get double.MaxValue, and the diagonal keeps its default of 0.
        /// </summary>
        public static double[,] ClosestDistanceBetweenCurves(List<Curve> curves, double max_distance, out Point3d[,] tab_nearest_point_I_J)
        {
            double[,] tab_min_distances = new double[curves.Count, curves.Count];
            tab_nearest_point_I_J = ClosestPointBetweenCurves(curves, max_distance);
            for (int i = 0; i < curves.Count - 1; i++)
            {
                for (int j = i + 1; j < curves.Count; j++)
                {
                    Point3d nextI = tab_nearest_point_I_J[i, j];
                    Point3d nextJ = tab_nearest_point_I_J[j, i];
                    if (nextI != Point3d.Unset && nextJ != Point3d.Unset)
                    {
                        tab_min_distances[i, j] = nextI.DistanceTo(nextJ);
                        tab_min_distances[j, i] = tab_min_distances[i, j];
                    }
                    else
                    {
                        tab_min_distances[i, j] = double.MaxValue;
                        tab_min_distances[j, i] = double.MaxValue;
                    }
                }
            }
            return tab_min_distances;
        }
        /// <summary>
        /// Same distance matrix built from the level-filtered closest points, so pairs more than
        /// one level apart get double.MaxValue.
        /// </summary>
        public static double[,] ClosestDistanceBetweenCurves(List<PolylineAndLevel> curves, double max_distance, out Point3d[,] tab_nearest_point_I_J)
        {
            double[,] tab_min_distances = new double[curves.Count, curves.Count];
            tab_nearest_point_I_J = ClosestPointBetweenCurves(curves, max_distance);
            for (int i = 0; i < curves.Count - 1; i++)
            {
                for (int j = i + 1; j < curves.Count; j++)
                {
                    Point3d nextI = tab_nearest_point_I_J[i, j];
                    Point3d nextJ = tab_nearest_point_I_J[j, i];
                    if (nextI != Point3d.Unset && nextJ != Point3d.Unset)
                    {
                        tab_min_distances[i, j] = nextI.DistanceTo(nextJ);
                        tab_min_distances[j, i] = tab_min_distances[i, j];
                    }
                    else
                    {
                        tab_min_distances[i, j] = double.MaxValue;
                        tab_min_distances[j, i] = double.MaxValue;
                    }
                }
            }
            return tab_min_distances;
        }
        /// <summary>
        /// Marks i and j as near when their distance is at most max_distance; because the diagonal
        /// distance is 0, every curve is also marked near itself.
        /// </summary>
        public static void AreCurvesCloseFromEachOther(List<PolylineAndLevel> curves, double max_distance, out double[,] tab_min_distances, out bool[,] tabIsCurve_I_near_J, out Point3d[,] tab_nearest_point_I_J)
        {
            tab_min_distances = ClosestDistanceBetweenCurves(curves, max_distance, out tab_nearest_point_I_J);
            tabIsCurve_I_near_J = new bool[curves.Count, curves.Count];
            for (int i = 0; i < curves.Count; i++)
            {
                for (int j = 0; j < curves.Count; j++)
                {
                    if (tab_min_distances[i, j] <= max_distance)
                    {
                        tabIsCurve_I_near_J[i, j] = true;
                        tabIsCurve_I_near_J[j, i] = true;
                    }
                }
            }
        }
        /// <summary>
        /// Same marking for plain curves; callers that scan only j &gt; i never see the self-marks
        /// on the diagonal.
        /// </summary>
        public static void AreCurvesCloseFromEachOther(List<Curve> curves, double max_distance, out double[,] tab_min_distances, out bool[,] tabIsCurve_I_near_J, out Point3d[,] tab_nearest_point_I_J)
        {
            tab_min_distances = ClosestDistanceBetweenCurves(curves, max_distance, out tab_nearest_point_I_J);
            tabIsCurve_I_near_J = new bool[curves.Count, curves.Count];
            for (int i = 0; i < curves.Count; i++)
            {
                for (int j = 0; j < curves.Count; j++)
                {
                    if (tab_min_distances[i, j] <= max_distance)
                    {
                        tabIsCurve_I_near_J[i, j] = true;
                        tabIsCurve_I_near_J[j, i] = true;
                    }
                }
            }
        }
        /// <summary>
        /// Applies the polyline CleanOffset and gives every resulting polyline the level of the
        /// input.
        /// </summary>
        public static List<PolylineAndLevel> CleanOffset(PolylineAndLevel polylineAndLevel, double offsetDistance, double tolerance, double factor)
        {
            List<Polyline> lsPolyCleanOut = CleanOffset(polylineAndLevel.Polyline, offsetDistance, tolerance, factor);
            List<PolylineAndLevel> out_lst_PolylineAndLevels = new List<PolylineAndLevel>();
            foreach (Polyline polyline in lsPolyCleanOut)
            {
                out_lst_PolylineAndLevels.Add(new PolylineAndLevel(polyline, polylineAndLevel.Level));
            }
            return out_lst_PolylineAndLevels;
        }
        /// <summary>
        /// Offsets the polyline with ClipperLib.Polyline3D.Offset by offsetDistance × factor,
        /// offsets the second output of that call again by the same amount, and keeps from the
        /// first output of the second call only paths longer than six offsets; a small offset
        /// returns the input unchanged.
        /// </summary>
        public static List<Polyline> CleanOffset(Polyline polyline, double offsetDistance, double tolerance, double factor)
        {
            double limitCleanFactor = 6;
            List<Polyline> lstPolylineOut = new List<Polyline>();
            // Cleaning runs only when the offset is at least four tolerances; e.g. offset 1 and
            // factor 0.5 give 0.5, enough for tolerance 0.1 but not 0.2.
            if (offsetDistance * factor >= tolerance * 4)
            {
                List<Polyline> paths = new List<Polyline>();
                List<Polyline> outProfilesMitered = new List<Polyline>();
                ClipperLib.Polyline3D.Offset(polyline, offsetDistance * factor, tolerance, out paths, out outProfilesMitered);
                List<Polyline> lsPoly = new List<Polyline>();
                List<Polyline> outProfilesMitered2 = new List<Polyline>();
                // Both branches run the same second offset; the else branch first repeats the
                // first offset call with the same arguments. An empty second output leaves the
                // result list empty.
                if (outProfilesMitered.Count > 1)
                {
                    if (outProfilesMitered.Count > 0)
                    {
                        ClipperLib.Polyline3D.Offset(outProfilesMitered, offsetDistance * factor, tolerance, out lsPoly, out outProfilesMitered2);
                        foreach (Polyline p0 in lsPoly)
                        {
                            // Paths no longer than offsetDistance × 6 are discarded; e.g. offset 1
                            // drops every path of length 6 or less.
                            if (p0.Length > offsetDistance * limitCleanFactor) { lstPolylineOut.Add(p0); }
                        }
                    }
                }
                else
                {
                    ClipperLib.Polyline3D.Offset(polyline, offsetDistance * factor, tolerance, out paths, out outProfilesMitered);
                    if (outProfilesMitered.Count > 0)
                    {
                        ClipperLib.Polyline3D.Offset(outProfilesMitered, offsetDistance * factor, tolerance, out lsPoly, out outProfilesMitered2);
                        foreach (Polyline p0 in lsPoly)
                        {
                            if (p0.Length > offsetDistance * limitCleanFactor) { lstPolylineOut.Add(p0); }
                        }
                    }
                }
            }
            else
            {
                lstPolylineOut.Add(polyline);
            }
            return lstPolylineOut;
        }
        public static List<Polyline> GetInnerOffsets(List<Polyline> arg_lst_polylines, double offsetDistance, double tolerance)
        {
            List<Polyline> lstPolylineInner = new List<Polyline>();
            List<Polyline> paths = new List<Polyline>();
            List<Polyline> outProfilesMitered = new List<Polyline>();
            // All polylines, outer contour first then holes, are offset together in one call; both
            // outputs are then filtered with winding tests in XY.
            ClipperLib.Polyline3D.Offset(arg_lst_polylines, offsetDistance, tolerance, out paths, out outProfilesMitered);
            foreach (Polyline polyline in paths)
            {
                // Closed offset paths count as inner only when the first polyline, the outer
                // contour, contains their first point and no hole does: growing the region shrinks its
                // holes, and those are no inner offsets.
                if (IsInsidePolygonWindingNumber(polyline[0], arg_lst_polylines[0].ToList()) != 0 && arg_lst_polylines.Skip(1).All(h => IsInsidePolygonWindingNumber(polyline[0], h.ToList()) == 0))
                {
                    lstPolylineInner.Add(polyline);
                }
            }
            foreach (Polyline polyline in outProfilesMitered)
            {
                bool foundInner = true;
                if (IsInsidePolygonWindingNumber(polyline[0], arg_lst_polylines[0].ToList()) == 0)
                {
                    foundInner = false;
                    // A profile that lies outside is skipped and the remaining profiles are still
                    // examined.
                    continue;
                }
                else
                {
                    // The holes are the entries after index 0; the first hole containing the
                    // profile's start point rejects it.
                    if (arg_lst_polylines.Count > 1)
                    {
                        for (int i = 1; i < arg_lst_polylines.Count; i++)
                        {
                            if (IsInsidePolygonWindingNumber(polyline[0], arg_lst_polylines[i].ToList()) != 0) { foundInner = false; break; }
                        }
                    }
                }
                if (foundInner)
                {
                    lstPolylineInner.Add(polyline);
                }
            }
            return lstPolylineInner;
        }
        /// <summary>
        /// Same distances, cut to those at most arg_maxOffsetDistance.
        /// </summary>
        public static List<double> GetOffsetDistancesForPrinting(Polyline polyline, double offsetDistance, double arg_maxOffsetDistance)
        {
            List<double> offsetDistances = GetOffsetDistancesForPrinting(polyline, offsetDistance);
            List<double> result_offsetDistances = new List<double>();
            foreach (double distance in offsetDistances)
            {
                if (distance <= arg_maxOffsetDistance)
                {
                    result_offsetDistances.Add(distance);
                }
            }
            return result_offsetDistances;
        }
        /// <summary>
        /// Offset distances for concentric passes: half an offset first, then one more offset each
        /// step, up to the bounding-box diagonal divided by 1.9. E.g. offset 1 and diagonal 19 give
        /// a limit of 10 and distances 0.5, 1.5, …, 9.5.
        /// </summary>
        public static List<double> GetOffsetDistancesForPrinting(Polyline polyline, double offsetDistance)
        {
            List<double> offsetDistances = new List<double>();
            BoundingBox boundingNewPolyline = polyline.BoundingBox;
            double maxDiagonal = boundingNewPolyline.Diagonal.Length / 1.9;
            double minCoursesUseful = maxDiagonal / 5000;
            // When more than 1000 passes would fit, the offset grows to maxDiagonal / 1000, which
            // keeps the list near 1000 entries; e.g. a limit of 500 with offset 0.1 becomes offset
            // 0.5.
            if ((maxDiagonal / offsetDistance) > 1000)
            {
                offsetDistance = maxDiagonal / 1000;
            }
            offsetDistances.Add(offsetDistance * 0.5);
            for (double offset = offsetDistance * 1.5; offset <= maxDiagonal; offset += offsetDistance)
            {
                offsetDistances.Add(offset);
            }
            return offsetDistances;
        }
        /// <summary>
        /// Arc length from the start to a parameter: the whole segments below its integer part plus
        /// the fraction of the next one. The parameter is first reduced modulo Count; e.g. segments
        /// 2 and 3 long at t 1.5 give 2 + 0.5 × 3 = 3.5.
        /// </summary>
        public static double LengthAtParameter(Polyline polyline, double arg_parameterOnCurve)
        {
            double parameterOnCurve = arg_parameterOnCurve % polyline.Count;
            double fParameterOnCurve = System.Math.Floor(parameterOnCurve);
            double distOut = 0;
            for (int i = 0; i < fParameterOnCurve; i++)
            {
                distOut += polyline[i].DistanceTo(polyline[i + 1]);
            }
            // At the last vertex there is no next segment, so only the whole segments are summed.
            if ((int)fParameterOnCurve + 1 < polyline.Count)
            {
                distOut += (polyline[(int)fParameterOnCurve].DistanceTo(polyline[(int)fParameterOnCurve + 1])) * (parameterOnCurve - fParameterOnCurve);
            }
            return distOut;
        }
        /// <summary>
        /// Walks forward by arc length and wraps to the start when the end is passed, treating the
        /// polyline as a closed loop; the distance is used as its magnitude reduced modulo the
        /// total length.
        /// </summary>
        public static double WalkPositiveOnPolylineParameter(Polyline polyline, double parameterOnCurve, double arg_distance)
        {
            double distance = System.Math.Abs(arg_distance);
            distance %= polyline.Length;
            Point3d pt = polyline.PointAt(parameterOnCurve);
            double tOutput = parameterOnCurve;
            // Only a positive arg_distance walks; zero or a negative value returns the start
            // parameter.
            if (arg_distance > double.Epsilon)
            {
                var lastPoint = pt;
                double lastDistance = 0;
                double lastParameter = parameterOnCurve;
                for (int i = (int)System.Math.Floor(parameterOnCurve) + 1; i < polyline.Count; i++)
                {
                    double newDist = polyline[i].DistanceTo(lastPoint);
                    if (distance - lastDistance <= newDist)
                    {
                        // Linear interpolation on the segment holding the target, as in
                        // NextParameterOnPolyline.
                        double t_OnPolyline = ((i % polyline.Count) - lastParameter) * (distance - lastDistance) / newDist;
                        lastDistance = distance;
                        tOutput = lastParameter + t_OnPolyline;
                        break;
                    }
                    lastDistance += newDist;
                    lastPoint = polyline[i];
                    lastParameter = i;
                }
                // If the end was reached first, the rest is walked again from parameter 0,
                // wrapping around; e.g. length 10, starting at arc 8 with distance 5: 2 to the
                // end, then 3 from the start, ending at arc 3.
                if (lastDistance < distance)
                {
                    tOutput = WalkPositiveOnPolylineParameter(polyline, 0, distance - lastDistance);
                }
            }
            return tOutput;
        }
        /// <summary>
        /// relativeNumber is a fraction of the total length: 0.25 on a polyline 12 long gives the
        /// point 3 units from the start, and 1 gives the start point again because of the modulo in
        /// the walk.
        /// </summary>
        public static Point3d GetRelativePointOnPolyline(Polyline polyline, double relativeNumber)
        {
            return polyline.PointAt(WalkPositiveOnPolylineParameter(polyline, 0, polyline.Length * relativeNumber));
        }
        public static DataTree<Point3d> GetBridgesPointsNearPointDataTree(Polyline arg_polyline, Point3d arg_nearPoint, double arg_bridgeWidth, double arg_totalWidth, double arg_stepDistance)
        {
            return Tools.ListOfListsToDataTree(GetBridgesPointsNearPoint(arg_polyline, arg_nearPoint, arg_bridgeWidth, arg_totalWidth, arg_stepDistance));
        }
        /// <summary>
        /// Each candidate interval becomes the pair of its start and end points on the polyline.
        /// </summary>
        public static List<List<Point3d>> GetBridgesPointsNearPoint(Polyline arg_polyline, Point3d arg_nearPoint, double arg_bridgeWidth, double arg_totalWidth, double arg_stepDistance)
        {
            List<Interval> lst_ints = GetBridgesIntervalsNearPoint(arg_polyline, arg_nearPoint, arg_bridgeWidth, arg_totalWidth, arg_stepDistance);
            List<List<Point3d>> lst_lst_pts = new List<List<Point3d>>();
            foreach (Interval interval in lst_ints)
            {
                lst_lst_pts.Add(new List<Point3d> { arg_polyline.PointAt(interval.T0), arg_polyline.PointAt(interval.T1) });
            }
            return lst_lst_pts;
        }
        /// <summary>
        /// Makes windows arg_bridgeWidth long whose starts are arg_stepDistance apart, covering
        /// arg_totalWidth of arc centred on the polyline point nearest arg_nearPoint; the walks
        /// wrap around the polyline's end. E.g. total 20 and step 0.5 give 41 windows starting from
        /// 10 behind to 10 ahead of the near point.
        /// </summary>
        public static List<Interval> GetBridgesIntervalsNearPoint(Polyline arg_polyline, Point3d arg_nearPoint, double arg_bridgeWidth, double arg_totalWidth, double arg_stepDistance)
        {
            double distance = System.Math.Abs(arg_stepDistance);
            List<Interval> lst_ints = new List<Interval>();
            double epointT = arg_polyline.ClosestParameter(arg_nearPoint);
            // Half the covered range is capped at the polyline's length.
            double halfWidth = System.Math.Min(arg_totalWidth / 2, arg_polyline.Length);
            // stepT lies halfWidth of arc behind the near point, wrapping behind the start when
            // needed.
            double stepT = WalkNegativeOnPolylineParameter(arg_polyline, epointT, -halfWidth);
            double walk = 0;
            while (walk <= arg_totalWidth)
            {
                double istepT = WalkPositiveOnPolylineParameter(arg_polyline, stepT, walk);
                // A window that wraps past the end has estepT below istepT, a decreasing interval
                // that the seam handling elsewhere splits in two.
                double estepT = WalkPositiveOnPolylineParameter(arg_polyline, stepT, walk + arg_bridgeWidth);
                lst_ints.Add(new Interval(istepT, estepT));
                walk = walk + distance;
            }
            return lst_ints;
        }
        /// <summary>
        /// Walks backward by turning it into a forward walk from parameter 0: the target arc is
        /// distFromStart − distance, or Length − distance + distFromStart when that would be
        /// negative. E.g. length 10, at arc 2, distance 5: 10 − 5 + 2 = 7.
        /// </summary>
        public static double WalkNegativeOnPolylineParameter(Polyline polyline, double arg_parameterOnCurve, double arg_distance)
        {
            double distance = System.Math.Abs(arg_distance);
            distance %= polyline.Length;
            double distFromStart = LengthAtParameter(polyline, arg_parameterOnCurve);
            if (distance < distFromStart)
            {
                return WalkPositiveOnPolylineParameter(polyline, 0, distFromStart - distance);
            }
            else
            {
                return WalkPositiveOnPolylineParameter(polyline, 0, polyline.Length - distance + distFromStart);
            }
        }
        /// <summary>
        /// pt1 is the point nearest arg_proximityPoint, pt2 the point arg_distance further along
        /// with wrapping, and interval holds their two parameters.
        /// </summary>
        public static void WalkPositiveOnPolyline(Polyline polyline, Point3d arg_proximityPoint, double arg_distance, out Point3d pt1, out Point3d pt2, out Interval interval)
        {
            interval = WalkPositiveOnPolylineInterval(polyline, arg_proximityPoint, arg_distance);
            pt1 = polyline.PointAt(interval.T0);
            pt2 = polyline.PointAt(interval.T1);
        }
        /// <summary>
        /// The interval is decreasing when the forward walk wraps past the end of the polyline.
        /// </summary>
        public static Interval WalkPositiveOnPolylineInterval(Polyline polyline, Point3d arg_proximityPoint, double arg_distance)
        {
            double pt1 = polyline.ClosestParameter(arg_proximityPoint);
            double pt2 = WalkPositiveOnPolylineParameter(polyline, pt1, arg_distance);
            return new Interval(pt1, pt2);
        }
        /// <summary>
        /// Moves a signed arc distance from the point nearest arg_proximityPoint, forward for
        /// positive and backward for negative values, choosing between a direct and a wrapped walk
        /// depending on whether the target stays inside the polyline.
        /// </summary>
        public static Point3d WalkOnPolyline(Polyline polyline, Point3d arg_proximityPoint, double arg_distance)
        {
            // C# % keeps the sign, so a negative distance stays negative; e.g. −13 on a length of
            // 10 becomes −3.
            arg_distance %= polyline.Length;
            double parameterOnCurve = polyline.ClosestParameter(arg_proximityPoint);
            double distOfParameterFromStart = 0;
            int i;
            int intParameter = (int)System.Math.Floor(parameterOnCurve);
            for (i = 0; i < intParameter; i++)
            {
                distOfParameterFromStart += polyline[i].DistanceTo(polyline[i + 1]);
            }
            // distOfParameterFromStart is the arc length from the start to the nearest point, as
            // LengthAtParameter computes it.
            distOfParameterFromStart += (polyline[intParameter].DistanceTo(polyline[intParameter + 1])) * (parameterOnCurve - System.Math.Floor(parameterOnCurve));
            Point3d p0 = new Point3d(0, 0, 0);
            if (arg_distance >= 0)
            {
                // A forward walk past the end becomes a backward walk; e.g. length 10, at arc 8,
                // distance 5: (13 % 10) − 8 = −5, and walking 5 back from arc 8 reaches arc 3, the
                // same as 5 forward with wrapping.
                if (arg_distance > polyline.Length - distOfParameterFromStart)
                {
                    arg_distance = (arg_distance + distOfParameterFromStart) % polyline.Length;
                    arg_distance -= distOfParameterFromStart;
                    p0 = WalkNegativeOnPolyline(polyline, parameterOnCurve, arg_distance);
                }
                else
                {
                    p0 = WalkPositiveOnPolyline(polyline, parameterOnCurve, arg_distance);
                }
            }
            else
            {
                // A backward walk that stays after the start is done directly.
                if (System.Math.Abs(arg_distance) < distOfParameterFromStart)
                {
                    p0 = WalkNegativeOnPolyline(polyline, parameterOnCurve, arg_distance);
                }
                else
                {
                    // A backward walk past the start becomes a forward walk; e.g. length 10, at
                    // arc 2, distance −5: 5 − 2 = 3, then 10 − 2 − 3 = 5 forward reaches arc 7,
                    // the same as 5 back with wrapping.
                    arg_distance = System.Math.Abs(arg_distance) - distOfParameterFromStart;
                    arg_distance = polyline.Length - distOfParameterFromStart - arg_distance;
                    p0 = WalkPositiveOnPolyline(polyline, parameterOnCurve, arg_distance);
                }
            }
            return p0;
        }
        public static Point3d WalkNegativeOnPolyline(Polyline polyline, double parameterOnCurve, double arg_distance)
        {
            return polyline.PointAt(WalkNegativeOnPolylineParameter(polyline, parameterOnCurve, arg_distance));
        }
        /// <summary>
        /// Starts from the polyline parameter nearest the given point and walks backward by the
        /// distance's magnitude.
        /// </summary>
        public static Point3d WalkNegativeOnPolyline(Polyline polyline, Point3d arg_proximityPoint, double arg_distance)
        {
            arg_distance = System.Math.Abs(arg_distance);
            double parameterOnCurve = polyline.ClosestParameter(arg_proximityPoint);
            return WalkNegativeOnPolyline(polyline, parameterOnCurve, arg_distance);
        }
        public static Point3d WalkPositiveOnPolyline(Polyline polyline, double parameterOnCurve, double arg_distance)
        {
            return polyline.PointAt(WalkPositiveOnPolylineParameter(polyline, parameterOnCurve, arg_distance));
        }
        /// <summary>
        /// Starts from the polyline parameter nearest the given point and walks forward by the
        /// distance's magnitude.
        /// </summary>
        public static Point3d WalkPositiveOnPolyline(Polyline polyline, Point3d arg_proximityPoint, double arg_distance)
        {
            arg_distance = System.Math.Abs(arg_distance);
            double parameterOnCurve = polyline.ClosestParameter(arg_proximityPoint);
            return WalkPositiveOnPolyline(polyline, parameterOnCurve, arg_distance);
        }
        /// <summary>
        /// Repeatedly merges pairs of nearby closed polylines into one loop by cutting a gap in
        /// each and linking the four cut ends with two straight bridges. Each round bridges a
        /// single pair, then rejoins all the pieces; rounds continue while the count keeps
        /// dropping, more than one polyline remains and fewer than arg_recursionNumber rounds have
        /// run.
        /// </summary>
        public static List<Polyline> BridgesPolylinesWithRecursion(List<PolylineAndLevel> arg_lst_polylines, double arg_bridgeWidth, double arg_maxDistanceToSearch, int arg_recursionNumber, bool arg_limitMaxNumberOfSubdivision, int arg_maxNumberOfSubdivision)
        {
            // Joining tolerance is one hundredth of the bridge width, the same value used when
            // splitting below.
            double tolerance = arg_bridgeWidth / 100;
            int totalWidthCurves = arg_lst_polylines.Count;
            int countIndex = arg_lst_polylines.Count;
            int countLoop = 0;
            List<Polyline> lst_polylinesBridged = new List<Polyline>();
            List<Curve> lst_curves = new List<Curve>();
            foreach (PolylineAndLevel polyneAndLevel in arg_lst_polylines)
            {
                // Curves are built from the inputs here and rebuilt after each bridging pass, so
                // they stay index-aligned with the bridged polylines.
                lst_polylinesBridged.Add(polyneAndLevel.Polyline);
                lst_curves.Add(polyneAndLevel.Curve);
            }
            List<Polyline> lst_brigdesOut;
            do
            {
                // countIndex records the count before this round, so the loop condition can tell
                // whether the round merged anything.
                countIndex = lst_polylinesBridged.Count;
                // test all polylines and creates bridges
                lst_brigdesOut = new List<Polyline>();
                double[,] tabDistanceCurves_I_To_J;
                bool[,] tabIsCurve_I_near_J;
                Point3d[,] tab_closestPoint_I_J;
                int i1 = -1;
                int i2 = -1;
                AreCurvesCloseFromEachOther(lst_curves, arg_maxDistanceToSearch, out tabDistanceCurves_I_To_J, out tabIsCurve_I_near_J, out tab_closestPoint_I_J);
                // The scan keeps overwriting i1 and i2, so the pair chosen is the last near pair
                // in row-major order, not the closest one.
                for (int i = 0; i < lst_polylinesBridged.Count - 1; i++)
                {
                    for (int j = i + 1; j < lst_polylinesBridged.Count; j++)
                    {
                        if (tabIsCurve_I_near_J[i, j])
                        {
                            i1 = i;
                            i2 = j;
                        }
                    }
                }
                List<Interval> lst_possibleIntervals1N = new List<Interval>();
                List<Interval> lst_possibleIntervals2N = new List<Interval>();
                if (i1 >= 0 && i2 >= 0 && i1 != i2)
                {
                    // i1 becomes the shorter polyline; its cut is searched around its point
                    // closest to the other polyline, over 20 bridge widths with a step of half a
                    // bridge width.
                    if (lst_polylinesBridged[i1].Length > lst_polylinesBridged[i2].Length)
                    {
                        int keep = i2;
                        i2 = i1;
                        i1 = keep;
                    }
                    List<Polyline> lst_bridges = BridgeTwoClosedPolylinesPoint(lst_polylinesBridged[i1], new List<Interval>(), tab_closestPoint_I_J[i1, i2], lst_polylinesBridged[i2],
                                        arg_bridgeWidth, 20 * arg_bridgeWidth, arg_bridgeWidth / 2,
                                        out List<Interval> lst_intervalN, out List<Interval> lst_intervalM);
                    // Each polyline loses its cut intervals; the open pieces plus the two bridges
                    // make one loop once joined.
                    List<Polyline> lst_polylines_I_split = SplitPolylineAtInterval(lst_polylinesBridged[i1], lst_intervalN, arg_bridgeWidth / 100);
                    List<Polyline> lst_polylines_J_split = SplitPolylineAtInterval(lst_polylinesBridged[i2], lst_intervalM, arg_bridgeWidth / 100);
                    lst_brigdesOut.AddRange(lst_bridges);
                    lst_brigdesOut.AddRange(lst_polylines_I_split);
                    lst_brigdesOut.AddRange(lst_polylines_J_split);
                }
                // Polylines not involved in this round pass through unchanged and are placed after
                // the joined result.
                List<Polyline> lst_keep = new List<Polyline>();
                for (int i = 0; i < lst_polylinesBridged.Count; i++)
                {
                    if (i != i1 && i != i2)
                    {
                        lst_keep.Add(lst_polylinesBridged[i]);
                    }
                }
                // When no near pair was found, nothing is joined and the list becomes lst_keep
                // alone with the same count, which ends the loop.
                lst_polylinesBridged = JoinAllPolylinesToPolylines(lst_brigdesOut, tolerance);
                lst_polylinesBridged.AddRange(lst_keep);
                lst_curves = new List<Curve>();
                foreach (Polyline polylineBridged in lst_polylinesBridged)
                {
                    lst_curves.Add(polylineBridged.ToPolylineCurve());
                }
                countLoop++;
            }
            while (lst_polylinesBridged.Count < countIndex && lst_polylinesBridged.Count > 1 && countLoop < arg_recursionNumber);
            return lst_polylinesBridged;
        }
        /// <summary>
        /// Same merging rounds for plain polylines, starting from their PolylineCurve forms.
        /// </summary>
        public static List<Polyline> BridgesPolylinesWithRecursion(List<Polyline> arg_lst_polylines, double arg_bridgeWidth, double arg_maxDistanceToSearch, int arg_recursionNumber, bool arg_limitMaxNumberOfSubdivision, int arg_maxNumberOfSubdivision)
        {
            double tolerance = arg_bridgeWidth / 100;
            int totalWidthCurves = arg_lst_polylines.Count;
            int countIndex = arg_lst_polylines.Count;
            int countLoop = 0;
            List<Polyline> lst_polylinesBridged = new List<Polyline>();
            List<Curve> lst_curves = new List<Curve>();
            foreach (Polyline polyne in arg_lst_polylines)
            {
                lst_polylinesBridged.Add(polyne);
                lst_curves.Add(polyne.ToPolylineCurve());
            }
            List<Polyline> lst_brigdesOut;
            do
            {
                countIndex = lst_polylinesBridged.Count;
                // test all polylines and creates bridges
                lst_brigdesOut = new List<Polyline>();
                double[,] tabDistanceCurves_I_To_J;
                bool[,] tabIsCurve_I_near_J;
                Point3d[,] tab_closestPoint_I_J;
                int i1 = -1;
                int i2 = -1;
                AreCurvesCloseFromEachOther(lst_curves, arg_maxDistanceToSearch, out tabDistanceCurves_I_To_J, out tabIsCurve_I_near_J, out tab_closestPoint_I_J);
                for (int i = 0; i < lst_polylinesBridged.Count - 1; i++)
                {
                    for (int j = i + 1; j < lst_polylinesBridged.Count; j++)
                    {
                        // As in the other overload, the last near pair in row-major order is the
                        // one bridged.
                        if (tabIsCurve_I_near_J[i, j])
                        {
                            i1 = i;
                            i2 = j;
                        }
                    }
                }
                List<Interval> lst_possibleIntervals1N = new List<Interval>();
                List<Interval> lst_possibleIntervals2N = new List<Interval>();
                if (i1 >= 0 && i2 >= 0 && i1 != i2)
                {
                    // The shorter polyline is moved to i1 so that its cut is the one searched near
                    // the closest point.
                    if (lst_polylinesBridged[i1].Length > lst_polylinesBridged[i2].Length)
                    {
                        int keep = i2;
                        i2 = i1;
                        i1 = keep;
                    }

                    List<Polyline> lst_bridges = BridgeTwoClosedPolylinesPoint(lst_polylinesBridged[i1], new List<Interval>(), tab_closestPoint_I_J[i1, i2], lst_polylinesBridged[i2],
                                        arg_bridgeWidth, 20 * arg_bridgeWidth, arg_bridgeWidth / 2,
                                        out List<Interval> lst_intervalN, out List<Interval> lst_intervalM);

                    List<Polyline> lst_polylines_I_split = SplitPolylineAtInterval(lst_polylinesBridged[i1], lst_intervalN, arg_bridgeWidth / 100);
                    List<Polyline> lst_polylines_J_split = SplitPolylineAtInterval(lst_polylinesBridged[i2], lst_intervalM, arg_bridgeWidth / 100);
                    lst_brigdesOut.AddRange(lst_bridges);
                    lst_brigdesOut.AddRange(lst_polylines_I_split);
                    lst_brigdesOut.AddRange(lst_polylines_J_split);
                }
                List<Polyline> lst_keep = new List<Polyline>();
                for (int i = 0; i < lst_polylinesBridged.Count; i++)
                {
                    if (i != i1 && i != i2)
                    {
                        lst_keep.Add(lst_polylinesBridged[i]);
                    }
                }
                // Pieces and bridges are rejoined; the curves are rebuilt from the result so the
                // next round's distances match the new polylines.
                lst_polylinesBridged = JoinAllPolylinesToPolylines(lst_brigdesOut, tolerance);
                lst_polylinesBridged.AddRange(lst_keep);
                lst_curves = new List<Curve>();
                foreach (Polyline polylineBridged in lst_polylinesBridged)
                {
                    lst_curves.Add(polylineBridged.ToPolylineCurve());
                }
                countLoop++;
            }
            while (lst_polylinesBridged.Count < countIndex && lst_polylinesBridged.Count > 1 && countLoop < arg_recursionNumber);
            return lst_polylinesBridged;
        }
        /// <summary>
        /// Same loop chaining as JoinClosedCurvesToOneOpenCurve, taking the first polyline of each
        /// data-tree branch in branch order and splitting with a tolerance of distance / 100.
        /// </summary>
        public static Curve[] JoinInOneCurveStackOfPolylines(DataTree<Polyline> paths, Point3d departure, double distance)
        {
            Point3d lastPoint = departure;
            List<Curve> lst_curves_Out = new List<Curve>();
            Point3d lastLoopPoint = Point3d.Unset;
            for (int i = 0; i < paths.BranchCount; i++)
            {
                Polyline polyline = paths.Branch(i)[0];
                double t0OnC2 = polyline.ClosestParameter(lastPoint);
                double tForwardOnC2 = NextParameterOnPolyline(polyline, t0OnC2, distance);
                Point3d p0OnC2 = polyline.PointAt(t0OnC2);
                Point3d p1OnC2 = polyline.PointAt(tForwardOnC2);
                List<Polyline> polylinesC2 = SplitPolylineAtInterval(polyline, new List<Interval> { new Interval(t0OnC2, tForwardOnC2) }, distance / 100);
                List<PolylineCurve> polylinesCurve = new List<PolylineCurve>();
                foreach (Polyline keepII in polylinesC2) { polylinesCurve.Add(keepII.ToPolylineCurve()); }
                Curve[] keepClosedC2 = Curve.JoinCurves(polylinesCurve);
                if (keepClosedC2.Length != 1)
                {
                    throw new Exception("Not possible to join polyline n°" + i + " in one curve, no output");
                }
                lst_curves_Out.AddRange(keepClosedC2);
                lastPoint = p1OnC2;
                if (lastLoopPoint != Point3d.Unset)
                {
                    lst_curves_Out.Add(new PolylineCurve(new List<Point3d> { lastLoopPoint, p0OnC2 }));
                }
                lastLoopPoint = p1OnC2;
            }
            return Curve.JoinCurves(lst_curves_Out);
        }
        public static Polyline DividePolyline(Polyline polyline, double maxSegmentLength)
        {
            // Refuses limits at or below a millionth of the total length, which would need about a
            // million points or more.
            if (maxSegmentLength <= polyline.Length / 1000000)
            {
                throw new Exception("max segment length will lead of a polyline with more than 1 million of points");
            }
            List<Point3d> lst_points = new List<Point3d>();
            Point3d lastPoint = Point3d.Unset;
            Point3d nextPoint = Point3d.Unset;
            for (int i = 0; i < polyline.Count - 1; i++)
            {
                lastPoint = polyline[i];
                nextPoint = polyline[i + 1];
                // Each segment is cut into ceil(length / limit) equal parts, so none exceeds the
                // limit; e.g. a segment 5 long with limit 2 gets 3 parts of 5 / 3.
                double nbSegment = lastPoint.DistanceTo(nextPoint) / maxSegmentLength;
                nbSegment = System.Math.Ceiling(nbSegment);
                // A zero-length segment gives 0 parts, raised to 1 so that its start point is
                // still emitted.
                if (nbSegment < 1)
                {
                    nbSegment = 1;
                }
                Vector3d direction = nextPoint - lastPoint;
                direction = direction / nbSegment;
                // Each segment adds its start and interior points; the shared end vertex comes
                // from the next segment, so no point is repeated.
                for (int j = 0; j < (int)nbSegment; j++)
                {
                    Point3d nextP = lastPoint + direction * j;
                    lst_points.Add(nextP);
                }
            }
            // The final vertex is added once after the loop; with fewer than two points the loop
            // never runs and nextPoint stays Unset.
            lst_points.Add(nextPoint);
            return new Polyline(lst_points);
        }
        /// <summary>
        /// For each plane, the first open curve whose two ends both lie on it, with summed absolute
        /// distances under tolerance, sets the angle in radians from the plane's Y axis to the
        /// curve's direction about the plane's normal; planes without such a curve get 0. The
        /// result is index-aligned with planes.
        /// </summary>
        public static List<double> FindAngleOfRotation(List<Plane> planes, List<Curve> lines, double tolerance)
        {
            List<double> lst_angles = new List<double>();
            foreach (Plane plane in planes)
            {
                bool foundAngle = false;
                if (lines != null && lines.Count > 0)
                {
                    foreach (Curve line in lines)
                    {
                        double dist0 = plane.DistanceTo(line.PointAtStart);
                        double dist1 = plane.DistanceTo(line.PointAtEnd);
                        Vector3d dir = line.PointAtEnd - line.PointAtStart;
                        if ((System.Math.Abs(dist0) + System.Math.Abs(dist1)) < tolerance)
                        {
                            foundAngle = true;
                            lst_angles.Add(Vector3d.VectorAngle(plane.YAxis, dir, plane.ZAxis));
                            break;
                        }
                    }
                }
                if (!foundAngle)
                {
                    lst_angles.Add(0);
                }
            }
            return lst_angles;
        }
        /// <summary>
        /// Fills one planar group: maps the sorted polylines (outer boundary first, then holes)
        /// onto World XY, offsets them, builds the pattern selected by type, optionally cleans each
        /// cell and passes them to CurvesRegion, then maps three results back to the plane: the
        /// pattern cells, the output of MakeBridgesCurvesPoint and the output of GetCuttedOffsets.
        /// </summary>
        public static Tuple<List<Polyline>, List<Polyline>, List<Polyline>> GetBoxes(List<Polyline> lst_sortedPolylines3D, Plane plane, Point3d referencePoint3d, double offsetDistance, double bridgeWidth, double searchDistance, double tolerance, double factor, bool clean, int type, double dx, double dy, bool outsideCurve, double sizeFill, double hexagonAngle)
        {
            // Working in World XY lets the pattern generators, which build everything around the
            // world Z axis, serve any plane.
            Transform change = Transform.PlaneToPlane(plane, Plane.WorldXY);
            List<Polyline> lst_curvesSorted_2D_polyline = new List<Polyline>();
            foreach (Polyline pl in lst_sortedPolylines3D)
            {
                Polyline plNew = pl.Duplicate();
                plNew.Transform(change);
                lst_curvesSorted_2D_polyline.Add(plNew);
            }
            // The reference point and the plane's X axis are mapped too, so the pattern's anchor
            // and direction follow the plane, including any rotation the caller applied to it.
            Point3d referencePoint = referencePoint3d;
            referencePoint.Transform(change);
            Vector3d direction = plane.XAxis;
            direction.Transform(change);
            List<Polyline> lst_stageOne = new List<Polyline>();

            double multiplierOffset = 1;
            // With outsideCurve, the contours offset by half an offset become the first cells, and
            // the pattern region is offset by 1.25 offsets instead of 0.5.
            if (outsideCurve)
            {
                List<Polyline> lst_outlines = GetOuterInnerCurves(lst_curvesSorted_2D_polyline, offsetDistance / 2, tolerance);
                lst_stageOne.AddRange(lst_outlines);
                multiplierOffset = 2.5;
            }
            List<Polyline> lst_curvesSortedOffseted = GetOuterInnerCurves(lst_curvesSorted_2D_polyline, multiplierOffset * offsetDistance / 2, tolerance);
            // factor2 = max(1, |1 / cos(atan2(dy, dx / 2))|) widens zigzag and sine strips by the
            // slope of legs that rise dy over half a period; e.g. dx 4 and dy 2 give atan2(2, 2) =
            // 45° and factor2 ≈ 1.414.
            double factor2 = System.Math.Max(1, System.Math.Abs(1 / System.Math.Cos(System.Math.Atan2(dy, dx / 2))));
            // type picks the pattern: 0 straight strips, 1 zigzag, 2 sine, 3 spiral, 4 hexagon
            // cells; any other value falls back to straight strips.
            switch (type)
            {
                case 0: lst_stageOne.AddRange(GetBoxes(lst_curvesSortedOffseted, direction, offsetDistance, tolerance)); break;
                case 1: lst_stageOne.AddRange(GetZigZagBoxes(lst_curvesSortedOffseted, dx, dy, direction, offsetDistance * factor2, tolerance)); break;
                case 2: lst_stageOne.AddRange(GetSinusBoxes(lst_curvesSortedOffseted, dx, dy, direction, offsetDistance * factor2, tolerance)); break;
                case 3: lst_stageOne.AddRange(GetSpiralsCells(lst_curvesSortedOffseted, offsetDistance, tolerance)); break;
                case 4: lst_stageOne.AddRange(GetHexagonFillingCurveClosedClipper2D(lst_curvesSortedOffseted, referencePoint, direction, sizeFill, offsetDistance, tolerance, hexagonAngle)); break;
                default: lst_stageOne.AddRange(GetBoxes(lst_curvesSortedOffseted, direction, offsetDistance, tolerance)); break;
            }
            List<PolylineAndLevel> lst_PolylineAndLevels = new List<PolylineAndLevel>();
            for (int i = 0; i < lst_stageOne.Count; i++)
            {
                int level = 0;
                // The first cell gets level 0 and every other cell level 1; with outsideCurve the
                // first cell is the first outline.
                if (i > 0) { level = 1; }
                PolylineAndLevel polylineLevel = new PolylineAndLevel(lst_stageOne[i], level);
                // Cleaning can split a cell into several polylines or drop it entirely.
                if (clean)
                {
                    lst_PolylineAndLevels.AddRange(CleanOffset(polylineLevel, offsetDistance, tolerance, factor));
                }
                else
                {
                    lst_PolylineAndLevels.Add(polylineLevel);
                }
            }

            CurvesRegion curvesRegionToFill = new CurvesRegion(lst_PolylineAndLevels, offsetDistance, bridgeWidth, searchDistance, tolerance, false);
            List<Polyline> lst_curvesSortedFilled = curvesRegionToFill.MakeBridgesCurvesPoint();
            List<Polyline> lst_cuttedOffsets = curvesRegionToFill.GetCuttedOffsets();

            // All three outputs return to the input plane through Polylines2DTo3D, which skips
            // null entries.
            List<Polyline> lst_out1 = Polylines2DTo3D(lst_stageOne, plane);
            List<Polyline> lst_out2 = Polylines2DTo3D(lst_curvesSortedFilled, plane);
            List<Polyline> lst_out3 = Polylines2DTo3D(lst_cuttedOffsets, plane);
            return new Tuple<List<Polyline>, List<Polyline>, List<Polyline>>(lst_out1, lst_out2, lst_out3);
        }
        /// <summary>
        /// Duplicates each polyline and maps the copy from plane3D onto World XY; the inputs keep
        /// their coordinates.
        /// </summary>
        public static List<Polyline> PolylinesToXYPlane(List<Polyline> polylines3D, Plane plane3D)
        {
            List<Polyline> polylines2D = new List<Polyline>();
            Transform inverseChange = Transform.PlaneToPlane(plane3D, Plane.WorldXY);
            foreach (Polyline p in polylines3D)
            {
                Polyline pNew = p.Duplicate();
                pNew.Transform(inverseChange);
                polylines2D.Add(pNew);
            }
            return polylines2D;
        }
        /// <summary>
        /// Applies the inverse of ChangeBasis(planeFrom, plane3D) to copies; when that transform
        /// cannot be inverted an empty list is returned.
        /// </summary>
        public static List<Polyline> Polylines2DTo3D(List<Polyline> polylines2D, Plane planeFrom, Plane plane3D)
        {
            List<Polyline> polylines3D = new List<Polyline>();
            Transform basisTransform = Transform.ChangeBasis(planeFrom, plane3D);
            Transform outputTransform;
            if (basisTransform.TryGetInverse(out outputTransform))
            {
                foreach (Polyline p in polylines2D)
                {
                    Polyline pNew = p.Duplicate();
                    pNew.Transform(outputTransform);
                    polylines3D.Add(pNew);
                }
            }
            return polylines3D;
        }
        public static List<Polyline> Polylines2DTo3D(List<Polyline> polylines2D, Plane plane3D)
        {
            List<Polyline> polylines3D = new List<Polyline>();
            // The inverse of this basis change is applied to copies; null entries are skipped, and
            // if no inverse exists the list stays empty.
            Transform basisTransform = Transform.ChangeBasis(Plane.WorldXY, plane3D);
            Transform outputTransform;
            if (basisTransform.TryGetInverse(out outputTransform))
            {
                foreach (Polyline p in polylines2D)
                {
                    if (p != null)
                    {
                        Polyline pNew = p.Duplicate();
                        pNew.Transform(outputTransform);
                        polylines3D.Add(pNew);
                    }
                }
            }
            return polylines3D;
        }
        /// <summary>
        /// Offsets the outer contour at index 0 alone and keeps the second output of that call,
        /// then offsets all the holes together and keeps the first output; the outer results come
        /// first in the returned list.
        /// </summary>
        public static List<Polyline> GetOuterInnerCurves(List<Polyline> lst_polylinesSorted, double distance, double tolerance)
        {
            List<Polyline> out_lst_polylines = new List<Polyline>();
            ClipperLib.Polyline3D.Offset(lst_polylinesSorted[0], distance, tolerance, out List<Polyline> pathsOut, out List<Polyline> CntrPathsOut);
            out_lst_polylines.AddRange(CntrPathsOut);
            if (lst_polylinesSorted.Count > 1)
            {
                List<Polyline> lst_innerCurves = new List<Polyline>();
                for (int i = 1; i < lst_polylinesSorted.Count; i++)
                {
                    lst_innerCurves.Add(lst_polylinesSorted[i]);
                }
                ClipperLib.Polyline3D.Offset(lst_innerCurves, distance, tolerance, out pathsOut, out CntrPathsOut);
                out_lst_polylines.AddRange(pathsOut);
            }
            return out_lst_polylines;
        }
        public static List<Polyline> GetBoxesBox(Curve lineCurve, double offset, double coeff)
        {
            Vector3d xAxis = lineCurve.PointAtEnd - lineCurve.PointAtStart;
            xAxis.Unitize();
            // Crossing with world Z gives the perpendicular within XY, so the boxes are built in
            // the XY plane.
            Vector3d yAxis = Vector3d.CrossProduct(xAxis, Vector3d.ZAxis);
            int countNumber = (int)System.Math.Ceiling((lineCurve.GetLength() / (offset * 2)));
            List<Polyline> lst_boxes = new List<Polyline>();
            for (int i = 0; i < countNumber; i++)
            {
                Point3d alpha1 = lineCurve.PointAtStart + xAxis * i * offset * 2;
                Point3d beta0 = alpha1 + yAxis * coeff * offset / 2;
                Point3d gamma0 = alpha1 - yAxis * coeff * offset / 2;
                Point3d gamma1 = alpha1 - yAxis * coeff * offset / 2 + xAxis * coeff * offset;
                Point3d beta1 = alpha1 + yAxis * coeff * offset / 2 + xAxis * coeff * offset;
                lst_boxes.Add(new Polyline(new List<Point3d> { beta0, gamma0, gamma1, beta1, beta0 }));
            }
            return lst_boxes;
        }
        /// <summary>
        /// Builds a closed band of width offset around a sine wave along the line, sampled 20 times
        /// per dx with phase i / 20 · π, so each half-wave spans dx with amplitude dy; the upper
        /// side runs forward, the lower side back, and the first upper point closes the band.
        /// </summary>
        public static Polyline GetSinusBox(Curve lineCurve, double dx, double dy, double offset)
        {
            double scale = 20;
            Vector3d xAxis = lineCurve.PointAtEnd - lineCurve.PointAtStart;
            xAxis.Unitize();
            Vector3d yAxis = Vector3d.CrossProduct(xAxis, Vector3d.ZAxis);
            // (int)scale is 20, so countNumber = 20 × ceil(length / dx); e.g. length 10 and dx 4
            // give 60 samples reaching 59 × 4 / 20 = 11.8 along the line.
            int countNumber = (int)scale * (int)System.Math.Ceiling((lineCurve.GetLength() / dx));
            List<Point3d> lst_pointsUp = new List<Point3d>();
            List<Point3d> lst_pointsDown = new List<Point3d>();
            for (int i = 0; i < countNumber; i++)
            {
                Point3d point = lineCurve.PointAtStart + xAxis * i * dx / scale + yAxis * System.Math.Sin(i / scale * System.Math.PI) * dy;
                lst_pointsUp.Add(point + yAxis * offset / 2);
                lst_pointsDown.Add(point - yAxis * offset / 2);
            }
            List<Point3d> lst_pointsFinal = new List<Point3d>();
            lst_pointsFinal.AddRange(lst_pointsUp);
            lst_pointsDown.Reverse();
            lst_pointsFinal.AddRange(lst_pointsDown);
            lst_pointsFinal.Add(lst_pointsUp[0]);
            return new Polyline(lst_pointsFinal);
        }
        /// <summary>
        /// Same band construction with the centre line alternating +dy and −dy every dx, giving
        /// straight zigzag legs, with ceil(length / dx) vertices per side.
        /// </summary>
        public static Polyline GetZigZagBox(Curve lineCurve, double dx, double dy, double distance)
        {
            Vector3d xAxis = lineCurve.PointAtEnd - lineCurve.PointAtStart;
            xAxis.Unitize();
            Vector3d yAxis = Vector3d.CrossProduct(xAxis, Vector3d.ZAxis);
            int countNumber = (int)System.Math.Ceiling((lineCurve.GetLength() / dx));
            List<Point3d> lst_pointsUp = new List<Point3d>();
            List<Point3d> lst_pointsDown = new List<Point3d>();
            double coeffy = 1;
            for (int i = 0; i < countNumber; i++)
            {
                Point3d point = lineCurve.PointAtStart + xAxis * i * dx + yAxis * coeffy * dy;
                lst_pointsUp.Add(point + yAxis * distance / 2);
                lst_pointsDown.Add(point - yAxis * distance / 2);
                coeffy *= -1;
            }
            List<Point3d> lst_pointsFinal = new List<Point3d>();
            lst_pointsFinal.AddRange(lst_pointsUp);
            lst_pointsDown.Reverse();
            lst_pointsFinal.AddRange(lst_pointsDown);
            lst_pointsFinal.Add(lst_pointsUp[0]);
            return new Polyline(lst_pointsFinal);
        }
        /// <summary>
        /// Strips of small boxes: lines across the first polygon's bounding box every 2·distance
        /// along direction are each filled by GetBoxesBox, clipped to the outer boundary and then
        /// differenced with the holes.
        /// </summary>
        public static List<Polyline> GetBoxesBoxes(List<Polyline> lst_polylinesSorted, double coeff, Vector3d direction, double distance, double tolerance)
        {
            BoundingBox boundingFirstCurve = lst_polylinesSorted[0].BoundingBox;
            // origin and end lie half a diagonal either side of the box centre along direction, so
            // the lines cover the whole boundary when direction is a unit vector.
            Point3d origin = boundingFirstCurve.Center - direction * boundingFirstCurve.Diagonal.Length / 2;
            Point3d end = boundingFirstCurve.Center + direction * boundingFirstCurve.Diagonal.Length / 2;
            Vector3d direction2 = Vector3d.CrossProduct(direction, Vector3d.ZAxis);
            Curve baseLine = new LineCurve(origin, end);
            double[] _parameters;
            _parameters = baseLine.DivideByLength(distance * 2, true);
            List<Polyline> lst_boxes = new List<Polyline>();
            foreach (double t in _parameters)
            {
                Point3d p0 = baseLine.PointAt(t) - direction2 * boundingFirstCurve.Diagonal.Length / 2;
                Point3d p1 = baseLine.PointAt(t) + direction2 * boundingFirstCurve.Diagonal.Length / 2;
                lst_boxes.AddRange(GetBoxesBox(new LineCurve(p0, p1), distance, coeff));
            }
            List<Polyline> lst_boxer = new List<Polyline>();
            foreach (Polyline box in lst_boxes)
            {
                lst_boxer.AddRange(ClipperLib.Polyline3D.Boolean(ClipperLib.ClipType.ctIntersection, lst_polylinesSorted[0], box, Plane.WorldXY, tolerance));
            }
            List<Polyline> secondPolylines = new List<Polyline>();
            for (int i = 1; i < lst_polylinesSorted.Count; i++)
            {
                secondPolylines.Add(lst_polylinesSorted[i]);
            }
            return ClipperLib.Polyline3D.Boolean(ClipperLib.ClipType.ctDifference, lst_boxer, secondPolylines, Plane.WorldXY, tolerance);
        }
        /// <summary>
        /// Same scaffold as GetBoxesBoxes, with one sine band per across-line instead of rows of
        /// boxes.
        /// </summary>
        public static List<Polyline> GetSinusBoxes(List<Polyline> lst_polylinesSorted, double dx, double dy, Vector3d direction, double distance, double tolerance)
        {
            BoundingBox boundingFirstCurve = lst_polylinesSorted[0].BoundingBox;
            Point3d origin = boundingFirstCurve.Center - direction * boundingFirstCurve.Diagonal.Length / 2;
            Point3d end = boundingFirstCurve.Center + direction * boundingFirstCurve.Diagonal.Length / 2;
            Vector3d direction2 = Vector3d.CrossProduct(direction, Vector3d.ZAxis);
            Curve baseLine = new LineCurve(origin, end);
            double[] _parameters;
            _parameters = baseLine.DivideByLength(distance * 2, true);
            List<Polyline> lst_boxes = new List<Polyline>();
            foreach (double t in _parameters)
            {
                Point3d p0 = baseLine.PointAt(t) - direction2 * boundingFirstCurve.Diagonal.Length / 2;
                Point3d p1 = baseLine.PointAt(t) + direction2 * boundingFirstCurve.Diagonal.Length / 2;
                lst_boxes.Add(GetSinusBox(new LineCurve(p0, p1), dx, dy, distance));
            }
            List<Polyline> lst_boxer = new List<Polyline>();
            foreach (Polyline box in lst_boxes)
            {
                lst_boxer.AddRange(ClipperLib.Polyline3D.Boolean(ClipperLib.ClipType.ctIntersection, lst_polylinesSorted[0], box, Plane.WorldXY, tolerance));
            }
            List<Polyline> secondPolylines = new List<Polyline>();
            for (int i = 1; i < lst_polylinesSorted.Count; i++)
            {
                secondPolylines.Add(lst_polylinesSorted[i]);
            }
            return ClipperLib.Polyline3D.Boolean(ClipperLib.ClipType.ctDifference, lst_boxer, secondPolylines, Plane.WorldXY, tolerance);
        }
        /// <summary>
        /// Same scaffold as GetBoxesBoxes, with one zigzag band per across-line.
        /// </summary>
        public static List<Polyline> GetZigZagBoxes(List<Polyline> lst_polylinesSorted, double dx, double dy, Vector3d direction, double distance, double tolerance)
        {
            BoundingBox boundingFirstCurve = lst_polylinesSorted[0].BoundingBox;
            Point3d origin = boundingFirstCurve.Center - direction * boundingFirstCurve.Diagonal.Length / 2;
            Point3d end = boundingFirstCurve.Center + direction * boundingFirstCurve.Diagonal.Length / 2;
            Vector3d direction2 = Vector3d.CrossProduct(direction, Vector3d.ZAxis);
            Curve baseLine = new LineCurve(origin, end);
            double[] _parameters;
            _parameters = baseLine.DivideByLength(distance * 2, true);
            List<Polyline> lst_boxes = new List<Polyline>();
            foreach (double t in _parameters)
            {
                Point3d p0 = baseLine.PointAt(t) - direction2 * boundingFirstCurve.Diagonal.Length / 2;
                Point3d p1 = baseLine.PointAt(t) + direction2 * boundingFirstCurve.Diagonal.Length / 2;
                lst_boxes.Add(GetZigZagBox(new LineCurve(p0, p1), dx, dy, distance));
            }
            List<Polyline> lst_boxer = new List<Polyline>();
            foreach (Polyline box in lst_boxes)
            {
                lst_boxer.AddRange(ClipperLib.Polyline3D.Boolean(ClipperLib.ClipType.ctIntersection, lst_polylinesSorted[0], box, Plane.WorldXY, tolerance));
            }
            List<Polyline> secondPolylines = new List<Polyline>();
            for (int i = 1; i < lst_polylinesSorted.Count; i++)
            {
                secondPolylines.Add(lst_polylinesSorted[i]);
            }
            return ClipperLib.Polyline3D.Boolean(ClipperLib.ClipType.ctDifference, lst_boxer, secondPolylines, Plane.WorldXY, tolerance);
        }
        /// <summary>
        /// Builds a flat spiral around the box centre from half the bounding-box diagonal in to
        /// half the print width, one turn per two print widths of radius, offsets it by half a
        /// print width, clips the bands to the outer boundary and subtracts the holes. E.g.
        /// diagonal 42 and width 1 give radii 21 to 0.5 and (21 − 0.5) / 2 = 10.25 turns.
        /// </summary>
        public static List<Polyline> GetSpiralsCells(List<Polyline> lst_polylinesSorted, double printWidth, double tolerance)
        {
            BoundingBox boundingFirstCurve = lst_polylinesSorted[0].BoundingBox;
            double maxDistance = boundingFirstCurve.Diagonal.Length / 2;
            double minDistance = printWidth / 2;
            double nbRotation = (maxDistance - minDistance) / (2 * printWidth);
            Curve curve = NurbsCurve.CreateSpiral(boundingFirstCurve.Center, Vector3d.ZAxis, boundingFirstCurve.Center + Vector3d.XAxis, 0, nbRotation, maxDistance, minDistance);
            Polyline spiralPolyline;
            CurveTools.ConvertCurveToPolyline(curve, tolerance, out spiralPolyline);
            ClipperLib.Polyline3D.Offset(spiralPolyline, printWidth / 2, tolerance, out List<Polyline> paths, out List<Polyline> outProfilesMitered);
            List<Polyline> innerPolylines = new List<Polyline>();
            foreach (Polyline pl in paths)
            {
                innerPolylines.AddRange(ClipperLib.Polyline3D.Boolean(ClipperLib.ClipType.ctIntersection, lst_polylinesSorted[0], pl, Plane.WorldXY, tolerance));
            }
            List<Polyline> secondPolylines = new List<Polyline>();
            for (int i = 1; i < lst_polylinesSorted.Count; i++)
            {
                secondPolylines.Add(lst_polylinesSorted[i]);
            }
            return ClipperLib.Polyline3D.Boolean(ClipperLib.ClipType.ctDifference, innerPolylines, secondPolylines, Plane.WorldXY, tolerance);
        }
        /// <summary>
        /// Builds hexagon bands from the outer contour's bounding box and intersects them with all
        /// contours at once under the even-odd rule, so areas inside holes fall outside the result.
        /// </summary>
        public static List<Polyline> GetHexagonFillingCurveClosedClipper2D(List<Polyline> lst_curvesSorted_2D_polyline, Point3d referencePoint, Vector3d direction, double size, double offset, double tolerance, double hexagonAngle)
        {
            Plane plane = Plane.WorldXY;
            direction.Unitize();
            BoundingBox boundingFirstCurve = lst_curvesSorted_2D_polyline[0].BoundingBox;
            Point3d origin = boundingFirstCurve.Center - direction * boundingFirstCurve.Diagonal.Length / 2;
            Point3d end = boundingFirstCurve.Center + direction * boundingFirstCurve.Diagonal.Length / 2;
            Vector3d direction2 = Vector3d.CrossProduct(direction, Vector3d.ZAxis);

            List<Polyline> lst_boxer = GetHexagonalFilling2DCurveClosed(lst_curvesSorted_2D_polyline[0].ToNurbsCurve(), referencePoint, direction, size, offset, hexagonAngle);

            return ClipperLib.Polyline3D.Boolean(ClipperLib.ClipType.ctIntersection, lst_boxer, lst_curvesSorted_2D_polyline, plane, tolerance, ClipperLib.PolyFillType.pftEvenOdd);
        }
        /// <summary>
        /// Builds closed bands from pairs of mirrored rows: each row is a chain of steps cycling
        /// side0, side1, side0, side2, so on side0 steps both rows run straight while on the others
        /// one moves away and then back, and the band between them widens and narrows into a chain
        /// of hexagon-like cells. The lattice is anchored at referencePoint and the bands are not
        /// clipped here.
        /// </summary>
        public static List<Polyline> GetHexagonalFilling2DCurveClosed(Curve curve2D, Point3d referencePoint, Vector3d direction, double size, double offset, double angleHexagon)
        {
            double angle = System.Math.PI / 6;
            Vector3d direction2 = Vector3d.CrossProduct(direction, Vector3d.ZAxis);
            direction2.Unitize();
            BoundingBox boundingFirstCurve = curve2D.GetBoundingBox(true);
            Point3d origin = boundingFirstCurve.Center - direction * boundingFirstCurve.Diagonal.Length / 2 - direction2 * boundingFirstCurve.Diagonal.Length / 2;
            double size2 = size * System.Math.Cos(angle);
            // With zero offset, sizeFinalHexagon equals the length along direction of one
            // four-step cycle, 2·size + 2·size·sin(angleHexagon); e.g. size 10 and angleHexagon
            // π/6 give 30.
            double sizeFinalHexagon = 2 * size * (1 + System.Math.Sin(angleHexagon));
            int ind = 0;

            // dist, the length of the slanted steps, shrinks by 2·tan 30°·offset while side0 grows
            // by tan 30°·offset, so band width is accounted for in the cell geometry.
            double dist = (size - System.Math.Tan(angle) * 2 * offset);
            // nbRotation steps of at least side0's length along direction cover four bounding-box
            // diagonals, enough to cross the box from the shifted start.
            int nbRotation = (int)(boundingFirstCurve.Diagonal.Length * 4 / (size + System.Math.Tan(angle) * 1 * offset));
            int nbRow = 2 + (int)((2d * boundingFirstCurve.Diagonal.Length) / size2);
            // nbRow is rounded up to even so every odd row closes a band with the even row before
            // it.
            if (nbRow % 2 == 1)
            {
                nbRow = nbRow + 1;
            }
            Vector3d side0 = direction * (size + System.Math.Tan(angle) * 1 * offset);
            Vector3d side1 = direction * dist * System.Math.Sin(angleHexagon) - direction2 * dist * System.Math.Cos(angle);
            Vector3d side2 = direction * dist * System.Math.Sin(angleHexagon) + direction2 * dist * System.Math.Cos(angle);

            Vector3d vecOrigin = referencePoint - origin;
            double dotAngVecOrigin = vecOrigin * direction;
            double dotAngVecOrigin2 = vecOrigin * direction2;

            // The start is shifted back from referencePoint by whole lattice steps,
            // sizeFinalHexagon along direction (an even count) and 2·size2 across, so
            // referencePoint stays on the lattice while the start lies before the box; e.g. size2
            // 8.66 and a cross offset of 30 give indTopDown = 2 + 2 = 4.
            int indRightLeft = 2 + (int)System.Math.Ceiling(dotAngVecOrigin / (sizeFinalHexagon));
            if (indRightLeft % 2 == 1)
            {
                indRightLeft = indRightLeft + 1;
            }
            int indTopDown = 2 + (int)System.Math.Ceiling(dotAngVecOrigin2 / (2 * size2));
            origin = referencePoint - direction2 * 2 * size2 * indTopDown - direction * sizeFinalHexagon * indRightLeft;
            List<Point3d> lst_points = new List<Point3d>();
            List<Point3d> lst_pointsDown = new List<Point3d>();
            List<Polyline> lst_polylinesOut = new List<Polyline>();
            for (int j = 0; j < nbRow; j++)
            {
                List<Point3d> lst_polyline = new List<Point3d>();
                Point3d first = origin + direction2 * j * size2;
                // In each pair the even row starts size2/2 − offset/2 above its base and the odd
                // row size2/2 − offset/2 below its own, so the two rows begin offset apart about a
                // shared centre line; pair centre lines are 2·size2 apart.
                if (j % 2 == 0)
                {
                    ind = 0;
                    first = first + direction2 * (size2 / 2 - offset / 2);
                }
                else
                {
                    // Odd rows start the cycle two steps later, which mirrors their slanted steps
                    // against the even row.
                    ind = 2;
                    first = first - direction2 * (size2 / 2 - offset / 2);
                }
                lst_polyline.Add(first);

                Point3d keep = first;
                for (int i = 0; i < nbRotation; i++)
                {
                    int rest = (i + ind) % 4;
                    if (rest == 0)
                    { keep = keep + side0; lst_polyline.Add(keep); }
                    else if (rest == 1)
                    { keep = keep + side1; lst_polyline.Add(keep); }
                    else if (rest == 2)
                    { keep = keep + side0; lst_polyline.Add(keep); }
                    else
                    { keep = keep + side2; lst_polyline.Add(keep); }
                }
                // An even row is held until its odd partner arrives; the band is then the even row
                // forward, the odd row reversed and the first point again to close it.
                if (j % 2 == 0) { lst_points.AddRange(lst_polyline); }
                if (j % 2 == 1) { lst_pointsDown.AddRange(lst_polyline); }
                if (j >= 1 && j % 2 == 1)
                {

                    lst_polyline.Clear();
                    lst_polyline.AddRange(lst_points);
                    lst_pointsDown.Reverse();
                    lst_polyline.AddRange(lst_pointsDown);
                    lst_polyline.Add(lst_polyline[0]);
                    lst_polylinesOut.Add(new Polyline(lst_polyline));
                    lst_points.Clear();
                    lst_pointsDown.Clear();
                }
            }
            return lst_polylinesOut;
        }
        /// <summary>
        /// Straight strips: across-lines every 2·distance along direction over the first polygon's
        /// bounding box, each widened into a rectangle of width distance, clipped to the outer
        /// boundary and differenced with the holes, so strips and gaps are equally wide.
        /// </summary>
        public static List<Polyline> GetBoxes(List<Polyline> lst_polylinesSorted_2D, Vector3d direction, double distance, double tolerance)
        {
            BoundingBox boundingFirstCurve = lst_polylinesSorted_2D[0].BoundingBox;
            Point3d origin = boundingFirstCurve.Center - direction * boundingFirstCurve.Diagonal.Length / 2;
            Point3d end = boundingFirstCurve.Center + direction * boundingFirstCurve.Diagonal.Length / 2;
            Vector3d direction2 = Vector3d.CrossProduct(direction, Vector3d.ZAxis);
            Curve baseLine = new LineCurve(origin, end);
            // DivideByLength includes the line's ends; it can return null, which the check below
            // handles by making no boxes.
            double[] _parameters = baseLine.DivideByLength(distance * 2, true);
            List<Polyline> lst_boxes = new List<Polyline>();
            if (_parameters != null && _parameters.Length > 0)
            {
                foreach (double t in _parameters)
                {
                    Point3d p0 = baseLine.PointAt(t) - direction2 * boundingFirstCurve.Diagonal.Length / 2;
                    Point3d p1 = baseLine.PointAt(t) + direction2 * boundingFirstCurve.Diagonal.Length / 2;
                    // The rectangle spans distance / 2 either side of the across-line at both of
                    // its ends.
                    Point3d p2 = p0 - direction * distance / 2;
                    Point3d p3 = p0 + direction * distance / 2;
                    Point3d p4 = p1 + direction * distance / 2;
                    Point3d p5 = p1 - direction * distance / 2;
                    lst_boxes.Add(new Polyline(new List<Point3d> { p2, p3, p4, p5, p2 }));
                }
            }
            List<Polyline> lst_boxer = new List<Polyline>();
            foreach (Polyline box in lst_boxes)
            {
                lst_boxer.AddRange(ClipperLib.Polyline3D.Boolean(ClipperLib.ClipType.ctIntersection, lst_polylinesSorted_2D[0], box, Plane.WorldXY, tolerance));
            }
            List<Polyline> secondPolylines = new List<Polyline>();
            for (int i = 1; i < lst_polylinesSorted_2D.Count; i++)
            {
                secondPolylines.Add(lst_polylinesSorted_2D[i]);
            }
            return ClipperLib.Polyline3D.Boolean(ClipperLib.ClipType.ctDifference, lst_boxer, secondPolylines, Plane.WorldXY, tolerance);
        }
        /// <summary>
        /// Hatch lines every distance along direction are split where they cross the first
        /// polyline, and only pieces whose midpoint lies inside it (IsInside &gt; 0) are kept; only
        /// the first polyline of the list is used.
        /// </summary>
        public static List<Curve> GetHatch(List<Polyline> lst_polylinesSorted, Vector3d direction, double distance, double tolerance)
        {
            BoundingBox boundingFirstCurve = lst_polylinesSorted[0].BoundingBox;
            Point3d origin = boundingFirstCurve.Center - direction * boundingFirstCurve.Diagonal.Length / 2;
            Point3d end = boundingFirstCurve.Center + direction * boundingFirstCurve.Diagonal.Length / 2;
            Vector3d direction2 = Vector3d.CrossProduct(direction, Vector3d.ZAxis);
            Curve baseLine = new LineCurve(origin, end);
            double[] _parameters;
            _parameters = baseLine.DivideByLength(distance, true);
            List<PolylineCurve> lst_boxes = new List<PolylineCurve>();
            foreach (double t in _parameters)
            {
                Point3d p0 = baseLine.PointAt(t) - direction2 * boundingFirstCurve.Diagonal.Length / 2;
                Point3d p1 = baseLine.PointAt(t) + direction2 * boundingFirstCurve.Diagonal.Length / 2;
                lst_boxes.Add(new PolylineCurve(new List<Point3d> { p0, p1 }));
            }
            Curve closedCurve = lst_polylinesSorted[0].ToNurbsCurve();
            List<Curve> lst_boxer = new List<Curve>();
            foreach (Curve box in lst_boxes)
            {
                CurveIntersections intersections = Intersection.CurveCurve(closedCurve, box, tolerance, tolerance);
                List<double> lstIntersection = new List<double>();
                foreach (IntersectionEvent ev in intersections)
                {
                    lstIntersection.Add(ev.ParameterB);
                }
                Curve[] cvs = box.Split(lstIntersection);
                foreach (Curve cv in cvs)
                {
                    if (ClipperLib.Polyline3D.IsInside(lst_polylinesSorted[0], cv.PointAtNormalizedLength(0.5), Plane.WorldXY, tolerance) > 0)
                    {
                        lst_boxer.Add(cv);
                    }
                }
            }
            return lst_boxer;
        }
        /// <summary>
        /// Returns the unclipped hatch lines across the curve's bounding box, every distance along
        /// direction.
        /// </summary>
        public static List<Curve> GetHatchTest(Curve closedCurve, Vector3d direction, double distance)
        {
            BoundingBox boundingFirstCurve = closedCurve.GetBoundingBox(false);
            Point3d origin = boundingFirstCurve.Center - direction * boundingFirstCurve.Diagonal.Length / 2;
            Point3d end = boundingFirstCurve.Center + direction * boundingFirstCurve.Diagonal.Length / 2;
            Vector3d direction2 = Vector3d.CrossProduct(direction, Vector3d.ZAxis);
            Curve baseLine = new LineCurve(origin, end);
            double[] _parameters;
            _parameters = baseLine.DivideByLength(distance, true);
            List<Curve> lst_boxes = new List<Curve>();
            foreach (double t in _parameters)
            {
                Point3d p0 = baseLine.PointAt(t) - direction2 * boundingFirstCurve.Diagonal.Length / 2;
                Point3d p1 = baseLine.PointAt(t) + direction2 * boundingFirstCurve.Diagonal.Length / 2;
                lst_boxes.Add(new LineCurve(p0, p1));
            }

            return lst_boxes;
        }
        /// <summary>
        /// Returns only the polygon groups and their planes from
        /// SortClosedPlanarCurves3DToPolylines.
        /// </summary>
        public static Tuple<List<List<Polyline>>, List<Plane>> SortCurvesToPolyline3D(List<Curve> arg_lst_curves3D, double arg_tolerance, double arg_angle_tolerance)
        {
            SortClosedPlanarCurves3DToPolylines(arg_lst_curves3D, arg_tolerance, arg_angle_tolerance,
                out List<List<Curve>> out_lst_lst_curves,
                out List<List<Polyline>> out_lst_lst_polygons,
                out List<Plane> out_lst_planes);
            return new Tuple<List<List<Polyline>>, List<Plane>>
            (out_lst_lst_polygons, out_lst_planes);
        }
        /// <summary>
        /// Returns all three outputs of SortClosedPlanarCurves3DToPolylines.
        /// </summary>
        public static Tuple<List<List<Curve>>, List<List<Polyline>>, List<Plane>> SortCurves3D_2(List<Curve> arg_lst_curves3D, double arg_tolerance, double arg_angle_tolerance)
        {
            SortClosedPlanarCurves3DToPolylines(arg_lst_curves3D, arg_tolerance, arg_angle_tolerance,
                out List<List<Curve>> out_lst_lst_curves,
                out List<List<Polyline>> out_lst_lst_polygons,
                out List<Plane> out_lst_planes);
            return new Tuple<List<List<Curve>>, List<List<Polyline>>, List<Plane>>
            (out_lst_lst_curves, out_lst_lst_polygons, out_lst_planes);
        }
        /// <summary>
        /// Keeps valid closed curves, groups them by plane with CurveTools.GroupCurvesByPlane and
        /// flattens the per-group results of CurveTools.SortCurves3dOnPlane, using each group's
        /// first plane.
        /// </summary>
        public static Tuple<List<List<Curve>>, List<List<Plane>>> SortCurves3D(List<Curve> arg_lst_curves3D, double arg_tolerance, double arg_angle_tolerance)
        {
            List<Curve> lst_curvesIn = new List<Curve>();
            foreach (Curve curveIn in arg_lst_curves3D)
            {
                if (curveIn != null && curveIn.IsValid && curveIn.IsClosed == true)
                {
                    lst_curvesIn.Add(curveIn);
                }
            }
            Tuple<List<List<Curve>>, List<List<Plane>>> tuplePlanar = CurveTools.GroupCurvesByPlane(lst_curvesIn, arg_tolerance, arg_angle_tolerance);

            List<List<Curve>> lst_lst_curves = new List<List<Curve>>();
            List<List<Plane>> lst_planes = new List<List<Plane>>();

            for (int i = 0; i < tuplePlanar.Item1.Count; i++)
            {
                Tuple<List<List<Curve>>, List<List<Plane>>> tupleCurves = CurveTools.SortCurves3dOnPlane(tuplePlanar.Item1[i], tuplePlanar.Item2[i][0], arg_tolerance);
                foreach (List<Curve> lstOut_curves in tupleCurves.Item1)
                {
                    lst_lst_curves.Add(lstOut_curves);
                }
                foreach (List<Plane> lstOut_Planes in tupleCurves.Item2)
                {
                    lst_planes.Add(lstOut_Planes);
                }
            }
            return new Tuple<List<List<Curve>>, List<List<Plane>>>
            (lst_lst_curves, lst_planes);
        }
        /// <summary>
        /// Groups valid closed curves by plane, converts them to polylines and nests the polylines
        /// into boundary-with-holes groups in that plane. Each group yields its polygons, its plane
        /// and the original curves matched to the polygons, oriented counter-clockwise for the
        /// boundary and clockwise for holes.
        /// </summary>
        public static void SortClosedPlanarCurves3DToPolylines(List<Curve> arg_lst_curves3D, double arg_tolerance, double arg_angle_tolerance,
            out List<List<Curve>> out_lst_lst_sortedCurves,
            out List<List<Polyline>> out_lst_lst_sortedPolygons,
            out List<Plane> out_lst_planes)
        {
            List<Curve> lst_curvesIn = new List<Curve>();
            foreach (Curve curveIn in arg_lst_curves3D)
            {
                if (curveIn != null && curveIn.IsValid && curveIn.IsClosed == true)
                {
                    lst_curvesIn.Add(curveIn);
                }
            }
            // Item2[i][0], the first plane of each group, serves as the plane for every curve of
            // that group.
            Tuple<List<List<Curve>>, List<List<Plane>>> tuplePlanar = CurveTools.GroupCurvesByPlane(lst_curvesIn, arg_tolerance, arg_angle_tolerance);
            out_lst_lst_sortedPolygons = new List<List<Polyline>>();
            out_lst_lst_sortedCurves = new List<List<Curve>>();
            out_lst_planes = new List<Plane>();
            for (int i = 0; i < tuplePlanar.Item1.Count; i++)
            {
                List<Curve> lst_curvesParallele = tuplePlanar.Item1[i];
                List<Polyline> lst_polyline = new List<Polyline>();
                foreach (Curve cv in lst_curvesParallele)
                {
                    Polyline polyline = null;
                    CurveTools.ConvertCurveToPolyline(cv, arg_tolerance, out polyline);
                    lst_polyline.Add(polyline);
                }
                // One plane group can yield several nested groups; each is output with the same
                // plane, keeping out_lst_planes index-aligned with the polygon groups.
                List<List<Polyline>> lst_lst_poly = SortPolygons3D(lst_polyline, tuplePlanar.Item2[i][0]);
                foreach (List<Polyline> polylines in lst_lst_poly)
                {
                    out_lst_lst_sortedPolygons.Add(polylines);
                    out_lst_planes.Add(tuplePlanar.Item2[i][0]);
                    List<Curve> lst_curves = new List<Curve>();
                    foreach (Polyline polyline in polylines)
                    {
                        // A curve is matched to the polygon when its start point lies within 3
                        // tolerances of it; the first such curve in the plane group wins.
                        int index = -1;
                        for (int j = 0; j < tuplePlanar.Item1[i].Count; j++)
                        {
                            Point3d point = tuplePlanar.Item1[i][j].PointAtStart;
                            Point3d cp = polyline.ClosestPoint(point);
                            if (cp.DistanceTo(point) < arg_tolerance * 3)
                            {
                                index = j;
                                break;
                            }
                        }
                        if (index >= 0)
                        {
                            // A polygon group's first entry is its boundary, so the matched curve
                            // is reversed to counter-clockwise there and to clockwise for every
                            // later entry; Reverse changes the caller's curve objects.
                            if (tuplePlanar.Item1[i][index].ClosedCurveOrientation(tuplePlanar.Item2[i][0]) == CurveOrientation.Clockwise)
                            {
                                if (lst_curves.Count == 0)
                                {
                                    tuplePlanar.Item1[i][index].Reverse();
                                }
                            }
                            else
                            {
                                if (lst_curves.Count > 0)
                                {
                                    tuplePlanar.Item1[i][index].Reverse();
                                }
                            }
                        }
                        // Unmatched polygons get a null entry, which keeps lst_curves
                        // index-aligned with the polygons.
                        lst_curves.Add(index >= 0 ? tuplePlanar.Item1[i][index] : null);
                    }
                    out_lst_lst_sortedCurves.Add(lst_curves);
                }
            }
        }
        /// <summary>
        /// Top-level fill: sorts the closed curves into planar boundary-with-holes groups, rotates
        /// each group's plane by the angle of an open curve lying on it, picks a reference point
        /// from guideCurve, runs GetBoxes per group and joins the MakeBridgesCurvesPoint output
        /// with the cut offsets. Results go into per-group array slots, so the parallel and
        /// sequential paths produce the same order.
        /// </summary>
        public static void ContinuousFill(List<Curve> lst_curves, Curve guideCurve, double tolerance, double arg_angle_tolerance, double offsetDistance, double bridgeWidth, double searchDistance, double cleanFactor, bool clean, double dx, double dy, int type, bool outsideCurve, bool parallel, double sizeFill, double angleHexagon,
            out DataTree<Polyline> CurvesSorted, out DataTree<Plane> Planes, out DataTree<Polyline> patterns, out DataTree<Polyline> patternsCutted, out DataTree<Polyline> bridges, out DataTree<Polyline> countinuousPatttern)
        {
            SortClosedPlanarCurves3DToPolylines(lst_curves, tolerance, arg_angle_tolerance,
                out _,
                out List<List<Polyline>> lst_lst_sortedPolygons,
                out List<Plane> lst_planes);

            // keep all open curve to find angle of rotation for each planar group
            List<Curve> lst_openCurves = new List<Curve>();
            foreach (Curve cv in lst_curves)
            {
                if (cv != null && cv.IsValid && !cv.IsClosed)
                {
                    lst_openCurves.Add(cv);
                }
            }

            // One angle per planar group, index-aligned with lst_planes, 0 when no open curve lies
            // on the plane.
            List<double> lst_angles = FindAngleOfRotation(lst_planes, lst_openCurves, tolerance);

            List<Polyline>[] tab_lst_hatches = new List<Polyline>[lst_lst_sortedPolygons.Count];
            List<Polyline>[] tab_lst_bridges = new List<Polyline>[lst_lst_sortedPolygons.Count];
            List<Polyline>[] tab_lst_hatchesOpened = new List<Polyline>[lst_lst_sortedPolygons.Count];
            List<Polyline>[] tab_lst_joined = new List<Polyline>[lst_lst_sortedPolygons.Count];

            if (parallel)
            {
                // Each iteration writes only its own index of the four arrays.
                System.Threading.Tasks.Parallel.For(0, lst_lst_sortedPolygons.Count, (index) =>
                {
                    List<Polyline> lst_polylines3D = lst_lst_sortedPolygons[index];
                    Plane plane = lst_planes[index];
                    // Plane is a struct, so rotating this copy leaves lst_planes unchanged, and
                    // the Planes output holds the unrotated planes.
                    plane.Rotate(lst_angles[index], plane.ZAxis);
                    Point3d refPoint3D = plane.Origin;
                    // With a guide curve, its first crossing with the plane, pulled onto the
                    // plane, anchors the pattern; with no crossing, the guide end nearer the
                    // plane, projected onto it, is used, and an overlap event keeps the plane
                    // origin.
                    if (guideCurve != null && guideCurve.IsValid)
                    {
                        CurveIntersections intersection = Intersection.CurvePlane(guideCurve, plane, tolerance);
                        if (intersection != null && intersection.Count > 0)
                        {
                            if (intersection[0].IsPoint)
                            {
                                refPoint3D = intersection[0].PointA;
                                refPoint3D = plane.ClosestPoint(refPoint3D);
                            }
                        }
                        else
                        {
                            Point3d end = plane.ClosestPoint(guideCurve.PointAtEnd);
                            Point3d start = plane.ClosestPoint(guideCurve.PointAtStart);
                            // Each end's projection is compared by its distance to the original
                            // end, i.e. the end's distance to the plane.
                            if (start.DistanceTo(guideCurve.PointAtStart) < end.DistanceTo(guideCurve.PointAtEnd))
                            {
                                refPoint3D = plane.ClosestPoint(start);
                            }
                            else
                            {
                                refPoint3D = plane.ClosestPoint(end);
                            }
                        }
                    }
                    Tuple<List<Polyline>, List<Polyline>, List<Polyline>> lst_boxesTuple = GetBoxes(lst_polylines3D, plane, refPoint3D, offsetDistance, bridgeWidth, searchDistance, tolerance, cleanFactor, clean, type, dx, dy, outsideCurve, sizeFill, angleHexagon);
                    tab_lst_hatches[index] = lst_boxesTuple.Item1;
                    tab_lst_bridges[index] = lst_boxesTuple.Item2;
                    tab_lst_hatchesOpened[index] = lst_boxesTuple.Item3;
                    List<Polyline> lst_joined = new List<Polyline>();
                    lst_joined.AddRange(lst_boxesTuple.Item2);
                    lst_joined.AddRange(lst_boxesTuple.Item3);
                    // The bridged curves and the cut offsets are joined into as few polylines as
                    // possible.
                    tab_lst_joined[index] = JoinAllPolylinesToPolylines(lst_joined, tolerance);
                });
            }
            else
            {
                for (int i = 0; i < lst_lst_sortedPolygons.Count; i++)
                {
                    List<Polyline> lst_polylines3D = lst_lst_sortedPolygons[i];
                    Plane plane = lst_planes[i];
                    plane.Rotate(lst_angles[i], plane.ZAxis);
                    Point3d refPoint3D = plane.Origin;
                    if (guideCurve != null && guideCurve.IsValid)
                    {
                        // This sequential branch chooses differently: a point crossing is used as
                        // it is, an overlap event falls back to the guide end nearer the plane,
                        // and with no crossing the plane origin remains.
                        CurveIntersections intersection = Intersection.CurvePlane(guideCurve, plane, tolerance);
                        if (intersection != null && intersection.Count > 0)
                        {
                            if (intersection[0].IsPoint)
                            {
                                refPoint3D = intersection[0].PointA;
                            }
                            else
                            {
                                Point3d end = plane.ClosestPoint(guideCurve.PointAtEnd);
                                Point3d start = plane.ClosestPoint(guideCurve.PointAtStart);
                                if (start.DistanceTo(guideCurve.PointAtStart) < end.DistanceTo(guideCurve.PointAtEnd))
                                {
                                    refPoint3D = start;
                                }
                                else
                                {
                                    refPoint3D = end;
                                }
                            }
                        }
                    }
                    Tuple<List<Polyline>, List<Polyline>, List<Polyline>> lst_boxesTuple = GetBoxes(lst_polylines3D, plane, refPoint3D, offsetDistance, bridgeWidth, searchDistance, tolerance, cleanFactor, clean, type, dx, dy, outsideCurve, sizeFill, angleHexagon);
                    tab_lst_hatches[i] = lst_boxesTuple.Item1;
                    tab_lst_bridges[i] = lst_boxesTuple.Item2;
                    tab_lst_hatchesOpened[i] = lst_boxesTuple.Item3;
                    List<Polyline> lst_joined = new List<Polyline>();
                    lst_joined.AddRange(lst_boxesTuple.Item2);
                    lst_joined.AddRange(lst_boxesTuple.Item3);
                    tab_lst_joined[i] = JoinAllPolylinesToPolylines(lst_joined, tolerance);
                }
            }
            // Data trees are built from the sorted polygon groups and the unrotated planes, one
            // branch per group.
            CurvesSorted = Tools.ListOfListsToDataTree(lst_lst_sortedPolygons);
            Planes = Tools.ListToDataTree(lst_planes);

            patterns = SingletonLicence.Instance.ApplyLicenceToDataTreeOfPolylines(Tools.TabOfListToDataTree(tab_lst_hatches), 1);
            bridges = SingletonLicence.Instance.ApplyLicenceToDataTreeOfPolylines(Tools.TabOfListToDataTree(tab_lst_bridges), 1);
            patternsCutted = SingletonLicence.Instance.ApplyLicenceToDataTreeOfPolylines(Tools.TabOfListToDataTree(tab_lst_hatchesOpened), 1);
            countinuousPatttern = SingletonLicence.Instance.ApplyLicenceToDataTreeOfPolylines(Tools.TabOfListToDataTree(tab_lst_joined), 1);
        }
        #endregion
    }
}
