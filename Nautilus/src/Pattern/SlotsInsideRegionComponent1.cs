/*
 * Cuts slots inside closed planar regions. It reads the region curves, guide curves, slot width,
 * lateral spacing, dash ratios, the touch-ends flag, the iteration cap and a precision integer.
 * The precision is clamped and turned into a tolerance relative to the slot width. Everything is
 * passed to one ELDEREX.SlotsInsideRegion instance. Its four getters then fill the four tree
 * outputs in order.
 */
using Grasshopper.Kernel;
using ELDEREX;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace Nautilus.Pattern

{
    /// <summary>
    /// Grasshopper component that cuts dotted or continuous slots inside closed planar regions by
    /// repeatedly offsetting guide curves, delegating the geometry to ELDEREX.SlotsInsideRegion.
    /// </summary>
    public class SlotsInsideRegionComponent1 : GH_Component
    {

        public SlotsInsideRegionComponent1() : base("Slots in Region", "Slots", "Make slots dotted or not inside region using curves that are offsetted, this tool uses Clipper2", "Nautilus", "Pattern")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "C", "Planar closed curves", GH_ParamAccess.list);
            pManager.AddCurveParameter("Guide Curves", "GC", "Curves that are used for guiding the slot, they will be offseted by Slot Width * 2", GH_ParamAccess.list);
            pManager.AddNumberParameter("Width", "W", "Slot Width", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Lateral", "L", "Unitized lateral distance between slots >=1", GH_ParamAccess.item, 1);
            // The default is the single value 1, which the description treats as a continuous
            // slot. Longer lists alternate solid-length and gap-length ratios, both relative to
            // the slot width.
            pManager.AddNumberParameter("Ratio", "R", "Ratio of length of dotted segments, if one value, there is no dot, if more than one value, first one is the ratio of length/Slot Width, second one  ratio of Empty Length/Slot Width..., number of element muts be even", GH_ParamAccess.list, 1);
            pManager.AddBooleanParameter("Touch Ends", "TE", "If true enforce the slots to touch the end of the region curve", GH_ParamAccess.item, false);
            pManager.AddIntegerParameter("Itterations", "Itt", "MAximum number of offsets of guide curve", GH_ParamAccess.item, 100);
            pManager.AddIntegerParameter("Precision", "P", "Integer that is used to calculate tolerance = slot width/precision [5, 1000]", GH_ParamAccess.item, 20);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "C", "Planar closed curves in region", GH_ParamAccess.tree);
            pManager.AddCurveParameter("CurvesOffseted", "Co", "Planar closed curves in region offseted", GH_ParamAccess.tree);
            pManager.AddCurveParameter("Guide Curves", "GC", "Guide vurve for slots", GH_ParamAccess.tree);
            // These indices refer to the three outputs just added, so they must follow those Add
            // calls. Only the Slots output, added afterwards, is previewed by default.
            pManager.HideParameter(0);
            pManager.HideParameter(1);
            pManager.HideParameter(2);
            pManager.AddCurveParameter("Slots", "S", "Slots", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Curve> Curves = new List<Curve>();
            // Curves, guide curves and the ratio list are required. If any of them is missing, the
            // solve ends with no outputs set.
            if (!DA.GetDataList(0, Curves))
                return;

            List<Curve> GuideCurves = new List<Curve>();
            if (!DA.GetDataList(1, GuideCurves))
                return;

            double width = 1;
            DA.GetData(2, ref width);

            double lat = 1;
            DA.GetData(3, ref lat);

            List<double> Ratio = new List<double>();
            if (!DA.GetDataList(4, Ratio))
                return;

            bool touch = false;
            DA.GetData(5, ref touch);

            int Itt = 100;
            DA.GetData(6, ref Itt);

            int P = 20;
            DA.GetData(7, ref P);
            // Clamps the precision to [5, 1000]. For example, 2 becomes 5 and 5000 becomes 1000.
            P = Math.Min(1000, Math.Max(P, 5));

            // The tolerance scales with the slot width. Width 1 with P = 20 gives 0.05, and width
            // 4 with P = 1000 gives 0.004.
            double Tol = width / P;

            // All inputs go to the constructor. The getters below read their results from this
            // same instance.
            ELDEREX.SlotsInsideRegion s1 = new SlotsInsideRegion(Curves, GuideCurves, width, lat, Ratio, touch, Itt, Tol);

            // The output indices follow the registration order: regions, offset regions, guide
            // curves, then slots.
            DA.SetDataTree(0, s1.GetRegions());
            DA.SetDataTree(1, s1.GetRegionsOffseted());
            DA.SetDataTree(2, s1.GetGuideCurves());
            DA.SetDataTree(3, s1.GetSlots());
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Nautilus.Properties.Resources.SlotsInRegion;


        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("842FF7AB-8E79-446B-843E-3BAF82C1B1FA");
    }
}
