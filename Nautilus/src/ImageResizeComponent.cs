/*
 * Wraps a target width and height in pixels in a ResizeOperation for the image-to-mesh
 * transformation list. Both values are forwarded exactly as read.
 */
using Grasshopper.Kernel;
using System;
using System.Drawing;
using ELDEREX;

namespace Nautilus
{
    /// <summary>
    /// Grasshopper component to create resize operation.
    /// </summary>
    public class ImageResizeComponent : GH_Component
    {
        public ImageResizeComponent()
          : base("Image Resize", "Resize", "Tool that creates a resize transformation operation",
              "Nautilus", "ImageColors")
        {
        }

        public override GH_Exposure Exposure
        {
            get
            {
                // The component is hidden when the licence level is below 3.
                if (ELDEREX.SingletonLicence.Instance.GetLicenceLevel() < 3) return GH_Exposure.hidden;
                return (GH_Exposure)256;
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Both sizes default to 0; any special meaning of 0 is left to ResizeOperation.
            pManager.AddIntegerParameter("Width", "Width", "Target width in pixels (0 to auto-scale aspect ratio)", GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter("Height", "Height", "Target height in pixels (0 to auto-scale aspect ratio)", GH_ParamAccess.item, 0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("TransformImage", "TrImg", "Resize operation (IImageTransformation)", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int width = 0;
            int height = 0;
            DA.GetData(0, ref width);
            DA.GetData(1, ref height);

            // No validation happens here, so zero or negative sizes reach the operation as given.
            DA.SetData(0, new ResizeOperation(width, height));
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return null;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("4A91E1A2-832B-4E38-9214-420E4E581A0B"); }
        }
    }
}
