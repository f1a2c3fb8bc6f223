/*
 * Holds three field elements that answer Force queries. FieldTransform re-expresses an existing
 * field under an invertible transform: it maps the query point back with the inverse, samples the
 * wrapped field, then maps the vector forward. The two inverse-distance-weighting elements keep
 * paired lists of sample points and vectors and hand every query to the InverseDistanceWeighting
 * helper. The second of these adds a distance cutoff that applies only when it is positive. All
 * three report the same fixed bounding cube.
 */
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Geometry.Delaunay;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Grasshopper.Kernel.Geometry.SpatialSearch;
using Rhino.Geometry.Intersect;

namespace ELDEREX
{
    public sealed class FieldTransform : GH_FieldElement
    {
        private GH_Field field;
        private Transform transform; 
        private Transform transformInvert; 

        public FieldTransform(GH_Field arg_field, Transform arg_transform)
        {
            // Keeps a duplicate of the input field rather than the caller's instance.
            field = (GH_Field)arg_field.Duplicate();
            transform = arg_transform;
            // Force needs the inverse to pull world points into the wrapped field's frame, so a
            // singular transform (for example a zero scale) is rejected here with an exception.
            if (!transform.TryGetInverse(out transformInvert))
            {
                throw new Exception("Transform used in Field Transform cannot be inverted : Please use a transform than can be invertted");
            }
        }
        public override Guid ElementGuid
        {
            get { return new Guid("B4651BDE-FE2A-4C53-9C5A-D2A27EF07F35"); }
        }

        public override BoundingBox BoundingBox
        {
            get { return new BoundingBox(new Point3d(-10, -10, -10), new Point3d(10, 10, 10)); }
        }

        public override IGH_FieldElement Duplicate()
        {
            // Passes this element's field back through the constructor, which duplicates it again
            // and recomputes the inverse.
            return new FieldTransform(field,transform);
        }

        public override Vector3d Force(Point3d pt)
        {
            // Sample the wrapped field at the point's pre-image, then carry the resulting vector
            // through the same transform the field was placed with.
            Point3d localPoint = pt;
            localPoint.Transform(transformInvert);
            Vector3d result = field.TensorAt(localPoint);
            result.Transform(transform);
            return result;
        }
    }
    public sealed class InverseDistanceWeightingField : GH_FieldElement
    {
        private List<Point3d> lst_pts;
        private List<Vector3d> lst_vectors;
        private double power;

        public InverseDistanceWeightingField(List<Point3d> arg_lst_pts, List<Vector3d> arg_lst_vectors, double arg_power)
        {
            // The lists are stored by reference, and Duplicate passes the same lists on, so copies
            // share them with the caller.
            lst_pts = arg_lst_pts;
            lst_vectors = arg_lst_vectors;
            power = arg_power;

            // Points and vectors pair by index, so unequal counts throw. The check runs after the
            // fields are assigned.
            if (arg_lst_pts.Count != arg_lst_vectors.Count)
            {
                throw new Exception("FieldFromVectors number of points must be the same as number of vectors");
            }

        }
        public override Guid ElementGuid
        {
            get { return new Guid("06508E0A-7650-471A-9F85-A1436E370A52"); }
        }

        public override BoundingBox BoundingBox
        {
            get { return new BoundingBox(new Point3d(-10,-10,-10), new Point3d(10,10,10)); }
        }

        public override IGH_FieldElement Duplicate()
        {
            return new InverseDistanceWeightingField(lst_pts, lst_vectors, power);
        }

        public override Vector3d Force(Point3d pt)
        {

            // Nothing is cached: every query goes through the helper with the full sample lists.
            return InverseDistanceWeighting.InverseDistanceWeighting_Vectors(
                lst_pts,
                lst_vectors,
                power,pt);
        }
    }
    public sealed class InverseDistanceWeightingFieldMaxDistance : GH_FieldElement
    {
        private List<Point3d> lst_pts;
        private List<Vector3d> lst_vectors;
        private double power;
        private double maxDistance;

        public InverseDistanceWeightingFieldMaxDistance(List<Point3d> arg_lst_pts, List<Vector3d> arg_lst_vectors, double arg_power, double arg_maxDistance)
        {
            lst_pts = arg_lst_pts;
            lst_vectors = arg_lst_vectors;
            power = arg_power;
            maxDistance = arg_maxDistance;
            if (arg_lst_pts.Count != arg_lst_vectors.Count)
            {
                throw new Exception("FieldFromVectors number of points must be the same as number of vectors");
            }

        }
        public override Guid ElementGuid
        {
            get { return new Guid("9D01E7B1-7B45-4FB8-9E53-DFEC58897C42"); }
        }

        public override BoundingBox BoundingBox
        {
            get { return new BoundingBox(new Point3d(-10, -10, -10), new Point3d(10, 10, 10)); }
        }

        public override IGH_FieldElement Duplicate()
        {
            return new InverseDistanceWeightingFieldMaxDistance(lst_pts, lst_vectors, power, maxDistance);
        }

        public override Vector3d Force(Point3d pt)
        {

            Vector3d resultVector;
            // A zero or negative maxDistance means no cutoff, and the query falls back to the same
            // call used by InverseDistanceWeightingField.
            if (maxDistance > 0)
            {
                resultVector = InverseDistanceWeighting.InverseDistanceWeighting_Vectors(
                lst_pts,
                lst_vectors,
                power, pt,maxDistance);
            }
            else
            {
                resultVector = InverseDistanceWeighting.InverseDistanceWeighting_Vectors(
                lst_pts,
                lst_vectors,
                power, pt);
            }

            return resultVector;
        }
    }
}
