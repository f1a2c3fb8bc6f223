/*
 * Grasshopper component that returns an oriented bounding box for a set of geometry, plus the
 * box's plane as a second output. It samples points from the geometry at a tolerance and passes
 * them to PCATools.ComputeOBBFromPoints.
 */
using ELDEREX;
using Rhino;
using Rhino.Geometry;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace Nautilus.Various
{
    public class OrientedBoundingBoxComponent1 : GH_Component
    {
        public OrientedBoundingBoxComponent1() : base("Oriented Bounding Box PCA", "OBB PCA", "Create an Oriented Bounding Box using PCA (Principal Component Analysis) of points", "Nautilus", "Various") { }
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Objects", "Objects", "Objects that will be used", GH_ParamAccess.list);
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance used to extract points from geometry, Mesh Points are used, Curves are divided using Tolerance", GH_ParamAccess.item, 0.1);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBoxParameter("Box", "Box", "Bounding Box", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane", "Pln", "Plane", GH_ParamAccess.item);
            // The plane output is hidden in the viewport.
            pManager.HideParameter(1);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<IGH_GeometricGoo> objects = new List<IGH_GeometricGoo>();
            // Without input objects the solve returns before any output is set.
            if (!DA.GetDataList(0, objects))
                return;

            double tolerance = 0.1;
            // The tolerance defaults to 0.1 and is handed to GetPointsFromIGH_geometry as is.
            DA.GetData(1, ref tolerance);

            //Step 1: Extract Points
            List<Point3d> points = GrasshopperTools.GetPointsFromIGH_geometry(objects, tolerance);

            //Step 2: Compute OBB / Bbox
            Box worldBox = PCATools.ComputeOBBFromPoints(points);

            DA.SetData(0, worldBox);
            // The plane output is taken from the same Box, so it always matches the box's
            // orientation and axes.
            DA.SetData(1, worldBox.Plane);
        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.OrientedBoundingBoxPCA;
        public override Guid ComponentGuid => new Guid("D887357B-BD90-445B-A11D-04F904EECD12");
    }
}
