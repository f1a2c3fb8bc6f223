/*
 * Builds an InvertOperation from a boolean flag and outputs it. No image is read or changed here;
 * the component only creates the operation object.
 */
using Grasshopper.Kernel;
using ELDEREX;
using System;

namespace Nautilus.ImageColors.Processing
{
    public class InvertComponent1 : GH_Component
    {
        public InvertComponent1()
          : base(
                "Invert Image",
                "InvertImg",
                "Tool that invert the image",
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
            pManager.AddBooleanParameter("Invert", "Inv", "If true invert image", GH_ParamAccess.item, true);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("TransformImage", "TrImg", "Inversion operation (IImageTransformation)", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool invert = true;
            DA.GetData(0, ref invert);
            // The flag is passed on as read. A value of false still produces an operation object
            // rather than an empty output.
            DA.SetData(0, new InvertOperation(invert));
        }

        protected override System.Drawing.Bitmap Icon => null;
        public override Guid ComponentGuid => new Guid("E1C33553-64D0-43BB-9B5C-29C0D3B63DAF");
    }
}
