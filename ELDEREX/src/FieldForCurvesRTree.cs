using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using Rhino.Commands;
using Rhino.Collections;


namespace ELDEREX
{
    /// <summary>
    /// A naive system that create curves thats are not overlapping one another
    /// this is not really optimised and take up more time than an Octree for example, but
    /// this structure take up less ram memory space.
    /// </summary>
    public class FieldForCurvesRTree
    {
        /// <summary>
        /// collection of polyline used
        /// </summary>
        public List<Polyline> lst_polylines;

        /// <summary>
        /// Each entry is the source curve trimmed to the span of the matching polyline, kept at the
        /// same index as lst_polylines.
        /// </summary>
        public List<Curve> lst_curves_splitted;

        private readonly List<Int32> tempIDList;

        /// <summary>
        /// Constructor that will create polylines
        /// </summary>
        /// <param name="arg_curves"> set of curves used to create the polyline field</param>
        /// <param name="distance"> distance used between the curves </param>
        /// <param name="limitOfLength"> limit of the length of a polyline; below this limit the polyline will not be created </param>
        /// <param name="overSampling"></param>
        public FieldForCurvesRTree(List<Curve> arg_curves, double distance, double limitOfLength, int overSampling)
        {
            List<Curve> lst_curve = new List<Curve>();
            foreach (Curve i in arg_curves)
            {
                if (i != null)
                {
                    if (i.IsValid)
                    {
                        lst_curve.Add(i);
                    }
                }
            }

            // With no valid curve every field, including tempIDList, stays null.
            if (lst_curve.Count > 0)
            {
                // tempIDList is filled by the method at the end of the file
                tempIDList = new List<Int32>();

                // Each polyline is composed of points divided along the curve.
                // the distance between these points is calculated
                // by the distance divided by the "overSamplingFactor".
                // 500/10 = each 50.0.
                overSampling = Math.Min(100, Math.Max(overSampling, 2));
                // Minimum number of samples a kept piece needs, e.g. length 10 with distance 2 and
                // oversampling 4 gives 10 / 0.5 = 20 points.
                int limitOfLengthForTreeDivision = (int)(limitOfLength / (distance / overSampling));

                RTree tree = new RTree();

                // curve subdivision
                lst_curve[0].DivideByLength(distance / overSampling, true, out Point3d[] allPoint);

                // DivideByLength yields no points on curves shorter than the step, so the two end
                // points stand in for the whole curve.
                if (allPoint is null)
                {
                    allPoint = new Point3d[2];
                    allPoint[0] = lst_curve[0].PointAtStart;
                    allPoint[1] = lst_curve[0].PointAtEnd;
                } 

                foreach (Point3d i in allPoint)
                {
                    // Insert use Bbox.
                    // x,y,z is a small interval in this case.
                    tree.Insert(i, 1);
                }

                lst_polylines = new List<Polyline>();
                lst_curves_splitted = new List<Curve>();

                lst_polylines.Add(new Polyline(allPoint));
                lst_curves_splitted.Add(lst_curve[0]);

                // Generation of all polyline with respect to the distance between curves
                for (int curveIndex = 1; curveIndex < lst_curve.Count; curveIndex++)
                {
                    // Later curves are sampled at distance over oversampling, like the first
                    // curve and the length limit.
                    double[] parameter = lst_curve[curveIndex].DivideByLength(distance / overSampling, true, out Point3d[] lst_point3d);

                    if (lst_point3d is null)
                    {
                        lst_point3d = new Point3d[2];
                        lst_point3d[0] = lst_curve[curveIndex].PointAtStart;
                        lst_point3d[1] = lst_curve[curveIndex].PointAtEnd;
                        parameter = new double[2] { lst_curve[curveIndex].Domain.Min, lst_curve[curveIndex].Domain.Max };
                    }

                    List<Point3d> l_pt = new List<Point3d>();
                    List<double> l_par = new List<double>();
                    bool need_to_add_last_polyline = false;

                    for (int ptIndex = 0; ptIndex < lst_point3d.Length; ptIndex++)
                    {
                        // The list is shared by every search, so it must be cleared before each
                        // one or old hits would count.
                        tempIDList.Clear();

                        // A search IsSphere lookup a sphere area
                        // delegate Method is then invoked for each Bbox colliding with the sphere area
                        tree.Search(new Sphere(lst_point3d[ptIndex], distance), Method);

                        // if we found at least one Bbox in the sphere area
                        // then it mean that there is at least one point at a distance
                        // inferior to "distance"
                        if (tempIDList.Count >= 1)
                        {
                            // if there is two points included in the polyline
                            // then we include the polyline
                            if (l_pt.Count > 1 && l_pt.Count >= limitOfLengthForTreeDivision)
                            {
                                need_to_add_last_polyline = false;
                                Polyline p_coll = new Polyline(l_pt);

                                if (p_coll.IsValid)
                                {
                                    // Kept points are inserted only after the run is accepted, so
                                    // a curve never blocks itself while it is being walked.
                                    foreach (Point3d j in l_pt)
                                    {
                                        tree.Insert(j, 1);
                                    }

                                    // polyline of pt
                                    lst_polylines.Add(p_coll);
                                    lst_curves_splitted.Add(lst_curve[curveIndex].Trim(l_par[0], l_par.Last()));
                                }
                            }
                            // The run restarts after every blocked sample, kept or not, so pieces
                            // never bridge across a blocked zone.
                            l_pt = new List<Point3d>();
                            l_par = new List<double>();
                        }
                        else
                        {
                            need_to_add_last_polyline = true;
                            l_pt.Add(lst_point3d[ptIndex]);
                            l_par.Add(parameter[ptIndex]);
                        }
                    }

                    // if at the end of the loop the last polyline have not been added
                    // because it's large enough and the second to last polyline 
                    if (need_to_add_last_polyline && (l_pt.Count >= 1 && l_pt.Count >= limitOfLengthForTreeDivision))
                    {
                        Polyline p_coll = new Polyline(l_pt);
                        if (p_coll.IsValid)
                        {
                            foreach (Point3d pt in l_pt)
                            {
                                tree.Insert(pt, 1);
                            }

                            lst_polylines.Add(p_coll);
                            lst_curves_splitted.Add(lst_curve[curveIndex].Trim(l_par[0], l_par.Last()));
                        }
                    }

                }
            }
        }

        /// <summary>
        /// delegate invoked by the search method of the RTree.
        /// this stores the id of each element found in the search area.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">arguments of the RTree search, contaning the id of the element found</param>
        private void Method(object sender, RTreeEventArgs e)
        {
            // Invoked once per box hit during a search; the id is stored so the caller can count
            // the neighbours found.
            tempIDList.Add(e.Id);
        }
    }
}
