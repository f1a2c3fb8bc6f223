using Grasshopper;
using Grasshopper.Kernel.Data;
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELDEREX
{
    public static partial class CurveTools
    {
        /// <summary>
        /// Projects crv and each region curve onto pln with a single planar projection, so
        /// crossings are found in plan even when the curves lie at different heights. Only
        /// duplicates are transformed, so the inputs are left unchanged. Every intersection event
        /// with every region curve adds its ParameterA, the parameter on the projected copy of crv.
        /// The list is sorted ascending and not merged, so a crossing at a point shared by two
        /// region curves appears twice. A null crv, or a null or empty reg, gives an empty array.
        /// </summary>
        public static double[] IntersectCurveRegion(Curve crv, List<Curve> reg, Plane pln, double tolerance)
        {
            if (crv == null) return new double[] { };
            if (reg == null) return new double[] { };
            if (reg.Count == 0) return new double[] { };

            Transform xform = Transform.PlanarProjection(pln);

            Curve crvCopy = crv.DuplicateCurve();
            crvCopy.Transform(xform);
            List<double> intersectParams = new List<double>();
            foreach (Curve crvReg in reg)
            {
                Curve crvCopyReg = crvReg.DuplicateCurve();
                crvCopyReg.Transform(xform);

                // The overlap tolerance is three times the point tolerance, and overlapping spans
                // are reported as events like point crossings.
                CurveIntersections CCX = Intersection.CurveCurve(crvCopy, crvCopyReg, tolerance, 3 * tolerance);
                if (CCX != null)
                {
                    if (CCX.Count != 0)
                    {
                        for (int i = 0; i < CCX.Count; i++)
                        {
                            intersectParams.Add(CCX[i].ParameterA);
                        }
                    }
                }
            }
            intersectParams.Sort();
            return intersectParams.ToArray();
        }


        /// <summary>
        /// Single-region form of the list overload, with the same projection and ParameterA
        /// collection. It returns early with an empty array when the intersection is null or empty,
        /// and otherwise returns the parameters sorted ascending.
        /// </summary>
        public static double[] IntersectCurveRegion(Curve crv, Curve reg, Plane pln, double tolerance)
        {
            if (crv == null) return new double[] { };
            if (reg == null) return new double[] { };

            Transform xform = Transform.PlanarProjection(pln);

            Curve crvCopy = crv.DuplicateCurve();
            Curve regCopy = reg.DuplicateCurve();
            crvCopy.Transform(xform);
            regCopy.Transform(xform);

            CurveIntersections CCX = Intersection.CurveCurve(crvCopy, regCopy, tolerance, 3 * tolerance);
            if (CCX == null) return new double[] { };
            if (CCX.Count == 0) return new double[] { };
            List<double> intersectParams = new List<double>();
            for (int i = 0; i < CCX.Count; i++)
            {
                intersectParams.Add(CCX[i].ParameterA);
            }
            intersectParams.Sort();
            return intersectParams.ToArray();
        }


        /// <summary>
        /// Returns whatever Curve.Split gives for the parameters, or a one-element array holding a
        /// duplicate when the list is null. A null curve gives an empty array. A non-null but empty
        /// list is still passed to Split.
        /// </summary>
        public static Curve[] ShatterCurve(Curve arg_curve, List<double> arg_lst_parameters)
        {
            if (arg_curve == null) return new Curve[] { };
            if (arg_lst_parameters != null)
            {
                return arg_curve.Split(arg_lst_parameters);
            }
            return new Curve[] { arg_curve.DuplicateCurve() };
        }


        /// <summary>
        /// Classifies a whole curve by the point at the middle of its parameter domain, which need
        /// not lie at half its length. A piece with no boundary crossing lies wholly on one side,
        /// so one point decides it. Any result other than Outside counts, so a midpoint on the
        /// boundary within arg_tolerance returns true. A null curve, a null region or an open
        /// region returns false.
        /// </summary>
        public static bool IsCurveInRegion(Curve arg_curve, Curve arg_regionAsCurve, Plane pln, double arg_tolerance)
        {
            if (arg_curve == null) return false;
            if (arg_regionAsCurve == null) return false;
            if (arg_regionAsCurve.IsClosed == false) return false;

            Point3d testPoint = arg_curve.PointAt(arg_curve.Domain.Mid);
            return arg_regionAsCurve.Contains(testPoint, pln, arg_tolerance) != PointContainment.Outside;

        }


        /// <summary>
        /// Returns true as soon as any closed curve in the list does not report the midpoint as
        /// Outside. Open curves are skipped, and an empty list, or one with no closed curves, gives
        /// false. Each region is tested on its own, so a point inside an inner loop still counts as
        /// inside.
        /// </summary>
        public static bool IsCurveInRegion(Curve arg_curve, List<Curve> lst_regionCurves, Plane pln, double arg_tolerance)
        {
            if (arg_curve == null) return false;
            if (lst_regionCurves == null) return false;
            Point3d testPoint = arg_curve.PointAt(arg_curve.Domain.Mid);
            foreach (Curve regionCurve in lst_regionCurves)
            {
                if (regionCurve.IsClosed == false) continue;
                if (regionCurve.Contains(testPoint, pln, arg_tolerance) != PointContainment.Outside)
                {
                    return true;
                }
            }
            return false;
        }



        /// <summary>
        /// Negates distance when the loop winds clockwise about plane, so the same signed distance
        /// offsets to the same side of the loop whatever its direction. Other orientation results
        /// leave the sign unchanged. Offset may return several curves, and a null result gives an
        /// empty list.
        /// </summary>
        public static List<Curve> OffsetClosedCurve(Curve curve, Plane plane, double distance, CurveOffsetCornerStyle curveOffsetCornerStyle, double tolerance)
        {
            List<Curve> lstCurves = new List<Curve>();
            if (curve.ClosedCurveOrientation(plane) == CurveOrientation.Clockwise)
            {
                distance = distance * -1;
            }
            Curve[] curvesCStyle = curve.Offset(plane, distance, tolerance, curveOffsetCornerStyle);
            if (curvesCStyle != null)
            {
                lstCurves.AddRange(curvesCStyle);
            }
            return lstCurves;
        }



        /// <summary>
        /// Explodes each input curve into its segments so that a polycurve can be split between
        /// regions segment by segment. An input whose DuplicateSegments result is null or empty is
        /// dropped.
        /// </summary>
        public static (DataTree<Curve> IsInPlane, List<Curve> IsNotInPlane) GetSplittedCurvesInPlane(List<Curve> closedCurves, List<Curve> curvesNotSplitted, double tolerance)
        {
            List<Curve> curvesSplitted = new List<Curve>();
            foreach (var item in curvesNotSplitted)
            {
                Curve[] segmentCurves = item.DuplicateSegments();
                if (segmentCurves == null || segmentCurves.Length == 0) continue;
                curvesSplitted.AddRange(segmentCurves);
            }

            return GetCurvesInPlane(closedCurves, curvesSplitted, tolerance);
        }


        /// <summary>
        /// Gives each curve to the first usable closed curve, in list order, whose plane it lies in
        /// and that has at least one sample point strictly Inside. A closed curve is usable when it
        /// is non-null, planar and closed and TryGetPlane succeeds. Unusable closed curves are
        /// skipped and leave the remaining list as it was. Matches go to branch {j}, where j is the
        /// closed curve's index, so skipped or unmatched indices get no branch. The second item
        /// holds the curves claimed by no region.
        /// </summary>
        public static (DataTree<Curve> IsInPlane, List<Curve> IsNotInPlane) GetCurvesInPlane(List<Curve> closedCurves, List<Curve> curves, double tolerance)
        {
            DataTree<Curve> isInPlaneCurves = new DataTree<Curve>();


            // Starts as the caller's list, but it is only ever reassigned and never added to, so
            // the input list is left unchanged.
            List<Curve> remainingCurves = curves;

            for (int j = 0; j < closedCurves.Count; j++)
            {
                List<Curve> isNotInPlaneCurves = new List<Curve>();
                GH_Path path = new GH_Path(j);
                Curve closedCurve = closedCurves[j];

                if (closedCurve != null && closedCurve.IsPlanar(tolerance) && closedCurve.IsClosed)
                {
                    if (closedCurve.TryGetPlane(out Plane closedCurvePlane, tolerance))
                    {
                        foreach (var item in remainingCurves)
                        {
                            if (item.IsInPlane(closedCurvePlane, tolerance))
                            {
                                // Samples are taken at 25, 50 and 75 percent of arc length. For
                                // example, a segment whose 25 percent point is Inside and whose
                                // other two are Outside still goes to this branch. Coincident does
                                // not count, so a segment lying along the boundary stays in the
                                // remaining curves.
                                PointContainment c1 = closedCurve.Contains(item.PointAtNormalizedLength(0.25), closedCurvePlane, tolerance);
                                PointContainment c2 = closedCurve.Contains(item.PointAtNormalizedLength(0.50), closedCurvePlane, tolerance);
                                PointContainment c3 = closedCurve.Contains(item.PointAtNormalizedLength(0.75), closedCurvePlane, tolerance);

                                if (c1 == PointContainment.Inside || c2 == PointContainment.Inside || c3 == PointContainment.Inside)
                                {
                                    isInPlaneCurves.Add(item, path);
                                }
                                else
                                {
                                    isNotInPlaneCurves.Add(item);
                                }
                            }
                            else
                            {
                                // Still not in plane, so added to remaining
                                isNotInPlaneCurves.Add(item);
                            }
                        }
                        // The next closed curve only sees the leftovers, so a curve inside two
                        // overlapping regions is assigned only to the earlier one.
                        remainingCurves = isNotInPlaneCurves;
                    }
                }
            }
            return (isInPlaneCurves, remainingCurves);
        }


        /// <summary>
        /// Keeps the curves that lie in referencePlane within tolerance, in input order.
        /// </summary>
        public static List<Curve> GetCurvesInPlane(Plane referencePlane, List<Curve> curves, double tolerance)
        {

            List<Curve> _isInPlaneCurves = new List<Curve>();

            foreach (var item in curves)
            {
                if (item.IsInPlane(referencePlane, tolerance)) _isInPlaneCurves.Add(item);
            }

            return _isInPlaneCurves;
        }


        /// <summary>
        /// Splits curves into those in referencePlane and the rest, keeping input order within each
        /// list.
        /// </summary>
        public static (List<Curve> IsInPlane, List<Curve> IsNotInPlane) GetCurvesInAndOutPlane(Plane referencePlane, List<Curve> curves, double tolerance)
        {

            List<Curve> _isInPlaneCurves = new List<Curve>();
            List<Curve> _isNotInPlaneCurves = new List<Curve>();

            foreach (var item in curves)
            {
                if (item.IsInPlane(referencePlane, tolerance))
                {
                    _isInPlaneCurves.Add(item);
                }
                else
                {
                    _isNotInPlaneCurves.Add(item);
                }

            }

            return (_isInPlaneCurves, _isNotInPlaneCurves);
        }



        /// <summary>
        /// Returns the closed curve with the largest area, skipping open curves. The strict
        /// comparison keeps the first of equal areas. Because the maximum starts at 0, the result
        /// is null when no closed curve has a positive area.
        /// </summary>
        public static Curve MaximumAreaCurve(IEnumerable<Curve> planarClosedCurves, double tolerance)
        {
            Curve maximumAreaCurve = null;
            double maximumArea = 0;
            foreach (var item in planarClosedCurves)
            {
                if (item.IsClosed)
                {
                    AreaMassProperties areamp = AreaMassProperties.Compute(item, tolerance);
                    if (areamp.Area > maximumArea)
                    {
                        maximumAreaCurve = item;
                        maximumArea = areamp.Area;
                    }
                }
            }
            return maximumAreaCurve;
        }


        /// <summary>
        /// Turns each branch into planar Breps, then intersects them cumulatively. Every Brep in
        /// the running set is paired with every Brep of the next branch, and all pieces are kept,
        /// so the result is the region common to one Brep of every branch. For example, 2 Breps in
        /// branch 0 and 3 in branch 1 give 6 boolean calls. With a single branch, the loops of its
        /// planar Breps are returned unchanged.
        /// </summary>
        public static List<Curve> CreateBooleanIntersectionGemini(DataTree<Curve> planarClosedCurvesByLayer, double tolerance, bool manifoldOnly)
        {
            // 1. Преобразуем кривые в Breps (необходимо для надежных логических операций в 3D)
            List<List<Brep>> allPathsAsBreps = new List<List<Brep>>();
            for (int i = 0; i < planarClosedCurvesByLayer.BranchCount; i++)
            {
                // A null result becomes an empty list, so a branch that fails to convert makes the
                // final result empty.
                List<Brep> branchBreps = Brep.CreatePlanarBreps(
                    planarClosedCurvesByLayer.Branch(i), tolerance)
                    ?.ToList() ?? new List<Brep>();
                allPathsAsBreps.Add(branchBreps);
            }

            // Reached only when the tree has no branches.
            if (allPathsAsBreps.Count == 0) return new List<Curve>();

            // 2. Начинаем с первого набора Brep'ов вместо кривых
            List<Brep> breps = allPathsAsBreps[0];

            // 3. Выполняем пересечение по всем остальным путям
            for (int i = 1; i < allPathsAsBreps.Count; i++)
            {
                List<Brep> nextSetOfBreps = allPathsAsBreps[i];
                List<Brep> nextIteration = new List<Brep>();

                foreach (Brep currentBrep in breps)
                {
                    foreach (Brep nextBrep in nextSetOfBreps)
                    {
                        // Пробуем логическое пересечение Brep'ов
                        Brep[] result = Brep.CreateBooleanIntersection(
                            currentBrep, nextBrep, tolerance, manifoldOnly);

                        // Pairs that do not overlap give null or no pieces and add nothing.
                        if (result != null && result.Length > 0)
                        {
                            nextIteration.AddRange(result);
                        }
                    }
                }

                breps = nextIteration;
                // Если после пересечения ничего не осталось, дальше не идем
                if (breps.Count == 0) break;
            }

            // 4. Извлекаем контуры из итоговых Brep'ов
            List<Curve> finalResultCurves = new List<Curve>();
            // Outer and inner loops are both emitted, so holes come out as separate curves mixed
            // with outer boundaries, with nothing marking which is which.
            foreach (Brep resultBrep in breps)
            {
                // Brep может состоять из нескольких лупов
                foreach (BrepLoop loop in resultBrep.Loops)
                {
                    // Превращаем луп обратно в кривую
                    finalResultCurves.Add(loop.To3dCurve());
                }
            }

            return finalResultCurves;
        }

        /// <summary>
        /// Intersects the curves cumulatively in list order: first the first two, then each
        /// resulting region with the next curve. For three circles A, B and C, A∩B gives a lens,
        /// and each lens piece is then intersected with C. A single curve is returned as the same
        /// instance, not a duplicate, and an empty list gives an empty result.
        /// </summary>
        public static List<Curve> CreateBooleanIntersection(List<Curve> planarClosedCurves, double tolerance)
        {
            List<Curve> previousSolutions = new List<Curve>();

            if (planarClosedCurves.Count >= 2)
            {
                Curve[] curves = Curve.CreateBooleanIntersection(planarClosedCurves[0], planarClosedCurves[1], tolerance);

                previousSolutions.AddRange(curves);

                if (planarClosedCurves.Count > 2)
                {

                    for (int ii = 2; ii < planarClosedCurves.Count; ii++)
                    {
                        List<Curve> nextSolutions = new List<Curve>();
                        foreach (var item in previousSolutions)
                        {
                            curves = Curve.CreateBooleanIntersection(item, planarClosedCurves[ii], tolerance);
                            // Null or empty results are dropped, so once a step yields nothing
                            // every later step yields nothing.
                            if (curves != null && curves.Length != 0)
                            {
                                nextSolutions.AddRange(curves);
                            }
                        }
                        previousSolutions = nextSolutions;
                    }
                }


            }
            else if (planarClosedCurves.Count == 1)
            {
                previousSolutions.Add(planarClosedCurves[0]);
            }
            // Else is empty.

            return previousSolutions;
        }


        // Retrouve un plan d'ajustement pour toutes les courbes
        // Retrouve également la déviation maximum des points de toutes les courbes par rapport à ce plan. 
        public static Plane FitPlaneFromCurves(List<Curve> curves, out double MaximumDeviation, int nbPoints = 10)
        {
            // Each valid curve is divided into nbPoints segments with ends included. With the
            // default of 10, an open curve gives 11 points and a closed curve gives 10, since its
            // end equals its start. Every curve adds the same number of points whatever its
            // length, and null or invalid curves are skipped.
            List<Point3d> samplePoints = new List<Point3d>();
            foreach (var item in curves)
            {
                if (item != null && item.IsValid)
                {
                    Point3d[] rPoints;
                    item.DivideByCount(nbPoints, true, out rPoints);

                    samplePoints.AddRange(rPoints);
                }
            }

            Plane fittedPlane = Plane.Unset;
            Plane.FitPlaneToPoints(samplePoints, out fittedPlane, out MaximumDeviation);

            return fittedPlane;
        }


        /// <summary>
        /// Extends each side of the triangle beyond each of its vertices by the length of the side
        /// opposite that vertex. By Conway's circle theorem the six endpoints lie on one circle
        /// centred at the incentre, so the circle through three of them (fromC, fromA and fromB) is
        /// enough. The method also outputs the closed triangle (four points), nine lines (the three
        /// sides, then the six extensions), the incircle from two interior bisectors, and a closed
        /// chain of six arcs through the endpoints.
        /// </summary>
        public static void ConwayCircle(Point3d A, Point3d B, Point3d C,
                                        out Polyline triangle,
                                        out List<Line> lst_lines,
                                        out Circle inCircle,
                                        out Circle ConwayCircle,
                                        out PolyCurve windscreenWiper)
        {
            triangle = new Polyline(new List<Point3d>() { A, B, C, A });

            // a is |AB|, the side opposite C; b is |BC|, opposite A; c is |CA|, opposite B.
            double a = A.DistanceTo(B);
            double b = B.DistanceTo(C);
            double c = C.DistanceTo(A);

            // Directions
            Vector3d vAB = B - A; vAB.Unitize();
            Vector3d vBC = C - B; vBC.Unitize();
            Vector3d vCA = A - C; vCA.Unitize();

            // Segments originaux
            Line LAB = new Line(A, B);
            Line LBC = new Line(B, C);
            Line LCA = new Line(C, A);

            // Lignes de prolongement (construction de Conway)
            Line fromC = new Line(C, C - vCA * a);  // Extension AC vers l'extérieur de C
            Line fromCBack = new Line(C, C + vBC * a);  // Extension BC vers l'extérieur de C

            Line fromA = new Line(A, A - vAB * b);  // Extension BA vers l'extérieur de A
            Line fromABack = new Line(A, A + vCA * b);  // Extension CA vers l'extérieur de A

            Line fromB = new Line(B, B - vBC * c);  // Extension CB vers l'extérieur de B
            Line fromBBack = new Line(B, B + vAB * c);  // Extension AB vers l'extérieur de B

            lst_lines = new List<Line>();
            lst_lines.Add(new Line(A, B));
            lst_lines.Add(new Line(B, C));
            lst_lines.Add(new Line(C, A));
            lst_lines.Add(fromC);
            lst_lines.Add(fromCBack);
            lst_lines.Add(fromA);
            lst_lines.Add(fromABack);
            lst_lines.Add(fromB);
            lst_lines.Add(fromBBack);

            // The direction of the normal depends on the winding A→B→C, and collinear points give
            // a zero vector.
            Vector3d normal = Vector3d.CrossProduct(vAB, vBC);

            // --- Cercle inscrit : intersection des bissectrices intérieures ---
            // Bissectrice en A : direction = vAB - vCA (de même signe que l'intérieur)
            Vector3d bisA = vAB - vCA;
            Line bisALine = new Line(A, A + bisA);

            // The sum of the unit vectors B→C and B→A, so the line runs along the interior
            // bisector at B.
            Vector3d bisB = vBC - vAB;
            Line bisBLine = new Line(B, B + bisB);

            double tA = 0, tB = 0;
            inCircle = Circle.Unset;
            // The lines are treated as infinite. If they do not intersect, inCircle stays Unset.
            // The radius is the distance from the centre to the infinite line AB. For A(0,0),
            // B(3,0) and C(0,4), this gives centre (1,1) and radius 1.
            if (Intersection.LineLine(bisALine, bisBLine, out tA, out tB))
            {
                Point3d center = bisALine.PointAt(tA);
                double radius = LAB.ClosestPoint(center, false).DistanceTo(center);
                inCircle = new Circle(new Plane(center, normal), center, radius);
            }


            // --- Arcs formant l'essuie-glace ---
            ConwayCircle = new Circle(fromC.To, fromA.To, fromB.To);

            // Each arc starts at an extension endpoint, with its start tangent perpendicular to
            // that extension line within the triangle plane. The six arcs visit both endpoints at
            // A, then those at C, then those at B, and close back at fromABack.To.
            Arc arcC = new Arc(fromABack.To, Vector3d.CrossProduct(fromABack.Direction, normal), fromA.To);
            Arc arcA = new Arc(fromA.To, Vector3d.CrossProduct(fromA.Direction, normal), fromCBack.To);
            Arc arcB = new Arc(fromCBack.To, Vector3d.CrossProduct(fromCBack.Direction, normal), fromC.To);

            Arc arcC2 = new Arc(fromC.To, Vector3d.CrossProduct(fromC.Direction, normal), fromBBack.To);
            Arc arcA2 = new Arc(fromBBack.To, Vector3d.CrossProduct(fromBBack.Direction, normal), fromB.To);
            Arc arcB2 = new Arc(fromB.To, Vector3d.CrossProduct(fromB.Direction, normal), fromABack.To);
            // The append order follows the chain, so each arc begins where the previous one ended.
            windscreenWiper = new PolyCurve();
            windscreenWiper.Append(arcC);
            windscreenWiper.Append(arcA);
            windscreenWiper.Append(arcB);
            windscreenWiper.Append(arcC2);
            windscreenWiper.Append(arcA2);
            windscreenWiper.Append(arcB2);
        }


        /// <summary>
        /// Orders lines by a nearest-neighbour walk over their midpoints, starting from the first
        /// line, and returns the same Line values reordered. The list must hold at least one line.
        /// </summary>
        public static List<Line> SortLines(List<Line> lines)
        {
            List<Line> lines_Sorted = new List<Line>();
            List<Point3d> pts = new List<Point3d>();
            foreach (var item in lines)
            {
                pts.Add(item.PointAt(0.5));
            }
            SortPoints(pts, out List<Point3d> lst_pointsNew, out List<int> lst_indexNew);

            foreach (int index in lst_indexNew)
            {
                lines_Sorted.Add(lines[index]);
            }

            return lines_Sorted;
        }


        /// <summary>
        /// Greedy walk: starts at points[0] and repeatedly moves to the closest unvisited point.
        /// For points at x=0, 5 and 1, the order is x=0, 1, 5 and the indices are [0, 2, 1]. The
        /// list must not be empty. The loop stops after 100000 steps, so at most 100001 points are
        /// output.
        /// </summary>
        public static void SortPoints(List<Point3d> points, out List<Point3d> lst_pointsNew, out List<int> lst_indexNew)
        {
            lst_pointsNew = new List<Point3d>();
            lst_indexNew = new List<int>();

            // Tableau pour marquer les points déjà visités
            bool[] visited = new bool[points.Count];

            // Commencer avec le premier point
            lst_pointsNew.Add(points[0]);
            lst_indexNew.Add(0);
            Point3d current = points[0];
            visited[0] = true;

            int loop = 0;
            int selectMultPoints = -1;
            do
            {
                // Trouver le point non visité le plus proche du point actuel
                double minDistance = double.MaxValue;
                selectMultPoints = -1;

                // The scan runs downward with a strict comparison, so when two points are equally
                // close the higher index is chosen.
                for (int i = points.Count - 1; i >= 0; i--)
                {
                    if (!visited[i])
                    {
                        double distance = points[i].DistanceTo(current);
                        if (distance < minDistance)
                        {
                            selectMultPoints = i;
                            minDistance = distance;
                        }
                    }
                }

                // When every point is visited, the index stays -1 and the loop ends.
                if (selectMultPoints >= 0)
                {
                    lst_pointsNew.Add(points[selectMultPoints]);
                    current = points[selectMultPoints];
                    lst_indexNew.Add(selectMultPoints);
                    visited[selectMultPoints] = true;
                }
                loop += 1;

            } while (selectMultPoints >= 0 && loop < 100000);
        }


        /// <summary>
        /// Groups closed curves into an outer boundary followed by the curves directly inside it.
        /// Outer boundaries and standalone curves are made not clockwise, and directly nested
        /// curves are made clockwise. The planes list matches the curves list entry for entry, with
        /// arg_plane in every slot. Example: o contains c, which contains g, giving pairs (c,o),
        /// (g,c) and (g,o). Round 1 takes o and accepts c, but g fails because of (g,c). Clean-up
        /// then drops every pair, so the result is [[o, c], [g]].
        /// </summary>
        public static Tuple<List<List<Curve>>, List<List<Plane>>> SortCurves3dOnPlane(List<Curve> arg_lst_curves, Plane arg_plane, double arg_tolerance)
        {


            // Creation of the isInside and isOutside index pairs
            List<IndexPair> ip = GetCurveInsideOutside(arg_lst_curves, arg_plane, arg_tolerance);


            // Shared with the pair clean-up; a curve once flagged is never emitted again.
            bool[] tab_isCurvUsed = new bool[arg_lst_curves.Count];


            // Creation of the lists that will hold the results
            List<List<Curve>> lst_lst_c = new List<List<Curve>>();
            List<List<Plane>> lst_lst_p = new List<List<Plane>>();

            int loop = 0;

            // This while loop will create a list of indexes List<int> of the outside ("exterieur" in French) positions.
            List<int> Outsides = GetOutsides(ip, tab_isCurvUsed);
            // Each round handles every current outer curve; the run is capped at 1000 rounds.
            while (Outsides.Count > 0 && loop < 1000)
            {
                foreach (var item in Outsides)
                {
                    // Preparation list to output to outside list
                    List<Curve> lst_c = new List<Curve>();
                    List<Plane> lst_p = new List<Plane>();

                    // Preparation of curve to put it outside
                    Curve curve = arg_lst_curves[item].DuplicateCurve();
                    if (curve.ClosedCurveOrientation(arg_plane) == CurveOrientation.Clockwise) curve.Reverse();

                    lst_c.Add(curve);
                    lst_p.Add(arg_plane);
                    tab_isCurvUsed[item] = true;

                    // Every curve paired with this outer at any depth; the check below narrows
                    // these to the directly nested ones.
                    List<int> indexesInTmp = Inside(ip, item);

                    foreach (var item2 in indexesInTmp)
                    {
                        bool passTest = true;
                        foreach (var item3 in ip)
                        {
                            if (item3.I == item2)
                            {
                                if (item3.J != item)
                                {
                                    passTest = false;
                                    break;
                                }

                            }
                        }
                        if (passTest)
                        {
                            // Preparation of curve to put it outside

                            curve = arg_lst_curves[item2].DuplicateCurve();
                            // Reversed to clockwise, opposite to the outer's winding.
                            if (curve.ClosedCurveOrientation(arg_plane) != CurveOrientation.Clockwise) curve.Reverse();
                            lst_c.Add(curve);
                            lst_p.Add(arg_plane);
                            tab_isCurvUsed[item2] = true;

                            // removing used;
                            for (int i = ip.Count - 1; i >= 0; i--)
                            {
                                if (ip[i].I == item2)
                                {
                                    ip.RemoveAt(i);
                                }
                            }
                        }
                    }
                    lst_lst_c.Add(lst_c);
                    lst_lst_p.Add(lst_p);

                    // Cleaning pairs
                    for (int i = ip.Count - 1; i >= 0; i--)
                    {


                        // Removes every pair that touches a used curve. This frees curves nested
                        // deeper: one inside a hole loses its pairs with the hole and the outer,
                        // so it becomes an outer in a later round if it still contains something,
                        // or otherwise falls to the leftovers.
                        if (tab_isCurvUsed[ip[i].J] || tab_isCurvUsed[ip[i].I])
                        {
                            ip.RemoveAt(i);
                        }


                    }
                }


                Outsides = GetOutsides(ip, tab_isCurvUsed);
                loop += 1;
            }

            // Adding remainings
            for (int i = 0; i < arg_lst_curves.Count; i++)
            {
                // Leftovers are curves never in any pair, plus those freed with no pairs left;
                // each becomes its own one-curve group, not clockwise.
                if (tab_isCurvUsed[i] == false)
                {
                    Curve curve = arg_lst_curves[i].DuplicateCurve();
                    if (curve.ClosedCurveOrientation(arg_plane) == CurveOrientation.Clockwise) curve.Reverse();
                    lst_lst_c.Add(new List<Curve>() { curve });
                    lst_lst_p.Add(new List<Plane>() { arg_plane });
                    tab_isCurvUsed[i] = true;
                }

            }
            return new Tuple<List<List<Curve>>, List<List<Plane>>>(lst_lst_c, lst_lst_p);

        }


        /// <summary>
        /// Follows SortCurves3dOnPlane step for step for polylines. Pairs come from
        /// GetPolylineInsideOutside. Outer boundaries and leftovers are reversed when IsClockWize
        /// returns true, and accepted nested polylines when it returns false.
        /// </summary>
        public static Tuple<List<List<Polyline>>, List<List<Plane>>> SortPolylines3dOnPlane(List<Polyline> arg_lst_curves, Plane arg_plane, double arg_tolerance)
        {



            // Creation of the isInside and isOutside index pairs
            List<IndexPair> ip = GetPolylineInsideOutside(arg_lst_curves, arg_plane, arg_tolerance);


            bool[] tab_isCurvUsed = new bool[arg_lst_curves.Count];


            // Creation of the lists that will hold the results
            List<List<Polyline>> lst_lst_c = new List<List<Polyline>>();
            List<List<Plane>> lst_lst_p = new List<List<Plane>>();

            int loop = 0;

            // This while loop will create a list of indexes List<int> of the outside ("exterieur" in French) positions.
            List<int> Outsides = GetOutsides(ip, tab_isCurvUsed);
            while (Outsides.Count > 0 && loop < 1000)
            {
                foreach (var item in Outsides)
                {
                    // Preparation list to output to outside list
                    List<Polyline> lst_c = new List<Polyline>();
                    List<Plane> lst_p = new List<Plane>();

                    // Preparation of curve to put it outside
                    Polyline curve = arg_lst_curves[item].Duplicate();
                    if (IsClockWize(curve, arg_plane)) curve.Reverse();

                    lst_c.Add(curve);
                    lst_p.Add(arg_plane);
                    tab_isCurvUsed[item] = true;

                    List<int> indexesInTmp = Inside(ip, item);

                    foreach (var item2 in indexesInTmp)
                    {
                        bool passTest = true;
                        foreach (var item3 in ip)
                        {
                            if (item3.I == item2)
                            {
                                if (item3.J != item)
                                {
                                    passTest = false;
                                    break;
                                }

                            }
                        }
                        if (passTest)
                        {
                            // Preparation of curve to put it outside

                            curve = arg_lst_curves[item2].Duplicate();
                            if (!IsClockWize(curve, arg_plane)) curve.Reverse();
                            lst_c.Add(curve);
                            lst_p.Add(arg_plane);
                            tab_isCurvUsed[item2] = true;

                            // removing used;
                            for (int i = ip.Count - 1; i >= 0; i--)
                            {
                                if (ip[i].I == item2)
                                {
                                    ip.RemoveAt(i);
                                }
                            }
                        }
                    }
                    lst_lst_c.Add(lst_c);
                    lst_lst_p.Add(lst_p);

                    // Cleaning pairs
                    for (int i = ip.Count - 1; i >= 0; i--)
                    {


                        if (tab_isCurvUsed[ip[i].J] || tab_isCurvUsed[ip[i].I])
                        {
                            ip.RemoveAt(i);
                        }


                    }
                }


                Outsides = GetOutsides(ip, tab_isCurvUsed);
                loop += 1;
            }

            // Adding remainings
            for (int i = 0; i < arg_lst_curves.Count; i++)
            {
                if (tab_isCurvUsed[i] == false)
                {
                    Polyline curve = arg_lst_curves[i].Duplicate();
                    if (IsClockWize(curve, arg_plane)) curve.Reverse();
                    lst_lst_c.Add(new List<Polyline>() { curve });
                    lst_lst_p.Add(new List<Plane>() { arg_plane });
                    tab_isCurvUsed[i] = true;
                }

            }
            return new Tuple<List<List<Polyline>>, List<List<Plane>>>(lst_lst_c, lst_lst_p);

        }


        public static List<int> GetOutsides(List<IndexPair> indexes_I_in_J, bool[] tab_isCurvUsed)
        {
            HashSet<int> rInt = new HashSet<int>();

            foreach (var item in indexes_I_in_J)
            {
                if (IsInPlaceI(indexes_I_in_J, item.J) == false)
                {
                    if (tab_isCurvUsed[item.J] == false)
                    {
                        rInt.Add(item.J);

                    }
                }
            }


            return rInt.ToList();
        }


        public static List<int> Inside(List<IndexPair> indexes_I_in_J, int outsideIndex)
        {
            HashSet<int> rInt = new HashSet<int>();

            foreach (var item in indexes_I_in_J)
            {
                if (item.J == outsideIndex)
                {
                    rInt.Add(item.I);
                }
            }

            return rInt.ToList();
        }


        public static bool IsInPlaceI(List<IndexPair> indexes_I_in_J, int test)
        {
            bool isSmthing = false;
            foreach (var item in indexes_I_in_J)
            {
                if (item.I == test)
                {
                    isSmthing = true;
                    break;
                }


            }
            return isSmthing;
        }


        /// <summary>
        /// True when test is the J of some pair, meaning it contains another curve.
        /// </summary>
        public static bool IsInPlaceJ(List<IndexPair> indexes_I_in_J, int test)
        {
            bool isSmthing = false;
            foreach (var item in indexes_I_in_J)
            {
                if (item.J == test)
                {
                    isSmthing = true;
                    break;
                }


            }
            return isSmthing;
        }


        /// <summary>
        /// Adds the pair (i, j) when the end point of curve i is strictly Inside curve j, using
        /// arg_plane and arg_tolerance; this takes n·(n−1) tests. Only that one point is used, so a
        /// curve crossing j is classified by where it ends, and an end point lying on j adds no
        /// pair. For a small circle inside a large one, the only pair is (small, large).
        /// </summary>
        public static List<IndexPair> GetCurveInsideOutside(List<Curve> arg_lst_curve3D, Plane arg_plane, double arg_tolerance)
        {
            List<IndexPair> lst_p = new List<IndexPair>();
            for (int i = 0; i < arg_lst_curve3D.Count; i++)
            {
                Point3d pt = arg_lst_curve3D[i].PointAtEnd;
                for (int j = 0; j < arg_lst_curve3D.Count; j++)
                {
                    if (i != j)
                    {
                        if (arg_lst_curve3D[j].Contains(pt, arg_plane, arg_tolerance) == PointContainment.Inside)
                        {
                            lst_p.Add(new IndexPair(i, j));
                        }
                    }
                }
            }
            return lst_p;
        }
    }
}
