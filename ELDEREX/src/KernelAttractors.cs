using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace ELDEREX
{

    /// <summary>
    /// Deforms a curve toward attractor points. Each sample point is pulled only by the attractor
    /// whose foot point on the curve is nearest, and the pull is scaled by a kernel weight between
    /// 0 and 1.
    /// </summary>
    public static class KernelAttractors
    {


        /// <summary>
        /// Calculate the attraction curve from a curve and a list of attractors with different kernel functions.
        /// </summary>
        /// <param name="curve">The curve support of the attraction.</param>
        /// <param name="lst_attractors">List of attractors.</param>
        /// <param name="KernelType">Type of kernel extracted from the Kernels class (from 0 to 4).</param>
        /// <param name="coefficient">Range of attraction of the attractors.</param>
        /// <param name="numberOfSubdivisions">Number of points on the resulted curve.</param>
        /// <returns>Return the attracted curve.</returns>
        public static Curve SoftAttractorOnCurve(Curve curve, List<Point3d> lst_attractors, int KernelType, double coefficient, int numberOfSubdivisions)
        {
            List<double> tab_curveParameters = new List<double>();
            List<double> tab_DistanceToAttractor = new List<double>();
            List<Point3d> lst_ptCurveForAttractor = new List<Point3d>();
            List<Vector3d> lst_vectorToAttractor = new List<Vector3d>();

            // At least 10 samples are taken. This also keeps the divisor (numberOfSubdivisions -
            // 1) positive.
            numberOfSubdivisions = Math.Max(10, numberOfSubdivisions);

            // Listing the attractors on the curve
            foreach (Point3d attractorEach in lst_attractors)
            {
                // The foot point on the curve is what defines the distance to each sample. The
                // kernel falls off along this projection, not with the distance to the attractor
                // itself.
                if (curve.ClosestPoint(attractorEach, out double lengthParam))
                {
                    tab_curveParameters.Add(lengthParam);
                    Point3d ptClosestOnCurve = curve.PointAt(lengthParam);
                    lst_ptCurveForAttractor.Add(ptClosestOnCurve);
                    tab_DistanceToAttractor.Add(ptClosestOnCurve.DistanceTo(attractorEach));
                    // The full offset to the attractor is stored. A weight of 1 therefore moves
                    // the sample exactly onto the attractor.
                    lst_vectorToAttractor.Add(new Vector3d(attractorEach - ptClosestOnCurve));
                }
                else
                {
                    // One attractor without a closest point aborts the whole call. No partial
                    // curve is returned.
                    throw new Exception("No closest point on curve for this point :" + attractorEach);
                }
            }

            //Calculating the resulted curve
            List<Point3d> lst_resultPt = new List<Point3d>();

            double length = curve.GetLength(0.001);
            for (int i = 0; i < numberOfSubdivisions; i++)
            {
                // Samples are spread evenly by arc length, with both ends included. For example,
                // 11 samples on a length of 20 fall at 0, 2, 4, ..., 20.
                double numberParam = i * 1.0 / (numberOfSubdivisions - 1) * length;
                Point3d curveEach = curve.PointAtLength(numberParam);

                // Search the closest attractor
                int indexClosestAttractor = -1;
                double minDist = double.MaxValue;
                // On ties the first attractor in list order wins, because the test is strict. If
                // the attractor list is empty, the index stays -1 and the lookup below throws.
                for (int j = 0; j < lst_ptCurveForAttractor.Count; j++)
                {
                    double dist = lst_ptCurveForAttractor[j].DistanceTo(curveEach);
                    if (dist < minDist)
                    {
                        minDist = dist;
                        indexClosestAttractor = j;
                    }
                }

                //Calculate the resulted point on the curve
                double coeff = 0;
                // The kernel width grows with how far the attractor sits from the curve. An
                // attractor 5 away with coefficient 2 gives radius 10.
                double radius = tab_DistanceToAttractor[indexClosestAttractor] * coefficient;
                double valueClosestAttractor = 0;
                // With radius 0 or below, the kernel input is forced to 0. The compact kernels
                // return 0 at distance 0 with width 0, so no point moves. The Gaussian divides 0
                // by 0 and gives NaN.
                if (radius > 0)
                {
                    valueClosestAttractor = minDist;
                }

                // Any value outside 0 to 4 falls back to the Gaussian kernel.
                switch (KernelType)
                {
                    case 0:
                        coeff = Kernels.KernelGaussian(valueClosestAttractor, radius);
                        break;
                    case 1:
                        coeff = Kernels.KernelSquare(valueClosestAttractor, radius);
                        break;
                    case 2:
                        coeff = Kernels.KernelTriangle(valueClosestAttractor, radius);
                        break;
                    case 3:
                        coeff = Kernels.KernelEpanechnikov(valueClosestAttractor, radius);
                        break;
                    case 4:
                        coeff = Kernels.KernelCircle(valueClosestAttractor, radius);
                        break;
                    default:
                        coeff = Kernels.KernelGaussian(valueClosestAttractor, radius);
                        break;

                }

                // A zero-width Gaussian gives NaN; the attractor then lies on the curve, so no
                // point moves.
                if (double.IsNaN(coeff))
                {
                    coeff = 0;
                }

                // The offset is weight times the full vector to the attractor. For example, a
                // Gaussian weight of about 0.61 at one radius moves the point 61% of the way.
                Vector3d vec = lst_vectorToAttractor[indexClosestAttractor] * coeff;
                lst_resultPt.Add(curveEach + vec);
            }

            // The result is always a polyline through the samples, even if the input curve is
            // smooth.
            return new PolylineCurve(lst_resultPt);
        }





        /// <summary>
        /// Calculate the attraction curve from a curve and a list of attractors with different kernel functions.
        /// </summary>
        /// <param name="curve">The curve support of the attraction.</param>
        /// <param name="lst_attractors">List of attractors.</param>
        /// <param name="KernelType">Type of kernel extracted from the Kernels class (from 0 to 4).</param>
        /// <param name="distance">Distance at which the curve can be move to close to the attractor.</param>
        /// <param name="coefficient">Range of attraction of the attractors.</param>
        /// <param name="numberOfSubdivisions">Number of points on the resulted curve.</param>
        /// <returns>Return the attracted curve.</returns>
        public static Curve SoftAttractorOnCurve(Curve curve, List<Point3d> lst_attractors, int KernelType, double distance, double coefficient, int numberOfSubdivisions)
        {
            List<double> tab_curveParameters = new List<double>();
            List<double> tab_DistanceToAttractor = new List<double>();
            List<Point3d> lst_ptCurveForAttractor = new List<Point3d>();
            List<Vector3d> lst_vectorToAttractor = new List<Vector3d>();

            numberOfSubdivisions = Math.Max(10, numberOfSubdivisions);

            // Listing the attractors on the curve
            foreach (Point3d attractorEach in lst_attractors)
            {
                if (curve.ClosestPoint(attractorEach, out double lengthParam))
                {
                    tab_curveParameters.Add(lengthParam);
                    Point3d ptClosestOnCurve = curve.PointAt(lengthParam);
                    lst_ptCurveForAttractor.Add(ptClosestOnCurve);
                    tab_DistanceToAttractor.Add(ptClosestOnCurve.DistanceTo(attractorEach));
                    // Unlike the other overload, the offset has a fixed length of `distance`,
                    // whatever the gap to the attractor. A zero-length vector, where the attractor
                    // lies on the curve, stays zero after Unitize.
                    Vector3d vec = new Vector3d(attractorEach - ptClosestOnCurve);
                    vec.Unitize();
                    vec *= distance;
                    lst_vectorToAttractor.Add(vec);
                }
                else
                {
                    throw new Exception("No closest point on curve for this point :" + attractorEach);
                }
            }

            //Calculating the resulted curve
            List<Point3d> lst_resultPt = new List<Point3d>();

            double length = curve.GetLength(0.001);
            for (int i = 0; i < numberOfSubdivisions; i++)
            {
                double numberParam = i * 1.0 / (numberOfSubdivisions - 1) * length;
                Point3d curveEach = curve.PointAtLength(numberParam);

                // Search the closest attractor
                int indexClosestAttractor = -1;
                double minDist = double.MaxValue;
                for (int j = 0; j < lst_ptCurveForAttractor.Count; j++)
                {
                    double dist = lst_ptCurveForAttractor[j].DistanceTo(curveEach);
                    if (dist < minDist)
                    {
                        minDist = dist;
                        indexClosestAttractor = j;
                    }
                }

                //Calculate the resulted point on the curve
                double coeff = 0;
                // The radius here is the same for all attractors. For example, distance 3 and
                // coefficient 2 give radius 6.
                double radius = distance * coefficient;
                double valueClosestAttractor = 0;
                if (radius > 0)
                {
                    valueClosestAttractor = minDist;
                }

                switch (KernelType)
                {
                    case 0:
                        coeff = Kernels.KernelGaussian(valueClosestAttractor, radius);
                        break;
                    case 1:
                        coeff = Kernels.KernelSquare(valueClosestAttractor, radius);
                        break;
                    case 2:
                        coeff = Kernels.KernelTriangle(valueClosestAttractor, radius);
                        break;
                    case 3:
                        coeff = Kernels.KernelEpanechnikov(valueClosestAttractor, radius);
                        break;
                    case 4:
                        coeff = Kernels.KernelCircle(valueClosestAttractor, radius);
                        break;
                    default:
                        coeff = Kernels.KernelGaussian(valueClosestAttractor, radius);
                        break;

                }

                // Weight 1 moves a point by exactly `distance` toward its nearest attractor. This
                // can overshoot the attractor when it is closer than `distance`.
                Vector3d vec = lst_vectorToAttractor[indexClosestAttractor] * coeff;
                lst_resultPt.Add(curveEach + vec);
            }

            return new PolylineCurve(lst_resultPt);
        }




    }

}
