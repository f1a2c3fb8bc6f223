using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace ELDEREX
{
    /// <summary>
    /// Graph vertex; Index must stay equal to its position in HalfEdgeGraph.Nodes.
    /// </summary>
    public class Node
    {
        /// <summary>
        /// Position.
        /// </summary>
        public Point3d Position;

        /// <summary>
        /// Outgoing halfedges.
        /// </summary>
        public List<HalfEdge> OutgoingHalfEdges;

        /// <summary>
        /// Normal.
        /// </summary>
        public Vector3d Normal;

        /// <summary>
        /// Index in the node list of the undergoing half edge graph.
        /// </summary>
        public int Index;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="P">
        /// The point.
        /// </param>
        /// <param name="i">
        /// The index in the pos list of the undergoing half edge graph.
        /// </param>
        public Node(Point3d P, int i)
        {
            Position = P;
            Index = i;
            OutgoingHalfEdges = new List<HalfEdge>();
            Normal = Vector3d.Zero;
        }

        /// <summary>
        /// Returns a list with all the neighbours.
        /// </summary>
        public List<Node> GetNeighbours()
        {
            var neighbours = new List<Node>();
            foreach (var he in OutgoingHalfEdges)
            {
                // Each outgoing half edge leads, through its twin, to exactly one neighbour, so
                // neighbours come out in OutgoingHalfEdges order.
                neighbours.Add(he.GetEnd());
            }
            return neighbours;
        }

        /// <summary>
        /// Returns a list with all the neighbours positions.
        /// </summary>
        public List<Point3d> GetNeighbourPositions()
        {
            var neighbours = GetNeighbours();
            var positions = new List<Point3d>();
            foreach (var neighbour in neighbours)
            {
                positions.Add(neighbour.Position);
            }
            return positions;
        }

        /// <summary>
        /// Returns a list with all the vectors going from the node
        /// to its neighbours.
        /// </summary>
        /// <param name="unitize">
        /// True to unitize the vectors.
        /// </param>
        public List<Vector3d> GetNeighbourVectors(bool unitize)
        {
            var vectors = new List<Vector3d>();
            foreach (var position in GetNeighbourPositions())
            {
                var v = position - Position;
                if (unitize)
                {
                    // A neighbour at the same position gives a zero vector, which cannot be
                    // unitized.
                    v.Unitize();
                }
                vectors.Add(v);
            }
            return vectors;
        }

        /// <summary>
        /// Returns the number of outgoing halfedges of the node.
        /// </summary>
        public int GetValence()
        {
            return OutgoingHalfEdges.Count;
        }
    }

    /// <summary>
    /// Directed half of an edge; the end node is stored only as the twin's start node, so Twin must
    /// always be set.
    /// </summary>
    public class HalfEdge
    {
        public Node StartNode;
        public HalfEdge Twin;
        public int Index;

        /// <summary>
        /// Constructor.
        /// </summary>
        public HalfEdge()
        {
        }

        /// <summary>
        /// Returns the end node of the half edge.
        /// </summary>
        public Node GetEnd()
        {
            return Twin.StartNode;
        }

        /// <summary>
        /// Returns the start point of the half edge.
        /// </summary>
        public Point3d GetStartPoint()
        {
            return StartNode.Position;
        }

        /// <summary>
        /// Returns the end point of the half edge.
        /// </summary>
        public Point3d GetEndPoint()
        {
            return GetEnd().Position;
        }

        /// <summary>
        /// Returns a line going from the start point of the
        /// half edge to the end point of the half edge.
        /// </summary>
        public Line GetLine()
        {
            return new Line(GetStartPoint(), GetEndPoint());
        }

        /// <summary>
        /// Returns the direction vector going from the
        /// start node to the end node of the half edge.
        /// </summary>
        /// <param name="unitize">
        /// True to unitize the vector.
        /// </param>
        public Vector3d GetDirection(bool unitize)
        {
            var v = GetEndPoint() - GetStartPoint();
            if (unitize)
            {
                v.Unitize();
            }
            return v;
        }

        /// <summary>
        /// Returns the index of the half edge in the outgoing half edges list
        /// of its starting node.
        /// </summary>
        public int GetIndexInStartOutgoing()
        {
            // Returns -1 if the start node no longer lists this half edge.
            return StartNode.OutgoingHalfEdges.IndexOf(this);
        }
    }
}
