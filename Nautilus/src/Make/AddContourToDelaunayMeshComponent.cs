/*
 * Grasshopper component that reads a mesh, a plane, a closed border curve, a point spacing and a
 * polyline tolerance, and hands them all to MeshTools.AddContourOnDrape, then outputs the mesh it
 * returns. Only the mesh and the curve are required. A missing plane falls back to world XY, a
 * missing spacing to 0.1 and a missing tolerance to 0.01.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Nautilus;
using Rhino.FileIO;
using Rhino.Geometry;
using System;
using System.Drawing;
using ELDEREX;
using Grasshopper.Documentation;
using Rhino.Display;

namespace Nautilus.Make
{
    /// <summary>
    /// Add a closed contour to a Delaunay mesh (drape)
    /// </summary>
    public class AddContourToDelaunayMeshComponent : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the AddContourToDelaunayMeshComponent class.
        /// </summary>
        public AddContourToDelaunayMeshComponent() : base("Add Contour To Delaunay Mesh", "AddContourToDelaunayMesh",
              "Add a Closed Contour To a Delaunay Mesh",
              "Nautilus", "Make")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        /// <summary>
        /// Registration order fixes the indices that SolveInstance reads: 0 mesh, 1 plane, 2 curve,
        /// 3 distance, 4 tolerance. Reordering these inputs would make the GetData calls read the
        /// wrong values.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Delaunay Mesh", "Mesh", "Delaunay Mesh", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane", "Pln", "Plane that delimit the model, by default XY plane, must be the same as the one used for Delaunay", GH_ParamAccess.item, Plane.WorldXY);
            pManager.AddCurveParameter("Border", "Border", "Border of the mold as a closed curve", GH_ParamAccess.item);
            pManager.AddNumberParameter("Distance", "Dist", "Distance between points on the border, default 0.1", GH_ParamAccess.item, 0.1);
            pManager.AddNumberParameter("Tolerance", "Tol", "Tolerance used for transforming curve to polyline, default 0.01", GH_ParamAccess.item, 0.01);

        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Drape", "Drape", "Drape as a mesh", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {

            // Mesh and curve have no fallback, so a missing value ends the solve with no output.
            // The other three inputs keep their local defaults when GetData fails.
            Mesh drape = null; if (!DA.GetData(0, ref drape)) return;
            Plane plane = Plane.WorldXY; DA.GetData(1, ref plane);
            Curve crv = null; if (!DA.GetData(2, ref crv)) return;
            var dist = 0.1; DA.GetData(3, ref dist);
            var tolerance = 0.01; DA.GetData(4, ref tolerance);
            // The inputs go through unchanged, and the result is output as returned, with no null
            // or validity check in between.
            Mesh newDrape = MeshTools.AddContourOnDrape(drape, plane, crv, dist, tolerance);
            DA.SetData(0, newDrape);


        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.MeshCutDrape;
        public override Guid ComponentGuid => new Guid("B7809553-202F-497A-A21D-D6F784D7C64A");
    }
}
