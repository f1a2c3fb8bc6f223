/*
 * Draws numbers as Cistercian numeral glyphs made of straight line segments, optionally turned
 * into outlines with a given thickness. A number is split into groups of four decimal digits, and
 * each group becomes one glyph built around a vertical stem. The unit, ten, hundred and thousand
 * digits go in the upper-right, upper-left, lower-right and lower-left quadrants, made by
 * mirroring one set of unit strokes. Glyphs are laid out one unit apart along X in a local frame.
 * They are then aligned, scaled and mapped onto a target plane, and thickened into outlines if
 * requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino;
using Rhino.Geometry;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.LinearAlgebra.Solvers;
using MathNet.Numerics.LinearAlgebra.Factorization;
using MathNet.Numerics.LinearAlgebra.Complex;
using MathNet.Numerics;

namespace ELDEREX
{
    public static class CistercianNumber
    {
        /// <summary>
        /// Builds the placed glyph lines through CistercianLinesExtended. When thickness exceeds
        /// tolerance, it replaces them with closed outlines made by offsetting the lines in the
        /// given plane, with round ends and joins.
        /// </summary>
        public static List<Rhino.Geometry.Curve> CistercianThickenedLinesExtended(int number, Plane plane, double size, int H, int V, bool underLine, double thickness, double tolerance) // V 0big. 1top 2bottom, H 0big 1left 2right
        {
            List<Curve> lines = CistercianLinesExtended(number, plane, size, H, V, underLine);
            // A thickness at or below tolerance counts as zero, so the bare centerlines are
            // returned and no offset is attempted.
            if (thickness > tolerance)
            {

                List<Rhino.Geometry.Polyline> outerPolylines;
                List<Rhino.Geometry.Polyline> innerPolylines;
                // The curves are flattened to polylines within tolerance because the offset takes
                // polylines. Offsetting by half the thickness on each side gives an outline whose
                // full width is the thickness.
                ClipperLib.Polyline3D.Offset(
                    CurveTools.ConvertCurvesToPolyline(lines, tolerance),
                    ClipperLib.Polyline3D.OpenFilletType.Round,
                    ClipperLib.Polyline3D.ClosedFilletType.Round,
                    thickness / 2.0,
                    plane, tolerance,
                    out outerPolylines,
                    out innerPolylines);

                // Outer polylines are listed before inner ones, so callers get every outer
                // boundary first and then any inner boundaries.
                List<Rhino.Geometry.Curve> polylines = new List<Curve>();
                foreach (Polyline poly in outerPolylines)
                    polylines.Add(poly.ToPolylineCurve());

                foreach (Polyline poly in innerPolylines)
                    polylines.Add(poly.ToPolylineCurve());

                return polylines;
            }
            else
            {
                return lines;
            }
        }

        /// <summary>
        /// Lays out the number in the local frame and aligns its bounding box to the origin
        /// according to H and V. It then scales the result by size about the origin and maps
        /// WorldXY onto plane, giving one NURBS line curve per segment.
        /// </summary>
        public static List<Rhino.Geometry.Curve> CistercianLinesExtended(int number, Plane plane, double size, int H, int V, bool AddUnderline) // V 0big. 1top 2bottom, H 0big 1left 2right
        {
            List<Rhino.Geometry.Line> cistercianBasicExtended = CistercianBasicExtended(number, AddUnderline);

            List<Rhino.Geometry.Point3d> lst_pts = new List<Point3d>();
            foreach (Line line in cistercianBasicExtended)
            {
                lst_pts.Add(line.From);
                lst_pts.Add(line.To);
            }

            // The box comes from the drawn segment endpoints only, so its extent depends on which
            // strokes the number uses. The stem always spans Y from -0.5 to 0.5, and the underline
            // extends it down to -0.6.
            BoundingBox bb = new BoundingBox(lst_pts);

            // Any H other than 1 or 2 centers the box on X. H = 1 shifts it a further half width
            // left, so its right edge lands on X = 0, and H = 2 puts its left edge there. For one
            // glyph spanning -1/3 to 1/3, H = 1 gives a shift of -1/3, leaving it on -2/3 to 0.
            double tranX = -bb.Center.X;
            if (H == 1)
                tranX = -bb.Center.X - bb.Diagonal.X / 2.0;
            if (H == 2)
                tranX = -bb.Center.X + bb.Diagonal.X / 2.0;

            // V = 1 moves the box up so its bottom edge sits on Y = 0, and V = 2 moves it down so
            // its top edge does. Any other value centers it.
            double tranY = -bb.Center.Y;
            if (V == 1)
                tranY = -bb.Center.Y + bb.Diagonal.Y / 2.0;
            if (V == 2)
                tranY = -bb.Center.Y - bb.Diagonal.Y / 2.0;


            Transform trans = Transform.Translation(new Rhino.Geometry.Vector3d(tranX, tranY, 0.0));
            Transform scale = Transform.Scale(new Point3d(0, 0, 0), size);

            // Transforms compose right to left: the translation first, then the scale about the
            // origin, then the WorldXY-to-plane mapping. So size multiplies a frame where one
            // glyph is 2/3 wide and 1 tall.
            Transform orientBill = Transform.PlaneToPlane(Plane.WorldXY, plane) * scale * trans;

            List<Rhino.Geometry.Curve> lines = new List<Curve>();
            foreach (Rhino.Geometry.Line line in cistercianBasicExtended)
            {
                // Line is a struct, so the transform changes this loop copy, which is then
                // converted and stored.
                line.Transform(orientBill);
                lines.Add(line.ToNurbsCurve());
            }
            return lines;
        }

        /// <summary>
        /// Produces the glyphs for number in the local frame, each four-digit group one unit
        /// further along X than the previous, with an optional minus sign in front.
        /// </summary>
        public static List<Rhino.Geometry.Line> CistercianBasicExtended(int number, bool underLine)
        {
            List<Rhino.Geometry.Line> billLines = new List<Line>();

            double transX = 1; // spacing number
            double cumul = 0;

            if (number < 0)
            {
                // The minus sign is a horizontal bar through the origin as wide as a glyph, and it
                // pushes the first glyph one unit to the right.
                billLines.Add(new Rhino.Geometry.Line(new Point3d(-1.0 / 3.0, 0, 0), new Point3d(1.0 / 3.0, 0, 0)));  // minus sign for negative numbers
                cumul = transX;
            }

            // Groups come most significant first. For example, -12345 draws the bar, then the
            // glyph for 1 at X = 1, then the glyph for 2345 at X = 2.
            List<int> digits = GetDigits0to9999(Math.Abs(number));
            for (int d = 0; d < digits.Count; d++)
            {
                Transform trans = Transform.Translation(new Rhino.Geometry.Vector3d(cumul, 0, 0));

                List<Rhino.Geometry.Line> lines = CistercianBasic(digits[d], underLine);
                foreach (Line line in lines)
                {
                    line.Transform(trans);
                    billLines.Add(line);
                }

                cumul += transX;
            }
            return billLines;
        }

        /// <summary>
        /// Splits a non-negative value into base-10000 groups, most significant first. It walks the
        /// digits from least significant and sums each run of four with weights 1, 10, 100 and
        /// 1000. For 12345, the reversed digits 5,4,3,2,1 give 2345 after the fourth digit and 1
        /// from the leftover, returned as [1, 2345].
        /// </summary>
        public static List<int> GetDigits0to9999(int input)
        {
            List<int> listDigits = GetDigits(Math.Abs(input));
            listDigits.Reverse();

            List<int> listDigits4 = new List<int>();

            int numerourof4 = 0;
            bool endDigitAlreadyAdded = false;

            for (int i = 0; i < listDigits.Count; i++)
            {
                int d = i;

                if (endDigitAlreadyAdded)
                    endDigitAlreadyAdded = false; // a new group of 4 digits has started

                int power = 1;
                // The digit's position within its run of four sets its weight, so positions 0, 4
                // and 8 all get weight 1.
                if (d % 4 % 4 == 1)
                    power = 10;
                if (d % 4 % 4 == 2)
                    power = 100;
                if (d % 4 % 4 == 3)
                    power = 1000;

                numerourof4 += listDigits[d] * power;

                // Every fourth digit closes a run: the group is stored and a new sum begins.
                if (d % 4 % 4 == 3) // end number of 4 digits
                {
                    listDigits4.Add(numerourof4);
                    numerourof4 = 0;
                    endDigitAlreadyAdded = true; // the group is already stored
                }
            }

            // A trailing partial run is stored here. When the digit count is a multiple of four,
            // the last run is already stored, so 1234 yields [1234] and not [1234, 0]. Input 0 has
            // no digits and yields [0], which draws a bare stem.
            if (!endDigitAlreadyAdded)
                listDigits4.Add(numerourof4);


            listDigits4.Reverse();
            return listDigits4;
        }

        /// <summary>
        /// Returns the decimal digits, most significant first, by repeated division by 10. Zero
        /// yields an empty list, and a negative input would yield negative remainders, so callers
        /// pass absolute values.
        /// </summary>
        public static List<int> GetDigits(int input)
        {
            int d = input;

            List<int> digits = new List<int>();

            while (d != 0)
            {
                digits.Add(d % 10);
                d = d / 10;
            }

            digits.Reverse();

            return digits;
        }


        /// <summary>
        /// Places one glyph for a value up to 9999 using fixed offsets instead of a bounding box.
        /// Before the shift, the glyph spans X -1/3 to 1/3 and Y -1/2 to 1/2. H = 1 moves it to X
        /// -2/3 to 0 and H = 2 to 0 to 2/3. V = 1 puts its top at Y = 0 and V = 2 its bottom.
        /// </summary>
        public static List<Rhino.Geometry.Line> CistercianLines(int zeroTo9999, Plane plane, double size, int H, int V, bool AddUnderline) // V 0big. 1top 2bottom, H 0big 1left 2right
        {
            double tranX = 0;
            if (H == 1)
                tranX = -1 / 3.0;
            if (H == 2)
                tranX = 1 / 3.0;

            double tranY = 0;
            if (V == 1)
                tranY = -1 / 2.0;
            if (V == 2)
                tranY = 1 / 2.0;

            Transform trans = Transform.Translation(new Rhino.Geometry.Vector3d(tranX, tranY, 0));
            Transform scale = Transform.Scale(new Point3d(0, 0, 0), size);

            // As in CistercianLinesExtended, the shift happens first, then the scale by size, then
            // the plane mapping.
            Transform orientBill = Transform.PlaneToPlane(Plane.WorldXY, plane) * scale * trans;

            List<Rhino.Geometry.Line> cistercianBasic = CistercianBasic(zeroTo9999, AddUnderline);
            List<Rhino.Geometry.Line> lines = new List<Line>();
            foreach (Rhino.Geometry.Line line in cistercianBasic)
            {
                line.Transform(orientBill);
                lines.Add(line);
            }
            return lines;
        }

        /// <summary>
        /// Returns the strokes for one unit digit in the upper-right quadrant, between the stem at
        /// X = 0 and X = 1/3 and from Y = 1/6 to 0.5. The points are two stem points (up at 0.5,
        /// top at 1/6) and their counterparts on the right edge.
        /// </summary>
        public static List<Rhino.Geometry.Line> CistercianBasicUnit(int oneToNine)
        {
            Rhino.Geometry.Point3d top = new Point3d(0, 1.0 / 6, 0);     // 2 
            Rhino.Geometry.Point3d right = new Point3d(1.0 / 3, 1.0 / 6, 0);      // 2 
            Rhino.Geometry.Point3d rightUp = new Point3d(1.0 / 3, 0.5, 0);      // 1 
            Rhino.Geometry.Point3d up = new Point3d(0, 0.5, 0);     // 1 

            List<Rhino.Geometry.Line> lines = new List<Rhino.Geometry.Line>();
            // Digits 5, 7, 8 and 9 combine single strokes: 5 is 4 plus 1, 7 is 1 plus 6, 8 is 2
            // plus 6, and 9 is 1, 2 and 6. Zero or any value outside 1 to 9 matches no case and
            // yields an empty list, so that quadrant draws nothing.
            switch (oneToNine)
            {
                case 1:
                    lines.Add(new Rhino.Geometry.Line(up, rightUp));
                    break; // 1
                case 2:
                    lines.Add(new Rhino.Geometry.Line(top, right));
                    break; // 2
                case 3:
                    lines.Add(new Rhino.Geometry.Line(up, right));
                    break; // 3 sup exte
                case 4:
                    lines.Add(new Rhino.Geometry.Line(top, rightUp));
                    break; // 4 sup inter
                case 5:
                    lines.Add(new Rhino.Geometry.Line(top, rightUp));
                    lines.Add(new Rhino.Geometry.Line(up, rightUp));
                    break; // 5
                case 6:
                    lines.Add(new Rhino.Geometry.Line(rightUp, right));
                    break; // 6
                case 7:
                    lines.Add(new Rhino.Geometry.Line(up, rightUp));
                    lines.Add(new Rhino.Geometry.Line(rightUp, right));
                    break; // 7 sup+bottExte
                case 8:
                    lines.Add(new Rhino.Geometry.Line(top, right));
                    lines.Add(new Rhino.Geometry.Line(rightUp, right));
                    break; // 8 
                case 9:
                    lines.Add(new Rhino.Geometry.Line(top, right));
                    lines.Add(new Rhino.Geometry.Line(rightUp, right));
                    lines.Add(new Rhino.Geometry.Line(up, rightUp));
                    break; // 9
            }

            return lines;
        }

        /// <summary>
        /// Mirroring across WorldYZ negates X, moving the unit strokes into the upper-left quadrant
        /// for the tens digit.
        /// </summary>
        public static List<Rhino.Geometry.Line> CistercianBasicTen(int oneToNine)
        {
            List<Rhino.Geometry.Line> lines = new List<Line>();
            foreach (Line line in CistercianBasicUnit(oneToNine))
            {
                line.Transform(Rhino.Geometry.Transform.Mirror(Plane.WorldYZ));
                lines.Add(line);
            }
            return lines;
        }

        /// <summary>
        /// Mirroring across WorldZX negates Y, placing the strokes in the lower-right quadrant for
        /// the hundreds digit.
        /// </summary>
        public static List<Rhino.Geometry.Line> CistercianBasicHundred(int oneToNine)
        {
            List<Rhino.Geometry.Line> lines = new List<Line>();
            foreach (Line line in CistercianBasicUnit(oneToNine))
            {
                line.Transform(Rhino.Geometry.Transform.Mirror(Plane.WorldZX));
                lines.Add(line);
            }
            return lines;
        }

        /// <summary>
        /// Applying both mirrors negates X and Y, giving the lower-left quadrant for the thousands
        /// digit.
        /// </summary>
        public static List<Rhino.Geometry.Line> CistercianBasicThousand(int oneToNine)
        {
            List<Rhino.Geometry.Line> lines = new List<Line>();
            foreach (Line line in CistercianBasicUnit(oneToNine))
            {
                line.Transform(Rhino.Geometry.Transform.Mirror(Plane.WorldZX));
                line.Transform(Rhino.Geometry.Transform.Mirror(Plane.WorldYZ));
                lines.Add(line);
            }
            return lines;
        }

        /// <summary>
        /// Assembles one glyph: the optional underline, the stem, then the strokes of each place
        /// value in its quadrant.
        /// </summary>
        public static List<Rhino.Geometry.Line> CistercianBasic(int zeroTo9999, bool AddUnderline)
        {
            List<Rhino.Geometry.Line> lines = new List<Line>();
            if (AddUnderline)
                lines.Add(new Rhino.Geometry.Line(new Point3d(-1 / 3.0, -0.6, 0), new Point3d(1 / 3.0, -0.6, 0))); // Bottom line under the digit

            // The stem is split at Y = ±1/6, where the stroke for digit 2 meets it in each
            // quadrant, so stroke ends coincide with segment ends.
            lines.Add(new Rhino.Geometry.Line(new Point3d(0, 0.5, 0), new Point3d(0, 1.0 / 6, 0)));   // Up
            lines.Add(new Rhino.Geometry.Line(new Point3d(0, 1.0 / 6, 0), new Point3d(0, -1.0 / 6, 0)));  // Middle
            lines.Add(new Rhino.Geometry.Line(new Point3d(0, -1.0 / 6, 0), new Point3d(0, -0.5, 0))); // Bottom

            // Integer division peels off each place value, so 1234 gives thousand 1, hundred 2,
            // ten 3 and unit 4. A value of 10000 or more gives a thousands count above 9, which
            // draws no thousands strokes.
            int thousand = zeroTo9999 / 1000;
            int hundred = (zeroTo9999 - thousand * 1000) / 100;
            int ten = (zeroTo9999 - thousand * 1000 - hundred * 100) / 10;
            int unit = (zeroTo9999 - thousand * 1000 - hundred * 100 - ten * 10);
            lines.AddRange(CistercianBasicThousand(thousand));
            lines.AddRange(CistercianBasicHundred(hundred));
            lines.AddRange(CistercianBasicTen(ten));
            lines.AddRange(CistercianBasicUnit(unit));

            return lines;
        }
    }
}
