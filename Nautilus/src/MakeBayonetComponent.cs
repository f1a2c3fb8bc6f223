/*
 * Grasshopper component that builds bayonet joint cutout curves on a base plane. SolveInstance
 * gathers plane, base radius, turn angle, outer and slot radii, slot count and tolerance, and
 * constructs an ELDEREX MakeBayonet from them. If that object reports IsValid, it outputs its
 * Curves list; otherwise it warns and outputs nothing.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using ELDEREX.Make;

namespace Nautilus
{
    public class MakeBayonetComponent : GH_Component
    {
        public MakeBayonetComponent()
          : base("Make Bayonet", "Bayonet",
              "Generates planar bayonet joint cutout curves distributed around a plane.",
              "Nautilus", "Make")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddPlaneParameter("Base Plane", "P", "Base plane for bayonet placement", GH_ParamAccess.item, Plane.WorldXY);
            pManager.AddNumberParameter("Radius (mm)", "R", "Base radius of the bayonet path in mm", GH_ParamAccess.item, 50.0);
            // This is a plain number parameter, not an angle parameter, so the value is always
            // taken as degrees and SolveInstance does no radian conversion.
            pManager.AddNumberParameter("Turn Angle (deg)", "A", "Angle of the slot turn in degrees", GH_ParamAccess.item, 30.0);
            pManager.AddNumberParameter("Max Radius (mm)", "RMax", "Outer pin/hole radius in mm", GH_ParamAccess.item, 5.0);
            pManager.AddNumberParameter("Min Radius (mm)", "RMin", "Slot width radius offset in mm", GH_ParamAccess.item, 2.5);
            pManager.AddIntegerParameter("Number of Holes", "N", "Number of bayonet slots to distribute", GH_ParamAccess.item, 3);
            pManager.AddNumberParameter("Tolerance", "Tol", "Geometric boolean tolerance", GH_ParamAccess.item, 0.01);

            // Only the tolerance is optional; inputs 0 to 5 must have data, or SolveInstance
            // returns early.
            pManager[6].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Bayonet Curves", "C", "Generated bayonet slot curves", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Plane plane = Plane.WorldXY;
            double radius = 50.0;
            double angle = 30.0;
            double rMax = 5.0;
            double rMin = 2.5;
            int n = 3;
            double tol = 0.01;

            // If any of the six required inputs fails to read, the solve ends with no output and
            // no message.
            if (!DA.GetData(0, ref plane)) return;
            if (!DA.GetData(1, ref radius)) return;
            if (!DA.GetData(2, ref angle)) return;
            if (!DA.GetData(3, ref rMax)) return;
            if (!DA.GetData(4, ref rMin)) return;
            if (!DA.GetData(5, ref n)) return;
            // The return value is ignored, so an empty tolerance input keeps the local 0.01.
            DA.GetData(6, ref tol);

            var bayonet = new MakeBayonet(plane, radius, angle, rMax, rMin, n, tol);
            // Validity is decided inside MakeBayonet; this component only checks the flag before
            // reading Curves.
            if (!bayonet.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Failed to compute bayonet slot geometry.");
                return;
            }

            DA.SetDataList(0, bayonet.Curves);
        }

        protected override Bitmap Icon => Properties.Resources.NewComponent;

        public override Guid ComponentGuid => new Guid("7F3C89B2-A14E-40E1-98F1-3C28D5D0911A");
    }
}
