/*
 * Builds slit curves for a set of closed planar curves in one pass through MakeSlitsV2.
 * SolveInstance filters out null, invalid or non-planar curves with a warning for each, extends
 * the thickness list cyclically to match the remaining curves, then constructs a single
 * MakeSlitsV2 from curves, thicknesses and tolerance. The cut sheets, thicknesses and planes are
 * read from that one instance into three tree outputs. There is no index input, so all curves are
 * handled together.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using ELDEREX;
using ELDEREX.Make;
using Nautilus.Properties;
using static System.Math;

namespace Nautilus.Various
{
    public class RegionSlitsV2Component1 : GH_Component
    {
        public RegionSlitsV2Component1()
            : base("Region Slits Ext V2", "RegionSlitsExtV2",
                "This tool outputs paired slits into planar regions so that they can be inserted into each other. This algorithm takes into account the angle of intersection and it outputs cuts that " +
                " could be done with a 2D cutting tool",
                "Nautilus", "Make")
        {
        }

        public override GH_Exposure Exposure
        {
            get
            {
                // Uses the raw licence level, not its absolute value, so any negative level hides
                // the component.
                if (SingletonLicence.Instance.GetLicenceLevel() < 1)
                    return GH_Exposure.hidden;
                return GH_Exposure.secondary;
            }
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "C", "Curves that are closed and planar", GH_ParamAccess.list);
            var thicknessIndex = pManager.AddNumberParameter("Thicknesses", "Th",
                "Thickness for each curve, or repeat of the values", GH_ParamAccess.list);
            pManager[thicknessIndex].Optional = true;
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance", GH_ParamAccess.item, 0.01);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "C", "Curves with slits in a DataTree", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Thicknesses", "Th", "Thickness for each curve in a DataTree",
                GH_ParamAccess.tree);
            pManager.AddPlaneParameter("Planes", "Pln", "Plane for each sheet", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Below level 1 the error is added, but solving still continues to the end.
            if (SingletonLicence.Instance.GetLicenceLevel() < 1)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    "Licence < 1 => Component will output partial results");
            var rawCurves = new List<Rhino.Geometry.Curve>();
            if (!DA.GetDataList(0, rawCurves)) return;
            var curves = new List<Rhino.Geometry.Curve>();
            // Warning indices count positions in the raw input list, including curves that are
            // later dropped.
            for (var i = 0; i < rawCurves.Count; i++)
                if (rawCurves[i] != null && rawCurves[i].IsValid && rawCurves[i].IsPlanar())
                    curves.Add(rawCurves[i]);
                else
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        "Curve n°" + i + " has a problem, null, not valid or planar");

            var thickness = new List<double>();
            DA.GetDataList(1, thickness);
            // No thicknesses means an early return with no outputs; [1.5] for three curves grows
            // to [1.5, 1.5, 1.5].
            if (thickness.Count == 0) return;
            if (thickness.Count < curves.Count)
                // complete by repeating the values
                for (var i = 0;
                     i < 10000;
                     i++)
                {
                    thickness.Add(thickness[i]);
                    if (thickness.Count >= curves.Count) break;
                }

            var tolerance = 0.01;
            DA.GetData(2, ref tolerance);

            // The trailing 0.001 is a fixed argument passed alongside the user tolerance; the
            // three getters below are called in order on this same instance.
            var m = new MakeSlitsV2(curves, thickness, tolerance, 0.001);
            DA.SetDataTree(0, m.GetCuttedSheets());
            DA.SetDataTree(1, m.GetThicknesses());
            DA.SetDataTree(2, m.GetPlanes());
        }

        protected override Bitmap Icon => Resources.NewComponent;

        public override Guid ComponentGuid => new Guid("3C8202E2-338B-48DD-BFBF-E7683B2FB143");
    }
}
