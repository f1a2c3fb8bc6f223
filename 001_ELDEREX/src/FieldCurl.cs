using System;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;

namespace ELDEREX
{
    /// <summary>
    /// Represents a curl field element.
    /// </summary>
    public sealed class FieldCurl : GH_FieldElement
    {
        private Grasshopper.Kernel.Types.GH_Field field;
        private double h;

        public FieldCurl(Grasshopper.Kernel.Types.GH_Field arg_field, double arg_h = 0.0001)
        {
            field = arg_field;
            h = arg_h;
            // A non-positive step is replaced by the default, so the finite difference never
            // divides by zero.
            if (h <= 0) h = 0.0001;
        }

        public override Guid ElementGuid
        {
            // A new Guid is returned on every read, so two reads never compare equal.
            get { return System.Guid.NewGuid(); }
        }

        public override BoundingBox BoundingBox
        {
            // The bounds are a fixed box from -10 to 10 and do not depend on the wrapped field.
            get { return new BoundingBox(new Point3d(-10, -10, -10), new Point3d(10, 10, 10)); }
        }

        public override Grasshopper.Kernel.Types.IGH_FieldElement Duplicate()
        {
            // The duplicate shares the same field reference.
            return new FieldCurl(this.field, h);
        }

        public override Vector3d Force(Point3d pt)
        {
            return FieldTools.Curl(field, pt, h);
        }
    }
}
