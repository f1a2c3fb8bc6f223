// Stand-in for the host's SubD.ToBrep: plain, the control net as a mesh turned into a Brep (both in Rhino3dm).
using Rhino.Geometry;

public static class SubDStandIn
{
    extension(SubD subd)
    {
        public Brep ToBrep()
        {
            var mesh = Mesh.CreateFromSubDControlNet(subd);
            return mesh == null ? null : Brep.CreateFromMesh(mesh, true);
        }
    }
}
