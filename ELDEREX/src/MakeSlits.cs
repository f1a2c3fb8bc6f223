/*
 * Cuts closed solids into planar section curves and cuts interlocking slits into flat planar
 * outlines. GetSlices takes one mesh section. The two GetContourWithThickness overloads take
 * several parallel sections across a thickness, sorted into one branch per layer, and merge them
 * with a Clipper boolean. MakeSlitsOnCurve1 drives the slit work. It checks each other outline
 * against the chosen one and asks MakeCutterSlitOnCurve1 for cutter shapes, which are built from
 * the overlap segments that CurveCurve finds along the line where two outline planes meet. It then
 * subtracts all cutters from the chosen outline.
 */
using Clipper2Lib;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Render;
using Rhino.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELDEREX
{
    public static class MakeSlits
    {

        /// <summary>
        /// Sections a solid mesh with one plane, joins the pieces and hands them to
        /// RegionCurves.GetRegionsFromCurves, which builds the returned regions. No section yields
        /// an empty join list.
        /// </summary>
        public static List<RegionCurves> GetSlices(Mesh mesh, Plane basePlane, double tolerance = 0.001)
        {
            var resultsClosed = new List<Curve>();
            // A null or non-solid mesh throws before any intersection. The message says Brep even
            // though the input is a mesh.
            if (mesh == null || !mesh.IsSolid)
            {
                throw new Exception("Brep is null or not solid");
            }
            var curvesLayered = new DataTree<Curve>();
            var curves = new List<Curve>();
            var polylines = Intersection.MeshPlane(mesh, basePlane);
            if (polylines != null)
            {
                foreach (var polyline in polylines)
                {
                    curves.Add(polyline.ToPolylineCurve());
                }
            }
            // Mesh sections come back as separate polylines, so joining with the tolerance links
            // touching pieces into longer or closed curves before region building.
            var curvesL = Curve.JoinCurves(curves, tolerance).ToList();
            return RegionCurves.GetRegionsFromCurves(curvesL, basePlane, tolerance);
        }
        /// <summary>
        /// Sections the mesh at nCuts planes spread evenly across the thickness, centred on
        /// basePlane. It then runs an intersection (intern) or union (extern) over the layers, with
        /// offset and toleranceClipper passed to Clipper2Rhino. It returns the layered sections and
        /// the boolean result.
        /// </summary>
        public static (DataTree<Curve>, List<Curve>) GetContourWithThickness
            (Mesh mesh, Plane basePlane, double thickness, double offset,
            bool intern, int nCuts = 3, double slightShift = 0.01, double toleranceClipper = 0.01)
        {
            // At least two cuts are forced so that the gap division below never divides by zero
            // (nCuts = 1 would give nCuts - 1 = 0).
            nCuts = Math.Max(2, nCuts);
            var resultsClosed = new List<Curve>();
            if (mesh == null || !mesh.IsSolid)
            {
                throw new Exception("Brep is null or not solid");
            }
            var halfThickness = thickness / 2;
            var gap = thickness / (nCuts - 1d);
            var curvesLayered = new DataTree<Curve>();

            for (int j = 0; j < nCuts; j++)
            {
                // Layer j sits at -half + slightShift + gap*j along the normal. With thickness 3
                // and nCuts 3: half = 1.5 and gap = 1.5, so offsets are -1.49, 0.01 and 1.51. The
                // first and last layers reach the two faces, and the middle one is at the centre.
                var vector = basePlane.ZAxis * (-halfThickness + slightShift + gap * j);
                var newPlacketPlane = new Plane(basePlane);
                // we add small shift to take just above the real curve a = copy of a real mesh with thickness
                newPlacketPlane.Translate(vector);
                var curves = new List<Curve>();
                var polylines = Intersection.MeshPlane(mesh, newPlacketPlane);
                if (polylines != null)
                {
                    foreach (var polyline in polylines)
                    {
                        curves.Add(polyline.ToPolylineCurve());
                    }
                }
                // Joining uses a tolerance ten times finer than the Clipper tolerance.
                var curvesL = Curve.JoinCurves(curves, toleranceClipper / 10);
                foreach (Curve crv in curvesL)
                {
                    // Each joined section is flattened onto basePlane so every layer lies in one
                    // plane for the boolean. It is stored in branch j, so the tree path is the
                    // layer index. A failed projection is dropped.
                    Curve crv2 = Curve.ProjectToPlane(crv, basePlane);
                    if (crv2 != null)
                        curvesLayered.Add(crv2, new GH_Path(j));
                }
            }
            // Intern keeps only what every layer shares (the narrowest outline through the
            // thickness). Extern keeps the union of all layers (the widest outline).
            if (intern)
            {
                var fromInternCurves = curvesLayered;
                var results = Clipper2Rhino.CreateBooleanOnLayeredCurves(curvesLayered, basePlane, ClipType.Intersection, offset, toleranceClipper);
                // The first tuple item is the same layered tree in both branches, not a copy.
                return (fromInternCurves, results);
            }
            else
            {
                var fromExternCurves = curvesLayered;
                var results = Clipper2Rhino.CreateBooleanOnLayeredCurves(curvesLayered, basePlane, ClipType.Union, offset, toleranceClipper);                
                return (fromExternCurves, results);
            }
        }
        /// <summary>
        /// Brep version of the same layering. It has no slight shift, so the outer cuts fall
        /// exactly on the two faces. One tolerance serves the plane intersection, the curve join
        /// and the Clipper boolean.
        /// </summary>
        public static (DataTree<Curve>, List<Curve>) GetContourWithThickness(Brep brep, Plane basePlane, double thickness, double offset,
             bool intern, int nCuts = 3, double tolerance = 0.001)
        {
            nCuts = Math.Max(2,nCuts);
            var resultsClosed = new List<Curve>();
            if (brep == null || !brep.IsSolid)
            {
                throw new Exception("Brep is null or not solid");
            }
            var halfThickness = thickness / 2;
            var gap =  thickness / (nCuts - 1d);
            var curvesLayered = new DataTree<Curve>();
            for (int j = 0; j < nCuts; j++)
            {
                var vector = basePlane.ZAxis * (-halfThickness + gap * j);
                var newPlacketPlane = new Plane(basePlane);
                newPlacketPlane.Translate(vector);
                // BrepPlane can return null curves when a plane misses the solid, and that layer
                // is then left without a branch.
                Intersection.BrepPlane(brep, newPlacketPlane, tolerance, out Curve[] curves, out Point3d[] points);
                if (curves != null)
                {
                    var curvesL = Curve.JoinCurves(curves, tolerance);
                    foreach (Curve crv in curvesL)
                    {
                        Curve crv2 = Curve.ProjectToPlane(crv, basePlane);
                        if (crv2 != null)
                            curvesLayered.Add(crv2, new GH_Path(j));
                    }
                }

            }

            if (intern)
            {
                var fromInternCurves = curvesLayered;
                var results = Clipper2Rhino.CreateBooleanOnLayeredCurves(curvesLayered, basePlane, ClipType.Intersection, offset, tolerance);
                return (fromInternCurves, results);
            }
            else
            {
                var fromExternCurves = curvesLayered;
                var results = Clipper2Rhino.CreateBooleanOnLayeredCurves(curvesLayered, basePlane, ClipType.Union, offset, tolerance);                

                return (fromExternCurves, results);
            }

        }
        /// <summary>
        /// Cuts slits into the curve at index for every other curve whose bounding box touches it.
        /// Each curve's thickness comes from the same position in thicknesses, so the two lists
        /// must have equal length. An out-of-range index throws from the list indexer.
        /// </summary>
        public static List<Curve> MakeSlitsOnCurve1(List<Curve> curves, List<double> thicknesses, int index, double tolerance)
        {
            if (curves.Count != thicknesses.Count)
                throw new Exception("MakeSlitsOnCurve1 : there must be a thicness for each  curve");
            var curve1 = curves[index];
            var thickness1 = thicknesses[index];
            var plane1 = Plane.Unset;
            if (!curve1.TryGetPlane(out plane1, tolerance))
            {
                throw new Exception("MakeSlitsOnCurve1 : curve n°" + index + " not planar");
            }
            // The plane normal is turned to point upward (non-negative world Z), so the +/-
            // half-thickness shifts are consistent whatever the curve's orientation.
            if (plane1.ZAxis.Z < 0)
            {
                plane1.Flip();
            }
            var boundingBox1 = curve1.GetBoundingBox(true);
            var tempCurves = new List<Curve>();
            for (int i = 0; i < curves.Count; i++)
            {
                if (i != index)
                {
                    var curve2 = curves[i];
                    var thickness2 = thicknesses[i];
                    var boundingBox2 = curve2.GetBoundingBox(true);
                    // The bounding-box overlap is a cheap pre-filter. Pairs whose boxes are
                    // disjoint cannot cross, and the costlier slit construction is skipped for
                    // them.
                    if (BoundingBox.Intersection(boundingBox1, boundingBox2).IsValid)
                    {
                        var slits = MakeCutterSlitOnCurve1(curve1, thickness1, plane1, curve2, thickness2, tolerance);
                        tempCurves.AddRange(slits);
                    }
                }
            }
            // All cutters from all neighbours are subtracted in one boolean difference from
            // curve1.
            return Curve.CreateBooleanDifference(curve1, tempCurves, tolerance).ToList();
        }
        /// <summary>
        /// Builds cutter outlines, in plane1, for the slit where curve2 passes through curve1, with
        /// both treated as plates of the given thicknesses. It returns an empty list when the pair
        /// does not produce exactly one overlap line or no usable cutter.
        /// </summary>
        public static List<Curve> MakeCutterSlitOnCurve1(Curve curve1, double thickness1, Plane plane1, Curve curve2, double thickness2, double tolerance)
        {
            var intersectionLines = new List<Line>();
            intersectionLines.AddRange(CurveCurve(curve1, curve2, tolerance));
            // Only a single overlap between the mid-surfaces is handled. Zero or several overlaps
            // give no cutter.
            if (intersectionLines.Count != 1)
            {
                return new List<Curve>();
            }
            var intersectionLine = intersectionLines[0];
            var plane2 = Plane.Unset;
            curve2.TryGetPlane(out plane2, tolerance);
            if (plane2.ZAxis.Z < 0)
            {
                plane2.Flip();
            }

            // Each outline is copied and shifted half its thickness along its upward normal both
            // ways, giving the two faces of each plate: A/B for curve1, C/D for curve2.
            var curve1A = curve1.DuplicateCurve();
            curve1A.Transform(Transform.Translation(-plane1.ZAxis * thickness1 / 2));
            var curve1B = curve1.DuplicateCurve();
            curve1B.Transform(Transform.Translation(plane1.ZAxis * thickness1 / 2));
            var curve2A = curve2.DuplicateCurve();
            curve2A.Transform(Transform.Translation(-plane2.ZAxis * thickness2 / 2));
            var curve2B = curve2.DuplicateCurve();
            curve2B.Transform(Transform.Translation(plane2.ZAxis * thickness2 / 2));

            // Crossing every face of plate 1 with every face of plate 2 gives the overlap segments
            // at the four edges of the slit's cross-section.
            var intersectionLines_AC = CurveCurve(curve1A, curve2A, tolerance);
            var intersectionLines_AD = CurveCurve(curve1A, curve2B, tolerance);

            var intersectionLines_BC = CurveCurve(curve1B, curve2A, tolerance);
            var intersectionLines_BD = CurveCurve(curve1B, curve2B, tolerance);

            List<Line> allLines = new List<Line>();
            allLines.AddRange(intersectionLines_AC);
            allLines.AddRange(intersectionLines_AD);
            allLines.AddRange(intersectionLines_BC);
            allLines.AddRange(intersectionLines_BD);
            if (allLines.Count == 0)
            {
                return new List<Curve>();
            }
            // The first segment's direction is a reference, and the others vote by the sign of
            // their dot product with it. A zero dot counts as contrary, and a tie keeps the
            // reference.
            int nDir = 1;
            int nDirContrary = 0;
            var direction = allLines[0].Direction;
            for (int i = 1; i < allLines.Count; i++)
            {
                if (allLines[i].Direction * direction > 0)
                {
                    nDir++;
                }
                else
                {
                    nDirContrary++;
                }
            }
            if (nDirContrary > nDir)
            {
                direction.Reverse();
            }
            var lines = new List<Line>();
            // Line is a struct, so flipping the copy read from the list would not change the list.
            // Flipped copies go into a new list that then replaces allLines.
            for (int i = 0; i < allLines.Count; i++)
            {
                var line = allLines[i];
                if (line.Direction * direction < 0)
                {
                    line.Flip();
                }
                lines.Add(line);
            }
            allLines = lines;

            var curves = new List<Curve>();
            var polylines = new List<Polyline>();
            // Every pair of aligned segments forms a candidate quadrilateral. With four segments
            // that is six candidates, which are merged by the union below.
            for (int i = 0; i < allLines.Count - 1; i++)
            {
                for (int j = i + 1; j < allLines.Count; j++)
                {
                    var pts = new List<Point3d>();


                    var line1 = allLines[i];
                    var line2 = allLines[j];

                    // Line.PointAt takes a normalised parameter. 0.5 is the midpoint, and 2.0 lies
                    // one full segment length past the To end. Each quad therefore spans from the
                    // two midpoints out beyond the To ends, and pts[0] is repeated to close it.
                    pts.Add(line1.PointAt(2.0));
                    pts.Add(line1.PointAt(0.5));
                    pts.Add(line2.PointAt(0.5));
                    pts.Add(line2.PointAt(2.0));
                    pts.Add(pts[0]);


                    Curve newCurve = new PolylineCurve(pts);

                    var newCurve2 = new Polyline(pts);
                    // Both forms are flattened onto plane1 so the cutter lies in curve1's plane
                    // for the later difference.
                    newCurve.Transform(Transform.PlanarProjection(plane1));
                    newCurve2.Transform(Transform.PlanarProjection(plane1));
                    if (newCurve.IsValid)
                    {
                        // Quads whose absolute area is within tolerance are discarded. This
                        // happens when two segments are collinear after projection, which would
                        // give a degenerate cutter.
                        if (Math.Abs(PrintTools.PolylineArea(newCurve2, plane1))>tolerance)
                        {
                            newCurve2 = PrintTools.SetCounterClockWise(newCurve2, plane1);
                            curves.Add(newCurve);
                            polylines.Add(newCurve2);
                        }
                    }
                }
            }
            // The curve list only serves this emptiness check. It fills in step with the
            // polylines, which are the inputs actually unioned.
            if (curves.Count == 0)
            {
                return new List<Curve>();
            }
            // The non-zero fill union merges the overlapping quads into one or more cutter
            // outlines, each converted to a NURBS curve.
            var union = ClipperLib.Polyline3D.Boolean(ClipperLib.ClipType.ctUnion, polylines, new List<Polyline>(), plane1, tolerance, ClipperLib.PolyFillType.pftNonZero);
            var resPolylines = new List<Curve>();
            foreach (var pline in union)
            {
                resPolylines.Add(pline.ToNurbsCurve());
            }
            return resPolylines;
        }
        /// <summary>
        /// Finds the segments of the line where the two outline planes meet that lie inside both
        /// closed outlines at once. Each segment is oriented by the case rules below. Both curves
        /// must be planar on non-parallel planes, otherwise the result is empty.
        /// </summary>
        public static List<Line> CurveCurve(Curve curve1, Curve curve2, double tolerance)
        {
            // Passed as the overlap tolerance of the curve–line intersection.
            var surfaceShift = 0.01;
            var tempPlane1 = Plane.Unset;
            curve1.TryGetPlane(out tempPlane1, tolerance);
            if (tempPlane1.ZAxis.Z < 0)
            {
                tempPlane1.Flip();
            }
            var tempPlane2 = Plane.Unset;
            curve2.TryGetPlane(out tempPlane2, tolerance);
            if (tempPlane2.ZAxis.Z < 0)
            {
                tempPlane2.Flip();
            }
            var lineExtremities = new List<Line>();
            var crossingParams1 = new List<double>();
            var crossingParams2 = new List<double>();
            if (tempPlane1 != Plane.Unset && tempPlane2 != Plane.Unset)
            {
                // PlanePlane returns false for parallel planes, which leaves the result empty.
                if (Intersection.PlanePlane(tempPlane1, tempPlane2, out Line intersectionLine))
                {
                    var events1 = Intersection.CurveLine(curve1, intersectionLine, tolerance, surfaceShift);
                    foreach (var event1 in events1)
                    {
                        // ParameterB is the position along the intersection line, read back later
                        // with intersectionLine.PointAt.
                        crossingParams1.Add(event1.ParameterB);
                    }
                    var events2 = Intersection.CurveLine(curve2, intersectionLine, tolerance, surfaceShift);
                    if (events2.Count > 0)
                    {
                        foreach (var event2 in events2)
                        {
                            crossingParams2.Add(event2.ParameterB);
                        }
                        // Once sorted, consecutive parameter pairs (0,1), (2,3)… are the spans
                        // where the line runs inside each outline. With an odd count, the loop
                        // bounds leave the last parameter unpaired.
                        crossingParams1.Sort();
                        crossingParams2.Sort();
                        if (crossingParams1.Count >= 2 && crossingParams2.Count >= 2)
                        {
                            for (int i = 0; i < crossingParams1.Count - 1; i = i + 2)
                            {
                                for (int j = 0; j < crossingParams2.Count - 1; j = j + 2)
                                {
                                    var interval1 = new Interval(crossingParams1[i], crossingParams1[i + 1]);
                                    if (interval1.IsDecreasing)
                                        interval1.Swap();
                                    var point11 = intersectionLine.PointAt(interval1.T0);
                                    var point12 = intersectionLine.PointAt(interval1.T1);
                                    var interval2 = new Interval(crossingParams2[j], crossingParams2[j + 1]);
                                    if (interval2.IsDecreasing)
                                        interval2.Swap();
                                    var point21 = intersectionLine.PointAt(interval2.T0);
                                    var point22 = intersectionLine.PointAt(interval2.T1);
                                    // Example: a curve1 span of [1,4] and a curve2 span of [3,7]
                                    // overlap on [3,4], the part of the line inside both outlines.
                                    var interval3 = Interval.FromIntersection(interval1, interval2);
                                    Line lineExtremityBeforeClipp = new Line(intersectionLine.PointAt(interval3.T0), intersectionLine.PointAt(interval3.T1));
                                    // Overlaps no longer than tolerance, which include touching
                                    // spans, are skipped.
                                    if (lineExtremityBeforeClipp.Length > tolerance)
                                    {
                                        var d1 = lineExtremityBeforeClipp.From.DistanceTo(point11);
                                        var d2 = lineExtremityBeforeClipp.To.DistanceTo(point12);
                                        var dd1 = lineExtremityBeforeClipp.From.DistanceTo(point21);
                                        var dd2 = lineExtremityBeforeClipp.To.DistanceTo(point22);
                                        // When the overlap falls strictly inside curve1's span at
                                        // both ends, the line is flipped so its To end faces the
                                        // closer end of that span. Example: curve1 span [0,10] and
                                        // overlap [3,5] give d1 = 3 and d2 = 5, so the line is
                                        // flipped to run from 5 to 3.
                                        if (d1 > tolerance && d2 > tolerance)
                                        {
                                            if (d1 < d2)
                                            {
                                                lineExtremityBeforeClipp.Flip();
                                            }
                                        }
                                        else
                                        if (dd1 > tolerance && dd2 > tolerance)
                                        {
                                            // When it is strictly inside curve2's span instead,
                                            // the From end is set to the closer end of curve2's
                                            // span. Example: curve2 span [0,10] and overlap [3,5]
                                            // give dd1 = 3 and dd2 = 5, so it stays 3 to 5.
                                            if (dd1 > dd2)
                                            {
                                                lineExtremityBeforeClipp.Flip();
                                            }
                                        }
                                        else
                                        if (d1 < tolerance)
                                        {
                                            // The overlap starts where curve1's span starts, so
                                            // flipping puts To on that shared end.
                                            lineExtremityBeforeClipp.Flip();
                                        }
                                        else
                                        if (dd1 > dd2)
                                        {
                                            // Remaining case, where the overlap ends at curve1's
                                            // span end. It is flipped only when the end of
                                            // curve2's span is closer than its start.
                                            lineExtremityBeforeClipp.Flip();
                                        }
                                        lineExtremities.Add(lineExtremityBeforeClipp);
                                    }

                                }
                            }
                        }
                    }
                }
            }
            return lineExtremities;

        }

    }
}
