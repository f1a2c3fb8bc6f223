/*
 * Builds rib curves between the branches of a curve network as a Grasshopper component. It reads
 * the curves, their end points, the curve-to-point and point-to-curve index trees, and one radius
 * per point. It then clamps the shaping parameters and calls TreeRadius.RibsBetweenBranches. The
 * returned tuple gives rib curves with start radius, end radius and alpha per curve, the same four
 * kinds of data the Radius Interpolate component takes as input.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using ELDEREX;

namespace Nautilus
{
    public class TreeRibsComponent : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the TreeRibsComponent class.
        /// </summary>
        public TreeRibsComponent()
          : base("Tree Ribs", "TreeRibs",
              "Make ribs betweens the branches",
              "Nautilus", "Tree")
        {
        }
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "C", "Curves", GH_ParamAccess.list);
            // Points, curvePoints, pointCurves and Radius line up by name with the Points, CPs,
            // PCs and R outputs of Tree From Network Of Curves, so the index trees must refer into
            // this same Points list.
            pManager.AddPointParameter("Points", "P", "Points that are the extremities of curves", GH_ParamAccess.list);
            pManager.AddIntegerParameter("curvePoints", "CPs", "Curve Points Topology", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("pointCuvres", "PCs", "Point Curves Topology", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Radius", "R", "Radius at point", GH_ParamAccess.list);
            pManager.AddNumberParameter("Power", "N", "Power of the S function for the evolution of radius", GH_ParamAccess.item, 1.0);
            pManager.AddBooleanParameter("Sfunction", "Sf", "If true, radius transition is a S function, if false it is a power function", GH_ParamAccess.item, true);
            pManager.AddNumberParameter("PostionFactor", "Pf", "Relative position of the ribs on the branch, if 1 the departure is on the middle of the branch [0 1]", GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("RadiusFactor", "Rf", "The positions is less or equal to Rf*Radius of the branch", GH_ParamAccess.item, 100.0);
            pManager.AddNumberParameter("Bulge", "B", "Bulge of the ribs [0, 1]", GH_ParamAccess.item, 0.5);
            pManager.AddIntegerParameter("NumberOfRibs", "Nr", "Number of ribs [1, inf]", GH_ParamAccess.item, 10);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            //4
            pManager.AddCurveParameter("Curves", "C", "Curves making the ribs", GH_ParamAccess.list);
            pManager.AddNumberParameter("RadiusStart", "Rs", "Radius at start of the curve", GH_ParamAccess.list);
            pManager.AddNumberParameter("RadiusEnd", "Re", "Radius at end of the curve", GH_ParamAccess.list);
            pManager.AddNumberParameter("Alpha", "A", "A coefficient[0, 1]", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Curve> curves = new List<Curve>();
            // Curves, points and radii must each be readable and non-empty, or the component stops
            // with no output. The two topology trees are only checked for being readable.
            if (!DA.GetDataList(0, curves))
                return;
            if (curves.Count == 0)
                return;

            List<Point3d> points = new List<Point3d>();
            if (!DA.GetDataList(1, points))
                return;
            if (points.Count == 0)
                return;

            if (!DA.GetDataTree(2, out Grasshopper.Kernel.Data.GH_Structure<GH_Integer> cp))
                return;
            var CurvesPoints = GrasshopperTools.GH_Structure_Int_to_DataTree(cp, false);

            if (!DA.GetDataTree(3, out Grasshopper.Kernel.Data.GH_Structure<GH_Integer> pc))
                return;
            var PointsCurves = GrasshopperTools.GH_Structure_Int_to_DataTree(pc, false);

            List<double> radius = new List<double>();
            if (!DA.GetDataList(4, radius))
                return;
            if (radius.Count == 0)
                return;

            double n = 1.0;
            DA.GetData(5, ref n);
            // Power is clamped to [0.01, 100]; for example 0 becomes 0.01.
            n = Math.Min(100.0, Math.Max(0.01, n));

            bool Sfunction = true;
            DA.GetData(6, ref Sfunction);

            double positionFactor = 1.0;
            DA.GetData(7, ref positionFactor);
            // The position factor is clamped to [0, 1].
            positionFactor = Math.Min(1.0, Math.Max(0.0, positionFactor));

            double radiusFactor = 100.0;
            // The radius factor is read as given, without clamping.
            DA.GetData(8, ref radiusFactor);

            double bulgeStrength = 0.5;
            DA.GetData(9, ref bulgeStrength);
            // Bulge is clamped to [0, 1]; for example 1.5 becomes 1.0.
            bulgeStrength = Math.Min(1.0, Math.Max(0.0, bulgeStrength));

            int nJ = 10;
            DA.GetData(10, ref nJ);
            // The rib count is clamped to [1, 100], so 250 becomes 100 even though the input
            // description gives an open upper bound.
            nJ = Math.Min(100, Math.Max(1, nJ));

            // A fixed tolerance; it is not exposed as an input.
            double tol = 0.01;

            // The argument order differs from the input order: the position and radius factors
            // come before the power and the S-function flag.
            var rest = TreeRadius.RibsBetweenBranches(curves, points, CurvesPoints, PointsCurves, radius, positionFactor, radiusFactor, n, Sfunction,
                bulgeStrength, nJ, tol);

            // The tuple's Item1 to Item4 map to the rib curves, start radii, end radii and alphas.
            DA.SetDataList(0, rest.Item1);
            DA.SetDataList(1, rest.Item2);
            DA.SetDataList(2, rest.Item3);
            DA.SetDataList(3, rest.Item4);
        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.TreeRibsComponent;


        public override Guid ComponentGuid
        {
            get { return new Guid("7C23071D-4492-491D-A2DA-D8CD7826BFAD"); }
        }
    }
}
