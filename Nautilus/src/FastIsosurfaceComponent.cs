/*
 * Builds an isosurface mesh from a flat list of scalar samples laid out on a grid inside a box.
 * SolveInstance reads the box, the values and the grid counts, wires a value list or slider onto
 * an unconnected Type, Style or Capping input, and checks that the list is long enough. It then
 * maps the capping integer to a BoxSideCapMode and hands everything to one of three
 * IsosurfaceCalculator methods chosen by the type index. When a required input is missing or a
 * check fails, the method returns early and nothing is output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Grasshopper.Kernel;
using Rhino.Geometry;

using Grasshopper.GUI;
using System.Windows.Forms;

using ELDEREX;

namespace Nautilus
{
    public class FastIsosurfaceComponent : GH_Component
    {
        /// <summary>
        /// Both fields are assigned at the start of each solve and only passed by ref to the
        /// InputTools helpers, so they carry nothing between solves that the code reads.
        /// </summary>
        GH_Document GrasshopperDocument;
        IGH_Component Component;
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.quinary; }
        }

        public FastIsosurfaceComponent()
          : base("Fast Isosurface", "IsoMesh", "Computes a high-performance isosurface mesh from a 3D scalar grid.", "Nautilus", "Mesh")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBoxParameter("Box", "B", "Bounding Box defining the scalar grid space", GH_ParamAccess.item);
            pManager.AddNumberParameter("Values", "V", "Scalar values flattened across grid points", GH_ParamAccess.list);
            pManager.AddIntegerParameter("NX", "X", "Resolution in X direction", GH_ParamAccess.item, 10);
            pManager.AddIntegerParameter("NY", "Y", "Resolution in Y direction", GH_ParamAccess.item, 10);
            pManager.AddIntegerParameter("NZ", "Z", "Resolution in Z direction", GH_ParamAccess.item, 10);
            pManager.AddNumberParameter("Iso", "I", "Isosurface value threshold", GH_ParamAccess.item, 0.0);
            pManager.AddBooleanParameter("Merge", "M", "Merge identical vertices and recompute normals", GH_ParamAccess.item, false);
            pManager.AddIntegerParameter("Type", "T", "Algorithm type: 0 = Marching Cubes, 1 = Tetrahedra, 2 = Surface Nets", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Style", "S", "Style factor for Surface Nets [0.0 = Smooth, 1.0 = Voxel Blocky]", GH_ParamAccess.item, 0.0);
            pManager.AddIntegerParameter("Capping", "C", "0 : No Capping, 1 : Capping Inside, 2 : Capping Outside", GH_ParamAccess.item, 0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Resulting Isosurface Mesh", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // These fields must be set before the value-list and slider helpers take them by ref.
            Component = this;
            GrasshopperDocument = OnPingDocument();
            int index;
            // 1. Retrieve Inputs
            Box bounds = Box.Unset;
            // Box.Unset survives only when the read fails, and then the method returns before the
            // box is used.
            if (!DA.GetData(0, ref bounds)) return;

            List<double> values = new List<double>();
            if (!DA.GetDataList(1, values)) return;

            int nX = 0, nY = 0, nZ = 0;
            double isoValue = 0.0;
            bool merge = false;

            // Grid resolution must be at least 2
            if (!DA.GetData(2, ref nX) || nX < 2) return;
            if (!DA.GetData(3, ref nY) || nY < 2) return;
            if (!DA.GetData(4, ref nZ) || nZ < 2) return;
            if (!DA.GetData(5, ref isoValue)) return;
            if (!DA.GetData(6, ref merge)) return;
            // The Type read below is not checked, so if it yields nothing the index stays 0 and
            // Marching Cubes is used.
            int methodIndex = 0;
            index = 7;
            // An unconnected Type input gets a value list whose item order maps to the 0, 1, 2
            // algorithm cases below.
            if (Component.Params.Input[index].SourceCount == 0)
                InputTools.List(ref Component, ref GrasshopperDocument, index, 11, new List<string> { "Marching Cubes", "Tetrahedra", "Surface Nets" });
           
            DA.GetData(index, ref methodIndex);

           
            index = 8;
            // The style value reaches only the Surface Nets case, but this slider is still wired
            // whenever the input is unconnected, whichever type is chosen.
            if (Component.Params.Input[index].SourceCount == 0)
                InputTools.SliderZeroToOne(ref Component, ref GrasshopperDocument, index, 11, 0.2 );

            // If no value is read, the factor stays 0.0, which the input description calls the
            // smooth end.
            double styleFactor = 0.0;
            DA.GetData(index, ref styleFactor);

            // Values are read as an nX*nY*nZ grid, for example 10*10*10 = 1000. A longer list is
            // accepted and its surplus ignored, while a shorter one stops with a warning.
            if (values.Count < nX * nY * nZ)
            {
                // The message shows both counts, for example 900 values against a 10*10*10 grid of
                // 1000.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Values list length ({values.Count}) does not match grid count ({nX * nY * nZ}).");
                return;
            }

            // Any integer other than 1 or 2, such as 5 or -1, leaves cap_mode at None, so an
            // out-of-range capping value behaves as no capping, with no message.
            int capping_mode = 0;
            index = 9;
            if (Component.Params.Input[index].SourceCount == 0)
                InputTools.List(ref Component, ref GrasshopperDocument, index, 11, new List<string> { "No Capping", "Capping Lower / Inside", "Capping Higher / Outside" });

            DA.GetData(index, ref capping_mode);
            BoxSideCapMode cap_mode = BoxSideCapMode.None;
            if (capping_mode == 1)
                cap_mode = BoxSideCapMode.CapLowerValues;
            else if (capping_mode == 2)
                cap_mode = BoxSideCapMode.CapHigherValues;

            // 3. Select Algorithm and Compute
            Mesh resultMesh = null;
            // The value list yields 0, 1 or 2. A wired integer such as 3 falls to the default
            // case, which reports an error and outputs nothing.
            switch (methodIndex)
            {
                case 0:
                    resultMesh = IsosurfaceCalculator.ComputeIsoSurfaceMarchingCubes(values, bounds, nX, nY, nZ, isoValue, merge, cap_mode);
                    break;

                case 1:
                    resultMesh = IsosurfaceCalculator.ComputeIsoSurfaceTetrahedral(values, bounds, nX, nY, nZ, isoValue, merge, cap_mode);
                    break;

                case 2:
                    // Surface Nets takes the style factor instead of the merge flag, so Merge has
                    // no effect for this type.
                    resultMesh = IsosurfaceCalculator.ComputeNaiveSurfaceNets(values, bounds, nX, nY, nZ, isoValue, styleFactor, cap_mode );
                    break;

                default:
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid algorithm type specified.");
                    return;
            }

            // 4. Set Output
            if (resultMesh != null)
            {
                // This runs only for a non-null mesh, so a calculator that returns null leaves the
                // output empty with no message.
                DA.SetData(0, resultMesh);
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // Provides an Icon for every component that will be visible in the User Interface.
                // Icons need to be 24x24 pixels.
                return Properties.Resources.NewComponent;
            }
        }

        /// <summary>
        /// Grasshopper uses this GUID to identify the component in saved definitions, so changing
        /// it unlinks instances that were placed earlier.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("42CE8E5A-7609-4FC5-8489-6CF520F77B19"); }
        }
    }
}
