/*
 * Runs a growth model over mesh vertices. A vertex counts as receptive when its value is at least
 * 1 or when any neighbour's value is. The point overload turns input points into start vertices
 * and forwards to the index overload. That overload builds neighbour lists and normalized
 * directional weights, seeds vertices with beta plus noise, and sets start vertices to 1. Each
 * iteration splits values into receptive and non-receptive parts, diffuses only the non-receptive
 * part, adds gamma to receptive cells and sums the two. The returned tuple holds values,
 * receptive, nonReceptive, nonReceptive2 and the receptive flags from the last iteration.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELDEREX
{
    public static class SnowFlake
    {
        public static Tuple<double[], double[], double[], double[], bool[]>
            Simulate(
            Rhino.Geometry.Mesh mesh, List<Rhino.Geometry.Point3d> points
            , double alpha, double beta, double randomBeta
            , double gamma
            , List<Rhino.Geometry.Vector3d> tangents, double F, int iterations)
        {
            HashSet<int> faceStartIndex = new HashSet<int>();
            // Points farther than a tenth of the bounding-box diagonal from the mesh are ignored.
            double distance = (mesh.GetBoundingBox(false).Diagonal.Length / 10);


            foreach (Rhino.Geometry.Point3d point in points)
            {
                Rhino.Geometry.MeshPoint closestPointInMesh = mesh.ClosestMeshPoint(point, distance);
                if ((closestPointInMesh != null))
                {
                    // The first vertex of the nearest face becomes the start vertex, and the set
                    // drops duplicates.
                    faceStartIndex.Add(mesh.Faces[closestPointInMesh.FaceIndex].A);
                }
            }

            if (faceStartIndex.Count == 0)
            {
                // If no point found the mesh, growth starts from vertex 0.
                faceStartIndex.Add(0);
            }
            
            return SnowFlake.Simulate(mesh,
                faceStartIndex.ToList(),
                alpha, beta, randomBeta, gamma,
                tangents, F, iterations);
        }
        public static Tuple<double[], double[], double[], double[], bool[]>
            Simulate(
            Rhino.Geometry.Mesh mesh, List<int> initiationIndices
            , double alpha, double beta, double randomBeta
            , double gamma,
              List<Rhino.Geometry.Vector3d> tangents, double F, int iterations)
        {
            int count = 0;
            Rhino.Geometry.Vector3d controlDirection = Rhino.Geometry.Vector3d.XAxis;

            if (tangents == null) tangents = new List<Rhino.Geometry.Vector3d>();
            // Missing tangents are filled with the X axis, so tangents[i] exists for every vertex.
            PopulateTangents(mesh, tangents);
            // Get the vertex size .

            count = mesh.Vertices.Count;

            double sumCount = iterations;

            double sumFactor = F;

            Rhino.Geometry.Vector3d tangent = tangents[0];
            
            // Initialize Data Structures.
            int[][] connectivity = new int[count][];
            double[][] directionalFactor = new double[count][];


            System.Threading.Tasks.Parallel.For(0, count, (i) =>
            {
                int sz = 0;

                int[] meshVertexConnectedVertices = mesh.Vertices.GetConnectedVertices(i);
                // This query is lazy and is enumerated three times below, each time without the
                // vertex itself.
                var vertexIndices = meshVertexConnectedVertices.Where(x => x != i);
                foreach (int item in vertexIndices)
                {
                    sz++;
                }

                connectivity[i] = new int[sz];
                directionalFactor[i] = new double[sz];

                int j = 0;

                double sum = 0;

                foreach (int item in vertexIndices)
                {
                    connectivity[i][j] = item;

                    double angle = Rhino.Geometry.Vector3d.VectorAngle((mesh.Vertices[item] - mesh.Vertices[i]), tangents[i]);

                    // Same shape as the reaction-diffusion weights: F along the tangent and 1
                    // across it.
                    double val = Math.Sqrt(Math.Sin(angle) * Math.Sin(angle) + (sumFactor * sumFactor) * Math.Cos(angle) * Math.Cos(angle));

                    sum += val;


                    directionalFactor[i][j] = val;
                    j++;
                }
                j = 0;
                // Rescales so the weights average 1. Example: raw weights 2, 1, 1 (sum 4) become
                // 1.5, 0.75, 0.75.
                foreach (int item in vertexIndices)
                {
                    directionalFactor[i][j] /= sum;
                    directionalFactor[i][j] *= directionalFactor[i].Length;
                    j++;
                }

                
            });


            var values = new double[count];

            var receptive = new double[count];
            var nonReceptive = new double[count];
            var nonReceptive2 = new double[count];

            var isReceptive = new bool[count];

            bool isReceptiveSomewhere = true;

            Random random = new Random();

            for (int i = 0; i < count; i++)
            {
                // The start value is uniform in beta ± randomBeta/2.
                values[i] = beta + (random.NextDouble() - 0.5) * randomBeta;
            }
            foreach (int item in initiationIndices)
            {
                // Start indices must be valid vertex indices, and they override the random start.
                values[item] = 1;
            }


            // Step 3.
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();

            for (int iteration = 0; iteration < sumCount; iteration++)
            {
                // This split runs in order over the current values before any are rewritten.
                for (int i = 0; i < values.Length; i++)
                {
                    nonReceptive2[i] = 0;
                    nonReceptive[i] = 0;
                    receptive[i] = 0;
                    isReceptive[i] = false;
                    // A vertex at or above 1 stays receptive and is not diffused.
                    if (values[i] >= 1)
                    {
                        receptive[i] = values[i];
                        isReceptive[i] = true;
                        continue;
                    }


                    isReceptiveSomewhere = false;
                    int[] neighbourIndices = connectivity[i];
                    foreach (int ind in neighbourIndices)
                    {
                        if (values[ind] >= 1)
                        {
                            isReceptiveSomewhere = true;
                            break;
                        }
                    }
                    if (isReceptiveSomewhere)
                    {
                        receptive[i] = values[i];
                        isReceptive[i] = true;
                        continue;
                    }
                    receptive[i] = 0;
                    // Only non-receptive vertices keep a nonReceptive value, so receptive
                    // neighbours add 0 to the diffusion below.
                    nonReceptive[i] = values[i];
                }
                System.Threading.Tasks.Parallel.For(0, values.Length, (i) =>
                {
                    // A vertex keeps 1 − α/2 of its own non-receptive amount.
                    nonReceptive2[i] = (1 - alpha / 2) * nonReceptive[i];

                    double avgNeighbour = 0;

                    int[] neighbourIndices = connectivity[i];

                    for (int j = 0; j < neighbourIndices.Length; j++)
                    {
                        int ind = neighbourIndices[j];
                        avgNeighbour += nonReceptive[ind] * directionalFactor[i][j];
                    }

                    // Example: α = 1, six neighbours with weight 1 each at 0.4, own value 0.4.
                    // That gives 0.5·0.4 + (1/12)·2.4 = 0.4, so a uniform field stays put.
                    nonReceptive2[i] += (alpha / (2 * neighbourIndices.Length)) * (avgNeighbour);

                    // Receptive cells gain gamma on every iteration.
                    if (isReceptive[i]) receptive[i] += gamma;
                });

                System.Threading.Tasks.Parallel.For(0, values.Length, (i) =>
                {
                    // This runs only after the diffusion pass, so that pass reads only old values.
                    values[i] = receptive[i] + nonReceptive2[i];
                });

            }
            sw.Stop();
            long t1 = sw.ElapsedMilliseconds;


            return new Tuple<double[], double[], double[], double[], bool[]>(values, receptive, nonReceptive, nonReceptive2, isReceptive);
        }

        /// <summary>
        /// Appends X axes until the list has one entry per vertex and leaves existing entries
        /// unchanged.
        /// </summary>
        public static void PopulateTangents(Rhino.Geometry.Mesh mesh, List<Rhino.Geometry.Vector3d> tangents)
        {
            if (tangents == null) tangents = new List<Rhino.Geometry.Vector3d>();
            for (int i = tangents.Count; i < mesh.Vertices.Count; i++)
            {
                tangents.Add(Rhino.Geometry.Vector3d.XAxis);
            }
        }
    }

}
