/*
 * Writes a list of colors as a square PNG in the temp folder and outputs the file path. The list
 * length must be a perfect square n*n. Colors fill the image row by row, so color k lands at
 * column k % n, row k / n.
 */
using Grasshopper.Kernel;
using ELDEREX;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Nautilus.ImageColors
{
    public class SquareImageFromColorsComponent : GH_Component
    {
        public SquareImageFromColorsComponent()
          : base(
                "Colors to Square Image ",
                "ColImg",
                "Transform a list of colors to a square PNG image written in temp file, number of colors must be a square (1, 4, 9, 16 ...)",
                "Nautilus",
                "ImageColors")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddColourParameter("Colors", "C", "List of colors, , number of values is square f an integer Count = n * n", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("FilePath", "F", "FilePath of the image in temp folder", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var colors = new List<System.Drawing.Color>();
            DA.GetDataList(0, colors);
            // For 9 colors, Sqrt(9.001) ≈ 3.0002 truncates to 3, and 3*3 matches the count. For 10
            // colors n is also 3, but 9 ≠ 10, so the method returns with no output.
            var n = (int)(System.Math.Sqrt(colors.Count + 0.001));
            if (n * n != colors.Count) { return; }
            var bmp = new System.Drawing.Bitmap(n, n, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            int jj = 0;
            for (int j = 0; j < n; j++)
            {
                for (int i = 0; i < n; i++)
                {
                    // i is the column and j the row. jj counts from 0 up to n*n-1 across the rows,
                    // so every color is used exactly once.
                    bmp.SetPixel(i, j, colors[jj]);
                    jj = (jj + 1) % colors.Count;
                }
            }
            // The file name comes from Tools.NautilusComponentFilename for this component and is
            // placed in the temp folder with a .png extension.
            var filename = System.IO.Path.ChangeExtension(System.IO.Path.Combine(System.IO.Path.GetTempPath(), Tools.NautilusComponentFilename(this, 16) + ".png"), ".png");
            bmp.Save(filename);
            DA.SetData(0, filename);
            // The bitmap is released after saving, because only the path is output.
            bmp.Dispose();
        }
        protected override System.Drawing.Bitmap Icon => (System.Drawing.Bitmap)Nautilus.Properties.Resources.ResourceManager.GetObject("ColorsToSquareImageComponent");
        public override Guid ComponentGuid => new Guid("811B3982-0DF9-4F53-8D8D-979CD11269E5");
    }
}
