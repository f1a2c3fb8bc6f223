using System;
using System.Collections.Generic;
using ELDEREX;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper.Kernel.Data;

namespace Nautilus
{
    /// <summary>
    /// Computes radii over a network of curves starting from a root point, where the radius is one,
    /// and also outputs the point and curve topology.
    /// </summary>
    public class TreeRadiusTopology : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the TreeRadiusTopology class.
        /// </summary>
        public TreeRadiusTopology()
          : base("Tree From Network Of Curves", "TreeRadiusTop",
              "Calculate the radiuses from a network of curves, output the topology",
              "Nautilus", "Tree")
        {
        }

        public override GH_Exposure Exposure
        {
            get
            {
                if (SingletonLicence.Instance.GetLicenceLevel() < 1)
                    return GH_Exposure.hidden;
                else
                {
                    return GH_Exposure.primary;
                }
            }
        }


        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            //4
            pManager.AddCurveParameter("Curves", "C", "Curves making a single network with or without loop", GH_ParamAccess.list);
            pManager.AddPointParameter("Point", "P", "Position of root, where the radius will be ONE", GH_ParamAccess.item, Point3d.Origin);
            // With N = 2.35 a parent radius r satisfies r^2.35 = sum of the child radii raised to
            // 2.35.
            pManager.AddNumberParameter("Power", "N", "Power for the branch calculation r(i)^N = Sum r(i+1)^N", GH_ParamAccess.item, 2.35);
            pManager.AddBooleanParameter("Up", "Up", "If true, radius calculation begin at the root", GH_ParamAccess.item, true);
        }


        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "C", "Curves", GH_ParamAccess.list);
            pManager.AddNumberParameter("RadiusStart", "Rs", "Radius at start of curve", GH_ParamAccess.list);
            pManager.AddNumberParameter("RadiusEnd", "Re", "Radius at end of curve", GH_ParamAccess.list);

            pManager.AddPointParameter("Points", "P", "Points that are the extremities of curves", GH_ParamAccess.list);
            pManager.AddIntegerParameter("curvePoints", "CPs", "Curve Points Topology", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("pointPoints", "PPs", "Point Points Topology", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("pointCurves", "PCs", "Point Curves Topology", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Radius", "R", "Radius at point", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Reported as an error, yet the solve goes on and still outputs results.
            if (SingletonLicence.Instance.GetLicenceLevel() < 1)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    "Licence < 1 => Component will output partial results");

            List<Curve> crvs = new List<Curve>();
            if (!DA.GetDataList(0, crvs))
                return;
            if (crvs.Count == 0)
                return;

            List<Curve> curves = new List<Curve>();
            foreach (Curve crv in crvs)
            {
                if (crv != null && crv.IsValid)
                    curves.Add(crv);
            }
            if (curves.Count == 0)
                return;

            Point3d start = Point3d.Origin;
            DA.GetData(1, ref start);

            // The local 1.0 is only a placeholder; the registered default of 2.35 applies when the
            // input is unset.
            double n = 1.0;
            DA.GetData(2, ref n);

            bool rest = true;
            DA.GetData(3, ref rest);

            // The tolerance is fixed at 0.01 here. The result holds points, curve-point,
            // point-point and point-curve trees, and the radius per point.
            var rt = TreeRadius.CalculateRadiusOfBranch(curves, start, n, 0.01, rest);

            List<double> Rs = new List<double>();
            List<double> Re = new List<double>();

            DataTree<int> curveEndPointIndexes = rt.Item2;
            // Branch i of the curve-point tree is indexed as [start, end] of curves[i], so that
            // tree must follow the filtered curve order.
            for (int i = 0; i < curves.Count; i++)
            {
                Rs.Add(rt.Item5[curveEndPointIndexes.Branch(i)[0]]);
                Re.Add(rt.Item5[curveEndPointIndexes.Branch(i)[1]]);
            }

            DA.SetDataList(0, curves);
            DA.SetDataList(1, Rs);
            DA.SetDataList(2, Re);

            DA.SetDataList(3, rt.Item1);
            DA.SetDataTree(4, rt.Item2);
            DA.SetDataTree(5, rt.Item3);
            DA.SetDataTree(6, rt.Item4);
            DA.SetDataList(7, rt.Item5);
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.TreeRadiusTopologyComponent;

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("F0EF3389-CC47-42FD-98EF-4560FA8A98D4"); }
        }
    }
}
