using Clipper2Lib;
using Grasshopper;
using Grasshopper.Kernel.Data;
using ELDEREX.Cloud;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELDEREX
{

    public class RegionCurves
    {
        public Curve OuterCurve { get; private set; }
        public List<Curve> Holes { get; private set; }
        public List<Curve> ForbiddenZones { get; private set; }
        public Plane Plane { get; private set; }
        public double Tolerance { get; private set; }

        /// <summary>
        /// Takes its plane from the curve itself, so the curve must be planar. Tolerance is left at
        /// 0 here, and the outline is not projected because it already lies in that plane.
        /// </summary>
        public RegionCurves(Curve curve)
        {
            if (curve == null)
                throw new Exception("RegionCurves :curve can't be null in RegionCurves");
            if (!curve.IsClosed)
                throw new Exception("RegionCurves : curve can't be open in RegionCurves");
            this.OuterCurve = curve.DuplicateCurve();
            this.Holes = new List<Curve>();
            this.ForbiddenZones = new List<Curve>();
            if (!curve.TryGetPlane(out Plane plane))
                throw new Exception("RegionCurves : curve is not planar");
            this.Plane = plane;
        }

        /// <summary>
        /// The plane is taken as given and the outline is flattened onto it. No planarity check is
        /// needed because the projection makes the curve planar.
        /// </summary>
        public RegionCurves(Curve curve, Plane plane)
        {
            if (curve == null)
                throw new Exception("RegionCurves :curve can't be null in RegionCurves");
            if (!curve.IsClosed)
                throw new Exception("RegionCurves : curve can't be open in RegionCurves");

            this.Plane = plane;
            this.OuterCurve = curve.DuplicateCurve();
            this.OuterCurve.Transform(Transform.PlanarProjection(this.Plane));
            this.Holes = new List<Curve>();
            this.ForbiddenZones = new List<Curve>();



        }

        /// <summary>
        /// Builds through the four-argument constructor, so the outline and every hole are
        /// projected onto the new plane and the holes are also copied into ForbiddenZones. Extra
        /// forbidden zones added through AddForbiddenZone(s) are not carried over.
        /// </summary>
        public RegionCurves ProjectOnAnotherPlane(Plane plane)
        {
            return new RegionCurves(this.OuterCurve, this.Holes, plane);
        }

        /// <param name="tolerance">tolerance for closing curve</param>
        public RegionCurves(Curve curve, List<Curve> holes, Plane plane, double tolerance=0.01)
        {
            this.Tolerance=tolerance;
            if (curve == null)
                throw new Exception("RegionCurves : curve can't be null in RegionCurves");
            // MakeClosed runs on the caller's curve before it is duplicated, so an open input is
            // closed in place and the caller sees that change. Only a curve that stays open after
            // closing with Tolerance throws.
            if (!curve.IsClosed&&!curve.MakeClosed(this.Tolerance))
                throw new Exception("RegionCurves : curve can't be open in RegionCurves, and can't be closed with tolerance ="+ this.Tolerance.ToString());

            this.Plane = plane;
            this.OuterCurve = curve.DuplicateCurve();
            this.OuterCurve.Transform(Transform.PlanarProjection(this.Plane));
            this.Holes = new List<Curve>();
            this.ForbiddenZones = new List<Curve>();
            // Null or open holes are dropped rather than rejected, and each kept hole is one
            // shared projected copy in both Holes and ForbiddenZones.
            foreach (var c in holes)
            {
                if (c != null && c.IsClosed)
                {
                    var projected = c.DuplicateCurve();
                    projected.Transform(Transform.PlanarProjection(this.Plane));
                    this.Holes.Add(projected);
                    this.ForbiddenZones.Add(projected);
                }
            }
        }

        /// <summary>
        /// Unlike the plane overload, holes here are neither projected nor added to ForbiddenZones,
        /// so GetAwayPointFromForbiddenZone on this region sees no hole from this constructor. Null
        /// or open holes are skipped without an error.
        /// </summary>
        public RegionCurves(Curve curve, List<Curve> holes)
        {
            if (curve == null)
                throw new Exception("RegionCurves : curve can't be null in RegionCurves");
            if (!curve.IsClosed)
                throw new Exception("RegionCurves : curve can't be open in RegionCurves");

            this.OuterCurve = curve.DuplicateCurve();
            if (!curve.TryGetPlane(out Plane plane))
                throw new Exception("RegionCurves : curve is not planar");
            this.Plane = plane;
            this.Holes = new List<Curve>();
            this.ForbiddenZones = new List<Curve>();
            foreach (var c in holes)
                if (c != null && c.IsClosed)
                    this.Holes.Add(c.DuplicateCurve());
        }

        public List<Curve> GetCurves()
        {
            List<Curve> curves = new List<Curve>();
            curves.Add(this.OuterCurve);
            curves.AddRange(Holes);
            return curves;
        }

        /// <summary>
        /// The curve is expected in world XY and is mapped so that world XY lands on localPlane.
        /// For example, a circle at the XY origin ends up centred on localPlane.Origin. The curve
        /// is not projected onto this.Plane.
        /// </summary>
        public Plane AddHole(Curve curve_XYPlane, Plane localPlane)
        {
            var copy = curve_XYPlane.DuplicateCurve();
            copy.Transform(Transform.PlaneToPlane(Plane.WorldXY, localPlane));
            Holes.Add(copy);
            ForbiddenZones.Add(copy);
            return localPlane;
        }

        public Plane AddHoles(List<Curve> curves_XYPlane, Plane localPlane)
        {
            foreach (var curve in curves_XYPlane)
            {
                var copy = curve.DuplicateCurve();
                copy.Transform(Transform.PlaneToPlane(Plane.WorldXY, localPlane));
                Holes.Add(copy);
                ForbiddenZones.Add(copy);
            }
            return localPlane;
        }

        /// <summary>
        /// Copies are projected onto the region plane before storing, so holes given in 3D end up
        /// coplanar with the outline.
        /// </summary>
        public void AddHoles(List<Curve> curves_3D)
        {
            foreach (var curve in curves_3D)
            {
                var projectedCurve = curve.DuplicateCurve();
                projectedCurve.Transform(Transform.PlanarProjection(this.Plane));
                this.Holes.Add(projectedCurve);
                this.ForbiddenZones.Add(projectedCurve);
            }
        }

        /// <summary>
        /// Curves are stored by reference without copying or projecting. A caller that later edits
        /// or transforms them changes the zones here too.
        /// </summary>
        public void AddForbiddenZones(List<Curve> curves_3D)
        {
            foreach (var curve in curves_3D)
            {
                this.ForbiddenZones.Add(curve);
            }
        }

        public void AddForbiddenZone(Curve curve_3D)
        {
            this.ForbiddenZones.Add(curve_3D);
        }

        /// <summary>
        /// Returns a plane with the region's axes whose origin is the foot of position3D on the
        /// region plane. For example, a point 5 above the plane gives an origin 5 below it, on the
        /// plane.
        /// </summary>
        public Plane GetPlane(Point3d position3D)
        {
            this.Plane.ClosestParameter(position3D, out double u, out double v);
            return new Plane(this.Plane.PointAt(u, v), this.Plane.XAxis, this.Plane.YAxis);
        }

        public List<Curve> PutSomeRivets(int numberOfRivets, double rivetRadius_mm, double offsetDistance_mm, double coeffForRadius = 5)
        {
            double tolerance = 0.001;
            double toleranceClipper = 0.01;
            int nMax = 10000;
            int nTries = 100;
            // Clamping to at least 1 keeps the sampling spacing no smaller than one rivet radius.
            // For example, radius 2 and coeff 5 give a spacing of 10, while coeff 0.3 becomes 1
            // and gives 2.
            coeffForRadius = Math.Max(1, coeffForRadius);
            // A dense Poisson population is sampled first, then numberOfRivets well spread points
            // are picked from it. If the population is smaller, fewer rivets can come back.
            var points = Point3dTools.FarthestPointSampling(Populate(rivetRadius_mm * coeffForRadius, offsetDistance_mm, tolerance, toleranceClipper, nMax, nTries), numberOfRivets);
            var curvesRivets = new List<Curve>();
            foreach (var p in points)
            {
                Circle c = new Circle(this.Plane, p, rivetRadius_mm);
                curvesRivets.Add(c.ToNurbsCurve());
            }
            // The rivet circles become holes and forbidden zones, so a later call to PutSomeRivets
            // or Populate keeps clear of them.
            AddHoles(curvesRivets);
            return curvesRivets;
        }
        /// <summary>
        /// Generates a set of 3D points distributed using Poisson disk sampling around the region,
        /// respecting forbidden zones defined by holes and an optional offset margin.
        /// 
        /// The algorithm samples points inside an expanded version of the region (expanded by <paramref name="radius"/>),
        /// ensuring that each sample point is at least a minimum distance away from any hole or forbidden curve.
        /// The sampling is performed in the region’s local 2D plane and then projected back to 3D world space.
        /// 
        /// This ensures that the samples respect geometry boundaries, avoid protruding into forbidden areas,
        /// and include margins near curves equal to the radius of the sample disks plus the specified offset.
        /// </summary>
        /// <param name="radius">Minimum distance between sample points, and also the minimum safe margin from forbidden zones.</param>
        /// <param name="offset">Additional safety offset to keep points away from holes, in addition to the radius.</param>
        /// <param name="tolerance">Tolerance for geometric operations like intersection, offsetting, and projection.</param>
        /// <param name="toleranceClipper">Tolerance used in Clipper boolean operations (used if Clipper calls are included in the sampler).</param>
        /// <param name="nMax">Maximum number of sample points to generate.</param>
        /// <param name="nTries">Maximum number of random attempts per sample during Poisson disk sampling.</param>
        /// <returns>A list of 3D points (in world space) that are Poisson-sampled inside the region and away from forbidden zones.</returns>

        public List<Point3d> Populate(double radius, double offset, double tolerance = 0.001, double toleranceClipper = 0.01, int nMax = 10000, int nTries = 100)
        {
            // Only Holes are passed to the sampler, not ForbiddenZones, so zones added with
            // AddForbiddenZone(s) do not stop samples.
            PoissonDiskSampler poissonDiskSampler = new PoissonDiskSampler(this.OuterCurve, this.Holes, radius, tolerance, offset, toleranceClipper);
            return poissonDiskSampler.Generate(nMax, nTries);
        }

        /// <summary>
        /// Checks whether a given 3D point is at least the specified maximum distance away from the
        /// outer curve and all hole curves of the region, and is also not located inside any of the holes.
        /// 
        /// This method projects the point onto the region’s plane, verifies that it lies within the outer curve,
        /// rejects it if it is inside any hole (or on the hole boundary), and then ensures that the closest distance
        /// to both the outer and all inner curves is greater than or equal to the given maximum distance.
        /// 
        /// This ensures the point is both within the region and safely away from all forbidden zones.
        /// </summary>
        /// <param name="pt">The 3D point to test.</param>
        /// <param name="maxDistance">The minimum allowed distance from the outer boundary or holes.</param>
        /// <param name="tolerance">Geometric tolerance used for containment and distance checks.</param>
        /// <returns>True if the point is inside the region and at least <paramref name="maxDistance"/> away from all boundary curves; otherwise, false.</returns>
        public bool IsPointInsideAtDistance(Point3d pt, double maxDistance, double tolerance = 0.001)
        {
            // Project the point onto the region's plane
            this.Plane.ClosestParameter(pt, out double u, out double v);
            Point3d projectedPt = this.Plane.PointAt(u, v);

            // Check if the projected point is inside the outer curve
            if (this.OuterCurve.Contains(projectedPt, this.Plane, tolerance) != PointContainment.Inside)
                return false;

            // Check that the point is not inside any hole
            foreach (var hole in this.Holes)
            {
                PointContainment containment = hole.Contains(projectedPt, this.Plane, tolerance);
                // Coincident is rejected as well, so a point exactly on a hole boundary is invalid
                // even if maxDistance is 0.
                if (containment == PointContainment.Inside || containment == PointContainment.Coincident)
                    return false; // Point is inside or on a hole, so it's invalid
            }

            // Check if the point is at least maxDistance away from the outer curve and all inner curves
            if (this.OuterCurve.ClosestPoint(projectedPt, out double tOuter))
            {
                Point3d outerPt = this.OuterCurve.PointAt(tOuter);
                if (projectedPt.DistanceTo(outerPt) < maxDistance)
                    return false; // Point is too close to the outer curve
            }

            foreach (var inner in this.Holes)
            {
                if (inner.ClosestPoint(projectedPt, out double tInner))
                {
                    Point3d innerPt = inner.PointAt(tInner);
                    if (projectedPt.DistanceTo(innerPt) < maxDistance)
                        return false; // Point is too close to an inner curve
                }
            }

            // Point passed all checks
            return true;
        }

        /// <summary>
        /// Returns the indices of 3D points that are located within the region and at least a specified
        /// maximum distance away from the region's outer and inner boundaries.
        /// 
        /// This method iterates through the input list of points, checks each one using <see cref="IsPointInsideAtDistance"/>,
        /// and collects the indices of those that are both inside the region and sufficiently far from forbidden zones.
        /// </summary>
        /// <param name="points">The list of 3D points to evaluate.</param>
        /// <param name="maxDistance">The minimum required distance from hole and outer boundaries.</param>
        /// <param name="tolerance">The geometric tolerance used for containment and distance computations.</param>
        /// <returns>A list of zero-based indices indicating which points in the input list meet the criteria; otherwise, an empty list.</returns>
        public List<int> GetValidPointIndices(List<Point3d> points, double maxDistance, double tolerance = 0.001)
        {
            List<int> validIndices = new List<int>();

            // Null and empty input both give an empty list instead of throwing.
            if (points == null || points.Count == 0)
                return validIndices;

            for (int i = 0; i < points.Count; i++)
            {
                Point3d pt = points[i];
                // Check if the point is inside the region (excluding holes) and at least maxDistance away from the borders
                if (IsPointInsideAtDistance(pt, maxDistance, tolerance))
                    validIndices.Add(i);
            }

            return validIndices;
        }


        /// <summary>
        /// Finds the closest valid locations to each given point within the overlapping region between two curve sets (usually region + hole of 2 different objects/pieces), excluding their respective forbidden zones.
        /// 
        /// The structure of the method is that r1 is the big structure and r2 the small piece you want to add in the first one.
        /// The forbidden zones of both regions are offset, united and used to trim the curve on region 1's plane;
        /// each point is then moved to the closest point on the remaining curves.
        /// </summary>
        /// <param name="r1">RegionCurves r1 to project others points on</param>
        /// <param name="r2">RegionCurves used to extracts points to project</param>
        /// <param name="curveOnRegion1Plane">Curve to project r2 on, used because we have the points from r2 and we project them on r1 to explore valid positions in the region.</param>
        /// <param name="centers">List of 3D points to be projected into valid areas.</param>
        /// <param name="distanceFromHoles">Minimum distance required from forbidden zones (holes).</param>
        /// <param name="tolerance">Geometric tolerance used in offsetting and intersection calculations.</param>
        /// <returns>A list of adjusted 3D points aligned with the closest valid curves.</returns>
        public static List<Point3d> GetAwayPointFromForbiddenZone(RegionCurves r1, RegionCurves r2, Curve curveOnRegion1Plane, List<Point3d> centers, double distanceFromHoles, double tolerance)
        {
            // Uses ForbiddenZones rather than Holes, so extra zones count as well. Zones of r2 are
            // flattened onto r1's plane so that offset, union and trim all run in one plane.
            List<Curve> allForbiddenZones = new List<Curve>();

            // Add forbidden zone from region 1
            allForbiddenZones.AddRange(r1.ForbiddenZones);

            // Add forbidden zones from region 2, projected onto region 1's plane
            foreach (var zone in r2.ForbiddenZones)
            {
                Curve projected = zone.DuplicateCurve();
                projected.Transform(Transform.PlanarProjection(r1.Plane));
                allForbiddenZones.Add(projected);
            }

            // Offset all forbidden zones

            var offsetedCurves = new List<Curve>();
            foreach (var c in allForbiddenZones)
                offsetedCurves.AddRange(CurveTools.OffsetClosedCurve(c, r1.Plane, distanceFromHoles, CurveOffsetCornerStyle.Round, tolerance));

            // Boolean union of all forbidden zones
            var unionZones = Curve.CreateBooleanUnion(offsetedCurves, tolerance);

            // Item2 of the trim is the part of curveOnRegion1Plane that is kept as candidate
            // positions.
            var allowedZonesCurvesOnStarPlane = CurveTools.TrimWithRegion(curveOnRegion1Plane, unionZones.ToList(), r1.Plane, tolerance).Item2;

            // Project each point onto the closest curve
            List<Point3d> awayCenters = new List<Point3d>();
            foreach (var center in centers)
            {
                Point3d projectedCenter = center;
                // If no candidate curve remains, the centre comes back unchanged, even if it lies
                // inside a zone.
                double minDistance = double.MaxValue;

                foreach (var curve in allowedZonesCurvesOnStarPlane)
                {
                    curve.ClosestPoint(center, out double t);
                    Point3d pt = curve.PointAt(t);
                    double dist = pt.DistanceTo(center);
                    // Every centre snaps independently to its nearest candidate, so two centres
                    // can end up on the same point.
                    if (dist < minDistance)
                    {
                        minDistance = dist;
                        projectedCenter = pt;
                    }
                }

                awayCenters.Add(projectedCenter);
            }
            return awayCenters;
        }

        /// <summary>
        /// Finds the closest valid locations to each given point within the overlapping region between two curve sets (usually region + hole of 2 different objects/pieces), excluding their respective forbidden zones.
        /// 
        /// This method takes the region curves from region 2, offsets them to account for forbidden zones,
        /// and then projects each input point onto the nearest valid curve.
        /// This ensures that the output points remain outside of region 2
        /// its forbidden zones and respect a specified margin.
        /// </summary>
        /// <param name="r1">RegionCurves r1 to project others points on</param>
        /// <param name="r2">RegionCurves used to extracts points to project</param>
        /// <param name="curveOnRegion1Plane">Curve to project r2 on, used because we have the points from r2 and we project them on r1 to explore valid positions in the region</param>
        /// <param name="centers">List of 3D points to be projected into valid areas.</param>
        /// <param name="distanceFromHoles">Minimum distance required from forbidden zones (holes).</param>
        /// <param name="tolerance">Geometric tolerance used in offsetting and intersection calculations.</param>
        /// <returns>A list of adjusted 3D points aligned with the closest valid curves.</returns>
        public static List<Point3d> GetAwayPointFromHoles(RegionCurves r1, RegionCurves r2, Curve curveOnRegion1Plane, List<Point3d> centers, double distanceFromHoles, double tolerance)
        {
            // Same steps as the ForbiddenZones variant, but only Holes of both regions are
            // avoided.
            var allForbiddenZones = new List<Curve>();

            // Add forbidden zone from region 1
            allForbiddenZones.AddRange(r1.Holes);

            // Add forbidden zones from region 2, projected onto region 1's plane
            foreach (var zone in r2.Holes)
            {
                Curve projectedZone2 = zone.DuplicateCurve();
                projectedZone2.Transform(Transform.PlanarProjection(r1.Plane));
                allForbiddenZones.Add(projectedZone2);
            }

            // Offset all forbidden zones

            var offsetedCurves = new List<Curve>();
            foreach ( var c in allForbiddenZones)
                offsetedCurves.AddRange(CurveTools.OffsetClosedCurve(c, r1.Plane, distanceFromHoles, CurveOffsetCornerStyle.Round, tolerance));

            // Boolean union of all forbidden zones (offsetted)
            var unionZones = Curve.CreateBooleanUnion(offsetedCurves, tolerance);

            var allowedZonesCurvesOnStarPlane = CurveTools.TrimWithRegion(curveOnRegion1Plane, unionZones.ToList(), r1.Plane, tolerance).Item2;

            // Project each point onto the closest curve
            List<Point3d> awayCenters = new List<Point3d>();
            foreach (var center in centers)
            {
                // With no candidate curve left, the input centre is returned unchanged.
                Point3d projectedCenter = center;
                double minDistance = double.MaxValue;

                foreach (var curve in allowedZonesCurvesOnStarPlane)
                {
                    curve.ClosestPoint(center, out double t);
                    Point3d pt = curve.PointAt(t);
                    double dist = pt.DistanceTo(center);
                    if (dist < minDistance)
                    {
                        minDistance = dist;
                        projectedCenter = pt;
                    }
                }

                awayCenters.Add(projectedCenter);
            }
            return awayCenters;
        }

        /// <summary>
        /// Single-point form. Unlike the list form, it returns Point3d.Unset when no candidate
        /// curve survives, so callers must check IsValid.
        /// </summary>
        public static Point3d GetAwayPointFromHoles(RegionCurves r1, RegionCurves r2, Curve curveOnRegion1Plane, Point3d center, double distanceFromHoles, double tolerance)
        {
            var allForbiddenZones = new List<Curve>();

            // Add forbidden zone from region 1
            allForbiddenZones.AddRange(r1.Holes);

            // Add forbidden zones from region 2, projected onto region 1's plane
            foreach (var zone in r2.Holes)
            {
                Curve projectedZone2 = zone.DuplicateCurve();
                projectedZone2.Transform(Transform.PlanarProjection(r1.Plane));
                allForbiddenZones.Add(projectedZone2);
            }

            // Offset all forbidden zones

            var offsetedCurves = new List<Curve>();
            foreach (var c in allForbiddenZones)
                offsetedCurves.AddRange(CurveTools.OffsetClosedCurve(c, r1.Plane, distanceFromHoles, CurveOffsetCornerStyle.Round, tolerance));

            // Boolean union of all forbidden zones (offsetted)
            var unionZones = Curve.CreateBooleanUnion(offsetedCurves, tolerance);

            var allowedZonesCurvesOnStarPlane = CurveTools.TrimWithRegion(curveOnRegion1Plane, unionZones.ToList(), r1.Plane, tolerance).Item2;
            
                // Unset stays the result unless some candidate curve is found.
                Point3d projectedCenter = Point3d.Unset;
                double minDistance = double.MaxValue;

                foreach (var curve in allowedZonesCurvesOnStarPlane)
                {
                    curve.ClosestPoint(center, out double t);
                    Point3d pt = curve.PointAt(t);
                    double dist = pt.DistanceTo(center);
                    if (dist < minDistance)
                    {
                        minDistance = dist;
                        projectedCenter = pt;
                    }
                }
            
            return projectedCenter;
        }

        /// <summary>
        /// Converts a list of RegionCurves into a Grasshopper DataTree,
        /// where each branch corresponds to a RegionCurves instance.
        /// </summary>
        public static DataTree<Curve> GetAsDataTree(List<RegionCurves> regions)
        {
            // Branch i matches regions[i]. In each branch the outline comes first and the holes
            // follow in stored order.
            var tree = new DataTree<Curve>();

            for (int i = 0; i < regions.Count; i++)
            {
                var region = regions[i];

                // Add outer curve to branch i
                tree.Add(region.OuterCurve, new GH_Path(i));
                foreach (var hole in region.Holes)
                {
                    // Add all holes to the same branch
                    tree.Add(hole, new GH_Path(i));
                }

            }

            return tree;
        }


        /// <summary>
        /// Generates offset curves along the common surface between two coplanar RegionCurves.
        /// This is typically used to build smooth curves that are still inside the main region —
        /// useful for guiding inner rivets or constructing internal pieces.
        /// </summary>
        /// <param name="regionCurves1">The main region (typically the structural part).</param>
        /// <param name="regionCurves2">The secondary region (typically the one added on top).</param>
        /// <param name="offsetInward">Distance to offset inward (negative value).</param>
        /// <returns>A list of closed curves on the common region, offset.</returns>
        public static List<Curve> GetCommonOffsetPourtourCurve(RegionCurves regionCurves1, RegionCurves regionCurves2, double offsetInward, double tolerance)
        {
            var curvesOnCommonRegion = new List<Curve>();

            // r2 is flattened onto r1's plane so the boolean intersection works on coplanar
            // outlines.
            RegionCurves regionCurves2OnPlane1 = regionCurves2.ProjectOnAnotherPlane(regionCurves1.Plane);

            // Compute common surface curves
            var commonSurfacesCurves = Curve.CreateBooleanIntersection(regionCurves1.OuterCurve, regionCurves2OnPlane1.OuterCurve, tolerance);

            // No overlap, or a failed boolean, gives an empty list instead of null.
            if (commonSurfacesCurves == null || commonSurfacesCurves.Length == 0)
                return curvesOnCommonRegion;

            foreach (Curve outerCurve in commonSurfacesCurves)
            {
                // Every outline is brought to clockwise orientation relative to r1's plane, so the
                // sign of offsetInward has the same meaning for each piece.
                if (outerCurve.ClosedCurveOrientation(regionCurves1.Plane) == CurveOrientation.CounterClockwise)
                {
                    outerCurve.Reverse();
                }

                // Offset inward
                var offsetCurves = outerCurve.Offset(regionCurves1.Plane, offsetInward, tolerance, CurveOffsetCornerStyle.Sharp);
                if (offsetCurves == null || offsetCurves.Length == 0)
                    continue;

                foreach (Curve curveOffseted in offsetCurves)
                {
                    if (curveOffseted != null)
                    {
                        if (!curveOffseted.IsClosed)
                        {
                            // Closing is attempted but not checked, so a curve that stays open is
                            // still added.
                            curveOffseted.MakeClosed(tolerance);
                        }
                        curvesOnCommonRegion.Add(curveOffseted);
                    }
                }
            }
            return curvesOnCommonRegion;
        }

        /// <summary>
        /// The curve is flattened first, then trimmed by the holes, and the kept pieces are trimmed
        /// again by the outline. The hole pass keeps Item2 and the outline pass keeps Item1.
        /// </summary>
        public List<Curve> Trim(Curve curve, double tolerance)
        {
            Curve c = curve.DuplicateCurve();
            c.Transform(Transform.PlanarProjection(this.Plane));
            var curvesOnHoles = CurveTools.TrimWithRegion(c, Holes, this.Plane, tolerance).Item2;
            var curveOnOuterCurve = new List<Curve>();
            foreach (var curveH in curvesOnHoles)
            {
                var ret = CurveTools.TrimWithRegion(curveH, OuterCurve, this.Plane, tolerance);
                var allowed = ret.Item1;
                curveOnOuterCurve.AddRange(allowed);
            }
            return curveOnOuterCurve;
        }

        public Brep ToBrep(double tolerance = 0.001)
        {
            // Only the first planar brep is returned and any further ones are dropped. A null
            // return means no brep could be built.
            var breps = Rhino.Geometry.Brep.CreatePlanarBreps(GetCurves(), tolerance);
            if (breps != null && breps.Length > 0)
                return breps[0];
            return null;
        }

        public static List<Brep> ToBreps(List<RegionCurves> regions, double tolerance = 0.001)
        {
            var breps = new List<Brep>();
            // A null list gives an empty result, and regions whose brep fails are left out, so
            // indices need not match the input.
            if (regions == null) return breps;

            foreach (var r in regions)
            {
                var brep = r.ToBrep(tolerance);
                if (brep != null)
                    breps.Add(brep);
            }

            return breps;
        }

        /// <summary>
        /// Only null and open curves are discarded. The plane is fitted to the closed curves and
        /// then used for every containment test and for the regions built.
        /// </summary>
        public static List<RegionCurves> GetRegionsFromCurves(List<Curve> curves, double tolerance)
        {
            List<RegionCurves> regions = new List<RegionCurves>();

            if (curves == null || curves.Count == 0)
                return regions;

            // Step 1: Filter closed curves
            var closedCurves = curves.Where(c => c != null && c.IsClosed).ToList();

            // Step 2: Fit a common plane from the curves
            Plane plane = CurveTools.FitPlaneFromCurves(closedCurves, out _);

            // Step 3: Test nested containment for each curve
            var containmentDictionnary = new Dictionary<Curve, List<Curve>>();
            foreach (var c in closedCurves)
                containmentDictionnary[c] = new List<Curve>();

            for (int i = 0; i < closedCurves.Count; i++)
            {
                Curve curveA = closedCurves[i];
                // Nesting is decided from the start point alone, so a curve that crosses another
                // can count as inside or outside depending on where it starts.
                Point3d pt = curveA.PointAtStart;
                for (int j = 0; j < closedCurves.Count; j++)
                {
                    if (i == j) continue;

                    Curve curveB = closedCurves[j];
                    // A start point on curveB counts as not inside, so touching curves do not
                    // nest.
                    if (curveB.Contains(pt, plane, tolerance) == PointContainment.Inside)
                    {
                        containmentDictionnary[curveA].Add(curveB);
                    }
                }
            }

            // Step 4: Identify outer curves (even nesting levels)
            var outerCurves = containmentDictionnary
                .Where(kvp => kvp.Value.Count % 2 == 0)
                .Select(kvp => kvp.Key)
                .ToList();

            // Step 5: Identify holes (odd nesting levels)
            var holeCurves = containmentDictionnary
                .Where(kvp => kvp.Value.Count % 2 != 0)
                .Select(kvp => kvp.Key)
                .ToList();



            // Step 6: Group holeCurves to their outer parent
            var result = outerCurves.ToDictionary(o => o, o => new List<Curve>());
            foreach (var hole in holeCurves)
            {
                Point3d pt = hole.PointAtStart;
                // Find the smallest parent outer curve that contains it
                Curve bestOuter = null;
                // The containing outline with the greatest depth is the nearest one around the
                // hole. For example, a hole inside an island at depth 2 belongs to the island and
                // not to the depth 0 outline.
                int highestNestingIndex = -1;

                foreach (var outer in outerCurves)
                {
                    if (outer.Contains(pt, plane, tolerance) == PointContainment.Inside)
                    {
                        int nestDepth = containmentDictionnary[outer].Count;
                        if (nestDepth > highestNestingIndex)
                        {
                            highestNestingIndex = nestDepth;
                            bestOuter = outer;
                        }
                    }
                }

                // A hole with no containing outline is dropped without warning.
                if (bestOuter != null)
                {
                    result[bestOuter].Add(hole);
                }
            }

            // Step 7: Build RegionCurves objects
            foreach (var kvp in result)
            {
                // The plane constructor projects outline and holes onto the fitted plane and fills
                // ForbiddenZones with the holes.
                regions.Add(new RegionCurves(kvp.Key, kvp.Value, plane));
            }
            return regions;
        }


        /// <summary>
        /// Same grouping by nesting parity as the fitting overload, but it uses the given plane for
        /// the containment tests and for the resulting regions.
        /// </summary>
        public static List<RegionCurves> GetRegionsFromCurves(List<Curve> curves, Plane plane, double tolerance)
        {
            List<RegionCurves> regions = new List<RegionCurves>();
            if (curves == null || curves.Count == 0)
                return regions;

            // Step 1: Filter closed curves
            var closedCurves = curves.Where(c => c != null && c.IsClosed).ToList();

            // Step 3: Test nested containment for each curve
            var containmentDictionnary = new Dictionary<Curve, List<Curve>>();
            foreach (var c in closedCurves)
                containmentDictionnary[c] = new List<Curve>();

            for (int i = 0; i < closedCurves.Count; i++)
            {
                Curve curveA = closedCurves[i];
                Point3d pt = curveA.PointAtStart;
                for (int j = 0; j < closedCurves.Count; j++)
                {
                    if (i == j) continue;

                    Curve curveB = closedCurves[j];
                    // A start point on the boundary is not Inside, so touching curves do not count
                    // as nested.
                    if (curveB.Contains(pt, plane, tolerance) == PointContainment.Inside)
                    {
                        containmentDictionnary[curveA].Add(curveB);
                    }
                }
            }

            // Step 4: Identify outer curves (even nesting levels)
            var outerCurves = containmentDictionnary
                .Where(kvp => kvp.Value.Count % 2 == 0)
                .Select(kvp => kvp.Key)
                .ToList();

            // Step 5: Identify holes (odd nesting levels)
            var holeCurves = containmentDictionnary
                .Where(kvp => kvp.Value.Count % 2 != 0)
                .Select(kvp => kvp.Key)
                .ToList();

            // Step 6: Group holeCurves to their outer parent
            var result = outerCurves.ToDictionary(o => o, o => new List<Curve>());
            foreach (var hole in holeCurves)
            {
                Point3d pt = hole.PointAtStart;
                // Find the smallest parent outer curve that contains it
                Curve bestOuter = null;
                // The deepest containing outline is the nearest parent. A hole with no parent is
                // dropped.
                int highestNestingIndex = -1;

                foreach (var outer in outerCurves)
                {
                    if (outer.Contains(pt, plane, tolerance) == PointContainment.Inside)
                    {
                        int nestDepth = containmentDictionnary[outer].Count;
                        if (nestDepth > highestNestingIndex)
                        {
                            highestNestingIndex = nestDepth;
                            bestOuter = outer;
                        }
                    }
                }

                if (bestOuter != null)
                {
                    result[bestOuter].Add(hole);
                }
            }

            // Step 7: Build RegionCurves objects
            foreach (var kvp in result)
            {
                regions.Add(new RegionCurves(kvp.Key, kvp.Value, plane));
            }
            return regions;
        }
    }
}
