/*
 * Produces slit curves for closed planar curves through MakeSlits.MakeSlitsOnCurve1, one output
 * branch per explored curve. SolveInstance keeps only non-null, valid, planar curves, warning
 * about the rest, and extends the thickness list cyclically until it covers them. It then picks
 * either every filtered curve or one index, and for each passes the whole curve and thickness
 * lists along with that index.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using ELDEREX;
using Nautilus.Properties;
using static System.Math;

namespace Nautilus.Various
{
    public class RegionSlitsLDComponent : GH_Component
    {
        public RegionSlitsLDComponent()
            : base("Region Slits Ext", "RegionSlitsExt",
                "This tool outputs paired slits into planar regions so that they can be inserted into each other. This algorithm takes into account the angle of intersection and it outputs cuts that " +
                " could be done with a 2D cutting tool",
                "Nautilus", "Make")
        {
        }

        public override GH_Exposure Exposure
        {
            get
            {
                // Hidden when the absolute licence level is below 1, so a level of -2 still shows
                // it.
                if (Abs(SingletonLicence.Instance.GetLicenceLevel()) < 1)
                    return GH_Exposure.hidden;
                return GH_Exposure.primary;
            }
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "C", "Curves that are closed and planar", GH_ParamAccess.list);
            var thicknessIndex = pManager.AddNumberParameter("Thicknesses", "Th",
                "Thickness for each curve, or repeat of the values", GH_ParamAccess.list);
            pManager[thicknessIndex].Optional = true;
            pManager.AddIntegerParameter("Index", "I", "Index to explore, if no index, all indexes will be done",
                GH_ParamAccess.item, -1);
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance", GH_ParamAccess.item, 0.01);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "C", "Curves with slits in a DataTree", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Thicknesses", "Th", "Thickness for each curve in a DataTree",
                GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var rawCurves = new List<Rhino.Geometry.Curve>();
            if (!DA.GetDataList(0, rawCurves)) return;
            var curves = new List<Rhino.Geometry.Curve>();
            // Warnings quote the position in the raw list, while later indices refer to the
            // filtered list, so the two differ once a curve is dropped.
            for (var i = 0; i < rawCurves.Count; i++)
                if (rawCurves[i] != null && rawCurves[i].IsValid && rawCurves[i].IsPlanar())
                    curves.Add(rawCurves[i]);
                else
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        "Curve n°" + i + " has a problem, null, not valid or planar");

            var thickness = new List<double>();
            DA.GetDataList(1, thickness);
            // Thicknesses are optional, but with none given the method returns with no output.
            if (thickness.Count == 0) return;
            if (thickness.Count < curves.Count)
                // complete by repeating the values
                for (var i = 0;
                     i < 10000;
                     i++)
                {
                    // Appends earlier values in order: thicknesses [2, 3] for five curves grow to
                    // [2, 3, 2, 3, 2], stopping once the count reaches the curve count.
                    thickness.Add(thickness[i]);
                    if (thickness.Count >= curves.Count) break;
                }

            var index = -1;
            DA.GetData(2, ref index);
            var indexes = new List<int>();
            // A negative index (the default -1) explores every curve; otherwise it wraps, so index
            // 6 with 4 curves explores curve 2.
            if (index < 0)
                for (var i = 0; i < curves.Count; i++)
                    indexes.Add(i);
            else
                indexes.Add(index % curves.Count);

            var tolerance = 0.01;
            DA.GetData(3, ref tolerance);

            // create outputs
            var outCurves = new DataTree<Rhino.Geometry.Curve>();
            var outThicknesses = new DataTree<double>();
            foreach (var i in indexes)
            {
                // output cutted curves
                outCurves.AddRange(MakeSlits.MakeSlitsOnCurve1(curves, thickness, i, tolerance),
                    new GH_Path(i));
                // Both trees use path {i}, so each slit branch lines up with its curve's
                // thickness.
                outThicknesses.Add(thickness[i], new GH_Path(i));
            }

            DA.SetDataTree(0, outCurves);
            DA.SetDataTree(1, outThicknesses);
        }

        protected override Bitmap Icon => Resources.NewComponent;

        public override Guid ComponentGuid => new Guid("698CD5E8-4C0E-4A28-8CAF-D9CEFB98CBC3");
    }
}
