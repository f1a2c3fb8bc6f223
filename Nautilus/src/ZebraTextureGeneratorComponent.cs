/*
 * Generates a repeating colour pattern, either vertical stripes or a checkerboard, and returns it
 * both as a list of colours and as a bitmap. The input colours, or black then white when none are
 * given, repeat Bands times across a width rounded to a whole number of equal blocks. This gives
 * every colour the same number of pixels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Structs;
using Nautilus.Properties;
using ELDEREX;

namespace Nautilus
{
    public class ZebraTextureGeneratorComponent : GH_Component
    {
        GH_Document GrasshopperDocument;
        IGH_Component Component;
        public ZebraTextureGeneratorComponent()
          : base("Zebra Texture Generator", "ZebraTex",
              "Generates banded color textures and lists for zebra mapping and texturing",
              "Nautilus", "ImageColors")
        { }

        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.secondary;
            }
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddColourParameter("Colors", "C", "List of colors to build the bands (default: Black and White)", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Bands", "B", "Number of repeating bands/cycles (integer >= 1)", GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter("Resolution", "Res", "Number of output colors / bitmap width (default: 1000)", GH_ParamAccess.item, 1000);
            pManager.AddBooleanParameter("Band", "Band", "If true a ban will be created, if false it will be a checker", GH_ParamAccess.item,true);
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddColourParameter("Color List", "Colors", "Generated list of discrete colors matching the resolution", GH_ParamAccess.list);
            pManager.AddGenericParameter("Bitmap", "Bmp", "Generated System.Drawing.Bitmap texture for texturing", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Component = this;
            GrasshopperDocument = OnPingDocument();

            List<Color> inputColors = new List<Color>();
            // A missing or empty list becomes black then white, so colorCount is never zero in the
            // divisions and modulo below.
            if (!DA.GetDataList(0, inputColors) || inputColors.Count == 0)
            {
                inputColors.Add(Color.Black);
                inputColors.Add(Color.White);
            }

            int bands = 1;
            DA.GetData(1, ref bands);
            // Bands below 1 and resolution below 2 are clamped up so the block arithmetic stays
            // positive.
            if (bands < 1) bands = 1;

            int resolution = 1000;
            DA.GetData(2, ref resolution);
            if (resolution < 2) resolution = 2;

            bool createBand = true;
            DA.GetData(3, ref createBand);

            int colorCount = inputColors.Count;
            Bitmap bmp = null;
            List<Color> outputColors;

            // blockSize is the pixel width of one colour, and size rounds the resolution down to a
            // multiple of colours × bands. For example, 1000 with 2 colours and 3 bands gives
            // blockSize 166 and size 996. When colours × bands exceeds the resolution, blockSize
            // is held at 1 and size grows past it.
            int blockSize = resolution / (inputColors.Count * bands);
            blockSize = Math.Max(1, blockSize);
            int size = blockSize * inputColors.Count * bands;
            if (createBand)
            {
                outputColors = new List<Color>(size);
                for (int i = 0; i < size; i++)
                {
                    // phase counts completed cycles, and its fractional part picks the colour.
                    // With size 996, 3 bands and 2 colours, i = 166 gives phase 0.5 and colour 1,
                    // and i = 332 gives phase 1.0 and colour 0 again.
                    double phase = ((double)i / size) * bands;
                    int index = (int)((phase - Math.Floor(phase)) * colorCount);
                    // Guards against rounding pushing the fraction times colorCount up to
                    // colorCount itself.
                    if (index >= colorCount) index = colorCount - 1;
                    outputColors.Add(inputColors[index]);
                }

                // Each column is painted in its list colour over a fixed height of 50 pixels, so
                // the bands run vertically in the image.
                int height = 50;
                bmp = new Bitmap(size, height);
                for (int x = 0; x < size; x++)
                {
                    Color c = outputColors[x];
                    for (int y = 0; y < height; y++)
                    {
                        bmp.SetPixel(x, y, c);
                    }
                }
            }
            else
            {
                // In checker mode the list holds every pixel row by row, so it has size × size
                // entries. With the default two colours, one band and resolution 1000, that is
                // 1000 × 1000.
                outputColors = new List<Color>(size*size);
                bmp = new Bitmap(size, size);
                for (int y = 0; y < size; y++)
                {
                    int rowOffset = y / blockSize;
                    for (int x = 0; x < size; x++)
                    {
                        // Adding the row-block index shifts each row of blocks by one colour. With
                        // two colours, neighbouring blocks therefore alternate both across and
                        // down.
                        int colIndex = ((x / blockSize) + rowOffset) % colorCount;
                        Color c = inputColors[colIndex];
                        bmp.SetPixel(x, y, c);
                        outputColors.Add(c);
                    }
                }
            }
             

            DA.SetDataList(0, outputColors);
            DA.SetData(1, bmp);
        }

        protected override System.Drawing.Bitmap Icon => Resources.ColorsTosZebreaBand;
        public override Guid ComponentGuid => new Guid("C3A4B5D6-E7F8-4A9B-8C1D-2E3F4A5B6C7D");
    }
}
