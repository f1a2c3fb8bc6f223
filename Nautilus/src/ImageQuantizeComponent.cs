/*
 * Wraps a palette size and a dither index in a QuantizeOperation for the image-to-mesh
 * transformation list. Only the palette size is clamped; the dither index is forwarded unchecked.
 */
using Grasshopper.Kernel;
using System;
using System.Drawing;
using ELDEREX;

namespace Nautilus
{
    /// <summary>
    /// Grasshopper component to create quantization/dithering operation.
    /// </summary>
    public class ImageQuantizeComponent : GH_Component
    {
        public ImageQuantizeComponent()
          : base("Image Quantize", "Quantize", "Tool that reduces the number of colors in an image with optional dithering",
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
            pManager.AddIntegerParameter("Max Colors", "Colors", "Maximum color palette size (1 to 256)", GH_ParamAccess.item, 32);
            // Which index selects which dithering is decided by QuantizeOperation; this component
            // does not check the range.
            pManager.AddIntegerParameter("Dither Mode", "Dither", "Dithering algorithm index (0: None, 1: Floyd-Steinberg, 2: Atkinson, etc.)", GH_ParamAccess.item, 0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("TransformImage", "TrImg", "Quantize operation (IImageTransformation)", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int maxColors = 32;
            int ditherIndex = 0;

            DA.GetData(0, ref maxColors);
            DA.GetData(1, ref ditherIndex);

            // Clamp maxColors to standard [1, 256] ranges
            maxColors = Math.Max(1, Math.Min(256, maxColors));

            // The clamp keeps the palette in 1..256, so 0 becomes 1 and 1000 becomes 256. Negative
            // or unknown dither indices reach QuantizeOperation unchanged.
            DA.SetData(0, new QuantizeOperation(maxColors, ditherIndex));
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
            get { return new Guid("C601E8B3-F421-4A23-8E5C-9A1021B8460D"); }
        }
    }
}
