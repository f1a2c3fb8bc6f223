/*
 * Defines the vertex, half-edge and face records used by PlanarPolygonWithTabs_HE. A face keeps
 * one of its half-edges and walks Next to list its half-edges and corners. A half-edge finds its
 * end through its Twin, so a half-edge without a twin has no end point, length or line. Faces take
 * a plane, area and centroid from their boundary curve, and half-edges use the centroids and plane
 * normals of their two faces to measure the fold across an edge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace ELDEREX
{
    /// <summary>
    /// Stores a point and one half-edge leaving it; the position cannot change after construction.
    /// </summary>
    public class VertexPolygon_HE
    {
        public Point3d Position { get; }
        public HalfEdgePolygon LeavingHalfEdge { get; set; }

        public VertexPolygon_HE(Point3d position)
        {
            Position = position;
        }

        public override string ToString()
        {
            // Only X and Y are printed, with two decimals.
            return $"V({Position.X:F2},{Position.Y:F2})";
        }
    }

    /// <summary>
    /// A directed edge of one face, or of no face for a boundary half-edge; Start, Twin and Next
    /// give its start, end and successor.
    /// </summary>
    public class HalfEdgePolygon
    {
        /// <summary>
        /// Opposite half-edges are tagged 1 and -1 as a pair by SetSideAsFirst; 0 means not tagged
        /// yet.
        /// </summary>
        public int Side { get; internal set; }
        public VertexPolygon_HE Start { get; internal set; }
        /// <summary>
        /// Null when Twin is null, and then Length and GetEdgeAsLine throw.
        /// </summary>
        public VertexPolygon_HE End => Twin?.Start;
        public HalfEdgePolygon Twin { get; internal set; }
        public HalfEdgePolygon Next { get; internal set; }
        public HalfEdgePolygon Prev { get; internal set; }
        public FacePolygon_HE FacePolygon_HE { get; internal set; }

        public double Length => Start.Position.DistanceTo(End.Position);
        public HalfEdgePolygon()
        {
            this.Side = 0; // 0: not assigned, 1: first, -1: second
        }
        /// <summary>
        /// Tags this half-edge 1 and its twin -1 only if this one is still 0; the twin keeps any
        /// tag it already had. Twin must be set before this call.
        /// </summary>
        public void SetSideAsFirst()
        {
            if (this.Side == 0)
            {
                this.Side = 1; // first
                this.Twin.SetSideAsSecond();
            }
        }
        public void SetSideAsSecond()
        {
            if (this.Side == 0)
            {
                this.Side = -1; // second
            }
        }
        /// <summary>
        /// Gives the same unit vector for both halves of a tagged pair: with A→B tagged 1 and B→A
        /// tagged -1, both return the direction from A to B. An untagged half-edge returns its own
        /// direction.
        /// </summary>
        public Vector3d GetFirstDirection()
        {

            Vector3d direction = (this.End.Position - this.Start.Position);
            direction.Unitize();

            if (this.Side < 0)
            {
                direction.Reverse();
            }
            return direction;
        }
        public Line GetEdgeAsLine()
        {
            return new Line(Start.Position, End.Position);
        }
        /// <summary>
        /// Measures the fold between this half-edge's face and its twin's face as the angle between
        /// their plane normals, taken around the cross product of the in-plane directions from the
        /// edge to each face centroid.
        /// </summary>
        public double GetAngleBetweenFaces()
        {
            double angle = 0;

            // Boundary half-edges or twins have no face, so their fold angle stays zero.
            if (this.FacePolygon_HE != null && this.Twin != null && this.Twin.FacePolygon_HE != null)
            {
                // find the angle between FH 1 and VF
                var fcenter = this.FacePolygon_HE.Center;
                var f_up = this.FacePolygon_HE.Plane.ZAxis;

                var line = this.GetEdgeAsLine();
                // Passing true limits ClosestPoint to the segment, so the direction runs from the
                // nearest point of the edge toward the centroid.
                var ptOnAxis = line.ClosestPoint(fcenter, true);
                var vecFcenterAxis = fcenter - ptOnAxis; vecFcenterAxis.Unitize();

                var fcenterVF = this.Twin.FacePolygon_HE.Center;

                var fVF_up = this.Twin.FacePolygon_HE.Plane.ZAxis;
                var ptOnAxis2 = line.ClosestPoint(fcenterVF, true);
                var vecFcenterAxis2 = fcenterVF - ptOnAxis2; vecFcenterAxis2.Unitize();

                var crossprod = Vector3d.CrossProduct(vecFcenterAxis, vecFcenterAxis2);
                // double.Epsilon is the smallest positive double, so only a zero cross product,
                // such as exactly opposite directions from two coplanar faces, leaves the angle at
                // 0.
                if (crossprod.Length > double.Epsilon)
                {
                    angle = Vector3d.VectorAngle(f_up, fVF_up, crossprod);
                }
            }
            return angle;
        }

        public override string ToString()
        {
            return $"HE({Start} → {End}) FacePolygon_HE: {(FacePolygon_HE != null ? FacePolygon_HE.GetHashCode().ToString() : "boundary")}";
        }
    }

    public class FacePolygon_HE
    {
        public Curve BoundaryCurve { get; }
        public HalfEdgePolygon AnyHalfEdge { get; internal set; }
        public Plane Plane { get; private set; }
        public double Area { get; private set; }
        public Point3d Center { get; }

        /// <summary>
        /// Validates the curve, keeps a copy, and takes the plane, absolute area and centroid from
        /// the original.
        /// </summary>
        public FacePolygon_HE(Curve closedPlanarCurve)
        {
            if (!closedPlanarCurve.IsClosed || !closedPlanarCurve.IsPlanar())
                throw new ArgumentException("Curve must be closed and planar.");

            BoundaryCurve = closedPlanarCurve.DuplicateCurve();
            closedPlanarCurve.TryGetPlane(out var p);
            Plane = p;

            var amp = AreaMassProperties.Compute(closedPlanarCurve);
            Area = Math.Abs(amp.Area);
            Center = amp.Centroid;
            // After the flip the boundary runs counterclockwise about Plane, so ZAxis follows the
            // curve's winding and curves drawn in opposite directions get opposite normals.
            if (BoundaryCurve.ClosedCurveOrientation(Plane) == CurveOrientation.Clockwise)
            {
                // Rhino sees Clockwise so flip it to get upside
                var flipped = Plane;
                // Plane is a struct, so the flip is made on a local copy and assigned back to
                // change the stored value.
                flipped.Flip();
                Plane = flipped;
            }
        }
        public Line GetOrientationAsLine(double lengthOfLine)
        {
            // Runs from the centroid along the oriented normal, lengthOfLine units long for a unit
            // normal.
            return new Line(this.Center, this.Center + this.Plane.ZAxis * lengthOfLine);

        }

        /// <summary>
        /// Iterate all half-edges belonging to this face.
        /// </summary>
        public IEnumerable<HalfEdgePolygon> HalfEdges()
        {
            // A face without a half-edge yields nothing; otherwise the walk depends on the Next
            // links forming a closed cycle back to AnyHalfEdge.
            if (AnyHalfEdge == null) yield break;
            var current = AnyHalfEdge;
            do
            {
                yield return current;
                current = current.Next;
            } while (current != AnyHalfEdge);
        }

        /// <summary>
        /// Iterate the vertices of this face in order.
        /// </summary>
        public IEnumerable<VertexPolygon_HE> Vertices()
        {
            // Each half-edge contributes its Start, so the corners come in Next order, one per
            // half-edge.
            return HalfEdges().Select(he => he.Start);
        }

        public override string ToString()
        {
            return $"FacePolygon_HE(Area={Area:F3})";
        }
    }

    // A simple comparer for Point3d tolerance-based hashing
    internal class Point3dComparer : IEqualityComparer<Point3d>
    {
        /// <summary>
        /// Points count as equal when they lie within _tol. Every hash is 0, so a dictionary using
        /// this comparer puts all keys in one bucket and checks them one by one on each lookup.
        /// </summary>
        private readonly double _tol;
        public Point3dComparer(double tolerance) { _tol = tolerance; }
        public bool Equals(Point3d a, Point3d b) { return a.DistanceTo(b) <= _tol; }
        public int GetHashCode(Point3d p) { return 0; } // all in same bucket, but fine for small sets
    }
}
