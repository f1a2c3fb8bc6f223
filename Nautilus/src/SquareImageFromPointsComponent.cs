/*
 * Turns a square number of points into an opaque square PNG in the temp folder and outputs the
 * file path. Each point's X, Y and Z become the red, green and blue of one pixel, and the pixels
 * are filled row by row. A list whose length is not a perfect square produces no output.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Structs;
using Rhino;
using Rhino.Geometry;
using System.Drawing;
using System.Drawing.Imaging;
using Nautilus.Properties;
using System.IO;
using System.Linq;
using GH_IO.Types;

namespace Nautilus
{
    public class SquareImageFromPointsComponent : GH_Component
    {
        public SquareImageFromPointsComponent()
          : base("Colors from Points to Square Image", "PtImg",
              "Transform a list of points in [-1 1][-1 1][-1 1] to a square PNG image written in temp file",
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
            pManager.AddPointParameter("Colors Points", "P", "List of Points representing colors values between [-1 1], number of values is square f an integer Count = n * n"
                                                               , GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("FilePath", "F", "FilePath of the image in temp folder", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Point3d> pts = new List<Point3d>();
            DA.GetDataList(0, pts);
            // The small offset keeps a perfect square from truncating one too low when the root
            // lands just under the integer. For example, 16 points give sqrt(16.001) ≈ 4.0001, so
            // size is 4. 15 points give 3, and 3 × 3 fails the check below.
            int size = (int)Math.Sqrt(pts.Count+0.001);
            if (size * size != pts.Count)
                return;
            // define bitmap
            Bitmap bmp = new Bitmap(size, size, PixelFormat.Format32bppArgb);
            // count walks the list in order, so pixel (j, i) takes point i*size+j: rows run top to
            // bottom and columns left to right.
            int count = 0;
            for (int i = 0; i < size; i++)
                for (int j = 0; j < size; j++)
                    // x for red, y for green and z for blue
                {
                    // Maps -1..1 onto 0..255. -1 gives 0, 0 gives 128, and 1 gives 256, which
                    // Math.Min clips to 255. The three-argument FromArgb makes every pixel fully
                    // opaque.
                    int A = (int)(Math.Min(255, (pts[count].X + 1) * 128));
                    int B = (int)(Math.Min(255, (pts[count].Y + 1) * 128));
                    int C = (int)(Math.Min(255, (pts[count].Z + 1) * 128));
                // put on bitmap
                bmp.SetPixel(j, i, Color.FromArgb(A, B, C));
                    count++;
                    count = count % pts.Count;
                }
            // ChangeExtension makes the temp-folder name end in a single .png whatever
            // NautilusComponentFilename returns.
            string filePath = Path.ChangeExtension(Path.Combine(Path.GetTempPath(), ELDEREX.Tools.NautilusComponentFilename(this,10)+".png"), ".png");
            bmp.Save(filePath);
            DA.SetData(0, filePath);
            // The bitmap is disposed only after Save, because the file keeps the image and only
            // its path leaves the component.
            bmp.Dispose();

        }

        protected override System.Drawing.Bitmap Icon => Resources.PointsToSquareImageComponent;
        public override Guid ComponentGuid => new Guid("8E073FBA-28C5-4C2E-B809-ED33E7BB8509");
    }
}
