// Stand-in for the constructors that Rhino3dm keeps internal: IntersectionEvent has only get-only
// properties, so its internal fields are filled by reflection (type 1 = curve point, 3 = surface point).
using System.Reflection;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

internal static class Constructors
{
    static void Set(IntersectionEvent e, string field, object value)
        => typeof(IntersectionEvent).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(e, value);

    /// <summary>A point event: point and parameter on A; point and parameter(s) on B (u, v for a surface).</summary>
    internal static IntersectionEvent PointEvent(Point3d pointA, double parameterA, Point3d pointB, double parameterB, double parameterB2, bool onSurface = false)
    {
        var e = new IntersectionEvent();
        Set(e, "m_type", onSurface ? 3 : 1);
        Set(e, "m_A0", pointA); Set(e, "m_A1", pointA); Set(e, "m_B0", pointB); Set(e, "m_B1", pointB);
        Set(e, "m_a0", parameterA); Set(e, "m_a1", parameterA); Set(e, "m_b0", parameterB); Set(e, "m_b1", parameterB2);
        return e;
    }
}
