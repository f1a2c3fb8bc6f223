/*
 * Smooths per-vertex scalar and vector values over a mesh by repeatedly replacing each vertex's
 * value with a weighted average of its neighbours, and also provides a few related mesh utilities.
 * The RodolpheVaillant smoothers first build one weight per neighbour: inverse edge length,
 * normalized cotangent from CotanWeights, or uniform. They then run passes that read only the
 * previous pass's values and blend each unfixed vertex toward its neighbour average. SubdivideMesh
 * splits every triangle into four, interpolates weights onto the edge midpoints, and runs the
 * cotangent smoother with the original vertices pinned. The remaining methods explode a mesh into
 * one mesh per face, bridge matching naked border loops of two meshes with strip meshes, and
 * measure how far a shifted curve lies from the mesh along a direction.
 */
using Grasshopper;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using Rhino.Geometry.Intersect;
using System.Linq;
using Plankton;
using PlanktonGh;

namespace ELDEREX
{
    public static partial class MeshTools
    {
        /// <summary>
        /// Replaces mesh in place with a 1-to-4 triangle subdivision. When weigths has exactly one
        /// entry per vertex, it also rewrites weigths in place so it fits the new vertex set;
        /// otherwise weigths and nb_iter go unused.
        /// </summary>
        static private void SubdivideMesh(Mesh mesh, List<double> weigths, int nb_iter)
        {
            // Every face must be a triangle from here on, because the face loop below reads only
            // corners A, B and C.
            mesh.Faces.ConvertQuadsToTriangles();

            bool use_weights = false;
            // Weights are used only on an exact count match; any other length, including an empty
            // list, skips all weight work.
            if (weigths.Count == mesh.Vertices.Count)
            {
                use_weights = true;
            }

            // The copy keeps the original values at indices 0..n-1, so a midpoint value appended
            // for edge e lands at n + e, matching the vertex layout of found_mesh.
            List<double> weigths2 = new List<double>(weigths);

            List<Point3d> list_new_pts = new List<Point3d>();

            // There is one midpoint per topology edge, so an edge shared by two faces yields a
            // single new vertex, at index original vertex count plus edge index.
            for (int i = 0; i < mesh.TopologyEdges.Count; i++)
            {
                Line L = mesh.TopologyEdges.EdgeLine(i);
                list_new_pts.Add(L.PointAt(0.5));

                if (use_weights)
                {
                    IndexPair index_topo_vertices = mesh.TopologyEdges.GetTopologyVertices(i);
                    // A topology vertex can stand for several mesh vertices, and the first one's
                    // weight is used. Example: end weights 2 and 6 give a midpoint weight of 4.
                    int geo_ind_1 = mesh.TopologyVertices.MeshVertexIndices(index_topo_vertices.I)[0];
                    int geo_ind_2 = mesh.TopologyVertices.MeshVertexIndices(index_topo_vertices.J)[0];
                    weigths2.Add((weigths[geo_ind_1] + weigths[geo_ind_2]) / 2);
                }

            }



            // Vertex layout is the original vertices followed by the midpoints, which is the
            // layout the face indices below rely on.
            Mesh found_mesh = new Mesh();
            found_mesh.Vertices.AddVertices(mesh.Vertices);
            found_mesh.Vertices.AddVertices(list_new_pts);

            for (int i = 0; i < mesh.Faces.Count; i++)
            {

                int v1 = mesh.Faces[i].A;
                int v2 = mesh.Faces[i].B;
                int v3 = mesh.Faces[i].C;
                // Edges are looked up through topology vertices, so both faces sharing an edge
                // resolve to the same midpoint index.
                int e1 = mesh.TopologyEdges.GetEdgeIndex(mesh.TopologyVertices.TopologyVertexIndex(v1), mesh.TopologyVertices.TopologyVertexIndex(v2));
                int e2 = mesh.TopologyEdges.GetEdgeIndex(mesh.TopologyVertices.TopologyVertexIndex(v2), mesh.TopologyVertices.TopologyVertexIndex(v3));
                int e3 = mesh.TopologyEdges.GetEdgeIndex(mesh.TopologyVertices.TopologyVertexIndex(v3), mesh.TopologyVertices.TopologyVertexIndex(v1));
                // Three corner triangles pair each original corner with its two adjacent midpoints
                // in the source winding; the fourth, central triangle joins the three midpoints.
                found_mesh.Faces.AddFace(new MeshFace(v1, mesh.Vertices.Count + e1, mesh.Vertices.Count + e3));
                found_mesh.Faces.AddFace(new MeshFace(v2, mesh.Vertices.Count + e2, mesh.Vertices.Count + e1));
                found_mesh.Faces.AddFace(new MeshFace(v3, mesh.Vertices.Count + e3, mesh.Vertices.Count + e2));
                found_mesh.Faces.AddFace(new MeshFace(mesh.Vertices.Count + e1, mesh.Vertices.Count + e2, mesh.Vertices.Count + e3));

            }
            found_mesh.RebuildNormals();



            // Original vertices are pinned, so smoothing changes only the values interpolated at
            // the midpoints.
            List<bool> fixed_vertices_list = new List<bool>();
            for (int i = 0; i < found_mesh.Vertices.Count; i++)
            {
                if (i < mesh.Vertices.Count)
                {
                    fixed_vertices_list.Add(true);
                }
                else
                {
                    fixed_vertices_list.Add(false);
                }
            }



            if (use_weights)
            {
                // weigths2 holds exactly found_mesh's vertex count, which the strict count checks
                // in SmoothWeightsRodolpheVaillant require.
                List<double> smoothed_weights = SmoothWeightsRodolpheVaillant(found_mesh, weigths2, fixed_vertices_list, Smoothing_type.eCOTAN, nb_iter).ToList();
                // Clearing and refilling the caller's list is how the new weights are handed back,
                // since the method returns nothing.
                weigths.Clear();
                weigths.AddRange(smoothed_weights);
            }
            // The input mesh is overwritten last, after its topology has served all the lookups
            // above.
            mesh.CopyFrom(found_mesh);

        }

        /// <summary>
        /// Smooths one vector per vertex over nb_iter passes and returns a new array, leaving
        /// arg_list_weight_map unchanged. It throws if there are fewer values or fix flags than
        /// mesh vertices. Entries past the Plankton mesh's vertex count are never touched by the
        /// loops.
        /// </summary>
        public static Vector3d[] SmoothVectorsRodolpheVaillant(Mesh mesh, List<Vector3d> arg_list_weight_map, List<bool> fix, Smoothing_type type, int nb_iter)
        {
            if (arg_list_weight_map.Count < mesh.Vertices.Count)
            {
                throw new Exception("not enough weights for SmoothWeightsWithPlankton");
            }
            if (fix.Count < mesh.Vertices.Count)
            {
                throw new Exception("not enough fixing information for SmoothWeightsWithPlankton");
            }

            // Neighbours and cotangent weights come from the Plankton half-edge mesh, and its
            // vertex indices index the value and fix lists directly, so the two numberings must
            // agree.
            Plankton.PlanktonMesh mesh_p = mesh.ToPlanktonMesh();
            Vector3d[] list_weight_map = arg_list_weight_map.ToArray();


            // speed is the blend toward the neighbour average: 1 replaces the value outright,
            // while 0.9 keeps a tenth of the old value each pass.
            double speed = 1.0;

            double[][] weights = new double[mesh_p.Vertices.Count][];

            switch (type)
            {
                // Each neighbour gets total_length divided by its own distance, so nearer
                // neighbours count more. Example: distances 1 and 3 give a total of 4 and weights
                // 4 and 4/3, which the division by their sum later turns into 0.75 and 0.25.
                case Smoothing_type.eEDGE_LENGTH:
                    for (int i = 0; i < mesh_p.Vertices.Count; i++)
                    {
                        Point3d pt1 = mesh_p.Vertices[i].ToPoint3d();
                        int[] old_indices = mesh_p.Vertices.GetVertexNeighbours(i);
                        int valence = old_indices.Length;
                        weights[i] = new double[valence];
                        double total_length = 0;
                        for (int j = 0; j < valence; j++)
                        {
                            int ind2 = old_indices[j];
                            Point3d pt2 = mesh_p.Vertices[ind2].ToPoint3d();
                            double d = pt1.DistanceTo(pt2);
                            total_length += d;
                            weights[i][j] = d;
                        }

                        for (int j = 0; j < valence; j++)
                        {
                            weights[i][j] = total_length / weights[i][j];
                        }
                    }
                    break;
                // CotanWeights returns values already summing to 1, in the same neighbour order as
                // GetVertexNeighbours.
                case Smoothing_type.eCOTAN:
                    speed = 0.9;
                    for (int i = 0; i < mesh_p.Vertices.Count; i++)
                    {
                        int[] old_indices = mesh_p.Vertices.GetVertexNeighbours(i);
                        int valence = old_indices.Length;
                        weights[i] = new double[valence];



                        double tot = 0;
                        double[] weight_found = CotanWeights(mesh_p, i);
                        for (int j = 0; j < valence; j++)
                        {
                            double w = 1.0;
                            weights[i][j] = weight_found[j];
                            tot += w;
                        }

                    }
                    break;
                // Equal weights make the average a plain mean of the neighbours.
                case Smoothing_type.eUNIFORM:
                    speed = 1.0;
                    for (int i = 0; i < mesh_p.Vertices.Count; i++)
                    {
                        Point3d pt1 = mesh_p.Vertices[i].ToPoint3d();
                        int[] old_indices = mesh_p.Vertices.GetVertexNeighbours(i);
                        int valence = old_indices.Length;
                        weights[i] = new double[valence];
                        for (int j = 0; j < valence; j++)
                        {
                            weights[i][j] = 1.0;
                        }
                    }
                    break;
                default:
                    break;
            }


            Vector3d[] new_weight_map_value = new Vector3d[mesh_p.Vertices.Count];

            // Neighbour lists are cached once; weights[idx][j] belongs to neigbours[idx][j]
            // because both come from GetVertexNeighbours in the same order.
            int[][] neigbours = new int[mesh_p.Vertices.Count][];
            for (int i = 0; i < mesh_p.Vertices.Count; i++)
            {
                neigbours[i] = mesh_p.Vertices.GetVertexNeighbours(i);
            }

            // Each pass reads list_weight_map, writes new_weight_map_value and then copies it
            // back, so every vertex is averaged from the previous pass's values whatever the
            // visiting order.
            for (int N_iter = 0; N_iter < nb_iter; N_iter++)
            {
                for (int idx = 0; idx < mesh_p.Vertices.Count; idx++)
                {
                    int[] idx_neigbours = neigbours[idx];
                    Vector3d sum_weight = Vector3d.Zero;
                    double sum_dist = 0;
                    int valence = idx_neigbours.Length;

                    for (int j = 0; j < valence; j++)
                    {
                        int neigbhourg = idx_neigbours[j];
                        double weight = weights[idx][j];
                        // sum_dist accumulates the weights themselves, so dividing by it below
                        // turns any weight scheme into a weighted mean.
                        sum_dist += weight;
                        sum_weight += list_weight_map[neigbhourg] * weight;
                    }

                    Vector3d newVal = list_weight_map[idx];

                    // Fixed vertices keep their value but still feed into their neighbours'
                    // averages.
                    if (!fix[idx])
                    {
                        Vector3d average_new_pos = sum_weight / sum_dist;
                        // Example with speed 0.9: an old value of 10 and a neighbour average of 0
                        // give 1.
                        newVal = newVal * (1 - speed) + average_new_pos * speed;
                    }

                    new_weight_map_value[idx] = newVal;

                }
                for (int idx = 0; idx < mesh_p.Vertices.Count; idx++)
                {
                    list_weight_map[idx] = new_weight_map_value[idx];
                }
            }
            return list_weight_map;

        }

        /// <summary>
        /// Smooths a unit tangent direction field. Each input vector is projected onto the tangent
        /// plane of its vertex normal and unitized, averaged as in SmoothVectorsRodolpheVaillant,
        /// and then re-projected and unitized after every pass. Exactly one vector per mesh vertex
        /// is required.
        /// </summary>
        public static Vector3d[] SmoothVectorsRodolpheVaillantUnitVectors(Mesh mesh, List<Vector3d> arg_list_weight_map, List<bool> fix, Smoothing_type type, int nb_iter)
        {
            Plankton.PlanktonMesh mesh_p = mesh.ToPlanktonMesh();

            if (arg_list_weight_map.Count < mesh.Vertices.Count)
            {
                throw new Exception("not enough weights for SmoothWeightsWithPlankton");
            }
            if (arg_list_weight_map.Count > mesh.Vertices.Count)
            {
                throw new Exception("Too much weights for SmoothWeightsWithPlankton : try to Weld mesh before");
            }
            if (fix.Count < mesh.Vertices.Count)
            {
                throw new Exception("not enough fixing information for SmoothWeightsWithPlankton");
            }

            // Missing or short normals are rebuilt on the caller's mesh, so this method can modify
            // it.
            if (mesh.Normals == null || mesh.Normals.Count < mesh.Vertices.Count)
            {
                mesh.RebuildNormals();
            }

            Vector3d[] list_weight_map = new Vector3d[arg_list_weight_map.Count];
            //Project and Unit all incoming vectors
            for (int i = 0; i < arg_list_weight_map.Count; i++)
            {
                // n × (v × n) strips the normal component of v when n has unit length. Example: v
                // = (1,0,1) and n = (0,0,1) give v × n = (0,-1,0), and then (1,0,0).
                Vector3d temp = Vector3d.CrossProduct(arg_list_weight_map[i], (Vector3d)mesh.Normals[i]);
                list_weight_map[i] = Vector3d.CrossProduct((Vector3d)mesh.Normals[i], temp);
                // Unitize acts on the stored element because indexing an array of structs yields a
                // variable; the same call on a List element would change only a copy.
                list_weight_map[i].Unitize();
            }

            double speed = 1.0;

            double[][] weights = new double[mesh_p.Vertices.Count][];

            switch (type)
            {
                case Smoothing_type.eEDGE_LENGTH:
                    for (int i = 0; i < mesh_p.Vertices.Count; i++)
                    {
                        Point3d pt1 = mesh_p.Vertices[i].ToPoint3d();
                        int[] old_indices = mesh_p.Vertices.GetVertexNeighbours(i);
                        int valence = old_indices.Length;
                        weights[i] = new double[valence];
                        double total_length = 0;
                        for (int j = 0; j < valence; j++)
                        {
                            int ind2 = old_indices[j];
                            Point3d pt2 = mesh_p.Vertices[ind2].ToPoint3d();
                            double d = pt1.DistanceTo(pt2);
                            total_length += d;
                            weights[i][j] = d;
                        }

                        for (int j = 0; j < valence; j++)
                        {
                            weights[i][j] = total_length / weights[i][j];
                        }
                    }
                    break;
                case Smoothing_type.eCOTAN:
                    speed = 0.9;
                    for (int i = 0; i < mesh_p.Vertices.Count; i++)
                    {
                        int[] old_indices = mesh_p.Vertices.GetVertexNeighbours(i);
                        int valence = old_indices.Length;
                        weights[i] = new double[valence];



                        double tot = 0;
                        double[] weight_found = CotanWeights(mesh_p, i);
                        for (int j = 0; j < valence; j++)
                        {
                            double w = 1.0;
                            weights[i][j] = weight_found[j];
                            tot += w;
                        }

                    }
                    break;
                case Smoothing_type.eUNIFORM:
                    speed = 1.0;
                    for (int i = 0; i < mesh_p.Vertices.Count; i++)
                    {
                        Point3d pt1 = mesh_p.Vertices[i].ToPoint3d();
                        int[] old_indices = mesh_p.Vertices.GetVertexNeighbours(i);
                        int valence = old_indices.Length;
                        weights[i] = new double[valence];
                        for (int j = 0; j < valence; j++)
                        {
                            weights[i][j] = 1.0;
                        }
                    }
                    break;
                default:
                    break;
            }



            Vector3d[] new_weight_map_value = new Vector3d[mesh_p.Vertices.Count];

            int[][] neigbours = new int[mesh_p.Vertices.Count][];
            for (int i = 0; i < mesh_p.Vertices.Count; i++)
            {
                neigbours[i] = mesh_p.Vertices.GetVertexNeighbours(i);
            }

            for (int N_iter = 0; N_iter < nb_iter; N_iter++)
            {
                for (int idx = 0; idx < mesh_p.Vertices.Count; idx++)
                {
                    int[] idx_neigbours = neigbours[idx];
                    Vector3d sum_weight = Vector3d.Zero;
                    double sum_dist = 0;
                    int valence = idx_neigbours.Length;

                    for (int j = 0; j < valence; j++)
                    {
                        int neigbhourg = idx_neigbours[j];
                        double weight = weights[idx][j];
                        sum_dist += weight;
                        sum_weight += list_weight_map[neigbhourg] * weight;
                    }

                    Vector3d newVal = list_weight_map[idx];

                    // A fixed vertex keeps its already projected unit vector, and re-projecting it
                    // in the copy-back leaves its direction unchanged.
                    if (!fix[idx])
                    {
                        Vector3d average_new_pos = sum_weight / sum_dist;
                        newVal = newVal * (1 - speed) + average_new_pos * speed;
                    }

                    new_weight_map_value[idx] = newVal;

                }
                // Averaging unit vectors generally shortens them and can tilt them off the tangent
                // plane, so without this step lengths would shrink pass after pass and the field
                // would drift out of the surface.
                for (int idx = 0; idx < mesh_p.Vertices.Count; idx++)
                {
                    //Unitize dsmoothed value to make it as a vector
                    //Take cross product with mesh normal and cross resulted vector with normal

                    Vector3d temp = Vector3d.CrossProduct(new_weight_map_value[idx], (Vector3d)mesh.Normals[idx]);
                    list_weight_map[idx] = Vector3d.CrossProduct((Vector3d)mesh.Normals[idx], temp);
                    list_weight_map[idx].Unitize();
                }
            }
            return list_weight_map;

        }



        /// <summary>
        /// Scalar counterpart of SmoothVectorsRodolpheVaillant, with the same weight schemes and
        /// pass structure. It requires exactly one value per mesh vertex and returns a new array,
        /// leaving arg_list_weight_map unchanged.
        /// </summary>
        public static double[] SmoothWeightsRodolpheVaillant(Mesh mesh, List<double> arg_list_weight_map, List<bool> fix, Smoothing_type type, int nb_iter)
        {
            if (arg_list_weight_map.Count < mesh.Vertices.Count)
            {
                throw new Exception("not enough weights for SmoothWeight");
            }

            // An overlong list is rejected here, whereas the vector version accepts one.
            if (arg_list_weight_map.Count > mesh.Vertices.Count)
            {
                throw new Exception("Too much weights for SmoothWeights : try to Weld mesh before");
            }

            if (fix.Count < mesh.Vertices.Count)
            {
                throw new Exception("not enough fixing information for SmoothWeights");
            }


            // Plankton vertex order indexes the values directly, so the value count has to match
            // the vertex count exactly.
            Plankton.PlanktonMesh mesh_p = mesh.ToPlanktonMesh();
            double[] list_weight_map = arg_list_weight_map.ToArray();


            double speed = 1.0;

            double[][] weights = new double[mesh_p.Vertices.Count][];

            switch (type)
            {
                case Smoothing_type.eEDGE_LENGTH:
                    for (int i = 0; i < mesh_p.Vertices.Count; i++)
                    {
                        Point3d pt1 = mesh_p.Vertices[i].ToPoint3d();
                        int[] old_indices = mesh_p.Vertices.GetVertexNeighbours(i);
                        int valence = old_indices.Length;
                        weights[i] = new double[valence];
                        double total_length = 0;
                        for (int j = 0; j < valence; j++)
                        {
                            int ind2 = old_indices[j];
                            Point3d pt2 = mesh_p.Vertices[ind2].ToPoint3d();
                            double d = pt1.DistanceTo(pt2);
                            total_length += d;
                            weights[i][j] = d;
                        }

                        for (int j = 0; j < valence; j++)
                        {
                            weights[i][j] = total_length / weights[i][j];
                        }
                    }
                    break;
                case Smoothing_type.eCOTAN:
                    speed = 0.9;
                    for (int i = 0; i < mesh_p.Vertices.Count; i++)
                    {
                        int[] old_indices = mesh_p.Vertices.GetVertexNeighbours(i);
                        int valence = old_indices.Length;
                        weights[i] = new double[valence];



                        double tot = 0;
                        double[] weight_found = CotanWeights(mesh_p, i);
                        for (int j = 0; j < valence; j++)
                        {
                            double w = 1.0;
                            weights[i][j] = weight_found[j];
                            tot += w;
                        }

                    }
                    break;
                case Smoothing_type.eUNIFORM:
                    speed = 1.0;
                    for (int i = 0; i < mesh_p.Vertices.Count; i++)
                    {
                        Point3d pt1 = mesh_p.Vertices[i].ToPoint3d();
                        int[] old_indices = mesh_p.Vertices.GetVertexNeighbours(i);
                        int valence = old_indices.Length;
                        weights[i] = new double[valence];
                        for (int j = 0; j < valence; j++)
                        {
                            weights[i][j] = 1.0;
                        }
                    }
                    break;
                default:
                    break;
            }



            double[] new_weight_map_value = new double[mesh_p.Vertices.Count];

            int[][] neigbours = new int[mesh_p.Vertices.Count][];
            for (int i = 0; i < mesh_p.Vertices.Count; i++)
            {
                neigbours[i] = mesh_p.Vertices.GetVertexNeighbours(i);
            }

            for (int N_iter = 0; N_iter < nb_iter; N_iter++)
            {
                for (int idx = 0; idx < mesh_p.Vertices.Count; idx++)
                {
                    int[] idx_neigbours = neigbours[idx];
                    double sum_weight = 0;
                    double sum_dist = 0;
                    int valence = idx_neigbours.Length;

                    for (int j = 0; j < valence; j++)
                    {
                        int neigbhourg = idx_neigbours[j];
                        double weight = weights[idx][j];
                        sum_dist += weight;
                        sum_weight += list_weight_map[neigbhourg] * weight;
                    }

                    double newVal = list_weight_map[idx];

                    if (!fix[idx])
                    {
                        // Example with edge-length weights: neighbours valued 2 and 8 at distances
                        // 1 and 3 get weights 4 and 4/3. The average is (8 + 32/3) / (16/3) = 3.5,
                        // which speed 1 makes the new value.
                        double average_new_pos = sum_weight / sum_dist;
                        newVal = newVal * (1 - speed) + average_new_pos * speed;
                    }

                    new_weight_map_value[idx] = newVal;

                }
                for (int idx = 0; idx < mesh_p.Vertices.Count; idx++)
                {
                    list_weight_map[idx] = new_weight_map_value[idx];
                }
            }
            return list_weight_map;

        }

        /// <summary>
        /// Replaces each free vertex outright with the weighted mean of its neighbours, using
        /// uniform 1/valence or normalized cotangent weights and no blend factor. A vertex is held
        /// when fix says so, or, when fixedBoundary is true, when Plankton reports it on the
        /// boundary.
        /// </summary>
        public static List<double> SmoothWeightsWithPlankton(Mesh mesh, List<double> vals, List<bool> fix, int nsteps, bool use_cotan, bool fixedBoundary)
        {
            if (vals.Count < mesh.Vertices.Count)
            {
                throw new Exception("not enough weights for SmoothWeightsWithPlankton");
            }
            if (fix.Count < mesh.Vertices.Count)
            {
                throw new Exception("not enough fixing information for SmoothWeightsWithPlankton");
            }
            Plankton.PlanktonMesh m = mesh.ToPlanktonMesh();
            // vals is rebound to a fresh list every step, so the caller's list is never modified,
            // although with nsteps 0 the same list object is returned.
            for (int step = 0; step < nsteps; step++)
            {
                // tmp gets one entry per Plankton vertex in order, so after the first step vals
                // has exactly that length.
                List<double> tmp = new List<double>();
                for (int vi = 0; vi < m.Vertices.Count; vi++)
                {
                    if (!fix[vi] && !(m.Vertices.IsBoundary(vi) && fixedBoundary))
                    {
                        int[] neighbours = m.Vertices.GetVertexNeighbours(vi);
                        double[] weights = new double[neighbours.Length];
                        if (use_cotan)
                        {
                            // Both branches give weights summing to 1, so no division follows.
                            // Example with uniform weights: three neighbours valued 3, 6 and 9
                            // give 6.
                            weights = CotanWeights(m, vi);
                        }
                        else
                        {

                            for (int i = 0; i < neighbours.Length; i++)
                            {
                                weights[i] = 1.0 / neighbours.Length;
                            }
                        }
                        double val = 0;
                        for (int i = 0; i < neighbours.Length; i++)
                        {
                            val += weights[i] * (vals[neighbours[i]]);
                        }

                        tmp.Add(val);
                    }
                    else
                    {
                        // Held vertices carry the previous step's value unchanged.
                        tmp.Add(vals[vi]);
                    }
                }
                vals = tmp;
            }
            return vals;
        }


        /// <summary>
        /// Returns one weight per neighbour of vertex i, in GetVertexNeighbours order, normalized
        /// to sum to 1. Each weight is the sum of the absolute cotangents of the two angles
        /// opposite the edge from i to that neighbour, taken in the triangles formed with the
        /// previous and the next neighbour around the ring.
        /// </summary>
        public static double[] CotanWeights(Plankton.PlanktonMesh P, int i)
        {
            // Upper bound equal to the cotangent of a one-millionth-radian angle, about 1e6, so
            // near-degenerate triangles cannot produce unbounded weights; the literal is a float
            // widened to double.
            double cotClamp = Math.Cos(0.000001f)/Math.Sin(0.000001f);
            int[] above = P.Vertices.GetVertexNeighbours(i);
            Point3d Node = P.Vertices[i].ToPoint3d();
            int Valence = P.Vertices.GetValence(i);       //valence of node
            Point3d[] NodeNs = new Point3d[Valence]; //array of vertices above
            Vector3d[] CR1 = new Vector3d[Valence]; //half edge vertors
            Vector3d[] CR2 = new Vector3d[Valence]; //half edge vertors
            double[] cot = new double[Valence];
            double sum_cot = 0;
            for (int j = 0; j < Valence; j++)
            {
                NodeNs[j] = P.Vertices[above[j]].ToPoint3d();
                // CR1[j] runs from the centre vertex to neighbour j.
                CR1[j] = NodeNs[j] - Node;
            }
            for (int j = 0; j < Valence; j++)
            {
                // CR2[j] runs from neighbour j to the next one, wrapping from last to first, so
                // the neighbours are treated as a closed ring.
                CR2[j] = NodeNs[(j + 1) % Valence] - NodeNs[j];
            }
            for (int j = 0; j < above.Length; j++)
            {
                int jm1 = (j + Valence - 1) % Valence;
                // dot / |cross| is the cotangent of the angle between two vectors. CR1[jm1] points
                // into neighbour j-1 and CR2[jm1] points out of it, so this is minus the cotangent
                // of the angle at j-1 opposite edge i-j, and Math.Abs removes the sign.
                Vector3d A = Vector3d.CrossProduct(CR1[jm1], CR2[jm1]);
                double numA = CR1[jm1] * CR2[jm1];
                int jp1 = (j + 1) % Valence;
                // Both vectors point into neighbour j+1, so this is directly the cotangent of the
                // angle at j+1, the other angle opposite edge i-j.
                Vector3d B = Vector3d.CrossProduct(CR1[jp1], CR2[j]);
                double numB = CR1[jp1] * CR2[j];
                cot[j] = Math.Abs(numA / A.Length) + Math.Abs(numB / B.Length);
                // A zero dot over a zero cross length (0/0) gives NaN and counts as 0; a nonzero
                // dot over zero length gives infinity, which the clamp bounds.
                if (Double.IsNaN(cot[j])) cot[j] = 0;
                cot[j] = RhinoMath.Clamp(cot[j], -cotClamp, cotClamp);
                sum_cot = sum_cot + cot[j];
            }

            for (int j = 0; j < cot.Length; j++)
            {
                // Example: raw values 1, 1 and 2 become 0.25, 0.25 and 0.5.
                cot[j] = cot[j] / sum_cot;
            }
            return cot;
        }

        /// <summary>
        /// Smooths weight_map in place over the Rhino mesh's own vertex connectivity and returns
        /// that same array; every vertex moves, since there is no fix list. Its eCOTAN case gives
        /// every neighbour weight 1 with speed 0.9, so it differs from eUNIFORM only in the blend
        /// factor.
        /// </summary>
        public static double[] SmoothWeightsTriangularMesh(double[] weight_map, Mesh mesh,Smoothing_type type , int nb_iter )
        {
            double speed = 1.0;

            double[][] weights = new double[mesh.Vertices.Count][];

            switch (type)
            {
                case Smoothing_type.eEDGE_LENGTH:
                    for (int i = 0; i < mesh.Vertices.Count; i++)
                    {
                        Point3d pt1 = (Point3d)mesh.Vertices[i];
                        int[] old_indices = mesh.Vertices.GetConnectedVertices(i);
                        int valence = old_indices.Length;
                        weights[i] = new double[valence];
                        double total_length = 0;
                        for (int j = 0; j < valence; j++)
                        {
                            int ind2 = old_indices[j];
                            Point3d pt2 = (Point3d)mesh.Vertices[ind2];
                            double d = pt1.DistanceTo(pt2);
                            total_length += d;
                            weights[i][j] = d;
                        }

                        for (int j = 0; j < valence; j++)
                        {
                            weights[i][j] = total_length / weights[i][j];
                        }
                    }
                    break;
                case Smoothing_type.eCOTAN:
                    speed = 0.9;
                    for (int i = 0; i < mesh.Vertices.Count; i++)
                    {
                        Point3d pt1 = (Point3d)mesh.Vertices[i];
                        int[] old_indices = mesh.Vertices.GetConnectedVertices(i);
                        int valence = old_indices.Length;
                        weights[i] = new double[valence];



                        double tot = 0;
                        for (int j = 0; j < valence; j++)
                        {
                            double w = 1.0;
                            weights[i][j] = w;
                            tot += w;
                        }

                    }
                    break;
                case Smoothing_type.eUNIFORM:
                    speed = 1.0;
                    for (int i = 0; i < mesh.Vertices.Count; i++)
                    {
                        Point3d pt1 = (Point3d)mesh.Vertices[i];
                        int[] old_indices = mesh.Vertices.GetConnectedVertices(i);
                        int valence = old_indices.Length;
                        weights[i] = new double[valence];
                        for (int j = 0; j < valence; j++)
                        {
                            weights[i][j] = 1.0;
                        }
                    }
                    break;
                default:
                    break;
            }



            double[] new_weight_map_value = new double[mesh.Vertices.Count];

            int[][] neigbours = new int[mesh.Vertices.Count][];
            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                // GetConnectedVertices is called in the same order as during weight setup, which
                // keeps weights[idx][j] aligned with neigbours[idx][j].
                neigbours[i] = mesh.Vertices.GetConnectedVertices(i);
            }

            for (int N_iter = 0; N_iter < nb_iter; N_iter++)
            {
                for (int idx = 0; idx < mesh.Vertices.Count; idx++)
                {
                    int[] idx_neigbours = neigbours[idx];
                    double sum_weight = 0;
                    double sum_dist = 0;
                    int valence = idx_neigbours.Length;

                    for (int j = 0; j < valence; j++)
                    {
                        int neigbhourg = idx_neigbours[j];
                        double weight = weights[idx][j];
                        sum_dist += weight;
                        sum_weight += weight_map[neigbhourg] * weight;
                    }

                    double newVal = weight_map[idx];

                    double average_new_pos = sum_weight / sum_dist;
                    newVal = newVal * (1 - speed) + average_new_pos * speed;

                    new_weight_map_value[idx] = newVal;

                }
                for (int idx = 0; idx < mesh.Vertices.Count; idx++)
                {
                    weight_map[idx] = new_weight_map_value[idx];
                }
            }
            return weight_map;
        }

        /// <summary>
        ///  Return a list of triangular or quad meshes from a quad mesh.
        ///  Explode creates n meshes where n is the source mesh's face count.
        /// </summary>
        public static List<Mesh> MeshExplodeExtractAllFacesAsMeshes(Mesh sourceMesh)
        {
            List<Mesh> resultMeshes = new List<Mesh>();
            if (sourceMesh == null || sourceMesh.Faces.Count == 0)
                return resultMeshes; // Retourner une liste vide si le maillage est null ou vide

            // Déterminer si les tableaux optionnels sont valides et ont la bonne taille de manière globale
            bool useColors = sourceMesh.VertexColors.Count == sourceMesh.Vertices.Count;
            bool useTexCoords = sourceMesh.TextureCoordinates.Count == sourceMesh.Vertices.Count;
            bool useNormals = sourceMesh.Normals.Count == sourceMesh.Vertices.Count;
            // Face normals are checked against the face count and copied by face index rather than
            // by corner.
            bool useFaceNormals = sourceMesh.FaceNormals.Count == sourceMesh.Faces.Count;

            // Itérer sur chaque face du maillage source
            for (int faceIndex = 0; faceIndex < sourceMesh.Faces.Count; faceIndex++)
            {
                MeshFace face = sourceMesh.Faces[faceIndex];
                Mesh newMesh = new Mesh();

                // Vertices are added in corner order A, B, C, then D, and every attribute array
                // follows the same order. That is why the face below is always 0, 1, 2 (, 3) and
                // keeps the source winding.
                newMesh.Vertices.Add(sourceMesh.Vertices[face.A]);
                newMesh.Vertices.Add(sourceMesh.Vertices[face.B]);
                newMesh.Vertices.Add(sourceMesh.Vertices[face.C]);
                // For a triangle face Rhino stores D equal to C, so the fourth corner is copied
                // only for quads; no vertex is shared between the resulting meshes.
                bool is_quad = face.IsQuad;
                if (is_quad)
                {
                    newMesh.Vertices.Add(sourceMesh.Vertices[face.D]);
                }

                if (useColors)
                {
                    newMesh.VertexColors.Add(sourceMesh.VertexColors[face.A]);
                    newMesh.VertexColors.Add(sourceMesh.VertexColors[face.B]);
                    newMesh.VertexColors.Add(sourceMesh.VertexColors[face.C]);
                    if (is_quad)
                    {
                        newMesh.VertexColors.Add(sourceMesh.VertexColors[face.D]);
                    }
                }
                if (useTexCoords)
                {
                    newMesh.TextureCoordinates.Add(sourceMesh.TextureCoordinates[face.A]);
                    newMesh.TextureCoordinates.Add(sourceMesh.TextureCoordinates[face.B]);
                    newMesh.TextureCoordinates.Add(sourceMesh.TextureCoordinates[face.C]);
                    if (is_quad)
                    {
                        newMesh.TextureCoordinates.Add(sourceMesh.TextureCoordinates[face.D]);
                    }
                }
                if (useNormals)
                {
                    newMesh.Normals.Add(sourceMesh.Normals[face.A]);
                    newMesh.Normals.Add(sourceMesh.Normals[face.B]);
                    newMesh.Normals.Add(sourceMesh.Normals[face.C]);
                    if (is_quad)
                    {
                        newMesh.Normals.Add(sourceMesh.Normals[face.D]);
                    }
                }
                if (useFaceNormals) newMesh.FaceNormals.AddFaceNormal(sourceMesh.FaceNormals[faceIndex]);

                if (is_quad)
                {
                    newMesh.Faces.AddFace(0, 1, 2, 3);
                }
                else
                {
                    newMesh.Faces.AddFace(0, 1, 2);
                }


                // Ajouter le nouveau maillage à la liste résultante

                resultMeshes.Add(newMesh);
            }
            return resultMeshes;
        }



        /// <summary>
        /// For each naked vertex loop of mesh1, builds a strip mesh bridging that loop to the
        /// vertices with the same indices in mesh2. Equal vertex counts are required, and the same
        /// index is taken to mean corresponding vertices in both meshes.
        /// </summary>
        public static List<Mesh> ConnectBorderOfMeshes(Mesh mesh1, Mesh mesh2)
        {
            if (mesh1.Vertices.Count != mesh2.Vertices.Count)
            {
                throw new System.Exception("Connect Naked Edges : Meshes must have same topology, so same number of vertices ...");
            }

            // Distance below which two points count as coincident when quads are collapsed.
            double smallest = 0.000001;

            List<List<int>> naked_vertex_indices_list = ListOfNakedVertexOnMesh(mesh1);
            List<Mesh> concatenated_list_of_stripe = new List<Mesh>();

            foreach (var naked_vertex_indices in naked_vertex_indices_list)
            {
                Mesh mesh_ = new Mesh();

                // Strip vertex layout: positions 0..n-1 come from mesh1 and n..2n-1 from the
                // matching mesh2 vertices.
                List<Point3d> found_points = new List<Point3d>();
                for (int i = 0; i < naked_vertex_indices.Count; i++)
                {
                    found_points.Add((Point3d)mesh1.Vertices[naked_vertex_indices[i]]);
                }
                for (int i = 0; i < naked_vertex_indices.Count; i++)
                {
                    found_points.Add((Point3d)mesh2.Vertices[naked_vertex_indices[i]]);
                }

                mesh_.Vertices.AddVertices(found_points);

                // Each consecutive pair in the loop, wrapping from last to first, gives a quad i,
                // next, next+n, i+n. Example with n = 4 and i = 3: next is 0 and the quad is 3, 0,
                // 4, 7.
                for (int i = 0; i < naked_vertex_indices.Count; i++)
                {
                    int next_i = (i + 1) % naked_vertex_indices.Count;

                    List<Point3d> pts = new List<Point3d>();
                    pts.Add((Point3d)mesh1.Vertices[naked_vertex_indices[i]]);
                    pts.Add((Point3d)mesh1.Vertices[naked_vertex_indices[next_i]]);
                    pts.Add((Point3d)mesh2.Vertices[naked_vertex_indices[next_i]]);
                    pts.Add((Point3d)mesh2.Vertices[naked_vertex_indices[i]]);

                    List<int> indices = new List<int>();
                    indices.Add(i);
                    indices.Add(next_i);
                    indices.Add(next_i + naked_vertex_indices.Count);
                    indices.Add(i + naked_vertex_indices.Count);

                    // Points and their strip indices are filtered together, so indices2 stays
                    // aligned with pts.
                    pts = Point3dTools.SuppressConsecutiveDuplicatePoints(pts, smallest, indices, out List<int> indices2);
                    if (pts.Count > 1)
                    {
                        // This compares the closing pair, last back to first. Example: if mesh1
                        // and mesh2 share the vertex at loop position i, pts starts and ends with
                        // the same point, so the last one is dropped.
                        if (pts[0].DistanceTo(pts[pts.Count - 1]) < smallest)
                        {
                            pts.RemoveAt(pts.Count - 1);
                            indices2.RemoveAt(indices2.Count - 1);
                        }
                    }

                    // A quad that lost one corner becomes a triangle; two or fewer remaining
                    // points add no face at all.
                    if (pts.Count == 3)
                    {
                        mesh_.Faces.AddFace(new MeshFace(indices2[0], indices2[1], indices2[2]));
                    }

                    if (pts.Count == 4)
                    {
                        mesh_.Faces.AddFace(new MeshFace(indices2[0], indices2[1], indices2[2], indices2[3]));
                    }
                }
                if (mesh_.Faces.Count > 0)
                {
                    // Coincident vertices are merged and unused or degenerate parts are removed
                    // before normals are rebuilt and unified across the strip.
                    mesh_.Vertices.CombineIdentical(true, true);
                    mesh_.Vertices.CullUnused();
                    mesh_.Faces.CullDegenerateFaces();
                    mesh_.Compact();
                    mesh_.RebuildNormals();
                    mesh_.UnifyNormals();



                    // Cleanup can remove every face, so the face count is checked again before the
                    // strip is kept.
                    if (mesh_.Faces.Count > 0)
                    { concatenated_list_of_stripe.Add(mesh_); }
                }
                else
                {
                    mesh_.Compact();
                }

            }
            return concatenated_list_of_stripe;
        }


        /// <summary>
        /// For each mesh vertex, picks a point on a copy of curve shifted back along direction,
        /// casts a ray from it along direction onto the mesh, and returns the signed distance along
        /// direction from the hit to the matching point on the unshifted curve. The bool array
        /// marks vertices whose ray hit; pts_1 receives the curve-copy point and pts_2 the hit
        /// point.
        /// </summary>
        public static (double[], bool[]) GetWholeMeshMovemementFrontCurve(Mesh mesh, Curve curve, Vector3d direction, out Curve curveShifted, out Point3d[] pts_1, out Point3d[] pts_2)
        {
            BoundingBox bb_mesh = mesh.GetBoundingBox(false);
            BoundingBox bb_curve = curve.GetBoundingBox(false);
            // d is negative, so shift moves the curve copy against direction by the length of the
            // mesh's bounding-box diagonal.
            double d = -bb_mesh.Diagonal.Length;
            // direction is unitized before use, so shift has exactly the diagonal length and the
            // dot product below measures true distance.
            direction.Unitize();
            Vector3d shift = direction * d;
            curveShifted = curve.DuplicateCurve();
            curveShifted.Transform(Transform.Translation(shift));
            double[] movement_values = new double[mesh.Vertices.Count];
            bool[] has_intividual_pt = new bool[mesh.Vertices.Count];
            pts_1 = new Point3d[mesh.Vertices.Count];
            pts_2 = new Point3d[mesh.Vertices.Count];

            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                // This line reaches from the vertex twice the diagonal back against direction; its
                // closest point on the shifted curve selects the curve point behind that vertex.
                LineCurve line_curve = new LineCurve(mesh.Vertices[i], (Point3d)mesh.Vertices[i] + direction * d * 2);
                curveShifted.ClosestPoints(line_curve, out Point3d pt1, out Point3d pt2);
                // The ray starts from the curve point, not from the vertex, so the hit is whatever
                // part of the mesh that ray crosses first.
                Ray3d ray = new Ray3d(pt1, direction);
                double t = Intersection.MeshRay(mesh, ray);
                // MeshRay returns a negative parameter when nothing is hit, so only t > 0 counts
                // as a hit.
                if (t > 0)
                {
                    pts_1[i] = pt1;
                    pts_2[i] = ray.PointAt(t);
                    // Subtracting shift maps pt1 back onto the original curve. Example with
                    // direction +Z and diagonal 10: a curve point at z = 5 is shifted to z = -5,
                    // and a hit at z = 2 gives -5 - 2 + 10 = 3, the original curve point's height
                    // above the hit.
                    movement_values[i] = (pt1 - ray.PointAt(t) - shift) * direction;
                    has_intividual_pt[i] = true;
                }
                else
                {
                    // Vertices without a hit get 0, and their pts_1 and pts_2 entries stay at the
                    // default point (0,0,0).
                    movement_values[i] = 0;
                    has_intividual_pt[i] = false;
                }
            }

            return (movement_values, has_intividual_pt);
        }

    }
}
