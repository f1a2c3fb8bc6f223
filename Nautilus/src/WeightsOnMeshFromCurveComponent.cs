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
    /// Assigns weights to mesh vertices near curves and flags those vertices as fixed, for later
    /// smoothing.
    /// </summary>
    public class WeightsOnMeshFromCurveComponent : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the WeightsOnMeshFromCurveComponent class.
        /// </summary>
        public WeightsOnMeshFromCurveComponent()
          : base("Weights On Mesh From Curve", "WeightsOnMesh",
              "Put a Weight on each vertex of mesh depending on weight given to each curve, , weight could be anchored/fixed in SmoothWeight component",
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
            pManager.AddCurveParameter("Curves", "C", "Points carrying weight", GH_ParamAccess.list);
            // The list default of 1 applies only when nothing is connected; an empty connected
            // list is handled in SolveInstance.
            pManager.AddNumberParameter("Weights", "W", "Weight for each curve, 1 if none provided, last value will be repeated if not enough values are provided", GH_ParamAccess.list,1);
            pManager[2].Optional = true;
            pManager.AddNumberParameter("Radius", "R", "Radius of effect", GH_ParamAccess.item,0.1);
            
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

            List<Curve> curves = new List<Curve>();

            if (!DA.GetDataList(1, curves)) return;

            List<double> weights = new List<double>();
            DA.GetDataList(2, weights);

            // FillListRepeatLast is given at least one value, so padding always has a last value
            // to repeat.
            if (weights.Count == 0)
            {
                weights.Add(1);
            }
            // Padding to curves.Count keeps one weight per curve, e.g. {5} for three curves
            // becomes {5, 5, 5}.
            weights = ELDEREX.Tools.FillListRepeatLast(weights, curves.Count, 1);

            double Radius=0.1;
            DA.GetData(3, ref Radius);

            double[] meshWeights;
            bool[] fixedWeights;
            // Both outputs are per vertex and index-aligned; the fixed flags mark vertices set
            // from a curve within Radius.
            MeshTools.WeightOnVerticeMeshFromCurve(Mesh, curves, weights, Radius, out meshWeights, out fixedWeights);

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
                return Nautilus.Properties.Resources.WeightOnMeshFromCurve;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("B19FEA9F-1A1B-41B0-BDFC-38A75D7E1BB3"); }
        }
    }
}
