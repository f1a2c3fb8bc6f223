/*
 * Reads an object and a list of X values, turns the object into a one-variable function through
 * GrasshopperTools.GetAgnosticFunctionFromParam, and evaluates it at each X. It outputs the Y
 * values and the matching (x, y, 0) points in the same order as the inputs. When no function can
 * be built from the object, nothing is written to either output.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using ELDEREX;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace Nautilus.Conversion
{
    public class EvaluateAgnosticFunctionComponent1 : GH_Component
    {
        public EvaluateAgnosticFunctionComponent1()
          : base(
                "Evaluate agnostic function",
                "EvalFunc",
                "Evaluate an agnostic function",
                "Nautilus",
                "Function")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("F(x)", "F(x)",
                "Agnostic function y=f(x), Func<double, double>,  but could be a GraphMapper (don't forget to put a number as input of Graph Mapper), a curve in XY plane, a number, by default 1",
                GH_ParamAccess.item);
            pManager.AddNumberParameter("X values", "X", "List of X values", GH_ParamAccess.list);
            // N is only passed through to the conversion helper, where it serves as the sample
            // count when the input is something like a curve.
            pManager.AddIntegerParameter("Ndiv", "N", "Number of division if function is a curve, default=100", GH_ParamAccess.item, 100);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Y values", "Y", "x =f(x)", GH_ParamAccess.list);
            pManager.AddPointParameter("Points", "XY", "(x,y,0)", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_Goo goo = null;
            if (!DA.GetData(0, ref goo)) return;
            var xs = new List<double>();
            var xys = new List<Rhino.Geometry.Point3d>();
            DA.GetDataList(1, xs);
            int N = 100;
            DA.GetData(2, ref N);
            // A null result means the object could not be turned into a function, and both outputs
            // are then left unset.
            var f = GrasshopperTools.GetAgnosticFunctionFromParam(Params.Input[0], goo, N);
            if (f != null)
            {
                var ys = new List<double>();
                // Each X gives exactly one Y and one point, so both outputs stay index-aligned
                // with X. For f(x)=x*x and X = [1, 2] this yields Y = [1, 4] and points (1,1,0),
                // (2,4,0). An empty X list gives two empty outputs.
                foreach (var x in xs)
                {
                    var y = f(x);
                    ys.Add(y);
                    xys.Add(new Point3d(x, y, 0));
                }
                DA.SetDataList(0, ys);
                DA.SetDataList(1, xys);
            }
        }

        protected override System.Drawing.Bitmap Icon => Nautilus.Properties.Resources.Evaluate_function;
        public override Guid ComponentGuid => new Guid("78F18D47-A888-44F5-B698-8CEFFCED76BF");
    }
}
