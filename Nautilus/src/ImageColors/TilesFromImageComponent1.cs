/*
 * Turns a path, image or mesh into an image through Tools.ObjectToImage. It then splits that image
 * into tiles of a given width and height with ImageTools.CropImage and outputs the tiles as a
 * list. The tile sizes are clamped before cropping.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using ELDEREX;
using System;
using System.Drawing;

namespace Nautilus.ImageColors
{
    public class TilesFromImageComponent1 : GH_Component
    {
        public TilesFromImageComponent1()
          : base(
                "Tiles Image",
                "TilesImg",
                "Generate tiles (multiple crops) from an image",
                "Nautilus",
                "ImageColors")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.senary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Image", "I", "Location/Path of image file (BMP, GIF, EXIF, JPG, PNG and TIFF), or Image, or Mesh (from image)", GH_ParamAccess.item);
            pManager.AddIntegerParameter("TileW", "W", "Size of tile in Width > 1", GH_ParamAccess.item, 100);
            pManager.AddIntegerParameter("TileH", "H", "Size of tile in Height > 1", GH_ParamAccess.item, 100);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Img", "I", "Tiles as Image", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_Goo goo = null;
            if (!DA.GetData(0, ref goo)) return;
            System.Drawing.Image image = null;
            string message = "";
            // On failure the helper fills message, which is shown as the component error, and no
            // tiles are output.
            if (!Tools.ObjectToImage(goo, ref image, ref message))
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, message);
                return;
            }
            int w = 100;
            DA.GetData(1, ref w);
            // Sizes below 2 are raised to 2, so 0 or 1 becomes 2. CropImage is therefore never
            // asked for a tile narrower or shorter than 2 pixels.
            w = Math.Max(2, w);
            int h = 100;
            DA.GetData(2, ref h);
            h = Math.Max(2, h);
            DA.SetDataList(0, ImageTools.CropImage(image, w, h));
        }

        protected override System.Drawing.Bitmap Icon => (System.Drawing.Bitmap)Nautilus.Properties.Resources.ResourceManager.GetObject("TilesFromImage");
        public override Guid ComponentGuid => new Guid("D6FAB6BF-4E3E-4624-93F4-148D46FBF8E3");
    }
}
