using Grasshopper.Kernel;
using ELDEREX;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Linq;

namespace Nautilus.MeshMake
{
    /// <summary>
    /// Grasshopper component that breaks a mesh into one mesh per face.
    /// </summary>
    public class MeshExplodeComponent1 : GH_Component
    {
        public MeshExplodeComponent1()
          : base("Mesh Explode", "Explode", "Mesh explode equivalent of component from Mesh Edit", "Nautilus", "Mesh") { }

        /// <summary>            
        /// Sets the exposure of the component in the toolbar.            
        /// </summary>            
        public override GH_Exposure Exposure => GH_Exposure.octonary | GH_Exposure.obscure;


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
            pManager.AddMeshParameter("Faces", "F", "Faces as Mesh", GH_ParamAccess.list);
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
            // Returns a list with one mesh per face, in the order the helper produces them.
            DA.SetDataList(0, MeshTools.MeshExplodeExtractAllFacesAsMeshes(mesh));
        }

        /// <summary>            
        /// Provides an Icon for every component that will be visible in the User Interface.            
        /// Icons need to be 24x24 pixels.  You can add image files to your project resources           
        /// and access them like this:           
        /// return Resources.IconForThisComponent;           
        /// </summary>            
        protected override System.Drawing.Bitmap Icon => Nautilus.Properties.Resources.NewComponent;

        /// <summary>            
        /// Each component must have a unique Guid to identify it.             
        /// It is vital this Guid doesn't change otherwise old ghx files             
        /// that use the old ID will partially fail during loading.             
        /// </summary>            
        public override Guid ComponentGuid => new Guid("2446AB9F-34B2-4517-8E81-6F98FB89DE2B");
    }
}
