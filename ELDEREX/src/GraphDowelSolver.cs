using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace ELDEREX
{
    /// <summary>
    /// Candidate representing a unique dowel cylinder spanning exactly [StartLayer, EndLayer],
    /// positioned at a specific grid point, projected locally onto each intermediate layer.
    /// </summary>
    public class DowelCandidate
    {
        public int Id { get; set; }
        public int PointIndex { get; set; }                         // index in candidatePoints grid
        public Point3d BasePoint { get; set; }                      // point on the first layer (StartLayer)
        public int StartLayer { get; set; }                         // lower interface/layer index
        public int EndLayer { get; set; }                           // upper interface/layer index
        public int SpanLength => EndLayer - StartLayer + 1;         // number of layers connected
        public List<Point3d> LayerPoints { get; set; } = new List<Point3d>(); // points on each spanned layer

        /// <summary>
        /// Checks if this candidate dowel spans the interface between layerIndex and layerIndex + 1.
        /// </summary>
        public bool SpansInterface(int layerIndex) => layerIndex >= StartLayer && layerIndex < EndLayer;
    }

    /// <summary>
    /// Zero-initialization greedy & propagation solver for multi-layer dowel connections.
    /// </summary>
    public class GraphDowelSolver
    {
        /// <summary>
        /// Main solver method to distribute dowels globally across the assembly layers.
        /// </summary>
        /// <param name="assembly">Initialized SliceAssembly.</param>
        /// <param name="candidatePoints">Grid of valid topological points on the first bottom layer.</param>
        /// <param name="dowelRadius">Radius of the dowels.</param>
        /// <param name="dowelLength">Length of the dowels.</param>
        /// <param name="nDowelMax">Max dowels allowed per layer.</param>
        /// <param name="minDowelDistance">Minimum planar distance between distinct dowels.</param>
        /// <returns>List of resulting dowel lines.</returns>
        public static List<Line> Solve(
            SliceAssembly assembly,
            List<Point3d> candidatePoints,
            double dowelRadius,
            double dowelLength,
            int nDowelMax,
            double minDowelDistance)
        {
            if (assembly.Layers.Count < 2 || candidatePoints == null || candidatePoints.Count == 0)
                return new List<Line>();

            // 1. Calculate minimum allowed span and cut off max layer at nLayers-1 explicitly
            int thickness_min = Math.Max(2, (int)Math.Floor(dowelLength / assembly.Thickness));

            // 2. Prepare candidates
            var allCandidates = new List<DowelCandidate>();
            int idCounter = 0;

            for (int pIdx = 0; pIdx < candidatePoints.Count; pIdx++)
            {
                Point3d baseP = candidatePoints[pIdx];

                // Iterate through all possible starting layers (0 to nLayers-2) and span lengths
                for (int l = 0; l < assembly.Layers.Count - 1; l++)
                {
                    // maxEnd is clamped to the top layer, so spans near the top are shorter rather
                    // than out of range.
                    int maxEnd = Math.Min(l + thickness_min - 1, assembly.Layers.Count - 1);

                    // Generate spans starting at l, including spans ending at maxEnd, and ALL shorter alternative spans
                    for (int m = maxEnd; m >= l + 1; m--)
                    {
                        var layerPointsList = new List<Point3d>();
                        bool isValidCandidate = true;

                        // Project local points down the local path layers to build the cylinder
                        for (int indep = l; indep <= m; indep++)
                        {
                            Plane currentPlane = assembly.Layers[indep].Plane;
                            double distAlongNormal = currentPlane.DistanceTo(baseP);
                            // The base point moves along the layer normal onto each plane.
                            // Validity is checked per layer, and the first failing layer discards
                            // the whole span.
                            Point3d projectedPoint = baseP - currentPlane.ZAxis * distAlongNormal;

                            // Check topological validity on this specific projected layer using local 3D polygon bounds
                            if (!assembly.Layers[indep].IsPointValidInLayer(projectedPoint, dowelRadius, assembly.Tolerance))
                            {
                                isValidCandidate = false;
                                break;
                            }
                            layerPointsList.Add(projectedPoint);
                        }

                        if (isValidCandidate)
                        {
                            // Ids equal list indices. SelectCandidate relies on this when it
                            // indexes the conflicts matrix and allCandidates by Id.
                            allCandidates.Add(new DowelCandidate
                            {
                                Id = idCounter++,
                                PointIndex = pIdx,
                                BasePoint = baseP,
                                StartLayer = l,
                                EndLayer = m,
                                LayerPoints = layerPointsList
                            });
                        }
                    }
                }
            }

            var k = allCandidates.Count;
            // The conflict matrix is k by k, so memory grows with the square of the candidate
            // count.
            var conflicts = new bool[k, k];

            // Pre-calculate conflicts between distinct candidates that overlap in height and are too close laterally
            for (int i = 0; i < k; i++)
            {
                for (int j = i + 1; j < k; j++)
                {
                    var candA = allCandidates[i];
                    var candB = allCandidates[j];

                    // Height overlap includes candidates that merely share a layer, which also
                    // covers alternative spans at the same point.
                    bool overlap = candA.EndLayer >= candB.StartLayer && candB.EndLayer >= candA.StartLayer;
                    if (!overlap) continue;

                    // If they overlap in height and are too close laterally, they conflict
                    if (candA.BasePoint.DistanceTo(candB.BasePoint) < minDowelDistance)
                    {
                        conflicts[i, j] = true;
                        conflicts[j, i] = true;
                    }
                }
            }

            // Greedy Solver State
            var selectedCandidateIds = new HashSet<int>();
            var eliminatedCandidateIds = new HashSet<int>();

            // dowelsPerLayer[l] counts the selected dowels passing through layer l
            int[] dowelsPerLayer = new int[assembly.Layers.Count];

            bool hasChanges = true;
            // Each pass selects at most one candidate. The loop ends when nothing is left to
            // select, because every selection adds to the selected or eliminated sets.
            while (hasChanges)
            {
                hasChanges = false;

                // Step A: Single-Candidate Propagation (Rule: 1 available candidate left for any needed interface -> select)
                for (int iface = 0; iface < assembly.Layers.Count - 1; iface++)
                {
                    if (dowelsPerLayer[iface] < nDowelMax)
                    {
                        var compatible = allCandidates.Where(c =>
                            !eliminatedCandidateIds.Contains(c.Id) &&
                            !selectedCandidateIds.Contains(c.Id) &&
                            c.SpansInterface(iface)).ToList();

                        // An interface with exactly one remaining candidate takes it before any
                        // greedy choice, so that choice cannot be eliminated later.
                        if (compatible.Count == 1)
                        {
                            SelectCandidate(compatible.First(), allCandidates, conflicts, selectedCandidateIds, eliminatedCandidateIds, dowelsPerLayer, nDowelMax);
                            hasChanges = true;
                            break;
                        }
                    }
                }

                // Step B: Greedy Step (Rule: Search available candidates for longest, then most unconnected adjacents)
                if (!hasChanges)
                {
                    var availableCandidates = allCandidates.Where(c =>
                        !eliminatedCandidateIds.Contains(c.Id) &&
                        !selectedCandidateIds.Contains(c.Id)).ToList();

                    if (availableCandidates.Any())
                    {
                        // Select longest spanning candidate with max diversity of unconnected layers it fills
                        var bestCandidate = availableCandidates
                            .OrderByDescending(c => c.SpanLength)
                            .ThenByDescending(c => GetUnconnectedSpanScore(c, dowelsPerLayer))
                            .FirstOrDefault();

                        if (bestCandidate != null)
                        {
                            SelectCandidate(bestCandidate, allCandidates, conflicts, selectedCandidateIds, eliminatedCandidateIds, dowelsPerLayer, nDowelMax);
                            hasChanges = true;
                        }
                    }
                }
            }

            // Step C: Register successfully solved dowels into each corresponding Layer
            var resultingLines = new List<Line>();
            // Holes are added only after solving, so layer geometry does not change while
            // candidates are evaluated.
            foreach (int selId in selectedCandidateIds)
            {
                var cand = allCandidates.First(c => c.Id == selId);

                // 3. Add a dowel hole on each spanned layer
                for (int indep = cand.StartLayer; indep <= cand.EndLayer; indep++)
                {
                    // LayerPoints holds one point per spanned layer, starting at StartLayer.
                    Point3d pt = cand.LayerPoints[indep - cand.StartLayer];
                    assembly.Layers[indep].AddDowelHole(pt, dowelRadius);
                }

                resultingLines.Add(new Line(cand.LayerPoints.First(), cand.LayerPoints.Last()));
            }

            return resultingLines;
        }

        private static void SelectCandidate(
            DowelCandidate selected,
            List<DowelCandidate> allCandidates,
            bool[,] conflicts,
            HashSet<int> selectedIds,
            HashSet<int> eliminatedIds,
            int[] dowelsPerLayer,
            int nDowelMax)
        {
            selectedIds.Add(selected.Id);

            // Track layer increments
            for (int l = selected.StartLayer; l <= selected.EndLayer; l++)
            {
                dowelsPerLayer[l]++;
            }

            // Propagate eliminations across all alternative conflicting choices and layer limits
            for (int j = 0; j < allCandidates.Count; j++)
            {
                // Because Ids equal indices, j serves as both the matrix index and the candidate
                // Id.
                if (eliminatedIds.Contains(j) || selectedIds.Contains(j)) continue;

                if (conflicts[selected.Id, j])
                {
                    eliminatedIds.Add(j);
                    continue;
                }

                // If candidate j spans any layer that has hit its limit, eliminate it
                var candJ = allCandidates[j];
                for (int l = candJ.StartLayer; l <= candJ.EndLayer; l++)
                {
                    // Any candidate touching a layer at the limit is removed, even if it shares
                    // only that one layer.
                    if (dowelsPerLayer[l] >= nDowelMax)
                    {
                        eliminatedIds.Add(j);
                        break;
                    }
                }
            }
        }

        private static int GetUnconnectedSpanScore(DowelCandidate c, int[] dowelsPerLayer)
        {
            int score = 0;
            for (int l = c.StartLayer; l < c.EndLayer; l++) // connects interfaces listed from StartLayer up to EndLayer-1
            {
                if (dowelsPerLayer[l] == 0) score += 10; // Highly reward adding dowels to completely empty layers
            }
            return score;
        }
    }
}
