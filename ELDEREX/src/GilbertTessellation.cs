/*
 * Builds Gilbert-style tessellations: curves grow from their starts, and each stops where it runs
 * into a curve that reached that spot first. The three mesh methods ask one shared GeodesicPath
 * for one or more curves from each point, gathered in parallel into a ConcurrentBag. They pass
 * these to GilbertTessellation3D with velocity 1, extension style 0 and extend factor 0.
 * GilbertTessellation3D and GilbertTessellationOnPlaneXY share one scheme: extend each curve's
 * end, intersect every pair, and record each hit from both curves' side. The records are sorted by
 * arrival time or distance and replayed in order to shrink per-curve GCurve intervals, and each
 * curve is then cut.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace ELDEREX
{

    public static class GilbertTessellation
    {

        /// <summary>
        /// Fan per point: minAngle, maxAngle and nrot are indexed by point, so each needs at least
        /// points.Count entries.
        /// </summary>
        public static List<Curve> GilbertTessellationGeodesicOnMeshFan(Mesh mesh, List<Point3d> points, List<Vector3d> directions, List<double> minAngle, List<double> maxAngle, List<int> nrot, double dist, int seed, double arg_tolerance)
        {

            bool drawProjection = false;
            GeodesicPath gp = new GeodesicPath(mesh, drawProjection);
            gp.NumberOfDivisions = 20;
            gp.NumberOfIterations = 20;
            gp.MaximumDistance = dist;

            // A null or empty directions list falls back to the world X axis.
            if (directions == null)
            {
                directions = new List<Vector3d>();
            }
            if (directions.Count == 0)
            {
                directions.Add(Vector3d.XAxis);
            }
            // A short list is padded by cycling from its front, inside the caller's own list: with
            // 2 directions and 5 points it becomes d0, d1, d0, d1, d0.
            if (directions.Count < points.Count)
            {
                int N1 = directions.Count;
                for (int i = N1; i < points.Count; i++)
                {
                    directions.Add(directions[i - N1]);
                }
            }

            // The bag keeps no fixed order, so curve indices inside GilbertTessellation3D can
            // differ between runs.
            ConcurrentBag<Curve> curves = new ConcurrentBag<Curve>();

            Parallel.For(0, points.Count, i =>
            {
                Point3d p = points[i];
                MeshPoint mp = mesh.ClosestMeshPoint(p, double.MaxValue);
                Vector3d n = mesh.NormalAt(mp);
                // When the direction is close to parallel to the normal, this cross product is
                // shorter than 0.01, and Z, then Y, take the direction's place.
                Vector3d v = Vector3d.CrossProduct(directions[i], n);
                if (v.Length < 0.01)
                {
                    v = Vector3d.CrossProduct(Vector3d.ZAxis, n);
                    if (v.Length < 0.01)
                    {
                        v = Vector3d.CrossProduct(Vector3d.YAxis, n);
                    }
                }
                // For a unit normal, n × (d × n) = d − (n·d)n, the tangent-plane part of d: d =
                // (1,0,1) with n = (0,0,1) gives (1,0,0).
                v = Vector3d.CrossProduct(n, v);

                // With nrot > 1 the angles run evenly from minAngle to maxAngle, both ends
                // included: min 0, max π, nrot 3 gives 0, π/2, π. Otherwise one curve follows v
                // and the angle bounds are not used.
                if (nrot[i] > 1)
                {
                    for (int j = 0; j < nrot[i]; j++)
                    {
                        double ang = minAngle[i] + (maxAngle[i] - minAngle[i]) * j / (nrot[i] - 1);
                        // Each ray rotates a fresh copy, so v stays the base direction for every
                        // j.
                        Vector3d vi = new Vector3d(v);
                        vi.Rotate(ang, n);
                        curves.Add(gp.GeodesicCurve(p, vi));
                    }
                }
                else
                {
                    curves.Add(gp.GeodesicCurve(p, v));
                }
            });

            // One velocity for all curves makes arrival time equal arc length, and extend factor 0
            // gives an extension length of 0.
            return GilbertTessellation3D(
            curves.ToList<Curve>(),
            new List<double> { 1.0 },
            0,
            0, arg_tolerance
            );
        }

        /// <summary>
        /// Same fan as the list overload, with one angle range and one nrot shared by every point.
        /// </summary>
        public static List<Curve> GilbertTessellationGeodesicOnMeshFan(Mesh mesh, List<Point3d> points, List<Vector3d> directions, double minAngle, double maxAngle, int nrot, double dist, int seed, double arg_tolerance)
        {

            bool drawProjection = false;
            GeodesicPath gp = new GeodesicPath(mesh, drawProjection);
            gp.NumberOfDivisions = 20;
            gp.NumberOfIterations = 20;
            gp.MaximumDistance = dist;

            if (directions == null)
            {
                directions = new List<Vector3d>();
            }
            if (directions.Count == 0)
            {
                directions.Add(Vector3d.XAxis);
            }
            if (directions.Count < points.Count)
            {
                int N1 = directions.Count;
                for (int i = N1; i < points.Count; i++)
                {
                    directions.Add(directions[i - N1]);
                }
            }
            ConcurrentBag<Curve> curves = new ConcurrentBag<Curve>();

            Parallel.For(0, points.Count, i =>
            {
                Point3d p = points[i];
                MeshPoint mp = mesh.ClosestMeshPoint(p, double.MaxValue);
                Vector3d n = mesh.NormalAt(mp);
                Vector3d v = Vector3d.CrossProduct(directions[i], n);
                if (v.Length < 0.01)
                {
                    v = Vector3d.CrossProduct(Vector3d.ZAxis, n);
                    if (v.Length < 0.01)
                    {
                        v = Vector3d.CrossProduct(Vector3d.YAxis, n);
                    }
                }
                v = Vector3d.CrossProduct(n, v);

                if (nrot > 1)
                {
                    for (int j = 0; j < nrot; j++)
                    {
                        double ang = minAngle + (maxAngle - minAngle) * j / (nrot - 1);
                        Vector3d vi = new Vector3d(v);
                        vi.Rotate(ang, n);
                        curves.Add(gp.GeodesicCurve(p, vi));
                    }
                }
                else
                {
                    curves.Add(gp.GeodesicCurve(p, v));
                }
            });

            return GilbertTessellation3D(
            curves.ToList<Curve>(),
            new List<double> { 1.0 },
            0,
            0, arg_tolerance
            );
        }

        /// <summary>
        /// Spreads nrot curves evenly around each point, starting from a seeded random angle, in
        /// the mesh's tangent plane at the point's closest mesh point.
        /// </summary>
        public static List<Curve> GilbertTessellationGeodesicOnMesh(Mesh mesh, List<Point3d> points, int nrot, double dist, int seed, double arg_tolerance)
        {

            bool drawProjection = false;
            GeodesicPath gp = new GeodesicPath(mesh, drawProjection);
            gp.NumberOfDivisions = 20;
            gp.NumberOfIterations = 20;
            gp.MaximumDistance = dist;
            // Start angles are drawn in order before the parallel loop, so the same seed gives the
            // same angles.
            Random rnd = new Random(seed);
            double[] startAngles = new double[points.Count];
            for (int k = 0; k < points.Count; k++)
            {
                startAngles[k] = rnd.NextDouble() * Math.PI * 2;
            }
            ConcurrentBag<Curve> curves = new ConcurrentBag<Curve>();

            Parallel.For(0, points.Count, i =>
            {
                Point3d p = points[i];
                MeshPoint mp = mesh.ClosestMeshPoint(p, double.MaxValue);
                Vector3d n = mesh.NormalAt(mp);
                // Z × n is tangent to the mesh; where the normal is near vertical it is shorter
                // than 0.01, and X × n is used instead.
                Vector3d v = Vector3d.CrossProduct(Vector3d.ZAxis, n);
                if (v.Length < 0.01)
                {
                    v = Vector3d.CrossProduct(Vector3d.XAxis, n);
                }
                double angle = startAngles[i];
                // v is rotated in place, and each GeodesicCurve call receives a copy because
                // Vector3d is a struct; with nrot 4 the rays sit at start, +90°, +180° and +270°.
                v.Rotate(angle, n);
                curves.Add(gp.GeodesicCurve(p, v));
                if (nrot > 1)
                {
                    for (int j = 0; j < nrot - 1; j++)
                    {
                        v.Rotate(Math.PI * 2 / nrot, n);
                        curves.Add(gp.GeodesicCurve(p, v));
                    }
                }
            });

            return GilbertTessellation3D(
            curves.ToList<Curve>(),
            new List<double> { 1.0 },
            0,
            0, arg_tolerance
            );
        }


        /// <summary>
        /// Curves grow from their starts at per-curve velocities, and at each crossing the curve
        /// that arrives later is cut there. Fewer than two curves give an empty list.
        /// </summary>
        public static List<Curve> GilbertTessellation3D(List<Curve> curves, List<double> velocities, int extension, double extendFactor, double arg_tolerance)
        {
            if (curves.Count < 2) return new List<Curve>();
            if (extendFactor < 0)
            {
                extendFactor = 0;
            }
            // The caller's velocities list is edited: an empty list gets 1, and zero or negative
            // entries become 1, so every division below has a positive divisor.
            if (velocities.Count == 0)
            {
                velocities.Add(1f);
            }

            double lastVelocity = velocities[velocities.Count - 1];
            // A short list is padded with its last value, so each curve index has a velocity.
            if (velocities.Count < curves.Count)
            {
                for (int i = velocities.Count - 1; i < curves.Count; i++)
                {
                    velocities.Add(lastVelocity);
                }
            }
            for (int i = 0; i < velocities.Count; i++)
            {
                if (velocities[i] <= 0)
                {
                    velocities[i] = 1;
                }
            }

            double tolerance = arg_tolerance;

            // get bounding box for whole set of curves
            BoundingBox bbox = BoundingBox.Unset;
            foreach (Curve c in curves)
            {
                bbox.Union(c.GetBoundingBox(false));
            }
            // The diagonal of the combined bounding box scales the extension length to diam ×
            // extendFactor: a diagonal of 10 with factor 0.2 lengthens each curve's end by 2.
            double diam = bbox.Diagonal.Length;

            CurveExtensionStyle extensionStyle = CurveExtensionStyle.Line;
            // Style codes here are 0 Arc, 1 Line and 2 Smooth; any other value gives Line.
            switch (extension)
            {
                case 0:
                    extensionStyle = CurveExtensionStyle.Arc;
                    break;
                case 1:
                    extensionStyle = CurveExtensionStyle.Line;
                    break;
                case 2:
                    extensionStyle = CurveExtensionStyle.Smooth;
                    break;
                default:
                    extensionStyle = CurveExtensionStyle.Line;
                    break;
            }
            List<Curve> newCurves = new List<Curve>();
            foreach (Curve c in curves)
            {
                // Work on a duplicate so the caller's curves stay unchanged. An extended curve
                // gets domain [0, 1]; when Extend returns null, the duplicate keeps its own
                // domain.
                Curve d = c.DuplicateCurve();
                Curve c2 = d.Extend(CurveEnd.End, diam * extendFactor, extensionStyle);
                if (c2 != null)
                {
                    c2.Domain = new Interval(0, 1);
                    newCurves.Add(c2);
                }
                else
                {
                    newCurves.Add(d);
                }
            }
            List<double> list_of_dists_from_curves_starts = new List<double>();
            List<GIntersection3d> sorted_intersections = new List<GIntersection3d>();
            // gcurves is indexed like newCurves, and each GCurve copies its curve and starts with
            // the interval [0, full length].
            GCurve[] gcurves = new GCurve[curves.Count];

            // for every pair of curves, compute intersection, then make cuts
            for (int i = 0; i < newCurves.Count; i++)
            {
                gcurves[i] = new GCurve(newCurves[i], i);
                for (int j = i + 1; j < newCurves.Count; j++)
                {
                    CurveIntersections intersections = Intersection.
                                                       CurveCurve(newCurves[i],
                                                                  newCurves[j],
                                                                  tolerance,
                                                                  tolerance);
                    if (intersections != null)
                    {
                        for (int id = 0; id < intersections.Count; id++)
                        {
                            IntersectionEvent ie = intersections[id];
                            // Hits with a parameter at or below tolerance on either curve are
                            // skipped; on a domain starting at 0 this drops crossings at the curve
                            // starts, such as fan rays leaving one shared point.
                            if (ie.ParameterA > tolerance && ie.ParameterB > tolerance)
                            {
                                double t_i = ie.ParameterA;
                                double t_j = ie.ParameterB;
                                // k_i and k_j are arc lengths from each curve's start to the hit;
                                // dividing by velocity gives arrival time, so length 6 at velocity
                                // 2 is time 3.
                                double k_i = newCurves[i].GetLength
                                             (new Interval(newCurves[i].Domain.T0, t_i));
                                double k_j = newCurves[j].GetLength
                                             (new Interval(newCurves[j].Domain.T0, t_j));
                                // store the intersections with their arrival time along curve
                                GIntersection3d Ix_i = new GIntersection3d();
                                Ix_i.curve_i = i;
                                Ix_i.param_i = t_i;
                                Ix_i.dist_i = k_i;
                                Ix_i.time_i = k_i / velocities[i];
                                Ix_i.curve_j = j;
                                Ix_i.dist_j = k_j;
                                Ix_i.time_j = k_j / velocities[j];
                                Ix_i.param_j = t_j;
                                sorted_intersections.Add(Ix_i);
                                // The key list grows in step with sorted_intersections, one time_i
                                // per record, so both lists keep matching positions for the sort.
                                list_of_dists_from_curves_starts.Add(k_i / velocities[i]);

                                // put also the symmetric intersection
                                GIntersection3d Ix_j = new GIntersection3d();
                                Ix_j.curve_i = j;
                                Ix_j.dist_i = k_j;
                                Ix_j.time_i = k_j / velocities[j];
                                Ix_j.param_i = t_j;
                                Ix_j.curve_j = i;
                                Ix_j.dist_j = k_i;
                                Ix_j.time_j = k_i / velocities[i];
                                Ix_j.param_j = t_i;
                                sorted_intersections.Add(Ix_j);
                                list_of_dists_from_curves_starts.Add(k_j / velocities[j]);
                            }
                        }
                    }
                }
            }

            // sort by arrival time
            GIntersection3d[] intersection_array = sorted_intersections.ToArray();
            // Array.Sort with a key array reorders the records by their keys; the key array is a
            // temporary copy and is dropped afterwards.
            Array.Sort(list_of_dists_from_curves_starts.ToArray(), intersection_array);

            // process intersections and return curves
            for (int i = 0; i < intersection_array.Length; i++)
            {
                int icurve = intersection_array[i].curve_i;
                int jcurve = intersection_array[i].curve_j;
                double d_i = intersection_array[i].dist_i;
                double d_j = intersection_array[i].dist_j;
                double t_i = intersection_array[i].time_i;
                double t_j = intersection_array[i].time_j;

                // A record counts only while both hit distances still lie inside the two curves'
                // current intervals; a hit past a cut is skipped.
                if (gcurves[icurve].interval.IncludesParameter(d_i) &&
                    gcurves[jcurve].interval.IncludesParameter(d_j))
                {
                    // Worked case: curve 0 reaches a crossing at time 3 and curve 1 at time 5. The
                    // record keyed 3 has t_i < t_j, so curve 0's interval start rises to 3 and
                    // curve 1 is cut at length 5. The mirrored record keyed 5 has t_i ≥ t_j and
                    // can at most repeat that same cut.
                    if (t_i >= t_j)
                    {
                        double p = intersection_array[i].param_i;
                        gcurves[icurve].SetDMax(d_i, p);
                    }
                    else
                    {
                        // Raising curve i's interval start makes later records that hit curve i
                        // before this point fail the inclusion test.
                        gcurves[icurve].SetDMin(d_i);
                        double p = intersection_array[i].param_j;
                        gcurves[jcurve].SetDMax(d_j, p);
                    }
                }
            }
            // Each curve comes back as its span from paramT0 to paramT1. The list is passed to
            // SingletonLicence.Instance.ApplyLicenceToList with argument 1, and that call's list
            // is returned.
            List<Curve> result = new List<Curve>();
            foreach (GCurve gc in gcurves)
            {
                result.Add(gc.GetCurve());
            }
            return SingletonLicence.Instance.ApplyLicenceToList(result, 1);
        }


        /// <summary>
        /// GilbertTessellation
        /// </summary>
        /// <param name="curves">Input Curves</param>
        /// <param name="arg_extensionStyle">0 = Line, 1 = Arc, 2 = Smooth</param>
        /// <param name="extendFactor">Extend Factor</param>
        /// <param name="arg_tolerance">Tolerance value</param>
        public static List<Curve> GilbertTessellationOnPlaneXY
        (List<Curve> curves, int arg_extensionStyle, double extendFactor, double arg_tolerance)
        {
            // Same scheme as GilbertTessellation3D, but on curves projected to the world XY plane
            // and with no velocities, so records are ordered and compared by arc length from each
            // curve's start.
            if (curves.Count < 2) return new List<Curve>();
            if (extendFactor < 0)
            {
                extendFactor = 0;
            }

            double tolerance = arg_tolerance;

            // get bounding box for whole set of curves
            BoundingBox bbox = BoundingBox.Unset;
            foreach (Curve c in curves)
            {
                bbox.Union(c.GetBoundingBox(false));
            }
            double diam = bbox.Diagonal.Length;

            CurveExtensionStyle extensionStyle = CurveExtensionStyle.Line;
            // Style codes here differ from GilbertTessellation3D: 0 Line, 1 Arc, 2 Smooth,
            // anything else Line.
            switch (arg_extensionStyle)
            {
                case 0:
                    extensionStyle = CurveExtensionStyle.Line;
                    break;
                case 1:
                    extensionStyle = CurveExtensionStyle.Arc;
                    break;
                case 2:
                    extensionStyle = CurveExtensionStyle.Smooth;
                    break;
                default:
                    extensionStyle = CurveExtensionStyle.Line;
                    break;
            }
            List<Curve> newCurves = new List<Curve>();
            foreach (Curve c in curves)
            {
                // Projecting to WorldXY flattens every curve onto the plane, so crossings in plan
                // view count even where the inputs pass apart in 3D.
                Curve c1 = Curve.ProjectToPlane(c, Plane.WorldXY);
                Curve c2 = c1.Extend(CurveEnd.End, diam * extendFactor, extensionStyle);
                if (c2 != null)
                {
                    c2.Domain = new Interval(0, 1);
                    newCurves.Add(c2);
                }
                else
                {
                    newCurves.Add(c1);
                }
            }
            List<double> list_of_dists_from_curves_starts = new List<double>();
            List<GIntersection> sorted_intersections = new List<GIntersection>();
            GCurve[] gcurves = new GCurve[curves.Count];

            // for every pair of curves, compute intersection, then make cuts
            for (int i = 0; i < newCurves.Count; i++)
            {
                gcurves[i] = new GCurve(newCurves[i], i);
                for (int j = i + 1; j < newCurves.Count; j++)
                {
                    CurveIntersections intersections = Intersection.
                                                       CurveCurve(newCurves[i],
                                                                  newCurves[j],
                                                                  tolerance,
                                                                  tolerance);
                    if (intersections != null)
                    {
                        for (int id = 0; id < intersections.Count; id++)
                        {
                            IntersectionEvent ie = intersections[id];
                            if (ie.ParameterA > tolerance && ie.ParameterB > tolerance)
                            {
                                double t_i = ie.ParameterA;
                                double t_j = ie.ParameterB;
                                double k_i = newCurves[i].GetLength
                                             (new Interval(newCurves[i].Domain.T0, t_i));
                                double k_j = newCurves[j].GetLength
                                             (new Interval(newCurves[j].Domain.T0, t_j));
                                // store the intersections per location along curve
                                GIntersection Ix_i = new GIntersection();
                                Ix_i.curve_i = i;
                                Ix_i.param_i = t_i;
                                Ix_i.dist_i = k_i;
                                Ix_i.curve_j = j;
                                Ix_i.dist_j = k_j;
                                Ix_i.param_j = t_j;
                                sorted_intersections.Add(Ix_i);
                                list_of_dists_from_curves_starts.Add(k_i);

                                // put also the symmetric intersection
                                GIntersection Ix_j = new GIntersection();
                                Ix_j.curve_i = j;
                                Ix_j.dist_i = k_j;
                                Ix_j.param_i = t_j;
                                Ix_j.curve_j = i;
                                Ix_j.dist_j = k_i;
                                Ix_j.param_j = t_i;
                                sorted_intersections.Add(Ix_j);
                                list_of_dists_from_curves_starts.Add(k_j);
                            }
                        }
                    }
                }
            }

            // sort by distance from curve start
            GIntersection[] intersection_array = sorted_intersections.ToArray();
            // Sorting by distance alone treats every curve as growing at the same speed.
            Array.Sort(list_of_dists_from_curves_starts.ToArray(), intersection_array);

            // process intersections and return curves
            for (int i = 0; i < intersection_array.Length; i++)
            {
                int icurve = intersection_array[i].curve_i;
                int jcurve = intersection_array[i].curve_j;
                double d_i = intersection_array[i].dist_i;
                double d_j = intersection_array[i].dist_j;

                if (gcurves[icurve].interval.IncludesParameter(d_i) &&
                gcurves[jcurve].interval.IncludesParameter(d_j))
                {
                    // The curve whose start lies farther from the crossing reaches it later and is
                    // cut: with d_i 4 and d_j 7, curve i's interval start moves to 4 and curve j
                    // ends at length 7.
                    if (d_i >= d_j)
                    {
                        double p = intersection_array[i].param_i;
                        gcurves[icurve].SetDMax(d_i, p);
                    }
                    else
                    {
                        gcurves[icurve].SetDMin(d_i);
                        double p = intersection_array[i].param_j;
                        gcurves[jcurve].SetDMax(d_j, p);
                    }
                }
            }
            List<Curve> result = new List<Curve>();
            foreach (GCurve gc in gcurves)
            {
                result.Add(gc.GetCurve());
            }
            return result;
        }
    }
}
