/*
 * Builds an approximate bounding sphere by adding points one at a time. It seeds the sphere with
 * the first one or two points, then feeds up to nMax further points to AddPoint, in random order
 * or in list order. Points left after nMax are never tested, so the sphere need not contain them.
 * Empty input leaves the result as Sphere.Unset.
 */
using Rhino.Collections;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace ELDEREX
{
    public static class MinimumBoundingSphereIncrement
    {
        /// <summary>
        /// Tolerance passed to ContainsStrict when deciding whether a boundary point lies strictly
        /// inside the new sphere.
        /// </summary>
        static double epsilon = 1e-12;

        public static Sphere GetMinimumBoundingSphere(List<Point3d> points, out List<Point3d> boundaryPoints, int nMax, bool random)
        {
            Random rand = new Random();
            boundaryPoints = new List<Point3d>();
            // Points are consumed from this copy, so the caller's list is left unchanged.
            List<Point3d> locPoints = new List<Point3d>(points);
            // Initial two points in the bounding sphere

            Sphere currentSphere = Sphere.Unset;

            if (locPoints.Count == 1)
            {
                currentSphere = new Sphere(locPoints[0], 0);
                boundaryPoints.Add(locPoints[0]);
                locPoints.RemoveAt(0);
            }
            else if (points.Count > 1)
            {
                currentSphere = Point3dTools.Sphere2Points(locPoints[0], locPoints[1]);
                boundaryPoints.Add(locPoints[0]);
                boundaryPoints.Add(locPoints[1]);
                locPoints.RemoveAt(1);
                locPoints.RemoveAt(0);
            }


            // New Point
            int n = 0;
            if (random)
            {
                while (locPoints.Count > 0 && n < nMax)
                {
                    int index = rand.Next(locPoints.Count);
                    currentSphere = AddPoint(currentSphere, ref boundaryPoints, locPoints[index]);
                    locPoints.RemoveAt(index);
                    n++;
                }
            }
            else
            {
                while (locPoints.Count > 0 && n < nMax)
                {
                    currentSphere = AddPoint(currentSphere, ref boundaryPoints, locPoints[0]);
                    locPoints.RemoveAt(0);
                    n++;
                }
            }


            return currentSphere;
        }

        /// <summary>
        /// Points already inside the sphere return it unchanged. Otherwise the point joins the
        /// support set, which is changed in place through the ref parameter, and the sphere is
        /// refitted from that set.
        /// </summary>
        public static Sphere AddPoint(Sphere initialSphere, ref List<Point3d> boundaryPoints, Point3d newPoint)
        {
            Sphere baseSphere = initialSphere;
            if (newPoint.DistanceTo(baseSphere.Center) > baseSphere.Radius)
            {
                boundaryPoints.Add(newPoint);
                baseSphere = Point3dTools.Sphere5Points(boundaryPoints);
                // Remove Inner Points
                for (int i = boundaryPoints.Count - 2; i >= 0; i--)
                {
                    if (Point3dTools.ContainsStrict(baseSphere, boundaryPoints[i], epsilon))
                    {
                        boundaryPoints.RemoveAt(i);
                    }
                }

                // Only the oldest point is dropped here, limiting growth of the set passed to
                // Sphere5Points.
                if (boundaryPoints.Count >= 5)
                {
                    boundaryPoints.RemoveAt(0);
                }
            }

            return baseSphere;
        }
    }
}
