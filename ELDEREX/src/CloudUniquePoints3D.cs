using System;
using System.Collections.Generic;
using System.Linq;

using Rhino;
using Rhino.Geometry;

namespace ELDEREX
{
    /// <summary>
    /// Cloud class that can process points and return several topological relations
    /// </summary>
    public class CloudUniquePoints3D
    {
        /// <summary>
        /// Ids already reported by any search since the last reset; the callback skips them.
        /// </summary>
        List<int> history;
        List<List<int>> allPointsFound;
        List<int> tempIDList;
        Rhino.Geometry.RTree tree;
        List<Point3d> pts;
        BoundingBox bb;
        int[] allIndexes;

        /// <summary>
        /// Parametric constructor of Cloud based on a list of points in Rhino3d
        /// </summary>
        /// <param name="lst_points"></param>
        public CloudUniquePoints3D (List<Point3d> lst_points)
        {
            bb = new BoundingBox (lst_points);
            pts = new List<Point3d>();
            tree = new Rhino.Geometry.RTree();
            allIndexes = new int[lst_points.Count];
            
            for (int i = 0; i < lst_points.Count; i++)
            {
                allIndexes[i] = i;
                tree.Insert(lst_points[i],i);
                pts.Add(lst_points[i]);
            }
        }

        /// <summary>
        /// Parametric construction based on List of Point3f
        /// </summary>
        /// <param name="arg_lst_points3f"></param>
        public CloudUniquePoints3D (List<Point3f> arg_lst_points3f)
        {
            List<Point3d> lst_points = new List<Point3d>();
            foreach (Point3f pt in arg_lst_points3f)
                lst_points.Add(pt);

            bb = new BoundingBox(lst_points);
            pts = new List<Point3d>();
            tree = new Rhino.Geometry.RTree();
            allIndexes = new int[lst_points.Count];

            for (int i = 0; i < lst_points.Count; i++)
            {
                allIndexes[i] = i;
                tree.Insert(lst_points[i], i);
                pts.Add(lst_points[i]);
            }
        }

        /// <summary>
        /// Get unique forms with tree (best for POCs in the region of RTree efficiency windows)
        /// </summary>
        /// <returns></returns>
        public Tuple<List<Point3d>, int[]> GetUniquePointsAndIndexes(double radius)
        {
            // Entry i holds the index of the point i was merged into, or i itself if it was never
            // reached by an earlier search.
            int[] ids_to_remove = GetIndexes(radius);

            bool[] rep_found_pts = new bool[ids_to_remove.Length];
            int[] id_final = new int[ids_to_remove.Length];

            for(int l = 0; l < ids_to_remove.Length; l++)
            {
                id_final[l] = -1;
            }
            
            List<Point3d> lst_unique_pts = new List<Point3d>();
            for (int point_id = 0; point_id < ids_to_remove.Length; point_id++)
            {
                // Only the first point seen for each target creates a unique point; later ones are
                // resolved in the second pass.
                if (!rep_found_pts[ids_to_remove[point_id]] )
                {
                    rep_found_pts[point_id] = true;
                    rep_found_pts[ids_to_remove[point_id]] = true;

                    lst_unique_pts.Add(pts[ids_to_remove[point_id]]);
                    id_final[point_id] = lst_unique_pts.Count - 1;
                    id_final[ids_to_remove[point_id]] = lst_unique_pts.Count - 1;
                }
            }

            // Points skipped above take the unique index of their target, e.g. map [0,0,2] gives
            // uniques {p0,p2} and id_final [0,0,1].
            for (int l = 0; l < ids_to_remove.Length; l++)
            {
                if (id_final[l] == -1)
                {
                    id_final[l] = id_final[ids_to_remove[l]];
                }
            }

            return Tuple.Create(lst_unique_pts, id_final);
        }

        /// <summary>
        /// Returns inverse distance weighting for a point
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="radius"></param>
        /// <param name="power"></param>
        /// <returns></returns>
        public double GetInverseDistanceWeighting (Point3d pt, double radius, double power)
        {
            // get indexes within POC
            int[] possible_indexes = GetIndexes(pt, radius);

            // Calculate IDW
            double weight = 0.0;

            foreach (int index in possible_indexes)
            {
                double dist = pt.DistanceTo(pts[index]);
                // A point at zero distance sets the sum to exactly 1 and stops, so the result is 1
                // rather than a division by zero.
                if (dist < double.Epsilon)
                {
                    weight = 1.0;
                    break;
                }
                else
                {
                    weight += 1.0 / Math.Pow(dist, power);
                }
            }

            // With no point in range the sum stays 0 and this returns positive infinity.
            return 1.0 / weight;
        }

        /// <summary>
        /// Get all forms with tree (best for POCs in the region of RTree efficiency)
        /// </summary>
        /// <returns></returns>
        public int[] GetIndexes(double radius)
        {
            // history is shared across all spheres, so each point is assigned only by the first
            // search that reaches it; tempIDList[0] is then the lowest-order newly found point,
            // not necessarily i.
            history = new List<int>();
            allPointsFound = new List<List<int>>();
            tempIDList = new List<int>();

            history.Clear();

            int[] ids_to_move = new int[pts.Count];
            for (int i = 0; i < pts.Count; i++)
            {
                ids_to_move[i] = i;
            }

            for (int i = 0; i < pts.Count; i++)
            {
                tempIDList = new List<int>();

                Sphere sphere = new Sphere(pts[i], radius);
                tree.Search(sphere, Method);

                //Collect all points within the sphere-shaped R-tree search
                if (tempIDList.Count > 1)
                {
                    for (int opp = 1; opp < tempIDList.Count; opp++)
                    {
                        // Every newly found point is pointed at the first one found in this
                        // sphere.
                        ids_to_move[tempIDList[opp]] = ids_to_move[tempIDList[0]];
                    }
                }

                // Stops early once every point in the tree has been reported.
                if (history.Count == tree.Count)
                    break;
            }

            return ids_to_move;
        }

        /// <summary>
        /// Get indexes of the nearest points found
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="radius"></param>
        /// <returns></returns>
        public int[] GetIndexes(Point3d pt, double radius)
        {
            // Larger radius returns exhaustive search. The search fills this cloud's fields, so
            // parallel callers take turns.
            if (radius < bb.Diagonal.Length / 8.0f) lock (tree)
            {
                history = new List<int>();
                allPointsFound = new List<List<int>>();
                tempIDList = new List<int>();

                history.Clear();

                tempIDList = new List<int>();

                Sphere sphere = new Sphere(pt, radius);
                tree.Search(sphere, Method);

                return tempIDList.ToArray();
            }
            return allIndexes;
        }

        void Method(object sender, RTreeEventArgs e) // Tree Id is created based on the input list order
        {
            // Filters ids already found since the last reset of history, so repeated searches do
            // not reassign a point.
            if (history.Contains(e.Id))
                return;
            else
            {
                tempIDList.Add(e.Id);
                history.Add(e.Id);
            }
        }
    }
}
