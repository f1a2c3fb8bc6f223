/*
 * Builds and edits an undirected graph from lines, where each line becomes a pair of twin
 * half-edges between nodes merged by distance. AddEdge calls AddNode for both ends, so points
 * closer than the tolerance share one node, then links the twins and registers each in its start
 * node's outgoing list. Removal and collapse keep each half-edge's Index equal to its slot by
 * renumbering after every removal. Positions are read and written in bulk as arrays ordered like
 * Nodes.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELDEREX
{
    public class HalfEdgeGraph
    {
        /// <summary>
        /// Each node's Index equals its slot here; nodes are only appended and never removed, so
        /// this holds.
        /// </summary>
        public List<Node> Nodes;
        public List<HalfEdge> HalfEdges;

        public HalfEdgeGraph()
        {
            Nodes = new List<Node>();
            HalfEdges = new List<HalfEdge>();
        }

        public HalfEdgeGraph(IEnumerable<Line> lines, double tolerance)
        {
            Nodes = new List<Node>();
            HalfEdges = new List<HalfEdge>();

            foreach (var line in lines)
            {
                AddEdge(line, tolerance);
            }
        }

        /// <summary>
        /// Returns the first node strictly closer than tolerance to P, otherwise appends a new one.
        /// Example: with tolerance 0.01, a point 0.005 from node 3 returns node 3, while one at
        /// 0.02 gets a new node at index Nodes.Count. Each call scans every node.
        /// </summary>
        public Node AddNode(Point3d P, double tolerance)
        {
            int index = -1;
            // Find the node in the list of nodes
            for (int i = 0; i < Nodes.Count; i++)
            {
                if (Nodes[i].Position.DistanceTo(P) < tolerance)
                {
                    index = i;
                    break;
                }
            }

            if (index == -1)
            {
                index = Nodes.Count;
                Nodes.Add(new Node(P, index));
            }

            return Nodes[index];
        }

        /// <summary>
        /// Merges the end node into the start node: the end node's outgoing half-edges, the twin
        /// among them, are moved to the start node. The end node then stays in Nodes with no edges,
        /// and the edge pair itself is removed.
        /// </summary>
        public bool collapseEdge(int heIndex)
        {
            var he = HalfEdges[heIndex];
            var endNode = he.GetEnd();
            foreach (var heOutgoingEnd in endNode.OutgoingHalfEdges)
            {
                heOutgoingEnd.StartNode = he.StartNode;
                he.StartNode.OutgoingHalfEdges.Add(heOutgoingEnd);
            }
            endNode.OutgoingHalfEdges.Clear();
            removeEdge(he);
            return true;
        }

        public bool removeEdge(HalfEdge he)
        {
            int heIndex = he.Index;
            var hePair = he.Twin;
            int hePairIndex = hePair.Index;

            he.StartNode.OutgoingHalfEdges.RemoveAt(he.GetIndexInStartOutgoing());
            // After a collapse both twins can start at the same node; the twin is then removed
            // from that same list.
            if (he.StartNode != hePair.StartNode)
            {
                he.GetEnd().OutgoingHalfEdges.RemoveAt(hePair.GetIndexInStartOutgoing());
            }
            else
            {
                he.StartNode.OutgoingHalfEdges.Remove(hePair);
            }

            // Il faut d'abord supprimer celui qui a le plus grand index
            // sinon on supprime le mauvais a cause du décalage !
            HalfEdges.RemoveAt(hePairIndex > heIndex ? hePairIndex : heIndex);
            HalfEdges.RemoveAt(hePairIndex > heIndex ? heIndex : hePairIndex);

            // Renumbering keeps Index equal to list position, which later removals rely on when
            // they read he.Index.
            for (int i = 0; i < HalfEdges.Count; i++)
            {
                HalfEdges[i].Index = i;
            }

            return true;
        }

        public bool removeEdge(int heIndex)
        {
            removeEdge(HalfEdges[heIndex]);
            return true;
        }

        /// <summary>
        /// Same tolerance search as AddNode, but returns -1 instead of adding a node.
        /// </summary>
        public int GetNodeIndex(Point3d P, double tolerance)
        {
            int index = -1;
            // Find the node in the list of nodes
            for (int i = 0; i < Nodes.Count; i++)
            {
                if (Nodes[i].Position.DistanceTo(P) < tolerance)
                {
                    index = i;
                    break;
                }
            }

            return index;
        }

        public void AddEdge(Line L, double tolerance)
        {
            // Get the start and end nodes
            var startNode = AddNode(L.From, tolerance);
            var endNode = AddNode(L.To, tolerance);

            // A line whose ends fall within tolerance of one node adds no edge. A repeated line
            // adds a second pair, since existing edges are not checked.
            if (startNode.Index != endNode.Index)
            {
                var he = new HalfEdge();
                var hePair = new HalfEdge();

                he.StartNode = startNode;
                hePair.StartNode = endNode;
                he.Twin = hePair;
                hePair.Twin = he;

                he.Index = HalfEdges.Count;
                HalfEdges.Add(he);
                hePair.Index = HalfEdges.Count;
                HalfEdges.Add(hePair);

                startNode.OutgoingHalfEdges.Add(he);
                endNode.OutgoingHalfEdges.Add(hePair);
            }
        }

        /// <summary>
        /// Returns a table with all positions of the nodes.
        /// </summary>
        public Point3d[] GetPositions()
        {
            var positions = new Point3d[Nodes.Count];
            for (int i = 0; i < Nodes.Count; i++)
            {
                positions[i] = Nodes[i].Position;
            }
            return positions;
        }

        /// <summary>
        /// positions is read by node index and must hold at least Nodes.Count points; any extra
        /// points are ignored.
        /// </summary>
        public bool SetPositions(Point3d[] positions)
        {
            for (int i = 0; i < Nodes.Count; i++)
            {
                Nodes[i].Position = positions[i];
            }
            return true;
        }

        /// <summary>
        /// Gets the half edge lines.
        /// </summary>
        public List<Line> GetHalfEdgeLines()
        {
            var lines = new List<Line>();
            foreach (var he in HalfEdges)
            {
                lines.Add(he.GetLine());
            }
            return lines;
        }

        /// <summary>
        /// Gets a list with all the normals.
        /// </summary>
        public List<Vector3d> GetNormals()
        {
            var normals = new List<Vector3d>();
            foreach (var node in Nodes)
            {
                normals.Add(node.Normal);
            }
            return normals;
        }
    }
}
