/*
 * Builds the geometry for a straight connector between two parallel sheets. The parts are a closed
 * side profile with a tab SlotWidth wide and SheetThickness high at each end, a 3D curve and an
 * extruded solid placed on a caller's plane, and two origin-centred rectangles for the sheet
 * cutouts. GetSideCurve is the single source of the profile. GetCurve2D returns the profile flat,
 * while GetCurve3D and GetObject3D stand it in the XZ plane and then map it from WorldXY onto the
 * plane. Every call builds new curves.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace ELDEREX.Make
{
    public class SliceConnectorBasic : SliceConnector
    {
        /// <summary>
        /// Full X extent of the profile, from -Width/2 to Width/2; GetRadius and GetNoCut2D derive
        /// from it.
        /// </summary>
        public double Width { get; }
        public double SlotWidth { get; }
        public double Thickness { get; }
        public double SheetThickness { get; }
        /// <summary>
        /// Distance between the middles of the two tabs: with SheetDistance 20 and SheetThickness
        /// 3, GetSideCurve puts the tab middles at y 0 and y -20.
        /// </summary>
        public double SheetDistance { get; }
        /// <summary>
        /// Clearance added on every side of the hole rectangle and on the Y sides of the no-cut
        /// rectangle.
        /// </summary>
        public double OffsetInSheet { get; }
        public SliceConnectorBasic(double width, double slotWidth, double thickness, double sheetThickness, double sheetDistance, double offsetInSheet)
        {
            Width = width;
            SlotWidth = slotWidth;
            Thickness = thickness;
            SheetThickness = sheetThickness;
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
            // The hole is the tab's cross-section (SlotWidth by Thickness) grown by OffsetInSheet
            // per side; SlotWidth 10, Thickness 3 and offset 0.1 give a 10.2 by 3.2 rectangle
            // centred on the origin.
            Point3d pt1 = new Point3d(-SlotWidth / 2 - OffsetInSheet, Thickness / 2 + OffsetInSheet, 0);
            Point3d pt2 = new Point3d(SlotWidth / 2 + OffsetInSheet, Thickness / 2 + OffsetInSheet, 0);
            Point3d pt3 = new Point3d(SlotWidth / 2 + OffsetInSheet, -Thickness / 2 - OffsetInSheet, 0);
            Point3d pt4 = new Point3d(-SlotWidth / 2 - OffsetInSheet, -Thickness / 2 - OffsetInSheet, 0);


            // Repeating pt1 as the last point closes the polyline.
            return new List<Curve>() { new PolylineCurve(new List<Point3d>() { pt1, pt2, pt3, pt4, pt1 }) };
        }

        private Curve GetSideCurve()
        {
            List<Curve> curves = new List<Curve>();
            double width = Width / 2;
            double slotWidth = SlotWidth / 2;
            // Traced left to right, the points form a base line on y 0 with a raised tab in the
            // middle, SlotWidth wide and SheetThickness high.
            Point3d pt1 = new Point3d(-width, 0, 0);
            Point3d pt2 = new Point3d(-slotWidth, 0, 0);
            Point3d pt3 = new Point3d(-slotWidth, SheetThickness, 0);
            Point3d pt4 = new Point3d(slotWidth, SheetThickness, 0);
            Point3d pt5 = new Point3d(slotWidth, 0, 0);
            Point3d pt6 = new Point3d(width, 0, 0);

            curves.Add(new LineCurve(pt1, pt2));
            curves.Add(new LineCurve(pt2, pt3));
            curves.Add(new LineCurve(pt3, pt4));
            curves.Add(new LineCurve(pt4, pt5));
            curves.Add(new LineCurve(pt5, pt6));
            Curve curve1 = Curve.JoinCurves(curves, 0.001, true)[0];
            // Rotate changes a curve in place, so a duplicate keeps curve1 unrotated for the join.
            Curve curve1flip = curve1.DuplicateCurve();
            // This half turn maps (x, y) to (-x, -(SheetDistance - SheetThickness) - y): with 20
            // and 3, the base lands at y -17 and the tab top at y -20, and the copy runs from x
            // Width/2 back to -Width/2.
            curve1flip.Rotate(Math.PI, Vector3d.ZAxis, new Point3d(0, -(SheetDistance - SheetThickness) / 2, 0));
            // These two vertical edges join curve1's right end to the copy's start and the copy's
            // end back to curve1's start, closing the outline.
            Curve curve2Dflip = new LineCurve(curve1.PointAtEnd, curve1flip.PointAtStart);
            Curve curve3Dflip = new LineCurve(curve1flip.PointAtEnd, curve1.PointAtStart);
            Curve crutve2DflipJoin = Curve.JoinCurves(new List<Curve>() { curve1, curve2Dflip , curve1flip, curve3Dflip }, 0.001, false)[0];
            // Shifting down by half of SheetThickness puts the first tab's middle at y 0 and the
            // second at y -SheetDistance.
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
            // A -90 degree turn about X sends (x, y, 0) to (x, 0, -y), so after PlaneToPlane the
            // second tab lies SheetDistance along the target plane's normal.
            curve2d.Rotate(-Math.PI / 2, Vector3d.XAxis, Point3d.Origin);
            curve2d.Transform(Transform.PlaneToPlane(Plane.WorldXY, plane));
            return new List<Curve>() { curve2d };
        }
        public override List<Brep> GetObject3D(Plane plane)
        {
            Curve curve2d = GetSideCurve();
            curve2d.Rotate(-Math.PI / 2, Vector3d.XAxis, Point3d.Origin);
            // The extrusion depth is Thickness, the same size the hole rectangle uses in Y before
            // clearance.
            curve2d.Translate(new Vector3d(0, Thickness / 2, 0));
            Brep brep = Extrusion.Create(curve2d, Thickness, true).ToBrep();
            brep.Transform(Transform.PlaneToPlane(Plane.WorldXY, plane));
            return new List<Brep>() { brep };
        }
        public override List<Curve> GetNoCut2D()
        {
            // Spans the full Width in X with no clearance, and Thickness plus OffsetInSheet per
            // side in Y.
            Point3d pt1 = new Point3d(-Width / 2, Thickness / 2 + OffsetInSheet, 0);
            Point3d pt2 = new Point3d(Width / 2, Thickness / 2 + OffsetInSheet, 0);
            Point3d pt3 = new Point3d(Width / 2, -Thickness / 2 - OffsetInSheet, 0);
            Point3d pt4 = new Point3d(-Width / 2, -Thickness / 2 - OffsetInSheet, 0);


            return new List<Curve>() { new PolylineCurve(new List<Point3d>() { pt1, pt2, pt3, pt4, pt1 }) };
        }
    }
}
