/*
 * Grasshopper component that sweeps a helix or spiral along a rail curve. SolveInstance reads the
 * inputs, builds a start point one unit sideways from the rail's start and then picks a builder:
 * RhinoCommon's NurbsCurve.CreateSpiral when pitch or turn count is nonzero, or ELDEREX
 * CurveTools.CurveAlongFrenetPlane when both are zero.
 */
using System;

using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;

namespace Nautilus {
    public class HelixComponent : GH_Component {
        public HelixComponent() : base("Helix//Spiral on Curve", "Helix", 
            "Rhinocommon Method : Create a C2 non-rational uniform cubic NURBS approximation of a swept helix or spiral", 
            "Nautilus", "Spiral") { }

        public override GH_Exposure Exposure { get => GH_Exposure.secondary; }

        protected override void RegisterInputParams(GH_InputParamManager pManager) {
            pManager.AddCurveParameter("Curve", "C", "The rail curve", GH_ParamAccess.item);
            pManager.AddAngleParameter("Angle of Start", "A", "Angle of start", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Pitch", "P", "The pitch. Positive values produce counter-clockwise orientation, negative values produce clockwise orientation.", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("TurnCount", "TC", "The turn count. If != 0, then the resulting helix will have this many turns. If = 0, then if pitch != 0 and the approximate distance between turns will be set to pitch. Positive values produce counter-clockwise orientation, negative values produce clockwise orientation. If pitch=0 and turnCount=0 curve will follow the perpandicular Frame", GH_ParamAccess.item, 10);
            pManager.AddNumberParameter("R1", "R1", "The starting radius. At least one radii must be nonzero. Negative values are allowed.", GH_ParamAccess.item, 0.5);
            pManager.AddNumberParameter("R2", "R2", "The ending radius. At least one radii must be nonzero. Negative values are allowed", GH_ParamAccess.item, 4.0);
            pManager.AddIntegerParameter("N", "N", "Number of points to interpolate per turn. Must be greater than 4. When in doubt, use 12", GH_ParamAccess.item, 12);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) {
            pManager.AddCurveParameter("Helix", "C", "Helix", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA) {
            Curve rail = null;
            // The rail has no default, so nothing is output until a curve is connected.
            if (!DA.GetData(0, ref rail)) { return; }

            double angleStart = Math.PI / 20;
            DA.GetData(1, ref angleStart);
            // When the angle input is set to degrees, its value arrives in degrees; for example,
            // 90 becomes π/2 ≈ 1.571 rad here, because later steps expect radians.
            if ((Params.Input[1] as Grasshopper.Kernel.Parameters.Param_Number).UseDegrees) { angleStart = RhinoMath.ToRadians(angleStart); }

            double pitch = 0.0;
            DA.GetData(2, ref pitch);

            double turnCount = 10.0;
            DA.GetData(3, ref turnCount);

            double r1 = 1.0;
            DA.GetData(4, ref r1);

            double r2 = 2.0;
            DA.GetData(5, ref r2);

            int pointCountPerTurn = 10;
            DA.GetData(6, ref pointCountPerTurn);

            double t0 = 0;
            // t0 and t1 are the rail parameters at 0 and 100 percent of its length, i.e. its start
            // and end, and they form the sweep domain for CreateSpiral.
            rail.NormalizedLengthParameter(0.0, out t0);

            double t1 = 0;
            rail.NormalizedLengthParameter(1.0, out t1);

            Point3d p0 = rail.PointAtStart;
            Vector3d tan0 = rail.TangentAtStart;
            // The sideways direction is tangent × Z; if the tangent is parallel to Z, that product
            // has zero length, so the Y axis is used instead to still get a perpendicular vector.
            Vector3d perp0 = Vector3d.CrossProduct(tan0, Vector3d.ZAxis);
            if (perp0.Length <= double.Epsilon) perp0 = Vector3d.CrossProduct(tan0, Vector3d.YAxis);
            perp0.Unitize();
            // Unitizing first puts p0 + perp0 exactly one unit from the rail start. Rotating about
            // the tangent by the start angle turns that point around the rail, which sets where
            // the spiral begins.
            perp0.Rotate(angleStart, tan0);

            // Comparing against double.Epsilon sends only an exactly zero pitch and turn count to
            // the Frenet branch; any other value goes to CreateSpiral.
            if (Math.Abs(pitch) > double.Epsilon || Math.Abs(turnCount) > double.Epsilon) {
                DA.SetData(0, NurbsCurve.CreateSpiral(rail, t0, t1, p0 + perp0, pitch, turnCount, r1, r2, pointCountPerTurn));
            } else {
                // This branch passes the start angle, both radii and a fixed 0.01, and does not
                // use the point count.
                DA.SetData(0, ELDEREX.CurveTools.CurveAlongFrenetPlane(rail, angleStart, r1, r2, 0.01));
            }
        }

        protected override System.Drawing.Bitmap Icon { get => Properties.Resources.HelixComponent; }

        public override Guid ComponentGuid => new Guid("62EDBFD2-093B-49EB-B8EC-0F0CF55C7F97");
    }
}
