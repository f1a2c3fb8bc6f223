/*
 * Describes a lace-cross connector that adds no material and cuts two equal round holes, side by
 * side below the plane origin, returned in plane coordinates.
 */
using Rhino;
using Rhino.Geometry;
using System.Collections.Generic;

namespace ELDEREX
{
    public class LateralConnectorLaceCross : LateralConnectorAbstract
    {
        double holeRadius;
        double distanceBetween2Holes;

        public LateralConnectorLaceCross(double arg_holeRadius, double arg_distanceBetween2Holes)
        {
            holeRadius = arg_holeRadius;
            distanceBetween2Holes = arg_distanceBetween2Holes;

            // A spacing below 2.2 hole radii is raised to that value, which leaves a gap of at
            // least 0.2 radii between the two holes. For example, holeRadius 1 with spacing 1.5
            // becomes 2.2.
            if(distanceBetween2Holes <= holeRadius * 2.2)
            {
                distanceBetween2Holes = holeRadius * 2.2;
                SingletonLog.Instance.AddLog("LateralConnectorLaceCross " + arg_distanceBetween2Holes.ToString() + " transformed to " + distanceBetween2Holes.ToString());
            }
        }

        public override List<Curve> GetAdditiveConnector(Plane arg_plane)
        {
            // There is no added outline; the returned list is new and empty.
            return new List<Curve>();
        }

        public override List<Curve> GetSubstractiveConnector(Plane arg_plane)
        {
            List<Curve> _listCurveToCompute = new List<Curve>();
            // The centres sit at (±d/2, -d/2), so d = 2.2 gives (1.1, -1.1) and (-1.1, -1.1). The
            // right hole comes first, then the left.
            Circle circle1 = new Circle(new Point3d(distanceBetween2Holes/2.0, -distanceBetween2Holes/2.0, 0.0), holeRadius);
            _listCurveToCompute.Add(circle1.ToNurbsCurve());
            Circle circle2 = new Circle(new Point3d(-distanceBetween2Holes/2.0, -distanceBetween2Holes / 2.0, 0.0), holeRadius);
            _listCurveToCompute.Add(circle2.ToNurbsCurve());
            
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
