using Rhino;
using Rhino.Collections;
using Rhino.Display;
using Rhino.Geometry;

namespace ELDEREX
{
    public class RibbonPart
    {
        private Point3d start;
        private Point3d end;
        private Point3d center;
        private int index;
        private double width;
        private Vector3d direction;
        private Vector3d normal;
        private Line line;

        public RibbonPart(Point3d arg_start, Point3d arg_end, Point3d arg_center, Vector3d arg_normal, double arg_width, int arg_index)
        {
            this.start = arg_start;
            this.end = arg_end;
            this.center = arg_center;
            this.normal = arg_normal;
            this.direction = this.end - this.start;
            this.direction.Unitize();

            this.width = arg_width;
            this.index = arg_index;

            this.line = new Line(this.start, this.end);
        }

        /// <summary>
        /// Determines if a circle of the given radius around the point lies within the ribbon width of this segment.
        /// </summary>
        /// <param name="pt">center of the circle</param>
        /// <param name="radius">radius of the circle</param>
        /// <returns>true if the circle is covered</returns>
        public bool IsPointInside(Point3d pt, double radius)
        {
            bool res = false;

            // Line parameter 0..1 spans start to end; points beyond either end are rejected.
            double t = this.line.ClosestParameter(pt);

            
            // Disc is inside when its center lies within width-radius of the segment, so width
            // here is a half-width; a radius above width never fits.
            if (t >= 0 && t <= 1 && pt.DistanceTo(this.line.PointAt(t)) <= this.width - radius)
            {

                res = true;
            }

            return res;
        }

        public Point3d Center()
        {
            return this.center;
        }
    }
}
