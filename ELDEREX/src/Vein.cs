/*
 * A node of a vein tree with a position, a parent and children; a radius of -1 means not yet
 * computed, which RadiusOfVeins tests with < 0.
 */
using System.Collections.Generic;
using Rhino.Geometry;

namespace ELDEREX
{
    public class Vein
    {
        public double radius;
        public Point3d position;
        public Vector3d direction;
        public bool active;
        public bool addVein;
        /// <summary>
        /// True until a first child is added.
        /// </summary>
        public bool isEnd;
        public Vein parent;

        public List<Vein> childs = new List<Vein>();

        public Vein(Point3d point)
        {
            active = true;
            addVein = false;
            isEnd = true;

            radius = -1;
            position = point;
            direction = new Vector3d(0, 0, 0);
            parent = null;
        }

        /// <summary>
        /// Registers itself with newParent, which must not be null, so the parent's isEnd becomes
        /// false.
        /// </summary>
        public Vein(Point3d point, Vein newParent, Vector3d dir)
        {
            active = true;
            addVein = false;
            isEnd = true;

            radius = -1;
            position = point;
            direction = dir;
            parent = newParent;
            newParent.AddChild(this);
        }

        public void AddChild(Vein childVein)
        {
            childs.Add(childVein);
            isEnd = false;
        }
    }
}
