/*
 * Flattens the working mesh with Rhino's Squisher and unwelds the one interior edge whose
 * flattened length grew most relative to its 3D length. initialMesh stays as given. Each
 * UnweldOneEdge call cuts unweldedMesh, refreshes unweldedMesh2D with that call's flattened copy
 * and records the cut edge in lst_removedEdges.
 */
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Geometry.Collections;
using System.Collections.Generic;
using Rhino;

namespace ELDEREX
{
    public class MakeMeshMoreFlattenable
    {
        public Mesh initialMesh;
        public Mesh unweldedMesh;
        public Mesh unweldedMesh2D;
        public List<Line> lst_removedEdges;

        public MakeMeshMoreFlattenable(Mesh arg_mesh)
        {
            this.initialMesh = arg_mesh.DuplicateMesh();
            this.unweldedMesh = arg_mesh.DuplicateMesh();
            this.lst_removedEdges = new List<Line>();
            this.unweldedMesh2D = null;
        }

        /// <summary>
        /// decouper un seul edge pour faciliter l'ecart lors de la projection dans le plan
        /// </summary>
        /// <returns></returns>
        public bool UnweldOneEdge()
        {
            var squisher = new Squisher();
            var parameters = new SquishParameters();
            parameters.SetSpringConstants(0.0, -1.0);
            var squishedMesh = squisher.SquishMesh(parameters, unweldedMesh);

            unweldedMesh2D = squishedMesh.DuplicateMesh();
            int edgeIndexToUnweld = -1;
            bool modified = false;
            double minGap = 0;

            var lstOfLstNakedVertexByNakedEdge = MeshTools.ListOfNakedVertexOnMesh(unweldedMesh);
            if (lstOfLstNakedVertexByNakedEdge.Count > 0)
            {
                // Only the first naked-vertex list is scanned, so other naked boundaries are not
                // looked at in this call.
                var lstNakedVertices = lstOfLstNakedVertexByNakedEdge[0];
                bool[] nakedEdgesStatus = unweldedMesh.GetNakedEdgePointStatus();

                // je veux regarder pour toutes les edges reliees au vertex, quelle est la longueur proportionnel
                // sur 2D par rapport a la meme sur 3D
                foreach (int iVertexOnNakedEdges in lstNakedVertices)
                {
                    var lstClosestEdgesIndexes = MeshTools.GetIndexOnEdgeNearVertexIndex(unweldedMesh, nakedEdgesStatus, iVertexOnNakedEdges);
                    foreach (int edgeIndex in lstClosestEdgesIndexes)
                    {
                        // Only edges shared by exactly two faces are candidates.
                        if (unweldedMesh.TopologyEdges.GetConnectedFaces(edgeIndex).Length == 2)
                        {
                            // The same edge index is read on both meshes. Example: an edge 2 long
                            // in 3D and 3 long when flattened gives 1.5. The largest ratio wins,
                            // since minGap only rises.
                            double gap = squishedMesh.TopologyEdges.EdgeLine(edgeIndex).Length / unweldedMesh.TopologyEdges.EdgeLine(edgeIndex).Length;

                            if (gap > minGap)
                            {
                                minGap = gap;
                                edgeIndexToUnweld = edgeIndex;
                                modified = true;
                            }
                        }
                    }
                }

            }

            if (modified)
            {
                // The line is read before UnweldEdge changes the mesh's topology.
                this.lst_removedEdges.Add(unweldedMesh.TopologyEdges.EdgeLine(edgeIndexToUnweld)); // store removed edges as lines for display or logging
                unweldedMesh.UnweldEdge(new List<int> { edgeIndexToUnweld }, false);
            }

            // Returns false when no candidate was found, leaving the mesh as it was, so repeated
            // calls can stop there.
            return modified;
        }
    }
}
