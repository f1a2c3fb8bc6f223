using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace ELDEREX
{
    /// <summary>
    /// Finger-joint profiles for PlanarPolygonWithTabs. Curves are drawn in WorldXY in the frame of
    /// an edge: X runs along the edge from 0 to its length, Y points out of the face (as
    /// EdgeTabs.GetPLane gives it). The face that
    /// is the edge's RightFace gets fingers on the intervals given by GetFingers; the LeftFace,
    /// which walks the edge the other way, gets fingers on the remaining intervals. Fingers stick
    /// out of the edge by the depth and slots for the other face's fingers go as deep into it.
    /// </summary>
    public abstract class TabsAbstract
    {
        public double Thickness { get; protected set; }
        public double Length { get; protected set; }

        /// <summary>
        /// Finger intervals of the RightFace along an edge of the given length.
        /// </summary>
        protected abstract List<Interval> GetFingers(double length, int edgeNo);

        /// <summary>
        /// Depth of fingers and slots, longer when the faces meet at a sharp or flat angle.
        /// </summary>
        protected double Depth(double angle)
        {
            return Length / Math.Max(0.5, Math.Abs(Math.Sin(angle)));
        }

        private List<Interval> Complement(List<Interval> fingers, double length)
        {
            List<Interval> result = new List<Interval>();
            double start = 0;
            foreach (Interval finger in fingers)
            {
                if (finger.T0 > start) result.Add(new Interval(start, finger.T0));
                start = finger.T1;
            }
            if (start < length) result.Add(new Interval(start, length));
            return result;
        }

        private List<Interval> Reverse(List<Interval> intervals, double length)
        {
            return intervals.Select(i => new Interval(length - i.T1, length - i.T0)).Reverse().ToList();
        }

        /// <summary>
        /// Own fingers and the slots for the other face's fingers, in this face's edge frame.
        /// </summary>
        private void GetIntervals(double length, int edgeNo, bool right, out List<Interval> fingers, out List<Interval> slots)
        {
            List<Interval> rightFingers = GetFingers(length, edgeNo);
            List<Interval> leftFingers = Complement(rightFingers, length);
            fingers = right ? rightFingers : Reverse(leftFingers, length);
            slots = right ? leftFingers : Reverse(rightFingers, length);
        }

        private static Curve Rectangle(double x0, double x1, double y0, double y1)
        {
            return new PolylineCurve(new[] { new Point3d(x0, y0, 0), new Point3d(x1, y0, 0), new Point3d(x1, y1, 0), new Point3d(x0, y1, 0), new Point3d(x0, y0, 0) });
        }

        /// <summary>
        /// Profile of the edge from -half to 2*half, and if closed the region on the face side down
        /// to y = -2*half, large enough to hold the face for the intersection of all edges.
        /// </summary>
        private Curve Profile(List<Interval> fingers, List<Interval> slots, double depth, double half, bool closed)
        {
            Polyline polyline = new Polyline { new Point3d(-half, 0, 0) };
            foreach (var step in fingers.Select(i => (i, depth)).Concat(slots.Select(i => (i, -depth))).OrderBy(s => s.Item1.T0))
            {
                polyline.Add(new Point3d(step.Item1.T0, 0, 0));
                polyline.Add(new Point3d(step.Item1.T0, step.Item2, 0));
                polyline.Add(new Point3d(step.Item1.T1, step.Item2, 0));
                polyline.Add(new Point3d(step.Item1.T1, 0, 0));
            }
            polyline.Add(new Point3d(2 * half, 0, 0));
            if (closed)
            {
                polyline.Add(new Point3d(2 * half, -2 * half, 0));
                polyline.Add(new Point3d(-half, -2 * half, 0));
                polyline.Add(polyline[0]);
            }
            polyline.DeleteShortSegments(1e-9);
            return new PolylineCurve(polyline);
        }

        public Curve GetStraigthCurve(double half, bool closed)
        {
            return Profile(new List<Interval>(), new List<Interval>(), 0, half, closed);
        }

        public Curve GetCurveOnRightEdge(double angle, double length, double half, bool closed, int edgeNo)
        {
            GetIntervals(length, edgeNo, true, out List<Interval> fingers, out List<Interval> slots);
            return Profile(fingers, slots, Depth(angle), half, closed);
        }

        public Curve GetCurveOnLeftEdge(double angle, double length, double half, bool closed, int edgeNo)
        {
            GetIntervals(length, edgeNo, false, out List<Interval> fingers, out List<Interval> slots);
            return Profile(fingers, slots, Depth(angle), half, closed);
        }

        /// <summary>
        /// Fingers to add to the face (reaching half a depth into it for a clean union) and, if
        /// lateral, slots to cut. With useLast a square tab fills the corner before the edge start;
        /// Item3 tells that it was added.
        /// </summary>
        public Tuple<List<Curve>, List<Curve>, bool> GetCuttersOnRightEdge(double angle, double length, int edgeNo, bool lateral, bool useLast)
        {
            double depth = Depth(angle);
            var cutters = GetCutters(depth, length, edgeNo, true, lateral);
            if (useLast)
            {
                cutters.Item1.Add(Rectangle(-depth, 0, -depth / 2, depth));
            }
            return new Tuple<List<Curve>, List<Curve>, bool>(cutters.Item1, cutters.Item2, useLast);
        }

        public Tuple<List<Curve>, List<Curve>> GetCuttersOnLeftEdge(double angle, double length, int edgeNo, bool lateral)
        {
            return GetCutters(Depth(angle), length, edgeNo, false, lateral);
        }

        private Tuple<List<Curve>, List<Curve>> GetCutters(double depth, double length, int edgeNo, bool right, bool lateral)
        {
            GetIntervals(length, edgeNo, right, out List<Interval> fingers, out List<Interval> slots);
            List<Curve> tabs = fingers.Select(i => Rectangle(i.T0, i.T1, -depth / 2, depth)).ToList();
            List<Curve> cutters = lateral ? slots.Select(i => Rectangle(i.T0, i.T1, -depth, depth)).ToList() : new List<Curve>();
            return new Tuple<List<Curve>, List<Curve>>(tabs, cutters);
        }

        /// <summary>
        /// Intervals from relative segment lengths; every odd segment is a finger.
        /// </summary>
        protected static List<Interval> OddSegments(IList<double> segments, double length)
        {
            double total = segments.Sum();
            List<Interval> fingers = new List<Interval>();
            double x = 0;
            for (int i = 0; i < segments.Count; i++)
            {
                double next = x + segments[i] / total * length;
                if (i % 2 == 1) fingers.Add(new Interval(x, next));
                x = next;
            }
            return fingers;
        }
    }

    /// <summary>
    /// Regular fingers: the edge is split into an odd number (at least 3) of equal segments of
    /// about the given width.
    /// </summary>
    public class TabsRegular : TabsAbstract
    {
        public double Width { get; }

        public TabsRegular(double width, double length, double thickness)
        {
            Width = width;
            Length = length;
            Thickness = thickness;
        }

        protected override List<Interval> GetFingers(double length, int edgeNo)
        {
            int count = Width > 0 ? (int)Math.Round(length / Width) : 3;
            if (count % 2 == 0) count++;
            return OddSegments(Enumerable.Repeat(1.0, Math.Max(3, count)).ToList(), length);
        }
    }

    /// <summary>
    /// Two fingers per edge: segments R1, R2, R3, R2, R1 with the R2 segments as fingers. Ratios
    /// are clamped to [0.01, 0.5]; R3 = 1 - 2*R1 - 2*R2, at least Min(R1, R2), and all is then
    /// normalised so that 2*R1 + 2*R2 + R3 = 1.
    /// </summary>
    public class TabsTwo : TabsAbstract
    {
        public double Ratio1 { get; }
        public double Ratio2 { get; }

        public TabsTwo(double ratio1, double ratio2, double length, double thickness)
        {
            Ratio1 = MathTools.Clamp(ratio1, 0.01, 0.5);
            Ratio2 = MathTools.Clamp(ratio2, 0.01, 0.5);
            Length = length;
            Thickness = thickness;
        }

        protected override List<Interval> GetFingers(double length, int edgeNo)
        {
            double ratio3 = Math.Max(1 - 2 * Ratio1 - 2 * Ratio2, Math.Min(Ratio1, Ratio2));
            return OddSegments(new[] { Ratio1, Ratio2, ratio3, Ratio2, Ratio1 }, length);
        }
    }

    /// <summary>
    /// Fingers as a bar code: edge number n carries code n of the bidirectional codes (in the same
    /// shuffled order as the component lists them). Each bit is a finger, one unit long for 0 and
    /// Ratio units for 1, between gaps of one unit.
    /// </summary>
    public class TabsCodeBar : TabsAbstract
    {
        public double Ratio { get; }
        private readonly List<string> codes;

        public TabsCodeBar(double ratio, int numberOfBits, bool shuffle, int seed, double length, double thickness)
        {
            Ratio = ratio;
            Length = length;
            Thickness = thickness;
            codes = BidirectionalCode.GenerateFixedLengthUniqueBidirectionalTags(BidirectionalCode.GetMaxPossibleTags(numberOfBits), numberOfBits, "0", "1");
            if (shuffle) codes.Shuffle(new Random(seed));
        }

        protected override List<Interval> GetFingers(double length, int edgeNo)
        {
            string code = codes[Math.Abs(edgeNo) % codes.Count];
            List<double> segments = new List<double> { 1 };
            foreach (char bit in code)
            {
                segments.Add(bit == '1' ? Ratio : 1);
                segments.Add(1);
            }
            return OddSegments(segments, length);
        }
    }
}
