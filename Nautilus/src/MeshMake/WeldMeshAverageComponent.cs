/*
 * Welds nearby vertices of one mesh by passing it, with a distance tolerance, to
 * MeshTools.WeldVerticesWithTolerance_Optimized and outputting the returned mesh.
 */
using Grasshopper.Kernel;
using ELDEREX;
using Rhino.Geometry;
using System;

namespace Nautilus.MeshMake
{
    public class WeldMeshAverageComponent : GH_Component
    {
        public WeldMeshAverageComponent()
            : base("Weld and Average the Vertices of a Mesh", "WeldMesh2", "Weld the vertices that are near,This version uses RTree for neighbor searches combined with union-find (disjoint set union) to correctly merge all connected components where vertices are linked by distances ≤ tolerance", "Nautilus", "Mesh") { }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.item);
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance or radius that is used to get near points, points are averaged", GH_ParamAccess.item, 0.001);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Healed Mesh", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh mesh = null;
            // Without a mesh, the solve returns before any output is set.
            if (!DA.GetData(0, ref mesh))
                return;
            // The local default matches the registered default of 0.001, so it only applies when
            // reading the tolerance fails.
            double tolerance = 0.001;
            DA.GetData(1, ref tolerance);

            // No range is applied here; the tolerance reaches the weld call exactly as read.
            DA.SetData(0, MeshTools.WeldVerticesWithTolerance_Optimized(mesh, tolerance));
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.MeshWeldComponent;

        public override Guid ComponentGuid => new Guid("06DB6546-E45B-41CE-A44B-55BC818E8C74");
    }
}
