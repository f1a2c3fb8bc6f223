using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace ELDEREX
{
    /// <summary>
    /// A region of a mesh triangle cut by lines: its 3D contour, the contour meshed, and the
    /// pieces of the triangle edges it lies on, used to flood-fill across shared edges.
    /// </summary>
    public class PartOfTriangle
    {
        public readonly Polyline Contour;
        public readonly Mesh MeshContour;
        public bool IsTaken;
        public readonly List<PartOfEdge> lst_partOfEdge;

        public PartOfTriangle(Polyline arg_contour)
        {
            Contour = arg_contour;
            lst_partOfEdge = new List<PartOfEdge>();
            IsTaken = false;
            // A degenerate contour gets no mesh.
            if (Contour != null && Contour.Count > 3 && Contour.IsClosed)
            {
                Mesh mesh = Mesh.CreateFromClosedPolyline(Contour);
                if (mesh != null && mesh.Faces.Count > 0)
                {
                    MeshContour = mesh;
                }
            }
        }

        public void AddPartOfEdge(PartOfEdge arg_partOfEdge)
        {
            lst_partOfEdge.Add(arg_partOfEdge);
        }

        /// <summary>
        /// True when one of the edge pieces of this part lies along the given line and overlaps it,
        /// whatever the direction of either.
        /// </summary>
        public bool IsEdgePartOfThisPart(Line arg_edge)
        {
            double length = arg_edge.Length;
            if (length <= 0)
            {
                return false;
            }
            foreach (PartOfEdge part in lst_partOfEdge)
            {
                double tolerance = 1e-4 * Math.Max(length, part.Edge.Length);
                if (arg_edge.DistanceTo(part.Edge.From, false) > tolerance || arg_edge.DistanceTo(part.Edge.To, false) > tolerance)
                {
                    continue;
                }
                double t0 = arg_edge.ClosestParameter(part.Edge.From);
                double t1 = arg_edge.ClosestParameter(part.Edge.To);
                double overlap = Math.Min(1, Math.Max(t0, t1)) - Math.Max(0, Math.Min(t0, t1));
                if (overlap * length > tolerance)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Piece of a mesh edge (by topology index) bounding a PartOfTriangle; SpiltOnEdge is true
    /// when a cut runs along that edge, so the parts on both sides are not joined.
    /// </summary>
    public class PartOfEdge
    {
        public readonly int EdgeTopologyIndex;
        public readonly Line Edge;
        public readonly bool SpiltOnEdge;

        public PartOfEdge(int arg_edgeTopologyIndex, Line arg_edge, bool arg_splitOnEdge)
        {
            EdgeTopologyIndex = arg_edgeTopologyIndex;
            Edge = arg_edge;
            SpiltOnEdge = arg_splitOnEdge;
        }
    }
}
