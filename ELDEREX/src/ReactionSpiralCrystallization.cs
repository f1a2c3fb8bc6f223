/*
 * Runs cyclic cellular automata on a mesh, either over faces with a von Neumann or Moore
 * neighbourhood, or over vertices with their topological neighbours. Each cell holds a state from
 * 0 to numberOfStates - 1 and advances to the next state, wrapping to 0, when at least threshold
 * neighbours already hold that next state. The whole simulation runs inside the constructor, using
 * two arrays swapped after each generation. Snapshots go into dt_records: path 0 holds the random
 * initial states, then paths 1, 2, ... are added every recordSteps iterations. A null mesh leaves
 * the tree empty.
 */
using System;
using System.Collections.Generic;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;


namespace ELDEREX
{
    public class ReactionSpiralCrystallizationMeshFaces
    {
        /// <summary>
        /// One neighbour set per face index, built from the mesh by MeshTools with the
        /// neighbourhood chosen in the constructor.
        /// </summary>
        private HashSet<int>[] tab_lst_connexions_vertex;
        public DataTree<int> dt_records;
        private readonly Random random = new Random(2);

        public ReactionSpiralCrystallizationMeshFaces(Mesh mesh, int numberOfStates,
          int threshold, int itterations, int recordSteps, int seed, bool vonNeumann)
        {
            dt_records = new DataTree<int>();
            // The caller's seed drives the initial states, so equal seeds reproduce equal runs.
            var rng = new Random(seed);
            if(mesh != null)
            {
                int[] stateArray = new int[mesh.Faces.Count];
                int[] newstateArray = new int[mesh.Faces.Count];

                for (int i = 0; i < mesh.Faces.Count; i++)
                {
                    // The upper bound of Next is exclusive, so states span 0 to numberOfStates -
                    // 1.
                    stateArray[i] = rng.Next(0, numberOfStates);
                }
                // The ints are stored by value, so later writes into the reused state arrays do
                // not alter recorded branches.
                dt_records.AddRange(stateArray, new GH_Path(0));
                tab_lst_connexions_vertex = null;
                
                if (vonNeumann)
                {
                    tab_lst_connexions_vertex = MeshTools.MeshFaceFaceVonNeumannNeighborhood(mesh);
                }
                else
                {
                    tab_lst_connexions_vertex = MeshTools.MeshFaceFaceMooreNeighborhood(mesh);
                }

                int record = 0;
                // Starting at 1 gives itterations - 1 updates; e.g. 10 itterations run 9
                // generations.
                for(int i = 1; i < itterations; i++)
                {
                    for (int j = 0; j < mesh.Faces.Count; j++)
                    {
                        // The target state wraps around; e.g. with 3 states, a cell in state 2
                        // looks for neighbours in state 0.
                        int myState = (stateArray[j] + 1) % (numberOfStates);
                        int count_connexion_state = 0;
                        foreach (int k in tab_lst_connexions_vertex[j])
                        {
                            if (stateArray[k] == myState)
                            {
                                count_connexion_state += 1;
                            }
                        }
                        // A threshold of 0 or less makes every cell advance on every step.
                        if (count_connexion_state >= threshold)
                        {
                            newstateArray[j] = myState;
                        }
                        else
                        {
                            newstateArray[j] = stateArray[j];
                        }
                    }

                    // All reads in a generation come from the previous one. newstateArray is fully
                    // overwritten before it is read, so its stale contents never matter.
                    int[] swapArray = stateArray;
                    stateArray = newstateArray;
                    newstateArray = swapArray;
                    // E.g. recordSteps 3 and itterations 10 record at i = 3, 6 and 9, into paths
                    // 1, 2 and 3. A recordSteps of 0 makes the modulo throw DivideByZeroException.
                    if (i % recordSteps == 0)
                    {
                        record = record + 1;
                        dt_records.AddRange(stateArray, new GH_Path(record));
                    }
                }
            }
            
        }
    }
    /// <summary>
    /// Same automaton over mesh vertices, with neighbours taken from
    /// MeshTools.MeshVertexVertexConnexion. That neighbour table stays public after the run.
    /// </summary>
    public class ReactionSpiralCrystallization
    {
        public HashSet<int>[] tab_lst_connexions_vertex;
        public DataTree<int> dt_records;
        private readonly Random random = new Random(2);

        public ReactionSpiralCrystallization(Mesh mesh, int numberOfStates,
          int threshold, int itterations, int recordSteps, int seed)
        {
            dt_records = new DataTree<int>();
            var rng = new Random(seed);
            if (mesh != null)
            {
                int[] stateArray = new int[mesh.Vertices.Count];
                int[] newstateArray = new int[mesh.Vertices.Count];

                for (int i = 0; i < mesh.Vertices.Count; i++)
                {
                    stateArray[i] = rng.Next(0, numberOfStates);
                }
                dt_records.AddRange(stateArray, new GH_Path(0));
                tab_lst_connexions_vertex = MeshTools.MeshVertexVertexConnexion(mesh);
                int record = 0;
                for (int i = 1; i < itterations; i++)
                {
                    for (int j = 0; j < mesh.Vertices.Count; j++)
                    {
                        int myState = (stateArray[j] + 1) % (numberOfStates);
                        int count_connexion_state = 0;
                        foreach (int k in tab_lst_connexions_vertex[j])
                        {
                            if (stateArray[k] == myState)
                            {
                                count_connexion_state += 1;
                            }
                        }
                        if (count_connexion_state >= threshold)
                        {
                            newstateArray[j] = myState;
                        }
                        else
                        {
                            newstateArray[j] = stateArray[j];
                        }
                    }

                    int[] swapArray = stateArray;
                    stateArray = newstateArray;
                    newstateArray = swapArray;
                    if (i % recordSteps == 0)
                    {
                        record = record + 1;
                        dt_records.AddRange(stateArray, new GH_Path(record));
                    }
                }
            }

        }
    }
}
