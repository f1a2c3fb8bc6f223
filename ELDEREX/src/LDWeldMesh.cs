/*
 * Welds a mesh's open boundary in place. Every naked-edge vertex goes into an R-tree. Each one in
 * turn gathers the unclaimed naked vertices within the radius, and every group of two or more is
 * snapped onto its first member. RhinoCommon calls then merge the coincident vertices, drop
 * collapsed faces and unused vertices, and rebuild and unify normals. The input mesh is changed
 * and returned; null gives null.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace ELDEREX
{
    public class LDWeldMesh
    {
        /// <summary>
        /// Vertex indices already placed in a group, shared across all searches in one call, so
        /// each vertex joins at most one group.
        /// </summary>
        readonly List<int> history;
        readonly List<List<int>> allPointsFound;
        List<int> tempIDList;


        public LDWeldMesh()
        {
            history = new List<int>();
            allPointsFound = new List<List<int>>();
            tempIDList = new List<int>();
        }

        public Mesh WeldMesh(Mesh M, double radius)
        {
            if (M == null)
            {
                return null;
            }
            List<Point3d> list_naked = new List<Point3d>();
            bool[] np = M.GetNakedEdgePointStatus();
            history.Clear();
            allPointsFound.Clear();
            RTree tree = new RTree();
            if (np != null && np.Length > 0)
            {
                for (int i = 0; i < np.Length; i++)
                {
                    if (np[i])
                    {
                        tree.Insert(M.Vertices[i], i);
                        list_naked.Add(M.Vertices[i]);
                    }
                }
            }
            for (int i = 0; i < list_naked.Count; i++)
            {
                tempIDList = new List<int>();
                // The callback appends to the tempIDList field, so that field must hold a new list
                // before each search.
                tree.Search(new Sphere(list_naked[i], radius), Method);
                if (tempIDList.Count > 1)
                {
                    allPointsFound.Add(tempIDList);
                }
                if (history.Count == M.Vertices.Count)
                {
                    break;
                }
            }
            foreach (var item in allPointsFound)
            {
                for (int i = 1; i < item.Count; i++)
                {
                    // Example: group [5, 9] moves vertex 9 onto vertex 5, and CombineIdentical
                    // below then fuses them.
                    M.Vertices[item[i]] = M.Vertices[item[0]];
                }
            }
            M.Vertices.CombineIdentical(true, true);
            M.Faces.CullDegenerateFaces();
            M.Vertices.CullUnused();
            M.RebuildNormals();
            M.UnifyNormals();
            M.Compact();
            return M;
        }

        private void Method(object sender, RTreeEventArgs e)
        {
            if (!history.Contains(e.Id))
            {
                tempIDList.Add(e.Id);
                history.Add(e.Id);
            }
        }
    }
}
