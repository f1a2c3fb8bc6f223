/*
 * Geometry helpers for Grasshopper components, gathered in one static partial class. Networks are
 * held as a point list plus DataTree<int> trees. In these trees, branch i of the point tree lists
 * the neighbours of point i, and branch i of the line tree holds the two end indices of line i.
 * SmoothNetworkOfLinesRadius writes that layout and GetPolylinesFromNetWork reads it by branch
 * position, passing a parallel DataTree<bool> of visited flags through GetIndexPair and the
 * recursive GetPolylineFromNetwork. Other methods chain circles along lines, cut strips into
 * cells, cull near curves, order curves into one path and rebuild curves from lines and arcs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Collections;

using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.FileIO;

using MathNet;
using MathNet.Numerics;

using ELDEREX;

namespace ELDEREX
{
    public static partial class CurveTools
    {
        static private void SmoothNetworkOfLinesRadius(List<Point3d> points, List<double> lst_radiuses, DataTree<int> LPps, DataTree<int> PPps, 
            double factor, double power, out List<Point3d> points_out, out List<double> lst_radiuses_out, out DataTree<int> LPps_out, out DataTree<int> PPps_out)
        {
            LPps_out = new DataTree<int>();
            PPps_out = new DataTree<int>();
            List<Point3d> points_cpy = new List<Point3d>(points);
            List<double> lst_radiuses_cpy = new List<double>(lst_radiuses);


            int l = points.Count;
            // The floor keeps the neighbour weight positive. At 0.1 a point moves only f/(1+f),
            // about 9%, of the way to its neighbours' mean.
            if (factor < 0.1) factor = 0.1;

            // One adjacency branch per point, created in point order, so branch i belongs to point i.
            for (int i = 0; i < l + LPps.BranchCount; i++) PPps_out.EnsurePath(new GH_Path(i));

            for (int i = 0; i < LPps.BranchCount; i++)
            {
                int k = l + i;
                // The midpoint averages the two end positions, and its radius comes from
                // MathTools.ConicFunction at 0.5 between the end radii, using power.
                points_cpy.Add((points_cpy[LPps.Branch(i)[0]] + points_cpy[LPps.Branch(i)[1]]) / 2);
                lst_radiuses_cpy.Add(MathTools.ConicFunction(lst_radiuses[LPps.Branch(i)[0]], lst_radiuses[LPps.Branch(i)[1]], 0.5, power));
                LPps_out.Add(k, new GH_Path(i * 2));
                LPps_out.Add(LPps.Branch(i)[0], new GH_Path(i * 2));
                LPps_out.Add(k, new GH_Path(i * 2 + 1));
                LPps_out.Add(LPps.Branch(i)[1], new GH_Path(i * 2 + 1));
                // Both directions are stored: the midpoint branch k, created by EnsurePath above,
                // gets both ends, and each end gets the midpoint.
                PPps_out.Add(LPps.Branch(i)[0], new GH_Path(k));
                PPps_out.Add(LPps.Branch(i)[1], new GH_Path(k));
                PPps_out.Add(k, new GH_Path(LPps.Branch(i)[0]));
                PPps_out.Add(k, new GH_Path(LPps.Branch(i)[1]));

            }

            lst_radiuses_out = new List<double>(lst_radiuses_cpy);
            points_out = new List<Point3d>();

            for (int i = 0; i < points_cpy.Count; i++)
            {
                // Points with fewer than two neighbours, such as the free end of a chain, keep
                // their position; every midpoint has exactly two neighbours and always moves.
                if (PPps_out.Branch(i).Count > 1)
                {
                    Point3d p = new Point3d(0, 0, 0);
                    for (int j = 0; j < PPps_out.Branch(i).Count; j++)
                    {
                        // The sum over n neighbours is pi + f·mean(neighbours), and dividing by 1
                        // + f gives a weighted average. Example: f = 1, pi = (0,0,0), neighbours
                        // (2,0,0) and (0,2,0) give (0.5,0.5,0). Reads use points_cpy only, so
                        // moved points never affect later ones.
                        p += (points_cpy[i] / PPps_out.Branch(i).Count) + (points_cpy[PPps_out.Branch(i)[j]] * factor) / PPps_out.Branch(i).Count;
                    }
                    p /= 1 + factor;
                    points_out.Add(new Point3d(p));
                }
                else points_out.Add(points_cpy[i]);
            }
        }

        /// <summary>
        /// Breaks the network into polylines that end at free ends and at junctions with more than
        /// two neighbours. P must be ordered so that branch i of PP lists the neighbours of point
        /// i, because point indices are used as branch indices. Start edges are collected and
        /// walked in rounds, up to ten, until none remain.
        /// </summary>
        static public List<Polyline> GetPolylinesFromNetWork(List<Point3d> P, DataTree<int> LP, DataTree<int> PP)
        {
            DataTree<bool> PP_bool = new DataTree<bool>();
            List<Polyline> polylines;
            List<IndexPair> f_PP;
            int i2; ;

            // PP_bool mirrors PP branch for branch, with one false flag per neighbour entry; the
            // two trees are indexed together by position.
            for (int i = 0; i < PP.BranchCount; i++)
            {
                List<bool> b = new List<bool>();
                foreach (int j in PP.Branch(i)) b.Add(false);
                PP_bool.AddRange(b, PP.Path(i));
            }

            polylines = new List<Polyline>();
            f_PP = GetIndexPair(PP, PP_bool);

            // Start edges are collected again after each round, because earlier walks flag edges,
            // and closed loops left over are only reached by GetIndexPair's fallback.
            for (i2 = 0; f_PP.Count > 0 && i2<10; i2++)
            {
                foreach (IndexPair IP in f_PP)
                {
                    GetPolylineFromNetwork(P, LP, PP, IP, ref PP_bool, ref polylines);
                }
                f_PP = GetIndexPair(PP, PP_bool);
            }
            return polylines;
        }

        /// <summary>
        /// Collects unvisited directed edges to start walks from: the edge of each degree-one
        /// point, and each unvisited edge of points with degree above two. Degree-two points are
        /// only passed through. If nothing qualifies, as in a network of closed loops, it takes the
        /// first edge of each point whose first flag is false. Duplicate starts are harmless,
        /// because GetPolylineFromNetwork skips edges already walked.
        /// </summary>
        static private List<IndexPair> GetIndexPair(DataTree<int> PP, DataTree<bool> PP_bool)
        {
            List<IndexPair> f_PP = new List<IndexPair>();

            for (int i = 0; i < PP.BranchCount; i++)
            {
                if (PP.Branch(i).Count == 1 && !PP_bool.Branch(i)[0])
                {
                    f_PP.Add(new IndexPair(i, PP.Branch(i)[0]));
                }
                if (PP.Branch(i).Count > 2)
                {
                    for (int j = 0; j < PP.Branch(i).Count; j++)
                    {
                        int k = PP.Branch(i)[j];
                        if (!PP_bool.Branch(i)[j])
                        {
                            f_PP.Add(new IndexPair(i, k));
                        }
                    }
                }

            }
            if (f_PP.Count == 0)
            {
                for (int i = 0; i < PP.BranchCount; i++)
                {
                    // The Count check skips isolated points, whose branches are empty.
                    if (PP_bool.Branch(i).Count > 0 && !PP_bool.Branch(i)[0])
                    {
                        f_PP.Add(new IndexPair(i, PP.Branch(i)[0]));
                    }
                }
            }
            return f_PP;
        }

        /// <summary>
        /// Walks one chain from start.I through start.J and keeps going while the current point has
        /// two neighbours and one unvisited way onward. Both flags of each crossed edge are set, so
        /// the edge is never walked again from either side. At a junction or free end, it recurses
        /// on the point's remaining edges, so those polylines are added before this one.
        /// </summary>
        static private void GetPolylineFromNetwork(List<Point3d> P, DataTree<int> LP, DataTree<int> PP, IndexPair start, ref DataTree<bool> PP_bool, ref List<Polyline> polylines)
        {
            bool startC = false;

            //first we check if the desired stating point is already visited
            for (int j = 0; j < PP.Branch(start.I).Count; j++)
            {
                // The start counts only while its flag at start.I is still false.
                if (PP.Branch(start.I)[j] == start.J && !PP_bool.Branch(start.I)[j])
                {
                    startC = true;
                }
            }
            if (startC == true)
            {
                List<Point3d> points = new List<Point3d>();
                IndexPair IP = start;
                points.Add(P[IP.I]);
                int count = 0;
                bool loop = true;
                // Trace for a loop 0-1-2-3 started at (0,1): the walk adds 0,1,2,3,0. At 0, the
                // edge to 3 is the incoming one and the edge to 1 was flagged at the first step,
                // so the walk stops and the polyline closes.
                do
                {
                    points.Add(P[IP.J]);
                    List<int> PP_new = new List<int>();
                    for (int j = 0; j < PP.Branch(IP.J).Count; j++)
                    {
                        if (PP.Branch(IP.J)[j] == IP.I)
                        {
                            PP_bool.Branch(IP.J)[j] = true;
                        }
                        else if (!PP_bool.Branch(IP.J)[j])
                        {
                            PP_new.Add(PP.Branch(IP.J)[j]);
                        }
                    }

                    for (int j = 0; j < PP.Branch(IP.I).Count; j++)
                    {
                        if (PP.Branch(IP.I)[j] == IP.J)
                        {
                            PP_bool.Branch(IP.I)[j] = true;
                        }
                    }
                    if (PP_new.Count == 1 && PP.Branch(IP.J).Count == 2)
                    {
                        IP.I = IP.J;
                        IP.J = PP_new[0];
                    }
                    else
                    {
                        foreach (int i_pp in PP_new)
                        {
                            GetPolylineFromNetwork(P, LP, PP, new IndexPair(IP.J, i_pp), ref PP_bool, ref polylines);
                        }
                        loop = false;
                    }
                    count++;
                } while (loop && count < 10000);
                polylines.Add(new Polyline(points));
            }
        }

        #region curves to spores

        
        static public List<Circle> LinesToFernSpores(List<Line> lines, double parameter, double dParameter, double dist, int nLoops, double radiusLimitMin)
        {
            Polyline medialTween;
            List<double> lst_parametersCirclecenters;
            return LinesToFernSpores(lines, parameter, dParameter, dist, nLoops, radiusLimitMin, out medialTween, out lst_parametersCirclecenters);
        }

        /// <summary>
        /// Places circles along a closed polyline through the point at parameterTweenCurvePosition
        /// on each line. A second polyline carries each line's wanted radius, length ×
        /// parameterRadius / 2, in Z. Both polylines have one vertex per line plus the closing
        /// repeat, so a parameter t means the same place on both. Circles lie in the plane fitted
        /// to all line ends, and the result goes through
        /// SingletonLicence.Instance.ApplyLicenceToListCircles.
        /// </summary>
        static public List<Circle> LinesToFernSpores(List<Line> lines, double parameterTweenCurvePosition, double parameterRadius, double distanceBetweenCircles, int numberOfiterations, double minimumRadius, 
            out Polyline medialTween,
            out List<double> lst_parametersCirclecenters)
        {
            List<Point3d> pts = new List<Point3d>();
            foreach (Line l in lines)
            {
                pts.Add(l.From);
                pts.Add(l.To);
            }
            Plane plane;
            Plane.FitPlaneToPoints(pts, out plane);

            Point3d[] points = new Point3d[lines.Count + 1];
            Point3d[] points_radius = new Point3d[lines.Count + 1];
            for (int i = 0; i < lines.Count; i++)
            {
                points[i] = lines[i].PointAt(parameterTweenCurvePosition);
                // The XY ring of radius 5 keeps consecutive vertices distinct even when radii
                // repeat; only Z is read back.
                double o = 2 * Math.PI * i / lines.Count;
                points_radius[i] = new Point3d(5 * Math.Sin(o), 5 * Math.Cos(o), lines[i].Length * (parameterRadius / 2.0));
            }

            points[lines.Count] = points[0];
            points_radius[lines.Count] = points_radius[0];

            PolylineCurve curve = new PolylineCurve(points);
            PolylineCurve curve_radius = new PolylineCurve(points_radius);

            List<Circle> lst_circles = new List<Circle>();
            List<double> lst_params = new List<double>();

            Circle curCircle = new Circle(plane, curve.PointAt(0), curve_radius.PointAt(0).Z);
            lst_circles.Add(curCircle);
            lst_params.Add(0);

            double param1, tParam = 0;
            int count = 0;


            double temp;
            // The stop parameter sits one gap plus the first radius before the end of the curve,
            // leaving room before the chain returns to the first circle.
            curve.LengthParameter(curve.GetLength() - distanceBetweenCircles - curCircle.Radius, out temp);

            // The loop ends when the parameter stops increasing, when it reaches the stop
            // parameter, or after 10000 circles.
            do
            {
                Tuple<Circle, double> TC = NextCircle(curCircle, curve, tParam, curve_radius, distanceBetweenCircles, numberOfiterations, minimumRadius);
                curCircle = TC.Item1;
                param1 = tParam;
                tParam = TC.Item2;
                lst_circles.Add(TC.Item1);
                lst_params.Add(TC.Item2);
                count += 1;
            } while (param1 < tParam && tParam < temp && count < 10000);

            // The last circle broke a loop condition or hit the cap. It and its parameter are
            // removed together, so the two lists stay the same length.
            lst_circles.RemoveAt(lst_circles.Count - 1);
            lst_params.RemoveAt(lst_params.Count - 1);

            medialTween = curve.ToPolyline();
            lst_parametersCirclecenters = lst_params;

            return SingletonLicence.Instance.ApplyLicenceToListCircles(lst_circles, 1);
        }


        /// <summary>
        /// Samples loopsNumber + 1 candidates at arc lengths from L_0 + 2r + distance to L_0 + 6r +
        /// distance. Each candidate's radius is the Z of curve_radius, but not below
        /// radiusLimitMin. The candidate kept is the one whose centre distance best matches r + r1
        /// + distance, which leaves a clearance of distance. Example: r = 1, distance = 0.5, 4
        /// loops gives samples at +2.5, 3.5, 4.5, 5.5 and 6.5. On ties, the earliest sample wins.
        /// </summary>
        static Tuple<Circle, double> NextCircle(Circle circle, PolylineCurve curve, double param, PolylineCurve curve_radius, double distance, int loopsNumber, double radiusLimitMin)
        {
            distance = Math.Max(0, distance);
            loopsNumber = Math.Max(2, Math.Min(loopsNumber, 1000));
            double L_0 = curve.GetLength(new Interval(0, param));

            double param_mem = 0, dist_min = double.MaxValue;


            for (int i = 0; i <= loopsNumber; i++)
            {
                double k = (double)i / loopsNumber;
                double temp;
                curve.LengthParameter(L_0 + (2 + 4 * k) * circle.Radius + distance, out temp);

                double r1 = curve_radius.PointAt(temp).Z;
                r1 = Math.Max(r1, radiusLimitMin);

                double dist = circle.Center.DistanceTo(curve.PointAt(temp));
                double temp2 = Math.Abs(distance + circle.Radius + r1 - dist);

                if (temp2 < dist_min)
                {
                    dist_min = temp2;
                    param_mem = temp;
                }
            }
            double final_temp = param_mem;

            // The radius is read again at the chosen parameter with the same lower limit, and the
            // circle keeps the previous circle's plane.
            return new Tuple<Circle, double>(new Circle(circle.Plane, curve.PointAt(final_temp), Math.Max(radiusLimitMin, curve_radius.PointAt(final_temp).Z)), final_temp);
        }

        /// <summary>
        /// For each line and the next one, wrapping the last back to the first, adds triangles
        /// (From_i, To_i, From_j) and (From_j, To_j, To_i). Example: (0,0,0)-(0,1,0) and
        /// (1,0,0)-(1,1,0) give 1 per pair and 2 in total. A single line pairs with itself and
        /// gives 0.
        /// </summary>
        static public double AreaFromLines(List<Line> lines)
        {
            double totalArea = 0;

            for (int i = 0; i < lines.Count; i++)
            {
                Line line_i = lines[i];
                Line line_j = lines[(i+1)% lines.Count];

                totalArea += Vector3d.CrossProduct(line_i.Direction, line_j.PointAt(0) - line_i.PointAt(0)).Length / 2;
                totalArea += Vector3d.CrossProduct(line_j.Direction, line_j.PointAt(1) - line_i.PointAt(1)).Length / 2;

            }
            return totalArea;
        }

        /// <summary>
        /// Cuts the strip between rail a (points at t0) and rail b (points at t1) into nParts
        /// closed cells. The lines start at windowindex and the first is repeated at the end, so
        /// the rails close the ring. Cells are cut where a cumulative measure, chosen by mode,
        /// crosses equal steps. For null input or fewer than two lines, the list stays empty.
        /// </summary>
        static public List<Curve> LinesToCellsOfEqualArea(List<Line> lines, double t0, double t1, int nParts, double shift, int mode, double coeff)
        {
            List<Curve> out_curves = new List<Curve>();
            if (lines != null && lines.Count > 1)
            {
                double[] areas = new double[lines.Count + 1];
                double[] index = new double[lines.Count + 1];
                // Example: shift 0.5 over 9 lines starts the ring at line (int)(0.5·8) = 4.
                int windowindex = (int)(shift * (lines.Count - 1));

                Point3d[] pts_a = new Point3d[lines.Count + 1];
                Point3d[] pts_b = new Point3d[lines.Count + 1];

                for (int i = 0; i < lines.Count + 1; i++)
                {
                    Line line = lines[(i + windowindex) % (lines.Count)];
                    pts_a[i] = line.PointAt(t0);
                    pts_b[i] = line.PointAt(t1);

                    if (i > 0)
                    {
                        Triangle3d t0_ = new Triangle3d(pts_a[i], pts_b[i], pts_a[i - 1]);
                        Triangle3d t1_ = new Triangle3d(pts_a[i - 1], pts_b[i - 1], pts_b[i]);
                        // Mode 0 and any unlisted value add the two triangle areas; 1 counts gaps;
                        // 2 adds rail segment lengths; 3 adds rung lengths; 4 adds inverse rung
                        // lengths, so narrow gaps weigh more.
                        switch (mode)
                        {
                            case (0):
                                areas[i] = areas[i - 1] + t0_.Area + t1_.Area;
                                break;
                            case (1):
                                areas[i] = areas[i - 1] + 1;
                                break;
                            case (2):
                                areas[i] = areas[i - 1] + pts_a[i].DistanceTo(pts_a[i - 1]) + pts_b[i].DistanceTo(pts_b[i - 1]);
                                break;
                            case (3):
                                areas[i] = areas[i - 1] + pts_a[i].DistanceTo(pts_b[i]) + pts_a[i - 1].DistanceTo(pts_b[i - 1]);
                                break;
                            case (4):
                                areas[i] = areas[i - 1] + 1.0 / pts_a[i].DistanceTo(pts_b[i]) + 1.0 / pts_a[i - 1].DistanceTo(pts_b[i - 1]);
                                break;
                            default:
                                areas[i] = areas[i - 1] + t0_.Area + t1_.Area;
                                break;
                        }

                        // index[0] stays 0, so each cumulative value pairs with the rail vertex i
                        // it reaches; Polyline parameters count vertices.
                        index[i] = i;
                    }
                }

                double step = areas[lines.Count] / nParts;

                Polyline pl_a = new Polyline(pts_a);
                Polyline pl_b = new Polyline(pts_b);

                // Used here to turn a cumulative value back into a fractional rail parameter.
                Function1Dto1DGridded area_function = new Function1Dto1DGridded(areas, index, Interpolate.Linear, Extrapolate.Neither, Output.Infinite);

                double i0 = 0;
                double i1 = 0;
                double area_corrected = step;

                for (int i = 0; i < nParts; i++)
                {
                    i1 = area_function.Evaluate(area_corrected);
                    // s0 and sd are the centre and half-width of the cell's interval, and coeff
                    // scales the half-width. Example: i0 = 2, i1 = 4, coeff = 0.8 gives 2.2..3.8;
                    // coeff 1 keeps cells touching.
                    double s0 = (i0 + i1)/2;
                    double sd = i1 - s0;
                    double m0 = s0-(sd*coeff);
                    double m1 = s0+(sd*coeff);


                    Polyline pl_a_new = pl_a.Trim(new Interval(m0, m1));
                    Polyline pl_b_new = pl_b.Trim(new Interval(m0, m1));

                    // Rail b reversed, plus a repeat of the first point, closes the outline.
                    pl_b_new.Reverse();
                    pl_a_new.AddRange(pl_b_new);

                    pl_a_new.Add(pl_a_new.First);

                    out_curves.Add(pl_a_new.ToPolylineCurve());
                    // The next cell starts at the unscaled end, so coeff never shifts later cells.
                    i0 = i1;
                    area_corrected += step;
                }
            }
            return SingletonLicence.Instance.ApplyLicenceToListCurves(out_curves, 1);
        }
#endregion

#region Circle Packing in fields
        /// <summary>
        /// Keeps the first non-null valid curve whole. Each later curve, wrapped in CurveForField,
        /// is reduced by Difference against the curves already kept. Input order therefore decides
        /// which of two near curves survives. Each kept part is returned as a curve and as a
        /// polyline through its Points.
        /// </summary>
        static public Tuple< List<Curve> , List<Polyline>  > SuppressNearCurvesWithNearCurveForField(List<Curve> lst_arg_curves, double distance, double limitOfLength, int overSampling)
        {
            List<Curve> lst_curves = new List<Curve>();

            foreach (Curve nurbs in lst_arg_curves)
            {
                if (nurbs != null && nurbs.IsValid)//curves have to be ok
                    lst_curves.Add(nurbs);
            }

            List<CurveForField> lst_curves_kept = new List<CurveForField>();

            List<Polyline> lst_polylines = new List<Polyline>();
            lst_curves_kept.Add(new CurveForField(lst_curves[0], distance, overSampling));
            for (int i = 1; i < lst_curves.Count; i++)//we start at 1 because we already own the 0
            {
                CurveForField cff = new CurveForField(lst_curves[i], distance, overSampling);
                List<CurveForField> lst_dif = cff.Difference(lst_curves_kept, limitOfLength);
                lst_curves_kept.AddRange(lst_dif);
            }

            //3.Prepare outputs
            List<Curve> lst_curves_outputs = new List<Curve>();
            List<Polyline> lst_polylines_outputs = new List<Polyline>();

            foreach (CurveForField cff in lst_curves_kept)
            {
                lst_curves_outputs.Add(cff.curve);
                lst_polylines_outputs.Add(new Polyline(cff.Points));
            }

            return new Tuple<List<Curve>, List<Polyline>>(lst_curves_outputs, lst_polylines_outputs);
        }

        /// <summary>
        /// Reads both outputs from a FieldForCurvesRTree built from the arguments.
        /// </summary>
        static public Tuple<List<Curve>, List<Polyline>> SuppressNearCurvesWithRTree(List<Curve> lst_curves, double distance, double limitOfLength, int overSampling)
        {
            FieldForCurvesRTree field = new FieldForCurvesRTree(lst_curves, distance, limitOfLength, overSampling);

            return new Tuple<List<Curve>, List<Polyline>>(field.lst_curves_splitted, field.lst_polylines);
        }

        /// <summary>
        /// Reads the same two fields from a FieldCurvesBox built from the arguments.
        /// </summary>
        static public Tuple<List<Curve>, List<Polyline>> SuppressNearCurvesWithCloudBox(List<Curve> lst_curves, double distance, double limitOfLength, int overSampling)
        {
            FieldCurvesBox field = new FieldCurvesBox(lst_curves, distance, limitOfLength, overSampling);

            return new Tuple<List<Curve>, List<Polyline>>(field.lst_curves_splitted, field.lst_polylines);
        }
#endregion
        static Tuple<Circle, double> NextCircle(Circle circle, PolylineCurve curve, double param, PolylineCurve curve_radius, double distance, double radiusLimitMin)
        {
            return NextCircle(circle, curve, param, curve_radius, distance, 100, radiusLimitMin);
        }
        /// <summary>
        /// Takes one secant step instead of a sampled search. gap1 and gap2 are the clearances at
        /// 2r + distance and 3r + distance past param. p moves by (gap1 − distance) divided by
        /// their slope per parameter unit. Unlike NextCircle, the radius here has no lower limit.
        /// </summary>
        static public Tuple<Circle, double> NextCircleSimple(Circle circle, PolylineCurve curve, double param, PolylineCurve curve_radius, double distance)
        {
            double L_0 = curve.GetLength(new Interval(0, param));

            double temp;
            curve.LengthParameter(L_0 + (2) * circle.Radius + distance, out temp);

            double r1 = curve_radius.PointAt(temp).Z;
            double dist = circle.Center.DistanceTo(curve.PointAt(temp)) - circle.Radius - r1;

            double temp2;
            curve.LengthParameter(L_0 + (3) * circle.Radius + distance, out temp2);

            double r2 = curve_radius.PointAt(temp2).Z;
            double dist2 = (circle.Center.DistanceTo(curve.PointAt(temp2)) - circle.Radius - r2 - dist) / (temp2 - temp);

            double p = temp - (dist - distance) / (dist2);

            return new Tuple<Circle, double>(new Circle(circle.Plane, curve.PointAt(p), curve_radius.PointAt(p).Z), p);
        }

#region variationOfCluster

        /// <summary>
        /// Greedily appends the curve whose nearer end lies closest to the path end, reversing it
        /// if needed. arg_firstCurve is clamped into range. Used curves are removed from the
        /// caller's list, and the loop stops after 1000 steps. A gap wider than arg_tolerance gets
        /// a link that rises by arg_height, crosses and drops.
        /// </summary>
        static public List<Curve> GetMinimalPathFromListOfPlanarCurves(List<Curve> arg_curves, int arg_firstCurve, double arg_height, double arg_tolerance)
        {
            if (arg_firstCurve >= arg_curves.Count) arg_firstCurve = arg_curves.Count - 1;
            if (arg_firstCurve < 0) arg_firstCurve = 0;

            int firstCurveIndex = arg_firstCurve;
            List<Curve> curves = new List<Curve>() { arg_curves[firstCurveIndex] };
            arg_curves.RemoveAt(firstCurveIndex);


            double minDist, d1, d0, d;
            bool start = true, linkReverse;
            int f = 0;

            while (arg_curves.Count > 0 && f < 1000)
            {
                f++;
                Point3d pt = new Point3d(curves.Last().PointAtEnd);
                minDist = double.MaxValue;
                firstCurveIndex = 0;
                for (int i = 0; i < arg_curves.Count; i++)
                {
                    d0 = pt.DistanceTo(arg_curves[i].PointAtStart);
                    d1 = pt.DistanceTo(arg_curves[i].PointAtEnd);

                    // Example: path end (0,0,0) and a candidate (5,0,0)→(1,0,0): its end is
                    // nearer, so start is false and the reversed copy runs from (1,0,0).
                    if (d0 < d1)
                    {
                        d = d0;
                        linkReverse = true;
                    }
                    else
                    {
                        d = d1;
                        linkReverse = false;
                    }

                    if (d < minDist)
                    {
                        minDist = d;
                        firstCurveIndex = i;
                        start = linkReverse;
                    }
                }

                Point3d pt0;
                if (start) pt0 = new Point3d(arg_curves[firstCurveIndex].PointAtStart);
                else pt0 = new Point3d(arg_curves[firstCurveIndex].PointAtEnd);
                if (minDist > arg_tolerance)
                {
                    Curve linkCurve = new PolylineCurve(new List<Point3d> { pt, pt + (Vector3d.ZAxis * arg_height), pt0 + (Vector3d.ZAxis * arg_height), pt0 });
                    curves.Add(linkCurve);
                }

                // The reversal is applied to a duplicate, leaving the caller's curve untouched.
                Curve plusCurve = arg_curves[firstCurveIndex].DuplicateCurve();
                if (!start) plusCurve.Reverse();
                curves.Add(plusCurve);
                arg_curves.RemoveAt(firstCurveIndex);
            }
            return curves;
        }

        /// <summary>
        /// Appends in list order without reordering or reversing, so the curves should already run
        /// end to start, as GetMinimalPathFromListOfPlanarCurves gives them.
        /// </summary>
        static public PolyCurve JoinOrderedCurves(List<Curve> pathCNC)
        {
            PolyCurve polyCurve = new PolyCurve();
            foreach (Curve curve in pathCNC)
            {
                polyCurve.Append(curve);
            }
            return polyCurve;
        }

        /// <summary>
        /// Runs of consecutive linear segments become one polyline, with collinear vertices merged
        /// within angleTolerance, and other segments pass through. A second pass keeps polylines
        /// and converts each run of non-polyline pieces with ToArcsAndLines. Example: line, line,
        /// arc, line gives a two-line polyline, the converted arc and a one-segment polyline.
        /// </summary>
        static public List<Curve> CurveToLinesAndArcs(Curve curve, double tolerance,
            double angleTolerance, double minimumLength, double maximumLength)
        {
            Curve[] segments = curve.DuplicateSegments();
            List<Curve> mergedCurves = new List<Curve>();
            bool lineInProgress = false;
            List<Line> lines = new List<Line>();
            foreach (Curve segment in segments)
            {
                if (segment.IsLinear(tolerance))
                {
                    lines.Add(new Line(segment.PointAtStart, segment.PointAtEnd));
                    lineInProgress = true;
                }
                else
                {
                    if (lineInProgress && lines.Count > 0)
                    {
                        // Consecutive segments share ends, so a run is rebuilt from the first From
                        // and each To.
                        List<Point3d> pts = new List<Point3d>();
                        pts.Add(lines[0].From);
                        foreach (Line line in lines) { pts.Add(line.To); }
                        Polyline tempPoly = new Polyline(pts);
                        tempPoly.MergeColinearSegments(angleTolerance, false);
                        mergedCurves.Add(tempPoly.ToPolylineCurve());
                        lines.Clear();
                    }
                    mergedCurves.Add(segment);
                    lineInProgress = false;
                }
            }
            // Flushes a linear run that reaches the curve's end, which the loop only flushes on
            // meeting a nonlinear segment.
            if (lines.Count > 0)
            {
                List<Point3d> pts = new List<Point3d>();
                pts.Add(lines[0].From);
                foreach (Line line in lines) { pts.Add(line.To); }
                Polyline tempPoly = new Polyline(pts);
                tempPoly.MergeColinearSegments(angleTolerance, false);
                mergedCurves.Add(tempPoly.ToPolylineCurve());
                lines.Clear();
            }
            PolyCurve pendingCurves = new PolyCurve();
            List<Curve> outCurves = new List<Curve>();
            bool hasPending = false;
            foreach (Curve merged in mergedCurves)
            {
                if (merged.IsPolyline())
                {
                    // The polyline is added before the run before it is flushed; JoinCurves joins
                    // by matching ends, not list order.
                    outCurves.Add(merged);
                    if (hasPending)
                    {
                        outCurves.Add(pendingCurves.ToArcsAndLines(tolerance, angleTolerance, minimumLength, maximumLength));
                        pendingCurves = new PolyCurve();
                        hasPending = false;
                    }
                }
                else
                {
                    pendingCurves.Append(merged);
                    hasPending = true;
                }
            }
            if (hasPending)
            {
                outCurves.Add(pendingCurves.ToArcsAndLines(tolerance, angleTolerance, minimumLength, maximumLength));
            }
            return Curve.JoinCurves(outCurves, tolerance, true).ToList();
        }

        // OLD
        static public PolyCurve CurveToLinesAndArcsObsolete(Curve curve, double tolerance,
            double angleTolerance, double minimumLength, double maximumLength)
        {
            // Converts the whole curve with ToArcsAndLines first and merges linear runs as above.
            // It then splits everything back into segments on one PolyCurve.
            Curve[] tempCurves = curve.ToArcsAndLines(tolerance, angleTolerance, minimumLength,
                maximumLength).DuplicateSegments();
            List<Curve> mergedCurves = new List<Curve>();
            bool lineInProgress = false;
            List<Line> lines = new List<Line>();
            foreach (Curve tempCurve in tempCurves)
            {
                if (tempCurve.IsLinear(tolerance))
                {
                    lines.Add(new Line(tempCurve.PointAtStart, tempCurve.PointAtEnd));
                    lineInProgress = true;
                }
                else
                {
                    if (lineInProgress && lines.Count > 0)
                    {
                        List<Point3d> pts = new List<Point3d>();
                        pts.Add(lines[0].From);
                        foreach (Line line in lines) { pts.Add(line.To); }
                        Polyline tempPoly = new Polyline(pts);
                        tempPoly.MergeColinearSegments(angleTolerance, false);
                        mergedCurves.Add(tempPoly.ToPolylineCurve());
                        lines.Clear();
                    }
                    mergedCurves.Add(tempCurve);
                    lineInProgress = false;
                }
            }
            if (lines.Count > 0)
            {
                List<Point3d> pts = new List<Point3d>();
                pts.Add(lines[0].From);
                foreach (Line line in lines) { pts.Add(line.To); }
                Polyline tempPoly = new Polyline(pts);
                tempPoly.MergeColinearSegments(angleTolerance, false);
                mergedCurves.Add(tempPoly.ToPolylineCurve());
                lines.Clear();
            }
            PolyCurve polyCurve = new PolyCurve();
            foreach (Curve curve2 in mergedCurves)
            {
                tempCurves = curve2.DuplicateSegments();
                foreach (Curve tempCurve in tempCurves)
                { polyCurve.Append(tempCurve); }
            }
            return polyCurve;
        }
#endregion
    }
}
