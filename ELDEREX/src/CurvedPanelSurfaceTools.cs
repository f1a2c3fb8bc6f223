/*
 * Fits a doubly curved NURBS surface to a panel mesh (meshA) that lies on a larger carrier mesh
 * (meshBig). CreateOrthogonalArcs finds meshA's longitudinal endpoints and a midpoint snapped onto
 * meshA, spans a primary arc through them, and derives a crossing secondary arc from a section of
 * meshBig cut across the primary tangent. CreateExtendedSurface sweeps translated copies of both
 * arcs into a four-sided network surface. CreateAutoExtendedSurfaceFromMeshes builds that surface
 * once unextended, measures how far meshA stands off it and builds it again with extended arcs.
 * CreateOptimizedSurfaceFromMeshes then rebuilds the result to 5x5 control points and pulls them
 * towards meshA's vertices.
 */
using System;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace ELDEREX
{
    /// <summary>
    /// Builder für arkusverformte, kreuzförmig gekrümmte gitterbasierte Panel-Trägerflächen.
    /// Orthogonale Kreise krümmen sich am nächsten Punkt in lokale Tangentenrichtungen.
    /// </summary>
    public static class SurfaceFromMeshBuilder
    {
        /// <summary>
        /// Erstellt eine optimierte Surface. 
        /// 1. Erstellt grob eine Zaun-Surface über der Orthogonal-Methode.
        /// 2. Rebuildet die Surface auf 5x5 Kontrollpunkte (Grad 3).
        /// 3. Optimiert die Kontrollpunkte iterativ auf die dichten meshA-Punkte.
        /// </summary>
        public static NurbsSurface CreateOptimizedSurfaceFromMeshes(
            Mesh meshA, 
            Mesh meshBig, 
            double safetyMarginFactor = 1.15, 
            int iterations = 10, 
            double dampingFactor = 0.5)
        {
            // 1. Erste Skizze extrahieren
            NurbsSurface rawSurface = CreateAutoExtendedSurfaceFromMeshes(meshA, meshBig, safetyMarginFactor, CurveExtensionStyle.Line);
            // A null means no usable arcs or no surface could be built from the meshes, and it is
            // passed on to the caller.
            if (rawSurface == null) return null;

            // 2. Auf 5x5 Kontrollpunkte rebuilden
            NurbsSurface rebuilt = rawSurface.Rebuild(3, 3, 5, 5);
            // If Rebuild fails, the unoptimized surface is returned instead, so null only comes
            // from the arc or surface stage.
            if (rebuilt == null) return rawSurface;

            // 3. Kontrollpunkt-Optimierung
            return OptimizeControlPoints(rebuilt, meshA, iterations, dampingFactor);
        }

        /// <summary>
        /// Each pass projects every vertex onto the current surface and spreads its residual over
        /// the control points with Gaussian weights w. Each point then moves by damping *
        /// Σ(w·residual) / Σ(w²), which is the least-squares shift of that point taken alone.
        /// Example: one vertex with w = 0.5 and residual (0,0,2) gives Σ(w·r) = (0,0,1) and Σw² =
        /// 0.25, so the shift is (0,0,4), which damping 0.5 halves to (0,0,2).
        /// </summary>
        private static NurbsSurface OptimizeControlPoints(NurbsSurface surface, Mesh mesh, int iterations, double damping)
        {
            // Works on a copy, so the input surface stays unchanged. A null or empty mesh returns
            // the input itself.
            NurbsSurface refined = surface.Duplicate() as NurbsSurface;
            if (refined == null || mesh == null || mesh.Vertices.Count == 0) return surface;

            int countU = refined.Points.CountU;
            int countV = refined.Points.CountV;
            Point3d[] meshPoints = mesh.Vertices.ToPoint3dArray();

            for (int iter = 0; iter < iterations; iter++)
            {
                // The u values are read along row 0 and the v values along column 0. That is
                // enough because each value depends only on the knot vector of its own direction.
                double[] greU = new double[countU];
                double[] greV = new double[countV];

                // The Greville points are 2-D parameter points: X is the u and Y the v parameter.
                for (int i = 0; i < countU; i++) greU[i] = refined.Points.GetGrevillePoint(i, 0).X;
                for (int j = 0; j < countV; j++) greV[j] = refined.Points.GetGrevillePoint(0, j).Y;

                // Per control point, these hold the summed weighted residuals and the summed
                // squared weights, fresh for every pass.
                var displacement = new Vector3d[countU, countV];
                var weightSum = new double[countU, countV];

                foreach (var mp in meshPoints)
                {
                    double u, v;
                    if (!refined.ClosestPoint(mp, out u, out v)) continue;

                    Point3d sp = refined.PointAt(u, v);
                    // The residual points from the surface to the vertex, so adding it moves the
                    // surface towards the mesh.
                    Vector3d diff = mp - sp;

                    double[] blendU = EvaluateBasisWeights(refined, 0, u, greU);
                    double[] blendV = EvaluateBasisWeights(refined, 1, v, greV);

                    for (int i = 0; i < countU; i++)
                    {
                        for (int j = 0; j < countV; j++)
                        {
                            // Weights at or below 0.0001 are dropped. Example: normalized
                            // distances of 0.6 in both directions give exp(-4.32)² ≈ 0.00018,
                            // which still counts.
                            double w = blendU[i] * blendV[j];
                            if (w > 0.0001)
                            {
                                displacement[i, j] += diff * w;
                                // The squared weights form the denominator of the least-squares
                                // step below.
                                weightSum[i, j] += w * w;
                            }
                        }
                    }
                }

                bool anyUpdate = false;
                for (int i = 0; i < countU; i++)
                {
                    for (int j = 0; j < countV; j++)
                    {
                        // Control points that received no weight in this pass keep their position.
                        if (weightSum[i, j] > 0.00001)
                        {
                            // Neighbouring control points each get a step sized to correct the
                            // same residual alone, so a damping factor below 1 limits their
                            // combined overshoot.
                            Vector3d movement = (displacement[i, j] / weightSum[i, j]) * damping;
                            Point3d op = refined.Points.GetControlPoint(i, j).Location;
                            refined.Points.SetPoint(i, j, op + movement);
                            anyUpdate = true;
                        }
                    }
                }
                // If no control point received weight, the surface is unchanged and further passes
                // would repeat the same result.
                if (!anyUpdate) break;
            }

            return refined;
        }

        /// <summary>
        /// Gaussian falloff exp(-12·d²), where d is the parameter distance to each Greville value
        /// divided by the domain length. Examples: d = 0 gives 1, d = 0.25 gives about 0.47 and d =
        /// 0.5 gives about 0.05. The weights are not normalized to sum to 1.
        /// </summary>
        private static double[] EvaluateBasisWeights(NurbsSurface srf, int direction, double param, double[] grevilles)
        {
            int count = grevilles.Length;
            double[] weights = new double[count];
            double t0 = srf.Domain(direction).T0;
            double span = srf.Domain(direction).T1 - t0;

            // A degenerate domain returns all-zero weights, so no vertex moves any control point.
            if (span <= 1e-9) return weights;

            for (int i = 0; i < count; i++)
            {
                double distNorm = Math.Abs(param - grevilles[i]) / span;
                weights[i] = Math.Max(0.0, Math.Exp(-12.0 * distNorm * distNorm));
            }
            return weights;
        }

        /// <summary>
        /// Erzeugt die Surface und extendiert sie automatisch, wenn die Mesh-Punkte zu weit hervorstehen.
        /// </summary>
        public static NurbsSurface CreateAutoExtendedSurfaceFromMeshes(
            Mesh meshA, 
            Mesh meshBig, 
            double safetyMarginFactor = 1.15, 
            CurveExtensionStyle extensionStyle = CurveExtensionStyle.Line)
        {
            DualArcResult arcs = CreateOrthogonalArcs(meshA, meshBig);
            if (arcs == null) return null;

            // 1. Erste, nicht extendierte Surface bauen
            NurbsSurface preliminarySurface = CreateExtendedSurface(arcs.PrimaryArc, arcs.SecondaryArc, 0.0, extensionStyle);
            if (preliminarySurface == null) return null;

            // 2. Überstand berechnen
            double requiredExtension = CalculateRequiredExtensionDistance(preliminarySurface, meshA);

            // 3. Finale Surface mit automatisch abgeleiteter Distanz bauen
            double finalDistance = requiredExtension * safetyMarginFactor;
            // Example: a required extension of 2.0 with margin 1.15 extends each arc end by 2.3. A
            // requirement of 0 leaves the arcs unextended, because extension only happens above
            // 1e-6.
            return CreateExtendedSurface(arcs.PrimaryArc, arcs.SecondaryArc, finalDistance, extensionStyle);
        }

        /// <summary>
        /// Berechnet die benötigte Distanz am jeweiligen Arc-Ende entlang der Tangente,
        /// um den weitesten Surface-Überstand von Mesh A perspektivisch korrekt zu erfassen.
        /// </summary>
        public static double CalculateRequiredExtensionDistance(NurbsSurface surface, Mesh meshA)
        {
            // Null or empty input reports that no extension is needed.
            if (surface == null || meshA == null || meshA.Vertices.Count == 0) return 0.0;

            Interval domainU = surface.Domain(0);
            Interval domainV = surface.Domain(1);
            double maxDist = 0.0;

            foreach (Point3f vertex in meshA.Vertices)
            {
                Point3d pt = (Point3d)vertex;

                if (surface.ClosestPoint(pt, out double u, out double v))
                {
                    Point3d closestPt = surface.PointAt(u, v);

                    // Projektion entlang der Tangente für Overhangs an Start-/Endpunkt-Kanten
                    if (u <= domainU.T0 || u >= domainU.T1)
                    {
                        // A closest parameter on a u bound means the vertex lies beyond that edge.
                        // IsoCurve(0, v) runs along u at fixed v, and its unit tangent measures
                        // the offset along that direction.
                        Vector3d tanU = surface.IsoCurve(0, v).TangentAt(u);
                        double projectedDist = Math.Abs((pt - closestPt) * tanU);
                        if (projectedDist > maxDist) maxDist = projectedDist;
                    }

                    if (v <= domainV.T0 || v >= domainV.T1)
                    {
                        Vector3d tanV = surface.IsoCurve(1, u).TangentAt(v);
                        double projectedDist = Math.Abs((pt - closestPt) * tanV);
                        if (projectedDist > maxDist) maxDist = projectedDist;
                    }

                    // Seitlicher Überstand über die nominelle Fläche hinaus
                    double geometricDist = pt.DistanceTo(closestPt);
                    // The straight distance is taken for every vertex, so the result is at least
                    // the largest vertex-to-surface distance.
                    if (geometricDist > maxDist) maxDist = geometricDist;
                }
            }

            return maxDist;
        }

        public static DualArcResult CreateOrthogonalArcs(Mesh meshA, Mesh meshBig)
        {
            // Null is also returned when the primary arc is degenerate, when the plane misses
            // meshBig, or when the section is too short on either side of the midpoint.
            if (meshA == null || meshBig == null || meshA.Vertices.Count < 2) return null;

            // Robuste Umstellung auf die gruppierten longitudinalen Endpunkte
            Point3d p1, p2;
            // The endpoints are the vertices with the smallest and largest projection onto the
            // direction in which the vertices spread most.
            CylindricalMeshHelper.FindLongitudinalEndPoints(meshA.Vertices.ToPoint3dArray(), out p1, out p2);

            Point3d pmid_baseline = (p1 + p2) * 0.5;
            // The chord midpoint is snapped onto meshA, so the primary arc passes through the
            // mesh.
            Point3d pmid_actual = meshA.ClosestPoint(pmid_baseline);

            Arc primaryArc = new Arc(p1, pmid_actual, p2);
            // If the snapped midpoint is collinear with p1 and p2, no arc exists.
            if (!primaryArc.IsValid) return null;

            // This is half the arc length, not the arc radius. It caps how far the secondary arc
            // reaches on each side; for example, an arc 10 long allows at most 5.
            double primaryRadius = primaryArc.Length * 0.5;

            NurbsCurve arcBase = primaryArc.ToNurbsCurve();
            arcBase.ClosestPoint(pmid_actual, out double t);
            Vector3d primaryTangent = arcBase.TangentAt(t);
            primaryTangent.Unitize();

            // A maximum distance of 0.0 leaves the closest-point search unbounded.
            MeshPoint meshPointBig = meshBig.ClosestMeshPoint(pmid_actual, 0.0);
            Vector3d bigNormal = meshBig.NormalAt(meshPointBig);
            bigNormal.Unitize();

            Vector3d secondaryDir = Vector3d.CrossProduct(primaryTangent, bigNormal);
            secondaryDir.Unitize();

            // The plane's normal is the primary tangent's component perpendicular to bigNormal, so
            // it cuts meshBig crosswise through the midpoint.
            Plane cuttingPlane = new Plane(pmid_actual, secondaryDir, bigNormal);
            Polyline[] intersections = Intersection.MeshPlane(meshBig, cuttingPlane);
            if (intersections == null || intersections.Length == 0) return null;

            Polyline bestSection = intersections[0];
            double minDistance = double.MaxValue;
            // The plane can cut meshBig into several polylines, and the one passing closest to the
            // midpoint is kept.
            foreach (var poly in intersections)
            {
                double dist = poly.ClosestPoint(pmid_actual).DistanceTo(pmid_actual);
                if (dist < minDistance)
                {
                    minDistance = dist;
                    bestSection = poly;
                }
            }

            PolylineCurve sectionCurve = new PolylineCurve(bestSection);
            if (!sectionCurve.ClosestPoint(pmid_actual, out double tMid)) return null;

            // Branch A runs from the section start to the midpoint and branch B from the midpoint
            // to the end. A branch that Trim cannot produce counts as length 0, which forces
            // safeRadius to 0 and a null result.
            Curve branchA = sectionCurve.Trim(sectionCurve.Domain.T0, tMid);
            Curve branchB = sectionCurve.Trim(tMid, sectionCurve.Domain.T1);

            double lenA = branchA?.GetLength() ?? 0.0;
            double lenB = branchB?.GetLength() ?? 0.0;

            // Example: a primary arc 10 long (limit 5) and branches 3 and 8 long give 3, so the
            // secondary arc spans 3 along the section on each side of the midpoint.
            double safeRadius = Math.Min(primaryRadius, Math.Min(lenA, lenB));
            if (safeRadius <= 1e-6) return null;

            Point3d pt2M = pmid_actual;
            Point3d pt2P = pmid_actual;

            // Branch A ends at the midpoint, so the point safeRadius before it lies at length lenA
            // - safeRadius. If a length lookup fails, the point stays at the midpoint.
            if (branchA != null && branchA.LengthParameter(lenA - safeRadius, out double tA))
                pt2M = branchA.PointAt(tA);

            if (branchB != null && branchB.LengthParameter(safeRadius, out double tB))
                pt2P = branchB.PointAt(tB);

            // Validity is not checked here. An invalid secondary arc makes CreateExtendedSurface
            // return null.
            Arc secondaryArc = new Arc(pt2M, pmid_actual, pt2P);

            return new DualArcResult
            {
                PrimaryArc = primaryArc,
                SecondaryArc = secondaryArc,
                PointP1 = p1,
                PointP2 = p2,
                PointMid = pmid_actual
            };
        }

        public static NurbsSurface CreateExtendedSurface(
            Arc primaryArc, 
            Arc secondaryArc, 
            double extensionDistance = 0.0, 
            CurveExtensionStyle extensionStyle = CurveExtensionStyle.Line)
        {
            if (!primaryArc.IsValid || !secondaryArc.IsValid) return null;

            Curve basePrimary = primaryArc.ToNurbsCurve();
            Curve baseSecondary = secondaryArc.ToNurbsCurve();

            Curve extPrimary = basePrimary;
            Curve extSecondary = baseSecondary;

            if (extensionDistance > 1e-6)
            {
                // If Extend fails, the unextended curve is kept and a smaller surface is still
                // built.
                extPrimary = basePrimary.Extend(CurveEnd.Both, extensionDistance, extensionStyle) ?? basePrimary;
                extSecondary = baseSecondary.Extend(CurveEnd.Both, extensionDistance, extensionStyle) ?? baseSecondary;
            }

            Point3d ptCenter = secondaryArc.MidPoint;
            Point3d pS_Start = extPrimary.PointAtStart;
            Point3d pS_End = extPrimary.PointAtEnd;
            Point3d pP_Start = extSecondary.PointAtStart;
            Point3d pP_End = extSecondary.PointAtEnd;

            // Each primary copy shifts by the offset from the secondary midpoint to one secondary
            // end, and each secondary copy by the offset to one primary end. The corners then
            // coincide: curveS_Start begins at pS_Start + pP_Start - ptCenter, exactly where
            // curveP_Start begins, and likewise at the other three corners.
            Vector3d trlS_Start = pP_Start - ptCenter;
            Vector3d trlS_End = pP_End - ptCenter;

            Curve curveS_Start = extPrimary.DuplicateCurve();
            curveS_Start.Translate(trlS_Start);

            Curve curveS_End = extPrimary.DuplicateCurve();
            curveS_End.Translate(trlS_End);

            Vector3d trlP_Start = pS_Start - ptCenter;
            Vector3d trlP_End = pS_End - ptCenter;

            Curve curveP_Start = extSecondary.DuplicateCurve();
            curveP_Start.Translate(trlP_Start);

            Curve curveP_End = extSecondary.DuplicateCurve();
            curveP_End.Translate(trlP_End);

            Curve[] uCurves = new Curve[] { curveS_Start, curveS_End };
            Curve[] vCurves = new Curve[] { curveP_Start, curveP_End };

            // All four edges use position continuity (0), with edge, interior and angle tolerances
            // of 0.001.
            NurbsSurface surface = NurbsSurface.CreateNetworkSurface(
                uCurves, 0, 0,
                vCurves, 0, 0,
                0.001, 0.001, 0.001,
                out _);

            // If the network surface fails, the four-edge surface from the two primary copies and
            // straight links between their ends is used instead.
            if (surface == null)
            {
                Curve extL = new Line(curveS_Start.PointAtStart, curveS_End.PointAtStart).ToNurbsCurve();
                Curve extR = new Line(curveS_Start.PointAtEnd, curveS_End.PointAtEnd).ToNurbsCurve();

                // The curves go in loop order (start copy, end link, end copy, start link), so
                // consecutive edges share endpoints.
                Brep brep = Brep.CreateEdgeSurface(new Curve[] { curveS_Start, extR, curveS_End, extL });
                if (brep != null && brep.Faces.Count > 0)
                    surface = brep.Faces[0].ToNurbsSurface();
            }

            return surface;
        }

        /// <summary>
        /// Checks every pair, O(n²), and ties keep the first pair found. points[0] is read
        /// unconditionally, so at least one point is required; a single point is returned as both
        /// outputs.
        /// </summary>
        private static void FindFarthestPoints(Point3d[] points, out Point3d p1, out Point3d p2)
        {
            double maxDistSq = -1;
            p1 = points[0];
            p2 = points[0];
            for (int i = 0; i < points.Length; i++)
            {
                for (int j = i + 1; j < points.Length; j++)
                {
                    double dSq = points[i].DistanceToSquared(points[j]);
                    if (dSq > maxDistSq)
                    {
                        maxDistSq = dSq;
                        p1 = points[i];
                        p2 = points[j];
                    }
                }
            }
        }
    }

    /// <summary>
    /// PointMid is the snapped midpoint through which both arcs pass.
    /// </summary>
    public class DualArcResult
    {
        public Arc PrimaryArc { get; set; }
        public Arc SecondaryArc { get; set; }
        public Point3d PointP1 { get; set; }
        public Point3d PointP2 { get; set; }
        public Point3d PointMid { get; set; }
    }
}
