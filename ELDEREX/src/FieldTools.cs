using System;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using Rhino;
using Rhino.Display;
using Rhino.Geometry;

using System.Threading.Tasks;

namespace ELDEREX
{

    public static class FieldTools 
    {
        /// <summary>
        /// Samples a regular nx by ny by nz grid that includes both faces of the box. Each count
        /// must be at least 2, because the spacing divides by count minus 1; with 1, the spacing is
        /// infinite or NaN. For example, X from 0 to 10 with nx = 11 gives dx = 1 and samples at 0,
        /// 1, …, 10.
        /// </summary>
        public static double[] SampleScalarField(Func<Point3d, double> scalarField, Box box, int nx, int ny, int nz)
        {
            if (scalarField == null) throw new ArgumentNullException(nameof(scalarField));

            // The flat layout is index = x + y*nx + z*nx*ny, with x varying fastest. Callers must
            // read it back in this order.
            double[] values = new double[nx * ny * nz];
            double minX = box.X.Min, minY = box.Y.Min, minZ = box.Z.Min;
            double dx = (box.X.Max - minX) / (nx - 1);
            double dy = (box.Y.Max - minY) / (ny - 1);
            double dz = (box.Z.Max - minZ) / (nz - 1);

            int nxy = nx * ny;

            // Each z slice writes only its own index range, so no locking is needed. The
            // scalarField delegate must tolerate concurrent calls from several threads.
            Parallel.For(0, nz, z =>
            {
                double zCoord = minZ + z * dz;
                int baseIndexZ = z * nxy;
                for (int y = 0; y < ny; y++)
                {
                    double yCoord = minY + y * dy;
                    int baseIndexY = baseIndexZ + y * nx;
                    for (int x = 0; x < nx; x++)
                    {
                        double xCoord = minX + x * dx;
                        values[baseIndexY + x] = scalarField(new Point3d(xCoord, yCoord, zCoord));
                    }
                }
            });
            return values;
        }


        /// <summary>
        /// Returns one value per vertex, in the mesh's vertex order.
        /// </summary>
        public static double[] SampleScalarField(Func<Point3d, double> scalarField, Mesh Mesh)
        {
            double[] values = new double[Mesh.Vertices.Count];
            for(int i=0; i< Mesh.Vertices.Count; i++)
            {
                values[i] = scalarField((Mesh.Vertices)[i]);
            }
            return values;
        }


        /// <summary>
        /// Curl by central differences, using six field evaluations at distance h along each axis.
        /// The error shrinks with h squared until floating-point cancellation dominates.
        /// </summary>
        public static Vector3d Curl(GH_Field field, Point3d point, double h = 0.0001)
        {
            Vector3d vectorXp = field.TensorAt(new Point3d(point.X + h, point.Y, point.Z));
            Vector3d vectorXn = field.TensorAt(new Point3d(point.X - h, point.Y, point.Z));
            Vector3d vectorYp = field.TensorAt(new Point3d(point.X, point.Y + h, point.Z));
            Vector3d vectorYn = field.TensorAt(new Point3d(point.X, point.Y - h, point.Z));
            Vector3d vectorZp = field.TensorAt(new Point3d(point.X, point.Y, point.Z + h));
            Vector3d vectorZn = field.TensorAt(new Point3d(point.X, point.Y, point.Z - h));

            // Each component divides by 2h, the distance between the paired samples. For example,
            // h = 0.0001 divides by 0.0002.
            double curlX = (vectorYp.Z - vectorYn.Z - (vectorZp.Y - vectorZn.Y)) / (2 * h);
            double curlY = (vectorZp.X - vectorZn.X - (vectorXp.Z - vectorXn.Z)) / (2 * h);
            double curlZ = (vectorXp.Y - vectorXn.Y - (vectorYp.X - vectorYn.X)) / (2 * h);

            return new Vector3d(curlX, curlY, curlZ);
        }



    }

    /// <summary>
    /// Divergence of a delegate field by central differences. The constructor rejects a step h that
    /// is zero or negative.
    /// </summary>
    public class DivergenceOfVectorField
    {
        private Func<Point3d, Vector3d> field;
        private double h; // Step size for numerical differentiation

        public DivergenceOfVectorField(Func<Point3d, Vector3d> arg_field, double arg_h = 0.001)
        {
            if (arg_h <= 0)
                throw new ArgumentException("Step size must be positive.", nameof(arg_h));

            field = arg_field;
            h = arg_h;
        }

        public double Divergence(Point3d at)
        {
            // Calculate the points around the given point for numerical differentiation
            Point3d pxp = at + new Vector3d(h, 0, 0); // Positive x offset point
            Point3d pxn = at - new Vector3d(h, 0, 0); // Negative x offset point
            Point3d pyp = at + new Vector3d(0, h, 0); // Positive y offset point
            Point3d pyn = at - new Vector3d(0, h, 0); // Negative y offset point
            Point3d pzp = at + new Vector3d(0, 0, h); // Positive z offset point
            Point3d pzn = at - new Vector3d(0, 0, h); // Negative z offset point

            // Evaluate the field and get vectors at these points
            Vector3d vectorXp = field(pxp);
            Vector3d vectorXn = field(pxn);
            Vector3d vectorYp = field(pyp);
            Vector3d vectorYn = field(pyn);
            Vector3d vectorZp = field(pzp);
            Vector3d vectorZn = field(pzn);

            // Calculate the partial derivatives for each component using central differences
            double divergenceX = (vectorXp.X - vectorXn.X) / (2 * h); // Partial derivative of X component w.r.t. x
            double divergenceY = (vectorYp.Y - vectorYn.Y) / (2 * h); // Partial derivative of Y component w.r.t. y
            double divergenceZ = (vectorZp.Z - vectorZn.Z) / (2 * h); // Partial derivative of Z component w.r.t. z

            // Sum the partial derivatives to get the divergence
            return divergenceX + divergenceY + divergenceZ;
        }
    }


    /// <summary>
    /// Same scheme as DivergenceOfVectorField, but it samples a Grasshopper field through TensorAt.
    /// </summary>
    public class DivergenceOfGhVectorField
    {
        private GH_Field field;
        private double h; // Step size for numerical differentiation

        public DivergenceOfGhVectorField(GH_Field arg_field, double arg_h = 0.001)
        {
            if (arg_h <= 0)
                throw new ArgumentException("Step size must be positive.", nameof(arg_h));

            field = arg_field;
            h = arg_h;
        }

        public double Divergence(Point3d at)
        {
            // Calculate the points around the given point for numerical differentiation
            Point3d pxp = at + new Vector3d(h, 0, 0); // Positive x offset point
            Point3d pxn = at - new Vector3d(h, 0, 0); // Negative x offset point
            Point3d pyp = at + new Vector3d(0, h, 0); // Positive y offset point
            Point3d pyn = at - new Vector3d(0, h, 0); // Negative y offset point
            Point3d pzp = at + new Vector3d(0, 0, h); // Positive z offset point
            Point3d pzn = at - new Vector3d(0, 0, h); // Negative z offset point

            // Evaluate the field and get vectors at these points
            Vector3d vectorXp = field.TensorAt(pxp);
            Vector3d vectorXn = field.TensorAt(pxn);
            Vector3d vectorYp = field.TensorAt(pyp);
            Vector3d vectorYn = field.TensorAt(pyn);
            Vector3d vectorZp = field.TensorAt(pzp);
            Vector3d vectorZn = field.TensorAt(pzn);

            // Calculate the partial derivatives for each component using central differences
            double divergenceX = (vectorXp.X - vectorXn.X) / (2 * h); // Partial derivative of X component w.r.t. x
            double divergenceY = (vectorYp.Y - vectorYn.Y) / (2 * h); // Partial derivative of Y component w.r.t. y
            double divergenceZ = (vectorZp.Z - vectorZn.Z) / (2 * h); // Partial derivative of Z component w.r.t. z

            // Sum the partial derivatives to get the divergence
            return divergenceX + divergenceY + divergenceZ;
        }


    }

    /// <summary>
    /// Maps the vector length through Interval.ParameterAt, which returns T0 + length*(T1 - T0).
    /// For example, interval 2 to 6 and length 0.5 give 4. Lengths above 1 extrapolate past T1.
    /// </summary>
    public class GhVectorFieldLength
    {
        private GH_Field field;
        private Interval interval;

        public GhVectorFieldLength(GH_Field arg_field, Interval arg_interval)
        {
            field = arg_field;
            interval = arg_interval;
        }

        public double Length(Point3d at)
        {
            // Get the tensor (vector) at the given point
            double length = field.TensorAt(at).Length;

            return interval.ParameterAt(length);
        }
    }


    /// <summary>
    /// Delegate counterpart of GhVectorFieldLength with the same mapping.
    /// </summary>
    public class VectorFieldLength
    {
        private Func<Point3d,Vector3d> field;
        private Interval interval;

        public VectorFieldLength(Func<Point3d, Vector3d> arg_field, Interval arg_interval)
        {
            field = arg_field;
            interval = arg_interval;
        }

        public double Length(Point3d at)
        {
            // Get the tensor (vector) at the given point
            double length = field(at).Length;

            return interval.ParameterAt(length);
        }
    }

}
