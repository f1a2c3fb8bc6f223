// Stand-in for the host's sweeps (Rhino.Geometry.SweepOneRail, SweepTwoRail). Plain: the shape is carried
// along the rail(s) and the sections are sampled into one surface (exact for the straight rails the code passes).
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.Geometry
{
    public class SweepOneRail
    {
        public double AngleToleranceRadians { get; set; } = 0.01;
        public bool ClosedSweep { get; set; }
        public double SweepTolerance { get; set; } = 0.001;

        public Brep[] PerformSweep(Curve rail, Curve crossSection)
        {
            return SweepTools.Built(rail == null || crossSection == null ? null : SweepTools.AlongRail(rail, crossSection));
        }
    }

    public class SweepTwoRail
    {
        public double AngleToleranceRadians { get; set; } = 0.01;
        public bool ClosedSweep { get; set; }
        public double SweepTolerance { get; set; } = 0.001;

        public Brep[] PerformSweep(Curve rail1, Curve rail2, Curve crossSection) { return PerformSweep(rail1, rail2, new[] { crossSection }); }

        // Only the first cross section is used.
        public Brep[] PerformSweep(Curve rail1, Curve rail2, IEnumerable<Curve> crossSections)
        {
            var shape = crossSections?.FirstOrDefault(c => c != null);
            return SweepTools.Built(rail1 == null || rail2 == null || shape == null ? null : SweepTools.TwoRails(rail1, rail2, shape));
        }
    }
}

internal static class SweepTools
{
    // Rhino3dm makes a Brep's face, edge, loop and trim wrappers (and each face's and loop's) on their first read,
    // and not safely from several threads at once; roofs read swept Breps from parallel loops, so they are made here.
    public static Brep[] Built(Brep b)
    {
        if (b == null) return new Brep[0];
        foreach (BrepFace f in b.Faces) foreach (BrepLoop l in f.Loops) foreach (BrepTrim t in l.Trims) { }
        _ = (b.Edges.Count > 0 ? b.Edges[0] : null, b.Loops.Count > 0 ? b.Loops[0] : null, b.Trims.Count > 0 ? b.Trims[0] : null);
        return new[] { b };
    }

    // Sections: the shape moved with the rail point and turned with the rail tangent.
    public static Brep AlongRail(Curve rail, Curve shape)
    {
        var sp = SurfaceTools.Sample(shape, 32);
        int n = rail.IsLinear() ? 1 : 32;
        var pts = new Point3d[sp.Count, n + 1];
        Point3d r0 = rail.PointAtStart;
        Vector3d t0 = rail.TangentAtStart;
        for (int j = 0; j <= n; j++)
        {
            double t = rail.Domain.ParameterAt((double)j / n);
            Point3d r = rail.PointAt(t);
            var xf = Transform.Rotation(t0, rail.TangentAt(t), r) * Transform.Translation(r - r0);
            for (int i = 0; i < sp.Count; i++) { var p = sp[i]; p.Transform(xf); pts[i, j] = p; }
        }
        return SurfaceTools.FromGrid(pts)?.ToBrep();
    }

    // Sections: the shape moved, turned and scaled so that its ends follow the two rails.
    public static Brep TwoRails(Curve rail1, Curve rail2, Curve shape)
    {
        rail1 = rail1.DuplicateCurve(); rail2 = rail2.DuplicateCurve(); shape = shape.DuplicateCurve();
        if (shape.PointAtEnd.DistanceTo(rail1.PointAtStart) < shape.PointAtStart.DistanceTo(rail1.PointAtStart)) shape.Reverse();
        if (rail1.PointAtEnd.DistanceTo(shape.PointAtStart) < rail1.PointAtStart.DistanceTo(shape.PointAtStart)) rail1.Reverse();
        if (rail2.PointAtEnd.DistanceTo(shape.PointAtEnd) < rail2.PointAtStart.DistanceTo(shape.PointAtEnd)) rail2.Reverse();
        var sp = SurfaceTools.Sample(shape, 32);
        Point3d a0 = shape.PointAtStart, b0 = shape.PointAtEnd;
        double len0 = a0.DistanceTo(b0);
        int n = rail1.IsLinear() && rail2.IsLinear() && shape.IsLinear() ? 1 : 32;
        var pts = new Point3d[sp.Count, n + 1];
        for (int j = 0; j <= n; j++)
        {
            Point3d a = SurfaceTools.At(rail1, (double)j / n), b = SurfaceTools.At(rail2, (double)j / n);
            var xf = Transform.Translation(a - a0);
            if (len0 > 1e-12)
                xf = Transform.Scale(a, a.DistanceTo(b) / len0) * Transform.Rotation(b0 - a0, b - a, a) * xf;
            for (int i = 0; i < sp.Count; i++) { var p = sp[i]; p.Transform(xf); pts[i, j] = p; }
        }
        return SurfaceTools.FromGrid(pts)?.ToBrep();
    }
}
