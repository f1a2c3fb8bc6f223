/*
 * Produces the cut geometry of a connector built from NClicks repeated click profiles. It gives
 * rectangular slots around the origin, a no-cut outline, a flat strip outline with stadium-shaped
 * holes, and that outline turned into 3D as a curve or an extruded solid. The constructor derives
 * the angle between slots, the gap length distanceBetween and the slot distance from the centre,
 * which later methods read. GetCurve2D, GetCurve3D and GetObject3D rebuild the flat outline
 * through GetSideCurve on every call.
 */
using System.Collections.Generic;
using Rhino.DocObjects;

namespace ELDEREX.Make
{
    public class SliceConnectorClickMultiple : SliceConnector
    {
        private double AngleBetweenConnector;
        public double Width { get; }
        public double SlotWidth { get; }
        public double Thickness { get; }
        public double GripLateralMovement { get; }
        public double GripDepth { get; }
        public double GripHeight { get; }
        public double GripAngle { get; }
        public double GripInclinationAngle { get; }
        public double SheetThickness { get; }
        public double SheetDistance { get; }

        public double OffsetInSheet { get; }

        private double distanceBetween;

        private double shiftOfLineFromCenter;

        public int NClicks { get; }

        public double BendMeanRadius { get; }

        public double HeightOfBend { get; }

        public SliceConnectorClickMultiple(double width, double slotWidth, double thickness, double gripLateralMovement,
            double gripDepth, double gripHeight, double gripAngle, double gripInclinationAngle, double sheetThickness, double sheetDistance, double offsetInSheet, 
            int _nclicks, double radiusBend, double heightBend)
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
            NClicks = _nclicks;
            BendMeanRadius = radiusBend;
            HeightOfBend = heightBend;

            // The angle between slots is 2π/NClicks, so 4 clicks give 90°. With 2 clicks it is π/2
            // instead of π, which makes the two slots perpendicular.
            AngleBetweenConnector = 2 * System.Math.PI / NClicks;

            if(NClicks == 2)
            {
                AngleBetweenConnector = System.Math.PI / NClicks;
            }

            // Arc length of the bend radius over that angle: radius 1 and 90° give about 1.571. It
            // sets the gap between click copies in the flat outline and the width of its holes.
            distanceBetween = radiusBend * AngleBetweenConnector;

            // Apothem of a regular NClicks-gon with side Width, plus the bend radius: 4 clicks and
            // Width 10 give 5 + BendMeanRadius. For 2 clicks tan(π/2) is huge and the term tends
            // to 0, so Width/2 is used instead.
            shiftOfLineFromCenter = Width / (2.0 * System.Math.Tan(System.Math.PI / NClicks)) + BendMeanRadius;

            if (NClicks == 2)
            {
                shiftOfLineFromCenter = Width / 2f + BendMeanRadius;
            }

        }

        public override double GetSheetDistance()
        {
            return SheetDistance;
        }

        /// <summary>
        /// Equals shiftOfLineFromCenter only when NClicks is 2.
        /// </summary>
        public override double GetRadius()
        {
            return Width/2+BendMeanRadius;
        }

        public override double GetSheetThickness()
        {
            return SheetThickness;
        }

        public override List<Rhino.Geometry.Curve> GetHole2D()
        {
            // A SlotWidth by Thickness rectangle centred on the origin, grown by OffsetInSheet on
            // every side. For example, 10 by 2 with offset 0.1 gives 10.2 by 2.2.
            var a = new Rhino.Geometry.Point3d(-SlotWidth / 2- OffsetInSheet, Thickness / 2+ OffsetInSheet, 0);
            var b = new Rhino.Geometry.Point3d( SlotWidth / 2+ OffsetInSheet, Thickness / 2+ OffsetInSheet, 0);
            var c = new Rhino.Geometry.Point3d( SlotWidth / 2+ OffsetInSheet, -Thickness / 2- OffsetInSheet, 0);
            var d = new Rhino.Geometry.Point3d(-SlotWidth / 2- OffsetInSheet, -Thickness / 2- OffsetInSheet, 0);

            var curve = new Rhino.Geometry.PolylineCurve(new List<Rhino.Geometry.Point3d>() { a, b, c, d, a });


            // Moves the slot out along +Y to shiftOfLineFromCenter before the copies are rotated
            // about the origin.
            curve.Transform(Rhino.Geometry.Transform.Translation(0, shiftOfLineFromCenter, 0));


            var resultTmp = new List<Rhino.Geometry.Curve>();

            // Two clicks give one slot at 0° and one rotated 90°. Otherwise NClicks slots sit at
            // multiples of AngleBetweenConnector.
            if (NClicks == 2)
            {
                resultTmp.Add(curve);

                var tempCurve = curve.DuplicateCurve();
                tempCurve.Rotate(System.Math.PI / 2, Rhino.Geometry.Vector3d.ZAxis, Rhino.Geometry.Point3d.Origin);

                resultTmp.Add(tempCurve);
                return resultTmp;
            }
            for (int i = 0; i < NClicks; ++i)
            {
                var angle = i * AngleBetweenConnector;
                var tempCurve = curve.DuplicateCurve();

                tempCurve.Rotate(angle, Rhino.Geometry.Vector3d.ZAxis, Rhino.Geometry.Point3d.Origin);

                resultTmp.Add(tempCurve);
            }

            return resultTmp;
        }

        private List<Rhino.Geometry.Curve> GetSideCurve()
        {
            var resultTmp = new List<Rhino.Geometry.Curve>();

            // Makes one copy of the click profile per click, each shifted a further Width +
            // distanceBetween along X.
            var clickCurve = GetClickCurve(Width, GripLateralMovement, SlotWidth, GripAngle, GripHeight, GripInclinationAngle, GripDepth, SheetThickness, OffsetInSheet);


            for (int i = 0; i < NClicks; ++i)
            {
                var tempCurve = clickCurve.DuplicateCurve();
                tempCurve.Transform(Rhino.Geometry.Transform.Translation(new Rhino.Geometry.Vector3d(i * (Width + distanceBetween), 0, 0)));
                resultTmp.Add(tempCurve);
            }

            // Each gap is bridged by an arc through the gap midpoint lowered by distanceBetween/2,
            // so the arc bows toward −Y.
            for (int i = 0; i < NClicks - 1; ++i)
            {
                var startPoint = resultTmp[i].PointAtEnd;
                var endPoint = resultTmp[i + 1].PointAtStart;
                var arc = new Rhino.Geometry.ArcCurve(new Rhino.Geometry.Arc(startPoint, (startPoint + endPoint) / 2f - Rhino.Geometry.Vector3d.YAxis * distanceBetween / 2f, endPoint));
                resultTmp.Add(arc);
            }

            // The joined chain is mirrored across the XZ plane (Y flipped) and moved down by
            // SheetDistance − SheetThickness. Two lines then join the ends of both chains into one
            // outline.
            var curve = Rhino.Geometry.Curve.JoinCurves(resultTmp)[0];

            var curve2 = curve.DuplicateCurve();
            curve2.Transform(Rhino.Geometry.Transform.Mirror(Rhino.Geometry.Plane.WorldZX));
            curve2.Transform(Rhino.Geometry.Transform.Translation(-(SheetDistance - SheetThickness) * Rhino.Geometry.Vector3d.YAxis));

            var curve3 = new Rhino.Geometry.LineCurve(curve.PointAtEnd, curve2.PointAtEnd);
            var curve4 = new Rhino.Geometry.LineCurve(curve2.PointAtStart, curve.PointAtStart);

            var listFinal = Rhino.Geometry.Curve.JoinCurves(new List<Rhino.Geometry.Curve>() { curve, curve3, curve2, curve4 }, 0.001, false);

            var result = new List<Rhino.Geometry.Curve>();

            result.AddRange(listFinal);

            // Each hole is a stadium distanceBetween wide with half-circle ends of radius
            // distanceBetween/2, centred at Y = −totalHeight/2 and starting at X = Width/2. For
            // example, SheetDistance 30, SheetThickness 3, distanceBetween 2 and HeightOfBend 5
            // give totalHeight 27 and holeLength 27 − 4 − 5 = 18. No holes are made when
            // holeLength is not positive.
            var radius = distanceBetween / 2f;

            var totalHeight = SheetDistance - SheetThickness;
            var holeLength = totalHeight - 4 * radius - HeightOfBend;

            SingletonLog.Instance.AddLog("radius =" +radius.ToString());
            SingletonLog.Instance.AddLog("totalHeight =" + totalHeight.ToString());
            SingletonLog.Instance.AddLog("SheetDistance =" + SheetDistance.ToString());
            SingletonLog.Instance.AddLog("HeightOfBend =" + HeightOfBend.ToString());
            SingletonLog.Instance.AddLog("holeLength =" + holeLength.ToString());

            if (holeLength > 0)
            {
                var line = new Rhino.Geometry.LineCurve(new Rhino.Geometry.Point3d(Width / 2, -totalHeight / 2 - holeLength / 2, 0), new Rhino.Geometry.Point3d(Width / 2, -totalHeight / 2 + holeLength / 2, 0));
                var line2 = new Rhino.Geometry.LineCurve(new Rhino.Geometry.Point3d(Width / 2 + distanceBetween, -totalHeight / 2 + holeLength / 2, 0), new Rhino.Geometry.Point3d(Width / 2 + distanceBetween, -totalHeight / 2 - holeLength / 2, 0));

                var arc1 = new Rhino.Geometry.ArcCurve(new Rhino.Geometry.Arc(line.PointAtEnd, (line.PointAtEnd+line2.PointAtStart)/2.0 + Rhino.Geometry.Vector3d.YAxis * radius, line2.PointAtStart));
                var arc2 = new Rhino.Geometry.ArcCurve(new Rhino.Geometry.Arc(line2.PointAtEnd, (line2.PointAtEnd + line.PointAtStart) / 2.0 - Rhino.Geometry.Vector3d.YAxis * radius, line.PointAtStart));

                var holes = Rhino.Geometry.Curve.JoinCurves(new List<Rhino.Geometry.Curve>() { line,arc1, line2, arc2 },0.001);

                SingletonLog.Instance.AddLog("holesJoined =" + holes.Length.ToString());

                if (holes != null&& holes.Length > 0)
                {
                    // One hole per gap between clicks (NClicks − 1), each shifted by the click
                    // pitch. If the pieces do not join, only the single unjoined set is added.
                    for (int i = 0; i < NClicks - 1; ++i)
                    {
                        var tempCurve = holes[0].DuplicateCurve();
                        tempCurve.Transform(Rhino.Geometry.Transform.Translation(Rhino.Geometry.Vector3d.XAxis * (Width + distanceBetween) * i));
                        result.Add(tempCurve);
                    }
                }
                else
                {
                    result.AddRange(new List<Rhino.Geometry.Curve>() { line, arc1, line2, arc2 });
                }
            }

            return result;
        }

        public override List<Rhino.Geometry.Curve> GetNoCut2D()
        {
            var resultTmp = new List<Rhino.Geometry.Curve>();

            // With two clicks, a square of half-size Width/2 + BendMeanRadius + SlotWidth/2 around
            // the origin. Otherwise, a circle reaching Thickness beyond the slot distance.
            if(NClicks == 2)
            {
                var size = Width / 2 + BendMeanRadius + SlotWidth / 2;
                var points = new List<Rhino.Geometry.Point3d>()
                {
                    new Rhino.Geometry.Point3d(-size,-size,0),
                    new Rhino.Geometry.Point3d( size,-size,0),
                    new Rhino.Geometry.Point3d( size, size,0),
                    new Rhino.Geometry.Point3d(-size, size,0),
                    new Rhino.Geometry.Point3d(-size,-size,0)
                };
                resultTmp.Add(new Rhino.Geometry.PolylineCurve(points));
                return resultTmp;
            }


            resultTmp.Add(new Rhino.Geometry.Circle(Rhino.Geometry.Point3d.Origin, shiftOfLineFromCenter + Thickness).ToNurbsCurve());

            return resultTmp;
        }

        public override List<Rhino.Geometry.Curve> GetCurve2D()
        {
            return GetSideCurve();
        }

        public override List<Rhino.Geometry.Curve> GetCurve3D(Rhino.Geometry.Plane plane)
        {
            // Takes the first curve, which is the joined outline when that join succeeded. The
            // −90° turn about X maps (x, y, 0) to (x, 0, −y), so parts at negative Y rise to
            // positive Z before being mapped onto plane.
            var curve = GetSideCurve()[0];

            curve.Rotate(-System.Math.PI / 2, Rhino.Geometry.Vector3d.XAxis, Rhino.Geometry.Point3d.Origin);
            curve.Transform(Rhino.Geometry.Transform.PlaneToPlane(Rhino.Geometry.Plane.WorldXY, plane));

            return new List<Rhino.Geometry.Curve>() { curve };
        }

        public override List<Rhino.Geometry.Brep> GetObject3D(Rhino.Geometry.Plane plane)
        {

            var curve = GetSideCurve()[0];

            curve.Rotate(-System.Math.PI / 2, Rhino.Geometry.Vector3d.XAxis, Rhino.Geometry.Point3d.Origin);
            // After the turn the outline lies in the plane y = 0. It is moved to y = Thickness/2,
            // extruded by Thickness with capped ends, and the solid is then mapped onto plane.
            curve.Translate(new Rhino.Geometry.Vector3d(0, Thickness / 2, 0));
            var brep = Rhino.Geometry.Extrusion.Create(curve, Thickness, true).ToBrep();
            brep.Transform(Rhino.Geometry.Transform.PlaneToPlane(Rhino.Geometry.Plane.WorldXY, plane));

            return new List<Rhino.Geometry.Brep>() { brep };
        }
    }
}
