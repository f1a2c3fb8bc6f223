/*
 * Builds strip connector plates along each open boundary loop of a main mesh, doing all of its
 * work inside the constructor. Boundary curves of the main mesh and a plane for each are extracted
 * first. One point cloud sampled from the main mesh is then filtered per curve: by height above
 * the curve's plane, by distance to sub-mesh boundaries and by distance to existing rivet planes.
 * It is also thinned so that the points' projections on the curve stay apart. Each surviving
 * point, in order along its curve, gets a strip made of 3D guide lines, a planar outline with a
 * rivet hole, and surfaces, and consecutive strips are blended into a closed loop that is joined
 * into regions and breps. Output trees use the curve index as branch path, except the sub-mesh
 * tree, which uses the sub-mesh index.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using RhinoG = Rhino.Geometry;

namespace ELDEREX.Make
{
    public class MakeStripConnectorToSubMeshes
    {
        public Mesh MainMesh { get; private set; }
        public List<Mesh> SubMeshes { get; private set; }
        public DataTree<Plane> RivetsPlane { get; private set; }
        public double SheetThickness_mm { get; private set; }
        public double CurvatureRadius_mm { get; private set; }
        public double StripWidth_mm { get; private set; }
        public double StripSpacing_mm { get; private set; }
        public double RivetMinHeight_mm { get; private set; }
        public double RivetMaxHeight_mm { get; private set; }
        public double RivetHoleRadius_mm { get; private set; }
        public double Bulge { get; private set; }
        public double InteriorOffset_mm { get; private set; }
        public double RadiusForPopulate_mm { get; private set; }
        public double Tolerance { get; private set; }

        public List<Curve> NakedCurves { get; private set; }
        public List<Plane> NakedPlanes { get; private set; }

        // Output Text & Curve
        public DataTree<Point3d> dt_possibleRivetPosition { get; private set; }
        public DataTree<Point3d> dt_selectedRivetPosition { get; private set; }
        public DataTree<Point3d> dt_projectedRivetPosition { get; private set; }
        public DataTree<Curve> dt_plates { get; private set; }
        public DataTree<Curve> dt_completeConnector_planar { get; private set; }
        public DataTree<Curve> dt_completConnectorNoStrips_planar { get; private set; }
        public DataTree<Point3d> dt_rivetPositionOnSubMeshes { get; private set; }

        // เก็บเพลตหลักที่ถูกสร้างขึ้น
        public List<RegionCurves> regions_completeConnector_planar { get; private set; }
        public List<RegionCurves> regions_completeConnectorNoStrips_planar { get; private set; }
        public DataTree<GeometryBase> dt_brep_completeConnector;
        public DataTree<GeometryBase> dt_brep_completeConnectorNoStrips;

        public MakeStripConnectorToSubMeshes(
            Mesh mainMesh, List<Mesh> subMeshes, DataTree<Plane> rivetsPlane,
            double sheetThickness_mm, double curvatureRadius_mm, double stripWidth_mm,
            double stripSpacing_mm, double rivetMinHeight_mm, double rivetMaxHeight_mm,
            double rivetHoleRadius_mm, double bulge, double interiorOffset_mm,
            double radiusForPopulate_mm, double tolerance)
        {
            MainMesh = mainMesh;
            // A null sub-mesh list becomes an empty one, so the contour loop and the
            // nearest-sub-mesh search simply find nothing instead of throwing.
            SubMeshes = subMeshes ?? new List<Mesh>();
            RivetsPlane = rivetsPlane;
            SheetThickness_mm = sheetThickness_mm;
            CurvatureRadius_mm = curvatureRadius_mm;
            StripWidth_mm = stripWidth_mm;
            StripSpacing_mm = stripSpacing_mm;
            RivetMinHeight_mm = rivetMinHeight_mm;
            RivetMaxHeight_mm = rivetMaxHeight_mm;
            RivetHoleRadius_mm = rivetHoleRadius_mm;
            Bulge = bulge;
            InteriorOffset_mm = interiorOffset_mm;
            RadiusForPopulate_mm = radiusForPopulate_mm;
            Tolerance = tolerance;

            // Initialize collections
            dt_possibleRivetPosition = new DataTree<Point3d>();
            dt_selectedRivetPosition = new DataTree<Point3d>();
            dt_projectedRivetPosition = new DataTree<Point3d>();
            dt_rivetPositionOnSubMeshes = new DataTree<Point3d>();
            dt_plates = new DataTree<Curve>();
            dt_completeConnector_planar = new DataTree<Curve>();
            dt_completConnectorNoStrips_planar = new DataTree<Curve>();
            regions_completeConnector_planar = new List<RegionCurves>();
            regions_completeConnectorNoStrips_planar = new List<RegionCurves>();
            dt_brep_completeConnector = new DataTree<GeometryBase>();
            dt_brep_completeConnectorNoStrips = new DataTree<GeometryBase>();

            // Only the curves (Item1) of the returned tuple are kept; the tuple's other item is
            // not used here.
            var curveandPolyline = MeshTools.GetNakedEdgesAsOrientedPolyline(MainMesh, 0.01);
            var nakedCurves = NakedCurves = curveandPolyline.Item1;
            // NakedPlanes must match NakedCurves index for index, since both pipeline loops read
            // NakedCurves[i] together with NakedPlanes[i]; ExtractPlanesFromCurves throws rather
            // than skip a curve.
            NakedPlanes = ExtractPlanesFromCurves(NakedCurves);

            // Run the execution pipeline
            ExecutePipeline();
        }

        private void ExecutePipeline()
        {
            int pointCloudCount = 1;
            // The cloud is sampled once and shared by every naked curve, so each curve picks its
            // candidates from the same points.
            var cloud = MeshTools.MeshPopulateFast(MainMesh, 40000, pointCloudCount);
            List<Curve> contours = new List<Curve>();
            foreach (var subMesh in SubMeshes)
            {
                // Boundary curves of all sub-meshes are pooled into one list; candidates must keep
                // half a strip width away from every one of them.
                var contour = MeshTools.GetNakedEdgesAsOrientedPolyline(subMesh, 0.01).Item1;
                contours.AddRange(contour);
            }

            // Clearance between a candidate's connecting line and any rivet origin, e.g.
            // StripWidth 12 gives 8.
            double minLineClearanceFactor = StripWidth_mm / 1.5;
            // Minimum spacing between accepted projections on the curve, one strip width plus one
            // gap, e.g. width 12 and spacing 6 give 18.
            double SpacingBw = StripSpacing_mm + StripWidth_mm;
            // Rivet planes are flattened regardless of branch, so every curve is checked against
            // every rivet plane.
            var allRivetPlanes = RivetsPlane.AllData().ToList();

            // First pass: fills dt_possibleRivetPosition, dt_selectedRivetPosition and
            // dt_projectedRivetPosition for every curve before any plate is built.
            for (int i = 0; i < NakedCurves.Count; i++)
            {
                Curve curve = NakedCurves[i];
                Plane plane = NakedPlanes[i];
                GH_Path path = new GH_Path(i);

                var filteredCandidates = FilterInitialCandidates(cloud, curve, plane, contours, allRivetPlanes, path);
                FilterAndStoreClearanceCandidates(filteredCandidates, curve, allRivetPlanes, SpacingBw, minLineClearanceFactor, path);
            }

            // Map ทุกอย่างเพื่อสร้าง Submesh Trees ก่อนลูปหลัก ให้มั่นใจว่าทุก Submesh มีโครง Tree ตรงกัน
            for (int s = 0; s < SubMeshes.Count; s++)
            {
                // Creates an empty branch for every sub-mesh index, so sub-meshes that receive no
                // rivet still keep their slot in the tree.
                dt_rivetPositionOnSubMeshes.EnsurePath(new GH_Path(s));
            }

            for (int i = 0; i < NakedCurves.Count; i++)
            {
                Curve curve = NakedCurves[i];
                Plane plane = NakedPlanes[i];
                GH_Path path = new GH_Path(i);

                // A curve whose candidates were all rejected has no branch; it becomes an empty
                // list and gets no plate, so the region lists hold entries only for curves with
                // rivets and their positions need not equal curve indices.
                var curCandidates = dt_selectedRivetPosition.Branch(path)?.ToList() ?? new List<Point3d>();
                var projectedCandidates = dt_projectedRivetPosition.Branch(path)?.ToList() ?? new List<Point3d>();

                if (curCandidates.Count != 0)
                {
                    // Candidates and projections are reordered together so that consecutive strips
                    // are neighbours along the curve, which the blend loop in BuildStripPlates
                    // depends on.
                    var sorted = SortAlongCurve(curve, curCandidates, projectedCandidates);

                    BuildStripPlates(sorted.candidates, sorted.projected, plane, path, i);
                    
                    // แมปทันทีหลังสร้างเพลต เพื่อให้ dt_rivetPositionOnSubMeshes เป็นอันดับเดียวกับ rivets และพร้อมใช้งาน
                    MapRivetsToSubMeshes(sorted.candidates);
                }
            }
        }

        private List<Point3d> FilterInitialCandidates(List<Point3d> cloud, Curve curve, Plane plane, List<Curve> contours, List<Plane> allRivetPlanes, GH_Path path)
        {
            var candidates = new List<Point3d>();
            foreach (Point3d pt in cloud)
            {
                Point3d startPt = plane.ClosestPoint(pt);
                // Signed height of the point above the curve's plane along its Z axis; points
                // below the plane give negative values and fail any positive minimum.
                double h = (pt - startPt) * plane.ZAxis;

                if (h < RivetMinHeight_mm || h > RivetMaxHeight_mm) continue;

                double t;
                if (!curve.ClosestPoint(pt, out t)) continue;
                // Drops points farther from the curve than 1.5 times the maximum rivet height,
                // e.g. beyond 30 when RivetMaxHeight is 20.
                if (curve.PointAt(t).DistanceTo(pt) > RivetMaxHeight_mm * 1.5) continue;

                bool isValid = true;

                // Check distance from internal contour lines
                foreach (Curve c in contours)
                {
                    double cT;
                    c.ClosestPoint(pt, out cT);
                    if (c.PointAt(cT).DistanceTo(pt) < StripWidth_mm / 2) { isValid = false; break; }
                }
                
                // Check distance from existing Rivet planes
                if (isValid)
                {
                    foreach (Plane rPlane in allRivetPlanes)
                    {
                        // A candidate closer to an existing rivet origin than one full strip width
                        // is rejected.
                        if (pt.DistanceTo(rPlane.Origin) < StripWidth_mm) { isValid = false; break; }
                    }
                }

                if (isValid)
                {
                    candidates.Add(pt);
                    // Every point passing these tests is recorded as a possible position, even if
                    // the spacing pass later drops it.
                    dt_possibleRivetPosition.Add(pt, path);
                }
            }
            return candidates;
        }

        private void FilterAndStoreClearanceCandidates(List<Point3d> candidates, Curve curve, List<Plane> allRivetPlanes, double minRequiredDistance, double minLineClearance, GH_Path path)
        {
            var acceptedProjections = new List<Point3d>();
            foreach (var cand in candidates)
            {
                if (!curve.ClosestPoint(cand, out double curveT)) continue;
                var projPt = curve.PointAt(curveT);

                // Greedy thinning: candidates are tested in cloud order, and a candidate is kept
                // only if its projection is at least minRequiredDistance from every projection
                // already kept, so earlier cloud points win.
                if (acceptedProjections.Any(accProj => projPt.DistanceTo(accProj) < minRequiredDistance)) continue;

                var line = new Line(cand, projPt);
                bool lineHasConflict = false;

                foreach (var rPlane in allRivetPlanes)
                {
                    // Clamping the parameter to [0,1] measures distance to the segment between
                    // candidate and projection, not to the infinite line.
                    double centerT = Math.Max(0, Math.Min(1, line.ClosestParameter(rPlane.Origin)));
                    if (line.PointAt(centerT).DistanceTo(rPlane.Origin) < minLineClearance)
                    {
                        lineHasConflict = true;
                        break;
                    }
                }

                if (!lineHasConflict)
                {
                    acceptedProjections.Add(projPt);
                    // Candidate and projection are appended together, so both branches of a path
                    // stay the same length and the same order.
                    dt_selectedRivetPosition.Add(cand, path);
                    dt_projectedRivetPosition.Add(projPt, path);
                }
            }
        }

        private (List<Point3d> candidates, List<Point3d> projected) SortAlongCurve(Curve curve, List<Point3d> candidates, List<Point3d> projected)
        {
            var chainPoints = new List<(Point3d cand, Point3d proj, double t)>();
            for (int j = 0; j < projected.Count; j++)
            {
                // Candidates and projections are paired by index; a projection whose closest-point
                // search fails drops its pair from both lists.
                if (curve.ClosestPoint(projected[j], out double t))
                {
                    chainPoints.Add((candidates[j], projected[j], t));
                }
            }

            // Ascending curve parameter gives the order along the curve starting from its seam.
            var sortedChain = chainPoints.OrderBy(item => item.t).ToList();
            return (
                sortedChain.Select(s => s.cand).ToList(),
                sortedChain.Select(s => s.proj).ToList()
            );
        }

        private void BuildStripPlates(List<Point3d> candidates, List<Point3d> projected, Plane plane, GH_Path path, int index)
        {
            var planarCurves = new List<Curve>();
            var planarCurve_rivetHoles = new List<Curve>();

            // For each rivet point, a local frame is built from the main mesh normal at that point
            // and the Z axis of the curve's plane.
            for (int i = 0; i < candidates.Count; i++)
            {
                Point3d cand = candidates[i];
                MeshPoint mp = MainMesh.ClosestMeshPoint(cand, 0.0);
                Vector3d normal = MainMesh.NormalAt(mp);
                normal.Unitize();

                // Width direction of the strip, perpendicular to both the plane normal and the
                // mesh normal, so it lies in the curve's plane.
                Vector3d stripYDir = Vector3d.CrossProduct(plane.ZAxis, normal);
                stripYDir.Unitize();

                // Direction along the mesh surface, at right angles to the strip width, used to
                // run the strip toward the plane.
                Vector3d tangentStrip3d = Vector3d.CrossProduct(stripYDir, normal);
                tangentStrip3d.Unitize();

                // Offset คำนวณฉากหลัง
                cand.Transform(Transform.Translation(-normal * SheetThickness_mm));
                Line lineStrip3d = new Line(cand, cand + tangentStrip3d);
                // The parameter v12 is where the tangent line meets the curve's plane; the boolean
                // result of the intersection is not checked.
                Rhino.Geometry.Intersect.Intersection.LinePlane(lineStrip3d, plane, out double v12);

                Point3d proj12On = lineStrip3d.PointAt(v12);
                Point3d proj12 = proj12On - (normal * SheetThickness_mm);
                // The intersection point is moved one thickness against the normal and then
                // snapped back onto the plane, so proj12 always lies on the plane.
                proj12 = plane.ClosestPoint(proj12);

                Vector3d lineToMain = proj12 - cand;
                lineToMain.Unitize();

                double dist_cand_proj12 = cand.DistanceTo(proj12);
                Vector3d stripZDir = Vector3d.CrossProduct(stripYDir, plane.ZAxis);
                stripZDir.Unitize();

                double hypoAngle = Vector3d.VectorAngle(plane.ZAxis, normal);
                // Half of the angle left over between the plane normal and the mesh normal.
                double t = (Math.PI - hypoAngle) / 2.0;

                // Bend setback. Example: with normals at 90 degrees, hypoAngle is pi/2 and t is
                // pi/4, so tan(t) is 1 and r = CurvatureRadius/(pi/2); CurvatureRadius 5 gives r
                // about 3.18.
                double r = CurvatureRadius_mm * Math.Tan(t) / (Math.PI - hypoAngle);
                // Straight length left between the candidate and the start of the bend.
                double dMC = dist_cand_proj12 - r;

                // Segment one strip width long, centred on the point and running along stripYDir.
                Curve ptA = new LineCurve(cand - stripYDir * (StripWidth_mm / 2.0), cand + stripYDir * (StripWidth_mm / 2.0));
                Curve ptLine_fromCand = ptA.DuplicateCurve();
                ptLine_fromCand.Transform(Transform.Translation(lineToMain * dMC));

                Curve ptB = new LineCurve(proj12 - stripYDir * (StripWidth_mm / 2.0), proj12 + stripYDir * (StripWidth_mm / 2.0));
                Curve ptLine_surface = ptB.DuplicateCurve();
                // Segment at the plane moved back by the bend setback r, marking where the strip
                // meets the bend.
                ptLine_surface.Transform(Transform.Translation(-stripZDir * r));

                Curve line1 = ptLine_surface.DuplicateCurve();
                // line1 lies one curvature radius beyond ptLine_surface along stripZDir, and line2
                // lies a further dMC beyond that, giving the flat length of the strip in the
                // plane.
                line1.Translate(stripZDir * CurvatureRadius_mm);

                Curve line2 = ptLine_surface.DuplicateCurve();
                line2.Translate(stripZDir * (CurvatureRadius_mm + dMC));

                // store 3d lines
                dt_plates.Add(line2, path);
                dt_plates.Add(line1, path);
                dt_plates.Add(ptB, path);
                dt_plates.Add(ptLine_surface, path);

                // connector part without strips
                planarCurves.Add(ptLine_surface);
                dt_completConnectorNoStrips_planar.Add(ptLine_surface, path);

                //complet connector
                dt_completeConnector_planar.Add(new LineCurve(line1.PointAtStart, line2.PointAtStart), path);
                dt_completeConnector_planar.Add(new LineCurve(line2.PointAtEnd, line1.PointAtEnd), path);
                dt_completeConnector_planar.Add(new ArcCurve(new Arc(line2.PointAtStart, line2.PointAtStart - line1.PointAtStart, line2.PointAtEnd)), path);
                dt_completeConnector_planar.Add(new ArcCurve(new Arc(ptLine_surface.PointAtStart, stripYDir, line1.PointAtStart)), path);
                dt_completeConnector_planar.Add(new ArcCurve(new Arc(ptLine_surface.PointAtEnd, -stripYDir, line1.PointAtEnd)), path);

                // The rivet hole is a circle in the curve's plane, centred at the midpoint of
                // line2.
                planarCurve_rivetHoles.Add(new ArcCurve(new Circle(plane, line2.PointAtNormalizedLength(0.5), RivetHoleRadius_mm)));

                Arc arc1 = new Arc(ptLine_fromCand.PointAtStart, lineToMain, ptLine_surface.PointAtStart);

                // 3D bend surface: the arc from the shifted candidate line to ptLine_surface,
                // extruded across the strip width.
                Surface sur1 = Surface.CreateExtrusion(arc1.ToNurbsCurve(), ptLine_fromCand.PointAtEnd - ptLine_fromCand.PointAtStart);
                // Flat 3D surface covering the straight part between ptA and its shifted copy,
                // extruded across the width.
                Surface sur2 = Surface.CreateExtrusion(new LineCurve(ptA.PointAtStart, ptLine_fromCand.PointAtStart), ptLine_fromCand.PointAtEnd - ptLine_fromCand.PointAtStart);

                Arc arc2 = new Arc(ptA.PointAtStart, -lineToMain, ptA.PointAtEnd);

                dt_brep_completeConnector.Add(sur1, path);
                dt_brep_completeConnector.Add(sur2, path);
                dt_brep_completeConnector.Add(Brep.CreateEdgeSurface(new List<Curve> { arc2.ToNurbsCurve(), ptA.ToNurbsCurve() }), path);
            }

            // Stich les strips point par point
            var stichedStrip = BulgeBetween(planarCurves, Bulge);
            dt_completeConnector_planar.AddRange(stichedStrip, path);
            dt_completConnectorNoStrips_planar.AddRange(stichedStrip, path);
            // The branch holds only this curve's strips, because each curve has its own path; only
            // the first joined curve becomes the region boundary.
            var joinedComplet = Curve.JoinCurves(dt_completeConnector_planar.Branch(path), Tolerance);

            if (joinedComplet != null && joinedComplet.Length > 0)
            {
                regions_completeConnector_planar.Add(new RegionCurves(joinedComplet[0], planarCurve_rivetHoles, plane, 0.01));
            }
            else
            {
                ELDEREX.SingletonLog.Instance.AddLog("MakeStripConnectorToSubMeshes : not possible to joint curves : regions_completeConnector_planar.Add(new ELDEREX.RegionCurves(joinedComplet[0], rivetHoles, plane));");
                // A failed join stops the whole build, and the exception escapes from the
                // constructor.
                throw new Exception("MakeStripConnectorToSubMeshes : not possible to joint curves : regions_completeConnector_planar.Add(new ELDEREX.RegionCurves(joinedComplet[0], rivetHoles, plane));");
            }

            var joinedBulge = Curve.JoinCurves(dt_completConnectorNoStrips_planar.Branch(path), Tolerance);
            if (joinedBulge != null && joinedBulge.Length > 0)
            {
                // Plane is a struct, so moving the copy's origin one thickness up leaves plane
                // itself unchanged.
                var planeOffset = plane;
                planeOffset.Origin += planeOffset.ZAxis * SheetThickness_mm; 

                var joinedBulgeOffsetForward = joinedBulge[0].DuplicateCurve();
                joinedBulgeOffsetForward.Transform(Transform.Translation(planeOffset.ZAxis * SheetThickness_mm));
                
                // Interior cut-out: the lifted no-strip outline offset by -InteriorOffset_mm with
                // round joins in the lifted plane.
                var joinedBulgeOffset = Clipper2Rhino.Offset(new List<Curve> { joinedBulgeOffsetForward }, planeOffset, -InteriorOffset_mm, Tolerance, Clipper2Lib.JoinType.Round, Clipper2Lib.EndType.Polygon);
                // The region added just above for this same path is the last one in the list, so
                // the cut-out becomes a hole in that region.
                regions_completeConnector_planar[regions_completeConnector_planar.Count - 1].AddHoles(joinedBulgeOffset.ToList());

                var rc = new RegionCurves(joinedBulgeOffsetForward, new List<Curve>(), planeOffset, 0.01);
                regions_completeConnectorNoStrips_planar.Add(rc);
                regions_completeConnectorNoStrips_planar[regions_completeConnectorNoStrips_planar.Count - 1].AddHoles(joinedBulgeOffset.ToList());

                // The no-strip brep sits one thickness above the curve's plane; a copy moved one
                // thickness back down is added to the full connector tree.
                Brep br = rc.ToBrep(0.001);
                dt_brep_completeConnectorNoStrips.Add(br, path);
                Brep br2 = br.DuplicateBrep();
                br2.Translate(-plane.ZAxis * SheetThickness_mm);
                dt_brep_completeConnector.Add(br2, path);
            }
        }

        /// <summary>
        /// แมปแต่ละจุด candidate เข้ากับ Submesh ที่ใกล้ที่สุด แล้วเก็บจุดที่ใกล้ที่สุดบน Submesh นั้นไว้ใน Branch ของ Submesh
        /// </summary>
        private void MapRivetsToSubMeshes(List<Point3d> candidates)
        {
            // Each point goes to the sub-mesh with the smallest closest-point distance; ties keep
            // the lower index because the comparison is strict, and null sub-meshes are skipped.
            foreach (var candidatePt in candidates)
            {
                int closestSubMeshIndex = -1;
                double min_distance = double.MaxValue;
                Point3d bestClosestPt = Point3d.Unset;

                for (int m = 0; m < SubMeshes.Count; m++)
                {
                    Mesh subMesh = SubMeshes[m];
                    if (subMesh == null) continue;

                    Point3d closest_point_on_submesh = subMesh.ClosestPoint(candidatePt);
                    double dist = candidatePt.DistanceTo(closest_point_on_submesh);

                    if (dist < min_distance)
                    {
                        min_distance = dist;
                        closestSubMeshIndex = m;
                        bestClosestPt = closest_point_on_submesh;
                    }
                }

                // If there is no sub-mesh, or all of them are null, the point is not recorded
                // anywhere.
                if (closestSubMeshIndex != -1)
                {
                    GH_Path branchPath = new GH_Path(closestSubMeshIndex);
                    // The stored point is the closest point on the sub-mesh, not the candidate
                    // itself.
                    dt_rivetPositionOnSubMeshes.Add(bestClosestPt, branchPath);
                }
            }
        }

        private void MapRivetsToSubMeshes_old(List<Point3d> candidates)
        {
            // Adds the candidate itself to branch m for each sub-mesh within RivetHoleRadius_mm of
            // it, so one point can land in several branches or in none.
            for (int m = 0; m < SubMeshes.Count; m++)
            {
                Mesh subMesh = SubMeshes[m];
                GH_Path path = new GH_Path(m);

                foreach (var candPoint in candidates)
                {
                    var closestPointOnSubMesh = subMesh.ClosestMeshPoint(candPoint, 0.000);
                    if (closestPointOnSubMesh == null) continue;
                    if (closestPointOnSubMesh.Point.DistanceTo(candPoint) < RivetHoleRadius_mm)
                    {
                        dt_rivetPositionOnSubMeshes.Add(candPoint, path);
                    }
                }
            }

        }

        private List<Plane> ExtractPlanesFromCurves(List<Curve> curves)
        {
            var planes = new List<Plane>();
            foreach (var curve in curves)
            {
                // Planarity is tested at 0.01; a non-planar curve throws rather than being
                // skipped, keeping planes aligned with curves.
                if (curve.TryGetPlane(out Plane plane, 0.01))
                {
                    // Fifty division points feed the circle fit; if the fit fails, the plane keeps
                    // the origin TryGetPlane gave it.
                    curve.DivideByCount(50, true, out Point3d[] points);
                    if (Circle.TryFitCircleToPoints(points, out Circle fitCirc))
                    {
                        Point3d closestPtOnPlane = plane.ClosestPoint(fitCirc.Center); // should be the rivet plane
                        plane.Origin = closestPtOnPlane;// we translate the plane origin to the rivet plane (in case it isn't, hopefullty it corresponds to the rivet plane)
                    }
                    planes.Add(plane);
                }
                else
                    throw new Exception("MakeStripConnectorToSubMeshes :ExtractPlanesFromCurves : can't fit a plane in curve with length =" + curve.GetLength());
            }

            return planes;
        }

        /// <summary>
        /// ดึงเลเยอร์สตริปหลัก (การกำหนด RegionCurves ที่ถูกแบ่งไว้เดี่ยวๆ)
        /// </summary>
        public List<Curve> GetPlatesCurves()
        {
            // Flattens the boundary and hole curves of every full connector region, in region
            // order.
            var plateCurves = new List<Curve>();
            foreach (var region in regions_completeConnector_planar)
            {
                plateCurves.AddRange(region.GetCurves());
            }
            return plateCurves;
        }

        public List<Curve> GetPArtialPlatesCurves()
        {
            // Same as GetPlatesCurves, but for the regions built without strips.
            var plateCurves = new List<Curve>();
            foreach (var region in regions_completeConnectorNoStrips_planar)
            {
                plateCurves.AddRange(region.GetCurves());
            }
            return plateCurves;
        }

        /// <summary>
        /// Blends the end of each curve into the start of the next, wrapping the last back to the
        /// first. For three curves the pairs are 0 to 1, 1 to 2 and 2 to 0. One curve is blended to
        /// itself, and an empty list gives no blends.
        /// </summary>
        public List<Curve> BulgeBetween(List<Curve> curves, double bulge)
        {
            BlendContinuity continuity = BlendContinuity.Tangency;

            List<Curve> tweenCurves = new List<Curve>();

            for (int i = 0; i < curves.Count; i++)
            {
                Curve curve2 = curves[i];
                Curve curve0 = curves[((i + 1) % (curves.Count))];

                // Tangent continuity with the same bulge factor at both ends of each blend.
                Curve blend = Curve.CreateBlendCurve(curve2, curve0, continuity, bulge, bulge);
                tweenCurves.Add(blend.ToNurbsCurve());
            }

            return tweenCurves;

        }
    }
}
