// Stand-in for the host's Rhino.Geometry.VolumeMassProperties, which Rhino3dm lacks: volume and centroid of a
// closed mesh by the divergence theorem over its triangles (negative volume when the faces point inward).

namespace Rhino.Geometry
{
    public class VolumeMassProperties
    {
        public double Volume { get; private set; }
        public Point3d Centroid { get; private set; }

        public static VolumeMassProperties Compute(Mesh mesh, bool volume, bool firstMoments, bool secondMoments, bool productMoments)
        {
            if (mesh == null) return null;
            var s = MeshSearch.Of(mesh);
            double vol = 0; var c = new Vector3d();
            for (int t = 0; t < s.TF.Length; t++)
            {
                Vector3d a = (Vector3d)s.P(t, 0), b = (Vector3d)s.P(t, 1), d = (Vector3d)s.P(t, 2);
                double v = a * Vector3d.CrossProduct(b, d) / 6;
                vol += v; c += v * (a + b + d) / 4;
            }
            if (vol == 0) return null;
            return new VolumeMassProperties { Volume = vol, Centroid = (Point3d)(c / vol) };
        }
    }
}
