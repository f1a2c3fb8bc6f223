/*
 * Grasshopper component that forwards a Delaunay mesh, its plane, a closed border curve, a point
 * spacing and a polyline tolerance to ELDEREX.MeshTools.AddContourOnDrape and outputs the mesh it
 * returns. The mesh and the border are required; the other inputs fall back to their defaults.
 */
using System;
using System.Drawing;

using Grasshopper.Kernel;
using Rhino.Geometry;

using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;

using ELDEREX;

namespace Nautilus.Make
{
    public class DraftAddContourToDelaunayMeshComponent : GH_Component
    {

        public DraftAddContourToDelaunayMeshComponent()
          : base("Add Contour To Delaunay Mesh", "AddContourToDelaunayMesh",
            "Add a Closed Contour To a Delaunay Mesh",
            "Nautilus", "Make")
        {
        }


        public override GH_Exposure Exposure => GH_Exposure.tertiary ;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Delaunay Mesh", "Mesh", "Delaunay Mesh", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane", "Pln", "Plane that delimit the model, by default XY plane, must be the same as the one used for Delaunay", GH_ParamAccess.item, Plane.WorldXY);
            pManager.AddCurveParameter("Border", "Border", "Border of the mold as a closed curve",GH_ParamAccess.item);
            pManager.AddNumberParameter("Distance", "Dist", "Distance between points on the border, default 0.1", GH_ParamAccess.item,0.1);
            pManager.AddNumberParameter("Tolerance", "Tol", "Tolerance used for transforming curve to polyline, default 0.01", GH_ParamAccess.item,0.01);

        }


        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Drape", "Drape", "Drape as a mesh", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh meshIn = null;
            if (!DA.GetData(0, ref meshIn))
            { return; }

            // These defaults match the registered ones; GetData leaves the variable unchanged when
            // it fails, so only a missing mesh or border stops the solve.
            Plane plane = Plane.WorldXY;
            DA.GetData(1, ref plane);

            Curve border = null;             
            if (!DA.GetData(2, ref border))
            { return; }

            double dist = 0.1;
            DA.GetData(3, ref dist);

            double toler = 0.01;
            DA.GetData(4, ref toler);
            
            // Distance and tolerance reach AddContourOnDrape without any range check in this
            // method, and its result is output directly.
            Mesh meshOut = ELDEREX.MeshTools.AddContourOnDrape(meshIn, plane, border, dist, toler);
            DA.SetData(0, meshOut);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.MeshCutDrape;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("B7809553-202F-497A-A21D-D6F784D7C64A"); }
        }
    }
}
