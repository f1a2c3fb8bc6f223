// Stand-in for the host's Intersection.CurveSurface: plain, crossings of the curve through the surface found as
// sign changes of the distance to it along the curve (as for CurveBrep), returned as surface point events.
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

public static class IntersectionSurfaceStandIn
{
    extension(Intersection)
    {
        public static CurveIntersections CurveSurface(Curve curve, Surface surface, double tolerance, double overlapTolerance)
        {
            var brep = curve == null || surface == null ? null : surface.ToBrep();
            if (brep == null) return null;
            return new CurveIntersections(BrepCuts.Crossings(curve, brep, tolerance).Select(h =>
            {
                surface.ClosestPoint(h.Item2, out double u, out double v);
                return Constructors.PointEvent(h.Item2, h.Item1, surface.PointAt(u, v), u, v, true);
            }));
        }
    }
}
