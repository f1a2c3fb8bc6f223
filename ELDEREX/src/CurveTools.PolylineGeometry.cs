using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Geometry;
using Grasshopper.Kernel.Geometry.Voronoi;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Intersect;
using System.Runtime.ExceptionServices;

namespace ELDEREX
{
    public static partial class CurveTools
    {
        /// <summary>
        /// Getet the convex hull of a point cloud
        /// </summary>
        /// <param name="points"></param>
        /// <returns>The points of the polyline delimiting the convex hull</returns>
        public static List<Point3d> GetConvexHull2D(List<Point3d> points)
        {
            // A null input gives null, and a list of zero or one point comes back as the same list
            // instance rather than a copy.
            if (points == null) return null;

            if (points.Count <= 1)
                return points;

            // This is a monotone chain hull. A hull can hold at most n + 1 entries, the start
            // point appearing again at the end, so 2 * n slots are always enough.
            int n = points.Count;
            int k = 0;
            List<Point3d> Hull = new List<Point3d>(new Point3d[2 * n]);

            // Sort points lexicographically
            points.Sort((a, b) =>
            {
                // This sorts the caller's list in place. Z is ignored, so the hull is taken in the
                // XY projection. Equal X values are ordered by Y so the lower and upper chains
                // start and end on the same extreme points.
                if (a.X != b.X)
                {
                    return a.X.CompareTo(b.X);
                }
                return a.Y.CompareTo(b.Y);
            });

            // Build lower hull (counter clock wise
            for (int i = 0; i < n; ++i)
            {
                // A turn of zero or less pops the last point. Collinear points are therefore
                // dropped and only strict corners are kept.
                while (k >= 2 && Cross2D(Hull[k - 2], Hull[k - 1], points[i]) <= 0)
                {
                    k--;
                }
                Hull[k++] = points[i];
            }

            // Build upper hull (colock wize)
            for (int i = n - 2, t = k + 1; i >= 0; i--)
            {
                while (k >= t && Cross2D(Hull[k - 2], Hull[k - 1], points[i]) <= 0)
                {
                    k--;
                }
                Hull[k++] = points[i];
            }

            // The last entry added is the starting point again. Taking k - 1 leaves an open loop
            // without the repeated point.
            return Hull.Take(k - 1).ToList();
        }



        #region polylines

        /// <summary>
        /// Measure the signed area of the polyline given the plane
        /// </summary>
        /// <param name="polyline"></param>
        /// <param name="plane"></param>
        /// <returns>The signed area</returns>
        public static double SignedArea(Polyline polyline, Plane plane)
        {
            // Each term is the cross product of two vertex vectors measured from the plane origin,
            // projected on plane Z; this is the shoelace sum. The closing edge is only counted if
            // the last vertex repeats the first. The operands are in reverse order, so a loop
            // turning clockwise seen from plane Z gives a positive result. Example: the square
            // (0,0),(1,0),(1,1),(0,1),(0,0) on the world XY plane gives -1.
            double totalAreas = 0;
            Vector3d firstSegment = plane.Origin - polyline[0];
            for (int i = 0; i < polyline.Count - 1; i++)
            {
                Vector3d segment = plane.Origin - polyline[i + 1];
                Vector3d area = Vector3d.CrossProduct(segment, firstSegment);

                totalAreas += area * plane.ZAxis;
                firstSegment = segment;
            }
            totalAreas /= 2;
            return totalAreas; ;
        }

        /// <summary>
        /// Is the polyline closed clock wize
        /// </summary>
        /// <param name="polyline"></param>
        /// <param name="plane"></param>
        /// <returns></returns>
        public static bool IsClockWize(Polyline polyline, Plane plane)
        {
            double area = SignedArea(polyline, plane);
            // A zero area, from a degenerate or collinear loop, is reported as clockwise.
            if (area >= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fit a plane To The polyline
        /// </summary>
        /// <param name="crv"></param>
        /// <returns>A plane to the polyline.</returns>
        public static Plane FitPlane(this Polyline crv)
        {
            // Needs at least two points. The origin is the plain vertex average, so a repeated
            // closing vertex is counted twice.
            Point3d origin = Point3d.Origin;

            /* move origin to an average of all points*/
            foreach (Point3d p in crv)
                origin += p;
            origin *= (1.0 / crv.Count);

            // make 2 directions out of it using the first and second point (SUPER much like the function from rhino. quick and dirty)
            Vector3d xDir = crv[0] - origin;
            Vector3d yDir = crv[1] - origin;

            // Just in any case something is weird with  the curve. Simple corrections are made.
            Vector3d planenormal = Vector3d.CrossProduct(xDir, yDir);
            // If the first two points and the average are collinear, the cross product is zero and
            // world Z is used instead.
            if (planenormal.IsZero == true)
                planenormal = Vector3d.ZAxis;
            // The normal is flipped so it never points below world XY. This keeps planes from
            // different polylines consistently oriented.
            if (planenormal.Z < 0)
                planenormal.Reverse();

            return new Plane(origin, planenormal);
        }


        /// <summary>
        /// Simplify the polyline .
        /// This algorihm only return points of the points lists, it is not a more regular polyline.
        /// </summary>
        /// <param name="pl"></param>
        /// <param name="tolerance"></param>
        /// <returns></returns>
        public static Polyline Simplify(Polyline pl, double tolerance)
        {
            if (pl == null)
                return null;
            List<Point3d> points = Point3dTools.DouglasPeuckerReduction(pl.ToList(), tolerance);
            return new Polyline(points);
        }


        /// <summary>
        /// Convert all curves of a data tree to polylines
        /// </summary>
        /// <param name="crvs"></param>
        /// <param name="tolerance"></param>
        /// <returns></returns>
        public static DataTree<Polyline> ConvertDatatTreeCurvesToPolyline(DataTree<Curve> crvs, double tolerance)
        {
            // Output paths are {n}, the branch index, not the input tree's own paths. Curves that
            // fail conversion are dropped, so branches can come out shorter or missing.
            DataTree<Polyline> polyTree = new DataTree<Polyline>();
            for (int n = 0; n < crvs.BranchCount; n++)
            {
                var allCrvs = crvs.Branch(n);
                foreach (var c in allCrvs)
                {
                    Polyline pl;
                    if (ConvertCurveToPolyline(c, tolerance, out pl))
                    {
                        polyTree.Add(pl, new GH_Path(n));
                    }
                }
            }
            return polyTree;
        }

        /// <summary>
        /// Convert all curves from an enumerable to polylines and yield return each successfully converted polyline.
        /// </summary>
        /// <param name="crvs"></param>
        /// <param name="tolerance"></param>
        /// <returns></returns>
        public static IEnumerable<Polyline> ConvertCurvesToPolyline(this IEnumerable<Curve> crvs, double tolerance)
        {
            foreach (var c in crvs)
            {
                Polyline pl;
                if (ConvertCurveToPolyline(c, tolerance, out pl))
                {
                    yield return pl;
                }
            }
        }


        /// <summary>
        /// Convert a curve to a polyline
        /// </summary>
        /// <param name="c"></param>
        /// <param name="tolerance"></param>
        /// <param name="pl"></param>
        /// <returns></returns>
        public static bool ConvertCurveToPolyline(Curve c, double tolerance, out Polyline pl)
        {
            bool hasPoly = false;
            pl = null;

            if (c != null && c.IsValid)
            {
                // Curves that already are polylines are taken as they are and never re-sampled.
                // Zero-length results count as failures.
                if (c.TryGetPolyline(out pl))
                {
                    // Explicitly check if the polyline is non-empty and has a valid length.
                    return pl.IsValid && pl.Length >= RhinoMath.ZeroTolerance;
                }
                else
                {
                    // Arguments are: tolerance, 0.01 rad angle tolerance, minimum edge length
                    // tolerance * 5, and no maximum edge length. Edges shorter than five times the
                    // tolerance are therefore not produced.
                    var polyCurve = c.ToPolyline(tolerance, 0.01, tolerance * 5, double.MaxValue);
                    hasPoly = polyCurve != null && polyCurve.TryGetPolyline(out pl);
                }
            }
            return hasPoly;
        }

        /// <summary>
        /// Get the plane Z
        /// </summary>
        /// <param name="polyline"></param>
        /// <returns></returns>
        public static Vector3d PolylinePlaneZ(Polyline polyline)
        {
            Vector3d normal = Vector3d.Zero;
            var pl = polyline;
            // Summing the cross products of consecutive edges gives a normal that also works on
            // non-convex polylines. A straight polyline sums to zero.
            for (int i = 0; i < pl.Count - 2; i++)
            {
                Vector3d v1 = polyline[i + 1] - polyline[i];
                Vector3d v2 = polyline[i + 2] - polyline[i + 1];
                normal += Vector3d.CrossProduct(v1, v2);
            }
            // The fallback normals are perpendicular to the first segment, so they need at least
            // two distinct points. If the first segment is parallel to world X, world Y is used.
            if (!normal.Unitize())
            {
                normal = Vector3d.CrossProduct(polyline[1] - polyline[0], Vector3d.XAxis);
                if (!normal.Unitize())
                {
                    normal = Vector3d.CrossProduct(polyline[1] - polyline[0], Vector3d.YAxis);
                    normal.Unitize();
                }
            }
            return normal;
        }

        /// <summary>
        /// Get the planes of each polyline's tangent
        /// </summary>
        /// <param name="polyline"></param>
        /// <returns></returns>
        public static List<Plane> GetTangentPlanes(Polyline polyline)
        {
            var planes = new List<Plane>();
            for (int i = 0; i < polyline.Count; i++)
            {
                planes.Add(new Plane(polyline[i], GetTangentAtIndex(polyline, i)));
            }
            return planes;
        }

        /// <summary>
        /// Get the average tangent at index i og a polyline
        /// </summary>
        /// <param name="pline"></param>
        /// <param name="i"></param>
        /// <returns></returns>
        public static Vector3d GetTangentAtIndex(Polyline pline, int i)
        {
            Vector3d tangent = Vector3d.Unset;

            // Returns Vector3d.Unset for fewer than two points, so callers must check IsValid.
            if (pline.Count < 2)
            {
                return tangent;
            }
            if (i == 0)
            {
                tangent = pline[1] - pline[0];
                tangent.Unitize();
                return tangent;
            }
            if (i == pline.Count - 1)
            {
                tangent = pline[i] - pline[i - 1];
                tangent.Unitize();
                return tangent;
            }
            var vecA = pline[i] - pline[i - 1];
            var vecB = pline[i + 1] - pline[i];
            vecA.Unitize();
            vecB.Unitize();

            // At interior vertices the tangent bisects the two unit edge directions. This weights
            // both edges equally, whatever their lengths.
            tangent = vecA + vecB;
            tangent.Unitize();
            if (!tangent.IsValid)
            {
                return vecB;
            }
            return tangent;

        }

        /// <summary>
        /// Find the oriented plane of a closed polyline
        /// </summary>
        /// <param name="polyline"></param>
        /// <returns></returns>
        public static Plane GetOrientedPlaneFromClosedPolyline(this Polyline polyline)
        {
            // The last vertex is assumed to repeat the first and is skipped, so the input must be
            // closed with at least three distinct points.
            List<Point3d> pts = new List<Point3d>();
            for (int i = 0; i < polyline.Count - 1; i++)
            {
                pts.Add(polyline[i]);
            }
            Vector3d z_vector = Vector3d.Zero;
            for (int i = 0; i < pts.Count; i++)
            {
                // Each term is the cross product at one corner, with wrapped neighbours. The sum
                // points along the loop's winding normal, so the plane follows the loop's
                // orientation.
                var vectorA = pts[i] - pts[(i + 1) % pts.Count];
                var vectorB = pts[i] - pts[(i - 1 + pts.Count) % pts.Count];

                var z = Vector3d.CrossProduct(vectorA, vectorB);

                z_vector += z;
            }
            if (!z_vector.Unitize())
            {
                z_vector = Vector3d.CrossProduct(pts[1] - polyline[0], Vector3d.XAxis);
                if (!z_vector.Unitize())
                {
                    z_vector = Vector3d.CrossProduct(polyline[1] - polyline[0], Vector3d.YAxis);
                    z_vector.Unitize();
                }
            }


            Point3d origin = polyline.CenterPoint();

            // The X axis is the direction from the center to the first vertex, projected into the
            // plane: v2 = Z × v1 and v3 = v2 × Z. Plane then normalizes both axes.
            var v1 = polyline[0] - origin;
            var v2 = Vector3d.CrossProduct(z_vector, v1);
            var v3 = Vector3d.CrossProduct(v2, z_vector);

            return new Plane(origin, v3, v2);
        }

        /// <summary>
        /// Offset each segment of a closed polyline perpendicular toward it's center, keeping the connectivity between the offsetted vertices.
        /// </summary>
        /// <param name="closedPolyline"></param>
        /// <param name="distance"></param>
        /// <param name="tolerance"></param>
        /// <returns></returns>
        public static Polyline OffsetLoosePolygonPerCorner(Polyline closedPolyline, double distance, double tolerance = 1e-6)
        {
            // Check inputs
            if (closedPolyline == null || closedPolyline.Count < 3)
                throw new System.ArgumentException("CurveTools.OffsetPolygonPerCorner : Need at least 3 points for a polygon.");

            // n includes the repeated closing vertex. Only the first n - 1 vertices are offset,
            // and indices wrap modulo n - 1. For i = 0 the previous vertex is therefore n - 2, not
            // the closing duplicate.
            int n = closedPolyline.Count;
            if (closedPolyline[0].DistanceTo(closedPolyline[n - 1]) > tolerance)
                throw new System.ArgumentException("CurveTools.OffsetPolygonPerCorner : polygon must be closed");

            Plane pl = GetOrientedPlaneFromClosedPolyline(closedPolyline);

            List<Point3d> offsetVertices = new List<Point3d>(n);
            Vector3d normal = pl.ZAxis;

            for (int i = 0; i < n - 1; i++)
            {
                // previous, current and next points of the polygon
                Point3d prev = closedPolyline[(i + n - 2) % (n - 1)];
                Point3d curr = closedPolyline[i];
                Point3d next = closedPolyline[(i + 1) % (n - 1)];

                // Edge vectors
                Vector3d eNext = curr - prev;// vector from prev to curr
                Vector3d eCur = next - curr; // vector from current to next
                eNext.Unitize();
                eCur.Unitize();

                // ##Step 1 : Compute Perpandicular toward the plane center
                Vector3d Normale = Vector3d.CrossProduct(eNext, normal);
                Vector3d NormaleNext = Vector3d.CrossProduct(eCur, normal);

                // Bisector direction roughly pointing away
                Vector3d bis = Normale + NormaleNext;
                if (!bis.Unitize())
                    bis = Normale; // nearly flat corner → use normal direction

                // Distance adjustment to keep edges parallel
                if (distance < 0)
                    bis = -bis;
                // Moving along the bisector by distance / sin(half corner angle) keeps both
                // adjacent offset edges at exactly the given distance. Example: a 90° corner with
                // distance 1 gives sin 45° ≈ 0.707, so the vertex moves about 1.414. Sharp corners
                // push vertices very far out.
                double sin = Math.Sin(Vector3d.VectorAngle(eNext, -eCur, pl) / 2.0);

                double offsetDist = (Math.Abs(sin) > 1e-6) ? Math.Abs(distance) / sin : Math.Abs(distance);

                Point3d newPoint = curr + bis * offsetDist;
                offsetVertices.Add(newPoint);
            }

            // Close polyline
            offsetVertices.Add(offsetVertices[0]);

            return new Polyline(offsetVertices);
        }

        #endregion

        /// <summary>
        /// Divide curves using a constant rotation step between the unit tangents per segment.
        /// For a closed curve the start point is included. The closing point is not computed.
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="angleDegrees"></param>
        /// <param name="anglePrecisionDegre"></param>
        /// <param name="maxPoints"></param>
        /// <returns>Points , Corresponding tangent , The parameters along the curve of the divide points, The curve used to do the divisions </returns>
        public static (List<Point3d> points, List<Vector3d> tangents, List<double> parameters, Curve curve) 
            DivideCurveByCumulativeRotation(Curve curve, double angleDegrees, double anglePrecisionDegre=1, int maxPoints = 10000)
        {

            // The polyline branch is used only for true polylines that are not PolyCurves. A
            // PolyCurve made of line segments is sampled like a smooth curve.
            bool isCurvePolyline = curve.IsPolyline();
            var parameters = new List<double>();
            var points = new List<Point3d>();
            var tangents = new List<Vector3d>();

            Curve crv2use = curve;

            // on ajoute le premier point si la courbe est fermée.
            if (curve.IsClosed)
            {
                // For closed curves the start point is added before the angle check below. The
                // closing point is never added.
                curve.LengthParameter(0, out double t_i_1);
                parameters.Add(t_i_1);
                points.Add(curve.PointAt(t_i_1));
            }

            if (angleDegrees < 1e-6)
                throw new Exception("ELDEREX:CurveTools: DivideCurveByCumulativeRotation :  angleDegrees too low " + angleDegrees.ToString());

            // It is not a polyline
            if (!isCurvePolyline || curve is PolyCurve)
            {
                // Sampling uses at least 1000 samples, raised so that each sample covers about
                // anglePrecisionDegre of turning, and capped at maxPoints. Example: 3600° of total
                // turning at 1° precision gives 3600 samples.
                int numSamples = 1000;
                double totalRotation = GetCurveTotalRotationDegrees(curve, numSamples);
                if ((totalRotation / anglePrecisionDegre) > numSamples)
                {
                    numSamples = (int)(totalRotation / anglePrecisionDegre);
                }
                numSamples = Math.Min(numSamples, maxPoints);

                var div_pts = curve.DivideByCount(numSamples, true, out Point3d[] points_v2);
                double[] cumulativeAngles = new double[div_pts.Length];

                double cumulativeRotDegre = 0;
                // cumulativeAngles holds the cumulative turning angle at each sample. Samples whose
                // tangents are invalid or tiny keep the value 0.
                for (int i = 1; i < div_pts.Length; i++)
                {
                    // On calcule l'angle entre la courbe et la courbe nouvellement ajouté
                    var pt_i_0 = div_pts[i - 1];
                    var pt_i_1 = div_pts[i];

                    Vector3d tangent_0 = curve.TangentAt(pt_i_0);
                    Vector3d tangent_1 = curve.TangentAt(pt_i_1);

                    if (tangent_0.IsValid && tangent_1.IsValid && !tangent_0.IsTiny(1e-8) && !tangent_1.IsTiny(1e-8))
                    {
                        tangent_0.Unitize();
                        tangent_1.Unitize();
                        double angleRadian = Math.Acos(Math.Max(-1, Math.Min(1, tangent_0 * tangent_1)));
                        cumulativeRotDegre += angleRadian * 180 / Math.PI;
                        cumulativeAngles[i] = cumulativeRotDegre;
                    }

                }

                // The loop emits the multiples of angleDegrees that lie strictly below the total.
                // Example: a total of 95° with a 30° step gives iter 4, so points fall at 30°, 60°
                // and 90°.
                int iter = (int)(cumulativeRotDegre / angleDegrees) + 1;

                (double[] angles_corrected, double[] curve_params_corrected) = MathTools.MakeStrictlyPositiveX(cumulativeAngles, div_pts);

                // This maps cumulative angle to curve parameter by linear interpolation, so each
                // division point lies between two samples.
                var bif_f1d_params_by_x = new Function1Dto1DGridded(angles_corrected, curve_params_corrected, Interpolate.Linear, Extrapolate.Neither, Output.Infinite);

                for (int i = 1; i < iter; i++)
                {
                    double x_curr = i * angleDegrees;
                    if (x_curr < cumulativeRotDegre)
                    {
                        double t_i_0 = bif_f1d_params_by_x.Evaluate(x_curr);
                        parameters.Add(t_i_0);
                        points.Add(curve.PointAt(t_i_0));
                    }
                }
            }

            // The curve has explicit vertices
            else
            {
                if (!curve.TryGetPolyline(out Polyline pl))
                {
                    throw new Exception("ELDEREX:CurveTools: DivideCurveByCumulativeRotation :  can't convert curve to Polyline");
                }

                var polyline_curve = new PolylineCurve(pl);
                crv2use = polyline_curve;

                // Entry 0 stays 0, which is the PolylineCurve parameter of the first vertex.
                double[] curve_params_v = new double[pl.Count];
                for (int i = 1; i < pl.Count; i++)
                {
                    curve_params_v[i] = polyline_curve.Parameter(i);
                }

                // Cumulative angle in degrees
                double[] angles_v = new double[curve_params_v.Length];

                double cumulativeAngleDegrees = 0;
                double angleRadians = 0;
                for (int i = 1; i < curve_params_v.Length - 1; i++)
                {
                    var vector_0 = polyline_curve.Point(i) - polyline_curve.Point(i - 1);
                    var vector_1 = polyline_curve.Point(i + 1) - polyline_curve.Point(i);

                    angleRadians = Vector3d.VectorAngle(vector_0, vector_1);

                    cumulativeAngleDegrees += angleRadians * 180 / Math.PI;
                    angles_v[i] = cumulativeAngleDegrees;
                }
                // The end vertex gets the last turning angle added once more, so that the final
                // segment still has an increasing angle value.
                angles_v[curve_params_v.Length - 1] = cumulativeAngleDegrees + angleRadians * 180 / Math.PI;


                int iter = (int)(cumulativeAngleDegrees / angleDegrees) + 1;


                (double[] angles_corrected, double[] curve_params_corrected) = MathTools.MakeStrictlyPositiveX(angles_v, curve_params_v);

                var bif_f1d_params_by_x = new Function1Dto1DGridded(angles_corrected, curve_params_corrected, Interpolate.Linear, Extrapolate.Neither, Output.Infinite);


                for (int i = 1; i < iter; i++)
                {
                    double x_curr = i * angleDegrees;
                    // The check uses the total up to the last interior vertex, not the value
                    // extended at the end vertex.
                    if (x_curr < cumulativeAngleDegrees)
                    {
                        double t_i_1 = bif_f1d_params_by_x.Evaluate(x_curr);
                        parameters.Add(t_i_1);
                        points.Add(polyline_curve.PointAt(t_i_1));
                    }
                }

            }


            // Tangents are evaluated on crv2use. In the polyline branch that is the rebuilt
            // PolylineCurve, so at vertices they follow one segment rather than the original
            // curve.
            foreach (var param in parameters)
            {
                tangents.Add(crv2use.TangentAt(param));
            }

            return (points, tangents, parameters, crv2use);
        }

        #region Polyline bifurcation

        /// <summary>
        /// Split a polyline using a constant angle (in degrees) step of the cumulative rotation between its segments.
        /// </summary>
        /// <param name="polyline"></param>
        /// <param name="angleDegrees"></param>
        /// <returns>A list of polyline</returns>
        public static List<Polyline> PolylineCummulativeAngle(Polyline polyline, double angleDegrees)
        {
            // Steps below 0.1° are clamped to 0.1°. A polyline of two points or fewer is returned
            // whole, as a single piece.
            double thresholdAngleRad = Math.Max(angleDegrees, 0.1) * Math.PI / 180;

            List<Polyline> polylines = new List<Polyline>();
            if (polyline.Count > 2)
            {
                List<double> angles = PolylineCummulativeAngleRadians(polyline);
                polylines = SinglePassStepSampler.GetPolylines(polyline, angles, thresholdAngleRad, 1e-10);
            }
            else
            {
                polylines.Add(polyline);
            }
            return polylines;
        }

        public static List<double> PolylineCummulativeAngleRadians(Polyline polyline)
        {
            // Returns one value per vertex, starting at 0. The last value repeats the final
            // turning angle, as in DivideCurveByCumulativeRotation. Angles are unsigned, so turns
            // in both directions add up.
            List<double> cumulativeAngle = new List<double>();
            double cumulativeAngleRadians = 0;
            double angleRadians = 0;
            cumulativeAngle.Add(0);
            for (int i = 1; i < polyline.Count - 1; i++)
            {
                var vector_0 = polyline[i] - polyline[i - 1];
                var vector_1 = polyline[i + 1] - polyline[i];

                angleRadians = Vector3d.VectorAngle(vector_0, vector_1);

                cumulativeAngleRadians += angleRadians;
                cumulativeAngle.Add(cumulativeAngleRadians);
            }
            cumulativeAngle.Add(cumulativeAngleRadians + angleRadians);
            return cumulativeAngle;
        }

        public static List<double> PolylineCummulativeLength(Polyline polyline)
        {
            List<double> cumulativeLength = new List<double>();
            double cumulativeLenRadians = 0;
            cumulativeLength.Add(0);
            for (int i = 1; i < polyline.Count; i++)
            {
                var dist = polyline[i].DistanceTo(polyline[i - 1]);
                cumulativeLenRadians += dist;
                cumulativeLength.Add(cumulativeLenRadians);
            }

            return cumulativeLength;
        }
        #endregion

        #region BoundingBox

        /// <summary>
        /// Get the cumulative rotation of the curve in degrees.
        /// an Empty curve returns 0 degrees.
        /// An arc returns its angle along its length.
        /// A circle returns 360 degrees.
        /// A line returns 0 degrees.
        /// A curve returns the curvature integrated along its length.
        /// A curve with a zero length returns 0 degrees.
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="samples"></param>
        /// <returns></returns>
        public static double GetCurveTotalRotationDegrees(Curve curve, int samples = 1000)
        {
            if (curve == null)
                return 0;

            // Sample the curve and estimate the changes in direction
            double totalRotation = 0;
            double[] t = curve.DivideByCount(samples, true);
            if (t == null)
                return 0;
            for (int i = 0; i < t.Length - 1; i++)
            {
                // This is a midpoint rule: the curvature magnitude at the middle of a span times
                // the span's length. Curvature is unsigned, so an S-curve counts both of its
                // bends.
                double angle = curve.CurvatureAt((t[i] + t[i + 1]) / 2).Length * curve.GetLength(new Interval(t[i], t[i + 1]));
                totalRotation += angle;
            }
            return RhinoMath.ToDegrees(totalRotation);
        }


        /// <summary>
        /// Compute total rotation angle (in degrees)
        /// </summary>
        /// <param name="polyline"></param>
        /// <returns></returns>
        public static double GetPolylineTotalRotation(Polyline polyline)
        {
            if (polyline == null || polyline.Count < 3)
                return 0;

            double totalAngle = 0;
            // Sums the unsigned turning angle at each interior vertex. A closed convex loop
            // without its closing corner counts less than 360°.
            for (int i = 1; i < polyline.Count - 1; i++)
            {
                Vector3d v1 = polyline[i] - polyline[i - 1];
                Vector3d v2 = polyline[i + 1] - polyline[i];
                totalAngle += Vector3d.VectorAngle(v1, v2);
            }
            return RhinoMath.ToDegrees(totalAngle);
        }


        /// <summary>
        /// Trim a curve with a list of closed regions. Return [Accepted curves, excluded curves]
        /// The pieces kept by a region are accepted, the remaining pieces are trimmed by the next region.
        /// The pieces not kept by any region are excluded.
        /// </summary>
        /// <param name="arg_curvesToTrim"></param>
        /// <param name="arg_regions_closed"></param>
        /// <param name="plane"></param>
        /// <param name="arg_tolerance"></param>
        /// <returns>The accepted curves and the excluded curves</returns>
        public static (List<Curve> acceptedCurves, List<Curve> excludedCurves) TrimWithRegion(Curve arg_curvesToTrim, List<Curve> arg_regions_closed, Plane plane, double arg_tolerance)
        {
            // Regions are tried in list order. A piece kept by one region is never tested against
            // later regions. What comes back as excluded is only what no region kept. An empty
            // region list returns the input curve as excluded.
            var acceptedCurves = new List<Curve>();

            var curves_2_trim = new List<Curve>();
            curves_2_trim.Add(arg_curvesToTrim);

            foreach (var region in arg_regions_closed)
            {
                var curves_not_trimed_by_curr_region = new List<Curve>();
                foreach (var curve_2_trim in curves_2_trim)
                {
                    var (trimmed_curve, excluded_curve) = TrimWithRegion(curve_2_trim, region, plane, arg_tolerance);
                    acceptedCurves.AddRange(trimmed_curve);
                    curves_not_trimed_by_curr_region.AddRange(excluded_curve);
                }

                curves_2_trim = curves_not_trimed_by_curr_region;
            }

            return (acceptedCurves, curves_2_trim);
        }

        public static (List<Curve> acceptedCurves, List<Curve> excludedCurves) TrimWithRegion(List<Curve> arg_curvesToTrim, Curve arg_region, double arg_tolerance)
        {
            var acceptedCurves = new List<Curve>();
            var excludedCurves = new List<Curve>();

            // Every region must be closed and planar. The check happens before any curve is
            // processed, even when the list is empty.
            if (!arg_region.IsClosed)
            {
                throw new Exception("CurveTools TrimWithRegion region must be closed");
            }

            var plane = Plane.Unset;
            if (!arg_region.TryGetPlane(out plane))
            {
                throw new Exception("CurveTools TrimWithRegion region must be planar");
            }
            
            foreach (var crv in arg_curvesToTrim)
            {
                // Null or invalid curves are skipped silently and appear in neither output list.
                if (crv != null && crv.IsValid)
                {

                    var (trimmed_curve, excluded_curve) = TrimWithRegion(crv, arg_region, plane, arg_tolerance);
                    acceptedCurves.AddRange(trimmed_curve);
                    excludedCurves.AddRange(excluded_curve);
                }
            }
            return (acceptedCurves, excludedCurves);
        }



        /// <summary>
        /// If an intersection happen between a curve and the boundary, its splitted into 2 parts : exterior and interior parameters of the curves
        /// A constraint is that the set of point from the curve are treated perpendicular to the curve normal.
        /// </summary>
        /// <param name="arg_curveToTrim"></param>
        /// <param name="arg_region"></param>
        /// <param name="arg_tolerance"></param>
        /// <returns></returns>
        public static (List<Curve> acceptedCurves, List<Curve> excludedCurves) TrimWithRegion(Curve arg_curveToTrim, Curve arg_region, double arg_tolerance)
        {
            var acceptedCurves = new List<Curve>();
            var excludedCurves = new List<Curve>();

            if (arg_curveToTrim == null || !arg_curveToTrim.IsValid)
            {
                return (acceptedCurves, excludedCurves);
            }

            if (!arg_region.IsClosed)
            {
                throw new Exception("CurveTools TrimWithRegion region must be closed");
            }

            var plane = Plane.Unset;
            if (!arg_region.TryGetPlane(out plane))
            {
                throw new Exception("CurveTools TrimWithRegion region must be planar");
            }

            return TrimWithRegion(arg_curveToTrim, arg_region, plane, arg_tolerance);

        }



        /// <summary>
        /// If an intersection happen between a curve and the boundary, its splitted into 2 parts : exterior and interior parameters of the curves
        /// A constraint is that the set of point from the curve are treated perpendicular to the curve normal.
        /// </summary>
        /// <param name="arg_curveToTrim"></param>
        /// <param name="arg_region"></param>
        /// <param name="plane"></param>
        /// <param name="arg_tolerance"></param>
        /// <returns></returns>
        public static (List<Curve> acceptedCurves, List<Curve> excludedCurves) TrimWithRegion(Curve arg_curveToTrim, Curve arg_region, Plane plane, double arg_tolerance)
        {
            var acceptedCurves = new List<Curve>();
            var excludedCurves = new List<Curve>();

            // Splitting is done at the region crossings, and each piece is classified as a whole.
            // With no crossings, the whole curve is kept or excluded in one piece.
            double[] intersection_params = ELDEREX.CurveTools.IntersectCurveRegion(arg_curveToTrim, arg_region, plane, arg_tolerance);

            Curve[] curve_paths = null;
            if (intersection_params != null && intersection_params.Length > 0)
            {
                curve_paths = ELDEREX.CurveTools.ShatterCurve(arg_curveToTrim, intersection_params.ToList());
            }
            else
            {
                curve_paths = new[] { arg_curveToTrim };
            }

            foreach (var crv_path in curve_paths)
            {
                if (IsCurveInRegion(crv_path, arg_region, plane, arg_tolerance))
                {
                    acceptedCurves.Add(crv_path);
                }
                else
                {
                    excludedCurves.Add(crv_path);
                }
            }
            return (acceptedCurves, excludedCurves);
        }
        #endregion

    }
}
