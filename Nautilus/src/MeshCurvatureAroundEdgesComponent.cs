/*
 * Estimates a rough curvature at both ends and along the sides of each mesh edge through
 * MeshToolsMeasure, optionally rescaling both lists with MathTools.Scale. Every topology edge is
 * also output as a line, kept hidden so only the numbers show by default.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using ELDEREX;
using Nautilus.Properties;
using Rhino.Geometry;

namespace Nautilus
{
    public class MeshCurvatureAroundEdgesComponent : GH_Component
    {
        public MeshCurvatureAroundEdgesComponent()
            : base("Mesh Curvature Edges",
                "CurvatureEdge",
                "Evaluate a rought estimate of curvature on the extremities of edges" +
                " and on the sides," +
                " it  uses Normals at extremities and faces normals for the sides",
                "Nautilus",
                "MeshCalc")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Unitize", "U", "If true values will be unitized", GH_ParamAccess.item, true);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("C Ext", "CEe", "Curvature on extremities", GH_ParamAccess.list);
            pManager.AddNumberParameter("C Lat", "CLe", "Lateral Curvature", GH_ParamAccess.list);
            pManager.AddLineParameter("Edges", "Le", "Edges represented as lines (hidden)", GH_ParamAccess.list);
            // Hides output 2 in the Rhino viewport while still letting the lines flow downstream.
            pManager.HideParameter(2);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh mesh = null;
            if (!DA.GetData(0, ref mesh)) return;
            bool unitize = true;
            DA.GetData (1, ref unitize);
            List<double> curvatureOnEnd = MeshToolsMeasure.GetCurvatureOnEndOfEdges(mesh);
            List<double> curvatureLateral = MeshToolsMeasure.GetCurvatureOnLateralEdges(mesh);
            // Each list is passed to MathTools.Scale on its own, so the two outputs are not
            // brought onto a shared scale by this step.
            if (unitize)
            {
                curvatureOnEnd = MathTools.Scale(curvatureOnEnd);
                curvatureLateral = MathTools.Scale(curvatureLateral);
            }
            
            DA.SetDataList(0, curvatureOnEnd);
            DA.SetDataList(1, curvatureLateral);

            List<Line> lines = new List<Line>();

            // Lines are added in topology-edge order, so line i is topology edge i.
            for (int i = 0; i < mesh.TopologyEdges.Count; i++)
            {
                lines.Add (mesh.TopologyEdges.EdgeLine(i));
            }
            
            DA.SetDataList(2, lines);
        }

        protected override System.Drawing.Bitmap Icon => Resources.MeshCurvatureAroundEdge;

        public override Guid ComponentGuid => new Guid("AAB371FA-3F25-4F03-A0BD-5DF176598850");
    }
}
