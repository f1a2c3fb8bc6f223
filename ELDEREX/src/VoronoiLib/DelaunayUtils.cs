using ELDEREX;
using Rhino.Geometry;
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using MathNet.Numerics.Optimization;

namespace VoronoiLib
{
    public static class DelaunayUtils
    {
        public static Tuple<Grasshopper.DataTree<Polyline>, Grasshopper.DataTree<Rhino.Geometry.Plane>, Grasshopper.DataTree<Polyline>, Grasshopper.DataTree<Circle>, Grasshopper.DataTree<Line>, Grasshopper.DataTree<Polyline>> MedialAxisFromCurves(
                                List<Curve> curves,
                                bool automatic,
                                double deltaLengthClient,
                                double toleranceClient,
                                int maxNumberOfPoints)
        {
            // Used only as a divisor in the thresholds below, so a zero maxNumberOfPoints makes
            // them infinite and any client value falls back to the automatic one.
            double factorConverg = maxNumberOfPoints;

            // Angle tolerance used to decide whether curves share a plane when they are grouped
            // into regions.
            double normalAngleTolerance = 3.14 / 180; // 1 degree in radians

            /* A) Prepare planar region */
            Tuple<List<List<Polyline>>, List<Plane>> result = ELDEREX.PrintTools.SortCurvesToPolyline3D(curves, toleranceClient, normalAngleTolerance);
            /* Output of SortCurvesToPolyline3D  */
            List<List<Polyline>> lst_lst_polylinesSorted = result.Item1;

            /* B) Preparing data */
            Grasshopper.DataTree<Line> dt_medialAxisLines = new Grasshopper.DataTree<Line>();
            Grasshopper.DataTree<Circle> dt_circles = new Grasshopper.DataTree<Circle>();
            Grasshopper.DataTree<Polyline> dt_cells_cuted_out = new Grasshopper.DataTree<Polyline>();
            Grasshopper.DataTree<Line> dt_lines = new Grasshopper.DataTree<Line>();
            // Each group of sorted polylines gets its own step and tolerance, indexed like
            // lst_lst_polylinesSorted and result.Item2.
            double[] tab_deltaLength = new double[lst_lst_polylinesSorted.Count];
            double[] tab_tolerance = new double[lst_lst_polylinesSorted.Count];

            for (int line = 0; line < lst_lst_polylinesSorted.Count; line++)
            {
                // Client values are replaced when automatic is set or when either is too fine for
                // the first polyline of the group. The automatic step is 1/200 of that length and
                // the automatic tolerance is 1/100 of the step. Example: length 200 and
                // maxNumberOfPoints 100 give thresholds of 2 and 0.02, and automatic values of 1
                // and 0.01.
                if ((automatic) || (deltaLengthClient < ((double)lst_lst_polylinesSorted[line][0].Length / (double)factorConverg)) || (toleranceClient < ((double)lst_lst_polylinesSorted[line][0].Length / ((double)factorConverg * 100))))
                {
                    tab_deltaLength[line] = (double)lst_lst_polylinesSorted[line][0].Length / 200;
                    tab_tolerance[line] = (tab_deltaLength[line]) / 100;
                }
                else
                {
                    tab_deltaLength[line] = deltaLengthClient;
                    tab_tolerance[line] = toleranceClient;
                }
            }

            /* C) Calcul of medial axis */
            for (int line = 0; line < lst_lst_polylinesSorted.Count; line++)
            {
                /*  Input */
                List<Polyline> lst_polylinesSorted = lst_lst_polylinesSorted[line];

                // Cut outside Medial Axis
                List<Polyline> lst_cells_cuted_out;
                List<Line> medialAxisLinesSortedArray;

                Plane plane = result.Item2[line];

                // Clipper and the boundary tests below work in XY, so every group is mapped from
                // its own plane to WorldXY first and mapped back afterwards.
                Transform xformPlaneToWorldXY = Transform.PlaneToPlane(plane, Rhino.Geometry.Plane.WorldXY);

                List<Polyline> lst_polylinesSorted2d = new List<Polyline>(); // Transformed in plane in order to be sure that Clipper works 
                foreach (Polyline poly in lst_polylinesSorted)
                {
                    // The 2D copies are kept apart from the sorted polylines because those are
                    // still returned, untouched, in the first output.
                    Polyline poly_dup = poly.Duplicate();
                    poly_dup.Transform(xformPlaneToWorldXY);
                    lst_polylinesSorted2d.Add(poly_dup);
                }

                Grasshopper.DataTree<Line> mls_dt_medialAxisLinesSortedArray;

                // All geometry coming out of this call is in WorldXY and must go through
                // xformWorldXYToPlane before it is stored.
                MedialAxisFromRegion(lst_polylinesSorted2d, tab_deltaLength[line], tab_tolerance[line], maxNumberOfPoints, out lst_cells_cuted_out, out medialAxisLinesSortedArray, out mls_dt_medialAxisLinesSortedArray);

                Transform xformWorldXYToPlane = Transform.PlaneToPlane(Rhino.Geometry.Plane.WorldXY, plane);


                // Transform voronoi cell in 3D : 
                foreach (Polyline poly in lst_cells_cuted_out)
                {
                    poly.Transform(xformWorldXYToPlane);
                    dt_cells_cuted_out.Add(poly, new Grasshopper.Kernel.Data.GH_Path(line));
                }

                // Transform circles in 3D : 
                foreach (Line lin in medialAxisLinesSortedArray)
                {
                    // The circle radius is the distance from the axis end point to the nearest
                    // polyline of the region, holes included. It is measured in 2D, before the
                    // line is moved back to its plane.
                    double closestDistance = Double.MaxValue;
                    foreach (Polyline poly in lst_polylinesSorted2d)
                    {
                        Point3d intersectionPoint = poly.ClosestPoint(lin.To);

                        double distance = intersectionPoint.DistanceTo(lin.To);

                        if (distance < closestDistance)
                            closestDistance = distance;
                    }

                    // The circle is built in WorldXY around the 2D end point and then moved, so
                    // centre and radius stay consistent with the moved line.
                    Circle circle = new Circle(Rhino.Geometry.Plane.WorldXY, lin.To, closestDistance);

                    circle.Transform(xformWorldXYToPlane);

                    dt_circles.Add(circle, new Grasshopper.Kernel.Data.GH_Path(line));

                    lin.Transform(xformWorldXYToPlane);

                    dt_medialAxisLines.Add(lin, new Grasshopper.Kernel.Data.GH_Path(line));
                }

                // Transform division of voronoi cell lines
                for (int i = 0; i < mls_dt_medialAxisLinesSortedArray.BranchCount; i++)
                {
                    // Each cut line goes to path {group, branch}, so branches from different
                    // groups never merge.
                    Grasshopper.Kernel.Data.GH_Path path_mls = new Grasshopper.Kernel.Data.GH_Path(new int[] { line, i });

                    foreach (Line lin in mls_dt_medialAxisLinesSortedArray.Branch(i))
                    {
                        lin.Transform(xformWorldXYToPlane);
                        dt_lines.Add(lin, path_mls);
                    }

                }

            }


            Grasshopper.DataTree<Polyline> dt_curveobjects_brep_out = new Grasshopper.DataTree<Polyline>();
            for (int i = 0; i < dt_medialAxisLines.BranchCount; i++)
            {
                // Axis lines are merged and smoothed with twice the group tolerance, because end
                // points from neighbouring cells land too close together at a single tolerance.
                CloudLines cloudLines = new CloudLines(dt_medialAxisLines.Branch(i), tab_tolerance[i] * 2); // values are always too close 
                List<Polyline> smoothedLines = ELDEREX.CurveTools.SmoothNetworkOfLines(cloudLines.GetLines(), (tab_tolerance[i]) * 2);
                dt_curveobjects_brep_out.AddRange(smoothedLines, dt_medialAxisLines.Path(i));
            }

            return new Tuple<Grasshopper.DataTree<Polyline>, Grasshopper.DataTree<Rhino.Geometry.Plane>, Grasshopper.DataTree<Polyline>, Grasshopper.DataTree<Circle>, Grasshopper.DataTree<Line>, Grasshopper.DataTree<Polyline>>(
                                                                  ELDEREX.Tools.ListOfListsToDataTree(result.Item1),
                                                                  ELDEREX.Tools.ListToDataTree(result.Item2),
                                                                  dt_cells_cuted_out,
                                                                  dt_circles,
                                                                  dt_lines,
                                                                  dt_curveobjects_brep_out);
        }

        /// <summary>
        /// The region polylines must be closed and lie in WorldXY, because Clipper is called with
        /// Plane.WorldXY and the distances are measured in that plane.
        /// </summary>
        public static void MedialAxisFromRegion(List<Polyline> arg_lst_polylinesSorted2d, // Polylines need to be in plane XY, without 
                                                                                          // key holes to be sure that the polylines do not intersect
                                                double deltaLength,
                                                double tolerance, int maxNumberOfPoints, // possibility to set a max number of points
                                                out List<Polyline> lst_cells_cuted_out,
                                                out List<Line> lst_medialAxisLines,
                                                out Grasshopper.DataTree<Line> dt_lines)
        {
            /* A) Create a curve encompassing all the curves and fulled with points - used for Voronoi cell as grasshopper */
            List<Point3d> lst_points_all = new List<Point3d>();

            foreach (Polyline poly in arg_lst_polylinesSorted2d)
            {                          // 10 divisions being the minimum allowed
                // The count is clamped between 10 and maxNumberOfPoints, and the length is
                // truncated to an integer before the division. Example: length 55.7 with step 1
                // gives 55 points, and length 5 with step 1 gives 10.
                int numberOfPoints = (int)(Math.Max(10, Math.Min(((int)poly.Length) / deltaLength, maxNumberOfPoints)));
                lst_points_all.AddRange(PrintTools.PolylineDivideByCount(poly, numberOfPoints));
            }

            /* B) Perform Voronoi cells and cut cells with the region */
            List<Polyline> lst_cells = GetVoronoiCellsGrasshopperMethod(lst_points_all, 0, tolerance: tolerance);

            lst_cells_cuted_out = new List<Polyline>();

            bool move_points_to_origin = false;
            foreach (Polyline poly_cell in lst_cells)
            {
                // Each Voronoi cell is intersected with all region polylines together, so holes
                // are cut out and one cell can split into several pieces. The clip tolerance is a
                // third of the tolerance so that cut vertices stay inside the tolerance bands
                // tested below.
                List<Polyline> lst_poly_cells = ClipperLib.Polyline3D.Boolean(
                    ClipperLib.ClipType.ctIntersection,
                    new List<Polyline> { poly_cell },
                    arg_lst_polylinesSorted2d,
                    Rhino.Geometry.Plane.WorldXY, // hack as it is 2D
                    tolerance / 3,
                    move_points_to_origin);

                lst_cells_cuted_out.AddRange(lst_poly_cells);
            }

            /* C) Identify free medial axis lines (directly on the boundary) and medial axis connections lines (Parralel to the boundary that don't exist)*/
            // Parallel is done in Voronoi cells

            List<Polyline> lst_cells_cuted_Parallel = new List<Polyline>();
            lst_cells_cuted_Parallel.AddRange(lst_cells_cuted_out);

            // There is one bag per region polyline, so the boundary lines can be sorted by that
            // polyline's own parameter. Bags are used because the loop below runs in parallel.
            var tab_lst_lines_params = new ConcurrentBag<Tuple<Line, double>>[arg_lst_polylinesSorted2d.Count];
            for (int i = 0; i < arg_lst_polylinesSorted2d.Count; i++)
            {
                tab_lst_lines_params[i] = new ConcurrentBag<Tuple<Line, double>>();
            }
            var lst_medialAxis_cb = new ConcurrentBag<Line>();

            Parallel.For(0, lst_cells_cuted_Parallel.Count, j =>
            {
                var poly = lst_cells_cuted_Parallel[j];



                // Each cell segment falls into one of three cases: it touches the boundary at one
                // end, it lies along the boundary, or it is away from every boundary polyline.
                for (int j_point = 0; j_point < poly.Count - 1; j_point++)
                {
                    bool isMedialAxisLine = false;
                    Line medialAxisLine = new Line();

                    for (int i_poly = 0; i_poly < arg_lst_polylinesSorted2d.Count; i_poly++)
                    {
                        Polyline poly_region = arg_lst_polylinesSorted2d[i_poly];

                        double param1 = poly_region.ClosestParameter(poly[j_point]);
                        double distance_poly_to_region1 = poly_region.PointAt(param1).DistanceTo(poly[j_point]);

                        double param2 = poly_region.ClosestParameter(poly[j_point + 1]);
                        double distance_poly_to_region2 = poly_region.PointAt(param2).DistanceTo(poly[j_point + 1]);

                        double distance_poly_to_region_min = Math.Min(distance_poly_to_region1, distance_poly_to_region2);
                        double distance_poly_to_region_max = Math.Max(distance_poly_to_region1, distance_poly_to_region2);

                        // the medial axis point is on the region boundary;
                        if ((distance_poly_to_region_min < tolerance) && (distance_poly_to_region_max > tolerance * 10)) // x10 instead of tol in order to blind a bit the points
                        {

                            // The stored line always starts at the end that is nearer the
                            // boundary, and the parameter stored is that end's position on the
                            // boundary polyline.
                            if (distance_poly_to_region1 < distance_poly_to_region2)
                            {
                                tab_lst_lines_params[i_poly].Add(new Tuple<Line, double>
                                     (new Line(poly[j_point], poly[j_point + 1]), param1));
                            }
                            else
                            {
                                tab_lst_lines_params[i_poly].Add(new Tuple<Line, double>
                                     (new Line(poly[j_point + 1], poly[j_point]), param2));

                            }

                            isMedialAxisLine = true;
                            break;
                        }
                        // A segment with both ends within tolerance lies along the boundary. It is
                        // neither an axis line nor a boundary link and is dropped.
                        if ((distance_poly_to_region_min < tolerance) && (distance_poly_to_region_max < tolerance))
                        {
                            isMedialAxisLine = true;
                            break;
                        }

                    }
                    // A segment is kept as an axis candidate only when no region polyline matched
                    // either case above.
                    if (isMedialAxisLine == false)
                    {
                        lst_medialAxis_cb.Add(new Line(poly[j_point], poly[j_point + 1]));
                    }
                }
            });

            /* E) Smooth lines */
            lst_medialAxisLines = new List<Line>();

            // CloudLines merges axis segments whose end points fall within tolerance of each
            // other.
            CloudLines cloudLines = new CloudLines(lst_medialAxis_cb.ToList(), tolerance);
            lst_medialAxisLines.AddRange(cloudLines.GetLines());

            List<List<Line>> lst_lst_lines = new List<List<Line>>();
            dt_lines = new Grasshopper.DataTree<Line>();

            foreach (var lst_lines_params in tab_lst_lines_params) // for each region
            {
                List<Line> lst_lines = new List<Line>();
                List<double> lst_params = new List<double>();
                foreach (var tuple in lst_lines_params)
                {
                    lst_lines.Add(tuple.Item1);
                    lst_params.Add(tuple.Item2);
                }
                var lines = lst_lines.ToArray();

                // order the lines following the parameters stored 
                Array.Sort(lst_params.ToArray(), lines);

                // cull close lines (keep only forks)
                var lst_linesSortedArray2 = new List<Line>();
                // A region polyline with no boundary lines adds no list, so list positions may not
                // line up with polyline indices.
                if (lines != null && lines.Length != 0)
                {
                    lst_linesSortedArray2.Add(lines[0]);
                    Point3d midPointLine2 = lines[0].PointAt(0.5);
                    for (int i = 1; i < lines.Length; i++)
                    {
                        // After sorting, a line is kept only if its midpoint lies more than ten
                        // tolerances from the midpoint of the last line kept. This thins runs of
                        // near-duplicate links. Example: with tolerance 0.01, midpoints 0.05 apart
                        // collapse to one.
                        if (lines[i].PointAt(0.5).DistanceTo(midPointLine2) > (tolerance) * 10)
                        {
                            lst_linesSortedArray2.Add(lines[i]);
                            midPointLine2 = lines[i].PointAt(0.5);
                        }
                    }
                    lst_lst_lines.Add(lst_linesSortedArray2);
                }

                dt_lines = ELDEREX.Tools.ListOfListsToDataTree(lst_lst_lines);
            }

        }

        /// <summary>
        /// Return the algorithmic version of the for brep with interpolated curve on the outside (non-planar)
        /// </summary>
        /// <param name="arg_curve3d"></param>
        /// <param name="numberOfPoints"></param>
        /// <param name="tolerance"></param>
        /// <param name="grasshopperMethod"></param>
        /// <param name="lst_cells_cuted_out"> a list of polyline to visualize the cut cells</param>
        /// <param name="lst_lines_out"> a list of lines for analysis purpose (comparison with the Clipper method, dev only)</param>
        /// <param name="curveAsPolyline_out"> for medial axis visualisation </param>
        /// <param name="lst_circles_out"> for medial axis visualisation </param>
        /// <param name="medialAxis_out"> polyline list for medial axis visualisation </param>
        public static void MedialAxisFromCurve(
                                                Curve arg_curve3d,
                                                int numberOfPoints,
                                                double tolerance,
                                                bool grasshopperMethod,
                                                out Polyline curveAsPolyline_out,
                                                out List<Line> lst_lines_out,
                                                out List<Polyline> lst_cells_cuted_out,
                                                out List<Polyline> medialAxis_out,
                                                out List<Circle> lst_circles_out)
        {
            /* 1) Prep for 2D */
            Polyline curveAsPolyline_2D;

            Rhino.Geometry.Plane plane = Rhino.Geometry.Plane.WorldXY;
            // The fitted plane defines the 2D frame. A curve that is not planar within tolerance
            // stops the method.
            bool hasPlane = arg_curve3d.TryGetPlane(out plane, tolerance);

            if (!hasPlane)
            {
                throw new Exception("VoronoiLib : DelaunayUtils : MedialAxisFromCurve : Not possible to find a plane for this curve");
            }

            // The plane is flipped so its normal points to +Z, which keeps the orientation of the
            // transform consistent.
            if (plane.ZAxis.Z < 0)
            {
                plane.Flip();
            }

            Transform xform = Transform.PlaneToPlane(plane, Rhino.Geometry.Plane.WorldXY);

            var curve = arg_curve3d.DuplicateCurve();
            curve.Transform(xform);

            ELDEREX.CurveTools.ConvertCurveToPolyline(curve, tolerance, out curveAsPolyline_2D);

            // The start point is added separately because DivideByCount with false leaves out the
            // curve ends.
            double[] divisionParams = curve.DivideByCount(numberOfPoints, false);
            List<Point3d> curvepoints = new List<Point3d>();
            curvepoints.Add(curve.PointAtStart);
            foreach (double param in divisionParams)
            {
                curvepoints.Add(curve.PointAt(param));
            }

            // Activation of the Grasshopper method
            List<Polyline> cells = null;
            if (grasshopperMethod)
            {
                cells = GetVoronoiCellsGrasshopperMethod(curvepoints, 0, tolerance);
            }
            else
            { // Costly method for cells
                cells = GetVoronoiCells(curvepoints, tolerance);
            }

            // Cut outside Medial Axis
            List<Polyline> lst_cells_cuted = new List<Polyline>();
            bool move_points_to_origin = false;
            foreach (Polyline poly_cell in cells)
            {
                List<Polyline> lst_poly_cells = ClipperLib.Polyline3D.Boolean(ClipperLib.ClipType.ctIntersection, poly_cell, curveAsPolyline_2D, Rhino.Geometry.Plane.WorldXY, tolerance, move_points_to_origin);
                lst_cells_cuted.AddRange(lst_poly_cells);
            }

            /** B) Identify 2 types of lines (Parralel to the curve, directly on the curve)**/

            var lst_lines_params = new ConcurrentBag<Tuple<Line, double>>();
            var lst_medialAxis_cb = new ConcurrentBag<Line>();

            Parallel.For(0, lst_cells_cuted.Count, j =>
            {
                var poly = lst_cells_cuted[j];
                for (int j_point = 0; j_point < poly.Count - 1; j_point++)
                {
                    double param1 = curveAsPolyline_2D.ClosestParameter(poly[j_point]);
                    double distance_poly_to_curve1 = curveAsPolyline_2D.PointAt(param1).DistanceTo(poly[j_point]);

                    double param2 = curveAsPolyline_2D.ClosestParameter(poly[j_point + 1]);
                    double distance_poly_to_curve2 = curveAsPolyline_2D.PointAt(param2).DistanceTo(poly[j_point + 1]);

                    // The bands are asymmetric. An end closer than tolerance counts as on the
                    // curve, while the other end must be farther than ten tolerances away. A
                    // segment with an end between these limits is not classified at all.
                    if (distance_poly_to_curve1 < tolerance && distance_poly_to_curve2 > tolerance * 10) // the medial axis point is on the curve ;10 instead of tol in order to blind a bit the points
                    {
                        lst_lines_params.Add(new Tuple<Line, double>(new Line(poly[j_point], poly[j_point + 1]), param1));
                    }
                    else
                        if (distance_poly_to_curve1 > tolerance * 10 && distance_poly_to_curve2 < tolerance) // the medial axis point is on the curve
                    {
                        lst_lines_params.Add(new Tuple<Line, double>(new Line(poly[j_point + 1], poly[j_point]), param2));
                    }
                    // Only segments with both ends farther than ten tolerances from the curve
                    // become medial axis candidates.
                    if (distance_poly_to_curve1 > tolerance * 10 && distance_poly_to_curve2 > tolerance * 10) // the medial axis point is not on the curve
                    {

                        lst_medialAxis_cb.Add(new Line(poly[j_point], poly[j_point + 1]));
                    }
                }
            });

            List<Line> lst_directLines = new List<Line>();
            List<double> lst_params = new List<double>();

            foreach (var item in lst_lines_params)
            {
                lst_directLines.Add(item.Item1);
                lst_params.Add(item.Item2);
            }

            curveAsPolyline_out = null;
            lst_lines_out = new List<Line>();
            lst_cells_cuted_out = new List<Polyline>();
            medialAxis_out = new List<Polyline>();
            lst_circles_out = new List<Circle>();


            // Every output except the empty lists is filled only when at least one boundary line
            // was found. Otherwise curveAsPolyline_out stays null.
            if (lst_directLines.Count > 0)
            {
                var lines = lst_directLines.ToArray();
                var lst_params2 = lst_params.ToArray();

                // order the lines following the parameters stored
                Array.Sort(lst_params2, lines);
                lst_directLines.Clear();
                lst_params.Clear();

                lst_directLines.Add(lines[0]);
                lst_params.Add(lst_params2[0]);
                Point3d midPointLine2 = lines[0].PointAt(0.5);
                for (int i = 1; i < lines.Length; i++)
                {
                    Point3d midPointLine1 = lines[i].PointAt(0.5);
                    if (midPointLine1.DistanceTo(midPointLine2) > (tolerance) * 10)
                    {
                        lst_directLines.Add(lines[i]);
                        midPointLine2 = lines[i].PointAt(0.5);
                        lst_params.Add(lst_params2[i]);
                    }
                }

                Transform xformToOriginalPlane;
                // The inverse maps the results back to the frame of the input curve. A transform
                // that cannot be inverted stops the method.
                if (!xform.TryGetInverse(out xformToOriginalPlane))
                {
                    throw new Exception("MedialAxisFromCurve : not possible to inverse the transform");
                }

                curveAsPolyline_out = curveAsPolyline_2D;
                curveAsPolyline_out.Transform(xformToOriginalPlane);

                lst_lines_out = new List<Line>();
                lst_circles_out = new List<Circle>();
                foreach (Line lin in lst_directLines)
                {
                    lin.Transform(xformToOriginalPlane);
                    lst_lines_out.Add(lin);

                    double param;
                    // The radius is measured against the original 3D curve, not against its
                    // polyline approximation.
                    bool hasOrigin = arg_curve3d.ClosestPoint(lin.To, out param);
                    if (hasOrigin)
                    {
                        var origin = arg_curve3d.PointAt(param);
                        lst_circles_out.Add(new Circle(plane, lin.To, origin.DistanceTo(lin.To)));
                    }
                }

                lst_cells_cuted_out = new List<Polyline>();
                foreach (var poly in lst_cells_cuted)
                {
                    poly.Transform(xformToOriginalPlane);
                    lst_cells_cuted_out.Add(poly);
                }

                medialAxis_out = new List<Polyline>();

                CloudLines cloudLines = new CloudLines(lst_medialAxis_cb.ToList(), tolerance);
                var clouds = ELDEREX.CurveTools.SmoothNetworkOfLines(cloudLines.GetLines(), tolerance);


                foreach (var cloud in clouds)
                {
                    cloud.Transform(xformToOriginalPlane);
                    medialAxis_out.Add(cloud);
                }
            }
        }
        /// <summary>
        /// Wrap Delaunay Mesh method into the Mesh object (read code and it should be self explanatory)
        /// </summary>
        /// <param name="points"></param>
        /// <returns>Delaunay Mesh</returns>
        public static Mesh GetDelaunayMesh(List<Point3d> points)
        {
            DelaunayTriangulator dt = new DelaunayTriangulator();
            // The triangle vertex indices refer to positions in the input list, which is why the
            // mesh vertices below are added in the same order.
            IEnumerable<PointDelaunay> vertex = dt.FromPoints(points);               // convert Rhino Point3d into VoronoiLib point3d
            IEnumerable<TriangleDelaunay> delaunay = dt.BowyerWatson(vertex);        // BowyerWatson algorithm (into DelaunayTriangulatorAlgorithms)
            
            
            Mesh dm = new Mesh();
            dm.Vertices.AddVertices(points);
            foreach (var triangle in delaunay)
            {
                dm.Faces.AddFace(triangle.Vertices[0].index, triangle.Vertices[1].index, triangle.Vertices[2].index);
            }
            dm.RebuildNormals();
            return dm;
        }
        /// <summary>
        /// Delaunay Mesh based on the Grasshopper Method (faster)
        /// </summary>
        /// <param name="lst_points"></param>
        /// <param name="tolerance"></param>
        /// <returns>Delaunay Mesh</returns>
        public static Mesh GetDelaunayMeshGrasshopper(List<Point3d> lst_points, double tolerance)
        {
            // Near-duplicate points are merged first, so the mesh is built on the unique points
            // only.
            ELDEREX.CloudUniquePoints3D cc = new ELDEREX.CloudUniquePoints3D(lst_points); // clean the points from duplicated coordinates (with Tol)
            var unique_points_grasshopper = cc.GetUniquePointsAndIndexes(tolerance).Item1;
            Grasshopper.Kernel.Geometry.Node2List Node2_List = new Grasshopper.Kernel.Geometry.Node2List();

            for (int i = 0; i < unique_points_grasshopper.Count; i++)  // convert rhino Point3D into Grasshopper Point3d
            {
                // Only X and Y are passed on, so the triangulation is planar in XY and Z is
                // ignored.
                Node2_List.Append(new Grasshopper.Kernel.Geometry.Node2(unique_points_grasshopper[i].X, unique_points_grasshopper[i].Y));
            }
            
            // A radius tolerance of 0 applies no slack to the Delaunay circle test.
            double RADIUS_TOLERANCE = 0.0; // Radius tolerance 
            List<Grasshopper.Kernel.Geometry.Delaunay.Face> _triangles = new List<Grasshopper.Kernel.Geometry.Delaunay.Face>();
            return Grasshopper.Kernel.Geometry.Delaunay.Solver.Solve_Mesh(Node2_List, RADIUS_TOLERANCE, ref _triangles); // here the Delaunay is performed 
        }
        public static List<Polyline> GetVoronoiCells(List<Point3d> lst_points)
        {
            var boundingBox = new BoundingBox(lst_points);
            // The tolerance scales with the size of the point set. Example: a bounding diagonal of
            // 500 gives a merge tolerance of 0.05.
            return GetVoronoiCells(lst_points, boundingBox.Diagonal.Length / 10000); // ad hoc solution tried with small and large curve :(
        }
        /// <summary>
        /// This method is the 1st version of getting voronoi cell from a set of points (another version is below - GetVoronoiCellsGrasshopperMethod) 
        /// Differences can be noticed in the ordering of the Polylines (from area to number of points)
        /// </summary>
        /// <param name="lst_points"></param>
        /// <returns></returns>
        public static List<Polyline> GetVoronoiCells(List<Point3d> lst_points, double tolerance)
        {
            // Cloud of point cleaning for coordinates close 
            CloudUniquePoints3D cc = new CloudUniquePoints3D(lst_points);
            List<Point3d> uniqueVertices = cc.GetUniquePointsAndIndexes(tolerance).Item1;

            // Delaunay
            DelaunayTriangulator dt = new DelaunayTriangulator();    // Class responsible of creating Delaunay triangulation based on an array of vertices
            Voronoi vt = new Voronoi();
            IEnumerable<PointDelaunay> vertex = dt.FromPoints(uniqueVertices); // Convert rhino type in VoronoiLib type
            dt.BowyerWatson(vertex);   // Delaunay based on the BowyerWatson algorithm


            // Voronoi
            List<Polyline> lst_polylines_cells = new List<Polyline>();

            // There is one cell per unique point, built from the Delaunay triangles adjacent to
            // that point.
            foreach (var point in vertex)
            {
                Voronoi Vcell = new Voronoi();
                var lst_edges_cell = Vcell.GenerateEdgesFromDelaunay(point.AdjacentTriangles, point);


                Polyline poly_cell = new Polyline(OrderEdges(lst_edges_cell));
                lst_polylines_cells.Add(poly_cell);
            }

            return lst_polylines_cells;
        }
        /// <summary>
        /// Perform Voronoi in the algorithmic way, firstly grasshopper produces a convex hull including all points that we need (create a rectangle)
        /// return list of Voronoi cells as polyline. Difference with the base method is 
        /// Voronoi part is created with Counter Clock Wise ordering of the polyline, hence all cells have a positive area 
        /// (to be used as well in the ClipperLib module without having to check if holes or additions have to be performed)
        /// </summary>
        /// <param name="lst_points"></param>
        /// <returns></returns>
        public static List<Polyline> GetVoronoiCellsGrasshopperMethod(List<Point3d> lst_points, double jitter, double tolerance)
        {
            CloudUniquePoints3D cc = new CloudUniquePoints3D(lst_points); // clean the points from duplicated coordinates (with a tolerance in place)
            var unique_points = cc.GetUniquePointsAndIndexes(tolerance).Item1;

            BoundingBox boundBox = new BoundingBox(unique_points);

            var diagonalVector = boundBox.Diagonal;
            // The frame is enlarged by 1/15 of the diagonal on every side so that cells of the
            // outer points are closed within it. Example: a diagonal of 150 adds 10 on each side.
            var offsetSizeBoundingBox = diagonalVector.Length / 15;

            // expand boudingbox in order to bound the surface in a better way
            boundBox.Inflate(offsetSizeBoundingBox, offsetSizeBoundingBox, offsetSizeBoundingBox);
            // Only the X and Y of the box corners are used as the bounding rectangle for the
            // cells.
            Point3d[] pts = boundBox.GetCorners();

            var CorePointList = new Grasshopper.Kernel.Geometry.Node2List(); // a rectangle around the points (fulling all)
            var BoundPointList = new Grasshopper.Kernel.Geometry.Node2List(); // a rectangle around the points (fulling all)

            foreach (var pt in unique_points)
            {
                Grasshopper.Kernel.Geometry.Node2 core_point = new Grasshopper.Kernel.Geometry.Node2(pt.X, pt.Y);
                CorePointList.Append(core_point);
            }
            foreach (var pt in pts)
            {
                Grasshopper.Kernel.Geometry.Node2 bb_point = new Grasshopper.Kernel.Geometry.Node2(pt.X, pt.Y);
                BoundPointList.Append(bb_point);
            }

            // triangulation begin
            var Connectivity = Grasshopper.Kernel.Geometry.Delaunay.Solver.Solve_Connectivity(CorePointList, jitter, false);
            // voronoi cell perform the calculation
            var res = Grasshopper.Kernel.Geometry.Voronoi.Solver.Solve_Connectivity(
                                                                        CorePointList,
                                                                        Connectivity,
                                                                        BoundPointList);

            List<Polyline> lst_polylines_cells = new List<Polyline>();
            foreach (var cell in res)
            {
                var poly_cell = cell.ToPolyline();
                lst_polylines_cells.Add(poly_cell);
            }

            return lst_polylines_cells;
        }

        /// <summary>
        /// Chains the edges into one point sequence by joining shared endpoints, compared by
        /// reference. Edges that are used are removed from the caller's list. The first edge is
        /// never searched again, and the result repeats the first point when the chain closes.
        /// </summary>
        public static List<Point3d> OrderEdges(List<EdgeDelaunay> lst_edges)
        {
            List<Point3d> lst_all_points = new List<Point3d>();

            if (lst_edges != null && lst_edges.Count > 0)
            {
                EdgeDelaunay edge = lst_edges[0];
                lst_all_points.Add(edge.Point1.GetPoint3d());
                lst_all_points.Add(edge.Point2.GetPoint3d());
                var firstPoint = edge.Point1;
                var secondPoint = edge.Point2;
                var currentPoint = secondPoint;          // now we researches for the other points (by levering the points)
                // The loop stops after 50 passes, which ends open or broken chains instead of
                // looping forever. Cells with more than 50 edges are cut short.
                int safetyCounter = 0;
                do
                {
                    for (int i = 1; i < lst_edges.Count; i++)
                    {
                        var nextEdge = lst_edges[i];
                        if (nextEdge.Point1 == currentPoint)
                        {
                            lst_all_points.Add(nextEdge.Point2.GetPoint3d());
                            currentPoint = nextEdge.Point2;
                            lst_edges.RemoveAt(i);
                            break;
                        }
                        else if (nextEdge.Point2 == currentPoint)
                        {
                            lst_all_points.Add(nextEdge.Point1.GetPoint3d());
                            currentPoint = nextEdge.Point1;
                            lst_edges.RemoveAt(i);
                            break;
                        }
                    }
                    safetyCounter++;
                } while (currentPoint != firstPoint && safetyCounter < 50);
            }
            return lst_all_points;
        }

        /// <summary>
        /// Enable to get the area of the polyline
        /// </summary>
        /// <param name="lst_points_m"> List of points to form a closed polyline </param>
        /// <returns> Return the area (must be > 0) </returns> 
        public static double GetArea(List<Point3d> lst_points_m)
        {
            double area = 0;
            if (lst_points_m.Count >= 4)
            {
                for (int i = 0; i < lst_points_m.Count - 1; i++)
                {
                    Vector3d vector1 = new Vector3d(lst_points_m[i]);
                    Vector3d vector2 = new Vector3d(lst_points_m[i + 1]);
                    Vector3d cross = Vector3d.CrossProduct(vector1, vector2);
                    area += cross.Z / 2;
                }
            }
            // The absolute value makes the result independent of winding direction.
            return Math.Abs(area);
        }
    }


    /// <summary>
    /// Create Edges (usefull to create voroini cells, as Delaunay class derived form PoinDelaunay class
    /// </summary>
    public class EdgeDelaunay
    {
        public PointDelaunay Point1;
        public PointDelaunay Point2;
        public EdgeDelaunay(PointDelaunay point1, PointDelaunay point2)
        {
            Point1 = point1;
            Point2 = point2;
        }
        /// <summary>
        /// Edges are undirected. A→B equals B→A, and points are compared by reference.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (obj.GetType() != this.GetType())
            {
                return false;
            }
            var edge = obj as EdgeDelaunay;
            bool combination1 =
                this.Point1 == edge.Point1 &&
                this.Point2 == edge.Point2;
            bool combination2 =
                this.Point1 == edge.Point2 &&
                this.Point2 == edge.Point1;

            return combination1 || combination2;
        }
        public override int GetHashCode()
        {
            // XOR of the truncated coordinates does not depend on point order, so equal edges in
            // either direction get the same hash.
            return ((int)Point1.X ^ (int)Point1.Y ^ (int)Point2.X ^ (int)Point2.Y).GetHashCode();
        }

        /// <summary>
        ///  Return the line of a given EdgeDelaunay
        /// </summary>
        /// <returns></returns>
        public Line ReturnLine()
        {
            return new Line(Point1.GetPoint3d(), Point2.GetPoint3d());
        }

    }

}
