/*
 * Turns a scalar function of position into a Grasshopper field element whose force is the
 * function's numerical gradient, estimated by central differences with spacing step; its bounds
 * are a fixed cube around the origin.
 */
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;

namespace ELDEREX
{
    public sealed class FieldGradientOfScalarField : GH_FieldElement
    {
        private Func<Point3d, double> scalarField;
        private double step;

        public FieldGradientOfScalarField(Func<Point3d, double> arg_scalarField, double arg_step = 0.01)
        {
            scalarField = arg_scalarField;
            step = arg_step;
            // Steps below 1e-12, including zero or negative ones, are raised to 1e-12, so Force
            // always divides by a positive spacing.
            if (step < 1e-12) step = 1e-12; // Avoid division by zero
        }

        public override Guid ElementGuid
        {
            get { return new Guid("EAFB0171-16CA-4E24-90F2-0B228B0C609E"); }
        }

        public override BoundingBox BoundingBox
        {
            get { return new BoundingBox(new Point3d(-10, -10, -10), new Point3d(10, 10, 10)); }
        }

        public override Grasshopper.Kernel.Types.IGH_FieldElement Duplicate()
        {
            return new FieldGradientOfScalarField(this.scalarField, step);
        }

        /// <summary>
        /// Each axis samples the function half a step on either side of pt, so one call makes six
        /// evaluations; for f = x*x at x = 3 with step 0.01, (9.030025 - 8.970025) / 0.01 = 6.
        /// </summary>
        public override Vector3d Force(Point3d pt)
        {
            double dFdx = (scalarField(new Point3d(pt.X + step / 2, pt.Y, pt.Z)) - scalarField(new Point3d(pt.X - step / 2, pt.Y, pt.Z))) / step;
            double dFdy = (scalarField(new Point3d(pt.X, pt.Y + step / 2, pt.Z)) - scalarField(new Point3d(pt.X, pt.Y - step / 2, pt.Z))) / step;
            double dFdz = (scalarField(new Point3d(pt.X, pt.Y, pt.Z + step / 2)) - scalarField(new Point3d(pt.X, pt.Y, pt.Z - step / 2))) / step;

            return new Vector3d(dFdx, dFdy, dFdz);
        }
    }
}
