using System;
using Rhino.Geometry;

namespace ELDEREX
{
    public static class Vector3dTools
    {
        /// <summary>
        /// Unit vector of v with its azimuth and polar angle rounded to multiples of angleStep
        /// (radians); a step of 0 or less gives the plain unit vector.
        /// </summary>
        public static Vector3d UnitElementInVector(this Vector3d v, double angleStep)
        {
            if (!v.Unitize())
                return Vector3d.Zero;
            if (angleStep <= 0)
                return v;
            double theta = Math.Round(Math.Atan2(v.Y, v.X) / angleStep) * angleStep;
            double phi = Math.Round(Math.Acos(MathTools.Clamp(v.Z, -1, 1)) / angleStep) * angleStep;
            return new Vector3d(Math.Sin(phi) * Math.Cos(theta), Math.Sin(phi) * Math.Sin(theta), Math.Cos(phi));
        }
    }
}
