/*
 * Wraps an existing Grasshopper field as a field element whose force at any point is whatever
 * FieldTools.Curl returns for that field at that point, sampled with step h; its bounds are a
 * fixed cube.
 */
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
            // A zero or negative step is replaced by the default 0.0001.
            if (h <= 0) h = 0.0001;
        }

        public override Guid ElementGuid
        {
            // A fixed Guid for this element type, so every read returns the same value.
            get { return new Guid("C7A93FF0-7D5A-43CE-9163-1EF17CCE8299"); }
        }

        public override BoundingBox BoundingBox
        {
            get { return new BoundingBox(new Point3d(-10, -10, -10), new Point3d(10, 10, 10)); }
        }

        public override Grasshopper.Kernel.Types.IGH_FieldElement Duplicate()
        {
            // The copy refers to the same wrapped field object and reuses the already checked
            // step.
            return new FieldCurl(this.field, h);
        }

        public override Vector3d Force(Point3d pt)
        {
            return FieldTools.Curl(field, pt, h);
        }
    }
}
