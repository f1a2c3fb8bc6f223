namespace ELDEREX
{
    using System.Collections.Generic;
    using System.Linq;
    using Rhino;
    using Rhino.Geometry;
    using Clipper2Lib;
    using System;

    /// <summary>
    /// This class is used to create a pattern in a polygon (with an infinity numbers of sides).
    /// </summary>
    public static class PatternInPolygons
    {
        /// <summary>
        /// The main function.
        /// Returns (Output1, Output2):
        /// Output1 = the contour of the pattern
        /// Output2 = the same witch some thickness (as booleans 2D)
        /// </summary>
        /// <param name="trianglePloygon">The polygon as a polyline</param>
        /// <param name="nRecursions">The number of recursions</param>
        /// <param name="power">Power in the division of fraction along the polygon</param>
        /// <param name="fraction">The bigger the fraction is, the more the pattern is spread</param>
        /// <param name="reduceFraction">If true, the fraction will be reduced at each recursion</param>
        /// <returns>Return a pair of list of curves (Output 1, Output 2)</returns>
        public static (List<Curve> Output1, List<Curve> Output2) SpiralingLineInPolygon(Polyline trianglePloygon, int nRecursions, double fraction, double power, bool reduceFraction,
            double mainPolygonOffset, double branchWidth, double toleranceClipper)
        {
            // The plane comes from the input polygon, while the spiral is built from the offset
            // copy.
            var plane = trianglePloygon.GetOrientedPlaneFromClosedPolyline();
            var Output1 = PatternInPolygons.SpiralingLineInPolygon(
                CurveTools.OffsetLoosePolygonPerCorner(trianglePloygon, mainPolygonOffset, toleranceClipper / 100),
                nRecursions: nRecursions, power: power, fraction: fraction, reduceFraction: reduceFraction);


            // Half the branch width per side gives a stroke of branchWidth in total.
            var Output2 = Clipper2Rhino.OffsetToCurves(Output1.ConvertCurvesToPolyline(toleranceClipper), plane,
                offset: Math.Abs(branchWidth / 2), tolerance: toleranceClipper, closedFilletType: JoinType.Round, openFilletType: EndType.Round);

            return (Output1, Output2);
        }


        /// <summary>
        /// Internal function.
        /// Creates n copy of the polygon that will be shifted by a fraction.
        /// Then, the function will connect the points of the two polygons to shift all corners.
        /// </summary>
        /// <param name="polygonAsPolyline">The polygon as a polyline</param>
        /// <param name="nRecursions">The number of recursions</param>
        /// <param name="power">Power in the division of fraction along the polygon</param>
        /// <param name="fraction">The bigger the fraction is, the more the pattern is spread</param>
        /// <param name="reduceFraction">If true, the fraction will be reduced at each recursion</param>
        /// <returns>Return a list of curves</returns>
        public static List<Curve> SpiralingLineInPolygon(Polyline polygonAsPolyline, int nRecursions, double fraction, double power, bool reduceFraction)
        {
            var all_curves = new List<Curve>();

            // The unshifted polygon is always the first curve, so at least one curve is returned
            // even with nRecursions 0.
            all_curves.Add(polygonAsPolyline.ToPolylineCurve());


            var pl_curve = polygonAsPolyline.ToPolylineCurve();
            for (int i = 1; i <= nRecursions; i++)
            {
                double fraction_ = fraction;
                if (reduceFraction)
                {
                    // The fraction eases from its start value towards 0.5 as i nears nRecursions;
                    // with fraction 0.1, power 2 and i = nRecursions / 2 it is 0.1 + 0.4 × 0.25 =
                    // 0.2. Larger power keeps it low for longer.
                    fraction_ = fraction + (0.5 - fraction) * Math.Pow((double)i / nRecursions, power);
                }
                // Each step shifts the previous result, not the original, so corners walk around
                // and the copies spiral inwards.
                pl_curve = ShiftPolygon(pl_curve, fraction_);
                if (pl_curve is null)
                {
                    // A null result stops the spiral; the copies made so far are still returned.
                    break;
                }
                all_curves.Add(pl_curve);
            }

            return all_curves;
        }


        /// <summary>
        /// Internal function that shifts the polygon by a fraction.
        /// </summary>
        /// <param name="polylineCurve">The polygon as a polyline</param>
        /// <param name="fraction">The bigger the fraction is, the more the pattern is spread</param>
        /// <remarks>
        /// If the polygon is too small, the function will return null.
        /// </remarks>
        public static PolylineCurve ShiftPolygon(PolylineCurve polylineCurve, double fraction)
        {
            var polylineTriangle = polylineCurve.ToPolyline();
            // A closed triangle has 4 points, so only polygons with four or more points are
            // shifted; Count <= 3 rejects open or degenerate input.
            if (polylineTriangle is null || polylineTriangle.Count <= 3)
                return null;

            var newTrianglePoints = new List<Point3d>();

            for (int i = 0; i < polylineTriangle.Count - 1; i++)
            {
                // Each new vertex lies a fraction along its edge; fraction 0.5 gives edge
                // midpoints and 0 copies the polygon.
                var v = (polylineTriangle[i + 1] - polylineTriangle[i]);
                newTrianglePoints.Add(polylineTriangle[i] + v * fraction);
            }
            // The first point is repeated to close the new polygon.
            newTrianglePoints.Add(newTrianglePoints[0]);

            return new PolylineCurve(newTrianglePoints);
        }
    }
}
