// Stand-in for the host's SubD.ToBrep: plain, the control net after one subdivision step (closer to the limit
// surface) as a mesh turned into a Brep, all through Rhino3dm.
using Rhino.Geometry;

public static class SubDStandIn
{
    extension(SubD subd)
    {
        public Brep ToBrep()
        {
            var refined = (SubD)subd.Duplicate();
            if (!refined.Subdivide(1)) refined = subd;
            var mesh = Mesh.CreateFromSubDControlNet(refined);
            return mesh == null ? null : Brep.CreateFromMesh(mesh, true);
        }
    }
}
