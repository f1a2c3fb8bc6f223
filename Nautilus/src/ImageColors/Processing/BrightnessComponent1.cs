/*
 * Builds a BrightnessOperation from a single factor and outputs it. No image is read or changed
 * here; the component only creates the operation object.
 */
using Grasshopper.Kernel;
using ELDEREX;
using System;

namespace Nautilus.ImageColors.Processing
{
    public class BrightnessComponent1 : GH_Component
    {
        public BrightnessComponent1()
          : base(
                "Brightness Operation",
                "Brightness",
                "Tool that brighten the image",
                "Nautilus",
                "ImageColors")
        {
        }

        /// <summary>
        /// The component is hidden when SingletonLicence reports a level below 3, and otherwise
        /// appears in the octonary section.
        /// </summary>
        public override GH_Exposure Exposure => SingletonLicence.Instance.GetLicenceLevel() < 3 ? GH_Exposure.hidden : GH_Exposure.octonary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Factor", "F", "Factor of brightness", GH_ParamAccess.item, 1.0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("TransformImage", "TrImg", "Saturation operation (IImageTransformation)", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double factor = 1.0;
            DA.GetData(0, ref factor);
            // The double factor is narrowed to float for the operation. If nothing is connected,
            // the registered default of 1.0 is used.
            DA.SetData(0, new BrightnessOperation((float)factor));
        }

        protected override System.Drawing.Bitmap Icon => null;
        public override Guid ComponentGuid => new Guid("B2A2F8D9-AF04-42CB-8A8F-CFEA89898069");
    }
}
