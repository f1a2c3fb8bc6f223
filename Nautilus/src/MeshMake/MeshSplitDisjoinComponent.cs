using Grasshopper.Kernel;
using Rhino.Geometry;
using System;

namespace Nautilus.MeshMake
{
    /// <summary>
    /// Grasshopper component that splits a mesh into pieces along unwelded edges, using
    /// RhinoCommon's ExplodeAtUnweldedEdges.
    /// </summary>
    public class MeshSplitDisjoinComponent : GH_Component
    {
        public MeshSplitDisjoinComponent()
          : base("Explode at Unwelded Edges Rhino", "ExplodeAtUnweldedEdgesRh", "Explode a mesh along unwelded edges, uses Rhinocommon ExplodeAtUnweldedEdges", "Nautilus", "Mesh") { }

        /// <summary>            
        /// Sets the exposure of the component in the toolbar.            
        /// </summary>            
        public override GH_Exposure Exposure => GH_Exposure.senary;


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
            // Output pieces come straight from RhinoCommon, in its order and with its handling of
            // a mesh that has no unwelded edges.
            DA.SetDataList(0, mesh.ExplodeAtUnweldedEdges());
        }

        /// <summary>            
        /// Provides an Icon for every component that will be visible in the User Interface.            
        /// Icons need to be 24x24 pixels.  
        /// </summary>            
        protected override System.Drawing.Bitmap Icon => Nautilus.Properties.Resources.SplitDisjoinMeshRhComponent;

        /// <summary>            
        /// Each component must have a unique Guid to identify it.             
        /// It is vital this Guid doesn't change otherwise old ghx files             
        /// that use the old ID will partially fail during loading.             
        /// </summary>            
        public override Guid ComponentGuid => new Guid("99F095CA-7169-4300-984D-4FA63CD9B6A5");
    }
}
