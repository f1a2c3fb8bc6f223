/*
 * Builds a shared topology from closed curves that form adjacent cells, as a Grasshopper
 * component. TopologyTools.TopologyOfConnectedCurveCells returns six results through out
 * parameters: the points, point indices per cell, edge curves, point indices per edge, edge
 * indices per face, and face indices per edge. SolveInstance sets these on outputs 0 to 5 in that
 * order. The curves are passed on without filtering.
 */
using Grasshopper;
using Grasshopper.Kernel;
using ELDEREX;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Nautilus
{
    public class TopologyFromConnectedClosedPolylineComponent : GH_Component
    {
        public TopologyFromConnectedClosedPolylineComponent()
          : base("Topology From Connected Closed Polycurves", "TopoCells",
              "Output the topology of connected cells, don't use it with more than 10 000 cells, use the Topology Of Dual Mesh",
              "Nautilus", "Topology")
        {
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }


        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Cells", "C", "Cells as Polycurve/Polyline", GH_ParamAccess.list);
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance", GH_ParamAccess.item, 0.01);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "P", "Points", GH_ParamAccess.list);
            // The two outputs named "Points Index" are told apart only by nickname: FP is per cell
            // and EP is per edge. Both index into the Points output.
            pManager.AddIntegerParameter("Points Index", "FP", "Point index for each Face/Branch of DataTree", GH_ParamAccess.tree);
            pManager.AddCurveParameter("Edges", "E", "Edges as curves", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Points Index", "EP", "Point index for each Edge/Curve of DataTree", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("Edge Index Per Face", "FE", "Edge Index for each Face", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("Edge Face", "EF", "Face Index for each Edge", GH_ParamAccess.tree);
        }


        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Curve> cells = new List<Curve>();
            if (!DA.GetDataList(0, cells))
                return;
            double tol = 0.01;
            DA.GetData(1, ref tol);

            // The out parameters must stay in the same order as the outputs registered above,
            // because they are written by position from 0 to 5.
            TopologyTools.TopologyOfConnectedCurveCells(cells, tol, out List<Point3d> points, out DataTree<int> polyCurvePoint, out List<Curve> edges,
                out DataTree<int> edgePoint, out DataTree<int> edgeIndexPerFace, out DataTree<int> facesIndexPerEdge);

            DA.SetDataList(0, points);
            DA.SetDataTree(1, polyCurvePoint);
            DA.SetDataList(2, edges);
            DA.SetDataTree(3, edgePoint);
            DA.SetDataTree(4, edgeIndexPerFace);
            DA.SetDataTree(5, facesIndexPerEdge);
        }

        protected override Bitmap Icon => Properties.Resources.TopologyFromConnectedClosedPolylineComponent;

        public override Guid ComponentGuid
        {
            get { return new Guid("BC5A0A25-80F9-4A87-9A1A-D9B1930B9D92"); }
        }
    }
}
