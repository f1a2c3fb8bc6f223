/*
 * Walks a line network and reports the order in which its points and lines are visited. The point
 * list and the integer tree from input 1 go to CurveTools.TraverseNetworkWithOptions, together
 * with the start index and the return-to-start flag. That method returns parallel lists of visited
 * point indices, points, traversed line indices and per-line flip flags. When curves are supplied,
 * the traversed line indices pick those curves, reverse the flagged ones, and chain them into one
 * PolyCurve.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using ELDEREX;
using Rhino.Collections;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using static System.Net.Mime.MediaTypeNames;

namespace Nautilus
{
    public class NetworkTraversalComponent : GH_Component
    {
        public NetworkTraversalComponent()
          : base("Traverse Network", "TraverseNet",
            "Traverses a line network visiting all edges at least once, with options for start node and returning home.",
            "Nautilus", "Topology")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "P", "List of network nodes/points", GH_ParamAccess.list);
            pManager.AddIntegerParameter("CurvePoint", "CP", "DataTree connecting point indices per curve branch", GH_ParamAccess.tree);
            pManager.AddCurveParameter("Curves", "C", "Curves that are used to make the topology", GH_ParamAccess.list);
            // How -1 is handled is left to CurveTools through TraversalSettings.
            pManager.AddIntegerParameter("Start Index", "S", "Starting point index (-1 for automatic selection)", GH_ParamAccess.item, -1);
            pManager.AddBooleanParameter("Return To Start", "R", "Backtrack to starting point after visiting all lines", GH_ParamAccess.item, false);

            // Only the curves are optional. Without them the Path output stays unset, while the
            // four index and point outputs are still filled.
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Ordered Point Indices", "iP", "Ordered list of point indices traversed", GH_ParamAccess.list);
            pManager.AddPointParameter("Ordered Points", "P", "Ordered list of 3D points traversed", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Traversed Line Indices", "iL", "Ordered list of line indices traversed", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Flip Lines", "F", "True if the line direction was flipped during traversal", GH_ParamAccess.list);
            pManager.AddCurveParameter("Path", "Path", "Complete path as polycurve, if all is good just one polycurve", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Point3d> Points = new List<Point3d>();
            List<Curve> Curves = new List<Curve>();
            // GetDataTree replaces this empty structure with the tree read from input 1.
            GH_Structure<GH_Integer> PointCurve = new GH_Structure<GH_Integer>();
            GH_Structure<GH_Integer> CurvePoint = new GH_Structure<GH_Integer>();
            int StartIndex = -1;
            bool backtrack = false;



            if (!DA.GetDataList(0, Points)) { return; }
            if (!DA.GetDataTree(1, out PointCurve)) { return; }
            // The result isn't checked. A missing list leaves Curves empty, which ends the solve
            // before the path is built.
            DA.GetDataList(2, Curves);

            DA.GetData(3, ref StartIndex);
            DA.GetData(4, ref backtrack);



            // Converted because the traversal method takes a DataTree<int> rather than the
            // Grasshopper wrapper types.
            DataTree<int> PointCurve_int = GrasshopperTools.ConvertToDataTree(PointCurve);

            CurveTools.TraversalSettings settings = new CurveTools.TraversalSettings
            {
                StartPointIndex = StartIndex,
                ReturnToStart = backtrack
            };

            CurveTools.TraverseNetworkWithOptions(
                Points,
                PointCurve_int,
                settings,
                out List<int> orderedPointIndices_Topo,
                out List<Point3d> orderedPoints_Topo,
                out List<int> traversedLineIndices_Topo,
                out List<bool> flippedLines_Topo
            );

            DA.SetDataList(0, orderedPointIndices_Topo);
            DA.SetDataList(1, orderedPoints_Topo);
            DA.SetDataList(2, traversedLineIndices_Topo);
            DA.SetDataList(3, flippedLines_Topo);

            // The Path output stays unset when no curves were given.
            if (Curves.Count == 0) { return; }

            PolyCurve pc = new PolyCurve();

            // The traversed-index list and the flip list are parallel: entry i of each describes
            // the same step. For example, indices [3, 1] with flags [false, true] append Curves[3]
            // as it is, then Curves[1] reversed.
            for (int i = 0; i < traversedLineIndices_Topo.Count; i++)
            {
                // j indexes the curve list directly, so Curves must be in the same order as the
                // lines the topology tree was built from.
                int j = traversedLineIndices_Topo[i];
                // The copy lets Reverse act on a duplicate rather than on the curve read from the
                // input.
                Curve c = Curves[j].DuplicateCurve();
                if (flippedLines_Topo[i])
                    c.Reverse();

                pc.Append(c);
            }

            DA.SetData(4, pc);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.TraverseNetwork;

            }
        }

        public override Guid ComponentGuid => new Guid("B7A81E93-8C21-4A59-B4B2-1B59C998FDF2");
    }
}
