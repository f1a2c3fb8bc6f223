/*
 * Sorts curves into Frontier objects keyed by a pair of indices and gathers rivet output across
 * them. AddFrontier orders each pair first, so (I, J) and (J, I) land in the same frontier.
 * AddCoast keeps the pair as given and stores into a separate list. Every query method walks the
 * frontier list in insertion order and concatenates what each Frontier returns for the same mesh
 * and spacing arguments.
 */
using System.Collections.Generic;
using Grasshopper;
using Grasshopper.Kernel.Data;

namespace ELDEREX
{
    public class FrontierCollection
    {
        /// <summary>
        /// Insertion order sets both the output order and the tree branch numbers.
        /// </summary>
        private List<Frontier> lst_frontiers;
        /// <summary>
        /// Keys here are not reordered, unlike frontier keys.
        /// </summary>
        private List<Frontier> lst_coasts;
        /// <summary>
        /// Each frontier contributes its curves after they are joined, not the raw added pieces.
        /// </summary>
        public List<Rhino.Geometry.Curve> GetCurves()
        {
            List<Rhino.Geometry.Curve> ret_lst_curves = new List<Rhino.Geometry.Curve>();

            foreach (Frontier frontier in lst_frontiers)
            {
                ret_lst_curves.AddRange(frontier.GetCurves());
            }

            return ret_lst_curves;
        }
        /// <summary>
        /// Each Frontier recomputes its planes here, so calling several of these queries repeats
        /// the spacing and mesh lookups.
        /// </summary>
        public List<Rhino.Geometry.Line> GetLinesToRivets(Rhino.Geometry.Mesh meshForNmals, double arg_distanceFromEnd, double arg_minDistanceBetweenPoints)
        {
            List<Rhino.Geometry.Line> ret_lst_lines = new List<Rhino.Geometry.Line>();

            foreach (Frontier frontier in lst_frontiers)
            {
                ret_lst_lines.AddRange(frontier.GetLinesToRivets(meshForNmals, arg_distanceFromEnd, arg_minDistanceBetweenPoints));
            }
            return ret_lst_lines;
        }

        public List<Rhino.Geometry.Plane> GetPlanesToRivets(Rhino.Geometry.Mesh meshForNmals, double arg_distanceFromEnd, double arg_minDistanceBetweenPoints)
        {
            List<Rhino.Geometry.Plane> ret_lst_planes = new List<Rhino.Geometry.Plane>();

            foreach (Frontier frontier in lst_frontiers)
            {
                ret_lst_planes.AddRange(frontier.GetRivetsPlanes(meshForNmals, arg_distanceFromEnd, arg_minDistanceBetweenPoints));
            }
            return ret_lst_planes;

        }
        /// <summary>
        /// The branch path is the frontier's position in the list, so branch {n} holds the planes
        /// of the n-th added frontier.
        /// </summary>
        public DataTree<Rhino.Geometry.Plane> GetPlanesToRivetsDataTree(Rhino.Geometry.Mesh meshForNmals, double arg_distanceFromEnd, double arg_minDistanceBetweenPoints)
        {
            DataTree<Rhino.Geometry.Plane> ret_tree_planes = new DataTree<Rhino.Geometry.Plane>();

            int frontierIndex = 0;

            foreach (Frontier frontier in lst_frontiers)
            {
                ret_tree_planes.AddRange(frontier.GetRivetsPlanes(meshForNmals, arg_distanceFromEnd, arg_minDistanceBetweenPoints), new Grasshopper.Kernel.Data.GH_Path(frontierIndex));
                frontierIndex++;
            }
            return ret_tree_planes;
        }

        public List<Rhino.Geometry.Point3d> GetPointsToRivets(Rhino.Geometry.Mesh meshforNormals, double arg_distanceFromEnd, double arg_minDistanceBetweenPoints)
        {
            List<Rhino.Geometry.Point3d> ret_lst_points = new List<Rhino.Geometry.Point3d>();

            foreach (Frontier frontier in lst_frontiers)
            {
                ret_lst_points.AddRange(frontier.GetPointsToRivets(meshforNormals, arg_distanceFromEnd, arg_minDistanceBetweenPoints));
            }
            return ret_lst_points;
        }

        public FrontierCollection()
        {
            lst_frontiers = new List<Frontier>();
            lst_coasts = new List<Frontier>();
        }
        public void AddFrontier(Rhino.IndexPair arg_indexPair, Rhino.Geometry.Curve arg_curve)
        {
            Rhino.IndexPair indexPair = arg_indexPair;

            // IndexPair is a struct, so the swap changes only this copy. Example: (5, 2) is stored
            // as (2, 5).
            if (indexPair.I > indexPair.J)
            {
                int ijTemp = indexPair.I;
                int jTemp = indexPair.J;
                indexPair.I = jTemp;
                indexPair.J = ijTemp;
            }

            bool indexPairAlreadyRegistered = false;

            // This is a linear search, so each add costs time in proportion to the number of
            // frontiers already present.
            for (int i = 0; i < lst_frontiers.Count; i++)
            {
                if (lst_frontiers[i].GetIndexPair().Equals(indexPair))
                {
                    indexPairAlreadyRegistered = true;
                    // AddCurve keeps its own duplicate, so the caller's curve stays separate.
                    lst_frontiers[i].AddCurve(arg_curve.DuplicateCurve());
                    break;
                }
            }

            if (!indexPairAlreadyRegistered)
            {
                // A new frontier starts with this curve as its first piece.
                lst_frontiers.Add(new Frontier(indexPair, arg_curve));
            }
        }

        public void AddCoast(Rhino.IndexPair arg_indexPair, Rhino.Geometry.Curve arg_curve)
        {
            // The pair is used as given, so (2, 5) and (5, 2) make two different coasts.
            Rhino.IndexPair indexPair = arg_indexPair;
            bool indexPairAlreadyRegistered = false;

            foreach (Frontier coast in lst_coasts)
            {
                if (coast.GetIndexPair().Equals(indexPair))
                {
                    indexPairAlreadyRegistered = true;
                    coast.AddCurve(arg_curve.DuplicateCurve());
                    break;
                }
            }

            if (!indexPairAlreadyRegistered)
            {
                lst_coasts.Add(new Frontier(indexPair, arg_curve));
            }
        }

    }

}
