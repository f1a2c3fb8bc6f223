/*
 * Grows a triangle mesh one step at a time. Each vertex is pushed by the sum of its neighbour
 * offsets, by an exponential repulsion from points within a radius, by a noise vector and by a
 * unit pull toward a target point, all scaled by dt squared and a per-vertex weight. The UV
 * overloads read the weights from the mesh's UV channel, the other overloads take them as arrays,
 * and the inhibitor rules shrink them after each move. An edge gets a midpoint when it is long
 * relative to split_radius and its average weight, and SubdivideFacesUsingEdges then rebuilds the
 * faces so that neighbours sharing a split edge stay joined. The multi-step overloads feed each
 * step's mesh and weights into the next until nRecursion steps are done or maxSeconds has passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper.Kernel.Geometry;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Types.Transforms;
using Plankton;
using Grasshopper.Kernel.Data;

namespace ELDEREX
{
    public static class DifferentialGrowth
    {
        /// <summary>
        /// Reads per-vertex weights from the mesh's UV channel, runs the GH_Field multi-step growth
        /// and writes the resulting weights back as UV on the output. The overload it calls
        /// triangulates the passed mesh in place, so the caller's mesh also changes.
        /// </summary>
        public static void DiffGrowth(
            Mesh arg_meshUV,
            DifferentialGrowthSettings settings,
            int nRecursion,
            bool threshold,
            double maxSeconds,
            GH_Field field,

            out Mesh outMeshUV)
        {
            var w_pt = MeshTools.GetWeightInUVmesh(arg_meshUV, true);
            DiffGrowth(arg_meshUV, w_pt, settings, nRecursion, threshold, maxSeconds, field, out Mesh mesh, out double[] w);
            // After subdivision the output has more vertices than the input, and w is sized to
            // match, so each new midpoint keeps its interpolated weight in the UV channel.
            MeshTools.SetWeightAsUVToMesh(ref mesh, w);
            outMeshUV = mesh;
        }

        /// <summary>
        /// Runs the same growth as the GH_Field multi-step overload but keeps every intermediate
        /// mesh, each with its weights stored as UV. The list has one entry per completed step.
        /// </summary>
        public static void DiffGrowthList(
            Mesh arg_meshUV,
            DifferentialGrowthSettings settings,
            int nRecursion,
            bool threshold,
            double maxSeconds,
            GH_Field field,

            out List<Mesh> outMeshesUV)
        {
            // Works on a copy, so unlike DiffGrowth the caller's mesh is neither triangulated nor
            // moved.
            var meshInit = arg_meshUV.DuplicateMesh();
            var w_pt = MeshTools.GetWeightInUVmesh(meshInit, true);
            meshInit.Faces.ConvertQuadsToTriangles();
            outMeshesUV = new List<Mesh>();

            // The clock is checked only after a step finishes, so at least one step runs whenever
            // nRecursion is positive, and the last step can end past maxSeconds. Example: with
            // maxSeconds 2 and steps of 0.8 s, steps end at 0.8, 1.6 and 2.4 s, and the loop stops
            // after the third.
            var start = DateTime.Now;
            for (int i = 0; i < nRecursion; i++)
            {
                DiffGrowth(
                    meshInit,
                    w_pt,
                    settings,
                    threshold,
                    field,

                    out Mesh meshOut,
                    out double[] w
                    );

                MeshTools.SetWeightAsUVToMesh(ref meshOut, w);
                outMeshesUV.Add(meshOut);
                // Each step's output becomes the next input. Meshes already added to the list are
                // not moved again, because the single step duplicates its input before changing
                // positions.
                meshInit = meshOut;
                w_pt = w;

                TimeSpan span = DateTime.Now - start;
                if (span.TotalSeconds > maxSeconds) break;
            }
        }

        /// <summary>
        /// Runs up to nRecursion single steps with a GH_Field as the noise source. With nRecursion
        /// 0 the outputs are the triangulated input mesh and the input weight array itself, not
        /// copies.
        /// </summary>
        public static void DiffGrowth(
            Mesh arg_mesh,
            double[] arg_tab_weights,
            DifferentialGrowthSettings settings,
            int nRecursion,
            bool threshold,
            double maxSeconds,
            GH_Field field,

            out Mesh outMesh,
            out double[] out_tab_Weights)
        {
            var meshInit = arg_mesh;
            // This changes the caller's mesh directly, before any step runs.
            meshInit.Faces.ConvertQuadsToTriangles();
            var w_pt = arg_tab_weights;
            outMesh = meshInit;
            out_tab_Weights = w_pt;

            // Same time rule as DiffGrowthList: the limit is tested after a step completes, so a
            // step in progress is never cut short.
            var start = DateTime.Now;
            for (int i = 0; i < nRecursion; i++)
            {
                DiffGrowth(
                    meshInit,
                    w_pt,
                    settings,
                    threshold,
                    field,

                    out Mesh meshOut,
                    out double[] w);

                outMesh = meshOut;
                out_tab_Weights = w;
                meshInit = meshOut;
                w_pt = w;

                TimeSpan span = DateTime.Now - start;
                if (span.TotalSeconds > maxSeconds) break;
            }
        }
        /// <summary>
        /// Performs one growth step. Forces are computed from the unmoved arg_mesh, so every vertex
        /// sees its neighbours' old positions whatever the loop order, and the moved positions are
        /// written into the copy meshOut. Split flags are then chosen per edge and passed, with the
        /// new weights, to SubdivideFacesUsingEdges.
        /// </summary>
        public static void DiffGrowth(
            Mesh arg_mesh,
            double[] arg_tab_weights,
            DifferentialGrowthSettings settings,
            bool threshold,
            GH_Field field,

            out Mesh outMesh,
            out double[] out_tab_Weights)
  
        {
            // create a mesh out of the old mesh and the calculated new point positions
            var kd = new CloudUniquePoints3D(arg_mesh.Vertices.ToList());

            // Entries stay 0 for skipped vertices, so a vertex with no weight keeps weight 0 in
            // every later step.
            var weights = new double[arg_mesh.Vertices.Count];
            // Boundary vertices are exempt from the base inhibitor below, so that rule never
            // reduces their weight.
            var tab_isNaked = arg_mesh.GetNakedEdgePointStatus();


            var meshOut = arg_mesh.DuplicateMesh();
            var values = new double[meshOut.Vertices.Count];
            // The shell factor is computed only when it is used; otherwise values stays all zeros
            // and is never read.
            if (settings.inhibit_shell > 0)
            {
                values = MeshToolsMeasure.Calc_Shell_Factor(meshOut);
            }

            for (int i = 0; i < arg_mesh.Vertices.Count; i++)
            {
                // when no weight, do not draw the vertex new position
                var localPointWeight = arg_tab_weights[i];
                // A weight below double.Epsilon freezes the vertex, and this includes the negative
                // weights the base inhibitor can produce. A frozen vertex is neither moved nor
                // given a new weight.
                if (localPointWeight < double.Epsilon)
                    continue;

                Point3d oldpt = arg_mesh.Vertices[i];
                var attr = calc_vert_attraction(arg_mesh, i);
                // The point cloud was built from arg_mesh before any vertex moved, so repulsion
                // also uses the old positions.
                var rep = calc_vert_repulsion(arg_mesh, i, kd, settings.repulsion_radius);
                var noiseDir = field.TensorAt(oldpt);

                // Unit pull toward settings.growth_dir_obj, with fac_growth_dir setting its
                // strength. If the vertex coincides with the target, the difference is zero and
                // adds nothing.
                var dirObj = settings.growth_dir_obj - oldpt;
                dirObj.Unitize();

                // The combined force is scaled by dt squared and by the vertex weight. Example: a
                // force of length 4 with dt 0.5 and weight 0.5 moves the vertex by 4 × 0.25 × 0.5
                // = 0.5 before the per-axis scale.
                Vector3d displacement = (settings.fac_attr * attr + settings.fac_rep * rep + settings.fac_noise * noiseDir + settings.fac_growth_dir * dirObj) * settings.dt * settings.dt * localPointWeight;

                // settings.scale multiplies each axis separately, so a zero Z component leaves
                // every vertex's Z unchanged.
                oldpt += new Vector3d(settings.scale.X * displacement.X, settings.scale.Y * displacement.Y, settings.scale.Z * displacement.Z);
                meshOut.Vertices[i] = (Point3f)oldpt;

                // calculate weights AKA inhibitors
                if (settings.inhibit_base > 0)
                {
                    // Interior weights are raised to the power 1 + inhibit_base and then lowered
                    // by 0.01. Example: weight 0.8 with inhibit_base 1 gives 0.64 - 0.01 = 0.63.
                    // Weight 0.05 gives -0.0075, which freezes the vertex on the next step.
                    if (tab_isNaked[i] == false)
                        localPointWeight = Math.Pow(localPointWeight, 1 + settings.inhibit_base) - 0.01;
                }

                if (settings.inhibit_shell > 0)
                {
                    var value = values[i];
                    // Divides the weight by the shell factor raised to inhibit_shell. Example: a
                    // factor of 2 with inhibit_shell 1 halves the weight, while a factor below 1
                    // raises it.
                    localPointWeight *= Math.Pow(value, -1 * settings.inhibit_shell);
                }
                weights[i] = localPointWeight;
            }

            // on edges, if boundary length if more than radius, then subdivide
            var tab_edgeBool = new bool[arg_mesh.TopologyEdges.Count];
            for (int j = 0; j < arg_mesh.TopologyEdges.Count; j++)
            {
                // The split test uses the weights this step started with, not the inhibited ones
                // just computed, and takes edge lengths from arg_mesh before the move.
                double n = calc_avg_edge_weight(arg_mesh, arg_tab_weights, j);
                // An edge is split when length × average weight exceeds split_radius. Example:
                // split_radius 1, average weight 0.5 and length 2.5 give 2.5 > 2, so the edge
                // splits. An edge whose average weight is 0 never splits.
                if (n >= double.Epsilon)
                    if ((arg_mesh.TopologyEdges.EdgeLine(j).Length / settings.split_radius) > (1 / n))
                    {
                        tab_edgeBool[j] = true;
                    }
            }

            // The flags are indexed by arg_mesh's topology edges but applied to meshOut, a
            // duplicate whose positions alone have changed. A count mismatch makes the subdivision
            // throw, and the midpoints are taken from the moved positions.
            SubdivideFacesUsingEdges(meshOut, tab_edgeBool, weights, threshold, out outMesh, out out_tab_Weights);

        }
        /// <summary>
        /// UV-weighted entry point that uses the built-in curl noise instead of a GH_Field. Like
        /// the field version, it triangulates the passed mesh in place.
        /// </summary>
        public static void DiffGrowth(
            Mesh arg_meshUV,
            DifferentialGrowthSettings settings,
            int nRecursion,
            bool threshold,
            double maxSeconds,

            out Mesh outMeshUV)
        {
            var w_pt = MeshTools.GetWeightInUVmesh(arg_meshUV, true);
            DiffGrowth(arg_meshUV, w_pt, settings, nRecursion, threshold, maxSeconds, out Mesh outMesh, out double[] w);
            MeshTools.SetWeightAsUVToMesh(ref outMesh, w);
            outMeshUV = outMesh;
        }

        /// <summary>
        /// Multi-step loop for the curl-noise step, with the same output and time-limit rules as
        /// the GH_Field loop.
        /// </summary>
        public static void DiffGrowth(
            Mesh arg_mesh,
            double[] arg_tab_weights,
            DifferentialGrowthSettings settings,
            int nRecursion,
            bool threshold,
            double maxSeconds,

            out Mesh outMesh,
            out double[] out_tab_Weights)
        {
            // As in the GH_Field variant, quads are triangulated in place, because the
            // subdivision only reads the A, B and C corners of each face.
            var meshInit = arg_mesh;
            meshInit.Faces.ConvertQuadsToTriangles();
            var w_pt = arg_tab_weights;
            outMesh = meshInit;
            out_tab_Weights = w_pt;

            var start = DateTime.Now;
            for (int i = 0; i < nRecursion; i++)
            {
                DiffGrowth(
                    meshInit,
                    w_pt,
                    settings,
                    threshold,

                    out Mesh meshOut,
                    out double[] w);

                outMesh = meshOut;
                out_tab_Weights = w;
                meshInit = meshOut;
                w_pt = w;

                TimeSpan span = DateTime.Now - start;
                if (span.TotalSeconds > maxSeconds) break;
            }
        }
        /// <summary>
        /// One growth step driven by curl Perlin noise built from settings.noise_scale and
        /// settings.seed. Apart from the noise source, it matches the GH_Field step.
        /// </summary>
        public static void DiffGrowth(
            Mesh arg_mesh,
            double[] arg_tab_weights,
            DifferentialGrowthSettings settings,
            bool threshold,

            out Mesh outMesh,
            out double[] out_tab_Weights)
        {
            // create a mesh out of the old mesh and the calculated new point positions
            var kd = new CloudUniquePoints3D(arg_mesh.Vertices.ToList());
            var offsetX = 0.0;
            var offsetY = 0.0;
            var offsetZ = 0.0;


            var delta = 0.1;
            var field = new CurlPerlinField3D(settings.noise_scale, offsetX, offsetY, offsetZ, delta, settings.seed);
            // The seed also shifts every sample point along Z by seed units, so different seeds
            // sample different regions of the field.
            var seedPt = Vector3d.ZAxis * settings.seed;

            var weights = new double[arg_mesh.Vertices.Count];
            var tab_isNaked = arg_mesh.GetNakedEdgePointStatus();


            var meshOut = arg_mesh.DuplicateMesh();
            var values = new double[meshOut.Vertices.Count];
            if (settings.inhibit_shell > 0)
            {
                values = MeshToolsMeasure.Calc_Shell_Factor(meshOut);
            }

            for (int i = 0; i < arg_mesh.Vertices.Count; i++)
            {
                // when no weight, do not draw the vertex new position
                var localPointWeight = arg_tab_weights[i];
                if (localPointWeight < double.Epsilon)
                    continue;

                Point3d oldpt = arg_mesh.Vertices[i];
                var attr = calc_vert_attraction(arg_mesh, i);
                var rep = calc_vert_repulsion(arg_mesh, i, kd, settings.repulsion_radius);
                // Positions are multiplied by noise_scale before sampling and then shifted by
                // seedPt. Example: with noise_scale 0.1 and seed 3, the point (10, 0, 0) is
                // sampled at (1, 0, 3).
                var noiseDir = field.Force(oldpt * settings.noise_scale + seedPt);

                Vector3d dirObj = Vector3d.ZAxis;

                dirObj = settings.growth_dir_obj - oldpt;
                dirObj.Unitize();

                Vector3d displacement = (settings.fac_attr * attr + settings.fac_rep * rep + settings.fac_noise * noiseDir + settings.fac_growth_dir * dirObj) * settings.dt * settings.dt * localPointWeight;

                oldpt += new Vector3d(settings.scale.X * displacement.X, settings.scale.Y * displacement.Y, settings.scale.Z * displacement.Z);
                meshOut.Vertices[i] = (Point3f)oldpt;

                // calculate weights AKA inhibitors
                if (settings.inhibit_base > 0)
                {
                    if (tab_isNaked[i] == false)
                        localPointWeight = Math.Pow(localPointWeight, 1 + settings.inhibit_base) - 0.01;
                }

                if (settings.inhibit_shell > 0)
                {
                    var value = values[i];
                    localPointWeight *= Math.Pow(value, -1 * settings.inhibit_shell);
                }

                weights[i] = localPointWeight;
            }

            // on edges, if boundary length if more than radius, then subdivide

            var tab_edgeBool = new bool[arg_mesh.TopologyEdges.Count];
            for (int i = 0; i < arg_mesh.TopologyEdges.Count; i++)
            {
                // Same split test as the GH_Field step: length / split_radius > 1 / average
                // weight.
                double avgEdgeWeight = calc_avg_edge_weight(arg_mesh, arg_tab_weights, i);
                if (avgEdgeWeight >= double.Epsilon)
                    if ((arg_mesh.TopologyEdges.EdgeLine(i).Length / settings.split_radius) > (1 / avgEdgeWeight))
                    {
                        tab_edgeBool[i] = true;
                    }
            }
            SubdivideFacesUsingEdges(meshOut, tab_edgeBool, weights, threshold, out outMesh, out out_tab_Weights);
        }
        /// <summary>
        /// Returns the mean of the weights at the edge's two ends. A topology vertex can stand for
        /// several coincident mesh vertices, and only the first one's weight is read.
        /// </summary>
        public static double calc_avg_edge_weight(Mesh mesh, double[] tab_weights, int edgeIndex)
        {
            double count = 0;
            double sum = 0;

            var neig = mesh.TopologyEdges.GetTopologyVertices(edgeIndex);
            sum += tab_weights[mesh.TopologyVertices.MeshVertexIndices(neig.I)[0]] + tab_weights[mesh.TopologyVertices.MeshVertexIndices(neig.J)[0]];
            count += 2;

            return (sum / count);
        }
        /// <summary>
        /// Returns the mean of all endpoint weights over the listed edges, so a vertex shared by
        /// two listed edges counts once per edge. An empty list gives 0 / 0, which is NaN.
        /// </summary>
        public static double calc_avg_edge_weight(Mesh mesh, double[] tab_weights, List<int> lst_edges)
        {
            double sum = 0;
            double count = 0;
            for (int i = 0; i < lst_edges.Count; i++)
            {
                int edgeIndex = lst_edges[i];
                var neig = mesh.TopologyEdges.GetTopologyVertices(edgeIndex);
                sum += tab_weights[mesh.TopologyVertices.MeshVertexIndices(neig.I)[0]];
                sum += tab_weights[mesh.TopologyVertices.MeshVertexIndices(neig.J)[0]];
                count += 2;
            }
            sum /= count;
            return sum;
        }
        /// <summary>
        /// Returns the sum, not the mean, of the vectors from the vertex to each connected vertex,
        /// so the pull grows with valence. Example: neighbours offset by (1, 0, 0) and (-1, 0, 2)
        /// give (0, 0, 2).
        /// </summary>
        public static Vector3d calc_vert_attraction(Mesh mesh, int vertexIndex)
        {

            Vector3d attr = Vector3d.Zero;

            var arr = mesh.Vertices.GetConnectedVertices(vertexIndex);
            foreach (var item in arr)
            {
                attr += mesh.Vertices[item] - mesh.Vertices[vertexIndex];
            }

            return attr;
        }
        /// <summary>
        /// Pushes the vertex away from each point that kd returns within radius, skipping the
        /// vertex's own index.
        /// </summary>
        public static Vector3d calc_vert_repulsion(Mesh mesh, int vertIndex, CloudUniquePoints3D kd, double radius)
        {
            Vector3d rep = Vector3d.Zero;
            var arr = kd.GetIndexes(mesh.Vertices[vertIndex], radius);

            foreach (var item_i in arr)
            {
                if (item_i == vertIndex) { continue; }
                // A coincident point gives a zero direction, so it adds no repulsion even though
                // the falloff is at its maximum.
                Vector3d dir = mesh.Vertices[vertIndex] - mesh.Vertices[item_i];
                var dist = dir.Length;

                // set the point maximum repulsion
                dir.Unitize();

                // The falloff is e^(1 - d/r) - 1: about 1.718 at d = 0, about 0.649 at d = r/2 and
                // 0 at d = r, so the force fades smoothly to zero at the radius.
                var repJ = Math.Exp(-1 * (dist / radius) + 1) - 1;
                rep += dir * repJ;
            }
            return rep;
        }


        /// <summary>
        /// Splits each flagged edge at its midpoint, rebuilds every face from its A, B and C
        /// corners, and carries weights over to the new vertices. Throws when the flag array length
        /// differs from the topology edge count.
        /// </summary>
        public static void SubdivideFacesUsingEdges(
            Mesh arg_mesh, bool[] arg_tab_IsEdgeSubdivided, double[] tab_weights, bool threshold,
            out Mesh out_mesh, out double[] out_tab_weights)
        {
            if (arg_tab_IsEdgeSubdivided.Length != arg_mesh.TopologyEdges.Count)
            {
                throw new Exception("ELDEREX ! SubdivideEdgesOnMiddle :  arg_tab_IsEdgeSubdivided must have the same number of elements as the number of mesh edges " +
                    "initial vert=" + arg_mesh.Vertices.Count.ToString() + " edges=" + arg_mesh.TopologyEdges.Count.ToString() + " faces =" + arg_mesh.Faces.Count.ToString() +
                    " arg_tab_IsEdgeSubdivided=" + arg_tab_IsEdgeSubdivided.Length.ToString() + " tab_weights=" +  tab_weights.Length.ToString());
            }



            out_mesh = new Mesh();
            out_mesh.Vertices.AddVertices(arg_mesh.Vertices); // apply add vertex positions

            // Maps a topology edge index to its midpoint's vertex index, or 0 when the edge is not
            // split. A value of 0 never clashes with a midpoint, because midpoints are numbered
            // upward from the original vertex count.
            var times_Vertices_are_applied = new int[arg_tab_IsEdgeSubdivided.Length];
            // Starts one below the vertex count so that the first midpoint gets index
            // Vertices.Count, matching the order of Vertices.Add below.
            int count = arg_mesh.Vertices.Count - 1;
            for (int i = 0; i < arg_tab_IsEdgeSubdivided.Length; i++)
            {
                //calculate the new vertex list (add more vertex)
                if (arg_tab_IsEdgeSubdivided[i])
                {
                    count++;
                    times_Vertices_are_applied[i] = count;
                    // Midpoints are taken from this mesh's current positions, so after a growth
                    // step they lie on the moved edges.
                    out_mesh.Vertices.Add(arg_mesh.TopologyEdges.EdgeLine(i).PointAt(0.5));
                }
            }

            //recalculate the Points Weight
            out_tab_weights = new double[out_mesh.Vertices.Count];
            for (int i = 0; i < arg_mesh.Vertices.Count; i++)
            {
                out_tab_weights[i] = tab_weights[i];
            }
            // Now create the faces  
            for (int i = 0; i < arg_tab_IsEdgeSubdivided.Length; i++)
            {
                if (arg_tab_IsEdgeSubdivided[i])
                {
                    var Ipair = arg_mesh.TopologyEdges.GetTopologyVertices(i);
                    // Endpoint weights are read from the first mesh vertex of each topology
                    // vertex.
                    int a = arg_mesh.TopologyVertices.MeshVertexIndices(Ipair.I)[0];
                    int b = arg_mesh.TopologyVertices.MeshVertexIndices(Ipair.J)[0];

                    if (threshold)
                    {
                        // put threshold for weights
                        if (tab_weights[a] < double.Epsilon || tab_weights[b] <= double.Epsilon)
                        {
                            // With threshold on, a midpoint next to a frozen vertex gets weight 0,
                            // so frozen regions gain no growing midpoints.
                            out_tab_weights[times_Vertices_are_applied[i]] = 0; // when the weights are 0 define the multiple weight to 0
                        }
                        else
                        {
                            // Otherwise the midpoint takes the mean of its two ends. Example: ends
                            // of 0.6 and 0.2 give 0.4, but with threshold on and one end at 0 the
                            // midpoint gets 0 instead of 0.3.
                            out_tab_weights[times_Vertices_are_applied[i]] = ((tab_weights[a] + tab_weights[b]) / 2);
                        }
                    }
                    else
                    {
                        out_tab_weights[times_Vertices_are_applied[i]] = ((tab_weights[a] + tab_weights[b]) / 2);
                    }
                }
            }


            // Each face is rebuilt from the walk A, [mAB], B, [mBC], C, [mCA], where a bracketed
            // midpoint appears only if that edge is split. Faces sharing a split edge use the same
            // midpoint index, so no cracks open between them.
            for (int i = 0; i < arg_mesh.Faces.Count; i++)
            {
                bool AiBi = false;
                bool BiCi = false;
                bool CiAi = false;
                List<int> lst_vert = new List<int>() { arg_mesh.Faces[i].A };

                int curveIndex = arg_mesh.TopologyEdges.GetEdgeIndex(
                    arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].A),
                    arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].B));

                if (times_Vertices_are_applied[curveIndex] > 0)
                {
                    lst_vert.Add(times_Vertices_are_applied[curveIndex]);
                    AiBi = true;
                }
                lst_vert.Add(arg_mesh.Faces[i].B);
                curveIndex = arg_mesh.TopologyEdges.GetEdgeIndex(
                    arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].B),
                    arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].C));

                if (times_Vertices_are_applied[curveIndex] > 0)
                {
                    lst_vert.Add(times_Vertices_are_applied[curveIndex]);
                    BiCi = true;
                }
                lst_vert.Add(arg_mesh.Faces[i].C);
                curveIndex = arg_mesh.TopologyEdges.GetEdgeIndex(
                    arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].C),
                    arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].A));

                if (times_Vertices_are_applied[curveIndex] > 0)
                {
                    lst_vert.Add(times_Vertices_are_applied[curveIndex]);
                    CiAi = true;
                }

                if (AiBi == true && BiCi == true && CiAi == true)
                {
                    // All three edges split gives the list A, mAB, B, mBC, C, mCA. The face
                    // becomes three corner triangles plus the middle one, all keeping the A-B-C
                    // winding.
                    out_mesh.Faces.AddFace(lst_vert[0], lst_vert[1], lst_vert[5]);
                    out_mesh.Faces.AddFace(lst_vert[1], lst_vert[2], lst_vert[3]);
                    out_mesh.Faces.AddFace(lst_vert[3], lst_vert[4], lst_vert[5]);
                    out_mesh.Faces.AddFace(lst_vert[1], lst_vert[3], lst_vert[5]);
                } // this is a face with 3 divisions
                else if (AiBi == true && BiCi == true && CiAi == false)
                {
                    // AB and BC split gives the list A, mAB, B, mBC, C, so index 4 is C.
                    out_mesh.Faces.AddFace(lst_vert[0], lst_vert[1], lst_vert[4]);
                    out_mesh.Faces.AddFace(lst_vert[1], lst_vert[3], lst_vert[4]);
                    out_mesh.Faces.AddFace(lst_vert[1], lst_vert[2], lst_vert[3]);
                }
                else if (AiBi == true && BiCi == false && CiAi == true)
                {
                    // AB and CA split gives the list A, mAB, B, C, mCA.
                    out_mesh.Faces.AddFace(lst_vert[0], lst_vert[1], lst_vert[4]);
                    out_mesh.Faces.AddFace(lst_vert[1], lst_vert[2], lst_vert[3]);
                    out_mesh.Faces.AddFace(lst_vert[1], lst_vert[3], lst_vert[4]);
                }
                else if (AiBi == false && BiCi == true && CiAi == true)
                {
                    // BC and CA split gives the list A, B, mBC, C, mCA.
                    out_mesh.Faces.AddFace(lst_vert[0], lst_vert[1], lst_vert[4]);
                    out_mesh.Faces.AddFace(lst_vert[1], lst_vert[2], lst_vert[4]);
                    out_mesh.Faces.AddFace(lst_vert[2], lst_vert[3], lst_vert[4]);
                }
                else if (AiBi == true && BiCi == false && CiAi == false)
                {
                    // Only AB split gives the list A, mAB, B, C, producing two triangles that
                    // share the edge mAB-C.
                    out_mesh.Faces.AddFace(lst_vert[0], lst_vert[1], lst_vert[3]);
                    out_mesh.Faces.AddFace(lst_vert[1], lst_vert[2], lst_vert[3]);
                } // for faces with 2 divisions
                else if (AiBi == false && BiCi == true && CiAi == false)
                {
                    // Only BC split gives the list A, B, mBC, C, and both triangles share A.
                    out_mesh.Faces.AddFace(lst_vert[0], lst_vert[1], lst_vert[2]);
                    out_mesh.Faces.AddFace(lst_vert[0], lst_vert[2], lst_vert[3]);
                }
                else if (AiBi == false && BiCi == false && CiAi == true)
                {
                    // Only CA split gives the list A, B, C, mCA, and both triangles share mCA.
                    out_mesh.Faces.AddFace(lst_vert[0], lst_vert[1], lst_vert[3]);
                    out_mesh.Faces.AddFace(lst_vert[1], lst_vert[2], lst_vert[3]);
                }
                else
                {
                    // With no split, the face is copied with its three corners, and a quad's D
                    // corner is dropped.
                    out_mesh.Faces.AddFace(lst_vert[0], lst_vert[1], lst_vert[2]);
                }
            }

            // The new mesh starts without normals, so they are computed from the rebuilt faces.
            out_mesh.RebuildNormals();


        }
        /// <summary>
        /// Performs the same midpoint split and face rebuild without weights and returns the new
        /// mesh.
        /// </summary>
        public static Mesh SubdivideFacesUsingEdges(Mesh arg_mesh, bool[] arg_tab_IsEdgeSubdivided)
        {
            if (arg_tab_IsEdgeSubdivided.Length != arg_mesh.TopologyEdges.Count)
            {
                throw new Exception("ELDEREX ! SubdivideEdgesOnMiddle :  arg_tab_IsEdgeSubdivided must have the same number of elements as the number of mesh edges");
            }

            Mesh out_mesh = new Mesh();
            out_mesh.Vertices.AddVertices(arg_mesh.Vertices); // apply add vertex positions

            var times_Vertices_are_applied = new int[arg_tab_IsEdgeSubdivided.Length];
            int count = arg_mesh.Vertices.Count - 1;
            for (int i = 0; i < arg_tab_IsEdgeSubdivided.Length; i++)
            {
                //calculate the new vertex list (add more vertex)
                if (arg_tab_IsEdgeSubdivided[i])
                {
                    count++;
                    times_Vertices_are_applied[i] = count;
                    out_mesh.Vertices.Add(arg_mesh.TopologyEdges.EdgeLine(i).PointAt(0.5));
                }
            }
            // Now create the faces  
            for (int i = 0; i < arg_mesh.Faces.Count; i++)
            {
                bool AiBi = false;
                bool BiCi = false;
                bool CiAi = false;
                List<int> lst_vert = new List<int>() { arg_mesh.Faces[i].A };

                int curveIndex = arg_mesh.TopologyEdges.GetEdgeIndex(
                    arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].A),
                    arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].B));

                if (times_Vertices_are_applied[curveIndex] > 0)
                {
                    lst_vert.Add(times_Vertices_are_applied[curveIndex]);
                    AiBi = true;
                }
                lst_vert.Add(arg_mesh.Faces[i].B);
                curveIndex = arg_mesh.TopologyEdges.GetEdgeIndex(
                    arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].B),
                    arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].C));

                if (times_Vertices_are_applied[curveIndex] > 0)
                {
                    lst_vert.Add(times_Vertices_are_applied[curveIndex]);
                    BiCi = true;
                }
                lst_vert.Add(arg_mesh.Faces[i].C);
                curveIndex = arg_mesh.TopologyEdges.GetEdgeIndex(
                    arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].C),
                    arg_mesh.TopologyVertices.TopologyVertexIndex(arg_mesh.Faces[i].A));

                if (times_Vertices_are_applied[curveIndex] > 0)
                {
                    lst_vert.Add(times_Vertices_are_applied[curveIndex]);
                    CiAi = true;
                }

                if (AiBi == true && BiCi == true && CiAi == true)
                {
                    out_mesh.Faces.AddFace(lst_vert[0], lst_vert[1], lst_vert[5]);
                    out_mesh.Faces.AddFace(lst_vert[1], lst_vert[2], lst_vert[3]);
                    out_mesh.Faces.AddFace(lst_vert[3], lst_vert[4], lst_vert[5]);
                    out_mesh.Faces.AddFace(lst_vert[1], lst_vert[3], lst_vert[5]);
                } // this is a face with 3 divisions
                else if (AiBi == true && BiCi == true && CiAi == false)
                {
                    out_mesh.Faces.AddFace(lst_vert[0], lst_vert[1], lst_vert[4]);
                    out_mesh.Faces.AddFace(lst_vert[1], lst_vert[3], lst_vert[4]);
                    out_mesh.Faces.AddFace(lst_vert[1], lst_vert[2], lst_vert[3]);
                }
                else if (AiBi == true && BiCi == false && CiAi == true)
                {
                    out_mesh.Faces.AddFace(lst_vert[0], lst_vert[1], lst_vert[4]);
                    out_mesh.Faces.AddFace(lst_vert[1], lst_vert[2], lst_vert[3]);
                    out_mesh.Faces.AddFace(lst_vert[1], lst_vert[3], lst_vert[4]);
                }
                else if (AiBi == false && BiCi == true && CiAi == true)
                {
                    out_mesh.Faces.AddFace(lst_vert[0], lst_vert[1], lst_vert[4]);
                    out_mesh.Faces.AddFace(lst_vert[1], lst_vert[2], lst_vert[4]);
                    out_mesh.Faces.AddFace(lst_vert[2], lst_vert[3], lst_vert[4]);
                }
                else if (AiBi == true && BiCi == false && CiAi == false)
                {
                    out_mesh.Faces.AddFace(lst_vert[0], lst_vert[1], lst_vert[3]);
                    out_mesh.Faces.AddFace(lst_vert[1], lst_vert[2], lst_vert[3]);
                } // for faces with 2 divisions
                else if (AiBi == false && BiCi == true && CiAi == false)
                {
                    out_mesh.Faces.AddFace(lst_vert[0], lst_vert[1], lst_vert[2]);
                    out_mesh.Faces.AddFace(lst_vert[0], lst_vert[2], lst_vert[3]);
                }
                else if (AiBi == false && BiCi == false && CiAi == true)
                {
                    out_mesh.Faces.AddFace(lst_vert[0], lst_vert[1], lst_vert[3]);
                    out_mesh.Faces.AddFace(lst_vert[1], lst_vert[2], lst_vert[3]);
                }
                else
                {
                    out_mesh.Faces.AddFace(lst_vert[0], lst_vert[1], lst_vert[2]);
                }
            }

            out_mesh.RebuildNormals();
            return out_mesh;
        }
    }
}
