/*
 * Runs the same image pipeline as the populate-image component, but without sorting. The input is
 * converted to an image, turned into an ImageGreyScale and optionally contrast-maximized. It is
 * then populated with circles from black and white radii, obtained by scaling the clamped
 * normalized inputs by the greyscale width. The circles are shuffled and output together with the
 * greyscale mesh and both real radii. With no sort input, Max and Seed sit at input indexes 5 and
 * 6.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using ELDEREX;
using System;
using System.Collections.Generic;

namespace Nautilus
{
    /// <summary>
    /// Component mesh Population.
    /// </summary>
    public class PopulateImageOverComponent : GH_Component
    {


        /// <summary>
        /// Public Constructor
        /// </summary>
        public PopulateImageOverComponent()
          : base("Over Populate an Image", "OverPopImg",
              "Populate an image with points depending on a radius for the black and a radius for the white",
              "Nautilus", "Populate")
        { }

        /// <summary>
        /// Adds the ability to hide a component on the canvas
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.primary;

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Any goo is accepted here; Tools.ObjectToImage decides in SolveInstance whether it
            // yields an image.
            pManager.AddGenericParameter("Image", "I", "Location/Path of image file (BMP, GIF, EXIF, JPG, PNG and TIFF), or Image, or Mesh (from image)", GH_ParamAccess.item);
            pManager.AddNumberParameter("nRadiusBlack", "nRb", "Normalized radius for the black, if 1 it equals the width of the image [1e-4, 1]", GH_ParamAccess.item, 1e-3);
            pManager.AddNumberParameter("nRadiusWhite", "nRw", "Normalized radius for the white, if 1 it equals the width of the image [1e-4, 1]", GH_ParamAccess.item, 1e-2);
            pManager.AddBooleanParameter("MaxContrast", "mC", "If true maximalise the contrast", GH_ParamAccess.item, false);
            pManager.AddNumberParameter("Division", "D", "Circles overpopulation factor [1, 20]", GH_ParamAccess.item, 5.0);
            // Registered at index 5 and read with GetData(5), with Seed at 6; registration and
            // reads must stay in step if inputs are reordered.
            pManager.AddIntegerParameter("Max", "Max", "Maximum number of points per pixel", GH_ParamAccess.item, 100);
            pManager.AddIntegerParameter("Seed", "S", "Seed for the random ", GH_ParamAccess.item, 1);

        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // SolveInstance fills outputs 0 to 3 in this order.
            pManager.AddMeshParameter("Image", "I", "Image as mesh", GH_ParamAccess.item);
            pManager.AddCircleParameter("Circles", "C", "Circles", GH_ParamAccess.list);
            pManager.AddNumberParameter("Radius B", "Rb", "Radius for the black in real size", GH_ParamAccess.item);
            pManager.AddNumberParameter("Radius W", "Rw", "Radius for the white in real radius", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_Goo imageGoo = null;

            // No image means no outputs at all for this solve.
            if (!DA.GetData(0, ref imageGoo)) { return; }
            System.Drawing.Image image = null;
            string error = null;
            // On failure the message from ObjectToImage becomes an error on the component.
            if (!Tools.ObjectToImage(imageGoo, ref image, ref error)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, error); return; }

            double nRb = 1e-3;
            DA.GetData(1, ref nRb);
            // Clamped to [1e-4, 1], so 0 becomes 1e-4 and 1.5 becomes 1; the white radius below
            // gets the same range.
            if (nRb < 1e-4) { nRb = 1e-4; }
            if (nRb > 1.0) { nRb = 1.0; }
            double nRw = 1e-2;
            DA.GetData(2, ref nRw);
            if (nRw < 1e-4) { nRw = 1e-4; }
            if (nRw > 1.0) { nRw = 1.0; }
            bool mC = false;
            DA.GetData(3, ref mC);
            double division = 5;
            DA.GetData(4, ref division);
            // Division is clamped to [1, 20]; Max and Seed are passed through without limits.
            if (division < 1.0) { division = 1; }
            if (division > 20.0) { division = 20; }
            int nMax = 100;
            DA.GetData(5, ref nMax);
            int nSeed = 1;
            DA.GetData(6, ref nSeed);
            ImageGreyScale greyscale = new ImageGreyScale(image);
            // Contrast is adjusted before the width is read and before population, so both use the
            // modified image.
            if (mC) { greyscale.MaximizeContrast(); }
            // For example, nRb 1e-3 and nRw 1e-2 with a width of 500 give real radii 0.5 and 5.
            double radiusBlack = nRb * greyscale.GetWidth();
            double radiusWhite = nRw * greyscale.GetWidth();
            List<Rhino.Geometry.Circle> circles = greyscale.OverPopulateGradiant(radiusBlack, radiusWhite, division, nMax, nSeed);
            // Only this shuffled order reaches the Circles output.
            circles.Shuffle();

            DA.SetData(0, greyscale.GetMesh());
            DA.SetDataList(1, circles);
            DA.SetData(2, radiusBlack);
            DA.SetData(3, radiusWhite);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.PopulateImageComponent;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("C7B084F0-339C-4607-906A-91B956EFA121");
    }
}
