/*
 * Places points, circles and chords along a Rhino curve so that consecutive points are a set
 * straight-line distance apart. Each step starts from a curve parameter, finds a later parameter
 * whose point is at the wanted distance, and uses that as the start of the next step. The distance
 * search is done either by intersecting the curve with a sphere (GetFirstIntersection,
 * PlacePointAfterParam, the trimmed-curve loop) or by a secant-style iteration seeded with an
 * arc-length guess (PlaceSphereAfterParam and its variants). The circle builders chain these
 * searches and stop on NaN or at the curve end. With wrap set, the distance or radius list passed
 * in is extended in place so that its values repeat.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Plankton;
using PlanktonGh;
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Le = System.Linq.Enumerable;
using Point = Rhino.Geometry.Point3d;

namespace ELDEREX
{
	public static class SphereTools
	{
		/// <summary>
		/// Replaces the curve with a chain of straight segments. At each step it collects one
		/// candidate end for each distance and keeps the first candidate whose chord stays within
		/// maxDistance of the curve. If no candidate passes, the last one is kept. A step with no
		/// sphere hit at all jumps to the curve end and then ends the loop.
		/// </summary>
		public static List<Curve> DivideCurveWithLines(Curve curve, List<double> distances, double maxDistance, double tolerance, double nDivisions)
		{
			double currPoint = 0.0, paramNext = 0.0;
			// Starts from the curve's start parameter by arc length (normalized length 0).
			curve.NormalizedLengthParameter(0.0, out currPoint);
			List<Curve> result = new List<Curve>();

			bool somethingLeft = true;
			int iter = 0;
			do
			{
				somethingLeft = false;
				List<double> toConnect = new List<double>();
				foreach (double radius in distances)
				{
					// Candidates keep the order of distances, so listing shorter distances first
					// means the longest chord that passes is not found first. Put distances in the
					// order in which they should be tried.
					if (GetFirstIntersection(curve, currPoint, radius, tolerance, out paramNext))
					{
						somethingLeft = true;
						toConnect.Add(paramNext);
					}
				}
				// No sphere reached any later part of the curve, so the end parameter is the only
				// candidate. somethingLeft stays false, so this closing segment is the last one.
				if (toConnect.Count == 0)
				{
					curve.NormalizedLengthParameter(1.0, out paramNext);
					toConnect.Add(paramNext);
				}
				// paramNext is overwritten before the test, so if every candidate fails it still
				// holds the last candidate tried.
				for (int i = 0; i < toConnect.Count; i++)
				{
					double err = MaxDeviation(curve, currPoint, toConnect[i], nDivisions);
					paramNext = toConnect[i];
					if (err < maxDistance)
					{
						break;
					}
				}
				if (toConnect.Count > 0)
				{
					LineCurve crvNew = new LineCurve(curve.PointAt(currPoint), curve.PointAt(paramNext));
					// A segment no longer than tolerance means no further progress along the
					// curve, so the loop is stopped instead of adding it.
					if (crvNew.GetLength() > tolerance)
					{
						result.Add(crvNew);
					}
					else
					{
						somethingLeft = false;
					}
					currPoint = paramNext;
				}
				// The 10000-iteration cap bounds the loop even when each step advances only a
				// little.
				iter++;
			} while (iter < 10000 && somethingLeft);

			return result;
		}

		/// <summary>
		/// Measures how far the curve strays from the chord between param1 and param2. It samples
		/// interior points at evenly spaced fractions of the parameter interval, not of arc length,
		/// and takes the largest distance to the chord. Example: nDivsions 4 samples fractions
		/// 0.25, 0.5 and 0.75.
		/// </summary>
		public static double MaxDeviation(Curve curve, double param1, double param2, double nDivsions)
		{
			// Clamping to at least 2 guarantees at least the midpoint is sampled. With a value
			// below 2, the step 1/n would reach or pass 1 and no samples would be taken.
			nDivsions = Math.Max(2, nDivsions);
			double max = 0.0;
			Point pt1 = curve.PointAt(param1);
			Point pt2 = curve.PointAt(param2);
			Curve crv = new LineCurve(pt1, pt2);
			for (double par = 1 / nDivsions; par < 1.0; par += 1 / nDivsions)
			{
				double param = param1 + (param2 - param1) * par;
				double paramPt;
				Point pt = curve.PointAt(param);
				// A sample whose projection onto the chord fails is skipped, so it cannot raise
				// the maximum.
				if (crv.ClosestPoint(pt, out paramPt))
				{
					double distance = pt.DistanceTo(crv.PointAt(paramPt));
					if (distance > max)
					{
						max = distance;
					}
				}
			}
			return max;
		}
		/// <summary>
		/// Intersects the curve with a sphere of radius distance centred at the point at param. It
		/// returns the smallest intersection parameter strictly greater than param. When false is
		/// returned, paramOut is left at double.MaxValue.
		/// </summary>
		public static bool GetFirstIntersection(
			Curve curve,
			double param,
			double distance,
			double tolerance,
			out double paramOut)
		{
			bool found = false;
			paramOut = double.MaxValue;
			Sphere sphere = new Sphere(curve.PointAt(param), distance);

			Curve[] overlappingCurves;
			Point[] intersectionPts;
			Intersection.CurveBrep(curve, Brep.CreateFromSphere(sphere), tolerance, out overlappingCurves, out intersectionPts);

			if (intersectionPts != null && intersectionPts.Length > 0)
			{
				foreach (Point pt in intersectionPts)
				{
					double paramLocal;
					// Intersection points are mapped back to parameters by projecting them onto
					// the curve, because this overload of CurveBrep returns only points.
					if (curve.ClosestPoint(pt, out paramLocal))
					{
						if (paramLocal > param && paramLocal < paramOut)
						{
							paramOut = paramLocal;
							found = true;
						}
					}
				}
			}
			return found;
		}
		/// <summary>
		/// Walks along the curve, placing each new point at the next distance from the previous
		/// point. It returns the points, the tangents there and the parameters, and each list
		/// starts with the curve start. The first element of distances is read here, so an empty
		/// list throws.
		/// </summary>
		public static Tuple<List<Point>, List<Vector3d>, List<double>> CurveDivideDistancesMagicEddy(
			Curve curve,
			List<double> distances,
			bool wrap,
			double tolerance)
		{
			double length = curve.GetLength();

			double distance = distances[0];

			Point pt = curve.PointAtStart;
			List<Point> lstPoints = new List<Point> { pt };
			List<double> lstParameters = new List<double> { curve.Domain.T0 };
			List<Vector3d> lstTangents = new List<Vector3d> { curve.TangentAtStart };

			int i;
			double radius;
			Sphere sphere;
			// Working on a copy that is trimmed after every hit restricts later intersections to
			// the part of the curve beyond the last point found. This leaves the caller's curve
			// unchanged.
			Curve crvTmp = curve.DuplicateCurve();
			Curve[] overlap;
			Point[] intersectionPts;
			double[] crossParams;
			for (i = 0; i < distances.Count; i++)
			{
				radius = distances[i];
				sphere = new Sphere(pt, radius);
				// The loop ends at the first distance whose sphere misses the remaining curve, or
				// whose intersection call fails.
				if (!Intersection.CurveBrep(crvTmp, sphere.ToBrep(), tolerance, out overlap, out intersectionPts, out crossParams)
					|| crossParams.Length == 0)
				{
					break;
				}
				// Sorting the parameters together with their points makes index 0 the hit closest
				// to the trimmed start along the curve.
				Array.Sort(crossParams, intersectionPts);
				pt = intersectionPts[0];
				lstPoints.Add(pt);
				lstParameters.Add(crossParams[0]);
				lstTangents.Add(crvTmp.TangentAt(crossParams[0]));
				crvTmp = crvTmp.Trim(crossParams[0], crvTmp.Domain.T1);
				// Appending the distance just used makes the list cycle and keeps extending the
				// caller's list. With wrap on, the loop therefore ends only when a sphere stops
				// hitting the curve.
				if (wrap)
				{
					distances.Add(distances[i]);
				}
			}
			return new Tuple<List<Point>, List<Vector3d>, List<double>>(lstPoints, lstTangents, lstParameters);
		}
		/// <summary>
		/// Returns circles in the world XY plane. The first circle sits at the curve start with
		/// radius distances[0]. Each later circle is centred one distance further along and uses
		/// that same distance as its radius, so each circle passes through the previous centre.
		/// When the search reaches the curve end, a final circle is centred at the end point and
		/// passes through the last centre.
		/// </summary>
		public static List<Circle> CurveDivideDistances(
					Curve arg_curve,
					List<double> arg_lst_distances,
					double arg_tolerance,
					bool wrap)
		{
			List<Circle> results = new List<Circle>();
			double curveParamTmp;
			arg_curve.NormalizedLengthParameter(0d, out curveParamTmp);

			double paramTmp = curveParamTmp;
			Point3d currPoint = arg_curve.PointAt(paramTmp);
			results.Add(new Circle(Plane.WorldXY, currPoint, arg_lst_distances[0]));

			// With wrap on, one value is appended before the loop and one each iteration, so the
			// list always stays longer than iSphere. The loop then stops only once the curve end
			// is reached. Note that the caller's list is modified.
			if (wrap)
			{
				arg_lst_distances.Add(arg_lst_distances[0]);
			}
			int iSphere = 0;
			// Without wrap, each distance is used once. For [a, b, c], the steps use a, b and c,
			// and the loop exits when iSphere reaches 3.
			while (!double.IsNaN(paramTmp) && iSphere <= arg_lst_distances.Count - 1)
			{
				iSphere++;
				if (wrap)
				{
					arg_lst_distances.Add(arg_lst_distances[iSphere]);
				}
				// PlacePointAfterParam returns the domain end instead of NaN, so reaching the end is
				// treated as NaN and handled by the else branch below.
				paramTmp = PlacePointAfterParam(arg_curve, paramTmp, arg_lst_distances[iSphere - 1], arg_tolerance);
				// The search returns exactly the domain end when it finds nothing, and the >= test
				// turns that into NaN.
				if (paramTmp >= arg_curve.Domain.Max)
				{
					paramTmp = double.NaN;
				}
				if (!Double.IsNaN(paramTmp))
				{
					results.Add(new Circle(Plane.WorldXY, arg_curve.PointAt(paramTmp), arg_lst_distances[iSphere - 1]));
				}
				else
				{
					// The closing circle's radius is the gap from the curve end to the last
					// centre, so it still passes through that centre.
					results.Add(new Circle(Plane.WorldXY, arg_curve.PointAtEnd, arg_curve.PointAtEnd.DistanceTo(results[results.Count - 1].Center)));
				}

			}

			return results;
		}

		/// <summary>
		/// Same as the overload below with wrap turned off.
		/// </summary>
		public static List<Circle> StringOfPearlsOnCurve(
			Curve arg_curve,
			List<double> arg_lst_radiuses,
			double arg_tolerance,
			int arg_limitRecursion)
		{
			return StringOfPearlsOnCurve(arg_curve, arg_lst_radiuses, arg_tolerance, arg_limitRecursion, false);
		}

		/// <summary>
		/// Chains circles along the curve so that neighbouring spheres touch. The first centre is
		/// radiuses[0] from the curve start, so that sphere passes through the start point. Each
		/// next centre is r[i-1] + r[i] from the previous one. Circles lie in world XY, and the
		/// chain stops at the first NaN from the search. For [a, b, c] without wrap, up to three
		/// circles are produced.
		/// </summary>
		public static List<Circle> StringOfPearlsOnCurve(
					Curve arg_curve,
					List<double> arg_lst_radiuses,
					double arg_tolerance,
					int arg_limitRecursion,
					bool wrap)
		{
			List<Circle> results = new List<Circle>();
			double curveParamTmp;
			arg_curve.NormalizedLengthParameter(0d, out curveParamTmp);

			double paramTmp = PlaceSphereAfterParam(arg_curve, curveParamTmp, 0d, arg_lst_radiuses[0], arg_tolerance, arg_limitRecursion);
			Point3d currPoint = arg_curve.PointAt(paramTmp);
			if (!double.IsNaN(paramTmp))
			{
				results.Add(new Circle(Plane.WorldXY, currPoint, arg_lst_radiuses[0]));
			}

			// With wrap on, the radius list is extended in place on every step so it repeats. The
			// chain then ends only when PlaceSphereAfterParam returns NaN.
			if (wrap)
			{
				arg_lst_radiuses.Add(arg_lst_radiuses[0]);
			}

			int iSphere = 0;
			while (!double.IsNaN(paramTmp) && iSphere < arg_lst_radiuses.Count - 1)
			{
				iSphere++;
				if (wrap)
				{
					arg_lst_radiuses.Add(arg_lst_radiuses[iSphere]);
				}
				paramTmp = PlaceSphereAfterParam(arg_curve, paramTmp, arg_lst_radiuses[iSphere - 1], arg_lst_radiuses[iSphere], arg_tolerance, arg_limitRecursion);
				if (!Double.IsNaN(paramTmp))
				{
					results.Add(new Circle(Plane.WorldXY, arg_curve.PointAt(paramTmp), arg_lst_radiuses[iSphere]));
				}
			}

			return results;
		}

		/// <summary>
		/// Places equal spheres of arg_radius touching end to end. The first one touches the curve
		/// start, and each later centre is 2 × arg_radius from the previous one. The loop runs at
		/// most arg_limitSpheres more times, so at most arg_limitSpheres + 1 circles are returned.
		/// It ends early at the first NaN.
		/// </summary>
		public static List<Circle> SphereOnsCurve(
		Curve arg_curve,
		double arg_radius,
		double arg_tolerance,
		int arg_limitSpheres,
		int arg_limitRecursion)
		{
			List<Circle> results = new List<Circle>();
			double curveParamTmp;
			arg_curve.NormalizedLengthParameter(0d, out curveParamTmp);

			double paramTmp = PlaceSphereAfterParam(arg_curve, curveParamTmp, 0d, arg_radius, arg_tolerance, arg_limitRecursion);
			Point3d currPoint = arg_curve.PointAt(paramTmp);
			if (!double.IsNaN(paramTmp))
			{
				results.Add(new Circle(Plane.WorldXY, currPoint, arg_radius));
			}
			int iSphere = 0;
			while (!double.IsNaN(paramTmp) && iSphere < arg_limitSpheres)
			{
				iSphere++;
				paramTmp = PlaceSphereAfterParam(arg_curve, paramTmp, arg_radius, arg_radius, arg_tolerance, arg_limitRecursion);
				if (!Double.IsNaN(paramTmp))
				{
					results.Add(new Circle(Plane.WorldXY, arg_curve.PointAt(paramTmp), arg_radius));
				}
			}

			return results;
		}

		/// <summary> Place a point on the curve after the arg_parameter with arg_distance to the point at arg_parameter.
		/// Intersects the curve with a sphere around that point. </summary>
		/// <param name="arg_curve">Curve to search the points on.</param>
		/// <param name="arg_parameter">Parameter to start at.</param>
		/// <param name="arg_distance">Distance to find the point on.</param>
		/// <param name="arg_tolerance">Tolerance of the intersection.</param>
		/// <returns>Returns the new parameter or the end of the curve's domain when no point is found.</returns>

		public static double PlacePointAfterParam(
							 Curve arg_curve,
							 double arg_parameter,
							 double arg_distance,
							 double arg_tolerance)
		{
			Interval curveDomain = arg_curve.Domain;
			// Ensure parameter within the curve’s domain.
			arg_parameter = Math.Max(curveDomain.Min, Math.Min(curveDomain.Max, arg_parameter));

			Point3d sphereCenter = arg_curve.PointAt(arg_parameter);
			Sphere sphere = new Sphere(sphereCenter, arg_distance);
			// The sphere is converted to a NURBS surface so that the curve–surface intersector can
			// be used, which reports curve parameters directly in ParameterA.
			Surface sphereSurface = sphere.ToNurbsSurface();

			// Compute intersections between the curve and the sphere surface.
			CurveIntersections intersections = Intersection.CurveSurface(arg_curve, sphereSurface, arg_tolerance, arg_tolerance);

			if (intersections != null && intersections.Count > 0)
			{
				double validParam = double.NaN;
				double minParamDiff = double.MaxValue;

				// Iterate over all intersection events.
				foreach (IntersectionEvent evt in intersections)
				{
					double paramOnCurve = evt.ParameterA;

					// Only consider intersections that come later along the curve.
					if (paramOnCurve > arg_parameter)
					{
						double diff = paramOnCurve - arg_parameter;
						if (diff < minParamDiff)
						{
							minParamDiff = diff;
							validParam = paramOnCurve;
						}
					}
				}

				if (!double.IsNaN(validParam))
				{
					return validParam;
				}
			}

			// If no valid intersection found, return the end of the curve's domain.
			return curveDomain.Max;
		}

		/// <summary>
		/// Finds a later parameter whose point is arg_distance away in a straight line, by the same
		/// secant-style iteration as PlaceSphereAfterParam. It returns NaN when the first guess
		/// lies beyond the curve or an estimate leaves the domain.
		/// </summary>
		public static double PlacePointAfterParamOld(
						 Curve arg_curve,
						 double arg_parameter,
						 double arg_distance,
						 double arg_tolerance,
						 int arg_limitOfRecursion)
		{
			double returnValue = double.NaN;
			Point3d givenPoint = arg_curve.PointAt(arg_parameter);
			double curveLength = arg_curve.GetLength();
			double minCurveParam, maxCurveParam;
			arg_curve.NormalizedLengthParameter(0d, out minCurveParam);
			arg_curve.NormalizedLengthParameter(1d, out maxCurveParam);

			double lengthFromStart = arg_curve.GetLength(new Interval(minCurveParam, arg_parameter));

			double prevParam = arg_parameter;
			Point3d prevPoint = givenPoint;
			double prevDistance = 0.0d;
			// The starting point is at distance 0, so its error is -arg_distance. This serves as
			// the first end of the secant.
			double prevError = prevDistance - arg_distance;

			// Actual
			double actualParam;
			Point3d actualPoint;
			double actualDistance;
			double actualError;

			// Next
			double newLengthParam = 2d;

			// In the later half of the parameter domain, the guess is shortened when the end is
			// close. Example: with distance 5 and the end 7 away, the ratio is 1.4, so the guess
			// lies 7 units of arc length further on instead of 10.
			if (arg_parameter > (maxCurveParam + minCurveParam) / 2)
			{
				double parPoints = arg_curve.PointAtEnd.DistanceTo(givenPoint) / arg_distance;
				if (parPoints <= 2)
				{
					newLengthParam = parPoints;
				}
			}
			double newLength = lengthFromStart + arg_distance * newLengthParam;

			// A guess beyond the curve length returns NaN without iterating.
			if (newLength <= curveLength)
			{
				double newParam;
				arg_curve.NormalizedLengthParameter(newLength / curveLength, out newParam);
				Point3d newPoint = arg_curve.PointAt(newParam);
				double newDistance = newPoint.DistanceTo(givenPoint);
				double newError = newDistance - arg_distance;

				// Actual
				returnValue = newParam;
				actualParam = newParam;
				actualPoint = newPoint;
				actualDistance = newDistance;
				actualError = newError;

				int recursion = 0;
				while (Math.Abs(actualError) > arg_tolerance
					&& recursion < arg_limitOfRecursion)
				{
					recursion++;
					double averageParam = (actualParam + prevParam) / 2;
					// The slope of the secant through the two current samples is used to estimate
					// where the error, distance minus target, becomes zero.
					double improvedSlope = (actualError - prevError) / (actualParam - prevParam);
					double newEstimate = prevParam - prevError / improvedSlope;
					if (newEstimate < minCurveParam || newEstimate > maxCurveParam)
					{
						recursion = arg_limitOfRecursion + 1;
						returnValue = double.NaN;
						continue;
					}
					// An estimate beyond the midpoint of the pair replaces the newer sample.
					// Otherwise the older sample is promoted to actual and the estimate becomes
					// prev.
					if (newEstimate > averageParam)
					{
						prevParam = actualParam;
						prevPoint = actualPoint;
						prevDistance = actualDistance;
						prevError = actualError;

						actualParam = newEstimate;
						actualPoint = arg_curve.PointAt(actualParam);
						actualDistance = actualPoint.DistanceTo(givenPoint);
						actualError = actualDistance - arg_distance;
					}
					else
					{
						actualParam = prevParam;
						actualPoint = prevPoint;
						actualDistance = prevDistance;
						actualError = prevError;

						prevParam = newEstimate;
						prevPoint = arg_curve.PointAt(prevParam);
						prevDistance = prevPoint.DistanceTo(givenPoint);
						prevError = prevDistance - arg_distance;
					}
					returnValue = actualParam;
				}
			}
			return returnValue;
		}

		/// <summary> Place a shpere on the curve after the arg_parameter so that it touches the sphere with arg_radius1 at arg_parameter.
		/// Uses an improved Newton's method. </summary>
		/// <param name="arg_curve">Curve to search the points on.</param>
		/// <param name="arg_parameter">Parameter to start at.</param>
		/// <param name="arg_radius1">Radius of the sphere at arg_parameter.</param>
		/// <param name="arg_radius2">Radius of the sphere to place.</param>
		/// <param name="arg_tolerance">Tolerance of the distance. When it matches with the distance in the arg_tolerance then the point is found and returned.</param>
		/// <param name="arg_limitOfRecursion">Limit on the recursion. 32 is definitly enough.</param>
		/// <returns>Returns the new parameter or NaN when no point is found.</returns>

		public static double PlaceSphereAfterParam(
			Curve arg_curve,
			double arg_parameter,
			double arg_radius1,
			double arg_radius2,
			double arg_tolerance,
			int arg_limitOfRecursion)
		{
			double returnValue = double.NaN;
			Point3d givenPoint = arg_curve.PointAt(arg_parameter);
			double curveLength = arg_curve.GetLength();
			double minParam, maxParam;
			arg_curve.NormalizedLengthParameter(0d, out minParam);
			arg_curve.NormalizedLengthParameter(1d, out maxParam);

			double lengthFromStart = arg_curve.GetLength(new Interval(minParam, arg_parameter));

			double prevParam = arg_parameter;
			Point3d prevPoint = givenPoint;
			double prevDistance = 0.0d;
			double prevError = prevDistance - (arg_radius1 + arg_radius2);

			// Actual
			double actualParam;
			Point3d actualPoint;
			double actualDistance;
			double actualError;

			// Next
			double newLengthParam = arg_radius1 + arg_radius2 * 2;

			double newLength = lengthFromStart + newLengthParam;

			// If the guess runs past the curve length, the method returns NaN, which ends the
			// calling chains.
			if (newLength <= curveLength)
			{
				double newParam;
				arg_curve.NormalizedLengthParameter(newLength / curveLength, out newParam);
				Point3d newPoint = arg_curve.PointAt(newParam);
				double newDistance = newPoint.DistanceTo(givenPoint);
				double newError = newDistance - (arg_radius1 + arg_radius2);

				// Actual
				returnValue = newParam;
				actualParam = newParam;
				actualPoint = newPoint;
				actualDistance = newDistance;
				actualError = newError;

				int recursion = 0;
				while (Math.Abs(actualError) > arg_tolerance
					&& recursion < arg_limitOfRecursion)
				{
					recursion++;
					double averageParam = (actualParam + prevParam) / 2;
					double improvedSlope = (actualError - prevError) / (actualParam - prevParam);
					double newEstimate = prevParam - prevError / improvedSlope;
					if (newEstimate < minParam || newEstimate > maxParam)
					{
						recursion = arg_limitOfRecursion + 1;
						returnValue = double.NaN;
						continue;
					}
					if (newEstimate > averageParam)
					{
						prevParam = actualParam;
						prevPoint = actualPoint;
						prevDistance = actualDistance;
						prevError = actualError;

						actualParam = newEstimate;
						actualPoint = arg_curve.PointAt(actualParam);
						actualDistance = actualPoint.DistanceTo(givenPoint);
						actualError = actualDistance - (arg_radius1 + arg_radius2);
					}
					else
					{
						actualParam = prevParam;
						actualPoint = prevPoint;
						actualDistance = prevDistance;
						actualError = prevError;

						prevParam = newEstimate;
						prevPoint = arg_curve.PointAt(prevParam);
						prevDistance = prevPoint.DistanceTo(givenPoint);
						prevError = prevDistance - (arg_radius1 + arg_radius2);
					}
					returnValue = actualParam;
				}
			}
			return returnValue;
		}

		/// <summary>
		/// Projects arg_point1 onto the curve and measures all distances from that projected point.
		/// It then runs the same secant search with an initial arc-length guess of radius1 +
		/// radius2. It returns Point3d.Unset if the projection fails or the guess exceeds the curve
		/// length.
		/// </summary>
		public static Point3d PlaceSphereAfter(Curve curve, Point3d arg_point1, double radius1, double radius2, double tolerance, int limit)
		{
			Point3d pointOut = Point3d.Unset;
			double param2;
			if (curve.ClosestPoint(arg_point1, out param2))
			{
				Point3d arg_point2 = curve.PointAt(param2);
				double curveLength = curve.GetLength();
				double minParam, maxParam;
				curve.NormalizedLengthParameter(0d, out minParam);
				curve.NormalizedLengthParameter(1d, out maxParam);

				double lengthFromStart = curve.GetLength(new Interval(minParam, param2));

				double prevParam = param2;
				Point3d prevPoint = arg_point2;
				double prevDistance = 0.0d;
				double prevError = prevDistance - (radius1 + radius2);

				// Actual
				double actualParam;
				Point3d actualPoint;
				double actualDistance;
				double actualError;

				// Next
				double newLengthParam = radius1 + radius2;

				double newLength = lengthFromStart + newLengthParam;
				if (newLength <= curveLength)
				{
					double newParam;
					curve.NormalizedLengthParameter(newLength / curveLength, out newParam);
					pointOut = curve.PointAt(newParam);
					double newDistance = pointOut.DistanceTo(arg_point2);
					double newError = newDistance - (radius1 + radius2);

					// Actual
					actualParam = newParam;
					actualPoint = pointOut;
					actualDistance = newDistance;
					actualError = newError;

					int recursion = 0;
					while (Math.Abs(actualError) > tolerance
						&& recursion < limit)
					{
						recursion++;
						double averageParam = (actualParam + prevParam) / 2;
						double improvedSlope = (actualError - prevError) / (actualParam - prevParam);
						double newEstimate = prevParam - prevError / improvedSlope;
						// An estimate outside the domain stops the loop but, unlike the parameter
						// version, keeps the last accepted point instead of resetting it.
						if (newEstimate < minParam || newEstimate > maxParam)
						{
							recursion = limit + 1;
							continue;
						}
						if (newEstimate > averageParam)
						{
							prevParam = actualParam;
							prevPoint = actualPoint;
							prevDistance = actualDistance;
							prevError = actualError;

							actualParam = newEstimate;
							actualPoint = curve.PointAt(actualParam);
							actualDistance = actualPoint.DistanceTo(arg_point2);
							actualError = actualDistance - (radius1 + radius2);
						}
						else
						{
							actualParam = prevParam;
							actualPoint = prevPoint;
							actualDistance = prevDistance;
							actualError = prevError;

							prevParam = newEstimate;
							prevPoint = curve.PointAt(prevParam);
							prevDistance = prevPoint.DistanceTo(arg_point2);
							prevError = prevDistance - (radius1 + radius2);
						}
						pointOut = actualPoint;
					}
				}
			}
			return pointOut;
		}

	}
}
