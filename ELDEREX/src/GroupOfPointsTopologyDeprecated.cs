/*
 * Finds, for each branch of a point tree, the other branches with a point within the tolerance of
 * any of its points. The constructor loads every point into one R-tree keyed by branch index, runs
 * a sphere search around each point, and stores the neighbour branch indexes under the source
 * branch's path. GetRelations returns that stored result.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;

namespace ELDEREX
{
    public class GroupOfPointsTopologyDeprecated
    {
        private List<int> tempIDList;
        private DataTree<int> dt_group_relation;

        public GroupOfPointsTopologyDeprecated (DataTree<Point3d> dt_points, double tolerance)
        {
            tempIDList = new List<int>();

            // create R-tree with all points, key: Point, value: Branch id
            Rhino.Geometry.RTree tree = new Rhino.Geometry.RTree();
            for (int id_path = 0; id_path < dt_points.BranchCount; id_path++)
            {
                foreach (var pt in dt_points.Branch(id_path))
                {
                    // The R-tree id is the branch index, not the point index, so search hits name
                    // branches.
                    tree.Insert(pt, id_path);
                }
            }

            // Iterate over the branch points
            dt_group_relation = new DataTree<int>();
            for (int id_path = 0; id_path < dt_points.BranchCount; id_path++)
            {
                // A set, because several points of one branch can hit the same neighbouring
                // branch.
                HashSet<int> arg_relations = new HashSet<int>();

                foreach (var pt in dt_points.Branch(id_path))
                {
                    // A fresh list per point, since Method appends every hit to this field.
                    tempIDList = new List<int>();

                    Sphere sphere = new Sphere(pt, tolerance);
                    tree.Search(sphere, Method);

                    //Collect all branches found within the sphere-shaped R-tree search
                    if (tempIDList.Count >= 1)
                    {
                        foreach(var result_point in tempIDList)
                        {
                            // Skips the branch's own points, which always lie within the tolerance
                            // of themselves.
                            if (result_point != id_path)
                            {
                                arg_relations.Add(result_point);
                            }
                        }
                    }
                }
                
                dt_group_relation.AddRange(arg_relations.ToList(), dt_points.Path(id_path));
            }
        }

        public DataTree<int> GetRelations ()
        {
            return dt_group_relation;
        }

        void Method(object sender, RTreeEventArgs e)
        {
            // Repeated ids are kept here and merged by the caller's set.
            tempIDList.Add(e.Id);// R-tree id is created based on the external order
        }

    }
}
