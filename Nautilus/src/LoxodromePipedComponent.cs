/*
 * Grasshopper component that outputs a loxodrome on a sphere together with a list of circles meant
 * as loft sections along it. It checks radius, turn count and bearing the same way as the plain
 * Loxodrome component and reads two extra values, a pipe radius and a scale coefficient. It then
 * calls the seven-argument CurveTools.Loxodrome overload, which returns a pair: the curve first,
 * the circles second.
 */
using System;

using Rhino;
using Rhino.Geometry;
using Grasshopper.Kernel;
using ELDEREX;

namespace Nautilus
{
    public class LoxodromePipedComponent : GH_Component
    {
        public LoxodromePipedComponent()
          : base("Loxodrome Piped", "Loxodrome", "Create a Loxodrome or Rhumb line on a sphere, based http://en.wikipedia.org/wiki/Rhumb_line,  circles are added in order to help if you want to loft the curve, see https://www.grasshopper3d.com/forum/topics/loxodrome-with-variable-radius", "Nautilus", "Spiral")
        { }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPlaneParameter("Plane", "P", "Plane will contain the equator of the sphere", GH_ParamAccess.item, Plane.WorldXY);
            pManager.AddNumberParameter("Radius", "R", "Radius of the sphere", GH_ParamAccess.item, 20);
            pManager.AddNumberParameter("Number of turns", "N", "Number of turns, strictly positive", GH_ParamAccess.item, 10);
            // The default bearing of 1.448 rad is about 83°.
            pManager.AddAngleParameter("Bearing angle", "B", "Bearing angle ]0 PI] ]0° 180°]", GH_ParamAccess.item, 1.448);
            pManager.AddNumberParameter("Number of points", "Npt", "Number of points per turn", GH_ParamAccess.item, 24);
            // The defaults are written as products: 37 × 0.1 = 3.7 for the pipe radius and 3.5 ×
            // 0.01 = 0.035 for the scale. The locals in SolveInstance repeat the same values.
            pManager.AddNumberParameter("PipeRadius", "Rp", "Pipe radius", GH_ParamAccess.item, 37 * 0.1);
            pManager.AddNumberParameter("Scale", "S", "Scale coeeficient", GH_ParamAccess.item, 3.5 * 0.01);
        }

        // Register your output params
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Loxodrome", "L", "Loxodrome", GH_ParamAccess.item);
            pManager.AddCircleParameter("Circles", "C", "Circles", GH_ParamAccess.list);
        }

        // Here is the actual code for the component
        protected override void SolveInstance(IGH_DataAccess DA)
        {


            Plane plane = Plane.WorldXY;
            DA.GetData(0, ref plane);

            double radius = 20;
            DA.GetData(1, ref radius);
            // A radius or turn count of zero or less adds a warning and returns, leaving both
            // outputs empty.
            if (radius <= 0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "ExternalRadius must be > 0 "); return; }

            double number_of_turns = 10;
            DA.GetData(2, ref number_of_turns);
            if (number_of_turns <= 0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Number of turns must be > 0 "); return; }

            double heading = 1.448;
            DA.GetData(3, ref heading);
            // Degrees are converted first, so the bounds below are in radians and accepted
            // bearings lie in [0, π); for example, 90° becomes about 1.571.
            if ((Params.Input[3] as Grasshopper.Kernel.Parameters.Param_Number).UseDegrees) { heading = RhinoMath.ToRadians(heading); }
            if (heading < 0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Heading > 0 "); return; }
            if (heading >= Math.PI) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Heading must be < Pi (180°) "); return; }

            double point_count_per_turn = 24;
            // Points per turn is a double here and is passed on unchecked.
            DA.GetData(4, ref point_count_per_turn);

            double pipe_radius = 37 * 0.1;
            // Pipe radius and scale coefficient are passed on as read, with no range check.
            DA.GetData(5, ref pipe_radius);

            double scaling_coefficient = 3.5 * 0.01;
            DA.GetData(6, ref scaling_coefficient);

            // res is a tuple: Item1 goes to the curve output and Item2 to the circle list,
            // matching the order in RegisterOutputParams.
            var res = CurveTools.Loxodrome(plane, heading, number_of_turns, radius, point_count_per_turn, pipe_radius, scaling_coefficient);
            DA.SetData(0, res.Item1);
            DA.SetDataList(1, res.Item2);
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
            get { return new Guid("036331AC-6F1F-43D1-B073-A3DE0DAF6197"); }
        }
    }
}
