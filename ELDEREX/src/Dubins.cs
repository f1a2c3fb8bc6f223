using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;


namespace ELDEREX
{
    /// <summary>
    /// Builds Dubins-style paths (arc, straight tangent segment, arc) between oriented points, with
    /// every arc at a fixed radius per end.
    /// </summary>
    public static class Dubins
    {
        /// <summary>
        /// Returns the legs joined into as few curves as possible. When isClosed is true this
        /// appends a point to the caller's list, so the list grows by one across calls.
        /// </summary>
        public static List<Curve> DubinsFromPoints(List<Point3d> points, double radius, bool isClosed, Vector3d lastDirectionIfOpen, double tolerance)
        {
            List<Vector3d> directions = new List<Vector3d>();

            if (isClosed)
            {
                if (points[0].DistanceTo(points[points.Count - 1]) > tolerance)
                {
                    // Closing the loop adds the first point as an explicit final target, unless
                    // the ends already lie within tolerance of each other.
                    points.Add(points[0]);
                }
            }

            // Each leg's departure heading is its own chord direction. Two identical consecutive
            // points give a zero vector, which Unitize cannot fix, and DubinsCSC then rejects that
            // leg.
            for (int i = 0; i < points.Count - 1; i++)
            {
                Vector3d direction = points[i + 1] - points[i];
                direction.Unitize();
                directions.Add(direction);
            }

            if (isClosed)
            {
                // In a closed path the arrival heading at the repeated first point matches the
                // first leg's departure, so the loop meets itself without a kink.
                directions.Add(directions[0]);
            }
            else
            {
                // In an open path nothing follows the last point, so its arrival heading must be
                // supplied. directions now has exactly one entry per point.
                directions.Add(lastDirectionIfOpen);
            }

            List<Curve> dubCurves = new List<Curve>();
            for (int i = 0; i < points.Count - 1; i++)
            {
                // Leg i leaves along its own chord and arrives along the next leg's chord.
                // Consecutive legs therefore share a tangent at every interior point.
                Curve leg = Dubins.DubinsShortestCSC(points[i], directions[i], radius, points[i + 1], directions[i + 1], radius);
                if (leg != null)
                    dubCurves.Add(leg);
            }

            // The legs share endpoints, so joining merges consecutive legs into continuous curves.
            return Curve.JoinCurves(dubCurves).ToList();
        }

        /// <summary>
        /// Returns the shortest valid candidate of the four, or null when none could be built.
        /// </summary>
        public static Curve DubinsShortestCSC(
            Point3d p1,
            Vector3d v1,
            double r1,
            Point3d p2,
            Vector3d v2,
            double r2)
        {
            // Find shortest path to get from point p1 with direction v1 to point p2 with direction v2. This is called a "Dubin's Path."
            // Dubin's paths consist of 2 arcs connected by a straight line segment (has a length of 0 in one class of solutions). Mathematically Dubin proved that all shortest
            // paths from a point with a position and direction to another point with a position and direction can be described by one of 4 paths categories: LSL, LSR, RSR, or RSL. This function
            // returns the path with the shortest length with type being LSL, LSR, RSR, or RSL.
            Curve LR;
            Curve RL;
            Curve RR;
            Curve LL;
            DubinsCSC(p1, v1, r1, p2, v2, r2, out LR, out RL, out RR, out LL);

            // If one of the subpaths is null that means the calculation failed. In that case we still compare the other routes
            // but skip the null ones in the length comparison.
            //
            Curve minPath = null;
            // Starting from MaxValue lets the first valid candidate win. Because each comparison
            // is strict, a later candidate of equal length does not replace an earlier one.
            double minLength = Double.MaxValue;
            if (LR != null && LR.IsValid && LR.GetLength() < minLength)
            {
                minLength = LR.GetLength();
                minPath = LR;
            }
            if (RL != null && RL.IsValid && RL.GetLength() < minLength)
            {
                minLength = RL.GetLength();
                minPath = RL;
            }
            if (RR != null && RR.IsValid && RR.GetLength() < minLength)
            {
                minLength = RR.GetLength();
                minPath = RR;
            }
            if (LL != null && LL.IsValid && LL.GetLength() < minLength)
            {
                minPath = LL;
            }

            return minPath;
        }

        // Calcuates dubin's curves LSR, RSL, RSR, LSL between two oriented point. returns output as an out parameter for each of the 4 path types. Path types without a feasible solution are returned as null.
        public static bool DubinsCSC(
            Point3d p1,
            Vector3d v1,
            double r1,
            Point3d p2,
            Vector3d v2,
            double r2,
            out Curve LR,
            out Curve RL,
            out Curve RR,
            out Curve LL)
        {
            // Calculates all Dubin's CSC (circle-straight line-circle) paths between a starting point and a target point. All calculated paths will return.
            // null if there is no feasible solution.

            // Mathematically Dubin's proved that the shortest path from one point p1 with a known direction v1 to arrive at another point p2 with known
            // direction v2 can be calculated exhaustively as one of 4 coarse path types: LSL - left circle, straight line, left circle; LSR; RSL; RSR.

            // Path cases:

            // LR - left arc, then tangent straight line segment, then right arc
            // RL - right arc, then tangent straight line segment, then left arc
            // RR - right arc, then straight line segment, then right arc
            // LL - left arc, then straight line segment, then left arc
            //
            Point3d r_p1 = p1;
            Vector3d r_v1 = v1;
            Point3d r_p2 = p2;
            Vector3d r_v2 = v2;

            bool success = false;

            LR = null;
            RL = null;
            RR = null;
            LL = null;

            // Unset points, zero or invalid headings, and zero radii skip all geometry, so all
            // four outputs stay null.
            if (r_p1 != Point3d.Unset &&
                r_p2 != Point3d.Unset &&
                r_v1.IsValid && !r_v1.IsZero &&
                r_v2.IsValid && !r_v2.IsZero &&
                Math.Abs(r1) > 0.0 &&
                Math.Abs(r2) > 0.0)
            {
                // Step 1: Build an alignment plane through the midpoint of both points.


                Point3d temp = (r_p1 + r_p2)/2;

                Vector3d planeX = r_v1 + r_v2;
                Vector3d p1ToP2 = r_p1 - r_p2;

                // For coincident points the chord is empty. The summed heading stands in for it so
                // the plane axes can still be built.
                if (p1ToP2.Length <= double.Epsilon)
                {
                    p1ToP2 = r_v1 + r_v2;
                }

                Vector3d planeY = Vector3d.CrossProduct(p1ToP2, planeX);

                // Opposite headings sum to zero, and a chord parallel to the summed heading gives
                // a zero cross product. In either case the heading difference becomes the second
                // axis.
                if (!planeX.Unitize() || planeY.IsTiny())
                {
                    planeX = r_v1 - r_v2;
                    planeX.Unitize();
                }

                // The plane contains the chord and the heading axis, so both points lie in it and
                // the 2D solution joins them exactly.
                Plane alignmentPlane = new Plane(temp, p1ToP2, planeX);
                Transform planarProjection = Transform.PlanarProjection(alignmentPlane);

                //Project direction vectors onto alignment plane

                r_v1.Transform(planarProjection);
                r_v2.Transform(planarProjection);


                Transform convertToWorldXY = Transform.PlaneToPlane(alignmentPlane, Plane.WorldXY);
                Transform convertBackToOriginalPlane = Transform.PlaneToPlane(Plane.WorldXY, alignmentPlane);

                //Apply transform to all points and direction vectors
                Point3d xyP1 = r_p1;
                Vector3d xyV1 = r_v1;
                Point3d xyP2 = r_p2;
                Vector3d xyV2 = r_v2;

                // For vectors only the rotation of the plane change applies and the translation is
                // ignored, so headings keep their length and relative angle.
                xyP1.Transform(convertToWorldXY);
                xyV1.Transform(convertToWorldXY);
                xyP2.Transform(convertToWorldXY);
                xyV2.Transform(convertToWorldXY);

                // Convert to new XY space (because solution is exhaustive we can project the solution onto a new plane without violating the conditions of the solution).

                // Step 2: Calculate all Dubins CSC paths
                LR = DubinsCSC_LR_XY(xyP1, xyV1, r1, xyP2, xyV2, r2);
                RL = DubinsCSC_RL_XY(xyP1, xyV1, r1, xyP2, xyV2, r2);
                RR = DubinsCSC_RR_XY(xyP1, xyV1, r1, xyP2, xyV2, r2);
                LL = DubinsCSC_LL_XY(xyP1, xyV1, r1, xyP2, xyV2, r2);

                // Convert curves and position back to original plane to be returned
                if (LR != null && LR.IsValid)
                    LR.Transform(convertBackToOriginalPlane);

                if (RL != null && RL.IsValid)
                    RL.Transform(convertBackToOriginalPlane);

                if (RR != null && RR.IsValid)
                    RR.Transform(convertBackToOriginalPlane);

                if (LL != null && LL.IsValid)
                    LL.Transform(convertBackToOriginalPlane);
            }

            return success;
        }

        // Calcuate dubins curve using LSR path between two oriented points. Expects input in planar XY shape and retuns output XY. For a more convenient general case interface use the DubinsCSC function instead.
        // LSR = Left arc, straight line segment, right arc.
        public static Curve DubinsCSC_LR_XY(
            Point3d p1,
            Vector3d v1,
            double r1,
            Point3d p2,
            Vector3d v2,
            double r2)
        {
            //
            Circle leftCircle1 = LeftCircleXY(p1, v1, r1);
            Circle rightCircle2 = RightCircleXY(p2, v2, r2);

            // The curve is only valid if a straight-line segment can be drawn between the two circles.
            bool successP = (leftCircle1.Center.DistanceTo(rightCircle2.Center) > (r1 + r2));

            // If the curve isn't valid stop here
            if (!successP)
            {
                return null;
            }

            // We are searching for a straight-line segment that touches the left circle and the right circle such that its normal vector is tangent to the
            // normal vector of both circles. To do this we first calculate a tangent
            Line tanOpp = CircleTools.GetInteriorFirstLine(leftCircle1, rightCircle2);
            Point3d tLeftP1Opp = tanOpp.From;
            Point3d tRightP2Opp = tanOpp.To;


            // The arc starts at p1 tangent to v1 and ends at the tangent point, so the vehicle
            // leaves along its given heading.
            Arc arcIn = new Arc(p1, v1, tLeftP1Opp);
            // The closing arc starts tangent to the straight segment, so the joint between the
            // line and the arc has no corner.
            Arc arcOut = new Arc(tRightP2Opp, tanOpp.Direction, p2);
            PolyCurve result = new PolyCurve();
            result.Append(arcIn);
            result.Append(tanOpp);
            result.Append(arcOut);
            return result;
        }

        // Calcuate dubins curve using RSL path between two oriented points. Expects input in planar XY shape and retuns output XY. For a more convenient general case interface use the DubinsCSC function instead.
        // RSL = Right arc, straight line segment, left arc.
        public static Curve DubinsCSC_RL_XY(
            Point3d p1,
            Vector3d v1,
            double r1,
            Point3d p2,
            Vector3d v2,
            double r2)
        {
            Circle rightCircle1 = RightCircleXY(p1, v1, r1);
            Circle leftCircle2 = LeftCircleXY(p2, v2, r2);

            // The path is only valid if the circles are far enough apart that a straight-line segment can be drawn between them.
            bool successP = (rightCircle1.Center.DistanceTo(leftCircle2.Center) > (r1 + r2));

            if (!successP)
            {
                return null;
            }

            //Do the operation

            // We are searching for a straight-line segment that touches the left circle and the right circle such that its normal vector is tangent to the
            // normal vector of both circles. To do this we first calculate a tangent
            Line tanOpp = CircleTools.GetInteriorSecondLine(rightCircle1, leftCircle2);
            Point3d tLeftP1Opp = tanOpp.From;
            Point3d tRightP2Opp = tanOpp.To;


            Arc arcIn = new Arc(p1, v1, tLeftP1Opp);
            Arc arcOut = new Arc(tRightP2Opp, tanOpp.Direction, p2);
            PolyCurve result = new PolyCurve();
            result.Append(arcIn);
            result.Append(tanOpp);
            result.Append(arcOut);
            return result;
        }

        // Calcuate dubins curve using RSR path between two oriented points. Expects input in planar XY shape and retuns output XY. For a more convenient general case interface use the DubinsCSC function instead.
        // RSR = Right arc, straight line segment, right arc.
        // Direction: The direction here is always oriented such that it runs along the curve in order to connect the first input to the last input.
        //If r1 and r2 are different in magnitude then the output arc will be traveled at 2 different speeds.
        public static Curve DubinsCSC_RR_XY(
            Point3d p1,
            Vector3d v1,
            double r1,
            Point3d p2,
            Vector3d v2,
            double r2)
        {
            Circle rightCircle1 = RightCircleXY(p1, v1, r1);
            Circle rightCircle2 = RightCircleXY(p2, v2, r2);

            // Smaller and larger of the two radii.
            double minRad = Math.Min(rightCircle1.Radius, rightCircle2.Radius);
            double maxRad = Math.Max(rightCircle1.Radius, rightCircle2.Radius);

            // The path is only valid if the smaller circle is not strictly contained inside the larger one.
            bool successP = (rightCircle1.Center.DistanceTo(rightCircle2.Center) + minRad >= maxRad);

            if (!successP)
            {
                return null;
            }

            // We are searching for a straight-line segment that touches the left circle and the right circle such that its normal vector is tangent to the
            // normal vector of both circles. To do this we first calculate a tangent
            Line tanOpp = CircleTools.GetExteriorSecondLine(rightCircle1, rightCircle2);

            Point3d tRightP1Opp = tanOpp.From;
            Point3d tRightP2Opp = tanOpp.To;


            Arc arcIn = new Arc(p1, v1, tRightP1Opp);
            Arc arcOut = new Arc(tRightP2Opp, tanOpp.Direction, p2);
            PolyCurve result = new PolyCurve();
            result.Append(arcIn);
            result.Append(tanOpp);
            result.Append(arcOut);
            return result;
        }

        // Calcuate dubins curve using LSL path between two oriented points. Expects input in planar XY shape and retuns output XY. For a more convenient general case interface use the DubinsCSC function instead.
        // LSL = Left arc, straight line segment, left arc.
        // Direction: The direction here is always oriented such that it runs along the curve in order to connect the first input to the last input.
        //If r1 and r2 are different in magnitude then the output arc will be traveled at 2 different speeds.
        public static Curve DubinsCSC_LL_XY(
            Point3d p1,
            Vector3d v1,
            double r1,
            Point3d p2,
            Vector3d v2,
            double r2)
        {
            Circle leftCircle1 = LeftCircleXY(p1, v1, r1);
            Circle leftCircle2 = LeftCircleXY(p2, v2, r2);

            // Smaller and larger of the two radii.
            double minRad = Math.Min(leftCircle1.Radius, leftCircle2.Radius);
            double maxRad = Math.Max(leftCircle1.Radius, leftCircle2.Radius);

            // The path is only valid if the smaller circle is not strictly contained inside the larger one.
            bool successP = (leftCircle1.Center.DistanceTo(leftCircle2.Center) + minRad >= maxRad);

            if (!successP)
            {
                return null;
            }

            // We are searching for a straight-line segment that touches the left circle and the right circle such that its normal vector is tangent to the
            // normal vector of both circles. To do this we first calculate a tangent
            Line tanOpp = CircleTools.GetExteriorFirstLine(leftCircle1, leftCircle2);
            Point3d tLeftP1Opp = tanOpp.From;
            Point3d tLeftP2Opp = tanOpp.To;


            Arc arcIn = new Arc(p1, v1, tLeftP1Opp);
            Arc arcOut = new Arc(tLeftP2Opp, tanOpp.Direction, p2);
            PolyCurve result = new PolyCurve();
            result.Append(arcIn);
            result.Append(tanOpp);
            result.Append(arcOut);
            return result;
        }

        // Calculates the circle on the right side of a directed point with an up direction that is on the XY plane.
        // p: position of the directed point
        // v: direction of the directed point
        // radius: radius and by extension speed to travel this circle at.
        public static Circle RightCircleXY(Point3d p, Vector3d v, double radius)
        {
            // Make a vector that is +90 degrees in the XY plane (right side of point) from a vertical (Z) direction.
            Vector3d vertDir = Vector3d.CrossProduct(v, Vector3d.ZAxis);
            vertDir.Unitize();
            // The centre sits one radius to the right, so the circle passes through p and is
            // tangent to v there.
            return new Circle(Plane.WorldXY, p + (vertDir * radius), radius);
        }

        // Calculates the circle on the left side of a directed point with an up direction that is on the XY plane.
        // p: position of the directed point
        // v: direction of the directed point
        // radius: radius and by extension speed to travel this circle at.
        public static Circle LeftCircleXY(Point3d p, Vector3d v, double radius)
        {
            // Make a vector that is +90 degrees in the XY plane (right side of point) from a vertical (Z) direction.
            Vector3d vertDir = Vector3d.CrossProduct(v, Vector3d.ZAxis);
            vertDir.Unitize();
            // Subtracting the same right-hand offset puts the centre one radius to the left of p.
            return new Circle(Plane.WorldXY, p - (vertDir * radius), radius);
        }
    }
}
