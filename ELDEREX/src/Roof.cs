/*
 * Builds sloped roof surfaces over planar boundary curves by raising a 45-degree face from every
 * boundary segment, filling the gaps at corners with round, butt or square pieces, trimming every
 * face against all the others and keeping only the part that touches the base plane. The public
 * entry points move the input onto the world XY plane, run the construction there, then scale
 * heights by the tangent of the roof angle and move the results back onto the input plane. The
 * curve path also collects corner points and edges of the result to produce axis polycurves, and
 * it also returns distance lines computed from the first result brep.
 */
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rhino.Geometry.Intersect;
using Rhino.Collections;
using Rhino.DocObjects;

namespace ELDEREX
{
    public static class Roof
    {


        /// <summary>
        /// Collects edge curves of the roof breps that form the axis: edges raised above the base
        /// at both ends, plus edges with exactly one raised end whose low end lies within tolerance
        /// of one of the given points. Edges with both ends on the base are dropped.
        /// </summary>
        public static List<PolyCurve> GetMedialAxisFromBrepOnXYplane(List<Brep> breps,List<Point3d> points, double tolerance)
        {
            List<Curve> curves = new List<Curve>();
            foreach (Brep brep in breps)
            {
                foreach (Curve curve in brep.DuplicateEdgeCurves())
                {
                    if (curve.PointAtStart.Z > tolerance && curve.PointAtEnd.Z > tolerance)
                        curves.Add(curve);
                    else if (curve.PointAtStart.Z > tolerance || curve.PointAtEnd.Z > tolerance)
                    {
                        // pointToCheck must be the low end: it starts as the start point and
                        // switches to the end point when the start is the raised one.
                        Point3d pointToCheck = curve.PointAtStart;
                        if (curve.PointAtStart.Z > tolerance)
                            pointToCheck = curve.PointAtEnd;

                        foreach (Point3d pointRidge in points)
                        {
                            if (pointRidge.DistanceTo(pointToCheck) < tolerance)
                            {
                                curves.Add(curve);
                            }
                        }
                    }
                }
            }
            return CurveTools.GroupCurve(curves, tolerance, 1000000);
        }

        /// <summary>
        /// Works on curves already lying on world XY: sweeps a 45-degree face from every segment,
        /// adds corner fillers or records corner points by turn direction, then trims everything
        /// with CutBreps and derives the axis from the trimmed result.
        /// </summary>
        static Tuple<List<Brep>, List<PolyCurve>> SandDunePlaneXYCurves(List<Curve> curves, int typeOfRoof, double tolerance, bool mergeCoplanarFaces, bool parallel, bool useEdgeOfBrepToSort)
        {
            BoundingBox bbox = curves[0].GetBoundingBox(false);
            // The extent comes from the first curve only: half its bounding-box diagonal is the
            // run used for every face.
            double distanceMax = bbox.Diagonal.Length / 2;

            double smallAngle = 0.01;
            List<Brep> generatedBreps = new List<Brep>();
            // Out-of-range roof types fall back to 0, the round valley, including values above 2.
            if (typeOfRoof < 0)
                typeOfRoof = 0;
            if (typeOfRoof > 2)
                typeOfRoof = 0;

            // Filled with the corners that turn left; GetMedialAxisFromBrepOnXYplane later uses
            // these points to accept edges that start at such a corner.
            List<Point3d> pointsRidge = new List<Point3d>();
            for (int i = 0; i < curves.Count; i++)
            {
                Curve[] segments = curves[i].DuplicateSegments();
                for (int indexSegment = 0; indexSegment < segments.Length; indexSegment++)
                {
                    Point3d p1 = segments[indexSegment].PointAtStart;
                    Point3d p2 = segments[indexSegment].PointAtEnd;

                    Point3d p3 = segments[indexSegment].PointAtStart;
                    Point3d p4 = segments[indexSegment].PointAtEnd;

                    double length = distanceMax;
                    // Z cross tangent rotates the tangent 90 degrees counterclockwise, so faces
                    // always rise to the left of the direction of travel.
                    Vector3d vv1 = Vector3d.CrossProduct(Vector3d.ZAxis, segments[indexSegment].TangentAtStart);
                    vv1.Unitize();
                    Vector3d vv2 = Vector3d.CrossProduct(Vector3d.ZAxis, segments[indexSegment].TangentAtEnd);
                    vv2.Unitize();
                    Arc arc = new Arc();
                    // For an arc whose centre lies on the left (the rising side), the run is
                    // capped at the radius so the face does not pass the centre. With distanceMax
                    // 10 and radius 4 this gives 4; with the centre on the right, |min(-10, 4)|
                    // gives 10.
                    if (segments[indexSegment].IsArc() && segments[indexSegment].TryGetArc(out arc))
                    {
                        double orientationArc = 1;
                        if (Vector3d.CrossProduct(arc.TangentAt(0.5), arc.Center - arc.PointAt(0.5)).Z < 0)
                        {
                            orientationArc = -1;
                        }
                        length = Math.Abs(Math.Min(orientationArc * distanceMax, arc.Radius));
                    }

                    // Equal horizontal and vertical offsets make both rails rise at 45 degrees;
                    // the final Z scale in the callers turns this into the requested roof angle.
                    p3 = (p1 + (vv1 * length) + Vector3d.ZAxis * length);
                    p4 = (p2 + vv2 * length + Vector3d.ZAxis * length);

                    Curve sweep1 = new LineCurve(p1, p3);
                    Curve sweep2 = new LineCurve(p2, p4);


                    // The segment is the cross-section and the two rising lines are the rails, so
                    // the face is the segment carried up along them; only the first result is
                    // kept.
                    SweepTwoRail sweep = new SweepTwoRail();
                    sweep.ClosedSweep = false;
                    sweep.AngleToleranceRadians = 0.01;
                    sweep.SweepTolerance = tolerance;
                    Brep[] brepsRidges = sweep.PerformSweep(sweep1, sweep2, new List<Curve>() { segments[indexSegment] });
                    if (brepsRidges.Length > 0)
                    {
                        generatedBreps.Add(brepsRidges[0]);
                    }
                }
                //valley
                for (int i1 = 0; i1 < segments.Length; i1++)
                {
                    // The previous segment of a closed curve wraps around, so segment 0 pairs with
                    // the last segment and p2Valley is the shared corner.
                    int index1 = i1 - 1;
                    if (i1 == 0)
                        index1 = segments.Length - 1;
                    Point3d p2Valley = segments[index1].PointAtEnd;
                    Vector3d v12 = segments[index1].TangentAtEnd;
                    Vector3d v23 = segments[i1].TangentAtStart;
                    // A negative Z of v23 x v12 means a left turn toward the rising side; its
                    // corner is recorded for the axis, ignoring turns of 0.01 rad or less.
                    if (Vector3d.CrossProduct(v23, v12).Z < smallAngle / 50 && Math.Abs(Vector3d.VectorAngle(v23, v12)) > smallAngle)
                    {
                        pointsRidge.Add(p2Valley);
                    }

                    var angle = Math.Abs(Vector3d.VectorAngle(v23, v12));
                    // PI/2/90 is one degree in radians, about 0.01745.
                    double angleSquare = Math.PI / 2 / 90;

                    // A right turn makes the neighbouring faces spread apart on the rising side,
                    // leaving a wedge that needs a filler piece.
                    if (Vector3d.CrossProduct(v23, v12).Z > 0 && angle > smallAngle / 50)
                    {
                        Brep brepValley = new Brep();
                        // -1 makes the Valley helpers accept this turn direction and place their
                        // rails on the left, matching the segment faces.
                        var orientationValley = -1;
                        if (typeOfRoof == 0 && angle > angleSquare)//round
                        {
                            brepValley = ValleyRound(p2Valley, v12, v23, distanceMax, orientationValley, tolerance);
                            if (brepValley.IsValid)
                                generatedBreps.Add(brepValley);
                        }
                        if (typeOfRoof == 1 && angle > angleSquare)//butt
                        {
                            Brep[] brepsValleyButt = ValleyButt(p2Valley, v12, v23, distanceMax, orientationValley, tolerance);
                            if (brepsValleyButt.Length >= 2)
                            {
                                if (brepsValleyButt[0].IsValid)
                                {
                                    generatedBreps.Add(brepsValleyButt[0]);
                                }
                                if (brepsValleyButt[1].IsValid)
                                {
                                    generatedBreps.Add(brepsValleyButt[1]);
                                }
                            }
                        }
                        // Turns of one degree or less always get the flat square filler, whatever
                        // the roof type, so nearly straight corners never take the round or butt
                        // builders.
                        if (typeOfRoof == 2 || angle <= angleSquare)//square
                        {
                            brepValley = ValleySquare(p2Valley, v12, v23, distanceMax, orientationValley, tolerance);
                            if (brepValley.IsValid)
                                generatedBreps.Add(brepValley);
                        }
                    }
                }
            }
            // Trimming needs every face and filler together, because each one is split by its
            // intersections with all the others.
            var finalBreps = CutBreps(generatedBreps, tolerance, curves, mergeCoplanarFaces, parallel, useEdgeOfBrepToSort);
            var finalAxis = GetMedialAxisFromBrepOnXYplane(finalBreps, pointsRidge, tolerance);
            return new Tuple<List<Brep>, List<PolyCurve>>(finalBreps, finalAxis);

        }

        /// <summary>
        /// Public entry for curves on an arbitrary plane. Returns breps, axis polycurves and lists
        /// of distance lines, or three empty lists when anything throws.
        /// </summary>
        public static Tuple<List<Brep>, List<PolyCurve>, List<List<Line>>> SandDuneCurves(List<Curve> curves, Plane plane, int typeOfRoof, double tolerance, double angleOfRoof, bool mergeCoplanarFaces, bool parallel, double distanceBetweenPoints, bool linesCentered, bool useEdgeOfBrepToSort)
        {
            try
            {
                List<Brep> breps = new List<Brep>();
                List<PolyCurve> axis = new List<PolyCurve>();
                List<List<Line>> allDistances = new List<List<Line>>();
                if (curves != null && curves.Count > 0)
                {

                    // Duplicates are transformed so the caller's curves are not moved to world XY.
                    var transform = Transform.PlaneToPlane(plane, Plane.WorldXY);
                    List<Curve> dupCurves = new List<Curve>();
                    foreach (var curve in curves)
                    {
                        var dupCurve = curve.DuplicateCurve();
                        dupCurve.Transform(transform);
                        dupCurves.Add(dupCurve);

                    }

                    var breps_axis = SandDunePlaneXYCurves(dupCurves, typeOfRoof, tolerance, mergeCoplanarFaces, parallel, useEdgeOfBrepToSort);
                    List<Brep> resultsBreps = breps_axis.Item1;
                    List<PolyCurve> resultsAxis = breps_axis.Item2;

                    // resultsBreps[0] needs at least one brep; an empty result throws here and
                    // lands in the catch below.
                    var distances = MedialAxisStransform.MedialAxisTransformFromBrepXY(resultsBreps[0], dupCurves, distanceBetweenPoints, tolerance, linesCentered);
                    
                    // angleOfRoof is in radians and is clamped to plus or minus 85 degrees so the
                    // tangent stays finite.
                    angleOfRoof = Math.Min(RhinoMath.ToRadians(85), Math.Max(angleOfRoof, RhinoMath.ToRadians(-85)));

                    var slope = Math.Tan(angleOfRoof);

                    // Faces were built with rise equal to run, so scaling Z by tan(angle) sets the
                    // slope: at 30 degrees, a point 2 units in and 2 units up ends at height 2 x
                    // 0.577 = 1.155. A negative angle turns the roof downward.
                    var stransform = Transform.Scale(Plane.WorldXY, 1, 1, slope);
                    var transformBack = Transform.PlaneToPlane(Plane.WorldXY, plane);
                    foreach (var brep in resultsBreps)
                    {
                        brep.Transform(stransform);
                        brep.Transform(transformBack);
                        breps.Add(brep);
                    }

                    foreach (var curve in resultsAxis)
                    {
                        curve.Transform(stransform);
                        curve.Transform(transformBack);
                        axis.Add(curve);
                    }

                    foreach (var d in distances)
                    {
                        List<Line> ld = new List<Line>();
                        foreach (var l in d)
                        {
                            l.Transform(stransform);
                            l.Transform(transformBack);
                            ld.Add(l);
                        }

                        allDistances.Add(ld);
                    }
                }
                return new Tuple<List<Brep>, List<PolyCurve>, List<List<Line>>>(breps, axis, allDistances);
            }
            catch
            {
                // Any exception in the construction is reduced to a log entry and empty results.
                SingletonLog.Instance.AddLog("Error in SandDuneCurves");
                return new Tuple<List<Brep>, List<PolyCurve>, List<List<Line>>>(new List<Brep>(), new List<PolyCurve>(), new List<List<Line>>());
            }

        }

        /// <summary>
        /// Entry for polylines: fits a plane to the first polyline, builds the roof on world XY
        /// with the older polyline builder, then applies the slope and the return transform as
        /// SandDuneCurves does.
        /// </summary>
        public static List<Brep> SandDunePolylines(List<Polyline> polylines, int typeOfRoof, double tolerance, double angleOfRoof, bool mergeCoplanarFaces, bool parallel)
        {
            List<Brep> breps = new List<Brep>();
            if (polylines != null && polylines.Count > 0)
            {
                Plane plane = CurveTools.FitPlane(polylines[0]);
                // Flipping keeps the fitted plane's normal on the world-up side, so the local +Z
                // that the roof rises into faces upward after mapping back.
                if (plane.ZAxis * Vector3d.ZAxis < 0)
                    plane.Flip();

                var transform = Transform.PlaneToPlane(plane, Plane.WorldXY);
                List<Polyline> dupLines = new List<Polyline>();
                foreach (var polyline in polylines)
                {
                    // Polyline is a class, so a copy is transformed and the caller's polylines
                    // stay as they were.
                    var dupLine = new Polyline(polyline);
                    dupLine.Transform(transform);
                    dupLines.Add(dupLine);

                }

                var resultsBreps = SandDunePlaneXYPolylinesOld(dupLines, typeOfRoof, tolerance, mergeCoplanarFaces);

                angleOfRoof = Math.Min(RhinoMath.ToRadians(85), Math.Max(angleOfRoof, RhinoMath.ToRadians(-85)));

                var slope = Math.Tan(angleOfRoof);

                var stransform = Transform.Scale(Plane.WorldXY, 1, 1, slope);
                var transformBack = Transform.PlaneToPlane(Plane.WorldXY, plane);
                foreach (var brep in resultsBreps)
                {
                    brep.Transform(stransform);
                    brep.Transform(transformBack);
                    breps.Add(brep);
                }
            }
            return breps;
        }

        /// <summary>
        /// Converts the curves to polylines with CurveTools.CurvesToPolylines at the given
        /// tolerance and runs the polyline overload.
        /// </summary>
        public static List<Brep> SandDunePolylines(List<Curve> curves, int typeOfRoof, double tolerance, double angleOfRoof, bool mergeCoplanarFaces, bool parallel)
        {
            List<Polyline> polylines = CurveTools.CurvesToPolylines(curves, tolerance);
            return SandDunePolylines(polylines, typeOfRoof, tolerance, angleOfRoof, mergeCoplanarFaces, parallel);
        }

        /// <summary>
        /// Polyline builder on world XY: one 45-degree face per edge and one filler per corner,
        /// with the side the faces rise toward set by each polyline's winding and nesting. It
        /// always trims in parallel and sorts by edge.
        /// </summary>
        private static List<Brep> SandDunePlaneXYPolylinesOld(List<Polyline> polylines, int typeOfRoof, double tolerance, bool mergeCoplanarFaces)
        {
            List<Brep> generatedBreps = new List<Brep>();

            var curves = new List<Curve>();
            foreach (var polyline in polylines)
            {
                // The NURBS copies are taken before the polylines are closed below and are used
                // for the shared extent and as contours for CutBreps.
                curves.Add(polyline.ToNurbsCurve());
            }
            if (typeOfRoof < 0)
                typeOfRoof = 0;
            if (typeOfRoof > 2)
                typeOfRoof = 0;

            for (int index = 0; index < polylines.Count; index++)
            {
                var polyline = polylines[index];
                if (polyline != null)
                {
                    // An open polyline is closed in place by repeating its first point; the corner
                    // loop below relies on the last point equalling the first.
                    if (!polyline.IsClosedWithinTolerance(tolerance))
                        polyline.Add(polyline[0]);
                    var counterClockWise = 1;
                    // SurfaceOnXYplane is positive for counterclockwise winding, which maps to -1
                    // and makes faces rise to the left of travel, into the enclosed area.
                    if (SurfaceOnXYplane(polyline) > 0)
                    {
                        counterClockWise = -1;
                    }
                    else
                    {
                        counterClockWise = 1;
                    }
                    // Each other polyline containing this one's first point flips the sign. For a
                    // hole inside a counterclockwise outline, a clockwise hole gives 1 then -1 and
                    // rises to its left, a counterclockwise hole gives -1 then 1 and rises to its
                    // right; either way the faces rise away from the hole.
                    for (int i = 0; i < polylines.Count; i++)
                    {
                        if (i != index)
                        {
                            if (polylines[i].ToPolylineCurve().Contains(polyline.PointAt(0), Plane.WorldXY, tolerance)
                                == PointContainment.Inside)
                                counterClockWise *= -1;
                        }
                    }

                    var bbox = curves[0].GetBoundingBox(false);
                    for (int i = 1; i < curves.Count; i++)
                        bbox.Union(curves[i].GetBoundingBox(false));
                    // Unlike the curve path, the run here is the full diagonal of the box around
                    // every polyline.
                    var distMax = bbox.Diagonal.Length;
                    for (int i = 0; i < polyline.Count - 1; i++)
                    {
                        var p1 = polyline[i];
                        var p2 = polyline[i + 1];
                        // Multiplying the direction by the orientation before crossing with Z
                        // chooses the rising side: -1 gives the left of travel, 1 the right.
                        var v12 = (p2 - p1) * counterClockWise;
                        v12.Unitize();
                        var v22 = Vector3d.CrossProduct(v12, Vector3d.ZAxis);
                        v22.Unitize();
                        var vv = v22 + Vector3d.ZAxis;
                        vv *= distMax;
                        var l1 = new LineCurve(p1, p1 + vv);
                        var l2 = new LineCurve(p1, p2);
                        // The edge is the shape and the 45-degree line from p1 is the rail, giving
                        // a slanted parallelogram along the edge.
                        SweepOneRail sweep1 = new SweepOneRail();
                        sweep1.AngleToleranceRadians = 0.01;
                        sweep1.ClosedSweep = false;
                        sweep1.SweepTolerance = tolerance;
                        var ss = sweep1.PerformSweep(l1, l2);
                        if (ss.Length > 0)
                        {
                            generatedBreps.Add(ss[0]);
                        }
                    }

                    for (int i = 0; i < polyline.Count - 1; i++)
                    {
                        // Because the last point repeats the first, the previous point of corner 0
                        // is at Count-2: for a closed square of 5 points, i = 0 uses points 3, 0
                        // and 1.
                        int before = i - 1;
                        if (i == 0)
                            before = polyline.Count - 2;
                        var p1 = polyline[before];
                        var p2 = polyline[i];
                        var p3 = polyline[i + 1];
                        var v12 = p2 - p1;
                        v12.Unitize();
                        var v23 = p3 - p2;
                        v23.Unitize();
                        Brep brepValley = new Brep();
                        // Here the roof type alone picks the filler; the helpers themselves skip
                        // corners that turn toward the rising side.
                        if (typeOfRoof == 0)//round   
                        {
                            brepValley = ValleyRound(p2, v12, v23, distMax, counterClockWise, tolerance);
                            if (brepValley.IsValid)
                                generatedBreps.Add(brepValley);
                        }
                        if (typeOfRoof == 1)//butt
                        {
                            var allButtBreps = ValleyButt(p2, v12, v23, distMax, counterClockWise, tolerance);
                            if (allButtBreps.Length >= 2)
                            {
                                if (allButtBreps[0].IsValid)
                                {
                                    generatedBreps.Add(allButtBreps[0]);
                                }
                                if (allButtBreps[1].IsValid)
                                {
                                    generatedBreps.Add(allButtBreps[1]);
                                }
                            }
                        }
                        if (typeOfRoof == 2)//square
                        {
                            brepValley = ValleySquare(p2, v12, v23, distMax, counterClockWise, tolerance);
                            if (brepValley.IsValid)
                                generatedBreps.Add(brepValley);
                        }
                    }
                }
            }
            return CutBreps(generatedBreps, tolerance, curves, mergeCoplanarFaces, true, true);
        }

        /// <summary>
        /// Round filler at corner p2: two 45-degree lines run from the tops of the neighbouring
        /// faces' rails down to p2, and an arc joins the two tops. It returns an empty Brep for
        /// turns toward the rising side or turns of 0.01 rad or less.
        /// </summary>
        static Brep ValleyRound(Point3d p2, Vector3d v12, Vector3d v23, double maxLength, int orientation, double tolerance)
        {
            var brep = new Brep();
            // The turn must go away from the rising side, as selected by orientation; otherwise no
            // gap exists between the faces.
            if (Vector3d.CrossProduct(v12, v23).Z * orientation > 0 && Vector3d.VectorAngle(v12, v23) > 0.01)
            {

                // Same rail direction as the edge faces, so the filler meets their rising edges
                // exactly.
                Vector3d v1 = Vector3d.CrossProduct(v12, Vector3d.ZAxis * orientation);
                v1.Unitize();
                var vv1 = v1 + Vector3d.ZAxis;
                vv1 *= maxLength;
                Vector3d v2 = Vector3d.CrossProduct(v23, Vector3d.ZAxis * orientation);
                v2.Unitize();
                var vv2 = v2 + Vector3d.ZAxis;
                vv2 *= maxLength;
                // The arc starts tangent to the incoming direction, so it continues the top edge
                // of the previous face.
                var arcMax = new Arc(p2 + vv1, v12, p2 + vv2);

                // Both rails end at the corner, so the sweep narrows to a point there, forming a
                // cone-like piece.
                var sweep1 = new LineCurve(p2 + vv1, p2);
                var sweep2 = new LineCurve(p2 + vv2, p2);

                SweepTwoRail sweep = new SweepTwoRail();
                sweep.AngleToleranceRadians = 0.01;
                sweep.ClosedSweep = false;
                sweep.SweepTolerance = tolerance;
                var vv = sweep;
                var ss = vv.PerformSweep(sweep1, sweep2, arcMax.ToNurbsCurve());

                if (ss.Length > 0)
                {
                    brep = ss[0];
                }
            }
            return brep;
        }

        /// <summary>
        /// Butt filler: two flat triangles that meet along a line from p2 to the point where the
        /// extended top edges of the neighbouring faces cross. It always returns two entries, and
        /// the callers filter them by IsValid.
        /// </summary>
        static Brep[] ValleyButt(Point3d p2, Vector3d v12, Vector3d v23, double maxLength, int orientation, double tolerance)
        {
            // Both entries start as empty Breps so the array keeps two entries even when the turn
            // is rejected or a sweep fails.
            Brep[] breps = new Brep[2];
            breps[0] = new Brep();
            breps[1] = new Brep();
            if (Vector3d.CrossProduct(v12, v23).Z * orientation > 0)
            {
                Vector3d v1 = Vector3d.CrossProduct(v12, Vector3d.ZAxis * orientation);
                v1.Unitize();
                var vv1 = v1 + Vector3d.ZAxis;
                vv1 *= maxLength;
                Vector3d v2 = Vector3d.CrossProduct(v23, Vector3d.ZAxis * orientation);
                v2.Unitize();
                var vv2 = v2 + Vector3d.ZAxis;
                vv2 *= maxLength;

                // Each line starts at a face's top corner and follows that face's edge direction,
                // extending its top edge past the corner.
                var endLine1 = new Line(p2 + vv1, v12);
                var endLine2 = new Line(p2 + vv2, v23);
                var center = p2 + (vv2 + vv1) / 2;
                // The lines are treated as infinite; if they do not meet, center stays at the
                // midpoint of the two top points.
                if (Rhino.Geometry.Intersect.Intersection.LineLine(endLine1, endLine2, out double a, out double b, tolerance, false))
                {
                    center = endLine1.PointAt(a);
                }

                // The first triangle spans the first top point, center and p2; the second below
                // reuses the center-to-p2 rail so both triangles share that edge.
                var sweep1 = new LineCurve(p2 + vv1, p2);
                var sweep2 = new LineCurve(center, p2);
                var sweep3 = new LineCurve(p2 + vv1, center);

                SweepTwoRail sweep = new SweepTwoRail();
                sweep.AngleToleranceRadians = 0.01;
                sweep.ClosedSweep = false;
                sweep.SweepTolerance = tolerance;
                var ss = sweep.PerformSweep(sweep1, sweep2, sweep3);
                if (ss.Length > 0)
                {
                    breps[0] = ss[0];
                }
                ss = sweep.PerformSweep(sweep2, new LineCurve(p2 + vv2, p2), new LineCurve(center, p2 + vv2));
                if (ss.Length > 0)
                {
                    breps[1] = ss[0];
                }
            }
            return breps;
        }

        /// <summary>
        /// Square filler: a single flat triangle with corners at p2 and the two rail tops, closing
        /// the gap with a straight cut. It returns an empty Brep for turns toward the rising side.
        /// </summary>
        static Brep ValleySquare(Point3d p2, Vector3d v12, Vector3d v23, double maxLength, int orientation, double tolerance)
        {
            var brep = new Brep();
            if (Vector3d.CrossProduct(v12, v23).Z * orientation > 0)
            {

                Vector3d v1 = Vector3d.CrossProduct(v12, Vector3d.ZAxis * orientation);
                v1.Unitize();
                var vv1 = v1 + Vector3d.ZAxis;
                vv1 *= maxLength;
                Vector3d v2 = Vector3d.CrossProduct(v23, Vector3d.ZAxis * orientation);
                v2.Unitize();
                var vv2 = v2 + Vector3d.ZAxis;
                vv2 *= maxLength;

                var sweep1 = new LineCurve(p2 + vv1, p2);
                var sweep2 = new LineCurve(p2 + vv2, p2);
                var sweep3 = new LineCurve(p2 + vv1, p2 + vv2);

                SweepTwoRail sweep = new SweepTwoRail();
                sweep.AngleToleranceRadians = 0.01;
                sweep.ClosedSweep = false;
                sweep.SweepTolerance = tolerance;
                var ss = sweep.PerformSweep(sweep1, sweep2, sweep3);
                if (ss.Length > 0)
                {
                    brep = ss[0];
                }
            }
            return brep;
        }



        /// <summary>
        /// Trims every brep with its intersections against all others and keeps the single piece on
        /// the base plane, then joins them. It then adds back split pieces that fit inside raised
        /// openings of the first joined brep, joins again, and optionally merges coplanar faces.
        /// </summary>
        private static List<Brep> CutBreps(List<Brep> lst_breps, double tolerance, List<Curve> curvesContour, bool mergeCoplanarFaces, bool parallel, bool sortBrepUsingEdge)
        {
            var cuttedBreps = new ConcurrentBag<Brep>();
            var allBreps = new ConcurrentBag<Brep>();

            if (parallel)
            {
                // Each index only reads the shared input list and writes to concurrent bags, so
                // iterations can run at once; the order of the kept pieces varies from run to run.
                Parallel.For(0, lst_breps.Count, (i) =>
                {
                    var lst_int = BrepsCurvesIntersection(lst_breps, i, tolerance);
                    var brepsToKeep = new List<Brep>();
                    if (lst_breps[i].Faces != null)
                    {
                        // Only the first face is split; the builders produce single-face breps.
                        Brep resultBrepFaceCut = lst_breps[i].Faces[0].Split(lst_int, tolerance);
                        if (resultBrepFaceCut != null)
                        {
                            foreach (var face in resultBrepFaceCut.Faces)
                            {
                                brepsToKeep.Add(face.DuplicateFace(false));
                                // A second copy of every split piece goes to allBreps as a
                                // candidate for filling openings later; an unsplit face is not
                                // added there.
                                allBreps.Add(face.DuplicateFace(false));
                            }
                        }
                        else
                        {
                            brepsToKeep.Add(lst_breps[i].Faces[0].ToBrep());
                        }
                        // LowerBrep reduces the pieces to at most one, so a face cut off the base
                        // contributes nothing.
                        foreach (var b in LowerBrep(brepsToKeep, tolerance, sortBrepUsingEdge))
                        {
                            cuttedBreps.Add(b);
                        }
                    }
                });
            }
            else
            {
                for (int i = 0; i < lst_breps.Count; i++)
                {
                    var lst_int = BrepsCurvesIntersection(lst_breps, i, tolerance);
                    var brepsToKeep = new List<Brep>();
                    if (lst_breps[i].Faces != null)
                    {
                        Brep resultBrepFaceCut = lst_breps[i].Faces[0].Split(lst_int, tolerance);
                        if (resultBrepFaceCut != null)
                        {
                            foreach (var face in resultBrepFaceCut.Faces)
                            {
                                brepsToKeep.Add(face.DuplicateFace(false));
                                allBreps.Add(face.DuplicateFace(false));
                            }
                        }
                        else
                        {
                            brepsToKeep.Add(lst_breps[i].Faces[0].ToBrep());
                        }
                        foreach (var b in LowerBrep(brepsToKeep, tolerance, sortBrepUsingEdge))
                        {
                            cuttedBreps.Add(b);
                        }
                    }
                }
            }

            Brep[] joinedBreps = Brep.JoinBreps(cuttedBreps, tolerance);

            var finalBreps = new List<Brep>();
            // If joining gives nothing, the untrimmed input breps are used instead.
            if (joinedBreps != null && joinedBreps.Length > 0)
            {
                finalBreps.AddRange(joinedBreps.ToList());
            }
            else
                finalBreps.AddRange(lst_breps);

            // Only the first joined brep is scanned for open edges. This requires at least one
            // brep, so an empty input throws here.
            var Bounds = finalBreps[0].DuplicateNakedEdgeCurves(true,true);
            var possibleNake = new List<Curve>();
            foreach (var curve in Bounds)
            {
                // Open edges that start above the base mark openings in the roof; edges on the
                // base are its outline.
                if (curve.PointAtNormalizedLength(0).Z > tolerance)
                {
                    possibleNake.Add(curve);
                }
            }

            foreach (var curve in Curve.JoinCurves(possibleNake))
            {
                Point3dList usedPoints = new Point3dList();
                var boundBoxCurve = curve.GetBoundingBox(true);
                // Inflating by ten tolerances lets pieces that touch the opening's bounds still
                // count as inside.
                boundBoxCurve.Inflate(tolerance * 10);
                foreach (var brep in allBreps)
                {
                    var boundBoxBrep = brep.GetBoundingBox(true);
                    // A candidate inside an opening is added unless another candidate with a
                    // centre within tolerance was already added for this same opening; the centre
                    // list is reset for each opening.
                    if (boundBoxCurve.Contains(boundBoxBrep))
                    {
                        var closest = -1;
                        closest = usedPoints.ClosestIndex(boundBoxBrep.Center);
                        if (closest >= 0)
                        {
                            if (usedPoints[closest].DistanceTo(boundBoxBrep.Center) > tolerance)
                                finalBreps.Add(brep);
                        }
                        else
                        {
                            finalBreps.Add(brep);
                        }
                        usedPoints.Add(boundBoxBrep.Center);
                    }
                }
            }

            joinedBreps = Brep.JoinBreps(finalBreps, tolerance);

            var finalBrepsToReturn = new List<Brep>();
            // If the second join returns null, the unjoined list is returned.
            foreach (var b in joinedBreps ?? finalBreps.ToArray())
            {
                if (mergeCoplanarFaces)
                    b.MergeCoplanarFaces(tolerance);
                finalBrepsToReturn.Add(b);
            }

            return finalBrepsToReturn;
        }



            

        /// <summary>
        /// Gathers the intersection curves between the brep at index and every other brep, using
        /// twice the tolerance and skipping null curves; intersection points are discarded.
        /// </summary>
        private static List<Curve> BrepsCurvesIntersection(List<Brep> lst_breps, int index, double tolerance)
        {
            var lst_joinedPolyline = new ConcurrentBag<Curve>();
            for (int i = 0; i < lst_breps.Count; i++)
            {
                if (i != index)
                {
                    if (Intersection.BrepBrep(lst_breps[i], lst_breps[index], tolerance * 2, out Curve[] intCurves, out var points3d))
                    {
                        if (intCurves != null)
                        {
                            foreach (var curve in intCurves)
                            {
                                if (curve != null)
                                    lst_joinedPolyline.Add(curve);
                            }
                        }
                    }
                }
            }
            return lst_joinedPolyline.ToList();
        }

        /// <summary>
        /// Chooses at most one piece of a split face, the one lying on the base plane. A single
        /// piece is returned even if it is off the base; if no piece reaches Z below tolerance the
        /// result is empty.
        /// </summary>
        private static List<Brep> LowerBrep(List<Brep> lst_breps, double tolerance, bool workOnEdge)
        {
            var brepsOnLowerPlane = new List<Brep>();
            if (lst_breps.Count == 1)
            {
                brepsOnLowerPlane.Add(lst_breps[0]);
            }
            else
            {
                var newBreps = new List<Brep>();
                for (int j = 0; j < lst_breps.Count; j++)
                {
                    // A piece is a candidate only if its lowest point is within tolerance of Z =
                    // 0.
                    if (lst_breps[j].GetBoundingBox(true).Min.Z < tolerance)
                        newBreps.Add(lst_breps[j]);
                }
                if (newBreps.Count > 1)
                {
                    // With edge sorting on, the first candidate with an edge whose midpoint lies
                    // on the base wins, which passes over pieces that reach the base only at a
                    // vertex.
                    if (workOnEdge)
                    {
                        for (int j = 0; j < newBreps.Count; j++)
                        {
                            bool canKeep = false;
                            foreach (var edge in newBreps[j].Edges)
                            {
                                if (edge.PointAtNormalizedLength(0.5).Z < tolerance)
                                {
                                    canKeep = true;
                                    break;
                                }
                            }
                            if (canKeep)
                            {
                                brepsOnLowerPlane.Add(newBreps[j]);
                                break;
                            }
                        }
                    }
                    if (brepsOnLowerPlane.Count == 0)
                    {
                        // Fallback: the first candidate whose on-base vertices span more than
                        // tolerance wins, so a piece touching the base at one point is rejected.
                        for (int j = 0; j < newBreps.Count; j++)
                        {
                            var boundBox = BoundingBox.Unset;
                            foreach (var vertex in newBreps[j].Vertices)
                            {
                                if (vertex.Location.Z < tolerance)
                                {
                                    boundBox.Union(vertex.Location);
                                }
                            }
                            if (boundBox.Diagonal.Length > tolerance)
                            {
                                brepsOnLowerPlane.Add(newBreps[j]);
                                break;
                            }
                        }
                    }

                }
                else if (newBreps.Count == 1)
                {
                    brepsOnLowerPlane.Add(newBreps[0]);
                }
            }
            return brepsOnLowerPlane;
        }

        /// <summary>
        /// Returns twice the signed area of the polyline on XY by summing cross products of a
        /// triangle fan from the first point; it is positive for counterclockwise winding. For the
        /// closed unit square (0,0),(1,0),(1,1),(0,1),(0,0) the terms are 0, 1, 1, 0, giving 2.
        /// Terms that include the first point are zero, so the closing edge need not be repeated.
        /// </summary>
        static public double SurfaceOnXYplane(Polyline polyline)
        {
            var res = Vector3d.Zero;
            for (int i = 0; i < polyline.Count - 1; i++)
            {
                Vector3d v1 = polyline[i] - polyline[0];
                Vector3d v2 = polyline[i + 1] - polyline[0];
                var vv = Vector3d.CrossProduct(v1, v2);
                res += vv;
            }
            return res.Z;
        }

    }
}
