using Grasshopper.Kernel;
using ELDEREX;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace Nautilus
{
    /// <summary>
    /// Gives, for each cell curve, the indices of the cells it is related to, through shared edges
    /// and, when Add Points is true, shared points.
    /// </summary>
    public class TopologyCellsFromCurveComponentObsolete : GH_Component
    {
        public TopologyCellsFromCurveComponentObsolete()
          : base("Topology of Cells From curve", "CellsTopo",
              "Output the relations between cells, for example 2D Voronoi, same edges or same points",
              "Nautilus", "Topology")
        {
        }

        /// <summary>
        /// Hidden keeps the component off the toolbar, while documents that already contain it
        /// still load through its Guid.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Cells", "C", "Cells as curve (Polyline, PolyCurve, PolylineCurve)", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Add Points", "P", "Add points as relations", GH_ParamAccess.item, false);
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance", GH_ParamAccess.item, 0.01);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Relations Between Cells", "FF", "Relations Between Cells/Faces, branch(i){list of cell/faces}", GH_ParamAccess.tree);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Curve> cells = new List<Curve>();

            if (!DA.GetDataList(0, cells))
                return;


            bool addPoints = false;
            DA.GetData(1, ref addPoints);

            var tolerance = 0.01;
            DA.GetData(2, ref tolerance);

            // Only Item1 of the returned tuple reaches an output. The other items are computed but
            // not shown.
            var dataTrees = TopologyTools.RelationBetweenCellsCurve(
            cells,
            addPoints,
            tolerance);

            // Setting Outputs
            DA.SetDataTree(0, dataTrees.Item1);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.TopologyCellsFromCurveComponent;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("43DA37FD-7083-4702-A17E-A6F90CA99144"); }
        }
    }
}
