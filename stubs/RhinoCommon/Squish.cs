// Stand-in for the host's Rhino.Geometry.Squisher and SquishParameters, which Rhino3dm lacks: the squish hands on to
// the project's own ELDEREX.ARAPMeshFlattener.FlattenMeshARAP (found at run time, since this assembly cannot reference it),
// which keeps the vertex order that the callers rely on.
using System;
using System.Linq;
using System.Reflection;

namespace Rhino.Geometry
{
    public class SquishParameters
    {
        public static SquishParameters Default => new SquishParameters();
        public bool PreserveTopology { get; set; }
        public bool SaveMapping { get; set; }
        public void SetSpringConstants(double boundaryBias, double deformationBias) { }
    }

    public class Squisher
    {
        /// Flattened copy of the mesh in its mean plane (the flattener works on a triangulated copy).
        public Mesh SquishMesh(SquishParameters squishParameters, Mesh meshToSquish)
        {
            var method = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("ELDEREX.ARAPMeshFlattener", false)).FirstOrDefault(t => t != null)
                ?.GetMethod("FlattenMeshARAP", BindingFlags.Public | BindingFlags.Static);
            if (method == null || meshToSquish == null) return null;
            var m = meshToSquish.DuplicateMesh();
            m.Faces.ConvertQuadsToTriangles();
            var n = Vector3d.Zero; var v = m.Vertices.ToPoint3dArray(); var f = m.Faces.ToIntArray(false);
            for (int i = 0; i < f.Length / 4; i++) n += Vector3d.CrossProduct(v[f[4 * i + 1]] - v[f[4 * i]], v[f[4 * i + 2]] - v[f[4 * i]]);
            if (!n.Unitize()) n = Vector3d.ZAxis;
            var centre = v.Length == 0 ? Point3d.Origin : new Point3d(v.Average(p => p.X), v.Average(p => p.Y), v.Average(p => p.Z));
            var args = method.GetParameters().Select(p => p.HasDefaultValue ? p.DefaultValue : null).ToArray();
            args[0] = m; args[1] = new Plane(centre, n);
            var flat = (Mesh)method.Invoke(null, args);
            if (flat == null || flat.Vertices.Count != meshToSquish.Vertices.Count) return flat;
            // The flat positions go back onto the input's own faces, so quads and topology edge indices stay as they were.
            var res = meshToSquish.DuplicateMesh();
            for (int i = 0; i < res.Vertices.Count; i++) res.Vertices.SetVertex(i, flat.Vertices.Point3dAt(i));
            res.RebuildNormals();
            return res;
        }
    }
}
