/*
 * Builds lateral connector outlines from a radius, an angle in degrees, a width and an extra
 * length. Both methods draw in WorldXY around the origin, join the pieces, and copy each joined
 * curve into the caller's plane with a plane-to-plane transform.
 */
using System;
using System.Collections.Generic;
using GH_IO.Serialization;
using Rhino.Collections;
using Rhino.Display;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace ELDEREX;

public class LateralConnectorConstantRadius : LateralConnectorAbstract
{
    private double radius;
    private double angle;
    private double width;
    private double addedLength;

    public LateralConnectorConstantRadius( double arg_radius, double arg_angleDeg, double arg_width, double arg_addedLength)
    {
        this.radius = arg_radius;
        // Stored in radians, as Arc and Transform.Rotation expect; 90 becomes about 1.5708.
        this.angle = arg_angleDeg * Math.PI / 180;
        this.width = arg_width;
        this.addedLength = arg_addedLength;
    }

    // Construct additive connector
    public override List<Curve> GetAdditiveConnector(Plane arg_plane)
    {
        Point3d point0 = new Point3d(0, 0, 0);
        Point3d point1 = new Point3d(radius + width, 0, 0);

        Transform rotation = Transform.Rotation(this.angle, Point3d.Origin);

        Point3d point0Prime = point1;
        point0Prime.Transform(rotation);

        // Counterclockwise arc of radius + width from point1 to point0Prime, closed by the
        // polyline through the origin and a tab addedLength deep below the X axis. With radius 10,
        // width 2 and 90 degrees: (12,0) arcs to (0,12), then (0,0), (0,-L), (12,-L), (12,0).
        Curve[] curves = Curve.JoinCurves(
            new List<Curve>
            {
                new ArcCurve(new Arc(Plane.WorldXY, radius + width, this.angle)),
                new PolylineCurve(new List<Point3d>
                {
                    point0Prime,
                    point0, 
                    point0 - Vector3d.YAxis*addedLength, 
                    point1 - Vector3d.YAxis*addedLength,
                    point1
                }),
            });

        Transform t = Transform.PlaneToPlane(Plane.WorldXY, arg_plane);
        List<Curve> outList = new List<Curve>();
        foreach (var c in curves)
        {
            var crv = c.DuplicateCurve();
            crv.Transform(t);
            outList.Add(crv);
        }

        return outList;
    }

    // Construct substractive connector
    public override List<Curve> GetSubstractiveConnector (Plane arg_plane)
    {
        List<Curve> curves = new List<Curve>();
        Arc arc0 = new Arc(
            Plane.WorldXY, radius + width, Math.PI);
        // This plane keeps normal +Z, so arc1 runs counterclockwise from (-radius,0) through
        // (0,-radius) to (radius,0).
        Arc arc1 = new Arc(
            new Plane(Point3d.Origin, -Vector3d.XAxis, -Vector3d.YAxis), radius, Math.PI);
        curves.Add(new ArcCurve(arc0));
        curves.Add(new ArcCurve(arc1));
        // The two lines bridge the radius gap at each end, closing an upper half-disk of radius +
        // width joined to a lower half-disk of radius.
        curves.Add(new LineCurve(arc1.EndPoint, arc0.StartPoint));
        curves.Add(new LineCurve(arc0.EndPoint, arc1.StartPoint));

        var joinedCurvesB = Curve.JoinCurves(curves);


        // Rotate this
        List<Curve> rotatedCutterCurves = new List<Curve>();

        Transform rotation = Transform.Rotation(this.angle, Point3d.Origin);
        foreach (var c in joinedCurvesB)
        {
            // The joined curves are rotated in place by the connector angle before being copied
            // into arg_plane.
            c.Transform(rotation);
            rotatedCutterCurves.Add(c);
        }

        Transform t = Transform.PlaneToPlane(Plane.WorldXY, arg_plane);
        List<Curve> outList = new List<Curve>();
        foreach (var c in rotatedCutterCurves)
        {
            var crvTransformed = c.DuplicateCurve();
            crvTransformed.Transform(t);
            outList.Add(crvTransformed);
        }

        return outList;

    }
}
