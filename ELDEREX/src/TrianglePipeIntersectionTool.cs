/*
 * Computes where a finite cylinder meets a single triangle. The plane section is built
 * analytically as a circle, two lines or an ellipse, then split where it crosses the triangle's
 * edges. Only pieces whose midpoint lies in the triangle are kept, and these are joined and sorted
 * into lines, arcs and other curves. Degenerate input returns an empty result instead of throwing.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace ELDEREX
{
    /// <summary>
    /// This result type is shared with the whole-mesh tool, which merges one per face.
    /// </summary>
    public class TrianglePipeResult
    {
        public List<Line> Lines { get; set; } = new List<Line>();
        public List<Arc> Arcs { get; set; } = new List<Arc>();
        public List<Curve> JoinedCurves { get; set; } = new List<Curve>();
    }

    public static class TrianglePipeIntersectionTool
    {
        public static TrianglePipeResult IntersectTriangleWithPipe(Point3d a, Point3d b, Point3d c, Line pipeAxis, double radius, double tolerance = 0.001)
        {
            TrianglePipeResult result = new TrianglePipeResult();

            if (pipeAxis.Length <= tolerance || radius <= tolerance)
                return result;

            // Collinear corners give an invalid plane, so the triangle is treated as empty.
            Plane trianglePlane = new Plane(a, b, c);
            if (!trianglePlane.IsValid)
                return result;

            // Line.Direction has the segment's length, so it is unitized for the section math.
            // pipeAxis.Length is passed separately to bound the cylinder.
            Vector3d cylinderAxisDir = pipeAxis.Direction;
            cylinderAxisDir.Unitize();

            List<Curve> ellipseCurves = GetCylinderPlaneIntersection(pipeAxis.From, cylinderAxisDir, radius, pipeAxis.Length, trianglePlane, tolerance);
            if (ellipseCurves == null || ellipseCurves.Count == 0)
                return result;

            Polyline boundaryPoly = new Polyline(new[] { a, b, c, a });
            Curve boundaryCurve = boundaryPoly.ToNurbsCurve();

            List<Curve> trimmedSegments = new List<Curve>();

            foreach (var ellipse in ellipseCurves)
            {
                if (ellipse == null || !ellipse.IsValid) continue;

                // Only point events are used, and their parameters are taken on the section curve;
                // overlap events are ignored.
                CurveIntersections intersections = Intersection.CurveCurve(ellipse, boundaryCurve, tolerance, tolerance);
                List<Curve> currentEllipseSegments = new List<Curve>();

                if (intersections != null && intersections.Count > 0)
                {
                    List<double> splitParams = new List<double>();
                    foreach (var evt in intersections)
                    {
                        if (evt.IsPoint)
                        {
                            splitParams.Add(evt.ParameterA);
                        }
                    }

                    if (splitParams.Count > 0)
                    {
                        Curve[] segs = ellipse.Split(splitParams);
                        if (segs != null && segs.Length > 0)
                        {
                            currentEllipseSegments.AddRange(segs);
                        }
                    }
                }

                // With no crossings, the whole curve is kept or dropped by the midpoint test
                // below. A circle lying entirely inside the triangle survives, and one lying
                // outside is discarded.
                if (currentEllipseSegments.Count == 0)
                {
                    currentEllipseSegments.Add(ellipse);
                }

                foreach (var seg in currentEllipseSegments)
                {
                    // A piece between two consecutive edge crossings lies wholly inside or wholly
                    // outside the triangle, so one sample at half its arc length decides.
                    Point3d midPoint = seg.PointAtNormalizedLength(0.5);

                    if (IsPointInOrOnTriangle(midPoint, a, b, c, tolerance))
                    {
                        trimmedSegments.Add(seg);
                    }
                }
            }

            Curve[] joinedRaw = Curve.JoinCurves(trimmedSegments, tolerance * 2.0, false);
            if (joinedRaw == null)
            {
                joinedRaw = trimmedSegments.ToArray();
            }

            foreach (var crv in joinedRaw)
            {
                if (crv == null || !crv.IsValid) continue;

                if (crv.IsLinear(tolerance))
                {
                    result.Lines.Add(new Line(crv.PointAtStart, crv.PointAtEnd));
                }
                else if (crv.IsArc(tolerance))
                {
                    Arc arc;
                    if (crv.TryGetArc(out arc, tolerance))
                    {
                        result.Arcs.Add(arc);
                    }
                    else
                    {
                        result.JoinedCurves.Add(crv);
                    }
                }
                else
                {
                    result.JoinedCurves.Add(crv);
                }
            }

            return result;
        }

        /// <summary>
        /// dot is the cosine between the unit axis and the plane normal. Near 1 the section is a
        /// circle, near 0 it is two parallel lines, and otherwise it is an ellipse.
        /// </summary>
        private static List<Curve> GetCylinderPlaneIntersection(Point3d cylinderCenter, Vector3d cylinderAxis, double radius, double length, Plane plane, double tol)
        {
            List<Curve> resultCurves = new List<Curve>();

            double dot = Math.Abs(cylinderAxis * plane.Normal);

            // The circle is centred where the axis segment crosses the plane. A crossing outside
            // the segment (t outside 0..1) yields nothing.
            if (Math.Abs(dot - 1.0) < 0.0001)
            {
                Line axisLine = new Line(cylinderCenter, cylinderCenter + (cylinderAxis * length));
                double t;
                if (Intersection.LinePlane(axisLine, plane, out t))
                {
                    if (t >= 0 && t <= 1)
                    {
                        Point3d center = axisLine.PointAt(t);
                        Circle c = new Circle(new Plane(center, cylinderAxis), radius);
                        resultCurves.Add(c.ToNurbsCurve());
                    }
                }
            }
            else if (dot < 0.0001)
            {
                // The half-chord h places one line on each side of the axis's foot point: radius 5
                // at distance 3 gives h = 4, so the lines are 8 apart. Within tol past the radius,
                // Math.Max keeps the root at 0 and the two lines coincide. Each line runs length
                // along the axis from the projected start point.
                double distAbs = plane.DistanceTo(cylinderCenter);
                if (Math.Abs(distAbs) <= radius + tol)
                {
                    double h = Math.Sqrt(Math.Max(0, radius * radius - distAbs * distAbs));
                    Vector3d dirInPlane = Vector3d.CrossProduct(cylinderAxis, plane.Normal);
                    dirInPlane.Unitize();

                    Point3d basePt = plane.ClosestPoint(cylinderCenter);
                    Point3d p1 = basePt + (dirInPlane * h);
                    Point3d p2 = basePt - (dirInPlane * h);

                    resultCurves.Add(new LineCurve(p1, p1 + (cylinderAxis * length)));
                    resultCurves.Add(new LineCurve(p2, p2 + (cylinderAxis * length)));
                }
            }
            else
            {
                Line axisLine = new Line(cylinderCenter, cylinderCenter + (cylinderAxis * length));
                double t;
                if (Intersection.LinePlane(axisLine, plane, out t))
                {
                    if (t >= 0 && t <= 1)
                    {
                        Point3d center = axisLine.PointAt(t);

                        // The major axis is the cylinder axis projected into the plane, and the
                        // minor axis lies across it. With dot 0.5 (axis 60° from the normal),
                        // semiMajor is 2r.
                        Vector3d majorDir = cylinderAxis - (cylinderAxis * plane.Normal) * plane.Normal;
                        majorDir.Unitize();

                        Vector3d minorDir = Vector3d.CrossProduct(plane.Normal, majorDir);
                        minorDir.Unitize();

                        double semiMajor = radius / dot;
                        double semiMinor = radius;

                        Plane ellipsePlane = new Plane(center, majorDir, minorDir);
                        Ellipse el = new Ellipse(ellipsePlane, semiMajor, semiMinor);
                        resultCurves.Add(el.ToNurbsCurve());
                    }
                }
            }

            return resultCurves;
        }

        /// <summary>
        /// Solves for barycentric weights with dot products, which projects p onto the triangle's
        /// plane. A point at a gives u = 1 and v = w = 0, while the midpoint of bc gives u = 0. tol
        /// is measured in weight units, not distance, and a degenerate triangle reports false.
        /// </summary>
        private static bool IsPointInOrOnTriangle(Point3d p, Point3d a, Point3d b, Point3d c, double tol)
        {
            Vector3d v0 = b - a;
            Vector3d v1 = c - a;
            Vector3d v2 = p - a;

            double d00 = v0 * v0;
            double d01 = v0 * v1;
            double d11 = v1 * v1;
            double d20 = v2 * v0;
            double d21 = v2 * v1;

            double denom = (d00 * d11) - (d01 * d01);
            if (Math.Abs(denom) < 1e-12) return false;

            double v = ((d11 * d20) - (d01 * d21)) / denom;
            double w = ((d00 * d21) - (d01 * d20)) / denom;
            double u = 1.0 - v - w;

            double negTol = -tol;
            return u >= negTol && v >= negTol && w >= negTol;
        }
    }
}
