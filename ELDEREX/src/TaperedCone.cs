/*
 * Samples a straight segment at even steps and pairs each sample with a radius computed from the
 * two end radii and a power.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;
namespace ELDEREX
{
    public struct TaperedCone
    {
        public Line line;
        public double radius1;
        public double radius2;

        public List<Point3d> Divide(double distance, double power, out List<double> lst_radiuses)
        {
            List<Point3d> res = new List<Point3d>();
            lst_radiuses = new List<double>();

            int pointCount = (int)(Math.Ceiling(line.Length / distance));
            // At least two steps, so even a short line yields three points.
            if (pointCount < 2)
            {
                pointCount = 2;
            }
            // The inclusive bound gives pointCount + 1 points with both ends included; for
            // example, length 10 and distance 3 give ceil(3.33) = 4 steps at t = 0, 0.25, 0.5,
            // 0.75, 1.
            for (int i = 0; i <= pointCount; i++)
            {
                var point = line.PointAt((double)i / pointCount);
                res.Add(point);
                lst_radiuses.Add(MathTools.ConicFunction(radius1, radius2, (double)i / pointCount, power));
            }

            return res;
        }
    }
}
