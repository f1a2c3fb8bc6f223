/*
 * Builds curves and line networks for Grasshopper and Rhino in a static partial class. Spirals are
 * sampled along their polar equation and interpolated as degree-3 curves, and seeded random
 * polylines are grown segment by segment from lines. It also computes an approximate minimum-area
 * ellipse around points in a fitted plane and groups curves by the plane they share. Line networks
 * are smoothed along two routes: relaxing node positions on a HalfEdgeGraph and then tracing
 * branches between nodes whose valence is not two, or repeated subdivision passes over index
 * trees. In those trees LPps holds two point indices per line and PPps a neighbour list per point.
 * The polyline and point entry points repeat the single-pass overload with out parameters, while
 * the tapered-cone overload repeats SmoothNetworkOfLinesRadius to carry a radius per point.
 */
using Grasshopper;
using Grasshopper.Kernel.Data;
using Rhino.Collections;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ELDEREX
{
    public static partial class CurveTools
    {
        /// <summary>
        /// Samples r = a·√θ at 50 points per turn, with x = r·sinθ and y = r·cosθ in the plane, so
        /// the spiral starts at the plane origin and leaves along the plane's Y axis. Sampling
        /// stops at the last step below theta_max, so the final point sits just inside
        /// ExternalRadius.
        /// </summary>
        public static Curve FermatSpiral(Plane plane, double ExternalRadius, double NumberOfTurns)
        {

            double theta_max = NumberOfTurns * Math.PI * 2;
            // a is chosen so r reaches ExternalRadius at theta_max; ExternalRadius 10 and 1 turn
            // give theta_max ≈ 6.283 and a = 10/√6.283 ≈ 3.99, so 3.99·√6.283 ≈ 10.
            double a = ExternalRadius / Math.Sqrt(theta_max);
            List<Point3d> pts = new List<Point3d>();
            double theta = 0;
            double thetaStep = 2.0 * Math.PI / 50;
            while (theta < theta_max)
            {
                double r = a * Math.Sqrt(theta);
                pts.Add(plane.PointAt(r * Math.Sin(theta), r * Math.Cos(theta), 0));
                theta += thetaStep;
            }
            // Degree-3 interpolation passes through every sample, so the curve's fidelity follows
            // the 2π/50 step.
            return Curve.CreateInterpolatedCurve(pts, 3);
        }

        /// <summary>
        /// Uses the same sampling scheme as FermatSpiral but with r = a·e^(kθ), so the spiral
        /// starts at radius a rather than at the origin and grows by the factor e^(2πk) each turn.
        /// </summary>
        public static Curve LogarithmicSpiral(Plane plane, double ExternalRadius, double NumberOfTurns, double SpiralAngle)
        {
            if (!plane.IsValid) { throw new Exception("LogarithmicSpiral : plane must be valid!"); }
            if (ExternalRadius < 0) { throw new Exception("LogarithmicSpiral : ExternalRadius must be strictly positive!"); }

            if (NumberOfTurns < 0) { throw new Exception("LogarithmicSpiral : NumberOfTurns must be strictly positive!"); }
            if (SpiralAngle <= 0) { throw new Exception("LogarithmicSpiral : SpiralAngle must be strictly positive!"); }
            // k = tan(SpiralAngle) becomes infinite at π/2, so angles at or above it are rejected;
            // zero would give k = 0, a circle.
            if (SpiralAngle >= Math.PI / 2) { throw new Exception("LogarithmicSpiral : NumberOfTurns must be strictly less than PI/2 !"); }


            double theta_max = NumberOfTurns * Math.PI * 2;
            // maxDistance is the growth rate k: 1/tan(π/2 − α) equals tan α, so α = π/4 gives k =
            // 1.
            double maxDistance = 1.0 / Math.Tan(Math.PI / 2 - SpiralAngle);
            // With k = 1 and 1 turn, scalingFactor = e^(2π) ≈ 535.5, so a = ExternalRadius/535.5
            // and r reaches ExternalRadius at theta_max.
            double scalingFactor = Math.Exp(maxDistance * theta_max);
            double a = ExternalRadius / scalingFactor;

            List<Point3d> pts = new List<Point3d>();
            double theta = 0;
            double thetaStep = 2.0 * Math.PI / 50;
            while (theta < theta_max)
            {
                double r = a * Math.Exp(maxDistance * theta);
                pts.Add(plane.PointAt(r * Math.Sin(theta), r * Math.Cos(theta), 0));
                theta += thetaStep;
            }

            return Curve.CreateInterpolatedCurve(pts, 3);
        }

        /// <summary>
        /// Builds a logarithmic spiral whose radius runs from radius1 at θ = 0 to radius2, solving
        /// radius2 = radius1·e^(kθ₁) for the end angle θ₁. Unlike the two spirals above it maps x =
        /// r·cosθ and y = r·sinθ, so it starts on the plane's X axis. When radius2 &lt; radius1, θ₁
        /// is negative and the curve turns the other way.
        /// </summary>
        public static Curve LogarithmicSpiralRadiuses(Plane plane, double radius1, double radius2, double SpiralAngle)
        {
            if (!plane.IsValid) { throw new Exception("LogarithmicSpiral : plane must be valid!"); }
            if (radius1 <= 0) { throw new Exception("LogarithmicSpiral : radius1 must be strictly positive!"); }
            if (radius2 <= 0) { throw new Exception("LogarithmicSpiral : radius2 must be strictly positive!"); }
            // Equal radii would make θ₁ zero, leaving no sweep and a single sample.
            if (Math.Abs(radius1 - radius2) < Double.Epsilon) { throw new Exception("LogarithmicSpiral : radius1 and radius2 must be differents!"); }
            if (SpiralAngle <= 0) { throw new Exception("LogarithmicSpiral : SpiralAngle must be strictly positive!"); }
            if (SpiralAngle >= Math.PI / 2) { throw new Exception("LogarithmicSpiral : NumberOfTurns must be strictly less than PI/2 !"); }

            double maxDistance = 1.0 / Math.Tan(Math.PI / 2 - SpiralAngle);
            double theta_0 = 0;
            double theta_1 = Math.Log(radius2 / radius1) / maxDistance;
            // Gives about ten samples per radian of sweep. radius1 = 1, radius2 = e ≈ 2.718 and α
            // = π/4 give k = 1, θ₁ = 1, divisions = 10 and a step of 0.1.
            double divisions = Math.Ceiling(Math.Abs(theta_1 - theta_0) * 10);
            double thetaStep = (theta_1 - theta_0) / divisions;
            List<Point3d> pts = new List<Point3d>();
            // i takes whole values from 0 to divisions inclusive, giving divisions + 1 points, the
            // last at θ₁ where r equals radius2; the example yields 11 points.
            for (double i = 0; i <= divisions * 1.0001; i++)
            {
                double theta = theta_0 + i * thetaStep;
                double r = radius1 * Math.Exp(maxDistance * theta);
                pts.Add(plane.PointAt(r * Math.Cos(theta), r * Math.Sin(theta), 0));
            }
            return Curve.CreateInterpolatedCurve(pts, 3);
        }
        /// <summary>
        /// Turns each line into a random polyline with RandomGrowthLine, using the factor and
        /// segment count at the same index. Shorter factor or segment lists are padded by repeating
        /// their last value, which extends the caller's lists in place.
        /// </summary>
        public static Rhino.Geometry.Curve[] RandomGrowthOfLines(List<Line> lst_lines, List<double> lst_factors, List<int> lst_segmentsNumber, int seed, bool parallel)
        {
            if (lst_lines == null || lst_lines.Count <= 0) { throw new Exception("no lines in RandomGrowthOfLines"); }
            if (lst_factors == null || lst_factors.Count <= 0) { throw new Exception("no factors in RandomGrowthOfLines"); }
            if (lst_segmentsNumber == null || lst_segmentsNumber.Count <= 0) { throw new Exception("no segmenns count in RandomGrowthOfLines"); }

            if (lst_factors.Count < lst_lines.Count) { int count = lst_factors.Count; for (int i = count; i < lst_lines.Count; i++) { lst_factors.Add(lst_factors[count - 1]); } }
            if (lst_segmentsNumber.Count < lst_lines.Count) { int count = lst_segmentsNumber.Count; for (int i = count; i < lst_lines.Count; i++) { lst_segmentsNumber.Add(lst_segmentsNumber[count - 1]); } }

            Curve[] tab_linesCurved = new Curve[lst_lines.Count];

            // One seed per line is drawn from the master generator before any growth. In parallel
            // mode each line's Random then depends only on the seed and its index, not on thread
            // scheduling. Random instances are not thread-safe, so each iteration gets its own.
            Random rnd = new Random(seed);
            int[] seeds = new int[lst_lines.Count];
            for (int i = 0; i < lst_lines.Count; i++) { seeds[i] = rnd.Next(); }

            // Sequential mode reuses the master generator, which has already produced the seeds,
            // so it draws a different random stream. Both modes are repeatable for a given seed
            // but give different curves.
            if (parallel == true)
            {
                Parallel.For(0, lst_lines.Count, i =>
                {
                    tab_linesCurved[i] = CurveTools.RandomGrowthLine(lst_lines[i], lst_factors[i], lst_segmentsNumber[i], new Random(seeds[i]));
                });
            }
            else
            {
                { for (int i = 0; i < lst_lines.Count; i++) { tab_linesCurved[i] = CurveTools.RandomGrowthLine(lst_lines[i], lst_factors[i], lst_segmentsNumber[i], rnd); } }
            }

            return tab_linesCurved;
        }
        /// <summary>
        /// The polyline starts with the line's two endpoints and gains one point per segment, so it
        /// has arg_segmentsNumber + 2 points. Each new segment comes from the previous one through
        /// GetRandomLine, so bends accumulate along the chain. Zero segments returns the line
        /// itself as a polyline.
        /// </summary>
        public static PolylineCurve RandomGrowthLine(Line arg_line, double arg_factor, int arg_segmentsNumber, Random arg_rnd)
        {

            List<Point3d> pts = new List<Point3d>() { arg_line.From, arg_line.To };

            Line l = arg_line;
            for (int i = 0; i < arg_segmentsNumber; i++)
            {
                Line ln = CurveTools.GetRandomLine(l, arg_factor, arg_rnd);
                pts.Add(ln.To);
                l = ln;
            }
            return new PolylineCurve(pts);
        }

        /// <summary>
        /// Produces the continuation of a segment. A copy is moved forward by its own direction so
        /// it starts at the old end, tilted by a random angle in [0, arg_factor) radians, then spun
        /// by a random angle in [0, 2π) about the old direction. Translation and rotations keep
        /// length, so every segment matches the original. With arg_factor 0 the tilt is zero and
        /// the spin about its own axis leaves a straight continuation.
        /// </summary>
        public static Line GetRandomLine(Line arg_line, double arg_factor, Random arg_rnd)
        {
            Line output = new Line(arg_line.From, arg_line.To);

            output.Transform(Transform.Translation(output.Direction));
            Vector3d d1 = arg_line.Direction;
            // Any vector perpendicular to the direction serves as the tilt axis. The cross product
            // with X vanishes when the segment is parallel to X, hence the Y-axis fallback.
            Vector3d InPlane = Vector3d.CrossProduct(Vector3d.XAxis, d1);
            if (InPlane.Length < 1e-12)
            {
                InPlane = Vector3d.CrossProduct(Vector3d.YAxis, d1);
            }
            double rndAngle = arg_rnd.NextDouble() * arg_factor;
            output.Transform(Transform.Rotation(rndAngle, InPlane, output.From));
            // The spin about the original direction spreads the tilt evenly around the old axis,
            // so bends do not all lean to one side. Each call consumes exactly two NextDouble
            // values, in this order.
            rndAngle = arg_rnd.NextDouble() * Math.PI * 2;
            output.Transform(Transform.Rotation(rndAngle, arg_line.Direction, output.From));
            return output;

        }

        /// <summary>
        /// Fits a plane to the points, expresses them in that plane's coordinates, solves the 2D
        /// ellipse on what GetConvexHull2D returns, then maps the result back to world space. A
        /// failed plane fit returns a default Ellipse.
        /// </summary>
        public static Ellipse MinimumEllipseFromPoints(List<Point3d> points, double tolerance)
        {
            //http://math.stackexchange.com/questions/908210/how-to-fit-an-ellipse-to-a-set-of-2d-points
            if (Plane.FitPlaneToPoints(points, out Plane plane) == PlaneFitResult.Failure) { return new Ellipse(); }

            //Convert into 2d space
            List<Point3d> points2d = new List<Point3d>();
            foreach (Point3d pt in points)
            {
                plane.RemapToPlaneSpace(pt, out Point3d pt_planespace);
                points2d.Add(pt_planespace);
            }

            BoundingBox bbox = new BoundingBox(points2d);
            // The tolerance is then floored at one hundred-thousandth of this 2D bounding-box
            // diagonal, so a 50-unit diagonal gives at least 0.0005, which limits how long the
            // solver iterates.
            double size = bbox.Diagonal.Length;

            //Remap Tolerance
            tolerance = Math.Max(tolerance, size / 100000.0);

            Ellipse result = CurveTools.MinimumEllipseFromPoints2D_internal(GetConvexHull2D(points2d), tolerance);

            // ChangeBasis from the fitted plane to WorldXY maps plane-space coordinates to world.
            // The center and the two axis-end points are mapped one by one and the ellipse is
            // rebuilt from them.
            Transform xform = Transform.ChangeBasis(plane, Plane.WorldXY);

            Point3d center = result.Plane.Origin;
            center.Transform(xform);
            Point3d pt_radius1 = result.Plane.Origin + result.Plane.XAxis * result.Radius1;
            pt_radius1.Transform(xform);
            Point3d pt_radius2 = result.Plane.Origin + result.Plane.YAxis * result.Radius2;
            pt_radius2.Transform(xform);
            return new Ellipse(center, pt_radius1, pt_radius2);
        }
        private static Ellipse MinimumEllipseFromPoints2D_internal(List<Point3d> points, double tolerance)
        {
            Rhino.Geometry.Matrix A = new Rhino.Geometry.Matrix(3, points.Count);
            Rhino.Geometry.Matrix I = new Rhino.Geometry.Matrix(2, points.Count);

            for (int i = 0; i < points.Count; i++)
            {
                A[0, i] = points[i].X;
                A[1, i] = points[i].Y;
                I[0, i] = points[i].X;
                I[1, i] = points[i].Y;
                A[2, i] = 1;
            }

            Rhino.Geometry.Matrix Q = (new Rhino.Geometry.Matrix(points.Count, points.Count));
            Q.SetDiagonal(1.0 / points.Count);
            double error = double.MaxValue;
            while (error > tolerance)
            {
                // X's diagonal measures each point against the current weighted ellipse. The point
                // with the largest value lies furthest out and receives weight.
                Rhino.Geometry.Matrix X = MathTools.Transpose(A) * MathTools.Invert(A * Q * MathTools.Transpose(A)) * A;
                List<double> diagX = Enumerable.Range(0, points.Count).Select(j => X[j, j]).ToList();
                double maximum = diagX.Max();
                // The step is (M − 3)/(3(M − 1)), with 3 being dimension plus one. With 4 points
                // at weight 0.25 and M = 5, step = 2/12 = 1/6. The others drop to 0.2083 and the
                // chosen point rises to 0.375, so the weights still sum to 1.
                double stepSize = (maximum - 3.0) / (3.0 * (maximum - 1.0));
                Rhino.Geometry.Matrix newQ = Q.Duplicate();
                newQ.Scale(1.0 - stepSize);
                newQ[diagX.IndexOf(maximum), diagX.IndexOf(maximum)] = newQ[diagX.IndexOf(maximum), diagX.IndexOf(maximum)] + stepSize;
                double errorSum = 0.0;
                for (int i = 0; i < points.Count; i++) { errorSum += Math.Pow(newQ[i, i] - Q[i, i], 2); }
                // The error is the Euclidean norm of the weight change: sqrt(3·0.0417² + 0.125²) ≈
                // 0.144 in the example. Iteration continues until an update falls to the
                // tolerance.
                error = Math.Sqrt(errorSum);
                for (int i = 0; i < points.Count; i++) { Q[i, i] = newQ[i, i]; }
            }

            Rhino.Geometry.Matrix QMatrix = new Rhino.Geometry.Matrix(points.Count, 1);
            for (int i = 0; i < points.Count; i++) { QMatrix[i, 0] = Q[i, i]; }
            // The center is the weighted mean of the points, I·q.
            Rhino.Geometry.Matrix centerMatrix = I * QMatrix;
            Rhino.Geometry.Matrix centerTranspose = new Rhino.Geometry.Matrix(1, 2);
            centerTranspose[0, 0] = centerMatrix[0, 0];
            centerTranspose[0, 1] = centerMatrix[1, 0];

            // Inverting the weighted covariance about the center and halving it (for dimension 2)
            // gives U, with (p − c)ᵀU(p − c) = 1 on the ellipse.
            Rhino.Geometry.Matrix Ubar = MathTools.Invert2(I * Q * MathTools.Transpose(I) + (MathTools.Negative(centerMatrix) * centerTranspose));

            Ubar.Scale(0.5);
            double[] ABCDEF = new double[6];
            //% the A-form of ellipse equation: Ax^2 + Bxy + Cy^2 + Dx + Ey + F = 0
            ABCDEF[0] = Ubar[0, 0];
            ABCDEF[1] = 2.0 * Ubar[0, 1];
            ABCDEF[2] = Ubar[1, 1];
            // D, E and F come from expanding (p − c)ᵀU(p − c) − 1 with the center and the
            // quadratic terms.
            ABCDEF[3] = -2.0 * centerMatrix[0, 0] * ABCDEF[0] - centerMatrix[1, 0] * ABCDEF[1];
            ABCDEF[4] = -centerMatrix[0, 0] * ABCDEF[1] - 2.0 * centerMatrix[1, 0] * ABCDEF[2];
            ABCDEF[5] = ABCDEF[0] * centerMatrix[0, 0] * centerMatrix[0, 0] + centerMatrix[1, 0] * centerMatrix[0, 0] * ABCDEF[1] + centerMatrix[1, 0] * centerMatrix[1, 0] * ABCDEF[2] - 1.0;

            //% get the semi-major as and semi-minor axes lengths (a and b) and the radius of rotation
            double radius1 = -Math.Sqrt(2.0 * (ABCDEF[0] * ABCDEF[4] * ABCDEF[4] + ABCDEF[2] * ABCDEF[3] * ABCDEF[3] - ABCDEF[1] * ABCDEF[3] * ABCDEF[4] + (ABCDEF[1] * ABCDEF[1] - 4.0 * ABCDEF[0] * ABCDEF[2]) * ABCDEF[5]) * (ABCDEF[0] + ABCDEF[2] + Math.Sqrt((ABCDEF[0] - ABCDEF[2]) * (ABCDEF[0] - ABCDEF[2]) + ABCDEF[1] * ABCDEF[1])))
                / (ABCDEF[1] * ABCDEF[1] - 4.0 * ABCDEF[0] * ABCDEF[2]);
            // Both radii use the general-conic semi-axis formula. For an ellipse B² − 4AC is
            // negative, so the leading minus makes the quotient positive. The plus branch above
            // gives radius1, the semi-major axis, and this minus branch the semi-minor.
            double radius2 = -Math.Sqrt(2.0 * (ABCDEF[0] * ABCDEF[4] * ABCDEF[4] + ABCDEF[2] * ABCDEF[3] * ABCDEF[3] - ABCDEF[1] * ABCDEF[3] * ABCDEF[4] + (ABCDEF[1] * ABCDEF[1] - 4.0 * ABCDEF[0] * ABCDEF[2]) * ABCDEF[5]) * (ABCDEF[0] + ABCDEF[2] - Math.Sqrt((ABCDEF[0] - ABCDEF[2]) * (ABCDEF[0] - ABCDEF[2]) + ABCDEF[1] * ABCDEF[1])))
                / (ABCDEF[1] * ABCDEF[1] - 4.0 * ABCDEF[0] * ABCDEF[2]);
            double centerX = (2.0 * ABCDEF[2] * ABCDEF[3] - ABCDEF[1] * ABCDEF[4]) / (ABCDEF[1] * ABCDEF[1] - 4.0 * ABCDEF[0] * ABCDEF[2]);
            double centerY = (2.0 * ABCDEF[0] * ABCDEF[4] - ABCDEF[1] * ABCDEF[3]) / (ABCDEF[1] * ABCDEF[1] - 4.0 * ABCDEF[0] * ABCDEF[2]);
            double rotationAngle = Math.PI;
            // With B zero the atan form would divide by zero; the axes are then aligned with X and
            // Y, and the angle is picked from A and C instead.
            if (ABCDEF[1] != 0)
            {
                rotationAngle = Math.Atan(1.0 / ABCDEF[1] * (ABCDEF[2] - ABCDEF[0] - Math.Sqrt((ABCDEF[0] - ABCDEF[2]) * (ABCDEF[0] - ABCDEF[2]) + ABCDEF[1] * ABCDEF[1])));
            }
            else if (ABCDEF[0] < ABCDEF[2])
            {
                rotationAngle = 0.0;
            }

            // The ellipse plane is WorldXY moved to the center and turned about Z, so radius1 lies
            // along the rotated X axis.
            Plane ResultPlane = Plane.WorldXY;
            ResultPlane.Origin = new Point3d(centerX, centerY, 0.0);
            ResultPlane.Rotate(rotationAngle, Vector3d.ZAxis);
            return new Ellipse(ResultPlane, radius1, radius2);
        }

        /// <summary>
        /// Groups planar, non-linear curves by the plane they lie in, then attaches linear or
        /// non-planar curves to the first group with a plane that holds them. Item1 lists curves
        /// per group and Item2 the matching planes, index for index.
        /// </summary>
        public static Tuple<List<List<Curve>>, List<List<Plane>>> GroupCurvesByPlane(IEnumerable<Curve> curves, double tolerance, double angleTolerance)
        {
            //Extract Planes and remap curves
            List<Plane> planes = new List<Plane>();
            List<Curve> flatCurves = new List<Curve>();
            List<Curve> discarded = new List<Curve>();
            foreach (Curve crv in curves)
            {
                // Lines are set aside first because they lie in infinitely many planes; non-planar
                // curves join them in discarded.
                if (crv.IsLinear()) { discarded.Add(crv); continue; }
                if (crv.TryGetPlane(out Plane pln, tolerance))
                {
                    // Normals are turned to point up (Z ≥ 0) so that two curves in one plane do
                    // not get opposite-facing planes.
                    if (pln.ZAxis.Z < 0) { pln.Flip(); }
                    planes.Add(pln);
                    flatCurves.Add(crv);
                    continue;
                }
                discarded.Add(crv);
            }

            List<List<Plane>> result = new List<List<Plane>>();
            List<List<Curve>> resultCurves = new List<List<Curve>>();

            bool[] ignoreList = new bool[planes.Count];
            int security = 0;
            Plane thisPlane;
            // Each pass seeds a group with the first unassigned plane and adds every other
            // unassigned plane that PlanePlaneInSamePlane matches against that seed only, so
            // membership does not chain through other members. When no seed remains, thisPlane
            // stays Unset and the loop ends; the 10000 cap bounds the passes.
            do
            {
                thisPlane = Plane.Unset;
                List<Plane> subGroup = new List<Plane>();
                List<Curve> curveSubGroup = new List<Curve>();
                for (int i = 0; i < planes.Count; i++) { if (!ignoreList[i]) { thisPlane = planes[i]; subGroup.Add(planes[i]); curveSubGroup.Add(flatCurves[i]); ignoreList[i] = true; break; } }

                for (int i = 0; i < planes.Count; i++)
                {
                    if (!ignoreList[i] && PlaneTools.PlanePlaneInSamePlane(thisPlane, planes[i], tolerance, angleTolerance))
                    { subGroup.Add(planes[i]); curveSubGroup.Add(flatCurves[i]); ignoreList[i] = true; }
                }
                // The final pass finds no seed and builds an empty group, which is not added.
                if (subGroup.Count > 0) { result.Add(subGroup); resultCurves.Add(curveSubGroup); }
                security++;
            }
            while (thisPlane != Plane.Unset && security < 10000);

            //Add other curves : linears or without plane
            foreach (Curve c in discarded)
            {
                bool isInSubGroup = false;
                Plane planeFound = Plane.Unset;
                int groupIndex = -1;
                for (int i = 0; i < result.Count; i++)
                {
                    foreach (Plane pl in result[i])
                    {
                        if (PlaneTools.IsCurveOnPLane(pl, c, tolerance))
                        {
                            isInSubGroup = true;
                            groupIndex = i;
                            planeFound = pl;
                            break;
                        }
                    }
                    if (isInSubGroup) { break; }
                }
                // A discarded curve joins the first matching group, in group order, together with
                // the plane that matched, which keeps curves and planes parallel. Curves that
                // match no group are left out of the result.
                if (isInSubGroup) { resultCurves[groupIndex].Add(c); result[groupIndex].Add(planeFound); }
            }

            return new Tuple<List<List<Curve>>, List<List<Plane>>>(resultCurves, result);
        }

        /// <summary>
        /// Relaxes a line network on a HalfEdgeGraph and returns it as polylines split at ends and
        /// junctions. Nodes of valence below 2, and nodes within tolerance of any fixedPts, stay
        /// put. Every other node moves on each sweep.
        /// </summary>
        public static List<Polyline> SmoothNetworkOfLinesDanielPiker(List<Line> Lines, List<Point3d> fixedPts, int iterations, double tolerance)
        {

            HalfEdgeGraph hf = new HalfEdgeGraph(Lines, tolerance);
            Point3d[] pts = hf.GetPositions();

            bool[] ptsFixed = new bool[hf.Nodes.Count];
            for (int i = 0; i < hf.Nodes.Count; i++)
            {
                if (hf.Nodes[i].GetValence() < 2) { ptsFixed[i] = true; ; }
                else
                {
                    for (int j = 0; j < fixedPts.Count; j++) { if (fixedPts[j].DistanceTo(pts[i]) < tolerance) { ptsFixed[i] = true; } }
                }
            }
            for (int i = 0; i < iterations; i++)
            {
                for (int j = 0; j < hf.Nodes.Count; j++)
                {
                    Node n = hf.Nodes[j];
                    int valence = n.GetValence();
                    // Only free nodes use factor, and every free node has valence of at least 2,
                    // so the division never sees zero. For valence 2 each neighbour vector is
                    // weighted 0.25.
                    double factor = 0.5 / valence;
                    if (!ptsFixed[j])
                    {
                        List<Vector3d> vectors = n.GetNeighbourVectors(false);
                        for (int k = 0; k < vectors.Count; k++)
                        {
                            pts[j] += vectors[k] * factor;
                        }
                    }
                }
                // Positions are pushed into the graph once per sweep, after every node's update.
                hf.SetPositions(pts);
            }

            // Marks half-edges already walked, so a branch traced from one end is not traced again
            // from the other.
            bool[] ignoreList = new bool[hf.HalfEdges.Count];
            List<Polyline> polys = new List<Polyline>();
            for (int i = 0; i < hf.Nodes.Count; i++)
            {
                Node n = hf.Nodes[i];
                int valence = n.GetValence();
                // Branches start only at nodes whose valence is not 2, so a closed loop made
                // entirely of valence-2 nodes yields no polyline.
                if (valence != 2)
                {
                    for (int j = 0; j < valence; j++)
                    {
                        // A branch is skipped when the reverse of its first half-edge was already
                        // walked from the other end.
                        if (!ignoreList[n.OutgoingHalfEdges[j].Twin.Index])
                        {
                            List<Node> branch = new List<Node>() { hf.Nodes[i], n.OutgoingHalfEdges[j].GetEnd() };
                            ignoreList[hf.Nodes[i].OutgoingHalfEdges[j].Index] = true;

                            bool shouldStop = false;
                            while (!shouldStop)
                            {
                                Node thisNode = branch[branch.Count - 1];
                                List<Node> nbNodes = thisNode.GetNeighbours();
                                // The walk stops at the first node with other than two neighbours,
                                // that is, an end or a junction.
                                if (nbNodes.Count != 2) { shouldStop = true; }
                                else
                                {
                                    // Through a valence-2 node the walk goes on to the neighbour
                                    // it did not come from. The outgoing half-edge at the same
                                    // index is marked, which relies on GetNeighbours and
                                    // OutgoingHalfEdges sharing one order.
                                    int nextIndex = (nbNodes[0] == branch[branch.Count - 2]) ? 1 : 0;
                                    branch.Add(nbNodes[nextIndex]);
                                    ignoreList[thisNode.OutgoingHalfEdges[nextIndex].Index] = true;
                                }
                            }
                            Polyline poly = new Polyline();
                            for (int k = 0; k < branch.Count; k++) { poly.Add(branch[k].Position); }
                            polys.Add(poly);
                        }
                    }
                }
            }

            return (polys);
        }

        /// <summary>
        /// Drops invalid lines and lines no longer than tolerance, builds point and index topology
        /// with LineTopology, then smooths with the given recursion depth and factor.
        /// </summary>
        public static List<Polyline> SmoothNetworkOfLines(List<Line> arg_lines, double tolerance, int recursion = 2, double factor = 1)
        {
            List<Line> lines = new List<Line>();
            {
                foreach (Line l in arg_lines) if (l.IsValid && l.Length > tolerance) { lines.Add(l); }
            }
            LineTopology(lines, tolerance, out List<Point3d> points, out DataTree<int> LPps, out DataTree<int> PPps, out DataTree<int> extraTopology);
            return SmoothNetworkOfLines(points, LPps, PPps, recursion, factor);
        }

        /// <summary>
        /// Each line becomes a cone whose radius1 and radius2 are the per-point radii of its first
        /// and second point. With recursion ≤ 0 the input lines are returned as cones. Otherwise
        /// recursion is capped at 6 and factor floored at 0.1, SmoothNetworkOfLinesRadius runs that
        /// many times, and only the final network's lines are emitted.
        /// </summary>
        public static List<TaperedCone> SmoothNetworkOfLines(List<Point3d> points, List<double> lst_radiuses, DataTree<int> LPps, DataTree<int> PPps, int recursion, double factor, double power)
        {

            List<TaperedCone> result = new List<TaperedCone>();
            if (recursion <= 0)
            {
                for (int i = 0; i < LPps.BranchCount; i++)
                {
                    TaperedCone tc;
                    tc.line = new Line(points[LPps.Branch(i)[0]], points[LPps.Branch(i)[1]]);
                    tc.radius1 = lst_radiuses[LPps.Branch(i)[0]];
                    tc.radius2 = lst_radiuses[LPps.Branch(i)[1]];
                    result.Add(tc);
                }
            }

            List<Point3d> points_out = new List<Point3d>();
            List<double> lst_radiuses_out = new List<double>();
            DataTree<int> LPps_out = new DataTree<int>();
            DataTree<int> PPps_out = new DataTree<int>();

            if (recursion > 6) { recursion = 6; }
            if (factor < 0.1) { factor = 0.1; }

            for (int i = 0; i < recursion; i++)
            {
                SmoothNetworkOfLinesRadius(points, lst_radiuses, LPps, PPps, factor, power, out points_out, out lst_radiuses_out, out LPps_out, out PPps_out);
                lst_radiuses = new List<double>(lst_radiuses_out);
                points = new List<Point3d>(points_out);
                LPps = LPps_out;
                PPps = PPps_out;
            }

            // When recursion was ≤ 0 the loop above never ran and LPps_out is still empty, so
            // nothing is added here.
            for (int i = 0; i < LPps_out.BranchCount; i++)
            {
                TaperedCone tc;
                tc.line = new Line(points_out[LPps_out.Branch(i)[0]], points_out[LPps_out.Branch(i)[1]]);
                tc.radius1 = lst_radiuses_out[LPps_out.Branch(i)[0]];
                tc.radius2 = lst_radiuses_out[LPps_out.Branch(i)[1]];
                result.Add(tc);
            }

            return result;
        }

        /// <summary>
        /// Repeats the single subdivision pass recursion times, capped at 6 with factor floored at
        /// 0.1, and converts the final network with GetPolylinesFromNetWork; recursion ≤ 0 converts
        /// the input network unchanged. Each pass adds one point per line and doubles the line
        /// count: one line with 2 points becomes 2 lines and 3 points, then 4 lines and 5 points.
        /// </summary>
        public static List<Polyline> SmoothNetworkOfLines(List<Point3d> points, DataTree<int> LPps, DataTree<int> PPps, int recursion, double factor)
        {
            List<Point3d> points_out = new List<Point3d>();
            DataTree<int> LPps_out = new DataTree<int>();
            DataTree<int> PPps_out = new DataTree<int>();
            if (recursion > 0)
            {
                if (recursion > 6) { recursion = 6; }
                if (factor < 0.1) { factor = 0.1; }

                for (int i = 0; i < recursion; i++)
                {
                    SmoothNetworkOfLines(points, LPps, PPps, factor, out points_out, out LPps_out, out PPps_out);
                    // The outputs become the next pass's inputs; the point list is copied so the
                    // next pass reads a list separate from the one it fills.
                    points = new List<Point3d>(points_out);
                    LPps = LPps_out;
                    PPps = PPps_out;
                }
            }
            else
            {
                points_out = points;
                LPps_out = LPps;
                PPps_out = PPps;
            }


            return (GetPolylinesFromNetWork(points_out, LPps_out, PPps_out));
        }

        /// <summary>
        /// Returns only the positions of the original points after smoothing. Midpoints are always
        /// appended after existing points, so indices 0 to startPointsCount − 1 name the same
        /// points through every pass. Recursion ≤ 0 returns the input points unchanged.
        /// </summary>
        public static List<Point3d> GetPointOfSmoothNetworkOfLines(List<Point3d> points, DataTree<int> LPps, DataTree<int> PPps, int recursion, double factor)
        {
            List<Point3d> result = new List<Point3d>();

            int startPointsCount = points.Count;
            if (recursion <= 0)
            {
                for (int i = 0; i < startPointsCount; i++)
                {
                    result.Add(points[i]);
                }
            }


            List<Point3d> points_out = new List<Point3d>();
            DataTree<int> LPps_out = new DataTree<int>();
            DataTree<int> PPps_out = new DataTree<int>();
            if (recursion > 6) { recursion = 6; }
            if (factor < 0.1) { factor = 0.1; }

            for (int i = 0; i < recursion; i++)
            {
                SmoothNetworkOfLines(points, LPps, PPps, factor, out points_out, out LPps_out, out PPps_out);
                points = new List<Point3d>(points_out);
                LPps = LPps_out;
                PPps = PPps_out;
            }

            if (recursion > 0)
            {
                for (int i = 0; i < startPointsCount; i++)
                {
                    result.Add(points_out[i]);
                }
            }

            return (result);
        }

        public static void SmoothNetworkOfLines(List<Point3d> points, DataTree<int> LPps, DataTree<int> PPps, double factor, out List<Point3d> points_out, out DataTree<int> LPps_out, out DataTree<int> PPps_out)
        {
            LPps_out = new DataTree<int>();
            PPps_out = new DataTree<int>();

            List<Point3d> pointsForTopology = new List<Point3d>(points);

            int startPointIndex = points.Count;
            if (factor < 0.1) { factor = 0.1; }
            // One adjacency branch per point, created in point order, so branch i belongs to point i.
            for (int i = 0; i < startPointIndex + LPps.BranchCount; i++) PPps_out.EnsurePath(new GH_Path(i));
            for (int i = 0; i < LPps.BranchCount; i++)
            {
                int newIndex = startPointIndex + i;
                // Midpoints are appended during the loop but built only from original indices, so
                // earlier appends never feed later ones.
                pointsForTopology.Add((pointsForTopology[LPps.Branch(i)[0]] + pointsForTopology[LPps.Branch(i)[1]]) / 2.0);


                LPps_out.Add(newIndex, new GH_Path(i * 2));
                LPps_out.Add(LPps.Branch(i)[0], new GH_Path(i * 2));
                LPps_out.Add(newIndex, new GH_Path(i * 2 + 1));
                LPps_out.Add(LPps.Branch(i)[1], new GH_Path(i * 2 + 1));

                PPps_out.Add(LPps.Branch(i)[0], new GH_Path(newIndex));
                PPps_out.Add(LPps.Branch(i)[1], new GH_Path(newIndex));
                PPps_out.Add(newIndex, new GH_Path(LPps.Branch(i)[0]));
                PPps_out.Add(newIndex, new GH_Path(LPps.Branch(i)[1]));
            }

            points_out = new List<Point3d>();
            for (int i = 0; i < pointsForTopology.Count; i++)
            {
                // A point with more than one neighbour moves to (p + factor·mean of neighbours)/(1
                // + factor). With factor 1, p at (0,0,0) with neighbours (1,0,0) and (0,1,0) goes
                // to (0.25,0.25,0). A midpoint's two neighbours average to itself, so midpoints
                // never move, and ends with one neighbour stay put.
                if (PPps_out.Branch(i).Count > 1)
                {
                    Point3d average = new Point3d(0, 0, 0);
                    for (int j = 0; j < PPps_out.Branch(i).Count; j++)
                    {
                        // Reads only pointsForTopology and writes points_out, so every point is
                        // updated from the pre-pass positions whatever the loop order.
                        average = average + pointsForTopology[i] / PPps_out.Branch(i).Count + pointsForTopology[PPps_out.Branch(i)[j]] * factor / PPps_out.Branch(i).Count;
                    }
                    average = average / (1 + factor);
                    points_out.Add(new Point3d(average));
                }
                else
                {
                    points_out.Add(pointsForTopology[i]);
                }
            }
        }
    }
}
