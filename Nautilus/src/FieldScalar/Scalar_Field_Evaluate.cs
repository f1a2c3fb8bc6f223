/*
 * Evaluates a scalar field at every point of a tree and returns a number tree with the same paths
 * and item order. GrasshopperTools.GetAgnosticScalarField turns the SF input into a delegate, with
 * 1.0 as the fallback value. The points of each branch are then evaluated in parallel, one branch
 * after another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using ELDEREX;
using static System.Math;
using static ELDEREX.GrasshopperTools;
using System.Numerics;
using Rhino.Geometry;

namespace Nautilus.FieldScalar
{
    public class Scalar_Field_Evaluate : GH_Component
    {        
        public Scalar_Field_Evaluate()
          : base("Scalar Field Evaluate", "SFEvaluate",
              "Evaluate the results of a scalar field at specific points",
              "Nautilus", "Field Scalar")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "P", "Points", GH_ParamAccess.tree);
            pManager.AddGenericParameter("ScalarField", "SF", "Scalar Field as \n1: Delegate Func<Point3d, double> scalarField\n2: Function as text with x, y and z variable\n3) A number\n4: A mesh with UV coordinates, just U will be used as a weight", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Weights", "Wp", "Weight for each point", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {

            if (!DA.GetDataTree(0, out GH_Structure<GH_Point> inputPts)) return;

            IGH_Goo sfWrapper = null;
            DA.GetData(1, ref sfWrapper);
            // With no field input, every point gets 1.0.
            Func<Point3d, double> scalarField = (Point3d pt) => 1.0;
            if (sfWrapper != null)
            {
                scalarField = GrasshopperTools.GetAgnosticScalarField(sfWrapper, 1.0);
            }


            var points = GH_Structure_Point_to_DataTree(inputPts);  
            DataTree<double> dt_results = new DataTree<double>();

            for (int i = 0; i < points.BranchCount; i++) 
            {
                var path = points.Path(i);
                double[] results = new double[points.Branch(i).Count];
                // Items within a branch are evaluated concurrently, so the delegate must tolerate
                // parallel calls. Writing into results by index keeps output order equal to input
                // order.
                Parallel.For(0, points.Branch(i).Count, k =>
                {
                    results[k] = scalarField(points.Branch(i)[k]);
                }
                );
                // Results are stored under their branch's path, so an input branch {0;2} with five
                // points yields five numbers at {0;2}.
                dt_results.AddRange(results, path);
            }

            DA.SetDataTree(0, dt_results);

        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.EvaluateScalarField;
        public override Guid ComponentGuid => new Guid("413C7B0B-3F88-45C0-A242-D40598536A22");
    }
}
