/*
 * Packs a tree of geometries onto a grid of a given total size by delegating to
 * PackingTools.PackOnUnitGridIGH_GeometricGoo. SolveInstance reads the tree, clamps the
 * width-to-height ratio to [0.01, 100], reads offset, centering, sort and grid size, converts the
 * GH_Structure to a DataTree, and sends the five out values straight to the outputs. Compared with
 * the rectangular grid packer it adds Sort and GridSize, and the grid size comes first in the
 * call.
 */
using System;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using ELDEREX;
using Nautilus.Properties;

namespace Nautilus.Various
{
    public class PackOnSizedGridComponent : GH_Component
    {
        public PackOnSizedGridComponent()
            : base("Pack Geometries on a Sized Grid", "SizedGridPack",
                "Simple tool to pack scaled geometries on a square 2D grid with a defined size, replace Pack On Unit Grid",
                "Nautilus", "Populate")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometries", "G", "Geometries on a tree", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Ratio", "R", "Ratio of Width/Height of the total grid [0.01, 100]",
                GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("Offset", "O", "Offset distance", GH_ParamAccess.item, 0.0);
            pManager.AddBooleanParameter("Centered", "C", "If true Geometry will be centered on the grid",
                GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Sort", "S", "If true Geometry will be sorted by height",
                GH_ParamAccess.item, true);
            // Read at index 5; the default 1.0 is also the fallback value in SolveInstance.
            pManager.AddNumberParameter("GridSize", "S", "Size of the total grid", GH_ParamAccess.item, 1.0);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometries", "G", "Geometries on a grid", GH_ParamAccess.tree);
            pManager.AddGeometryParameter("Rectangles", "R", "Grids around geometry (hidden)", GH_ParamAccess.tree);
            // Index 1 is the Rectangles output just registered, so it stays hidden on the canvas.
            pManager.HideParameter(1);
            pManager.AddTransformParameter("Transforms", "T", "Transformation on a tree", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("nX", "nX", "Number of columns", GH_ParamAccess.item);
            pManager.AddIntegerParameter("nY", "nY", "Number of rows", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<IGH_GeometricGoo> rawBoxes;
            if (!DA.GetDataTree(0, out rawBoxes)) return;

            var ratio = 1.0;
            DA.GetData(1, ref ratio);
            // Values outside [0.01, 100] are pulled to the nearest bound, so 0.005 becomes 0.01;
            // offset and grid size are passed on unchecked.
            if (ratio < 0.01) ratio = 0.01;
            if (ratio > 100.0) ratio = 100.0;

            var offset = 0.0;
            DA.GetData(2, ref offset);

            var centered = true;
            DA.GetData(3, ref centered);


            var sort = true;
            DA.GetData(4, ref sort);

            var gridSize = 1.0;
            DA.GetData(5, ref gridSize);

            // gridSize is the first argument, ahead of the converted tree, and sort follows
            // centered, in the same order as the Boolean inputs.
            PackingTools.PackOnUnitGridIGH_GeometricGoo(gridSize,
                GrasshopperTools.GH_Structure_GeometricGoo_to_DataTree(rawBoxes),
                offset,
                ratio, centered, sort,
                out var boxes, out var rectangles, out var transforms, out var nX, out var nY);

            DA.SetDataTree(0, boxes);
            DA.SetDataTree(1, rectangles);
            DA.SetDataTree(2, transforms);
            DA.SetData(3, nX);
            DA.SetData(4, nY);
        }

        protected override Bitmap Icon => Resources.PackOnUnitGridComponent;

        public override Guid ComponentGuid => new Guid("85D771A0-B592-443D-84FF-E2A012B06A63");
    }
}
