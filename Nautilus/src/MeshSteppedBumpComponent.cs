/*
 * Grasshopper component that displaces a mesh in steps from per-vertex weights, using the dual
 * mesh. SolveInstance reads the mesh and the weights, and pads the weights with zeros when their
 * count differs from the vertex count. It then passes the weights through MathTools.Scale with min
 * and max, and hands them to DualMeshTools.GetSteppedDualMesh along with the step count, a base
 * value of min minus 0.5 and a roundness. The stepped mesh is the only output.
 */
using System;
using System.Collections.Generic;

using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;
// <Custom using>
using ELDEREX;
// </Custom using>
namespace Nautilus
{
    public class MeshSteppedBumpComponent : GH_Component
    {
        public MeshSteppedBumpComponent()
          : base("Mesh Stepped Bump", "StepBump", "Displace/Bump a mesh using the dual mesh and weights on vertices", "Nautilus", "Mesh")
        {
        }

        public override GH_Exposure Exposure
        {
            get
            {
                if (ELDEREX.SingletonLicence.Instance.GetLicenceLevel() < 1) return GH_Exposure.hidden;
                return GH_Exposure.senary;
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.item);
            pManager.AddNumberParameter("Values", "Wv", "Values/Weights on each mesh vertex", GH_ParamAccess.list);
            pManager.AddNumberParameter("MinBump", "Min", "Min bump value", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("MaxBump", "Max", "Min bump value", GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter("nSteps", "N", "Number of steps [1,20]", GH_ParamAccess.item, 5);
            pManager.AddNumberParameter("RoundNess", "R", "Roundness of hexagon [0, 0.5], will be visible after subdivision", GH_ParamAccess.item, 0.25);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.item);
        }


        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (ELDEREX.SingletonLicence.Instance.GetLicenceLevel() < 1)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Licence < 1 => Component will output partial results");
            }
            Mesh? mesh = null;
            if (!DA.GetData(0, ref mesh)) return;
            List<double> Weights = new List<double>(); if (!DA.GetDataList(1, Weights)) return;

            // FillListRepeat is called for any mismatch, longer lists included, with the vertex
            // count as target length and 0 as fill value. The warning is still raised either way.
            if (Weights.Count != mesh.Vertices.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The number of weights must be the same as the number of vertices Number Weights =" + Weights.Count.ToString()
                    + " vs Number of Vertices=" + mesh.Vertices.Count.ToString()+ " if list of weights is less, 0 will be added");
                Weights= Tools.FillListRepeat(Weights, mesh.Vertices.Count, 0);
            }

            double min = 0; DA.GetData(2, ref min);
            // The local default of 0 only matters if GetData fails, because input 3 registers a
            // default of 1.
            double max = 0; DA.GetData(3, ref max);
            // nStep and roundness are passed on without clamping to the ranges named in their
            // descriptions.
            int nStep = 5; DA.GetData(4, ref nStep);
            double roundnedss = 0.2; DA.GetData(5, ref roundnedss);

            // The fourth argument is derived from min: with min 0 it is -0.5, and with min 2 it is
            // 1.5.
            DA.SetData(0, DualMeshTools.GetSteppedDualMesh(mesh, ELDEREX.MathTools.Scale(Weights, min, max),nStep,min-0.5, roundnedss));
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.MeshSteppedBump;

        public override Guid ComponentGuid => new Guid("17F1E0F0-A41D-4B86-A0C4-3859057EAA5B");
    }
}
