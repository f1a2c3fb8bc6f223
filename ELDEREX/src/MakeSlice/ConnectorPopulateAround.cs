/*
 * Places connector holes on a pair of slice regions and returns the matching planes for each. Both
 * strategies take the offset outline shared by the two regions and pick points on it. Each point
 * is projected onto both regions, and the first plane is oriented with a ConnectorOrient. The
 * second plane gets the same axes at its own origin, and the hole outline is stamped onto both
 * regions through AddHoles. ConnectorPopulateAround spaces points along each outline within a
 * count range, while ConnectorPopulateArea fills each outline's interior with sampled points.
 */
using ELDEREX.Cloud;
using ELDEREX.Make;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELDEREX.MakeSlice
{

    public abstract class ConnectorPopulate
    {
        /// <summary>
        /// Returns two lists of equal length; entry i in each list is the same connector as seen on
        /// region1 and on region2.
        /// </summary>
        public abstract (List<Plane> holeCurve1, List<Plane> holeCurve2) GetHolesPosition(SliceConnector sliceConnector, ConnectorOrient conectorOrient, RegionCurves region1, RegionCurves region2);
    }

    public class ConnectorPopulateAround : ConnectorPopulate
    {
        double OffsetInwardCoefficient;
        double Tolerance;
        double DistanceBetweenConnector;

        int MinNumberOfConnector;
        int MaxNumberOfConnector;

        public ConnectorPopulateAround(double distanceBetweenConnector, double offsetInwardCoefficient, double tolerance, int minNumberOfConnector = 2, int maxNumberOfConnector = 20)
        {
            this.DistanceBetweenConnector = distanceBetweenConnector;
            this.OffsetInwardCoefficient = offsetInwardCoefficient;
            this.Tolerance = tolerance;
            this.MinNumberOfConnector = minNumberOfConnector;
            this.MaxNumberOfConnector = maxNumberOfConnector;
        }

        public override (List<Plane> holeCurve1, List<Plane> holeCurve2) GetHolesPosition(SliceConnector sliceConnector, ConnectorOrient conectorOrient, RegionCurves region1, RegionCurves region2)
        {

            // The inward offset scales with the connector radius. Example: a radius of 4 and a
            // coefficient of 1.5 give 6.
            double offsetInwadInTool = sliceConnector.GetRadius() * this.OffsetInwardCoefficient;


            List<Plane> holes1 = new List<Plane>();
            List<Plane> holes2 = new List<Plane>();

            List<Curve> curvesOffset = RegionCurves.GetCommonOffsetPourtourCurve(region1, region2, offsetInwadInTool, this.Tolerance);


            foreach (var curve in curvesOffset)
            {
                var lenGth = curve.GetLength();
                // The count is length divided by spacing, truncated, then clamped to [Min, Max].
                // Example: with the defaults and a spacing of 10, a length of 95 gives 9; a length
                // of 5 gives 0, which is raised to 2; a length of 500 gives 50, which is cut to
                // 20.
                int nbrConnect = Math.Min(this.MaxNumberOfConnector, Math.Max(this.MinNumberOfConnector, (int)(lenGth / this.DistanceBetweenConnector)));

                // The division points include the curve ends, so an open curve gives nbrConnect +
                // 1 points and a closed one gives nbrConnect.
                curve.DivideByCount(nbrConnect, true, out Point3d[] pts);

                List<Curve> tailCurve = sliceConnector.GetHole2D();

                // Points are filtered by their distance from forbidden zones, using the connector
                // radius, before any hole is placed.
                foreach (Point3d p in RegionCurves.GetAwayPointFromForbiddenZone(region1, region2, curve, pts.ToList(),
                        sliceConnector.GetRadius(), this.Tolerance))
                {
                    Plane pl1 = region1.GetPlane(p);  // point here need to be project on both base
                    Plane pl2 = region2.GetPlane(p);  // as the obtained point and
                                                      // then gives respective plane in case it cut the base curve.

                    Plane pl1Final = conectorOrient.OrientPlane(pl1, region1.OuterCurve, p);
                    // Only region1's plane is oriented. Copying it and moving its origin keeps
                    // both holes turned alike, so the connector lines up across the two slices.
                    Plane pl2Final = pl1Final;
                    pl2Final.Origin = pl2.Origin;

                    holes1.Add(pl1Final);
                    holes2.Add(pl2Final);

                    // The regions are changed as holes are placed, while the loop over the outline
                    // curves is still running.
                    region1.AddHoles(tailCurve, pl1Final);
                    region2.AddHoles(tailCurve, pl2Final);
                }
            }

            return (holes1, holes2);
        }
    }

    public class ConnectorPopulateArea : ConnectorPopulate
    {
        double OffsetInwardCoefficient;
        double Tolerance;
        double DistanceBetweenConnector;

        public ConnectorPopulateArea(double distanceBetweenConnector, double offsetInwardCoefficient, double tolerance)
        {
            this.DistanceBetweenConnector = distanceBetweenConnector;
            this.OffsetInwardCoefficient = offsetInwardCoefficient;
            this.Tolerance = tolerance;
        }

        public override (List<Plane> holeCurve1, List<Plane> holeCurve2) GetHolesPosition(SliceConnector sliceConnector, ConnectorOrient conectorOrient, RegionCurves region1, RegionCurves region2)
        {

            double offsetInwadInTool = sliceConnector.GetRadius() * this.OffsetInwardCoefficient;


            List<Plane> holes1 = new List<Plane>();
            List<Plane> holes2 = new List<Plane>();

            List<Curve> curvesOffset = RegionCurves.GetCommonOffsetPourtourCurve(region1, region2, offsetInwadInTool, this.Tolerance);

            // Item1 groups the offset curves; the first curve in each group is sampled, and the
            // rest are passed to the sampler as forbidden curves.
            var res = PrintTools.SortCurves3D_2(curvesOffset, this.Tolerance, 0.01);

            List<Curve> tailCurve = sliceConnector.GetHole2D();

            foreach (var crvs in res.Item1)
            {
                // Empty groups are skipped.
                if (crvs.Count > 0)
                {
                    List<Curve> forbbidenCurves = new List<Curve>();
                    if (crvs.Count > 1)
                    {
                        for (int i = 1; i < crvs.Count; i++)
                        {
                            forbbidenCurves.Add(crvs[i]);
                        }
                    }

                    PoissonDiskSampler sampler = new PoissonDiskSampler(crvs[0], forbbidenCurves, this.DistanceBetweenConnector / 2, this.Tolerance, this.DistanceBetweenConnector, 0.01);
                    // Unlike ConnectorPopulateAround, there is no min/max count and no
                    // forbidden-zone filter here; the sampler alone decides how many points
                    // result.
                    var outPoi = sampler.Generate(10000, 30);

                    foreach (var pt in outPoi)
                    {
                        Plane pl1 = region1.GetPlane(pt);  // point here need to be project on both base
                        Plane pl2 = region2.GetPlane(pt);  // as the obtained point and



                        // The same pairing as in ConnectorPopulateAround: region1's oriented plane
                        // is reused for region2 at region2's origin.
                        Plane pl1Final = conectorOrient.OrientPlane(pl1, region1.OuterCurve, pt);
                        Plane pl2Final = pl1Final;
                        pl2Final.Origin = pl2.Origin;

                        holes1.Add(pl1Final);
                        holes2.Add(pl2Final);

                        region1.AddHoles(tailCurve, pl1Final);
                        region2.AddHoles(tailCurve, pl2Final);
                    }
                }
            }

            

            return (holes1, holes2);
        }
    }
}
