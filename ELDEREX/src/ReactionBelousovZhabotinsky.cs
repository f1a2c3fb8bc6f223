/*
 * Runs a three-substance reaction-diffusion simulation over a mesh, treating each vertex's red,
 * green and blue colour as three concentrations between 0 and 1. Calculate first lists each
 * vertex's neighbours from the mesh topology. Each iteration then averages every vertex with its
 * neighbours and applies a cyclic reaction: A grows by B minus C, B by C minus A, and C by A minus
 * B. Every step reads one column of the state tables, writes the other, then swaps them, so the
 * serial and parallel paths give the same result. The final state is returned both as three arrays
 * and as a recoloured copy of the mesh.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Rhino.Geometry;

using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel.Data;


namespace ELDEREX
{
    public static class ReactionBelousovZhabotinsky
    {
        /// <summary>
        /// Returns null when the mesh does not carry exactly one colour per vertex. Otherwise the
        /// tuple holds red, green and blue values per vertex plus the recoloured copy, and the
        /// input mesh keeps its colours.
        /// </summary>
        public static Tuple<double[], double[], double[], Mesh> Calculate(Mesh coloredMesh, int itterations, bool parallel, bool unitize)
        {
            int Vertex_count;
            // Each table has one row per vertex and two columns, which take turns as the current
            // and the next state.
            double[,] tab_A;
            double[,] tab_B;
            double[,] tab_C;

            // id_temp_A names the column holding the current state, and id_temp_B the column being
            // written.
            int id_temp_A = 0;
            int id_temp_B = 1;

            double[] outDoubleR;
            double[] outDoubleG;
            double[] outDoubleB;
            Mesh outMesh;

            if (coloredMesh.VertexColors.Count != coloredMesh.Vertices.Count)
            {
                return null;
            }

            // Branch i lists the mesh vertex indices of vertex i's neighbours, taking the first
            // mesh vertex of each neighbouring topology vertex. EnsurePath creates the branch even
            // for a vertex with no neighbours, so branch index i stays aligned with vertex i when
            // the loops call Branch(i_vertex).
            DataTree<int> VertexVertex = new DataTree<int>();
            for (int i = 0; i < coloredMesh.Vertices.Count; i++)
            {
                // A missing neighbour list counts as zero neighbours.
                int connected = coloredMesh.TopologyVertices.ConnectedTopologyVertices(coloredMesh.TopologyVertices.TopologyVertexIndex(i))?.Length ?? 0;
                GH_Path path = new GH_Path(i);
                VertexVertex.EnsurePath(path);
                for (int j = 0; j < connected; j++)
                {
                    VertexVertex.Add(coloredMesh.TopologyVertices.MeshVertexIndices(coloredMesh.TopologyVertices.ConnectedTopologyVertices(coloredMesh.TopologyVertices.TopologyVertexIndex(i))[j])[0], path);
                }
            }

            Vertex_count = coloredMesh.Vertices.Count();
            tab_A = new double[Vertex_count, 2];
            tab_B = new double[Vertex_count, 2];
            tab_C = new double[Vertex_count, 2];
            for (int i = 0; i < coloredMesh.Vertices.Count; i++)
            {
                // Colour channels 0..255 become fractions 0..1 in column 0, which is the
                // current-state column before the first step.
                tab_A[i, 0] = Convert.ToDouble(coloredMesh.VertexColors[i].R) / 255;
                tab_B[i, 0] = Convert.ToDouble(coloredMesh.VertexColors[i].G) / 255;
                tab_C[i, 0] = Convert.ToDouble(coloredMesh.VertexColors[i].B) / 255;

                // Unitize scales the three values so they sum to 1, turning colour (255, 0, 255)
                // into 0.5, 0, 0.5. A sum below 0.0001, as with black, is divided by 1 and so left
                // as is.
                if (unitize)
                {
                    var temp_homogen = (tab_A[i, 0] + tab_B[i, 0] + tab_C[i, 0]);
                    if (temp_homogen < 0.0001)
                    {
                        temp_homogen = 1;
                    }
                    tab_A[i, 0] = tab_A[i, 0] / temp_homogen;
                    tab_B[i, 0] = tab_B[i, 0] / temp_homogen;
                    tab_C[i, 0] = tab_C[i, 0] / temp_homogen;
                }
            }

            if (parallel)
            {
                for (int i = 0; i < itterations; i++)
                {
                    // Each task writes only its own row in column id_temp_B and reads only column
                    // id_temp_A, so no task writes a cell another task reads. Vertices therefore
                    // never see one another's new values within a step.
                    Parallel.For(0, Vertex_count, (i_vertex) =>
                    {
                        double new_A = tab_A[i_vertex, id_temp_A];
                        double new_B = tab_B[i_vertex, id_temp_A];
                        double new_C = tab_C[i_vertex, id_temp_A];

                        // The vertex's own value is averaged with its neighbours' values. With 4
                        // neighbours, the total of 5 values is divided by 5.
                        for (int k = 0; k < VertexVertex.Branch(i_vertex).Count; k++)
                        {
                            new_A += tab_A[VertexVertex.Branch(i_vertex).ElementAt(k), id_temp_A];
                            new_B += tab_B[VertexVertex.Branch(i_vertex).ElementAt(k), id_temp_A];
                            new_C += tab_C[VertexVertex.Branch(i_vertex).ElementAt(k), id_temp_A];
                        }

                        new_A /= VertexVertex.Branch(i_vertex).Count + 1;
                        new_B /= VertexVertex.Branch(i_vertex).Count + 1;
                        new_C /= VertexVertex.Branch(i_vertex).Count + 1;

                        // The reaction results pass through MathTools.Clamp with bounds 0 and 1.
                        // For averaged values A 0.5, B 0.3, C 0.2 this gives 0.55, 0.21 and 0.24.
                        tab_A[i_vertex, id_temp_B] = MathTools.Clamp((new_A + (new_A * (new_B - new_C))), 0, 1);
                        tab_B[i_vertex, id_temp_B] = MathTools.Clamp((new_B + (new_B * (new_C - new_A))), 0, 1);
                        tab_C[i_vertex, id_temp_B] = MathTools.Clamp((new_C + (new_C * (new_A - new_B))), 0, 1);

                        // Renormalising keeps the three values summing to 1 after the reaction,
                        // using the same near-zero guard as at input.
                        if (unitize)
                        {
                            var temp_homogen = (tab_A[i_vertex, id_temp_B] + tab_B[i_vertex, id_temp_B] + tab_C[i_vertex, id_temp_B]);
                            if (temp_homogen < 0.0001)
                            {
                                temp_homogen = 1;
                            }
                            tab_A[i_vertex, id_temp_B] = tab_A[i_vertex, id_temp_B] / temp_homogen;
                            tab_B[i_vertex, id_temp_B] = tab_B[i_vertex, id_temp_B] / temp_homogen;
                            tab_C[i_vertex, id_temp_B] = tab_C[i_vertex, id_temp_B] / temp_homogen;
                        }
                    });

                    // Swapping the columns makes this step's output the next step's input without
                    // copying any values.
                    if (id_temp_A == 0)
                    {
                        id_temp_A = 1;
                        id_temp_B = 0;
                    }
                    else
                    {
                        id_temp_A = 0;
                        id_temp_B = 1;
                    }
                }

            }
            else
            {
                for (int i = 0; i < itterations; i++)
                {
                    // Same step as the parallel branch, one vertex after another. Because it also
                    // reads only the old column, visiting order does not change the result.
                    for (int i_vertex = 0; i_vertex < Vertex_count; i_vertex++)
                    {
                        double new_A = tab_A[i_vertex, id_temp_A];
                        double new_B = tab_B[i_vertex, id_temp_A];
                        double new_C = tab_C[i_vertex, id_temp_A];

                        for (int k = 0; k < VertexVertex.Branch(i_vertex).Count; k++)
                        {
                            new_A += tab_A[VertexVertex.Branch(i_vertex).ElementAt(k), id_temp_A];
                            new_B += tab_B[VertexVertex.Branch(i_vertex).ElementAt(k), id_temp_A];
                            new_C += tab_C[VertexVertex.Branch(i_vertex).ElementAt(k), id_temp_A];
                        }

                        new_A /= VertexVertex.Branch(i_vertex).Count + 1;
                        new_B /= VertexVertex.Branch(i_vertex).Count + 1;
                        new_C /= VertexVertex.Branch(i_vertex).Count + 1;

                        tab_A[i_vertex, id_temp_B] = MathTools.Clamp((new_A + (new_A * (new_B - new_C))), 0, 1);
                        tab_B[i_vertex, id_temp_B] = MathTools.Clamp((new_B + (new_B * (new_C - new_A))), 0, 1);
                        tab_C[i_vertex, id_temp_B] = MathTools.Clamp((new_C + (new_C * (new_A - new_B))), 0, 1);

                        if (unitize)
                        {
                            var temp_homogen = (tab_A[i_vertex, id_temp_B] + tab_B[i_vertex, id_temp_B] + tab_C[i_vertex, id_temp_B]);
                            if (temp_homogen < 0.0001)
                            {
                                temp_homogen = 1;
                            }
                            tab_A[i_vertex, id_temp_B] = tab_A[i_vertex, id_temp_B] / temp_homogen;
                            tab_B[i_vertex, id_temp_B] = tab_B[i_vertex, id_temp_B] / temp_homogen;
                            tab_C[i_vertex, id_temp_B] = tab_C[i_vertex, id_temp_B] / temp_homogen;
                        }
                    }

                    if (id_temp_A == 0)
                    {
                        id_temp_A = 1;
                        id_temp_B = 0;
                    }
                    else
                    {
                        id_temp_A = 0;
                        id_temp_B = 1;
                    }
                }
            }

            // Results are read from column id_temp_A. After the final swap that is where the last
            // step wrote, or where the input sits when no step ran.
            outDoubleR = new double[Vertex_count];
            outDoubleG = new double[Vertex_count];
            outDoubleB = new double[Vertex_count];
            for (int i_vertex = 0; i_vertex < Vertex_count; i_vertex++)
            {
                outDoubleR[i_vertex] = tab_A[i_vertex, id_temp_A];
                outDoubleG[i_vertex] = tab_B[i_vertex, id_temp_A];
                outDoubleB[i_vertex] = tab_C[i_vertex, id_temp_A];
            }

            // The copy gets fresh colours, with values scaled by 255 and truncated, so 0.55
            // becomes 140.
            outMesh = coloredMesh.DuplicateMesh();
            outMesh.VertexColors.Clear();
            for (int i_vertex = 0; i_vertex < Vertex_count; i_vertex++)
            {
                outMesh.VertexColors.Add(Color.FromArgb((int)(tab_A[i_vertex, id_temp_A] * 255), (int)(tab_B[i_vertex, id_temp_A] * 255), (int)(tab_C[i_vertex, id_temp_A] * 255)));
            }

            return Tuple.Create(outDoubleR, outDoubleG, outDoubleB, outMesh);
        }
    }
}
