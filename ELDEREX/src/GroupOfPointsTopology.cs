/*
 * Finds which branches of a point tree have points within a tolerance of points in other branches.
 * All points go into one RTree with IDs assigned in branch order, and two lists map each ID back
 * to its branch index and its point. A sphere search around every point then collects hits through
 * the Method callback into tempIDList. Each other branch found is recorded once per source branch.
 */
using Grasshopper;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Linq;

namespace ELDEREX
{
    public class GroupOfPointsTopology
    {
        /// <summary>
        /// Filled by Method during a single RTree search; it is reset before each search so hits
        /// never mix between points.
        /// </summary>
        private List<int> tempIDList;
        private DataTree<int> dt_group_relation;
        private DataTree<Line> dt_group_relation_lines;

        private List<Point3d> lst_points;
        private List<int> lst_points_branch;

        public GroupOfPointsTopology(DataTree<Point3d> dt_points, double tolerance)
        {
            tempIDList = new List<int>();
            RTree rTree = new RTree();

            lst_points = new List<Point3d>();
            lst_points_branch = new List<int>();
            int uniqueID = 0;
            for (int i = 0; i < dt_points.BranchCount; i++)
            {
                foreach (var point in dt_points.Branch(i))
                {
                    // IDs follow branch order, then item order, so position uniqueID in
                    // lst_points_branch and lst_points describes the point inserted here.
                    rTree.Insert(point, uniqueID);
                    uniqueID += 1;
                    lst_points_branch.Add(i);
                    lst_points.Add(point);
                }
                
            }
            dt_group_relation = new DataTree<int>();
            dt_group_relation_lines = new DataTree<Line>();
            for (int i = 0; i < dt_points.BranchCount; i++)
            {
                HashSet<int> hashSet = new HashSet<int>();
                foreach (var point in dt_points.Branch(i))
                {
                    tempIDList = new List<int>();
                    rTree.Search(new Sphere(point, tolerance), Method);
                    if (tempIDList.Count >= 1)
                    {
                        foreach (int containedID in tempIDList)
                        {
                            int branchIndex = lst_points_branch[containedID];
                            if (branchIndex == i) continue;

                            // Add returns false for a branch already found from branch i, so only
                            // the first meeting line per branch pair is stored, drawn from the
                            // query point to the hit.
                            var isAdded=hashSet.Add(branchIndex);

                            if (isAdded)
                            {
                                dt_group_relation_lines.Add(new Line(point, lst_points[containedID]), dt_points.Path(i));
                            }
                            
                        }
                    }
                }
                // Stores branch indexes, not paths, under branch i's path; HashSet enumeration
                // order is not guaranteed.
                dt_group_relation.AddRange(hashSet.ToList(), dt_points.Path(i));
            }
        }

        public DataTree<int> GetRelations()
        {
            return dt_group_relation;
        }
        public DataTree<Line> GetRelationsLines()
        {
            return dt_group_relation_lines;
        }

        private void Method(object sender, Rhino.Geometry.RTreeEventArgs e)
        {
            tempIDList.Add(e.Id);
        }
        
    }
}
