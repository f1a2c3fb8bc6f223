/*
 * Rounded variant of the edge valley component. It passes a mesh, one boolean per topology edge,
 * and ratio, sharpness, depth, inner and roundness values to DualMeshTools, then returns the
 * resulting mesh and a per-face material index list. A missing mesh or flag list, or a flag count
 * that differs from the topology edge count, ends the solve with no output. For each unconnected
 * numeric input a slider is added to the canvas before its value is read, so one solve both
 * creates the control and uses its value.
 */
using System;
using System.Collections.Generic;

using System.Drawing;

using Grasshopper.Kernel;

using Rhino.Geometry;
// <Custom using>
using ELDEREX;
// </Custom using>
namespace Nautilus
{
    public class MeshSplitOnEdgeValleyRoundComponent : GH_Component
    {
        /// <summary>
        /// Nullable to hold whatever OnPingDocument returns; refreshed on every solve before any
        /// slider is created.
        /// </summary>
        private GH_Document? GrasshopperDocument;
        private IGH_Component Component;

        public MeshSplitOnEdgeValleyRoundComponent()
          : base("Mesh Valley on Edges Round", "MeshValleyRound", "Open a valley between selected edges", "Nautilus", "Mesh")
        {
        }

        public override GH_Exposure Exposure
        {
            get
            {
                if (ELDEREX.SingletonLicence.Instance.GetLicenceLevel() < 1) return GH_Exposure.hidden;
                return GH_Exposure.septenary;
            }
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.item);
            pManager.AddBooleanParameter("UseEdge", "Be", "For each edge if true, the edge middle will be a Valley", GH_ParamAccess.list);

            pManager.AddNumberParameter("Ratio", "R", "Ratio to shrink the faces[0.02 0.98]", GH_ParamAccess.item, 0.3);
            // Registered as "Sharpness", but SolveInstance reads it into borderRatio and passes it
            // as the fifth argument of the rounded valley call.
            pManager.AddNumberParameter("Sharpness", "BR", "Border ratio [xxxxx]", GH_ParamAccess.item, 0.85);
            pManager.AddNumberParameter("Depth", "D", "Depth of Valley", GH_ParamAccess.item, -0.5);
            pManager.AddNumberParameter("Inner", "I", " [0 1]", GH_ParamAccess.item, 0.5);
            pManager.AddNumberParameter("Roundness", "Rd", " [0 2]", GH_ParamAccess.item, 1.2);

        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Materials", "IF", "Index of materials per face", GH_ParamAccess.list);

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (ELDEREX.SingletonLicence.Instance.GetLicenceLevel() < 1)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Licence < 1 => Component will output partial results");
            }
            Mesh? mesh = null; if (!DA.GetData(0, ref mesh)) return;
            List<bool> useEdge = new List<bool>(); if (!DA.GetDataList(1, useEdge)) return;

            // Needs the mesh already read; with, for example, 30 topology edges and 29 flags,
            // nothing is output.
            if (mesh.TopologyEdges.Count != useEdge.Count) return;


            Component = this;
            GrasshopperDocument = this.OnPingDocument();

            // Ratio, border ratio and inner each get a 0..1 slider seeded with their local default
            // when unconnected; the wired value, if any, takes precedence through GetData.
            double ratio = 0.3; var _TmpParamIndex = 2; if (Component.Params.Input[_TmpParamIndex].SourceCount == 0) InputTools.SliderZeroToOne(ref Component, ref GrasshopperDocument, _TmpParamIndex, 11f, ratio); DA.GetData(_TmpParamIndex, ref ratio);
            double borderRatio = 0.85; _TmpParamIndex = 3; if (Component.Params.Input[_TmpParamIndex].SourceCount == 0) InputTools.SliderZeroToOne(ref Component, ref GrasshopperDocument, _TmpParamIndex, 11f, borderRatio); DA.GetData(_TmpParamIndex, ref borderRatio);
            double depth = -1; DA.GetData(4, ref depth);
            double inner = 0.5; _TmpParamIndex = 5; if (Component.Params.Input[_TmpParamIndex].SourceCount == 0) InputTools.SliderZeroToOne(ref Component, ref GrasshopperDocument, _TmpParamIndex, 11f, inner); DA.GetData(_TmpParamIndex, ref inner);
            // Roundness is the only input here whose helper slider is created with bounds 0 and 2,
            // matching the [0 2] range in its description, and it is seeded with 1.2.
            double roundness = 1.2; _TmpParamIndex = 6; if (Component.Params.Input[_TmpParamIndex].SourceCount == 0) InputTools.Slider(ref Component, ref GrasshopperDocument, _TmpParamIndex, 11f, 0, 2, 2, roundness); DA.GetData(_TmpParamIndex, ref roundness);

            // Argument order differs from the sharp variant: depth comes second here, ahead of the
            // edge flags, and the result tuple is used the same way.
            var ret = DualMeshTools.DualMeshSplitOnEdgeValleySharEdgesRounded(mesh, depth, useEdge, ratio, borderRatio, inner, roundness);
            DA.SetData(0, ret.Item1);
            DA.SetDataList(1, ret.Item2);
        }

        protected override System.Drawing.Bitmap Icon => Nautilus.Properties.Resources.MeshSplitOnEdgeVAlleyRoundedComponent;

        public override Guid ComponentGuid => new Guid("5916BAF4-741E-4A1C-954F-A5DD219F52EC");
    }
}
