using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Grasshopper;
using Rhino;
using Rhino.Geometry;

namespace ELDEREX
{
    public static partial class MeshTools
    {
        /// <summary>
        /// Splits a mesh into sub-meshes based on vertex scalar thresholds.
        /// Tolerance along the cut is also provided.
        /// </summary>
        /// <param name="mesh">Input source geometry. Must contain valid topology.</param>
        /// <param name="values">Scalar metric list mapped 1:1 with vertices.</param>
        /// <param name="isoValues">Thresholds to split values. If only 1 iso value, Mesh is split with min and max of values</param>
        /// <param name="tolerance">Snapping distance of the cuts to the native vertices.</param>
        /// <returns>Array of separated sub-meshes partitioned by the cut thresholds. A single copy of the mesh if a single iso value lies outside the values range.</returns>
        public static Mesh[] MeshIsoSplitting_Periodic(
            Mesh mesh,
            IReadOnlyList<double> values,
            List<double> isoValues,
            double tolerance,
            bool isPeriodic = true,
            double periodMin = 0.0,
            double periodMax = 1.0,
            bool parallel = true)

        {
            if (mesh is null || !mesh.IsValid)
                throw new ArgumentException("Provided mesh is null or invalid.", nameof(mesh));

            // Extra values beyond the vertex count are allowed and ignored, but Min and Max below
            // still read all of them.
            if (values == null || values.Count < mesh.Vertices.Count)
                throw new ArgumentException("Values list size must match or exceed vertex count.", nameof(values));

            if (isoValues == null || isoValues.Count == 0)
                throw new ArgumentException("At least one iso-value is required.", nameof(isoValues));

            // Consecutive boundaries define the intervals [boundary[i], boundary[i+1]]
            List<double> isos = new List<double>(isoValues);
            
            // A single iso value is widened to two bands, [min, iso] and [iso, max] of the values.
            if (isos.Count == 1)
            {
                double minValues = values.Min();
                double maxValues = values.Max();

                // The iso value must lie strictly between the min and the max of the values
                bool isIsoInsideMinMax = (isos[0] > minValues && isos[0] < maxValues);
                if (isIsoInsideMinMax)
                {
                    isos.Insert(0, minValues);
                    isos.Add(maxValues);
                }

                else
                {
                    Mesh[] returnedMeshArray = new Mesh[1];
                    returnedMeshArray[0] = mesh.DuplicateMesh();
                    return returnedMeshArray;
                }
            }

            // n boundaries give n-1 bands; boundaries are used in the given order and are not
            // sorted.
            int numBands = isos.Count - 1;
            Mesh[] subMeshes = new Mesh[numBands];
            var loopBody = new Action<int>(
                delegate (int i)
                {
                    subMeshes[i] = ExtractIsoMeshBandPeriodic(
                    mesh,
                    values,
                    isos[i],
                    isos[i + 1],
                    tolerance,
                    isPeriodic,
                    periodMin,
                    periodMax);

                    return;
                });

            // Each band writes only its own slot and reads the shared mesh, so the bands can run
            // in parallel.
            if (parallel)
            {
                // Topology is built lazily, so it is built here once before the bands read it.
                int topologyVertexCount = mesh.TopologyVertices.Count;
                int topologyEdgeCount = mesh.TopologyEdges.Count;
                Parallel.For(0, numBands, loopBody);
            }
            else
                for (int i = 0; i < numBands; i++)
                    loopBody(i);

            return subMeshes;
        }

        public static Mesh ExtractIsoMeshBandPeriodic(
            Mesh mesh,
            IReadOnlyList<double> values,
            double minValue, double maxValue,
            double tolerance,
            bool isPeriodic,
            double periodMin, double periodMax)
        {
            // Period length used by the wrap tests; with the defaults 0 and 1 it is 1, and a zero
            // or negative period makes the wrap branches below fall back to plain differences or
            // to "whole band" acceptance.
            double period = periodMax - periodMin;
            var isoMesh = new Mesh();
            int vertexCounter = -1;
            // Maps each source vertex to its index in isoMesh; -1 means the vertex is not (yet)
            // part of the band and must stay -1 until added so the edge cuts can tell.
            int[] mappedVertexIndices = new int[mesh.Vertices.Count];
            for (int i = 0; i < mappedVertexIndices.Length; i++) mappedVertexIndices[i] = -1;

            // 1. Contenu natif strictement inclus dans [minValue, maxValue] modulo période
            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                if (IsValueInBand(values[i], minValue, maxValue, isPeriodic, period))
                {
                    isoMesh.Vertices.Add(mesh.Vertices[i]);
                    mappedVertexIndices[i] = ++vertexCounter;
                }
            }

            // 2. Résolution avec tolérance numérique explicite
            int edgeCount = mesh.TopologyEdges.Count;
            int[] cutEdgeMaxThres = new int[edgeCount]; int[] cutEdgeMinThres = new int[edgeCount];
            for (int i = 0; i < edgeCount; i++) { cutEdgeMaxThres[i] = -1; cutEdgeMinThres[i] = -1; }

            for (int i = 0; i < edgeCount; i++)
            {
                IndexPair topEdge = mesh.TopologyEdges.GetTopologyVertices(i);
                // Only the first mesh vertex of each topology vertex is read; values are expected
                // to agree on coincident vertices.
                int vA = mesh.TopologyVertices.MeshVertexIndices(topEdge.I)[0];
                int vB = mesh.TopologyVertices.MeshVertexIndices(topEdge.J)[0];
                double valA = values[vA];
                double valB = values[vB];

                // Pente périodique continue garantie
                double valB_eff;
                // Unwrapping B relative to A keeps the slope continuous across the seam, so an
                // edge from 0.9 to 0.1 is treated as 0.9 to 1.1 instead of a long downward run.
                if (isPeriodic && period > double.Epsilon)
                {
                    double delta = GetShortestDelta(valA, valB, period);
                    valB_eff = valA + delta;
                }
                else
                { valB_eff = valB; }

                // t calculé strictement sur la valeur générique brute et l'arête native
                if (TryGetIsoIntersection(valA, valB_eff, minValue, isPeriodic, period, out double tMin))
                {
                    // Each edge holds at most one min cut and one max cut; the isoMesh index is
                    // stored per topology edge so both faces sharing the edge reuse the same
                    // vertex.
                    ProcessEdgeCut(mesh, vA, vB, tMin, tolerance, mappedVertexIndices, isoMesh, ref vertexCounter, out cutEdgeMinThres[i]);
                }

                if (TryGetIsoIntersection(valA, valB_eff, maxValue, isPeriodic, period, out double tMax))
                {
                    ProcessEdgeCut(mesh, vA, vB, tMax, tolerance, mappedVertexIndices, isoMesh, ref vertexCounter, out cutEdgeMaxThres[i]);
                }
            }

            // 3. Reconstruction topologique en respectant le sens d'orientation (Winding) originel du maillage
            var loopBuffer = new List<int>(8);
            var finalizedLoop = new List<int>(8);

            for (int fIdx = 0; fIdx < mesh.Faces.Count; fIdx++)
            {
                int[] boundEdge = mesh.TopologyEdges.GetEdgesForFace(fIdx, out bool[] isFaceInEdgeSameOrder);
                loopBuffer.Clear();
                finalizedLoop.Clear();

                for (int j = 0; j < boundEdge.Length; j++)
                {
                    int eIdx = boundEdge[j];
                    IndexPair topEdge = mesh.TopologyEdges.GetTopologyVertices(eIdx);
                    int startIdx = topEdge.I;
                    int endIdx = topEdge.J;

                    // Reverses the edge when it runs against the face winding, so the walk follows
                    // the face's own orientation and output faces keep the source normals.
                    if (!isFaceInEdgeSameOrder[j])
                    {
                        int temp = startIdx; startIdx = endIdx; endIdx = temp;
                    }

                    int vMapStart = mesh.TopologyVertices.MeshVertexIndices(startIdx)[0];
                    int vMapEnd = mesh.TopologyVertices.MeshVertexIndices(endIdx)[0];

                    // Cas 1: Le sommet de début est inclus dans la bande
                    if (mappedVertexIndices[vMapStart] > -1)
                    {
                        loopBuffer.Add(mappedVertexIndices[vMapStart]);
                    }

                    // Déterminer si l'orientation sur cette arête va dans le sens de croissance logique des scalaires
                    double valStart = values[vMapStart];
                    double valEnd = values[vMapEnd];
                    // The direction of value change along the traversal decides the order of the
                    // two cuts on one edge, so the walk stays a continuous loop when an edge
                    // crosses both min and max.
                    bool isForward = (isPeriodic ? GetShortestDelta(valStart, valEnd, period) : (valEnd - valStart)) > 0;

                    // Cas 2: L'arête est coupée par le min ou le max -> Insérer l'interpolation respectant le sens du parcours de la boucle
                    int cutMinIndex = cutEdgeMinThres[eIdx];
                    int cutMaxIndex = cutEdgeMaxThres[eIdx];

                    if (isForward)
                    {
                        // Si on parcourt de valStart vers valEnd (va vers le Max), on insère d'abord MinCut puis MaxCut
                        if (cutMinIndex > -1) loopBuffer.Add(cutMinIndex);
                        if (cutMaxIndex > -1) loopBuffer.Add(cutMaxIndex);
                    }
                    else
                    {
                        // Si on parcourt de valEnd vers valStart (va vers le Min), on insère d'abord MaxCut puis MinCut pour un flux continu
                        if (cutMaxIndex > -1) loopBuffer.Add(cutMaxIndex);
                        if (cutMinIndex > -1) loopBuffer.Add(cutMinIndex);
                    }
                }

                // 4. Nettoyage des sommets consécutifs identiques dédoublés topologiquement
                for (int k = 0; k < loopBuffer.Count; k++)
                {
                    int currentVal = loopBuffer[k];
                    if (finalizedLoop.Count == 0 || finalizedLoop[finalizedLoop.Count - 1] != currentVal)
                    {
                        finalizedLoop.Add(currentVal);
                    }
                }

                // Vérification de boucle fermée (Anneau cyclique)
                if (finalizedLoop.Count > 1 && finalizedLoop[0] == finalizedLoop[finalizedLoop.Count - 1])
                {
                    finalizedLoop.RemoveAt(finalizedLoop.Count - 1);
                }

                // 5. Triangulation en éventail (Fan Triangulation)
                if (finalizedLoop.Count >= 3)
                {
                    // Fan from the first vertex; this assumes the clipped polygon is convex, which
                    // holds for a triangle cut by at most two straight iso lines.
                    for (int k = 0; k < finalizedLoop.Count - 2; k++)
                    {
                        isoMesh.Faces.AddFace(finalizedLoop[0], finalizedLoop[k + 1], finalizedLoop[k + 2]);
                    }
                }
            }

            // 6. Nettoyage géométrique et calcul des normales
            isoMesh.Vertices.CombineIdentical(true, true);
            isoMesh.Faces.CullDegenerateFaces();
            isoMesh.Vertices.CullUnused();
            isoMesh.RebuildNormals();
            isoMesh.Compact();

            return isoMesh;
        }

        /// <summary>
        /// Returns the shortest signed difference from valA to valB modulo the period.
        /// </summary>
        private static double GetShortestDelta(double valA, double valB, double period)
        {
            // C# % keeps the sign of the dividend, so delta lies in (-period, period) before
            // wrapping. Example with period 1: valA 0.9, valB 0.1 gives -0.8, wrapped to +0.2, so
            // the edge crosses the seam going upward.
            double delta = (valB - valA) % period;
            // Folding into [-period/2, period/2] picks the shorter way round; an exact half period
            // keeps its sign.
            if (delta > period / 2.0) delta -= period;
            if (delta < -period / 2.0) delta += period;
            return delta;
        }

        private static bool IsValueInBand(double val, double min, double max, bool isPeriodic, double period)
        {
            if (!isPeriodic) return val >= min && val <= max;

            // Périodicité active : on projette val, min et max dans la semi-ouverte [0, period)
            double pVal = (val % period + period) % period;
            double pMin = (min % period + period) % period;
            double pMax = (max % period + period) % period;

            // Equal projected bounds are read as a band covering the whole period, so min 0 and
            // max 1 with period 1 accepts every value.
            if (Math.Abs(pMin - pMax) < double.Epsilon) return true; // La bande couvre toute la périodicité

            if (pMin < pMax)
            {
                return pVal >= pMin && pVal <= pMax;
            }
            else
            {
                // La bande chevauche la couture du boundaryInterval (ex: de 350 à 10)
                return pVal >= pMin || pVal <= pMax;
            }
        }

        /// <summary>
        /// Gère la traversée d'une coupure. 
        /// Calcule l'intersection exacte mathématique avec l'isovaleur directe, peu importe le décalage global de l'arête.
        /// </summary>
        private static bool TryGetIsoIntersection(double valA, double valB_eff, double targetIso, bool isPeriodic, double period, out double t)
        {
            t = -1.0;
            double deltaEff = valB_eff - valA; // Pente réelle stricte de l'arête Mesh[i] vers Mesh[j]
            // A flat edge cannot cross an iso value and would divide by zero below.
            if (Math.Abs(deltaEff) <= double.Epsilon) return false;

            // Projection de la courbe targetIso pour qu'elle soit inclue mathématiquement dans l'intervalle
            double projIso = targetIso;
            if (isPeriodic && period > double.Epsilon)
            {
                // Shifts the iso by whole periods to the copy nearest valA, so an edge unwrapped
                // by GetShortestDelta can still be compared. Example with period 1: valA 0.95, iso
                // 0.05 gives multiple 1 and projIso 1.05, which lies on the edge 0.95 to 1.15.
                double multiple = Math.Round((valA - targetIso) / period);
                projIso = targetIso + multiple * period;
            }

            // Bornage des valeurs extrêmes de l'arête
            double minEval = Math.Min(valA, valB_eff);
            double maxEval = Math.Max(valA, valB_eff);

            // Strict bounds with an epsilon margin reject crossings that sit exactly on an
            // endpoint; those endpoints are handled by the in-band vertex pass instead.
            if (projIso > minEval + double.Epsilon && projIso < maxEval - double.Epsilon)
            {
                // Ratio linéaire exact : t = (x - A) / (B - A)
                t = (projIso - valA) / deltaEff;
                // Example: valA 0.2, valB_eff 0.6, iso 0.3 gives t 0.25, a quarter of the way from
                // A to B.
                return (t > 0.0 && t < 1.0);
            }

            return false;
        }

        /**
        * @brief Processes a shared edge crossing of an iso-line.
        *
        * Si l'intersection est stable, créé un nouveau sommet sur l'arête native.
        * Si l'intersection est située à une distance <= tolerance de l'un des extrémités, colle l'isoLine au sommet natif correspondant s'il n'a pas été dupliqué.
        */
        private static void ProcessEdgeCut(Mesh mesh, int indexA, int indexB, double t, double tolerance,
                                           int[] mappedVertexIndices, Mesh isoMesh, ref int vertexCounter,
                                           out int outEdgeIndex)
        {
            outEdgeIndex = -1;
            // Linear interpolation in space with the same t as the scalar crossing.
            Point3d pt = (Point3d)mesh.Vertices[indexA] + t * ((Point3d)mesh.Vertices[indexB] - (Point3d)mesh.Vertices[indexA]);

            double distToA = pt.DistanceTo(mesh.Vertices[indexA]);
            double distToB = pt.DistanceTo(mesh.Vertices[indexB]);

            // The tolerance is a world distance, not a fraction of t, so short edges snap more
            // often.
            if (distToA > tolerance && distToB > tolerance)
            {
                // Cas standard : Croisement franc intérieur, Nouveau vertex géométrique pour fermer le contour proprement
                isoMesh.Vertices.Add(pt);
                outEdgeIndex = ++vertexCounter;
            }
            else
            {
                // Cas limite : l'intersection est quasi confondue avec une extrémité.
                // On s'assure que le sommet concerné est bien présent et mappé dans le sous-mesh.
                int closestToTaken = (distToA <= tolerance) ? indexA : indexB;
                // On a snap, outEdgeIndex stays -1 and no cut index is recorded; the endpoint
                // itself is added once so the loop pass picks it up as an in-band vertex.
                if (mappedVertexIndices[closestToTaken] == -1)
                {
                    // Le sommet natif n'existe pas encore dans l'isomesh : on le copie.
                    isoMesh.Vertices.Add(mesh.Vertices[closestToTaken]);
                    mappedVertexIndices[closestToTaken] = ++vertexCounter;
                }
                // Aucune interpolation ne sera créée côté courbe.
            }
        }        

        #region healing mesh

        /// <summary>
        /// Takes in input a mesh that have no triangle but line like and make a version of it with only surfaces 
        /// </summary>
        /// <param name="mesh"></param>
        /// <param name="edgeOption"></param>
        /// <param name="complex"></param>
        /// <param name="linesFlow"></param>
        /// <param name="badStrips"></param>
        /// <param name="curedStrips"></param>
        /// <param name="maxItterations"></param>
        /// <returns></returns>
        public static Mesh GetMeshWithoutInnerPoint(Mesh mesh, bool edgeOption, bool complex, out List<Line> linesFlow, out Mesh badStrips, out Mesh curedStrips, int maxItterations = 1000000)
        {
            // The input mesh itself is triangulated and compacted here, so the caller's mesh is
            // changed.
            mesh.Faces.ConvertQuadsToTriangles();
            mesh.Compact();

            linesFlow = new List<Line>();

            badStrips = new Mesh();
            curedStrips = new Mesh();

            // vertices already reached (naked at start)
            bool[] nakedEdges = mesh.GetNakedEdgePointStatus();
            // empty means nothing
            int[] modifLine = new int[nakedEdges.Length];

            //nav mesh creation
            Mesh navigationMesh = new Mesh();
            // pathDistances starting with 0
            double[] pathDistances = new double[mesh.Vertices.Count];

            // each vertex starts as its own articulation
            List<int> articulations = new List<int>();
            // index of each vertex in the navigation mesh
            List<int> articulationsBase = new List<int>();
            // current index in the navigation mesh
            int indexBase = 0;
            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                // articulations[i] is the boundary vertex that vertex i finally leads to;
                // articulationsBase maps that vertex to its index in navigationMesh.
                articulations.Add(i);
                // Only boundary vertices advance indexBase, so articulationsBase is correct only
                // at boundary vertices, which are the only values articulations ever holds.
                articulationsBase.Add(indexBase);

                if (nakedEdges[i])
                {
                    // we add the naked edges in this mesh
                    navigationMesh.Vertices.Add(mesh.Vertices[i]);
                    badStrips.Vertices.Add(mesh.Vertices[i]);
                    // we increment the naked edge index + naked edge indexes to translate mesh
                    indexBase++;
                }

            }
            int itteration = 0, to_next = 0;
            bool fail;
            do
            {
                fail = false;
                itteration++;
                List<bool> update = new List<bool>();
                // no vertex updated yet
                for (int i = 0; i < mesh.Vertices.Count; i++)
                {
                    update.Add(false);
                }

                // Reached flags are applied only after the whole pass, so every vertex in one pass
                // sees the same front and the growth stays one ring per pass.
                for (int i = 0; i < mesh.Vertices.Count; i++)
                {
                    double nextDistance;
                    double minDistance = double.MaxValue;
                    int nextTarget = -1;

                    // if this vertex is not reached yet
                    if (!nakedEdges[i])
                    {
                        // Only a vertex reached in this pass keeps the loop going, so vertices that
                        // can never be reached do not extend it; maxItterations still bounds passes.

                        // list of connected vertices
                        int[] connectedVertices = mesh.Vertices.GetConnectedVertices(i);

                        // research of connected naked edges to find a smaller distance than the one already saved
                        for (int j = 0; j < connectedVertices.Length; j++)
                            if (nakedEdges[connectedVertices[j]])
                            {
                                if (edgeOption)
                                    nextDistance = mesh.Vertices[i].DistanceTo(mesh.Vertices[connectedVertices[j]]) + pathDistances[connectedVertices[j]];
                                else
                                    nextDistance = mesh.Vertices[i].DistanceTo(mesh.Vertices[articulations[connectedVertices[j]]]);
                                if (nextDistance < minDistance)
                                {
                                    minDistance = nextDistance;
                                    nextTarget = connectedVertices[j];
                                }

                            }

                        if (nextTarget >= 0)
                        {
                            update[i] = true;
                            fail = true;
                            pathDistances[i] = minDistance;
                            // update des nouveaux liens du mesh
                            linesFlow.Add(new Line(mesh.Vertices[i], mesh.Vertices[nextTarget]));
                            // Inherits the root of the chosen neighbour, so every interior vertex
                            // resolves to one boundary vertex.
                            articulations[i] = articulations[nextTarget];

                        }

                    }
                }

                for (int i = 0; i < mesh.Vertices.Count; i++)
                    if (update[i])
                        nakedEdges[i] = true;

                to_next++;
            } while (fail && to_next < maxItterations);

            int badStripsFaces = 0;
            List<BeginEnd> beginsEnd = new List<BeginEnd>();
            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                int rA = articulationsBase[articulations[mesh.Faces[i].A]];
                int rB = articulationsBase[articulations[mesh.Faces[i].B]];
                int rC = articulationsBase[articulations[mesh.Faces[i].C]];

                int rABase = articulations[mesh.Faces[i].A];
                int rBBase = articulations[mesh.Faces[i].B];
                int rCBase = articulations[mesh.Faces[i].C];

                // A face is kept only if its three corners resolve to three different boundary
                // vertices; faces that collapse onto fewer are dropped.
                if (rA != rB && rA != rC && rB != rC)
                {
                    // test face direction
                    if (TestFacesDirection(mesh, mesh.Faces[i].A, mesh.Faces[i].B, mesh.Faces[i].C, rABase, rBBase, rCBase))
                    {
                        // well oriented face goes to the navigation mesh
                        navigationMesh.Faces.AddFace(rA, rB, rC);
                    }
                    else
                    {
                        badStrips.Faces.AddFace(rA, rB, rC);
                        badStripsFaces++;

                        // modifLine is never written, so these tests compare against 0 and only
                        // match when the next root is navigation vertex 0.
                        if (modifLine[rA] == rB)
                        {
                            beginsEnd.Add(new BeginEnd(rA, rB));
                        }

                        if (modifLine[rB] == rC)
                        {
                            beginsEnd.Add(new BeginEnd(rB, rC));
                        }

                        if (modifLine[rC] == rA)
                        {
                            beginsEnd.Add(new BeginEnd(rC, rA));
                        }

                    }
                }
            }

            // since there is complexity at the end (cluster of lines) this will create some weird lens shape navigation mesh
            if (badStripsFaces > 0)
            {
                if (complex)
                {
                    List<BeginEnd> beginsEndsNew = new List<BeginEnd>();
                    // get the complex definition of begins and ends matrice of connections
                    FillBeginEnd(ref beginsEndsNew, beginsEnd);

                    // recreate navigation mesh from begin to end for each point 
                    Mesh returnMesh = new Mesh();
                    returnMesh.Vertices.AddVertices(navigationMesh.Vertices);

                    // get faces to remove
                    List<bool> TestFaceBool = new List<bool>();
                    for (int i = 0; i < navigationMesh.Faces.Count; i++)
                    {
                        // Faces whose edge lies on a merged chain are replaced by fan faces added
                        // to returnMesh inside TestFace.
                        TestFaceBool.Add(TestFace(navigationMesh, i, beginsEndsNew, ref returnMesh));

                    }

                    //keep necessary faces
                    for (int i = 0; i < navigationMesh.Faces.Count; i++)
                    {
                        if (!TestFaceBool[i])
                        {
                            returnMesh.Faces.AddFace(navigationMesh.Faces[i]);
                        }
                    }
                    // recompute all for the new faces
                    returnMesh.FaceNormals.ComputeFaceNormals();
                    returnMesh.Normals.ComputeNormals();
                    returnMesh.UnifyNormals();
                    returnMesh.Compact();

                    // update the mesh
                    navigationMesh = returnMesh.DuplicateMesh();
                }
            }


            // get the max sized mesh if it still has some separations ( like a coral )
            if (navigationMesh.DisjointMeshCount > 1)
            {
                // With several pieces only the one with the most faces is kept; ties keep the
                // earliest piece.
                Mesh[] meshArray = navigationMesh.SplitDisjointPieces();
                int bestSubMeshIndex = 0;
                int bestSubMeshFaceCount = 0;

                for (int subMeshIndex = 0; subMeshIndex < meshArray.Length; subMeshIndex++)
                {
                    if (meshArray[subMeshIndex].Faces.Count > bestSubMeshFaceCount)
                    {
                        bestSubMeshFaceCount = meshArray[subMeshIndex].Faces.Count;
                        bestSubMeshIndex = subMeshIndex;
                    }
                }
                navigationMesh = meshArray[bestSubMeshIndex];

                //keep other meshes as bad strips
                badStrips = new Mesh();
                for (int subMeshIndex = 0; subMeshIndex < meshArray.Length; subMeshIndex++)
                {
                    if (subMeshIndex != bestSubMeshIndex)
                    {
                        badStrips.Append(meshArray[subMeshIndex]);
                    }
                }
            }

            // HealNakedEdges : tiny epsilon final patch
            navigationMesh.HealNakedEdges(0.01);
            navigationMesh.Vertices.CombineIdentical(true, true);
            navigationMesh.Faces.CullDegenerateFaces();

            // navigation mesh : normals and compaction
            navigationMesh.FaceNormals.ComputeFaceNormals();
            navigationMesh.Normals.ComputeNormals();
            navigationMesh.UnifyNormals();
            navigationMesh.Compact();

            badStrips.Vertices.CombineIdentical(true, true);
            badStrips.Faces.CullDegenerateFaces();

            badStrips.Normals.ComputeNormals();
            badStrips.UnifyNormals();
            badStrips.Compact();

            return navigationMesh;
        }
        #endregion

        /// <summary>
        /// Tests if an edge of the face belongs to a begin-end chain and, if so,
        /// adds to mesh_out the faces fanning from the chain to the opposite vertex.
        /// </summary>
        /// <param name="mesh_in"></param>
        /// <param name="face"></param>
        /// <param name="beginsEndsNew"></param>
        /// <param name="mesh_out"></param>
        /// <returns>True if the face was replaced</returns>
        private static bool TestFace(Mesh mesh_in, int face, List<BeginEnd> beginsEndsNew, ref Mesh mesh_out)
        {
            bool ret = false;
            int pt1 = -1;
            int pt2 = -1;
            int pt3 = -1;
            int number = -1;
            if (ContainAB(beginsEndsNew, mesh_in.Faces[face].A, mesh_in.Faces[face].B, ref number, ref pt1, ref pt2))
            {
                pt3 = mesh_in.Faces[face].C;
                ret = true;
            }
            else if (ContainAB(beginsEndsNew, mesh_in.Faces[face].B, mesh_in.Faces[face].C, ref number, ref pt1, ref pt2))
            {
                pt3 = mesh_in.Faces[face].A;
                ret = true;
            }
            else if (ContainAB(beginsEndsNew, mesh_in.Faces[face].C, mesh_in.Faces[face].A, ref number, ref pt1, ref pt2))
            {
                pt3 = mesh_in.Faces[face].B;
                ret = true;
            }
            if (ret)
            {
                // Chain positions are sorted so the fan covers the waypoints between the two edge
                // ends in chain order.
                if (pt1 > pt2)
                {
                    int temp = pt1;
                    pt1 = pt2;
                    pt2 = temp;
                }
                for (int i = pt1; i < pt2; i++)
                {
                    // One triangle per chain segment, each fanned to the face's third vertex.
                    mesh_out.Faces.AddFace(beginsEndsNew[number].waypoints[i], beginsEndsNew[number].waypoints[i + 1], pt3);
                }
            }
            return ret;
        }

        private static bool ContainAB(List<BeginEnd> beginsEnd, int A, int B, ref int listNumber, ref int pt1, ref int pt2)
        {
            bool ret = false;
            for (int i = 0; i < beginsEnd.Count; i++)
            {
                // Both ends must lie on the same chain; the first matching chain wins, and pt1 and
                // pt2 hold their positions in it.
                if (beginsEnd[i].ContainA(A, ref pt1) && beginsEnd[i].ContainA(B, ref pt2))
                {
                    ret = true;
                    listNumber = i;
                    break;
                }
            }
            return ret;
        }

        private static void FillBeginEnd(ref List<BeginEnd> beginsEndsNew, List<BeginEnd> beginsEnds)
        {
            bool merged;
            for (int i = 0; i < beginsEnds.Count; i++)
            {
                beginsEndsNew.Add(new BeginEnd(beginsEnds[i]));
            }
            int itteration = 0;
            do
            {
                merged = false;
                // Restarts the scan after each merge because RemoveAt shifts indexes; the pass cap
                // of 5000 bounds the work.
                for (int i = 0; i < beginsEndsNew.Count; i++)
                {
                    for (int j = 0; j < beginsEndsNew.Count; j++)
                    {
                        if (j != i && beginsEndsNew[i].Merge(beginsEndsNew[j]))
                        {
                            merged = true;
                            beginsEndsNew.RemoveAt(j);
                            break;
                        }
                    }
                    if (merged)
                        break;
                }
                itteration++;
            } while (merged && itteration < 5000);
        }

        /// <summary>
        /// Loop subdivision method for linear data : work great with data that are not periodic
        /// </summary>
        /// <param name="input"></param>
        /// <param name="weights"></param>
        /// <param name="subdivideLoopWeightOption"></param>
        /// <param name="power"></param>
        /// <param name="recursion"></param>
        /// <param name="subdivideLoopOption"></param>
        /// <returns></returns>
        public static (Mesh mesh, List<double> weights) LoopSubdivide(Mesh input, List<double> weights, SubdivideLoopWeightOption subdivideLoopWeightOption, double power, int recursion, SubdivideLoopOption subdivideLoopOption)
        {
            // output starts as the input reference, so the quad-to-triangle conversion changes the
            // caller's mesh.
            Mesh output = input;
            output.Faces.ConvertQuadsToTriangles();

            int method = 0;
            switch (subdivideLoopWeightOption)
            {
                case SubdivideLoopWeightOption.Linear:
                    method = 0;
                    break;
                case SubdivideLoopWeightOption.Loop:
                    method = 1;
                    break;
                // Inverse maps to method 2 (distance weights).
                case SubdivideLoopWeightOption.Inverse:
                    method = 2;
                    break;
            }
            List<double> new_weights = weights;
            // cap the recursion depth at 4
            if (recursion > 4)
                recursion = 4;
            // Each level gives four times the faces, so the depth cap of 4 limits growth to 256
            // times the input faces.
            for (int i = 0; i < recursion; i++)
            {
                (output, new_weights) = LoopSubdivideOneLevel(output, new_weights, method, power, subdivideLoopOption);
            }

            return (output, SingletonLicence.Instance.ApplyLicenceToListDouble(new_weights, 1));
        }

        public static (Mesh mesh, List<double> weights) LoopSubdivideOneLevel(Mesh input, List<double> weights, int mid_loop_inv, double power, SubdivideLoopOption subdivideLoopOption)
        {
            // One weight per vertex is required; a null weights list throws a
            // NullReferenceException here instead.
            if (input == null || input.Vertices.Count != weights.Count)
            {
                throw new Exception("MeshTools:Mesh LoopSubdivideOneLevel(Mesh input, List<double> weights) weights must have the same number of elements as the mesh number of vertices");
            }

            // working copy
            Mesh sub = input.DuplicateMesh();
            sub.Normals.ComputeNormals();

            bool[] naked = sub.GetNakedEdgePointStatus();
            List<List<int>> listOfNakedVertex = ListOfNakedVertexOnMesh(sub);
            IndexPair[] nakedNeighbors = new IndexPair[sub.Vertices.Count];

            // Loop over each boundary loop
            foreach (List<int> listNaked in listOfNakedVertex)
            {
                for (int i = 0; i < listNaked.Count; i++)
                {
                    // Get the current vertex index and its neighbors in the loop (with wrap-around)
                    int prevVertexIndex = listNaked[(i - 1 + listNaked.Count) % listNaked.Count];
                    int currentVertexIndex = listNaked[i];
                    int nextVertexIndex = listNaked[(i + 1) % listNaked.Count];

                    // Store the neighbors in the IndexPair
                    nakedNeighbors[currentVertexIndex] = new IndexPair(nextVertexIndex, prevVertexIndex);
                }
            }

            // output mesh and output weights
            Mesh outputMesh = new Mesh();
            List<double> outputWeights = new List<double>();
            // Weights of original vertices keep their indices, since original vertices are
            // re-added first in the same order.
            foreach (double w in weights)
            {
                outputWeights.Add(w);
            }

            // number of original vertices
            int oldPts = sub.Vertices.Count;
            int[] oldMapToNew = new int[oldPts];

            // 1) add all original vertices (aka flatten recreation of the mesh)
            for (int i = 0; i < oldPts; i++)
            {
                // Original vertices keep their indices, so edge midpoints are appended after index
                // oldPts - 1.
                oldMapToNew[i] = outputMesh.Vertices.Count;
                outputMesh.Vertices.Add(sub.Vertices[i]);
            }

            // edge midpoints already created (key min/max)
            Dictionary<(int, int), int> midMap = new Dictionary<(int, int), int>();

            // 2) compute new positions for original vertices (angle-weighted loop)
            for (int vi = 0; vi < oldPts; vi++)
            {
                Point3f n = Point3f.Unset;
                if (!naked[vi])
                {
                    // interior vertex
                    HashSet<int> outsideNeighs = new HashSet<int>();

                    // collect the neighbors through the connected faces
                    IEnumerable<int> facesIdx = sub.TopologyVertices.ConnectedFaces(vi);
                    foreach (int fidx in facesIdx)
                    {
                        MeshFace f = sub.Faces[fidx];
                        if (f.A == vi) { outsideNeighs.Add(f.B); outsideNeighs.Add(f.C); }
                        else if (f.B == vi) { outsideNeighs.Add(f.A); outsideNeighs.Add(f.C); }
                        else if (f.C == vi) { outsideNeighs.Add(f.A); outsideNeighs.Add(f.B); }
                    }

                    // total number of connection tht are not ourselves
                    int k = outsideNeighs.Count;
                    // Fewer than three distinct neighbours leaves the vertex unmoved, avoiding the
                    // Loop weights for degenerate fans.
                    if (k < 3)
                    {
                        // fallback: keep vertex so this one does not move
                        outputMesh.Vertices[oldMapToNew[vi]] = sub.Vertices[vi];
                        continue;
                    }

                    // compute u using standard formula
                    // u = (1/k) * (5/8 - (3/8 + 1/4*cos(2π/k))^2)
                    double theta = 2.0 * Math.PI / k;
                    double term = 3.0 / 8.0 + 0.25 * Math.Cos(theta);
                    // Example: k = 6 gives cos 60 degrees = 0.5, term 0.5, u = (0.625 - 0.25) / 6
                    // = 0.0625, and the vertex keeps v = 1 - 0.375 = 0.625.
                    double u = (1.0 / k) * (0.625 - Math.Pow(term, 2.0));

                    // alternative: u = (4k+12)/(9k+15);
                    //Loop’s original formulation gives:
                    //u_loop = 5/64 = 0.078125
                    //The Warren variant gives:
                    //u_warren = 4/171 ≈ 0.02339
                    //Warren’s weighting gives more persistence to the original vertex, so the subdivided mesh stays a bit closer to the original shape before smoothing kicks in.

                    // weight of the vertex itself
                    double v = 1.0 - (k * u);

                    // compute neighbor sum
                    Point3f outsideSum = new Point3f();
                    foreach (int idx in outsideNeighs)
                    {
                        outsideSum += sub.Vertices[idx];
                    }

                    // new position
                    n = (Point3f)(v * (Point3d)sub.Vertices[vi] + u * (Point3d)outsideSum);
                }
                else
                {
                    // A boundary vertex needs two different loop neighbours; equal ones, including
                    // the default pair when it was on no loop, throw.
                    if (nakedNeighbors[vi].I != nakedNeighbors[vi].J)
                    {
                        // 1/8 - 6/8 1/8 for boundary edge vertices
                        Point3f binn = sub.Vertices[nakedNeighbors[vi].I];
                        Point3f cout = sub.Vertices[nakedNeighbors[vi].J];
                        // Weights 1/8, 3/4, 1/8 sum to 1, so a straight boundary stays straight.
                        n = 0.125f * (binn + cout) + 0.75f * sub.Vertices[vi];


                    }
                    else
                    {
                        throw new Exception("ELDEREX:MeshTools:LoopSubdivideOneLevel: there is one point in mesh that is Naked but has not 2 neighbors! Point=" + sub.Vertices[vi].ToString());
                    }
                }

                // not moving vertex by default
                Point3f current_position = sub.Vertices[vi];

                // define the new vertex position
                if (subdivideLoopOption == default(SubdivideLoopOption))
                {
                    // default option: take the computed position
                    current_position = n;
                }
                else if (subdivideLoopOption == SubdivideLoopOption.AlongNormal || subdivideLoopOption == SubdivideLoopOption.AlongNormalNaked)
                {
                    // only move along the normal part of the offset between current point and its computed position
                    if (subdivideLoopOption == SubdivideLoopOption.AlongNormal || (subdivideLoopOption == SubdivideLoopOption.AlongNormalNaked && naked[vi]))
                    {
                        // light point cloud version
                        Vector3f dir = n - sub.Vertices[vi];
                        // mesh normal is not valid, keep the original vertex
                        Vector3f normal = sub.Normals[vi];
                        // Skips the write below, so the copy made in step 1 stays at the original
                        // position.
                        if (!normal.IsValid || normal.IsZero)
                        {
                            continue;
                        }

                        // project onto normal 
                        double d = dir * normal;
                        current_position = sub.Vertices[vi] + (float)d * normal;
                    }
                    // other points take the computed position
                    else
                    {
                        current_position = n;
                    }
                }
                else if (subdivideLoopOption == SubdivideLoopOption.NoMoveNaked)
                {
                    // do not move naked vertex at all
                    if (naked[vi])
                    {
                        current_position = sub.Vertices[vi];
                    }
                    else
                    {
                        current_position = n;
                    };
                }

                // add position to the new mesh
                outputMesh.Vertices[oldMapToNew[vi]] = current_position;
            }

            // 3 & 4) For each input face, create 3 edge-mid vertices and 4 child triangles
            for (int fi = 0; fi < sub.Faces.Count; fi++)
            {
                // Faces must be triangles; D is ignored, and the public entry point converts quads
                // first.
                MeshFace face = sub.Faces[fi];
                int p = face.A, q = face.B, r = face.C;

                // get or add edge midpoints (dedup)
                int mpq = GetOrAddMid(sub, p, q, midMap, outputMesh, outputWeights, mid_loop_inv, power, subdivideLoopOption);
                int mqr = GetOrAddMid(sub, q, r, midMap, outputMesh, outputWeights, mid_loop_inv, power, subdivideLoopOption);
                int mrp = GetOrAddMid(sub, r, p, midMap, outputMesh, outputWeights, mid_loop_inv, power, subdivideLoopOption);

                // mapping to new mesh index
                int vp = oldMapToNew[p];
                int vq = oldMapToNew[q];
                int vr = oldMapToNew[r];

                // create 4 triangles
                outputMesh.Faces.AddFace(vp, mpq, mrp);
                outputMesh.Faces.AddFace(vq, mqr, mpq);
                outputMesh.Faces.AddFace(vr, mrp, mqr);
                // The center face
                outputMesh.Faces.AddFace(mpq, mqr, mrp);
            }


            // compute normals 
            outputMesh.Normals.ComputeNormals();

            return (outputMesh, outputWeights);
        }

        /// <summary>
        /// Get or add the midpoint edge vertex between i and j
        /// </summary>
        private static int GetOrAddMid(
            Mesh m,
            int i, int j,
            Dictionary<(int, int), int> dict,
            Mesh target,
            List<double> targetWeights,
            int mid_loop_inv,
            double power,
            SubdivideLoopOption subdivideLoopOption)
        {
            // Candidate key (i,j) and (j,i)
            int a = Math.Min(i, j), b = Math.Max(i, j);
            var key = (a, b);
            if (dict.TryGetValue(key, out int idx)) return idx;

            // simple midpoint
            Point3f mid = (m.Vertices[i] + m.Vertices[j]) * 0.5f;
            // weight of new vertex / midpoint
            double wmid = (targetWeights[i] + targetWeights[j]) * 0.5;

            // This part is supposed to detect : 
            // SharedEdges[edgeIndex] == [faceIndex1, faceIndex2]
            //
            //  If this edge is a boundary, there will only be one face index.
            //  If this is a non - manifold edge, there may be more than 2 faces.

            // let's find the 3rd vertex to average for better smoothing
            List<int> oppositeVertex = new List<int>();
            // get the edge common to i j
            int ab_current_edge = m.TopologyEdges.GetEdgeIndex(i, j);
            if (ab_current_edge >= 0)
            {
                IEnumerable<int> connectedFaces = m.TopologyEdges.GetConnectedFaces(ab_current_edge);
                // get the both faces connected
                foreach (int f in connectedFaces)
                {
                    MeshFace face = m.Faces[f];
                    // Determine which vertex of this face is not i or j
                    int c = -1;
                    if (face.A != i && face.A != j)
                        c = face.A;
                    else if (face.B != i && face.B != j)
                        c = face.B;
                    else if (face.C != i && face.C != j)
                        c = face.C;
                    if (c >= 0 && !oppositeVertex.Contains(c))
                        oppositeVertex.Add(c);
                }
            }

            // the replacement vertex for the mid
            if (oppositeVertex.Count == 2)
            {
                if (subdivideLoopOption != SubdivideLoopOption.NoMove)
                {
                    // standard formula which slightly deforms the mesh.
                    mid = 0.375f * m.Vertices[i] + 0.375f * m.Vertices[j] + 0.125f * m.Vertices[oppositeVertex[0]] + 0.125f * m.Vertices[oppositeVertex[1]];
                }
                else
                    mid = 0.5f * m.Vertices[i] + 0.5f * m.Vertices[j];

                // weight of current point
                if (mid_loop_inv == 2)
                {
                    // in mode 2 we need to calculate the weight of the mid point based on distances not on values
                    // compute distances and inverse weights
                    // if one of them have 0 distance -> wmid = mid targetweights
                    // else calculate weighted average

                    Point3f p1 = m.Vertices[i];
                    Point3f p2 = m.Vertices[j];
                    Point3f n1 = m.Vertices[oppositeVertex[0]];
                    Point3f n2 = m.Vertices[oppositeVertex[1]];

                    double d0 = (mid - p1).Length;
                    double d1 = (mid - p2).Length;
                    double d2 = (mid - n1).Length;
                    double d3 = (mid - n2).Length;

                    // A distance near zero would make the inverse weight infinite, so the
                    // coinciding vertex's weight is taken directly.
                    if (d0 < 1e-8) wmid = targetWeights[i];
                    else if (d1 < 1e-8) wmid = targetWeights[j];
                    else if (d2 < 1e-8) wmid = targetWeights[oppositeVertex[0]];
                    else if (d3 < 1e-8) wmid = targetWeights[oppositeVertex[1]];
                    else
                    {
                        // Inverse distance weighting; power 2 gives a vertex twice as far a
                        // quarter of the weight.
                        double w0 = 1.0 / Math.Pow(d0, power);
                        double w1 = 1.0 / Math.Pow(d1, power);
                        double w2 = 1.0 / Math.Pow(d2, power);
                        double w3 = 1.0 / Math.Pow(d3, power);
                        double sum = w0 + w1 + w2 + w3;

                        wmid = (w0 * targetWeights[i]
                             + w1 * targetWeights[j]
                             + w2 * targetWeights[oppositeVertex[0]]
                             + w3 * targetWeights[oppositeVertex[1]]) / sum;
                    }
                }
                else if (mid_loop_inv == 1)
                {
                    // Loop weights on values, not distance based
                    wmid = 0.375 * targetWeights[i] + 0.375 * targetWeights[j] + 0.125 * targetWeights[oppositeVertex[0]] + 0.125 * targetWeights[oppositeVertex[1]];
                }
            }

            // add new vertex to target
            int newIndex = target.Vertices.Count;
            target.Vertices.Add(mid);
            targetWeights.Add(wmid);
            dict[key] = newIndex;
            return newIndex;
        }

        /// <summary>
        /// Return a mesh clipped below the threshold for the specified face indexes
        /// </summary>
        /// <param name="mesh"></param>
        /// <param name="weights"></param>
        /// <param name="faceIndexes"></param>
        /// <param name="threshold"></param>
        /// <param name="epsilon"></param>
        /// <returns></returns>
        public static Mesh ClipMeshBelowThreshold(Mesh mesh, double[] weights, int[] faceIndexes, double threshold, double epsilon = 1e-6)
        {
            Mesh result = new Mesh();
            foreach (int idx in faceIndexes)
            {
                Mesh triClipped = ClipTriangleBelowThreshold(mesh, weights, idx, threshold, epsilon);
                // Failed or empty triangle clips are skipped rather than appended.
                if (triClipped.IsValid && triClipped.Vertices.Count >= 3)
                {
                    result.Append(triClipped);
                }
            }

            // Merging identical vertices joins the separately clipped triangles along shared
            // edges.
            result.Vertices.CombineIdentical(true, true);
            result.Faces.CullDegenerateFaces();
            result.RebuildNormals();
            result.UnifyNormals();
            return result;
        }

        public static Mesh ClipTriangleBelowThreshold(Mesh mesh, double[] weights, int faceIndex, double threshold, double epsilon = 1e-6)
        {
            return ClipTriangleBelowThreshold(
                mesh.Vertices[mesh.Faces[faceIndex].A],
                mesh.Vertices[mesh.Faces[faceIndex].B],
                mesh.Vertices[mesh.Faces[faceIndex].C],
                weights[mesh.Faces[faceIndex].A],
                weights[mesh.Faces[faceIndex].B],
                weights[mesh.Faces[faceIndex].C],
                threshold,
                epsilon
                );
        }

    }//end class
}//end namespace
