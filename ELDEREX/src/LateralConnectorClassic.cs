/*
 * Builds the curves for a lateral tab connector: a rounded tab outline to add, and a set of
 * circles to cut out. All curves are drawn on WorldXY and then mapped onto the caller's plane. The
 * constructor corrects width and lateralRadius once, so both curve methods use the same corrected
 * sizes.
 */
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace ELDEREX
{
    public class LateralConnectorClassic : LateralConnectorAbstract
    {
        double holeRadius;
        double lateralRadius;
        double width;
        double addedLength;

        public LateralConnectorClassic(double arg_holeRadius, double arg_width, double arg_addedLength, double arg_lateralRadius)
        {
            holeRadius = arg_holeRadius;
            lateralRadius = arg_lateralRadius;
            width = arg_width;

            // Width must exceed the hole diameter. At or below 2.001 times holeRadius it is reset
            // to 2.2 times; for example, holeRadius 1 with width 2 becomes 2.2.
            if (width <= holeRadius * 2.001)
            {
                width = holeRadius * 2.2;
                SingletonLog.Instance.AddLog("LateralConnectorClassic width too low with value of " + arg_width.ToString() + " transformed to " + width.ToString());
            }

            // This check runs after the width clamp, so it tests the corrected width. For example,
            // holeRadius 1 and width 2.2 give a limit of 0.88, which any positive lateralRadius
            // exceeds, so lateralRadius becomes (1.1 - 1) * 0.5 = 0.05.
            if (lateralRadius + holeRadius > width / 2.5)
            {
                lateralRadius = (width / 2.0 - holeRadius) * 0.5;
                SingletonLog.Instance.AddLog("LateralConnectorClassic lateralRadius too low with value of " + arg_lateralRadius.ToString() + " transformed to " + lateralRadius.ToString());
            }

            addedLength = arg_addedLength;
        }

        public override List<Curve> GetAdditiveConnector(Plane arg_plane)
        {
            Point3d point1 = new Point3d(width / 2.0, 0, 0.0);
            Point3d point2 = new Point3d(width / 2.0, -addedLength, 0 );
            Point3d point3 = new Point3d(-width / 2.0, -addedLength, 0);
            Point3d point4 = new Point3d(-width / 2.0, 0, 0.0);

            // The arc covers the upper half (y >= 0) from (w/2, 0) to (-w/2, 0), and the polyline
            // hangs addedLength below it between the same two points. Joining them gives a tab
            // outline that is round on top and straight below.
            Curve[] curves = Curve.JoinCurves(new List<Curve>() { new ArcCurve(new Arc(Plane.WorldXY, width / 2.0, Math.PI)), new PolylineCurve(new List<Point3d>() { point1, point2, point3, point4 }) });

            List<Curve> _listOutput = new List<Curve>();
            Transform xformWorldXYToPlane = Transform.PlaneToPlane(Plane.WorldXY, arg_plane);
            foreach (Curve curve_to_compute in curves)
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
            Circle circle1 = new Circle(Point3d.Origin, holeRadius);
            _listCurveToCompute.Add(circle1.ToNurbsCurve());
            // The side circles are centred on the tab's straight edges at x = ±width/2, so each
            // cuts a half-round notch into a side. The output order is the centre hole, then the
            // right circle, then the left.
            Circle circle2 = new Circle(new Point3d(width / 2.0, 0, 0), lateralRadius);
            _listCurveToCompute.Add(circle2.ToNurbsCurve());
            Circle circle3 = new Circle(new Point3d(-width / 2.0, 0, 0), lateralRadius);
            _listCurveToCompute.Add(circle3.ToNurbsCurve());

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
