/*
 * Holds one sample of a subdivided triangle: a center and radius, plus a coverage value that
 * becomes 1 once a ribbon segment's width contains the whole circle. It starts at 0 and is never
 * reset here.
 */
using Rhino;
using Rhino.Collections;
using Rhino.Display;
using Rhino.Geometry;


namespace ELDEREX
{
    public class TriangleSubPart
    {
        // subpart of triangle to calculate proportion of covered area
        public Point3d Center;
        public double CoverRatio;

        public double Radius;

        public TriangleSubPart(Point3d arg_center, double arg_radius)
        {
            this.Center = arg_center;
            this.Radius = arg_radius;
        }
        public void CalculateRibbonCovering(RibbonPart ribbonPart)
        {
            //Ponctual approach

            if (ribbonPart.IsPointInside(this.Center, this.Radius))
            {
                this.CoverRatio = 1;
            }

        }


    }
}
