/*
 * Describes a lace connector that adds no material and cuts one round hole, placed half the hole
 * spacing below the plane origin and returned in plane coordinates.
 */
using Rhino;
using Rhino.Geometry;
using System.Collections.Generic;

namespace ELDEREX
{
    public class LateralConnectorLace : LateralConnectorAbstract
    {
        double holeRadius;
        double distanceBetween2Holes;

        public LateralConnectorLace(double arg_holeRadius, double arg_distanceBetween2Holes)
        {
            holeRadius = arg_holeRadius;
            distanceBetween2Holes = arg_distanceBetween2Holes;

            // Keeps the spacing at no less than 2.2 hole radii. For example, holeRadius 1 with
            // spacing 2 becomes 2.2, which puts the hole centre 1.1 below the origin.
            if (distanceBetween2Holes <= holeRadius * 2.2)
            {
                distanceBetween2Holes = holeRadius * 2.2;
                SingletonLog.Instance.AddLog("LateralConnectorLaceCross " + arg_distanceBetween2Holes.ToString() + " transformed to " + distanceBetween2Holes.ToString());
            }
        }

        public override List<Curve> GetAdditiveConnector(Plane arg_plane)
        {
            // Returns a new empty list, so a caller that adds these curves adds nothing.
            return new List<Curve>();
        }

        public override List<Curve> GetSubstractiveConnector(Plane arg_plane)
        {
            List<Curve> _listCurveToCompute = new List<Curve>();
            // Only the y offset is used and x stays 0, so the hole sits on the plane's y axis.
            Circle circleHole = new Circle(new Point3d(0.0, -distanceBetween2Holes / 2.0, 0.0), holeRadius);
            _listCurveToCompute.Add(circleHole.ToNurbsCurve());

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
