using System;
using System.Linq;
using System.Threading.Tasks;

using Grasshopper.Kernel;
using Rhino.Geometry;

namespace ELDEREX
{
    public static class MeshCylinderDistanceTool
    {
        /// <summary>
        /// Computes the shortest signed (euclidean) distances from mesh vertices to an infinite cylinder.
        /// </summary>
        /// <param name="mesh">Target mesh.</param>
        /// <param name="linePoint">A point on the infinite cylinder axis line.</param>
        /// <param name="lineDirection">The direction of the axis line.</param>
        /// <param name="radius">Cylinder radius.</param>
        /// <param name="parallel">True = use parallel threads; False = run sequentially.</param>
        /// <returns>An array of double values representing signed distances. 0 at surface; negative inside cylinder; positive outside cylinder.</returns>
        public static double[] ComputeVertexSignedDistances(
            Mesh mesh,
            Point3d linePoint,
            Vector3d lineDirection,
            double radius,
            bool parallel = true)
        {
            // A null or vertex-less mesh gives an empty array rather than an exception.
            if (mesh == null || mesh.Vertices.Count == 0) return new double[0];

            // Unitize normalises lineDirection in place, and the projection in the helper depends
            // on that unit length. A zero-length direction fails here.
            if (!lineDirection.Unitize() || radius <= 0.0)
            {
                throw new ArgumentException("Invalid line direction or radius.");
            }

            int vertexCount = mesh.Vertices.Count;
            double[] distances = new double[vertexCount];

            // Optimized parallel computation for dense meshes
            if (parallel && vertexCount > 1000)
            {
                Parallel.For(0, vertexCount, i =>
                {
                    Point3d pt = mesh.Vertices[i];
                    distances[i] = GetPointSignedDistanceToCylinder(pt, linePoint, lineDirection, radius);
                });
            }
            else
            {
                for (int i = 0; i < vertexCount; i++)
                {
                    Point3d pt = mesh.Vertices[i];
                    distances[i] = GetPointSignedDistanceToCylinder(pt, linePoint, lineDirection, radius);
                }
            }

            return distances;
        }

        /// <summary>
        /// Helper method to compute true signed distance from a 3D point to an infinite cylinder.
        /// Returns 0 if exactly on cylinder surface, negative if inside cylinder, positive if outside cylinder.
        /// </summary>
        private static double GetPointSignedDistanceToCylinder(Point3d pt, Point3d linePt, Vector3d unitDir, double radius)
        {
            // Vector from axis line to the vertex
            Vector3d v = pt - linePt;

            // Component of v perpendicular to the axis line
            Vector3d perpendicularVector = v - (v * unitDir) * unitDir;

            // The true distance to the infinite cylinder axis is the length of this perpendicular vector
            double distanceToAxis = perpendicularVector.Length;

            // The true distance to the cylinder surface is (distance to axis - radius)
            // Negative when inside, Positive when outside
            return distanceToAxis - radius;
        }
    }
}
