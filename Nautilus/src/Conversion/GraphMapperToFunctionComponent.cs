/*
 * Converts a generic input, such as a graph mapper, a curve in the XY plane, a text equation or a
 * number, into a Func<double, double> delegate. The delegate itself is set as a generic output
 * value so that other components can call it. The conversion is done by
 * GrasshopperTools.GetAgnosticFunctionFromParam, with N as the sample count.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using ELDEREX;
using System;

namespace Nautilus.Conversion
{
    public class GraphMapperToFunctionComponent : GH_Component
    {
        public GraphMapperToFunctionComponent()
          : base(
                "Object to Function",
                "Obj2Func",
                "Transform a Graph Mapper, a Curve, a function ... into an equation y=f(x)",
                "Nautilus",
                "Function")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("obj", "obj", "Something that can be transformed to an a function, Graph Mapper, Curve in XY plane, an equation defined by text with x as variable or just a double", GH_ParamAccess.item);
            pManager.AddIntegerParameter("N", "N", "Number of sample points, for example if input is a curve", GH_ParamAccess.item, 100);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("F(x)", "F(x)", "Function of one variable (agnostic)", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int N = 100;
            DA.GetData(1, ref N);
            IGH_Goo goo = null;
            if (!DA.GetData(0, ref goo)) return;
            // A null item stops here with no output, before the conversion helper is called.
            if (goo == null) { return; }
            var f = GrasshopperTools.GetAgnosticFunctionFromParam(Params.Input[0], goo,N);
            // A failed conversion falls back to the constant function 1. Once an object has been
            // read, the output is therefore always a callable delegate.
            if (f == null) { f = (t) => 1.0; }
            DA.SetData(0, f);
        }

        protected override System.Drawing.Bitmap Icon => Nautilus.Properties.Resources.ObjectToFunction;
        public override Guid ComponentGuid => new Guid("3335E1B3-DF10-4D13-B54F-472D8A1CDE41");
    }
}
