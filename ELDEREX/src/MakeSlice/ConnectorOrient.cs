/*
 * Turns a connector plane about its own normal so that its X axis points along a chosen direction:
 * either a fixed vector, or the way from a point towards a curve plus an extra angle. Plane is a
 * struct, so the input plane is not changed.
 */
using Rhino.Geometry;

namespace ELDEREX.MakeSlice
{
    public abstract class ConnectorOrient
    {
        public abstract Plane OrientPlane(Plane plane, Curve mainCurve, Point3d pt);
    }

    public class ConnectorOrientConstant : ConnectorOrient
    {
        Vector3d referenceVector;

        public ConnectorOrientConstant(Vector3d refVector)
        {
            this.referenceVector = refVector;
        }

        public override Plane OrientPlane(Plane plane, Curve mainCurve, Point3d pt)
        {
            // (Z × r) × Z is r with its normal component removed; when r is parallel to the normal
            // it vanishes, and the plane comes back unturned.
            Vector3d project = Vector3d.CrossProduct(Vector3d.CrossProduct(plane.ZAxis, referenceVector), plane.ZAxis);
            Plane outplane = plane;
            if (project.Length > double.Epsilon)
            {
                var angle = Vector3d.VectorAngle(plane.XAxis, project, plane.ZAxis);
                outplane.Rotate(angle, plane.ZAxis);
            }
            return outplane;
        }
    }

    public class ConnectorOrientCurve : ConnectorOrient
    {
        double AngleRotation;

        public ConnectorOrientCurve(double angleRotation)
        {
            this.AngleRotation = angleRotation;
        }

        public override Plane OrientPlane(Plane plane, Curve mainCurve, Point3d pt)
        {
            double t;
            Plane outPlane = plane;
            // The direction runs from pt projected onto the plane to the nearest curve point. When
            // the curve lookup fails or the direction has zero length, the plane is returned
            // unturned and AngleRotation is not applied.
            if (mainCurve.ClosestPoint(plane.ClosestPoint(pt), out t))
            {
                Vector3d ah = mainCurve.PointAt(t) - plane.ClosestPoint(pt);
                Vector3d project = Vector3d.CrossProduct(Vector3d.CrossProduct(plane.ZAxis, ah), plane.ZAxis);
                if (project.Length > double.Epsilon)
                {
                    var angle = Vector3d.VectorAngle(plane.XAxis, project, plane.ZAxis);
                    outPlane.Rotate(angle + this.AngleRotation, plane.ZAxis);
                }
            }
            return outPlane;
        }
    }
}
