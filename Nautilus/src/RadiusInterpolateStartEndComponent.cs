/*
 * Samples radii along a set of curves as a Grasshopper component. It drops null or invalid curves,
 * then pads the per-curve start-radius, end-radius and alpha lists so each curve has a value.
 * These go, with point spacing, power and the transition-shape flag, to
 * TreeRadius.RadiusesStartEnd. The three lists in the returned tuple become the Centers, Radius
 * and Alphas outputs, in that order.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using ELDEREX;

namespace Nautilus
{
    public class RadiusInterpolateStartEndComponent : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the RadiusInterpolateStartEndComponent class.
        /// </summary>
        public RadiusInterpolateStartEndComponent()
          : base("Radius Interpolate", "RadiusInterpolate",
              "Interpolate radiuses on a network of curves",
              "Nautilus", "Tree")
        {
        }

        public override GH_Exposure Exposure
        {
            // Always shown in the tertiary group; unlike the licence-gated components, there is no
            // licence check here.
            get { return GH_Exposure.tertiary; }
        }


        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            //7
            pManager.AddCurveParameter("Curves", "C", "Curves", GH_ParamAccess.list);
            pManager.AddNumberParameter("RadiusStart", "Rs", "Radius at start of curve", GH_ParamAccess.list, 1.0);
            pManager.AddNumberParameter("RadiusEnd", "Re", "Radius at end of curve", GH_ParamAccess.list, 1.0);
            pManager.AddNumberParameter("Alphas", "A", "For each curve a coefficient [0, 1]", GH_ParamAccess.list, 1.0);
            pManager.AddNumberParameter("Distance", "D", "Distance between points", GH_ParamAccess.item, 0.1);
            pManager.AddNumberParameter("Power", "N", "Power of the S function for the evolution of radius", GH_ParamAccess.item, 1.0);
            pManager.AddBooleanParameter("Sfunction", "Sf", "If true, radius transition is a S function, if false it is a power function", GH_ParamAccess.item, true);

            // Only inputs 1 to 4 are optional; Power and Sfunction are required but carry
            // defaults.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            //3
            pManager.AddPointParameter("Centers", "P", "Centers", GH_ParamAccess.list);
            pManager.AddNumberParameter("Radius", "R", "Radius at point", GH_ParamAccess.list);
            pManager.AddNumberParameter("Alphas", "A", "Alpha at point", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Curve> inputCurves = new List<Curve>();
            if (!DA.GetDataList(0, inputCurves))
                return;

            List<Curve> curves = new List<Curve>();
            foreach (Curve c in inputCurves)
            {
                // The per-curve lists below are matched to positions in this filtered list, so the
                // k-th start radius, end radius and alpha apply to the k-th valid curve.
                if (c != null && c.IsValid)
                    curves.Add(c);
            }
            if (curves.Count == 0)
                return;

            List<double> sP = new List<double>();
            // If the list cannot be read, a single 1.0 is used, and the padding below spreads it
            // to every curve.
            if (!DA.GetDataList(1, sP))
                sP.Add(1.0);
            // Appends curves.Count copies of the last value. For example, Rs = {2.0} with 3 curves
            // becomes {2.0, 2.0, 2.0, 2.0}. Lists at least as long as the curve list are left
            // untouched. The same scheme is used for end radii and alphas.
            if (sP.Count < curves.Count)
            {
                double last = sP[sP.Count - 1];
                for (int i = 0; i < curves.Count; i++)
                    sP.Add(last);
            }
            List<double> eP = new List<double>();
            if (!DA.GetDataList(2, eP))
                eP.Add(1.0);
            if (eP.Count < curves.Count)
            {
                double last = eP[eP.Count - 1];
                for (int i = 0; i < curves.Count; i++)
                    eP.Add(last);
            }
            List<double> alphas = new List<double>();
            if (!DA.GetDataList(3, alphas))
                alphas.Add(1.0);
            if (alphas.Count < curves.Count)
            {
                double last = alphas[alphas.Count - 1];
                for (int i = 0; i < curves.Count; i++)
                    alphas.Add(last);
            }
            // Spacing, power and the flag fall back to 0.1, 1.0 and true only when reading fails;
            // none of them is range-checked here.
            double d = 0.1;
            DA.GetData(4, ref d);
            double n = 1.0;
            DA.GetData(5, ref n);
            bool s = true;
            DA.GetData(6, ref s);

            // The tuple's Item1, Item2 and Item3 map to outputs 0, 1 and 2.
            var res = TreeRadius.RadiusesStartEnd(curves, sP, eP, alphas, d, n, s);
        
            DA.SetDataList(0, res.Item1);
            DA.SetDataList(1, res.Item2);
            DA.SetDataList(2, res.Item3);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.RadiusInterpolateComponent;


        public override Guid ComponentGuid
        {
            get { return new Guid("51796BDC-A75A-4B34-920D-638C5E687410"); }
        }
    }
}
