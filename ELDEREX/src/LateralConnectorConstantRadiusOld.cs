/*
 * Builds lateral connector outlines from a radius, an angle in degrees, a width and a clamped
 * extra length. Each method joins its pieces in WorldXY, then copies the results into the caller's
 * plane; the subtractive cutter is drawn on the negative X side and rotated by the angle first.
 */
using System;
using System.Collections.Generic;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace ELDEREX;

public class LateralConnectorConstantRadiusOld : LateralConnectorAbstract
{
    private double radius;
    private double angle;
    private double width;
    private double addedLength;

    public LateralConnectorConstantRadiusOld( double arg_radius, double arg_angleDeg, double arg_width, double arg_addedLength)
    {
        this.radius = arg_radius;
        this.angle = arg_angleDeg * Math.PI / 180;
        this.width = arg_width;
        this.addedLength = arg_addedLength;

        // Ensure added length is within range
        this.addedLength = Math.Max(0, Math.Min(radius * 0.8, this.addedLength));
    }

    // Construct additive connector
    public override List<Curve> GetAdditiveConnector(Plane arg_plane)
    {
        Point3d refPoint0 = new Point3d(radius, 0, 0);
        Point3d refPoint1 = new Point3d(radius + width, 0, 0);

        Transform rotation = Transform.Rotation(this.angle, Point3d.Origin);

        Point3d refPoint0Prime = refPoint0;
        refPoint0Prime.Transform(rotation);

        Point3d refPoint1Prime = refPoint1;
        refPoint1Prime.Transform(rotation);


        // Inner and outer arcs span the angle counterclockwise from the X axis; the line joins
        // their rotated ends and the polyline adds a tab addedLength deep under the start, between
        // x = radius and radius + width.
        Curve[] curves = Curve.JoinCurves(
            new List<Curve>
            {
                new ArcCurve(new Arc(Plane.WorldXY, radius, this.angle)),
                new ArcCurve(new Arc(Plane.WorldXY, radius + width, this.angle)),
                new LineCurve(refPoint0Prime, refPoint1Prime),
        new PolylineCurve(new List<Point3d>
                {
                    refPoint0, refPoint0 - Vector3d.YAxis*this.addedLength, 
                    refPoint1 - Vector3d.YAxis*this.addedLength, refPoint1
                })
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
        // Local angle shadows the field: it is the angle from the negative X axis where the inner
        // circle reaches height addedLength; radius 10, addedLength 5 gives 30 degrees and p0 =
        // (-8.66, 5, 0).
        double angle = Math.Asin(this.addedLength / this.radius);

        Point3d p0 = new Point3d(-this.radius * Math.Cos(angle), this.addedLength, 0);
        Point3d p1 = new Point3d(-this.radius, 0, 0);
        Point3d p2 = new Point3d(-this.radius - this.width, 0, 0);
        Point3d p3 = new Point3d(-this.radius - this.width, this.addedLength, 0);

        Transform rotation = Transform.Rotation(this.angle, Point3d.Origin);

        Point3d p1Prime = p1;
        p1Prime.Transform(rotation);

        Point3d p2Prime = p2;
        p2Prime.Transform(rotation);

        // The outer arc starts at p2 with tangent -Y, which is counterclockwise, and follows
        // radius + width to p2Prime; the three-point arc runs along the inner circle through the
        // angular midpoint between p0 (at pi minus the local angle) and p1Prime (at pi plus
        // this.angle); the lines close the left rectangle and the radial end.
        Curve[] joinedCurvesB = Curve.JoinCurves(
            new List<Curve>
            {
                new ArcCurve(new Arc(p2, -Vector3d.YAxis, p2Prime)),
                new LineCurve(p3,p0),
                new LineCurve(p3,p2),
                new ArcCurve(new Arc(p0,new Point3d(-this.radius * Math.Cos((this.angle - angle) / 2),-this.radius * Math.Sin((this.angle - angle) / 2),0),p1Prime)),
                new LineCurve(p1Prime, p2Prime)
            }); 

        // Rotate this
        List<Curve> rotatedCutterCurves = new List<Curve>();

        // The assembled cutter is rotated a second time by the connector angle before mapping.
        foreach (var c in joinedCurvesB)
        {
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
