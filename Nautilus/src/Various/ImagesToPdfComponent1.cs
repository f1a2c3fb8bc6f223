/*
 * Builds a multi-page PDF that lays images out in a fixed grid, each with an optional caption.
 * SolveInstance converts each generic input to an Image through Tools.ObjectToImage, dropping
 * failures, then reads captions, the path and the clamped grid settings. Only when Calc is true
 * does it create a FilePdf, add a page whenever the image index fills a page's cells, draw each
 * image scaled into its cell, and write the file. Success is true after the write and false if any
 * step throws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using ELDEREX;
using Nautilus.Properties;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Runtime;

namespace Nautilus.Various
{
    public class ImagesToPdfComponent1 : GH_Component
    {
        public ImagesToPdfComponent1()
            : base("Export Images to PDF", "ImgsToPdf",
                "Combines multiple images with captions into a multi-page grid PDF using Rhino.FileIO.FilePdf.",
                "Nautilus", "ImageColors")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.quinary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Image", "I",
                "Location/Path of image file (BMP, GIF, EXIF, JPG, PNG and TIFF)\nImage\nMesh (from image)",
                GH_ParamAccess.list);
            pManager.AddTextParameter("Captions", "C", "List of text labels corresponding to each image",
                GH_ParamAccess.list);
            pManager.AddTextParameter("FilePath", "F", "Target local path to save the generated PDF file",
                GH_ParamAccess.item);
            pManager.AddIntegerParameter("nColumns", "nC", "Number of columns per page [1, 10]", GH_ParamAccess.item,
                2);
            pManager.AddIntegerParameter("nRows", "nR", "Number of rows per page [1, 10]", GH_ParamAccess.item, 2);
            pManager.AddIntegerParameter("margin", "mrgn", "Margin in dot [1, 100]", GH_ParamAccess.item, 10);
            pManager.AddBooleanParameter("Calc", "Calc", "Make the pdf if true", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("Success", "S", "True if the PDF was created successfully",
                GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var images = new List<Image>();
            var captions = new List<string>();
            var filePath = string.Empty;

            var filenames = new List<IGH_Goo>();
            // Null or unconvertible entries are skipped, so captions pair with images by position
            // among the converted images, not the raw input.
            if (!DA.GetDataList(0, filenames)) return;

            foreach (var goo in filenames)
                if (goo != null)
                {
                    Image img = null;
                    string errMsg = null;

                    if (Tools.ObjectToImage(goo, ref img, ref errMsg) && img != null) images.Add(img);
                }

            if (!DA.GetDataList(1, captions)) return;
            if (!DA.GetData(2, ref filePath)) return;

            var nColumns = 2;
            DA.GetData(3, ref nColumns);
            // Clamped to [1, 10]: 0 becomes 1 and 12 becomes 10.
            nColumns = Math.Min(10, Math.Max(1, nColumns));

            var nRows = 2;
            DA.GetData(4, ref nRows);
            nRows = Math.Min(10, Math.Max(1, nRows));

            var margin = 10;
            DA.GetData(5, ref margin);
            // With margin 100 and a 10 by 10 grid a cell is 39 by 64 points, which still leaves a
            // positive image area after padding and caption space.
            margin = Math.Min(100, Math.Max(1, margin));

            var calc = false;
            DA.GetData(6, ref calc);

            // This check runs before Calc is tested, so the warning appears even when Calc is
            // false; with Calc false and images present, no output is set.
            if (images.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No valid images could be processed.");
                return;
            }

            if (calc)
                try
                {
                    // A4 portrait size in points: 595 x 842 pt
                    var captionFont = new Rhino.DocObjects.Font("Arial");
                    var pdf = FilePdf.Create();

                    var imagesPerPage = nRows * nColumns;
                    var pageW = 595;
                    var pageH = 842;
                    var usableW = pageW - margin * 2;
                    var usableH = pageH - margin * 2;
                    // Integer division; with the defaults (margin 10, 2 by 2) each cell is 287 by
                    // 411 points.
                    var cellW = usableW / nColumns;
                    var cellH = usableH / nRows;

                    // Replaced by AddPage at i = 0 before any drawing, since the images list is
                    // never empty at this point.
                    var currentPageNum = 1;

                    for (var i = 0; i < images.Count; i++)
                    {
                        // Start a new page every [nRows * nColumns] images
                        if (i % imagesPerPage == 0) currentPageNum = pdf.AddPage(pageW, pageH, 72);

                        // Cells fill row by row: with 2 by 2, i = 5 lands on the second page at
                        // localIdx 1, column 1, row 0.
                        var localIdx = i % imagesPerPage;
                        var colIdx = localIdx % nColumns;
                        var rowIdx = localIdx / nColumns;

                        var cellX = margin + colIdx * cellW;
                        var cellY = margin + rowIdx * cellH;

                        // Compute maximum available image size inside cell
                        var padding = 15;
                        var maxImgW = cellW - padding * 2;
                        var maxImgH = cellH - padding * 2 - 20;

                        // Calculate scaled drawing dimensions maintaining proportions
                        var scaleFactor = Math.Min((double)maxImgW / images[i].Width,
                            (double)maxImgH / images[i].Height);
                        // The smaller ratio keeps proportions: a 1000 by 500 image in a default
                        // cell (257 by 361 available) scales by 0.257 and is drawn 257 by 128
                        // after truncation.
                        var drawW = (int)(images[i].Width * scaleFactor);
                        var drawH = (int)(images[i].Height * scaleFactor);

                        // Center image within the cell
                        var drawX = cellX + (cellW - drawW) / 2;
                        // For that image in the first cell, drawX = 10 + 15 = 25 and drawY = 10 +
                        // 141 + 12 = 163; the extra 12 moves the image off the cell's center along
                        // y.
                        var drawY = cellY + (cellH - drawH) / 2 + 12;

                        using (var bitmap = new Bitmap(images[i]))
                        {
                            pdf.DrawBitmap(currentPageNum, bitmap, drawX, drawY, drawW, drawH, 0f);
                        }

                        // Images past the end of the captions list, or with an empty caption, get
                        // no text.
                        var drawCaption = i < captions.Count ? captions[i] : "";
                        if (!string.IsNullOrEmpty(drawCaption))
                        {
                            // Place caption centered horizontally
                            var textX = cellX + cellW / 2.0;
                            double textY = drawY - 16;

                            pdf.DrawText(currentPageNum, drawCaption, textX, textY, 11f, captionFont, Color.Black,
                                Color.Transparent, 0f, 0f, TextHorizontalAlignment.Center,
                                TextVerticalAlignment.Top);
                        }
                    }


                    // Written only after every image is placed; an exception in the loop or the
                    // write lands in the catch.
                    pdf.Write(filePath);
                    DA.SetData(0, true);
                }
                catch (Exception ex)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
                    DA.SetData(0, false);
                }
        }

        protected override Bitmap Icon => Resources.ImagesToPdf;

        public override Guid ComponentGuid => new Guid("19851728-16BE-4C90-8AC9-F25E7291C23F");
    }
}
