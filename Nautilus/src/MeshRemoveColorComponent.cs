using System;
using Grasshopper.Kernel;
using Rhino.Geometry;

using ELDEREX;
using System.Linq;
using System.Drawing;
namespace Nautilus
{
    /// <summary>
    /// Strips per-vertex colors from a mesh while leaving its geometry untouched.
    /// </summary>
    public class MeshRemoveColorComponent : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the MeshRemoveColorComponent class.
        /// </summary>
        public MeshRemoveColorComponent()
          : base("Mesh Remove Color", "NoColor", "Remove color on vertex, no color, no colour", "Nautilus", "ImageColors")
        {

        }
        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Colored Mesh", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            #region Inputs
            Mesh mesh = null;
            // With no mesh input the component ends without an error and without output.
            if (!DA.GetData(0, ref mesh))
            {
                return;
            }

            #endregion
            #region Process
            // The null and count checks make meshes that have no colors pass through unchanged.
            if (mesh.VertexColors != null)
            {
                if (mesh.VertexColors.Count > 0)
                {
                    // Only vertex colors are cleared. Faces, vertices and normals are kept as they
                    // are.
                    mesh.VertexColors.Clear();
                }
            }
            #endregion
            #region Outputs------
            // Returns the same mesh instance taken from the input, now without its vertex colors.
            DA.SetData(0, mesh);

            #endregion
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {

                return Nautilus.Properties.Resources.MeshRemoveColorComponent;

            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("C246FC56-0465-46F3-A308-5F93DE2004BB"); }
        }
    }
}
