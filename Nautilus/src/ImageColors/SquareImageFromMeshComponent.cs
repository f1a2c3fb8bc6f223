/*
 * Writes the vertex colors of a mesh as a square PNG in the temp folder and outputs the file path.
 * The number of vertex colors, not vertices, must be a perfect square n*n. Colors fill the image
 * row by row, so vertex color k lands at column k % n, row k / n.
 */
using Grasshopper.Kernel;
using ELDEREX;
using Rhino.Geometry;
using System;
using System.Drawing;

namespace Nautilus.ImageColors
{
    public class SquareImageFromMeshComponent : GH_Component
    {
        public SquareImageFromMeshComponent()
          : base(
                "Colors From Mesh To Square Image",
                "SqMeshImg",
                "Transform a list of colors contained in a support Mesh to a square PNG image written in temp file, Mesh number of colors must be a square value ( n*n=> 4, 9, 16 ...)",
                "Nautilus",
                "ImageColors")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh with colors", "mC", "Mesh containing Colors, number of colors is square of an integer Colors Count = n * n, replace PointCloud that is not supported in Rh7", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("FilePath", "F", "FilePath of the image in temp folder", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh mes = null;
            if (!DA.GetData(0, ref mes)) return;
            // For 16 vertex colors, Sqrt(16.001) truncates to 4 and 4*4 matches the count. For 15
            // colors n is 3, and 9 ≠ 15 ends the method with no output.
            var n = (int)(System.Math.Sqrt(mes.VertexColors.Count+0.001));
            if (n * n != mes.VertexColors.Count) { return; }
            var bmp = new System.Drawing.Bitmap(n, n, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            int jj = 0;
            for (int j = 0; j < n; j++)
            {
                for (int i = 0; i < n; i++)
                {
                    // i is the column and j the row. jj runs from 0 to n*n-1 in vertex-color
                    // order, which the check above keeps within range.
                    bmp.SetPixel(i, j, mes.VertexColors[jj]);
                    jj ++;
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
        protected override System.Drawing.Bitmap Icon => (System.Drawing.Bitmap)Nautilus.Properties.Resources.ResourceManager.GetObject("ColoredMeshToSquareImageComponent");
        public override Guid ComponentGuid => new Guid("4346F40B-5AFF-4181-AD99-45E30377FA15");
    }
}
