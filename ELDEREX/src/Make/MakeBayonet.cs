/*
 * Builds bayonet slot outlines: an arc slot around the origin with rounded ends, merged with a
 * round entry hole at its start, then copied evenly around the origin and mapped onto BasePlane.
 * All the work happens once in the constructor through Compute. Results are read from Curves,
 * BaseSlotCurve and IsValid. These stay empty, null and false when NumberOfHoles is not positive
 * or a join or union fails.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELDEREX.Make
{
    public class MakeBayonet
    {
        public Plane BasePlane { get; }
        public double Radius_mm { get; }
        public double AngleOfTurn_deg { get; }
        public double RadiusMax_mm { get; }
        public double RadiusMin_mm { get; }
        public int NumberOfHoles { get; }
        public double Tolerance { get; }
        public List<Curve> Curves { get; private set; }
        public Curve BaseSlotCurve { get; private set; }
        public bool IsValid { get; private set; }

        public MakeBayonet(Plane basePlane, double radius_mm, double angleOfTurn_deg,
            double radiusMax_mm, double radiusMin_mm, int numberOfHoles, double tolerance = 0.01)
        {
            BasePlane = basePlane;
            Radius_mm = radius_mm;
            AngleOfTurn_deg = angleOfTurn_deg;
            RadiusMax_mm = radiusMax_mm;
            RadiusMin_mm = radiusMin_mm;
            NumberOfHoles = numberOfHoles;
            Tolerance = tolerance;
            Curves = new List<Curve>();
            Compute();
        }

        private void Compute()
        {
            if (NumberOfHoles <= 0)
                return;

            double angleRad = AngleOfTurn_deg * Math.PI / 180.0;
            // The slot is centred on radius Radius_mm and is 2·RadiusMin_mm wide: Radius 20 with
            // RadiusMin 2 gives arcs at 18 and 22. The inner radius never drops below 0.001.
            double innerRadius = Math.Max(0.001, Radius_mm - RadiusMin_mm);
            double outerRadius = Radius_mm + RadiusMin_mm;
            var innerArc = new Arc(new Circle(Point3d.Origin, innerRadius), new Interval(0, angleRad));
            var outerArc = new Arc(new Circle(Point3d.Origin, outerRadius), new Interval(0, angleRad));
            Curve innerBoltCurve = innerArc.ToNurbsCurve();
            Curve outerBoltCurve = outerArc.ToNurbsCurve();

            // On crée 2 arcs pour relier les 2 « extrémités » du bolt

            //  Il faut récupérer le tangent en PointAtStart/PointAtEnd des courbes internes.
            Vector3d tangentIn1 = innerBoltCurve.TangentAtStart;  // premier point
            Vector3d tangentIn2 = innerBoltCurve.TangentAtEnd;    // dernier point

            // Arc(start, tangente, end) : au début la tangente est inversée
            Arc leftArc = new Arc(innerBoltCurve.PointAtStart, -tangentIn1, outerBoltCurve.PointAtStart);
            Arc rightArc = new Arc(innerBoltCurve.PointAtEnd, tangentIn2, outerBoltCurve.PointAtEnd);


            // Maintenant, on peut joindre tout ça
            //   innerBoltCurve, outerBoltCurve, leftArc, rightArc
            var boltCurvesToMerge = new List<Curve>
            {
                innerBoltCurve,
                outerBoltCurve,
                leftArc.ToNurbsCurve(),
                rightArc.ToNurbsCurve()
            };

            var joinedList = Curve.JoinCurves(boltCurvesToMerge, Tolerance);
            if (joinedList == null || joinedList.Length == 0)
                return;


            // Fusion (union booléenne) avec le disque centré en (Radius_mm, 0)
            var originCircle = new Circle(new Point3d(Radius_mm, 0, 0), RadiusMax_mm);
            Curve circleCurve = new ArcCurve(originCircle);

            var curves = new List<Curve>() { circleCurve, joinedList[0] };

            var joinResult = Curve.CreateBooleanUnion(curves, Tolerance);
            if (joinResult == null || joinResult.Length == 0)
                return;

            BaseSlotCurve = joinResult[0];

            // 3) Rotation pour dupliquer
            var output = new List<Curve>();
            for (int i = 0; i < NumberOfHoles; i++)
            {
                // Copies are spaced evenly, so 3 holes sit at 0°, 120° and 240°. Rotation happens
                // in WorldXY before mapping onto BasePlane, so BaseSlotCurve itself stays in
                // WorldXY.
                double curveAngle = (i * Math.PI * 2.0) / NumberOfHoles;

                var dupCurve = BaseSlotCurve.DuplicateCurve();
                dupCurve.Transform(Transform.Rotation(curveAngle, Vector3d.ZAxis, Point3d.Origin));
                dupCurve.Transform(Transform.PlaneToPlane(Plane.WorldXY, BasePlane));
                output.Add(dupCurve);
            }

            Curves = output;
            IsValid = Curves.Count > 0;
        }
    }
}
