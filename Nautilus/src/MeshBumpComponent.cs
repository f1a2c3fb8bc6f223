/*
 * Exposes a vertex bump operation as a Grasshopper component. It collects a mesh, a list of
 * per-vertex values and a min/max range, and returns the mesh that MeshTools.BumpMesh builds from
 * them. The mesh and the value list are both required. The range falls back to the registered
 * defaults 0 and 1 when those inputs are not connected.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using ELDEREX;

namespace Nautilus
{
    public class MeshBumpComponent : GH_Component
    {

        // ----------------------------------------------------------------
        public MeshBumpComponent() : base("Mesh Bump", "MeshBump", "Move each vertex of a mesh according to the value on each vertex", "Nautilus", "Mesh")
        {

        }

        // ----------------------------------------------------------------
        public override GH_Exposure Exposure => GH_Exposure.senary;

        // ----------------------------------------------------------------
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.item);
            // Inputs 0 and 1 are not optional, so an unconnected value list leaves the component
            // without output.
            pManager.AddNumberParameter("Weights on Vertices", "Wv", "Values on each vertex, values will be remapped to [Min Max] defined on the 2 others parameters", GH_ParamAccess.list);
            pManager.AddNumberParameter("MinBump", "Min", "Min bump value", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("MaxBump", "Max", "Max bump value", GH_ParamAccess.item, 1);
        }

        // ----------------------------------------------------------------
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.item);
        }

        // ----------------------------------------------------------------
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh mesh_in = null;
            if(!DA.GetData(0, ref mesh_in)) { return;}

            List<double> weights = new List<double>();
            // An empty or missing value list stops the solve here, before BumpMesh is called.
            if (!DA.GetDataList(1, weights)) { return; }

            double min = 0;
            DA.GetData(2, ref min);

            // The local 0 is only a start value; GetData overwrites it with the registered default
            // 1 when nothing is wired in.
            double max = 0;
            DA.GetData(3, ref max);

            // The values are passed untouched, so any remapping into [min, max] is left to
            // BumpMesh.
            DA.SetData(0, MeshTools.BumpMesh(mesh_in, weights, min, max));
        }

        // ----------------------------------------------------------------
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.MeshBumpComponent;
            }
        }

        // ----------------------------------------------------------------
        public override Guid ComponentGuid => new Guid("49751340-FD10-4ACB-987E-0F0BDCD30F24");

    }
}
