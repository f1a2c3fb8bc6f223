/*
 * Builds the geometry for a mixed connector between two parallel sheets. One end of its side
 * profile is the grip curve from GetClickCurve, and the other is a half-turned copy of the curve
 * from BasicPart; GetSideCurve joins the two into one outline. GetCurve2D returns that outline
 * flat. GetCurve3D stands it up in the XZ plane and maps it onto a caller's plane, and GetObject3D
 * does the same after extruding it by Thickness. GetHole2D and GetNoCut2D give origin-centred
 * rectangles for the sheet cutout and for the area to keep uncut.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace ELDEREX.Make
{
    public class SliceConnectorClickpAndBasic : SliceConnector
    {
        public double Width { get; }
        public double SlotWidth { get; }
        public double Thickness { get; }
        /// <summary>
        /// The grip values feed only GetClickCurve; BasicPart receives only Width, SlotWidth and
        /// SheetThickness.
        /// </summary>
        public double GripLateralMovement { get; }
        public double GripDepth { get; }
        public double GripHeight { get; }
        public double GripAngle { get; }
        public double GripInclinationAngle { get; }
        public double SheetThickness { get; }
        /// <summary>
        /// The spacing between the grip end and the basic end comes from SheetDistance, through the
        /// centre of the half turn in GetSideCurve.
        /// </summary>
        public double SheetDistance { get; }
        public double OffsetInSheet { get; }
        public SliceConnectorClickpAndBasic(double width, double slotWidth, double thickness, double gripLateralMovement, double gripDepth, double gripHeight, double gripAngle, double gripInclinationAngle, double sheetThickness, double sheetDistance, double offsetInSheet)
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
            // The rectangle is SlotWidth + 2·OffsetInSheet wide and Thickness + 2·OffsetInSheet
            // tall; pt1 is both the first and last point so the polyline closes.
            Point3d pt1 = new Point3d(-SlotWidth / 2 - OffsetInSheet, Thickness / 2 + OffsetInSheet, 0);
            Point3d pt2 = new Point3d(SlotWidth / 2 + OffsetInSheet, Thickness / 2 + OffsetInSheet, 0);
            Point3d pt3 = new Point3d(SlotWidth / 2 + OffsetInSheet, -Thickness / 2 - OffsetInSheet, 0);
            Point3d pt4 = new Point3d(-SlotWidth / 2 - OffsetInSheet, -Thickness / 2 - OffsetInSheet, 0);


            return new List<Curve>() { new PolylineCurve(new List<Point3d>() { pt1, pt2, pt3, pt4, pt1 }) };
        }

        private Curve GetSideCurve()
        {
            // The grip end is built from the grip parameters and stays in place while the basic
            // end is turned.
            Curve GripCurve = GetClickCurve(Width, GripLateralMovement, SlotWidth, GripAngle, GripHeight, GripInclinationAngle, GripDepth, SheetThickness, OffsetInSheet);
            Curve BasicCurve = BasicPart(Width, SlotWidth, SheetThickness);

            // Rotating in place would alter BasicCurve, so the copy takes the half turn, and only
            // the copy goes into the joined outline.
            Curve curve1flip = BasicCurve.DuplicateCurve();
            // The half turn maps (x, y) to (-x, -(SheetDistance - SheetThickness) - y), reversing
            // the basic end so it sits opposite the grip; for SheetDistance 18 and SheetThickness
            // 3, y 0 goes to y -15.
            curve1flip.Rotate(Math.PI, Vector3d.ZAxis, new Point3d(0, -(SheetDistance - SheetThickness) / 2, 0));
            // Closing edges run from the grip's end to the turned copy's start, and from the
            // copy's end back to the grip's start.
            Curve curve2Dflip = new LineCurve(GripCurve.PointAtEnd, curve1flip.PointAtStart);
            Curve curve3Dflip = new LineCurve(curve1flip.PointAtEnd, GripCurve.PointAtStart);
            // This join does not preserve direction, and the first curve it returns is taken as
            // the outline.
            Curve crutve2DflipJoin = Curve.JoinCurves(new List<Curve>() { GripCurve, curve2Dflip, curve1flip, curve3Dflip }, 0.001, false)[0];
            // Translating by -SheetThickness/2 lowers the whole outline by half a sheet thickness.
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
            // This quarter turn about X turns (x, y, 0) into (x, 0, -y), and PlaneToPlane then
            // carries the upright curve from WorldXY onto the given plane.
            curve2d.Rotate(-Math.PI / 2, Vector3d.XAxis, Point3d.Origin);
            curve2d.Transform(Transform.PlaneToPlane(Plane.WorldXY, plane));
            return new List<Curve>() { curve2d };
        }
        public override List<Curve> GetNoCut2D()
        {
            // The uncut footprint is the full Width across X, and Thickness plus OffsetInSheet on
            // each side in Y.
            Point3d pt1 = new Point3d(-Width / 2, Thickness / 2 + OffsetInSheet, 0);
            Point3d pt2 = new Point3d(Width / 2, Thickness / 2 + OffsetInSheet, 0);
            Point3d pt3 = new Point3d(Width / 2, -Thickness / 2 - OffsetInSheet, 0);
            Point3d pt4 = new Point3d(-Width / 2, -Thickness / 2 - OffsetInSheet, 0);


            return new List<Curve>() { new PolylineCurve(new List<Point3d>() { pt1, pt2, pt3, pt4, pt1 }) };
        }
        public override List<Brep> GetObject3D(Plane plane)
        {
            Curve curve2d = GetSideCurve();
            curve2d.Rotate(-Math.PI / 2, Vector3d.XAxis, Point3d.Origin);
            // The shift of Thickness/2 along Y comes before an extrusion of depth Thickness, which
            // matches the hole's Y size before its clearance.
            curve2d.Translate(new Vector3d(0, Thickness / 2, 0));
            Brep brep = Extrusion.Create(curve2d, Thickness, true).ToBrep();
            brep.Transform(Transform.PlaneToPlane(Plane.WorldXY, plane));
            return new List<Brep>() { brep };
        }
    }
}
