/*
 * Reads a list of closed planar polylines and the tab settings, builds a PlanarPolygonWithTabs
 * from the curves and a TabsRegular from the tab dimensions, then asks the polygon for tabbed
 * outlines through GetTabedUsingUnion. The contour and cutter trees in that result pass through
 * the licence singleton before output, while the plane tree is output directly. The component is
 * kept off the toolbar.
 */
using System.Collections.Generic;
using System.Drawing;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using GH_IO;
using Rhino;
using Rhino.Geometry;
using System;
using Rhino.Geometry.Collections;
using Rhino.Collections;
using ELDEREX;


namespace Nautilus
{
    public class MakeTabsComponent2_obsolete : GH_Component
    {
        public MakeTabsComponent2_obsolete()
          : base("Make Tabs2", "Tabs2", "Make tabs on polygon described by closed planar polylines that are counter clockwize (CCW), like the one in RhinoPolyedra", "Nautilus", "Make")
        {
        }

        /// <summary>
        /// Returns hidden whatever licence level comes back, so the component stays off the
        /// toolbar, although definitions that already contain it can still load it.
        /// </summary>
        public override GH_Exposure Exposure { get { int level = SingletonLicence.Instance.GetLicenceLevel(); return GH_Exposure.hidden; } }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "C", "Curves as closed planar polylines", GH_ParamAccess.list);

            pManager.AddNumberParameter("Thickness", "Th", "Sheet thickness", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("TabLength", "TL", "Tab lengths", GH_ParamAccess.item, 0.5);
            pManager.AddNumberParameter("TabWidth", "TW", "Tab width", GH_ParamAccess.item, 2);
            pManager.AddBooleanParameter("Intersecton", "I", "If true, calculate unions of curves ", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Clipper", "C", "If true, cuse clipper instead use Rhino", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("AddLAteral", "C", "If true, add lateral cutters", GH_ParamAccess.item, true);

            pManager.AddNumberParameter("Tolerance", "T", "Tolerance used Clipper, divided by 10 for Rhino",
                GH_ParamAccess.item, 0.01);

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Contours", "C", "Contours for a face in each branch", GH_ParamAccess.tree);
            pManager.AddCurveParameter("Negative", "N", "Cutters", GH_ParamAccess.tree);
            pManager.AddPlaneParameter("Planes", "P", "Plane for a face in each branch", GH_ParamAccess.tree);

            // Stops the plane output from drawing in the viewport preview by default.
            pManager.HideParameter(2);
        }

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid("C5608BBD-0655-49BE-9069-D3997F5F31F1");

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Curve> curves = new List<Curve>();
            // Only the curve list is required; every other input keeps its local default if its
            // read fails.
            if (!DA.GetDataList(0, curves)) return;

            double e = 1;
            DA.GetData(1, ref e);

            double ratioL = 0.5;
            DA.GetData(2, ref ratioL);

            double ratioW = 2;
            DA.GetData(3, ref ratioW);

            bool interSection = true;
            DA.GetData(4, ref interSection);

            bool useClipper = true;
            DA.GetData(5, ref useClipper);

            bool addLateral = true;
            DA.GetData(6, ref addLateral);

            double tol = 0.01;
            DA.GetData(7, ref tol);

            // The polygon receives tol / 100 (0.01 gives 0.0001), while GetTabedUsingUnion below
            // receives the full tol.
            PlanarPolygonWithTabs p = new PlanarPolygonWithTabs(curves, tol / 100);
            // The argument order here is width, length, thickness, which differs from the input
            // order of thickness, length, width.
            TabsRegular rr = new TabsRegular(ratioW, ratioL, e);

            // The final false is a fixed argument with no matching input. The outputs below take
            // Item1 as contours, Item2 as planes and Item3 as cutters.
            var r = p.GetTabedUsingUnion(rr, tol, useClipper, addLateral, interSection, false);

            DA.SetDataTree(0,
                SingletonLicence.Instance.ApplyLicenceToDataTreeOfCurves(r.Item1, 1));
            DA.SetDataTree(1, SingletonLicence.Instance.ApplyLicenceToDataTreeOfCurves(r.Item3, 1));
            DA.SetDataTree(2, r.Item2);
        }
    }
}
