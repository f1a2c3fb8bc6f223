/*
 * Wraps a grayscale amount in a GrayscaleOperation for the image-to-mesh transformation list,
 * clamping the amount first and always using ImageSharp's BT.709 grayscale mode.
 */
using Grasshopper.Kernel;
using System;
using System.Drawing;
using ELDEREX;
using SixLabors.ImageSharp.Processing;

namespace Nautilus
{
    /// <summary>
    /// Grasshopper component to create grayscale operation.
    /// </summary>
    public class ImageGrayscaleComponent : GH_Component
    {
        public ImageGrayscaleComponent()
          : base("Image Grayscale", "Grayscale", "Tool that creates a grayscale transformation operation",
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
            pManager.AddNumberParameter("Amount", "Amount", "Grayscale intensity amount (0.0 to 1.0)", GH_ParamAccess.item, 1.0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("TransformImage", "TrImg", "Grayscale operation (IImageTransformation)", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double amount = 1.0;
            DA.GetData(0, ref amount);

            // Clamp amount between 0.0 and 1.0
            amount = Math.Min(1.0, Math.Max(amount, 0.0));

            // The clamp above maps -0.5 to 0 and 1.7 to 1 before the float cast. BT.709 uses the
            // same luma weights as the brightness reading in the slat component.
            DA.SetData(0, new GrayscaleOperation(GrayscaleMode.Bt709, (float)amount));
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
            get { return new Guid("3B80D291-721A-4C27-8109-319D3D47190A"); }
        }
    }
}
