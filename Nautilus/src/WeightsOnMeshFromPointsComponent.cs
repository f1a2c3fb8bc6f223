using System;
using System.Collections.Generic;
using System.Linq;
using ELDEREX;
using System.Drawing;
using Nautilus.Properties;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;

using Rhino.Geometry;


namespace Nautilus
{
    /// <summary>
    /// Assigns weights to mesh vertices near given points and flags them as fixed, for later
    /// smoothing.
    /// </summary>
    public class WeightsOnMeshFromPointsComponent : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the WeightsOnMeshFromPointsComponent class.
        /// </summary>
        public WeightsOnMeshFromPointsComponent()
          : base("Weights On Mesh From Points", "WeightsOnMeshPoints",
              "Put a Weight on each vertex of mesh depending on weight given to each point, weight could be anchored/fixed in SmoothWeight component",
              "Nautilus", "MeshCalc")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Use the pManager object to register your input parameters.
            // You can often supply default values when creating parameters.

            pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.item);
            pManager.AddPointParameter("Points", "P", "Points that will have a weight", GH_ParamAccess.list);
            pManager.AddNumberParameter("Weights", "W", "Weight for each point, 1 if none provided, last value will be repeated if not enough values are provided", GH_ParamAccess.list,1);
            pManager[2].Optional= true;
            pManager.AddNumberParameter("Radius", "R", "Radius of effect", GH_ParamAccess.item, 0.1);
            
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // Use the pManager object to register your output parameters.
            // Output parameters do not have default values, but they too must have the correct access type.

            pManager.AddNumberParameter("Weights", "Wv", "Vector for each mesh edge", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Fixed", "Fv", "Will be true for each fixed weight on vertex", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh Mesh = null;
            if (!DA.GetData(0, ref Mesh)) return;

            List<Point3d> points = new List<Point3d>();

            // No points means no weight sources, so the component outputs nothing.
            if (!DA.GetDataList(1, points)) return;

            List<double> weights = new List<double>();
            DA.GetDataList(2, weights);

            // A connected but empty weights list would otherwise leave nothing to repeat, so a 1
            // is added first.
            if (weights.Count == 0)
            {
                weights.Add(1);
            }
            // One weight per point, the last value repeated, e.g. {2, 4} for four points becomes
            // {2, 4, 4, 4}.
            weights = ELDEREX.Tools.FillListRepeatLast(weights, points.Count, 1);

            double Radius = 0.1;
            DA.GetData(3, ref Radius);

            double[] meshWeights;
            bool[] fixedWeights;
            // Radius selects which vertices take a point's weight; meshWeights and fixedWeights
            // are both per vertex.
            MeshTools.WeightOnVerticeMeshFromPoints(Mesh, points, weights, Radius, out meshWeights, out fixedWeights);
            
            DA.SetDataList(0, meshWeights);
            DA.SetDataList(1, fixedWeights);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                //You can add image files to your project resources and access them like this:
                return Nautilus.Properties.Resources.WeightOnMeshFromPoints;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("392BC369-24DB-4B4C-B9A8-5251A6B71966"); }
        }
    }
}
