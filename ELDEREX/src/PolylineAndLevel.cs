/*
 * Pairs a polyline with an integer level, keeping a curve copy made once at construction for
 * curve-based operations.
 */
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace ELDEREX
{
    public struct PolylineAndLevel
    {
        public int Level;
        public Polyline Polyline;
        public Curve Curve;

        public PolylineAndLevel(Polyline arg_polyline, int arg_level)
        {
            this.Polyline = arg_polyline;
            this.Curve = arg_polyline.ToPolylineCurve();
            this.Level = arg_level;
        }
    }
}
