/*
 * Lays rings of hexagon polylines over a surface that closes on itself in one direction. The
 * surface is reparametrized to [0, 1] in both directions. The closed direction becomes the around
 * coordinate, split into n cells per ring, and the other becomes the height z.
 * HexagonsOnSurfaceWithSeam steps z upward ring by ring with alternating half-cell shifts.
 * NextZtoHaveNiceHexagons picks each ring's height from 3D distances between RingOnSurface rings,
 * and EvaluatePoint wraps the around coordinate across the seam.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;

namespace ELDEREX
{
    public static class HexagonMapping
    {
        /// <summary>
        /// The surface's domains are changed in place, so the caller's surface stays
        /// reparametrized.
        /// </summary>
        public static List<Polyline> HexagonsOnSurfaceWithSeam(Surface surface, int n, bool orientSideAlongSeam)
        {
            // reparametrize to unit domain
            surface.SetDomain(0, new Interval(0, 1));
            surface.SetDomain(1, new Interval(0, 1));

            // detect the seam direction
            double distU = surface.PointAt(0, 0.5).DistanceTo(surface.PointAt(1, 0.5));
            double distV = surface.PointAt(0.5, 0).DistanceTo(surface.PointAt(0.5, 1));
            double tolerance = 0.01;
            bool seamOnU = false;
            // seamOnU holds when the u = 0 and u = 1 edges meet within 0.01 at mid v and lie
            // closer than the v edges; otherwise v is the around direction.
            if (distU < distV && distU < tolerance)
            {
                seamOnU = true;
            }

            bool shift = true;
            List<Polyline> hexagons = new List<Polyline>();
            double zStart = -0.0;
            double zNext = 0;
            // Rings stop once the next start reaches 1.01, or after 1000 rings.
            for (int i = 0; zStart < 1.01 && i < 1000; i++)
            {
                double zSummit;
                if (i == 0)
                {
                    hexagons.
                    AddRange(GetPolygonsOnRing(surface, n, shift, zStart, seamOnU, orientSideAlongSeam, out zSummit));
                    
                }
                else
                {
                    hexagons.
                    AddRange(GetPolygonsOnRing(surface, n, shift, zNext, zStart, seamOnU, orientSideAlongSeam, out zSummit));
                }
                zNext = zSummit;
                if (orientSideAlongSeam)
                {
                    // Worked case with sides along the seam: a ring at 0 with summit 0.1 sets
                    // zNext 0.1 and zStart 0.15. The next ring, centred at 0.15 and shifted half a
                    // cell, puts its bottom vertex at 0.05 and its lower sides at 0.1, meeting
                    // this ring's upper sides and top.
                    zStart += (zSummit - zStart) * 3.0 / 2.0;
                }
                else 
                {
                    // Otherwise the next ring is centred on this ring's summit, and its bottom is
                    // this ring's centre.
                    zNext = zStart;
                    zStart = zSummit;
                }
                shift = !shift;
            }
            return hexagons;
        }


        /// <summary>
        /// Builds every ring after the first. zBottom and zCenter come from earlier rings, and the
        /// summit is found by probing up to 2·(zCenter − zBottom) above the centre.
        /// </summary>
        public static List<Polyline> GetPolygonsOnRing(Surface surface, int n, bool shift, double zBottom, double zCenter, bool seamOnU, bool orientSideAlongSeam, out double zSummit)
        {
            double dzBottomToCenter = 2 * (zCenter - zBottom); //hex diam to have a nice hex shape perpendicular to the seam
            double nextZ = NextZtoHaveNiceHexagons(surface, n, shift, zCenter, dzBottomToCenter, seamOnU, orientSideAlongSeam);
            zSummit = nextZ;
            double dzCenterSide = (zCenter - zBottom) * 2;
            if (!orientSideAlongSeam) {
                dzCenterSide = (zCenter - zBottom);
            }
            double dzCenterSummit = nextZ - zCenter;
            double decal = 0.5;
            if (!shift)
            {
                decal = 0;
            }

            double u;
            double du = 1.0 / n;


            List<Polyline> result = new List<Polyline>();
            for(int i = 0; i < n; i++)
            {
                List<Point3d> pts = new List<Point3d>();
                u = i * du + decal * du;
                // Pointy cell: vertices at u and u ± du/2, with the top at the summit and the
                // bottom set by dzCenterSide, so the upper and lower halves can differ in height.
                if (orientSideAlongSeam)
                {
                    pts.Add(EvaluatePointXY(surface, u + du / 2.0, zCenter + dzCenterSummit / 2.0, seamOnU));
                    pts.Add(EvaluatePointXY(surface, u, zCenter + dzCenterSummit, seamOnU));
                    pts.Add(EvaluatePointXY(surface, u - du / 2.0, zCenter + dzCenterSummit / 2.0, seamOnU));
                    pts.Add(EvaluatePointXY(surface, u - du / 2.0, zCenter - dzCenterSide / 2.0, seamOnU));
                    pts.Add(EvaluatePointXY(surface, u, zCenter - dzCenterSide, seamOnU));
                    pts.Add(EvaluatePointXY(surface, u + du / 2.0, zCenter - dzCenterSide / 2.0, seamOnU));
                    pts.Add(pts[0]);
                }
                else
                {
                    // Flat cell: middle vertices at u ± du/3 on zCenter, edges at u ± du/6 on
                    // zSummit and zBottom. The next ring's middle vertex at u + du/2 − du/3 = u +
                    // du/6 meets this cell's top corner.
                    pts.Add(EvaluatePointXY(surface, u + du /3.0, zCenter, seamOnU));
                    pts.Add(EvaluatePointXY(surface, u + du /6.0, zSummit, seamOnU));
                    pts.Add(EvaluatePointXY(surface, u - du / 6.0, zSummit, seamOnU));
                    pts.Add(EvaluatePointXY(surface, u - du/3.0, zCenter, seamOnU));
                    pts.Add(EvaluatePointXY(surface, u - du / 6.0, zBottom, seamOnU));
                    pts.Add(EvaluatePointXY(surface, u + du / 6.0, zBottom, seamOnU));
                    pts.Add(pts[0]);
                }
                Polyline hexa = new Polyline(pts);
                result.Add(hexa);
            }
            return result;
        }

        /// <summary>
        /// First ring only: each cell is symmetric about z, and 0.5/n is the probe step, so n 10
        /// probes z + 0.025 and z + 0.05.
        /// </summary>
        public static List<Polyline> GetPolygonsOnRing(Surface surface, int n, bool shift, double z, bool seamOnU, bool orientSideAlongSeam, out double zSummit)
        {
            double dzBottomToCenter = 0.5 / n; //hex diam to have a nice hex shape perpendicular to the seam
            double nextZ = NextZtoHaveNiceHexagons(surface, n, shift, z, dzBottomToCenter, seamOnU, orientSideAlongSeam);
            zSummit = nextZ;
            double dzCenterSummit = nextZ - z;
            double decal = 0.5;
            double u;
            double du = 1.0 / n;
            if (!shift)
            {
                decal = 0;
            }


            List<Polyline> result = new List<Polyline>();
            for (int i = 0; i < n; i++)
            {
                List<Point3d> pts = new List<Point3d>();
                u = i * du + decal * du;
                double zCenter = z;
                if (orientSideAlongSeam)
                {
                    pts.Add(EvaluatePointXY(surface, u + du / 2.0, zCenter + dzCenterSummit / 2.0, seamOnU));
                    pts.Add(EvaluatePointXY(surface, u, zCenter + dzCenterSummit, seamOnU));
                    pts.Add(EvaluatePointXY(surface, u - du / 2.0, zCenter + dzCenterSummit / 2.0, seamOnU));
                    pts.Add(EvaluatePointXY(surface, u - du / 2.0, zCenter - dzCenterSummit / 2.0, seamOnU));
                    pts.Add(EvaluatePointXY(surface, u, zCenter - dzCenterSummit, seamOnU));
                    pts.Add(EvaluatePointXY(surface, u + du / 2.0, zCenter - dzCenterSummit / 2.0, seamOnU));
                    pts.Add(pts[0]);
                }
                else
                {
                    pts.Add(EvaluatePointXY(surface, u + du / 3.0, zCenter, seamOnU));
                    pts.Add(EvaluatePointXY(surface, u + du / 6.0, nextZ, seamOnU));
                    pts.Add(EvaluatePointXY(surface, u - du / 6.0, nextZ, seamOnU));
                    pts.Add(EvaluatePointXY(surface, u - du / 3.0, zCenter, seamOnU));
                    pts.Add(EvaluatePointXY(surface, u - du / 6.0, zCenter - dzCenterSummit, seamOnU));
                    pts.Add(EvaluatePointXY(surface, u + du / 6.0, zCenter - dzCenterSummit, seamOnU));
                    pts.Add(pts[0]);
                }
                Polyline hexa = new Polyline(pts);
                result.Add(hexa);
            }
            return result;
        }

        /// <summary>
        /// Finds the height above z whose ring lies a hexagon-sized 3D distance from ring z. Cell
        /// width is the mean chord between neighbouring points, wrapping last to first, and two
        /// probe rings give point-to-point sample distances.
        /// </summary>
        private static double NextZtoHaveNiceHexagons(Surface surface, int n, bool shift, double z, double dzAdd, bool seamOnU, bool orientSideAlongSeam)
        {
            // compute average distance beween points on ring z
            List<Point3d> pts = RingOnSurface(surface, n, shift, z, seamOnU);
            double averageDist = 0.0;
            for (int i = 0; i < n; i++)
            {
                averageDist += pts[i].DistanceTo(pts[(i + 1) % n]);
            }
            averageDist /= n;

            // compute average distance between ring z and ring zMiddle
            double zMiddle = z + 0.5 * dzAdd;
            double dzMiddle = 0.0;
            List<Point3d> ptsNext = RingOnSurface(surface, n, shift, zMiddle, seamOnU);
            for (int i = 0; i < n; i++)
            {
                dzMiddle += ptsNext[i].DistanceTo(pts[i]);
            }
            dzMiddle /= n;

            // compute average distance between ring z and ring zFinal
            double zFinal = z + dzAdd;
            double dzFinal = 0.0;
            ptsNext = RingOnSurface(surface, n, shift, zFinal, seamOnU);
            for (int i = 0; i < n; i++)
            {
                dzFinal += ptsNext[i].DistanceTo(pts[i]);
            }
            dzFinal /= n;

            // linear interpolation
            double dzTarget = (2.0 / System.Math.Sqrt(3)) * 0.5 * averageDist; //from center of hexagon to vertex
            if (!orientSideAlongSeam) {
                dzTarget = (1.0 / System.Math.Sqrt(3)) * 0.5 * averageDist; //from center of hexagon to side
            }
            // The target and the two (distance, z) samples go to MathTools.LinearInterPolate, and
            // its value is returned as the next height.
            z = MathTools.LinearInterPolate(dzTarget, dzMiddle, zMiddle, dzFinal, zFinal);
            return z;
        }

        /// <summary>
        /// Places n points at around coordinates (i + 0.5)/n when shift is set and i/n otherwise,
        /// so n 4 with shift gives 0.125, 0.375, 0.625 and 0.875.
        /// </summary>
        public static List<Point3d> RingOnSurface(Surface surface, int n, bool shift, double z, bool seamOnU)
        {
            double decal = 0.5;
            double u;
            double du = 1.0 / n;
            if (!shift)
            {
                decal = 0;
            }

            List<Point3d> result = new List<Point3d>();
            double U;
            double V;
            for (int i = 0; i < n; i++)
            {
                u = i * du + decal * du;
                if (seamOnU)
                {
                    U = u;
                    V = z;
                }
                else {
                    U = z;
                    V = u;
                }
                result.Add(EvaluatePoint(surface, U, V, seamOnU));
            }
            return result;
        }

        private static Point3d EvaluatePointXY(Surface surface, double x, double z, bool seamOnU)
        {
            double u;
            double v;
            if (seamOnU)
            {
                u = x;
                v = z;
            }
            else
            {
                u = z;
                v = x;
            }

            return EvaluatePoint(surface, u, v, seamOnU);
        }

        /// <summary>
        /// Only the around coordinate is wrapped, so −0.05 becomes 0.95 and 1.0 becomes 0; the
        /// height goes to PointAt as given.
        /// </summary>
        private static Point3d EvaluatePoint(Surface surface, double u, double v, bool seamOnU)
        {
            if (seamOnU)
            {
                u = (u + 1.0) % 1.0;
            }
            else
            {
                v = (v + 1.0) % 1.0;
            }

            return surface.PointAt(u, v);
        }

    }
}
