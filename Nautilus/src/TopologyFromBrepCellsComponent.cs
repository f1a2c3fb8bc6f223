/*
 * Finds which Brep cells are related to one another as a Grasshopper component. It reads the
 * cells, two flags asking for shared edges and vertices to be added as relations, and a tolerance.
 * All four go unchanged to TopologyTools.RelationBetweenCellsBrepPoints, whose integer tree is the
 * only output.
 */
using Grasshopper.Kernel;
using ELDEREX;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Nautilus
{
    public class TopologyFromBrepCellsComponent : GH_Component
    {
        public TopologyFromBrepCellsComponent()
          : base("Topology From Brep Cells Component", "BrepCellsTopo",
              "Relations between individual Brep cells, for example 3D Voronoi cells, face center is always taken into account, you can add edge and vertex/point",
              "Nautilus", "Topology")
        {
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Cells", "C", "Cells as Brep", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Add Edges", "E", "Add edges as relations", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Add Vertex", "V", "Add points as relations", GH_ParamAccess.item, false);
            // The tolerance is passed on without any check, so zero or negative values reach
            // TopologyTools as given.
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance", GH_ParamAccess.item, 0.01);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Relations Between Cells", "FF", "Relations Between Cells/Faces, branch(i){list of faces}", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Brep> cells = new List<Brep>();
            // If the cell list cannot be read, the component returns without setting any output.
            if (!DA.GetDataList(0, cells))
                return;

            bool edge = false;
            DA.GetData(1, ref edge);
            bool vertex = false;
            DA.GetData(2, ref vertex);
            double tol = 0.01;
            DA.GetData(3, ref tol);

            DA.SetDataTree(0, TopologyTools.RelationBetweenCellsBrepPoints(cells, edge, vertex, tol));
        }

        protected override Bitmap Icon => Properties.Resources.TopologyFromBrepCellsComponent;

        public override Guid ComponentGuid
        {
            get { return new Guid("A119B774-010B-42B1-84DD-0E42D8CFA188"); }
        }
    }
}
