using System;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Nautilus.MeshMake
{
    /// <summary>
    /// Grasshopper component that splits a mesh along unwelded edges with a flood fill in MeshTools
    /// instead of RhinoCommon, and also reports a part index for each face.
    /// </summary>
    public class MeshSplitDisjointMeshesGrokComponent : GH_Component
    {
        public MeshSplitDisjointMeshesGrokComponent()
          : base("Explode At Unwelded Edges", "ExplodeAtUnweldedEdges", "Explode a mesh along unwelded edges, equivalent to Rhinocommon ExplodeAtUnweldedEdges, but not using it. Use a proposed Grok method Flood Fill", "Nautilus", "Mesh") { }

        /// <summary>            
        /// Sets the exposure of the component in the toolbar.            
        /// </summary>            
        public override GH_Exposure Exposure => GH_Exposure.hidden;


        /// <summary>            
        /// Registers all the input parameters for this component.            
        /// </summary>            
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.item);
        }

        /// <summary>            
        /// Registers all the output parameters for this component.            
        /// </summary>            
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Meshes", "Ms", "Part of initial mesh",GH_ParamAccess.list);
            // One integer per face of the input mesh, giving the part that face was placed in.
            pManager.AddIntegerParameter("Materials", "Mf", "Material number per face of initial mesh", GH_ParamAccess.list);
        }

        /// <summary>            
        /// This is the method that actually does the work.            
        /// </summary>            
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and             
        /// to store data in output parameters.</param>            
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh mesh = null;
            if (!DA.GetData(0, ref mesh)) { return; }
            int[] materials;
            // The out array lines up with the faces of the input mesh, while the first output
            // holds one mesh per part.
            var results = ELDEREX.MeshTools.DisjoinMeshAlongEdgesGrok(mesh, out materials);
            DA.SetDataList(0, results);
            DA.SetDataList(1, materials);
        }

        /// <summary>            
        /// Provides an Icon for every component that will be visible in the User Interface.            
        /// Icons need to be 24x24 pixels.  
        /// </summary>            
        protected override System.Drawing.Bitmap Icon => Properties.Resources.SplitDisjoinMeshComponent;

        /// <summary>            
        /// Each component must have a unique Guid to identify it.             
        /// It is vital this Guid doesn't change otherwise old ghx files             
        /// that use the old ID will partially fail during loading.             
        /// </summary>            
        public override Guid ComponentGuid => new Guid("C377DD29-0DCB-4A44-B8E0-37F211EA8A74");
    }
}
