/*
 * Tabs closed planar polylines with a finger-joint object and returns the contours, negative
 * curves and planes as trees, with no solids or custom preview. SolveInstance reads seven inputs
 * by position and builds a PlanarPolygonWithTabs with one hundredth of the tolerance. Depending on
 * the Method input, it then calls either the union-based tabbing or GetTabed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using ELDEREX;
using Rhino.Geometry;

namespace Nautilus
{
    public class TabsMakeComponent : GH_Component
    {
        protected override Bitmap Icon => Properties.Resources.tabs_Make;


        public override GH_Exposure Exposure
        {
            get
            {
                // A licence level of 0 hides the component; levels with an absolute value of 1 or
                // more show it in the fourth ribbon group.
                if (Math.Abs(SingletonLicence.Instance.GetLicenceLevel()) < 1)
                {
                    return GH_Exposure.hidden;
                }

                return GH_Exposure.quarternary;
            }
        }

        public override Guid ComponentGuid => new Guid("92B76CDD-B24C-440A-A827-62F347E60834");

        public TabsMakeComponent() : base("Make Finger Joint", "FingerJoint",
            "Make Finger Joint on polygon described by closed planar polylines that are counter clockwize (CCW), like the one in RhinoPolyhedra",
            "Nautilus", "Make")
        {
        }

        /// <summary>
        /// SolveInstance reads these inputs by position, 0 to 6, so reordering them here shifts
        /// every index used there.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "C", "Curves as closed planar polylines",
                GH_ParamAccess.list);
            pManager.AddGenericParameter("FingerObject", "Finger",
                "Instance of a Finger Joint object (Regular, Two Fingers or Bits Coded)", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Boolean", "B", "If true, calculate unions of curves", GH_ParamAccess.item,
                true);
            pManager.AddBooleanParameter("Method", "M", "If true that uses added and substracted rectangles",
                GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Clipper", "C", "If true, use clipper instead use Rhino",
                GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("AddCutters", "A", "If true, add lateral cutters", GH_ParamAccess.item, true);
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance used Clipper, divided by 10 for Rhino",
                GH_ParamAccess.item, 0.01);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Contours", "C", "Contours for a face in each branch",
                GH_ParamAccess.tree);
            pManager.AddCurveParameter("Negative", "N", "Negative curves", GH_ParamAccess.tree);
            pManager.AddPlaneParameter("Planes", "P", "Plane for a face in each branch",
                GH_ParamAccess.tree);

            // Only the Planes output hides its preview; contours and negatives still draw in the
            // viewport.
            pManager.HideParameter(2);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Curve> inputCurves = new List<Curve>();

            if (!DA.GetDataList(0, inputCurves)) return;
            
            TabsAbstract tabsMake = null;
            IGH_Goo goo = null;
            // An unconnected or non-castable Finger input leaves tabsMake null, and it is passed
            // on as null to whichever tabbing call runs.
            if (DA.GetData(1, ref goo))
            {
                TabsAbstract tabsAbstract = null;
                if (goo != null && goo.CastTo(out tabsAbstract)) tabsMake = tabsAbstract;
            }

            bool boolean = true;
            DA.GetData(2, ref boolean);

            bool bUsingCurves = true;
            DA.GetData(3, ref bUsingCurves);

            bool bClipper = true;
            DA.GetData(4, ref bClipper);

            bool addCutters = true;
            DA.GetData(5, ref addCutters);

            double tolerance = 0.01;
            DA.GetData(6, ref tolerance);

            // With the default tolerance of 0.01 the polygon gets 0.0001, while the tabbing calls
            // receive 0.01.
            PlanarPolygonWithTabs polygonWithTabs = new PlanarPolygonWithTabs(inputCurves, tolerance / 100.0);
            Tuple<DataTree<Curve>, DataTree<Plane>, DataTree<Curve>> res = null;
            // Method true uses the union-based routine with the chosen cutter option and corner
            // tabs off. False uses GetTabed, which takes neither the cutter nor the corner option.
            if (bUsingCurves)
            {
                res = polygonWithTabs.GetTabedUsingUnion(tabsMake, tolerance, bClipper, addCutters, boolean, false);
            }
            else
            {
                res = polygonWithTabs.GetTabed(tabsMake, tolerance, bClipper, boolean);
            }

            // Item3 holds the negatives and Item2 the planes, so they go to outputs 1 and 2 in
            // swapped order.
            DA.SetDataTree(0, res.Item1);
            DA.SetDataTree(1, res.Item3);
            DA.SetDataTree(2, res.Item2);
        }
    }
}
