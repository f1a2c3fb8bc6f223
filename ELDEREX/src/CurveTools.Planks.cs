/*
 * Cuts planar groups of curves into parallel strips of a set width, turns closed curves into
 * pixel-stepped outlines, bends lines at random, and builds spirals from curves. PlankOnCurvesV1
 * and V2 group the input curves into outlines with planes, choose one axis per group and pass it
 * to GetBoxes3D. GetBoxes3D moves the polylines into a frame built on that axis, has GetBoxes2D
 * cut them into strips there, and maps the results back to world space. The spiral methods either
 * recurse through inward offsets, joining each pair of loops with SpiralFrom2Polylines, or walk
 * vertices toward a center. All methods are static and share no state; any Random instance is
 * supplied by the caller.
 */
using System;
using System.Collections.Generic;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System.Linq;
using Plankton;
using Rhino.Collections;
using static ClipperLib.Polyline3D;
using static ClipperLib.Clipper;
using System.Drawing.Imaging;
using Grasshopper.Kernel.Special;
using ClipperLib;




namespace ELDEREX
{
    public static partial class CurveTools

    {

        /// <summary>
        /// Returns the grouped outlines as a tree, then the strip polylines, each strip's extent
        /// along the axis, and a plane at each strip's corner. Linear input curves also act as
        /// direction hints: a hint whose midpoint tests as inside a group's outline turns the
        /// strips so that they run across that line.
        /// </summary>
        public static Tuple<DataTree<Polyline>, DataTree<Polyline>, DataTree<double>, DataTree<Plane>> PlankOnCurvesV2(List<Curve> curves, double tolerance, double angle_tolerance, double patternWidth)
        {
            List<Line> lst_lines = new List<Line>();

            // Every straight input curve becomes a candidate hint line, and it is still passed to
            // the sorting call below with the other curves.
            foreach (Curve c in curves)
            {
                if (c.IsLinear())
                {
                    lst_lines.Add(new Line(c.PointAtStart, c.PointAtEnd));
                }

            }

            
            var t = PrintTools.SortCurvesToPolyline3D(curves, tolerance, angle_tolerance); // t.Item1 : list of hatches ( list of polylines ) - t.Item2 : list of planes
            var t01 = t.Item1;
            DataTree<Polyline> tree_boxes = new DataTree<Polyline>();
            DataTree<double> tree_yValues = new DataTree<double>();    
            DataTree<Plane> tree_Planes = new DataTree<Plane>();
            List<Line> lst_axies = new List<Line>();
            for (int i = 0; i < t01.Count; i++)
            {
                List<Polyline> hatch = t01[i];
                // Empty groups are skipped, so the outer index i and the order of branches in the
                // result trees need not line up.
                if (hatch.Count > 0)
                {
                    Polyline outline= hatch[0];
                    Plane p = t.Item2[i];
                    // Default axis is the first segment of the group's first polyline, which is
                    // used when the plane is horizontal and no hint line falls inside.
                    Line axis = new Line(outline[0], outline[1]);


                    // project the axis in case of an inclined plane : 
                    Vector3d Z = Vector3d.CrossProduct(p.ZAxis, Vector3d.ZAxis);


                    // The cross product is zero only when the plane normal is parallel to world Z,
                    // so this branch runs only for tilted planes.
                    if (Math.Abs(Z.Length)>0.000001)
                    {
                        Vector3d normal = p.ZAxis;
                        // Flipping the normal upward keeps the derived axis in the same sense
                        // whichever way the plane faces.
                        if (p.ZAxis * Vector3d.ZAxis < 0)
                            normal.Reverse();
                        Vector3d vZ = Vector3d.CrossProduct(normal, Vector3d.ZAxis);
                        // vZ is horizontal and lies in the plane, so normal × vZ lies in the plane
                        // at right angles to it and follows the line of steepest slope. The strips
                        // therefore run along the slope.
                        Vector3d axeXY = Vector3d.CrossProduct(normal, vZ);
                        axis = new Line(p.Origin, p.Origin + axeXY);
                    }


                    //project the axis in case of the bounding box told by the user : 
                    foreach (Line l in lst_lines)
                    {

                        // A hint line overrides the slope axis, and the first matching line wins
                        // because of the break. Only a return value of exactly 1 from IsInside
                        // counts here.
                        if (IsInside(outline, l.PointAt(0.5), p, tolerance) == 1)

                        {
                            // Crossing the hint's direction with the plane normal gives an
                            // in-plane vector at right angles to the hint. The axis keeps the
                            // hint's start point and its length.
                            Vector3d d01 = Vector3d.CrossProduct(l.Direction, p.ZAxis);
                            d01.Unitize();
                            axis = new Line(l.From, l.From + d01 * l.Length);

                            break;
                        }

                    }

                    lst_axies.Add(axis);
                    //Get the axis by which we devide the meshing object

                    // get the boxes     
                    var bo = GetBoxes3D(hatch, p, axis , patternWidth, tolerance);
                    // AddRange on the tree puts each group's results in a new branch, in the same
                    // order for boxes, values and planes, so index k refers to the same strip in
                    // all three trees.
                    tree_boxes.AddRange(bo.Item1);
                    tree_yValues.AddRange(bo.Item2);
                    tree_Planes.AddRange(bo.Item3);
                }
            }
            return new Tuple<DataTree<Polyline>, DataTree<Polyline>, DataTree<double>, DataTree<Plane>>(Tools.ListOfListsToDataTree(t.Item1) ,tree_boxes, tree_yValues, tree_Planes);
        }



    /// <summary>
    /// Same as PlankOnCurvesV2, with two differences in how hint lines are used. A hint is accepted
    /// if its midpoint, start or end gives ±1 from IsInside, and the hint line itself becomes the
    /// axis, so strips run along the hint instead of across it.
    /// </summary>
    public static Tuple<DataTree<Polyline>, DataTree<Polyline>, DataTree<double>, DataTree<Plane>> PlankOnCurvesV1(List<Curve> curves, double tolerance,double angle_tolerance,double patternWidth)
        {
            List<Line> lst_lines = new List<Line>();

            foreach (Curve c in curves)
            {
                if (c.IsLinear())
                {
                    lst_lines.Add(new Line(c.PointAtStart, c.PointAtEnd));
                }
                
            }

            
                var t = PrintTools.SortCurvesToPolyline3D(curves, tolerance, angle_tolerance); // t.Item1 : list of Hatches ( list of polylines ) - t.Item2 : list of planes
            var t01 = t.Item1;
            DataTree<Polyline> tree_boxes = new DataTree<Polyline>();
            DataTree<double> tree_yValues = new DataTree<double>();    
            DataTree<Plane> tree_Planes = new DataTree<Plane>();
            List<Line> lst_axies = new List<Line>();
            for (int i = 0; i < t01.Count; i++)
            {
                List<Polyline> hatch = t01[i];
                if (hatch.Count > 0)
                {
                    Polyline outline= hatch[0];
                    Plane p = t.Item2[i];
                    Line axis = new Line(outline[0], outline[1]);


                    // project the axis in case of an inclined plane : 
                    Vector3d Z = Vector3d.CrossProduct(p.ZAxis, Vector3d.ZAxis);


                    if (Math.Abs(Z.Length)>0.000001)
                    {
                        Vector3d normal = p.ZAxis;
                        if (p.ZAxis * Vector3d.ZAxis < 0)
                            normal.Reverse();
                        Vector3d vZ = Vector3d.CrossProduct(normal, Vector3d.ZAxis);
                        Vector3d axeXY = Vector3d.CrossProduct(normal, vZ);
                        axis = new Line(p.Origin, p.Origin + axeXY);
                    }


                    //project the axis in case of the bounding box told by the user : 
                    foreach (Line l in lst_lines)
                    {
                        // Math.Abs makes a result of -1 count as well as 1. The three tests are
                        // short-circuited in order: midpoint, then start, then end.
                        if (Math.Abs(IsInside(outline, l.PointAt(0.5), p,tolerance))==1 || Math.Abs(IsInside(outline, l.PointAt(0), p, tolerance))==1 || Math.Abs(IsInside(outline, l.PointAt(1), p, tolerance)) ==1)
                        {
                            // The strip direction is the hint's own direction, and the frame
                            // origin in GetBoxes3D is the hint's start point.
                            axis = l;
                            break;
                        }
                            
                    }
                    lst_axies.Add(axis);
                    //Get the axis by which we devide the meshing object

                    // get the boxes     

                    var bo = GetBoxes3D(hatch, p, axis, patternWidth,tolerance);                
                    tree_boxes.AddRange(bo.Item1);
                    tree_yValues.AddRange(bo.Item2);
                    tree_Planes.AddRange(bo.Item3);
                }
            }
            return new Tuple<DataTree<Polyline>, DataTree<Polyline>, DataTree<double>, DataTree<Plane>>(Tools.ListOfListsToDataTree(t.Item1) ,tree_boxes, tree_yValues, tree_Planes);
        }


        /// <summary>
        /// The input line sets the frame: its start is the origin and its direction is the strip
        /// length direction. The returned lists are index-aligned: strip k, its length along the
        /// axis, and its corner plane.
        /// </summary>
        public static Tuple<List<Polyline>, List<double>, List<Plane>> GetBoxes3D(List<Polyline> lst_sortedPolylines3D,Plane plane, Line lineDirection, double patternWidth, double tolerance)
        {
            Vector3d v1 = lineDirection.Direction;
            v1.Unitize();
            // v2 lies in the plane at right angles to the axis. It becomes the frame's X, the
            // direction in which the strips follow one another, while v1 becomes the frame's Y.
            Vector3d v2 = Vector3d.CrossProduct(plane.ZAxis, v1);


            Plane pPolylines = new Plane(lineDirection.From, v2, v1);

            // Re-expresses the world geometry in pPolylines coordinates. After this the axis runs
            // along local Y from the origin, which is the layout GetBoxes2D expects.
            Transform changeBasis = Transform.ChangeBasis(Plane.WorldXY, pPolylines);

            List<Polyline> lst_polylinesSorted01 = new List<Polyline>();
            foreach (Polyline p in lst_sortedPolylines3D)
            {
                // Duplicating keeps the caller's polylines unchanged by the transform.
                Polyline p01 = p.Duplicate();
                p01.Transform(changeBasis);
                lst_polylinesSorted01.Add(p01);
            }




            //get the boxes in the new referential : 

            List<Polyline> lst_boxes2D = GetBoxes2D(lst_polylinesSorted01, patternWidth, tolerance);


            List<Plane> lst_boxPlanes = new List<Plane>();
            // This is the inverse of changeBasis, so the box planes are moved back with the
            // frame-to-world mapping.
            Transform backFromXY = Transform.ChangeBasis(pPolylines, Plane.WorldXY);

            foreach (Polyline p in lst_boxes2D)
            {
                BoundingBox bb = p.BoundingBox;
                Plane pb = Plane.WorldXY;
                // The plane is placed at the strip's minimum bounding-box corner in frame
                // coordinates before the frame is mapped back to world. Each plane therefore sits
                // at the strip's low-X, low-Y corner with axes parallel to the frame.
                pb.Transform(Transform.Translation(new Vector3d(bb.Min)));
                pb.Transform(backFromXY);
                lst_boxPlanes.Add(pb);
            }


            List<double> lst_yValues = new List<double>();

            foreach (Polyline p in lst_boxes2D)
            {
                // The Y component of the diagonal is the strip's extent along the axis direction.
                // For example, a piece with bounding box from (0,2) to (3,9) gives 7.
                lst_yValues.Add(p.BoundingBox.Diagonal[1]);
            }


            // The boxes are converted back from frame to world by PrintTools.Polylines2DTo3D,
            // while the planes use the inverse change of basis above.
            return new Tuple<List<Polyline>, List<double>, List<Plane>>(PrintTools.Polylines2DTo3D(lst_boxes2D, Plane.WorldXY, pPolylines), lst_yValues,lst_boxPlanes);
        }
        /// <summary>
        /// Expects polylines already in frame coordinates, with the first one as the outline whose
        /// bounding box sets the extent. An empty list fails at index 0.
        /// </summary>
        public static List<Polyline> GetBoxes2D(List<Polyline> lst_polylinesSorted, double distance, double tolerance)
        {
            BoundingBox bb = lst_polylinesSorted[0].BoundingBox;
            List<Polyline> lst_boxes = new List<Polyline>();
            // Enough strips are made on each side of x = 0 to cover the outline's diagonal. For
            // example, a diagonal of 10 with a distance of 3 gives nx = 4 and 9 strips, which
            // together span x = -12 to 15.
            double nx = Math.Ceiling(bb.Diagonal.Length / distance);
            for (double i = -nx; i <= nx; i += 1)
            {
                Point3d p = new Point3d(i * distance, 0, 0);
                // Each strip reaches twice the diagonal above and below y = 0, which is taller
                // than the outline it has to cut.
                Point3d p0 = p - Vector3d.YAxis * bb.Diagonal.Length * 2;
                Point3d p00 = p + Vector3d.YAxis * bb.Diagonal.Length * 2;

                Point3d pp1=p0;
                Point3d pp2=p0+Vector3d.XAxis*distance;
                Point3d pp3=p00+Vector3d.XAxis* distance;
                Point3d pp4=p00;
                // The rectangle is closed by repeating pp1, giving a closed polyline for the
                // clipper.
                lst_boxes.Add(new Polyline(new List<Point3d>() { pp1, pp2, pp3, pp4, pp1 }));
            }


            var lstbool=new List<Polyline>();
            foreach(var box in lst_boxes)
            { 
            // Each strip is intersected with the whole set of polylines. One strip can give
            // several pieces or none, so the output count does not match the strip count.
            lstbool.AddRange(Boolean2D(ClipType.ctIntersection, new List<Polyline>() { box }, lst_polylinesSorted, tolerance));
            }
            return lstbool;
        }

        /// <summary>
        /// Returns null for a null, invalid or open curve. Otherwise it clamps the inputs and hands
        /// a polyline of the curve and its fitted plane to PixelatedContour.
        /// </summary>
        public static List<Polyline> CurveToRasterCurve(Curve arg_curve, double arg_pixelSize, double arg_maxPixels, long nSteps, bool exterior)
        {
            if (arg_curve == null) return null;
            if (!arg_curve.IsValid || !arg_curve.IsClosed)
                return null;

            // A zero or negative pixel size falls back to 1.0.
            if (arg_pixelSize < double.Epsilon)
                arg_pixelSize = 1.0;
            // Keeps the pixel budget between 10 and 10000.
            arg_maxPixels = Math.Min(10000.0, Math.Max(arg_maxPixels, 10.0));

            Polyline pline_;
            ConvertCurveToPolyline(arg_curve, arg_pixelSize, out pline_);
            Plane plane_ = FitPlane(pline_);

            BoundingBox bb = pline_.BoundingBox;
            // The pixel count is estimated from 80% of the bounding-box diagonal. For example,
            // with a diagonal of 100 and a pixel of 0.001, the count is 80000, which exceeds a
            // budget of 10000, so the pixel grows to 80/10000 = 0.008.
            double nPixels = 0.8 * bb.Diagonal.Length / arg_pixelSize;
            if (nPixels > arg_maxPixels)
                arg_pixelSize = 0.8 * bb.Diagonal.Length / arg_maxPixels;
            // Both tests use the original estimate, so at most one of the two resizes applies. A
            // coarse pixel is shrunk so that about 10 pixels span the shape.
            if (nPixels < 10.0)
                arg_pixelSize = 0.8 * bb.Diagonal.Length / 10.0;
            // nSteps is raised to at least 1.
            if (nSteps < 1)
                nSteps = 1;

            return PixelatedContour(pline_, plane_, arg_pixelSize, nSteps, exterior);
        }
        /// <summary>
        /// Rasterizes a closed curve by keeping the cells of a grid that touch its inside and
        /// tracing the naked edges of those cells. It returns null for null, invalid or open
        /// curves.
        /// </summary>
        public static List<Polyline> CurveToRasterCurveObsolete(Curve arg_curve, double arg_pixelSize, double arg_maxPixels)
        {
            if (arg_curve == null) return null;
            if (!arg_curve.IsValid || !arg_curve.IsClosed)
                return null;

            if (arg_pixelSize < double.Epsilon)
                arg_pixelSize = 1.0;
            arg_maxPixels = Math.Min(10000.0, Math.Max(arg_maxPixels, 10.0));

            Polyline pline_;
            ConvertCurveToPolyline(arg_curve, arg_pixelSize, out pline_);
            Plane plane_ = FitPlane(pline_);


            // The curve is moved from its fitted plane to world XY and then flattened. This puts
            // the grid and the containment tests in two dimensions.
            Transform xform_to_xy = Transform.PlaneToPlane(plane_, Plane.WorldXY);

            Curve curve_finesse = arg_curve.DuplicateCurve();
            curve_finesse.Transform(xform_to_xy);
            curve_finesse.Transform(Transform.PlanarProjection(Plane.WorldXY));

            Polyline curve_polyline;
            // A polyline ten times finer than the pixel is used for the inside tests, so the
            // outline is more precise than the cells.
            ConvertCurveToPolyline(curve_finesse, arg_pixelSize / 10.0, out curve_polyline);

            BoundingBox bb = curve_finesse.GetBoundingBox(true);

            // Cell counts along X and Y at the requested pixel size, before the budget is applied.
            double width_projection = (bb.Max.X - bb.Min.X) / arg_pixelSize;
            double height_projection = (bb.Max.Y - bb.Min.Y) / arg_pixelSize;
            double aspect_ratio = width_projection / height_projection;

            // Clamping keeps the aspect ratio. For example, 20000 by 5000 cells with a budget of
            // 10000 become 10000 by 2500. The height test runs afterwards, in case the height
            // alone is over the budget.
            if (width_projection > arg_maxPixels)
            {
                width_projection = arg_maxPixels;
                height_projection = arg_maxPixels / aspect_ratio;
            }

            if (height_projection > arg_maxPixels)
            {
                height_projection = arg_maxPixels;
                width_projection = arg_maxPixels * aspect_ratio;
            }

            // Get a mesh 
            Mesh mesh = Mesh.CreateFromPlane(Plane.WorldXY, new Interval(bb.Min.X, bb.Max.X), new Interval(bb.Min.Y, bb.Max.Y), (int)width_projection, (int)height_projection);
            // All grid vertices are copied so that the face indices from the original mesh still
            // refer to the same points.
            Mesh pts_filtered = new Mesh();
            pts_filtered.Vertices.AddVertices(mesh.Vertices);


            // Filter points outside the polyline
            foreach (MeshFace mf in mesh.Faces)
            {
                List<Point3d> face_points = new List<Point3d>();
                face_points.Add(mesh.Vertices[mf.A]);
                face_points.Add(mesh.Vertices[mf.B]);
                face_points.Add(mesh.Vertices[mf.C]);
                face_points.Add(mesh.Vertices[mf.D]);

                // A cell is kept if any one of its four corners gives a nonzero IsInside result.
                // Cells that straddle the boundary stay in, so the outline tends to lie outside
                // the curve.
                bool at_least_one_valid = false;
                foreach (Point3d point in face_points)
                {
                    if (IsInside(curve_polyline, point, Plane.WorldXY, 0.01) != 0)
                    {
                        at_least_one_valid = true;
                        break;
                    }
                }

                if (at_least_one_valid)
                {
                    pts_filtered.Faces.AddFace(mf);
                }
            }

            // Merging coincident vertices joins neighbouring kept cells, so that GetNakedEdges
            // returns only the outer and hole boundaries of the kept region and not the edges of
            // every cell.
            pts_filtered.Vertices.CombineIdentical(true, true);
            pts_filtered.RebuildNormals();

            Polyline[] polylines = pts_filtered.GetNakedEdges();

            Transform xform_back = Transform.PlaneToPlane(Plane.WorldXY, plane_);
            Transform xform_back_inv;

            // The inverse of the forward transform is preferred. The plane-to-plane mapping back
            // is the fallback if that inverse cannot be computed.
            if (xform_to_xy.TryGetInverse(out xform_back_inv))
            {
                xform_back = xform_back_inv;
            }

            var lst = new List<Polyline>();
            foreach (var polyline in polylines)
            {
                // Each boundary is mapped back to the curve's original plane before it is
                // returned.
                polyline.Transform(xform_back);
                lst.Add(polyline);
            }


            return lst;
        }
        /// <summary>
        /// Scales each line's subdivision count by its length against the longest line. For
        /// example, with a maximum of 10, lines of length 4 and 10 get 4 and 10 subdivisions. The
        /// one Random instance is passed on, so each line draws new values.
        /// </summary>
        public static List<Polyline> BlurLines(List<Line> arg_tab_lines, double arg_bendCoefficient, double arg_randomnessCoeff, int maxNumberOfSudivision, Random rnd)
        {
            var lst = new List<Polyline>();
            var lengthMax = 0.0;
            foreach (var line in arg_tab_lines)
                lengthMax = Math.Max(line.Length, lengthMax);
            foreach (var line in arg_tab_lines)
            {
                var sub = (int)(line.Length / lengthMax * maxNumberOfSudivision);
                lst.Add(BlurLines(line, arg_bendCoefficient, arg_randomnessCoeff, sub, rnd));
            }
            return lst;
        }
        /// <summary>
        /// Bends a line into a polyline whose endpoints stay fixed. A single random bow is added to
        /// a smaller random jitter at each point, and both are scaled by coeff and by the line's
        /// length.
        /// </summary>
        public static Polyline BlurLines(Line line, double coeff, double coeff2, int sub, Random rnd)
        {
            List<Point3d> resultPoints_ = new List<Point3d>();
            Vector3d v1 = Vector3d.CrossProduct(line.Direction, Vector3d.ZAxis);
            Vector3d v2 = Vector3d.CrossProduct(line.Direction, Vector3d.YAxis);
            Vector3d vresult = v1;
            // The cross product with Z is zero for a vertical line and Unitize then fails, so the
            // direction crossed with Y is used instead.
            if (!v1.Unitize()) vresult = v2;
            vresult.Unitize();
            // One bow amplitude, up to coeff times the length, and one rotation about the line are
            // drawn for the whole line.
            var referenceRnd = rnd.NextDouble() * coeff * line.Length;
            var referenceAngle = rnd.NextDouble() * Math.PI * 2;
            sub = Math.Max(sub, 1);
            // There are always at least three points: both endpoints and at least one interior
            // point. For example, sub = 4 gives 6 points at t = 0, 0.2, …, 1.
            sub += 2;
            for (int i = 0; i < sub; i++)
            {
                var t = i / (double)(sub - 1);
                // 4t(t−1) is 0 at both ends and −1 at the middle, so offsets shrink to nothing at
                // the endpoints. For example, t = 0.25 gives −0.75.
                var varTOrigin = t * (t - 1) * 4;
                var pt = line.PointAt(t);
                var v = vresult * (referenceRnd * varTOrigin);
                v.Rotate(referenceAngle, line.Direction);

                // The jitter is drawn again for every point and scaled by coeff·coeff2, with its
                // own random angle around the line.
                var referenceRnd2 = rnd.NextDouble() * coeff * coeff2 * line.Length;
                var referenceAngle2 = rnd.NextDouble() * Math.PI * 2;
                var v3 = vresult * (referenceRnd2 * varTOrigin);
                v3.Rotate(referenceAngle2, line.Direction);

                resultPoints_.Add(pt + v + v3);
            }

            return new Polyline(resultPoints_);
        }

        /// <summary>
        /// Offsets the curve inward step by step and joins the spiral pieces that link each loop to
        /// the next. Turns per loop are fixed at 1. An exception is thrown if the curve cannot be
        /// turned into a polyline.
        /// </summary>
        public static List<Polyline> SpiralsFromCurve(Curve curve, Point3d start, double distance, double tolerance, bool clockwize, bool closest)
        {         
            var nTurns = 1.0;
            Polyline polyline;
            if (!ConvertCurveToPolyline(curve, tolerance, out polyline))
                throw new Exception("can't  offset a curve");

            return PrintTools.JoinAllPolylinesToPolylines(SpiralsFromCurve(polyline, start, distance, nTurns, clockwize, tolerance, closest), tolerance);
        }

        /// <summary>
        /// Recursive step. Each call offsets the current loop and builds a spiral into the inner
        /// loop, or into each inner loop if there are several. When the offset gives no inner loop,
        /// nothing is added and the recursion ends.
        /// </summary>
        private static List<Polyline> SpiralsFromCurve(Polyline polyline, Point3d start, double distance, double nTurns, bool clockwize, double tolerance, bool closest)
        {
            List<Polyline> resulLst = new List<Polyline>();

            List<Polyline> polylinesOut;
            List<Polyline> polylinesIn;
            Offset(polyline, distance, tolerance, out polylinesOut, out polylinesIn);

            // calculate the step of walking on the parameter of a polyline in order to walk 
            // the equivalent of distance/10f 
            var dt = Math.Min(distance / 10, tolerance * 10) / polyline.Length;

            // With exactly one inner loop, the spiral runs from the current loop into it. Its end
            // point becomes the start point for the next level.
            if (polylinesIn.Count == 1)
            {
                Polyline polylineOut = PrintTools.OrientCounterClockwise(polyline);
                Polyline polylineIn = PrintTools.OrientCounterClockwise(polylinesIn[0]);
                var paramOut = polylineOut.ClosestParameter(start);
                var ptSpiral = SpiralFrom2Polylines(polylineOut, polylineIn, paramOut, nTurns, clockwize, dt, closest);
                resulLst.Add(ptSpiral);
                resulLst.AddRange(SpiralsFromCurve(polylineIn, ptSpiral.Last, distance, nTurns, clockwize, tolerance, closest));
            }
            else
            {
                // When the offset splits into several pieces, or none, each piece is offset again
                // on its own. A spiral is built only when that gives exactly one outer loop, and
                // it starts near the original start point.
                foreach (var pl in polylinesIn)
                {
                    Point3d ptStart = start;
                    List<Polyline> polings;
                    List<Polyline> polins;
                    Offset(pl, distance, tolerance, out polings, out polins);
                    if (polings != null && polings.Count == 1)
                    {
                        Polyline polylineOut = PrintTools.OrientCounterClockwise(polings[0]);
                        var paramOut = polylineOut.ClosestParameter(start);
                        var ptSpiral = SpiralFrom2Polylines(polylineOut, PrintTools.OrientCounterClockwise(pl), paramOut, nTurns, clockwize, dt, closest);
                        resulLst.Add(ptSpiral);
                        ptStart = ptSpiral.Last;
                        resulLst.AddRange(SpiralsFromCurve(pl, ptStart, distance, nTurns, clockwize, tolerance, closest));
                    }
                }
            }
  
            return resulLst;
        }

        /// <summary>
        /// Walks both polylines at once and blends the paired points with a weight f that goes from
        /// 0 to 1, or from 1 to 0 when clockwize is set. The result runs from the outer loop to the
        /// inner loop, or the other way round.
        /// </summary>
        public static Polyline SpiralFrom2Polylines(Polyline polylineOut, Polyline polylineIn, double paramOut, double nTurns, bool clockwize, double dt, bool closest)
        {          
            double polylineOutLength = polylineOut.Length;
            double polylineInLength = polylineIn.Length;
            Point3d ptOut = polylineOut.PointAt(paramOut);
            double paramIn = polylineIn.ClosestParameter(ptOut);
            List<Point3d> pts2 = new List<Point3d>();

            // dt is rounded so that the steps fit a whole number of times, and the loop runs
            // nSteps+1 times so that both end weights are reached.
            int nSteps = (int)(1 / dt);
            dt = 1.0 / nSteps;
            //walk the polylineOut 
            for (int i = 0; i <= nSteps; i++)
            {
                double f = i / (double)nSteps;
                if (clockwize)
                    f = 1.0 - f;
                Point3d pt0 = polylineOut.PointAt(paramOut);
                Point3d pt1 = Point3d.Unset;
                // closest snaps each step to the point on the inner loop nearest the outer point.
                // Otherwise the inner parameter advances in step with the outer one.
                if (closest)
                {
                    pt1 = polylineIn.ClosestPoint(pt0);
                }
                else
                {
                    pt1 = polylineIn.PointAt(paramIn);
                }
                // For example, at f = 0.25 the point is three quarters of the way toward the outer
                // point.
                pts2.Add(pt0 * (1.0 - f) + pt1 * f);

                // Each step asks for dt·length·nTurns of travel, so over all steps the requested
                // advance on each loop adds up to nTurns times its own length.
                paramOut = PrintTools.WalkPositiveOnPolylineParameter(polylineOut, paramOut, dt * polylineOutLength * nTurns);
                paramIn = PrintTools.WalkPositiveOnPolylineParameter(polylineIn, paramIn, dt * polylineInLength * nTurns);
            }
            return new Polyline(pts2);
        }


        /// <summary>
        /// Builds a spiral by stepping each vertex toward the vertex centroid along a straight
        /// line. The inward distance grows with the vertex's share of the perimeter plus the number
        /// of completed turns, and the curve stops at the first point that would reach the
        /// centroid.
        /// </summary>
        public static Curve SpiralOffsetSimpleFromPolyline(Curve curve, double masDistancePerTurn, double numberOfTurns, double tolerance)
        {
            List<Point3d> referencePoints = null;

            if (curve.IsPolyline())
            {
                Polyline pl;
                if (curve.TryGetPolyline(out pl))
                {
                    referencePoints = new List<Point3d>(pl);
                }
            }
            else
            {
                Polyline pl;
                ConvertCurveToPolyline(curve, tolerance, out pl);
                referencePoints = new List<Point3d>(pl);
            }

            if (referencePoints.Count < 2) return null;


            // The last vertex is dropped as the closing repeat of the first, so the loop wraps by
            // modulo.
            referencePoints.RemoveAt(referencePoints.Count - 1);


            Point3d p = Point3d.Origin;
            foreach (var t in referencePoints)
                p += t;
            p /= referencePoints.Count;
            double n = referencePoints.Count * numberOfTurns;
            double a = 0;

            // Cumulative length from vertex 0 to each vertex, without the closing segment. It is
            // divided by the total later to give fractions in [0, 1).
            double[] lstTparameter = new double[(referencePoints.Count)];
            lstTparameter[0] = 0;

            for (int j = 1; j < referencePoints.Count; j++)
            {
                double d = referencePoints[j].DistanceTo(referencePoints[j - 1]);
                a += d;
                lstTparameter[j] = a;
            }
            
            //fix the max of the different cos
            double maxVarFor90 = 0;
            // For each edge, 1/sin of the angle between the edge and the line toward the centroid
            // is taken at both its ends, and the largest value is kept. Moving L along a line to
            // the centroid takes a point L·sin away from the edge line, so scaling by this maximum
            // keeps each turn's step from an edge at least masDistancePerTurn wherever the angle
            // is sharpest.
            for (int j = 0; j < referencePoints.Count; j++)
            {
                var v0 = p - referencePoints[j];
                var v01 = referencePoints[(j + 1) % (referencePoints.Count)] - referencePoints[j];
                var a1 = Vector3d.VectorAngle(v0, v01);
                var c1 = 1 / Math.Sin(a1);

                var v02 = p - referencePoints[(j + 1) % (referencePoints.Count)];
                var v03 = referencePoints[(j + 1) % (referencePoints.Count)] - referencePoints[j];
                var a2 = Vector3d.VectorAngle(v02, v03);
                var c2 = 1 / Math.Sin(a2);

                if (Math.Max(c1, c2) > maxVarFor90)
                    maxVarFor90 = Math.Max(c1, c2);
            }


            //create the lines
            var lines = new Line[referencePoints.Count];
            double maxDist = 0.0;
            for (int i = 0; i < referencePoints.Count; i++)
            {
                lstTparameter[i] = lstTparameter[i] / a;
                var dist = referencePoints[i].DistanceTo(p);

                if (dist > maxDist)
                    maxDist = dist;
                lines[i] = new Line(referencePoints[i], p);
            }


            List<Point3d> result = new List<Point3d>();
            // Output point i uses vertex i mod count in turn floor(i/count). For example, on a
            // square with equal sides, i = 6 has fraction 0.5 in turn 1, so it moves
            // 1.5·masDistancePerTurn·maxVarFor90 toward the centroid.
            for (int i = 0; i < n; i++)
            {
                double k01 = Math.Floor(i / (double)referencePoints.Count);
                double k = (lstTparameter[i % referencePoints.Count] + k01) * masDistancePerTurn * maxVarFor90;
                // Output stops at the first point whose distance is not below the distance to the
                // centroid, so fewer than n points can be returned.
                if (!(k < lines[i % referencePoints.Count].Length))
                {
                    break;
                }
                result.Add(lines[i % referencePoints.Count].PointAtLength(k));
            }

            return new PolylineCurve(result);
        }
        /// <summary>
        /// Builds a spiral by cycling through the curve's vertices, or its NURBS control points for
        /// non-polylines, and scaling each about the center. The scale factor follows the graph
        /// from 1 to factor across the output.
        /// </summary>
        public static Curve SpiralFromCurve(Curve curve, Point3d center, double nTurns, double factor, GH_GraphMapper graphMapper)
        {
            List<Point3d> referencePoints = null;

            if (curve.IsPolyline())
            {
                Polyline pl;
                if (curve.TryGetPolyline(out pl))
                {
                    referencePoints = new List<Point3d>(pl);
                }
            }
            else
            {
                NurbsCurve nb = curve.ToNurbsCurve();
                referencePoints = new List<Point3d>();
                foreach (ControlPoint cp in nb.Points)
                {
                    referencePoints.Add(cp.Location);
                }
            }

            // At least three points are needed, and the last is dropped as the closing repeat.
            if (referencePoints.Count <= 2) return null;
            referencePoints.RemoveAt(referencePoints.Count - 1);

            // An unset center is replaced by the average of the remaining points.
            if (center == Point3d.Unset)
            {
                center = Point3d.Origin;
                foreach (var p in referencePoints)
                    center += p;
                center /= referencePoints.Count;
            }
            double n = referencePoints.Count * nTurns;


            List<Point3d> result = new List<Point3d>();
            for (double i = 0; i < n; i += 1)
            {
                // The graph is sampled at i/(n−1), from 0 at the first point to 1 at the last when
                // n is a whole number.
                var t = graphMapper.Graph.ValueAt(i / (n - 1));

                // The graph value maps 0 to no scaling and 1 to the full factor. For example,
                // factor 0.2 with t = 0.5 gives 0.6.
                double factor01 = 1 + (factor - 1) * t;

                var pt = referencePoints[((int)i % referencePoints.Count)];
                // Point3d is a value type, so scaling pt leaves the reference points unchanged for
                // later turns.
                pt.Transform(Transform.Scale(center, factor01));
                result.Add(pt);
            }

            return new PolylineCurve(result);
        }
    }
}
