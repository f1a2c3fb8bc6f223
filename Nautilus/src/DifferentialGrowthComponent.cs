/*
 * Runs a differential-growth simulation on a mesh and outputs every stage it produces. Each solve
 * reads the mesh and a field, then reads the step, split, repulsion, scale, factor, inhibit,
 * method, time-limit and iteration inputs into a DifferentialGrowthSettings and local values. Each
 * of these inputs with nothing wired into it is first passed to an InputTools helper. The
 * simulation runs only when the Calculation input is true. Its result list and timing are kept in
 * fields, so later solves with Calculation false output the last result again instead of
 * recomputing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Grasshopper.Kernel;

using Grasshopper.GUI;
using System.Windows.Forms;

using Rhino.Geometry;
using ELDEREX;
using Grasshopper.Kernel.Types;
using System.Diagnostics;

namespace Nautilus
{
    public class DifferentialGrowthComponent : GH_Component
    {
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.senary; }
        }
        public DifferentialGrowthComponent()
          : base("Differential Growth", "DiffGrowth",
              "Copy of procedural mesh generation with Differential Growth addon for Blender https://www.youtube.com/watch?v=Q-nu3SOcvOg, sliders are set with values usable for a mesh having edges length ~equals to 1",
              "Nautilus", "Mesh")
        {
            // Until a calculation runs, the reported time stays 0.
            calcTime = 0;
          
        }

        /// <summary>
        /// Refreshed on every solve from OnPingDocument and handed by ref to the InputTools
        /// helpers, together with Component.
        /// </summary>
        GH_Document GrasshopperDocument;
     
        IGH_Component Component;
        /// <summary>
        /// Written only by DiffGrowthList and never cleared here, so it outlives solves. It stays
        /// null until the first calculation, and while it is null or empty no output is set.
        /// </summary>
        private List<Mesh> outMeshes;
        private double calcTime;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "Muv", "Mesh with UV value", GH_ParamAccess.item);
            pManager.AddFieldParameter("Field", "F", "Vector Field", GH_ParamAccess.item);
            pManager.AddNumberParameter("Step Size", "Step", "How much growth to apply on each step (0.1)[0.001 10]", GH_ParamAccess.item, 0.2);
            pManager.AddNumberParameter("Split Length", "SL", "Edges above this radius will be subdivided (0.5)[0.01 10]", GH_ParamAccess.item, 0.5);
            pManager.AddNumberParameter("Repulsion Radius", "RR", "Repulsion Radius (1)[0 10]", GH_ParamAccess.item, 0.5);
            pManager.AddNumberParameter("ScaleX", "X", "Applies per-component scale along X to each movement; can be used to limit motion to specific axis", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("ScaleY", "Y", "Applies per-component scale along Y to each movement; can be used to limit motion to specific axis", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("ScaleZ", "Z", "Applies per-component scale along Z to each movement; can be used to limit motion to specific axis", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Fac Attr", "fA", "Attraction Factor (0)[0 1000]", GH_ParamAccess.item, 0.5);
            pManager.AddNumberParameter("Fac Rep", "fR", "Repulsion Factor (1)[0 1000]", GH_ParamAccess.item, 0.5);
            pManager.AddNumberParameter("Fac Noise", "fN", "Noise Factor (1)[0 1000]", GH_ParamAccess.item, 0.5);
            pManager.AddNumberParameter("Fac Growth Dir", "fGD", "Growth Direction Factor (0)[-1000 1000]", GH_ParamAccess.item, 0);
            pManager.AddPointParameter("Growth Point", "fGD", "The point towards which to grow ", GH_ParamAccess.item, new Point3d(0, 0, 1e2));
            pManager.AddNumberParameter("Base Factor", "Bf", "Inhibit non-boundary growth (1)[0 10]", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Shell Factor", "Sf", "Inhibit growth based on vertex sharpness (0)[0 10]", GH_ParamAccess.item, 0.5);
            pManager.AddBooleanParameter("Method", "M", "Method 1 or 2", GH_ParamAccess.item, true);
            pManager.AddNumberParameter("Time Limit", "L", "Limit of time for calculations (s) (30) [0 [", GH_ParamAccess.item, 30);
            pManager.AddIntegerParameter("Recursion", "N", "Number of itterations", GH_ParamAccess.item, 10);
            pManager.AddBooleanParameter("Calculation", "Calc", "If true make calculation", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Meshes", "Ms", "Meshes with weights on UV coordinate (hidden)", GH_ParamAccess.list);
            pManager.HideParameter(0);
            pManager.AddNumberParameter("Calc Time", "Cs", "Calculation time in second", GH_ParamAccess.item);
            pManager.AddMeshParameter("Mesh", "M", "Mesh with weights on UV coordinates", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
           
            Mesh startMesh = null;
            if (!DA.GetData(0, ref startMesh)) return;

            // Both the mesh and the field are required. If either is missing, the solve ends
            // before any helper runs or any output is set.
            Grasshopper.Kernel.Types.GH_Field gH_Field = new Grasshopper.Kernel.Types.GH_Field();
            if (!DA.GetData(1, ref gH_Field)) return;

            Component = this;
            GrasshopperDocument = OnPingDocument();

          
            var steer_settings = new DifferentialGrowthSettings();

            // Each numbered block follows the same order: if the input has no source, the
            // InputTools helper runs for that index, then the value is read straight into the
            // settings field. When GetData fails, the field keeps its DifferentialGrowthSettings
            // default.
            int index = 2;
            if (this.Params.Input[index].SourceCount == 0)
                InputTools.Slider(ref Component, ref GrasshopperDocument, index, 11, 0.001, 10, 3, 0.1);
            DA.GetData(index, ref steer_settings.dt);

            index = 3;
            if (this.Params.Input[index].SourceCount == 0)
                InputTools.Slider(ref Component, ref GrasshopperDocument, index, 11, 0.01, 10, 2, 0.5);
            DA.GetData(index, ref steer_settings.split_radius);

            index = 4;
            if (this.Params.Input[index].SourceCount == 0)
                InputTools.Slider(ref Component, ref GrasshopperDocument, index, 11, 0, 10, 1, 1);
            DA.GetData(index, ref steer_settings.repulsion_radius);

            // The three per-axis inputs are gathered into the single scale vector on the settings.
            // A value of 0 on one axis passes a zero component for that axis, so for example
            // (1,1,0) passes no Z component.
            double scaleX = 0;
            double scaleY = 0;
            double scaleZ = 0;

            index = 5;
            if (this.Params.Input[index].SourceCount == 0)
                InputTools.Slider(ref Component, ref GrasshopperDocument, index, 11, 0.0, 1, 3, 1.0);
            DA.GetData(index, ref scaleX);

            index = 6;
            if (this.Params.Input[index].SourceCount == 0)
                InputTools.Slider(ref Component, ref GrasshopperDocument, index, 11, 0.0, 1, 3, 1.0);
             DA.GetData(index, ref scaleY);

            index = 7;
            if (this.Params.Input[index].SourceCount == 0)
                InputTools.Slider(ref Component, ref GrasshopperDocument, index, 11, 0.0, 1, 3, 1.0);
            DA.GetData(index, ref scaleZ);

            steer_settings.scale = new Vector3d(scaleX, scaleY, scaleZ);

            index = 8;
            if (this.Params.Input[index].SourceCount == 0)
                InputTools.Slider(ref Component, ref GrasshopperDocument, index, 11, 0.0, 1, 3, 0.0);
            DA.GetData(index, ref steer_settings.fac_attr);

            index = 9;
            if (this.Params.Input[index].SourceCount == 0)
                InputTools.Slider(ref Component, ref GrasshopperDocument, index, 11, 0.0, 1, 3, 1.0);
            DA.GetData(index, ref steer_settings.fac_rep);

            index = 10;
            if (this.Params.Input[index].SourceCount == 0)
                InputTools.Slider(ref Component, ref GrasshopperDocument, index, 11, 0.0, 1.0, 3, 1.0);
            DA.GetData(index, ref steer_settings.fac_noise);

            index = 11;
            if (this.Params.Input[index].SourceCount == 0)
                InputTools.Slider(ref Component, ref GrasshopperDocument, index, 11, -2.0, 2.0, 3, 0.0);
            DA.GetData(index, ref steer_settings.fac_growth_dir);

            // The growth point is read directly, with no InputTools helper. Its input default is
            // (0,0,100).
            DA.GetData(12, ref steer_settings.growth_dir_obj);

            index = 13;
            if (this.Params.Input[index].SourceCount == 0)
                InputTools.Slider(ref Component, ref GrasshopperDocument, index, 11, 0.0, 10, 1, 0.0);
            DA.GetData(index, ref steer_settings.inhibit_base);

            index = 14;
            if (this.Params.Input[index].SourceCount == 0)
                InputTools.Slider(ref Component, ref GrasshopperDocument, index, 11, 0.0, 10, 1, 0.0);
            DA.GetData(index, ref steer_settings.inhibit_shell);
            // The local defaults of method, time_limit and recursion only remain if GetData fails.
            // Otherwise the input defaults (true, 30 and 10) or the wired values replace them.
            bool method = true;

            index = 15;
            if (this.Params.Input[index].SourceCount == 0)
                InputTools.ToggleButton(ref Component, ref GrasshopperDocument, index, 11, method);
            DA.GetData(index, ref method);

            double time_limit = 10;
            index = 16;
            if (this.Params.Input[index].SourceCount == 0)
                InputTools.Slider(ref Component, ref GrasshopperDocument, index, 11, 0, 120.0, 0, 10);
            DA.GetData(index, ref time_limit);

            int recursion = 10;
            index = 17;
            if (this.Params.Input[index].SourceCount == 0)
                InputTools.Slider(ref Component, ref GrasshopperDocument, index, 11, 0, 100, 0, 10);
            DA.GetData(index, ref recursion);

            bool calc = false;
            index = 18;
            if (this.Params.Input[index].SourceCount == 0)
                InputTools.Button(ref Component, ref GrasshopperDocument, index, 11);

            DA.GetData(18, ref calc);
            // The whole run is gated on this flag, so changing any setting without setting
            // Calculation to true leaves the old outMeshes in place.
            if (calc)
            {
                Stopwatch stopWatch = Stopwatch.StartNew();
                DifferentialGrowth.DiffGrowthList(startMesh, steer_settings, recursion, method, time_limit, gH_Field, out outMeshes);
                stopWatch.Stop();
                // Converts milliseconds to seconds as a double. For example, 2345 ms becomes
                // 2.345.
                calcTime = stopWatch.ElapsedMilliseconds / 1000.0;
            }

            // Output 0 gets every stage, output 1 the last measured time, and output 2 only the
            // final mesh in the list.
            if (outMeshes != null && outMeshes.Count > 0)
            {
                DA.SetDataList(0, outMeshes);
                DA.SetData(1, calcTime);
                DA.SetData(2, outMeshes[outMeshes.Count - 1]);
            }
       
        }
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // Provides an Icon for every component that will be visible in the User Interface.
                // Icons need to be 24x24 pixels.
                return Properties.Resources.DifferentialGrowth;
            }
        }

        public override Guid ComponentGuid
        {
            // Grasshopper matches saved definitions to this component by this GUID, so changing it
            // breaks existing files that use the component.
            get { return new Guid("D19ED2B3-CA00-4EA6-BAEF-A517F30A8223"); }
        }

    }
}
