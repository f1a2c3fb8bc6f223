/*
 * Snaps a plane onto the world axes and tests whether a curve or another plane lies in a given
 * plane. PlaneOrientOnMainAxis looks for a world axis direction close to the plane's normal and
 * rebuilds the plane's X and Y axes from world axes, keeping its origin. IsCurveOnPLane checks
 * three sample points of a curve against a plane. IsCoplanar passes straight to
 * PlanePlaneInSamePlane, which tests distance first and then the angle between normals. The
 * methods share no state.
 */
using System;
using System.Dynamic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using static Rhino.RhinoMath;

namespace ELDEREX
{
    public static class PlaneTools
    {
        public static Plane PlaneOrientOnMainAxis(Plane plane, double angleTolerance)
        {
            Vector3d normal = plane.ZAxis;
            normal.Unitize();

            Vector3d[] mainAxes = {
                Vector3d.ZAxis, -Vector3d.ZAxis,
                Vector3d.XAxis, -Vector3d.XAxis,
                Vector3d.YAxis, -Vector3d.YAxis
            };

            Vector3d closestAxis = Vector3d.Zero;
            bool hasClosestAxis = false;

            // The directions are tried in the order Z, −Z, X, −X, Y, −Y, and the first one within
            // angleTolerance (radians, as VectorAngle returns) is taken. With a large tolerance
            // this need not be the closest axis.
            foreach (Vector3d axis in mainAxes)
            {
                if (Vector3d.VectorAngle(normal, axis) <= angleTolerance)
                {
                    closestAxis = axis;
                    hasClosestAxis = true;
                    break;
                }
            }

            // If no axis is within tolerance, the input plane is returned as it is, so the result
            // alone does not show whether snapping happened.
            if (!hasClosestAxis)
            {
                return plane; // No suitable axis found
            }

            Vector3d[] axesToOrient;

            // IsParallelTo returns +1 or −1 for either sense, so Z and −Z share this branch. The
            // two candidates are the world axes perpendicular to closestAxis, and either one can
            // become the new X axis.
            if (closestAxis.IsParallelTo(Vector3d.ZAxis, angleTolerance) != 0)
            {
                axesToOrient = new Vector3d[] {
                Vector3d.XAxis, Vector3d.YAxis
                };
            }
            else if (closestAxis.IsParallelTo(Vector3d.XAxis, angleTolerance) != 0)
            {
                axesToOrient = new Vector3d[] {
                Vector3d.YAxis, Vector3d.ZAxis
                };

            }
            else
            {
                axesToOrient = new Vector3d[] {
                Vector3d.ZAxis, Vector3d.XAxis
                };
            }

            Vector3d planeXAxis = plane.XAxis;
            planeXAxis.Unitize();

            double dotFirstAxis = Vector3d.Multiply(planeXAxis, axesToOrient[0]);
            double dotSecondAxis = Vector3d.Multiply(planeXAxis, axesToOrient[1]);

            // Keeps the candidate most aligned with the old X axis. Example: normal near Z and X
            // axis (0.95, −0.31, 0) give dots 0.95 and −0.31, so world X wins. Its positive dot
            // means it keeps its sign.
            Vector3d newXAxis = (Math.Abs(dotSecondAxis) > Math.Abs(dotFirstAxis)) ? axesToOrient[1] : axesToOrient[0];

            if (Vector3d.Multiply(planeXAxis, newXAxis) < 0)
            {
                newXAxis = -newXAxis;
            }

            // Because newX is perpendicular to closestAxis, closestAxis × newX is a unit Y, and
            // the rebuilt plane's normal equals closestAxis exactly. For example, Z × X = Y.
            Vector3d newYAxis = Vector3d.CrossProduct(closestAxis, newXAxis);
            newYAxis.Unitize();

            return new Plane(plane.Origin, newXAxis, newYAxis);
        }

        public static bool IsCurveOnPLane(Plane plane, Curve curve, double tolerance)
        {
            bool status = false;
            bool statusB = false;
            bool statusC = false;

            // The curve is sampled at its start, at its midpoint by arc length and at its end. All
            // three distances must be strictly below tolerance, and parts between these samples
            // are not checked.
            if (plane.DistanceTo(curve.PointAtStart) < tolerance)
            {
                status = true;
            }
            if (plane.DistanceTo(curve.PointAtNormalizedLength(0.5)) < tolerance)
            {
                statusB = true;
            }
            if (plane.DistanceTo(curve.PointAtEnd) < tolerance)
            {
                statusC = true;
            }

            return status & statusB & statusC;
        }

        public static bool IsCoplanar(Plane plane1, Plane plane2, double tolerance, double angleTolerance)
        {
            return PlanePlaneInSamePlane(plane1, plane2, tolerance, angleTolerance);
        }

        public static bool PlanePlaneInSamePlane(Plane plane1, Plane plane2, double tolerance, double angleTolerance)
        {
            bool status = false;

            // Only plane1's origin is measured against plane2; the reverse distance is not tested.
            if (plane2.ClosestPoint(plane1.Origin).DistanceTo(plane1.Origin) < tolerance)
            {
                // For unit normals the cross product length is the sine of the angle between them,
                // and Asin maps it to 0..π/2. Example: normals 5° apart give sin ≈ 0.087, so the
                // angle is ≈ 0.087 rad, which is then compared with angleTolerance in radians.
                double angleA = Math.Asin(Vector3d.CrossProduct(plane1.ZAxis, plane2.ZAxis).Length);

                //b is when plane flipped
                double angleB = Math.Asin(Vector3d.CrossProduct(plane1.ZAxis, -plane2.ZAxis).Length);

                //if one of both angle smaller than less than angleTolerance
                if (Math.Min(angleA, angleB) < angleTolerance)
                {
                    status = true;
                }
            }

            return status;
        }

    }
}
