/*
 * Computes an oriented bounding box of a point set from principal component analysis. ComputeOBB
 * turns mesh vertices into points. ComputeOBBFromPoints accumulates centred covariance sums and
 * hands them to ComputePCA_Axes, which solves the symmetric eigenproblem with Math.NET and returns
 * a right-handed frame with x along the largest variance and y along the second largest. The
 * points are then expressed in a plane at their centroid with those axes, and their extent there
 * becomes the box.
 */
using Rhino.Geometry;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;

namespace ELDEREX
{
    public static class PCATools
    {
        /// <summary>
        /// Berechnet die Hauptachsen aus den Kovarianzsummen.
        /// </summary>
        public static (Vector3d xAxis, Vector3d yAxis, Vector3d zAxis) ComputePCA_Axes(
            double m00, double m01, double m02, double m11, double m12, double m22, 
            int pointCount)
        {
            // With fewer than three points, the world axes are returned instead.
            if (pointCount < 3)
                return (Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis);

            // Dividing by the count scales the eigenvalues but leaves the eigenvectors and their
            // order unchanged.
            var matrix = Matrix<double>.Build.Dense(3, 3, new[] 
            { 
                m00 / pointCount, m01 / pointCount, m02 / pointCount, 
                m01 / pointCount, m11 / pointCount, m12 / pointCount, 
                m02 / pointCount, m12 / pointCount, m22 / pointCount 
            });

            var evd = matrix.Evd(MathNet.Numerics.LinearAlgebra.Symmetricity.Symmetric);
            Vector<double> eigenValues = evd.EigenValues.Real();
            Matrix<double> eigenVectors = evd.EigenVectors;

            // Sorting the indices by descending eigenvalue puts the column of greatest variance in
            // order[0], whatever order Evd returns.
            int[] order = eigenValues.Select((val, idx) => new { val, idx })
                                     .OrderByDescending(x => x.val)
                                     .Select(x => x.idx)
                                     .ToArray();

            Vector3d x = ToVector3d(eigenVectors.Column(order[0]));
            Vector3d y = ToVector3d(eigenVectors.Column(order[1]));
            // Recomputing y as z × x makes the frame orthogonal and right-handed even if the
            // eigenvectors are not exactly perpendicular.
            Vector3d z = Vector3d.CrossProduct(x, y);
            y = Vector3d.CrossProduct(z, x);

            x.Unitize(); y.Unitize(); z.Unitize();

            return (x, y, z);
        }

        private static Vector3d ToVector3d(Vector<double> v)
        {
            return new Vector3d(v[0], v[1], v[2]);
        }

        public static Box ComputeOBBFromPoints(IEnumerable<Point3d> points)
        {
            var pointList = points.ToList();
            // With fewer than three points, an axis-aligned box is returned.
            if (pointList.Count < 3)
                return new Box(new BoundingBox(pointList));

            Point3d centroid = Point3d.Origin;
            foreach (var pt in pointList)
            {
                centroid += pt;
            }
            centroid /= pointList.Count;

            double m00 = 0, m01 = 0, m02 = 0, m11 = 0, m12 = 0, m22 = 0;
            foreach (var ptStack in pointList)
            {
                double px = ptStack.X - centroid.X;
                double py = ptStack.Y - centroid.Y;
                double pz = ptStack.Z - centroid.Z;

                m00 += px * px;
                m01 += px * py;
                m02 += px * pz;
                m11 += py * py;
                m12 += py * pz;
                m22 += pz * pz;
            }

            var axes = ComputePCA_Axes(m00, m01, m02, m11, m12, m22, pointList.Count);
            Vector3d x_axis = axes.xAxis;
            Vector3d y_axis = axes.yAxis;

            Plane obbPlane = new Plane(centroid, x_axis, y_axis);

            var bbox = BoundingBox.Empty;
            foreach (var ptStack in pointList)
            {
                // lx and ly are plane coordinates and lz is the signed offset along the normal, so
                // bbox is built in the plane's own frame, as the Box constructor expects.
                obbPlane.ClosestParameter(ptStack, out double lx, out double ly);
                Point3d projected = obbPlane.PointAt(lx, ly);
                Vector3d dist = ptStack - projected;
                double lz = dist * obbPlane.ZAxis;
                bbox.Union(new Point3d(lx, ly, lz));
            }

            return new Box(obbPlane, bbox);
        }

        public static Box ComputeOBB(Mesh mesh)
        {
            // A null mesh or one without vertices gives Box.Empty.
            if (mesh == null || mesh.Vertices.Count == 0) return Box.Empty;
            return ComputeOBBFromPoints(mesh.Vertices.Select(v => new Point3d(v)).ToList());
        }
    }
}
