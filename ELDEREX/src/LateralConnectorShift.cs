/*
 * Builds a shift connector: an outer disc to add, plus a rivet hole and a slot to cut, with the
 * slot wrapping over the disc and running down on both sides. The constructor derives angleAlpha,
 * elongationAlongY and sliceLength from sheet thickness and curvature radius. Both curve methods
 * centre their circles at y = elongationAlongY and apply the same WorldXY-to-plane mapping at the
 * end.
 */
using Clipper2Lib;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace ELDEREX
{
    public class LateralConnectorShift : LateralConnectorAbstract
    {
        double radiusRivet;
        double radiusOutside;
        double radiusCurvature;
        double sheetThickness;
        double width;
        double slotWidth;
        double tolerance;

        double angleAlpha;
        double elongationAlongY;
        double sliceLength;

        public LateralConnectorShift(double arg_radiusRivet, double arg_radiusOutside, double arg_sheetThickness = 1.0, double arg_radiusCurvature = 10.0, double arg_width = 5.0, double arg_slotWidth = 0.5, double arg_tolerance = 0.01)
        {
            radiusRivet = arg_radiusRivet;
            radiusOutside = arg_radiusOutside;
            sheetThickness = arg_sheetThickness;
            radiusCurvature = arg_radiusCurvature;
            width = arg_width;
            slotWidth = arg_slotWidth;
            tolerance = arg_tolerance;

            // With the defaults (thickness 1, curvature 10), acos(1 - 1/40) ≈ 0.224 rad. That
            // gives elongationAlongY = 20 * (0.224 - sin 0.224) ≈ 0.0375 and sliceLength = 20 *
            // sin 0.224 ≈ 4.44. A thickness above 8 times the curvature radius pushes the Acos
            // argument below -1 and yields NaN.
            angleAlpha = Math.Acos(1 - (sheetThickness / (2.0 * 2.0 * radiusCurvature)));
            elongationAlongY = 2.0 * radiusCurvature * (angleAlpha - Math.Sin(angleAlpha));
            sliceLength = radiusCurvature * Math.Sin(angleAlpha) * 2.0;
        }

        public override List<Curve> GetAdditiveConnector(Plane arg_plane)
        {
            List<Curve> _listCurveToCompute = new List<Curve>();
            Circle circleOutside = new Circle(new Point3d(0.0, elongationAlongY, 0.0), radiusOutside);
            _listCurveToCompute.Add(circleOutside.ToNurbsCurve());

            List<Curve> _listOutput = new List<Curve>();
            Transform xformWorldXYToPlane = Transform.PlaneToPlane(Plane.WorldXY, arg_plane);
            foreach (Curve curve_to_compute in _listCurveToCompute)
            {
                Curve curve_result = curve_to_compute.DuplicateCurve();
                curve_result.Transform(xformWorldXYToPlane);
                _listOutput.Add(curve_result);
            }
            return _listOutput;
        }

        public override List<Curve> GetSubstractiveConnector(Plane arg_plane)
        {
            List<Curve> _listCurveToCompute = new List<Curve>();
            Circle circleInside = new Circle(new Point3d(0.0, elongationAlongY, 0.0), radiusRivet);
            _listCurveToCompute.Add(circleInside.ToNurbsCurve());

            // Create the shift part (opening)
            double OverallWidth = (width + slotWidth) / 2.0;
            double yValue = -(radiusOutside + sliceLength);

            // The slot centreline runs slotWidth/2 outside the outer circle. The angle is where
            // the vertical legs at x = ±OverallWidth meet that larger circle, and it requires
            // OverallWidth ≤ radiusOutside + slotWidth/2, otherwise Math.Asin returns NaN.
            double angle = Math.Asin(OverallWidth / (radiusOutside + slotWidth / 2.0));
            double yOffsetForRightShape = (radiusOutside + slotWidth / 2.0) * (1 - Math.Cos(angle));

            Point3d pointPolyline = new Point3d(OverallWidth, yValue, 0.0);
            // The arc ends lie on the lower half of that circle, at y = elongationAlongY -
            // (radiusOutside + slotWidth/2) * cos(angle). Passing through the top point, the arc
            // wraps over the disc and leaves the span between the legs open. The legs then run
            // down to y = -(radiusOutside + sliceLength).
            Point3d pointArc01 = new Point3d(OverallWidth, -radiusOutside + yOffsetForRightShape - slotWidth / 2.0 + elongationAlongY, 0.0);
            Point3d pointArc02 = new Point3d(0.0, radiusOutside + elongationAlongY + slotWidth / 2.0, 0.0);
            Point3d pointArc03 = new Point3d(-OverallWidth, -radiusOutside + yOffsetForRightShape - slotWidth / 2.0 + elongationAlongY, 0.0); 
            Point3d pointPolyline2 = new Point3d(-OverallWidth, yValue, 0.0);

            Arc ArcTop = new Arc(pointArc01, pointArc02, pointArc03);
            List<Curve> curvesSubtraction = new List<Curve>();
            curvesSubtraction.Add(new LineCurve(pointPolyline, pointArc01));
            curvesSubtraction.Add(ArcTop.ToNurbsCurve());
            curvesSubtraction.Add(new LineCurve(pointArc03, pointPolyline2));
            Curve[] curveShiftArray = Curve.JoinCurves(curvesSubtraction);
            // Offsetting the joined open path by slotWidth/2, with round joins and round ends,
            // gives a slot slotWidth wide. Its inner edge follows the outer circle, and the inner
            // edges of the legs sit at x = ±width/2; for example, width 5 and slotWidth 0.5 give
            // OverallWidth 2.75 and inner edges at ±2.5.
            List<Curve> list_slot = Clipper2Rhino.Offset(curveShiftArray, Plane.WorldXY, slotWidth / 2.0, tolerance, JoinType.Round, EndType.Round);
            _listCurveToCompute.AddRange(list_slot);

            List<Curve> _listOutput = new List<Curve>();
            Transform xformWorldXYToPlane = Transform.PlaneToPlane(Plane.WorldXY, arg_plane);
            foreach (Curve curve_to_compute in _listCurveToCompute)
            {
                Curve curve_result = curve_to_compute.DuplicateCurve();
                curve_result.Transform(xformWorldXYToPlane);
                _listOutput.Add(curve_result);
            }
            return _listOutput;
        }
    }
}
