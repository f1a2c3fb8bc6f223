// Stand-in for the host's way of making a Rhino.Geometry.MeshPoint: Rhino3dm's constructor is internal,
// so the point is built through it by reflection from the data the closest-point search found.
using System.Reflection;
using Rhino.Geometry;
using Rhino.Runtime.InteropWrappers;

internal static class MeshPointMaker
{
    static readonly ConstructorInfo ctor = typeof(MeshPoint).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null,
        new[] { typeof(Mesh), typeof(MeshPointDataStruct) }, null);

    /// t: weights of the face corners A,B,C,D.
    internal static MeshPoint Make(Mesh mesh, int face, double[] t, Point3d p, ComponentIndex ci)
    {
        var d = new MeshPointDataStruct
        {
            m_face_index = face, m_t0 = t[0], m_t1 = t[1], m_t2 = t[2], m_t3 = t[3],
            m_Px = p.X, m_Py = p.Y, m_Pz = p.Z,
            m_ci_type = (uint)ci.ComponentIndexType, m_ci_index = ci.Index, m_edge_index = ci.ComponentIndexType == ComponentIndexType.MeshTopologyEdge ? ci.Index : -1,
        };
        return (MeshPoint)ctor.Invoke(new object[] { mesh, d });
    }
}
