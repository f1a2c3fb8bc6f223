using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;

namespace ELDEREX
{

    /// <summary>
    /// this class give back a 3D bounding box arround a curve.
    /// All curves inside this bounding box can be treated, finding the pose
    /// of the nearest point on the curve
    /// </summary>
    public class CurveForField
    {
        /// <summary>
        /// The curve's box grown by the distance on every side, used as a cheap reject before
        /// checking each point.
        /// </summary>
        public BoundingBox bbOffseted;

        /// <summary>
        /// collection of divided points over the length of the curve.
        /// size is defined by the over sampling parameter.
        /// </summary>
        public Point3d[] Points;

        /// <summary>
        /// collection of densed curve's parameters
        /// </summary>
        private readonly double[] parameters;

        /// <summary>
        /// curve use for this class
        /// </summary>
        public Curve curve;

        /// <summary>
        /// distance value of points from others
        /// </summary>
        private readonly double distance;

        /// <summary>
        /// square is faster than euclidien, and need to be use with a distance squared
        /// </summary>
        private readonly double distanceSquared;

        /// <summary>
        /// Constructor that divides the curve into points
        /// and inflates its bounding box by the distance
        /// </summary>
        /// <param name="arg_curve"></param>
        /// <param name="arg_distance"></param>
        public CurveForField(Curve arg_curve, double arg_distance,
            int overSampling)
        {
            bbOffseted = arg_curve.GetBoundingBox(false);
            bbOffseted.Inflate(arg_distance);
            curve = arg_curve;
            distance = arg_distance;
            distanceSquared = arg_distance * arg_distance;

            overSampling = Math.Min(100, Math.Max(overSampling, 2));

            // Samples per curve are the oversampling factor times the length over the distance,
            // plus one, e.g. length 10, distance 2, factor 4 gives 21 segments.
            int numberOfDivision = Math.Max(0, (int)(overSampling * curve.GetLength() / arg_distance) + 1);

            parameters = curve.DivideByCount(numberOfDivision, true, out Points);

        }

        /// <summary>
        /// Method that create a collection of curveForField
        /// resulting from the substraction of the first curve
        /// against another one
        /// </summary>
        /// <param name="lst_curves_fixed"></param>
        /// <returns></returns>
        public List<CurveForField> Difference(List<CurveForField> lst_curves_fixed,
            double limitOfLength)
        {
            bool valid;
            List<CurveForField> crvFieldTemp = new List<CurveForField>();

            List<Point3d> l_pt = new List<Point3d>();
            List<double> l_par = new List<double>();

            // Walks the samples in order, splitting the curve into runs of points that are not
            // near any fixed curve.
            for (int ptIndex = 0; ptIndex < Points.Length; ptIndex++)
            {
                valid = true;

                foreach (var i in lst_curves_fixed)
                {
                    if (i.IsNear(Points[ptIndex]))
                    {
                        valid = false;
                        break;
                    }
                }
                if (valid)
                {
                    l_pt.Add(Points[ptIndex]);
                    l_par.Add(parameters[ptIndex]);
                }

                // A run ends at a blocked sample or at the last sample; a run with only one point
                // is dropped because it cannot be trimmed to a span.
                if (!valid || (valid && ptIndex == Points.Length - 1))
                {
                    if (l_pt.Count > 1)
                    {
                        Curve crv = curve.Trim(l_par[0], l_par.Last());
                        if (crv.GetLength() > limitOfLength)
                        {
                            // Remaining pieces are resampled with oversampling 1, which the
                            // constructor raises to 2.
                            crvFieldTemp.Add(new CurveForField(crv, distance, 1));
                        }
                    }

                    l_pt.Clear();
                    l_par.Clear();
                }

            }
            return crvFieldTemp;
        }

        /// <summary>
        /// return true if one pt of Points is near pt.
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        public bool IsNear(Point3d pt)
        {
            bool close = false;

            // Points outside the inflated box cannot be within the distance, so the loop is
            // skipped for them.
            if (bbOffseted.Contains(pt))
            {
                foreach (var i in Points)
                {
                    // The comparison is strict, so a point at exactly the distance counts as not
                    // near.
                    if (i.DistanceToSquared(pt) < distanceSquared)
                    {
                        close = true;
                        break;
                    }
                }

            }

            return close;
        }

    }
}
