using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing.Imaging;
using System.IO;
using static ELDEREX.Tools;

namespace ELDEREX
{
    public class SaveSquareTextureToImageComponent : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the SaveSquareTextureToImageComponent class.
        /// </summary>
        public SaveSquareTextureToImageComponent()
          : base("SaveSquareTextureToImageComponent", "Nickname",
              "Transform a list of points in [0 1] space to a PNG image written in temp file",
              "Nautilus", "ImageColors")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Colors Points", "P", "Points representing colors", GH_ParamAccess.list);
          
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("FilePath", "F", "FilePath of the image in temp folder", GH_ParamAccess.item);
           
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Point3d> pxs = new List<Point3d>();
            if (!DA.GetDataList(0, pxs)) {
                return;
            }


            // The small offset keeps a perfect square from rounding down when the square root
            // comes out just under a whole number, so 16 points give 4 and not 3.
            int squareSize = (int) Math.Sqrt(pxs.Count + 0.001);
            // A point count that is not a perfect square produces no output at all. An empty list
            // gives a size of 0 and also produces nothing.
            if (squareSize * squareSize == pxs.Count) {
                Bitmap result = new Bitmap(squareSize, squareSize, PixelFormat.Format32bppArgb);
                int i = 0;
                for (int x = 0; x < squareSize; x++) {
                    // Points fill the image column by column, left to right, and each column is
                    // filled from the bottom row upward.
                    for (int y = squareSize - 1; y >= 0; y--) {
                        // Each coordinate in [-1, 1] is mapped to a channel value. For example, -1
                        // gives 0, 0 gives 128, and 1 gives 256, which is clamped to 255. A
                        // coordinate below -1 gives a negative channel value, which Color.FromArgb
                        // rejects.
                        int r = (int)Math.Min(255.0, (pxs[i].X + 1) * 128.0);
                        int g = (int)Math.Min(255.0, (pxs[i].Y + 1) * 128.0);
                        int b = (int)Math.Min(255.0, (pxs[i].Z + 1) * 128.0);
                        result.SetPixel(x, y, Color.FromArgb(r, g, b));
                        i = (i + 1) % pxs.Count;
                    }
                }
                // The file gets a random ten-character name with a .png extension in the user's
                // temp folder.
                string path = Path.ChangeExtension(Path.Combine(Path.GetTempPath(), RandomString(10)), ".png");
                result.Save(path);
                DA.SetData(0, path);
                result.Dispose();
            }
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// You can add image files to your project resources and access them like this:
        /// return Resources.IconForThisComponent;
        /// </summary>
        protected override System.Drawing.Bitmap Icon => null;

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid => new Guid("8E073FBA-28C5-4C2E-B809-ED33E7BB8509");
    }
}
