using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace ELDEREX
{
    /// <summary>
    /// A naive system that create curves thats are not overlapping one another
    /// this is not really optimised and take up more time than an Octree for example, but
    /// this structure take up less ram memory space.
    /// </summary>
    public class FieldCurvesBox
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

        /// <summary>
        /// Constructor that will create polylines
        /// </summary>
        /// <param name="arg_curves"> set of curves used to create the polyline field</param>
        /// <param name="distance"> distance used between the curves </param>
        /// <param name="limitOfLength"> limit of the length of a polyline; below this limit the polyline will not be created </param>
        /// <param name="overSampling"></param>
        public FieldCurvesBox(List<Curve> arg_curves, double distance, double limitOfLength, int overSampling)
        {
            List<Curve> lst_curve = new List<Curve>();
            foreach(Curve i in arg_curves)
            {
                if (i != null)
                {
                    if (i.IsValid)
                    {
                        lst_curve.Add(i);
                    }
                }
            }

            if (lst_curve.Count == 0)
            {
                lst_polylines = new List<Polyline>();
                lst_curves_splitted = new List<Curve>();
                return;
            }

            overSampling = Math.Min(100, Math.Max(overSampling, 2));

            // Minimum number of samples a kept piece needs, e.g. length 10 with distance 2 and
            // oversampling 4 gives 20 points.
            int limitOfLengthForTreeDivision = (int)(limitOfLength / (distance / overSampling));

            // find the bounding box
            BoundingBox bb = BoundingBox.Empty;
            // The grid box covers all valid curves, so every sample falls inside it.
            foreach(Curve crv in lst_curve)
            {
                bb.Union(crv.GetBoundingBox(false));
            }

            // Invoking and adding the bounding box to the tempListOfPoint
            // then adding the initial point of the first curve
            CloudBoxPoints2D cautionBox = new CloudBoxPoints2D(bb, distance);

            // The first curve is kept whole and seeds the grid that later curves are tested
            // against.
            lst_curve[0].DivideByLength(distance / overSampling, true, out Point3d[] allPoint);
            if (allPoint is null)
            {
                allPoint = new Point3d[2];
                allPoint[0] = lst_curve[0].PointAtStart;
                allPoint[1] = lst_curve[0].PointAtEnd;
            }
            cautionBox.AddPoints(allPoint);

            // Initialize the polylines, 
            lst_polylines = new List<Polyline>();

            // curves used in the grasshopper component client

            // updating the curve for the first polyline
            lst_curves_splitted = new List<Curve>();

            lst_polylines.Add(new Polyline(allPoint));
            lst_curves_splitted.Add(lst_curve[0]);


            // Generation of all polyline with respect to the distance between curves
            // Temporary working collections
            for (int i = 1; i < lst_curve.Count; i++)
            {
                // Unlike the RTree variant, every curve here is sampled with the same step of
                // distance over oversampling.
                double[] parameter = lst_curve[i].DivideByLength(distance / overSampling, true, out Point3d[] allPt);


                // when a curve don't have enough divid () the method return null
                if (allPt is null)
                {
                    allPt = new Point3d[2];
                    allPt[0] = lst_curve[i].PointAtStart;
                    allPt[1] = lst_curve[i].PointAtEnd;
                    parameter = new double[2] { lst_curve[i].Domain.Min, lst_curve[i].Domain.Max };
                }

                List<Point3d> l_pt = new List<Point3d>();
                List<double> l_par = new List<double>();
                bool need_to_add_last_polyline = false;


                for (int j = 0; j < allPt.Length; j++)
                {
                    // A sample near any stored point ends the current run; the run is kept only if
                    // it has at least two points and reaches the length limit.
                    if (cautionBox.IsClosest(allPt[j], distance))
                    {
                        // if there is two points included in the polyline
                        // then we include the polyline
                        if (l_pt.Count > 1 && l_pt.Count >= limitOfLengthForTreeDivision)
                        {
                            need_to_add_last_polyline = false;
                            Polyline p_coll = new Polyline(l_pt);

                            if (p_coll.IsValid)
                            {
                                // Points enter the grid only after acceptance, so a curve does not
                                // block itself while it is walked.
                                foreach (Point3d pt in l_pt)
                                {
                                    cautionBox.AddPoint(pt);
                                }

                                // polyline of pt
                                lst_polylines.Add(p_coll);
                                lst_curves_splitted.Add(lst_curve[i].Trim(l_par[0], l_par[l_par.Count - 1]));
                            }
                        }
                        l_pt = new List<Point3d>();
                        l_par = new List<double>();
                    }
                    else
                    {
                        need_to_add_last_polyline = true;
                        l_pt.Add(allPt[j]);
                        l_par.Add(parameter[j]);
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
                            cautionBox.AddPoint(pt);
                        }

                        lst_polylines.Add(p_coll);
                        lst_curves_splitted.Add(lst_curve[i].Trim(l_par[0], l_par[l_par.Count - 1]));
                    }
                }

            }
        }
    }
}
