using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Grasshopper.Kernel;
using ELDEREX;
using static System.Math;
using static ELDEREX.GrasshopperTools;


using System.Numerics;
namespace Nautilus.FieldScalar
{
    /// <summary>
    /// Evaluate a Scalar Field using an equation with x,y and z as variables
    /// </summary>
    public class Scalar_Field_fromEquation : GH_Component
    {
        /// <summary>
        /// The most recently parsed function. Each output delegate keeps its own parsed function,
        /// so a later solve does not change the result of delegates already handed out.
        /// </summary>
        private FunctionFromText functionFromText;
        public Scalar_Field_fromEquation(): base("Scalar Field From Equation", "SFFromEquation", "Evaluate a Scalar Field using an equation with x,y and z as variables", "Nautilus", "Field Scalar")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Equation", "Eq", "Equation with variables  x, y and z", GH_ParamAccess.item, "sin(x) +sin(y) + sin(z)");            
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Scalar Field", "SF", "Scalar Field as Delegate Func<Point3d,double> scalarField", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string equation = "sin(x)+sin(y)+sin(z)";
            // If the input cannot be read, the built-in default sin(x)+sin(y)+sin(z) is used.
            DA.GetData(0, ref equation);


            // The variable order must match the argument order passed to Evaluate below, which is
            // x, y, z.
            functionFromText = new FunctionFromText(equation, new List<string>() {"x", "y", "z" });
            FunctionFromText function = functionFromText;
            Func<Point3d, double> scalarField = pt => function.Evaluate(pt.X, pt.Y, pt.Z);

            DA.SetData(0, scalarField);
        }
        /// <summary>
        /// Maps a point's coordinates to the equation variables x, y and z.
        /// </summary>
        private double scalarFieldEvaluator(Point3d pt)
        {
            return functionFromText.Evaluate(pt.X, pt.Y, pt.Z);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.WeightsOnPointFromEquationComponent;        
        public override Guid ComponentGuid => new Guid("21B802A9-6581-4B68-A0BC-A9C060145150");
    }
}
