using System.Collections.Generic;
using Rhino.Geometry;

namespace ELDEREX
{
    /// <summary>
    /// Finds the two extreme points along the main axis of a point cloud.
    /// </summary>
    public static class CylindricalMeshHelper
    {
        public static void FindLongitudinalEndPoints(Point3d[] points, out Point3d p1, out Point3d p2)
        {
            // Unset end points are returned for an empty input; the arc built from them is then
            // invalid.
            if (points == null || points.Length == 0) { p1 = Point3d.Unset; p2 = Point3d.Unset; return; }

            // 1. Geometriemittelpunkt des Meshes bilden
            Point3d centroid = Point3d.Origin;
            foreach (var pt in points)
            {
                centroid += pt;
            }
            centroid /= points.Length;

            // 2. 3x3 Kovarianzmatrix INLINE aufbauen (Vektoren verbleiben komplett auf dem Stack)
            double m00 = 0.0, m01 = 0.0, m02 = 0.0, m11 = 0.0, m12 = 0.0, m22 = 0.0;
            foreach (var point in points)
            {
                Vector3d pos = point - centroid;
                m00 += pos.X * pos.X;
                m01 += pos.X * pos.Y;
                m02 += pos.X * pos.Z;
                m11 += pos.Y * pos.Y;
                m12 += pos.Y * pos.Z;
                m22 += pos.Z * pos.Z;
            }

            // 3. Power-Iteration direkt in Koordinaten
            Vector3d longitudinalDir = new Vector3d(1.0, 1.0, 1.0); // Diagonaler Startvektor
            longitudinalDir.Unitize();
            Vector3d[] startDirs = { longitudinalDir, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis };
            double bestRayleigh = double.MinValue;
            Vector3d bestDir = longitudinalDir;

            // Ten power-iteration steps move each start vector towards the eigenvector of the
            // largest eigenvalue. A start vector perpendicular to that axis never reaches it, so
            // the coordinate axes are tried as well and the direction of largest variance is kept.
            foreach (var startDir in startDirs)
            {
                Vector3d dir = startDir;
                for (int k = 0; k < 10; k++)
                {
                    double newX = m00 * dir.X + m01 * dir.Y + m02 * dir.Z;
                    double newY = m01 * dir.X + m11 * dir.Y + m12 * dir.Z;
                    double newZ = m02 * dir.X + m12 * dir.Y + m22 * dir.Z;

                    Vector3d nextDir = new Vector3d(newX, newY, newZ);
                    // A zero product, as with all points equal, keeps the previous direction.
                    if (nextDir.Length < 1e-9) break;

                    nextDir.Unitize();
                    dir = nextDir;
                }

                double rayleigh = dir.X * (m00 * dir.X + m01 * dir.Y + m02 * dir.Z)
                                + dir.Y * (m01 * dir.X + m11 * dir.Y + m12 * dir.Z)
                                + dir.Z * (m02 * dir.X + m12 * dir.Y + m22 * dir.Z);
                if (rayleigh > bestRayleigh)
                {
                    bestRayleigh = rayleigh;
                    bestDir = dir;
                }
            }
            longitudinalDir = bestDir;

            // 4. Extrempunkte entlang der Achse finden
            double minProj = double.MaxValue;
            double maxProj = double.MinValue;
            Point3d minPt = points[0];
            Point3d maxPt = points[0];

            foreach (var point in points)
            {
                // End points are picked by their signed position along the axis, so p1 is the
                // lowest and p2 the highest.
                double p = (point - centroid) * longitudinalDir;

                if (p < minProj)
                {
                    minProj = p;
                    minPt = point;
                }
                if (p > maxProj)
                {
                    maxProj = p;
                    maxPt = point;
                }
            }

            p1 = minPt;
            p2 = maxPt;
        }
    }
}
