/*
 * Turns a list of points, each with one weight, into a scalar field that interpolates those
 * weights at any location by inverse distance weighting. SolveInstance checks that the two lists
 * have the same length and clamps the power to [0.01, 100]. It then outputs a delegate that calls
 * InverseDistanceWeighting.InverseDistanceWeighting_Weight with that solve's lists and power.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using System.Numerics;
using static System.Math;
using static ELDEREX.GrasshopperTools;
using ELDEREX;

namespace Nautilus.FieldScalar
{
    public class Scalar_Field_InverseDistanceWeighting : GH_Component
    {       
        /// <summary>
        /// The lists and power are fields holding the data of the latest solve. Each returned
        /// delegate captures the data of its own solve.
        /// </summary>
        List<Point3d> points;
        /// <summary>
        /// Holds the weights from input 1, aligned by index with points.
        /// </summary>
        List<double> vectors;
        private double power;


        public Scalar_Field_InverseDistanceWeighting()
          : base("Scalar Field Inverse Distance Weighting", "InvDistNumSF",
              "Scalar Field  Using weights at specific location, calculate weigths at other locations using Inverse Distance Weighting https://en.wikipedia.org/wiki/Inverse_distance_weighting",
              "Nautilus", "Field Scalar")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "Pr", "List of points", GH_ParamAccess.list);
            pManager.AddNumberParameter("Weights", "Wr", "List of weights (one for each point)", GH_ParamAccess.list);            
            pManager.AddNumberParameter("Power", "Pw", "Power [0.01, 100]", GH_ParamAccess.item, 1.0);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("ScalarField", "SF", "Scalar Field as Delegate Func<Point3d,double> scalarField", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {


            points = new List<Point3d>();
            if (!DA.GetDataList(0, points)) return;

            vectors = new List<double>();
            if (!DA.GetDataList(1, vectors)) return;

            // Lists of unequal length stop the solve with an error and no output, because each
            // weight pairs with the point at the same index.
            if (points.Count != vectors.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "There must be the same number of points and colors");
                return;
            }

            power = 1.0;
            DA.GetData(2, ref power);
            // The power is clamped to [0.01, 100]: 0 becomes 0.01, 250 becomes 100, and 2 stays 2.
            power = Math.Min(100, Math.Max(0.01, power));
            // The delegate captures these locals, not the fields. Each solve assigns new lists to
            // the fields, so a delegate from an earlier solve keeps its own points, weights and
            // power.
            List<Point3d> solvePoints = points;
            List<double> solveWeights = vectors;
            double solvePower = power;
            Func<Point3d, double> scalarField = pt => InverseDistanceWeighting.InverseDistanceWeighting_Weight(solvePoints, solveWeights, solvePower, pt);

            DA.SetData(0, scalarField);
        }
        /// <summary>
        /// This method reads the fields, so it always uses the data of the latest solve.
        /// </summary>
        private double scalarFieldEvaluator(Point3d pt)
        {           
            return InverseDistanceWeighting.InverseDistanceWeighting_Weight(points, vectors, power, pt);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.InverseDistanceWeightingWeights;       
        public override Guid ComponentGuid => new Guid("4A72A446-D400-497F-874E-D8D854C6A578");
    }
}
