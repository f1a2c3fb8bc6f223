/*
 * Grasshopper component that builds a spiral of straight segments in a plane. SolveInstance reads
 * the plane, first radius, first segment length, growth factor, step angle and segment count, and
 * converts the angle to radians when needed. It then outputs the single curve returned by ELDEREX
 * CurveTools.SpiralPolyline.
 */
using System;

using Rhino;
using Rhino.Geometry;
using Grasshopper.Kernel;
using ELDEREX;

namespace Nautilus
{
    public class PolylineSpiralComponent : GH_Component
    {
        public PolylineSpiralComponent()
          : base("Polyline Spiral", "PolylineSpiral", "Generate a spiral with lines", "Nautilus", "Spiral")
        { }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPlaneParameter("Plane", "P", "Plane used for the axis, the direction and departure point (hidden)", GH_ParamAccess.item, Plane.WorldXY);
            // Hiding only turns off the plane's viewport preview; the input still feeds the
            // spiral.
            pManager.HideParameter(0);
            pManager.AddNumberParameter("First Radius", "R", "First radius (position on X on the plane", GH_ParamAccess.item, 10);
            pManager.AddNumberParameter("Length", "L", "Length of first segment", GH_ParamAccess.item, 10);
            // The ranges named in the factor and count descriptions are not enforced in
            // SolveInstance; the values go to SpiralPolyline as entered.
            pManager.AddNumberParameter("Factor", "F", "Factor of Growth of segment ]0, inf[", GH_ParamAccess.item, 0.8);
            pManager.AddAngleParameter("Angle", "A", "Angle relative to Y", GH_ParamAccess.item, Math.PI / 2.0);
            pManager.AddIntegerParameter("Number of segments", "N", "Number of segments [1, inf[", GH_ParamAccess.item, 10);
        }

        // Register your output params
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Spiral", "S", "Spiral", GH_ParamAccess.item);
        }

        // Here is the actual code for the component
        protected override void SolveInstance(IGH_DataAccess DA)
        {


            Plane inputPlane = Plane.WorldXY;
            DA.GetData(0, ref inputPlane);

            double inputFirstRadius = 10;
            DA.GetData(1, ref inputFirstRadius);

            double inputFirstStepLength = 10;
            DA.GetData(2, ref inputFirstStepLength);

            double inputStepFactor = 0.8;
            DA.GetData(3, ref inputStepFactor);

            // The local 90.0 is used only if the input yields no data; normally the registered
            // default of π/2 fills it.
            double inputStepAngle = 90.0;
            DA.GetData(4, ref inputStepAngle);
            // With degrees enabled, 90 becomes π/2 ≈ 1.571 rad before the call.
            if ((Params.Input[4] as Grasshopper.Kernel.Parameters.Param_Number).UseDegrees) { inputStepAngle = RhinoMath.ToRadians(inputStepAngle); }

            int inputStepCount = 10;
            DA.GetData(5, ref inputStepCount);

            // The argument order differs from the input order: the angle comes before the first
            // length and the factor.
            DA.SetData(0, CurveTools.SpiralPolyline(inputPlane, inputFirstRadius, inputStepAngle, inputFirstStepLength, inputStepFactor, inputStepCount));
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.PolylineSpiralComponent;
            }

        }

        public override Guid ComponentGuid
        {
            get { return new Guid("89B44AE7-1938-42EB-AD69-D156A399B165"); }
        }
    }
}
