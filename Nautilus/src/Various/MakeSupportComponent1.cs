/*
 * Turns a solid into contour curves with a thickness by handing it, with a plane and cut settings,
 * to MakeSlits.GetContourWithThickness. SolveInstance reads all seven inputs, then tries casts in
 * a fixed order (Mesh, Brep, Surface, Extrusion, SubD), and the first that succeeds decides the
 * call; Surface, Extrusion and SubD are converted with ToBrep first. Each branch sets the raw
 * curve tree, the unioned contour list and the plane it used, then returns; if no cast succeeds
 * only an error message is added.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using ELDEREX;
using Nautilus.Properties;
using Rhino.Geometry;
using static System.Math;

namespace Nautilus.Various
{
    public class MakeSupportComponent1 : GH_Component
    {
        public MakeSupportComponent1()
            : base("Make Contour with thickness", "Contours",
                "This tools helps making contours that have a thickness, so they can be used as support", "Nautilus",
                "Make")
        {
        }

        public override GH_Exposure Exposure
        {
            get
            {
                // Hidden from the toolbar when the absolute licence level is below 1, so a level
                // of -2 still shows it.
                if (Abs(SingletonLicence.Instance.GetLicenceLevel()) < 1)
                    return GH_Exposure.hidden;
                return GH_Exposure.primary;
            }
        }

        /// <summary>
        /// Registration order sets the indices 0 to 6 read in SolveInstance; every input after
        /// Geometry has a default, and none is range-checked here.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "Geom", "Solid as Brep or Mesh", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane", "Pln", "Median Plane ", GH_ParamAccess.item, Plane.WorldZX);
            pManager.AddNumberParameter("Thickness", "Th", "Thickness of the contour", GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("Offser", "Offset", "Optional offset", GH_ParamAccess.item, 0.0);
            pManager.AddBooleanParameter("Intern", "I", "If true internal, else external", GH_ParamAccess.item, true);
            pManager.AddIntegerParameter("N Cuts", "NC",
                "Number of cuts to make in the contour, 3 means (min, middle and max)", GH_ParamAccess.item, 3);
            pManager.AddNumberParameter("Tolerance", "Tol", "Tolerabce used for Clipper tool", GH_ParamAccess.item,
                0.01);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Raw", "Raw", "Raw Curves ont intersected or not unioned", GH_ParamAccess.tree);
            pManager.AddCurveParameter("Contours", "C", "Contours as Curves that are unioned ", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Plane", "MidPln", "Mid Plane of the contour", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_Goo input = null;
            // Without geometry the method returns before any output or message.
            if (!DA.GetData(0, ref input)) return;
            var inputPlane = Plane.WorldZX;
            DA.GetData(1, ref inputPlane);
            var inputThickness = 1.0;
            DA.GetData(2, ref inputThickness);
            var inputOffset = 0.0;
            DA.GetData(3, ref inputOffset);
            var intern = true;
            DA.GetData(4, ref intern);
            var nCuts = 3;
            DA.GetData(5, ref nCuts);
            var tolerance = 0.01;
            DA.GetData(6, ref tolerance);
            // Mesh is tried first and is the only branch passing an extra 0.01 after tolerance;
            // the other branches end with tolerance.
            if (input.CastTo(out Mesh mesh))
            {
                var output = MakeSlits.GetContourWithThickness(mesh, inputPlane, inputThickness, inputOffset,
                    intern, nCuts, tolerance, 0.01);
                // Item1 is a tree of raw curves and Item2 a list of unioned contours, matching the
                // tree and list access of outputs 0 and 1.
                DA.SetDataTree(0, output.Item1);
                DA.SetDataList(1, output.Item2);
                DA.SetData(2, inputPlane);
                return;
            }

            // A Brep reaches this branch only if the Mesh cast failed; in every branch the third
            // output is the input plane, unchanged.
            if (input.CastTo(out Brep brep))
            {
                var output = MakeSlits.GetContourWithThickness(brep, inputPlane, inputThickness, inputOffset,
                    intern, nCuts, tolerance);
                DA.SetDataTree(0, output.Item1);
                DA.SetDataList(1, output.Item2);
                DA.SetData(2, inputPlane);
                return;
            }

            // Surface, Extrusion and SubD all go through ToBrep, so they share the Brep overload
            // of GetContourWithThickness.
            if (input.CastTo(out Surface surface))
            {
                var output = MakeSlits.GetContourWithThickness(surface.ToBrep(), inputPlane, inputThickness,
                    inputOffset, intern, nCuts, tolerance);
                DA.SetDataTree(0, output.Item1);
                DA.SetDataList(1, output.Item2);
                DA.SetData(2, inputPlane);
                return;
            }

            if (input.CastTo(out Extrusion extrusion))
            {
                var output = MakeSlits.GetContourWithThickness(extrusion.ToBrep(), inputPlane, inputThickness,
                    inputOffset, intern, nCuts, tolerance);
                DA.SetDataTree(0, output.Item1);
                DA.SetDataList(1, output.Item2);
                DA.SetData(2, inputPlane);
                return;
            }

            if (input.CastTo(out SubD subD))
            {
                var output = MakeSlits.GetContourWithThickness(subD.ToBrep(), inputPlane, inputThickness,
                    inputOffset, intern, nCuts, tolerance);
                DA.SetDataTree(0, output.Item1);
                DA.SetDataList(1, output.Item2);
                DA.SetData(2, inputPlane);
                return;
            }

            // Reached only when every cast fails; no output is set, so all three outputs stay
            // empty.
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                "Input geometry should be either Brep, Mesh, SubD, Surface or Extrusion");
        }

        protected override Bitmap Icon => Resources.NewComponent;

        public override Guid ComponentGuid => new Guid("4C1D55E7-74CE-4E90-B036-2A74C8D0B47D");
    }
}
