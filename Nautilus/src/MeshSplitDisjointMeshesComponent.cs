/*
 * Splits one mesh into separate meshes along its unwelded edges using
 * MeshTools.DisjoinMeshAlongEdges. The same call also fills an integer array that goes out
 * alongside the parts. The input mesh is passed on unchanged, and both outputs come from that
 * single call.
 */
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Drawing;
using ELDEREX;
using Nautilus.Properties;

namespace Nautilus
{
    public class MeshSplitDisjointMeshesComponent : GH_Component
    {
        public MeshSplitDisjointMeshesComponent() : base("Explode At Unwelded Edges", "ExplodeAtUnweldedEdges", "Explode a mesh along unwelded edges, equivalent to Rhinocommon ExplodeAtUnweldedEdges, but not using it", "Nautilus", "Mesh")
        {
        }

        // Exposure
        public override GH_Exposure Exposure { get { return GH_Exposure.senary; } }

        // Input Parameters
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.item);
        }



        // Output Parameters
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {

            pManager.AddMeshParameter("Meshes", "Ms", "Part of initial mesh", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Materials", "Mf", "Material number per face of initial mesh", GH_ParamAccess.list);

        }




        // Main Execution Run
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh mesh = null;
            // With no mesh the component returns early, leaving both outputs empty.
            if (!DA.GetData(0, ref mesh))
                return;

            int[] materials;
            //Divide Mesh
            List<Mesh> disjointMeshes = MeshTools.DisjoinMeshAlongEdges(mesh, out materials);


            DA.SetDataList(0, disjointMeshes);
            DA.SetDataList(1, materials);

        }


        // Icon
        protected override Bitmap Icon
        {
            get
            {

                return Resources.SplitDisjoinMeshComponent;

            }
        }

        // GUID
        public override Guid ComponentGuid
        {
            get { return new Guid("468F8634-9026-443E-9A16-C4E118C9D7E7"); }
        }
    }
}
