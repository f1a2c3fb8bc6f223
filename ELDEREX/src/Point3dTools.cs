using Clipper2Lib;
using Rhino.Collections;
using Rhino.Geometry;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ELDEREX
{
    /// <summary>
    /// Point-set helpers on RhinoCommon types. Every method is static and stateless, and none of
    /// them changes the list it is given, except where a parameter is reassigned locally.
    /// </summary>
    public static class Point3dTools
    {



        /// <summary>
        /// Greedy Poisson-style thinning in input order. A point is kept unless an earlier kept
        /// point lies within minRadius of it, so the result depends on the order of the input. Null
        /// or empty input gives an empty list.
        /// </summary>
        public static List<Point3d> ThinPoissonPointsWithRTree(Point3d[] inputPoints, double minRadius)
        {
            var results = new List<Point3d>();

            if (inputPoints == null || inputPoints.Length == 0)
                return results;

            // Filtrage simple avec RTree
            var tree = new RTree();
            for (int i = 0; i < inputPoints.Length; i++)
            {
                // The tree id is the array index. The search callback uses it to flag entries in
                // the used array, so ids must stay equal to positions in inputPoints.
                tree.Insert(inputPoints[i], i);
            }

            var used = new bool[inputPoints.Length];

            for (int i = 0; i < inputPoints.Length; i++)
            {
                // A point flagged by an earlier kept point is skipped. Flags are set only from
                // kept points, never from skipped ones, so two skipped points can still lie closer
                // than minRadius to each other.
                if (used[i]) continue;

                // Ajout du point courant comme point conservé
                Point3d point = inputPoints[i];
                results.Add(point);

                // Suppression des points trop proches
                var sphere = new Sphere(point, minRadius);
                // Every point inside the sphere is flagged, including ones earlier in the order.
                // That does no harm because earlier indices have already been visited.
                tree.Search(sphere, (sender, args) =>
                {
                    if (args.Id != i) // Ne pas se marquer soi-même
                        used[args.Id] = true;
                });
            }

            return results;
        }
        /// <summary>
        /// List overload with the same greedy thinning as the array version. Both bodies must be
        /// kept in step when either one changes.
        /// </summary>
        public static List<Point3d> ThinPoissonPointsWithRTree(List<Point3d> inputPoints, double minRadius)
        {
            var results = new List<Point3d>();

            if (inputPoints == null || inputPoints.Count == 0)
                return results;

            // Filtrage simple avec RTree
            var tree = new RTree();
            for (int i = 0; i < inputPoints.Count; i++)
            {
                tree.Insert(inputPoints[i], i);
            }

            var used = new bool[inputPoints.Count];

            for (int i = 0; i < inputPoints.Count; i++)
            {
                if (used[i]) continue;

                // Ajout du point courant comme point conservé
                Point3d point = inputPoints[i];
                results.Add(point);

                // Suppression des points trop proches
                var sphere = new Sphere(point, minRadius);
                tree.Search(sphere, (sender, args) =>
                {
                    if (args.Id != i) // Ne pas se marquer soi-même
                        used[args.Id] = true;
                });
            }

            return results;
        }

        /// <summary>
        /// Farthest-point sampling that is seeded with inputPoints[0], so the result is
        /// deterministic. It runs in O(n·Count) time. If n &lt;= 0 or the input is empty the result
        /// is empty; if n &gt;= Count it returns a copy of the whole input.
        /// </summary>
        public static List<Point3d> FarthestPointSampling(List<Point3d> inputPoints, int n)
        {
            var results = new List<Point3d>();

            if (inputPoints == null || inputPoints.Count == 0 || n <= 0)
                return results;

            // S'assurer qu'on n'a pas plus de points que demandé
            if (n >= inputPoints.Count)
                return new List<Point3d>(inputPoints);

            // Initialisation : on commence par le premier point
            results.Add(inputPoints[0]);

            // Tableau des distances minimales des points restants par rapport au set courant
            double[] minDistances = new double[inputPoints.Count];
            for (int i = 0; i < inputPoints.Count; i++)
            {
                // Squared distances are used throughout. Ordering by squared distance matches
                // ordering by distance and saves a square root per point.
                minDistances[i] = inputPoints[i].DistanceToSquared(results[0]);
            }

            // Boucle principale : ajouter les points les plus éloignés
            while (results.Count < n)
            {
                // Trouver le point avec la distance maximale
                int maxDistanceIndex = -1;
                // Starting at -1 means an index is always picked even when every remaining
                // distance is 0, for example with duplicate points. In that case a duplicate can
                // be added.
                double maxDistance = -1;

                for (int i = 0; i < inputPoints.Count; i++)
                {
                    // The strict ">" makes the lowest index win ties.
                    if (minDistances[i] > maxDistance)
                    {
                        maxDistance = minDistances[i];
                        maxDistanceIndex = i;
                    }
                }

                // Ajouter ce point aux résultats
                Point3d newPoint = inputPoints[maxDistanceIndex];
                results.Add(newPoint);

                // Mettre à jour les distances minimales
                for (int i = 0; i < inputPoints.Count; i++)
                {
                    // Only the newest sample needs checking, because minDistances already holds
                    // the minimum over all earlier samples.
                    double distance = inputPoints[i].DistanceToSquared(newPoint);
                    if (distance < minDistances[i])
                    {
                        minDistances[i] = distance;
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Returns the leading fraction of a polyline, with the last point interpolated. Example: 4
        /// points and ratio 0.6 give position 2.4, so points 0..2 are kept and then points[2] +
        /// 0.4·(points[3]-points[2]) is added. An empty list throws, either at points[0] or at
        /// points[i].
        /// </summary>
        public static List<Point3d> RatioOfListOfPoint(List<Point3d> points, double ratio, double epsilon = 0.00000001)
        {
            // Clamp the ratio between 0 and 1
            ratio = System.Math.Min(1, System.Math.Max(0, ratio));

            // Calculate the exact position in the list (can be fractional)
            double exactPosition = points.Count * ratio;

            // Get the integer part (floor)
            int whole = (int)System.Math.Floor(exactPosition);

            // Limit whole part to prevent index out of bounds
            whole = System.Math.Min(points.Count - 1, whole);

            // Prepare result list
            List<Point3d> result = new List<Point3d>();

            // Add all points up to the fractional position
            if (exactPosition > 0)
            {
                // Any positive position adds at least points[0]. For example, position 0.5 adds
                // points[0] and then the point halfway to points[1].
                for (int i = 0; i <= whole; i++)
                {
                    result.Add(points[i]);
                }

                // If there's a fractional part, interpolate between this point and the next one
                if (exactPosition - whole>epsilon && whole < points.Count - 1)
                {
                    // The fraction is measured in steps between consecutive points, not in arc
                    // length. Uneven spacing therefore gives an uneven split.
                    Point3d interpolatedPoint = points[whole] + ((points[whole + 1] - points[whole]) * (exactPosition - whole));
                    result.Add(interpolatedPoint);
                }
            }
            else // If ratio is 0, return first point
            {
                // A ratio of 0 or below, after clamping, still returns the first point and never
                // an empty list.
                result.Add(points[0]);
            }

            return result;
        }
        #region DouglasPeucker

        /// <summary>
        /// Recursively applies Douglas-Peucker (Ramer-Douglas-Peucker) algorithm to remove points from array Points with deviation less than minDeviation
        /// </summary>
        /// <param name="points">Points to reduce.</param>
        /// <param name="minDeviation">Maximum allowable deviation.</param>
        /// <returns>Reduced list of points.</returns>
        public static List<Point3d> DouglasPeuckerReduction(List<Point3d> points, double minDeviation)
        {
            // Fewer than 3 points are returned as the same list instance, not a copy. Callers must
            // not assume they get a new list.
            if (points == null || points.Count < 3)
            {
                return points;
            }
            // Near-duplicates closer than 1/100 of the deviation are merged first. This keeps the
            // perpendicular distance from being measured against a zero-length chord.
            points = SuppressConsecutiveDuplicatePoints(points, minDeviation / 100.0);
            int startIndex = 0;
            int endIndex = points.Count - 1;
            // Remove duplicate end points (crucial for closed curves)
            while (endIndex > startIndex + 1 && points[startIndex].Equals(points[endIndex]))
            {
                // A closed curve has its start equal to its end, so the chord would have zero
                // length. The end is moved back until it differs from the start, keeping at least
                // two indices.
                endIndex--;
            }
            bool[] keepPoints = new bool[points.Count];
            keepPoints[startIndex] = true;
            keepPoints[endIndex] = true;
            // The array is filled only for indices up to endIndex. The trailing duplicates are
            // added again after the loop.
            DouglasPeuckerRecursive(points, startIndex, endIndex, minDeviation, keepPoints);
            List<Point3d> reducedPoints = new List<Point3d>();
            for (int i = 0; i <= endIndex; i++)
            {
                if (keepPoints[i])
                {
                    reducedPoints.Add(points[i]);
                }
            }
            // Add the last point if it was a duplicate removed (ensures closed curve)
            if (endIndex < points.Count - 1)
            {
                // Restores the closing point so a closed input still ends where it started.
                reducedPoints.Add(points[points.Count - 1]);
            }
            return reducedPoints;
        }

        /// <summary>
        /// Marks in keepPoints every point whose distance to the current chord is more than the
        /// tolerance, splitting at the farthest one. The recursion depth can grow with the point
        /// count when the points are badly distributed.
        /// </summary>
        private static void DouglasPeuckerRecursive(List<Point3d> points, int firstPoint, int lastPoint, double tolerance, bool[] keepPoints)
        {
            // A span with no interior point has nothing to test.
            if (firstPoint + 1 >= lastPoint)
            {
                return;
            }
            double maxDistance = 0;
            int indexFarthest = -1;
            for (int i = firstPoint + 1; i < lastPoint; i++)
            {
                double distance = PerpendicularDistance(points[firstPoint], points[lastPoint], points[i]);
                if (distance > maxDistance)
                {
                    maxDistance = distance;
                    indexFarthest = i;
                }
            }
            // The interval is split only at a point that is strictly beyond the tolerance. Equal
            // distance is treated as within tolerance.
            if (maxDistance > tolerance && indexFarthest != -1)
            {
                keepPoints[indexFarthest] = true;
                DouglasPeuckerRecursive(points, firstPoint, indexFarthest, tolerance, keepPoints);
                DouglasPeuckerRecursive(points, indexFarthest, lastPoint, tolerance, keepPoints);
            }
        }

        /// <summary>
        /// Recursively applies Douglas-Peucker (Ramer-Douglas-Peucker) algorithm to remove points from array Points with deviation less than minDeviation
        /// </summary>
        /// <param name="Points">Points to reduce.</param>
        /// <param name="deviation">Maximum allowable deviation.</param>
        /// <param name="pointIndexsToKeep">Indexes of the points that are kept</param>
        /// <returns>Reduced list of points.</returns>
        public static List<Point3d> DouglasPeuckerReduction(List<Point3d> Points, double deviation, out List<int> pointIndexsToKeep)
        {
            pointIndexsToKeep = new List<int>();
            if (Points == null)
            {
                return Points;
            }

            int startIndex = 0;
            int endIndex = Points.Count - 1;
            // The original last index is listed even if endIndex is moved back, so a closed curve
            // keeps its closing point.
            pointIndexsToKeep = new List<int> { startIndex, endIndex };
            // Remove duplicate end points (crucial for closed curves)
            while (endIndex > startIndex + 1 && Points[startIndex].Equals(Points[endIndex]))
            {
                endIndex--;
            }

            // begin loop
            if (Points.Count >= 3)
            {
                // The chord is the segment between startIndex and endIndex. Farthest indices are
                // added to pointIndexsToKeep, which may receive the same index more than once from
                // overlapping spans.
                DouglasPeuckerReduction(Points, startIndex, endIndex, deviation, ref pointIndexsToKeep);
            }
            else
            {
                // With fewer than 3 points, the input list itself is returned, and
                // pointIndexsToKeep holds {0, Count-1}.
                return Points;
            }

            List<Point3d> reducedPoints = new List<Point3d>();
            // Sorting puts the indices back into path order, since the recursion adds them
            // depth-first.
            pointIndexsToKeep.Sort();
            foreach (int i in pointIndexsToKeep)
            {
                reducedPoints.Add(Points[i]);
            }

            return reducedPoints;
        }

        /// <summary>
        /// Recursively applies Douglas-Peucker (Ramer-Douglas-Peucker) algorithm to remove points from array Points with deviation less than minDeviation
        /// </summary>
        /// <param name="points">Points to reduce.</param>
        /// <param name="tolerance">Maximum allowable deviation.</param>
        private static void DouglasPeuckerReduction(List<Point3d> points, int firstPoint, int lastPoint, double tolerance, ref List<int> pointIndexsToKeep)
        {
            double maxDistance = 0;
            // Index 0 serves as the "nothing found" marker. This works only because firstPoint is
            // 0 or a later split index, and the loop starts at firstPoint, whose own distance is
            // 0.
            int indexFarthest = 0;

            for (int i = firstPoint; i < lastPoint; i++)
            {
                double distance = PerpendicularDistance(points[firstPoint], points[lastPoint], points[i]);
                if (distance > maxDistance)
                {
                    maxDistance = distance;
                    indexFarthest = i;
                }
            }


            if (maxDistance > tolerance && indexFarthest != 0)
            {
                pointIndexsToKeep.Add(indexFarthest);

                DouglasPeuckerReduction(points, firstPoint, indexFarthest, tolerance, ref pointIndexsToKeep);
                DouglasPeuckerReduction(points, indexFarthest, lastPoint, tolerance, ref pointIndexsToKeep);
            }

        }

        /// <summary>
        /// Calculates perpendicular distance between points.
        /// </summary>
        public static double PerpendicularDistance(Point3d Point1, Point3d Point2, Point3d Point)
        {

            double mag;
            double magSquared;

            var vectorP1P2 = Point2 - Point1;
            var vectorP1P = Point - Point1;
            Vector3d crossProduct = Vector3d.CrossProduct(vectorP1P2, vectorP1P);
            mag = vectorP1P2.Length;
            magSquared = mag;
            if (magSquared != 0.0D)
            {
                mag = (double)(crossProduct.Length / magSquared);
            }

            return mag;
        }
        #endregion


        /// <summary>
        /// Greedy colinear reduction. Starting from the current anchor k, the segment is extended
        /// to later points while every point checked stays within the deviation of it. The point
        /// reached is kept, and it becomes the next anchor.
        /// </summary>
        public static List<Point3d> ColinearPointsReduction(List<Point3d> points, double deviation, out List<int> out_lst_indexes)
        {
            List<Point3d> out_points = new List<Point3d>();
            out_lst_indexes = new List<int>();
            if (points != null)
            {
                if (points.Count >= 1)
                {
                    out_points.Add(points[0]);
                    out_lst_indexes.Add(0);
                    int k = 0;
                    if (points.Count >= 2)
                    {
                        int counter = 0;
                        // Each pass moves the anchor on by at least one point, so the cap of one
                        // pass per point never cuts the tail off; the last point is always kept.
                        while (k < points.Count - 1 && counter < points.Count)
                        {
                            int lastSafeJ = k + 1;

                            for (int j = k + 1; j < points.Count; j++)
                            {
                                // Construire le segment candidat
                                Line segment = new Line(points[k], points[j]);

                                // Vérifier tous les points intermédiaires
                                double maxDeviation = 0;
                                // Only points up to lastSafeJ are checked, not up to j. Point j
                                // itself lies on the segment, since it is its end.
                                for (int m = k + 1; m <= lastSafeJ; m++)
                                {
                                    double param = segment.ClosestParameter(points[m]);
                                    // The parameter is clamped to [0,1], so a point beyond either
                                    // end of the segment is measured to the endpoint rather than
                                    // to the infinite line.
                                    if (param < 0) param = 0;
                                    if (param > 1) param = 1;
                                    maxDeviation = Math.Max(segment.PointAt(param).DistanceTo(points[m]), maxDeviation);
                                }
                                // Si la déviation est acceptable, on peut essayer d'étendre
                                if (maxDeviation < deviation)
                                {
                                    lastSafeJ = j; // Mettre à jour la dernière position sécurisée
                                }
                                else
                                {
                                    // Déviation trop grande, on s'arrête
                                    break;
                                }
                            }

                            // Ajouter le point le plus éloigné possible
                            out_points.Add(points[lastSafeJ]);
                            out_lst_indexes.Add(lastSafeJ);
                            // Continuer à partir du point ajouté
                            k = lastSafeJ;

                            counter++;
                        }
                    }
                }

            }

            return out_points;
        }




        /// <summary>
        /// Fits a least-squares plane and returns the largest absolute distance from it. If the fit
        /// fails, the result is 0 and plane keeps whatever value the fit call left in it.
        /// </summary>
        public static double PlaneThickness(List<Point3d> points, out Plane plane)
        {
            double out_thickness = 0;
            plane = Plane.Unset;
            // create plane from points
            if (Plane.FitPlaneToPoints(points, out plane) != PlaneFitResult.Failure)
            {
                foreach (Point3d pt in points)
                {
                    out_thickness = Math.Max(out_thickness, Math.Abs(plane.DistanceTo(pt)));
                }

            }

            return out_thickness;
        }





        #region CircumSphere






        /// <summary>
        /// Smallest sphere enclosing up to 5 points
        /// </summary>
        public static Sphere Sphere5Points(List<Point3d> lst_points)
        {
            Sphere out_sphere = Sphere.Unset;
            if (lst_points.Count <= 4)
            {
                switch (lst_points.Count)
                {
                    case 4:
                        return Sphere4Points(lst_points[0], lst_points[1], lst_points[2], lst_points[3]);
                    case 3:
                        return Sphere3Points(lst_points[0], lst_points[1], lst_points[2]);
                    case 2:
                        return Sphere2Points(lst_points[0], lst_points[1]);
                    case 1:
                        // A single point gives a sphere of radius 0 at that point. An empty list
                        // gives Sphere.Unset.
                        return new Sphere(lst_points[0], 0);
                    default:
                        return Sphere.Unset;
                }
            }

            // If more than 4 points, we need to find the smallest sphere containing all points
            Sphere sp1 = Sphere4Points(lst_points[1], lst_points[2], lst_points[3], lst_points[4]);
            Sphere sp2 = Sphere4Points(lst_points[0], lst_points[2], lst_points[3], lst_points[4]);
            Sphere sp3 = Sphere4Points(lst_points[0], lst_points[1], lst_points[3], lst_points[4]);
            Sphere sp4 = Sphere4Points(lst_points[0], lst_points[1], lst_points[2], lst_points[4]);
            Sphere sp5 = Sphere4Points(lst_points[0], lst_points[1], lst_points[2], lst_points[3]);

            // Keep the spheres that also contain the point left out
            List<Sphere> lst_spheres = new List<Sphere>();
            // The containment test uses no tolerance. A candidate whose omitted point lies on its
            // surface can be rejected because of rounding.
            if (Contains(sp1, lst_points[0]))
            {
                lst_spheres.Add(sp1);
            }
            if (Contains(sp2, lst_points[1]))
            {
                lst_spheres.Add(sp2);
            }
            if (Contains(sp3, lst_points[2]))
            {
                lst_spheres.Add(sp3);
            }
            if (Contains(sp4, lst_points[3]))
            {
                lst_spheres.Add(sp4);
            }
            if (Contains(sp5, lst_points[4]))
            {
                lst_spheres.Add(sp5);
            }

            // Find the smallest valid sphere
            if (lst_spheres.Count > 0)
            {
                out_sphere = lst_spheres[0];
                for (int i = 1; i < lst_spheres.Count; i++)
                {
                    if (lst_spheres[i].Radius < out_sphere.Radius)
                    {
                        out_sphere = lst_spheres[i];
                    }
                }
            }

            return out_sphere;
        }

        

        /// <summary>
        /// True only when the point is at least epsilon inside the surface, measured from the
        /// surface toward the center.
        /// </summary>
        public static bool ContainsStrict(Sphere sphere, Point3d point, double epsilon)
        {
            bool bo_res = false;
            if (sphere.Radius - sphere.Center.DistanceTo(point) >= epsilon)
            {
                bo_res = true;
            }
            return bo_res;
        }

        public static bool Contains(Sphere sphere, Point3d point)
        {
            bool bo_res = false;
            if (sphere.Center.DistanceTo(point) <= sphere.Radius)
            {
                bo_res = true;
            }
            return bo_res;
        }

        /// <summary>
        /// Coincident points, with half-distance 1e-12 or less, give Sphere.Unset. Callers check
        /// IsValid before using the result.
        /// </summary>
        public static Sphere Sphere2Points(Point3d a, Point3d b)
        {
            Sphere out_sphere = Sphere.Unset;
            var radius = a.DistanceTo(b) / 2;
            if (radius > 1e-12)
            {
                out_sphere = new Sphere((a + b) / 2, radius);
            }
            return out_sphere;
        }

        /// <summary>
        /// Smallest sphere through three points. A sphere with two of the points as its diameter is
        /// used when the third point lies inside it, otherwise the circumsphere is used. For
        /// colinear points the circumsphere is Unset, and its radius may then make the comparisons
        /// fail.
        /// </summary>
        public static Sphere Sphere3Points(Point3d a, Point3d b, Point3d c)
        {
            Sphere circumSphere = GetCircumSphere(a, b, c);

            Sphere sphAB = Sphere2Points(a, b);
            Sphere sphAC = Sphere2Points(a, c);
            Sphere sphBC = Sphere2Points(b, c);
            Sphere out_sphere = circumSphere;

            if (sphAB.IsValid)
            {
                // The check is strict, so a third point lying exactly on the diameter sphere keeps
                // the circumsphere.
                if (sphAB.Center.DistanceTo(c) < out_sphere.Radius && sphAB.Radius < out_sphere.Radius)
                {
                    out_sphere = sphAB;
                }
            }
            if (sphAC.IsValid)
            {
                if (sphAC.Center.DistanceTo(b) < out_sphere.Radius && sphAC.Radius < out_sphere.Radius)
                {
                    out_sphere = sphAC;
                }
            }
            if (sphBC.IsValid)
            {
                if (sphBC.Center.DistanceTo(a) < out_sphere.Radius && sphBC.Radius < out_sphere.Radius)
                {
                    out_sphere = sphBC;
                }
            }

            return out_sphere;
        }

        /// <summary>
        /// Same idea one dimension up. The best 3-point sphere that contains the fourth point wins,
        /// otherwise the 4-point circumsphere is used. Later candidates replace earlier ones only
        /// when they are strictly smaller.
        /// </summary>
        public static Sphere Sphere4Points(Point3d a, Point3d b, Point3d c, Point3d d)
        {
            var circumSphere = GetCircumSphere(a, b, c, d);
            // Now we create the spheres through each combination of 3 points (4 combinaisons)
            // we take the one containing the remaining point with shortest radius
            // if not we use the CircumSphere

            Sphere sphABC = Sphere3Points(a, b, c);
            Sphere sphABD = Sphere3Points(a, b, d);
            Sphere sphACD = Sphere3Points(a, c, d);
            Sphere sphBCD = Sphere3Points(b, c, d);

            Sphere out_sphere = circumSphere;

            if (sphABC.IsValid)
            {
                if (sphABC.Center.DistanceTo(d) < out_sphere.Radius && sphABC.Radius < out_sphere.Radius)
                {
                    out_sphere = sphABC;
                }
            }

            if (sphABD.IsValid)
            {
                if (sphABD.Center.DistanceTo(c) < out_sphere.Radius && sphABD.Radius < out_sphere.Radius)
                {
                    out_sphere = sphABD;
                }
            }

            if (sphACD.IsValid)
            {
                if (sphACD.Center.DistanceTo(b) < out_sphere.Radius && sphACD.Radius < out_sphere.Radius)
                {
                    out_sphere = sphACD;
                }
            }

            if (sphBCD.IsValid)
            {
                if (sphBCD.Center.DistanceTo(a) < out_sphere.Radius && sphBCD.Radius < out_sphere.Radius)
                {
                    out_sphere = sphBCD;
                }
            }

            return out_sphere;
        }


        /// <summary>
        /// Computes the circumscribed sphere of three points.
        /// </summary>
        /// <returns>The sphere whose great circle passes through the three points.</returns>
        public static Sphere GetCircumSphere(Point3d a, Point3d b, Point3d c)
        {
            Vector3d d = c - a;
            Vector3d u = b - a;

            // --- Check for Collinearity ---
            Vector3d cross = Vector3d.CrossProduct(u, d);
            // Colinear or coincident points have no finite circumcircle. The limit of 1e-12
            // applies to |u×d|, which is twice the triangle's area.
            if (cross.Length <= 1e-12)
            {
                // The points are collinear. Return an empty or default sphere.
                return Sphere.Unset;
            }
            // --- Standard Rule (Non-Collinear Points) ---

            // Calculate the vector from A to the circumcenter
            Vector3d centerVec = (Vector3d.CrossProduct(cross, u) * d.SquareLength + Vector3d.CrossProduct(d, cross) * u.SquareLength) / (2 * cross.SquareLength);

            // Radius is this vector's length
            double r = centerVec.Length;

            // Return this robust result
            return new Sphere(a + centerVec, r);
        }

        /// <summary>
        /// Circumsphere of four points found by Cramer-style determinants, with center = (Dx, -Dy,
        /// Dz)/(2·det T). If the points are coplanar, det T is 0, and both the center and the
        /// radius become infinite or NaN with no guard.
        /// </summary>
        public static Sphere GetCircumSphere(Point3d p1, Point3d p2, Point3d p3, Point3d p4)
        {
            Sphere sphere = Sphere.Unset;
            double radius = 0;
            // https://fr.wikipedia.org/wiki/Sph%C3%A8re_circonscrite
            Point3d centerSphere = Point3d.Origin;
            // Transform is used only as a 4x4 matrix holding the determinants. Each row is [x, y,
            // z, 1] for one point.
            Transform T = new Transform(1);
            T[0, 0] = p1.X;
            T[0, 1] = p1.Y;
            T[0, 2] = p1.Z;
            T[0, 3] = 1;
            T[1, 0] = p2.X;
            T[1, 1] = p2.Y;
            T[1, 2] = p2.Z;
            T[1, 3] = 1;
            T[2, 0] = p3.X;
            T[2, 1] = p3.Y;
            T[2, 2] = p3.Z;
            T[2, 3] = 1;
            T[3, 0] = p4.X;
            T[3, 1] = p4.Y;
            T[3, 2] = p4.Z;
            T[3, 3] = 1;

            Transform Dx = new Transform(1);
            Dx[0, 0] = p1.X * p1.X + p1.Y * p1.Y + p1.Z * p1.Z;
            Dx[0, 1] = p1.Y;
            Dx[0, 2] = p1.Z;
            Dx[0, 3] = 1;
            Dx[1, 0] = p2.X * p2.X + p2.Y * p2.Y + p2.Z * p2.Z;
            Dx[1, 1] = p2.Y;
            Dx[1, 2] = p2.Z;
            Dx[1, 3] = 1;
            Dx[2, 0] = p3.X * p3.X + p3.Y * p3.Y + p3.Z * p3.Z;
            Dx[2, 1] = p3.Y;
            Dx[2, 2] = p3.Z;
            Dx[2, 3] = 1;
            Dx[3, 0] = p4.X * p4.X + p4.Y * p4.Y + p4.Z * p4.Z;
            Dx[3, 1] = p4.Y;
            Dx[3, 2] = p4.Z;
            Dx[3, 3] = 1;
            Transform Dy = new Transform(1);
            Dy[0, 0] = p1.X * p1.X + p1.Y * p1.Y + p1.Z * p1.Z;
            Dy[0, 1] = p1.X;
            Dy[0, 2] = p1.Z;
            Dy[0, 3] = 1;
            Dy[1, 0] = p2.X * p2.X + p2.Y * p2.Y + p2.Z * p2.Z;
            Dy[1, 1] = p2.X;
            Dy[1, 2] = p2.Z;
            Dy[1, 3] = 1;
            Dy[2, 0] = p3.X * p3.X + p3.Y * p3.Y + p3.Z * p3.Z;
            Dy[2, 1] = p3.X;
            Dy[2, 2] = p3.Z;
            Dy[2, 3] = 1;
            Dy[3, 0] = p4.X * p4.X + p4.Y * p4.Y + p4.Z * p4.Z;
            Dy[3, 1] = p4.X;
            Dy[3, 2] = p4.Z;
            Dy[3, 3] = 1;
            Transform Dz = new Transform(1);
            Dz[0, 0] = p1.X * p1.X + p1.Y * p1.Y + p1.Z * p1.Z;
            Dz[0, 1] = p1.X;
            Dz[0, 2] = p1.Y;
            Dz[0, 3] = 1;
            Dz[1, 0] = p2.X * p2.X + p2.Y * p2.Y + p2.Z * p2.Z;
            Dz[1, 1] = p2.X;
            Dz[1, 2] = p2.Y;
            Dz[1, 3] = 1;
            Dz[2, 0] = p3.X * p3.X + p3.Y * p3.Y + p3.Z * p3.Z;
            Dz[2, 1] = p3.X;
            Dz[2, 2] = p3.Y;
            Dz[2, 3] = 1;
            Dz[3, 0] = p4.X * p4.X + p4.Y * p4.Y + p4.Z * p4.Z;
            Dz[3, 1] = p4.X;
            Dz[3, 2] = p4.Y;
            Dz[3, 3] = 1;
            Transform D = new Transform(1);
            D[0, 0] = p1.X * p1.X + p1.Y * p1.Y + p1.Z * p1.Z;
            D[0, 1] = p1.X;
            D[0, 2] = p1.Y;
            D[0, 3] = p1.Z;
            D[1, 0] = p2.X * p2.X + p2.Y * p2.Y + p2.Z * p2.Z;
            D[1, 1] = p2.X;
            D[1, 2] = p2.Y;
            D[1, 3] = p2.Z;
            D[2, 0] = p3.X * p3.X + p3.Y * p3.Y + p3.Z * p3.Z;
            D[2, 1] = p3.X;
            D[2, 2] = p3.Y;
            D[2, 3] = p3.Z;
            D[3, 0] = p4.X * p4.X + p4.Y * p4.Y + p4.Z * p4.Z;
            D[3, 1] = p4.X;
            D[3, 2] = p4.Y;
            D[3, 3] = p4.Z;

            // The minus sign on Dy comes from the cofactor sign of the second column when the
            // determinant is expanded.
            var center = new Point3d(Dx.Determinant / (2 * T.Determinant),
                -Dy.Determinant / (2 * T.Determinant),
                Dz.Determinant / (2 * T.Determinant));

            double dx2 = Dx.Determinant * Dx.Determinant;
            double dy2 = Dy.Determinant * Dy.Determinant;
            double dz2 = Dz.Determinant * Dz.Determinant;
            double td = T.Determinant * D.Determinant;

            // r = sqrt(Dx²+Dy²+Dz²−4·T·D)/(2|T|). The absolute value keeps the radius positive
            // whichever way the points are ordered.
            radius = Math.Sqrt(dx2 + dy2 + dz2 - 4 * td) / (2 * Math.Abs(T.Determinant));

            sphere = new Sphere(center, radius);

            return sphere;
        }
        #endregion


        /// <summary>
        /// Populates points inside a given brep using a random sampling algorithm.
        /// The algorithm generates random points within the bounding box of the brep, then keeps
        /// those that are inside the brep. This process is repeated until the specified number
        /// of points is reached.
        /// </summary>
        /// <param name="brep">The closed brep within which to populate points.</param>
        /// <param name="pointCount">The number of points to generate and place inside the brep.</param>
        /// <returns>An array of points that are inside the brep.</returns>
        public static Point3d[] PopulateInsideBrep(Brep brep, int pointCount)
        {
            Point3d[] out_result = null;

            if (brep == null || pointCount <= 0)
                return out_result;

            BoundingBox bbox = brep.GetBoundingBox(false);
            ConcurrentBag<Point3d> points = new ConcurrentBag<Point3d>();

            // Each outer pass runs one task per processor core, and each task collects 100 points
            // before any of them are added. A brep with little or no interior volume inside its
            // box can therefore loop for a very long time or forever.
            while (points.Count < pointCount)
            {
                // Each worker creates its own Random, because Random is not thread-safe. Instances
                // seeded from the clock at the same moment can give the same sequences.
                Parallel.For(0, Environment.ProcessorCount, () => new Random(), (i, loopState, random) =>
                {
                    var localPoints = new List<Point3d>();
                    while (localPoints.Count < 100)
                    {
                        double x = bbox.Min.X + (bbox.Max.X - bbox.Min.X) * random.NextDouble();
                        double y = bbox.Min.Y + (bbox.Max.Y - bbox.Min.Y) * random.NextDouble();
                        double z = bbox.Min.Z + (bbox.Max.Z - bbox.Min.Z) * random.NextDouble();
                        Point3d randomPoint = new Point3d(x, y, z);

                        // The tolerance of 2^-32 is very tight, and strictlyIn is false, so points
                        // on the surface count as inside.
                        if (brep.IsPointInside(randomPoint, 1 / Math.Pow(2, 32), false))
                        {
                            localPoints.Add(randomPoint);
                        }
                    }

                    foreach (var point in localPoints)
                    {
                        // The count check and the Add are not atomic across threads. A few more
                        // than pointCount points can be stored, and the order of the result is not
                        // deterministic.
                        if (points.Count < pointCount)
                            points.Add(point);
                        else
                        {
                            loopState.Stop();
                            break;
                        }
                    }

                    return random;
                }, (random) => { });
            }
            out_result = points.ToArray();
            return out_result;
        }
        #region PopulateBox

        /// <summary>
        /// Populates points inside a given box taking into account a limit number of points
        /// </summary>
        /// <param name="limit">maximum number of points</param>
        public static List<Point3d> PopulateBoxHexagon(Box box, double step, double limit)
        {
            return PopulateBoxHexagon(box, step, 1, 1, 1, limit);
        }

        /// <summary>
        /// Populates points inside a given box taking into account a limit number of points
        /// </summary>
        /// <param name="limit">maximum number of points</param>
        public static List<Point3d> PopulateBoxHexagon(Box box, double step, double betax, double betay, double betaz, double limit)
        {
            // betaz is clamped to [0.1, 10] so the layer spacing cannot collapse to zero or grow
            // without bound. betax and betay are not clamped.
            if (betaz < 0.1)
            {
                betaz = 0.1;
            }
            if (betaz > 10)
            {
                betaz = 10;
            }
            double steph = step;
            double stepy = step * Math.Sqrt(3) / 2;
            double stepz = betaz * step * Math.Sqrt(2) / Math.Sqrt(3);

            int stepcountx = (int)Math.Floor(box.X.Length / steph);
            int stepcounty = (int)Math.Floor(box.Y.Length / stepy);
            int stepcountz = (int)Math.Floor(box.Z.Length / stepz);

            // If the count would exceed the limit, the step is scaled by the cube root of the
            // overshoot. Example: 200·200·200 cells with limit 1e6 gives a factor of 2, so the
            // step is doubled. Flooring afterwards means the limit is only approximately
            // respected.
            if ((double)stepcountx * stepcounty * stepcountz > limit)
            {
                var coeff = ((double)stepcountx * stepcounty * stepcountz) / (limit);

                step *= (Math.Pow(coeff, 0.333333));
                steph = step;
                stepy = step * Math.Sqrt(3) / 2;
                stepz = betaz * step * Math.Sqrt(2) / Math.Sqrt(3);

                stepcountx = (int)Math.Floor(box.X.Length / steph);
                stepcounty = (int)Math.Floor(box.Y.Length / stepy);
                stepcountz = (int)Math.Floor(box.Z.Length / stepz);
            }


            double initposx = (box.X.Length - (stepcountx * steph)) / 2.0;
            double initposy = (box.Y.Length - (stepcounty * stepy)) / 2.0;
            double initposz = (box.Z.Length - (stepcountz * stepz)) / 2.0;

            // The return value is discarded, so this call has no effect on the result.
            box.GetCorners();
            List<Point3d> out_lst_ptsOrigin = new List<Point3d>();

            double offsetX = 0;
            double offsetY = 0;

            // The indices run from 2 cells before to 1 cell after the range. Combined with the
            // half-step offsets, this fills the margins, and the [0,1] test then trims the points
            // that fall outside.
            for (int k = -2; k <= (stepcountz + 1); k++)
            {
                for (int j = -2; j <= stepcounty + 1; j++)
                {
                    offsetX = 0;
                    offsetY = 0;
                    // Adding 2 keeps the modulo argument non-negative, since j starts at -2. Odd
                    // rows are then shifted by half a step in x.
                    if ((j + 2) % 2 != 0)
                    {
                        offsetX = steph / 2;
                    }
                    if ((k + 2) % 2 != 0)
                    {
                        // Odd layers shift both x and y.
                        offsetX += betax * (steph / 2);
                        offsetY += betay * (stepy / 3);
                    }

                    for (int i = -2; i <= stepcountx + 1; i++)
                    {
                        double xt = (initposx + i * steph + offsetX) / box.X.Length;
                        double yt = (initposy + j * stepy + offsetY) / box.Y.Length;
                        double zt = (initposz + k * stepz) / box.Z.Length;

                        if (xt <= 1 && xt >= 0 && yt <= 1 && yt >= 0 && zt <= 1 && zt >= 0)
                        {
                            out_lst_ptsOrigin.Add(box.PointAt(xt, yt, zt));
                        }
                    }
                }
            }
            return out_lst_ptsOrigin;
        }

        /// <summary>
        /// Square layers with a pitch of 2r, stacked √2·r apart, where odd layers are shifted by r
        /// in both x and y. Points outside the box are dropped.
        /// </summary>
        public static List<Point3d> PopulateBoxWithSphereSquarePacking(Box box, double sphereRadius, double limit)
        {
            double stepy = sphereRadius * 2;
            double stepz = sphereRadius * Math.Sqrt(2);

            double stepcountx = Math.Floor(box.X.Length / stepy);
            double stepcounty = Math.Floor(box.Y.Length / stepy);
            double stepcountz = Math.Floor(box.Z.Length / stepz);

            // The limit reduces the number of cells by the cube root of the overshoot. The result
            // is approximate because of the flooring.
            if (stepcountx * stepcounty * stepcountz > limit)
            {
                var coeff = (stepcountx * stepcounty * stepcountz) / (limit);

                stepy *= (Math.Pow(coeff, 0.33333));
                stepz *= (Math.Pow(coeff, 0.33333));

                stepcountx = Math.Floor(box.X.Length / stepy);
                stepcounty = Math.Floor(box.Y.Length / stepy);
                stepcountz = Math.Floor(box.Z.Length / stepz);
            }

            double initposx = (box.X.Length - (stepcountx * stepy)) / 2.0;
            double initposy = (box.Y.Length - (stepcounty * stepy)) / 2.0;
            double initposz = (box.Z.Length - (stepcountz * stepz)) / 2.0;

            box.GetCorners();
            List<Point3d> pts = new List<Point3d>();

            for (int k = 0; k <= (stepcountz + 1); k++)
            {
                for (double j = -1; j < stepcounty + 1; j++)
                {
                    for (double i = -1; i < stepcountx + 1; i++)
                    {
                        double pcty = 0;

                        if (k % 2 != 0)
                        {
                            pcty = sphereRadius;
                        }

                        double xt = (initposx + i * stepy + pcty) / box.X.Length;
                        double yt = (initposy + j * stepy + pcty) / box.Y.Length;
                        double zt = (initposz + k * stepz) / box.Z.Length;

                        if (xt <= 1 && xt >= 0 && yt <= 1 && yt >= 0 && zt <= 1 && zt >= 0)
                        {
                            pts.Add(box.PointAt(xt, yt, zt));
                        }
                    }
                }
            }
            return pts;
        }

        /// <summary>
        /// Generates a cubic grid of points within a given bounding box and
        /// adds points at the middle of each cell, using a default step size.
        /// The grid is aligned within the box considering the specified step size,
        /// and points are added at both corner and middle positions within each
        /// grid cell.
        /// </summary>
        /// <param name="box">The bounding box within which to generate the grid.</param>
        /// <param name="stepSize">The step size for the grid cells.</param>
        /// <returns>A list of points within the bounding box, organized in a cubic
        /// grid pattern with points at the corners and middle of each cell.</returns>
        public static List<Point3d> PopulateBoxWithCubicGridAndPointOnMiddle(Box box, double stepSize)
        {

            return PopulateBoxWithCubicGridAndPointOnMiddle(box, stepSize, 1000000);
        }

        /// <summary>
        /// Generates a cubic grid of points within a given bounding box and adds points at the middle
        /// of each cell, using a specified step size and considering a maximum limit on the number
        /// of points.
        /// The grid is aligned within the box considering the specified step size, and points are
        /// added at both corner and middle positions within each grid cell. If the number of points
        /// exceeds the specified limit, the step size is adjusted to ensure the number of generated
        /// points does not exceed the limit.
        /// </summary>
        /// <param name="box">The bounding box within which to generate the grid.</param>
        /// <param name="stepSize">The step size for the grid cells. This parameter may be modified to meet
        /// the specified limit.</param>
        /// <param name="limit">The maximum number of points allowed. If the number of points exceeds
        /// this limit, the step size is adjusted accordingly.</param>
        /// <returns>A list of points within the bounding box, organized in a cubic grid pattern with
        /// points at the corners and middle of each cell, adjusted according to the limit
        /// specified.</returns>
        public static List<Point3d> PopulateBoxWithCubicGridAndPointOnMiddle(Box box, double stepSize, double limit)
        {
            double stepcountx = Math.Floor(box.X.Length / stepSize);
            double stepcounty = Math.Floor(box.Y.Length / stepSize);
            double stepcountz = Math.Floor(box.Z.Length / stepSize);
            double count = stepcountx * stepcounty * stepcountz;
            if (count > limit)
            {
                // The factor of 2 accounts for the extra centre point per cell, so that corner and
                // centre points together stay near the limit.
                stepSize *= (Math.Pow(2 * count / limit, 0.33333));
                stepcountx = Math.Floor(box.X.Length / stepSize);
                stepcounty = Math.Floor(box.Y.Length / stepSize);
                stepcountz = Math.Floor(box.Z.Length / stepSize);
            }

            // The leftover length is split evenly so the grid is centred in the box.
            double initposx = (box.X.Length - (stepcountx * stepSize)) / 2.0;
            double initposy = (box.Y.Length - (stepcounty * stepSize)) / 2.0;
            double initposz = (box.Z.Length - (stepcountz * stepSize)) / 2.0;

            box.GetCorners();
            List<Point3d> out_lst_points = new List<Point3d>();

            // k runs to stepcountz+1 while i and j stop at their count. The [0,1] test discards
            // the extra layer whenever it falls outside the box.
            for (double k = 0; k <= (stepcountz + 1); k++)
            {
                for (double j = 0; j < stepcounty + 1; j++)
                {
                    for (double i = 0; i < stepcountx + 1; i++)
                    {

                        double xt = (initposx + i * stepSize) / box.X.Length;
                        double yt = (initposy + j * stepSize) / box.Y.Length;
                        double zt = (initposz + k * stepSize) / box.Z.Length;

                        if (xt <= 1 && xt >= 0 && yt <= 1 && yt >= 0 && zt <= 1 && zt >= 0)
                        {
                            out_lst_points.Add(box.PointAt(xt, yt, zt));
                        }

                        xt = (initposx + (i + 0.5) * stepSize) / box.X.Length;
                        yt = (initposy + (j + 0.5) * stepSize) / box.Y.Length;
                        zt = (initposz + (k + 0.5) * stepSize) / box.Z.Length;

                        if (xt <= 1 && xt >= 0 && yt <= 1 && yt >= 0 && zt <= 1 && zt >= 0)
                        {
                            out_lst_points.Add(box.PointAt(xt, yt, zt));
                        }
                    }
                }
            }
            return out_lst_points;
        }

        /// <summary>
        /// Generates a cubic grid of points within a given bounding box, using a default limit of 1000000 for
        /// the points count. The grid is aligned within the box considering the specified step size.
        /// </summary>
        /// <param name="box">The bounding box within which to generate the grid.</param>
        /// <param name="stepSize">The step size for the grid cells.</param>
        /// <returns>A list of points within the bounding box, organized in a cubic grid pattern.</returns>
        public static List<Point3d> PopulateBoxWithCubicGrid(Box box, double stepSize)
        {
            var limit = 1000000;
            return PopulateBoxWithCubicGrid(box, stepSize, limit);
        }
        /// <summary>
        /// Generates a cubic grid of points within a given bounding box, using a specified step size
        /// and considering a maximum limit on the number of points.
        /// The grid is aligned within the box considering the specified step size. If the number of points
        /// exceeds the specified limit, the step size is adjusted to ensure the number of generated
        /// points does not exceed the limit.
        /// </summary>
        /// <param name="box">The bounding box within which to generate the grid.</param>
        /// <param name="stepSize">The step size for the grid cells. This parameter may be modified to meet
        /// the specified limit.</param>
        /// <param name="limit">The maximum number of points allowed. If the number of points exceeds
        /// this limit, the step size is adjusted accordingly.</param>
        /// <param name="inx">Output for the number of cell for the x dimension</param>
        /// <param name="iny">Output for the number of cell for the y dimension</param>
        /// <param name="inz">Output for the number of cell for the z dimension</param>
        /// <param name="boxUsed">Output for the box spanned by the grid points</param>
        /// <returns>An array of points within the bounding box, organized in a cubic grid pattern,
        /// adjusted according to the limit specified.</returns>
        public static Point3d[] PopulateBoxWithCubicGrid(Box box, double stepSize, double limit, out int inx, out int iny, out int inz, out Box boxUsed)
        {
            // A negative limit becomes 1. A limit of 0 is not changed, and the count / limit
            // division then gives infinity, so the step becomes infinite.
            if (limit < 0)
            {
                limit = 1;
            }
            double stepcountx = Math.Floor(box.X.Length / stepSize);
            double stepcounty = Math.Floor(box.Y.Length / stepSize);
            double stepcountz = Math.Floor(box.Z.Length / stepSize);
            double count = stepcountx * stepcounty * stepcountz;
            if (count > limit)
            {
                stepSize *= (Math.Pow(count / limit, 0.33333));
                stepcountx = Math.Floor(box.X.Length / stepSize);
                stepcounty = Math.Floor(box.Y.Length / stepSize);
                stepcountz = Math.Floor(box.Z.Length / stepSize);
            }

            double initposx = (box.X.Length - (stepcountx * stepSize)) / 2.0;
            double initposy = (box.Y.Length - (stepcounty * stepSize)) / 2.0;
            double initposz = (box.Z.Length - (stepcountz * stepSize)) / 2.0;

            box.GetCorners();
            // Grid nodes include both ends of each axis. The points are not filtered, so they
            // always stay inside the box because of the centring.
            inx = (int)stepcountx + 1;
            iny = (int)stepcounty + 1;
            inz = (int)stepcountz + 1;

            Point3d[] arrOut = new Point3d[inx * iny * inz];
            int count2 = 0;
            for (int k = 0; k < inz; k++)
            {
                for (int j = 0; j < iny; j++)
                {
                    for (int i = 0; i < inx; i++)
                    {
                        double xt = (initposx + i * stepSize) / box.X.Length;
                        double yt = (initposy + j * stepSize) / box.Y.Length;
                        double zt = (initposz + k * stepSize) / box.Z.Length;

                        arrOut[count2] = box.PointAt(xt, yt, zt);
                        count2 = count2 + 1;
                    }
                }
            }
            Point3d p = box.PointAt((initposx) / box.X.Length, (initposy) / box.Y.Length, (initposz) / box.Z.Length);
            Point3d p1 = box.PointAt((initposx + (inx - 1) * stepSize) / box.X.Length, (initposy + (iny - 1) * stepSize) / box.Y.Length, (initposz + (inz - 1) * stepSize) / box.Z.Length);
            // boxUsed is built from world coordinates on WorldXY. For a rotated input box it is
            // not aligned with the box.
            boxUsed = new Box(Plane.WorldXY, new Interval(p.X, p1.X), new Interval(p.Y, p1.Y), new Interval(p.Z, p1.Z));

            return arrOut;
        }

        /// <summary>
        /// Generates a cubic grid of points within a given bounding box, using a specified step size
        /// and considering a maximum limit on the number of points.
        /// The grid is aligned within the box considering the specified step size. If the number of points
        /// exceeds the specified limit, the step size is adjusted to ensure the number of generated
        /// points does not exceed the limit.
        /// </summary>
        /// <param name="box">The bounding box within which to generate the grid.</param>
        /// <param name="stepSize">The step size for the grid cells. This parameter may be modified to meet
        /// the specified limit.</param>
        /// <param name="limit">The maximum number of points allowed. If the number of points exceeds
        /// this limit, the step size is adjusted accordingly.</param>
        /// <returns>A three-dimensional array of points within the bounding box, organized in a cubic grid
        /// pattern, adjusted according to the limit specified.</returns>
        public static Point3d[,,] PopulateBoxWithCubicGridTab(Box box, double stepSize,
            double limit, out int inx, out int iny, out int inz, out Box boxUsed)
        {
            if (limit < 0)
            {
                limit = 1;
            }
            double stepcountx = Math.Floor(box.X.Length / stepSize);
            double stepcounty = Math.Floor(box.Y.Length / stepSize);
            double stepcountz = Math.Floor(box.Z.Length / stepSize);
            double count = stepcountx * stepcounty * stepcountz;
            if (count > limit)
            {
                stepSize *= (Math.Pow(count / limit, 0.33333));
                stepcountx = Math.Floor(box.X.Length / stepSize);
                stepcounty = Math.Floor(box.Y.Length / stepSize);
                stepcountz = Math.Floor(box.Z.Length / stepSize);
            }

            double initposx = (box.X.Length - (stepcountx * stepSize)) / 2.0;
            double initposy = (box.Y.Length - (stepcounty * stepSize)) / 2.0;
            double initposz = (box.Z.Length - (stepcountz * stepSize)) / 2.0;

            box.GetCorners();
            inx = (int)stepcountx + 1;
            iny = (int)stepcounty + 1;
            inz = (int)stepcountz + 1;

            Point3d[,,] arrOut = new Point3d[inx, iny, inz];
            int count2 = 0;
            for (int k = 0; k < inz; k++)
            {
                for (int j = 0; j < iny; j++)
                {
                    for (int i = 0; i < inx; i++)
                    {
                        double xt = (initposx + i * stepSize) / box.X.Length;
                        double yt = (initposy + j * stepSize) / box.Y.Length;
                        double zt = (initposz + k * stepSize) / box.Z.Length;

                        arrOut[i, j, k] = box.PointAt(xt, yt, zt);
                        count2 = count2 + 1;
                    }
                }
            }
            Point3d p = box.PointAt((initposx) / box.X.Length, (initposy) / box.Y.Length, (initposz) / box.Z.Length);
            Point3d p1 = box.PointAt((initposx + (inx - 1) * stepSize) / box.X.Length, (initposy + (iny - 1) * stepSize) / box.Y.Length, (initposz + (inz - 1) * stepSize) / box.Z.Length);
            boxUsed = new Box(Plane.WorldXY, new Interval(p.X, p1.X), new Interval(p.Y, p1.Y), new Interval(p.Z, p1.Z));
            return arrOut;
        }

        /// <summary>
        /// Populates a box with a cubic grid of points, taking into account a limit to the number of points.
        /// </summary>
        /// <param name="box">Input box.</param>
        /// <param name="stepSize">Size of the grid cells.</param>
        /// <param name="limit">Maximum number of points allowed in the cubic grid.</param>
        /// <returns>A list of points representing the cubic grid within the box, adjusted to stay within the specified limit.</returns>
        public static List<Point3d> PopulateBoxWithCubicGrid(Box box, double stepSize, double limit)
        {
            if (limit < 0)
            {
                limit = 1;
            }
            double stepcountx = Math.Floor(box.X.Length / stepSize);
            double stepcounty = Math.Floor(box.Y.Length / stepSize);
            double stepcountz = Math.Floor(box.Z.Length / stepSize);
            double count = stepcountx * stepcounty * stepcountz;
            if (count > limit)
            {
                stepSize *= (Math.Pow(count / limit, 0.33333));
                stepcountx = Math.Floor(box.X.Length / stepSize);
                stepcounty = Math.Floor(box.Y.Length / stepSize);
                stepcountz = Math.Floor(box.Z.Length / stepSize);
            }

            double initposx = (box.X.Length - (stepcountx * stepSize)) / 2.0;
            double initposy = (box.Y.Length - (stepcounty * stepSize)) / 2.0;
            double initposz = (box.Z.Length - (stepcountz * stepSize)) / 2.0;

            box.GetCorners();
            List<Point3d> out_lst_points = new List<Point3d>();

            for (double k = 0; k <= (stepcountz + 1); k++)
            {
                for (double j = 0; j < stepcounty + 1; j++)
                {
                    for (double i = 0; i < stepcountx + 1; i++)
                    {

                        double xt = (initposx + i * stepSize) / box.X.Length;
                        double yt = (initposy + j * stepSize) / box.Y.Length;
                        double zt = (initposz + k * stepSize) / box.Z.Length;

                        if (xt <= 1 && xt >= 0 && yt <= 1 && yt >= 0 && zt <= 1 && zt >= 0)
                        {
                            out_lst_points.Add(box.PointAt(xt, yt, zt));
                        }
                    }
                }
            }

            return out_lst_points;
        }

        /// <summary>
        /// Populates a box with random points.
        /// </summary>
        /// <param name="box">Input box.</param>
        /// <param name="numberOfPoints">Number of points to generate (at least 1).</param>
        /// <returns>An array of random points inside the box.</returns>
        public static Point3d[] FastPopulateBox(Box box, int numberOfPoints)
        {
            numberOfPoints = Math.Max(1, numberOfPoints);
            Point3d[] corners = box.GetCorners();

            // Corners 1, 3 and 4 are the neighbours of corner 0 along the box's x, y and z axes,
            // following Box.GetCorners ordering.
            Vector3d X = corners[1] - corners[0];
            Vector3d Y = corners[3] - corners[0];
            Vector3d Z = corners[4] - corners[0];

            Random R = new Random();
            Point3d[] pts = new Point3d[numberOfPoints];

            for (int i = 0; i < numberOfPoints; ++i)
            {
                pts[i] = corners[0] + X * R.NextDouble() + Y * R.NextDouble() + Z * R.NextDouble();
            }
            return pts;
        }
        #endregion

        /// <summary>
        /// Maps a point with the linear map M2·M1⁻¹, which sends the column vectors f0,f1,f2 to
        /// t0,t1,t2. There is no translation part, so it acts on position vectors from the origin.
        /// </summary>
        public static Point3d MatrixTransform(Point3d f0, Point3d f1, Point3d f2, Point3d t0, Point3d t1, Point3d t2, Point3d point)
        {
            Point3d out_pt;

            Matrix M2 = new Matrix(3, 3);
            M2[0, 0] = t0.X;
            M2[1, 0] = t0.Y;
            M2[2, 0] = t0.Z;
            M2[0, 1] = t1.X;
            M2[1, 1] = t1.Y;
            M2[2, 1] = t1.Z;
            M2[0, 2] = t2.X;
            M2[1, 2] = t2.Y;
            M2[2, 2] = t2.Z;

            Matrix M1 = new Matrix(3, 3);
            M1[0, 0] = f0.X;
            M1[1, 0] = f0.Y;
            M1[2, 0] = f0.Z;
            M1[0, 1] = f1.X;
            M1[1, 1] = f1.Y;
            M1[2, 1] = f1.Z;
            M1[0, 2] = f2.X;
            M1[1, 2] = f2.Y;
            M1[2, 2] = f2.Z;
            //Invert M1

            if (M1.Invert(0.00001))
            {
                Matrix ptM = new Matrix(3, 1);
                ptM[0, 0] = point.X;
                ptM[1, 0] = point.Y;
                ptM[2, 0] = point.Z;
                Matrix invM1M2 = M2 * M1;
                ptM = M2 * M1 * ptM;
                out_pt = new Point3d(ptM[0, 0], ptM[1, 0], ptM[2, 0]);
            }
            else
            {
                out_pt = Point3d.Unset;
            }
            return out_pt;
        }



        #region ConsecutiveDuplicatePointsFiltering
        /// <summary>
        /// Suppress consecutive duplicate points from a list of points.
        /// The point can be slightly different from current min distance between points.
        /// </summary>
        public static List<Point3d> SuppressConsecutiveDuplicatePoints(List<Point3d> arg_lst_points, double arg_minDistance)
        {
            List<Point3d> out_lst_points = new List<Point3d>();
            if ((arg_lst_points != null) && (arg_lst_points.Count > 0))
            {
                Point3d cmpPoint = arg_lst_points[0];
                out_lst_points.Add(cmpPoint);
                if (arg_lst_points.Count > 1)
                {
                    for (int k = 1; k < arg_lst_points.Count; k++)
                    {
                        if (arg_lst_points[k].DistanceTo(cmpPoint) > arg_minDistance)
                        {
                            cmpPoint = arg_lst_points[k];
                            out_lst_points.Add(cmpPoint);
                        }
                    }
                }
            }
            return out_lst_points;
        }

        /// <summary>
        /// Version of SuppressConsecutiveDuplicatePoints that also provides the source indices of kept points
        /// </summary>
        /// <param name="arg_lst_points">Input list of points</param>
        /// <param name="arg_minDistance">Minimum distance to consider points as duplicates</param>
        /// <param name="indexes">Original indices of all input points</param>
        /// <param name="keepedIndexes">Original indices of the points that were kept in the output</param>
        /// <returns>List of points with consecutive duplicates removed</returns>
        public static List<Point3d> SuppressConsecutiveDuplicatePoints(
            List<Point3d> arg_lst_points, 
            double arg_minDistance, 
            List<int> indexes,
            out List<int> keepedIndexes)
        {
            keepedIndexes = new List<int>();
            List<Point3d> out_lst_points = new List<Point3d>();
            if ((arg_lst_points != null) && (arg_lst_points.Count > 0))
            {
                Point3d cmpPoint = arg_lst_points[0];
                out_lst_points.Add(cmpPoint);
                keepedIndexes.Add(indexes[0]);
                if (arg_lst_points.Count > 1)
                {
                    for (int k = 1; k < arg_lst_points.Count; k++)
                    {
                        if (arg_lst_points[k].DistanceTo(cmpPoint) > arg_minDistance)
                        {
                            cmpPoint = arg_lst_points[k];
                            out_lst_points.Add(cmpPoint);
                            keepedIndexes.Add(indexes[k]);
                        }
                    }
                }
            }
            return out_lst_points;
        }
        #endregion



        #region Filter




        /// <summary>
        /// Removes unset points and points within a given tolerance of the previously kept point.
        /// The first and last points are always kept; the point kept just before the last one is
        /// dropped if it lies within the tolerance of the last point. Empty list if fewer than two
        /// valid points are given.
        /// </summary>
        /// <param name="arg_lst_points">The points to be filtered</param>
        /// <param name="tolerance">Points within this distance of the previously kept point are removed</param>
        /// <returns>The filtered list of points.</returns>
        public static List<Point3d> SuppressClosePoints(List<Point3d> arg_lst_points, double tolerance)
        {
            List<Point3d> out_lst_pointsFiltered = new List<Point3d>();

            List<Point3d> lst_points = new List<Point3d>();
            foreach (Point3d item in arg_lst_points)
            {
                // Unset points are removed first, so the later check for Unset inside the loop
                // never matches.
                if (item != Point3d.Unset)
                {
                    lst_points.Add(item);
                }
            }

            if (lst_points.Count > 1)
            {
                out_lst_pointsFiltered = new List<Point3d> { lst_points[0] };
                Point3d pointToCompare = lst_points[0];
                // The last point is excluded from the loop because it is always added at the end.
                for (int k = 1; k < lst_points.Count - 1; k++)
                {
                    Point3d point = lst_points[k];
                    if (lst_points[k] != Point3d.Unset)
                    {
                        if (lst_points[k].DistanceTo(pointToCompare) > tolerance)
                        {
                            pointToCompare = lst_points[k];
                            out_lst_pointsFiltered.Add(lst_points[k]);
                        }
                    }
                }

                if (out_lst_pointsFiltered.Count > 1)
                {
                    // If the last kept interior point lies within tolerance of the final point, it
                    // is dropped so the two do not crowd each other. A single first point is never
                    // removed.
                    if (out_lst_pointsFiltered[out_lst_pointsFiltered.Count - 1].DistanceTo(lst_points[lst_points.Count - 1]) < tolerance)
                    {
                        out_lst_pointsFiltered.RemoveAt(out_lst_pointsFiltered.Count - 1);
                    };
                }

                out_lst_pointsFiltered.Add(lst_points[lst_points.Count - 1]);
            }
            return out_lst_pointsFiltered;
        }

        /// <summary>
        /// Closes the point list into a polyline, removes short segments, and then drops the
        /// closing point again. An empty list throws at pointLst[0].
        /// </summary>
        public static List<Point3d> SuppressClosePointsObsolete(List<Point3d> points, double tolerance)
        {
            List<Point3d> pointLst = new List<Point3d>(points);
            pointLst.Add(pointLst[0]);
            Polyline polyline = new Polyline(pointLst);
            polyline.DeleteShortSegments(tolerance);
            List<Point3d> returnLst = new List<Point3d>();
            for (int i = 0; i < (polyline.Count - 1); i++) { returnLst.Add(polyline[i]); }
            return returnLst;
        }
        #endregion

        /// <summary>
        /// Rotates by the angle about the world Z axis in the clockwise direction, and the Z
        /// coordinate is set to 0. For example, (1,0) at π/2 becomes (0,-1).
        /// </summary>
        public static Point3d RotatePointOnXYPlane(Point3d pt, double angle)
        {
            return new Point3d(pt.X * Math.Cos(angle) + pt.Y * Math.Sin(angle), pt.Y * Math.Cos(angle) - pt.X * Math.Sin(angle), 0);
        }
    }
}
