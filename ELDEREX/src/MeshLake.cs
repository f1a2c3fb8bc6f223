/*
 * Splits a weighted mesh into lake patches. Each patch grows from a vertex whose weight is not
 * above any neighbour's, then spreads ring by ring over faces while newly reached vertices stay at
 * or above the highest vertex already reached. The constructor does all the work: it builds a
 * neighbour table, finds the minima, then calls MakeListOfFaces for each minimum, and that method
 * calls IsFaceOk for each candidate face. The vertex and face taken flags are shared by every
 * lake, so minima are handled in index order and anything claimed or refused by one lake is never
 * offered to a later one. Each patch becomes its own Mesh, stored with a spill weight at the same
 * position in a second list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MathNet.Numerics;

using Rhino.Geometry;

namespace ELDEREX
{
    public class MeshLake
    {
        public List<Point3d> lowestVertices;
        /// <summary>
        /// Parallel to lowestVertices: entry k is the vertex index of point k, filled in ascending
        /// index order.
        /// </summary>
        public List<int> lowestVerticesIndexes;
        /// <summary>
        /// For each vertex index, the vertices sharing an edge with it; a neighbour made of several
        /// welded mesh vertices is represented only by the first of them.
        /// </summary>
        int[][] tab_tab_neighbourIndices;
        Dictionary<int, List<int>> dictionaryVertexIndexToFacesIndex;
        /// <summary>
        /// Shared by all lakes: a vertex reached by any lake stays taken for the rest of the
        /// constructor.
        /// </summary>
        bool[] tab_vertexTaken;
        /// <summary>
        /// Set when a face is examined, whether it is accepted or refused, so each face is tested
        /// at most once for the whole mesh.
        /// </summary>
        bool[] tab_faceTaken;
        Mesh mesh;
        /// <summary>
        /// One weight per vertex index of the working mesh; the list passed in needs at least as
        /// many entries as the mesh has vertices, or the lookups throw.
        /// </summary>
        double[] tab_weights;
        public List<Mesh> lst_lakesNotCutted;
        /// <summary>
        /// lst_weightsLake[k] is the spill weight of lst_lakesNotCutted[k].
        /// </summary>
        public List<double> lst_weightsLake;
        public MeshLake(Mesh arg_mesh, List<double> weights, int argLimitRecursion, int testIndex)
        {

            // Works on a triangulated copy, so the caller's mesh is not changed and every face has
            // exactly the three corners A, B and C that IsFaceOk reads.
            this.mesh = arg_mesh.DuplicateMesh();
            this.mesh.Faces.ConvertQuadsToTriangles();
            this.tab_weights = weights.ToArray();
            this.lowestVertices = new List<Point3d>();
            this.lowestVerticesIndexes = new List<int>();
            this.tab_tab_neighbourIndices = new int[mesh.Vertices.Count][];
            // find all the minimums (lowest openings) (we do not start from the lowest to be deterministic)
            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                // Welded mesh vertices share one topology vertex, so neighbours are found in
                // topology terms and each neighbour is mapped back to its first mesh vertex.
                int topologyIndex = mesh.TopologyVertices.TopologyVertexIndex(i);
                int[] connectedTopologyIndices = mesh.TopologyVertices.ConnectedTopologyVertices(topologyIndex, sorted: true);
                int[] neighbourIndices = new int[connectedTopologyIndices.Length];
                for (int j = 0; j < connectedTopologyIndices.Length; j++)
                {
                    neighbourIndices[j] = mesh.TopologyVertices.MeshVertexIndices(connectedTopologyIndices[j])[0];
                }
                this.tab_tab_neighbourIndices[i] = neighbourIndices;
            }
            for (int index = 0; index < mesh.Vertices.Count; index++)
            {
                int[] varNeighbourIndices = this.tab_tab_neighbourIndices[index];
                bool vertexOk = true;
                foreach (int arrayIndex in varNeighbourIndices)
                {
                    // Only a strictly lower neighbour disqualifies, so on a flat area of equal
                    // weights every vertex is a minimum; later ones are skipped once an earlier
                    // lake has reached them.
                    if (tab_weights[arrayIndex] < tab_weights[index])
                    {
                        vertexOk = false;
                        break;
                    }
                }
                if (vertexOk)
                {
                    // this vertex is a MINIMUM
                    this.lowestVerticesIndexes.Add(index);
                    this.lowestVertices.Add((Point3d)mesh.Vertices[index]);
                }
            }
            // Maps a vertex index to the faces around it; MakeListOfFaces reads it for each
            // frontier vertex.
            this.dictionaryVertexIndexToFacesIndex = MeshTools.FastGetVertexFaces(mesh);
            this.tab_vertexTaken = new bool[mesh.Vertices.Count];
            this.tab_faceTaken = new bool[mesh.Faces.Count];
            this.lst_lakesNotCutted = new List<Mesh>();
            this.lst_weightsLake = new List<double>();

            // for each minimum found generate a lake using the neighbourhood
            // a lake das not contain any other lowest vertex indexes
            foreach (int indexOfLowestVertex in lowestVerticesIndexes)
            {
                // A minimum reached while an earlier lake was growing starts no lake of its own.
                if (this.tab_vertexTaken[indexOfLowestVertex])
                {
                    // if vertex is taken skip
                    continue;
                }
                double lwight;
                List<int> lst_indexesFaces = MakeListOfFaces(
                            indexOfLowestVertex,
                            argLimitRecursion, out lwight
                    );
                var lake = new Mesh();
                // A minimum whose surrounding faces were all taken or refused already yields no
                // lake and no weight, which keeps both output lists the same length.
                if (lst_indexesFaces.Count > 0)
                {
                    // Every vertex is copied so the face indices of the working mesh stay valid;
                    // CullUnused then drops the unreferenced vertices and renumbers the faces.
                    lake.Vertices.AddVertices(this.mesh.Vertices);
                    foreach (int indexFace in lst_indexesFaces)
                    {
                        lake.Faces.AddFace(this.mesh.Faces[indexFace]);
                    }
                    lake.Vertices.CullUnused();
                    lake.RebuildNormals();

                    lst_lakesNotCutted.Add(lake);
                    // Stays double.MaxValue when growth ended without refusing any face.
                    lst_weightsLake.Add(lwight);
                }
            }
        }
        /// <summary>
        /// Grows one lake breadth-first from arg_index for at most argLimitRecursion rings and
        /// returns the accepted face indices. Each ring examines every untaken face around the
        /// current frontier, and accepted faces add their untaken corners to the next frontier. The
        /// first refusal lowers the threshold for the rest of that ring and ends growth once the
        /// ring is finished.
        /// </summary>
        public List<int> MakeListOfFaces(
            int arg_index, int argLimitRecursion, out double minWeight
            )
        {
            minWeight = double.MaxValue;

            List<int> lst_dummy = new List<int>();
            List<int> lst_tabIndexes = new List<int>() { arg_index };
            tab_vertexTaken[arg_index] = true;
            for (int i = 0; i < argLimitRecursion; i++)
            {
                bool stopIterator = false;
                HashSet<int> newIndexes = new HashSet<int>();
                // Reset to double.MaxValue at the start of each ring; after a refusal it drops to
                // that face's highest taken weight, and IsFaceOk then refuses any later face of
                // the ring whose three corners are all above it.
                double maxWeight = double.MaxValue;
                foreach (int tabIndex in lst_tabIndexes)
                {
                    foreach (int faceIndex in dictionaryVertexIndexToFacesIndex[tabIndex])
                    {
                        // add the faces around the highest vertex index
                        if (!tab_faceTaken[faceIndex])
                        {
                            tab_faceTaken[faceIndex] = true;
                            // minWeight keeps the lowest weight at which a face was refused,
                            // which is the spill level of the lake.
                            double faceWeight;
                            // Example: taken corners at weights 2 and 3 with an untaken corner at
                            // 2.5 are refused with faceWeight 3, so maxWeight becomes 3 and
                            // minWeight becomes at most 3.
                            if (IsFaceOk(faceIndex, maxWeight, out faceWeight))
                            {
                                lst_dummy.Add(faceIndex);
                                if (!tab_vertexTaken[mesh.Faces[faceIndex].A])
                                {
                                    newIndexes.Add(mesh.Faces[faceIndex].A);
                                }
                                if (!tab_vertexTaken[mesh.Faces[faceIndex].B])
                                {
                                    newIndexes.Add(mesh.Faces[faceIndex].B);
                                }
                                if (!tab_vertexTaken[mesh.Faces[faceIndex].C])
                                {
                                    newIndexes.Add(mesh.Faces[faceIndex].C);
                                }
                            }
                            else
                            {
                                maxWeight = faceWeight;
                                // A face refused by the all-corners-above-threshold test reports
                                // double.MinValue, which is kept out of minWeight; maxWeight still
                                // takes that value, so every remaining face of the ring with
                                // finite weights is refused too.
                                if (faceWeight > double.MinValue)
                                {
                                    minWeight = Math.Min(minWeight, faceWeight);
                                }
                                stopIterator = true;
                            }
                        }
                    }
                }
                // Vertices found in this ring are marked taken only here, so while the ring runs,
                // faces still treat them as untaken corners that must weigh at least the highest
                // taken weight.
                lst_tabIndexes = newIndexes.ToList();
                foreach (int tabIndex in lst_tabIndexes)
                {
                    tab_vertexTaken[tabIndex] = true;
                }
                // The break comes after the whole ring, not at the refused face, so the ring's
                // other faces were still accepted or refused.
                if (stopIterator)
                {
                    // no more vertices of higher weight exists break out of mesh.Vertices indices
                    break;
                }
            }
            return lst_dummy;
        }
        /// <summary>
        /// Accepts a face when at least one corner lies at or below thresholdDistance and every
        /// untaken corner weighs at least as much as the heaviest taken corner. The out value is
        /// that heaviest taken weight, or double.MinValue when the threshold test refuses the face
        /// before any corner is read.
        /// </summary>
        public bool IsFaceOk(int faceIndex, double thresholdDistance, out double maxWeight)
        {
            bool return_bool = true;
            double minWeight = double.MaxValue;
            maxWeight = double.MinValue;
            double currentMax = double.MinValue;
            bool atLeast1vxTaken = false;

            int countWeight = 0;

            if (this.tab_weights[mesh.Faces[faceIndex].A] > thresholdDistance)
            {
                countWeight++;
            }
            if (this.tab_weights[mesh.Faces[faceIndex].B] > thresholdDistance)
            {
                countWeight++;
            }
            if (this.tab_weights[mesh.Faces[faceIndex].C] > thresholdDistance)
            {
                countWeight++;
            }
            // With a threshold of double.MaxValue, as in the first ring, this never fires for
            // finite weights.
            if (countWeight >= 3) return false; // To avoid the cliques


            // currentMax and the out maxWeight track the same value; the caller uses the out value
            // as the spill level.
            if (this.tab_vertexTaken[mesh.Faces[faceIndex].A])
            {
                minWeight = Math.Min(this.tab_weights[mesh.Faces[faceIndex].A], minWeight);
                maxWeight = Math.Max(this.tab_weights[mesh.Faces[faceIndex].A], maxWeight);
                currentMax = Math.Max(this.tab_weights[mesh.Faces[faceIndex].A], currentMax);
                atLeast1vxTaken = true;
            }
            if (this.tab_vertexTaken[mesh.Faces[faceIndex].B])
            {
                minWeight = Math.Min(this.tab_weights[mesh.Faces[faceIndex].B], minWeight);
                maxWeight = Math.Max(this.tab_weights[mesh.Faces[faceIndex].B], maxWeight);
                currentMax = Math.Max(this.tab_weights[mesh.Faces[faceIndex].B], currentMax);
                atLeast1vxTaken = true;
            }
            if (this.tab_vertexTaken[mesh.Faces[faceIndex].C])
            {
                minWeight = Math.Min(this.tab_weights[mesh.Faces[faceIndex].C], minWeight);
                maxWeight = Math.Max(this.tab_weights[mesh.Faces[faceIndex].C], maxWeight);
                currentMax = Math.Max(this.tab_weights[mesh.Faces[faceIndex].C], currentMax);
                atLeast1vxTaken = true;
            }

            // A face with no taken corner has nothing to compare with the lake, so it is reported
            // by an exception instead of a result.
            if (!atLeast1vxTaken)
            {
                throw new Exception("This face as all vertex indexes not fixed faceIndex=" + faceIndex.ToString());
            }

            // Example: with taken corners at 1 and 4, an untaken corner at 4 passes, while one at
            // 3.9 fails because it is below 4.
            if (!tab_vertexTaken[mesh.Faces[faceIndex].A])
            {
                if (this.tab_weights[mesh.Faces[faceIndex].A] < currentMax)
                {
                    return_bool = false;
                }
            }
            if (!tab_vertexTaken[mesh.Faces[faceIndex].B])
            {
                if (this.tab_weights[mesh.Faces[faceIndex].B] < currentMax)
                {
                    return_bool = false;
                }
            }
            if (!tab_vertexTaken[mesh.Faces[faceIndex].C])
            {
                if (this.tab_weights[mesh.Faces[faceIndex].C] < currentMax)
                {
                    return_bool = false;
                }
            }
            return return_bool;
        }
    }
}
