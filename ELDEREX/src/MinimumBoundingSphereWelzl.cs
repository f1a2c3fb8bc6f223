using Rhino.Geometry;
using System;
using System.Collections.Generic;


namespace ELDEREX
{
    /// <summary>
    /// _boundaryPoints holds the points forced onto the sphere's surface at the current recursion
    /// depth.
    /// </summary>
    public static class MinimumBoundingSphereWelzl
    {
        public static List<Point3d> _boundaryPoints = null;
        private static Random random = new Random();

        /// <summary>
        /// Compute the minimum bounding sphere of a bunch of points using the Welzl algorithm
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public static Sphere GetMinimumBoundingSphere(List<Point3d> points)
        {

            // The list is reset on every call, so points from an earlier call cannot constrain
            // this one.
            if (_boundaryPoints == null)
            {
                _boundaryPoints = new List<Point3d>(4);
            }
            else
            {
                _boundaryPoints.Clear();
            }
            // points ends with the same elements, but in a different order, because each level
            // puts its removed point back at the end.
            return BallWithBounds(points);


        }

        
        private static Sphere BallWithBounds(List<Point3d> contained)
        {
            // Four points fix a sphere in 3D, so recursion stops once four bounds are set. With no
            // points and no bounds, Sphere.Unset is returned.
            if (contained.Count == 0 || _boundaryPoints.Count == 4)
            {
                switch (_boundaryPoints.Count)
                {
                    case 0:
                        return Sphere.Unset;
                    case 1:
                        return new Sphere(_boundaryPoints[0], 0);
                    case 2:
                        return Point3dTools.Sphere2Points(_boundaryPoints[0], _boundaryPoints[1]);
                    case 3:
                        return Point3dTools.Sphere3Points(_boundaryPoints[0], _boundaryPoints[1], _boundaryPoints[2]);
                    case 4:
                        return Point3dTools.Sphere4Points(_boundaryPoints[0], _boundaryPoints[1], _boundaryPoints[2], _boundaryPoints[3]);
                }
            }

            int count = contained.Count - 1;

            // pick a point at random and remove it from the working set
            // all remaining points are now in the working set
            var random_index = random.Next(0, contained.Count);
            var target = contained[random_index];
            // The last element is swapped into the hole, so removal shifts nothing.
            contained[random_index] = contained[count];
            contained.RemoveAt(count);

            // find sphere over working set
            var sphere = BallWithBounds(contained);

            // if it doesn't contain the removed point, amend the bounds 
            // and recalculate (removing the point from the working set was
            // unnecessary in this case since it's not in the sphere anyway)
            if (!Point3dTools.Contains(sphere, target))
            {
                // target becomes a bound for the recursive call. It is popped afterwards so the
                // caller's bound set is restored.
                _boundaryPoints.Add(target);
                sphere = BallWithBounds(contained);
                _boundaryPoints.RemoveAt(_boundaryPoints.Count - 1);
            }

            // replace removed point and return

            contained.Add(target);
            return sphere;
        }
    }
}
