/*
 * Collects the incoming items that cast to Func<Point3d, double> and outputs one field that
 * returns their sum at any point. Items that fail the cast are dropped without a message. If none
 * pass, the output field returns 0 everywhere. The output delegate captures the list built in its
 * own solve, so a later solve, which assigns a new list to the field, leaves fields already sent
 * downstream unchanged.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;

using Rhino.Geometry;

namespace Nautilus.FieldScalar
{
    public class Scalar_Field_Mergecs : GH_Component
    {
        /// <summary>
        /// Rebuilt on each solve; each output delegate keeps the list of the solve that made it.
        /// </summary>
        private List<Func<Point3d, double>> scalarFields;

        public Scalar_Field_Mergecs() : base("Merge Scalar Fields", "MergeScalar", "Merge a list of scalar fields in one scalar field", "Nautilus", "Field Scalar") { }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Scalar Fields", "SFs", "Scalar Fields as Delegate Func<Point3d, double> scalarField", GH_ParamAccess.list);
        }


        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("ScalarField", "SF", "Merged (addition) Scalar Field as Delegate Func<Point3d,double> scalarField", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Grasshopper.Kernel.Types.IGH_Goo> funcs = new List<Grasshopper.Kernel.Types.IGH_Goo>();

            // If no list can be read, the solve ends here and the output stays unset.
            if (!DA.GetDataList(0, funcs)) { return; }

            scalarFields = new List<Func<Point3d, double>>();

            foreach (var goo in funcs) 
            { 
                Func<Point3d, double> f = null;
                if (goo.CastTo<Func<Point3d, double>>(out f))
                {
                    scalarFields.Add(f);
                }

            }

            // Captured through this local so the delegate keeps this solve's list even after the
            // field is reassigned.
            var fields = scalarFields;
            Func<Point3d,double> scalarField = pt =>
            {
                // Example: fields giving 2 and -0.5 at a point sum to 1.5.
                double total = 0;
                foreach (var f in fields)
                {
                    total += f(pt);
                }
                return total;
            };

            DA.SetData(0, scalarField);
        }



        /// <summary>
        /// Sums over the list currently held in the field, so it follows the latest solve rather
        /// than any delegate's captured list.
        /// </summary>
        private double scalarFieldEvaluator(Point3d pt)
        {

            double total = 0;

            foreach (var f in scalarFields)
            {
                var vel = f(pt);
                total += vel;
            }

            return total;
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.MergeScalarField;
        public override Guid ComponentGuid => new Guid("FB4DD610-3CD2-4BA9-8506-D57F966FF9DF");
    }

}
