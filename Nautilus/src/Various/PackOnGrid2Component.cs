/*
 * Packs a tree of geometries onto a rectangular grid by delegating to
 * PackingTools.PackOnGridIGH_GeometricGoo. SolveInstance reads the tree, clamps the
 * width-to-height ratio, converts the GH_Structure to a DataTree and passes the offset and
 * centering flag along. The packed geometry, bounding rectangles, transforms and column and row
 * counts come back as out parameters and go straight to the five outputs.
 */
using System;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using ELDEREX;
using Nautilus.Properties;
using Rhino.Geometry;

namespace Nautilus.Various
{
    public class PackOnGrid2Component : GH_Component
    {
        public PackOnGrid2Component()
            : base("Pack Geometries on Grid", "GridPack",
                "Simple tool to pack geometries on a rectangular 2D grid", "Nautilus", "Populate")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometries", "G", "Geometries on a tree", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Ratio", "R", "Ratio of Width/Height of the total grid [0.01, 100]",
                GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("Offset", "O", "Offset distance", GH_ParamAccess.item, 0.0);
            pManager.AddBooleanParameter("Centered", "C", "If true Gometry will be centered on the grid",
                GH_ParamAccess.item, true);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometries", "G", "Geometries on a grid", GH_ParamAccess.tree);
            // HideParameter(1) refers to this Rectangles output because it is registered second;
            // reordering the outputs would hide a different one.
            pManager.AddGeometryParameter("Rectangles", "R", "Rectangle around geometry (hidden)",
                GH_ParamAccess.tree);
            pManager.HideParameter(1);
            pManager.AddTransformParameter("Transforms", "T", "Transformation on a tree", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("Number of columns", "nX", "Number of columns", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Number of rows", "nY", "Number of rows", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<IGH_GeometricGoo> rawBoxes;
            // Without a geometry tree nothing is computed or output.
            if (!DA.GetDataTree(0, out rawBoxes)) return;

            var ratio = 1.0;
            DA.GetData(1, ref ratio);
            // Ratio is clamped to [0.01, 100]: 0 becomes 0.01 and 250 becomes 100; offset has no
            // clamp.
            if (ratio < 0.01) ratio = 0.01;
            if (ratio > 100.0) ratio = 100.0;

            var offset = 0.0;
            DA.GetData(2, ref offset);

            var centered = true;
            DA.GetData(3, ref centered);

            // The grid dimensions are not chosen here; nX and nY are whatever the packing call
            // reports.
            PackingTools.PackOnGridIGH_GeometricGoo(GrasshopperTools.GH_Structure_GeometricGoo_to_DataTree(rawBoxes),
                offset, ratio, centered,
                out var boxes, out var rectangles, out var transforms, out var nX, out var nY);

            DA.SetDataTree(0, boxes);
            DA.SetDataTree(1, rectangles);
            DA.SetDataTree(2, transforms);
            DA.SetData(3, nX);
            DA.SetData(4, nY);
        }

        protected override Bitmap Icon => Resources.PackOnGridComponent;

        public override Guid ComponentGuid => new Guid("4DEF5BCB-E918-4208-BD31-E4DC3EC4BC49");
    }
}
