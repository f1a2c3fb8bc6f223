/*
 * Walks quad-mesh topology to collect an edge ring, the chain of edges that face each other across
 * quads, together with the faces it crosses. It also turns edge chains into oriented lines or
 * ordered vertex indices. EdgeRingFaceLoopOnQuads repeatedly calls
 * NextTopologyEdgeRingIndexForQuads to step from an edge to the opposite side of a quad. It walks
 * first from one face of the starting edge and then from the other, and passes the collected edges
 * to GetOrientedLinesFromEdgesIndexes. The remaining helpers stand alone: picking the straightest
 * next vertex along a path, turning connected edges into a vertex sequence, and listing face
 * corners around an edge.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;



namespace ELDEREX
{
    public static partial class  MeshTools
    {

        /// <summary>
        /// Given two topology vertex index and a limit angle, will return the adjacent topology vetex in the direction of the preceding segment. 
        /// last pt is the last topologyvertice index selected, first nextpt is the first topologyvertice index already selected
        /// </summary>
        /// <param name="mesh"></param>
        /// <param name="beforeTopologyVertexIndex"></param>
        /// <param name="lastTopologyVertexIndex"></param>
        /// <param name="angleLimit"></param>
        /// <returns></returns>
        public static int NextTopologyEdgeIndex(Mesh mesh, int beforeTopologyVertexIndex, int lastTopologyVertexIndex, double angleLimit  )
        {
            // Incoming direction, from the previous vertex to the last one. Every candidate
            // direction is compared against it.
            Vector3d vectorLast = mesh.TopologyVertices[lastTopologyVertexIndex] - mesh.TopologyVertices[beforeTopologyVertexIndex];
            int[] lstConnected = mesh.TopologyVertices.ConnectedTopologyVertices(lastTopologyVertexIndex);

            // Each neighbour's outgoing direction is measured with VectorAngle, in radians, and
            // the smallest angle not above angleLimit wins; -1 means none qualified. Example: with
            // before at (0,0), last at (1,0) and neighbours (2,0), (1,1) and (0,0), the angles are
            // 0, π/2 and π, so (2,0) is chosen.
            int idNext = -1;
            double angleminimal = double.MaxValue;
            foreach (int id in lstConnected)
            {
                // The previous vertex is not excluded. Stepping back measures π, so it wins only
                // when angleLimit allows π and no smaller angle exists.
                if (id != lastTopologyVertexIndex)
                {
                    Vector3d vectNext = mesh.TopologyVertices[id] - mesh.TopologyVertices[lastTopologyVertexIndex];
                    double angleBetween = Vector3d.VectorAngle(vectNext, vectorLast);
                    if (angleBetween < angleminimal && angleBetween <= angleLimit)
                    {
                        angleminimal = angleBetween;
                        idNext = id;
                    }
                }
            }
            // The result is a topology vertex index, not an edge index.
            return idNext;


        }


        /// <summary>
        /// Returns som list of Line 
        /// both from the index of the first  topologyedge selected
        /// </summary>
        /// <returns></returns>
        public static Tuple<List<Line>, List<int>, List<int>> EdgeRingFaceLoopOnQuads(Mesh mesh, int firstEdgeIndex, int nMax, bool reverse)
        {
            List<int> lstEdgesIndexes = new List<int>();
            List<int> lstFacesIndexes = new List<int>();

            if (firstEdgeIndex >= 0 && firstEdgeIndex < mesh.TopologyEdges.Count)
            {
                // Visited flags indexed by face and by topology edge. They keep each face and edge
                // recorded once and let the walk detect ground it has already covered.
                bool[] lstBoolFacesIndexes = new bool[mesh.Faces.Count];
                bool[] lstBoolEdgesIndexes = new bool[mesh.TopologyEdges.Count];


                int[] connectedFace = mesh.TopologyEdges.GetConnectedFaces(firstEdgeIndex);
                // The starting face sets the direction of the first pass. reverse picks the second
                // face when the edge has two; a naked edge always starts on its only face.
                int firstFaceIndex = connectedFace[0];
                if (reverse && connectedFace.Length > 1) firstFaceIndex = connectedFace[1];
                lstEdgesIndexes.Add(firstEdgeIndex);
                lstBoolEdgesIndexes[firstEdgeIndex] = true;
                lstFacesIndexes.Add(firstFaceIndex);
                lstBoolFacesIndexes[firstFaceIndex] = true;

                int currentEdgeIndex = firstEdgeIndex;
                int currentFaceIndex = firstFaceIndex;

                int nextEdgeRingIndexForQuads = -1;
                // Step counter shared by both passes, so nMax caps the total number of steps
                // rather than each side.
                int nbLoop = 0;

                //going one way
                do
                {
                    // Returns -1 when the current face is not a quad, which ends this pass.
                    nextEdgeRingIndexForQuads = NextTopologyEdgeRingIndexForQuads(mesh, currentEdgeIndex, currentFaceIndex);
                    if (nextEdgeRingIndexForQuads >= 0)
                    {

                        currentEdgeIndex = nextEdgeRingIndexForQuads;
                        connectedFace = mesh.TopologyEdges.GetConnectedFaces(currentEdgeIndex);
                        // get the new face index for next loop
                        currentFaceIndex = -1;
                        // Only an interior edge yields a next face: whichever of its two faces is
                        // unvisited. A naked edge leaves currentFaceIndex at -1, so the edge is
                        // recorded and the pass stops.
                        if (connectedFace.Length == 2)
                        {
                            if (!lstBoolFacesIndexes[connectedFace[0]]) currentFaceIndex = connectedFace[0];
                            if (!lstBoolFacesIndexes[connectedFace[1]]) currentFaceIndex = connectedFace[1];
                        }



                        // if the new one is already recorded cancel edge
                        // and current face index stays -1
                        // meaning it will not loop after
                        if (!lstBoolEdgesIndexes[currentEdgeIndex] && currentFaceIndex >= 0)
                        {
                            lstEdgesIndexes.Add(currentEdgeIndex);
                            lstBoolEdgesIndexes[currentEdgeIndex] = true;
                            if (!lstBoolFacesIndexes[currentFaceIndex])
                            {
                                lstFacesIndexes.Add(currentFaceIndex);
                                lstBoolFacesIndexes[currentFaceIndex] = true;
                            }
                        }
                        else
                        {
                            // The edge where the walk stops is still recorded once if new, so a
                            // ring that ends at a boundary includes the boundary edge.
                            if (!lstBoolEdgesIndexes[currentEdgeIndex])
                            {
                                lstEdgesIndexes.Add(currentEdgeIndex);
                                lstBoolEdgesIndexes[currentEdgeIndex] = true;
                            }

                            nextEdgeRingIndexForQuads = -1;
                        }

                    }
                    nbLoop = nbLoop + 1;
                } while (nbLoop < nMax && (nextEdgeRingIndexForQuads >= 0 && currentEdgeIndex != firstEdgeIndex));


                // if the loop was not comple or closed anyway we do the other part of the loop
                // we have to revers all list to have it in desired order
                if (nbLoop < nMax && mesh.TopologyEdges.GetConnectedFaces(firstEdgeIndex).Length > 1)
                {
                    // Reversing puts the first pass in far-to-near order so the second pass can
                    // append outward from the start. For example, e0, e1, e2 become e2, e1, e0,
                    // and the second pass then adds e-1 and e-2, giving e2, e1, e0, e-1, e-2.
                    lstEdgesIndexes.Reverse();
                    lstFacesIndexes.Reverse();

                    currentEdgeIndex = firstEdgeIndex;
                    connectedFace = mesh.TopologyEdges.GetConnectedFaces(currentEdgeIndex);
                    //select the other face
                    currentFaceIndex = connectedFace[1];
                    if (reverse) currentFaceIndex = connectedFace[0];
                    // On a closed ring this face was already visited. The next step then finds
                    // only recorded faces and stops, so the lists stay reversed with nothing
                    // added.
                    if (!lstBoolFacesIndexes[currentFaceIndex])
                    {
                        lstFacesIndexes.Add(currentFaceIndex);
                        lstBoolFacesIndexes[currentFaceIndex] = true;
                    }

                    //the others steps
                    //loop until it is complete or not
                    do
                    {
                        nextEdgeRingIndexForQuads = NextTopologyEdgeRingIndexForQuads(mesh, currentEdgeIndex, currentFaceIndex);
                        if (nextEdgeRingIndexForQuads >= 0)
                        {

                            currentEdgeIndex = nextEdgeRingIndexForQuads;
                            connectedFace = mesh.TopologyEdges.GetConnectedFaces(currentEdgeIndex);
                            currentFaceIndex = -1;
                            if (connectedFace.Length == 2)
                            {
                                if (!lstBoolFacesIndexes[connectedFace[0]]) currentFaceIndex = connectedFace[0];
                                if (!lstBoolFacesIndexes[connectedFace[1]]) currentFaceIndex = connectedFace[1];
                            }


                            if (!lstBoolEdgesIndexes[currentEdgeIndex] && currentFaceIndex >= 0)
                            {
                                lstEdgesIndexes.Add(currentEdgeIndex);
                                lstBoolEdgesIndexes[currentEdgeIndex] = true;
                                if (!lstBoolFacesIndexes[currentFaceIndex])
                                {
                                    lstFacesIndexes.Add(currentFaceIndex);
                                    lstBoolFacesIndexes[currentFaceIndex] = true;
                                }
                            }
                            else
                            {

                                if (!lstBoolEdgesIndexes[currentEdgeIndex])
                                {
                                    lstEdgesIndexes.Add(currentEdgeIndex);
                                    lstBoolEdgesIndexes[currentEdgeIndex] = true;
                                }

                                nextEdgeRingIndexForQuads = -1;
                            }

                        }
                        nbLoop = nbLoop + 1;
                    } while (nbLoop < nMax && (nextEdgeRingIndexForQuads >= 0 && currentEdgeIndex != firstEdgeIndex));

                }

                List<Line> LstLine = new List<Line>();

                // Lines follow the final edge order, each flipped to point the same way as the one
                // before it.
                return new Tuple<List<Line>, List<int>, List<int>>(GetOrientedLinesFromEdgesIndexes(mesh, lstEdgesIndexes), lstEdgesIndexes, lstFacesIndexes);

            }



            return null;
        }

        public static int NextTopologyEdgeRingIndexForQuads(Mesh mesh, int edgeIndex, int faceIndex)
        {

            int edgeIndexReturn = -1;

            //first we get the vertex
            IndexPair idTopo = mesh.TopologyEdges.GetTopologyVertices(edgeIndex);
            // Only quads are handled; any other face returns -1.
            if (mesh.Faces[faceIndex].IsQuad)
            {
                // Collects the face corners whose topology vertex is neither end of the edge. A
                // quad that contains the edge leaves exactly the two corners of the opposite side.
                // If the edge is not on this face, three or four corners remain and -1 is
                // returned.
                List<int> verticesQuadIndexes = new List<int>();
                // A
                if (mesh.TopologyVertices.TopologyVertexIndex(mesh.Faces[faceIndex].A) != idTopo.I)
                    if (mesh.TopologyVertices.TopologyVertexIndex(mesh.Faces[faceIndex].A) != idTopo.J)
                        verticesQuadIndexes.Add(mesh.Faces[faceIndex].A);
                // B
                if (mesh.TopologyVertices.TopologyVertexIndex(mesh.Faces[faceIndex].B) != idTopo.I)
                    if (mesh.TopologyVertices.TopologyVertexIndex(mesh.Faces[faceIndex].B) != idTopo.J)
                        verticesQuadIndexes.Add(mesh.Faces[faceIndex].B);
                // C
                if (mesh.TopologyVertices.TopologyVertexIndex(mesh.Faces[faceIndex].C) != idTopo.I)
                    if (mesh.TopologyVertices.TopologyVertexIndex(mesh.Faces[faceIndex].C) != idTopo.J)
                        verticesQuadIndexes.Add(mesh.Faces[faceIndex].C);
                // D
                if (mesh.TopologyVertices.TopologyVertexIndex(mesh.Faces[faceIndex].D) != idTopo.I)
                    if (mesh.TopologyVertices.TopologyVertexIndex(mesh.Faces[faceIndex].D) != idTopo.J)
                        verticesQuadIndexes.Add(mesh.Faces[faceIndex].D);


                if (verticesQuadIndexes.Count == 2)
                {
                    // The topology edge joining those two corners is the opposite side, the next
                    // rung of the ring.
                    edgeIndexReturn = mesh.TopologyEdges.GetEdgeIndex(mesh.TopologyVertices.TopologyVertexIndex(verticesQuadIndexes[0]), mesh.TopologyVertices.TopologyVertexIndex(verticesQuadIndexes[1]));
                }
            }
            return edgeIndexReturn;
        }



        public static List<Line> GetOrientedLinesFromEdgesIndexes(Mesh mesh, List<int> lst_indexes)
        {
            List<Line> LstLine = new List<Line>();


            // Fewer than two indexes give an empty list, so a single edge produces no line.
            if (lst_indexes.Count > 1)
            {
                Line currentLine = mesh.TopologyEdges.EdgeLine(lst_indexes[0]);
                LstLine.Add(currentLine);
                for (int i = 1; i < lst_indexes.Count; i++)
                {
                    Line newLine = mesh.TopologyEdges.EdgeLine(lst_indexes[i]);
                    // Vector3d times Vector3d is the dot product, and a negative value means the
                    // new edge points against the previous one. Example: a previous direction of
                    // (1,0,0) and a new one of (-1,0.2,0) give -1, so the new line is flipped to
                    // (1,-0.2,0).
                    if (newLine.Direction * currentLine.Direction < 0)
                    {
                        newLine.Flip();
                    }
                    LstLine.Add(newLine);
                    // Each line is compared with the previous oriented line rather than the first,
                    // so orientation carries along a ring that turns gradually.
                    currentLine = newLine;
                }
            }

            return LstLine;
        }

        public static List<int> EdgeIndexesToVertexIndexes(Mesh mesh, List<int> lst_topologyEdgesIndexes)
        {
            // Expects consecutive edges that share endpoints, as along an edge loop. An empty list
            // gives an empty result.
            List<int> lstVerticesIndexes = new List<int>();


            // to  be sur if it is closed curve
            if (lst_topologyEdgesIndexes.Count == 1)
            {
                IndexPair idPtSingle = mesh.TopologyEdges.GetTopologyVertices(lst_topologyEdgesIndexes[0]);

                // don't know if is a relevant choice ? I to J of J to I
                lstVerticesIndexes.Add(idPtSingle.I);
                lstVerticesIndexes.Add(idPtSingle.J);

            }

            // it is an open curve 
            if (lst_topologyEdgesIndexes.Count > 1)
            {
                IndexPair idPtFirst = mesh.TopologyEdges.GetTopologyVertices(lst_topologyEdgesIndexes[0]);
                IndexPair idPtSecond = mesh.TopologyEdges.GetTopologyVertices(lst_topologyEdgesIndexes[1]);


                // The first edge is ordered so its end shared with the second edge comes last. For
                // edges (5,7) then (7,9), the second does not touch 5, so the chain starts 5, 7.
                // For (7,5) then (7,9), it starts 5, 7 by swapping.
                if (idPtSecond.I == idPtFirst.I || idPtSecond.J == idPtFirst.I)
                {
                    lstVerticesIndexes.Add(idPtFirst.J);
                    lstVerticesIndexes.Add(idPtFirst.I);
                }
                else
                {
                    lstVerticesIndexes.Add(idPtFirst.I);
                    lstVerticesIndexes.Add(idPtFirst.J);
                }

                // now we hake the roder of the preceding first set

                for (int i = 1; i < lst_topologyEdgesIndexes.Count; i++)
                {
                    // Each further edge adds the end that differs from the chain's last vertex;
                    // (7,9) after 5, 7 adds 9. The loop starts at the second edge, so that edge is
                    // appended here too.
                    IndexPair newIdPtPair = mesh.TopologyEdges.GetTopologyVertices(lst_topologyEdgesIndexes[i]);
                    if (newIdPtPair.I == lstVerticesIndexes[lstVerticesIndexes.Count - 1])
                    {
                        lstVerticesIndexes.Add(newIdPtPair.J);
                    }
                    else
                    {
                        lstVerticesIndexes.Add(newIdPtPair.I);
                    }
                }
            }


            // on reconverti en index de meshvertices
            List<int> idPt = new List<int>();


            foreach (int id in lstVerticesIndexes)
            {
                // Each topology vertex becomes its first mesh vertex index, since one topology
                // vertex can group several mesh vertices.
                idPt.Add(mesh.TopologyVertices.MeshVertexIndices(id)[0]);

            }

            return idPt;
        }


        /// <summary>
        /// Get all meshvertices indexes around a topologyedge. 
        /// halfFaceL grasshopper component equivalent
        /// </summary>
        /// <returns></returns>
        public static List<int> AdjacentVertexIndexFromEdge(Mesh mesh, int topologyEdgeIndex)
        {

            // For each face on the edge, collects its corners other than the edge's two ends, in
            // face order. A triangle adds one index and a quad two, so an interior edge between
            // two quads yields four.
            int[] connectedsFace = mesh.TopologyEdges.GetConnectedFaces(topologyEdgeIndex);
            IndexPair topoVertexIndexPair = mesh.TopologyEdges.GetTopologyVertices(topologyEdgeIndex);

            // Edge ends are compared as the first mesh vertex of each topology vertex.
            int indexA = mesh.TopologyVertices.MeshVertexIndices(topoVertexIndexPair.I)[0];
            int indexB = mesh.TopologyVertices.MeshVertexIndices(topoVertexIndexPair.J)[0];
            List<int> closestVerticesIndexes = new List<int>();

            foreach (int c in connectedsFace)
            {
                if (mesh.Faces[c].A != indexA)
                    if (mesh.Faces[c].A != indexB)
                        closestVerticesIndexes.Add(mesh.Faces[c].A);

                if (mesh.Faces[c].B != indexA)
                    if (mesh.Faces[c].B != indexB)
                        closestVerticesIndexes.Add(mesh.Faces[c].B);

                if (mesh.Faces[c].C != indexA)
                    if (mesh.Faces[c].C != indexB)
                        closestVerticesIndexes.Add(mesh.Faces[c].C);
                // D is checked only for quads, because a triangle repeats C in D.
                if (mesh.Faces[c].IsQuad)
                    if (mesh.Faces[c].D != indexA)
                        if (mesh.Faces[c].D != indexB)
                            closestVerticesIndexes.Add(mesh.Faces[c].D);
            }

            return closestVerticesIndexes;
        }


    }

}
