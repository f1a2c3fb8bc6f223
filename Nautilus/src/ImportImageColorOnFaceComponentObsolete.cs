using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

using ELDEREX;
using System.Linq;
using System.Drawing;
namespace Nautilus
{
    /// <summary>
    /// Hidden component that turns an image into a mesh with one color per face. The image comes
    /// from a file path, an Image object or an image-derived mesh.
    /// </summary>
    public class ImportImageColorOnFaceComponentObsolete : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the ImportImageColorOnFaceComponentObsolete class.
        /// </summary>
        public ImportImageColorOnFaceComponentObsolete()
          : base("Image From Object Color On Face", "IMGf", "Import image data from bmp, jpg or png files and transform it to a mesh with colored faces. If image too big it will be resized", "Nautilus", "Mesh")
        {
        }

        /// <summary>
        /// Hidden, so it stays loadable in existing definitions but is not offered in the toolbar.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("I", "Image", "Location/Path of image file (BMP, GIF, EXIF, JPG, PNG and TIFF), or Image, or Mesh (from image)", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh with Colored Faces", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            #region Inputs
            IGH_Goo objimg = null;
            // Without an input the solve ends silently, leaving the output empty with no runtime
            // message.
            if (!DA.GetData(0, ref objimg))
            {
                return;
            }
            Image img = null;
            string msg = null;
            // A failed conversion reports the helper's message as an error and produces no mesh.
            if (!ELDEREX.Tools.ObjectToImage(objimg, ref img, ref msg))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, msg);
                return;
            }
            #endregion

            #region Outputs------

            // Resizing of oversized images, as the description mentions, is left to the mesh
            // helper. This component passes the image through unchanged.
            DA.SetData(0, ELDEREX.MeshTools.ImageToMeshColorOnFace(img));
            #endregion
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {

                return Nautilus.Properties.Resources.ImportImageColorOnFaceComponent;

            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("5B34328B-2011-4802-B0BB-602DD4A576FD"); }
        }
    }
}
