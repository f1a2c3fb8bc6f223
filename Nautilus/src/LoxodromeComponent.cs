/*
 * Grasshopper component that outputs a loxodrome on a sphere whose equator lies in the given
 * plane. SolveInstance reads plane, radius, turn count, bearing angle and points per turn. It
 * stops with a warning on a radius or turn count of zero or less, or on a bearing outside [0, π).
 * Otherwise it hands the values to ELDEREX CurveTools.Loxodrome, whose curve is the single output.
 */
using System;

using Rhino;
using Rhino.Geometry;
using Grasshopper.Kernel;
using ELDEREX;

namespace Nautilus
{
    public class LoxodromeComponent : GH_Component
    {
        public LoxodromeComponent()
          : base("Loxodrome", "Loxodrome", "Create a Loxodrome or Rhumb line on a sphere, based http://en.wikipedia.org/wiki/Rhumb_line old Grasshopper file https://www.grasshopper3d.com/forum/topics/loxodrome-with-variable-radius", "Nautilus", "Spiral")
        { }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPlaneParameter("Plane", "P", "Plane will contain the equator of the sphere", GH_ParamAccess.item, Plane.WorldXY);
            pManager.AddNumberParameter("Radius", "R", "Radius of the sphere", GH_ParamAccess.item, 10);
            pManager.AddNumberParameter("Number of turns", "N", "Number of turns, strictly positive", GH_ParamAccess.item, 3);
            pManager.AddAngleParameter("Bearing angle", "B", "Bearing angle ]0 PI] ]0° 180°]", GH_ParamAccess.item, Math.PI / 2);
            pManager.AddNumberParameter("Number of points", "Npt", "Number of points per turn", GH_ParamAccess.item, 24);
        }

        // Register your output params
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Loxodrome", "L", "Loxodrome", GH_ParamAccess.item);
        }

        // Here is the actual code for the component
        protected override void SolveInstance(IGH_DataAccess DA)
        {


            Plane plane = Plane.WorldXY;
            DA.GetData(0, ref plane);

            double radius = 10;
            DA.GetData(1, ref radius);
            // Each failed check adds a warning and returns before any output is set, so the
            // Loxodrome output stays empty.
            if (radius <= 0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "ExternalRadius must be > 0 "); return; }

            double number_of_turns = 3;
            DA.GetData(2, ref number_of_turns);
            if (number_of_turns <= 0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Number of turns must be > 0 "); return; }

            double heading = Math.PI / 8.0;
            DA.GetData(3, ref heading);
            // The value is converted to radians when the input is set to degrees, so the checks
            // below always compare radians; for example, 180° becomes π and is rejected.
            if ((Params.Input[3] as Grasshopper.Kernel.Parameters.Param_Number).UseDegrees) { heading = RhinoMath.ToRadians(heading); }
            // The accepted range runs from 0 inclusive to π exclusive: a negative bearing is
            // rejected here, and π or more on the next line.
            if (heading < 0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Heading > 0 "); return; }
            if (heading >= Math.PI) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Heading must be < Pi (180°) "); return; }

            double point_count_per_turn = 24;
            // Points per turn is read as a number, not an integer, and is passed on unchecked.
            DA.GetData(4, ref point_count_per_turn);

            // The argument order differs from the input order: heading comes before turn count and
            // radius.
            DA.SetData(0, CurveTools.Loxodrome(plane, heading, number_of_turns, radius, point_count_per_turn));
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.LoxodromeComponent;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("1E73B3B6-1BB4-49A2-B9BA-2DE8C79E3B8E"); }
        }
    }
}
