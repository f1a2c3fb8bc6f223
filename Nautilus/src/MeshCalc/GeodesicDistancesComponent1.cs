/*
 * Reads a mesh, source points, an iteration cap and a time limit, hands them all to a
 * GeodesicWaveFront, and outputs that object's mesh and per-vertex distance list. All computation
 * happens inside the GeodesicWaveFront constructor; this component only gathers inputs and
 * forwards results.
 */
using Grasshopper.Kernel;
using ELDEREX;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace Nautilus.MeshCalc
{
    /// <summary>
    /// Compute geodesic distances on mesh
    /// </summary>
    public class GeodesicDistancesComponent1 : GH_Component
    {
        public GeodesicDistancesComponent1()
          : base("Geodesic Distances", "GeodDist", "Calculate geodesic distance using on the whole mesh  based on the Surazhsky et al. paper (\"Fast Exact Geodesics on Meshes\")", "Nautilus", "xTest")
        { }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.item);
            pManager.AddPointParameter("Points", "Pts", "List of points that will be used as 0 of the distance, points will be projected on mesh", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Limit", "L", "Maximum number of itteration", GH_ParamAccess.item, 200000);
            pManager.AddNumberParameter("Time Limit", "mT", "Time Limit in secondes", GH_ParamAccess.item, 10);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh that is used internally", GH_ParamAccess.item);
            pManager.AddNumberParameter("Distances on Vertex", "Dv", "Distance on each of the mesh vertex", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int inputPlace = 0;
            Mesh mesh = null;
            if (!DA.GetData(inputPlace++, ref mesh))
                return;

            // If the point input supplies nothing, source stays an empty list and is still passed
            // on.
            List<Point3d> source = new List<Point3d>();
            DA.GetDataList(1, source);

            // These locals repeat the registered defaults of 200000 iterations and 10 seconds, so
            // they only matter when reading the input fails.
            int maxNumberOfIteration = 200000;
            DA.GetData(2, ref maxNumberOfIteration);

            double timeLimit = 10.0;    // Time limit in seconds
            DA.GetData(3, ref timeLimit);

            var geo = new GeodesicWaveFront(
                _mesh: mesh,
                _points: source,
                _limitx: maxNumberOfIteration,
                timeLimitInSeconds: timeLimit
            );

            // Output 0 is the mesh held by the GeodesicWaveFront rather than the input mesh, and
            // the distance list is read from that same object.
            DA.SetData(0, geo.mesh);
            DA.SetDataList(1, geo.distancesOnVertice);
        }

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid("E7101D32-2148-4603-A9DF-9EFB87E57E25");
    }
}
