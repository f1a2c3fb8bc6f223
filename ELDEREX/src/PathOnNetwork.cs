/*
 * Grows a random path over a point network from a start point. Each step goes to a random
 * neighbour, from the PP branch of the current point, whose count in the caller's connection array
 * is still zero and, after the first step, whose turn lies within the angle limits. The count
 * array is changed in place, and the index list lives on the instance, so repeated MakePath calls
 * extend the same path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using System.Linq.Expressions;

namespace ELDEREX {
    public class PathOnNetwork {
        List<Point3d> P;
        DataTree<int> PP;
        /// <summary>
        /// The caller's own array: counts raised here persist and block those points for later
        /// paths.
        /// </summary>
        int[] tab_poinNumberOfConnections;
        public List<int> lst_pointIndexes;
        Random rnd;

        public PathOnNetwork(List<Point3d> arg_P,
                            DataTree<int> arg_LP,
                            DataTree<int> arg_PP,
                            DataTree<int> arg_PL,
                            int[] arg_tab_poinNumberOfConnections,
                            int seed) {
            P = arg_P;
            PP = arg_PP;
            tab_poinNumberOfConnections = arg_tab_poinNumberOfConnections;
            lst_pointIndexes = new List<int>();
            // A fixed seed repeats the same path for the same network and start point.
            rnd = new Random(seed);
        }

        /// <summary>
        /// Runs at most maxSegment steps and stops early when no candidate remains. The limits are
        /// radians compared with the angle between the previous and next segment, 0 meaning
        /// straight on; with 0 and pi/4, turns up to 45 degrees pass.
        /// </summary>
        public Tuple<Polyline, List<int>> MakePath(int arg_pointIndex, int maxSegment, double angleMinLimit, double angleMaxLimit) {
            tab_poinNumberOfConnections[arg_pointIndex]++;
            lst_pointIndexes.Add(arg_pointIndex);

            for (int i = 0; i < maxSegment; i++) {
                int currPt = lst_pointIndexes[lst_pointIndexes.Count - 1];
                List<int> candidate = new List<int>();

                foreach (int pt in PP.Branch(currPt)) {
                    if (tab_poinNumberOfConnections[pt] < 1) {
                        if (lst_pointIndexes.Count > 1) {
                            int lastPt = lst_pointIndexes[lst_pointIndexes.Count - 2];
                            Vector3d vPrevious = P[currPt] - P[lastPt];
                            double angle = Vector3d.VectorAngle(P[pt] - P[currPt], vPrevious);
                            if (angle >= angleMinLimit && angle <= angleMaxLimit) {

                                candidate.Add(pt);
                            }
                        }
                        else {

                            candidate.Add(pt);
                        }
                    }
                }


                if (candidate.Count > 0) {
                    int projIndex = rnd.Next(0, candidate.Count);
                    int newIndex = candidate[projIndex];
                    lst_pointIndexes.Add(newIndex);
                    tab_poinNumberOfConnections[newIndex]++;
                }
                else {

                    break;
                }
            }

            Polyline pline = null;

            // Only the start point gives a null polyline.
            if (lst_pointIndexes.Count > 1) {

                List<Point3d> pt = new List<Point3d>();

                foreach (int index in lst_pointIndexes) {
                    pt.Add(P[index]);
                }

                pline = new Polyline(pt);
            }


            // The list returned is lst_pointIndexes itself, not a copy.
            return new Tuple<Polyline, List<int>>(pline, lst_pointIndexes);
        }

    }
}
