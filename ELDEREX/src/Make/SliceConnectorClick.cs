/*
 * Builds the geometry for a connector between two parallel sheets. Its side profile is the curve
 * returned by GetClickCurve, placed once as is and once as a half-turned copy. GetSideCurve
 * assembles the closed profile. GetCurve2D returns it flat, and GetCurve3D and GetObject3D stand
 * it in the XZ plane and map it onto a caller's plane, the latter after extruding it by Thickness.
 * GetHole2D and GetNoCut2D give origin-centred rectangles for the sheet cutout and for the area
 * kept free of cuts.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace ELDEREX.Make
{
    public class SliceConnectorClick : SliceConnector
    {
        public double Width { get; }
        public double SlotWidth { get; }
        public double Thickness { get; }
        /// <summary>
        /// The grip values are only passed through to GetClickCurve in GetSideCurve, and this class
        /// does no arithmetic on them.
        /// </summary>
        public double GripLateralMovement { get; }
        public double GripDepth { get; }
        public double GripHeight { get; }
        public double GripAngle { get; }
        public double GripInclinationAngle { get; }
        public double SheetThickness { get; }
        /// <summary>
        /// SheetDistance sets the centre of the half turn and so spaces the grip curve from its
        /// copy.
        /// </summary>
        public double SheetDistance { get; }
        public double OffsetInSheet { get; }
        public SliceConnectorClick(double width, double slotWidth, double thickness, double gripLateralMovement, double gripDepth, double gripHeight, double gripAngle, double gripInclinationAngle, double sheetThickness, double sheetDistance, double offsetInSheet)
        {
            Width = width;
            SlotWidth = slotWidth;
            Thickness = thickness;
            SheetThickness = sheetThickness;
            GripLateralMovement = gripLateralMovement;
            GripDepth = gripDepth;
            GripHeight = gripHeight;
            GripAngle = gripAngle;
            GripInclinationAngle = gripInclinationAngle;
            SheetDistance = sheetDistance;
            OffsetInSheet = offsetInSheet;
        }
        public override double GetSheetDistance()
        {
            return SheetDistance;
        }
        public override double GetRadius()
        {
            return Width / 2;
        }

        public override double GetSheetThickness()
        {
            return SheetThickness;
        }
        public override List<Curve> GetHole2D()
        {
            // The cutout is SlotWidth by Thickness enlarged by OffsetInSheet on every side and
            // closed by repeating pt1; for example, SlotWidth 8, Thickness 4 and offset 0.2 give
            // 8.4 by 4.4.
            Point3d pt1 = new Point3d(-SlotWidth / 2 - OffsetInSheet, Thickness / 2 + OffsetInSheet, 0);
            Point3d pt2 = new Point3d(SlotWidth / 2 + OffsetInSheet, Thickness / 2 + OffsetInSheet, 0);
            Point3d pt3 = new Point3d(SlotWidth / 2 + OffsetInSheet, -Thickness / 2 - OffsetInSheet, 0);
            Point3d pt4 = new Point3d(-SlotWidth / 2 - OffsetInSheet, -Thickness / 2 - OffsetInSheet, 0);


            return new List<Curve>() { new PolylineCurve(new List<Point3d>() { pt1, pt2, pt3, pt4, pt1 }) };
        }

        private Curve GetSideCurve()
        {
            Curve GripCurve = GetClickCurve(Width, GripLateralMovement, SlotWidth, GripAngle, GripHeight, GripInclinationAngle, GripDepth, SheetThickness, OffsetInSheet);



            // Duplicate before rotating, because Rotate alters the curve in place and the
            // unrotated GripCurve is still needed.
            Curve curve1flip = GripCurve.DuplicateCurve();
            // A half turn about (0, -(SheetDistance - SheetThickness)/2) maps (x, y) to (-x,
            // -(SheetDistance - SheetThickness) - y); with SheetDistance 15 and SheetThickness 4,
            // a point at y 0 moves to y -11 and one at y 4 moves to y -15.
            curve1flip.Rotate(Math.PI, Vector3d.ZAxis, new Point3d(0, -(SheetDistance - SheetThickness) / 2, 0));
            // Bridging segments link GripCurve's end to the copy's start and the copy's end to
            // GripCurve's start, so the four pieces form one loop; the join below may reverse
            // pieces because it does not preserve direction.
            Curve curve2Dflip = new LineCurve(GripCurve.PointAtEnd, curve1flip.PointAtStart);
            Curve curve3Dflip = new LineCurve(curve1flip.PointAtEnd, GripCurve.PointAtStart);
            Curve crutve2DflipJoin = Curve.JoinCurves(new List<Curve>() { GripCurve, curve2Dflip , curve1flip, curve3Dflip }, 0.001, false)[0];
            // The whole outline moves down by SheetThickness/2, so a point at y SheetThickness/2
            // ends up on y 0.
            crutve2DflipJoin.Translate(new Vector3d(0, -SheetThickness / 2, 0));

            return crutve2DflipJoin;
        }
        public override List<Curve> GetCurve2D()
        {
            return new List<Curve>() { GetSideCurve() };
        }
        public override List<Curve> GetCurve3D(Plane plane)
        {
            Curve curve2d = GetSideCurve();
            // A quarter turn about X sends (x, y, 0) to (x, 0, -y), so the profile's negative-y
            // side ends up along the target plane's normal after PlaneToPlane.
            curve2d.Rotate(-Math.PI / 2, Vector3d.XAxis, Point3d.Origin);
            curve2d.Transform(Transform.PlaneToPlane(Plane.WorldXY, plane));
            return new List<Curve>() { curve2d };
        }
        public override List<Brep> GetObject3D(Plane plane)
        {
            Curve curve2d = GetSideCurve();
            curve2d.Rotate(-Math.PI / 2, Vector3d.XAxis, Point3d.Origin);
            // Moving the upright profile by Thickness/2 in Y before an extrusion of depth
            // Thickness ties the solid to the connector thickness that the cutout rectangles use.
            curve2d.Translate(new Vector3d(0, Thickness / 2, 0));
            Brep brep = Extrusion.Create(curve2d, Thickness, true).ToBrep();
            brep.Transform(Transform.PlaneToPlane(Plane.WorldXY, plane));
            return new List<Brep>() { brep };
        }
        public override List<Curve> GetNoCut2D()
        {
            // The no-cut area uses the full Width in X with no clearance, but adds OffsetInSheet
            // above and below.
            Point3d pt1 = new Point3d(-Width / 2, Thickness / 2 + OffsetInSheet, 0);
            Point3d pt2 = new Point3d(Width / 2, Thickness / 2 + OffsetInSheet, 0);
            Point3d pt3 = new Point3d(Width / 2, -Thickness / 2 - OffsetInSheet, 0);
            Point3d pt4 = new Point3d(-Width / 2, -Thickness / 2 - OffsetInSheet, 0);


            return new List<Curve>() { new PolylineCurve(new List<Point3d>() { pt1, pt2, pt3, pt4, pt1 }) };
        }
    }
}
