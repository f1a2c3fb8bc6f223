/*
 * Wraps one contrast factor in a ContrastOperation, an image transformation meant for the
 * transformation list of the image-to-mesh component; no image is touched here.
 */
using Grasshopper.Kernel;
using System;
using System.Drawing;
using ELDEREX;

namespace Nautilus
{
    /// <summary>
    /// Grasshopper component to create contrast operation.
    /// </summary>
    public class ImageContrastComponent : GH_Component
    {
        public ImageContrastComponent()
          : base("Image Contrast", "Contrast", "Tool that changes the contrast of an image",
              "Nautilus", "ImageColors")
        {
        }

        public override GH_Exposure Exposure
        {
            get
            {
                if (ELDEREX.SingletonLicence.Instance.GetLicenceLevel() < 3) return GH_Exposure.hidden;
                return (GH_Exposure)256;
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The factor has a default of 1.5 and is not clamped, so 0 or negative values reach
            // ContrastOperation unchanged.
            pManager.AddNumberParameter("Factor", "Factor", "Contrast factor (e.g., 1.5 for higher contrast, 0.5 for lower)", GH_ParamAccess.item, 1.5);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("TransformImage", "TrImg", "Contrast operation (IImageTransformation)", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double factor = 1.5;
            DA.GetData(0, ref factor);

            // The double is narrowed to float, as the operation's constructor takes it.
            DA.SetData(0, new ContrastOperation((float)factor));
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
            get { return new Guid("B5F3A8D2-E310-4112-9A4B-880F59C7E102"); }
        }
    }
}
