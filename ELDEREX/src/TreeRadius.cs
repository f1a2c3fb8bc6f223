/*
 * Computes branch radii for networks of curves, then samples them or joins branches with ribs.
 * Radii follow a power rule: a point's radius to the power p equals the sum of the powers of the
 * radii it splits into, spread from a root either outward or from the tips inward.
 * RadiusesStartEnd and RadiusesAtRegularDistance turn end radii into radii at evenly spaced
 * points, and RibsBetweenBranches joins each pair of curves meeting at a point. Point lists,
 * radius lists and trees are parallel and linked by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;
using Grasshopper;
using Grasshopper.Kernel.Data;
using MathNet.Numerics.LinearAlgebra.Complex;
using Rhino.Geometry;
using Rhino.Render;

namespace ELDEREX
{
    public static class TreeRadius
    {
        /// <summary>
        /// Returns the sample points of all curves in order, with one radius and one alpha per
        /// point; radiusesStart, radiusesEnd and alphas are indexed by curve and need at least
        /// curves.Count entries.
        /// </summary>
        public static Tuple<List<Point3d>, List<double>, List<double>> RadiusesStartEnd(List<Curve> curves, List<double> radiusesStart, List<double> radiusesEnd, List<double> alphas, double distance, double power, bool Sf)
        {
            // A zero or negative spacing would break the segment count below, so it is raised to
            // 0.00001.
            if (distance < 0.00001)
            {
                distance = 0.00001;
            }

            List<Point3d> pts = new List<Point3d>();
            List<double> lstPwradiuses = new List<double>();
            List<double> lstPwAlphas = new List<double>();

            for (int i = 0; i < curves.Count; i++)
            {
                Curve c = curves[i];

                double cLenght = c.GetLength();

                // The segment count is length over spacing, truncated and held between 2 and
                // 100000; DivideByCount with ends included yields one more point. Example: length
                // 10 and distance 3 give 3 segments, 4 points and u = 0, 1/3, 2/3, 1.
                int localNumPoints = Math.Min(100000, Math.Max((int)(cLenght / distance), 2));

                c.DivideByCount(localNumPoints, true, out Point3d[] localPts);

                pts.AddRange(localPts);

                double localRStart = radiusesStart[i];
                double localREnd = radiusesEnd[i];

                for (int j = 0; j < localPts.Length; j++)
                {
                    // u runs from 0 at the curve start to 1 at its end; there are at least 3
                    // points, so the denominator is never zero.
                    double u = (double)j / (localPts.Length - 1);

                    double r = localRStart + (localREnd - localRStart) * MathTools.SFunction(u, power);
                    if (Sf)
                    {
                        r = localRStart + (localREnd - localRStart) * MathTools.SFunction(u, power);
                    }
                    else
                    {
                        // Example: start 2, end 1, power 2 and u 0.5 give 2 + (1 - 2) * 0.25 =
                        // 1.75.
                        r = localRStart + (localREnd - localRStart) * Math.Pow(u, power);
                    }

                    lstPwradiuses.Add(r);
                    lstPwAlphas.Add(alphas[i]);
                }
            }

            return new Tuple<List<Point3d>, List<double>, List<double>>(pts, lstPwradiuses, lstPwAlphas);
        }


        /// <summary>
        /// For every point (a branch of PCs listing the curves that meet there, with P[i] its
        /// position) and every pair of those curves, adds nRibs rib curves that join a point on
        /// each curve near the shared point. CPs gives each curve's two point indices into R, start
        /// then end. Returns the ribs together with parallel lists of the radius at each rib end
        /// and the fraction dc used for each rib.
        /// </summary>
        public static Tuple<List<Curve>, List<double>, List<double>, List<double>> RibsBetweenBranches(List<Curve> C, List<Point3d> P, Grasshopper.DataTree<int> CPs, Grasshopper.DataTree<int> PCs, List<double> R, double factor, double radiusFactor, double power, bool Sf, double bulge, int nRibs, double tolerance)
        {
            List<Curve> ribs = new List<Curve>();
            List<double> r0s = new List<double>();
            List<double> r1s = new List<double>();
            List<double> nbRibs = new List<double>();

            // With nRibs 0, dV is infinite, and the nRibs > 0 guard below skips the rib loop.
            double dV = 1.0 / nRibs;

            for (int i = 0; i < PCs.BranchCount; i++)
            {
                Point3d P0 = P[i];
                List<int> cs = PCs.Branch(i);
                if (cs.Count >= 2)
                {
                    for (int j = 0; j < cs.Count - 1; j++)
                    {
                        for (int k = j + 1; k < cs.Count; k++)
                        {
                            // dc takes the values dV, 2dV, ..., 1, and the dV/2 slack keeps the
                            // last step despite rounding. Example: nRibs 4 gives 0.25, 0.5, 0.75
                            // and 1.0, then stops at 1.25.
                            for (double dc = dV; nRibs > 0 && dc <= 1.0 + dV / 2; dc += dV)
                            {
                                nbRibs.Add(dc);
                                Curve C0 = C[cs[j]];
                                bool reverseC0 = false;
                                // A curve that ends at the shared point is treated as reversed, so
                                // r0 is the radius at the end at P0 and r0p the radius at the far
                                // end.
                                if (C0.PointAtEnd.DistanceTo(P0) < tolerance)
                                {
                                    reverseC0 = true;
                                }
                                // h0 is an arc distance from the shared point: a fraction dc of
                                // factor times half the curve length, capped at radiusFactor times
                                // the near-end radius.
                                double h0 = dc * factor * C0.GetLength() / 2;
                                double r0 = R[CPs.Branch(cs[j])[0]];
                                double r0p = R[CPs.Branch(cs[j])[1]];
                                if (reverseC0)
                                {
                                    r0 = R[CPs.Branch(cs[j])[1]];
                                    r0p = R[CPs.Branch(cs[j])[0]];
                                }
                                if (h0 > radiusFactor * r0)
                                {
                                    h0 = radiusFactor * r0;
                                }

                                Curve C1 = C[cs[k]];
                                bool reverseC1 = false;
                                if (C1.PointAtEnd.DistanceTo(P0) < tolerance)
                                {
                                    reverseC1 = true;
                                }

                                double h1 = 0;

                                double h1p = dc * factor * C1.GetLength() / 2;
                                double r1 = R[CPs.Branch(cs[k])[0]];
                                double r1p = R[CPs.Branch(cs[k])[1]];
                                if (reverseC1)
                                {
                                    r1 = R[CPs.Branch(cs[k])[1]];
                                    r1p = R[CPs.Branch(cs[k])[0]];
                                }
                                if (h1p > radiusFactor * r1p)
                                {
                                    h1p = radiusFactor * r1p;
                                }

                                // Both distances become the smaller of the two, so the rib's two
                                // ends sit at the same arc distance from the shared point.
                                h0 = Math.Min(h1p, h0);
                                h1p = Math.Min(h1p, h0);

                                // u is the fraction of curve length measured from the shared end,
                                // used to interpolate each rib end's radius between the near and
                                // far radii.
                                double u1 = h1p / C1.GetLength();
                                double u0 = h0 / C0.GetLength();

                                double ri0 = r0;
                                double ri1 = r1;

                                if (Sf)
                                {
                                    ri0 = r0 + (r0p - r0) * MathTools.SFunction(u0, power);
                                    ri1 = r1 + (r1p - r1) * MathTools.SFunction(u1, power);
                                }
                                else
                                {
                                    ri0 = r0 + (r0p - r0) * Math.Pow(u0, power);
                                    ri1 = r1 + (r1p - r1) * Math.Pow(u1, power);
                                }

                                r0s.Add(ri0);
                                r1s.Add(ri1);

                                // LengthParameter measures from the curve start, so on a reversed
                                // curve the distance is mirrored: a length of 10 and an h0 of 2
                                // become 8.
                                if (reverseC0)
                                {
                                    h0 = C0.GetLength() - h0;
                                }
                                double param0 = 0;
                                C0.LengthParameter(h0, out param0);
                                if (reverseC1)
                                {
                                    h1p = C1.GetLength() - h1p;
                                }
                                // From here on, h1 holds the curve parameter found for C1 rather
                                // than a distance.
                                C1.LengthParameter(h1p, out h1);

                                // Tangents on reversed curves are flipped, so both point away from
                                // the shared point.
                                Vector3d t0 = C0.TangentAt(param0);
                                if (reverseC0)
                                {
                                    t0.Reverse();
                                }
                                Vector3d t1 = C1.TangentAt(h1);
                                if (reverseC1)
                                {
                                    t1.Reverse();
                                }
                                int hg = 1;

                                ribs.Add(CurveTools.Blend2Points(C0.PointAt(param0), t0, C1.PointAt(h1), t1, bulge, hg, tolerance));
                            }

                        }
                    }
                }
            }
            return new Tuple<List<Curve>, List<double>, List<double>, List<double>>(ribs, r0s, r1s, nbRibs);
        }

        /// <summary>
        /// Samples curves the same way as RadiusesStartEnd, but each curve's start and end radii
        /// are looked up in radiuses through the first and second point indices of its curvePts
        /// branch.
        /// </summary>
        public static Tuple<List<Point3d>, List<double>> RadiusesAtRegularDistance(List<Curve> curves, List<Point3d> pts, Grasshopper.DataTree<int> curvePts, Grasshopper.DataTree<int> ptPts, List<double> radiuses, double distance, double power, bool sFunction)
        {
            if (distance < 0.00001)
            {
                distance = 0.00001;
            }

            List<Point3d> lstPts = new List<Point3d>();
            List<double> lstRadiuses = new List<double>();

            for (int i = 0; i < curves.Count; i++)
            {
                Curve c = curves[i];

                double cLenght = c.GetLength();

                int localNumPoints = Math.Min(100000, Math.Max((int)(cLenght / distance), 2));

                c.DivideByCount(localNumPoints, true, out Point3d[] localPts);

                lstPts.AddRange(localPts);

                double localRStart = radiuses[curvePts.Branch(i)[0]];
                double localREnd = radiuses[curvePts.Branch(i)[1]];

                for (int j = 0; j < localPts.Length; j++)
                {
                    double u = (double)j / (localPts.Length - 1);

                    double r = localRStart;

                    if (sFunction)
                    {
                        r = localRStart + (localREnd - localRStart) * MathTools.SFunction(u, power);
                    }
                    else
                    {
                        r = localRStart + (localREnd - localRStart) * Math.Pow(u, power);
                    }

                    lstRadiuses.Add(r);
                }
            }
            return new Tuple<List<Point3d>, List<double>>(lstPts, lstRadiuses);
        }

        /// <summary>
        /// Replaces each non-null curve with the straight line between its ends and builds the
        /// point topology. Then it gives every point a radius, group by group, with each group's
        /// root being its point nearest arg_root. Returns the points, the three topology trees and
        /// the radii, indexed like the points.
        /// </summary>
        public static Tuple<List<Point3d>, DataTree<int>, DataTree<int>, DataTree<int>, double[]> CalculateRadiusOfBranch(List<Curve> arg_lst_curves, Point3d arg_root, double power, double arg_tolerance, bool arg_goingUp)
        {
            double max_radius = 1;
            arg_tolerance = Math.Max(0.00000001, arg_tolerance);
            List<Line> lst_l_crv = new List<Line>();

            foreach (Curve crv in arg_lst_curves)
            {
                if (crv != null)
                {
                    lst_l_crv.Add(new Line(crv.PointAtStart, crv.PointAtEnd));
                }
            }

            CurveTools.LineTopology(lst_l_crv, arg_tolerance, out List<Point3d> pts_out, out DataTree<int> curvePoints, out DataTree<int> pointCurves, out DataTree<int> curvePoint);

            // Groups are numbered from 0, so the largest index plus one is the group count.
            int[] groupIndices = CurveTools.GroupIndexForEachPointInANetwork(pointCurves);

            int nGroups = groupIndices.Max() + 1;

            // Every radius starts at 0, which both radius passes read as not yet set.
            double[] lst_new_radiuses = new double[pts_out.Count];

            for (int i = 0; i < nGroups; i++)
            {
                double d_min = double.MaxValue;
                int r_i = 0;
                for (int j = 0; j < pts_out.Count; j++)
                {
                    if (groupIndices[j] == i)
                    {
                        double currentDistance = arg_root.DistanceTo(pts_out[j]);
                        if (currentDistance < d_min)
                        {
                            d_min = currentDistance;
                            r_i = j;
                        }
                    }
                }

                if (arg_goingUp)
                {
                    // Going up: the root gets 1, and radii spread outward, splitting at each point
                    // among its unset neighbours.
                    lst_new_radiuses[r_i] = max_radius;
                    SetRadiusGoingUp(pts_out, pointCurves, r_i, power, ref lst_new_radiuses);
                }
                else
                {
                    for (int j = 0; j < pts_out.Count; j++)
                    {
                        if (j == r_i)
                        {
                            continue;
                        }
                        // Going down: each point of this group with a single entry in its
                        // pointCurves branch, other than the root, is a tip and gets radius 1.
                        if (groupIndices[j] == i && pointCurves.Branch(j).Count == 1)
                        {
                            lst_new_radiuses[j] = 1;
                        }
                    }

                    // r starts at int.MaxValue, so the first sweep always counts as a decrease.
                    int r = int.MaxValue;
                    int count = 0;
                    int previous;
                    do
                    {
                        previous = r;
                        r = SetRadiusGoingDown(pts_out, pointCurves, power, ref lst_new_radiuses);
                        count++;
                    }
                    // The other groups' points stay pending, so the sweeps stop once one settles no
                    // further point of this group.
                    while (r > 0 && r < previous && count < 10000);

                    // If every radius in the group is still 0, this maximum stays 0 and the
                    // division below yields NaN.
                    double maxRadiusGroup = 0;
                    for (int j = 0; j < pts_out.Count; j++)
                    {
                        if (groupIndices[j] == i)
                            maxRadiusGroup = Math.Max(lst_new_radiuses[j], maxRadiusGroup);
                    }
                    // Scales so the largest radius of this group becomes 1; only this group's
                    // points are scaled.
                    for (int j = 0; j < pts_out.Count; j++)
                    {
                        if (groupIndices[j] == i)
                            lst_new_radiuses[j] = lst_new_radiuses[j] / maxRadiusGroup;
                    }
                }
            }

            lst_new_radiuses = SingletonLicence.Instance.ApplyLicenceToArrayDouble(lst_new_radiuses, 1);

            return new Tuple<List<Point3d>, DataTree<int>, DataTree<int>, DataTree<int>, double[]>(pts_out, curvePoints, pointCurves, curvePoint, lst_new_radiuses

);
        }

        /// <summary>
        /// Recursively gives each unset neighbour of pointIndex (radius exactly 0) an equal share,
        /// r0 = (r^p / n)^(1/p) for n unset neighbours. Example: radius 1, power 2 and two unset
        /// neighbours give sqrt(0.5) ≈ 0.707 each. All neighbours are set before any recursion, so
        /// siblings and the parent are not revisited, and the depth follows the longest path from
        /// the root.
        /// </summary>
        public static void SetRadiusGoingUp(List<Point3d> points, DataTree<int> pointPoint, int pointIndex, double power, ref double[] tab_radiuses)
        {
            List<int> toDo = new List<int>();
            foreach (int i in pointPoint.Branch(pointIndex))
            {
                if (tab_radiuses[i] == 0.0)
                {
                    toDo.Add(i);
                }
            }

            double r0 = Math.Pow(Math.Pow(tab_radiuses[pointIndex], power) / toDo.Count, 1.0 / power);

            foreach (int i in toDo)
            {
                tab_radiuses[i] = r0;
            }

            foreach (int i in toDo)
            {
                SetRadiusGoingUp(points, pointPoint, i, power, ref tab_radiuses);
            }
        }

        /// <summary>
        /// Runs one sweep over every point with radius &lt;= 0. After each neighbour is read, the
        /// point takes (sum of set neighbours' radius^p)^(1/p) if the set neighbours read so far
        /// number one less than its neighbour count, or if it has a single neighbour; otherwise
        /// count rises by one. Example: three neighbours, two set to 1, power 2 give sqrt(2) ≈
        /// 1.414. The count falls as points settle, but it is not a count of points.
        /// </summary>
        public static int SetRadiusGoingDown(List<Point3d> points, DataTree<int> pointPoints, double power, ref double[] tab_radiuses)
        {
            int count = 0;
            for (int i = 0; i < points.Count; i++)
            {
                if (tab_radiuses[i] <= 0.0)
                {
                    int nPts = pointPoints.Branch(i).Count;
                    int calculatedRadiuses = 0;
                    double radiusLevel = 0;
                    foreach (int o in pointPoints.Branch(i))
                    {
                        if (tab_radiuses[o] > 0)
                        {
                            calculatedRadiuses++;
                            radiusLevel += Math.Pow(tab_radiuses[o], power);
                        }
                        if (calculatedRadiuses == nPts - 1 || nPts == 1)
                        {
                            tab_radiuses[i] = Math.Pow(radiusLevel, 1.0 / power);
                        }
                        else
                        {
                            count += 1;
                        }
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Finds the point nearest rootPoint and grows a vein tree from it breadth-first along the
        /// lines of linePoint, where each branch holds a line's two point indices. It then computes
        /// radii from the tips upward and fills pointsNew, lst_radiuses and lst_polylines.
        /// </summary>
        public static void Radius(Point3d rootPoint, double power, List<Point3d> points, DataTree<int> linePoint, DataTree<int> pointPoint, ref List<double> lst_radiuses, ref List<Point3d> pointsNew, ref List<Polyline> lst_polylines)
        {
            // Get Start Point
            double minDist = 10000000;
            int id = 0;
            for (int i = 0; i < points.Count; i++)
            {
                double dist = rootPoint.DistanceTo(points[i]);
                if (dist < minDist)
                {
                    minDist = dist;
                    id = i;
                }
            }

            List<int> start = new List<int>();
            List<int> end = new List<int>();

            for (int i = 0; i < linePoint.BranchCount; i++)
            {
                start.Add(linePoint.Branches[i][0]);
                end.Add(linePoint.Branches[i][1]);
            }

            // Create Veins
            Leaf leaf = new Leaf(points[id]);
            List<int> queue = new List<int>();
            queue.Add(id);
            // queueVein runs parallel to queue and holds the vein created for each queued point.
            List<Vein> queueVein = new List<Vein>();
            queueVein.Add(leaf.root);

            int count = 1;

            // Every matched line is removed, so the loop ends once all lines reachable from the
            // root are used; it also stops once the queue empties, leaving lines that are never
            // reached.
            while (start.Count > 0 && queue.Count > 0 && count < 200000)
            {
                count += 1;

                id = queue[0];
                queue.RemoveAt(0);
                Vein parentVein = queueVein[0];
                queueVein.RemoveAt(0);

                // Lines are scanned backward so that RemoveAt on a matched line does not shift the
                // indices still to be visited.
                for (int i = start.Count - 1; i >= 0; i--)
                {
                    if (start[i] == id || end[i] == id)
                    {
                        int childID;
                        if (start[i] == id)
                        {
                            childID = end[i];
                        }
                        else
                        {
                            childID = start[i];
                        }

                        Vein childVein = new Vein(points[childID], parentVein, new Vector3d(0, 0, 1));
                        leaf.AddVein(childVein);

                        // Only points with more than one neighbour are queued; tips become end
                        // veins and are not expanded.
                        if (pointPoint.Branches[childID].Count > 1)
                        {
                            queue.Add(childID);
                            queueVein.Add(childVein);
                        }
                        start.RemoveAt(i);
                        end.RemoveAt(i);
                    }
                }
            }
            // Calculate Radius
            RadiusOfVeins(leaf, 1, power, ref pointsNew, ref lst_polylines, ref lst_radiuses);
            lst_radiuses = SingletonLicence.Instance.ApplyLicenceToListDouble(lst_radiuses, 1);
        }

        /// <summary>
        /// Walks the vein tree from the root without recursion. It descends into a child whose
        /// radius is still negative and sets tips to radiusMin; once all children are set, a vein
        /// gets (sum of child radius^p)^(1/p) and the walk moves to its parent. A polyline is
        /// closed when the walk turns into an unset child or reaches a parent with more than one
        /// child. The walk stops at the root or after 1000000 steps.
        /// </summary>
        private static void RadiusOfVeins(Leaf leaf, double radiusMin, double power, ref List<Point3d> points, ref List<Polyline> lst_polylines, ref List<double> lst_radiuses)
        {
            List<Point3d> polylinePt = new List<Point3d>();

            Vein v = leaf.veins[0];

            Vein toVisit = null;

            int compt = 0;

            bool radiusOK;
            bool finish = true;

            while (compt < 1000000 & finish)
            {
                compt += 1;

                if (v.isEnd)
                {
                    v.radius = radiusMin;
                    points.Add(v.position);

                    lst_radiuses.Add(v.radius);

                    polylinePt.Add(v.position);

                    v = v.parent;

                    polylinePt.Add(v.position);
                }
                else
                {
                    radiusOK = true;

                    for (int i = 0; i < v.childs.Count(); i++)
                    {
                        // If several children are unset, the last one found is visited next.
                        if (v.childs[i].radius < 0)
                        {
                            radiusOK = false;
                            toVisit = v.childs[i];
                        }
                    }

                    if (radiusOK)
                    {
                        v.radius = 0;

                        for (int i = 0; i < v.childs.Count(); i++)
                        {
                            v.radius += Math.Pow(v.childs[i].radius, power);
                        }

                        // Example: two children of radius 1 and power 2 give sqrt(1 + 1) ≈ 1.414.
                        v.radius = Math.Pow(v.radius, 1.0 / power);

                        points.Add(v.position);

                        lst_radiuses.Add(v.radius);

                        if (v.parent != null)
                        {
                            polylinePt.Add(v.position);

                            // A vein that has a parent is added to points and lst_radiuses a
                            // second time here, so those lists can hold repeats.
                            points.Add(v.position);
                            lst_radiuses.Add(v.radius);

                            v = v.parent;

                            if (v.childs.Count() > 1)
                            {
                                lst_polylines.Add(new Polyline(polylinePt));
                                polylinePt.Clear();
                            }
                        }
                        else
                        {
                            finish = false;
                        }
                    }
                    else
                    {
                        v = toVisit;

                        lst_polylines.Add(new Polyline(polylinePt));
                        polylinePt.Clear();
                    }
                }
            }
        }
    }
}
