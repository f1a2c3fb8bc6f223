/*
 * Turns lines or curves into a network of shared nodes, prunes branches that hang free, walks the
 * network line by line, and cuts polylines into alternating dash and gap pieces. LineTopology
 * merges endpoints that lie within a tolerance into nodes and returns trees that link lines, nodes
 * and neighbours. The dead-end removers call LineTopology once per pass and drop every line that
 * has an end touching no other line. The traversal methods take the node list and the line-to-node
 * tree from LineTopology and build an adjacency list. They then walk untraversed lines first,
 * using breadth-first searches to reach the next untraversed line or jumping to another component.
 * Dashing works on a single polyline and does not use the network code.
 */
using Grasshopper;
using Grasshopper.Kernel.Data;
using ELDEREX;
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Render;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;

namespace ELDEREX
{
    public static partial class CurveTools
    {
        /// <summary>
        /// Builds the topology of a network of lines.
        /// </summary>
        /// <param name="lines">The lines which represent the network</param>
        /// <param name="tolerance">Distance tolerance of the nodes in the network</param>
        /// <param name="points">The nodes of the network</param>
        /// <param name="linePoint">A tree containing the index of the nodes the lines are attached to.</param>
        /// <param name="pointPoint">A tree containing, per node, the indices of the nodes it connects to</param>
        /// <param name="pointLine">A tree containing, per node, the indices of the lines streaming from it.</param>
        public static void LineTopology(List<Line> lines, double tolerance, out List<Point3d> points, out DataTree<int> linePoint, out DataTree<int> pointPoint, out DataTree<int> pointLine)
        {
            // Each line adds exactly two entries, start then end, so the endpoint list is twice as
            // long as the line list and an entry's position leads back to its line.
            List<Point3d> allEndpoints = new List<Point3d>();

            // Collect all endpoints: every line contributes its From and To
            for (int i = 0; i < lines.Count; i++)
            {
                allEndpoints.Add(lines[i].From);
                allEndpoints.Add(lines[i].To);
            }

            // Endpoint merging within the tolerance is delegated here; Item1 of the result becomes
            // the node list and Item2 holds one node index per endpoint, in the same order as
            // allEndpoints.
            CloudUniquePoints3D cloud = new CloudUniquePoints3D(allEndpoints);
            var tupleTo = cloud.GetUniquePointsAndIndexes(tolerance);
            points = tupleTo.Item1;
            int[] indexes = tupleTo.Item2;

            // indexes[i*2]   = index of lines[i].From in the vertex array
            // indexes[i*2+1] = index of lines[i].To   in the vertex array
            linePoint = new DataTree<int>();
            for (int i = 0; i < lines.Count; i++)
            {
                int fromIdx = indexes[i * 2];
                int toIdx = indexes[i * 2 + 1];
                // Branch {i} holds exactly two node indices, start then end, even when both ends
                // fall on the same node; the later loops and the traversal methods read positions
                // [0] and [1] and rely on this.
                linePoint.Add(fromIdx, new GH_Path(i));
                linePoint.Add(toIdx, new GH_Path(i));
            }

            // Build pointPoint and pointLine

            pointPoint = new DataTree<int>();
            pointLine = new DataTree<int>();
            // Each line makes its two nodes neighbours in both directions, so a node's branch gets
            // one entry per attached line. Two lines joining the same pair of nodes give a
            // repeated neighbour, and a line whose ends share a node lists that node as its own
            // neighbour.
            for (int i = 0; i < linePoint.BranchCount; i++)
            {
                pointPoint.Add(linePoint.Branch(i)[0], new GH_Path(linePoint.Branch(i)[1]));
                pointPoint.Add(linePoint.Branch(i)[1], new GH_Path(linePoint.Branch(i)[0]));
            }

            // Branch {n} lists every line touching node n. A free end has exactly one entry, which
            // is the test the dead-end removers use. A line whose two ends merged into one node is
            // listed twice there, so that line never counts as a dead end.
            for (int i = 0; i < linePoint.BranchCount; i++)
            {
                pointLine.Add(i, new GH_Path(linePoint.Branch(i)[0]));
                pointLine.Add(i, new GH_Path(linePoint.Branch(i)[1]));
            }
        }

        /// <summary>
        /// Gives the same outputs as LineTopology, but it finds nodes by scanning the whole node
        /// list for every endpoint, so the cost grows with lines times nodes. An endpoint joins a
        /// node only when strictly closer than tolerance, and when several nodes qualify the scan
        /// keeps the last match rather than the nearest.
        /// </summary>
        public static void LineTopologyOld(List<Line> lines, double tolerance, out List<Point3d> points, out DataTree<int> linePoint, out DataTree<int> pointPoint, out DataTree<int> pointLine)
        {
            points = new List<Point3d>();
            pointPoint = new DataTree<int>();
            pointLine = new DataTree<int>();
            linePoint = new DataTree<int>();

            // Loop over lines


            for (int i = 0; i < lines.Count; i++)
            {
                // Check if From point is in list
                bool exists = true;
                // exists stays true when no stored node lies within tolerance, and the endpoint is
                // then appended as a new node; index is only read after a match.
                int index = 0;
                for (int j = 0; j < points.Count; j++)
                {
                    Point3d pt = points[j];
                    if (pt.DistanceTo(lines[i].From) < tolerance)
                    {
                        exists = false;
                        index = j;
                    }
                }
                if (exists)
                {
                    points.Add(lines[i].From);
                    linePoint.Add(points.Count - 1, new GH_Path(i));
                }
                else
                {
                    linePoint.Add(index, new GH_Path(i));
                }


                // Check if To is available
                exists = true;
                // The To point is checked after the From point may already have been added, so a
                // line shorter than the tolerance maps both of its ends to the same node.
                for (int j = 0; j < points.Count; j++)
                {
                    Point3d pt = points[j];
                    if (pt.DistanceTo(lines[i].To) < tolerance)
                    {
                        exists = false;
                        index = j;
                    }
                }
                if (exists)
                {
                    points.Add(lines[i].To);
                    linePoint.Add(points.Count - 1, new GH_Path(i));
                }
                else
                {
                    linePoint.Add(index, new GH_Path(i));
                }
            }

            // These two loops build the neighbour tree and the lines-per-node tree exactly as
            // LineTopology does.
            for (int i = 0; i < linePoint.BranchCount; i++)
            {
                pointPoint.Add(linePoint.Branches[i][0], new GH_Path(linePoint.Branches[i][1]));
                pointPoint.Add(linePoint.Branches[i][1], new GH_Path(linePoint.Branches[i][0]));
            }

            for (int i = 0; i < linePoint.BranchCount; i++)
            {
                pointLine.Add(i, new GH_Path(linePoint.Branch(i)[0]));
                pointLine.Add(i, new GH_Path(linePoint.Branch(i)[1]));
            }
        }

        /// <summary>
        /// Removes dangling branches from a curve network. Curves are split into segments, each
        /// segment stands in the topology as the straight chord between its ends, and each pass
        /// deletes every segment that has an end touching no other segment. The surviving segments
        /// are returned, not the input curves.
        /// </summary>
        public static List<Curve> RemoveDeadEndsOfCurves(List<Curve> arg_lst_curves, double arg_tolerance, int arg_limit)
        {
            // A negative limit becomes zero, which skips the loop and returns the split segments
            // unchanged; the tolerance is raised to at least 1e-8 so endpoint merging always has a
            // positive radius.
            arg_limit = Math.Max(0, arg_limit);
            arg_tolerance = Math.Max(0.00000001, arg_tolerance);

            //trace out the all lines
            List<Curve> arg_lst_segments = new List<Curve>();
            foreach (Curve C in arg_lst_curves)
            {
                // Linear curves are tested first, so a straight curve stays whole. Polylines
                // become one line curve per segment, and polycurves are split into their segments.
                if (C.IsLinear())
                {
                    arg_lst_segments.Add(C);
                }
                else if (C.IsPolyline())
                {
                    C.TryGetPolyline(out Polyline PL);
                    foreach (Line L in PL.GetSegments())
                    {
                        arg_lst_segments.Add(L.ToNurbsCurve());
                    }
                }
                else
                {
                    if (C is PolyCurve PLC)
                    {
                        arg_lst_segments.AddRange(C.DuplicateSegments());
                    }
                    else
                    {
                        // Any other curve, such as a single arc or a NURBS curve, stays whole, and
                        // only its start and end points take part in the topology.
                        arg_lst_segments.Add(C);
                    }

                }
            }



            //Dissect iteratively up to the limit

            List<Line> arg_lst_lines = new List<Line>();
            // curveVs and arg_lst_lines stay parallel: index i in both refers to the same segment,
            // which lets the flags computed on the lines filter the curves.
            List<Curve> curveVs = new List<Curve>();
            foreach (Curve IT in arg_lst_segments)
            {
                curveVs.Add(IT);
                // A closed segment gives a zero-length chord whose ends merge into one node. That
                // node lists the segment twice, so a closed segment is never removed as a dead
                // end.
                arg_lst_lines.Add(new Line(IT.PointAtStart, IT.PointAtEnd));
            }

            int counter = 0;

            // Let's just get rid of the curves with only one connection to start with so we'll at least have somewhat of a closed network to work with
            while (arg_lst_lines.Count > 0 && counter < arg_limit)
            {
                LineTopology(arg_lst_lines, arg_tolerance, out List<Point3d> points, out DataTree<int> linePoint, out DataTree<int> pointPoint, out DataTree<int> pointLine);

                bool[] sticksOut = new bool[arg_lst_lines.Count];

                for (int i = 0; i < pointLine.BranchCount; i++)
                {


                    // A node with a single attached line is a free end. sticksOut is indexed by
                    // line, so a line is dropped if either of its ends is free.
                    if (pointLine.Branch(i).Count == 1)
                    {
                        // curve index of the curve connected to this point
                        sticksOut[pointLine.Branch(i)[0]] = true;
                    }
                }

                List<Line> lns = new List<Line>();
                List<Curve> cvs = new List<Curve>();

                for (int i = 0; i < arg_lst_lines.Count; i++)
                {
                    if (!sticksOut[i])
                    {
                        cvs.Add(curveVs[i]);
                        lns.Add(arg_lst_lines[i]);
                    }
                }
                counter++;



                arg_lst_lines = lns;
                curveVs = cvs;
            }
            return curveVs;

        }

        /// <summary>
        /// Prunes the same way as RemoveDeadEndsOfCurves, but without splitting. Each valid curve
        /// counts as one edge between its start and end, so interior kinks and crossings are
        /// ignored, and the original curve objects are returned. Invalid curves are dropped before
        /// any pass.
        /// </summary>
        public static List<Curve> RemoveDeadEndsOfCurvesNoSplit(List<Curve> arg_lst_curves, double arg_tolerance, int arg_limit)
        {
            arg_limit = Math.Max(0, arg_limit);
            arg_tolerance = Math.Max(0.00000001, arg_tolerance);

            //trace out the all lines
            List<Curve> arg_lst_segments = new List<Curve>();
            foreach (Curve C in arg_lst_curves)
            {
                if (C.IsValid)
                {
                    arg_lst_segments.Add(C);
                }
            }



            //Dissect iteratively up to the limit

            List<Line> arg_lst_lines = new List<Line>();
            List<Curve> curveVs = new List<Curve>();
            foreach (Curve IT in arg_lst_segments)
            {
                curveVs.Add(IT);
                arg_lst_lines.Add(new Line(IT.PointAtStart, IT.PointAtEnd));
            }

            // counter caps the number of passes at arg_limit; the loop also stops once no curves
            // are left.
            int counter = 0;

            // Let's just get rid of the curves with only one connection to start with so we'll at least have somewhat of a closed network to work with
            while (arg_lst_lines.Count > 0 && counter < arg_limit)
            {
                LineTopology(arg_lst_lines, arg_tolerance, out List<Point3d> points, out DataTree<int> linePoint, out DataTree<int> pointPoint, out DataTree<int> pointLine);

                bool[] sticksOut = new bool[arg_lst_lines.Count];

                // Uses the same free-end test as RemoveDeadEndsOfCurves: every line touching a
                // node that is used only once is flagged for removal.
                for (int i = 0; i < pointLine.BranchCount; i++)
                {


                    if (pointLine.Branch(i).Count == 1)
                    {
                        // curve index of the curve connected to this point
                        sticksOut[pointLine.Branch(i)[0]] = true;
                    }
                }

                List<Line> lns = new List<Line>();
                List<Curve> cvs = new List<Curve>();

                for (int i = 0; i < arg_lst_lines.Count; i++)
                {
                    if (!sticksOut[i])
                    {
                        cvs.Add(curveVs[i]);
                        lns.Add(arg_lst_lines[i]);
                    }
                }
                counter++;



                arg_lst_lines = lns;
                curveVs = cvs;
            }
            return curveVs;

        }

        /// <summary>
        /// Prunes lines only, repeating until a pass removes nothing, the list is empty, or the
        /// pass count exceeds the limit.
        /// </summary>
        public static List<Line> RemoveDeadEnds(List<Line> arg_lst_lines, double arg_tolerance, int arg_limit)
        {
            arg_limit = Math.Max(0, arg_limit);
            arg_tolerance = Math.Max(0.00000001, arg_tolerance);

            //trace out the all lines
            List<Line> linesVs = new List<Line>();
            foreach (Line IT in arg_lst_lines)
            {
                linesVs.Add(IT);
            }

            int initialCount = 0;
            int counter = 0;
            // Because this is a do-while loop tested with counter <= arg_limit, at least one pass
            // always runs and at most arg_limit + 1 passes run. Example: with limit 0, one pass
            // runs, counter becomes 1, and the test fails.
            do
            {

                // The count taken before the pass lets the loop stop as soon as a pass keeps every
                // line, since further passes would give the same result.
                initialCount = linesVs.Count;

                LineTopology(linesVs, arg_tolerance, out List<Point3d> points, out DataTree<int> linePoint, out DataTree<int> pointPoint, out DataTree<int> pointLine);

                bool[] sticksOut = new bool[linesVs.Count];
                for (int i = 0; i < pointLine.BranchCount; i++)
                {

                    if (pointLine.Branch(i).Count == 1)
                    {
                        // curve index of the curve connected to this point
                        sticksOut[pointLine.Branch(i)[0]] = true;
                    }
                }

                // Take the ones which don't have endpoints sticking out into free space.
                List<Line> keptLines = new List<Line>();
                for (int i = 0; i < linesVs.Count; i++)
                {
                    if (!sticksOut[i])
                    {
                        keptLines.Add(linesVs[i]);
                    }
                }
                counter++;


                linesVs = keptLines;



            } while (linesVs.Count > 0 && linesVs.Count != initialCount && counter <= arg_limit);
            return linesVs;

        }




        /// <summary>
        /// Walks every line of the network given by nodes P and the line-to-node tree LP. It
        /// outputs the visited nodes, the traversed lines, and for each line a flag that is true
        /// when the line was walked from its second node to its first. Lines are taken greedily.
        /// When the current node has no untraversed line, the shortest hop path through already
        /// walked lines leads to the nearest node that has one, and those repeated lines are
        /// recorded again. A jump into another component adds a node without a line, so the node
        /// list can outgrow the line list by more than one.
        /// </summary>
        public static void TraverseNetworkWithOptions(List<Point3d> P, DataTree<int> LP, TraversalSettings settings, out List<int> orderedPointIndices, out List<Point3d> orderedPoints, out List<int> traversedLineIndices, out List<bool> flipLines)
        {
            // Initialize outputs
            orderedPointIndices = new List<int>();
            orderedPoints = new List<Point3d>();
            traversedLineIndices = new List<int>();
            flipLines = new List<bool>();

            // Null or empty input returns the four empty lists.
            if (P == null || P.Count == 0 || LP == null || LP.BranchCount == 0) return;

            int numPoints = P.Count;
            int numLines = LP.BranchCount;

            // 1. Build Adjacency List
            var adj = BuildAdjacencyGraph(numPoints, numLines, LP);

            // Track visitations per line (allows for multiple passes if needed, e.g. dead ends)
            int[] visitCount = new int[numLines];
            // visitCount counts every traversal of a line, while linesRemaining counts lines never
            // traversed. Only the first traversal decrements linesRemaining, so repeated walks do
            // not end the loop early.
            int linesRemaining = numLines;

            // 2. Determine Starting Node
            int currentNode = SelectStartNode(numPoints, adj, settings.StartPointIndex);
            int homeNode = currentNode;

            orderedPointIndices.Add(currentNode);
            orderedPoints.Add(P[currentNode]);

            // 3. Main Traversal Loop (Hierholzer-style DFS with backtracking)
            while (linesRemaining > 0)
            {
                // Try to find an unvisited edge from the current node
                int unvisitedEdgeIndex = -1;
                // The first untraversed line in adjacency order is taken, and that order follows
                // line numbering, so the output sequence depends on how the lines are numbered.
                for (int i = 0; i < adj[currentNode].Count; i++)
                {
                    var edge = adj[currentNode][i];
                    if (visitCount[edge.LineIndex] == 0)
                    {
                        unvisitedEdgeIndex = i;
                        break;
                    }
                }

                if (unvisitedEdgeIndex != -1)
                {
                    // Found an unvisited edge. Traverse it.
                    var edge = adj[currentNode][unvisitedEdgeIndex];

                    // Mark as visited
                    if (visitCount[edge.LineIndex] == 0)
                    {
                        linesRemaining--;
                    }
                    visitCount[edge.LineIndex]++;

                    currentNode = edge.TargetNode;
                    RecordStep(currentNode, edge, P, orderedPointIndices, orderedPoints, traversedLineIndices, flipLines);
                }
                else
                {
                    // No unvisited edges from this node. Find path to nearest node with unvisited edges.
                    var path = FindPathToTarget(currentNode, -1, adj, visitCount, numPoints, true);

                    if (path == null || path.Count == 0)
                    {
                        // No unvisited edge is reachable from here: jump to any node of another
                        // component that still has unvisited edges, or stop when none is left.
                        int nextComponentStart = FindAnyNodeWithUnvisited(adj, visitCount, numPoints);
                        if (nextComponentStart == -1) break; // All done

                        currentNode = nextComponentStart;
                        // The jump records a node with no matching line or flip entry.
                        orderedPointIndices.Add(currentNode);
                        orderedPoints.Add(P[currentNode]);
                    }
                    else
                    {
                        // Trace the path
                        foreach (var edge in path)
                        {
                            visitCount[edge.LineIndex]++; // Technically "re-traveling"
                            currentNode = edge.TargetNode;
                            RecordStep(currentNode, edge, P, orderedPointIndices, orderedPoints, traversedLineIndices, flipLines);
                        }
                    }
                }
            }

            // 4. Return to Start
            if (settings.ReturnToStart && currentNode != homeNode)
            {
                var pathHome = FindPathToTarget(currentNode, homeNode, adj, visitCount, numPoints, false);
                if (pathHome != null)
                {
                    foreach (var edge in pathHome)
                    {
                        visitCount[edge.LineIndex]++;
                        currentNode = edge.TargetNode;
                        RecordStep(currentNode, edge, P, orderedPointIndices, orderedPoints, traversedLineIndices, flipLines);
                    }
                }
            }
        }
        /// <summary>
        /// Constructs the adjacency list from the line-point connectivity (edges).
        /// </summary>
        public static List<List<Edge>> BuildAdjacencyGraph(int numPoints, int numLines, DataTree<int> LP)
        {
            // There is one list per node. Each line with two node indices adds an edge at both
            // ends, so a line appears twice in the graph; a line whose ends are the same node
            // appears twice in that node's list.
            var adj = new List<List<Edge>>();
            for (int i = 0; i < numPoints; i++) adj.Add(new List<Edge>());

            for (int i = 0; i < numLines; i++)
            {
                var path = new GH_Path(i);
                // Lines missing from LP, or with fewer than two indices, are left out of the
                // graph.
                if (LP.PathExists(path) && LP.Branch(path).Count >= 2)
                {
                    int p1 = LP.Branch(path)[0];
                    int p2 = LP.Branch(path)[1];

                    // IsFlipped is false when a line is walked from its first LP node to its
                    // second, and true in the reverse direction.
                    adj[p1].Add(new Edge(p2, i, false));
                    adj[p2].Add(new Edge(p1, i, true));
                }
            }
            return adj;
        }

        /// <summary>
        /// Selects the best starting node based on user preference or topology (odd degree).
        /// </summary>
        public static int SelectStartNode(int numPoints, List<List<Edge>> adj, int requestedStartIdx)
        {
            // A requested start is used only if it is in range and touches at least one line;
            // otherwise the topology-based choice below applies.
            if (requestedStartIdx >= 0 && requestedStartIdx < numPoints && adj[requestedStartIdx].Count > 0)
                return requestedStartIdx;

            // Default: Start at odd node if exists (for Euler Path), else 0
            for (int i = 0; i < numPoints; i++)
            {
                // Degree here is the length of the adjacency list. Example: the path A-B-C with
                // nodes 0, 1 and 2 has degrees 1, 2 and 1, so node 0 is chosen. A square whose
                // nodes all have degree 2 falls through to the first node that has edges.
                if (adj[i].Count % 2 != 0) return i;
            }

            // If no odd nodes (Euler Circuit), start at first node with edges
            for (int i = 0; i < numPoints; i++)
            {
                if (adj[i].Count > 0) return i;
            }

            // Returns 0 when no node has any edges, including when numPoints is 0.
            return 0;
        }

        /// <summary>
        /// Keeps the node, point, line and flip lists growing together, so the line and flip lists
        /// always have the same length.
        /// </summary>
        public static void RecordStep(int currentPt, Edge e, List<Point3d> P, List<int> ptIndices, List<Point3d> points, List<int> lineIndices, List<bool> flipLines)
        {
            ptIndices.Add(currentPt);
            points.Add(P[currentPt]);
            lineIndices.Add(e.LineIndex);
            flipLines.Add(e.IsFlipped);
        }

        /// <summary>
        /// Uses BFS to find the shortest path to a target node or the nearest node with unvisited edges.
        /// </summary>
        public static List<Edge> FindPathToTarget(int startNode, int targetNode, List<List<Edge>> adj, int[] visitCount, int numPoints, bool searchForUnvisited)
        {
            // The breadth-first search makes the returned path the one with the fewest lines, not
            // the shortest geometric length. prevNode and prevEdge store, for each reached node,
            // the node and edge it was first reached from.
            Queue<int> queue = new Queue<int>();
            bool[] visited = new bool[numPoints];
            int[] prevNode = new int[numPoints];
            Edge[] prevEdge = new Edge[numPoints];

            for (int i = 0; i < numPoints; i++) prevNode[i] = -1;

            queue.Enqueue(startNode);
            visited[startNode] = true;

            int foundTarget = -1;

            while (queue.Count > 0)
            {
                int u = queue.Dequeue();

                if (searchForUnvisited)
                {
                    // Check if u has ANY unvisited edges
                    bool hasUnvisited = false;
                    foreach (var edge in adj[u])
                    {
                        if (visitCount[edge.LineIndex] == 0) { hasUnvisited = true; break; }
                    }
                    // The start node is excluded so the search moves away from it; in this mode an
                    // empty path is never returned.
                    if (hasUnvisited && u != startNode)
                    {
                        foundTarget = u;
                        break;
                    }
                }
                else
                {
                    // In target mode the search ends when the target is dequeued; if the start
                    // equals the target, the path is empty.
                    if (u == targetNode)
                    {
                        foundTarget = u;
                        break;
                    }
                }

                foreach (var edge in adj[u])
                {
                    // Each node is enqueued at most once, so the search ends even on networks with
                    // cycles.
                    if (!visited[edge.TargetNode])
                    {
                        visited[edge.TargetNode] = true;
                        prevNode[edge.TargetNode] = u;
                        prevEdge[edge.TargetNode] = edge;
                        queue.Enqueue(edge.TargetNode);
                    }
                }
            }

            if (foundTarget == -1) return null; // No path found

            // Reconstruct path
            List<Edge> path = new List<Edge>();
            int curr = foundTarget;
            // Follows prevEdge back from the found node to the start, then reverses the list so
            // the edges are in walking order; each edge's TargetNode is the next node on the path.
            while (curr != startNode)
            {
                path.Add(prevEdge[curr]);
                curr = prevNode[curr];
            }
            path.Reverse();
            return path;
        }

        /// <summary>
        /// Scanning from node 0 returns the lowest-indexed node that still has an untraversed line,
        /// or -1 when every line in the graph has been walked.
        /// </summary>
        private static int FindAnyNodeWithUnvisited(List<List<Edge>> adj, int[] visitCount, int numPoints)
        {
            for (int i = 0; i < numPoints; i++)
            {
                foreach (var edge in adj[i])
                {
                    if (visitCount[edge.LineIndex] == 0) return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Performs the same greedy walk as TraverseNetworkWithOptions, without settings. It builds
        /// its own adjacency, starts at the first odd-degree node or node 0, and never returns to
        /// the start.
        /// </summary>
        public static void TraverseExistingNetworkOnly(List<Point3d> P, DataTree<int> LP, DataTree<int> PP, out List<int> orderedPointIndices, out List<Point3d> orderedPoints, out List<int> traversedLineIndices, out List<bool> flipLines)
        {
            orderedPointIndices = new List<int>();
            orderedPoints = new List<Point3d>();
            traversedLineIndices = new List<int>();
            flipLines = new List<bool>();

            int numPoints = P.Count;
            int numLines = LP.BranchCount;

            var adj = new List<List<Edge>>();
            for (int i = 0; i < numPoints; i++) adj.Add(new List<Edge>());

            for (int i = 0; i < numLines; i++)
            {
                var path = new GH_Path(i);
                if (LP.PathExists(path) && LP.Branch(path).Count >= 2)
                {
                    int p1 = LP.Branch(path)[0];
                    int p2 = LP.Branch(path)[1];
                    adj[p1].Add(new Edge(p2, i, false));
                    adj[p2].Add(new Edge(p1, i, true));
                }
            }

            int[] visitCount = new int[numLines];
            int linesRemaining = numLines;

            // Start at point 0 or an odd one
            int currentNode = 0;
            for (int i = 0; i < numPoints; i++)
            {
                if (adj[i].Count % 2 != 0) { currentNode = i; break; }
            }

            orderedPointIndices.Add(currentNode);
            orderedPoints.Add(P[currentNode]);

            while (linesRemaining > 0)
            {
                int unvisitedEdgeIndex = -1;
                for (int i = 0; i < adj[currentNode].Count; i++)
                {
                    var edge = adj[currentNode][i];
                    if (visitCount[edge.LineIndex] == 0)
                    {
                        unvisitedEdgeIndex = i;
                        break;
                    }
                }

                if (unvisitedEdgeIndex != -1)
                {
                    var edge = adj[currentNode][unvisitedEdgeIndex];
                    if (visitCount[edge.LineIndex] == 0) linesRemaining--;
                    visitCount[edge.LineIndex]++;

                    currentNode = edge.TargetNode;
                    orderedPointIndices.Add(currentNode);
                    orderedPoints.Add(P[currentNode]);
                    traversedLineIndices.Add(edge.LineIndex);
                    flipLines.Add(edge.IsFlipped);
                }
                else
                {
                    // BFS to find path to nearest node with unvisited edges
                    var path = FindPathToUnvisited(currentNode, adj, visitCount, numPoints);

                    if (path == null || path.Count == 0)
                    {
                        int nextStart = FindAnyNodeWithUnvisited(adj, visitCount, numPoints);
                        if (nextStart == -1) break;
                        currentNode = nextStart;
                        orderedPointIndices.Add(currentNode);
                        orderedPoints.Add(P[currentNode]);
                    }
                    else
                    {
                        foreach (var edge in path)
                        {
                            visitCount[edge.LineIndex]++;
                            currentNode = edge.TargetNode;
                            orderedPointIndices.Add(currentNode);
                            orderedPoints.Add(P[currentNode]);
                            traversedLineIndices.Add(edge.LineIndex);
                            flipLines.Add(edge.IsFlipped);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the same breadth-first search as FindPathToTarget in its search-for-unvisited mode.
        /// It returns the shortest hop path to the nearest other node with an untraversed line, or
        /// null.
        /// </summary>
        private static List<Edge> FindPathToUnvisited(int startNode, List<List<Edge>> adj, int[] visitCount, int numPoints)
        {
            Queue<int> queue = new Queue<int>();
            bool[] visited = new bool[numPoints];
            int[] prevNode = new int[numPoints];
            Edge[] prevEdge = new Edge[numPoints];

            for (int i = 0; i < numPoints; i++) prevNode[i] = -1;

            queue.Enqueue(startNode);
            visited[startNode] = true;

            int foundNode = -1;

            while (queue.Count > 0)
            {
                int u = queue.Dequeue();

                // Check if u has at least one unvisited edge
                bool hasUnvisited = false;
                foreach (var edge in adj[u])
                {
                    if (visitCount[edge.LineIndex] == 0) { hasUnvisited = true; break; }
                }

                if (hasUnvisited && u != startNode)
                {
                    foundNode = u;
                    break;
                }

                foreach (var edge in adj[u])
                {
                    if (!visited[edge.TargetNode])
                    {
                        visited[edge.TargetNode] = true;
                        prevNode[edge.TargetNode] = u;
                        prevEdge[edge.TargetNode] = edge;
                        queue.Enqueue(edge.TargetNode);
                    }
                }
            }

            if (foundNode == -1) return null;

            List<Edge> path = new List<Edge>();
            int curr = foundNode;
            while (curr != startNode)
            {
                path.Add(prevEdge[curr]);
                curr = prevNode[curr];
            }
            path.Reverse();
            return path;
        }

        /// <summary>
        /// Dash And Direct-End Gap Enforcement.
        /// Assumes input is already smoothed and resampled into equally spaced points.
        /// dash_lengths must be provided but will be made even by duplicating the last number.
        /// </summary>
        public static (List<Polyline> dash, List<Polyline> gaps) DashPolylineDirectEndGapEnforcement(
            Polyline pl,
            List<double> lengths,
            double phase = 0.0)
        {
            // Pieces are cut in walking order, and each piece starts at the cut point where the
            // previous one ended.
            List<Polyline> resultDash = new List<Polyline>();
            List<Polyline> resultGap = new List<Polyline>();

            if (pl == null || pl.Count < 2 || lengths == null || lengths.Count == 0)
                return (resultDash, resultGap);

            double totalLength = pl.Length;
            if (totalLength <= 1e-12)
                return (resultDash, resultGap);

            // Make dash lengths even
            List<double> L = new List<double>(lengths);
            // Example: [2, 1, 3] becomes dash 2, gap 1, dash 3, gap 3, and the pattern then
            // repeats.
            if (L.Count % 2 != 0)
            {
                L.Add(L[L.Count - 1]);
            }

            double requestedFirstDash = L[0];

            // If entire polyline is shorter than the first dash, add whole thing as a single dash
            if (totalLength <= requestedFirstDash)
            {
                // A copy of the whole polyline is returned as one dash, with no gaps.
                resultDash.Add(new Polyline(pl));
                return (resultDash, resultGap);
            }

            int segmentIdx = 0;
            int pointIdx = 0;

            Point3d currentPt = pl[0];
            Polyline currentSubPolyline = new Polyline();
            currentSubPolyline.Add(currentPt);

            bool isDash = true;
            // residual is the length still to be laid down for the current piece; it is reset from
            // the pattern each time a piece closes.
            double residual = L[0];

            // Stores segments with a tuple to know their type before filtering
            var subPolylinesAndTypes = new List<(Polyline pl, bool isDash)>();

            while (pointIdx < pl.Count - 1)
            {
                Point3d nextPt = pl[pointIdx + 1];
                double d = currentPt.DistanceTo(nextPt);

                // Repeated vertices are skipped without moving currentPt, since they add no
                // length.
                if (d < 1e-12)
                {
                    pointIdx++;
                    continue;
                }

                // The 1e-9 slack lets a piece end exactly on a vertex despite rounding, and t is
                // capped at 1 so a cut never passes nextPt. pointIdx is not advanced, so the rest
                // of the same segment is measured from the cut point on the next iteration.
                if (residual <= d + 1e-9)
                {
                    double t = Math.Min(1.0, residual / d);
                    Point3d interp = currentPt + t * (nextPt - currentPt);
                    currentSubPolyline.Add(interp);

                    // A zero pattern entry cuts at the current point, which gives a two-point,
                    // zero-length piece that is still kept.
                    if (currentSubPolyline.Count > 1)
                    {
                        subPolylinesAndTypes.Add((currentSubPolyline, isDash));
                    }

                    // The pattern index wraps around, and even indices are dashes.
                    segmentIdx = (segmentIdx + 1) % L.Count;
                    isDash = (segmentIdx % 2 == 0);
                    residual = L[segmentIdx];

                    currentPt = interp;

                    currentSubPolyline = new Polyline();
                    currentSubPolyline.Add(currentPt);
                }
                else
                {
                    residual -= d;
                    currentPt = nextPt;
                    currentSubPolyline.Add(currentPt);
                    pointIdx++;
                }
            }

            // The leftover after the last cut is shorter than its pattern entry. It is kept only
            // if it has a point beyond its start. Example: a straight polyline of length 10 with
            // [3, 2] gives dash 0–3, gap 3–5, dash 5–8 and gap 8–10; the final piece starts at 10
            // with a single point and is dropped.
            if (currentSubPolyline.Count > 1)
            {
                subPolylinesAndTypes.Add((currentSubPolyline, isDash));
            }

            // Direct-End Gap Enforcement: the polyline always ends on a dash
            if (subPolylinesAndTypes.Count > 0)
            {
                // In the example above, the last gap 8–10 becomes a dash, giving dashes 0–3, 5–8
                // and 8–10 and one gap 3–5, so two dashes can touch at the end.
                var lastTuple = subPolylinesAndTypes[subPolylinesAndTypes.Count - 1];
                if (!lastTuple.isDash)
                {
                    // A trailing gap becomes a dash.
                    subPolylinesAndTypes[subPolylinesAndTypes.Count - 1] = (lastTuple.pl, true);
                }
                else
                {
                    // A short trailing dash after a gap stays a dash.
                    if (subPolylinesAndTypes.Count >= 2)
                    {
                        var prevTuple = subPolylinesAndTypes[subPolylinesAndTypes.Count - 2];
                        if (!prevTuple.isDash && lastTuple.pl.Length < requestedFirstDash)
                        {
                            subPolylinesAndTypes[subPolylinesAndTypes.Count - 1] = (lastTuple.pl, true);
                        }
                    }
                }
            }

            // Pieces keep their walking order within each output list.
            foreach (var tuple in subPolylinesAndTypes)
            {
                if (tuple.isDash)
                    resultDash.Add(tuple.pl);
                else
                    resultGap.Add(tuple.pl);
            }

            return (resultDash, resultGap);
        }

    }
}
