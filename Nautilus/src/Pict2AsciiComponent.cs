/*
 * Turns an image into text by resizing it, then mapping each pixel's brightness to a character
 * from a 10- or 70-character ramp. SolveInstance resizes once, then walks rows top to bottom and
 * columns left to right. It builds the whole sheet with a line break after each row, alongside a
 * flat list of single characters and a list of points, one per pixel in the same order.
 */
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

using ELDEREX;
using System.Linq;
using System.Drawing;
using System.Collections.Generic;
using System.Text;
namespace Nautilus
{
    public class Pict2AsciiComponent : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the Pict2AsciiComponent class.
        /// </summary>
        public Pict2AsciiComponent()
          : base("Pict 2 Ascii", "Pict2Ascii", "Convert an image to ASCII characters, convert brigghtness to Ascii character as depicted by Paul Bourke https://paulbourke.net/dataformats/asciiart/, see this https://discourse.mcneel.com/t/what-if-viewports-were-terminals/126461/7,", "Nautilus", "ImageColors")
        {

        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("I", "Image", "Location/Path of image file (BMP, GIF, EXIF, JPG, PNG and TIFF), or Image, or Mesh (from image)", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Steps", "S", "If true 70 chars or 10 chars if false", GH_ParamAccess.item, true);
            pManager.AddIntegerParameter("Pixels", "P", "Pixels in Width", GH_ParamAccess.item, 200);
            pManager.AddNumberParameter("Ratio", "R", "Ratio to squeeze a bit the bitmap in order to adapt the output", GH_ParamAccess.item, 1);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Sheet", "S", "Complete sheet of text", GH_ParamAccess.item);
            pManager.AddPointParameter("Locations", "L", "List opositions of chars", GH_ParamAccess.list);
            pManager.AddTextParameter("Text", "T", "List of chars", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            #region Inputs
            IGH_Goo objimg = null;
            if (!DA.GetData(0, ref objimg))
            {
                return;
            }
            Image img = null;
            string msg = null;
            if (!ELDEREX.Tools.ObjectToImage(objimg, ref img, ref msg))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, msg);
                return;
            }
            // Holds the Steps input; true selects the 70-character ramp.
            bool bInv = true;

            #region Chars70
            DA.GetData(1, ref bInv);
            #endregion
            #region Pixels in Width
            int pixels = 200;
            DA.GetData(2, ref pixels);
            #endregion
            #region Ratio
            double ratio = 1;
            // Without a value, the squeeze ratio falls back to 1, leaving both resize factors
            // equal.
            if (!DA.GetData(3, ref ratio))
            {
                ratio = 1;
            }
            #endregion

            #region Image Rescale
            // The first factor scales the source width to the requested character count, and the
            // second factor is that one times ratio. An 800-pixel-wide image at 200 pixels gives
            // 0.25, and a ratio of 0.5 makes the second factor 0.125.
            float fResize = (float)pixels / img.Width;
            Bitmap bmp = new Bitmap(ImageTools.ResizeImage(img, fResize, fResize * (float)ratio));
            #endregion

            #endregion
            #region Process
            List<string> chars = new List<string>();
            List<Point3d> locations = new List<Point3d>();
            StringBuilder sp = new StringBuilder();
            // Rows are read top down, so each appended row of text follows the image from its top
            // edge.
            for (int j = 0; j < bmp.Height; j++)
            {
                for (int i = 0; i < bmp.Width; i++)
                {
                    // Color.GetBrightness is the HSL lightness, (max + min) / 2 of the RGB
                    // channels scaled to [0, 1], not a weighted luma.
                    double br = bmp.GetPixel(i, j).GetBrightness();
                    // The 10-character result is always computed, then replaced when the longer
                    // ramp is selected.
                    char c = TextTools.GreyScaleToChar10(br);
                    if (bInv)
                    {
                        c = TextTools.GreyScaleToChar70(br);
                    }
                    sp.Append(c);
                    chars.Add(c.ToString());
                    // Y is flipped so bitmap row 0 lands on top: in a 75-row bitmap, row 0 gets y
                    // = 74 and the last row gets y = 0. X is the column, one unit per character.
                    locations.Add(new Point3d(i, bmp.Height - 1 - j, 0));
                }
                // Each row ends with Environment.NewLine, so the sheet has one text line per
                // bitmap row, and the last line also ends with a break.
                sp.AppendLine();
            }
            #endregion
            #region Outputs------
            DA.SetData(0, sp.ToString());
            DA.SetDataList(1, locations);
            DA.SetDataList(2, chars);


            #endregion
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {

                return Nautilus.Properties.Resources.PictToAscii;

            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            // Grasshopper matches saved instances to the component by this value.
            get { return new Guid("1B4076F0-E550-4C51-B637-A8B435E510A3"); }
        }
    }
}
