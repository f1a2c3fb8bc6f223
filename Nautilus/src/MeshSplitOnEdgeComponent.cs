/*
 * Opens valleys in a mesh at selected edges through ELDEREX.DualMeshTools.DualMeshSplitOnEdges,
 * taking one boolean per topology edge and a face-shrink ratio. When the ratio input has no
 * source, SolveInstance first attaches a zero-to-one slider to it through
 * InputTools.SliderZeroToOne and then reads the value. The resulting mesh is the single output.
 */
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Drawing;
using ELDEREX;
using Grasshopper.Kernel.Data;
using Nautilus.Properties;

namespace Nautilus
{
    public class MeshSplitOnEdgeComponent : GH_Component
    {
        public MeshSplitOnEdgeComponent() : base("Mesh Split on Edges", "MeshValley", "Open a valley between selected edges", "Nautilus", "Mesh")
        {
        }

        // Exposure
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }

        // Input Parameters
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.item);
            pManager.AddBooleanParameter("UseEdge", "BE", "For each edge if true, the edge middle will be a Valley", GH_ParamAccess.list);
            pManager.AddNumberParameter("Ratio", "R", "Ratio to shrink the faces", GH_ParamAccess.item, 0.5);
        }


        // Output Parameters
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.item);
        }


        // Global variables
        private GH_Document GrasshopperDocument;
        private IGH_Component Component;





        // Main Execution Run
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh mesh = null;
            if (!DA.GetData(0, ref mesh))
                return;
            List<bool> UseEdge = new List<bool>();
            if (!DA.GetDataList(1, UseEdge))
                return;
            // One boolean is needed per topology edge; a mesh with 30 topology edges needs 30
            // values. On a mismatch the component returns without a message and sets no output.
            if (mesh.TopologyEdges.Count != UseEdge.Count)
                return;


            Component = this;
            GrasshopperDocument = OnPingDocument();

            double ratio = 0.5;
            int i2 = 2;
            // A SourceCount of zero means nothing is wired into Ratio, so a slider is created for
            // it once. When a source is already connected, this step is skipped.
            if (Component.Params.Input[i2].SourceCount == 0)
            {
                InputTools.SliderZeroToOne(ref Component, ref GrasshopperDocument, i2, 11, ratio);
            }
            // If the input still yields no data, ratio keeps its local 0.5.
            DA.GetData(i2, ref ratio);
            // nEdgesMin and ShowProgression are fixed arguments here rather than component inputs.
            int nEdgesMin = 0;

            bool ShowProgression = true;
            DA.SetData(0, ELDEREX.DualMeshTools.DualMeshSplitOnEdges(mesh, UseEdge, ratio, nEdgesMin, ShowProgression));

        }


        // Icon
        protected override Bitmap Icon
        {
            get
            {

                return Resources.MeshSplitOnEdgeVAlleyComponent;

            }
        }

        // GUID
        public override Guid ComponentGuid
        {
            get { return new Guid("D6EECB40-AE59-4A7C-BBAA-F883505321CE"); }
        }
    }
}
