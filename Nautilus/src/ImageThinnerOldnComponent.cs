/*
 * Reduces an image to a one-pixel-wide skeleton using an integer medial axis transform. It returns
 * the skeleton as a bitmap, as line segments and as points, along with the scale factor applied to
 * the image. SolveInstance converts the first input to an image. When the threshold and pruning
 * inputs are unconnected, it places a slider and a value list on the canvas for them. It then
 * clamps the threshold and width limit, shrinks wide images, and hands the result to the skeleton
 * routine. The two fields hold the component and its document for the input-placing helpers.
 */
using System;
using System.Drawing;
using System.IO;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

using ELDEREX;
using Grasshopper;

using System.Linq;
namespace Nautilus
{
    public class ImageThinnerOldnComponent : GH_Component
    {
        #region build in functions, you can not control this
        /// <summary>
        /// Set at the start of each solve, before the helpers that add input objects receive them
        /// by reference.
        /// </summary>
        private Grasshopper.Kernel.GH_Document GrasshopperDocument;
        private Grasshopper.Kernel.IGH_Component Component;
        #endregion
        /// <summary>
        /// Initializes a new instance of the ImageThinnerOldnComponent class.
        /// </summary>
        public ImageThinnerOldnComponent()
          : base("ImageSkeleton", "ImageSkeleton", "Draw a 1 pixel wide skeleton " +
              "using https://www.ehu.eus/ccwintco/index.php/Euclidean_skeletons_of_digital_image_and_volume_data_in_linear_time_by_integer_medial_axis_transform", "Nautilus", "ImageColors")
        {

        }
        /// <summary>
        /// Always hidden, whatever the licence level.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.hidden;
            }
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Image", "I", "Location/Path of image file (BMP, GIF, EXIF, JPG, PNG and TIFF), or Image, or Mesh (from image)", GH_ParamAccess.item);
            pManager.AddNumberParameter("Threshold", "T", "Threshold for the brightness [0, 1]", GH_ParamAccess.item, 0.5);
            pManager.AddIntegerParameter("Max Pixels Width", "W", "Maximum number of pixels in width  [20, 10000]", GH_ParamAccess.item, 500);
            pManager.AddIntegerParameter("Prunning", "Pr", "PruningType None=0, Constant=1, Linear=2, SquareRoot=3 ", GH_ParamAccess.item, 0);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Img", "I", "Image", GH_ParamAccess.item);
            pManager.AddLineParameter("Lines", "L", "Lines", GH_ParamAccess.list);
            pManager.AddPointParameter("Points", "P", "Points (hidden)", GH_ParamAccess.list);
            // Only the canvas preview of the points output is turned off; the points are still
            // set.
            pManager.HideParameter(2);
            pManager.AddNumberParameter("Ratio", "R", "Ratio of scaling of the image", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            #region Inputs
            #region Image
            IGH_Goo objimg = null;
            if (!DA.GetData(0, ref objimg))
            {
                return;
            }
            Image img = null;
            string msg = null;
            // A failed conversion is reported with the converter's own message, and the solve
            // stops.
            if (!ELDEREX.Tools.ObjectToImage(objimg, ref img, ref msg))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, msg);
                return;
            }
            #endregion
            #region Threshold

            {//automatically create an input when there isn't one
                // Input 1 is the threshold; a slider is added only when nothing feeds it.
                Component = this;
                GrasshopperDocument = OnPingDocument();
                int index = 1;
                if (Component.Params.Input[index].SourceCount == 0)
                {
                    float xShift = 11f;
                    InputTools.Slider(ref Component, ref GrasshopperDocument, index, xShift, 0, 1, 3, 0.5);
                }
            }
            double threshold = 0.5;
            DA.GetData(1, ref threshold);
            // Limited to [0.001, 0.999], so a threshold of exactly 0 or 1 never reaches the
            // transform; for example, 1.2 becomes 0.999.
            threshold = Math.Max(0.001, Math.Min(0.999, threshold));
            #endregion
            #region Max Pixels Width
            int maxPixels = 500;
            DA.GetData(2, ref maxPixels);
            // The limit is held to [50, 10000], and only images wider than it are shrunk. A
            // 2000-pixel-wide image with limit 500 gets ratio 0.25, which is sent to the Ratio
            // output; otherwise the ratio stays 1.
            maxPixels = Math.Max(50, Math.Min(10000, maxPixels));
            float ratio = 1f;
            if (img.Width > maxPixels)
            {
                ratio = (maxPixels) / (float)img.Width;
                img = ELDEREX.ImageTools.ResizeImage(img, ratio);

            }
            #endregion


            #region PruningType
            int iPruningType = 0;
            { int index = 3;
                // Uses Component and GrasshopperDocument set in the threshold block, so that block
                // must run first. The list's name order matches the integer cases of the switch
                // below.
                if (Component.Params.Input[index].SourceCount == 0)
                {
                    float xShift = 11f;
                    InputTools.List(ref Component, ref GrasshopperDocument, index, xShift, new List<string> { "None", "Constant", "Linear", "SquareRoot" });
                }
            }
            DA.GetData(3, ref iPruningType);
            IntegerMedialAxisTransform.PruningType pr = IntegerMedialAxisTransform.PruningType.None;

            // Any integer outside 0 to 3 falls back to no pruning.
            switch (iPruningType) {
                case 0: pr = IntegerMedialAxisTransform.PruningType.None; break;
                case 1: pr = IntegerMedialAxisTransform.PruningType.Constant; break;
                case 2: pr = IntegerMedialAxisTransform.PruningType.Linear; break;
                case 3: pr = IntegerMedialAxisTransform.PruningType.SquareRoot; break;
                default: pr = IntegerMedialAxisTransform.PruningType.None; break;

            }
            #endregion
            #endregion

            #region Outputs------
            // The skeleton is computed once as a boolean grid at the resized image's size, and all
            // of the image, line and point outputs come from this one grid.
            bool[,] bitMap = ELDEREX.IntegerMedialAxisTransform.ComputeSkeleton(img, threshold,pr );
            DA.SetData(0, ELDEREX.Tools.BoolsToBitmap(bitMap));
            DA.SetDataList(1, ELDEREX.ImageThinner1.Bool2ListOfLines(bitMap));
            DA.SetDataList(2, ELDEREX.ImageThinner1.Bool2ListOfPoints(bitMap));
            DA.SetData(3, ratio);
            #endregion
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {

                // Icon shared from the resource file.
                return Nautilus.Properties.Resources.ImageThinner3Component;

            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("5D273127-FDC2-481C-AFBD-7BD45F0F776D"); }
        }
    }
}
