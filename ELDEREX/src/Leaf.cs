/*
 * Keeps a tree's veins in one list, starting with a root vein at the given point; null additions
 * are skipped and Clear also drops the root.
 */
using System.Collections.Generic;
using Rhino.Geometry;

namespace ELDEREX
{
    public class Leaf
    {
        public List<Vein> veins;

        public Vein root;

        public Leaf(Point3d pt)
        {
            root = new Vein(pt);
            veins = new List<Vein>();
            veins.Add(root);
        }

        public void AddVein(Vein vein)
        {
            if (vein != null) { veins.Add(vein); }
        }

        public void Clear()
        {
            veins.Clear();
        }
    }
}
