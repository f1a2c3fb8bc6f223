/*
 * Wraps a scalar field delegate in a FieldGradientOfScalarField so it can be passed on as a vector
 * field inside a GH_Field. The input must cast to Func<Point3d, double>. The step is the
 * finite-difference spacing handed to the gradient field, and it has a lower bound.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System;
using System.Windows;
using ELDEREX;
using Rhino.Geometry;

namespace Nautilus.FieldVector
{
    public class Vector_Field_ScalarFieldGradient : GH_Component
    {
        public Vector_Field_ScalarFieldGradient()
          : base(
                "Scalar Field Gradient",
                "SFGradient",
                "Vector Field : Gradient of a scalar Field",
                "Nautilus",
                "Field Vector")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("ScalarField", "SF", "Scalar Field as Delegate Func<Point3d, double> scalarField", GH_ParamAccess.item);
            pManager.AddNumberParameter("Step", "step", "Step in X, Y and Z used to calculate the gradient >= 1e-12", GH_ParamAccess.item, 0.01);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddFieldParameter("Field", "VF", "Vector Field", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_Goo goo = null;
            if (!DA.GetData(0, ref goo)) return;
            Func<Point3d, double> scalarField = null;
            // Any input that fails this cast reports an error, and no output is produced.
            if (!goo.CastTo<Func<Point3d, double>>(out scalarField))
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Not possible to transform object to Delegate Func<Point3d, double> ");
                return;
            }
            double step = 0.01;
            DA.GetData(1, ref step);
            // Zero and negative steps are clamped as well, so a step of 0 or -0.5 becomes 1e-12. A
            // step of 0.01 passes unchanged.
            if (step < 1e-12)
            {
                step = 1e-12;
            }
            var gradScalarField = new FieldGradientOfScalarField(scalarField, step);
            // The gradient field is the only element of the output GH_Field.
            var goo2 = new GH_Field();
            goo2.Elements.Add(gradScalarField);
            DA.SetData(0, goo2);
        }

        protected override System.Drawing.Bitmap Icon => (System.Drawing.Bitmap)Nautilus.Properties.Resources.ResourceManager.GetObject("GradientScalarField");
        public override Guid ComponentGuid => new Guid("2AF9E3EC-63AF-465C-8E34-6CF5D1FAFE47");
    }
}
