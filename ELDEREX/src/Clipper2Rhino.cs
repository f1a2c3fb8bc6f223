using Clipper2Lib;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ELDEREX
{
    public static class Clipper2Rhino
    {
        // ---------------------------------------------------------------
        // PolyTree direct exploring
        // List of positive regions, each one containing possible holes
        // ---------------------------------------------------------------
        public static List<Paths64> SeparatePaths64(Paths64 rawPaths)
        {
            Clipper64 clipper = new Clipper64();
            clipper.AddSubject(rawPaths);

            PolyTree64 polytree = new PolyTree64();
            Paths64 openPaths = new Paths64();
            // EvenOdd turns nested curves into alternating outlines and holes, whatever their
            // winding. The open-path output is required by the overload and is then discarded.
            clipper.Execute(ClipType.Union, FillRule.EvenOdd, polytree, openPaths);

            return GetPaths64FromPolyTreeStructure(polytree);
        }

        //----------------------------
        // Special clipper for boolean possibilities
        //-------------------------

        public static List<Curve> CreateBooleanOnLayeredCurves(DataTree<Curve> planarClosedCurvesByLayer, Plane plane, ClipType clipType, double offset, double toleranceForClipper, double angleTolerance = 0.01)
        {
            List<Paths64> lstPaths = new List<Paths64>();
            for (int l = 0; l < planarClosedCurvesByLayer.BranchCount; l++)
            {
                Paths64 paths = new Paths64();
                foreach (Curve c in planarClosedCurvesByLayer.Branch(l))
                {
                    if (ConvertCurveToPolyline(c, toleranceForClipper, out Polyline pl))
                    {
                        paths.Add(PolylineToPath64KeepOrientation(pl, plane, toleranceForClipper));
                    }
                }
                lstPaths.Add(paths);
            }

            // Combine shapes ----------------------
            if (lstPaths != null && lstPaths.Count > 0)
            {
                // The first branch is the starting operand. Each later branch is combined into the
                // running result in branch order, so Difference subtracts later layers from the
                // first.
                Paths64 unionPaths = lstPaths[0]; // Initialize with the first Paths64 object

                for (int i = 1; i < lstPaths.Count; i++)
                {
                    Paths64 currentPaths = lstPaths[i];

                    // Perform the specified boolean operation
                    unionPaths = Clipper.BooleanOp(clipType, unionPaths, currentPaths, FillRule.EvenOdd);

                    // Once the running result is empty, further intersections or differences stay
                    // empty. A union or xor would not, so only intersections and differences stop
                    // early here.
                    if (unionPaths.Count == 0 && (clipType == ClipType.Intersection || clipType == ClipType.Difference))
                    {
                        // If the current operation, combined with previous results, 
                        // results in an empty set, no further intersection or difference operations can produce a non-empty set.
                        break;
                    }
                }

                double inflateValue = System.Math.Abs(offset);
                // Offsets no larger than one integer unit are skipped. The offset is divided by
                // the tolerance to turn it into integer units, so with offset 0.5 and tolerance
                // 0.01 the inflate delta is 50.
                if (inflateValue > toleranceForClipper)
                {
                    // For an intersection, the offset always shrinks, whatever the sign of the
                    // input. For the other operations it always grows.
                    if (clipType == ClipType.Intersection)
                    {
                        inflateValue = -inflateValue;
                    }
                    // Paths are converted with their orientation kept, and are not normalised.
                    unionPaths = Clipper.InflatePaths(unionPaths, inflateValue / toleranceForClipper, JoinType.Round, EndType.Polygon);
                }

                return Paths64ToCurves(unionPaths, plane, toleranceForClipper, true);
            }
            return new List<Curve>();
        }




        /// <summary>
        /// Performs a Boolean intersection operation on two closed planar curves and returns the result as a list of closed curves.
        /// </summary>
        /// <param name="curveA">The first closed planar curve.</param>
        /// <param name="curveB">The second closed planar curve.</param>
        /// <param name="toleranceForClipper">The tolerance factor used to convert the curves into integer-based paths for accurate computation in the Clipper library.</param>
        /// <returns>
        /// A list of <see cref="Curve"/> objects that represent the closed curves resulting from the Boolean intersection operation.
        /// </returns>
        /// <remarks>
        /// This method internally converts the input curves into polylines and then computes the intersection using the Clipper library.
        /// If either curve is not valid or cannot be converted into a polyline, an empty list is returned.
        /// </remarks>
        public static List<Curve> BooleanIntersection(Curve curveA, Curve curveB, double toleranceForClipper)
        {
            List<Curve> result = new List<Curve>();
            if (ConvertCurveToPolyline(curveA, toleranceForClipper, out Polyline polyA) &&
            ConvertCurveToPolyline(curveB, toleranceForClipper, out Polyline polyB))
            {
                // This always projects to WorldXY, so curves on other planes are flattened onto
                // the XY plane.
                List<Polyline> res = Boolean(ClipType.Intersection, polyA, polyB, Plane.WorldXY, toleranceForClipper, FillRule.NonZero);
                foreach (Polyline resPoly in res)
                {
                    result.Add(resPoly.ToNurbsCurve());
                }
            }
            return result;
        }
        /// <summary>
        /// Performs a Boolean intersection operation on a list of closed planar curves and returns the resulting closed curves.
        /// </summary>
        /// <param name="curves">A list of closed planar curves.</param>
        /// <param name="plane">The plane on which the curves lie. Used for projecting the curves into 2D space for computation.</param>
        /// <param name="toleranceForClipper">The tolerance factor used to convert the curves into integer-based paths for accurate computation in the Clipper library.</param>
        /// <returns>
        /// A list of <see cref="Curve"/> objects representing the closed curves resulting from the Boolean intersection operation.
        /// </returns>
        /// <remarks>
        /// This method converts the input curves into polylines, performs an intersection operation, and then reconstructs the result as closed curves.
        /// It assumes that the curves are closed and planar. If no intersection is found, an empty list is returned.
        /// </remarks>
        public static List<Curve> BooleanIntersection(List<Curve> curves, Plane plane, double toleranceForClipper)
        {
            List<Path64> paths64 = ConvertCurvesToPath64Positive(curves, plane, toleranceForClipper).ToList();

            Paths64 solutionClosed = new Paths64();
            // With no convertible curves, the result stays empty. With one curve, that curve's
            // path is returned unchanged.
            if (paths64.Count >= 1)
            {
                solutionClosed.Add(paths64[0]);
                for (int i = 1; i < paths64.Count; i++)
                {
                    Paths64 clip1 = new Paths64();
                    clip1.Add(paths64[i]);
                    solutionClosed = Clipper.BooleanOp(ClipType.Intersection, solutionClosed, clip1, FillRule.NonZero);
                }
            }
            return ListPath64ToListCurve(solutionClosed, plane, toleranceForClipper, true);
        }
        /// <summary>
        /// Performs a Boolean difference operation between a list of positive curves and a list of negative curves.
        /// </summary>
        /// <param name="curvesPositives">A list of the positive closed planar curves.</param>
        /// <param name="curvesNegatives">A list of the negative closed planar curves to subtract from the positive curves.</param>
        /// <param name="plane">The plane on which the curves lie. Used for projecting the curves into 2D space for computation.</param>
        /// <param name="toleranceForClipper">The tolerance factor used to convert the curves into integer-based paths for accurate computation in the Clipper library.</param>
        /// <returns>
        /// A list of <see cref="Curve"/> objects representing the closed curves resulting from the Boolean difference operation.
        /// </returns>
        /// <remarks>
        /// This method converts the input curves into paths, performs a union operation on the positive curves, and then subtracts the result of the union operation on the negative curves.
        /// The final result is reconstructed as closed curves. If no difference is found, an empty list is returned.
        /// </remarks>
        public static List<Curve> BooleanDifference(List<Curve> curvesPositives, List<Curve> curvesNegatives, Plane plane, double toleranceForClipper)
        {
            List<Path64> paths64Positives = ConvertCurvesToPath64Positive(curvesPositives, plane, toleranceForClipper).ToList();
            Paths64 lstUnionPath64Positives = new Paths64();
            lstUnionPath64Positives.AddRange(paths64Positives);
            // Preprocessing with a unique Clipper. OK - 30-10-24
            Paths64 solutionPositives = Clipper.Union(lstUnionPath64Positives, FillRule.Positive);

            // Negative
            List<Path64> paths64Negatives = ConvertCurvesToPath64Positive(curvesNegatives, plane, toleranceForClipper).ToList();
            Paths64 lstUnionPath64Negatives = new Paths64();
            lstUnionPath64Negatives.AddRange(paths64Negatives);
            // Preprocessing with a unique Clipper. OK - 30-10-24
            Paths64 solutionNegatives = Clipper.Union(lstUnionPath64Negatives, FillRule.Positive);


            // Both operands are already unions, so NonZero only sees non-overlapping positive
            // regions.
            Paths64 difference = Clipper.Difference(solutionPositives, solutionNegatives, FillRule.NonZero);

            return ListPath64ToListCurve(difference, plane, toleranceForClipper, true);
        }

        /// <summary>
        /// Performs a Boolean union operation on a list of closed planar curves and returns the resulting closed curves.
        /// </summary>
        /// <param name="curves">A list of closed planar curves.</param>
        /// <param name="plane">The plane on which the curves lie. Used for projecting the curves into 2D space for computation.</param>
        /// <param name="toleranceForClipper">The tolerance factor used to convert the curves into integer-based paths for accurate computation in the Clipper library.</param>
        /// <returns>
        /// A list of <see cref="Curve"/> objects representing the closed curves resulting from the Boolean union operation.
        /// </returns>
        /// <remarks>
        /// This method converts the input curves into paths, performs a union operation on the combined paths, and reconstructs the result as closed curves.
        /// It ensures that the result includes all regions covered by the input curves.
        /// If no union is found, an empty list is returned.
        /// </remarks>
        public static List<Curve> BooleanUnion(List<Curve> curves, Plane plane, double toleranceForClipper)
        {
            List<Path64> paths64 = ConvertCurvesToPath64Positive(curves, plane, toleranceForClipper).ToList();

            Paths64 lstUnionPath64 = new Paths64();
            lstUnionPath64.AddRange(paths64);

            // Preprocessing with a unique Clipper. OK - 30-10-24
            Paths64 solution = Clipper.Union(lstUnionPath64, FillRule.Positive);

            return ListPath64ToListCurve(solution, plane, toleranceForClipper, true);
        }
        //-------------------------
        // Experimental
        //-------------------------
        public static List<Curve> BridgeNestedPaths_Curve_test(List<Curve> lst_closed_curves, Plane plane, double toleranceScale, double coeff)
        {
            Paths64 paths64 = ConvertCurvesToPaths64(lst_closed_curves, plane, toleranceScale);
            // This test variant returns only the raw two-point connection lines and draws them as
            // open curves.
            return ListPath64ToListCurve(BridgeNestedPaths_Path64(paths64, coeff), plane, toleranceScale, false);
        }
        public static List<Curve> BridgeNestedPaths_Curve(List<Curve> lst_closed_curves, Plane plane, double toleranceScale, double coeff, double bridgeWidth, out List<Curve> bridgesAsLine)
        {
            // The input list is replaced by the licence step's result before conversion.
            lst_closed_curves = SingletonLicence.Instance.ApplyLicenceToListCurves(lst_closed_curves, 1);
            Paths64 paths64 = ConvertCurvesToPaths64(lst_closed_curves, plane, toleranceScale);
            // The full bridge width is converted to integer units and halved, because inflating a
            // line by a delta widens it by that amount on each side. For example, a bridge width
            // of 2 with a tolerance of 0.01 gives a delta of 100.
            double offsetPixels = 0.5 * bridgeWidth / toleranceScale;
            Paths64 bridgesAsLines64;
            Paths64 res = BridgeNestedPaths_Path64(paths64, coeff, offsetPixels, out bridgesAsLines64);
            bridgesAsLine = Paths64ToCurves(bridgesAsLines64, plane, toleranceScale, false);
            return Paths64ToCurves(res, plane, toleranceScale, true);
        }
        public static List<Path64> BridgeNestedPaths_Path64(Paths64 paths64, double coeff)
        {
            PolyTree64 polyTree64 = new PolyTree64();
            Clipper64 clipper = new Clipper64();
            clipper.AddSubject(paths64);
            // EvenOdd nests contours into outline, hole, island and so on. That nesting is what
            // the bridging walks.
            clipper.Execute(ClipType.Union, FillRule.EvenOdd, polyTree64);
            List<Path64> connections = new List<Path64>();

            // test is islands of grandchildren
            foreach (PolyPath64 ppath in polyTree64)
            {
                BridgePolyPath_test(ppath, 1, ref connections);
            }

            // test if childchildren are twice nested
            // that means they are in the same clipper region
            // we need to add bridge from 1st level etstatest from 3rd level

            if (polyTree64.Count > 1)
            {
                // Top-level regions are ranked by the centres of their bounding boxes, not by
                // their true gaps. The polygons themselves are measured only when bridges are
                // picked.
                Rect64[] rect64 = new Rect64[polyTree64.Count];
                Point64[] pt64 = new Point64[polyTree64.Count];
                for (int i = 0; i < polyTree64.Count; i++)
                {
                    rect64[i] = Clipper.GetBounds(polyTree64[i].Polygon);
                    pt64[i] = new Point64((rect64[i].left + rect64[i].right) / 2,
                        (rect64[i].bottom + rect64[i].top) / 2);
                }
                double[,] boundsDistance2 = new double[polyTree64.Count, polyTree64.Count];
                for (int i = 0; i < polyTree64.Count - 1; i++)
                {
                    for (int j = i + 1; j < polyTree64.Count; j++)
                    {
                        double distance2 = Clipper.DistanceSqr(pt64[i], pt64[j]);
                        boundsDistance2[i, j] = distance2;
                        boundsDistance2[j, i] = distance2;
                    }
                }

                bool[,] boundsConnectable;
                boundsConnectable = new bool[polyTree64.Count, polyTree64.Count];
                // A pair counts as connectable when its squared centre distance is below coeff
                // times each region's nearest squared distance. The floor of 1.1 makes sure the
                // nearest neighbour always qualifies. Example: nearest 100 with coeff 1.5 admits
                // neighbours whose squared distance is below 150.
                coeff = Math.Max(1.1, coeff);
                for (int i = 0; i < polyTree64.Count; i++)
                {
                    double minDist2 = double.MaxValue;
                    for (int j = 0; j < polyTree64.Count; j++)
                    {
                        if (j == i)
                        {
                            continue;
                        }
                        if (boundsDistance2[i, j] < minDist2)
                        {
                            minDist2 = boundsDistance2[i, j];
                        }
                    }
                    for (int j = 0; j < polyTree64.Count; j++)
                    {
                        if (boundsDistance2[i, j] < minDist2 * coeff)
                        {
                            boundsConnectable[i, j] = true;
                            boundsConnectable[j, i] = true;
                        }
                    }
                }

                bool[] boundsConnected = new bool[polyTree64.Count];
                // Region 0 seeds a greedy spanning tree. Each pass adds the shortest bridge from
                // any connected region to any unconnected connectable one.
                boundsConnected[0] = true;

                List<int> boundsOK = Tools.AllTrueIndexes(boundsConnected);
                List<int> boundsToConnect = Tools.AllFalseIndexes(boundsConnected);

                // The pass cap of 100 also ends the loop when no connectable candidate is left,
                // because keepTo then stays -1 and nothing changes. More than 101 top-level
                // regions cannot all be joined.
                for (int it = 0; boundsToConnect.Count > 0 && it < 100; it++)
                {
                    double minDistConnect = double.MaxValue;
                    int keepTo = -1;
                    Path64 keepConnection = null;
                    foreach (int ind1 in boundsOK)
                    {
                        foreach (int ind2 in boundsToConnect)
                        {
                            if (!boundsConnectable[ind1, ind2])
                            {
                                continue;
                            }

                            Path64 connection = BridgeTwoPolygon(polyTree64[ind1].Polygon, polyTree64[ind2].Polygon);
                            // GetLengthSqr sums squared segment lengths. For a two-point bridge,
                            // this is simply the squared distance.
                            double len2 = GetLengthSqr(connection);
                            if (len2 < minDistConnect)
                            {
                                minDistConnect = len2;
                                keepTo = ind2;
                                keepConnection = connection;
                            }
                        }
                    }
                    if (keepTo >= 0)
                    {
                        connections.Add(keepConnection);
                        boundsConnected[keepTo] = true;
                        boundsOK = Tools.AllTrueIndexes(boundsConnected);
                        boundsToConnect = Tools.AllFalseIndexes(boundsConnected);
                    }
                }
            }
            return connections;
        }
        public static Paths64 BridgeNestedPaths_Path64(Paths64 paths64, double coeff, double offsetPixels, out Paths64 bridgesAsLines)
        {
            PolyTree64 polyTree64 = new PolyTree64();
            Clipper64 clipper = new Clipper64();
            clipper.AddSubject(paths64);
            clipper.Execute(ClipType.Union, FillRule.EvenOdd, polyTree64);

            Paths64 connectionsPi1 = new Paths64();
            bridgesAsLines = new Paths64();

            // test all islands of grandchildren
            foreach (PolyPath64 ppath in polyTree64)
            {
                connectionsPi1.AddRange(BridgePolyPath(ppath, 1, offsetPixels, ref bridgesAsLines));
            }

            // test if childchildren are twice nested
            // that means they are in the same clipper region
            // we need to add bridge from 1st level etstatest from 3rd level

            if (polyTree64.Count > 1)
            {
                Rect64[] rect64 = new Rect64[polyTree64.Count];
                Point64[] pt64 = new Point64[polyTree64.Count];
                for (int i = 0; i < polyTree64.Count; i++)
                {
                    rect64[i] = Clipper.GetBounds(polyTree64[i].Polygon);
                    pt64[i] = new Point64((rect64[i].left + rect64[i].right) / 2,
                        (rect64[i].bottom + rect64[i].top) / 2);
                }
                double[,] boundsDistance2 = new double[polyTree64.Count, polyTree64.Count];
                for (int i = 0; i < polyTree64.Count - 1; i++)
                {
                    for (int j = i + 1; j < polyTree64.Count; j++)
                    {
                        double distance2 = Clipper.DistanceSqr(pt64[i], pt64[j]);
                        boundsDistance2[i, j] = distance2;
                        boundsDistance2[j, i] = distance2;
                    }
                }

                bool[,] boundsConnectable;
                boundsConnectable = new bool[polyTree64.Count, polyTree64.Count];
                coeff = Math.Max(1.1, coeff);
                for (int i = 0; i < polyTree64.Count; i++)
                {
                    double minDist2 = double.MaxValue;
                    for (int j = 0; j < polyTree64.Count; j++)
                    {
                        if (j == i)
                        {
                            continue;
                        }
                        if (boundsDistance2[i, j] < minDist2)
                        {
                            minDist2 = boundsDistance2[i, j];
                        }
                    }
                    for (int j = 0; j < polyTree64.Count; j++)
                    {
                        if (boundsDistance2[i, j] < minDist2 * coeff)
                        {
                            boundsConnectable[i, j] = true;
                            boundsConnectable[j, i] = true;
                        }
                    }
                }

                bool[] boundsConnected = new bool[polyTree64.Count];
                boundsConnected[0] = true;

                List<int> boundsOK = Tools.AllTrueIndexes(boundsConnected);
                List<int> boundsToConnect = Tools.AllFalseIndexes(boundsConnected);

                for (int it = 0; boundsToConnect.Count > 0 && it < 100; it++)
                {
                    double minDistConnect = double.MaxValue;
                    int keepTo = -1;
                    Path64 keepConnection = null;
                    foreach (int ind1 in boundsOK)
                    {
                        foreach (int ind2 in boundsToConnect)
                        {
                            if (!boundsConnectable[ind1, ind2])
                            {
                                continue;
                            }

                            Path64 connection = BridgeTwoPolygon(polyTree64[ind1].Polygon, polyTree64[ind2].Polygon);
                            double len2 = GetLengthSqr(connection);
                            if (len2 < minDistConnect)
                            {
                                minDistConnect = len2;
                                keepTo = ind2;
                                keepConnection = connection;
                            }
                        }
                    }
                    if (keepTo >= 0)
                    {
                        Paths64 lstConnect = new Paths64();
                        lstConnect.Add(keepConnection);
                        bridgesAsLines.AddRange(lstConnect);
                        connectionsPi1.AddRange(Clipper.InflatePaths(lstConnect, offsetPixels, JoinType.Round, EndType.Round));
                        boundsConnected[keepTo] = true;
                        boundsOK = Tools.AllTrueIndexes(boundsConnected);
                        boundsToConnect = Tools.AllFalseIndexes(boundsConnected);
                    }
                }
            }

            // The regions with their hole cutouts and the inflated bridges between top-level
            // regions are merged into one set.
            connectionsPi1 = Clipper.Union(connectionsPi1, FillRule.NonZero);
            return connectionsPi1;
        }
        public static double GetLengthSqr(Path64 path)
        {
            double lengthSqr = 0.0;
            for (int i = 0; i < path.Count - 1; i++)
            {
                lengthSqr += Clipper.DistanceSqr(path[i], path[i + 1]);
            }
            return lengthSqr;
        }
        private static Paths64 BridgePolyPath(PolyPath64 pp, int level, double offsetPixels, ref Paths64 bridgesAsLine)
        {
            Paths64 result = new Paths64();
            if (pp.Polygon != null && pp.Polygon.Count > 0)
            {
                if (pp.Count > 0)
                {
                    Paths64 pathPosit = new Paths64();
                    Paths64 pathNegat = new Paths64();
                    pathPosit.Add(pp.Polygon);
                    foreach (PolyPath64 child in pp)
                    {
                        if (child.Polygon != null && child.Polygon.Count > 0)
                        {
                            // Each child, which is a hole, is linked to its parent outline by a
                            // strip cut out of the parent. The child's own islands are processed
                            // recursively and added to the same negative set, so they are
                            // subtracted as well.
                            Path64 line = BridgeTwoPolygon(pp.Polygon, child.Polygon);
                            bridgesAsLine.Add(line);
                            Paths64 temp = new Paths64();
                            temp.Add(line);
                            pathNegat.AddRange(Clipper.InflatePaths(temp, offsetPixels, JoinType.Round, EndType.Round));
                            pathNegat.AddRange(BridgePolyPath(child, level + 1, offsetPixels, ref bridgesAsLine));
                        }
                    }
                    // Cutting the bridge strips out of the outline opens each hole to the outside.
                    // The result is holeless regions, but only when the strip is wider than the
                    // gap it crosses.
                    result = Clipper.Difference(pathPosit, pathNegat, FillRule.NonZero);
                }
                else
                {
                    result.Add(pp.Polygon);
                    // A node without children is passed through a union so it gets Clipper's
                    // normalised form.
                    result = Clipper.Union(result, FillRule.NonZero);
                }
            }
            return result;
        }
        private static void BridgePolyPath_test(PolyPath64 pp, int level, ref List<Path64> lst_connections)
        {
            if (pp.Polygon != null && pp.Polygon.Count > 0 && pp.Count > 0)
            {
                foreach (PolyPath64 child in pp)
                {
                    if (child.Polygon != null && child.Polygon.Count > 0)
                    {
                        lst_connections.Add(BridgeTwoPolygon(pp.Polygon, child.Polygon));
                    }
                }
            }
            // The recursion runs for every node, so connections are collected at every nesting
            // depth.
            foreach (PolyPath64 child in pp)
            {
                BridgePolyPath_test(child, level + 1, ref lst_connections);
            }
        }
        /// <summary>
        /// return a Polygon that can be inflated to connect polygons "path1" and "path2"
        /// </summary>
        public static Path64 BridgeTwoPolygon(Path64 path1, Path64 path2)
        {
            int ind = 0;
            Point64 pathA64 = path1[0];
            double distSqr = double.MaxValue;

            for (int i = 0; i < path1.Count; i++)
            {
                for (int j = 0; j < path2.Count; j++)
                {
                    // Every vertex of path2 is projected onto every edge of path1, which costs
                    // O(n*m). The modulo closes path1 by pairing its last vertex with its first.
                    Point64 pt64 = InternalClipper.GetClosestPtOnSegment(path2[j], path1[i], path1[(1 + i) % path1.Count]);
                    double dist = Clipper.DistanceSqr(path2[j], pt64);
                    if (dist < distSqr)
                    {
                        distSqr = dist;
                        ind = j;
                        pathA64 = pt64;
                    }
                }
            }
            Point64 pathB64 = path2[0];
            distSqr = double.MaxValue;
            // Only the two edges touching the best path2 vertex are searched again, looking for a
            // closer foot from pathA64. Adding path2.Count to k keeps the index non-negative when
            // ind is 0, because k starts at -1.
            for (int k = ind - 1; k <= ind + 1; k++)
            {
                int offset2 = k + path2.Count;
                Point64 pt64 = GetClosestPtOnSegment(pathA64, path2[offset2 % path2.Count], path2[(1 + offset2) % path2.Count], out double alpha);

                double dist = Clipper.DistanceSqr(pathA64, pt64);
                if (dist < distSqr)
                {
                    distSqr = dist;
                    pathB64 = pt64;
                }
            }
            // The result is a two-point open path between the polygons. Callers inflate it with
            // EndType.Round to form the bridge strip.
            return new Path64(new List<Point64>() { pathA64, pathB64 });
        }
        public static Point64 GetClosestPtOnSegment(Point64 offPt, Point64 seg1, Point64 seg2, out double alpha)
        {
            alpha = 0.0;
            // A zero-length segment would make the denominator below zero, so its single point is
            // returned with alpha 0.
            if (seg1.X == seg2.X && seg1.Y == seg2.Y)
            {
                return seg1;
            }
            double dx = seg2.X - seg1.X;
            double dy = seg2.Y - seg1.Y;
            // q is the projection parameter of offPt along the segment, where 0 is seg1 and 1 is
            // seg2. Example: seg1 (0,0), seg2 (10,0) and offPt (4,7) give q = 40 / 100 = 0.4, so
            // the closest point is (4,0).
            double q = ((offPt.X - seg1.X) * dx + (offPt.Y - seg1.Y) * dy) / (dx * dx + dy * dy);

            Point64 closestPtOnSegment;
            // Clamping q to [0,1] keeps the result on the segment rather than on its infinite
            // line. alpha reports the clamped value.
            if (q < 0)
            {
                q = 0;
            }
            else if (q > 1)
            {
                q = 1;
            }
            alpha = q;
            closestPtOnSegment = new Point64(seg1.X + Math.Round(q * dx, MidpointRounding.ToEven),
                seg1.Y + Math.Round(q * dy, MidpointRounding.ToEven));

            return closestPtOnSegment;
        }

        /// <summary>
        /// offset each closed polyline
        /// If one polyline into one another => union
        /// Same behaviour as OffsetOutsideClosedPolylgons
        /// BUT
        /// Each region are distincted into Datatree
        /// </summary>
        public static DataTree<Polyline> OffsetUnionBefore(IEnumerable<Polyline> closedpolylines, Plane plane, double offset, double tolerance, JoinType closedFilletType, EndType openFilletType)
        {
            // A minimum tolerance keeps the division by tolerance finite. A value of 1e-8 scales
            // one unit to 1e8 integers, which narrows the coordinate range before Int64 limits are
            // reached.
            if (tolerance < 1e-8)
            {
                tolerance = 1e-8;
            }

            // Preprocess with a PolyTree. OK - 30-10-24
            PolyTree64 polyTree64PreProc = new PolyTree64();
            Clipper64 clipper = new Clipper64();
            Paths64 closedPath64 = PolylinesToPaths64(closedpolylines.ToList(), plane, tolerance);
            clipper.AddSubject(closedPath64);
            clipper.Execute(ClipType.Union, FillRule.EvenOdd, polyTree64PreProc);

            List<Paths64> paths64 = GetPaths64FromPolyTreeStructure(polyTree64PreProc);

            DataTree<Polyline> tree = new DataTree<Polyline>();
            if (paths64.Count > 0)
            {
                // Offsetting (from >= 0 to <= 0) to have a list of region (closed polyline with or without holes)
                int count = 0;
                foreach (Paths64 item in paths64)
                {
                    // Union => not possible to combined Positive and Negative polylines
                    Paths64 solution = Clipper.InflatePaths(item, offset / tolerance, closedFilletType, openFilletType);
                    tree.AddRange(Paths64ToPolylines(solution, plane, tolerance, true), new GH_Path(count));
                    count++;
                }
            }
            return tree;
        }
        /// <summary>
        /// provide good and fast union
        /// </summary>
        public static List<Paths64> OffsetOutsideClosedPolylgons(IEnumerable<Polyline> polylines, Plane plane, double offset, double tolerance, JoinType closedFilletType)
        {
            List<Paths64> result = new List<Paths64>();
            if (tolerance < 1e-8)
            {
                tolerance = 1e-8;
            }
            PolyTree64 polyTree64PreProc = new PolyTree64();
            Clipper64 cliPreProc = new Clipper64();
            Paths64 closedPath64 = PolylinesToPaths64(polylines.ToList(), plane, tolerance);
            cliPreProc.AddSubject(closedPath64);
            cliPreProc.Execute(ClipType.Union, FillRule.EvenOdd, polyTree64PreProc);
            List<Paths64> paths64 = GetPaths64FromPolyTreeStructure(polyTree64PreProc);
            List<Polyline> lstPolylineOK = new List<Polyline>();
            if (paths64.Count > 0)
            {
                // Offsetting (from >= 0 to <= 0) to have a list of region (closed polyline with or without holes)
                Clipper64 clip = new Clipper64();
                foreach (Paths64 item in paths64)
                {
                    Paths64 solution = Clipper.InflatePaths(item, offset / tolerance, closedFilletType, EndType.Polygon);
                    clip.AddSubject(solution);
                }
                PolyTree64 polyTree64PostProc = new PolyTree64();
                // After the offset, neighbouring regions can overlap. Since every outline is
                // positive and every hole negative, NonZero merges them correctly.
                clip.Execute(ClipType.Union, FillRule.NonZero, polyTree64PostProc);

                result = GetPaths64FromPolyTreeStructure(polyTree64PostProc);
                // lstPolylineOK is filled but never returned. Only result reaches the caller.
                foreach (Paths64 item in result)
                {
                    lstPolylineOK.AddRange(Paths64ToPolylines(item, plane, tolerance, true));
                }
            }

            return result;
        }
        public static List<Curve> OffsetToCurves(IEnumerable<Polyline> polylines, Plane plane, double offset, double tolerance, JoinType closedFilletType, EndType openFilletType)
        {
            List<Curve> list = new List<Curve>();
            if (tolerance < 1e-8)
            {
                tolerance = 1e-8;
            }
            Paths64 paths64 = PolylinesToPaths64(polylines.ToList(), plane, tolerance);
            if (paths64.Count > 0)
            {
                list = Paths64ToCurves(Clipper.InflatePaths(paths64, offset / tolerance, closedFilletType, openFilletType), plane, tolerance, true);
            }
            return list;
        }
        public static List<Polyline> OffsetToPoylines(IEnumerable<Polyline> polylines, Plane plane, double offset, double tolerance, JoinType closedFilletType, EndType openFilletType)
        {
            List<Polyline> list = new List<Polyline>();
            if (tolerance < 1e-8)
            {
                tolerance = 1e-8;
            }
            Paths64 paths64 = PolylinesToPaths64(polylines.ToList(), plane, tolerance);
            if (paths64.Count > 0)
            {
                list = Paths64ToPolylines(Clipper.InflatePaths(paths64, offset / tolerance, closedFilletType, openFilletType), plane, tolerance, true);
            }
            return list;
        }

        // dilating each polylines
        public static List<Polyline> OffsetRegionToPolylines(IEnumerable<Polyline> polylines, Plane plane, double offset, double tolerance, JoinType closedFilletType)
        {
            List<Paths64> paths64 = OffsetOutsideClosedPolylgons(polylines, plane, offset, tolerance, closedFilletType);
            return ListPaths2DToPolylines(paths64, plane, tolerance, true);
        }

        public static List<Polyline> OffsetToPolylines_obsolete(IEnumerable<Polyline> polylines, Plane plane, double offset, double tolerance, JoinType closedFilletType, EndType openFilletType)
        {
            List<Paths64> paths64 = OffsetOutsideClosedPolylgons(polylines, plane, offset, tolerance, closedFilletType);
            // Output is mapped back through WorldXY, not through the plane used for input.
            return ListPaths2DToPolylines(paths64, Plane.WorldXY, tolerance, true);
        }

        public static List<Curve> Offset(IEnumerable<Curve> curves, Plane plane, double offset, double tolerance, Clipper2Lib.JoinType closedFilletType = JoinType.Round, Clipper2Lib.EndType openFilletType = EndType.Round)
        {
            return OffsetToCurves(ConvertCurvesToPolyline(curves, tolerance), plane, offset, tolerance, closedFilletType, openFilletType);
        }

        public static bool IsPointInRegionStrict(Point64 pt, Path64 outer, List<Path64> holes)
        {
            // The overload for integer points rejects both the boundary of the outline and the
            // boundary of every hole.
            PointInPolygonResult rOuter = Clipper.PointInPolygon(pt, outer);

            // Outside
            if (rOuter == PointInPolygonResult.IsOutside || rOuter == PointInPolygonResult.IsOn)
            {
                return false;
            }

            if (holes != null)
            {
                foreach (var h in holes)
                {
                    PointInPolygonResult rHole = Clipper.PointInPolygon(pt, h);

                    // Point into hole
                    if (rHole == PointInPolygonResult.IsInside ||
                        rHole == PointInPolygonResult.IsOn)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Checks if a 3D Rhino point is strictly inside a region defined by an outer boundary and optional holes.
        /// This method projects the 3D point onto the 2D plane of the polygons.
        /// </summary>
        /// <param name="pt3D">The 3D Rhino point to test.</param>
        /// <param name="outer">The outer boundary polygon (required).</param>
        /// <param name="holes">A list of hole boundary polygons (optional, can be null or empty).</param>
        /// <returns>True if the 3D point is strictly inside the outer boundary and outside all holes; otherwise, false.</returns>
        public static bool IsPointInRegionStrict(Point3d pt3D, PathD outer, List<PathD> holes)
        {
            // Convert the 3D Rhino point to a 2D Clipper point (PointD) by ignoring the Z-coordinate.
            PointD ptD = new PointD(pt3D.X, pt3D.Y);

            // Reuse the existing PointD-based strict test.
            return IsPointInRegionStrict(ptD, outer, holes);
        }

        /// <summary>
        /// Checks if a 2D point (PointD) is strictly inside a region defined by an outer boundary and optional holes.
        /// A point on the boundary (IsOn) or in any hole (IsInside or IsOn) results in a false return value.
        /// </summary>
        /// <param name="pt">The 2D point to test.</param>
        /// <param name="outer">The outer boundary polygon (required).</param>
        /// <param name="holes">A list of hole boundary polygons (optional, can be null or empty).</param>
        /// <returns>True if the point is strictly inside the outer boundary and outside all holes; otherwise, false.</returns>
        public static bool IsPointInRegionStrict(PointD pt, PathD outer, List<PathD> holes)
        {
            // 1. Check if the point is strictly inside the outer boundary.
            PointInPolygonResult rOuter = Clipper.PointInPolygon(pt, outer);

            // If the point is not strictly inside the outer boundary (i.e., it's outside or on the edge), return false.
            if (rOuter == PointInPolygonResult.IsOutside || rOuter == PointInPolygonResult.IsOn)
            {
                return false;
            }

            // 2. Check for conflicts with any holes.
            if (holes != null)
            {
                foreach (var h in holes)
                {
                    PointInPolygonResult rHole = Clipper.PointInPolygon(pt, h);

                    // If the point is inside or on the edge of any hole, it's not strictly inside the region.
                    if (rHole == PointInPolygonResult.IsInside || rHole == PointInPolygonResult.IsOn)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public static bool IsPointInRegionStrict(Point3d pt, PathsD paths)
        {
            // Convert the 3D Rhino point to a 2D Clipper point (PointD) by ignoring the Z-coordinate.
            PointD ptD = new PointD(pt.X, pt.Y);

            // Reuse the existing PointD-based strict test.
            return IsPointInRegionStrict(ptD, paths);
        }

        public static bool IsPointInRegionStrict(PointD pt, PathsD paths)
        {
            // paths[0] is treated as the outline and every later path as a hole. An empty list
            // returns true.
            for (int i = 0; i < paths.Count; i++)
            {
                PointInPolygonResult res = Clipper.PointInPolygon(pt, paths[i]);

                if (i == 0)
                {
                    // must be strictly inside
                    if (res == PointInPolygonResult.IsOutside || res == PointInPolygonResult.IsOn)
                    {
                        return false;
                    }
                }
                else
                {
                    // any holes-like paths inside -> conflict if inside or on boundary
                    if (res == PointInPolygonResult.IsInside || res == PointInPolygonResult.IsOn)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public static DataTree<Polyline> ConvertDatatTreeCurvesToPolyline(DataTree<Curve> crvs, double tolerance)
        {
            DataTree<Polyline> treePoly = new DataTree<Polyline>();
            for (int i = 0; i < crvs.BranchCount; i++)
            {
                foreach (Curve crv in crvs.Branch(i))
                {
                    if (ConvertCurveToPolyline(crv, tolerance, out Polyline pl))
                    {
                        treePoly.Add(pl, new GH_Path(i));
                    }
                }
            }
            return treePoly;
        }
        public static IEnumerable<Polyline> ConvertCurvesToPolyline(IEnumerable<Curve> crvs, double tolerance)
        {
            foreach (Curve crv in crvs)
            {
                if (ConvertCurveToPolyline(crv, tolerance, out Polyline pl))
                {
                    yield return pl;
                }
            }
        }
        public static Path64 ConvertCurveToPath64Positive(Curve c, Plane plane, double tolerance)
        {
            if (ConvertCurveToPolyline(c, tolerance, out Polyline pl))
            {
                return PolylineToClosedPath64Positive(pl, plane, tolerance);
            }
            return null;
        }
        public static PathD ConvertCurveToPathDPositive(Curve c, Plane plane, double tolerance)
        {
            if (ConvertCurveToPolyline(c, tolerance, out Polyline pl))
            {
                return PolylineToClosedPathDPositive(pl, plane);
            }
            return null;
        }
        public static Path64 ConvertCurveToPath64Negative(Curve c, Plane plane, double tolerance)
        {
            if (ConvertCurveToPolyline(c, tolerance, out Polyline pl))
            {
                return PolylineToClosedPath64Negative(pl, plane, tolerance);
            }
            return null;
        }
        public static IEnumerable<Path64> ConvertCurvesToPath64Positive(IEnumerable<Curve> crvs, Plane plane, double tolerance)
        {
            foreach (Curve c in crvs)
            {
                if (ConvertCurveToPolyline(c, tolerance, out Polyline pl))
                {
                    yield return PolylineToClosedPath64Positive(pl, plane, tolerance);
                }
            }
        }
        public static IEnumerable<Path64> ConvertCurvesToPath64Negative(IEnumerable<Curve> crvs, Plane plane, double tolerance)
        {
            foreach (Curve c in crvs)
            {
                if (ConvertCurveToPolyline(c, tolerance, out Polyline pl))
                {
                    yield return PolylineToClosedPath64Negative(pl, plane, tolerance);
                }
            }
        }
        public static IEnumerable<PathD> ConvertCurvesToPathDNegative(IEnumerable<Curve> crvs, Plane plane, double tolerance)
        {
            foreach (Curve c in crvs)
            {
                if (ConvertCurveToPolyline(c, tolerance, out Polyline pl))
                {
                    yield return PolylineToClosedPathDNegative(pl, plane);
                }
            }
        }
        public static IEnumerable<Path64> ConvertCurvesToPath64KeepOrientation(IEnumerable<Curve> crvs, Plane plane, double tolerance)
        {
            foreach (Curve c in crvs)
            {
                if (ConvertCurveToPolyline(c, tolerance, out Polyline pl))
                {
                    yield return PolylineToPath64KeepOrientation(pl, plane, tolerance);
                }
            }
        }
        public static Paths64 ConvertPolylinesToPaths64(IEnumerable<Polyline> polylines, Plane plane, double tolerance)
        {
            Paths64 list = new Paths64();
            foreach (Polyline pl in polylines)
            {
                list.Add(PolylineToPath64KeepOrientation(pl, plane, tolerance));
            }
            return list;
        }
        /// <summary>
        /// convert list of curve (OOTB not accepted) <
        /// </summary>
        public static Paths64 ConvertCurvesToPaths64(IEnumerable<Curve> crvs, Plane plane, double tolerance)
        {
            Paths64 paths = new Paths64();
            if (crvs != null)
            {
                foreach (Curve crv in crvs)
                {
                    if (ConvertCurveToPolyline(crv, tolerance, out Polyline pl))
                    {
                        paths.Add(PolylineToPath64KeepOrientation(pl, plane, tolerance));
                    }
                }
            }
            return paths;
        }
        public static IEnumerable<Curve> ConvertPolylinesToCurves(IEnumerable<Polyline> polylines)
        {
            foreach (Polyline pl in polylines)
            {
                if (pl != null && pl.IsValid)
                {
                    yield return pl.ToPolylineCurve();
                }
            }
        }
        public static bool ConvertCurveToPolyline(Curve c, double tolerance, out Polyline pl)
        {
            bool isPolyline = false;
            pl = null;
            if (c != null)
            {
                if (c.TryGetPolyline(out pl))
                {
                    // This rejects polylines with near-zero total length even when TryGetPolyline
                    // succeeds. The threshold is 2^-32.
                    return pl.IsValid && !(pl.Length < Rhino.RhinoMath.ZeroTolerance);
                }
                // Non-polyline curves are approximated with the given tolerance as the chord
                // tolerance, an angle tolerance of 0.01, and a minimum edge length of five times
                // the tolerance. The result is true only when the approximation is itself a
                // polyline.
                isPolyline = c.ToPolyline(tolerance, 0.01, tolerance * 5.0, double.MaxValue)?.TryGetPolyline(out pl) == true;
            }
            // A null curve returns false with pl null.
            return isPolyline;
        }
        /// <summary>
        /// Get last of list if index is out of bound
        /// </summary>
        public static T IndexOrLast<T>(List<T> list, int index)
        {
            // An empty list throws on Last().
            if (list.Count - 1 < index)
            {
                return list.Last();
            }
            return list[index];
        }
        public static List<Polyline> ListPaths2DToPolylines(List<Paths64> paths, Plane pln, double tolerance, bool closed)
        {
            List<Polyline> plines = new List<Polyline>();
            foreach (Paths64 paths2 in paths)
            {
                plines.AddRange(Paths64ToPolylines(paths2, pln, tolerance, closed));
            }
            return plines;
        }

        public static List<PathsD> ListPaths2DToListPathsD(List<Paths64> lst_paths64, double tolerance)
        {
            List<PathsD> lst_pathsD = new List<PathsD>();
            foreach (Paths64 paths64 in lst_paths64)
            {
                PathsD pathsD = new PathsD();
                foreach (Path64 path64 in paths64)
                {
                    PathD pathD = new PathD();
                    foreach (Point64 pt64 in path64)
                    {
                        pathD.Add(new PointD(pt64.X * tolerance, pt64.Y * tolerance));
                    }
                    pathsD.Add(pathD);
                }
                lst_pathsD.Add(pathsD);
            }
            return lst_pathsD;
        }

        public static List<Curve> ListPaths2DToCurves(List<Paths64> paths, Plane pln, double tolerance, bool closed)
        {
            List<Curve> curves = new List<Curve>();
            foreach (Paths64 paths2 in paths)
            {
                curves.AddRange(Paths64ToCurves(paths2, pln, tolerance, closed));
            }
            return curves;
        }
        public static List<Polyline> Paths64ToPolylines(Paths64 paths, Plane pln, double tolerance, bool closed)
        {
            List<Polyline> plines = new List<Polyline>();
            foreach (Path64 path in paths)
            {
                plines.Add(Path64ToPolyline(path, pln, tolerance, closed));
            }
            return plines;
        }
        public static List<Curve> Paths64ToCurves(Paths64 paths, Plane pln, double tolerance, bool closed = true)
        {
            List<Curve> plines = new List<Curve>();
            foreach (Path64 path in paths)
            {
                Curve curve = Path64ToCurve(path, pln, tolerance, closed);
                // Create new Curve without extreme points duplicated for example.
                // Only if Curve possible => 20-09-24
                if (curve != null)
                {
                    plines.Add(curve);
                }
            }
            return plines;
        }
        public static Polyline Path64ToPolyline(Path64 path, Plane pln, double tolerance, bool closed)
        {
            List<Point3d> lst_pt = new List<Point3d>();
            foreach (Point64 pt in path)
            {
                lst_pt.Add(pln.PointAt(pt.X * tolerance, pt.Y * tolerance));
            }
            // 2.1.3 - remove extreme point duplicated
            lst_pt = Point3dTools.SuppressConsecutiveDuplicatePoints(lst_pt, tolerance / 2.0);

            // This checks path.Count, not lst_pt.Count, so an empty path skips the closing step
            // and produces an empty Polyline.
            if (closed && path.Count > 0)
            {
                // The first point is appended only when the path is not already closed within half
                // a tolerance. That way a closed output ends on its start point exactly once.
                if (lst_pt[0].DistanceTo(lst_pt[lst_pt.Count - 1]) > tolerance / 2.0)
                {
                    lst_pt.Add(lst_pt[0]);
                }
            }
            return new Polyline(lst_pt);
        }
        public static List<Curve> ListPath64ToListCurve(List<Path64> paths, Plane pln, double tolerance, bool closed)
        {
            List<Curve> plines = new List<Curve>();
            foreach (Path64 path in paths)
            {
                // Null curves from degenerate paths are added to the list as they are, unlike
                // Paths64ToCurves.
                plines.Add(Path64ToCurve(path, pln, tolerance, closed));
            }
            return plines;
        }
        public static Curve Path64ToCurve(Path64 path, Plane pln, double tolerance, bool closed)
        {
            List<Point3d> lst_pt = new List<Point3d>();
            foreach (Point64 pt in path)
            {
                lst_pt.Add(pln.PointAt(pt.X * tolerance, pt.Y * tolerance));
            }
            if (closed && path.Count > 0)
            {
                if (lst_pt[0].DistanceTo(lst_pt[lst_pt.Count - 1]) > tolerance / 2.0)
                {
                    lst_pt.Add(lst_pt[0]);
                }
            }
            PolylineCurve plc = null;
            // A single point cannot make a PolylineCurve, so null is returned. Paths64ToCurves
            // filters that null, but ListPath64ToListCurve adds it to its result list.
            if (lst_pt.Count > 1)
            {
                plc = new PolylineCurve(lst_pt);
            }
            return plc;
        }
        [Obsolete("PolylineToPath64Positive is deprecated, please use PolylineToClosedPath64Positive instead.", false)]
        public static Path64 PolylineToPath64Positive(Polyline pl, Plane pln, double tolerance = 0.01)
        {
            return PolylineToClosedPath64Positive(pl, pln, tolerance);
        }
        public static Path64 PolylineToClosedPath64Positive(Polyline pl, Plane pln, double tolerance = 0.01)
        {
            List<Point64> lst_pt = new List<Point64>();

            // NEW => Simple loop
            lst_pt.Add(Point3dToPoint64(pl[0], pln, tolerance));
            for (int i = 1; i < pl.Count; i++)
            {
                Point64 pt2 = Point3dToPoint64(pl[i], pln, tolerance);
                // Consecutive duplicates produced by rounding are skipped here, but the closing
                // point is kept when it differs from the last one added.
                if (lst_pt[lst_pt.Count - 1] != pt2)
                {
                    lst_pt.Add(pt2);
                }
            }

            Path64 points = null;
            if (lst_pt.Count > 1)
            {
                points = new Path64(lst_pt);
            }
            // Get it positively no matter what
            if (points != null && Clipper.IsPositive(points) == false)
            {
                points = Clipper.ReversePath(points);
            }
            return points;
        }
        public static PathD PolylineToClosedPathDPositive(Polyline pl, Plane pln)
        {
            List<PointD> lst_pt = new List<PointD>();

            // NEW => Simple loop
            lst_pt.Add(Point3dToPointD(pl[0], pln));
            for (int i = 1; i < pl.Count; i++)
            {
                PointD pt2 = Point3dToPointD(pl[i], pln);
                if (lst_pt[lst_pt.Count - 1] != pt2)
                {
                    lst_pt.Add(pt2);
                }
            }

            PathD points = null;
            if (lst_pt.Count > 1)
            {
                points = new PathD(lst_pt);
            }
            // Get it positively no matter what
            if (points != null && Clipper.IsPositive(points) == false)
            {
                points = Clipper.ReversePath(points);
            }
            return points;
        }
        public static Path64 PolylineToClosedPath64Negative(Polyline pl, Plane pln, double tolerance = 0.01)
        {
            // path is null when the polyline collapses to fewer than two points, and Reverse then
            // throws. The Reverse call also depends on Path64 being a List.
            Path64 path = PolylineToClosedPath64Positive(pl, pln, tolerance);
            path.Reverse();
            return path;
        }
        public static PathD PolylineToClosedPathDNegative(Polyline pl, Plane pln)
        {
            PathD path = PolylineToClosedPathDPositive(pl, pln);
            path.Reverse();
            return path;
        }
        public static Path64 PolylineToPath64KeepOrientation(Polyline pl, Plane pln, double tolerance = 0.01)
        {
            if (pl == null || pl.Count < 2)
            {
                return null;
            }
            List<Point64> lst_pt = new List<Point64>();

            // NEW => Simple loop
            for (int i = 0; i < pl.Count; i++)
            {
                bool add = true;
                Point64 pt2 = Point3dToPoint64(pl[i], pln, tolerance);
                // Only a repeat of the first point is dropped, which strips the closing vertex of
                // a closed polyline. Consecutive duplicates elsewhere are kept, and orientation is
                // left as in the input.
                if (i > 0 && lst_pt[0] == pt2)
                {
                    add = false;
                }
                if (add)
                {
                    lst_pt.Add(pt2);
                }
            }

            // Paths with fewer than two distinct points become null. List-building callers have to
            // check for this before adding the path.
            Path64 points = null;
            if (lst_pt.Count > 1)
            {
                points = new Path64(lst_pt);
            }
            return points;
        }
        public static Paths64 PolylinesToPaths64(List<Polyline> pls, Plane pln, double tolerance)
        {
            Paths64 paths = new Paths64();
            foreach (Polyline pl in pls)
            {
                if (pl != null && pl.Count > 1)
                {
                    Path64 pts = PolylineToPath64KeepOrientation(pl, pln, tolerance);
                    if (pts != null)
                    {
                        paths.Add(pts);
                    }
                }
            }
            return paths;
        }
        public static Point64 Point3dToPoint64(this Point3d pt, Plane pln, double tolerance)
        {
            pln.ClosestParameter(pt, out double s, out double t);
            // Integer coordinates are plane parameters divided by the tolerance, so the tolerance
            // is the size of one integer unit. With tolerance 0.01, a point at s = 1.234 becomes X
            // = 123 (Point64 rounds the value), and converting back gives 1.23.
            return new Point64(s / tolerance, t / tolerance);
        }
        public static PointD Point3dToPointD(this Point3d pt, Plane pln)
        {
            pln.ClosestParameter(pt, out double s, out double t);
            return new PointD(s, t);
        }
        public static List<Polyline> Boolean(ClipType clipType, List<Polyline> polyA, List<Polyline> polyB, Plane pln, double tolerance, FillRule fillRule)
        {
            Paths64 subject = new Paths64(polyA.Count);
            subject.AddRange(PolylinesToPaths64(polyA, pln, tolerance));
            Paths64 clip = new Paths64(polyB.Count);
            clip.AddRange(PolylinesToPaths64(polyB, pln, tolerance));
            // polyA is passed as the subject and polyB as the clip. This matters for Difference.
            return Paths64ToPolylines(Clipper.BooleanOp(clipType, subject, clip, fillRule), pln, tolerance, closed: true);
        }
        public static List<Polyline> Boolean(ClipType clipType, Polyline polyA, Polyline polyB, Plane pln, double tolerance, FillRule fillRule)
        {
            Paths64 subject = new Paths64(1);
            subject.Add(PolylineToPath64KeepOrientation(polyA, pln, tolerance));
            Paths64 clip = new Paths64(1);
            clip.Add(PolylineToPath64KeepOrientation(polyB, pln, tolerance));
            return Paths64ToPolylines(Clipper.BooleanOp(clipType, subject, clip, fillRule), pln, tolerance, closed: true);
        }
        public static (List<Curve> closedCurves, List<Curve> openCurves) BooleanClosedOpen(ClipType clip, List<Polyline> subjectsClosedAndOpened, List<Polyline> clipsClosed, Plane pln, double toleranceClipper, FillRule fillRule)
        {
            Clipper64 clipper = new Clipper64();
            foreach (Polyline subj in subjectsClosedAndOpened)
            {
                Path64 pts = PolylineToPath64KeepOrientation(subj, pln, toleranceClipper);
                // Closed and open subjects are separated so open polylines come back as clipped
                // segments instead of filled areas.
                if (subj.IsClosed)
                {
                    clipper.AddSubject(pts);
                }
                else
                {
                    clipper.AddOpenSubject(pts);
                }
            }
            clipper.AddClip(PolylinesToPaths64(clipsClosed, pln, toleranceClipper));
            Paths64 closedSolution = new Paths64();
            Paths64 openSolution = new Paths64();
            // The requested clip type and fill rule are applied to both closed and open subjects.
            clipper.Execute(clip, fillRule, closedSolution, openSolution);
            List<Curve> closedCurves = Paths64ToCurves(closedSolution, pln, toleranceClipper, true);
            List<Curve> openCurves = Paths64ToCurves(openSolution, pln, toleranceClipper, closed: false);
            return (closedCurves, openCurves);
        }
        public static (List<Polyline> closed, List<Polyline> opened) BooleanTrimPolylinesToPolylines(ClipType clip, List<Polyline> subjectsOpened, List<Polyline> clipsClosed, Plane pln, double toleranceClipper, FillRule fillRule)
        {
            Clipper64 clipper = new Clipper64();
            foreach (Polyline subj in subjectsOpened)
            {
                if (subj != null)
                {
                    Path64 pts = PolylineToPath64KeepOrientation(subj, pln, toleranceClipper);
                    if (pts == null || pts.Count <= 1)
                    {
                        continue;
                    }
                    // A closed polyline is reclosed explicitly as an open path, so its clipped
                    // output keeps its last edge back to the start.
                    if (subj.IsClosed && pts.Count > 0 && pts[0] != pts[pts.Count - 1])
                    {
                        pts.Add(pts[0]);
                    }
                    clipper.AddOpenSubject(pts);
                }
            }
            clipper.AddClip(PolylinesToPaths64(clipsClosed, pln, toleranceClipper));
            Paths64 closedSolution = new Paths64();
            Paths64 openSolution = new Paths64();
            // The subjects are all added as open paths, so closedSolution comes only from the clip
            // set.
            clipper.Execute(clip, fillRule, closedSolution, openSolution);
            List<Polyline> closedCurves = Paths64ToPolylines(closedSolution, pln, toleranceClipper, true);
            List<Polyline> openCurves = Paths64ToPolylines(openSolution, pln, toleranceClipper, closed: false);
            return (closed: closedCurves, opened: openCurves);
        }

        private static void GetPaths64FromPolyPath(PolyPath64 pp, ref List<Paths64> lst_paths)
        {
            // Each non-hole node starts one region made of its outline followed by its direct
            // children as holes. The recursion then picks up the islands nested inside those holes
            // as separate regions.
            if (!pp.IsHole && pp.Polygon != null && pp.Polygon.Count > 0)
            {
                Paths64 paths = new Paths64();
                Path64 outer = pp.Polygon;
                // Outlines are forced positive and holes negative, so every region can be offset
                // or filled under Positive or NonZero rules without depending on the input
                // orientation. The Reverse calls change the polygon stored in the tree.
                if (!Clipper.IsPositive(outer))
                {
                    outer.Reverse();
                }
                paths.Add(outer);
                foreach (PolyPath64 child in pp)
                {
                    if (child.Polygon != null)
                    {
                        Path64 hole = child.Polygon;
                        if (Clipper.IsPositive(hole))
                        {
                            hole.Reverse();
                        }
                        paths.Add(hole);
                    }
                }

                lst_paths.Add(paths);
            }
            foreach (PolyPath64 child in pp)
            {
                GetPaths64FromPolyPath(child, ref lst_paths);
            }
        }
        /// <summary>
        /// Extract Paths container from polytree
        /// that each Paths contain freeform and holes relying on it
        /// </summary>
        public static List<Paths64> GetPaths64FromPolyTreeStructure(PolyTree64 polytree)
        {
            List<Paths64> lst_paths = new List<Paths64>();
            // The root of a PolyTree64 has no polygon, so the first level handled here is its
            // children.
            GetPaths64FromPolyPath(polytree, ref lst_paths);
            return lst_paths;
        }
        private static void ShowPolyPathStructure(PolyPathD pp, int level, ref StringBuilder sb)
        {
            string sLevel = new string(' ', level * 2);
            string sIsHole = (pp.IsHole ? "Hole " : "Outer ");
            string sPolygon = " polygon ";
            if (pp.Polygon != null)
            {
                sPolygon = " polygon with " + pp.Polygon.Count.ToString() + " points";
            }
            if (pp.Count == 0)
            {
                sb.AppendLine(sLevel + sIsHole + sPolygon);
            }
            else
            {
                sb.AppendLine(sLevel + sIsHole + $"({pp.Count}) " + sPolygon);
                foreach (PolyPathD child in pp)
                {
                    ShowPolyPathStructure(child, level + 1, ref sb);
                }
            }
        }
        private static void ShowPolyPathStructure(PolyPath64 pp, int level, ref StringBuilder sb)
        {
            string sLevel = new string(' ', level * 2);
            string sIsHole = (pp.IsHole ? "Hole " : "Outer ");
            string sPolygon = " polygon ";
            if (pp.Polygon != null)
            {
                sPolygon = " polygon with " + pp.Polygon.Count.ToString() + " points";
            }
            if (pp.Count == 0)
            {
                sb.AppendLine(sLevel + sIsHole + sPolygon);
            }
            else
            {
                sb.AppendLine(sLevel + sIsHole + $"({pp.Count}) " + sPolygon);
                foreach (PolyPath64 child in pp)
                {
                    ShowPolyPathStructure(child, level + 1, ref sb);
                }
            }
        }
        public static string ShowPolyTreeStructure(PolyTreeD polytree)
        {
            StringBuilder sb = new StringBuilder();
            if (polytree.Polygon != null)
            {
                sb.AppendLine("Polytree Root, polygon with " + polytree.Polygon.Count.ToString() + " points");
            }
            else
            {
                sb.AppendLine("Polytree Root, polygon with no polygon");
            }
            foreach (PolyPathD pp in polytree)
            {
                ShowPolyPathStructure(pp, 1, ref sb);
            }
            return sb.ToString();
        }
        public static string ShowPolyTreeStructure(PolyTree64 polytree)
        {
            StringBuilder sb = new StringBuilder();
            if (polytree.Polygon != null)
            {
                sb.AppendLine("Polytree Root, polygon with " + polytree.Polygon.Count.ToString() + " points");
            }
            else
            {
                sb.AppendLine("Polytree Root, polygon with no polygon");
            }
            foreach (PolyPath64 pp in polytree)
            {
                ShowPolyPathStructure(pp, 1, ref sb);
            }
            return sb.ToString();
        }
        public static List<Polyline> TestInflate(double inflateValue)
        {
            Paths64 paths = new Paths64();
            // Inner circle reversed to form a ring, so a negative inflateValue shows outline and
            // hole moving in opposite directions.
            paths.Add(Clipper.Ellipse(new Point64(0.0, 0.0), 700.0, 700.0));
            Path64 inside = Clipper.Ellipse(new Point64(0.0, 0.0), 400.0, 400.0);
            inside.Reverse();
            paths.Add(inside);
            Paths64 solution = Clipper.InflatePaths(paths, inflateValue, JoinType.Round, EndType.Polygon);
            return Paths64ToPolylines(solution, Plane.WorldXY, 1.0, true);
        }
        public static List<Curve> GetTestPolyTreeUnion(bool fourRectangles, out string text)
        {
            PathsD paths = new PathsD();
            if (fourRectangles)
            {
                paths.Add(Clipper.MakePath(new[] { 10.0, 10, 40, 10, 40, 40, 10, 40 }));
                paths.Add(Clipper.MakePath(new[] { 60.0, 10, 90, 10, 90, 40, 60, 40 }));
                paths.Add(Clipper.MakePath(new[] { 10.0, 60, 40, 60, 40, 90, 10, 90 }));
                paths.Add(Clipper.MakePath(new[] { 60.0, 60, 90, 60, 90, 90, 60, 90 }));
            }
            else
            {
                paths.Add(Clipper.MakePath(new[] { 0.0, 0, 100, 0, 100, 100, 0, 100 }));
                paths.Add(Clipper.MakePath(new[] { 10.0, 10, 10, 30, 25, 30, 25, 10 }));
                paths.Add(Clipper.MakePath(new[] { 40.0, 10, 40, 30, 55, 30, 55, 10 }));
                paths.Add(Clipper.MakePath(new[] { 70.0, 10, 70, 30, 85, 30, 85, 10 }));
                paths.Add(Clipper.MakePath(new[] { 10.0, 40, 10, 90, 90, 90, 90, 40 }));
                paths.Add(Clipper.MakePath(new[] { 20.0, 45, 80, 45, 80, 75, 20, 75 }));
                paths.Add(Clipper.MakePath(new[] { 20.0, 80, 80, 80, 80, 85, 20, 85 }));
                paths.Add(Clipper.MakePath(new[] { 30.0, 50, 30, 70, 45, 70, 45, 50 }));
                paths.Add(Clipper.MakePath(new[] { 55.0, 50, 55, 70, 70, 70, 70, 50 }));
            }
            PolyTreeD polytree = new PolyTreeD();
            ClipperD cpp = new ClipperD();
            cpp.AddSubject(paths);
            cpp.Execute(ClipType.Union, FillRule.NonZero, polytree);
            text = ShowPolyTreeStructure(polytree);
            return GetCurvesFromPolyTreeIncreaseheightTime(polytree);
        }
        public static List<Curve> GetCurvesFromPolyTreeIncreaseheightTime(PolyTreeD polytree)
        {
            List<Curve> curves = new List<Curve>();
            GetCurvesRecursive(polytree, ref curves);
            return curves;
        }
        public static void GetCurvesRecursive(PolyPathD polypath, ref List<Curve> curves)
        {
            if (polypath.Polygon != null)
            {
                // The nesting level becomes the Z height, which stacks the tree visually.
                curves.Add(GetCurve(polypath.Polygon, polypath.Level));
            }
            foreach (PolyPathD item in polypath)
            {
                GetCurvesRecursive(item, ref curves);
            }
        }
        public static Curve GetCurve(PathD pathD, int level)
        {
            return new PolylineCurve(GetPoint3d(pathD, level));
        }
        public static List<Point3d> GetPoint3d(PathD pathD, int level)
        {
            List<Point3d> lstPt3d = new List<Point3d>();
            foreach (PointD pointD in pathD)
            {
                lstPt3d.Add(GetPoint3dFromPointD(pointD, level));
            }
            if (lstPt3d.Count > 0)
            {
                // The first point is appended because PathD polygons from the tree are implicitly
                // closed.
                lstPt3d.Add(lstPt3d[0]);
            }
            return lstPt3d;
        }
        public static Point3d GetPoint3dFromPointD(PointD pointD, int level)
        {
            return new Point3d(pointD.x, pointD.y, level);
        }

        public static bool IsPointInside(PointD pt, PolyTreeD tree, double epsilon = 0.001)
        {
            if (tree is null || tree.Count == 0) return false;

            // Find the deepest node that contains the point
            var node = FindDeepestContainingNode(tree, pt);

            // The root itself is not an "outer" contour
            if (node == tree || node is null) return false;

            // Inside the region only if the deepest containing node is an outer (not a hole)
            return !node.IsHole;
        }

        /// <summary>
        /// Recursively search for the deepest child node whose polygon contains pt.
        /// </summary>
        private static PolyPathD FindDeepestContainingNode(PolyPathD node, PointD pt)
        {
            for (int i = 0; i < node.Count; i++)
            {
                var child = node[i];
                if (child.Polygon is null || child.Polygon.Count < 3) continue;

                var loc = Clipper.PointInPolygon(pt, child.Polygon);
                // The first child containing the point is followed. Sibling contours in a valid
                // tree do not overlap, so only one can contain it.
                if (loc == PointInPolygonResult.IsInside || loc == PointInPolygonResult.IsOn)
                {
                    // Descend deeper
                    return FindDeepestContainingNode(child, pt);
                }
            }

            // If no child contains the point, this node is the deepest one
            return node;
        }

        public static List<Curve> ToRhinoCurves(PolyTreeD tree)
        {
            List<Curve> curves = new List<Curve>();
            if (tree is null || tree.Count == 0) return curves;

            // Recursively traverse every polygon in the tree
            for (int i = 0; i < tree.Count; i++)
            {
                ExtractCurvesRecursive(tree[i], curves);
            }
            return curves;
        }

        public static List<Brep> ToPlanarBreps(PolyTreeD tree, double tolerance = 1e-3)
        {
            // Outlines and holes are passed together, so CreatePlanarBreps is left to pair them by
            // containment.
            var breps = Brep.CreatePlanarBreps(ToRhinoCurves(tree), tolerance);
            if (breps == null) return new List<Brep>();
            return new List<Brep>(breps);
        }
        /// <summary>
        /// Recursively walk the PolyPathD tree structure to collect polygon contours as Rhino Curves.
        /// </summary>
        private static void ExtractCurvesRecursive(PolyPathD node, List<Curve> curves)
        {
            // Validate node and polygon
            if (node.Polygon != null && node.Polygon.Count >= 3)
            {
                // Convert PointD to Point3d
                var pts = new List<Point3d>(node.Polygon.Count + 1);
                foreach (var p in node.Polygon)
                {
                    // Coordinates are written directly in WorldXY, with no plane or tolerance
                    // scaling. This assumes the tree is already in model units.
                    pts.Add(new Point3d(p.x, p.y, 0));
                }

                // Close the polyline explicitly
                pts.Add(pts[0]);

                var plc = new PolylineCurve(pts);
                curves.Add(plc);
            }

            // Traverse all child nodes regardless of level
            for (int i = 0; i < node.Count; i++)
            {
                ExtractCurvesRecursive(node[i], curves);
            }
        }

    }
}
